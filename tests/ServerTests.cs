/*
 * Tests of the layout sources. A folder source resolves names to files, strips the x:Class
 * attribute and keeps a layout cached until it is invalidated, and a cache must not keep a load
 * that threw. Layout packages must be refused when their header fails a check, without leaving a
 * runtime folder behind, and CleanAll must remove every runtime folder.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using DisplayBoard.Core.LayoutPackages;
using DisplayBoardServer.Render.LayoutCache;
using DisplayBoardServer.Render.LayoutPackages;
using Newtonsoft.Json;
using Xunit;

namespace DisplayBoard.Tests
{
    public class LayoutSourceTests
    {
        [Fact]
        public void FolderLayoutSourceResolvesLoadsAndCaches()
        {
            var dir = Path.Combine(Path.GetTempPath(), "DisplayBoardTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var file = Path.Combine(dir, "Main.xaml");
            File.WriteAllText(file, "<Grid x:Class=\"Boards.Main\" xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\" />");
            var source = new FolderLayoutSource(dir);

            // The key is resolved from a quoted name to the full path of the .xaml file in the
            // folder.
            var key = source.ResolveLayoutKey("\"Main\"");
            Assert.Equal(file, key);
            Assert.True(source.LayoutExists(key));
            Assert.False(source.LayoutExists("Other"));
            var text = source.LoadLayout(key).XamlText;
            // Removing x:Class leaves its surrounding space behind, hence the two spaces after
            // Grid.
            Assert.StartsWith("<Grid  xmlns:x=", text);
            Assert.DoesNotContain("x:Class", text);
            File.WriteAllText(Path.Combine(dir, "Single.xaml"), "<Grid x:Class='Boards.Single' Tag=\"a\" />");
            // The attribute is removed whether its value is in single or double quotes, and a name
            // without the extension loads too.
            Assert.Equal("<Grid  Tag=\"a\" />", source.LoadLayout("Single").XamlText.Trim());

            File.WriteAllText(file, "<Canvas />");
            // The file changed on disk, but the cached text is still returned.
            Assert.StartsWith("<Grid", source.LoadLayout("Main").XamlText);
            source.InvalidateLayout("Main");
            // After InvalidateLayout the next load reads the file again.
            Assert.StartsWith("<Canvas", source.LoadLayout("Main").XamlText);
        }

        [Fact]
        public void LayoutCacheDoesNotKeepAFailedLoad()
        {
            var cache = new LayoutCache();
            // A factory that throws passes its exception through to the caller.
            Assert.Throws<IOException>(() => cache.GetOrAdd("folder:x", "Main.xaml", () => throw new IOException("locked")));
            var layout = new CachedLayout("folder:x", "Main.xaml", "<Grid />", DateTime.UtcNow);
            // The next request runs the new factory, which shows the failed load was not stored.
            Assert.Same(layout, cache.GetOrAdd("folder:x", "Main.xaml", () => layout));
        }
    }

    /// <summary>
    /// One class, so that its tests of the shared runtime folder do not run side by side.
    /// </summary>
    public class PackageTests
    {
        /// <summary>
        /// The fingerprint the source expects: the SHA-256 of the UTF-8 text of the public key, in
        /// Base64.
        /// </summary>
        private static readonly string Fingerprint =
            LayoutPackageCrypto.ComputeSha256Base64(Encoding.UTF8.GetBytes(LayoutPackageKeys.PublicKeyXml));

        /// <summary>
        /// Counting folders lets a test see whether a refused package left a runtime folder behind.
        /// </summary>
        private static int RuntimeDirectoryCount() =>
            Directory.Exists(LayoutPackageRuntime.RootDirectory) ? Directory.GetDirectories(LayoutPackageRuntime.RootDirectory).Length : 0;

        /// <summary>
        /// Writes a package file holding only a header entry and a definition entry, then expects
        /// opening it to throw with the given text and to create no runtime folder.
        /// </summary>
        private static void AssertRefused(string message, PackageHeader header, byte[] definition)
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + LayoutPackageConstants.FileExtension);
            using (var archive = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                using (var writer = new StreamWriter(archive.CreateEntry(LayoutPackageConstants.HeaderPath).Open()))
                    writer.Write(JsonConvert.SerializeObject(header));
                using (var stream = archive.CreateEntry(LayoutPackageConstants.DefinitionPath).Open())
                    stream.Write(definition, 0, definition.Length);
            }
            var before = RuntimeDirectoryCount();

            var error = Assert.ThrowsAny<Exception>(() => new PackageLayoutSource(path));
            Assert.Contains(message, error.Message);
            Assert.Equal(before, RuntimeDirectoryCount());
        }

        [Fact]
        public void PackagesThatFailTheirChecksAreRefused()
        {
            // A missing package file throws FileNotFoundException before any check of its
            // contents.
            Assert.Throws<FileNotFoundException>(() => new PackageLayoutSource(Path.Combine(Path.GetTempPath(), "missing.dibopkg")));

            var definition = Encoding.UTF8.GetBytes("{\"FormatVersion\":1}");
            var hash = LayoutPackageCrypto.ComputeSha256Base64(definition);
            var header = new PackageHeader
            {
                FormatVersion = 1,
                DefinitionPath = LayoutPackageConstants.DefinitionPath,
                DefinitionSalt = Convert.ToBase64String(new byte[16]),
                DefinitionStoredSha256 = hash,
                DefinitionPlainSha256 = hash,
                DefinitionSignature = Convert.ToBase64String(new byte[512]),
                PublicKeyFingerprint = Fingerprint,
            };
            // Every field but the signature agrees here, so only the signature check can fail.
            AssertRefused("signature is invalid", header, definition);

            header.DefinitionPlainSha256 = LayoutPackageCrypto.ComputeSha256Base64(new byte[0]);
            // Each later step breaks one more field and expects a different message, so the test
            // requires the hash to be checked before the signature.
            AssertRefused("hash mismatch", header, definition);

            header.PublicKeyFingerprint = "another key";
            // Likewise the fingerprint must be checked before the hash.
            AssertRefused("not built for this DisplayBoard public key", header, definition);

            header.FormatVersion = 2;
            // And the format version before everything else.
            AssertRefused("unsupported format version", header, definition);
        }

        [Fact]
        public void CleanAllRemovesTheRuntimeFolders()
        {
            LayoutPackageRuntime.CreateRuntimeDirectory();
            LayoutPackageRuntime.CreateRuntimeDirectory();
            // A null log is accepted.
            LayoutPackageRuntime.CleanAll(null);
            Assert.Equal(0, RuntimeDirectoryCount());
        }
    }
}
