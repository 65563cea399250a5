/*
 * Tests the video service and its provider against VideoFixture's clips, extension folder and
 * capture setting. Covered are single-creation of the service, where the encoder folder is found,
 * capture path naming, trimming, watermarking, joining, and what a failed ffmpeg run gives.
 * Durations are checked within 0.25 s. The watermark's place is found by decoding a single frame
 * to raw RGB and locating its red pixels. Some tests change shared fixture state and restore it in
 * finally, since the Video collection shares that fixture.
 */
namespace Ixnevia.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;

    using Ixnevia.Video;
    using Xunit;

    [Collection("Video")]
    public class VideoServiceTests
    {
        private readonly VideoFixture _fixture;
        private readonly IVideoService _service;

        public VideoServiceTests(VideoFixture fixture)
        {
            _fixture = fixture;
            _service = fixture.Service;
        }

        [Fact]
        public void CreateVideoService_GivesBothServicesOnce()
        {
            // The provider keeps the service it created and hands out that same instance.
            Assert.Same(_service, VideoServiceProvider.Instance.Service);
            Assert.NotNull(VideoServiceProvider.Instance.UploadService);
            // Assert.Throws needs exactly Exception, not a subclass, from the second creation.
            Assert.Throws<Exception>(() => VideoServiceProvider.Instance.CreateVideoService(_fixture.Extensions, _fixture.CaptureDir));
        }

        [Fact]
        public void GetObsDirPath_UsesExtensionFolderElseRuntimeFolder()
        {
            // The expected path joins the extension folder with the literal "obs\\bin\\64bit",
            // backslashes included, on any platform.
            Assert.Equal(Path.Combine(_fixture.ExtensionFolder, "obs\\bin\\64bit"), _service.GetObsDirPath());

            // With the extension reported as not installed, the folder falls back to the versioned
            // runtime folder under LocalApplicationData. The finally block restores the extension
            // for the other tests.
            _fixture.Extensions.Installed = false;
            try
            {
                var runtimeFolder = Path.DirectorySeparatorChar + "Ixnevia" + Path.DirectorySeparatorChar + "0.300.0.11" + Path.DirectorySeparatorChar;
                Assert.EndsWith(runtimeFolder + "obs\\bin\\64bit", _service.GetObsDirPath());
            }
            finally
            {
                _fixture.Extensions.Installed = true;
            }
        }

        [Fact]
        public void CreateCapturePathAndFileName_MakesFolderAndTimedName()
        {
            // Expected name: the prefix, a space, two two-digit groups and a four-digit year
            // joined by '-', then '_', and the time as hour (one or two digits), minutes, seconds
            // and three-digit milliseconds.
            var name = new Regex(@"^Match \d\d-\d\d-\d{4}_\d{1,2}-\d\d-\d\d-\d{3}\.mp4$");

            // The '/' cannot appear in a file name, so "Team/Game" becomes the single folder
            // "Team_Game".
            Assert.True(_service.CreateCapturePathAndFileName("Match", "Team/Game", out var path));
            Assert.Equal(Path.Combine(_fixture.CaptureDir.Value, "Team_Game"), Path.GetDirectoryName(path));
            Assert.True(Directory.Exists(Path.GetDirectoryName(path)));
            Assert.Matches(name, Path.GetFileName(path));

            // This overload adds a subfolder below the game folder. "Session 2" holds only valid
            // characters and stays as it is.
            Assert.True(_service.CreateCapturePathAndFileName("Match", "Team/Game", "Session 2", out path));
            Assert.Equal(Path.Combine(_fixture.CaptureDir.Value, "Team_Game", "Session 2"), Path.GetDirectoryName(path));
            Assert.True(Directory.Exists(Path.GetDirectoryName(path)));
            Assert.Matches(name, Path.GetFileName(path));
        }

        [Fact]
        public void CreateVideoFile_OnlyForExistingVideo()
        {
            Assert.Equal(_fixture.Clip.FullName, _service.CreateVideoFile(_fixture.Clip).FileInfo.FullName);

            var text = new FileInfo(_fixture.NewPath("notes.txt"));
            File.WriteAllText(text.FullName, "not a clip");
            // A file whose extension is not a video container gives null, and so does a file that
            // does not exist.
            Assert.Null(_service.CreateVideoFile(text));
            Assert.Null(_service.CreateVideoFile(new FileInfo(_fixture.NewPath("missing.mp4"))));
        }

        [Fact]
        public async Task TrimVideo_OneSegment()
        {
            // 0 to 2000 ms gives about 2 s, and 1500 to 3000 ms gives about 1.5 s.
            var fromZero = await _service.TrimVideo(_fixture.Clip, _fixture.NewPath("zero.mp4"), true, new VideoCompositionSegment { startTime = 0, endTime = 2000 });
            Assert.Equal(2.0, VideoFixture.Duration(fromZero), 0.25);

            var fromOffset = await _service.TrimVideo(_fixture.Clip, _fixture.NewPath("offset.mp4"), false, new VideoCompositionSegment { startTime = 1500, endTime = 3000 });
            Assert.Equal(1.5, VideoFixture.Duration(fromOffset), 0.25);

            // The overload without an output path writes a new file beside the clip, under a
            // different name.
            var beside = await _service.TrimVideo(_fixture.Clip, new VideoCompositionSegment { startTime = 1000, endTime = 3000 });
            Assert.Equal(_fixture.Clip.DirectoryName, beside.DirectoryName);
            Assert.NotEqual(_fixture.Clip.Name, beside.Name);
            Assert.True(beside.Exists);
        }

        [Fact]
        public async Task TrimVideo_SeveralSegmentsMakeOneClip()
        {
            // 0 to 1000 ms plus 2000 to 3500 ms is 1 s plus 1.5 s, so about 2.5 s in all.
            var segments = new[] { new VideoCompositionSegment { startTime = 0, endTime = 1000 }, new VideoCompositionSegment { startTime = 2000, endTime = 3500 } };

            var joined = await _service.TrimVideo(_fixture.Clip, _fixture.NewPath("segments.mp4"), false, segments);

            Assert.Equal(2.5, VideoFixture.Duration(joined), 0.25);
        }

        [Fact]
        public async Task AddWatermarkToVideo_OverlaysScaledPictureInPlaceAndWindow()
        {
            // A black clip has no red of its own, so every red pixel found comes from the picture,
            // which must be red. The watermark times here are in seconds: it is shown from 1 s to
            // 3 s.
            var black = _fixture.MakeClip("black.mp4", 4, "color");
            var watermark = new WatermarkParams { location = WatermarkLocation.BottomRight, startTime = 1, endTime = 3, scaleHeight = 16 };

            var marked = await _service.AddWatermarkToVideo(black, _fixture.Picture, _fixture.NewPath("marked.mp4"), watermark);

            // At 0.5 s the watermark is not yet shown.
            Assert.Empty(RedPixels(marked, 0.5));
            var red = RedPixels(marked, 2);
            // The 64x32 picture scaled to 16 high is 32x16, 5 pixels from the bottom right corner.
            Assert.InRange(red.Count, 400, 600);
            // The left edge is expected at 320-5-32 = 283 and the top edge at 240-5-16 = 219, each
            // within 2 pixels.
            Assert.InRange(red.Min(p => p.Item1), 320 - 5 - 32 - 2, 320 - 5 - 32 + 2);
            Assert.InRange(red.Min(p => p.Item2), 240 - 5 - 16 - 2, 240 - 5 - 16 + 2);
        }

        [Fact]
        public async Task ConcatenateVideos_JoinsInputs()
        {
            var second = _fixture.MakeClip("second.mp4", 2);

            // The 4 s clip and the 2 s clip join to about 6 s. An empty input list gives null.
            var joined = await _service.ConcatenateVideos(new[] { _fixture.Clip, second }, _fixture.NewPath("joined.mp4"));

            Assert.Equal(6.0, VideoFixture.Duration(joined), 0.25);
            Assert.Null(await _service.ConcatenateVideos(new FileInfo[0], _fixture.NewPath("none.mp4")));
        }

        [Fact]
        public async Task FailedFFmpegRun_GivesNull()
        {
            // The file has a video extension but text content, so ffmpeg fails, and TrimVideo is
            // expected to give null instead of throwing.
            var broken = new FileInfo(_fixture.NewPath("broken.mp4"));
            File.WriteAllText(broken.FullName, "this is no video");

            Assert.Null(await _service.TrimVideo(broken, _fixture.NewPath("out.mp4"), false, new VideoCompositionSegment { startTime = 0, endTime = 1000 }));
        }

        /// <summary>
        /// The places of the red pixels in the clip's frame at that second.
        /// </summary>
        private static List<Tuple<int, int>> RedPixels(FileInfo video, double second)
        {
            // The seek time is formatted with the invariant culture so it reads "0.5", never
            // "0,5". One frame is written to standard output as raw rgb24.
            var args = $"-v error -ss {second.ToString(CultureInfo.InvariantCulture)} -i \"{video.FullName}\" -frames:v 1 -f rawvideo -pix_fmt rgb24 -";
            using (var process = Process.Start(new ProcessStartInfo("ffmpeg", args) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                var frame = new MemoryStream();
                // Standard output is read to the end before WaitForExit, so ffmpeg never blocks on
                // a full pipe.
                process.StandardOutput.BaseStream.CopyTo(frame);
                process.WaitForExit();
                var rgb = frame.ToArray();
                var red = new List<Tuple<int, int>>();
                // Each pixel is three bytes, red, green and blue. The i + 2 bound skips a trailing
                // partial pixel.
                for (var i = 0; i + 2 < rgb.Length; i += 3)
                {
                    if (rgb[i] > 150 && rgb[i + 1] < 80 && rgb[i + 2] < 80)
                    {
                        // The pixel index is i / 3, and the frame width is fixed at 320. For
                        // example, i = 3 * (219 * 320 + 283) gives (283, 219).
                        red.Add(Tuple.Create(i / 3 % 320, i / 3 / 320));
                    }
                }

                return red;
            }
        }
    }
}
