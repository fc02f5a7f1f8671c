using System;
using System.Collections.Generic;

namespace DisplayBoard.Communication.Packets
{
    /// <summary>
    /// Sent by the server to each client that connects.
    /// </summary>
    [Serializable]
    public class ServerInfo
    {
        public string ApllicationVersion { get; set; }

        /// <summary>
        /// ID and name of each channel.
        /// </summary>
        public List<Tuple<int, string>> Channels { get; set; } = new List<Tuple<int, string>>();
    }

    /// <summary>
    /// Sets the server's clock, by Ticks when they are set, else by the formatted time.
    /// </summary>
    [Serializable]
    public class SetServerTimeOfDay
    {
        public long Ticks { get; set; }

        public string FormattedTimeOfDay { get; set; }
    }

    /// <summary>
    /// Introduces a client; the server answers with the channel's current view.
    /// </summary>
    [Serializable]
    public class ClientInfo
    {
        public int Channel { get; set; }

        public string Name { get; set; }

        public string ApplicationName { get; set; }

        public string ApllicationVersion { get; set; }
    }

    /// <summary>
    /// Asks for a channel's current view, for this client or for all.
    /// </summary>
    [Serializable]
    public class RequestCurrentView
    {
        public int Channel { get; set; }

        public bool SendToAllClients { get; set; }
    }

    /// <summary>
    /// The state of a channel that the server reports.
    /// </summary>
    [Serializable]
    public class CurrentView : ChannelStatus
    {
    }
}
