using System;
using System.IO;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;

namespace Ixnevia.Video
{
    /// <summary>
    /// Creation of paths and files for capture session files
    /// </summary>
    internal class CaptureHelper
    {
        private static readonly ILogger _logger = LogHelper.GetLogger();

        /// <summary>
        /// Builds the capture folder and returns the full path of a new .mp4 in it; on false the
        /// out value holds only the folder path.
        /// </summary>
        public bool CreateCapturePathAndFileName(string title, string appName, string subFolder, out string outFullPath, string videoCaptureDir)
        {
            // create extension path
            outFullPath = CreateMediaFolderPath(appName, subFolder, videoCaptureDir);

            // create WF path if needed
            try
            {
                // CreateDirectory does nothing if the folder already exists, so repeated captures
                // into the same folder are fine.
                Directory.CreateDirectory(outFullPath);
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx($"Failed to create output directory: {outFullPath}", ex);
                return false;
            }

            // set output file name and extension
            string fileName = GenerateVideoFileName(title, outFullPath) + ".mp4";
            // Only reached after the folder exists, so callers get a file path only on success.
            outFullPath = Path.Combine(outFullPath, fileName);

            return true;
        }

        private string CreateMediaFolderPath(string appName, string subFolder, string videoCaptureDir)
        {
            var folder = GetExtensionVideosFolder(videoCaptureDir, appName);
            // A null subfolder becomes empty so Path.Combine yields just the app folder instead of
            // throwing.
            if (string.IsNullOrEmpty(subFolder))
            {
                subFolder = string.Empty;
            }

            var path = Path.Combine(folder, subFolder);
            _logger.LogInfo("media sub folder: " + path);

            return path;
        }

        private const string kSessionTimeFormat = "MM-dd-yyyy_H-mm-ss-fff";
        /// <summary>
        /// The timestamp includes milliseconds, e.g. "Clip 03-14-2024_9-05-07-123", so names rarely
        /// collide; the loop retries while a capture of that name exists in the folder.
        /// </summary>
        private string GenerateVideoFileName(string name, string folder)
        {
            string result;
            do
            {
                var timedName = name + " " + DateTime.Now.ToString(kSessionTimeFormat);
                // The name is sanitised and any extension is dropped; the caller appends ".mp4".
                result = Path.GetFileNameWithoutExtension(IxneVia.Client.CommonUtils.SharedFramework.FilesHelper.SafeFileName(timedName) + Path.GetExtension(timedName));
            }
            while (File.Exists(Path.Combine(folder, result + ".mp4")));

            return result;
        }

        private string GetExtensionVideosFolder(string videoCaptureDir, string extensionName)
        {
            // The app name becomes a folder name, so it is passed through the path validator
            // first.
            var validExtName = PathUtils.ValidateNamePathString(extensionName);
            return Path.Combine(videoCaptureDir, validExtName);
        }
    }
}
