/*
 * Draws a string inside the control's box: it paints the background, builds FormattedText from the
 * control's font properties, and, when asked, shrinks the text so it fits. The text is centred
 * vertically, and horizontally only when TextAlignment is Center. Every property is registered
 * with AffectsRender, so changing one redraws the element.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DisplayBoard.UiElements
{
  /// <summary>
  /// Draws its text in its box, on its background, with the control's font and foreground.
  /// </summary>
  public class TextElement : Control
  {
    public enum Trimmings
    {
      None,
      /// <summary>
      /// Shrinks text that is larger than the box until it fits.
      /// </summary>
      Scale
    }

    public enum TextAlignments
    {
      Left,
      Center
    }

    public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
      "Text", typeof(string), typeof(TextElement), new FrameworkPropertyMetadata(null as string, FrameworkPropertyMetadataOptions.AffectsRender));

    public string Text
    {
      get => (string) GetValue(TextProperty);
      set => SetValue(TextProperty, value);
    }

    public static readonly DependencyProperty TextTrimmingProperty = DependencyProperty.Register(
      "TextTrimming", typeof(Trimmings), typeof(TextElement), new FrameworkPropertyMetadata(Trimmings.None, FrameworkPropertyMetadataOptions.AffectsRender));

    public Trimmings TextTrimming
    {
      get => (Trimmings) GetValue(TextTrimmingProperty);
      set => SetValue(TextTrimmingProperty, value);
    }

    public static readonly DependencyProperty TextAlignmentProperty = DependencyProperty.Register(
      "TextAlignment", typeof(TextAlignments), typeof(TextElement), new FrameworkPropertyMetadata(TextAlignments.Left, FrameworkPropertyMetadataOptions.AffectsRender));

    public TextAlignments TextAlignment
    {
      get => (TextAlignments) GetValue(TextAlignmentProperty);
      set => SetValue(TextAlignmentProperty, value);
    }

    /// <summary>
    /// The text is centred vertically in the box.
    /// </summary>
    protected override void OnRender(DrawingContext drawingContext)
    {
      // The box always starts at the element's top-left corner and has its rendered size.
      var box = new Rect(0, 0, ActualWidth, ActualHeight);
      if (Background != null)
        drawingContext.DrawRectangle(Background, null, box);
      // An empty or null text still gets its background drawn.
      if (string.IsNullOrEmpty(Text))
        return;

      // Passing the element's DPI keeps the glyphs sharp on monitors with a scale factor other
      // than one.
      var text = new FormattedText(Text, CultureInfo.CurrentUICulture, FlowDirection,
        new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), FontSize, Foreground,
        VisualTreeHelper.GetDpi(this).PixelsPerDip);
      // Scaling only ever shrinks: for a 200 by 50 box and text 400 wide and 40 high, the factor
      // is min(1, min(0.5, 1.25)) = 0.5. Text that already fits keeps the factor 1.
      var scale = TextTrimming == Trimmings.Scale
        ? Math.Min(1, Math.Min(box.Width / text.Width, box.Height / text.Height))
        : 1;
      // With the example's factor of 0.5, the 400-wide text takes 200, so a centred left edge is
      // (200 - 200) / 2 = 0.
      var left = TextAlignment == TextAlignments.Center ? (box.Width - text.Width * scale) / 2 : 0;

      // The offset uses the scaled size, so the example text of 40 high shown at 20 starts at (50
      // - 20) / 2 = 15. The translation is pushed first so it is measured in unscaled box units.
      drawingContext.PushTransform(new TranslateTransform(left, (box.Height - text.Height * scale) / 2));
      drawingContext.PushTransform(new ScaleTransform(scale, scale));
      drawingContext.DrawText(text, new Point());
      // Two pops undo the scale and the translation, which leaves the drawing context as it was
      // found.
      drawingContext.Pop();
      drawingContext.Pop();
    }
  }
}
