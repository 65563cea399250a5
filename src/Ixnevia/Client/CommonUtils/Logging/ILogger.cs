namespace IxneVia.Client.CommonUtils.Logging
{
    using System;

    /// <summary>
    /// Writes log entries at info, warning and error level, with an optional exception.
    /// </summary>
    public interface ILogger
    {
        void LogInfo(string message);

        void LogWarning(string message);

        void LogWarningEx(string message, Exception ex);

        void LogError(string message);

        void LogError(string message, Exception ex);

        void LogErrorEx(string message, Exception ex);
    }
}
