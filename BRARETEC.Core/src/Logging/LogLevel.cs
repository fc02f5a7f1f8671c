using System;

namespace BRARETEC.Logging
{
    public enum LogLevel
    {
        Debug,
        Info,
        Warning,
        Error,
        ErrorUser
    }

    public delegate void LogDelegate(DateTime timestamp, LogLevel level, string info);

    /// <summary>
    /// An object that emits log messages.
    /// </summary>
    public interface ILogSource
    {
        event LogDelegate Log;
    }
}
