using System.Windows;
using System.Windows.Controls;
using DisplayBoard.Core.License;

namespace DisplayBoard.UiElements
{
  /// <summary>
  /// Hosts one layout on a channel; the elements of the layout find it in the visual tree.
  /// </summary>
  public class BaseContentControl : ContentControl
  {
    /// <summary>
    /// Answers through the running application's licence check, and false where there is none.
    /// </summary>
    public bool IsModuleLicensed(string module)
    {
      return Application.Current is ILicenseModuleCheck licenseCheck && licenseCheck.IsModuleLicensed(module);
    }
  }
}
