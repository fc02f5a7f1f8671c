/*
 * Declares UDP client callback signatures; two receive callbacks include the sending NetEndPoint,
 * while ObjectReceivedDelegateUdp passes only the client and object.
 */
using System.Linq;
using BRARETEC.Core;

namespace BRARETEC.Communication.Udp
{
    public delegate void ClientObjectReceivedDelegateUdp(UdpClient client, object o, NetEndPoint from);
    public delegate void ClientBytesReceivedDelegateUdp(UdpClient sender, byte[] bytes, NetEndPoint from);
    public delegate void ConnectionStateChangedDelegateUdp(UdpClient client, ConnectionState state);
    public delegate void ObjectReceivedDelegateUdp(UdpClient client, object o);
}
