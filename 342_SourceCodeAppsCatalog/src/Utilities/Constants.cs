/*
 * String keys for the app, app-detail and app-image JSON objects, together with two HTTP
 * content-encoding tokens and three policy names.
 */
namespace SourceCode.Apps.Catalog.Utilities
{
    static class Constants
    {
        /// <summary>
        /// The app keys equal App's JsonProperty names, except that App also has iconURL, owner and
        /// appImages, which have no key here.
        /// </summary>
        internal const string jsonObjApp = "app";
        internal const string jsonObjApp_id = "id";
        internal const string jsonObjApp_appId = "appId";
        internal const string jsonObjApp_systemName = "systemName";
        internal const string jsonObjApp_displayName = "displayName";
        internal const string jsonObjApp_icon = "icon";
        internal const string jsonObjApp_registeredAppId = "registeredAppId";
        internal const string jsonObjApp_sortBy = "sortBy";
        internal const string jsonObjApp_description = "description";
        internal const string jsonObjApp_notes = "notes";
        internal const string jsonObjApp_addContent = "additionalContent";
        internal const string jsonObjApp_addContentnotes = "additionalContentNotes";
        internal const string jsonObjApp_addContentFileName = "additionalContentFileName";
        internal const string jsonObjApp_version = "version";
        internal const string jsonObjApp_createdOn = "createdOn";
        internal const string jsonObjApp_metaTags = "metaTags";
        internal const string jsonObjApp_refLink = "referenceLink";

        /// <summary>
        /// The app-detail keys are not a copy of the app set. SystemName and registeredAppID differ
        /// in casing from App's systemName and registeredAppId, and the icon key is iconURL. Owner
        /// and appImages are present, while the additional-content, metaTags and referenceLink keys
        /// are absent.
        /// </summary>
        internal const string jsonObjAppDetail = "appDetail";
        internal const string jsonObjAppDetail_id = "id";
        internal const string jsonObjAppDetail_appId = "appId";
        internal const string jsonObjAppDetail_systemName = "SystemName";
        internal const string jsonObjAppDetail_displayName = "displayName";
        internal const string jsonObjAppDetail_icon = "iconURL";
        internal const string jsonObjAppDetail_registeredAppID = "registeredAppID";
        internal const string jsonObjAppDetail_sortBy = "sortBy";
        internal const string jsonObjAppDetail_description = "description";
        internal const string jsonObjAppDetail_notes = "notes";
        internal const string jsonObjAppDetail_version = "version";
        internal const string jsonObjAppDetail_owner = "owner";
        internal const string jsonObjAppDetail_createdOn = "createdOn";
        internal const string jsonObjAppDetail_images = "appImages";

        /// <summary>
        /// These keys equal AppImage's JsonProperty names one for one, including the capital ID in
        /// appDetailID.
        /// </summary>
        internal const string jsonObjAppImage = "appImage";
        internal const string jsonObjAppImage_id = "id";
        internal const string jsonObjAppImage_appDetailId = "appDetailID";
        internal const string jsonObjAppImage_imageThumb = "imageThumb";
        internal const string jsonObjAppImage_imageLarge = "imageLarge";
        internal const string jsonObjAppImage_imageMax = "imageMax";

        /// <summary>
        /// gzip and deflate are the standard HTTP Content-Encoding tokens, the kind of value an
        /// ICompressor reports as its EncodingType.
        /// </summary>
        internal const string gzipName = "gzip";
        internal const string deflateVerb = "deflate";

        internal const string defaultProgressivePolicy = "DefaultProgressive";
        internal const string defaultFixedPolicy = "DefaultFixed";
        internal const string defaultExponentialPolicy = "DefaultExponential";
    }
}
