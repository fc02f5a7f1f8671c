/*
 * Starts the display board server in order: an error handler for the UI thread, a dispatcher
 * SynchronizationContext, the log file, and the cleaning of the layout package runtime folder.
 * Then come the settings, with one default channel on the first start, the shared clock, the main
 * window, one controller per configured channel, and finally the packet server. Everything that
 * posts events gets the same context, so their handlers run on the UI thread. On exit the server
 * stops before the channels close. License checks are forwarded to a LicenseCheck object so pages
 * can ask the App.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using BRARETEC.Communication.Tcp;
using BRARETEC.Exceptions;
using BRARETEC.Logging;
using BRARETEC.SportTime;
using DisplayBoard.Core;
using DisplayBoard.Core.License;
using DisplayBoardServer.Communication;
using DisplayBoardServer.Licensing;
using DisplayBoardServer.Pages;
using DisplayBoardServer.Render.LayoutPackages;

namespace DisplayBoardServer
{
    public partial class App : Application, ILicenseModuleCheck
    {
        private readonly LicenseCheck license = new LicenseCheck();

        /// <summary>
        /// Created in OnStartup and handed to the log and other parts, so that what they raise runs
        /// on the dispatcher thread.
        /// </summary>
        public SynchronizationContext sync;

        public LogFile AppLog { get; private set; }

        public Settings Settings { get; private set; }

        public List<ChannelController> Channels { get; } = new List<ChannelController>();

        public PacketServer PacketServer { get; private set; }

        public string VersionString => Assembly.GetExecutingAssembly().GetName().Version.ToString();

        /// <summary>
        /// LocalApplicationData/Dradetra/DisplayBoard, beside the layout package runtime folder.
        /// </summary>
        private static string DataDirectory => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Dradetra", "DisplayBoard");

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Marking the exception handled keeps an error in a UI handler from ending the
            // application after it has been passed to ExceptionHandler.
            DispatcherUnhandledException += (sender, args) =>
            {
                ExceptionHandler.HandleException(args.Exception);
                args.Handled = true;
            };

            // Has to exist before the log file and the server, which post their events through it.
            sync = new DispatcherSynchronizationContext(Dispatcher);
            AppLog = new LogFile(Path.Combine(DataDirectory, "DisplayBoardServer.log"), sync);
            // Runs at startup before any package is opened, so runtime folders left behind by an
            // earlier run are removed first.
            LayoutPackageRuntime.CleanAll(AppLog);

            var settingsPath = Path.Combine(DataDirectory, "Settings.xml");
            // Checked before Load, because Load creates settings whether or not the file exists.
            var firstStart = !File.Exists(settingsPath);
            Settings = XmlSettings.Load<Settings>(settingsPath);
            if (firstStart)
            {
                var layouts = Path.Combine(DataDirectory, "Layouts");
                Directory.CreateDirectory(layouts);
                // A first start gets one channel whose layouts folder already exists, and it is
                // saved at once so later starts load it from the file.
                Settings.Channels.Add(new ChannelSettings { ChannelID = 1, Name = "Channel 1", WorkDirectory = layouts });
                Settings.Save();
            }

            // Keeps a clock that is already set and creates one only when none exists.
            GlobalClock.ClockInstance ??= new GlobalClock();

            // The main window is shown before the channel controllers are built from the settings.
            MainWindow = new MainWindow();
            MainWindow.Show();
            foreach (var channelSettings in Settings.Channels)
                Channels.Add(new ChannelController(channelSettings));

            PacketServer = new PacketServer();
            // Subscribed before Start, because Start posts the Started event.
            PacketServer.Server.StateChanged += (sender, state) =>
            {
                if (state == ServerState.Started)
                    AppLog.DoLog(LogLevel.Info, ui.server_started_at + " " + Settings.PacketServerSettings.Port);
            };
            // A failed start only writes an error to the log; the application keeps running
            // without the server.
            PacketServer.Server.Start();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Stopping the server first closes every client connection before the channels close.
            PacketServer?.Server.Stop();
            foreach (var channel in Channels)
                channel.Close();
            base.OnExit(e);
        }

        /// <summary>
        /// Every channel whose ChannelID is that number.
        /// </summary>
        public List<ChannelController> GetAllChannelController(int channel)
        {
            // Several channels may share one ID, so all of them are returned; an unknown ID gives
            // an empty list.
            return Channels.Where(c => c.Settings.ChannelID == channel).ToList();
        }

        public bool IsModuleLicensed(string module)
        {
            return license.IsModuleLicensed(module);
        }

        public bool IsAnyModuleLicensed(List<string> modules)
        {
            return license.IsAnyModuleLicensed(modules);
        }
    }
}
