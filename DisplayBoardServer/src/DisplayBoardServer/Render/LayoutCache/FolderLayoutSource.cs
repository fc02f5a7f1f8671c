/*
 * Loads XAML layouts from a folder on disk and keeps them in a shared LayoutCache.
 * ResolveLayoutKey turns a layout name into an absolute file path. Each public method resolves its
 * argument before it touches the disk or the cache, so different spellings of one file name share
 * a single cache key of the form SourceId|path. On a cache miss, LoadFromDisk reads the file,
 * strips x:Class attributes and wraps the text in an immutable CachedLayout stamped with its load
 * time.
 */
using System;
using System.IO;
using System.Text;
using DisplayBoard.UiElements;

namespace DisplayBoardServer.Render.LayoutCache
{
    /// <summary>
    /// Snapshot of one loaded layout. Its properties are set only in the constructor, so one cached
    /// instance can be handed to many callers without changing.
    /// </summary>
    public sealed class CachedLayout
    {
        public CachedLayout(string sourceId, string layoutKey, string xamlText, DateTime loadedAtUtc)
        {
            SourceId = sourceId;
            LayoutKey = layoutKey;
            XamlText = xamlText;
            LoadedAtUtc = loadedAtUtc;
        }

        public string SourceId { get; private set; }
        public string LayoutKey { get; private set; }
        public string XamlText { get; private set; }
        public DateTime LoadedAtUtc { get; private set; }
    }

    public sealed class FolderLayoutSource : ILayoutSource
    {
        /// <summary>
        /// The cache this source reads and writes. By default it is the process-wide
        /// LayoutCache.Shared, so two sources over the same folder see the same entries.
        /// </summary>
        private readonly LayoutCache cache;

        public FolderLayoutSource(string workDirectory)
            : this(workDirectory, LayoutCache.Shared)
        {
        }

        public FolderLayoutSource(string workDirectory, LayoutCache cache)
        {
            WorkDirectory = Path.GetFullPath(workDirectory);
            this.cache = cache;
            // Trailing separators are trimmed so that "C:\boards\" and "C:\boards" both give the
            // id "folder:C:\boards", and with it the same cache-key prefix.
            SourceId = "folder:" + WorkDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

        public string SourceId { get; private set; }

        public string WorkDirectory { get; private set; }

        /// <summary>
        /// Removes quotes, places a relative name under WorkDirectory and adds .xaml when the
        /// extension is missing. For example, "\"main\"" with WorkDirectory C:\boards becomes
        /// C:\boards\main.xaml before the final full-path pass.
        /// </summary>
        public string ResolveLayoutKey(string layoutName)
        {
            var name = (layoutName ?? "").Replace("\"", "");

            if (!Path.IsPathRooted(name))
            {
                name = Path.Combine(WorkDirectory, name);
            }

            if (string.IsNullOrWhiteSpace(Path.GetExtension(name)))
            {
                name += ".xaml";
            }

            return Path.GetFullPath(PathConverter.GetFullPath(name, WorkDirectory));
        }

        public bool LayoutExists(string layoutKey)
        {
            return File.Exists(ResolveLayoutKey(layoutKey));
        }

        /// <summary>
        /// The key is resolved first so that the loader closure captures the same path the cache
        /// key uses. The file is read only on a cache miss.
        /// </summary>
        public CachedLayout LoadLayout(string layoutKey)
        {
            var resolvedLayoutKey = ResolveLayoutKey(layoutKey);
            return cache.GetOrAdd(SourceId, resolvedLayoutKey, () => LoadFromDisk(resolvedLayoutKey));
        }

        public void InvalidateLayout(string layoutKey)
        {
            // Drops only this layout's entry for this source, so the next LoadLayout rereads the
            // file.
            cache.Invalidate(SourceId, ResolveLayoutKey(layoutKey));
        }

        public void InvalidateAll()
        {
            // Clears every entry under this SourceId, including entries loaded by other instances
            // for the same folder that share the cache.
            cache.InvalidateSource(SourceId);
        }

        /// <summary>
        /// Compares the resolved paths ignoring case, which matches the comparer of the cache
        /// dictionary.
        /// </summary>
        public bool IsSameLayout(string leftLayoutKey, string rightLayoutKey)
        {
            return string.Equals(
                ResolveLayoutKey(leftLayoutKey),
                ResolveLayoutKey(rightLayoutKey),
                StringComparison.OrdinalIgnoreCase);
        }

        private CachedLayout LoadFromDisk(string layoutKey)
        {
            // LoadedAtUtc records when the file was read, not when the file was last modified.
            return new CachedLayout(SourceId, layoutKey, ReadXamlText(layoutKey), DateTime.UtcNow);
        }

        /// <summary>
        /// Removes the x:Class="..." attribute on each line so the XAML can be loaded without its
        /// code-behind class; the 9 skips past `x:Class="` or `x:Class='` to find the closing quote.
        /// </summary>
        private static string ReadXamlText(string xamlFilename)
        {
            var xamlText = new StringBuilder();

            foreach (var line in File.ReadAllLines(xamlFilename))
            {
                var filteredLine = line;
                var xClassPosition = line.IndexOf("x:Class=", StringComparison.Ordinal);

                if (xClassPosition >= 0)
                {
                    // The character right after x:Class= serves as the closing delimiter, so both
                    // quote styles work. For example, `<Grid x:Class="A.B">` has `x:Class="A.B"`
                    // removed and becomes `<Grid >`.
                    var xClassEndPosition = line.IndexOf(line[xClassPosition + 8], xClassPosition + 9);
                    var xClassText = line.Substring(xClassPosition, xClassEndPosition - xClassPosition + 1);
                    filteredLine = line.Replace(xClassText, "");
                }

                // AppendLine writes each line with the environment newline, so the file's original
                // line endings are not kept.
                xamlText.AppendLine(filteredLine);
            }

            return xamlText.ToString();
        }
    }
}
