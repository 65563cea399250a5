/*
 * Result and input types for a video upload. VideoUploadResult pairs a Url with an ApiStatus keyed
 * by VideoUploadError. UploadVideoParams bundles the file, an optional trim range, app and token
 * values, callbacks and a progress handler.
 */
using IxneVia.Client.CommonUtils.Web;

namespace Ixnevia.Video
{
    public class VideoUploadResult
    {
        public enum VideoUploadError
        {
            /// <summary>
            /// Ok is the first member, so it is the enum's default value 0.
            /// </summary>
            Ok,
            InvalidShareParams,
            Disconnected,
            NetworkError,
            InternalServerError,
            NotFound,
            BadRequest,
            UnsupportedFile,
            ExceedsMaxSize,
            VideoExceedsMaxDuration,
            Forbidden,
            ChunkedUploader,
            ResumeIncomplete,
            ResumeProgress,
            CancelledOperation,
            UnknownError,
        }

        public string Url { get; set; }
        public ApiStatus<VideoUploadError> Status { get; set; }
    }

    public class UploadVideoParams
    {
        public string ID { get; set; }
        public System.IO.FileInfo File { get; set; }
        public VideoCompositionSegment Trimming { get; set; }
        public string AppID { get; set; }
        public string Token { get; set; }
        public IUploadCallbacks Callbacks { get; set; }

        public System.Action<int> OnProgress { get; set; }
    }
}
