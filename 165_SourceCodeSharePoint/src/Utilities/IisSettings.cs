
namespace SourceCode.SharePoint.Utilities
{
    /// <summary>
    /// Settings of the IIS server the SharePoint sites run on.
    /// </summary>
    public static class IisSettings
    {
        /// <summary>
        /// Registers the MIME type of a file extension for the whole server.
        /// </summary>
        public static void SetMimeType(string extension, string mimeType)
        {
            IIS7WebFunctions.SetServerMimeType(extension, mimeType);
        }
    }
}
