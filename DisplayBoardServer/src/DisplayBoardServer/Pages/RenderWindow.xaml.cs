/*
 * Opens the window of one channel at the position and size stored in its settings and gives those
 * settings to the decorator. The layout grid is rotated by the channel's rotation only when at
 * least one rotation module is licensed; otherwise the rotation setting is ignored.
 */
using System.Linq;
using System.Windows;
using System.Windows.Media;
using DisplayBoard.Core.License;

namespace DisplayBoardServer.Pages
{
    /// <summary>
    /// The borderless window of one channel; LayoutGrid holds its shown layouts.
    /// </summary>
    public partial class RenderWindow : Window
    {
        public RenderWindow(ChannelSettings settings)
        {
            InitializeComponent();
            Title = settings.Name;
            Left = settings.Left;
            Top = settings.Top;
            Width = settings.Width;
            Height = settings.Height;
            Decorator.Settings = settings;
            // LayoutTransform, unlike a render transform, takes part in layout, so a turn of 90
            // degrees swaps the room the layouts get.
            if (((App) Application.Current).IsAnyModuleLicensed(LicenseModules.RotationModules.ToList()))
                LayoutGrid.LayoutTransform = new RotateTransform((int) settings.Rotation);
        }
    }
}
