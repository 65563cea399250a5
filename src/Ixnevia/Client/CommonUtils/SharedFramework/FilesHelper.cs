namespace IxneVia.Client.CommonUtils.SharedFramework
{
    using System;
    using System.IO;
    using System.Linq;

    using IxneVia.Client.CommonUtils.Logging;

    /// <summary>
    /// File name and file deletion helpers.
    /// </summary>
    public static class FilesHelper
    {
        private static readonly ILogger _logger = LogHelper.GetLogger();

        /// <summary>
        /// Characters that a Windows file name cannot hold, and those of this platform.
        /// </summary>
        private static readonly char[] kInvalidFileNameChars = Path.GetInvalidFileNameChars().Union("\\/:*?\"<>|").ToArray();

        /// <summary>
        /// Replaces each character that a file name cannot hold with '_'.
        /// </summary>
        public static string SafeFileName(string fileName)
        {
            return new string(fileName.Select(c => kInvalidFileNameChars.Contains(c) ? '_' : c).ToArray());
        }

        /// <summary>
        /// Deletes the file when it is there; a failure is only logged.
        /// </summary>
        public static void SafeDeleteFile(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Failed to delete file: " + filePath, ex);
            }
        }
    }
}
