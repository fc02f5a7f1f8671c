/*
 * Every entry ends up in the timestamped DoLog. Exceptions are logged at Error level, with the
 * exception's text after the message. The same method also serves as the handler for added
 * sources. The lock covers only the file append, and Log is raised after it is released.
 */
using System;
using System.IO;
using System.Threading;
using BRARETEC.Exceptions;

namespace BRARETEC.Logging
{
    /// <summary>
    /// Appends each entry as one line to its file and raises Log for it, through the
    /// SynchronizationContext when one is given, so that log panels are fed on their thread.
    /// </summary>
    public class LogFile : ILogSink, ILogSource
    {
        private readonly object _lock = new object();
        private readonly SynchronizationContext _sync;
        private readonly string _filePath;

        public event LogDelegate Log;

        public LogFile(string filePath, SynchronizationContext sync = null)
        {
            _filePath = filePath;
            _sync = sync;
            // GetFullPath resolves a bare file name against the current directory, so its folder
            // exists before the first append.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)));
        }

        public void DoLog(ExceptionWrapper ex)
        {
            DoLog(ex.TimeStamp, LogLevel.Error, ex.Info + (ex.Exception != null ? " " + ex.Exception : ""));
        }

        public void DoLog(LogLevel level, string message)
        {
            DoLog(DateTime.Now, level, message);
        }

        public void DoLog(DateTime timestamp, LogLevel level, string message)
        {
            // Serializes appends from several threads so that lines never interleave within the
            // file.
            lock (_lock)
            {
                // Columns are tab-separated: time to milliseconds, level name such as Warning,
                // then the message.
                File.AppendAllText(_filePath, timestamp.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + level + "\t" + message + Environment.NewLine);
            }

            // Post does not wait, so with a context the handlers may run after DoLog has returned.
            if (_sync != null)
                _sync.Post(_ => Log?.Invoke(timestamp, level, message), null);
            else
                Log?.Invoke(timestamp, level, message);
        }

        public void AddLogSource(ILogSource src)
        {
            // Each call adds one more subscription, so a source added twice writes every entry
            // twice.
            src.Log += DoLog;
        }

        public void RemoveLogSource(ILogSource src)
        {
            src.Log -= DoLog;
        }
    }
}
