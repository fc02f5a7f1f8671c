/*
 * Process-wide store of loaded layouts, keyed by source id and layout key joined with "|" and
 * compared without regard to case. Each entry is a Lazy, so concurrent requests for one key run
 * the loader once. Invalidation only removes keys, and the next request loads the layout again.
 */
using System;
using System.Collections.Concurrent;

namespace DisplayBoardServer.Render.LayoutCache
{
    public sealed class LayoutCache
    {
        private readonly ConcurrentDictionary<string, Lazy<CachedLayout>> layouts =
            new ConcurrentDictionary<string, Lazy<CachedLayout>>(StringComparer.OrdinalIgnoreCase);

        public static readonly LayoutCache Shared = new LayoutCache();

        public CachedLayout GetOrAdd(string sourceId, string layoutKey, Func<CachedLayout> loadLayout)
        {
            var cacheKey = CreateCacheKey(sourceId, layoutKey);
            // ExecutionAndPublication lets only one thread run loadLayout for an entry. Other
            // callers wait and receive the same result.
            var lazyLayout = layouts.GetOrAdd(
                cacheKey,
                key => new Lazy<CachedLayout>(loadLayout, System.Threading.LazyThreadSafetyMode.ExecutionAndPublication));

            try
            {
                return lazyLayout.Value;
            }
            catch
            {
                // A Lazy stores a thrown exception and would rethrow it on every later access.
                // Removing the failed entry lets the next call retry the load.
                layouts.TryRemove(cacheKey, out _);
                throw;
            }
        }

        public void Invalidate(string sourceId, string layoutKey)
        {
            layouts.TryRemove(CreateCacheKey(sourceId, layoutKey), out _);
        }

        public void InvalidateSource(string sourceId)
        {
            // The "|" in the prefix stops "folder:C:\b" from matching keys that belong to
            // "folder:C:\b2".
            var prefix = sourceId + "|";
            // Keys returns a snapshot, so removing entries during the loop does not disturb the
            // enumeration.
            foreach (var layoutKey in layouts.Keys)
            {
                if (layoutKey.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    layouts.TryRemove(layoutKey, out _);
                }
            }
        }

        public void InvalidateAll()
        {
            layouts.Clear();
        }

        private static string CreateCacheKey(string sourceId, string layoutKey)
        {
            return sourceId + "|" + layoutKey;
        }
    }
}
