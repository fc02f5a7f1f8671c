/*
 * Runs a real server and client over loopback. It finds a free port, connects, sends a list of
 * packets one way and server info the other, disconnects and checks that the server reports the
 * same handler it announced. Then it shows that stopping the server disconnects a connected
 * client. With no SynchronizationContext the events fire on socket threads, so each is caught in a
 * TaskCompletionSource and waited for with a timeout.
 */
using System.Collections.Generic;
using System.Net;
using TcpListener = System.Net.Sockets.TcpListener;
using System.Threading.Tasks;
using BRARETEC.Communication.Tcp;
using BRARETEC.Core;
using DisplayBoard.Communication.Packets;
using Xunit;

namespace DisplayBoard.Tests
{
    public class TcpTests
    {
        /// <summary>
        /// Waits up to five seconds, so a missing event fails the test instead of hanging it.
        /// </summary>
        private static T Await<T>(TaskCompletionSource<T> source)
        {
            Assert.True(source.Task.Wait(5000), "timed out");
            return source.Task.Result;
        }

        [Fact]
        public void ClientAndServerExchangePackets()
        {
            // Port 0 lets the system pick a free port, which is read back and released for the
            // server to use.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint) listener.LocalEndpoint).Port;
            listener.Stop();

            var server = new TcpServer(null, new TcpServerSettings { Address = "127.0.0.1", Port = port });
            var connected = new TaskCompletionSource<ClientHandler>();
            var received = new TaskCompletionSource<object>();
            var disconnected = new TaskCompletionSource<ClientHandler>();
            // TrySetResult keeps only the first event and ignores any later ones.
            server.ClientConnected += (s, handler) => connected.TrySetResult(handler);
            server.ObjectReceived += (s, o) => received.TrySetResult(o);
            server.ClientDisconnected += (s, handler) => disconnected.TrySetResult(handler);
            server.Start();
            try
            {
                var client = new TcpClient(null);
                var clientReceived = new TaskCompletionSource<object>();
                client.ObjectReceived += (s, o) => clientReceived.TrySetResult(o);
                client.Connect("127.0.0.1", port);
                var handler = Await(connected);

                // The whole list is one object, so it arrives as one frame and a single
                // ObjectReceived.
                client.Send(new List<object>
                {
                    new LoadLayout { Channel = 1, FileName = "Main.xaml", Name = "main" },
                    new ShowLayout { Channel = 1, Name = "main", ClearOthers = true },
                });
                var packets = Assert.IsType<List<object>>(Await(received));
                var load = Assert.IsType<LoadLayout>(packets[0]);
                Assert.Equal("Main.xaml", load.FileName);
                Assert.Equal("main", load.Name);
                Assert.True(Assert.IsType<ShowLayout>(packets[1]).ClearOthers);

                server.Send(new ServerInfo { ApllicationVersion = "1.2" });
                Assert.Equal("1.2", Assert.IsType<ServerInfo>(Await(clientReceived)).ApllicationVersion);

                // The server sees the end of the stream and reports the handler it announced when
                // the client connected.
                client.Disconnect();
                Assert.Same(handler, Await(disconnected));

                var second = new TcpClient(null);
                var secondState = new TaskCompletionSource<ConnectionState>();
                second.ConnectionChanged += (s, state) => { if (state == ConnectionState.Disconnected) secondState.TrySetResult(state); };
                second.Connect("127.0.0.1", port);
                // Stopping the server closes its side of the second connection, which the client
                // reports as Disconnected.
                server.Stop();
                Await(secondState);
            }
            finally
            {
                // Runs again after a successful test, where Stop returns at once because the
                // listener is already cleared.
                server.Stop();
            }
        }
    }
}
