/*
 * Tests the per-file operations of the video library on clips that VideoFixture makes with ffmpeg:
 * probing, joining transport streams, rescaling, thumbnails and renaming. The Video collection
 * lets these tests share the fixture's service with VideoServiceTests, and xUnit never runs tests
 * of one collection in parallel. Results are checked by probing the output files with ffprobe
 * through the fixture.
 */
namespace Ixnevia.Tests
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Threading.Tasks;

    using Ixnevia.Video;
    using Xunit;

    [Collection("Video")]
    public class VideoFileTests
    {
        private readonly VideoFixture _fixture;
        private readonly IVideoService _service;

        public VideoFileTests(VideoFixture fixture)
        {
            _fixture = fixture;
            _service = fixture.Service;
        }

        [Fact]
        public async Task GenerateVideoInfo_ReadsClip()
        {
            var info = await _service.CreateVideoFile(_fixture.Clip).GenerateVideoInfo();

            // These expectations fix the fixture clip as 320x240, 30 fps, 4 s and h264.
            Assert.Equal(320, info.ResolutionWidth);
            Assert.Equal(240, info.ResolutionHeight);
            Assert.Equal(30, info.FrameRate);
            Assert.Equal(TimeSpan.FromSeconds(4), info.Length);
            Assert.Equal("h264", info.CodecName);

            // A 29.97 fps clip probed where the decimal separator is a comma.
            var ntsc = _fixture.MakeClip("ntsc.mp4", 4, encoding: "-g 30 -r 30000/1001");
            // This changes the culture of threads that have no culture of their own. The finally
            // block resets it to null so later tests parse numbers as before.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
            try
            {
                info = await _service.CreateVideoFile(ntsc).GenerateVideoInfo();
            }
            finally
            {
                CultureInfo.DefaultThreadCurrentCulture = null;
            }

            // The 30000/1001 rate, about 29.97, is expected to come out as 30. The length is
            // expected to read as 4 s despite the comma culture.
            Assert.Equal(30, info.FrameRate);
            Assert.Equal(TimeSpan.FromSeconds(4), info.Length);
        }

        [Fact]
        public async Task Concat_JoinsTransportStreamParts()
        {
            var parts = new[] { new FileInfo(_fixture.NewPath("part1.ts")), new FileInfo(_fixture.NewPath("part2.ts")) };
            foreach (var part in parts)
            {
                // -c copy remuxes the 4 s clip into a .ts container without re-encoding, so each
                // part lasts 4 s.
                VideoFixture.Run("ffmpeg", $"-v error -i \"{_fixture.Clip.FullName}\" -c copy \"{part.FullName}\"");
            }

            // The VideoFile wraps the first part, yet the list still holds both parts. The
            // expected 8 s result shows the list is the full input.
            var joined = await _service.CreateVideoFile(parts[0]).Concat(parts, _fixture.NewPath("joined.ts"));

            // The tolerance of 0.25 s allows for the container's timestamp rounding.
            Assert.Equal(8.0, VideoFixture.Duration(joined), 0.25);
        }

        [Fact]
        public async Task CopyWithNewResolution_HasAskedHeight()
        {
            // The copy is expected in the source clip's folder, 120 pixels high.
            var copy = await _service.CreateVideoFile(_fixture.Clip).CopyWithNewResolution(120);

            Assert.Equal(_fixture.Clip.DirectoryName, copy.DirectoryName);
            Assert.Equal("120", VideoFixture.Probe(copy, "stream=height"));
        }

        [Fact]
        public async Task CreateVideoThumnail_WritesOnePicture()
        {
            var video = _service.CreateVideoFile(_fixture.Clip);

            // Default options keep the source width of 320. Scale with OutputWidth 160 halves it.
            var full = await video.CreateVideoThumnail(_fixture.NewPath("full.png"), new VideoFile.ThumbnailOptions());
            var scaled = await video.CreateVideoThumnail(_fixture.NewPath("scaled.png"), new VideoFile.ThumbnailOptions { Scale = true, OutputWidth = 160 });

            Assert.Equal("320", VideoFixture.Probe(full, "stream=width"));
            Assert.Equal("160", VideoFixture.Probe(scaled, "stream=width"));
            Assert.Equal("1", VideoFixture.Probe(scaled, "stream=nb_read_frames -count_frames"));

            // ffmpeg does not overwrite the existing picture, and the picture is kept.
            File.Copy(_fixture.Picture.FullName, scaled.FullName, true);
            // An existing file with OverrideExisting false gives null instead of a picture.
            Assert.Null(await video.CreateVideoThumnail(scaled.FullName, new VideoFile.ThumbnailOptions { OverrideExisting = false }));
            Assert.Equal(File.ReadAllBytes(_fixture.Picture.FullName), File.ReadAllBytes(scaled.FullName));
        }

        [Fact]
        public void RenameVideoFile_AddsSuffix()
        {
            // A separate 1 s clip is used because the rename moves the file away.
            var clip = _fixture.MakeClip("rename.mp4", 1);

            // The suffix goes before the extension: "rename.mp4" becomes "rename_replay.mp4", and
            // the old name is gone.
            Assert.True(VideoFile.RenameVideoFile(clip.FullName, "_replay", out var renamed));
            Assert.Equal(Path.Combine(clip.DirectoryName, Path.GetFileNameWithoutExtension(clip.Name) + "_replay.mp4"), new FileInfo(renamed).FullName);
            Assert.True(File.Exists(renamed));
            Assert.False(File.Exists(clip.FullName));

            // A missing source gives false.
            Assert.False(VideoFile.RenameVideoFile(_fixture.NewPath("missing.mp4"), "_replay", out renamed));
        }
    }
}
