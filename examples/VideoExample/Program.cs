/*
 * Runs each operation of the video library once on a given clip and picture and prints one line
 * per operation. It first makes a temporary extension folder whose encoder subfolder links to the
 * ffmpeg and ffprobe found on PATH. It then creates the video service with that extension and a
 * capture-folder setting that holds the output folder. Each operation runs through Step, so a
 * failure prints an error and the later operations still run. The clip from the trim step is
 * reused by the join and upload steps, which get null if that trim failed.
 */
namespace VideoExample
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;

    using Ixnevia.Extensions;
    using Ixnevia.Video;
    using IxneVia.BL.Interfaces.Framework.Settings;

    /// <summary>
    /// Uses the video library as its host program would: usage is
    /// VideoExample.exe &lt;clip&gt; &lt;picture&gt; &lt;folder&gt;.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Returns 2 when the argument count is wrong and 0 otherwise, because Step prints step
        /// failures without rethrowing them.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: VideoExample.exe <clip> <picture> <folder>");
                return 2;
            }

            // GetFullPath makes a relative folder absolute before it becomes the capture setting
            // and the output base. Wait blocks the synchronous Main until every step has finished.
            Run(new FileInfo(args[0]), new FileInfo(args[1]), Path.GetFullPath(args[2])).Wait();
            return 0;
        }

        private static async Task Run(FileInfo clip, FileInfo picture, string folder)
        {
            // The host's part: the encoder extension with the machine's ffmpeg and ffprobe, and the
            // capture-folder setting.
            var extensionFolder = Path.Combine(Path.GetTempPath(), "VideoExample", "extension");
            // The tests show that GetObsDirPath resolves to this obs/bin/64bit subfolder of the
            // extension's PathOnDisk, so the links have to be placed here.
            var encoderFolder = Path.Combine(extensionFolder, "obs", "bin", "64bit");
            Directory.CreateDirectory(encoderFolder);
            foreach (var program in new[] { "ffmpeg", "ffprobe" })
            {
                // PATH is split on ':', and the first entry that holds the program wins. First
                // throws when no entry has it.
                var installed = Environment.GetEnvironmentVariable("PATH").Split(':').Select(dir => Path.Combine(dir, program)).First(File.Exists);
                // The -f flag replaces a link left by an earlier run. WaitForExit makes sure the
                // link exists before the service is created.
                Process.Start("ln", $"-sf \"{installed}\" \"{Path.Combine(encoderFolder, program)}\"").WaitForExit();
            }

            var captureFolder = new NotifiableSettingsProperty<string> { Value = folder };
            // The tests show that a second CreateVideoService call throws, so the service is
            // created once per process.
            var service = VideoServiceProvider.Instance.CreateVideoService(new ExampleExtensions(extensionFolder), captureFolder);
            // At 14:05:09 the stamp is "140509", so output("trimmed") gives
            // "<folder>/trimmed-140509.mp4". Two runs within the same second get the same names.
            var stamp = DateTime.Now.ToString("HHmmss");
            Func<string, string> output = name => Path.Combine(folder, $"{name}-{stamp}.mp4");

            // The bool result is ignored here; only the built path is printed.
            await Step("capture path", () =>
            {
                service.CreateCapturePathAndFileName("Example", "VideoExample", out var path);
                return Task.FromResult<object>(path);
            });
            await Step("information", async () =>
            {
                var info = await service.CreateVideoFile(clip).GenerateVideoInfo();
                // For a 320x240, 30 fps, 4 s h264 clip, this prints "320x240, 30 fps, 00:00:04,
                // h264".
                return info == null ? null : $"{info.ResolutionWidth}x{info.ResolutionHeight}, {info.FrameRate} fps, {info.Length}, {info.CodecName}";
            });
            // Declared outside the lambda so that the join and upload steps can reuse the result.
            // It stays null when TrimVideo throws.
            FileInfo trimmed = null;
            // Segment times are in milliseconds, so 0 to 2000 keeps the first two seconds.
            await Step("trimmed 0-2 s", async () => trimmed = await service.TrimVideo(clip, output("trimmed"), false, new VideoCompositionSegment { startTime = 0, endTime = 2000 }));
            // The tests show that several segments come out as one clip, so here 1 s plus 1 s
            // gives about 2 s.
            await Step("segments 0-1 s and 2-3 s", async () => await service.TrimVideo(clip, output("segments"), false, new[]
            {
                new VideoCompositionSegment { startTime = 0, endTime = 1000 },
                new VideoCompositionSegment { startTime = 2000, endTime = 3000 },
            }));
            // scaleHeight is the watermark's height in pixels after scaling. The tests place it 5
            // pixels in from the chosen corner.
            await Step("watermarked", async () => await service.AddWatermarkToVideo(clip, picture, output("watermarked"), new WatermarkParams { location = WatermarkLocation.BottomRight, scaleHeight = 32 }));
            await Step("joined with the trimmed segment", async () => await service.ConcatenateVideos(new[] { clip, trimmed }, output("joined")));
            await Step("uploaded trimmed segment", async () =>
            {
                var progress = new List<int>();
                // Each progress report is added to the list, so a two-chunk upload prints
                // "progress 50 100%".
                var result = await VideoServiceProvider.Instance.UploadService.Upload(new UploadVideoParams { File = trimmed, OnProgress = progress.Add });
                // When the result has no Url, the status's error code is printed instead.
                return $"progress {string.Join(" ", progress)}%: " + (result.Url ?? result.Status.ErrorCode.ToString());
            });
        }

        /// <summary>
        /// Prints the step's result, or the error that it ends with.
        /// </summary>
        private static async Task Step(string name, Func<Task<object>> step)
        {
            // The call to step() is inside the try, so exceptions thrown before the first await
            // are caught as well. A null result prints as the word "null".
            try
            {
                Console.WriteLine($"{name}: {await step() ?? "null"}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"{name}: error: {ex.Message}");
            }
        }

        /// <summary>
        /// Gives the same folder for any id, so every extension lookup finds the example's
        /// extension installed.
        /// </summary>
        private class ExampleExtensions : IExtensionsService
        {
            private readonly string _folder;

            public ExampleExtensions(string folder)
            {
                _folder = folder;
            }

            public Extension GetExtension(string id)
            {
                return new Extension { Data = new ExtensionData { PathOnDisk = _folder } };
            }
        }
    }
}
