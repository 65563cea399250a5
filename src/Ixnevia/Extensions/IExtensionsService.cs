namespace Ixnevia.Extensions
{
    /// <summary>
    /// The host program's installed extensions; the host hands it in.
    /// </summary>
    public interface IExtensionsService
    {
        /// <summary>
        /// The extension of that id, or null when it is not installed.
        /// </summary>
        Extension GetExtension(string id);
    }

    public class Extension
    {
        public ExtensionData Data { get; set; }
    }

    public class ExtensionData
    {
        /// <summary>
        /// The folder that the extension is installed in.
        /// </summary>
        public string PathOnDisk { get; set; }
    }
}
