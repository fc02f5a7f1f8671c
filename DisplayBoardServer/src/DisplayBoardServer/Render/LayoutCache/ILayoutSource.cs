/*
 * Maps layout names to keys, which callers then check, load as a CachedLayout, invalidate one at a
 * time or all at once, or compare for sameness.
 */
using System.Security.Cryptography;

namespace DisplayBoardServer.Render.LayoutCache;

public interface ILayoutSource
{
    string SourceId { get; }
    string WorkDirectory { get; }
    string ResolveLayoutKey(string layoutName);
    bool LayoutExists(string layoutKey);
    CachedLayout LoadLayout(string layoutKey);
    void InvalidateLayout(string layoutKey);
    void InvalidateAll();
    bool IsSameLayout(string leftLayoutKey, string rightLayoutKey);
}
