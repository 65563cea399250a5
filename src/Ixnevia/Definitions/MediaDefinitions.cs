namespace IxneVia.Definitions
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// File types that the client handles as media.
    /// </summary>
    public static class MediaDefinitions
    {
        /// <summary>
        /// Extensions of the common video containers, matched without regard to case.
        /// </summary>
        public static readonly HashSet<string> VideoExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ".mp4", ".m4v", ".mov", ".mkv", ".webm", ".avi", ".wmv", ".flv", ".ts", ".mts", ".m2ts", ".mpg", ".mpeg", ".3gp"
        };
    }
}
