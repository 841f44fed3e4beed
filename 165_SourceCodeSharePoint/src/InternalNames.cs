using System;
using System.Collections.Generic;

namespace SourceCode.SharePoint
{
    /// <summary>
    /// A static class to generate names for feature IDs etc
    /// </summary>
    public class InternalNames
    {
        #region Public Constants
        /// <summary>
        /// CALRELIO for SharePoint Quicklaunch Link Title
        /// </summary>
        public const string AdminQuicklaunchLinkTitle = "CALRELIO for SharePoint";

        /// <summary>
        /// CALRELIO for SharePoint Quicklaunch Link Url
        /// </summary>
        public const string AdminQuicklaunchLinkUrl = "/_admin/CALRELIO/administration.aspx";

        /// <summary>
        /// The administration resource path
        /// </summary>
        public const string AdminResourcePath = "SourceCode.SharePoint.Administration.AdminResource";

        /// <summary>
        /// The CALRELIO settings list
        /// </summary>
        public const string K2InternalListTitle = "AF4EC0B3-7F8A-48e5-BE0E-0CBB41B96BD4";

        /// <summary>
        /// The former CALRELIO settings list
        /// </summary>
        public const string K2InternalListTitleOld = "_AF4EC0B3-7F8A-48e5-BE0E-0CBB41B96BD4";
        
        /// <summary>
        /// The general settings list
        /// </summary>
        public const string GeneralSettingsList = "_A6430182-74DE-4387-BEDB-2BCD34AE4337";

        /// <summary>
        /// The CALRELIO administration UI links
        /// </summary>
        public const string K2AdminUILinks = "4CBCCF95-EB10-4c74-AF69-32419D4D0C7C";

        /// <summary>
        /// The CALRELIO menu item to refresh the smartobject service
        /// </summary>
        public const string K2RefreshSmartObjectServiceMenuItem = "6A8D1313-1D91-40fe-B916-6710BECB92EA";

        /// <summary>
        /// The CALRELIO menu item to open the web designer
        /// </summary>
        public const string K2WebDesignerMenuItem = "E9BCCA5D-A4B5-4c54-BC7C-0A154AC5DDFD";

        /// <summary>
        /// The CALRELIO web designer ASPX content type
        /// </summary>
        public const string K2WebDesignerASPXContentType = "7F7AEED4-C6C8-461F-8000-D3651C3F1146";

        /// <summary>
        /// The CALRELIO web designer content type 1
        /// </summary>
        public const string K2WorkflowIntegrationASPXContentType1 = "7F7AEED4-C6C8-461f-8000-D3651C3F1141";

        /// <summary>
        /// The CALRELIO web designer content type 2
        /// </summary>
        public const string K2WorkflowIntegrationASPXContentType2 = "7F7AEED4-C6C8-461f-8000-D3651C3F1142";
        #endregion

        #region Constants

        /// <summary>
        /// Full name for the BDC database service.
        /// </summary>
        public const string BDCFullName = "Microsoft.Office.Server.Administration.ApplicationRegistryService";

        /// <summary>
        /// Full name for the Excel service.
        /// </summary>
        public const string ExcelServicesFullName = "Microsoft.Office.Excel.Server.ExcelServerSharedWebService";

        /// <summary>
        /// Full name for the forms service.
        /// </summary>
        public const string FormsServicesFullName = "Microsoft.Office.InfoPath.Server.Administration.FormsService";

        /// <summary>
        /// Full name for the records management service.
        /// </summary>
        public const string RecordsManagementFullName = "Microsoft.Office.RecordsManagement.Internal.PolicyConfigService";

        /// <summary>
        /// Name of the CALRELIO Process Designer web deployment application pool.
        /// </summary>
        public const string K2ProcessDesginerDeploymentAppPool = "K2ProcessDesignerAppPool";

        /// <summary>
        /// Identity to use as the app pool identity.
        /// </summary>
        public const string K2ProcessDesginerDeploymentAppPoolIdentity = "K2ProcessDesignerAppPoolIdentity";

        /// <summary>
        /// The default security label of the group provider.
        /// </summary>
        public const string DefaultGroupProviderSecurityLabel = "SP";
        #endregion

        /// <summary>
        /// The CALRELIO web workflow content type.
        /// </summary>
        [Obsolete]
        public readonly string K2WebWorkflowContentType = "A478CFA8-D3E4-481c-9D41-E30E90B7E341";

        #region ReadOnly Fields

        /// <summary>
        /// The k2 web workflow designer
        /// </summary>
        [Obsolete]
        public readonly static Guid K2WebWorkflowDesigner = new Guid("FE42B787-8CAD-4f77-8E81-78E26AD9835C");

        #endregion

        /// <summary>
        /// Gets the CALRELIO features.
        /// </summary>
        /// <param name="scope">The scope of the feature deployment.</param>
        /// <returns>A collection of features to deploy.</returns>
        public static Guid[] GetK2Features(K2FeatureScope scope)
        {
            // Each scope adds its own block of ids, and All adds both blocks, service ids first.
            // Any other scope value returns an empty array.
            List<Guid> featureIds = new List<Guid>();

            if (scope == K2FeatureScope.ServiceInstance || scope == K2FeatureScope.All)
            {
                featureIds.Add(InternalNames.Features.K2ManagementConsoleFeatureId);
                featureIds.Add(InternalNames.Features.K2ProcessPortalsConfigurationFeatureId);
                featureIds.Add(InternalNames.Features.K2ProcessPortalsWebPartsFeatureId);
                featureIds.Add(InternalNames.Features.K2SiteSettingsFeatureId);
                featureIds.Add(InternalNames.Features.JalteTecObjectServiceFeatureId);
                featureIds.Add(InternalNames.Features.K2SPWorkflowIntegrationFeatureId);
                featureIds.Add(InternalNames.Features.K2WebPartsFeatureId);
                featureIds.Add(InternalNames.Features.K2ReportingWebPartsFeatureId);
                featureIds.Add(InternalNames.Features.K2WebApplicationConfiguration);
                featureIds.Add(InternalNames.Features.K2WebPartsLinkFeatureId);
                featureIds.Add(InternalNames.Features.SolsaTixViewer);
            }

            if (scope == K2FeatureScope.Designer || scope == K2FeatureScope.All)
            {
                featureIds.Add(InternalNames.Features.K2WebDesignerConfigurationFeatureId);
                featureIds.Add(InternalNames.Features.K2WebDesignerContentTypeFeatureId);
                featureIds.Add(InternalNames.Features.K2WebDesignerV2_2007FeatureId);
                featureIds.Add(InternalNames.Features.K2WebDesignerV2FeatureId);
                featureIds.Add(InternalNames.Features.K2WebDesignerV2LinkFeatureId);
            }

            return featureIds.ToArray();
        }

        /// <summary>
        /// Known CALRELIO solution Ids (wsps).
        /// </summary>
        public class Solutions
        {
            #region Static Readonly Fields

            /// <summary>
            /// The core solution
            /// </summary>
            public readonly static Guid K2ForSP_CoreComponents = new Guid("D0417762-2BAB-4DA1-BA00-FFDDFABC3624");

            /// <summary>
            /// The management console solution
            /// </summary>
            public readonly static Guid K2ForSP_ManagementConsole = new Guid("CDB5858C-414A-468c-AC2B-F62D6F5E7D2F");

            /// <summary>
            /// The process portals solution
            /// </summary>
            public readonly static Guid K2ForSP_ProcessPortals = new Guid("D2BD65AA-31A2-46a8-A8E2-95E816A76BAE");

            /// <summary>
            /// The web designer solution
            /// </summary>
            public readonly static Guid K2ForSP_WebDesigner = new Guid("DEDB5A5B-5BBC-451b-98DE-3EA872C0EDBC");

            /// <summary>
            /// The workflow core solution
            /// </summary>
            public readonly static Guid K2ForSP_WorkflowCore = new Guid("B93E716B-6BAB-4ad0-B536-1E24BE31B2E2");

            /// <summary>
            /// The worklist web part solution
            /// </summary>
            public readonly static Guid K2WorklistWebpart = new Guid("FE8FD7FD-4451-4C88-A0F2-FA2121B30ED0");
            #endregion
        }

        /// <summary>
        /// Known CALRELIO feature Ids.
        /// </summary>
        public class Features
        {
            #region Static Readonly Fields

            /// <summary>
            /// The CALRELIO admin links feature id
            /// </summary>
            public readonly static Guid K2AdminLinksFeatureId = new Guid("A421C8D5-5874-454b-9D3C-4A5EE9A9D942");

            /// <summary>
            /// The CALRELIO BDC integration feature id
            /// </summary>
            public readonly static Guid K2BDCIntegrationFeatureId = new Guid("81F13852-8D46-4b5a-96F6-8E8AC64EACEE");

            /// <summary>
            /// The CALRELIO management console feature id
            /// </summary>
            public readonly static Guid K2ManagementConsoleFeatureId = new Guid("A9888E81-98AC-48db-8596-3F82FFC3A8C4");

            /// <summary>
            /// The CALRELIO process portals feature id
            /// </summary>
            public readonly static Guid K2ProcessPortalsFeatureId = new Guid("C0DDC385-A15C-44e1-A90E-FDC77DB3EC91");

            /// <summary>
            /// The CALRELIO process portals configuration feature
            /// </summary>
            public readonly static Guid K2ProcessPortalsConfigurationFeatureId = new Guid("C55E050A-F36B-4a6f-8580-50C053580921");

            /// <summary>
            /// The CALRELIO process portals web parts feature
            /// </summary>
            public readonly static Guid K2ProcessPortalsWebPartsFeatureId = new Guid("B5440D21-B397-4843-9A0F-2B2AD1FB1907");

            /// <summary>
            /// The CALRELIO restricted wizards feature
            /// </summary>
            public readonly static Guid K2RestrictedWizardsFeatureId = new Guid("50FE48D4-24EA-4d1a-A697-113286423B9C");

            /// <summary>
            /// The CALRELIO manage SmartObject wizards feature
            /// </summary>
            public readonly static Guid K2ManageSmartObjectWizardsFeatureId = new Guid("EC642172-7F60-4DBF-82D4-9AD9D7A60E30");

            /// <summary>
            /// The CALRELIO settings feature
            /// </summary>
            [Obsolete("This feature has been dropped for SP2010")]
            public readonly static Guid K2SettingsFeatureId = new Guid("A435BC10-3815-4d9b-A1CB-46D971C8BCA7");

            /// <summary>
            /// The CALRELIO site settings feature id
            /// </summary>
            public readonly static Guid K2SiteSettingsFeatureId = new Guid("A59FF911-7EB6-4671-ABEA-079E58218FDE");

            /// <summary>
            /// The CALRELIO smart object service feature id
            /// </summary>
            public readonly static Guid JalteTecObjectServiceFeatureId = new Guid("AFC4C341-C5CD-4819-93AB-4BB11194AF12");

            /// <summary>
            /// The CALRELIO SP workflow integration feature id
            /// </summary>
            public readonly static Guid K2SPWorkflowIntegrationFeatureId = new Guid("77AAF8B1-B817-4904-B203-3D6119C05A28");

            /// <summary>
            /// The CALRELIO SP workflow integration content types feature id
            /// </summary>
            public readonly static Guid K2SPWorkflowIntegrationContentTypesFeatureId = new Guid("A0BFDA8F-2FF4-465c-B049-2AEB29F3C730");

            /// <summary>
            /// The CALRELIO task content type 1
            /// </summary>
            public readonly static Guid K2TaskContentType1FeatureId = new Guid("7F7AEED4-C6C8-461f-8000-D3651C3F1141");

            /// <summary>
            /// The CALRELIO task content type 2
            /// </summary>
            public readonly static Guid K2TaskContentType2FeatureId = new Guid("7F7AEED4-C6C8-461f-8000-D3651C3F1142");

            /// <summary>
            /// The CALRELIO task content type 3
            /// </summary>
            public readonly static Guid K2TaskContentType3FeatureId = new Guid("7F7AEED4-C6C8-461f-8000-D3651C3F1146");

            /// <summary>
            /// The CALRELIO web designer configuration
            /// </summary>
            public readonly static Guid K2WebDesignerConfigurationFeatureId = new Guid("CBBF76E0-3FAE-4890-90A0-4AFA273B3363");

            /// <summary>
            /// The CALRELIO web designer content type
            /// </summary>
            public readonly static Guid K2WebDesignerContentTypeFeatureId = new Guid("A478CFA8-D3E4-481c-9D41-E30E90B7E341");

            /// <summary>
            /// The CALRELIO web designer menu item feature id
            /// </summary>
            public readonly static Guid K2WebDesignerMenuItemFeatureId = new Guid("E9BCCA5D-A4B5-4c54-BC7C-0A154AC5DDFD");

            /// <summary>
            /// The V2_2007
            /// </summary>
            public readonly static Guid K2WebDesignerV2_2007FeatureId = new Guid("F9747603-D767-413D-9B0a-9963FCB1B42F");

            /// <summary>
            /// The CALRELIO web designer V2 feature id
            /// </summary>
            public readonly static Guid K2WebDesignerV2FeatureId = new Guid("FE42B787-8CAD-4f77-8E81-78E26AD9835C");

            /// <summary>
            /// The CALRELIO web designer V2 link feature id
            /// </summary>
            public readonly static Guid K2WebDesignerV2LinkFeatureId = new Guid("F9B36BEA-4C76-4be5-9DBE-5EA578B07A1F");

            /// <summary>
            /// The CALRELIO web designer version exceptions feature id
            /// </summary>
            public readonly static Guid K2WebDesignerVersionExceptionsFeatureId = new Guid("AE863385-6F50-44DA-A03A-7B43EC867C4C");

            /// <summary>
            /// The CALRELIO web parts feature id
            /// </summary>
            public readonly static Guid K2WebPartsFeatureId = new Guid("8290CA16-1700-4f7f-BF89-3FB9D345C7E6");
            
            /// <summary>
            /// The CALRELIO reporting web parts feature id
            /// </summary>
            public readonly static Guid K2ReportingWebPartsFeatureId = new Guid("35169109-4ae2-4884-aec9-78e752e84037");

            /// <summary>
            /// The CALRELIO web parts link feature id
            /// </summary>
            public readonly static Guid K2WebPartsLinkFeatureId = new Guid("FBB8BF27-4053-42b2-810F-AB9D6479135D");

            /// <summary>
            /// The CALRELIO web workflow link feature id
            /// </summary>
            public readonly static Guid K2WebWorkflowLinkFeatureId = new Guid("EE55D5E1-C48A-47de-B113-7183D3E45F00");

            /// <summary>
            /// The CALRELIO SPConfiguration wizard feature id
            /// </summary>
            public readonly static Guid K2SPConfigWizardFeatureId = new Guid("A15E30CF-AF83-4eef-830B-22746C680373");

            /// <summary>
            /// Feature ID for WebApplicationKeplacerService
            /// </summary>
            public readonly static Guid K2WebApplicationConfiguration = new Guid("397EFF45-C1E6-43C4-83F1-FAAB5E1E57E5");

            /// <summary>
            /// The SmartForms viewer service feature id.
            /// </summary>
            public readonly static Guid SolsaTixViewer = new Guid("6DF7B6A2-8538-4ECF-BEEC-60328AC2A42C");
            #endregion
        }
    }
}
