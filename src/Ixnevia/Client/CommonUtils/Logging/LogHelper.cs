/*
 * Gives every caller the same logger, created once when LogHelper is first used. That logger
 * writes each entry as a single line on standard error.
 */
namespace IxneVia.Client.CommonUtils.Logging
{
    using System;

    /// <summary>
    /// Hands out the process's logger.
    /// </summary>
    public static class LogHelper
    {
        private static readonly ILogger _logger = new StandardErrorLogger();

        public static ILogger GetLogger()
        {
            return _logger;
        }

        /// <summary>
        /// Writes each entry as one line of time, level, message and exception to standard error.
        /// </summary>
        private class StandardErrorLogger : ILogger
        {
            public void LogInfo(string message) => Write("INFO", message, null);

            public void LogWarning(string message) => Write("WARN", message, null);

            public void LogWarningEx(string message, Exception ex) => Write("WARN", message, ex);

            public void LogError(string message) => Write("ERROR", message, null);

            public void LogError(string message, Exception ex) => Write("ERROR", message, ex);

            /// <summary>
            /// This method writes exactly what LogError(message, ex) writes.
            /// </summary>
            public void LogErrorEx(string message, Exception ex) => Write("ERROR", message, ex);

            private static void Write(string level, string message, Exception ex)
            {
                // The line holds the local time to the millisecond, the level in brackets and the
                // message. When an exception is given, its full text, including the stack, follows
                // after a space.
                Console.Error.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}" + (ex == null ? string.Empty : " " + ex));
            }
        }
    }
}
