using System;
using BRARETEC.Exceptions;

namespace BRARETEC.Logging
{
    /// <summary>
    /// Takes log messages directly or from the sources added to it.
    /// </summary>
    public interface ILogSink
    {
        void DoLog(ExceptionWrapper ex);
        void DoLog(LogLevel level, string message);
        void DoLog(DateTime timestamp, LogLevel level, string message);
        void AddLogSource(ILogSource src);
        void RemoveLogSource(ILogSource src);
    }
}
