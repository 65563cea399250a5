namespace IxneVia.Client.CommonUtils
{
    using System;
    using System.IO;

    using Ixnevia.Client;

    using IxneVia.Client.CommonUtils.Logging;
    using IxneVia.Client.CommonUtils.SharedFramework;

    /// <summary>
    /// Folder names and folders of the client program.
    /// </summary>
    public static class PathUtils
    {
        private static readonly ILogger _logger = LogHelper.GetLogger();

        /// <summary>
        /// Makes a name usable as one folder name: characters that a file name cannot hold become
        /// '_', and the trailing dots and spaces that Windows drops are removed.
        /// </summary>
        public static string ValidateNamePathString(string name)
        {
            return FilesHelper.SafeFileName(name ?? string.Empty).Trim().TrimEnd('.');
        }

        /// <summary>
        /// The runtime folder of this version of the program, ending with a separator, e.g.
        /// "%LOCALAPPDATA%\Ixnevia\0.300.0.11\"; empty when it cannot be resolved.
        /// </summary>
        public static string SafeGetIxneviaRuntimeDirectoryWithVersion()
        {
            try
            {
                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), VersionNumber.PRODUCT_NAME, VersionNumber.VERSION_NUMBER);
                return folder + Path.DirectorySeparatorChar;
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Failed to get runtime directory", ex);
                return string.Empty;
            }
        }
    }
}
