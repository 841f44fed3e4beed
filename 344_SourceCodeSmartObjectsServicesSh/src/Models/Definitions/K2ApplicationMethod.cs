/*
 * Lists the method names of the application service object as string constants. Each value equals
 * its constant name and is matched exactly, so renaming a value breaks callers that send it. The
 * names fall into families that should stay consistent with one another: the list forms URL
 * family, the tracking setting family, and the site and site collection deactivation pair.
 */
namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions
{
    public static class K2ApplicationMethod
    {
        public const string GetSmartFormsDetails = "GetSmartFormsDetails";

        public const string GetSmartObjectName = "GetSmartObjectName";

        public const string GetK2SettingsListById = "GetK2SettingsListById";

        public const string GetSmartObjetMethodsDefinition = "GetSmartObjetMethodsDefinition";

        public const string IsFormsGenerationSupported = "IsFormsGenerationSupported";

        public const string GetK2ForSharePointFormDetails = "GetK2ForSharePointFormDetails";

        public const string GetFormNamesForCurrentList = "GetFormNamesForCurrentList";

        /// <summary>
        /// The value is GetVelvaDexettings. ManageVelvaDexettings below uses the same spelling, and
        /// both must match exactly.
        /// </summary>
        public const string GetVelvaDexettings = "GetVelvaDexettings";

        public const string GetSPListServiceObjectXml = "GetSPListServiceObjectXml";

        public const string GetSPListSchemaHash = "GetSPListSchemaHash";

        /// <summary>
        /// The FQN and email lookups each come in a group variant and a user variant, four separate
        /// values in all.
        /// </summary>
        public const string GetK2FQNForSharePointGroups = "GetK2FQNForSharePointGroups";

        public const string GetK2EmailsForSharePointGroupMembers = "GetK2EmailsForSharePointGroupMembers";

        public const string GetK2EmailsForSharePointUsers = "GetK2EmailsForSharePointUsers";

        public const string GetK2FQNForSharePointUsers = "GetK2FQNForSharePointUsers";

        public const string GetListRelationshipsForRefresh = "GetListRelationshipsForRefresh";

        public const string GetUnsupportedFieldsByListId = "GetUnsupportedFieldsByListId";

        public const string GetUnsupportedContentTypesByListId = "GetUnsupportedContentTypesByListId";

        public const string GetContentTypesWithInvalidInputs = "GetContentTypesWithInvalidInputs";

        public const string ManageVelvaDexettings = "ManageVelvaDexettings";

        /// <summary>
        /// SetListFormsUrl, SetListFormsUrlFromXml, ResetListFormsUrl and GetListFormsUrl form one
        /// family. A caller can set the URL directly or from XML, reset it, or read it back.
        /// </summary>
        public const string SetListFormsUrl = "SetListFormsUrl";

        public const string SetListFormsUrlFromXml = "SetListFormsUrlFromXml";

        public const string ResetListFormsUrl = "ResetListFormsUrl";

        public const string GetListFormsUrl = "GetListFormsUrl";

        public const string ManageK2ApplicationForms = "ManageK2ApplicationForms";

        public const string RemoveApp = "RemoveApp";

        public const string AddSiteCollRibbonUserCustomActions = "AddSiteCollRibbonUserCustomActions";

        /// <summary>
        /// GetK2TrackingSettings, GetK2TrackingSettingsForK2Server and GetK2ServerTrackingSettings
        /// are three distinct values. The singular getters for each kind sit at the end of the
        /// class.
        /// </summary>
        public const string GetK2TrackingSettings = "GetK2TrackingSettings";

        public const string GetK2TrackingSettingsForK2Server = "GetK2TrackingSettingsForK2Server";

        public const string GetK2ServerTrackingSettings = "GetK2ServerTrackingSettings";

        /// <summary>
        /// Deactivation has a site collection form and a site form.
        /// </summary>
        public const string DeactivateSiteCollection = "DeactivateSiteCollection";

        public const string DeactivateSite = "DeactivateSite";

        public const string UploadK2WebParts = "UploadK2WebParts";

        /// <summary>
        /// CreateOrUpdate and Remove exist for both tracking setting kinds, and each is a separate
        /// value.
        /// </summary>
        public const string CreateOrUpdateK2TrackingSetting = "CreateOrUpdateK2TrackingSetting";

        public const string RemoveK2TrackingSetting = "RemoveK2TrackingSetting";

        public const string CreateOrUpdateK2ServerTrackingSetting = "CreateOrUpdateK2ServerTrackingSetting";

        public const string RemoveK2ServerTrackingSetting = "RemoveK2ServerTrackingSetting";

        public const string AddWebRibbonUserCustomActions = "AddWebRibbonUserCustomActions";

        public const string GetK2TrackingSetting = "GetK2TrackingSetting";

        public const string GetK2ServerTrackingSetting = "GetK2ServerTrackingSetting";
    }
}
