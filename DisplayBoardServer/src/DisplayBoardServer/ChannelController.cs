using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;
using BRARETEC.Logging;
using DisplayBoard.Communication.Packets;
using DisplayBoard.Core;
using DisplayBoard.UiElements;
using DisplayBoardServer.Pages;
using DisplayBoardServer.Render.LayoutCache;

namespace DisplayBoardServer
{
    /// <summary>
    /// One channel: its window, its layout source and the layouts loaded from it by name, each
    /// with its file name as Tag, so that they can be loaded again from a new package.
    /// </summary>
    public class ChannelController
    {
        private static readonly UniversalValueConverter Converter = new UniversalValueConverter();
        private readonly App app = (App) Application.Current;
        private readonly Dictionary<string, BaseContentControl> layouts = new Dictionary<string, BaseContentControl>(StringComparer.OrdinalIgnoreCase);
        private readonly RenderWindow window;
        private PackageLayoutSourceRegistry.Lease lease;
        private DispatcherTimer playlistTimer;
        private string lastShownLayout;

        public ChannelController(ChannelSettings settings)
        {
            Settings = settings;
            window = new RenderWindow(settings);
            window.Show();
            ChangeBrightness(settings.Brightness, false);
            if (settings.LayoutSourceMode == LayoutSourceMode.Folder)
            {
                Source = new FolderLayoutSource(settings.WorkDirectory);
            }
            else
            {
                PackageLayoutSourceRegistry.PackageChanged += PackageChanged;
                AcquirePackage();
            }
        }

        public ChannelSettings Settings { get; private set; }

        public ILayoutSource Source { get; private set; }

        /// <summary>
        /// Takes a lease on the current version of the package, lets the old one go and loads the
        /// loaded layouts again from the new source.
        /// </summary>
        private async void AcquirePackage()
        {
            try
            {
                var newLease = await PackageLayoutSourceRegistry.AcquireAsync(Settings.PackageFilePath, app.AppLog);
                lease?.Dispose();
                lease = newLease;
                Source = newLease.Source;
                foreach (var layout in layouts.ToList())
                    LoadLayout((string) layout.Value.Tag, layout.Key, false);
            }
            catch (Exception ex)
            {
                Log(LogLevel.Error, "package " + Settings.PackageFilePath + " not loaded (" + ex.Message + ")");
            }
        }

        private void PackageChanged(object sender, PackageLayoutSourceChangedEventArgs e)
        {
            if (PackageLayoutSourceRegistry.IsSamePackagePath(e.PackageFilePath, Settings.PackageFilePath))
                app.sync.Post(_ => AcquirePackage(), null);
        }

        /// <summary>
        /// Keeps the layout under name, or under the file name when name is empty; a layout already
        /// kept under that name is replaced where it is shown.
        /// </summary>
        public void LoadLayout(string fileName, string name, bool show)
        {
            if (string.IsNullOrWhiteSpace(name))
                name = fileName;
            try
            {
                if (Source == null)
                    throw new InvalidOperationException("no layout source");
                var layoutKey = Source.ResolveLayoutKey(fileName);
                if (!Source.LayoutExists(layoutKey))
                    throw new FileNotFoundException("layout not found");

                // The base URI lets a layout's relative paths find the folder or the unpacked package.
                var context = new ParserContext { BaseUri = new Uri(Source.WorkDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar) };
                var control = new BaseContentControl { Tag = fileName, Content = XamlReader.Parse(Source.LoadLayout(layoutKey).XamlText, context) };

                layouts.TryGetValue(name, out var old);
                var index = old == null ? -1 : window.LayoutGrid.Children.IndexOf(old);
                layouts[name] = control;
                if (index >= 0)
                {
                    window.LayoutGrid.Children.RemoveAt(index);
                    window.LayoutGrid.Children.Insert(index, control);
                }
                else if (show)
                {
                    ShowLayout(name, false);
                }
            }
            catch (Exception ex)
            {
                Log(LogLevel.Error, "layout " + fileName + " not loaded (" + ex.Message + ")");
            }
        }

        public void ShowLayout(string name, bool clearOthers)
        {
            if (!layouts.TryGetValue(name ?? "", out var control))
            {
                Log(LogLevel.Warning, "layout " + name + " is not loaded");
                return;
            }
            if (clearOthers)
                window.LayoutGrid.Children.Clear();
            window.LayoutGrid.Children.Remove(control);
            window.LayoutGrid.Children.Add(control);
            lastShownLayout = name;
        }

        public void HideLayout(string name)
        {
            if (layouts.TryGetValue(name ?? "", out var control))
                window.LayoutGrid.Children.Remove(control);
        }

        public void UnloadLayout(string name)
        {
            StopPlaylist();
            HideLayout(name);
            // The source forgets the file too, so loading it again reads what is on disk now.
            if (layouts.TryGetValue(name ?? "", out var control) && layouts.Remove(name ?? ""))
                Source.InvalidateLayout((string) control.Tag);
        }

        public void UnloadAllLayouts()
        {
            Clear();
            layouts.Clear();
            Source?.InvalidateAll();
        }

        /// <summary>
        /// Hides every shown layout and ends a running playlist.
        /// </summary>
        public void Clear()
        {
            StopPlaylist();
            window.LayoutGrid.Children.Clear();
        }

        /// <summary>
        /// The layouts' opacity over the black window; save writes the settings file.
        /// </summary>
        public void ChangeBrightness(int brightness, bool save)
        {
            Settings.Brightness = brightness;
            window.LayoutGrid.Opacity = brightness / 100.0;
            if (save)
                app.Settings.Save();
        }

        public void SetProperty(SetProperty packet)
        {
            foreach (var element in FindElements(packet.Name, packet.ElementName))
            {
                try
                {
                    var property = element.GetType().GetProperty(packet.PropertyName);
                    property.SetValue(element, Converter.Convert(packet.Value, property.PropertyType, null, CultureInfo.CurrentCulture));
                }
                catch (Exception ex)
                {
                    Log(LogLevel.Error, packet.ElementName + "." + packet.PropertyName + " not set (" + ex.Message + ")");
                }
            }
        }

        public void CallMethod(CallMethod packet)
        {
            var parameters = packet.Parameters ?? new object[0];
            foreach (var element in FindElements(packet.Name, packet.ElementName))
            {
                try
                {
                    var method = element.GetType().GetMethods().First(m => m.Name == packet.MethodName && m.GetParameters().Length == parameters.Length);
                    var types = method.GetParameters();
                    method.Invoke(element, parameters.Select((p, i) => Converter.Convert(p, types[i].ParameterType, null, CultureInfo.CurrentCulture)).ToArray());
                }
                catch (Exception ex)
                {
                    Log(LogLevel.Error, packet.ElementName + "." + packet.MethodName + " not called (" + ex.Message + ")");
                }
            }
        }

        /// <summary>
        /// The named element in the named layout, or in every loaded layout when no layout is named.
        /// </summary>
        private List<object> FindElements(string layoutName, string elementName)
        {
            var found = layouts
                .Where(layout => string.IsNullOrWhiteSpace(layoutName) || string.Equals(layout.Key, layoutName, StringComparison.OrdinalIgnoreCase))
                .Select(layout => (layout.Value.Content as FrameworkElement)?.FindName(elementName))
                .Where(element => element != null)
                .ToList();
            if (!found.Any())
                Log(LogLevel.Warning, "element " + elementName + " not found");
            return found;
        }

        /// <summary>
        /// Shows each layout in turn for the packet's duration, round and round, until Clear, an
        /// unload or another playlist.
        /// </summary>
        public void ShowLayoutPlaylist(ShowLayoutPlaylist packet)
        {
            StopPlaylist();
            if (packet.LayoutNames == null || !packet.LayoutNames.Any())
                return;
            var index = 0;
            ShowLayout(packet.LayoutNames[0], true);
            playlistTimer = new DispatcherTimer { Interval = packet.Duration };
            playlistTimer.Tick += (sender, e) =>
            {
                index = (index + 1) % packet.LayoutNames.Count;
                ShowLayout(packet.LayoutNames[index], true);
            };
            playlistTimer.Start();
        }

        private void StopPlaylist()
        {
            playlistTimer?.Stop();
            playlistTimer = null;
        }

        /// <summary>
        /// The state of this channel for that layout, or for the last shown one when null.
        /// </summary>
        public CurrentView GetCurrentViewPacket(string layoutName)
        {
            var name = layoutName ?? lastShownLayout;
            BaseContentControl control = null;
            if (name != null)
                layouts.TryGetValue(name, out control);
            return new CurrentView
            {
                ChannelID = Settings.ChannelID,
                Name = Settings.Name,
                LayoutSourceMode = (int) Settings.LayoutSourceMode,
                LayoutSourceModeName = Settings.LayoutSourceMode.ToString(),
                IsLayoutPackage = Settings.LayoutSourceMode == LayoutSourceMode.Package,
                CurrentLayoutName = name,
                IsLayoutLoaded = control != null,
                IsLayoutShown = control != null && window.LayoutGrid.Children.Contains(control),
                Timestamp = DateTime.Now,
            };
        }

        private void Log(LogLevel level, string text)
        {
            app.AppLog.DoLog(level, "Channel " + Settings.ChannelID + ": " + text);
        }

        public void SendCurrentView()
        {
            app.PacketServer.Send(GetCurrentViewPacket(null));
        }

        public void Close()
        {
            StopPlaylist();
            PackageLayoutSourceRegistry.PackageChanged -= PackageChanged;
            lease?.Dispose();
            window.Close();
        }
    }
}
