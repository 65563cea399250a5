/*
 * Contract for local video work: building VideoFile wrappers, watermarking, trimming by one or
 * several time segments, joining files, and choosing where new captures are written. The trim
 * overloads differ in whether the caller picks the output path and lossless mode, and in whether
 * several segments are cut in one call.
 */
namespace Ixnevia.Video
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Threading.Tasks;

    public interface IVideoService
    {
        VideoFile CreateVideoFile(FileInfo file, bool isNew = false);

        Task<FileInfo> AddWatermarkToVideo(FileInfo videoFile, FileInfo watermarkFile, string outputfile, WatermarkParams watermarkParams);
        Task<FileInfo> TrimVideo(FileInfo videoFile, VideoCompositionSegment trimParams);
        Task<FileInfo> TrimVideo(FileInfo videoFile, string outputfile, bool lossless, VideoCompositionSegment trimParams); 
        /// <summary>
        /// The optional process priority applies only to the several-segment cut.
        /// </summary>
        Task<FileInfo> TrimVideo(FileInfo videoFile, string outputfile, bool lossless, VideoCompositionSegment[] trimParams, ProcessPriorityClass? processPriority = ProcessPriorityClass.BelowNormal);
        Task<FileInfo> ConcatenateVideos(IEnumerable<FileInfo> videoFiles, string outputFilePath);

        bool CreateCapturePathAndFileName(string title, string appName, out string outFullPath);
        bool CreateCapturePathAndFileName(string title, string appName, string subFolder, out string outFullPath);

        string GetObsDirPath();
    }
}
