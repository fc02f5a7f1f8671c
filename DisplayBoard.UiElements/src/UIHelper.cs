using System.Windows;
using System.Windows.Media;

namespace DisplayBoard.UiElements
{
  public static class UIHelper
  {
    /// <summary>
    /// The nearest visual ancestor of type T, or null.
    /// </summary>
    public static T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
    {
      var parent = VisualTreeHelper.GetParent(child);
      while (parent != null && !(parent is T))
        parent = VisualTreeHelper.GetParent(parent);
      return parent as T;
    }
  }
}
