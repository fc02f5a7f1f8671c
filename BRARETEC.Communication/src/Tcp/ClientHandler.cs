/*
 * Wraps one accepted socket for the server: it records the peer's address and port, then hands the
 * socket to a FrameConnection whose callbacks become this handler's events. Each received frame
 * raises BytesReceived and then ObjectReceived, and the end of the connection raises
 * ConnectionChanged with Disconnected. The server subscribes to the events first and only then
 * calls Start, so no frame arrives before anyone is listening.
 */
using System;
using System.Net;
using System.Threading;
using BRARETEC.Core;

namespace BRARETEC.Communication.Tcp
{
    /// <summary>
    /// One client connected to a TcpServer.
    /// </summary>
    public class ClientHandler
    {
        private readonly FrameConnection _connection;

        public event ClientHandlerObjectReceivedDelegateTcp ObjectReceived;
        public event ClientHandlerBytesReceivedDelegateTcp BytesReceived;
        public event ClientHandlerConnectionChangedDelegateTcp ConnectionChanged;

        internal ClientHandler(SynchronizationContext sync, System.Net.Sockets.TcpClient client)
        {
            // The endpoint is read once, while the socket is open, so NetEndPoint can still be
            // logged after the peer is gone.
            var remote = (IPEndPoint) client.Client.RemoteEndPoint;
            NetEndPoint = new NetEndPoint(remote.Address.ToString(), remote.Port);
            _connection = new FrameConnection(client, sync,
                (bytes, o) =>
                {
                    // The raw payload goes out before the deserialized object, and both run on the
                    // thread FrameConnection posts to.
                    BytesReceived?.Invoke(this, bytes);
                    ObjectReceived?.Invoke(this, o);
                },
                error =>
                {
                    // Error is set before ConnectionChanged fires, so a handler of that event can
                    // already read why the connection ended; it stays null after a plain close.
                    Error = error;
                    ConnectionChanged?.Invoke(this, ConnectionState.Disconnected);
                });
        }

        public NetEndPoint NetEndPoint { get; private set; }

        /// <summary>
        /// Why the connection ended, when it ended through an error.
        /// </summary>
        internal Exception Error { get; private set; }

        /// <summary>
        /// Starts receiving once the server has subscribed to the events.
        /// </summary>
        internal void Start()
        {
            _connection.Start();
        }

        public void Send(object o)
        {
            _connection.Send(o);
        }

        internal void Close()
        {
            // Passing null marks this as an ordinary close, so Error keeps its null value.
            _connection.Close(null);
        }
    }
}
