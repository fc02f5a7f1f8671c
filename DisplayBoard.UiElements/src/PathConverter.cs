using System.IO;

namespace DisplayBoard.UiElements
{
  public static class PathConverter
  {
    /// <summary>
    /// A relative path is taken under the work directory; a rooted one stays as it is.
    /// </summary>
    public static string GetFullPath(string path, string workDirectory)
    {
      return Path.IsPathRooted(path) ? path : Path.Combine(workDirectory, path);
    }
  }
}
