using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace Resources
{
    [GeneratedCode("Microsoft.VisualStudio.Web.Application.StronglyTypedResourceProxyBuilder", "16.0.0.0")]
    [DebuggerNonUserCode]
    internal class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    var manager = new ResourceManager("Resources.Resources", Assembly.Load("App_GlobalResources"));
                    resourceMan = manager;
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        private static string Get(string key) => ResourceManager.GetString(key, resourceCulture);

        internal static string Browser_Not_Supported_Text => Get("Browser_Not_Supported_Text");
        internal static string category_create_new_folder => Get("category_create_new_folder");
        internal static string category_empty_folder => Get("category_empty_folder");
        internal static string concierge_illegal_chars => Get("concierge_illegal_chars");
        internal static string concierge_not_available => Get("concierge_not_available");
        internal static string concierge_no_path => Get("concierge_no_path");
        internal static string Concierge_No_Recents => Get("Concierge_No_Recents");
        internal static string concierge_no_title => Get("concierge_no_title");
        internal static string Concierge_Recents_Retrieve => Get("Concierge_Recents_Retrieve");
        internal static string concierge_templates_blank => Get("concierge_templates_blank");
        internal static string concierge_templates_blank_desc => Get("concierge_templates_blank_desc");
        internal static string concierge_templates_category_folder => Get("concierge_templates_category_folder");
        internal static string concierge_templates_fourStep => Get("concierge_templates_fourStep");
        internal static string concierge_templates_general_desc => Get("concierge_templates_general_desc");
        internal static string concierge_templates_oneStep => Get("concierge_templates_oneStep");
        internal static string concierge_templates_parallelApp => Get("concierge_templates_parallelApp");
        internal static string concierge_templates_placeholder => Get("concierge_templates_placeholder");
        internal static string concierge_templates_spiderFlow => Get("concierge_templates_spiderFlow");
        internal static string concierge_templates_threeStep => Get("concierge_templates_threeStep");
        internal static string concierge_templates_twoStep => Get("concierge_templates_twoStep");
        internal static string concierge_templates_welcome => Get("concierge_templates_welcome");
        internal static string ConfigPanel_SelectActivityToConfigure => Get("ConfigPanel_SelectActivityToConfigure");
        internal static string Contact_Admin => Get("Contact_Admin");
        internal static string Copy_URL_Link_Text => Get("Copy_URL_Link_Text");
        internal static string Countdown_Timer_Text => Get("Countdown_Timer_Text");
        internal static string Countdown_Timer_Text_1 => Get("Countdown_Timer_Text_1");
        internal static string Countdown_Timer_Text_2 => Get("Countdown_Timer_Text_2");
        internal static string Different_Account_Sign_In => Get("Different_Account_Sign_In");
        internal static string Error_404_Details => Get("Error_404_Details");
        internal static string Error_404_Graphic_Text1 => Get("Error_404_Graphic_Text1");
        internal static string Error_404_Graphic_Text10 => Get("Error_404_Graphic_Text10");
        internal static string Error_404_Graphic_Text11 => Get("Error_404_Graphic_Text11");
        internal static string Error_404_Graphic_Text12 => Get("Error_404_Graphic_Text12");
        internal static string Error_404_Graphic_Text13 => Get("Error_404_Graphic_Text13");
        internal static string Error_404_Graphic_Text2 => Get("Error_404_Graphic_Text2");
        internal static string Error_404_Graphic_Text3 => Get("Error_404_Graphic_Text3");
        internal static string Error_404_Graphic_Text4 => Get("Error_404_Graphic_Text4");
        internal static string Error_404_Graphic_Text5 => Get("Error_404_Graphic_Text5");
        internal static string Error_404_Graphic_Text6 => Get("Error_404_Graphic_Text6");
        internal static string Error_404_Graphic_Text7 => Get("Error_404_Graphic_Text7");
        internal static string Error_404_Graphic_Text8 => Get("Error_404_Graphic_Text8");
        internal static string Error_404_Graphic_Text9 => Get("Error_404_Graphic_Text9");
        internal static string Error_404_Header => Get("Error_404_Header");
        internal static string Error_404_Text => Get("Error_404_Text");
        internal static string error_bar_console_link_text => Get("error_bar_console_link_text");
        internal static string error_bar_console_small_text => Get("error_bar_console_small_text");
        internal static string error_bar_console_title => Get("error_bar_console_title");
        internal static string error_bar_copy_button_label => Get("error_bar_copy_button_label");
        internal static string Error_Compiler_Fails_With_No_Exceptions => Get("Error_Compiler_Fails_With_No_Exceptions");
        internal static string Error_Create_Process_Header => Get("Error_Create_Process_Header");
        internal static string Error_Generic_Unrecoverable_Error_Text => Get("Error_Generic_Unrecoverable_Error_Text");
        internal static string Error_Load_Process_Header => Get("Error_Load_Process_Header");
        internal static string Error_Ownership_Changed => Get("Error_Ownership_Changed");
        internal static string Error_Ownership_Changed_Header => Get("Error_Ownership_Changed_Header");
        internal static string Error_ProcessBulk_No_Session => Get("Error_ProcessBulk_No_Session");
        internal static string Error_ProcessLocked => Get("Error_ProcessLocked");
        internal static string Error_Server_Upgraded_While_designing => Get("Error_Server_Upgraded_While_designing");
        internal static string Error_SignalR_Upgrade_Error => Get("Error_SignalR_Upgrade_Error");
        internal static string Exception_Host_Server_Not_Running => Get("Exception_Host_Server_Not_Running");
        internal static string ex_unable_to_find_smo_method => Get("ex_unable_to_find_smo_method");
        internal static string Feature_Disabled => Get("Feature_Disabled");
        internal static string general_browse => Get("general_browse");
        internal static string general_close => Get("general_close");
        internal static string general_copyLink => Get("general_copyLink");
        internal static string general_delete => Get("general_delete");
        internal static string general_home => Get("general_home");
        internal static string general_mySnippets => Get("general_mySnippets");
        internal static string general_Only => Get("general_Only");
        internal static string general_open => Get("general_open");
        internal static string general_openLocation => Get("general_openLocation");
        internal static string general_subWorkflow => Get("general_subWorkflow");
        internal static string general_templates => Get("general_templates");
        internal static string general_thisWorkflow => Get("general_thisWorkflow");
        internal static string general_viewAll => Get("general_viewAll");
        internal static string general_Within => Get("general_Within");
        internal static string general_WorkingHours => Get("general_WorkingHours");
        internal static string Get_Latest_Chrome_Link_Text => Get("Get_Latest_Chrome_Link_Text");
        internal static string Get_latest_version_of_Firefox => Get("Get_latest_version_of_Firefox");
        internal static string Get_latest_version_of_Microsoft_Edge => Get("Get_latest_version_of_Microsoft_Edge");
        internal static string Got_It => Get("Got_It");
        internal static string InfoPopup_Decision_Help_Description => Get("InfoPopup_Decision_Help_Description");
        internal static string InfoPopup_Decision_Help_Title => Get("InfoPopup_Decision_Help_Title");
        internal static string InfoPopup_NewWorkflow_Description => Get("InfoPopup_NewWorkflow_Description");
        internal static string InfoPopup_NewWorkflow_Title => Get("InfoPopup_NewWorkflow_Title");
        internal static string InfoPopup_Start_Workflow_Help_Description => Get("InfoPopup_Start_Workflow_Help_Description");
        internal static string InfoPopup_Start_Workflow_Help_Title => Get("InfoPopup_Start_Workflow_Help_Title");
        internal static string InstructionHanlder_QP_Does_Not_Contain_A_Valid_Session_Guid => Get("InstructionHanlder_QP_Does_Not_Contain_A_Valid_Session_Guid");
        internal static string InstructionHanlder_QP_Not_In_Recognized_Format => Get("InstructionHanlder_QP_Not_In_Recognized_Format");
        internal static string Instruction_Hub_InvalidOperation_could_not_load_Project => Get("Instruction_Hub_InvalidOperation_could_not_load_Project");
        internal static string Invalid_Format => Get("Invalid_Format");
        internal static string Invalid_Header => Get("Invalid_Header");
        internal static string Lean_More_Link_Text => Get("Lean_More_Link_Text");
        internal static string LocalStorageError_Possible_Cause => Get("LocalStorageError_Possible_Cause");
        internal static string LocalStorageError_Required => Get("LocalStorageError_Required");
        internal static string LocalStorageError_Text => Get("LocalStorageError_Text");
        internal static string LocalStorageError_Title => Get("LocalStorageError_Title");
        internal static string Name => Get("Name");
        internal static string Page_View_Permission => Get("Page_View_Permission");
        internal static string Recents => Get("Recents");
        internal static string Refresh_Page_Button => Get("Refresh_Page_Button");
        internal static string Ribbon_File_Info_CheckIn => Get("Ribbon_File_Info_CheckIn");
        internal static string Ribbon_File_Info_CheckIn_text => Get("Ribbon_File_Info_CheckIn_text");
        internal static string Ribbon_File_Info_Dates => Get("Ribbon_File_Info_Dates");
        internal static string Ribbon_File_Info_DatesCreated => Get("Ribbon_File_Info_DatesCreated");
        internal static string Ribbon_File_Info_DatesLastModified => Get("Ribbon_File_Info_DatesLastModified");
        internal static string Ribbon_File_Info_Delete_description => Get("Ribbon_File_Info_Delete_description");
        internal static string Ribbon_File_Info_Delete_text => Get("Ribbon_File_Info_Delete_text");
        internal static string Ribbon_File_Info_Dependencies => Get("Ribbon_File_Info_Dependencies");
        internal static string Ribbon_File_Info_DependenciesEmployee => Get("Ribbon_File_Info_DependenciesEmployee");
        internal static string Ribbon_File_Info_DependenciesEmployeeDetails => Get("Ribbon_File_Info_DependenciesEmployeeDetails");
        internal static string Ribbon_File_Info_DependenciesPayScale => Get("Ribbon_File_Info_DependenciesPayScale");
        internal static string Ribbon_File_Info_Deploy => Get("Ribbon_File_Info_Deploy");
        internal static string Ribbon_File_Info_Deploy_description => Get("Ribbon_File_Info_Deploy_description");
        internal static string Ribbon_File_Info_Deploy_text => Get("Ribbon_File_Info_Deploy_text");
        internal static string Ribbon_File_Info_exportToFile_desc => Get("Ribbon_File_Info_exportToFile_desc");
        internal static string Ribbon_File_Info_exportToFile_text => Get("Ribbon_File_Info_exportToFile_text");
        internal static string Ribbon_File_Info_Got_It => Get("Ribbon_File_Info_Got_It");
        internal static string Ribbon_File_Info_importFromFile_desc => Get("Ribbon_File_Info_importFromFile_desc");
        internal static string Ribbon_File_Info_importFromFile_text => Get("Ribbon_File_Info_importFromFile_text");
        internal static string Ribbon_File_Info_KeepCheckedOut => Get("Ribbon_File_Info_KeepCheckedOut");
        internal static string Ribbon_File_Info_No_Start_Events_Desciption => Get("Ribbon_File_Info_No_Start_Events_Desciption");
        internal static string Ribbon_File_Info_No_Start_Events_Header => Get("Ribbon_File_Info_No_Start_Events_Header");
        internal static string Ribbon_File_Info_People => Get("Ribbon_File_Info_People");
        internal static string Ribbon_File_Info_PeopleAuthor => Get("Ribbon_File_Info_PeopleAuthor");
        internal static string Ribbon_File_Info_PeopleLastModified => Get("Ribbon_File_Info_PeopleLastModified");
        internal static string Ribbon_File_Info_Properties => Get("Ribbon_File_Info_Properties");
        internal static string Ribbon_File_Info_PropertiesDescription => Get("Ribbon_File_Info_PropertiesDescription");
        internal static string Ribbon_File_Info_PropertiesLocation => Get("Ribbon_File_Info_PropertiesLocation");
        internal static string Ribbon_File_Info_PropertiesName => Get("Ribbon_File_Info_PropertiesName");
        internal static string Ribbon_File_Info_PropertiesSystemName => Get("Ribbon_File_Info_PropertiesSystemName");
        internal static string Ribbon_File_Info_saveDraft_description => Get("Ribbon_File_Info_saveDraft_description");
        internal static string Ribbon_File_Info_saveDraft_text => Get("Ribbon_File_Info_saveDraft_text");
        internal static string Ribbon_File_Info_Show_Me => Get("Ribbon_File_Info_Show_Me");
        internal static string Ribbon_File_Info_Version => Get("Ribbon_File_Info_Version");
        internal static string Ribbon_File_Info_versions_noData => Get("Ribbon_File_Info_versions_noData");
        internal static string Ribbon_File_Info_versions_text => Get("Ribbon_File_Info_versions_text");
        internal static string Select => Get("Select");
        internal static string Session_Expired => Get("Session_Expired");
        internal static string Session_Expired_Toaster => Get("Session_Expired_Toaster");
        internal static string SmartField_Composer_Header => Get("SmartField_Composer_Header");
        internal static string SmartField_LearnComposer_Button => Get("SmartField_LearnComposer_Button");
        internal static string SmartField_LearnComposer_Desc_Bottom => Get("SmartField_LearnComposer_Desc_Bottom");
        internal static string SmartField_LearnComposer_Desc_Top => Get("SmartField_LearnComposer_Desc_Top");
        internal static string SmartField_LearnComposer_Title => Get("SmartField_LearnComposer_Title");
        internal static string Sorry_Error_Header => Get("Sorry_Error_Header");
        internal static string Support_Link_Text => Get("Support_Link_Text");
        internal static string Uh_Oh => Get("Uh_Oh");
        internal static string WebDesigner_ApplicationName => Get("WebDesigner_ApplicationName");
        internal static string WebStudio_ApplicationName => Get("WebStudio_ApplicationName");
        internal static string Within_This_Time_Zone => Get("Within_This_Time_Zone");
        internal static string WizardDesc_DefaultClientEvent => Get("WizardDesc_DefaultClientEvent");
        internal static string WizardName_DefaultClientEvent => Get("WizardName_DefaultClientEvent");
        internal static string WizardName_WorkflowIntegration => Get("WizardName_WorkflowIntegration");
        internal static string wizard_DefaultClientEvent_Page1_Header => Get("wizard_DefaultClientEvent_Page1_Header");
        internal static string Workflow_Locked => Get("Workflow_Locked");
        internal static string Workflow_Locked_Detailed_Text => Get("Workflow_Locked_Detailed_Text");
        internal static string Workflow_Locked_Email_Subject => Get("Workflow_Locked_Email_Subject");
        internal static string Workflow_Locked_Header => Get("Workflow_Locked_Header");
        internal static string Workflow_Locked_Hyperlink_Text => Get("Workflow_Locked_Hyperlink_Text");
        internal static string Working_On_It => Get("Working_On_It");
        internal static string XSRFNoCookieSupplied => Get("XSRFNoCookieSupplied");
        internal static string XSRFNoTokenSupplied => Get("XSRFNoTokenSupplied");
        internal static string XSRFTokenValueIncorrect => Get("XSRFTokenValueIncorrect");
    }
}
