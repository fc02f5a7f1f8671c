/*
 * Manages scratch folders for unpacked layout packages under a fixed path in the user's local
 * application-data folder. Each CreateRuntimeDirectory call makes a new, uniquely named folder
 * tagged with a marker file. CleanAll later removes all folders under the root.
 */
using System;
using System.IO;
using BRARETEC.Logging;

namespace DisplayBoardServer.Render.LayoutPackages
{
    internal static class LayoutPackageRuntime
    {
        private const string MarkerFileName = ".displayboard-package-runtime";

        public static string RootDirectory
        {
            get
            {
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Dradetra",
                    "DisplayBoard",
                    "PackageRuntime");
            }
        }

        public static string CreateRuntimeDirectory()
        {
            // The "N" format gives 32 hex digits without dashes, so every call gets a fresh folder
            // name.
            var runtimeDirectory = Path.Combine(RootDirectory, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(runtimeDirectory);
            // The marker file holds the UTC creation time in round-trip "O" format.
            File.WriteAllText(Path.Combine(runtimeDirectory, MarkerFileName), DateTime.UtcNow.ToString("O"));
            return runtimeDirectory;
        }

        public static void CleanAll(LogFile log)
        {
            if (!Directory.Exists(RootDirectory))
            {
                return;
            }

            // Deletes every subfolder recursively, whether or not it holds the marker file. A
            // folder that cannot be deleted is logged as a warning when a log is given, then
            // skipped so the rest are still removed.
            foreach (var runtimeDirectory in Directory.GetDirectories(RootDirectory))
            {
                try
                {
                    Directory.Delete(runtimeDirectory, true);
                }
                catch (Exception ex)
                {
                    if (log != null)
                    {
                        log.DoLog(LogLevel.Warning, "Unable to delete layout package runtime directory: " + runtimeDirectory + " (" + ex.Message + ")");
                    }
                }
            }
        }
    }
}
