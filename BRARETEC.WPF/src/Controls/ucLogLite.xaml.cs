/*
 * Shows log entries newest first in the list lbLog, gathered from direct DoLog calls, from the Log
 * event of each attached ILogSource and, while HandleExceptions is true, from the static
 * ExceptionHandler.Exceptions event. All three paths end in AddLogItem, which wraps each entry in
 * a ListViewItemData; exception entries also start the error storyboard on the list. Sources are
 * attached one by one or through the LogSources property, whose collection is watched so later
 * adds, removes and resets update the subscriptions tracked in _logsources.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using BRARETEC.Exceptions;
using BRARETEC.Collections;
using BRARETEC.Logging;


namespace BRARETEC.WPF.Controls
{
  /// <summary>
  /// Interaction logic for ucLogLite.xaml
  /// </summary>
  public partial class ucLogLite : UserControl, ILogSink
  {
    /// <summary>
    /// On each change, OnWorkItemsChanged detaches the old collection's sources before attaching
    /// the new one's.
    /// </summary>
    public static readonly DependencyProperty LogSourcesProperty = DependencyProperty.Register("LogSources", typeof(ObservableList<ILogSource>), typeof(ucLogLite),
                                                                                                  new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnWorkItemsChanged)));

    public class ListViewItemData
    {
      public DateTime Time { get; set; }
      public LogLevel Level { get; set; }
      public string Info { get; set; }
      public ExceptionWrapper Ex { get; set; }
      public ListViewItemData() { }
      /// <summary>
      /// Shows only the time in the current culture's long time pattern; the date is dropped.
      /// </summary>
      public string Timeformatted { get { return Time.ToLongTimeString(); } }
    }

    private Storyboard _sberror;

    private List<ILogSource> _logsources { get; set; }
    private bool _handleExceptions;

    /// <summary>
    /// Subscribes or unsubscribes only when the value changes, so setting true twice adds one
    /// handler; while subscribed, the static event holds a reference to this control.
    /// </summary>
    public bool HandleExceptions { get { return _handleExceptions; } set { if (value != _handleExceptions) { _handleExceptions = value; if (value) BRARETEC.Exceptions.ExceptionHandler.Exceptions += ExceptionHandler_Exceptions; else BRARETEC.Exceptions.ExceptionHandler.Exceptions -= ExceptionHandler_Exceptions; } } }
    
    public ucLogLite()
    {
      InitializeComponent();

      _logsources = new List<ILogSource>();

      // Runs after InitializeComponent so the resources declared in the XAML are available;
      // FindResource throws if no resource has this key.
      _sberror = (Storyboard)FindResource("sberror");
    }

    public void DoLog(ExceptionWrapper ex)
    {
      ExceptionHandler_Exceptions(ex);
    }

    public void DoLog(LogLevel level, string message)
    {
      src_Log(DateTime.Now, level, message);
    }

    public void DoLog(DateTime timestamp, LogLevel level, string message)
    {
      src_Log(timestamp, level, message);
    }

    public void AddLogSource(ILogSource src)
    {
      _logsources.Add(src);
      // Adding the same source twice subscribes twice, so each of its messages appears twice; each
      // RemoveLogSource undoes one subscription.
      src.Log += src_Log;
    }

    public void RemoveLogSource(ILogSource src)
    {
      _logsources.Remove(src);
      src.Log -= src_Log;
    }

    private void ExceptionHandler_Exceptions(ExceptionWrapper ex)
    {
      // Exceptions are logged at Error level, with the wrapper kept in Ex.
      AddLogItem(ex.TimeStamp, LogLevel.Error, ex.Info, ex);

      _sberror.Begin(lbLog);
    }

    private void src_Log(DateTime timestamp, LogLevel level, string info)
    {
      AddLogItem(timestamp, level, info, null);
    }

    private void AddLogItem(DateTime timestamp, LogLevel level, string info, ExceptionWrapper ex)
    {
      // The list holds at most 501 entries: at count 501 the test passes, everything is cleared
      // and the next entry starts a list of one, rather than trimming the oldest.
      if (lbLog.Items.Count > 500)
      {
        lbLog.Items.Clear();
      }

      ListViewItemData logItem = new ListViewItemData
      {
        Time = timestamp,
        Level = level,
        Info = info,
        Ex = ex,
      };

      // Index 0 keeps the newest entry at the top.
      lbLog.Items.Insert(0, logItem);
    }


    private void butClear_Click(object sender, RoutedEventArgs e)
    {
      lbLog.Items.Clear();
    }

    public ObservableList<ILogSource> LogSources
    {
      get { return (ObservableList<ILogSource>)GetValue(LogSourcesProperty); }
      set { SetValue(LogSourcesProperty, value); }
    }

    static void OnWorkItemsChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      ucLogLite workCollectionItemsControl = sender as ucLogLite;
      if (workCollectionItemsControl == null)
        return;

      ObservableList<ILogSource> oldWorkCollection = e.OldValue as ObservableList<ILogSource>;
      if (oldWorkCollection != null)
      {
        oldWorkCollection.CollectionChanged -= workCollectionItemsControl.OnWorkCollectionChanged;
        foreach (ILogSource item in oldWorkCollection)
        {
          workCollectionItemsControl.RemoveLogSource(item);
        }
      }

      ObservableList<ILogSource> newWorkCollection = e.NewValue as ObservableList<ILogSource>;
      if (newWorkCollection != null)
      {
        newWorkCollection.CollectionChanged += new NotifyCollectionChangedEventHandler(workCollectionItemsControl.OnWorkCollectionChanged);
        foreach (ILogSource item in newWorkCollection)
        {
          workCollectionItemsControl.AddLogSource(item);
        }
      }
    }

    private void OnWorkCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      // New items are added before old ones are removed. A Replace event does both. A Reset, as
      // from Clear, carries no old items, so every source is then detached.
      if (e.NewItems != null)
      {
        foreach (ILogSource item in e.NewItems)
        {
          this.AddLogSource(item);
        }
      }

      if (e.OldItems != null)
      {
        foreach (ILogSource item in e.OldItems)
        {
          this.RemoveLogSource(item);
        }
      }

      if (e.Action == NotifyCollectionChangedAction.Reset)
      {
        // Copied to an array because RemoveLogSource removes from _logsources, and changing a List
        // during foreach throws.
        foreach (ILogSource item in _logsources.ToArray())
        {
          this.RemoveLogSource(item);
        }
      }
    }
  }
}
