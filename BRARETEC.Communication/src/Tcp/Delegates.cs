/*
 * Declares TCP callback signatures in three groups: those raised for a single ClientHandler, those
 * for a TcpServer, and those for a TcpClient.
 */
using BRARETEC.Core;

namespace BRARETEC.Communication.Tcp
{
    public delegate void ClientHandlerBytesReceivedDelegateTcp(ClientHandler sender, byte[] bytes);
    public delegate void ClientHandlerObjectReceivedDelegateTcp(ClientHandler sender, object o);
    public delegate void ClientHandlerConnectionChangedDelegateTcp(ClientHandler sender, ConnectionState state);
    public delegate void ServerStateChangedDelegateTcp(TcpServer sender, ServerState state);
    /// <summary>
    /// Connect and disconnect have identical parameters but are distinct delegate types, so a
    /// handler of one is not assignable to the other without conversion.
    /// </summary>
    public delegate void ServerClientConnectedDelegateTcp(TcpServer sender, ClientHandler handler);
    public delegate void ServerClientDisconnectedDelegateTcp(TcpServer sender, ClientHandler handler);
    /// <summary>
    /// Unlike the other server callbacks, this one passes a NetEndPoint rather than a
    /// ClientHandler.
    /// </summary>
    public delegate void ServerUnauthorizedConnectTcp(TcpServer sender,NetEndPoint client);
    public delegate void ClientConnectionChangedDelegateTcp(TcpClient sender, ConnectionState state);
    public delegate void ClientBytesReceivedDelegateTcp(TcpClient sender, byte[] bytes);
    public delegate void ClientObjectReceivedDelegateTcp(TcpClient sender, object o);
}
