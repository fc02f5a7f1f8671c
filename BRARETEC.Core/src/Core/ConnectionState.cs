/*
 * Whether a connection is established or lost, as reported by connection events.
 */
namespace BRARETEC.Core
{
    public enum ConnectionState
    {
        Disconnected,
        Connected
    }
}
