/*
 * String names of the catalog service operations. Most match an IDataService call, while
 * GetTemplateTypes, GetAlternateAppCount and Load have no counterpart there.
 */
namespace SourceCode.Apps.Catalog
{
    static class RESTMethods
    {
        /// <summary>
        /// These constants are public, but the class has no access modifier, so they are visible
        /// only inside this assembly.
        /// </summary>
        public const string GetApps = "getapps";
        public const string GetAppDetails = "getappdetails";
        public const string GetAppIdFromRegisteredAppId = "getappidfromregisteredappid";
        public const string GetAppImages = "getappimages";
        public const string DownloadApp = "downloadapp";
        public const string RecordAcquisition = "recordacquisition";
        public const string RecordAcquisitionData = "recordacquisitondata";
        public const string GetTemplateTypes = "gettemplatetypes";

        public const string DownloadAdditionalContent = "downloadadditionalcontent";
        public const string GetAdditionalContentDetails = "getadditionalcontentdetails";

        public const string GetAlternateAppCount = "getalternateappcount";
        public const string Load = "load";
    }
}
