/*
 * Holds the string names shared by the SmartObject schema, the input lookups and the DataTable
 * columns in Application, so a property and its result column carry the same text. Changing a
 * value renames the public property and must stay consistent across all three uses.
 */
namespace SourceCode.SmartObjects.Services.SharePoint.Accelerators
{
    internal static class PropertyNames
    {
        public const string Id = "Id";
        /// <summary>
        /// The constant is named ApplicationId but its value is AppId. GetDetails reads the same
        /// key as the literal "AppId", so both must change together.
        /// </summary>
        public const string ApplicationId = "AppId";
        public const string AuditId = "AuditId";
        public const string Name = "Name";
        public const string Icon = "Icon";
        public const string IconUrl = "IconUrl";
        public const string Vendor = "Vendor";
        public const string Version = "Version";
        public const string Description = "Description";
        public const string ListType = "ListType";
        public const string ListTypeId = "ListTypeId";
        public const string ListTemplateId = "ListTemplateId";
        public const string VendorType = "VendorType";
        public const string CreatedDateUtc = "CreatedDateUtc";
        public const string AppData = "AppData";
        public const string Tenant = "Tenant";
        public const string SiteUrl = "SiteUrl";
        public const string ListName = "ListName";
        public const string Disabled = "Disabled";
        public const string IsHeader = "IsHeader";
        public const string Success = "Success";
        public const string Int_Result = "Int_Result";
        public const string EndpointUri = "EndpointUri";
        public const string SessionName = "SessionName";
        public const string DefaultFormName = "DefaultFormName";
        public const string ArtifactId = "ArtifactId";
        public const string ArtifactName = "ArtifactName";
        public const string DeploymentResult = "DeploymentResult";
        public const string DeploymentError = "DeploymentError";
        public const string DeploymentTime = "DeploymentTime";
        /// <summary>
        /// The unnumbered ImageThumb, ImageLarge and ImageMax are prefixes: Application appends 1
        /// to 3 to build column names, which must equal the numbered constants (ImageMax plus 3
        /// gives ImageMax3).
        /// </summary>
        public const string ImageThumb = "ImageThumb";
        public const string ImageThumb1 = "ImageThumb1";
        public const string ImageThumb2 = "ImageThumb2";
        public const string ImageThumb3 = "ImageThumb3";
        public const string ImageLarge = "ImageLarge";
        public const string ImageLarge1 = "ImageLarge1";
        public const string ImageLarge2 = "ImageLarge2";
        public const string ImageLarge3 = "ImageLarge3";
        public const string ImageMax = "ImageMax";
        public const string ImageMax1 = "ImageMax1";
        public const string ImageMax2 = "ImageMax2";
        public const string ImageMax3 = "ImageMax3";
    }
}
