using System.Collections.Generic;
using BRARETEC.Communication.Tcp;
using DisplayBoard.Core;

namespace DisplayBoardServer
{
    /// <summary>
    /// The server's settings file.
    /// </summary>
    public class Settings : XmlSettings
    {
        public TcpServerSettings PacketServerSettings { get; set; } = new TcpServerSettings();

        public List<ChannelSettings> Channels { get; set; } = new List<ChannelSettings>();
    }

    /// <summary>
    /// One channel: its layout source and its window.
    /// </summary>
    public class ChannelSettings
    {
        public int ChannelID { get; set; }

        public string Name { get; set; }

        public LayoutSourceMode LayoutSourceMode { get; set; }

        /// <summary>
        /// The layouts' folder in folder mode.
        /// </summary>
        public string WorkDirectory { get; set; }

        /// <summary>
        /// The .dibopkg file in package mode.
        /// </summary>
        public string PackageFilePath { get; set; }

        public double Left { get; set; }

        public double Top { get; set; }

        public double Width { get; set; } = 1920;

        public double Height { get; set; } = 1080;

        /// <summary>
        /// In percent.
        /// </summary>
        public int Brightness { get; set; } = 100;

        public Rotation Rotation { get; set; }

        public bool DisableHighDpiScaling { get; set; }
    }
}
