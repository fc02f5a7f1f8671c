/*
 * A window around the settings control whose constructors optionally set a title and hand an
 * object to the embedded grid.
 */
using System.Windows;
using System.Windows.Controls;

namespace BRARETEC.WPF.Controls
{
  public partial class wdSettings : Window
  {
    public wdSettings()
    {
      InitializeComponent();
    }

    public wdSettings(object PropertyGridObject)
    {
      InitializeComponent();
      // This has to follow InitializeComponent, which creates ucSettingsGrid.
      ucSettingsGrid.PropertyGridObject = PropertyGridObject;
    }

    public wdSettings(string Title, object PropertyGridObject)
    {
      InitializeComponent();
      this.Title = Title;
      ucSettingsGrid.PropertyGridObject = PropertyGridObject;
    }
  }
}
