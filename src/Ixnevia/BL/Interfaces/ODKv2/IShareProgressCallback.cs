namespace IxneVia.BL.Interfaces.ODKv2
{
    /// <summary>
    /// Progress of a share, handed to IUploadCallbacks.OnProgress.
    /// </summary>
    public interface IShareProgressCallback
    {
    }
}
