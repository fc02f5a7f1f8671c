using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using BRARETEC.Collections;
using BRARETEC.Exceptions;
using BRARETEC.Logging;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;

namespace BRARETEC.WPF.Controls
{
    /// <summary>
    /// Interaction logic for ucLog.xaml
    /// </summary>
    public partial class ucLog : UserControl, ILogSink
    {
        /// <summary>
        /// Dependency-Property to assign LogSources to the log-control
        /// </summary>
        public static readonly DependencyProperty LogSourcesProperty = DependencyProperty.Register("LogSources", typeof(ObservableList<ILogSource>), typeof(ucLog), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnWorkItemsChanged)));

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
        /// Subscribes to the static ExceptionHandler event, which keeps this control alive until
        /// the property is set back to false.
        /// </summary>
        public bool HandleExceptions 
        {
            get
            {
                return _handleExceptions;
            }
            set
            {
                // The check keeps repeated sets of the same value from subscribing twice.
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
        public ucLog()
        {
            this.InitializeComponent();
            _logsources = new List<ILogSource>();
            // The storyboard lookup needs the resources that InitializeComponent loads.
            _sberror = (Storyboard)FindResource("sberror");
        }

        /// <summary>
        /// Handling user-input to delete all log-messages
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void butDelete_Click(object sender, RoutedEventArgs e)
        {
            lvLog.Items.Clear();
        }

        /// <summary>
        /// Helper method to add log-messages, containing date+time of the concerning message, the message-LogLevel (defined by class BRARETEC LogLevel),
        /// the informational message, and an Exception-Object in case the control was registered to the globally BRARETEC ExceptionHandler object as well
        /// </summary>
        /// <param name="timestamp"></param>
        /// <param name="level"></param>
        /// <param name="info"></param>
        /// <param name="ex"></param>
        private void AddLogItem(DateTime timestamp, LogLevel level, string info, ExceptionWrapper ex)
        {
            // Index 1 hides Debug, index 2 hides Debug and Info; the filter acts only on arriving
            // messages, so entries already shown stay when it changes, and filtered ones are lost,
            // not hidden.
            if (((cmbLevelFilter.SelectedIndex == 1) && (level == LogLevel.Debug ))
                ||((cmbLevelFilter.SelectedIndex == 2) && ((level == LogLevel.Debug ) || (level == LogLevel.Info))))
            {
                return;
            }

            // Beyond 500 entries the list is wiped completely before the new one is added.
            if (lvLog.Items.Count > 500)
            {
                lvLog.Items.Clear();
            }

            LogListViewItemData logItem = new LogListViewItemData() { Time = timestamp, Level = level, Info = info, ex = ex };
            // Newest entries go on top of the ListView.
            lvLog.Items.Insert(0, logItem);
        }

        #region ILogSink

        /// <summary>
        /// Define a exception to write to log
        /// </summary>
        /// <param name="ex"></param>
        public void DoLog(ExceptionWrapper ex)
        {
            this.ExceptionHandler_Exceptions(ex);
        }

        /// <summary>
        /// Define a message that should be logged to this panel
        /// </summary>
        /// <param name="level">LogLevel of the message. Level is similar to severity of the message</param>
        /// <param name="message">Content of the message</param>
        public void DoLog(LogLevel level, string message)
        {
            // Only this path and the timestamp overload pass through the filter; neither flashes
            // even for Error.
            this.src_Log(timestamp: DateTime.Now, level: level, info: message);
        }
        /// <summary>
        /// Write a complete logmsg to the control, containing explicit timestamp and loglevel
        /// </summary>
        /// <param name="timestamp">Timestamp to use in the logmsg</param>
        /// <param name="level">LogLevel of the msg</param>
        /// <param name="message">Message to log</param>
        public void DoLog(DateTime timestamp, LogLevel level, string message)
        {
            this.src_Log(timestamp: timestamp, level: level, info: message);
        }
        
        /// <summary>
        /// Assign an object that emits log-messages to the control
        /// </summary>
        /// <param name="src"></param>
        public void AddLogSource(ILogSource src)
        {
            _logsources.Add(src);
            // Adding the same source twice subscribes twice, and its messages then show twice.
            src.Log += new LogDelegate(src_Log);
        }
        /// <summary>
        /// Remove the handling of los emited by an object
        /// </summary>
        /// <param name="src"></param>
        public void RemoveLogSource(ILogSource src)
        {
            _logsources.Remove(src);
            src.Log -= new LogDelegate(src_Log);
        }

        #endregion

        #region Event-Handlers

        /// <summary>
        /// Handle Log-event of the control
        /// </summary>
        /// <param name="timestamp">Message log time</param>
        /// <param name="level">LogLevel of the message. Level is similar to severity of the message</param>
        /// <param name="info">Message as string</param>
        private void src_Log(DateTime timestamp, LogLevel level, string info)
        {
            this.AddLogItem(timestamp: timestamp, level: level, info: info, ex: null);
        }

        /// <summary>
        /// Handle error-event of the BRARETEC ExceptionHandler
        /// </summary>
        /// <param name="obj"></param>
        private void ExceptionHandler_Exceptions(ExceptionWrapper obj)
        {
            this.AddLogItem(timestamp:obj.TimeStamp, level:LogLevel.Error, info:obj.Info, ex:obj);
            // The flash runs even when the filter would hide the entry, though Error is never
            // filtered.
            _sberror.Begin(lvLog);
        }

        #endregion

        #region Member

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
        /// Detaching the old collection first keeps replaced sources from writing to this control.
        /// </summary>
        private static void OnWorkItemsChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            //set collectionchanged-handler to collection to monitor changes to the collection
            var logCtrl = sender as ucLog;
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
        /// A Reset, as from Clear, carries no old items, so every source is then detached.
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

        /// <summary>
        /// Log-Data that are put into the ListView
        /// </summary>
        public class LogListViewItemData
        {
            public DateTime Time { get ; set ; }
            public LogLevel Level { get ; set ; }
            public string Info { get ; set ; }
            public ExceptionWrapper ex { get ; set ; }

            public string Timeformatted 
            {
                get
                {
                    // Long time format follows the current culture and has no fractions of a
                    // second, unlike the other panels.
                    return Time.ToLongTimeString();
                }
            }
        }
    }
}
