/*
 * Callback pair for an upload: progress while it runs, then its outcome.
 */
namespace Ixnevia.Video
{
    using IxneVia.BL.Interfaces.ODKv2;

    public interface IUploadCallbacks
    {
        void OnProgress(IShareProgressCallback args);

        void OnResult(IShareResultCallback args);
    }
}
