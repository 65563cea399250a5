/*
 * Wraps one existing or future video file and runs the ffprobe and ffmpeg executables from
 * _obsDirPath to read its properties, rescale, trim, join, watermark or take a thumbnail. Each
 * operation builds an argument string and picks an output path, either the one given or one
 * derived next to the source. It then hands both to RunFFmpegAsync, which runs the blocking
 * RunFFmpeg on a new thread. RunFFmpeg waits with a timeout that grows with the source size. On
 * failure it kills the process, deletes any partial output that this run created, and returns
 * null. GenerateVideoInfo likewise runs GenerateInfo on its own thread and stores the result in
 * Information.
 */
using Newtonsoft.Json;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Utils;
using IxneVia.AppUtils;
using IxneVia.Definitions;
using IxneVia.Client.CommonUtils.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Security.Cryptography;

namespace Ixnevia.Video
{
    public class VideoFile
    {
        private static readonly ILogger _logger = LogHelper.GetLogger();
        // FFmpeg stuff
        private readonly FileInfo _file;
        /// <summary>
        /// Folder holding the ffprobe and ffmpeg executables; RunFFProbe and RunFFmpeg combine it
        /// with kFFProbeFile or kFFMpegFile to get the program path.
        /// </summary>
        private readonly string _obsDirPath;
        private const string kFFProbeFile = "ffprobe";
        /// <summary>
        /// How long RunFFProbe waits for exit after it has already read all of standard output.
        /// </summary>
        private const int kFFProbeTimeout = 30000;
        private const string kFFMpegFile = "ffmpeg";
        private const string kFFMpegLosslessTrim = "-acodec copy -vcodec copy";
        private const string KFFMPEGCopyTracks = "-map 0";
        /// <summary>
        /// Unit of the multi-segment TrimVideo timeout, which allows one minute per pair of
        /// segments plus one.
        /// </summary>
        private const int kFFMpegTimeout1Minute = 60000;
        private const int kFFMpegTimeout = 180000; // equals 3 minutes
        /// <summary>
        /// Converts the source length in bytes to whole megabytes (2^20) for the size-based minimum
        /// timeout in RunFFmpeg.
        /// </summary>
        private const int kBytesToMegaByte = 1048576;
        /// <summary>
        /// Each full 250 MB of source adds another kFFMpegTimeout to the minimum wait, so 600 MB
        /// gives (2 + 1) * 3 minutes.
        /// </summary>
        private const int kMegaBytesPerTimeout = 250;

        /// <summary>
        /// Settings for CreateVideoThumnail; with Scale false the width, height and aspect flags
        /// are ignored, and OutputWidth starts at 0.
        /// </summary>
        public class ThumbnailOptions
        {
            public ThumbnailOptions()
            {
                OutputHeight = -1; // default -1 keeps ratio
                KeepAspectRatio = true;
                OverrideExisting = true;
            }
            public bool Scale { get; set; }
            public int OutputWidth { get; set; }
            public int OutputHeight { get; set; } // -1 keeps ratio
            public bool KeepAspectRatio { get; set; }
            public bool OverrideExisting { get; set; }
        }

        /// <summary>
        /// Pass isNew = true for an output that does not exist yet; otherwise the file must exist.
        /// </summary>
        internal VideoFile(FileInfo videoFile, string obsDirPath, bool isNew = false)
        {
            // The type check runs before the existence check, so a non-video path throws
            // ArgumentException even when it is also missing.
            if (!videoFile.IsVideo())
            {
                throw new ArgumentException("File is not a video.");
            }

            // isNew skips only the existence check, so an instance can describe an output that
            // ffmpeg has not written yet.
            if (!isNew && !videoFile.Exists)
            {
                throw new FileNotFoundException();
            }

            _file = videoFile;
            _obsDirPath = obsDirPath;
        }

        /// <summary>
        /// Validated video information (based on FFProbe)
        /// Would be null if GenerateVideoInfo was never invoked
        /// </summary>
        public VideoInformation Information { get; private set; }
        public FileInfo FileInfo { get { return _file; } }
        /// <summary>
        /// Loading information from FFProbe.
        /// This is an async action that would invoke in the background
        /// </summary>
        public async Task<VideoInformation> GenerateVideoInfo()
        {
            try
            {
                // The TaskCompletionSource carries the worker thread's result back to the awaiting
                // caller; Information is assigned on that thread before the task completes.
                // GenerateInfo catches its own errors and returns null, so the task usually
                // completes with null rather than faulting.
                var tcs = new TaskCompletionSource<VideoInformation>();
                var thread = new Thread(() =>
                {
                    try
                    {
                        Information = GenerateInfo();
                        tcs.SetResult(Information);
                    }
                    catch (Exception ex)
                    {
                        tcs.SetException(ex);
                    }
                });

                // The apartment state must be set before Start, or the call throws.
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();

                return await tcs.Task;
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("GenerateVideoInfo failed", e);
                return null;
            }
        }

        /// <summary>
        /// Re-encodes the source with libx264 at CRF 18 and copies the audio. scale=-2 keeps the
        /// aspect ratio with an even width, so newHeight 720 on a 1920x1080 source gives 1280x720.
        /// Returns null on any failure.
        /// </summary>
        public async Task<FileInfo> CopyWithNewResolution(int newHeight)
        {
            _logger.LogInfo($"Changing video height of {_file.Name} to {newHeight}");
            // Fallback name part, used only if Id64Generator throws.
            var guid = DateTime.Now.ToLongTimeString();
            try
            {
                guid = (new Id64Generator(0, 0)).Take(1).First().ToString();
            }
            catch { }

            FileInfo outputFile;
            string args;
            try
            {
                // The id is prefixed directly to the original name in the same folder, giving
                // something like "<id>clip.mp4".
                outputFile = new FileInfo(Path.GetDirectoryName(_file.FullName) + "\\" + guid + _file.Name);
                args = string.Format("-i \"{0}\" -vf scale=-2:{1} -c:v libx264 -crf 18 -c:a copy \"{2}\"", _file.FullName, newHeight, outputFile.FullName);
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Failed to prepare arguments for rescaling", e);
                return null;
            }

            try
            {
                // RunFFmpegAsync rethrows its errors; they are logged here, so every failure
                // yields null.
                return await RunFFmpegAsync(outputFile, args);
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("FFmpeg failed", e);
                return null;
            }
        }


        /// <param name="lossless">Lossless could cause failures</param>
        public async Task<FileInfo> TrimVideo(int startMS, int endMS, bool lossless = false, string outputFile = "")
        {
            _logger.LogInfo($"Trimming {_file.FullName} from {startMS} to {endMS}");
            FileInfo outputdFile=null;
            string args=null;
            try
            {
                // An empty outputFile makes CreateFile insert an id before ".mp4" next to the
                // source.
                outputdFile = CreateFile(outputFile);

                // Milliseconds become ffmpeg time strings; for example, 90500 becomes
                // "00:01:30.500".
                string finish = TimeSpan.FromMilliseconds(endMS).ToString("hh\\:mm\\:ss\\.fff");
                // Starting at zero needs no seek, and -t takes endMS directly as the duration.
                // -map 0 keeps every track of the input, and lossless adds stream copy instead of
                // re-encoding.
                if (startMS == 0)
                {
                   args = String.Format("-i \"{0}\" -t {1} {4} {2} \"{3}\"", _file.FullName, finish, lossless ? kFFMpegLosslessTrim : string.Empty, outputdFile.FullName, KFFMPEGCopyTracks);

                }
                else
                {
                    // With a seek placed before -i, the end is passed as a length, endMS -
                    // startMS. For 10000 to 25000 that gives -ss 00:00:10.000 and -to
                    // 00:00:15.000. -avoid_negative_ts make_zero shifts the output timestamps to
                    // begin at zero.
                    string start = TimeSpan.FromMilliseconds(startMS).ToString("hh\\:mm\\:ss\\.fff");
                    finish = TimeSpan.FromMilliseconds(endMS - startMS).ToString("hh\\:mm\\:ss\\.fff");
                    args = String.Format("-ss {1} -i \"{0}\" -to {2} {5} -avoid_negative_ts make_zero {3} \"{4}\"", _file.FullName, start, finish, lossless ? kFFMpegLosslessTrim : string.Empty, outputdFile.FullName, KFFMPEGCopyTracks);
                }
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Failed to prepare arguments for trimming", e);
                _logger.LogError("trimming command line: " + args);
                return null;
            }
            // Outside the try, so exceptions from RunFFmpegAsync reach the caller; an ffmpeg
            // failure returns null.
            return await RunFFmpegAsync(outputdFile, args);
        }


        /// <param name="segments">segments to be concat</param>
        /// <param name="outputFile">the file to be created</param>
        public async Task<FileInfo> TrimVideo(Tuple<int, int>[] segments, string outputFile = "", 
            ProcessPriorityClass? processPriority = ProcessPriorityClass.BelowNormal)
        {
            // Cuts several ranges from the source and joins them into one re-encoded file. Each
            // tuple is (start ms, end ms). Each range becomes its own seeked input of the same
            // source, and the concat filter joins the video and audio streams separately. Any
            // exception is logged and returns null.
            try
            {
                var outputdFile = CreateFile(outputFile);
                var sbFilterComplexInput = new StringBuilder();
                var sbFilterComplexVideoStreams = new StringBuilder();
                var sbFilterComplexAudioStreams = new StringBuilder();
                int i = 0;
                foreach (var segment in segments)
                {
                    // Each segment's duration is end minus start, in seconds; (1000, 4000) gives
                    // start 1 and duration 3.
                    var startDouble = TimeSpan.FromMilliseconds(segment.Item1).TotalSeconds;
                    var durationDouble = TimeSpan.FromMilliseconds(segment.Item2).TotalSeconds - startDouble;

                    string start, duration;
                    // InvariantCulture keeps a dot as the decimal separator, so 2.5 is never
                    // written as "2,5" on other locales.
                    start = startDouble.ToString(CultureInfo.InvariantCulture);
                    duration = durationDouble.ToString(CultureInfo.InvariantCulture);

                    string arg = $"-ss {start} -t {duration} -i \"{_file.FullName}\" ";
                    sbFilterComplexInput.Append(arg);
                    // Input i's video and audio pads are listed in order. Because [i:a] is
                    // referenced for every input, the source needs an audio stream.
                    sbFilterComplexVideoStreams.Append($"[{i}:v]");
                    sbFilterComplexAudioStreams.Append($"[{i}:a]");
                    i++;
                }
                // For two segments the filter reads "[0:v][1:v] concat=2:1:0, setpts=PTS-STARTPTS
                // [vid];[0:a][1:a] concat=2:0:1, asetpts=PTS-STARTPTS [aud] "; setpts resets the
                // timestamps to start at zero.
                sbFilterComplexVideoStreams.Append($" concat={segments.Length}:1:0, setpts=PTS-STARTPTS [vid];");
                sbFilterComplexAudioStreams.Append($" concat={segments.Length}:0:1, asetpts=PTS-STARTPTS [aud] ");
                sbFilterComplexInput.Append(" -filter_complex ");
                sbFilterComplexInput.Append('"');
                sbFilterComplexInput.Append(sbFilterComplexVideoStreams.ToString());
                sbFilterComplexInput.Append(sbFilterComplexAudioStreams.ToString());
                sbFilterComplexInput.Append('"');
                // -y overwrites an existing output without prompting.
                sbFilterComplexInput.Append(" -map [vid] -map [aud] -y \"" + outputdFile.FullName + '\"');
                
                // Integer division gives one minute per pair of segments plus one, so 5 segments
                // give 3 minutes. RunFFmpeg raises this to its size-based minimum if that is
                // longer.
                var timeoutToUse = (segments.Length / 2 + 1) * kFFMpegTimeout1Minute;
                return await RunFFmpegAsync(outputdFile, sbFilterComplexInput.ToString(), processPriority, timeoutToUse);
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Failed to trim video segments", e);
                return null;
            }
        }

        /// <summary>
        /// Joins files with ffmpeg's concat protocol, a byte-level "concat:a|b|c" input with stream
        /// copy, which suits formats that can be appended that way. If preparing or running throws,
        /// every input file is deleted and null is returned. A plain ffmpeg failure returns null
        /// and leaves the inputs in place.
        /// </summary>
        public async Task<FileInfo> Concat(FileInfo[] files, string outputFile = "")
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("concat:");

            for (int i = 0; i < files.Length; ++i)
            {
                if (i != 0)
                {
                    sb.Append("|");
                }
                sb.Append(files[i].FullName);
            }

            FileInfo outputdFile = null;
            string args=null;
            try
            {
                if (!String.IsNullOrEmpty(outputFile))
                {
                    outputdFile = new FileInfo(outputFile);

                }
                else
                {
                    var guid = DateTime.Now.ToLongTimeString();
                    try
                    {
                        guid = (new Id64Generator(0, 0)).Take(1).First().ToString();
                    }
                    catch { }
                    // Same naming as CreateFile: the id goes before ".mp4", so "clip.mp4" becomes
                    // "clip<id>.mp4".
                    outputdFile = new FileInfo(Path.GetDirectoryName(_file.FullName) + "\\" + _file.Name.Replace(".mp4", guid + ".mp4"));
                }
                args = "-i \"" + sb.ToString() + "\" -c copy -acodec copy -vcodec copy \"" + outputdFile.FullName + "\"";
                return await RunFFmpegAsync(outputdFile, args);
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Failed to prepare arguments for concat", e);
                _logger.LogError("concat command line: " + args);
                Parallel.ForEach(files, file =>
                {
                    try
                    {
                        file.Delete();
                    }
                    catch { }
                });
                return null;
            }
        }

        //async version works on all formats 
        public async Task<FileInfo> Concat(IEnumerable<FileInfo> files, string outputFileName)
        {
            FileInfo outputdFile=null;
            FileInfo listFile;
            string args=null;
            try
            {
                // Uses ffmpeg's concat demuxer with a temporary list file, so it is not limited to
                // formats that can be joined byte by byte.
                outputdFile = this.CreateFile(outputFileName);
                listFile = new FileInfo(Path.GetTempFileName());
                using (var sw = listFile.AppendText())
                {
                    files.ForEach(file => {
                        // Each line is file '<path>'; a single quote inside a path is written as
                        // '\'' so the quoted string stays closed. For example, it's.mp4 becomes
                        // 'it'\''s.mp4'.
                        sw.WriteLine($"file '{file.FullName.Replace("'", "'\\''")}'");
                    });
                }

                // -safe 0 lets the list hold absolute paths, and -c copy joins without
                // re-encoding.
                args = $"-f concat -safe 0 -i  \"{listFile}\" -c copy \"{outputdFile.FullName}\"";
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Failed to prepare arguments for join", e);
                _logger.LogError("join command line: " + args);
                // Errors while building the list or the arguments are logged and rethrown rather
                // than turned into null.
                throw e;
            }

            var result = await RunFFmpegAsync(outputdFile, args);
            
            // The list file is removed once ffmpeg has returned, whether or not it succeeded.
            if (listFile?.Exists == true)
            {
                try
                {
                    listFile.Delete();
                }
                catch (Exception ex)
                {
                    _logger.LogErrorEx("Failed to delete concat list file "+listFile.FullName, ex);
                }
            }

            return result;
        }

        public async Task<FileInfo> AddWatermark(FileInfo watermarkFile, string outputFile, WatermarkParams watermarkParams)
        {
            FileInfo outputdFile = null;
            string args=null;
            string enableArg = String.Empty;

            // A positive endTime shows the watermark between startTime and endTime seconds.
            // Otherwise a positive startTime shows it from then on, and with neither it is shown
            // throughout.
            if (watermarkParams.endTime > 0)
            {
                enableArg = string.Format(":enable='between(t,{0},{1})'", watermarkParams.startTime, watermarkParams.endTime);
            }
            else if (watermarkParams.startTime > 0)
            {
                enableArg = String.Format(":enable='gt(t,{0})'", watermarkParams.startTime);
            }

            string positionArg = null;
            // W and H are the video size, w and h the watermark size, with a 5-pixel margin.
            // BottomRight on 1920x1080 with a 200x100 image places it at 1715,975.
            switch (watermarkParams.location)
            {
                case WatermarkLocation.TopLeft:
                    positionArg = "5:5";
                    break;
                case WatermarkLocation.TopCenter:
                    positionArg = "(W-w)/2:5";
                    break;
                case WatermarkLocation.TopRight:
                    positionArg = "W-w-5:5";
                    break;
                case WatermarkLocation.MidLeft:
                    positionArg = "5:y=(H-h)/2";
                    break;
                case WatermarkLocation.Center:
                    positionArg = "x=(W-w)/2:y=(H-h)/2";
                    break;
                case WatermarkLocation.MidRight:
                    positionArg = "W-w-5:y=(H-h)/2";
                    break;
                case WatermarkLocation.BottomLeft:
                    positionArg = "5:H-h-5";
                    break;
                case WatermarkLocation.BottomCenter:
                    positionArg = "(W-w)/2:H-h-5";
                    break;
                case WatermarkLocation.BottomRight:
                    positionArg = "W-w-5:H-h-5";
                    break;
            }

            // With scaleHeight set, the watermark is scaled first to that height, -1 keeping ratio.
            string scaledVideo = watermarkParams.scaleHeight > 0 ? "[1:v] scale=-1:" + watermarkParams.scaleHeight + " [scaled];[0:v][scaled]" : "[0:v][1:v]";

            try
            {
                outputdFile = this.CreateFile(outputFile);
                // With scaleHeight 64 the filter becomes "[1:v] scale=-1:64
                // [scaled];[0:v][scaled]overlay=...".
                args = $"-i \"{_file.FullName}\" -i \"{watermarkFile.FullName}\" -filter_complex \"{scaledVideo}overlay={positionArg}{enableArg}\" \"{outputdFile.FullName}\"";

            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Failed to prepare arguments for watermark", e);
                _logger.LogError("watermark command line: " + args);
                // Preparation errors are rethrown; ffmpeg failures still come back as null from
                // RunFFmpegAsync.
                throw e;
            }

            return await RunFFmpegAsync(outputdFile, args);
        }

        public async Task<FileInfo> CreateVideoThumnail(string thumnailOutputFile, ThumbnailOptions options)
        {
            // Clearing the old file first matters because the arguments lack -y, and RunFFmpeg
            // treats an output that already existed as not its own.
            if (options.OverrideExisting)
                IxneVia.Client.CommonUtils.SharedFramework.FilesHelper.SafeDeleteFile(thumnailOutputFile);

            string scaleParams = string.Empty;
            if (options.Scale)
                scaleParams = $"scale=w={options.OutputWidth}:h={options.OutputHeight}" + (options.KeepAspectRatio ? ":force_original_aspect_ratio=increase " : string.Empty);
                
            // -vframes 1 writes only the first decoded frame.
            string args = $"-i \"{_file.FullName}\" " + (options.Scale ? $"-vf {scaleParams} " : string.Empty) + "-vframes 1 \"" + thumnailOutputFile + "\"";

            try
            {
                return await RunFFmpegAsync(new FileInfo(thumnailOutputFile), args);
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("FFmpeg failed", e);
                return null;
            }
        }

        /// <summary>
        /// Add a suffix to a video file name
        /// </summary>
        public static bool RenameVideoFile(string file, string suffix, out string destFile)
        {
            // destFile stays as the original path unless a move succeeds.
            destFile = file;
            bool isSuccessfull=false;
            try
            {
                var originalReplayFile = new FileInfo(file);
                // The suffix goes before the extension in the same folder, so "clip.mp4" with "_x"
                // becomes "clip_x.mp4".
                var dest = originalReplayFile.Directory.FullName + "\\" + 
                    Path.GetFileNameWithoutExtension(originalReplayFile.Name) + suffix + Path.GetExtension(originalReplayFile.Name);

                // Thread.Sleep when file renaming fails due to reading process in progress..  3 retires
                const int retries = 3;
                int i = retries;
                // i counts down from 3 to 0, giving up to four move attempts with a 500 ms pause
                // after each failure.
                while (i >= 0)
                {
                    try
                    {
                        originalReplayFile.MoveTo(dest);
                        destFile = dest;
                        isSuccessfull = true;
                        break;
                    }
                    catch (Exception e)
                    {
                        string msg = $"Fail to rename replay video file [{retries - i + 1}/{retries}]: {dest}";
                        i--;
                        _logger.LogWarningEx(msg, e);
                        Thread.Sleep(500);
                    }
                }
            }
            catch (Exception e)
            {
                // Reached only if building the paths throws; the move failures are handled inside
                // the loop.
                _logger.LogErrorEx("Fail to create dummy Composition relpay file:" + file, e);
            }
            return isSuccessfull;
        }

        #region Private Helpers

        /// <summary>
        /// Reads ffprobe's JSON and takes every value from Streams[0], so the first stream is
        /// expected to be the video. Any missing stream, empty output or parse failure is logged
        /// and returns null.
        /// </summary>
        private VideoInformation GenerateInfo()
        {
            try
            {
                var args = $"-v quiet -print_format json -show_format -show_streams \"{_file.FullName}\"";
                FFProbe.FFProbeFileInfoResult fileInfo =
                    JsonUtils.Deserialize<FFProbe.FFProbeFileInfoResult>(RunFFProbe(args), false, false);
                return new VideoInformation()
                {
                    // r_frame_rate is a rational such as "30000/1001", rounded to whole frames.
                    FrameRate = (int)Math.Round(int.Parse(fileInfo.Streams[0].RFrameRate.Split('/')[0]) / (double)int.Parse(fileInfo.Streams[0].RFrameRate.Split('/')[1])),
                    Length = new TimeSpan(0, 0, 0, (int)float.Parse(fileInfo.Streams[0].Duration, CultureInfo.InvariantCulture), 0),
                    ResolutionHeight = fileInfo.Streams[0].Height,
                    ResolutionWidth = fileInfo.Streams[0].Width,
                    CodecName = fileInfo.Streams[0].CodecName
                };
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Failed to get video information", e);
                return null;
            }
        }

        /// <summary>
        /// Each call runs the blocking RunFFmpeg on a new thread. The task completes with its
        /// result, which is null when ffmpeg fails, or faults with its exception. That exception is
        /// logged and rethrown to the caller.
        /// </summary>
        public async Task<FileInfo> RunFFmpegAsync(FileInfo outputFile, string args, ProcessPriorityClass? processPriority = null,
            int? timeout = null)
        {
            try
            {
                var tcs = new TaskCompletionSource<FileInfo>();
                var thread = new Thread(() =>
                {
                    try
                    {
                        tcs.SetResult(RunFFmpeg(outputFile, args, processPriority, timeout));
                    }
                    catch (Exception ex)
                    {
                        tcs.SetException(ex);
                    }
                });
                thread.Start();
                return await tcs.Task;
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Failed to run FFmpeg", e);
                throw e;
            }
        }


        /// <summary>
        /// Standard output is read to the end before WaitForExit; reading first keeps ffprobe from
        /// blocking on a full pipe. The process is disposed by the using block.
        /// </summary>
        private string RunFFProbe(string args, ProcessPriorityClass? processPriority=null, int? timeout = null)
        {
            using (var ffprobeProcess = Process.Start(
                new ProcessStartInfo
                {
                    FileName = Path.Combine(_obsDirPath, kFFProbeFile),
                    Arguments = args,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    RedirectStandardOutput = true,
                }))
            {
                try
                {
                    // Setting the priority can throw, for example if the process has already
                    // exited; that case returns null.
                    if (ffprobeProcess != null && processPriority.HasValue)
                    {
                        ffprobeProcess.PriorityClass = processPriority.Value;
                    }
                }
                catch (Exception e)
                {
                    _logger.LogErrorEx("Failed to start ffmpeg process", e);
                    return null;
                }
                if (ffprobeProcess == null)
                {
                    _logger.LogError("ffprobe process is null (??)");
                    return null;
                }

                string output=null;
                try
                {
                    // A read failure leaves output null, which GenerateInfo then fails to parse.
                    output = ffprobeProcess.StandardOutput.ReadToEnd();
                }
                catch
                { 
                }
                
                ffprobeProcess.WaitForExit(kFFProbeTimeout);

                return output;
            }
        }

        /// <summary>
        /// Output is not redirected. Success requires the process to exit with code 0 within the
        /// wait; anything else kills it, removes a partial output this run created, and returns
        /// null.
        /// </summary>
        private FileInfo RunFFmpeg(FileInfo outputFile, string args, ProcessPriorityClass? processPriority=null, int? timeout = null)
        {
            // FFmpeg process start
            var ffmpegProcessStartInfo = new ProcessStartInfo
            {
                FileName = Path.Combine(_obsDirPath, kFFMpegFile),
                Arguments = args,
                UseShellExecute = false,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
            };

            Process ffmpegProcess=null;
            // An output that is already there was not made by this run, so a failure keeps it.
            bool outputExisted = File.Exists(outputFile.FullName);
            try
            {
                ffmpegProcess = Process.Start(ffmpegProcessStartInfo);
                if (ffmpegProcess != null && processPriority.HasValue) {
                    ffmpegProcess.PriorityClass = processPriority.Value;
                }
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Failed to start ffmpeg process", e);
                return null;
            }

            if (ffmpegProcess == null)
            {
                _logger.LogError("ffmpeg process is null (??)");
                return null;
            }

            int fileSize = 0;
            try
            {
                // If the source cannot be read, the size stays 0 and the minimum wait is one
                // kFFMpegTimeout, 3 minutes.
                fileSize = (int)(_file.Length / kBytesToMegaByte); //file size in MB
            }
            catch { }

            // For example, 600 MB gives (600 / 250 + 1) * 180000 = 540000 ms.
            var minTimeout = (fileSize / kMegaBytesPerTimeout + 1) * kFFMpegTimeout; //min timout is kFFMpegTimeout. for file bigger then 250MB , we add kFFMpegTimeout per each file part of 250MB


            var timeoutToUse = timeout.HasValue ? timeout.Value : minTimeout;
            bool isTimeout = false;
            // A caller timeout of -1 waits without limit.
            if (timeoutToUse == -1)
            {
                ffmpegProcess.WaitForExit();
            }
            else
            {
                // A caller's timeout can only lengthen the wait, never shorten it below the
                // size-based minimum.
                timeoutToUse = Math.Max(timeoutToUse, minTimeout); // verify no negative T.O
                isTimeout = !ffmpegProcess.WaitForExit(timeoutToUse);
            }

            //if we got exit code, lets check what is the failure of cause.
            if (!ffmpegProcess.HasExited || ffmpegProcess.ExitCode != 0)
            {

                _logger.LogError($"Did not complete ffmpeg operation successfully [timeout {isTimeout} '{timeoutToUse}']");
                _logger.LogWarning($"Did not complete ffmpeg operation successfully" + $"[exitcode:{GetSafeExitCode(ffmpegProcess)}]");

                try
                {
                    // A process still running after the wait is killed; a partial output that
                    // this run made is deleted.
                    ffmpegProcess.Kill();
                }
                catch { }
                if (!outputExisted && outputFile.Exists)
                {
                    try
                    {
                        File.Delete(outputFile.FullName);
                    }
                    catch (Exception e)
                    {
                        _logger.LogErrorEx("Failed to delete faulty file", e);
                    }
                }

                ffmpegProcess.Dispose();
                return null;
            }

            try
            {
                ffmpegProcess?.Dispose();
            }
            catch{}
            _logger.LogInfo("Successfully run ffmpeg");
            return outputFile;
        }

        /// <summary>
        /// Reading ExitCode throws while the process is still running; that case reports -999, and
        /// a null process reports 0.
        /// </summary>
        private static int GetSafeExitCode(Process process)
        {
            try
            {
                return process?.ExitCode ?? 0;
            }
            catch
            {
                return -999;
            }
        }

        /// <summary>
        /// An explicit path is used as given. Otherwise the id goes before ".mp4" in the source
        /// name and folder, so "clip.mp4" becomes "clip&lt;id&gt;.mp4", with the time-of-day string
        /// as the fallback id.
        /// </summary>
        private FileInfo CreateFile(string outputFile)
        {
            if (!String.IsNullOrEmpty(outputFile))
            {
                return new FileInfo(outputFile);
            }
            else
            {
                var guid = DateTime.Now.ToLongTimeString();
                try 
                {
                    guid = (new Id64Generator(0, 0)).Take(1).First().ToString();
                }
                catch{ }
                return new FileInfo(Path.GetDirectoryName(_file.FullName) + "\\" + _file.Name.Replace(".mp4", guid + ".mp4"));
            }
        }

        /// <summary>
        /// Same naming rule as the instance overload, but based on a given origin file.
        /// </summary>
        public static FileInfo CreateFile(FileInfo originFile, string outputFile)
        {
            if (!String.IsNullOrEmpty(outputFile))
            {
                return new FileInfo(outputFile);
            }
            else
            {
                var guid = DateTime.Now.ToLongTimeString();
                try
                {
                    guid = (new Id64Generator(0, 0)).Take(1).First().ToString();
                }
                catch { }
                return new FileInfo(Path.GetDirectoryName(originFile.FullName) + "\\" + originFile.Name.Replace(".mp4", guid + ".mp4"));
            }
        }

        #endregion
    }

    /// <summary>
    /// Filled by GenerateInfo from the first ffprobe stream; FrameRate is rounded and Length is
    /// whole seconds.
    /// </summary>
    public class VideoInformation
    {
        public int ResolutionWidth { get; set; }
        public int ResolutionHeight { get; set; }
        public TimeSpan Length { get; set; }
        public int FrameRate { get; set; }
        public string CodecName { get; set; }
    }
}
