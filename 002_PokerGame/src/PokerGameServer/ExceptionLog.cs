using System;
using System.Diagnostics;

namespace PokerGameServer
{
    /// <summary>
    /// Logs errors to the console and hands the exceptions to whoever listens (the Benchmark counts
    /// and shows them).
    /// </summary>
    public static class ExceptionLog
    {
        public delegate void OnExceptionHandler(string message, Exception ex, bool critical);

        public static event OnExceptionHandler OnException;

        public static void Log(string message, Exception ex = null, bool critical = false)
        {
            var text = ex == null ? message : message + Environment.NewLine + ex;
            Console.Error.WriteLine((critical ? "CRITICAL " : "") + text);
            Debug.WriteLine(text);
            if (ex != null)
                OnException?.Invoke(message, ex, critical);
        }
    }
}
