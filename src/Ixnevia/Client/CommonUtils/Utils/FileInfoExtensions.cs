namespace IxneVia.Client.CommonUtils.Utils
{
    using System.IO;

    using IxneVia.Definitions;

    public static class FileInfoExtensions
    {
        /// <summary>
        /// True when the file's extension is that of a video container.
        /// </summary>
        public static bool IsVideo(this FileInfo file)
        {
            return MediaDefinitions.VideoExtensions.Contains(file.Extension);
        }
    }
}
