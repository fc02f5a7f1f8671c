using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using BRARETEC.Collections;
using BRARETEC.Exceptions;
using BRARETEC.Logging;

namespace BRARETEC.WPF.Controls
{
    /// <summary>
    /// Interaction logic for ucMessageLogLite.xaml
    /// </summary>
    public partial class ucMessageLogLite : UserControl, ILogSink
    {
        /// <summary>
        /// Dependency-Property to assign LogSources to the log-control
        /// </summary>
        public static readonly DependencyProperty LogSourcesProperty = DependencyProperty.Register("LogSources", typeof(ObservableList<ILogSource>), typeof(ucMessageLogLite), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnWorkItemsChanged)));

        /// <summary>
        /// List of currently active log-sources
        /// </summary>
        private List<ILogSource> _logsources { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public ucMessageLogLite()
        {
            // Entries go straight into lbLog.Items, so the ListBox must not get an ItemsSource or
            // inserting would throw.
            InitializeComponent();
            _logsources = new List<ILogSource>();
        }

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
        /// <param name="message">Content of the message</param>
        public void DoLog(string message)
        {
            DoLog(LogLevel.Info, message);
        }

        /// <summary>
        /// Write a message and its loglevel that should be displayed
        /// </summary>
        /// <param name="level">LogLevel as defined in BRARETEC Logging</param>
        /// <param name="message">Message to log</param>
        public void DoLog(LogLevel level, string message)
        {
            // Messages without their own time get the local clock at the moment of the call.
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
        /// Assign an objects log-output to the panel
        /// </summary>
        /// <param name="src"></param>
        public void AddLogSource(ILogSource src)
        {
            _logsources.Add(item: src);
            // Adding the same source twice subscribes twice, and its messages then appear twice.
            src.Log += new LogDelegate(src_Log);
        }

        /// <summary>
        /// Remove the assignment of the object's log-output to the panel
        /// </summary>
        /// <param name="src"></param>
        public void RemoveLogSource(ILogSource src)
        {
            _logsources.Remove(item: src);
            // Removal matches on target and method, so one call undoes one subscription made by
            // AddLogSource.
            src.Log -= new LogDelegate(src_Log);
        }

        #region private methods

        /// <summary>
        /// Event handler of the ExceptionHandler event
        /// </summary>
        /// <param name="ex"></param>
        private void ExceptionHandler_Exceptions(ExceptionWrapper ex)
        {
            this.AddLogItem(timestamp: ex.TimeStamp, level: LogLevel.Error, info: ex.Info, ex: ex);
        }

        /// <summary>
        /// Event handler for a object's log-output
        /// </summary>
        /// <param name="timestamp"></param>
        /// <param name="level"></param>
        /// <param name="info"></param>
        private void src_Log(DateTime timestamp, LogLevel level, string info)
        {
            this.AddLogItem(timestamp: timestamp, level: level, info: info, ex: null);
        }

        /// <summary>
        /// Write a new log-info to the List of logs
        /// </summary>
        /// <param name="timestamp"></param>
        /// <param name="level"></param>
        /// <param name="info"></param>
        /// <param name="ex"></param>
        private void AddLogItem(DateTime timestamp, LogLevel level, string info, ExceptionWrapper ex)
        {
            // Level and exception are dropped; only time and text are kept for display.
            this.AddLogItem(timestamp: timestamp, info: info);
        }

        /// <summary>
        /// Add a log-entry to the List of logs 
        /// </summary>
        /// <param name="timestamp"></param>
        /// <param name="info"></param>
        private void AddLogItem(DateTime timestamp, string info)
        {
            ListViewItemData LogItem = new ListViewItemData()
            {
                Time                = timestamp,
                Info                = info
            };
            // Inserting at index 0 keeps the newest entry on top; the list has no size limit.
            lbLog.Items.Insert(0, LogItem);    
        }

        /// <summary>
        /// Clears the loglist if Button is pressed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void butClear_Click(object sender, RoutedEventArgs e)
        {
            // Clearing works directly on the items because the ListBox holds them itself rather
            // than through a binding.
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

            // The copied text is the entry's ToString, time and message only.
            Clipboard.SetDataObject(selectedItem.ToString());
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
        /// Detaching the old collection first keeps its sources from writing to this control once
        /// LogSources is replaced.
        /// </summary>
        private static void OnWorkItemsChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            //set collectionchanged-handler to collection to monitor changes to the collection
            var logCtrl = sender as ucMessageLogLite;
            if (logCtrl == null) return;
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
        public class ListViewItemData
        {
            public DateTime Time { get ; set ; }
            public string Info { get ; set ; }

            public ListViewItemData()
            {

            }

            public string Timeformatted 
            {
                get
                {
                    // Four fractional digits, e.g. 09:15:42.0071; the date is not shown.
                    return Time.ToString("HH:mm:ss.ffff");
                }
            }

            public override string ToString()
            {
                return Timeformatted + ": " + Info;
            }
        }
    }
}
