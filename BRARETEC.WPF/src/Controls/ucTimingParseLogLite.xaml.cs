using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using BRARETEC.Collections;
using BRARETEC.Exceptions;
using BRARETEC.Logging;
using System.Collections.Generic;
using System.Collections.Specialized;
using System;

namespace BRARETEC.WPF.Controls
{
    /// <summary>
    /// Interaction logic for ucTimingParseLogLite.xaml
    /// </summary>
    public partial class ucTimingParseLogLite : UserControl, ILogSink
    {
        /// <summary>
        /// Dependency-Property to assign LogSources to the log-control
        /// </summary>
        public static readonly DependencyProperty LogSourcesProperty = DependencyProperty.Register("LogSources", typeof(ObservableList<ILogSource>), typeof(ucTimingParseLogLite), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnWorkItemsChanged)));

        /// <summary>
        /// Storyboard to indicate an error as changing background-color
        /// </summary>
        private Storyboard _sberror;

        /// <summary>
        /// List of currently active log-sources
        /// </summary>
        private List<ILogSource> _logsources { get; set; }

        /// <summary>
        /// Control should regsiter as ExceptionHandler to the static BRARETEC ExceptionHandler
        /// </summary>
        private bool _handleExceptions;
        /// <summary>
        /// Subscribes to the static ExceptionHandler event; that event holds a reference to this
        /// control until the property is set back to false.
        /// </summary>
        public bool HandleExceptions 
        {
            get
            {
                return _handleExceptions;
            }
            set
            {
                // The equality check keeps repeated sets of the same value from subscribing twice
                // or unsubscribing a handler never added.
                if (value != _handleExceptions)
                {
                    _handleExceptions = value;

                    if (value)
                    {
                        ExceptionHandler.Exceptions += ExceptionHandler_Exceptions;
                    }
                    else
                    {
                        ExceptionHandler.Exceptions -= ExceptionHandler_Exceptions;
                    }
                }
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ucTimingParseLogLite()
        {
            InitializeComponent();
            _logsources = new List<ILogSource>();
            // The storyboard comes from the control's resources, so it can only be looked up after
            // InitializeComponent.
            _sberror = (Storyboard)FindResource("sberror");
        }

        /// <summary>
        /// Dircet logging of exceptions
        /// </summary>
        /// <param name="ex"></param>
        public void DoLog(ExceptionWrapper ex)
        {
            this.ExceptionHandler_Exceptions(ex);
        }
        /// <summary>
        /// Direct logging of messages and its loglevel
        /// </summary>
        /// <param name="level"></param>
        /// <param name="message"></param>
        public void DoLog(LogLevel level, string message)
        {
            this.src_Log(timestamp: DateTime.Now, level:level, info:message);
        }
        /// <summary>
        /// Direct logging of a complete logmsg, containing timestamp, level and message
        /// </summary>
        /// <param name="timestamp"></param>
        /// <param name="level"></param>
        /// <param name="message"></param>
        public void DoLog(DateTime timestamp, LogLevel level, string message)
        {
            this.src_Log(timestamp: timestamp, level: level, info: message);
        }

        /// <summary>
        /// Define a logsource whose logoutput should be handled by the control
        /// </summary>
        /// <param name="src"></param>
        public void AddLogSource(ILogSource src)
        {
            _logsources.Add(item: src);
            src.Log += new LogDelegate(src_Log);
        }

        /// <summary>
        /// Remove the assignment between the objects log-output and the control
        /// </summary>
        /// <param name="src"></param>
        public void RemoveLogSource(ILogSource src)
        {
            _logsources.Remove(item: src);
            src.Log -= new LogDelegate(src_Log);
        }

        #region private methods

        /// <summary>
        /// handler for the event when an exception in the static BRARETEC ExceptionHandler class is raised
        /// </summary>
        /// <param name="ex"></param>
        private void ExceptionHandler_Exceptions(ExceptionWrapper ex)
        {
            this.AddLogItem(timestamp: ex.TimeStamp, level: LogLevel.Error, info: ex.Info, ex:ex);
            // Every exception flashes the list red, fading back to white over one second.
            _sberror.Begin(lbLog); //indicate error by animation
        }

        /// <summary>
        /// handler for the event when an object whose logsource is added to the control emits a log-msg 
        /// </summary>
        /// <param name="timestamp"></param>
        /// <param name="level"></param>
        /// <param name="info"></param>
        private void src_Log(DateTime timestamp, LogLevel level, string info)
        {
            this.AddLogItem(timestamp: timestamp, level: level, info: info, ex: null);
            // Only Error and ErrorUser messages flash; lower levels are added quietly.
            if (level == LogLevel.Error || level == LogLevel.ErrorUser)
            {
                _sberror.Begin(lbLog); //indicate error by animation
            }
        }

        /// <summary>
        /// Add a log-message to the loglist
        /// </summary>
        /// <param name="timestamp"></param>
        /// <param name="level"></param>
        /// <param name="info"></param>
        /// <param name="ex"></param>
        private void AddLogItem(DateTime timestamp, LogLevel level, string info, ExceptionWrapper ex)
        {
            // Once the count exceeds 500 the whole list is emptied rather than trimmed, so the
            // 502nd entry lands in an empty list and older history is gone.
            if (lbLog.Items.Count > 500)
            {
                lbLog.Items.Clear();
            }

            ListViewItemData LogItem = new ListViewItemData()
            {
                Time                = timestamp,
                Level               = level,
                Info                = info,
                Ex                  = ex
            };
            // Newest entries go on top.
            lbLog.Items.Insert(0, LogItem);    
        }

        /// <summary>
        /// Clears the loglist if Button is pressed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void butClear_Click(object sender, RoutedEventArgs e)
        {
            // Both the context menu and the Clear button use this handler.
            lbLog.Items.Clear();
        }

        /// <summary>
        /// Copys selected element to the clipboard
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCopy_OnClick(object sender, RoutedEventArgs e)
        {
            var selectedItem = lbLog.SelectedItem as ListViewItemData;

            if (selectedItem == null)
            {
                return;
            }

            Clipboard.SetDataObject(selectedItem.ToString());
        }

        #endregion

        /// <summary>
        /// Log-Data that are put into the ListView
        /// </summary>
        public class ListViewItemData
        {
            public DateTime     Time { get ; set ; }
            public LogLevel     Level { get ; set ; }
            public string       Info { get ; set ; }
            public ExceptionWrapper Ex { get ; set ; }

            public ListViewItemData()
            {

            }

            public string Timeformatted 
            {
                get
                {
                    return Time.ToString("HH:mm:ss.ffff");
                }
            }

            public override string ToString()
            {
                // Copied text includes the level, e.g. "14:03:07.1234: Error | timeout".
                return Timeformatted + ": " + Level.ToString() + " | " + Info;
            }
        }

        #region ui-elements

        /// <summary>
        /// Get or set collection of logsources to the control
        /// </summary>
        /// <remarks>
        /// When changed a handler is registered to the sources collectionchangedhandler
        /// </remarks>
        public ObservableList<ILogSource> LogSources
        {
            get { return (ObservableList<ILogSource>)GetValue(LogSourcesProperty); }
            set { SetValue(LogSourcesProperty, value); }
        }
        /// <summary>
        /// The old collection is detached before the new one is attached, so no source writes to
        /// this control twice across a swap.
        /// </summary>
        private static void OnWorkItemsChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            //set collectionchanged-handler to collection to monitor changes to the collection
            var logCtrl = sender as ucTimingParseLogLite;
            var oldCollection = e.OldValue as ObservableList<ILogSource>;
            if (oldCollection != null)
            {
                oldCollection.CollectionChanged -= new NotifyCollectionChangedEventHandler(logCtrl.OnWorkCollectionChanged);
                foreach (var item in oldCollection)
                {
                    logCtrl.RemoveLogSource(item);
                }
            }
            var newCollection = e.NewValue as ObservableList<ILogSource>;
            if (newCollection != null)
            {
                newCollection.CollectionChanged += new NotifyCollectionChangedEventHandler(logCtrl.OnWorkCollectionChanged);
                foreach (var item in newCollection)
                {
                    logCtrl.AddLogSource(item);
                }
            }
        }
        /// <summary>
        /// Replace events carry both new and old items, so sources are added before the removed
        /// ones are detached. A Reset, as from Clear, carries no old items, so every source is then
        /// detached.
        /// </summary>
        private void OnWorkCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            //handle changes to the logsources-collection
            if (e.NewItems != null)
                foreach (ILogSource item in e.NewItems)
                {
                    this.AddLogSource(item);
                }
            if (e.OldItems != null)
                foreach (ILogSource item in e.OldItems)
                {
                    this.RemoveLogSource(item);
                }
            if (e.Action == NotifyCollectionChangedAction.Reset)
                foreach (var item in _logsources.ToArray())
                    this.RemoveLogSource(item);

        }

        #endregion
    }
}
