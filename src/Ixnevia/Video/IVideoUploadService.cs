/*
 * Contract for uploading one video file, optionally trimmed first, with cancellation.
 */
namespace Ixnevia.Video
{
    using System.Threading;
    using System.Threading.Tasks;

    public interface IVideoUploadService
    {
        Task<VideoUploadResult> Upload(UploadVideoParams uploadParams, CancellationToken? token = null);
    }
}
