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
    /// Interaction logic for ucTimingRawLog.xaml
    /// </summary>
    public partial class ucTimingRawLog : UserControl, ILogSink
    {
        /// <summary>
        /// List of currently active log-sources
        /// </summary>
        private List<ILogSource> _logsources { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public ucTimingRawLog()
        {
            // InitializeComponent must run first so lbLog and the binding to LogItems exist before
            // the collection is assigned.
            InitializeComponent();
            _logsources = new List<ILogSource>();
            // The ListBox binds to LogItems by element name, so entries appear only after this
            // collection is set; replacing it later rebinds the list to the new instance.
            LogItems    = new ObservableList<ListViewItemData>();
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
            // Messages without their own time get the local clock at the moment of the call, not
            // the time the event was produced.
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
            // A new delegate is built each time, so adding the same source twice subscribes twice
            // and every message from it then appears twice.
            src.Log += new LogDelegate(src_Log);
        }

        /// <summary>
        /// Remove the assignment of the object's log-output to the panel
        /// </summary>
        /// <param name="src"></param>
        public void RemoveLogSource(ILogSource src)
        {
            _logsources.Remove(item: src);
            // Removal works with a fresh delegate because delegate equality compares target and
            // method; one call undoes only one matching subscription.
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
            // Level and exception are dropped here, so this panel shows only time and text and an
            // error looks like any other entry.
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
            // Entries are appended, so the newest is at the bottom; there is no size limit and the
            // list grows until cleared.
            LogItems.Add(item: LogItem);    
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
                    // Four fractional digits give tenths of a millisecond, e.g. 14:03:07.1234; the
                    // date is not shown.
                    return Time.ToString("HH:mm:ss.ffff");
                }
            }

            public override string ToString()
            {
                // This text is what the Copy menu puts on the clipboard, e.g. "14:03:07.1234:
                // started".
                return Timeformatted + ": " + Info;
            }
        }

        #region ui-elements

        /// <summary>
        /// Dependency-Property to wire the datacontext to the log-messages-collection
        /// </summary>
        public static readonly DependencyProperty LogItemsProperty = DependencyProperty.Register("LogItems", typeof(ObservableList<ListViewItemData>), typeof(ucTimingRawLog), new PropertyMetadata(null));

        /// <summary>
        /// Dependency-Property to assign LogSources to the log-control
        /// </summary>
        public static readonly DependencyProperty LogSourcesProperty = DependencyProperty.Register("LogSources", typeof(ObservableList<ILogSource>), typeof(ucTimingRawLog), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnWorkItemsChanged)));

        /// <summary>
        /// Updates the Log-Messages when a new value is bound to the messages-property
        /// </summary>
        public ObservableList<ListViewItemData> LogItems 
        { 
            get { return (ObservableList<ListViewItemData>)GetValue(LogItemsProperty); }
            set { SetValue(LogItemsProperty, value); }
        }

        /// <summary>
        /// Clears the loglist if Button is pressed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void butClear_Click(object sender, RoutedEventArgs e)
        {
            // Clearing empties the bound collection itself, so any other holder of the same
            // LogItems instance sees it emptied too.
            LogItems.Clear();
        }

        /// <summary>
        /// Copys selected element to the clipboard
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCopy_OnClick(object sender, RoutedEventArgs e)
        {
            var selectedItem = lbLog.SelectedItem as ListViewItemData;

            // Nothing is copied when no entry is selected, or when the selection is not an entry
            // of this panel.
            if (selectedItem == null)
            {
                return;
            }

            Clipboard.SetDataObject(selectedItem.ToString());
        }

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
        /// Called when LogSources is replaced; the old collection is detached first so its sources
        /// stop writing here before the new ones are attached.
        /// </summary>
        private static void OnWorkItemsChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            //set collectionchanged-handler to collection to monitor changes to the collection
            var logCtrl = sender as ucTimingRawLog;
            if (logCtrl == null) return;
            var oldCollection = e.OldValue as ObservableList<ILogSource>;
            if (oldCollection != null)
            {
                // Unsubscribing from the old collection keeps later changes to it from adding or
                // removing sources on this control.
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
        /// Replace events carry both new and old items, so both branches can run; a Reset, as from
        /// Clear, carries neither, so every source is then detached.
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
