/*
 * Connects to the server's port and exchanges objects with it over a FrameConnection, raising its
 * events through the SynchronizationContext it was given. Connect blocks until the socket is open,
 * announces Connected, and only then starts receiving, so Connected comes before any received
 * frame when the context runs posts in order. Disconnect and a lost connection both end in a
 * single Disconnected event.
 */
using System.Threading;
using BRARETEC.Core;

namespace BRARETEC.Communication.Tcp
{
    /// <summary>
    /// The client side of the TcpServer's protocol, for the programs that control the server.
    /// </summary>
    public class TcpClient
    {
        private readonly SynchronizationContext _sync;
        private FrameConnection _connection;

        public event ClientObjectReceivedDelegateTcp ObjectReceived;
        public event ClientBytesReceivedDelegateTcp BytesReceived;
        public event ClientConnectionChangedDelegateTcp ConnectionChanged;

        public TcpClient(SynchronizationContext sync)
        {
            _sync = sync;
        }

        public void Connect(string host, int port)
        {
            var client = new System.Net.Sockets.TcpClient();
            // Blocks the caller until the connection is made; a refused connection throws here,
            // before any event is raised.
            client.Connect(host, port);
            _connection = new FrameConnection(client, _sync,
                (bytes, o) =>
                {
                    BytesReceived?.Invoke(this, bytes);
                    ObjectReceived?.Invoke(this, o);
                },
                error => ConnectionChanged?.Invoke(this, ConnectionState.Disconnected));
            // Posted before Start, so with a context that runs posts in order the Connected event
            // comes before the first received frame.
            FrameConnection.Post(_sync, () => ConnectionChanged?.Invoke(this, ConnectionState.Connected));
            _connection.Start();
        }

        public void Disconnect()
        {
            // Does nothing when Connect was never called; repeated calls close only once.
            _connection?.Close(null);
        }

        public void Send(object o)
        {
            _connection.Send(o);
        }
    }
}
