/*
 * Receives deserialized packets from a TcpServer and turns each into calls on the application's
 * channel controllers or on the global clock. The constructor builds the server from the App's
 * sync object and packet-server settings, registers it as a log source and subscribes to its
 * events. Incoming objects go to Process, which picks a handler by runtime type; each handler
 * looks up its target controllers by the packet's Channel and applies the command to all of them.
 * Newly connected clients are greeted with a ServerInfo listing every channel, and clock updates
 * share LastSetServerTimeOfDayPacket to skip repeats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using DisplayBoard.Communication.Packets;

using DisplayBoardServer.Render;

using BRARETEC.Communication.Tcp;
using BRARETEC.Logging;

namespace DisplayBoardServer.Communication {
    public class PacketServer {

        public TcpServer Server { get; private set; }
        public App app { get; private set; }

        public PacketServer() {

            // The explicit cast requires Application.Current to be this program's App; any other
            // application type throws InvalidCastException here.
            app = (App)Application.Current;

            Server = new TcpServer(app.sync, app.Settings.PacketServerSettings);
            app.AppLog.AddLogSource(Server);            

            // Handlers are attached only after app and Server are assigned, so no event can reach
            // this object half-built.
            Server.ObjectReceived += Server_ObjectReceived;
            Server.BytesReceived += ServerOnBytesReceived;
            Server.ClientConnected += Server_ClientConnected;
        }

        /// <summary>
        /// Replies only to the connecting handler, with the version string and one (ChannelID,
        /// Name) pair per entry in app.Channels, in that collection's order.
        /// </summary>
        private void Server_ClientConnected(TcpServer sender, ClientHandler handler) {            
            ServerInfo info = new ServerInfo() {
                ApllicationVersion = app.VersionString,
            };
            foreach (ChannelController c in app.Channels) {
                Tuple<int, string> channelInfo = new Tuple<int, string>(c.Settings.ChannelID, c.Settings.Name);
                info.Channels.Add(channelInfo);
            }
            handler.Send(info);
        }

        /// <summary>
        /// Drops null silently; anything else goes to TcpServer.Send rather than to a single
        /// ClientHandler, unlike the per-client replies below.
        /// </summary>
        public void Send(object packet) {
            if (packet != null) {
                Server.Send(packet);
            }
        }

        private void ServerOnBytesReceived(ClientHandler sender, byte[] bytes) {
        }

        /// <summary>
        /// The sender is passed along so handlers such as OnClientInfo and OnRequestCurrentView can
        /// reply to it directly.
        /// </summary>
        private void Server_ObjectReceived(ClientHandler sender, object o) {
            Process(sender, o);
        }

        /// <summary>
        /// Dispatches on runtime type with a chain of as-casts; the first match runs its handler
        /// and returns, so an object matching several types only reaches the earliest. Null or
        /// unknown objects fall through and are ignored without error.
        /// </summary>
        private void Process(ClientHandler client, object packet) {
            SetServerTimeOfDay serverTimeOfDay = packet as SetServerTimeOfDay;
            if (serverTimeOfDay != null) {
                OnSetServerTimeOfDay(serverTimeOfDay);
                return;
            }

            // A List<object> is a batch whose items are processed in list order by recursion, so
            // nested lists flatten. Example: [SetBrightness, [LoadLayout, ShowLayout]] sets
            // brightness, then loads, then shows, all with the same client.
            List<object> collection = packet as List<object>;
            if (collection != null) {
                foreach (object item in collection) {
                    Process(client, item);
                }
                return;
            }


            SetBrightness setBrightness = packet as SetBrightness;
            if (setBrightness != null) {
                OnChangeBrightness(setBrightness);
                return;
            }

            LoadLayout loadLayout = packet as LoadLayout;
            if (loadLayout != null) {
                OnLoadLayout(loadLayout);
                return;
            }

            ShowLayout showLayout = packet as ShowLayout;
            if (showLayout != null) {
                OnShowLayout(showLayout);
                return;
            }

            HideLayout hideLayout = packet as HideLayout;
            if (hideLayout != null) {
                OnHideLayout(hideLayout);
                return;
            }

            UnloadLayout unloadLayout = packet as UnloadLayout;
            if (unloadLayout != null) {
                OnUnloadLayout(unloadLayout);
                return;
            }

            Clear clearPacket = packet as Clear;
            if (clearPacket != null) {
                OnClear(clearPacket);
                return;
            }

            SetProperty setProperty = packet as SetProperty;
            if (setProperty != null) {
                OnSetProperty(setProperty);
                return;
            }

            CallMethod callMethod = packet as CallMethod;
            if (callMethod != null) {
                OnCallMethod(callMethod);
                return;
            }

            ShowLayoutPlaylist showLayoutPlaylist = packet as ShowLayoutPlaylist;
            if (showLayoutPlaylist != null) {
                OnShowLayoutPlaylist(showLayoutPlaylist);
                return;
            }

            ClientInfo clientInfo = packet as ClientInfo;
            if (clientInfo != null) {
                OnClientInfo(clientInfo, client);
                return;
            }

            RequestCurrentView requestCurrentView = packet as RequestCurrentView;
            if (requestCurrentView != null) {
                OnRequestCurrentView(requestCurrentView, client);
                return;
            }
        }

        /// <summary>
        /// Last time-of-day packet handled, compared by Ticks and FormattedTimeOfDay to skip exact
        /// repeats; it is set even when the packet changed no clock.
        /// </summary>
        protected SetServerTimeOfDay LastSetServerTimeOfDayPacket;
        private void OnChangeBrightness(SetBrightness packet) {
            // GetAllChannelController may give null or an empty list for a Channel; every handler
            // below returns early in that case and does nothing.
            List<ChannelController> controllers = app.GetAllChannelController(packet.Channel);
            if (controllers == null || !controllers.Any()) {
                return;
            }
            foreach (ChannelController c in controllers) {
                c.ChangeBrightness(packet.Brightness, false);
            }
        }

        private void OnLoadLayout(LoadLayout packet) {
            List<ChannelController> controllers = app.GetAllChannelController(packet.Channel);
            if (controllers == null || !controllers.Any()) {
                return;
            }
            foreach (ChannelController c in controllers) {
                c.LoadLayout(packet.FileName, packet.Name, false);
                // With SendCurrenView set, each controller pushes its view right after its own
                // change, before the next controller is touched.
                if (packet.SendCurrenView) {
                    c.SendCurrentView();
                }
            }
        }

        private void OnShowLayout(ShowLayout packet) {
            List<ChannelController> controllers = app.GetAllChannelController(packet.Channel);
            if (controllers == null || !controllers.Any()) {
                return;
            }
            foreach (ChannelController c in controllers) {
                c.ShowLayout(packet.Name, packet.ClearOthers);
                if (packet.SendCurrenView) {
                    c.SendCurrentView();
                }
            }
        }

        private void OnHideLayout(HideLayout packet) {
            List<ChannelController> controllers = app.GetAllChannelController(packet.Channel);
            if (controllers == null || !controllers.Any()) {
                return;
            }
            foreach (ChannelController c in controllers) {
                c.HideLayout(packet.Name);
                if (packet.SendCurrenView) {
                    c.SendCurrentView();
                }
            }
        }

        private void OnUnloadLayout(UnloadLayout packet) {
            List<ChannelController> controllers = app.GetAllChannelController(packet.Channel);
            if (controllers == null || !controllers.Any()) {
                return;
            }
            // A null, empty or whitespace Name means every layout: Name " " calls UnloadAllLayouts
            // on each controller, while "Main" unloads only that layout.
            bool isAllFlag = string.IsNullOrWhiteSpace(packet.Name);
            foreach (ChannelController c in controllers) {
                if (isAllFlag) {
                    c.UnloadAllLayouts();
                } else {
                    c.UnloadLayout(packet.Name);
                }
                if (packet.SendCurrenView) {
                    c.SendCurrentView();
                }
            }
        }

        private void OnClear(Clear packet) {
            List<ChannelController> controllers = app.GetAllChannelController(packet.Channel);
            if (controllers == null || !controllers.Any()) {
                return;
            }
            foreach (ChannelController c in controllers) {
                c.Clear();
                if (packet.SendCurrenView) {
                    c.SendCurrentView();
                }
            }
        }

        /// <summary>
        /// The whole packet is handed to each controller; this handler and OnCallMethod never call
        /// SendCurrentView themselves.
        /// </summary>
        private void OnSetProperty(SetProperty packet) {
            List<ChannelController> controllers = app.GetAllChannelController(packet.Channel);
            if (controllers == null || !controllers.Any()) {
                return;
            }
            foreach (ChannelController c in controllers) {
                c.SetProperty(packet);            
            }
        }

        private void OnCallMethod(CallMethod packet) {
            List<ChannelController> controllers = app.GetAllChannelController(packet.Channel);
            if (controllers == null || !controllers.Any()) {
                return;
            }
            foreach (ChannelController c in controllers) {
                c.CallMethod(packet);
            }
        }

        private void OnShowLayoutPlaylist(ShowLayoutPlaylist packet) {
            List<ChannelController> controllers = app.GetAllChannelController(packet.Channel);
            if (controllers == null || !controllers.Any()) {
                return;
            }
            foreach (ChannelController c in controllers) {
                c.ShowLayoutPlaylist(packet);
                if (packet.SendCurrenView) {
                    c.SendCurrentView();
                }
            }
        }

        /// <summary>
        /// Logs only when the Channel resolves to controllers, then answers just this client with
        /// each controller's current view, skipping null views; a null client receives nothing.
        /// </summary>
        private void OnClientInfo(ClientInfo packet, ClientHandler client) {
            List<ChannelController> controllers = app.GetAllChannelController(packet.Channel);
            if (controllers == null || !controllers.Any()) {
                return;
            }
            app.AppLog.DoLog(LogLevel.Info, string.Format("ClientInfo: {0} ({1}: {2}) on C. {3}", packet.Name, packet.ApplicationName, packet.ApllicationVersion, packet.Channel));
            foreach (ChannelController c in controllers) {
                CurrentView view = c.GetCurrentViewPacket(null);
                if (view != null) {
                    client?.Send(view);
                }
            }
        }

        private void OnRequestCurrentView(RequestCurrentView packet, ClientHandler client) {
            List<ChannelController> controllers = app.GetAllChannelController(packet.Channel);
            if (controllers == null || !controllers.Any()) {
                return;
            }
            foreach (ChannelController c in controllers) {
                // SendToAllClients makes the controller publish through its own SendCurrentView
                // instead of replying; otherwise the view goes only to the requesting client.
                if (packet.SendToAllClients) { 
                    c.SendCurrentView();
                    continue;
                }
                CurrentView view = c.GetCurrentViewPacket(null);
                if (view != null) {
                    client?.Send(view);
                }
            }
        }

        private void OnSetServerTimeOfDay(SetServerTimeOfDay packet) {
            // Skips null packets and exact repeats of the previous one (same Ticks and same
            // FormattedTimeOfDay, two nulls counting as equal), so a resent time does not set the
            // clock again.
            if (packet == null || (LastSetServerTimeOfDayPacket != null && packet.Ticks == LastSetServerTimeOfDayPacket.Ticks && string.Equals(packet.FormattedTimeOfDay, LastSetServerTimeOfDayPacket.FormattedTimeOfDay))) {
                return;
            }
            // Ticks take precedence: any value other than 0 and Int64.MinValue, negatives
            // included, is used directly. Example: Ticks 0 with text parses the text; Ticks 5
            // ignores the text.
            if (packet.Ticks > Int64.MinValue && packet.Ticks != 0) {
                BRARETEC.SportTime.SportTime st = BRARETEC.SportTime.SportTime.FromTicks(packet.Ticks);
                BRARETEC.SportTime.GlobalClock.ClockInstance?.Set(st);
            } else if (!string.IsNullOrWhiteSpace(packet.FormattedTimeOfDay)) {
                BRARETEC.SportTime.SportTime st = BRARETEC.SportTime.SportTime.Parse(packet.FormattedTimeOfDay);
                // A parse giving null or non-positive ticks leaves the clock untouched.
                if (st != null && st.Ticks > 0) {
                    BRARETEC.SportTime.GlobalClock.ClockInstance?.Set(st);
                }               
            }
            // Recorded even when no branch set the clock, so the same unusable packet is skipped
            // next time.
            LastSetServerTimeOfDayPacket = packet;
        }
    }
}
