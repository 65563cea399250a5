/*
 * Builds a throwaway host environment for video tests under a new temp folder. It sets up an
 * extension folder whose "obs/bin/64bit" subfolder holds symlinks to the ffmpeg and ffprobe found
 * on PATH, a capture-folder setting, the service built from these two, a four-second clip and a
 * small PNG. Run, Probe and MakeClip shell out to those programs, and Run fails the test on a
 * nonzero exit. xUnit shares one fixture across the "Video" collection, and Dispose deletes the
 * whole folder. TestExtensionsService lets a test make the encoder extension look uninstalled.
 */
namespace Ixnevia.Tests
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;

    using Ixnevia.Extensions;
    using Ixnevia.Video;
    using IxneVia.BL.Interfaces.Framework.Settings;
    using Xunit;

    /// <summary>
    /// The host program's part: the encoder extension's folder with the machine's ffmpeg and
    /// ffprobe, the capture-folder setting, the service created once, and clips made with lavfi.
    /// </summary>
    public class VideoFixture : IDisposable
    {
        public VideoFixture()
        {
            // A GUID-named folder keeps concurrent or repeated runs apart.
            Root = Path.Combine(Path.GetTempPath(), "ixnevia-tests-" + Guid.NewGuid().ToString("N"));
            ExtensionFolder = Path.Combine(Root, "extension");
            var encoderFolder = Path.Combine(ExtensionFolder, "obs", "bin", "64bit");
            Directory.CreateDirectory(encoderFolder);
            foreach (var program in new[] { "ffmpeg", "ffprobe" })
            {
                // PATH is split on ':' and "ln -s" is used, so this needs a Unix-style system;
                // First throws when no PATH folder holds the program.
                var installed = Environment.GetEnvironmentVariable("PATH").Split(':').Select(dir => Path.Combine(dir, program)).First(File.Exists);
                Run("ln", $"-s \"{installed}\" \"{Path.Combine(encoderFolder, program)}\"");
            }

            Extensions = new TestExtensionsService(ExtensionFolder);
            CaptureDir = new NotifiableSettingsProperty<string> { Value = Path.Combine(Root, "captures") };
            Service = VideoServiceProvider.Instance.CreateVideoService(Extensions, CaptureDir);

            Clip = MakeClip("clip.mp4", 4);
            Picture = new FileInfo(Path.Combine(Root, "logo.png"));
            Run("ffmpeg", $"-v error -f lavfi -i color=red:size=64x32 -frames:v 1 \"{Picture.FullName}\"");
        }

        public string Root { get; }
        public string ExtensionFolder { get; }
        public TestExtensionsService Extensions { get; }
        public NotifiableSettingsProperty<string> CaptureDir { get; }
        public IVideoService Service { get; }
        public FileInfo Clip { get; }
        public FileInfo Picture { get; }

        /// <summary>
        /// A new path under the fixture's folder, for an output.
        /// </summary>
        public string NewPath(string name)
        {
            // Eight hex characters of a new GUID prefix the name, so two requests for "out.mp4"
            // get distinct paths such as "3f9a01c2out.mp4".
            return Path.Combine(Root, Guid.NewGuid().ToString("N").Substring(0, 8) + name);
        }

        /// <summary>
        /// A 320x240, 30 fps H.264 clip of a lavfi video source with a sine audio track.
        /// </summary>
        public FileInfo MakeClip(string name, int seconds, string source = "testsrc", string encoding = "-g 30")
        {
            var clip = new FileInfo(NewPath(name));
            // The -t limit ends both lavfi inputs, which are otherwise endless; the default "-g
            // 30" gives one keyframe per second at 30 fps.
            Run("ffmpeg", $"-v error -f lavfi -i {source}=size=320x240:rate=30 -f lavfi -i sine=frequency=440 -t {seconds} -c:v libx264 {encoding} -pix_fmt yuv420p -c:a aac \"{clip.FullName}\"");
            return clip;
        }

        /// <summary>
        /// A value that ffprobe reports, such as "format=duration" or "stream=width".
        /// </summary>
        public static string Probe(FileInfo file, string entry)
        {
            // "csv=p=0" prints just the value, e.g. "4.000000" for the clip's duration; stream
            // entries come only from the first video stream.
            return Run("ffprobe", $"-v error -select_streams v:0 -show_entries {entry} -of csv=p=0 \"{file.FullName}\"").Trim();
        }

        public static double Duration(FileInfo file)
        {
            // Invariant culture matches ffprobe's '.' decimal point on any locale.
            return double.Parse(Probe(file, "format=duration"), CultureInfo.InvariantCulture);
        }

        public static string Run(string program, string args)
        {
            using (var process = Process.Start(new ProcessStartInfo(program, args) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                // Output is read to the end before waiting, so a full pipe cannot stall the child.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, $"{program} {args} failed");
                return output;
            }
        }

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }
    }

    /// <summary>
    /// The host's extensions: the encoder extension is installed while Installed is set.
    /// </summary>
    public class TestExtensionsService : IExtensionsService
    {
        private readonly string _folder;

        public TestExtensionsService(string folder)
        {
            _folder = folder;
        }

        public bool Installed { get; set; } = true;

        public Extension GetExtension(string id)
        {
            // Returning null models the extension being missing.
            return Installed ? new Extension { Data = new ExtensionData { PathOnDisk = _folder } } : null;
        }
    }

    [CollectionDefinition("Video")]
    public class VideoCollection : ICollectionFixture<VideoFixture>
    {
    }
}
