/*
 * Hosts a Windows Forms PropertyGrid inside a WPF user control and exposes two dependency
 * properties that feed the grid's SelectedObject. PropertyGridObject forwards every change, null
 * included, while SelectedObject ignores null, so the grid keeps whatever object it last showed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PropertyGrid = System.Windows.Forms.PropertyGrid;

namespace BRARETEC.WPF.Controls
{
  /// <summary>
  /// Interaction logic for ucSettings.xaml
  /// </summary>
  public partial class ucSettings : UserControl
  {
    public static DependencyProperty PropertyGridObjectProperty =
    DependencyProperty.Register(
    "PropertyGridObject",
    typeof(object),
    typeof(ucSettings), new PropertyMetadata(null, OnPropertyGridObjectPropertyChanged));

    PropertyGrid _propertygrid;
    public PropertyGrid PropertyGrid { get { return _propertygrid; } }

    public object PropertyGridObject
    {
      get { return GetValue(PropertyGridObjectProperty); }
      set { SetValue(PropertyGridObjectProperty, value); }
    }

    public static readonly DependencyProperty SelectedObjectProperty =
          DependencyProperty.Register(
         "SelectedObject", typeof(object), typeof(ucSettings),
         new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnSourceItemChanged)));

    public ucSettings()
    {
      InitializeComponent();
      // The grid is created after InitializeComponent because the named host element only exists
      // once the markup has loaded.
      _propertygrid = new PropertyGrid();
      this.winformhost.Child = _propertygrid;
    }

    /// <summary>
    /// Passes the new value on without a check, so setting PropertyGridObject to null clears the
    /// grid.
    /// </summary>
    static void OnPropertyGridObjectPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
    {
      ((ucSettings)source).PropertyGrid.SelectedObject = e.NewValue;
    }

    public object SelectedObject
    {
      get { return GetValue(SelectedObjectProperty); }
      set { SetValue(SelectedObjectProperty, value); }
    }

    private static void OnSourceItemChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      var ctrl = sender as ucSettings;
      var newValue = e.NewValue;

      // Null is skipped here, leaving the previously selected object on display.
      if (newValue != null)
      {
        ctrl.PropertyGrid.SelectedObject = newValue;
      }
    }

  }
}
