/*
 * Tests the video upload service against a local upload server that each test instance starts on
 * the port of the UploadServerUrl app setting and stops in Dispose. Received files are stored
 * under a new fixture path. Each test builds UploadVideoParams, awaits Upload, then checks the
 * result status and error code, the bytes served back at result.Url, the progress reports,
 * trimming and cancellation. The shared VideoFixture supplies generated clips and scratch paths,
 * and the "Video" collection keeps these tests from running in parallel with others in that
 * collection.
 */
namespace Ixnevia.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;

    using Ixnevia.Video;
    using Xunit;

    /// <summary>
    /// Uploads through the service to the upload stand-in, started here at the port of the
    /// UploadServerUrl setting.
    /// </summary>
    [Collection("Video")]
    public class VideoUploadServiceTests : IDisposable
    {
        /// <summary>
        /// Only the port of the configured URL is used, to start the server; being static, it is
        /// read once per run.
        /// </summary>
        private static readonly int kPort = new Uri(ConfigurationManager.AppSettings["UploadServerUrl"]).Port;

        private readonly VideoFixture _fixture;
        private readonly IVideoUploadService _uploadService = VideoServiceProvider.Instance.UploadService;
        private readonly UploadServer.UploadServer _server;

        public VideoUploadServiceTests(VideoFixture fixture)
        {
            _fixture = fixture;
            // xUnit constructs the class for every test and disposes it afterwards, so each test
            // gets its own server and stopping it in one test leaves the others unaffected.
            _server = new UploadServer.UploadServer(kPort, fixture.NewPath("uploads"));
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        [Fact]
        public async Task Upload_SendsClipInChunks()
        {
            var clip = MakeClipOverOneChunk();
            var progress = new List<int>();

            var result = await _uploadService.Upload(new UploadVideoParams { File = clip, Token = "player", OnProgress = progress.Add });

            Assert.True(result.Status.Success);
            Assert.Equal(File.ReadAllBytes(clip.FullName), new WebClient().DownloadData(result.Url));
            // Progress must start at 0, end at 100, include a value in between and never decrease;
            // the value in between depends on the clip being larger than one chunk.
            Assert.Equal(0, progress.First());
            Assert.Equal(100, progress.Last());
            Assert.Contains(progress, p => p > 0 && p < 100);
            Assert.Equal(progress.OrderBy(p => p), progress);
        }

        [Fact]
        public async Task Upload_WithTrimming_SendsTrimmedClipAndDeletesIt()
        {
            var clip = _fixture.MakeClip("trimsource.mp4", 4);

            var result = await _uploadService.Upload(new UploadVideoParams { File = clip, Trimming = new VideoCompositionSegment { startTime = 0, endTime = 2000 } });

            Assert.True(result.Status.Success);
            var stored = new FileInfo(_fixture.NewPath("stored.mp4"));
            new WebClient().DownloadFile(result.Url, stored.FullName);
            // A 4-second source trimmed to 0–2000 ms should come back at about 2 s, within a
            // tolerance of 0.25 s.
            Assert.Equal(2.0, VideoFixture.Duration(stored), 0.25);
            // Only the source itself may match its name prefix, so any trimmed copy made beside it
            // must have been deleted.
            Assert.Equal(new[] { clip.FullName }, Directory.GetFiles(clip.DirectoryName, Path.GetFileNameWithoutExtension(clip.Name) + "*"));
        }

        [Fact]
        public async Task Upload_BadParams_AreInvalidShareParams()
        {
            var missing = new UploadVideoParams { File = new FileInfo(_fixture.NewPath("missing.mp4")) };
            var startAfterEnd = new UploadVideoParams { File = _fixture.Clip, Trimming = new VideoCompositionSegment { startTime = 3000, endTime = 1000 } };

            // A null params object, a missing file and a start after the end must all come back as
            // InvalidShareParams rather than throwing.
            foreach (var uploadParams in new[] { null, missing, startAfterEnd })
            {
                var result = await _uploadService.Upload(uploadParams);
                Assert.False(result.Status.Success);
                Assert.Equal(VideoUploadResult.VideoUploadError.InvalidShareParams, result.Status.ErrorCode);
            }
        }

        [Fact]
        public async Task Upload_Cancelled_ReachesCaller()
        {
            var cancelled = new CancellationTokenSource();
            // The token is already cancelled, so Upload must throw rather than return a failed
            // result.
            cancelled.Cancel();
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => _uploadService.Upload(new UploadVideoParams { File = _fixture.Clip }, cancelled.Token));

            var duringUpload = new CancellationTokenSource();
            var progress = new List<int>();
            var uploadParams = new UploadVideoParams { File = MakeClipOverOneChunk(), OnProgress = p => { progress.Add(p); if (p > 0) duringUpload.Cancel(); } };
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => _uploadService.Upload(uploadParams, duringUpload.Token));
            // Cancelling at the first report above 0 must stop further reports, leaving exactly
            // the 0 and that one value.
            Assert.Equal(2, progress.Count);
        }

        [Fact]
        public async Task Upload_NoServer_IsUnknownError()
        {
            // With the server stopped, the failed connection must surface as UnknownError; Dispose
            // later disposes it a second time.
            _server.Dispose();

            var result = await _uploadService.Upload(new UploadVideoParams { File = _fixture.Clip });

            Assert.False(result.Status.Success);
            Assert.Equal(VideoUploadResult.VideoUploadError.UnknownError, result.Status.ErrorCode);
        }

        private FileInfo MakeClipOverOneChunk()
        {
            var clip = _fixture.MakeClip("upload.mp4", 10, "testsrc2", "-qp 0");
            // The clip must exceed 1 MiB (1,048,576 bytes), which the progress and mid-upload
            // cancellation tests rely on.
            Assert.True(clip.Length > 1024 * 1024);
            return clip;
        }
    }
}
