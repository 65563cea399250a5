namespace IxneVia.BL.Interfaces.ODKv2
{
    /// <summary>
    /// Result of a share, handed to IUploadCallbacks.OnResult.
    /// </summary>
    public interface IShareResultCallback
    {
    }
}
