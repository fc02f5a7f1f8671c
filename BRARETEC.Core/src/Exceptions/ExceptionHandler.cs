using System;

namespace BRARETEC.Exceptions
{
    /// <summary>
    /// Hands reported exceptions to every subscriber, such as the log panels.
    /// </summary>
    public static class ExceptionHandler
    {
        public static event Action<ExceptionWrapper> Exceptions;

        public static void HandleException(Exception exception)
        {
            Exceptions?.Invoke(new ExceptionWrapper(exception));
        }
    }
}
