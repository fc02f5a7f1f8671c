using System;

namespace BRARETEC.Exceptions
{
    /// <summary>
    /// An exception with the time it was reported and a text for the log.
    /// </summary>
    public class ExceptionWrapper
    {
        public ExceptionWrapper(Exception exception)
        {
            TimeStamp = DateTime.Now;
            Exception = exception;
            Info = exception.Message;
        }

        public DateTime TimeStamp { get; private set; }
        public string Info { get; private set; }
        public Exception Exception { get; private set; }
    }
}
