/*
 * Holds the string keys that the catalog service uses as property names. Each constant is set with
 * nameof, so its value is exactly its own identifier; for example, Int_Result holds "Int_Result"
 * and VersionID holds "VersionID". The class is static and internal, so the keys need no instance
 * and are visible only inside this assembly. Because they are const, each value is copied into
 * every place that reads it at compile time.
 */
namespace SourceCode.SmartObjects.Services.Apps.Catalog
{
    /// <summary>
    /// Renaming a member here also changes the text it yields, because nameof takes the identifier.
    /// Any stored property or outside caller that matches the old text would then stop matching, so
    /// a rename changes data and not just code. The value is always the member name, whatever its
    /// summary says; Success holds "Success" and AdditionalContentNotes holds
    /// "AdditionalContentNotes". The constants differ only in their identifiers, so no two share a
    /// value. Case matters, so PlatformID and PlatformTypeKeyID must be written with that casing
    /// when compared as ordinal strings.
    /// </summary>
    internal static class PropertyNames
    {
        /// <summary>
        /// Identifier
        /// </summary>
        public const string Id = nameof(Id);

        /// <summary>
        /// AppId
        /// </summary>
        public const string AppId = nameof(AppId);

        /// <summary>
        /// AuditId
        /// </summary>
        public const string AuditId = nameof(AuditId);

        /// <summary>
        /// Platform and Type System Name
        /// </summary>
        public const string SystemName = nameof(SystemName);

        /// <summary>
        /// App Title
        /// </summary>
        public const string DisplayName = nameof(DisplayName);

        /// <summary>
        /// App Icon
        /// </summary>
        public const string Icon = nameof(Icon);

        /// <summary>
        /// App Icon URL
        /// </summary>
        public const string IconUrl = nameof(IconUrl);

        /// <summary>
        /// App Version (Text)
        /// </summary>
        public const string Version = nameof(Version);

        /// <summary>
        /// App Version (Id)
        /// </summary>
        public const string VersionID = nameof(VersionID);

        /// <summary>
        /// App Description
        /// </summary>
        public const string Description = nameof(Description);

        /// <summary>
        /// App Predecessor Id
        /// </summary>
        public const string PredecessorID = nameof(PredecessorID);

        /// <summary>
        /// App Notes
        /// </summary>
        public const string Notes = nameof(Notes);

        /// <summary>
        /// App Meta Tags
        /// </summary>
        public const string MetaTags = nameof(MetaTags);

        /// <summary>
        /// App Reference Link
        /// </summary>
        public const string ReferenceLink = nameof(ReferenceLink);

        /// <summary>
        /// App Platform (Text)
        /// </summary>
        public const string Platform = nameof(Platform);

        /// <summary>
        /// App Platform (Id)
        /// </summary>
        public const string PlatformID = nameof(PlatformID);

        /// <summary>
        /// App Type (Text)
        /// </summary>
        public const string PlatformType = nameof(PlatformType);

        /// <summary>
        /// App Type (Id)
        /// </summary>
        public const string PlatformTypeID = nameof(PlatformTypeID);

        /// <summary>
        /// App Type Type (Text)
        /// </summary>
        public const string PlatformTypeKey = nameof(PlatformTypeKey);

        /// <summary>
        /// App Type Type (Id)
        /// </summary>
        public const string PlatformTypeKeyID = nameof(PlatformTypeKeyID);

        /// <summary>
        /// App Platform Version (Text)
        /// </summary>
        public const string PlatformVersion = nameof(PlatformVersion);

        /// <summary>
        /// App Platform Version (Id)
        /// </summary>
        public const string PlatformVersionID = nameof(PlatformVersionID);

        /// <summary>
        /// Service Identifier
        /// </summary>
        public const string RegisteredAppID = nameof(RegisteredAppID);

        /// <summary>
        /// Sort By (Popular, Recent)
        /// </summary>
        public const string SortBy = nameof(SortBy);

        /// <summary>
        /// Owner
        /// </summary>
        public const string Owner = nameof(Owner);

        /// <summary>
        /// API Access Key
        /// </summary>
        public const string AccessKey = nameof(AccessKey);

        /// <summary>
        /// Status
        /// </summary>
        public const string Status = nameof(Status);

        /// <summary>
        /// Created On
        /// </summary>
        public const string CreatedOn = nameof(CreatedOn);

        /// <summary>
        /// Install Content
        /// </summary>
        public const string InstallContent = nameof(InstallContent);

        /// <summary>
        /// Additional Content
        /// </summary>
        public const string AdditionalContent = nameof(AdditionalContent);

        /// <summary>
        /// Notes
        /// </summary>
        public const string AdditionalContentNotes = nameof(AdditionalContentNotes);

        /// <summary>
        /// Additional Content File Name
        /// </summary>
        public const string AdditionalContentFileName = nameof(AdditionalContentFileName);

        /// <summary>
        /// Tenant
        /// </summary>
        public const string Tenant = nameof(Tenant);

        /// <summary>
        /// Site Url
        /// </summary>
        public const string SiteUrl = nameof(SiteUrl);

        /// <summary>
        /// List Name
        /// </summary>
        public const string ListName = nameof(ListName);

        /// <summary>
        /// Enabled
        /// </summary>
        public const string Enabled = nameof(Enabled);

        /// <summary>
        /// Public
        /// </summary>
        public const string Public = nameof(Public);

        /// <summary>
        /// IsHeader
        /// </summary>
        public const string IsHeader = nameof(IsHeader);

        /// <summary>
        /// Bool_Result
        /// </summary>
        public const string Success = nameof(Success);

        /// <summary>
        /// Int_Result
        /// </summary>
        public const string Int_Result = nameof(Int_Result);

        /// <summary>
        /// AdditionalInfo
        /// </summary>
        public const string AdditionalInfo = nameof(AdditionalInfo);

        /// <summary>
        /// InstallPermissionMessage
        /// </summary>
        public const string InstallPermissionMessage = nameof(InstallPermissionMessage);

        /// <summary>
        /// Endpoint Uri
        /// </summary>
        public const string EndpointUri = nameof(EndpointUri);

        /// <summary>
        /// Session Name
        /// </summary>
        public const string SessionName = nameof(SessionName);

        /// <summary>
        /// DefaultFormName
        /// </summary>
        public const string DefaultFormName = nameof(DefaultFormName);

        /// <summary>
        /// Artifact Id
        /// </summary>
        public const string ArtifactId = nameof(ArtifactId);

        /// <summary>
        /// Artifact Name
        /// </summary>
        public const string ArtifactName = nameof(ArtifactName);

        /// <summary>
        /// Deployment Result
        /// </summary>
        public const string DeploymentResult = nameof(DeploymentResult);

        /// <summary>
        /// Deployment Error
        /// </summary>
        public const string DeploymentError = nameof(DeploymentError);

        /// <summary>
        /// Deployment Time
        /// </summary>
        public const string DeploymentTime = nameof(DeploymentTime);

        /// <summary>
        /// ImageThumb
        /// </summary>
        public const string ImageThumb = nameof(ImageThumb);

        /// <summary>
        /// ImageThumb1
        /// </summary>
        public const string ImageThumb1 = nameof(ImageThumb1);

        /// <summary>
        /// ImageThumb2
        /// </summary>
        public const string ImageThumb2 = nameof(ImageThumb2);

        /// <summary>
        /// ImageThumb3
        /// </summary>
        public const string ImageThumb3 = nameof(ImageThumb3);

        /// <summary>
        /// ImageLarge
        /// </summary>
        public const string ImageLarge = nameof(ImageLarge);

        /// <summary>
        /// ImageLarge1
        /// </summary>
        public const string ImageLarge1 = nameof(ImageLarge1);

        /// <summary>
        /// ImageLarge2
        /// </summary>
        public const string ImageLarge2 = nameof(ImageLarge2);

        /// <summary>
        /// ImageLarge3
        /// </summary>
        public const string ImageLarge3 = nameof(ImageLarge3);

        /// <summary>
        /// ImageMax
        /// </summary>
        public const string ImageMax = nameof(ImageMax);

        /// <summary>
        /// ImageMax1
        /// </summary>
        public const string ImageMax1 = nameof(ImageMax1);

        /// <summary>
        /// ImageMax2
        /// </summary>
        public const string ImageMax2 = nameof(ImageMax2);

        /// <summary>
        /// ImageMax3
        /// </summary>
        public const string ImageMax3 = nameof(ImageMax3);
    }
}
