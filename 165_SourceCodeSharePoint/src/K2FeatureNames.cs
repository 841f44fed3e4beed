/*
 * Holds fixed identifiers for features and feature elements. Feature ids are static readonly Guid
 * values, created once when the class is first used. The other identifiers are const strings in
 * GUID format, which are fixed into calling assemblies when those are built, so changing one
 * requires rebuilding callers.
 */
using System;

namespace SourceCode.SharePoint
{
    /// <summary>
    /// Stores the ids for the various K2 features deployed.   
    /// </summary>
    public static class K2FeatureNames
    {
        public static readonly Guid K2WebWorkflowDesignerFeatureId = new Guid("A2C8CAEA-F05E-425e-91BA-5080CEE16002");
        public const string K2WebDesignerMenuItem = "E9BCCA5D-A4B5-4c54-BC7C-0A154AC5DDFD";
        public const string K2WebDesignerASPXContentType = "7F7AEED4-C6C8-461F-8000-D3651C3F1146";

        public static readonly Guid K2SharePointSmartObjectServiceFeatureId = new Guid("AFC4C341-C5CD-4819-93AB-4BB11194AF12");
        public const string K2RefreshSmartObjectServiceMenuItem = "6A8D1313-1D91-40fe-B916-6710BECB92EA";

        public static readonly Guid K2WorkflowIntegrationFeatureId = new Guid("A0BFDA8F-2FF4-465c-B049-2AEB29F3C730");
        public const string K2WorkflowIntegration = "77AAF8B1-B817-4904-B203-3D6119C05A28";
        /// <summary>
        /// Written in mixed letter case, so as a string it equals another spelling of the same GUID
        /// only under a case-insensitive comparison.
        /// </summary>
        public const string K2WorkflowIntegrationASPXContentType1 = "7F7AEED4-C6C8-461f-8000-D3651C3F1141";
        public const string K2WorkflowIntegrationASPXContentType2 = "7F7AEED4-C6C8-461f-8000-D3651C3F1142";

        public const string K2AdminUILinks = "4CBCCF95-EB10-4c74-AF69-32419D4D0C7C";
        public static readonly Guid K2AdminLinksFeatureId = new Guid("A421C8D5-5874-454b-9D3C-4A5EE9A9D942");

        public static readonly Guid K2SiteSettingsLinksFeatureId = new Guid("A59FF911-7EB6-4671-ABEA-079E58218FDE");

        public static readonly Guid K2SettingsFeatureId = new Guid("A435BC10-3815-4d9b-A1CB-46D971C8BCA7");
        
    }
}
