/*
 * Tests of the core helpers: the log file and its sources, the XML settings with their fallbacks,
 * the culture mapping of the UI language, parsing sport times with the running global clock, and
 * reading UI strings from the resource. Each test that touches the disk writes into its own new
 * temporary folder.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using BRARETEC.Logging;
using BRARETEC.SportTime;
using DisplayBoard.Core;
using Xunit;

namespace DisplayBoard.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// A new folder per call means tests running side by side never share a file.
        /// </summary>
        private static string TempFile(string name)
        {
            var dir = Path.Combine(Path.GetTempPath(), "DisplayBoardTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, name);
        }

        /// <summary>
        /// A log source whose Raise lets the test trigger a Log event from outside.
        /// </summary>
        private class Source : ILogSource
        {
            public event LogDelegate Log;
            public void Raise(LogLevel level, string info) => Log?.Invoke(DateTime.Now, level, info);
        }

        [Fact]
        public void LogFileWritesEntriesAndRaisesLog()
        {
            var path = TempFile("app.log");
            var log = new LogFile(path);
            string raised = null;
            // Keeps only the last entry raised, which here comes from the added source.
            log.Log += (t, l, i) => raised = l + " " + i;
            log.DoLog(LogLevel.Warning, "disk full");
            var source = new Source();
            log.AddLogSource(source);
            source.Raise(LogLevel.Error, "from source");
            log.RemoveLogSource(source);
            // Raised after RemoveLogSource, so it must reach neither the file nor the Log event.
            source.Raise(LogLevel.Info, "not logged");

            var lines = File.ReadAllLines(path);
            // Exactly two lines prove that the removed source wrote nothing.
            Assert.Equal(2, lines.Length);
            // Each line ends with a tab, the level, a tab and the text.
            Assert.EndsWith("\tWarning\tdisk full", lines[0]);
            Assert.EndsWith("\tError\tfrom source", lines[1]);
            Assert.Equal("Error from source", raised);
        }

        public class TestSettings : XmlSettings
        {
            public string Name = "default";
            public int Count;
            public override void Init() => Name = "initialised";
        }

        [Fact]
        public void XmlSettingsRoundTripAndFallBackToDefaults()
        {
            var path = TempFile("settings.xml");
            // A missing file gives the values of the field initialisers, so Init is not what fills
            // in a missing file.
            Assert.Equal("default", XmlSettings.Load<TestSettings>(path).Name);

            var settings = XmlSettings.Load<TestSettings>(path);
            settings.Name = "Stadion";
            settings.Count = 3;
            settings.Save();
            var loaded = XmlSettings.Load<TestSettings>(path);
            Assert.Equal("Stadion", loaded.Name);
            Assert.Equal(3, loaded.Count);
            // The loaded object remembers its file, which is why the plain Save above wrote to the
            // same path.
            Assert.Equal(path, loaded.FilePath);

            // A target path inside a file, not a folder, must throw and not fail silently.
            Assert.ThrowsAny<IOException>(() => loaded.Save(Path.Combine(path, "settings.xml")));
            // While another stream holds the file with no sharing, Load must throw instead of
            // falling back to defaults.
            using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                Assert.ThrowsAny<IOException>(() => XmlSettings.Load<TestSettings>(path));

            File.WriteAllText(path, "<not xml");
            // Text that is not XML falls back to an object prepared by Init.
            Assert.Equal("initialised", XmlSettings.Load<TestSettings>(path).Name);
        }

        [Fact]
        public void LanguageMapsCultures()
        {
            // An Austrian German culture maps to German, and a culture with no UI language of its
            // own, here French, falls back to English.
            Assert.Equal(UiLanguage.German, CultureInfo.GetCultureInfo("de-AT").ToUiLanguage());
            Assert.Equal(UiLanguage.English, CultureInfo.GetCultureInfo("fr-FR").ToUiLanguage());
            // Both languages must survive a round trip through their culture.
            Assert.Equal(UiLanguage.German, UiLanguage.German.ToCultureInfo().ToUiLanguage());
            Assert.Equal(UiLanguage.English, UiLanguage.English.ToCultureInfo().ToUiLanguage());
        }

        [Fact]
        public void SportTimeParsesAndGlobalClockRunsOnFromSetTime()
        {
            var time = SportTime.Parse("13:45:12.345");
            // Hours, minutes, seconds and milliseconds are read into the ticks of an equal
            // TimeSpan.
            Assert.Equal(new TimeSpan(0, 13, 45, 12, 345).Ticks, time.Ticks);
            // Text that is not a time gives null, not an exception.
            Assert.Null(SportTime.Parse("late"));

            var clock = new GlobalClock();
            clock.Set(time);
            Thread.Sleep(20);
            var shown = clock.Now.Ticks - time.Ticks;
            // After a 20 ms sleep the clock must be at least 20 ms past the set time, with a wide
            // upper bound for slow test machines.
            Assert.InRange(shown, TimeSpan.FromMilliseconds(20).Ticks, TimeSpan.FromSeconds(5).Ticks);
        }

        [Fact]
        public void UiStringsComeFromTheResource()
        {
            // Expects the German text of the settings string, so the test relies on the resource
            // lookup returning the German entry.
            Assert.Equal("Einstellungen", ui.settings);
        }
    }
}
