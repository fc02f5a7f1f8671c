/*
 * Accepts clients on a background thread, wraps each one in a ClientHandler, and forwards their
 * frames as its own ObjectReceived and BytesReceived events. The list of connected clients is
 * shared between the accept thread, the thread of the SynchronizationContext and callers of Send
 * and Stop, so every access takes its lock. A client leaves the list when its connection ends,
 * through Client_ConnectionChanged. State changes and log lines are posted to the context, so with
 * a dispatcher context all handlers run on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BRARETEC.Core;
using BRARETEC.Logging;

namespace BRARETEC.Communication.Tcp
{
    /// <summary>
    /// Listens for clients and exchanges objects with them; events are raised through the
    /// SynchronizationContext when one is given, so that handlers run on its thread.
    /// </summary>
    public class TcpServer : ILogSource
    {
        private readonly SynchronizationContext _sync;
        private readonly List<ClientHandler> _clients = new List<ClientHandler>();
        private readonly TcpServerSettings _settings;
        private TcpListener _listener;

        public event ClientHandlerObjectReceivedDelegateTcp ObjectReceived;
        public event ClientHandlerBytesReceivedDelegateTcp BytesReceived;
        public event ServerClientConnectedDelegateTcp ClientConnected;
        public event ServerClientDisconnectedDelegateTcp ClientDisconnected;
        public event ServerStateChangedDelegateTcp StateChanged;
        public event LogDelegate Log;

        public TcpServer(SynchronizationContext sync, TcpServerSettings settings)
        {
            _sync = sync;
            _settings = settings;
        }

        public void Start()
        {
            // An empty or blank address listens on every local interface; any other text must
            // parse as an IP address, and that parsing is outside the try below.
            var address = string.IsNullOrWhiteSpace(_settings.Address) ? IPAddress.Any : IPAddress.Parse(_settings.Address);
            try
            {
                _listener = new TcpListener(address, _settings.Port);
                _listener.Start();
            }
            catch (SocketException ex)
            {
                // A port that is taken or an address that is not local is reported through Log,
                // and the server stays stopped with no Started event.
                DoLog(LogLevel.Error, "Server could not start on " + address + ":" + _settings.Port + ": " + ex.Message);
                return;
            }
            // The listener is handed to the thread as its argument, so clearing the field in Stop
            // does not disturb the running loop.
            new Thread(Accept) { IsBackground = true }.Start(_listener);
            FrameConnection.Post(_sync, () => StateChanged?.Invoke(this, ServerState.Started));
        }

        public void Stop()
        {
            // Makes Stop safe to call when Start failed or Stop already ran: no second Stopped
            // event is raised.
            if (_listener == null)
                return;
            // Stopping the listener makes the blocked AcceptTcpClient throw, which ends the accept
            // thread.
            _listener.Stop();
            _listener = null;
            lock (_clients)
            {
                // A copy is looped over because, without a context, Close runs
                // Client_ConnectionChanged at once on this thread, which takes the same reentrant
                // lock and removes the client from the list.
                foreach (var client in _clients.ToArray())
                    client.Close();
            }
            FrameConnection.Post(_sync, () => StateChanged?.Invoke(this, ServerState.Stopped));
            DoLog(LogLevel.Info, "Server stopped");
        }

        /// <summary>
        /// Sends to every connected client.
        /// </summary>
        public void Send(object o)
        {
            lock (_clients)
            {
                // Loops over a copy for the same reason as Stop: a failed send closes the client,
                // which may remove it from the list during the loop.
                foreach (var client in _clients.ToArray())
                    client.Send(o);
            }
        }

        private void Accept(object listener)
        {
            try
            {
                while (true)
                {
                    var client = new ClientHandler(_sync, ((TcpListener) listener).AcceptTcpClient());
                    // The handler's events are subscribed before it joins the list and before
                    // Start, so no frame from this client is missed.
                    client.ObjectReceived += (sender, o) => ObjectReceived?.Invoke(sender, o);
                    client.BytesReceived += (sender, bytes) => BytesReceived?.Invoke(sender, bytes);
                    client.ConnectionChanged += Client_ConnectionChanged;
                    lock (_clients)
                        _clients.Add(client);
                    // The connected event is posted before Start, so with an ordered context it
                    // comes before the client's first frame.
                    FrameConnection.Post(_sync, () => ClientConnected?.Invoke(this, client));
                    DoLog(LogLevel.Info, "Client connected: " + client.NetEndPoint);
                    client.Start();
                }
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
            {
                // Stop ended the listener.
            }
        }

        /// <summary>
        /// Runs through the handler's ConnectionChanged, which is posted to the context, so
        /// ClientDisconnected below is raised directly without another post.
        /// </summary>
        private void Client_ConnectionChanged(ClientHandler sender, ConnectionState state)
        {
            lock (_clients)
                _clients.Remove(sender);
            // An error is logged only for connections that ended by a failure; a plain close logs
            // just the disconnect line.
            if (sender.Error != null)
                DoLog(LogLevel.Error, "Client " + sender.NetEndPoint + ": " + sender.Error.Message);
            DoLog(LogLevel.Info, "Client disconnected: " + sender.NetEndPoint);
            ClientDisconnected?.Invoke(this, sender);
        }

        private void DoLog(LogLevel level, string info)
        {
            // The time is taken now, so a log line keeps the moment of the event, not the moment
            // the context gets around to the post.
            var timestamp = DateTime.Now;
            FrameConnection.Post(_sync, () => Log?.Invoke(timestamp, level, info));
        }
    }
}
