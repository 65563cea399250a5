/*
 * Implements the video operations by wrapping each input in a VideoFile built with the OBS
 * binaries folder, then delegating the work to it. That folder comes from an installed extension
 * when one is found, and otherwise from the runtime directory. Several methods log failures and
 * return null, so callers must test the result. VideoServiceProvider holds the single service and
 * the upload service. CreateVideoService must run before either property is non-null.
 */
namespace Ixnevia.Video
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;

    using Ixnevia.Extensions;

    using IxneVia.BL.Interfaces.Framework.Settings;
    using IxneVia.Client.CommonUtils;
    using IxneVia.Client.CommonUtils.Logging;


    public class VideoService: IVideoService
    {
        /// <summary>
        /// Relative folder added to the chosen base directory to reach the 64-bit OBS binaries.
        /// </summary>
        private const string kOBSSubFolder = "obs\\bin\\64bit";

        private static readonly ILogger _logger = LogHelper.GetLogger();
        private readonly IExtensionsService _extensionsService;
        private readonly CaptureHelper _captureHelper;
        private readonly NotifiableSettingsProperty<string> _videoCaptureDir;

        internal VideoService(IExtensionsService extensionService, NotifiableSettingsProperty<string> videoCaptureDir)
        {
            _extensionsService = extensionService;
            _captureHelper = new CaptureHelper();
            _videoCaptureDir = videoCaptureDir;
        }

        /// <summary>
        /// Any exception from the VideoFile constructor is logged and becomes null. A later call on
        /// that null throws, which the single-segment trim and concat wrappers catch, also
        /// returning null.
        /// </summary>
        public VideoFile CreateVideoFile(FileInfo file, bool isNew = false)
        {
            try
            {
                return new VideoFile(file, GetObsDirPath(), isNew);
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Failed to create VideoFile", ex);
                return null;
            }
        }

        /// <summary>
        /// Passes lossless true and an empty output path to VideoFile.TrimVideo.
        /// </summary>
        public async Task<FileInfo> TrimVideo(FileInfo videoFile, VideoCompositionSegment trimParams)
        {
            try
            {
                return await this.CreateVideoFile(videoFile).TrimVideo(trimParams.startTime, trimParams.endTime, true, "");
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Failed to trim video", ex);
                return null;
            }
        }

        public async Task<FileInfo> AddWatermarkToVideo(FileInfo videoFile, FileInfo watermarkFile, string outputfile, WatermarkParams watermarkParams)
        {
            return await this.CreateVideoFile(videoFile).AddWatermark(watermarkFile, outputfile, watermarkParams);
        }

        public async Task<FileInfo> TrimVideo(FileInfo videoFile, string outputfile, bool lossless, VideoCompositionSegment trimParams)
        {
            try
            {
                return await this.CreateVideoFile(videoFile).TrimVideo(trimParams.startTime, trimParams.endTime, lossless, outputfile);
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Failed to trim video", ex);
                return null;
            }
        }

        /// <summary>
        /// A single segment goes to the overload that catches errors, and the priority is not
        /// passed on in that case. Otherwise the segments become (start, end) tuples, e.g. 0–5 and
        /// 12–20 give (0,5),(12,20), and are handed with the priority to VideoFile's
        /// several-segment trim.
        /// </summary>
        public async Task<FileInfo> TrimVideo(FileInfo videoFile, string outputfile, bool lossless, VideoCompositionSegment[] trimParams, ProcessPriorityClass? processPriority = ProcessPriorityClass.BelowNormal)
        {
            if (trimParams.Length == 1)
            {
                return await this.TrimVideo(videoFile, outputfile, lossless, trimParams[0]);
            }

            var videoToTrim = this.CreateVideoFile(videoFile);
            var segments = Array.ConvertAll(trimParams, segment => new Tuple<int, int>(segment.startTime, segment.endTime));
            return await videoToTrim.TrimVideo(segments, outputfile, processPriority);
        }

        /// <summary>
        /// The output file is created from the first input and the target path, then wrapped as a
        /// new VideoFile that concatenates all inputs into it. An empty input list makes First
        /// throw, which is logged and returns null.
        /// </summary>
        public async Task<FileInfo> ConcatenateVideos(IEnumerable<FileInfo> videoFiles, string outputFilePath)
        {
            try
            {
                var outputFile = VideoFile.CreateFile(videoFiles.First(), outputFilePath);
                return await this.CreateVideoFile(outputFile, true).Concat(videoFiles, outputFile.FullName);
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Failed to concatenate videos", ex);
                return null;
            }
        }

        public bool CreateCapturePathAndFileName(string title, string appName, out string outFullPath)
        {
            return this.CreateCapturePathAndFileName(title, appName, null, out outFullPath);
        }

        /// <summary>
        /// Reads the capture-directory setting on each call, so a changed setting applies to the
        /// next path; the shorter overload passes a null subFolder.
        /// </summary>
        public bool CreateCapturePathAndFileName(string title, string appName, string subFolder, out string outFullPath)
        {
            return _captureHelper.CreateCapturePathAndFileName(title, appName, subFolder, out outFullPath, _videoCaptureDir.Value);
        }

        /// <summary>
        /// Uses the folder of the extension with this id when it exists and has data, otherwise the
        /// versioned runtime directory; errors are logged and return an empty string.
        /// </summary>
        public string GetObsDirPath()
        {
            try
            {
                var plugin = _extensionsService.GetExtension("ncfplpkmiejjaklknfnkgcpapnhkggmlcppckhcb");
                if (plugin?.Data != null)
                {
                    return Path.Combine(plugin.Data.PathOnDisk, kOBSSubFolder);
                }
                else
                {
                    return PathUtils.SafeGetIxneviaRuntimeDirectoryWithVersion() + kOBSSubFolder;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Failed to get obs directory", ex);
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// Lazily created, process-wide holder for the video services.
    /// </summary>
    public class VideoServiceProvider
    {
        private static readonly Lazy<VideoServiceProvider> _instance = new Lazy<VideoServiceProvider>(() => new VideoServiceProvider());
        public static VideoServiceProvider Instance => _instance.Value;

        public IVideoService Service { get; private set; }

        public IVideoUploadService UploadService { get; private set; }

        /// <summary>
        /// Succeeds only once: a second call throws, and that check runs before the
        /// extensionService null check. The upload service is created together with the video
        /// service.
        /// </summary>
        public IVideoService CreateVideoService(IExtensionsService extensionService, NotifiableSettingsProperty<string> videoCaptureDir)
        {
            if (this.Service != null)
            {
                throw new Exception("Already initialized!");
            }

            if (extensionService == null)
            {
                throw new ArgumentNullException(nameof(extensionService));
            }

            this.Service = new VideoService(extensionService, videoCaptureDir);
            this.UploadService = new VideoUploadService();

            return this.Service;
        }
    }
}
