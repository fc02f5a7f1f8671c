/*
 * Shares one loaded package layout source per package file among all callers, reference-counting
 * both the callers and each loaded version of the package. AcquireAsync finds or creates a
 * PackageEntry, whose first load also starts a file watcher, and returns a Lease that pins the
 * version current at that moment. File events bump a revision, and after 750 ms with no further
 * events ReloadAsync builds a new version and swaps it in only if nothing changed meanwhile and
 * its SourceId differs, then raises PackageChanged. Every count and field is changed under the one
 * Sync lock, and a version whose count reaches zero has its source invalidated and its runtime
 * directory deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace DisplayBoardServer.Render.LayoutCache;

internal static class PackageLayoutSourceRegistry
{
    /// <summary>
    /// Guards Entries and every mutable field of each entry and version, including all reference
    /// counts.
    /// </summary>
    private static readonly object Sync = new();
    /// <summary>
    /// Keyed by full path compared case-insensitively, matching IsSamePackagePath.
    /// </summary>
    private static readonly Dictionary<string, PackageEntry> Entries =
        new(StringComparer.OrdinalIgnoreCase);

    internal sealed class Lease : IDisposable
    {
        private PackageEntry? entry;
        private readonly PackageVersion version;

        internal Lease(PackageEntry entry, PackageVersion version, PackageLayoutSource source)
        {
            this.entry = entry;
            this.version = version;
            Source = source;
        }

        public PackageLayoutSource Source { get; }
        internal PackageEntry? Owner => entry;
        internal PackageVersion Version => version;

        public void Dispose()
        {
            // Exchange turns a second Dispose into a no-op, so the counts are released only once.
            var leaseEntry = Interlocked.Exchange(ref entry, null);
            if (leaseEntry is not null) Release(leaseEntry, version);
        }
    }

    internal sealed class PackageVersion
    {
        public readonly Task<PackageLayoutSource> LoadTask;
        public Task? CleanupTask;
        /// <summary>
        /// Starts at 1 for the owner's hold: the entry through Current, or ReloadAsync for a
        /// replacement. Cleanup starts when the count reaches 0.
        /// </summary>
        public int References = 1;
        public PackageVersion(Task<PackageLayoutSource> task) { LoadTask = task; }
    }

    internal sealed class PackageEntry
    {
        public readonly string Path;
        private readonly BRARETEC.Logging.LogFile? log;
        public PackageVersion Current = null!;
        /// <summary>
        /// Counts leases plus acquisitions still awaiting the load; the entry is removed when this
        /// reaches 0.
        /// </summary>
        public int Users;
        public bool Disposed;
        private FileSystemWatcher? watcher;
        private Timer? reloadTimer;
        private bool reloading;
        /// <summary>
        /// Bumped by each watcher event; ReloadAsync compares it before and after to detect events
        /// that arrived during a reload.
        /// </summary>
        private long revision;

        public PackageEntry(string path, BRARETEC.Logging.LogFile? log)
        {
            Path = path;
            this.log = log;
        }

        /// <summary>
        /// Enables the watcher before the first load so that edits made during loading still
        /// schedule a reload. If enabling throws, the watcher is disposed and no load starts.
        /// </summary>
        public PackageLayoutSource PrepareInitial()
        {
            var newWatcher = new FileSystemWatcher(
                System.IO.Path.GetDirectoryName(Path)!,
                System.IO.Path.GetFileName(Path))
            {
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size |
                               NotifyFilters.LastWrite | NotifyFilters.CreationTime
            };
            newWatcher.Changed += Changed;
            newWatcher.Created += Changed;
            newWatcher.Deleted += Changed;
            newWatcher.Renamed += Changed;
            try
            {
                newWatcher.EnableRaisingEvents = true;
                lock (Sync) watcher = newWatcher;
            }
            catch
            {
                newWatcher.Dispose();
                throw;
            }
            return Prepare();
        }

        private PackageLayoutSource Prepare()
        {
            log?.DoLog(BRARETEC.Logging.LogLevel.Info, $"Package preparation started: {Path}");
            try
            {
                // Makes up to 20 attempts. An IOException on attempts 0 to 18 waits 150 ms and
                // retries; a 20th IOException, or any other exception, is logged by the outer
                // handler and rethrown.
                for (int attempt = 0; ; attempt++)
                {
                    try { return new PackageLayoutSource(Path, log); }
                    catch (IOException) when (attempt < 19) { Thread.Sleep(150); }
                }
            }
            catch (Exception ex)
            {
                log?.DoLog(BRARETEC.Logging.LogLevel.Error,
                    $"Package preparation failed: {Path} ({ex.Message})");
                throw;
            }
        }

        private void Changed(object sender, FileSystemEventArgs e)
        {
            lock (Sync)
            {
                if (Disposed) return;
                revision++;
                ScheduleReload();
            }
        }

        /// <summary>
        /// Debounces events, each of which restarts a one-shot 750 ms countdown, so a burst of
        /// writes yields one reload 750 ms after the last event. Call only while holding Sync.
        /// </summary>
        private void ScheduleReload()
        {
            if (reloadTimer is null) reloadTimer = new Timer(_ => _ = ReloadAsync(), null, 750,
                Timeout.Infinite);
            else reloadTimer.Change(750, Timeout.Infinite);
        }

        internal async Task ReloadAsync()
        {
            PackageVersion previous;
            long observedRevision;
            lock (Sync)
            {
                // Only one reload runs at a time. A call skipped here is still covered, because
                // the running reload reschedules itself in finally when the revision has moved.
                if (Disposed || reloading) return;
                reloading = true;
                observedRevision = revision;
                previous = Current;
                // The extra reference keeps the previous version from being cleaned up while this
                // reload still uses its source; finally releases it.
                previous.References++;
            }
            PackageVersion? replacement = null;
            try
            {
                PackageLayoutSource oldSource = await previous.LoadTask.ConfigureAwait(false);
                replacement = new PackageVersion(Task.Run(Prepare));
                PackageLayoutSource newSource = await replacement.LoadTask.ConfigureAwait(false);
                bool changed = false;
                lock (Sync)
                {
                    // Swaps only if no event arrived since the reload began, in which case another
                    // reload follows, and only if the SourceId differs. Otherwise the replacement
                    // is dropped.
                    if (!Disposed && observedRevision == revision &&
                        !string.Equals(oldSource.SourceId, newSource.SourceId, StringComparison.Ordinal))
                    {
                        var replaced = Current;
                        // The replacement's initial reference becomes the entry's hold, and
                        // nulling it keeps finally from releasing it. The entry's hold on the
                        // replaced version is then dropped.
                        Current = replacement;
                        replacement = null;
                        ReleaseVersion(replaced);
                        changed = true;
                    }
                }
                // Raised after leaving the lock, so handlers never run while Sync is held.
                if (changed)
                    PackageChanged?.Invoke(null, new PackageLayoutSourceChangedEventArgs(
                        Path, oldSource.SourceId, newSource.SourceId));
            }
            catch (Exception ex)
            {
                // A failed rebuild, or a previous version that never loaded, leaves Current
                // unchanged.
                log?.DoLog(BRARETEC.Logging.LogLevel.Error,
                    $"Package reload failed; retaining previous source: {Path} ({ex.Message})");
            }
            finally
            {
                lock (Sync)
                {
                    // Releases a replacement that was not adopted, which drops its count to 0 and
                    // cleans it up, and releases the extra reference on previous.
                    if (replacement is not null) ReleaseVersion(replacement);
                    ReleaseVersion(previous);
                    reloading = false;
                    if (!Disposed && revision != observedRevision) ScheduleReload();
                }
            }
        }

        /// <summary>
        /// Runs after Disposed is set, so Changed and ReloadAsync create no new timer afterwards.
        /// The watcher and timer are detached under the lock and disposed outside it.
        /// </summary>
        public void DisposeWatcher()
        {
            FileSystemWatcher? w;
            Timer? t;
            lock (Sync)
            {
                w = watcher;
                t = reloadTimer;
                watcher = null;
                reloadTimer = null;
            }
            t?.Dispose();
            w?.Dispose();
        }
    }

    public static event EventHandler<PackageLayoutSourceChangedEventArgs>? PackageChanged;

    public static async Task<Lease> AcquireAsync(string packageFilePath, BRARETEC.Logging.LogFile? log)
    {
        // Normalizing the path lets different spellings of one file share an entry.
        string path = Path.GetFullPath(packageFilePath);
        PackageEntry entry;
        PackageVersion version;
        lock (Sync)
        {
            if (!Entries.TryGetValue(path, out entry!))
            {
                entry = new PackageEntry(path, log);
                Entries.Add(path, entry);
                // Task.Run only queues the first load, so the lock is not held during file access,
                // and concurrent first callers all await this same task.
                entry.Current = new PackageVersion(Task.Run(entry.PrepareInitial));
            }
            entry.Users++;
            version = entry.Current;
            // Example: a new entry's version holds 1 for the entry plus 1 here, giving 2. When the
            // only lease is disposed this falls to 1 and Users falls to 0, and releasing Current
            // brings it to 0 and starts cleanup.
            version.References++;
        }
        try
        {
            PackageLayoutSource source = await version.LoadTask.ConfigureAwait(false);
            return new Lease(entry, version, source);
        }
        catch
        {
            // A failed load still drops this caller's user count and reference. If this was the
            // last user, the entry is removed and the next acquire starts a fresh load.
            Release(entry, version);
            throw;
        }
    }

    /// <summary>
    /// Returns false when either path is null or blank; otherwise compares full paths
    /// case-insensitively, as Entries does.
    /// </summary>
    public static bool IsSamePackagePath(string? left, string? right)
        => !string.IsNullOrWhiteSpace(left) && !string.IsNullOrWhiteSpace(right) &&
           string.Equals(Path.GetFullPath(left), Path.GetFullPath(right),
               StringComparison.OrdinalIgnoreCase);

    public static bool IsCurrent(Lease lease)
    {
        // Returns false once the entry is disposed or a reload has swapped in a newer version,
        // which tells the lease holder its source is stale.
        lock (Sync) return lease.Owner is { Disposed: false } && ReferenceEquals(lease.Owner.Current, lease.Version);
    }

    private static void Release(PackageEntry entry, PackageVersion version)
    {
        lock (Sync)
        {
            ReleaseVersion(version);
            if (--entry.Users != 0) return;
            Entries.Remove(entry.Path);
            entry.Disposed = true;
            ReleaseVersion(entry.Current);
        }
        // Watcher and timer disposal runs on the thread pool, outside the lock.
        _ = Task.Run(entry.DisposeWatcher);
    }

    /// <summary>
    /// Call only while holding Sync.
    /// </summary>
    private static void ReleaseVersion(PackageVersion version)
    {
        if (--version.References != 0) return;
        // Cleanup waits for the load to finish, so a version released while still loading is
        // cleaned up afterwards.
        version.CleanupTask = version.LoadTask.ContinueWith(task =>
        {
            // A faulted or canceled load has nothing to clean up; reading Exception marks the
            // fault as observed.
            if (task.Status != TaskStatus.RanToCompletion) { _ = task.Exception; return; }
            var source = task.GetAwaiter().GetResult();
            source.InvalidateAll();
            source.DeleteRuntimeDirectory();
        }, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);
    }
}
