/*
 * Cancels Windows DPI scaling for the decorated child when the bound settings have
 * DisableHighDpiScaling set. It does this by applying the inverse of the screen's device transform
 * as a layout transform. The check runs only in the Loaded handler, so changing Settings later has
 * no effect until Loaded fires again.
 */
using DisplayBoardServer;
using System.Windows;
using System.Windows.Controls;

namespace DisplayBoardServer.Render
{
    public class DisableHighDpiDecorator : Decorator
    {
        public static readonly DependencyProperty SettingsProperty =
            DependencyProperty.Register("Settings", typeof(ChannelSettings), typeof(DisableHighDpiDecorator), new PropertyMetadata(null));

        public ChannelSettings Settings
        {
            get { return (ChannelSettings)GetValue(SettingsProperty); }
            set { SetValue(SettingsProperty, value); }
        }

        public DisableHighDpiDecorator()
        {
            Loaded += (s, e) =>
            {
                if (Settings == null || !Settings.DisableHighDpiScaling)
                {
                    return;
                }

                var presentationSource = PresentationSource.FromVisual(this);

                // Until the element is attached to a presentation source, there is nothing to
                // measure, so the content stays scaled.
                if (presentationSource?.CompositionTarget == null)
                {
                    return;
                }

                var matrix = presentationSource.CompositionTarget.TransformToDevice;

                // The diagonal holds device pixels per unit. At 150% scaling both values are 1.5,
                // so the unscale factor is 1/1.5 ≈ 0.667 and one layout unit maps to one device
                // pixel.
                var dpiScaleX = matrix.M11;
                var dpiScaleY = matrix.M22;

                var unscaleX = 1 / dpiScaleX;
                var unscaleY = 1 / dpiScaleY;

                var st = new System.Windows.Media.ScaleTransform(unscaleX, unscaleY);
                // Freezing makes the transform read-only.
                if (st.CanFreeze)
                {
                    st.Freeze();
                }
                LayoutTransform = st;
            };
        }
    }
}
