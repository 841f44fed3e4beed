namespace SourceCode.SharePoint._14.CONFIG.Resources
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0"), global::System.Diagnostics.DebuggerNonUserCodeAttribute(), global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class k2wss
    {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal k2wss()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SourceCode.SharePoint._14.CONFIG.Resources.k2wss", typeof(k2wss).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string ActivateComponentsControl_DeploymentAccAppPool_Desc
        {
            get
            {
                return ResourceManager.GetString("ActivateComponentsControl_DeploymentAccAppPool_Desc", resourceCulture);
            }
        }

        internal static string ActivateComponentsControl_DeploymentAccAppPool_Extra
        {
            get
            {
                return ResourceManager.GetString("ActivateComponentsControl_DeploymentAccAppPool_Extra", resourceCulture);
            }
        }

        internal static string ActivateComponentsControl_PipelineWarning
        {
            get
            {
                return ResourceManager.GetString("ActivateComponentsControl_PipelineWarning", resourceCulture);
            }
        }

        internal static string ActivateComponentsPage_longOp_LeadingHTML
        {
            get
            {
                return ResourceManager.GetString("ActivateComponentsPage_longOp_LeadingHTML", resourceCulture);
            }
        }

        internal static string ADSettingsSection_Description
        {
            get
            {
                return ResourceManager.GetString("ADSettingsSection_Description", resourceCulture);
            }
        }

        internal static string ADSettingsSection_LDAPDefaultLocation_Heading
        {
            get
            {
                return ResourceManager.GetString("ADSettingsSection_LDAPDefaultLocation_Heading", resourceCulture);
            }
        }

        internal static string ADSettingsSection_LDAPDefaultLocation_Label
        {
            get
            {
                return ResourceManager.GetString("ADSettingsSection_LDAPDefaultLocation_Label", resourceCulture);
            }
        }

        internal static string ADSettingsSection_LDAPDefaultLocation_Missing
        {
            get
            {
                return ResourceManager.GetString("ADSettingsSection_LDAPDefaultLocation_Missing", resourceCulture);
            }
        }

        internal static string ADSettingsSection_LDAPDomain_Heading
        {
            get
            {
                return ResourceManager.GetString("ADSettingsSection_LDAPDomain_Heading", resourceCulture);
            }
        }

        internal static string ADSettingsSection_LDAPDomain_Label
        {
            get
            {
                return ResourceManager.GetString("ADSettingsSection_LDAPDomain_Label", resourceCulture);
            }
        }

        internal static string ADSettingsSection_LDAPDomain_Missing
        {
            get
            {
                return ResourceManager.GetString("ADSettingsSection_LDAPDomain_Missing", resourceCulture);
            }
        }

        internal static string ADSettingsSection_Title
        {
            get
            {
                return ResourceManager.GetString("ADSettingsSection_Title", resourceCulture);
            }
        }

        internal static string Cancel
        {
            get
            {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }

        internal static string ConfigureSettings_CompletedWithErrors_Text
        {
            get
            {
                return ResourceManager.GetString("ConfigureSettings_CompletedWithErrors_Text", resourceCulture);
            }
        }

        internal static string ConfigureSettings_DeploymentAccAppPool_Desc
        {
            get
            {
                return ResourceManager.GetString("ConfigureSettings_DeploymentAccAppPool_Desc", resourceCulture);
            }
        }

        internal static string ConfigureSettings_DeploymentAccAppPool_LabelText
        {
            get
            {
                return ResourceManager.GetString("ConfigureSettings_DeploymentAccAppPool_LabelText", resourceCulture);
            }
        }

        internal static string ConfigureSettings_DeploymentAccAppPool_Warning
        {
            get
            {
                return ResourceManager.GetString("ConfigureSettings_DeploymentAccAppPool_Warning", resourceCulture);
            }
        }

        internal static string ConfigureSettings_longop_Text
        {
            get
            {
                return ResourceManager.GetString("ConfigureSettings_longop_Text", resourceCulture);
            }
        }

        internal static string ConfigureSettings_ProcessDesigner_Description
        {
            get
            {
                return ResourceManager.GetString("ConfigureSettings_ProcessDesigner_Description", resourceCulture);
            }
        }

        internal static string ConfigureSettings_ProcessDesignerConnString_Description
        {
            get
            {
                return ResourceManager.GetString("ConfigureSettings_ProcessDesignerConnString_Description", resourceCulture);
            }
        }

        internal static string ConfigureSettings_ProcessDesignerConnString_Title
        {
            get
            {
                return ResourceManager.GetString("ConfigureSettings_ProcessDesignerConnString_Title", resourceCulture);
            }
        }

        internal static string ConfigureSettings_ProcessDesignerSecurityGRoup_Title
        {
            get
            {
                return ResourceManager.GetString("ConfigureSettings_ProcessDesignerSecurityGRoup_Title", resourceCulture);
            }
        }

        internal static string ConnectionSettingsSection_AddSettings_Label
        {
            get
            {
                return ResourceManager.GetString("ConnectionSettingsSection_AddSettings_Label", resourceCulture);
            }
        }

        internal static string ConnectionSettingsSection_ApplicationID_Label
        {
            get
            {
                return ResourceManager.GetString("ConnectionSettingsSection_ApplicationID_Label", resourceCulture);
            }
        }

        internal static string ConnectionSettingsSection_ApplicationID_Missing
        {
            get
            {
                return ResourceManager.GetString("ConnectionSettingsSection_ApplicationID_Missing", resourceCulture);
            }
        }

        internal static string ConnectionSettingsSection_Description
        {
            get
            {
                return ResourceManager.GetString("ConnectionSettingsSection_Description", resourceCulture);
            }
        }

        internal static string ConnectionSettingsSection_HostServer_Label
        {
            get
            {
                return ResourceManager.GetString("ConnectionSettingsSection_HostServer_Label", resourceCulture);
            }
        }

        internal static string ConnectionSettingsSection_HostServer_Missing
        {
            get
            {
                return ResourceManager.GetString("ConnectionSettingsSection_HostServer_Missing", resourceCulture);
            }
        }

        internal static string ConnectionSettingsSection_HostServerPort_Label
        {
            get
            {
                return ResourceManager.GetString("ConnectionSettingsSection_HostServerPort_Label", resourceCulture);
            }
        }

        internal static string ConnectionSettingsSection_HostServerPort_Missing
        {
            get
            {
                return ResourceManager.GetString("ConnectionSettingsSection_HostServerPort_Missing", resourceCulture);
            }
        }

        internal static string ConnectionSettingsSection_InvalidConnection
        {
            get
            {
                return ResourceManager.GetString("ConnectionSettingsSection_InvalidConnection", resourceCulture);
            }
        }

        internal static string ConnectionSettingsSection_ReportServerURL_Label
        {
            get
            {
                return ResourceManager.GetString("ConnectionSettingsSection_ReportServerURL_Label", resourceCulture);
            }
        }

        internal static string ConnectionSettingsSection_ReportServerURL_Missing
        {
            get
            {
                return ResourceManager.GetString("ConnectionSettingsSection_ReportServerURL_Missing", resourceCulture);
            }
        }

        internal static string ConnectionSettingsSection_RuntimeServicesURL_Label
        {
            get
            {
                return ResourceManager.GetString("ConnectionSettingsSection_RuntimeServicesURL_Label", resourceCulture);
            }
        }

        internal static string ConnectionSettingsSection_RuntimeServicesURL_Missing
        {
            get
            {
                return ResourceManager.GetString("ConnectionSettingsSection_RuntimeServicesURL_Missing", resourceCulture);
            }
        }

        internal static string ConnectionSettingsSection_Title
        {
            get
            {
                return ResourceManager.GetString("ConnectionSettingsSection_Title", resourceCulture);
            }
        }

        internal static string CustomizeWorkflow_Page_Title
        {
            get
            {
                return ResourceManager.GetString("CustomizeWorkflow_Page_Title", resourceCulture);
            }
        }

        internal static string DBConnStringSection_DatabaseName_Label
        {
            get
            {
                return ResourceManager.GetString("DBConnStringSection_DatabaseName_Label", resourceCulture);
            }
        }

        internal static string DBConnStringSection_DatabaseName_Missing
        {
            get
            {
                return ResourceManager.GetString("DBConnStringSection_DatabaseName_Missing", resourceCulture);
            }
        }

        internal static string DBConnStringSection_Description
        {
            get
            {
                return ResourceManager.GetString("DBConnStringSection_Description", resourceCulture);
            }
        }

        internal static string DBConnStringSection_Name_Invalid
        {
            get
            {
                return ResourceManager.GetString("DBConnStringSection_Name_Invalid", resourceCulture);
            }
        }

        internal static string DBConnStringSection_ServerName_Label
        {
            get
            {
                return ResourceManager.GetString("DBConnStringSection_ServerName_Label", resourceCulture);
            }
        }

        internal static string DBConnStringSection_ServerName_Missing
        {
            get
            {
                return ResourceManager.GetString("DBConnStringSection_ServerName_Missing", resourceCulture);
            }
        }

        internal static string DBConnStringSection_Title
        {
            get
            {
                return ResourceManager.GetString("DBConnStringSection_Title", resourceCulture);
            }
        }

        internal static string DBConnStringSection_UseWinAuth_Label
        {
            get
            {
                return ResourceManager.GetString("DBConnStringSection_UseWinAuth_Label", resourceCulture);
            }
        }

        internal static string DeleteEvents_PageDescription
        {
            get
            {
                return ResourceManager.GetString("DeleteEvents_PageDescription", resourceCulture);
            }
        }

        internal static string DeleteEvents_PageTitle
        {
            get
            {
                return ResourceManager.GetString("DeleteEvents_PageTitle", resourceCulture);
            }
        }

        internal static string EnvironmentLibrarySection_chkAddToEnvLib_Label
        {
            get
            {
                return ResourceManager.GetString("EnvironmentLibrarySection_chkAddToEnvLib_Label", resourceCulture);
            }
        }

        internal static string EnvironmentLibrarySection_chkSetAsDefault_Label
        {
            get
            {
                return ResourceManager.GetString("EnvironmentLibrarySection_chkSetAsDefault_Label", resourceCulture);
            }
        }

        internal static string EnvironmentLibrarySection_Description
        {
            get
            {
                return ResourceManager.GetString("EnvironmentLibrarySection_Description", resourceCulture);
            }
        }

        internal static string EnvironmentLibrarySection_FieldName_Label
        {
            get
            {
                return ResourceManager.GetString("EnvironmentLibrarySection_FieldName_Label", resourceCulture);
            }
        }

        internal static string EnvironmentLibrarySection_FieldName_Missing
        {
            get
            {
                return ResourceManager.GetString("EnvironmentLibrarySection_FieldName_Missing", resourceCulture);
            }
        }

        internal static string EnvironmentLibrarySection_Title
        {
            get
            {
                return ResourceManager.GetString("EnvironmentLibrarySection_Title", resourceCulture);
            }
        }

        internal static string EnvLibSection_custValFieldName_ErrorMessage
        {
            get
            {
                return ResourceManager.GetString("EnvLibSection_custValFieldName_ErrorMessage", resourceCulture);
            }
        }

        internal static string EnvLibSection_Environment_LabelText
        {
            get
            {
                return ResourceManager.GetString("EnvLibSection_Environment_LabelText", resourceCulture);
            }
        }

        internal static string EnvLibSection_FieldDesc_LabelText
        {
            get
            {
                return ResourceManager.GetString("EnvLibSection_FieldDesc_LabelText", resourceCulture);
            }
        }

        internal static string EnvLibSection_FieldName_LabelText
        {
            get
            {
                return ResourceManager.GetString("EnvLibSection_FieldName_LabelText", resourceCulture);
            }
        }

        internal static string EnvLibSection_radCreateNewSPSiteUrlField_LabelText
        {
            get
            {
                return ResourceManager.GetString("EnvLibSection_radCreateNewSPSiteUrlField_LabelText", resourceCulture);
            }
        }

        internal static string EnvLibSection_radUseExistingSPSiteUrlField_LabelText
        {
            get
            {
                return ResourceManager.GetString("EnvLibSection_radUseExistingSPSiteUrlField_LabelText", resourceCulture);
            }
        }

        internal static string EnvLibSection_reqValEnvironments_ErrorMessage
        {
            get
            {
                return ResourceManager.GetString("EnvLibSection_reqValEnvironments_ErrorMessage", resourceCulture);
            }
        }

        internal static string EnvLibSection_reqValFieldDesc_ErrorMessage
        {
            get
            {
                return ResourceManager.GetString("EnvLibSection_reqValFieldDesc_ErrorMessage", resourceCulture);
            }
        }

        internal static string EnvLibSection_reqValFieldName_ErrorMessage
        {
            get
            {
                return ResourceManager.GetString("EnvLibSection_reqValFieldName_ErrorMessage", resourceCulture);
            }
        }

        internal static string EnvLibSection_reqValSPSiteUrlFields_ErrorMessage
        {
            get
            {
                return ResourceManager.GetString("EnvLibSection_reqValSPSiteUrlFields_ErrorMessage", resourceCulture);
            }
        }

        internal static string errorCurrentContextIsNotLocalAdministrator
        {
            get
            {
                return ResourceManager.GetString("errorCurrentContextIsNotLocalAdministrator", resourceCulture);
            }
        }

        internal static string errorCurrentContextIsNotLocalAdministratorCAonly
        {
            get
            {
                return ResourceManager.GetString("errorCurrentContextIsNotLocalAdministratorCAonly", resourceCulture);
            }
        }

        internal static string errorCurrentUserIsNotK2Administrator
        {
            get
            {
                return ResourceManager.GetString("errorCurrentUserIsNotK2Administrator", resourceCulture);
            }
        }

        internal static string errorInvalidSiteSelected
        {
            get
            {
                return ResourceManager.GetString("errorInvalidSiteSelected", resourceCulture);
            }
        }

        internal static string ErrorPage_PageDesc_Text
        {
            get
            {
                return ResourceManager.GetString("ErrorPage_PageDesc_Text", resourceCulture);
            }
        }

        internal static string EventDetails_confirmdelete_events
        {
            get
            {
                return ResourceManager.GetString("EventDetails_confirmdelete_events", resourceCulture);
            }
        }

        internal static string EventDetails_Description
        {
            get
            {
                return ResourceManager.GetString("EventDetails_Description", resourceCulture);
            }
        }

        internal static string EventDetails_labelEvents
        {
            get
            {
                return ResourceManager.GetString("EventDetails_labelEvents", resourceCulture);
            }
        }

        internal static string EventDetails_labelListTitle
        {
            get
            {
                return ResourceManager.GetString("EventDetails_labelListTitle", resourceCulture);
            }
        }

        internal static string EventDetails_PageTitle
        {
            get
            {
                return ResourceManager.GetString("EventDetails_PageTitle", resourceCulture);
            }
        }

        internal static string EventDetails_Section1Description
        {
            get
            {
                return ResourceManager.GetString("EventDetails_Section1Description", resourceCulture);
            }
        }

        internal static string EventDetails_Section1Title
        {
            get
            {
                return ResourceManager.GetString("EventDetails_Section1Title", resourceCulture);
            }
        }

        internal static string EventDetails_Section2Description
        {
            get
            {
                return ResourceManager.GetString("EventDetails_Section2Description", resourceCulture);
            }
        }

        internal static string EventDetails_Section2Title
        {
            get
            {
                return ResourceManager.GetString("EventDetails_Section2Title", resourceCulture);
            }
        }

        internal static string EventDetails_Section3Description
        {
            get
            {
                return ResourceManager.GetString("EventDetails_Section3Description", resourceCulture);
            }
        }

        internal static string EventDetails_Section3Title
        {
            get
            {
                return ResourceManager.GetString("EventDetails_Section3Title", resourceCulture);
            }
        }

        internal static string ExchangeSettingsSection_DefaultServer_Label
        {
            get
            {
                return ResourceManager.GetString("ExchangeSettingsSection_DefaultServer_Label", resourceCulture);
            }
        }

        internal static string ExchangeSettingsSection_DefaultServer_Missing
        {
            get
            {
                return ResourceManager.GetString("ExchangeSettingsSection_DefaultServer_Missing", resourceCulture);
            }
        }

        internal static string ExchangeSettingsSection_Description
        {
            get
            {
                return ResourceManager.GetString("ExchangeSettingsSection_Description", resourceCulture);
            }
        }

        internal static string ExchangeSettingsSection_FQDNFromEWSUrl_Error
        {
            get
            {
                return ResourceManager.GetString("ExchangeSettingsSection_FQDNFromEWSUrl_Error", resourceCulture);
            }
        }

        internal static string ExchangeSettingsSection_Title
        {
            get
            {
                return ResourceManager.GetString("ExchangeSettingsSection_Title", resourceCulture);
            }
        }

        internal static string ExportSmartObjectResultFile
        {
            get
            {
                return ResourceManager.GetString("ExportSmartObjectResultFile", resourceCulture);
            }
        }

        internal static string GeneralSettings_Important
        {
            get
            {
                return ResourceManager.GetString("GeneralSettings_Important", resourceCulture);
            }
        }

        internal static string GeneralSettingsSection_Description
        {
            get
            {
                return ResourceManager.GetString("GeneralSettingsSection_Description", resourceCulture);
            }
        }

        internal static string GeneralSettingsSection_InstalledProductLabel_Text
        {
            get
            {
                return ResourceManager.GetString("GeneralSettingsSection_InstalledProductLabel_Text", resourceCulture);
            }
        }

        internal static string GeneralSettingsSection_InstalledProductVersion_Label
        {
            get
            {
                return ResourceManager.GetString("GeneralSettingsSection_InstalledProductVersion_Label", resourceCulture);
            }
        }

        internal static string GeneralSettingsSection_NavigateK2ServiceRunningJobs
        {
            get
            {
                return ResourceManager.GetString("GeneralSettingsSection_NavigateK2ServiceRunningJobs", resourceCulture);
            }
        }

        internal static string GeneralSettingsSection_Subwebcount_Label_Text
        {
            get
            {
                return ResourceManager.GetString("GeneralSettingsSection_Subwebcount_Label_Text", resourceCulture);
            }
        }

        internal static string GeneralSettingsSection_TimerActivationInfo
        {
            get
            {
                return ResourceManager.GetString("GeneralSettingsSection_TimerActivationInfo", resourceCulture);
            }
        }

        internal static string GeneralSettingsSection_Title
        {
            get
            {
                return ResourceManager.GetString("GeneralSettingsSection_Title", resourceCulture);
            }
        }

        internal static string GeneralSettingsSection_UpdateAllSubWebs_Text
        {
            get
            {
                return ResourceManager.GetString("GeneralSettingsSection_UpdateAllSubWebs_Text", resourceCulture);
            }
        }

        internal static string GeneralSettingsSection_use_timer_Job
        {
            get
            {
                return ResourceManager.GetString("GeneralSettingsSection_use_timer_Job", resourceCulture);
            }
        }

        internal static string GroupProviderManagement_NoFound
        {
            get
            {
                return ResourceManager.GetString("GroupProviderManagement_NoFound", resourceCulture);
            }
        }

        internal static string GroupProviderSection_Description
        {
            get
            {
                return ResourceManager.GetString("GroupProviderSection_Description", resourceCulture);
            }
        }

        internal static string GroupProviderSection_FieldName_Missing
        {
            get
            {
                return ResourceManager.GetString("GroupProviderSection_FieldName_Missing", resourceCulture);
            }
        }

        internal static string GroupProviderSection_GroupProvider_Label
        {
            get
            {
                return ResourceManager.GetString("GroupProviderSection_GroupProvider_Label", resourceCulture);
            }
        }

        internal static string GroupProviderSection_K2Label_Label
        {
            get
            {
                return ResourceManager.GetString("GroupProviderSection_K2Label_Label", resourceCulture);
            }
        }

        internal static string GroupProviderSection_Label
        {
            get
            {
                return ResourceManager.GetString("GroupProviderSection_Label", resourceCulture);
            }
        }

        internal static string GroupProviderSection_Title
        {
            get
            {
                return ResourceManager.GetString("GroupProviderSection_Title", resourceCulture);
            }
        }

        internal static string ifs_ConnectionSettings_BrowseServer_Title
        {
            get
            {
                return ResourceManager.GetString("ifs_ConnectionSettings_BrowseServer_Title", resourceCulture);
            }
        }

        internal static string ifs_ConnectionSettings_Description
        {
            get
            {
                return ResourceManager.GetString("ifs_ConnectionSettings_Description", resourceCulture);
            }
        }

        internal static string ifs_ConnectionSettings_SupplyServer_Title
        {
            get
            {
                return ResourceManager.GetString("ifs_ConnectionSettings_SupplyServer_Title", resourceCulture);
            }
        }

        internal static string ifs_ConnectionSettings_Title
        {
            get
            {
                return ResourceManager.GetString("ifs_ConnectionSettings_Title", resourceCulture);
            }
        }

        internal static string ifs_ConnectionSettings_WFManagementServer_Title
        {
            get
            {
                return ResourceManager.GetString("ifs_ConnectionSettings_WFManagementServer_Title", resourceCulture);
            }
        }

        internal static string ifs_ConnectionSettings_WFManagementServerPort_Title
        {
            get
            {
                return ResourceManager.GetString("ifs_ConnectionSettings_WFManagementServerPort_Title", resourceCulture);
            }
        }

        internal static string ifs_ConnectionSettings_WFServer_Title
        {
            get
            {
                return ResourceManager.GetString("ifs_ConnectionSettings_WFServer_Title", resourceCulture);
            }
        }

        internal static string ifs_ConnectionSettings_WFServerPort_Title
        {
            get
            {
                return ResourceManager.GetString("ifs_ConnectionSettings_WFServerPort_Title", resourceCulture);
            }
        }

        internal static string ifs_ProcessDesigner_Description
        {
            get
            {
                return ResourceManager.GetString("ifs_ProcessDesigner_Description", resourceCulture);
            }
        }

        internal static string ifs_ProcessDesigner_MOSSGroup_TItle
        {
            get
            {
                return ResourceManager.GetString("ifs_ProcessDesigner_MOSSGroup_TItle", resourceCulture);
            }
        }

        internal static string ifs_ProcessDesigner_Title
        {
            get
            {
                return ResourceManager.GetString("ifs_ProcessDesigner_Title", resourceCulture);
            }
        }

        internal static string K2SPCoreConfiguration_Page_Description
        {
            get
            {
                return ResourceManager.GetString("K2SPCoreConfiguration_Page_Description", resourceCulture);
            }
        }

        internal static string K2SPCoreConfiguration_Page_Title
        {
            get
            {
                return ResourceManager.GetString("K2SPCoreConfiguration_Page_Title", resourceCulture);
            }
        }

        internal static string K2SPDesignerConfiguration_Page_Description
        {
            get
            {
                return ResourceManager.GetString("K2SPDesignerConfiguration_Page_Description", resourceCulture);
            }
        }

        internal static string K2SPDesignerConfiguration_Page_Title
        {
            get
            {
                return ResourceManager.GetString("K2SPDesignerConfiguration_Page_Title", resourceCulture);
            }
        }

        internal static string ManageEvents_PageDescription
        {
            get
            {
                return ResourceManager.GetString("ManageEvents_PageDescription", resourceCulture);
            }
        }

        internal static string ManageEvents_PageTitle
        {
            get
            {
                return ResourceManager.GetString("ManageEvents_PageTitle", resourceCulture);
            }
        }

        internal static string ManageRestrictedWizards_AvailableWizards_Desc
        {
            get
            {
                return ResourceManager.GetString("ManageRestrictedWizards_AvailableWizards_Desc", resourceCulture);
            }
        }

        internal static string ManageRestrictedWizards_AvailableWizards_Title
        {
            get
            {
                return ResourceManager.GetString("ManageRestrictedWizards_AvailableWizards_Title", resourceCulture);
            }
        }

        internal static string ManageRestrictedWizards_errorAtLeastOneUser
        {
            get
            {
                return ResourceManager.GetString("ManageRestrictedWizards_errorAtLeastOneUser", resourceCulture);
            }
        }

        internal static string ManageRestrictedWizards_errorBuiltinUser
        {
            get
            {
                return ResourceManager.GetString("ManageRestrictedWizards_errorBuiltinUser", resourceCulture);
            }
        }

        internal static string ManageRestrictedWizards_errorDuplicateUser
        {
            get
            {
                return ResourceManager.GetString("ManageRestrictedWizards_errorDuplicateUser", resourceCulture);
            }
        }

        internal static string ManageRestrictedWizards_longop_Text
        {
            get
            {
                return ResourceManager.GetString("ManageRestrictedWizards_longop_Text", resourceCulture);
            }
        }

        internal static string ManageRestrictedWizards_PageDescription
        {
            get
            {
                return ResourceManager.GetString("ManageRestrictedWizards_PageDescription", resourceCulture);
            }
        }

        internal static string ManageRestrictedWizards_PageTitle
        {
            get
            {
                return ResourceManager.GetString("ManageRestrictedWizards_PageTitle", resourceCulture);
            }
        }

        internal static string ManageRestrictedWizards_RestrictedUsers_Desc
        {
            get
            {
                return ResourceManager.GetString("ManageRestrictedWizards_RestrictedUsers_Desc", resourceCulture);
            }
        }

        internal static string ManageRestrictedWizards_RestrictedUsers_Title
        {
            get
            {
                return ResourceManager.GetString("ManageRestrictedWizards_RestrictedUsers_Title", resourceCulture);
            }
        }

        internal static string ManageRestrictedWizards_RestrictedWizards_Title
        {
            get
            {
                return ResourceManager.GetString("ManageRestrictedWizards_RestrictedWizards_Title", resourceCulture);
            }
        }

        internal static string ManageRestrictedWizards_UsersGroups_LabelText
        {
            get
            {
                return ResourceManager.GetString("ManageRestrictedWizards_UsersGroups_LabelText", resourceCulture);
            }
        }

        internal static string ManageSecurityPage_EveryoneGroupName
        {
            get
            {
                return ResourceManager.GetString("ManageSecurityPage_EveryoneGroupName", resourceCulture);
            }
        }

        internal static string ManageWorkflowFeatures_PageDescription
        {
            get
            {
                return ResourceManager.GetString("ManageWorkflowFeatures_PageDescription", resourceCulture);
            }
        }

        internal static string ManageWorkflowFeatures_PageTitle
        {
            get
            {
                return ResourceManager.GetString("ManageWorkflowFeatures_PageTitle", resourceCulture);
            }
        }

        internal static string multipage_authentication
        {
            get
            {
                return ResourceManager.GetString("multipage_authentication", resourceCulture);
            }
        }

        internal static string multipage_cancel
        {
            get
            {
                return ResourceManager.GetString("multipage_cancel", resourceCulture);
            }
        }

        internal static string multipage_delete
        {
            get
            {
                return ResourceManager.GetString("multipage_delete", resourceCulture);
            }
        }

        internal static string multiPage_DeploymentAccAppPool_Title
        {
            get
            {
                return ResourceManager.GetString("multiPage_DeploymentAccAppPool_Title", resourceCulture);
            }
        }

        internal static string multipage_displayname
        {
            get
            {
                return ResourceManager.GetString("multipage_displayname", resourceCulture);
            }
        }

        internal static string multipage_edit
        {
            get
            {
                return ResourceManager.GetString("multipage_edit", resourceCulture);
            }
        }

        internal static string multipage_impersonateuser
        {
            get
            {
                return ResourceManager.GetString("multipage_impersonateuser", resourceCulture);
            }
        }

        internal static string multipage_manage
        {
            get
            {
                return ResourceManager.GetString("multipage_manage", resourceCulture);
            }
        }

        internal static string multipage_name
        {
            get
            {
                return ResourceManager.GetString("multipage_name", resourceCulture);
            }
        }

        internal static string multipage_no
        {
            get
            {
                return ResourceManager.GetString("multipage_no", resourceCulture);
            }
        }

        internal static string multipage_nodata
        {
            get
            {
                return ResourceManager.GetString("multipage_nodata", resourceCulture);
            }
        }

        internal static string multipage_ok
        {
            get
            {
                return ResourceManager.GetString("multipage_ok", resourceCulture);
            }
        }

        internal static string multipage_operationsuccesful
        {
            get
            {
                return ResourceManager.GetString("multipage_operationsuccesful", resourceCulture);
            }
        }

        internal static string multipage_password
        {
            get
            {
                return ResourceManager.GetString("multipage_password", resourceCulture);
            }
        }

        internal static string multipage_properties
        {
            get
            {
                return ResourceManager.GetString("multipage_properties", resourceCulture);
            }
        }

        internal static string multipage_refresh
        {
            get
            {
                return ResourceManager.GetString("multipage_refresh", resourceCulture);
            }
        }

        internal static string multipage_requiredfield
        {
            get
            {
                return ResourceManager.GetString("multipage_requiredfield", resourceCulture);
            }
        }

        internal static string multipage_selectall
        {
            get
            {
                return ResourceManager.GetString("multipage_selectall", resourceCulture);
            }
        }

        internal static string multipage_usek2serveraccount
        {
            get
            {
                return ResourceManager.GetString("multipage_usek2serveraccount", resourceCulture);
            }
        }

        internal static string multipage_username
        {
            get
            {
                return ResourceManager.GetString("multipage_username", resourceCulture);
            }
        }

        internal static string multipage_usespecifiedaccount
        {
            get
            {
                return ResourceManager.GetString("multipage_usespecifiedaccount", resourceCulture);
            }
        }

        internal static string multipage_version
        {
            get
            {
                return ResourceManager.GetString("multipage_version", resourceCulture);
            }
        }

        internal static string multipage_view
        {
            get
            {
                return ResourceManager.GetString("multipage_view", resourceCulture);
            }
        }

        internal static string multipage_yes
        {
            get
            {
                return ResourceManager.GetString("multipage_yes", resourceCulture);
            }
        }

        internal static string Ok
        {
            get
            {
                return ResourceManager.GetString("Ok", resourceCulture);
            }
        }

        internal static string OriginalIssuerSecurityLabelLookupError_Text
        {
            get
            {
                return ResourceManager.GetString("OriginalIssuerSecurityLabelLookupError_Text", resourceCulture);
            }
        }

        internal static string ProcessApprovalClaimsPickerWarning
        {
            get
            {
                return ResourceManager.GetString("ProcessApprovalClaimsPickerWarning", resourceCulture);
            }
        }

        internal static string ProcessApprovalSection_CanContinueText
        {
            get
            {
                return ResourceManager.GetString("ProcessApprovalSection_CanContinueText", resourceCulture);
            }
        }

        internal static string ProcessApprovalSettingsSection_Approvers
        {
            get
            {
                return ResourceManager.GetString("ProcessApprovalSettingsSection_Approvers", resourceCulture);
            }
        }

        internal static string ProcessApprovalSettingsSection_ApproversRoleMembers
        {
            get
            {
                return ResourceManager.GetString("ProcessApprovalSettingsSection_ApproversRoleMembers", resourceCulture);
            }
        }

        internal static string ProcessApprovalSettingsSection_ApproversRoleName
        {
            get
            {
                return ResourceManager.GetString("ProcessApprovalSettingsSection_ApproversRoleName", resourceCulture);
            }
        }

        internal static string ProcessApprovalSettingsSection_CreateProcess
        {
            get
            {
                return ResourceManager.GetString("ProcessApprovalSettingsSection_CreateProcess", resourceCulture);
            }
        }

        internal static string ProcessApprovalSettingsSection_Description
        {
            get
            {
                return ResourceManager.GetString("ProcessApprovalSettingsSection_Description", resourceCulture);
            }
        }

        internal static string ProcessApprovalSettingsSection_GroupProviderNotEnabled
        {
            get
            {
                return ResourceManager.GetString("ProcessApprovalSettingsSection_GroupProviderNotEnabled", resourceCulture);
            }
        }

        internal static string ProcessApprovalSettingsSection_Heading
        {
            get
            {
                return ResourceManager.GetString("ProcessApprovalSettingsSection_Heading", resourceCulture);
            }
        }

        internal static string ProcessApprovalSettingsSection_InvalidApproversRoleNameSpecified_Error
        {
            get
            {
                return ResourceManager.GetString("ProcessApprovalSettingsSection_InvalidApproversRoleNameSpecified_Error", resourceCulture);
            }
        }

        internal static string ProcessApprovalSettingsSection_NoApproval
        {
            get
            {
                return ResourceManager.GetString("ProcessApprovalSettingsSection_NoApproval", resourceCulture);
            }
        }

        internal static string ProcessApprovalSettingsSection_NoApproversSelected_Error
        {
            get
            {
                return ResourceManager.GetString("ProcessApprovalSettingsSection_NoApproversSelected_Error", resourceCulture);
            }
        }

        internal static string ProcessApprovalSettingsSection_NoProcessSelected_Error
        {
            get
            {
                return ResourceManager.GetString("ProcessApprovalSettingsSection_NoProcessSelected_Error", resourceCulture);
            }
        }

        internal static string ProcessApprovalSettingsSection_Title
        {
            get
            {
                return ResourceManager.GetString("ProcessApprovalSettingsSection_Title", resourceCulture);
            }
        }

        internal static string ProcessApprovalSettingsSection_UnresolvedApprovers_Error
        {
            get
            {
                return ResourceManager.GetString("ProcessApprovalSettingsSection_UnresolvedApprovers_Error", resourceCulture);
            }
        }

        internal static string ProcessApprovalSettingsSection_UseApproval
        {
            get
            {
                return ResourceManager.GetString("ProcessApprovalSettingsSection_UseApproval", resourceCulture);
            }
        }

        internal static string ProcessApprovalTask_CloseWindow
        {
            get
            {
                return ResourceManager.GetString("ProcessApprovalTask_CloseWindow", resourceCulture);
            }
        }

        internal static string ProcessApprovalTask_Process
        {
            get
            {
                return ResourceManager.GetString("ProcessApprovalTask_Process", resourceCulture);
            }
        }

        internal static string ProcessApprovalTask_ProcessApproval
        {
            get
            {
                return ResourceManager.GetString("ProcessApprovalTask_ProcessApproval", resourceCulture);
            }
        }

        internal static string ProcessApprovalTask_Submit
        {
            get
            {
                return ResourceManager.GetString("ProcessApprovalTask_Submit", resourceCulture);
            }
        }

        internal static string ProcessApprovalTask_TaskCompleteMsg
        {
            get
            {
                return ResourceManager.GetString("ProcessApprovalTask_TaskCompleteMsg", resourceCulture);
            }
        }

        internal static string ProcessApprovalTask_TaskItem
        {
            get
            {
                return ResourceManager.GetString("ProcessApprovalTask_TaskItem", resourceCulture);
            }
        }

        internal static string ProcessApprovalTask_TaskItemHeading
        {
            get
            {
                return ResourceManager.GetString("ProcessApprovalTask_TaskItemHeading", resourceCulture);
            }
        }

        internal static string ProcessApprovalTask_ThankYouMsg
        {
            get
            {
                return ResourceManager.GetString("ProcessApprovalTask_ThankYouMsg", resourceCulture);
            }
        }

        internal static string ProcessApprovalTaskItem_ActionWorkItem
        {
            get
            {
                return ResourceManager.GetString("ProcessApprovalTaskItem_ActionWorkItem", resourceCulture);
            }
        }

        internal static string ProcessApprovalTaskItem_DateStarted
        {
            get
            {
                return ResourceManager.GetString("ProcessApprovalTaskItem_DateStarted", resourceCulture);
            }
        }

        internal static string ProcessApprovalTaskItem_Originator
        {
            get
            {
                return ResourceManager.GetString("ProcessApprovalTaskItem_Originator", resourceCulture);
            }
        }

        internal static string ProcessApprovalTaskItem_OriginatorComments
        {
            get
            {
                return ResourceManager.GetString("ProcessApprovalTaskItem_OriginatorComments", resourceCulture);
            }
        }

        internal static string ProcessApprovalTaskItem_PreviousComments
        {
            get
            {
                return ResourceManager.GetString("ProcessApprovalTaskItem_PreviousComments", resourceCulture);
            }
        }

        internal static string ProcessApprovalTaskItem_ProcessSaveConfirmationMsg
        {
            get
            {
                return ResourceManager.GetString("ProcessApprovalTaskItem_ProcessSaveConfirmationMsg", resourceCulture);
            }
        }

        internal static string ProcessApprovalTaskItem_RequiredFieldIndicator
        {
            get
            {
                return ResourceManager.GetString("ProcessApprovalTaskItem_RequiredFieldIndicator", resourceCulture);
            }
        }

        internal static string ProcessApprovalTaskItem_Status
        {
            get
            {
                return ResourceManager.GetString("ProcessApprovalTaskItem_Status", resourceCulture);
            }
        }

        internal static string ProcessApprovalTaskItem_TaskDetails
        {
            get
            {
                return ResourceManager.GetString("ProcessApprovalTaskItem_TaskDetails", resourceCulture);
            }
        }

        internal static string ProcessApprovalTaskItem_WorkItemInstructions
        {
            get
            {
                return ResourceManager.GetString("ProcessApprovalTaskItem_WorkItemInstructions", resourceCulture);
            }
        }

        internal static string ProcessApprovalTaskItem_YourComments
        {
            get
            {
                return ResourceManager.GetString("ProcessApprovalTaskItem_YourComments", resourceCulture);
            }
        }

        internal static string ProcessDesignersSection_Description
        {
            get
            {
                return ResourceManager.GetString("ProcessDesignersSection_Description", resourceCulture);
            }
        }

        internal static string ProcessDesignersSection_NoGroupsSelected_Error
        {
            get
            {
                return ResourceManager.GetString("ProcessDesignersSection_NoGroupsSelected_Error", resourceCulture);
            }
        }

        internal static string ProcessDesignersSection_Title
        {
            get
            {
                return ResourceManager.GetString("ProcessDesignersSection_Title", resourceCulture);
            }
        }

        internal static string ProcessParticipantsSection_Description
        {
            get
            {
                return ResourceManager.GetString("ProcessParticipantsSection_Description", resourceCulture);
            }
        }

        internal static string ProcessParticipantsSection_NoGroupsSelected_Error
        {
            get
            {
                return ResourceManager.GetString("ProcessParticipantsSection_NoGroupsSelected_Error", resourceCulture);
            }
        }

        internal static string ProcessParticipantsSection_Title
        {
            get
            {
                return ResourceManager.GetString("ProcessParticipantsSection_Title", resourceCulture);
            }
        }

        internal static string ProcessSecurityGroupsSection_Warning
        {
            get
            {
                return ResourceManager.GetString("ProcessSecurityGroupsSection_Warning", resourceCulture);
            }
        }

        internal static string SelectAll
        {
            get
            {
                return ResourceManager.GetString("SelectAll", resourceCulture);
            }
        }

        internal static string settings_K2HostServer
        {
            get
            {
                return ResourceManager.GetString("settings_K2HostServer", resourceCulture);
            }
        }

        internal static string Settings_PageTitle
        {
            get
            {
                return ResourceManager.GetString("Settings_PageTitle", resourceCulture);
            }
        }

        internal static string settings_version
        {
            get
            {
                return ResourceManager.GetString("settings_version", resourceCulture);
            }
        }

        internal static string SmartObjectExportConfiguration_ExportSmartObjectConfig
        {
            get
            {
                return ResourceManager.GetString("SmartObjectExportConfiguration_ExportSmartObjectConfig", resourceCulture);
            }
        }

        internal static string SmartObjectExportConfiguration_ExportSmartObjectDescription
        {
            get
            {
                return ResourceManager.GetString("SmartObjectExportConfiguration_ExportSmartObjectDescription", resourceCulture);
            }
        }

        internal static string SmartObjectExportConfiguration_PageDescription
        {
            get
            {
                return ResourceManager.GetString("SmartObjectExportConfiguration_PageDescription", resourceCulture);
            }
        }

        internal static string SmartObjectExportConfiguration_PageTitle
        {
            get
            {
                return ResourceManager.GetString("SmartObjectExportConfiguration_PageTitle", resourceCulture);
            }
        }

        internal static string SmartObjectExportConfiguration_PleaseSelectFile
        {
            get
            {
                return ResourceManager.GetString("SmartObjectExportConfiguration_PleaseSelectFile", resourceCulture);
            }
        }

        internal static string SmartObjectImportConfiguration_PageDescription
        {
            get
            {
                return ResourceManager.GetString("SmartObjectImportConfiguration_PageDescription", resourceCulture);
            }
        }

        internal static string SmartObjectImportConfiguration_PageHeading
        {
            get
            {
                return ResourceManager.GetString("SmartObjectImportConfiguration_PageHeading", resourceCulture);
            }
        }

        internal static string SmartObjectImportConfiguration_PageTestImportText
        {
            get
            {
                return ResourceManager.GetString("SmartObjectImportConfiguration_PageTestImportText", resourceCulture);
            }
        }

        internal static string SmartObjectImportConfiguration_PageText1
        {
            get
            {
                return ResourceManager.GetString("SmartObjectImportConfiguration_PageText1", resourceCulture);
            }
        }

        internal static string SmartObjectImportConfiguration_PageText2
        {
            get
            {
                return ResourceManager.GetString("SmartObjectImportConfiguration_PageText2", resourceCulture);
            }
        }

        internal static string SmartObjectImportConfiguration_PageText3
        {
            get
            {
                return ResourceManager.GetString("SmartObjectImportConfiguration_PageText3", resourceCulture);
            }
        }

        internal static string SmartObjectImportConfiguration_PageTitle
        {
            get
            {
                return ResourceManager.GetString("SmartObjectImportConfiguration_PageTitle", resourceCulture);
            }
        }

        internal static string SmartObjectImportConfiguration_SelectAnotherFile
        {
            get
            {
                return ResourceManager.GetString("SmartObjectImportConfiguration_SelectAnotherFile", resourceCulture);
            }
        }

        internal static string SmartObjectManagement_PageDescription
        {
            get
            {
                return ResourceManager.GetString("SmartObjectManagement_PageDescription", resourceCulture);
            }
        }

        internal static string SmartObjectManagement_PageTitle
        {
            get
            {
                return ResourceManager.GetString("SmartObjectManagement_PageTitle", resourceCulture);
            }
        }

        internal static string SmartObjects
        {
            get
            {
                return ResourceManager.GetString("SmartObjects", resourceCulture);
            }
        }

        internal static string ValidationSummaryHeaderText
        {
            get
            {
                return ResourceManager.GetString("ValidationSummaryHeaderText", resourceCulture);
            }
        }

        internal static string WorkflowTaskPage_Description
        {
            get
            {
                return ResourceManager.GetString("WorkflowTaskPage_Description", resourceCulture);
            }
        }

        internal static string WorkflowTaskPage_DetailedInformation
        {
            get
            {
                return ResourceManager.GetString("WorkflowTaskPage_DetailedInformation", resourceCulture);
            }
        }

        internal static string WorkflowTaskPage_DetailedMessage
        {
            get
            {
                return ResourceManager.GetString("WorkflowTaskPage_DetailedMessage", resourceCulture);
            }
        }

        internal static string WorkflowTaskPage_Refresh
        {
            get
            {
                return ResourceManager.GetString("WorkflowTaskPage_Refresh", resourceCulture);
            }
        }

        internal static string WorkflowTaskPage_Title
        {
            get
            {
                return ResourceManager.GetString("WorkflowTaskPage_Title", resourceCulture);
            }
        }

        internal static string WorkflowTaskPage_WorkflowSummary
        {
            get
            {
                return ResourceManager.GetString("WorkflowTaskPage_WorkflowSummary", resourceCulture);
            }
        }
    }
}
