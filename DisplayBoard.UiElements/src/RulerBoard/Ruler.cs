/*
 * Draws a horizontal measuring ruler at one unit per millimetre and rebuilds all of its content
 * whenever any registered property changes. DrawRuler clears four child canvases and refills them
 * with quarter-metre, half-metre and full-metre ticks and metre labels. It then adds either a
 * filled result bar or the markers for a distance to beat and a record. Positions are turned into
 * canvas coordinates by subtracting Minimum, which DrawRuler sets before it calls the positioning
 * helpers. Content is drawn only when an ancestor BaseContentControl reports the "DBRB" module as
 * licensed; otherwise a warning text fills the ruler.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace DisplayBoard.UiElements.RulerBoard
{
  /// <summary>
  /// Derives from Canvas, so its child canvases and shapes are placed with the attached Left, Right
  /// and Top values.
  /// </summary>
  public class Ruler : Canvas
  {
    /// <summary>
    /// When true, every horizontal position is set with Canvas.Right instead of Canvas.Left.
    /// Distances then grow from the right edge.
    /// </summary>
    public static readonly DependencyProperty JumpRightToLeftProperty = DependencyProperty.Register(
      "JumpRightToLeft", typeof(bool), typeof(Ruler), new FrameworkPropertyMetadata(false, OnDrawPropertyChanged));

    public bool JumpRightToLeft
    {
      get => (bool) GetValue(JumpRightToLeftProperty);
      set => SetValue(JumpRightToLeftProperty, value);
    }

    /// <summary>
    /// Start of the visible range in metres. DrawRuler turns it into Minimum in millimetres, and
    /// every horizontal position is measured from there.
    /// </summary>
    public static readonly DependencyProperty OffsetProperty = DependencyProperty.Register(
      "Offset", typeof(double), typeof(Ruler), new FrameworkPropertyMetadata(0.0, OnDrawPropertyChanged));

    public double Offset
    {
      get => (double) GetValue(OffsetProperty);
      set => SetValue(OffsetProperty, value);
    }

    /// <summary>
    /// Width of the visible range in metres. Multiplied by 1000 it becomes the width of the ruler
    /// and of all four child canvases.
    /// </summary>
    public static readonly DependencyProperty RealWidthProperty = DependencyProperty.Register(
      "RealWidth", typeof(double), typeof(Ruler), new FrameworkPropertyMetadata(0.0, OnDrawPropertyChanged));

    public double RealWidth
    {
      get => (double) GetValue(RealWidthProperty);
      set => SetValue(RealWidthProperty, value);
    }

    /// <summary>
    /// Multiplied by 1000 this gives PixelHeight, which the vertical positioning helpers read.
    /// </summary>
    public static readonly DependencyProperty RealHeightProperty = DependencyProperty.Register(
      "RealHeight", typeof(double), typeof(Ruler), new FrameworkPropertyMetadata(0.0, OnDrawPropertyChanged));

    public double RealHeight
    {
      get => (double) GetValue(RealHeightProperty);
      set => SetValue(RealHeightProperty, value);
    }

    /// <summary>
    /// Any value above zero switches DrawRuler to the result bar, and the beat and record markers
    /// are then left out.
    /// </summary>
    public static readonly DependencyProperty ResultDistanceProperty = DependencyProperty.Register(
      "ResultDistance", typeof(double), typeof(Ruler), new FrameworkPropertyMetadata(0.0, OnDrawPropertyChanged));

    public double ResultDistance
    {
      get => (double) GetValue(ResultDistanceProperty);
      set => SetValue(ResultDistanceProperty, value);
    }

    /// <summary>
    /// When this is blank, neither this text nor ResultRecord is drawn.
    /// </summary>
    public static readonly DependencyProperty ResultDistanceTextProperty = DependencyProperty.Register(
      "ResultDistanceText", typeof(string), typeof(Ruler),
      new FrameworkPropertyMetadata(null as string, OnDrawPropertyChanged));

    public string ResultDistanceText
    {
      get => (string) GetValue(ResultDistanceTextProperty);
      set => SetValue(ResultDistanceTextProperty, value);
    }

    /// <summary>
    /// Shown only when ResultDistanceText is not blank as well.
    /// </summary>
    public static readonly DependencyProperty ResultRecordProperty = DependencyProperty.Register(
      "ResultRecord", typeof(string), typeof(Ruler), new FrameworkPropertyMetadata(null as string, OnDrawPropertyChanged));

    public string ResultRecord
    {
      get => (string) GetValue(ResultRecordProperty);
      set => SetValue(ResultRecordProperty, value);
    }

    /// <summary>
    /// Drawn only when no result is shown, the value is above zero and RecordMarkerEnabled is true.
    /// </summary>
    public static readonly DependencyProperty Record1DistanceProperty = DependencyProperty.Register(
      "Record1Distance", typeof(double), typeof(Ruler), new FrameworkPropertyMetadata(0.0, OnDrawPropertyChanged));

    public double Record1Distance
    {
      get => (double) GetValue(Record1DistanceProperty);
      set => SetValue(Record1DistanceProperty, value);
    }

    public static readonly DependencyProperty Record1LabelProperty = DependencyProperty.Register(
      "Record1Label", typeof(string), typeof(Ruler),
      new FrameworkPropertyMetadata(null as string, OnDrawPropertyChanged));

    public string Record1Label
    {
      get => (string) GetValue(Record1LabelProperty);
      set => SetValue(Record1LabelProperty, value);
    }

    public static readonly DependencyProperty RecordMarkerEnabledProperty = DependencyProperty.Register(
      "RecordMarkerEnabled", typeof(bool), typeof(Ruler), new FrameworkPropertyMetadata(true, OnDrawPropertyChanged));

    public bool RecordMarkerEnabled
    {
      get => (bool) GetValue(RecordMarkerEnabledProperty);
      set => SetValue(RecordMarkerEnabledProperty, value);
    }

    /// <summary>
    /// Drawn as a 10 mm YellowGreen marker, only when above zero and no result is shown.
    /// </summary>
    public static readonly DependencyProperty DistanceToBeatProperty = DependencyProperty.Register(
      "DistanceToBeat", typeof(double), typeof(Ruler), new FrameworkPropertyMetadata(0.0, OnDrawPropertyChanged));

    public double DistanceToBeat
    {
      get => (double) GetValue(DistanceToBeatProperty);
      set => SetValue(DistanceToBeatProperty, value);
    }

    /// <summary>
    /// Found once by SetParent. While it is null, DrawRuler shows only the licence warning.
    /// </summary>
    private BaseContentControl _parentControl;
    protected Canvas MeterLabelsCanvas;
    protected Canvas MeterTicksCanvas;
    protected Canvas PreTryMarker;
    protected Canvas ResultMarker;
    /// <summary>
    /// Set by each DrawRuler call and read by the positioning helpers, so those helpers depend on
    /// the latest draw.
    /// </summary>
    protected double Minimum;
    protected double Maximum;
    protected double PixelHeight;

    public Ruler()
    {
      // Children are drawn in the order they are added: labels lowest, then the result bar, then
      // the ticks, with the pre-try markers on top.
      MeterLabelsCanvas = new Canvas();
      Children.Add(MeterLabelsCanvas);

      ResultMarker = new Canvas();
      Children.Add(ResultMarker);

      MeterTicksCanvas = new Canvas();
      Children.Add(MeterTicksCanvas);

      PreTryMarker = new Canvas();
      Children.Add(PreTryMarker);

      // Both events try to find the parent, because at Initialized the visual tree may not yet
      // link this ruler to a BaseContentControl.
      Initialized += Ruler_Initialized;

      Loaded += Ruler_Loaded;
    }

    private void Ruler_Loaded(object sender, RoutedEventArgs e)
    {
      SetParent();
    }

    /// <summary>
    /// Draws even when no parent is found, which shows the warning. If SetParent did find one, the
    /// ruler is drawn twice here.
    /// </summary>
    private void Ruler_Initialized(object sender, EventArgs e)
    {
      SetParent();

      DrawRuler();
    }

    /// <summary>
    /// Looks up the ancestor only until one is found. A successful lookup redraws, so the full
    /// content replaces the warning.
    /// </summary>
    private void SetParent()
    {
      if (_parentControl != null) return;

      _parentControl = UIHelper.FindVisualParent<BaseContentControl>(this);
      if (_parentControl == null) return;

      DrawRuler();
    }

    /// <summary>
    /// Shared callback for every property above. Each single change clears and rebuilds the whole
    /// drawing.
    /// </summary>
    private static void OnDrawPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      var ruler = sender as Ruler;
      ruler?.DrawRuler();
    }

    /// <summary>
    /// Every element is created anew, so no old Left or Right value is left behind when
    /// JumpRightToLeft flips.
    /// </summary>
    public void DrawRuler()
    {
      MeterLabelsCanvas.Children.Clear();
      MeterTicksCanvas.Children.Clear();
      PreTryMarker.Children.Clear();
      ResultMarker.Children.Clear();

      var pixelWidth = RealWidth * 1000; // mètres en millimètres
      Width = pixelWidth;
      MeterLabelsCanvas.Width = pixelWidth;
      MeterTicksCanvas.Width = pixelWidth;
      PreTryMarker.Width = pixelWidth;
      ResultMarker.Width = pixelWidth;

      // Example: Offset 2.3 with RealWidth 5 gives Minimum 2300 and Maximum 7300.
      Minimum = Offset*1000; // mètres en millimètres
      Maximum = Minimum + pixelWidth;

      PixelHeight = RealHeight * 1000; // mètres en millimètres
      Height = PixelHeight;
      MeterLabelsCanvas.Height = PixelHeight;
      MeterTicksCanvas.Height = PixelHeight;
      PreTryMarker.Height = PixelHeight;
      ResultMarker.Height = PixelHeight;

      // Without a parent the licence cannot be checked, so the warning is shown just as for a
      // missing licence.
      if ((_parentControl == null) || !_parentControl.IsModuleLicensed("DBRB"))
      {
        var label = new TextElement
        {
          TextTrimming = TextElement.Trimmings.Scale,
          Text = "no Ruler Board license!",
          Width = Width,
          Height = Height,
          TextAlignment = TextElement.TextAlignments.Center,
          HorizontalAlignment = HorizontalAlignment.Center,
          VerticalAlignment = VerticalAlignment.Center,
          FontSize = 200,
          FontWeight = FontWeights.Bold,
          FontFamily = new FontFamily("Arial"),
          Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFFC000"),
          Background = new SolidColorBrush(Colors.Black)
        };
        ResultMarker.Children.Add(label);
      }
      else
      {
        // Each tick position goes into one list only: full metres first, then half metres not
        // already listed, then quarter metres not in either list.
        var meterTickList = new List<double>();
        var meterTickList5 = new List<double>();
        var meterTickList25 = new List<double>();
        // Truncates to a whole metre so the 500 and 250 steps line up with metre marks; a Minimum
        // of 2300 gives 2000.
        var startMeter = (int) (Minimum/1000) * 1000;

        // With Minimum 2300 and Maximum 7300: full ticks fall at 3000 to 7000, half ticks at 2500
        // to 6500, and quarter ticks at 2750 to 7250. 2250 is dropped because it lies below
        // Minimum.
        for (var i = startMeter; i <= Maximum; i += 1000)
          if (i >= Minimum)
            meterTickList.Add(i);
        for (var i = startMeter; i <= Maximum; i += 500)
          if ((i >= Minimum) && !meterTickList.Contains(i))
            meterTickList5.Add(i);
        for (var i = startMeter; i <= Maximum; i += 250)
          if ((i >= Minimum) && !meterTickList.Contains(i) && !meterTickList5.Contains(i))
            meterTickList25.Add(i);

        // Each tick is a pair of 10-wide bars centered on the position, one at the top edge and
        // one at the bottom edge. The bars are 50 high for quarter metres, 75 for half metres and
        // 100 for full metres.
        foreach (var i in meterTickList25)
        {
          var top = new Rectangle
          {
            Width = 10,
            Height = 50,
            Fill = new SolidColorBrush(Colors.White)
          };
          SetCanvasPositionForMarker(top, i);
          SetTopCanvasPosition(top);
          MeterTicksCanvas.Children.Add(top);

          // add bottom half.
          var bot = new Rectangle
          {
            Width = top.Width,
            Height = top.Height,
            Fill = top.Fill
          };
          // Top becomes PixelHeight minus the height, so in a 1000-high ruler this bar starts at
          // 950.
          SetCanvasPositionForMarker(bot, i);
          SetBottomCanvasPosition(bot);
          MeterTicksCanvas.Children.Add(bot);
        }

        foreach (var i in meterTickList5)
        {
          var top = new Rectangle
          {
            Width = 10,
            Height = 75,
            Fill = new SolidColorBrush(Colors.White)
          };
          SetCanvasPositionForMarker(top, i);
          SetTopCanvasPosition(top);
          MeterTicksCanvas.Children.Add(top);

          // add bottom half.
          var bot = new Rectangle
          {
            Width = top.Width,
            Height = top.Height,
            Fill = top.Fill
          };
          SetCanvasPositionForMarker(bot, i);
          SetBottomCanvasPosition(bot);
          MeterTicksCanvas.Children.Add(bot);
        }

        // Only full-metre positions get a number label.
        foreach (var i in meterTickList)
        {
          var top = new Rectangle
          {
            Width = 10,
            Height = 100,
            Fill = new SolidColorBrush(Colors.White)
          };
          SetCanvasPositionForMarker(top, i);
          SetTopCanvasPosition(top);
          MeterTicksCanvas.Children.Add(top);

          // add bottom half.
          var bot = new Rectangle
          {
            Width = top.Width,
            Height = top.Height,
            Fill = top.Fill
          };
          SetCanvasPositionForMarker(bot, i);
          SetBottomCanvasPosition(bot);
          MeterTicksCanvas.Children.Add(bot);

          // add label
          var txt = new TextElement
          {
            TextTrimming = TextElement.Trimmings.Scale,
            Text = (i/1000).ToString(),
            Width = 200,
            Height = 200,
            TextAlignment = TextElement.TextAlignments.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 200,
            FontFamily = new FontFamily("Arial"),
            FontWeight = FontWeights.Bold,
            Foreground = new SolidColorBrush(Colors.White)
          };
          // The 200-wide label is centered on its tick, so for 3000 with Minimum 2300 its Left is
          // 600. It is centered vertically between the two tick bars.
          SetCanvasPositionForMarker(txt, i);
          SetVerticalCenteredCanvasPosition(txt);
          MeterLabelsCanvas.Children.Add(txt);
        }

        // A result of zero or less falls through to the beat and record markers instead.
        if (ResultDistance > 0)
        {
          var resDist = ResultDistance * 1000;
          // Example: ResultDistance 4.5 with Minimum 2300 gives a bar 2200 wide.
          var baseMarker = new Rectangle
          {
            Fill = (SolidColorBrush) new BrushConverter().ConvertFrom("#FFFFC000"),
            // A result before the visible range gives an empty bar, not a negative width.
            Width = Math.Max(0, resDist - Minimum),
            Height = 500
          };
          // The bar grows from the same edge that distances are measured from, in either
          // direction.
          SetCanvasPositionStartEdge(baseMarker);
          SetVerticalCenteredCanvasPosition(baseMarker);
          ResultMarker.Children.Add(baseMarker);

          if (!string.IsNullOrWhiteSpace(ResultDistanceText))
          {
            var distance = new TextElement
            {
              TextTrimming = TextElement.Trimmings.Scale,
              Text = ResultDistanceText,
              Width = 500,
              Height = 250,
              TextAlignment = TextElement.TextAlignments.Center,
              HorizontalAlignment = HorizontalAlignment.Center,
              VerticalAlignment = VerticalAlignment.Center,
              FontSize = 250,
              FontWeight = FontWeights.Bold,
              FontFamily = new FontFamily("Arial"),
              Foreground = new SolidColorBrush(Colors.Black)
            };
            // With left set, the text ends 10 mm inside the bar end. With a result of 4500 its
            // Left is 4490 − 2300 − 500 = 1690, so it ends at 2190.
            SetCanvasPositionForContent(distance, resDist - 10, true);
            SetVerticalCenteredCanvasPosition(distance);
            ResultMarker.Children.Add(distance);

            if (!string.IsNullOrWhiteSpace(ResultRecord))
            {
              var record = new TextElement
              {
                TextTrimming = TextElement.Trimmings.Scale,
                Text = ResultRecord,
                Width = 500,
                Height = 250,
                TextAlignment = TextElement.TextAlignments.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 200,
                FontWeight = FontWeights.Bold,
                FontFamily = new FontFamily("Arial"),
                Foreground = (SolidColorBrush) new BrushConverter().ConvertFrom("#FFFFC000"),
                Background = new SolidColorBrush(Colors.Black)
              };
              // Only Top is set, so the Canvas places this text at its left edge even when
              // JumpRightToLeft is true.
              SetVerticalCenteredCanvasPosition(record);
              ResultMarker.Children.Add(record);
            }
          }
        }
        else
        {
          if (DistanceToBeat > 0)
          {
            var beatMarker = new Rectangle
            {
              Width = 10,
              Height = 500,
              Fill = new SolidColorBrush(Colors.YellowGreen)
            };
            var beatDistance = DistanceToBeat * 1000; // mètres en millimètres
            // Centered like the ticks: 4000 with Minimum 2300 gives Left 1695.
            SetCanvasPositionForMarker(beatMarker, beatDistance);
            SetVerticalCenteredCanvasPosition(beatMarker);
            PreTryMarker.Children.Add(beatMarker);
          }

          // RecordMarkerEnabled hides only this marker; the beat marker above does not depend on
          // it.
          if ((Record1Distance > 0) && (RecordMarkerEnabled)) {
            var recordMarker = new Rectangle
            {
              Width = 10,
              Height = 500,
              Fill = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFFC000")
            };
            var recordDistance = Record1Distance * 1000; // mètres en millimètres
            SetCanvasPositionForMarker(recordMarker, recordDistance);
            SetVerticalCenteredCanvasPosition(recordMarker);
            PreTryMarker.Children.Add(recordMarker);

            // add label
            if (!string.IsNullOrWhiteSpace(Record1Label))
            {
              // This rectangle has the same size and position as the text, so it acts as the
              // text's background. It is added first so that it lies beneath the text.
              var highlight = new Rectangle
              {
                Width = 250,
                Height = 150,
                Fill = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFFC000")
              };
              // Record1Distance 4 with Minimum 2300 puts the label's Left at 1705, right at the
              // marker's far edge.
              SetCanvasPositionForMarkerLabel(recordMarker, highlight, recordDistance);
              SetTopCanvasPosition(highlight);
              PreTryMarker.Children.Add(highlight);
              var record = new TextElement
              {
                TextTrimming = TextElement.Trimmings.Scale,
                Text = Record1Label,
                Width = 250,
                Height = 150,
                TextAlignment = TextElement.TextAlignments.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 150,
                FontFamily = new FontFamily("Arial"),
                Foreground = new SolidColorBrush(Colors.Black)
              };
              SetCanvasPositionForMarkerLabel(recordMarker, record, recordDistance);
              SetTopCanvasPosition(record);
              PreTryMarker.Children.Add(record);
            }
          }
        }
      }
    }

    // absolutePosition in millimeters, not scaled!
    protected void SetCanvasPositionForMarker(FrameworkElement element, double absolutePosition)
    {
      // calculate broken offset postion in canvas
      var canvasPos = absolutePosition - Minimum - (element.Width / 2);

      // In mirrored mode the same distance is used as an offset from the right edge of the child
      // canvas.
      if (!JumpRightToLeft)
        SetLeft(element, canvasPos);
      else
        SetRight(element, canvasPos);
    }

    // absolutePosition in millimeters, not scaled!
    protected void SetCanvasPositionForContent(FrameworkElement element, double absolutePosition, bool left)
    {
      // calculate broken offset postion in canvas
      var canvasPos = absolutePosition - Minimum;

      // With left true, the element lies between the start edge and the position. Otherwise it
      // begins at the position. Mirrored mode keeps this relation, measured from the right.
      if (!JumpRightToLeft)
      {
        if (left)
          SetLeft(element, canvasPos - element.Width);
        else
          SetLeft(element, canvasPos);
      }
      else
      {
        if (left)
          SetRight(element, canvasPos - element.Width);
        else
          SetRight(element, canvasPos);
      }
    }

    /// <summary>
    /// Used for the result bar, so the bar starts at Minimum in either direction.
    /// </summary>
    protected void SetCanvasPositionStartEdge(FrameworkElement element)
    {
      if (!JumpRightToLeft)
        SetLeft(element, 0);
      else
        SetRight(element, 0);
    }

    // absolutePosition in millimeters, not scaled!
    protected void SetCanvasPositionForMarkerLabel(FrameworkElement marker, FrameworkElement element, double absolutePosition)
    {
      // calculate broken offset postion in canvas
      var canvasPos = absolutePosition - Minimum ;
      // Adds half the marker width, so the element begins at the marker's far edge instead of its
      // center.
      canvasPos += marker.Width / 2;

      if (!JumpRightToLeft)
        SetLeft(element, canvasPos);
      else
        SetRight(element, canvasPos);
    }

    protected void SetVerticalCenteredCanvasPosition(FrameworkElement element)
    {
      // Centers on PixelHeight: a 500-high bar in a 1000-high ruler gets Top 250.
      var top = PixelHeight - element.Height;
      SetTop(element, top / 2);
    }

    protected void SetBottomCanvasPosition(FrameworkElement element)
    {
      // Aligns the element's bottom edge with the bottom of the ruler.
      var top = PixelHeight - element.Height;
      SetTop(element, top);
    }

    /// <summary>
    /// Used for the top tick bars and for the record label and its highlight.
    /// </summary>
    protected void SetTopCanvasPosition(FrameworkElement element)
    {
      SetTop(element, 0);
    }
  }
}
