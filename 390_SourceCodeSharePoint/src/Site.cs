/*
 * Central catalogue of K2 SharePoint identifiers: list names, hidden element ids, solution package
 * and feature GUIDs, and full type names of Office server services, all held as constants or
 * static read-only fields. InternalNames nests Solutions and Features so that ids are grouped by
 * kind. GetK2Features builds an array of feature GUIDs from the Features class according to a
 * K2FeatureScope. K2FeatureNames repeats several of the same ids under other names, so an id
 * changed in one class must also be changed in the other to keep them matched. The types hold no
 * mutable state and need no call order.
 */
using System;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;

namespace SourceCode.SharePoint
{
    /// <summary>
    /// Internal names and identifiers of the K2 SharePoint artifacts.
    /// </summary>
    public class InternalNames
    {
        /// <summary>
        /// The title of the link to the K2 administration page that is added to the Quicklaunch menu on the top level administration site of a SP2010 farm.
        /// </summary>
        public const string AdminQuicklaunchLinkTitle = "K2 for SharePoint";
        /// <summary>
        /// The linked path to the 2010 administration page that is added to the Quicklaunch menu on the top level administration site of a SP2010 farm.
        /// </summary>
        public const string AdminQuicklaunchLinkUrl = "/_admin/K2/administration.aspx";
        /// <summary>
        /// The resource path of K2 resource files.
        /// </summary>
        public const string AdminResourcePath = "SourceCode.SharePoint.Administration.AdminResource";

        /// <summary>
        /// Lists names
        /// </summary>
        public const string GeneralSettingsList = "_A6430182-74DE-4387-BEDB-2BCD34AE4337";
        /// <summary>
        /// Shared by the two list-title constants: the current title is this text, and the older
        /// title is the same text with a leading underscore.
        /// </summary>
        public const string K2InternalListTitle = "AF4EC0B3-7F8A-48e5-BE0E-0CBB41B96BD4";
        /// <summary>
        /// Built at compile time by concatenation, so it always follows K2InternalListTitle with an
        /// underscore in front.
        /// </summary>
        public const string K2InternalListTitleOld = "_" + K2InternalListTitle;

        /// <summary>
        /// Hidden element ids.
        /// </summary>
        public const string K2AdminUILinks = "4CBCCF95-EB10-4c74-AF69-32419D4D0C7C";
        public const string K2RefreshSmartObjectServiceMenuItem = "6A8D1313-1D91-40fe-B916-6710BECB92EA";

        /// <summary>
        /// Unlike the constants around it, this is an instance field, so it is read through an
        /// InternalNames object. Its text is the same GUID as
        /// Features.K2WebDesignerContentTypeFeatureId.
        /// </summary>
        [Obsolete]
        public readonly string K2WebWorkflowContentType = "A478CFA8-D3E4-481c-9D41-E30E90B7E341";

        /// <summary>
        /// Same text as Features.K2WebDesignerMenuItemFeatureId and
        /// K2FeatureNames.K2WebDesignerMenuItem. Because it is a const, its value is copied into
        /// calling assemblies at compile time, so a change needs them rebuilt.
        /// </summary>
        public const string K2WebDesignerMenuItem = "E9BCCA5D-A4B5-4c54-BC7C-0A154AC5DDFD";

        /// <summary>
        /// Same GUID as Features.K2WebDesignerV2FeatureId, which holds this id without the Obsolete
        /// mark.
        /// </summary>
        [Obsolete]
        public static readonly Guid K2WebWorkflowDesigner = new Guid("FE42B787-8CAD-4f77-8E81-78E26AD9835C");
        /// <summary>
        /// Matches Features.K2TaskContentType3FeatureId. The letter case of the text differs, but
        /// Guid parsing ignores case, so both name the same id.
        /// </summary>
        public const string K2WebDesignerASPXContentType = "7F7AEED4-C6C8-461F-8000-D3651C3F1146";
        /// <summary>
        /// This constant and the next differ only in their final digit, and they match
        /// K2TaskContentType1FeatureId and K2TaskContentType2FeatureId.
        /// </summary>
        public const string K2WorkflowIntegrationASPXContentType1 = "7F7AEED4-C6C8-461f-8000-D3651C3F1141";
        public const string K2WorkflowIntegrationASPXContentType2 = "7F7AEED4-C6C8-461f-8000-D3651C3F1142";

        /// <summary>
        /// Package names.
        /// </summary>
        public class Solutions
        {
            /// <summary>
            /// The class holds only static fields, so an instance carries no state of its own.
            /// </summary>
            public Solutions() { }

            /// <summary>
            /// Guid values cannot be const in C#, so package ids are static read-only fields, built
            /// once when the class is first used.
            /// </summary>
            public static readonly Guid K2ForSP_CoreComponents = new Guid("D0417762-2BAB-4DA1-BA00-FFDDFABC3624");
            public static readonly Guid K2ForSP_ManagementConsole = new Guid("CDB5858C-414A-468c-AC2B-F62D6F5E7D2F");
            public static readonly Guid K2ForSP_ProcessPortals = new Guid("D2BD65AA-31A2-46a8-A8E2-95E816A76BAE");
            public static readonly Guid K2ForSP_WebDesigner = new Guid("DEDB5A5B-5BBC-451b-98DE-3EA872C0EDBC");
            public static readonly Guid K2ForSP_WorkflowCore = new Guid("B93E716B-6BAB-4ad0-B536-1E24BE31B2E2");
            public static readonly Guid K2WorklistWebpart = new Guid("FE8FD7FD-4451-4C88-A0F2-FA2121B30ED0");

        }

        public class Features
        {
            public Features() { }

            /// <summary>
            /// Only some of these ids are returned by GetK2Features. For example, the admin-links,
            /// BDC and config-wizard ids are in neither of its scope blocks, so adding an id here
            /// does not add it to that array.
            /// </summary>
            public static readonly Guid K2AdminLinksFeatureId = new Guid("A421C8D5-5874-454b-9D3C-4A5EE9A9D942");
            public static readonly Guid K2BDCIntegrationFeatureId = new Guid("81F13852-8D46-4b5a-96F6-8E8AC64EACEE");
            public static readonly Guid K2ManagementConsoleFeatureId = new Guid("A9888E81-98AC-48db-8596-3F82FFC3A8C4");
            public static readonly Guid K2ProcessPortalsFeatureId = new Guid("C0DDC385-A15C-44e1-A90E-FDC77DB3EC91");
            public static readonly Guid K2ProcessPortalsConfigurationFeatureId = new Guid("C55E050A-F36B-4a6f-8580-50C053580921");
            public static readonly Guid K2ProcessPortalsWebPartsFeatureId = new Guid("B5440D21-B397-4843-9A0F-2B2AD1FB1907");
            public static readonly Guid K2RestrictedWizardsFeatureId = new Guid("50FE48D4-24EA-4d1a-A697-113286423B9C");
            public static readonly Guid K2ManageSmartObjectWizardsFeatureId = new Guid("EC642172-7F60-4DBF-82D4-9AD9D7A60E30");

            /// <summary>
            /// GetK2Features does not return this id. K2FeatureNames.K2SettingsFeatureId holds the
            /// same GUID without the Obsolete mark, so callers using that name get no warning.
            /// </summary>
            [Obsolete("This feature has been dropped for SP2010")]
            public static readonly Guid K2SettingsFeatureId = new Guid("A435BC10-3815-4d9b-A1CB-46D971C8BCA7");
            public static readonly Guid K2SiteSettingsFeatureId = new Guid("A59FF911-7EB6-4671-ABEA-079E58218FDE");
            public static readonly Guid JalteTecObjectServiceFeatureId = new Guid("AFC4C341-C5CD-4819-93AB-4BB11194AF12");
            /// <summary>
            /// Its GUID text equals K2FeatureNames.K2WorkflowIntegration. The content-types id on
            /// the next line is what K2FeatureNames calls K2WorkflowIntegrationFeatureId, so the
            /// two classes pair names and ids differently.
            /// </summary>
            public static readonly Guid K2SPWorkflowIntegrationFeatureId = new Guid("77AAF8B1-B817-4904-B203-3D6119C05A28");
            public static readonly Guid K2SPWorkflowIntegrationContentTypesFeatureId = new Guid("A0BFDA8F-2FF4-465c-B049-2AEB29F3C730");
            /// <summary>
            /// These three share all but the last digit with the content-type string constants
            /// above.
            /// </summary>
            public static readonly Guid K2TaskContentType1FeatureId = new Guid("7F7AEED4-C6C8-461f-8000-D3651C3F1141");
            public static readonly Guid K2TaskContentType2FeatureId = new Guid("7F7AEED4-C6C8-461f-8000-D3651C3F1142");
            public static readonly Guid K2TaskContentType3FeatureId = new Guid("7F7AEED4-C6C8-461f-8000-D3651C3F1146");
            public static readonly Guid K2WebDesignerConfigurationFeatureId = new Guid("CBBF76E0-3FAE-4890-90A0-4AFA273B3363");
            public static readonly Guid K2WebDesignerContentTypeFeatureId = new Guid("A478CFA8-D3E4-481c-9D41-E30E90B7E341");
            public static readonly Guid K2WebDesignerMenuItemFeatureId = new Guid("E9BCCA5D-A4B5-4c54-BC7C-0A154AC5DDFD");
            public static readonly Guid K2WebDesignerV2_2007FeatureId = new Guid("F9747603-D767-413D-9B0a-9963FCB1B42F");
            /// <summary>
            /// Also held as the obsolete InternalNames.K2WebWorkflowDesigner field.
            /// </summary>
            public static readonly Guid K2WebDesignerV2FeatureId = new Guid("FE42B787-8CAD-4f77-8E81-78E26AD9835C");
            public static readonly Guid K2WebDesignerV2LinkFeatureId = new Guid("F9B36BEA-4C76-4be5-9DBE-5EA578B07A1F");
            public static readonly Guid K2WebDesignerVersionExceptionsFeatureId = new Guid("AE863385-6F50-44DA-A03A-7B43EC867C4C");
            public static readonly Guid K2WebPartsFeatureId = new Guid("8290CA16-1700-4f7f-BF89-3FB9D345C7E6");
            public static readonly Guid K2ReportingWebPartsFeatureId = new Guid("35169109-4ae2-4884-aec9-78e752e84037");
            public static readonly Guid K2WebPartsLinkFeatureId = new Guid("FBB8BF27-4053-42b2-810F-AB9D6479135D");
            public static readonly Guid K2WebWorkflowLinkFeatureId = new Guid("EE55D5E1-C48A-47de-B113-7183D3E45F00");
            public static readonly Guid K2SPConfigWizardFeatureId = new Guid("A15E30CF-AF83-4eef-830B-22746C680373");
            public static readonly Guid K2WebApplicationConfiguration = new Guid("397EFF45-C1E6-43C4-83F1-FAAB5E1E57E5");
            public static readonly Guid SolsaTixViewer = new Guid("6DF7B6A2-8538-4ECF-BEEC-60328AC2A42C");
        }

        #region public const string AdminResource = "SourceCode.SharePoint.Administration.AdminResource"
        /// <summary>
        /// Full type names, namespace included, of Office server service classes, held as plain
        /// strings rather than Type references.
        /// </summary>
        public const string BDCFullName = "Microsoft.Office.Server.Administration.ApplicationRegistryService";
        public const string ExcelServicesFullName = "Microsoft.Office.Excel.Server.ExcelServerSharedWebService";
        public const string FormsServicesFullName = "Microsoft.Office.InfoPath.Server.Administration.FormsService";
        public const string RecordsManagementFullName = "Microsoft.Office.RecordsManagement.Internal.PolicyConfigService";
        #endregion

        /// <summary>
        /// Name of the process designer deployment application pool. The next constant, the
        /// identity name for that pool, is the same text with Identity appended.
        /// </summary>
        public const string K2ProcessDesginerDeploymentAppPool = "K2ProcessDesignerAppPool";
        public const string K2ProcessDesginerDeploymentAppPoolIdentity = "K2ProcessDesignerAppPoolIdentity";
        public const string DefaultGroupProviderSecurityLabel = "SP";

        /// <summary>
        /// Gets an array of the K2 Features
        /// </summary>
        /// <param name="scope">The scope for the feature names.</param>
        /// <returns>An array of of the K2Features</returns>
        public static Guid[] GetK2Features(K2FeatureScope scope)
        {
            // The list is filled in a fixed order, Host ids first and then Designer ids, so the
            // result order is the same on every call with the same scope.
            var features = new System.Collections.Generic.List<Guid>();

            // All satisfies both conditions, so it enters this block and the Designer block below.
            // Any scope value other than Host, Designer or All matches neither block and yields an
            // empty array.
            if (scope == K2FeatureScope.Host || scope == K2FeatureScope.All)
            {
                // K2Web site features
                features.Add(InternalNames.Features.K2ManagementConsoleFeatureId);
                features.Add(InternalNames.Features.K2ProcessPortalsConfigurationFeatureId);
                features.Add(InternalNames.Features.K2ProcessPortalsWebPartsFeatureId);
                features.Add(InternalNames.Features.K2SiteSettingsFeatureId);
                features.Add(InternalNames.Features.JalteTecObjectServiceFeatureId);
                features.Add(InternalNames.Features.K2SPWorkflowIntegrationFeatureId);
                features.Add(InternalNames.Features.K2WebPartsFeatureId);
                features.Add(InternalNames.Features.K2ReportingWebPartsFeatureId);
                features.Add(InternalNames.Features.K2WebApplicationConfiguration);
                features.Add(InternalNames.Features.K2WebPartsLinkFeatureId);
                features.Add(InternalNames.Features.SolsaTixViewer);
            }
            // For Designer alone, the result holds these five ids. For All, it holds the eleven
            // Host ids followed by these five, sixteen in total.
            if (scope == K2FeatureScope.Designer || scope == K2FeatureScope.All)
            {
                // BeltaTia site features
                features.Add(InternalNames.Features.K2WebDesignerConfigurationFeatureId);
                features.Add(InternalNames.Features.K2WebDesignerContentTypeFeatureId);
                features.Add(InternalNames.Features.K2WebDesignerV2_2007FeatureId);
                features.Add(InternalNames.Features.K2WebDesignerV2FeatureId);
                features.Add(InternalNames.Features.K2WebDesignerV2LinkFeatureId);
            }

            // ToArray copies the list into a new array on each call, so changing a returned array
            // leaves later results unaffected.
            return features.ToArray();
        }
    }

    /// <summary>
    /// Static class of alternate names for ids also found in InternalNames.
    /// K2WebWorkflowDesignerFeatureId here has no counterpart there.
    /// </summary>
    public static class K2FeatureNames
    {
        public const string K2AdminUILinks = "4CBCCF95-EB10-4c74-AF69-32419D4D0C7C";
        public const string K2RefreshSmartObjectServiceMenuItem = "6A8D1313-1D91-40fe-B916-6710BECB92EA";
        public const string K2WebDesignerMenuItem = "E9BCCA5D-A4B5-4c54-BC7C-0A154AC5DDFD";

        public const string K2WebDesignerASPXContentType = "7F7AEED4-C6C8-461F-8000-D3651C3F1146";
        public const string K2WorkflowIntegration = "77AAF8B1-B817-4904-B203-3D6119C05A28";
        public const string K2WorkflowIntegrationASPXContentType1 = "7F7AEED4-C6C8-461f-8000-D3651C3F1141";
        public const string K2WorkflowIntegrationASPXContentType2 = "7F7AEED4-C6C8-461f-8000-D3651C3F1142";

        /// <summary>
        /// Same GUID as Features.K2AdminLinksFeatureId. K2SiteSettingsLinksFeatureId and
        /// K2SharePointSmartObjectServiceFeatureId below likewise match K2SiteSettingsFeatureId and
        /// JalteTecObjectServiceFeatureId.
        /// </summary>
        public static readonly Guid K2AdminLinksFeatureId = new Guid("A421C8D5-5874-454b-9D3C-4A5EE9A9D942");
        public static readonly Guid K2SiteSettingsLinksFeatureId = new Guid("A59FF911-7EB6-4671-ABEA-079E58218FDE");
        public static readonly Guid K2SettingsFeatureId = new Guid("A435BC10-3815-4d9b-A1CB-46D971C8BCA7");
        public static readonly Guid K2SharePointSmartObjectServiceFeatureId = new Guid("AFC4C341-C5CD-4819-93AB-4BB11194AF12");
        public static readonly Guid K2WebWorkflowDesignerFeatureId = new Guid("A2C8CAEA-F05E-425e-91BA-5080CEE16002");
        /// <summary>
        /// Equals Features.K2SPWorkflowIntegrationContentTypesFeatureId, not
        /// K2SPWorkflowIntegrationFeatureId, even though the K2WorkflowIntegration string above
        /// matches the latter.
        /// </summary>
        public static readonly Guid K2WorkflowIntegrationFeatureId = new Guid("A0BFDA8F-2FF4-465c-B049-2AEB29F3C730");
    }
}
