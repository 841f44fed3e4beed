namespace SourceCode.MelneLin.Resources {
    public partial class Resource2 {
        
        public static string String_Enviroment_K2Workflow {
            get {
                return ResourceManager.GetString("String_Enviroment_K2Workflow", resourceCulture);
            }
        }
        
        public static string String_Enviroment_K2WorkflowPrj {
            get {
                return ResourceManager.GetString("String_Enviroment_K2WorkflowPrj", resourceCulture);
            }
        }
        
        public static string String_Enviroment_KryptonRibbon {
            get {
                return ResourceManager.GetString("String_Enviroment_KryptonRibbon", resourceCulture);
            }
        }
        
        public static string String_Enviroment_MenuObjUri {
            get {
                return ResourceManager.GetString("String_Enviroment_MenuObjUri", resourceCulture);
            }
        }
        
        public static string String_Enviroment_new {
            get {
                return ResourceManager.GetString("String_Enviroment_new", resourceCulture);
            }
        }
        
        public static string String_Enviroment_NewFolderName {
            get {
                return ResourceManager.GetString("String_Enviroment_NewFolderName", resourceCulture);
            }
        }
        
        public static string String_Enviroment_NoActiveProcessMsg {
            get {
                return ResourceManager.GetString("String_Enviroment_NoActiveProcessMsg", resourceCulture);
            }
        }
        
        public static string String_Enviroment_NonValidChatrErrMsg {
            get {
                return ResourceManager.GetString("String_Enviroment_NonValidChatrErrMsg", resourceCulture);
            }
        }
        
        public static string String_Enviroment_NotFound {
            get {
                return ResourceManager.GetString("String_Enviroment_NotFound", resourceCulture);
            }
        }
        
        public static string String_Enviroment_ObjBrowserTreeUri {
            get {
                return ResourceManager.GetString("String_Enviroment_ObjBrowserTreeUri", resourceCulture);
            }
        }
        
        public static string String_Enviroment_open {
            get {
                return ResourceManager.GetString("String_Enviroment_open", resourceCulture);
            }
        }
        
        public static string String_Enviroment_OpenRecentProject {
            get {
                return ResourceManager.GetString("String_Enviroment_OpenRecentProject", resourceCulture);
            }
        }
        
        public static string String_Enviroment_OpneRecentProjectMsg {
            get {
                return ResourceManager.GetString("String_Enviroment_OpneRecentProjectMsg", resourceCulture);
            }
        }
        
        public static string String_Enviroment_PearlProcessing {
            get {
                return ResourceManager.GetString("String_Enviroment_PearlProcessing", resourceCulture);
            }
        }
        
        public static string String_Enviroment_PresistableObjFormat {
            get {
                return ResourceManager.GetString("String_Enviroment_PresistableObjFormat", resourceCulture);
            }
        }
        
        public static string String_Enviroment_PrjFolderIPTemp {
            get {
                return ResourceManager.GetString("String_Enviroment_PrjFolderIPTemp", resourceCulture);
            }
        }
        
        public static string String_Enviroment_PrjPreviewMsg {
            get {
                return ResourceManager.GetString("String_Enviroment_PrjPreviewMsg", resourceCulture);
            }
        }
        
        public static string String_Enviroment_Process1 {
            get {
                return ResourceManager.GetString("String_Enviroment_Process1", resourceCulture);
            }
        }
        
        public static string String_Enviroment_ProcessContentOkErrMsg {
            get {
                return ResourceManager.GetString("String_Enviroment_ProcessContentOkErrMsg", resourceCulture);
            }
        }
        
        public static string String_Enviroment_ProcessExt {
            get {
                return ResourceManager.GetString("String_Enviroment_ProcessExt", resourceCulture);
            }
        }
        
        public static string String_Enviroment_ProcessGuide {
            get {
                return ResourceManager.GetString("String_Enviroment_ProcessGuide", resourceCulture);
            }
        }
        
        public static string String_Enviroment_ProcessRibbon {
            get {
                return ResourceManager.GetString("String_Enviroment_ProcessRibbon", resourceCulture);
            }
        }
        
        public static string String_Enviroment_ProcessText {
            get {
                return ResourceManager.GetString("String_Enviroment_ProcessText", resourceCulture);
            }
        }
        
        public static string String_Enviroment_ProgressWinDeploy {
            get {
                return ResourceManager.GetString("String_Enviroment_ProgressWinDeploy", resourceCulture);
            }
        }
        
        public static string String_Enviroment_ProgresWinCompile {
            get {
                return ResourceManager.GetString("String_Enviroment_ProgresWinCompile", resourceCulture);
            }
        }
        
        public static string String_Enviroment_ProjectText {
            get {
                return ResourceManager.GetString("String_Enviroment_ProjectText", resourceCulture);
            }
        }
        
        public static string String_Enviroment_ProjectTextCaps {
            get {
                return ResourceManager.GetString("String_Enviroment_ProjectTextCaps", resourceCulture);
            }
        }
        
        public static string String_Enviroment_QADEPLOY {
            get {
                return ResourceManager.GetString("String_Enviroment_QADEPLOY", resourceCulture);
            }
        }
        
        public static string String_Enviroment_QAREDO {
            get {
                return ResourceManager.GetString("String_Enviroment_QAREDO", resourceCulture);
            }
        }
        
        public static string String_Enviroment_QASAVE {
            get {
                return ResourceManager.GetString("String_Enviroment_QASAVE", resourceCulture);
            }
        }
        
        public static string String_Enviroment_ReadyText {
            get {
                return ResourceManager.GetString("String_Enviroment_ReadyText", resourceCulture);
            }
        }
        
        public static string String_Enviroment_Recentlyusedprocesses {
            get {
                return ResourceManager.GetString("String_Enviroment_Recentlyusedprocesses", resourceCulture);
            }
        }
        
        public static string String_Enviroment_Recentlyusedprojects {
            get {
                return ResourceManager.GetString("String_Enviroment_Recentlyusedprojects", resourceCulture);
            }
        }
        
        public static string String_Enviroment_RecentlyusedSmo {
            get {
                return ResourceManager.GetString("String_Enviroment_RecentlyusedSmo", resourceCulture);
            }
        }
        
        public static string String_Enviroment_RedoText {
            get {
                return ResourceManager.GetString("String_Enviroment_RedoText", resourceCulture);
            }
        }
        
        public static string String_Enviroment_RedoToolTip {
            get {
                return ResourceManager.GetString("String_Enviroment_RedoToolTip", resourceCulture);
            }
        }
        
        public static string String_Enviroment_ReferencesGUID {
            get {
                return ResourceManager.GetString("String_Enviroment_ReferencesGUID", resourceCulture);
            }
        }
        
        public static string String_Enviroment_Removing {
            get {
                return ResourceManager.GetString("String_Enviroment_Removing", resourceCulture);
            }
        }
        
        public static string String_Enviroment_RenameFolder {
            get {
                return ResourceManager.GetString("String_Enviroment_RenameFolder", resourceCulture);
            }
        }
        
        public static string String_Enviroment_RunFeedback {
            get {
                return ResourceManager.GetString("String_Enviroment_RunFeedback", resourceCulture);
            }
        }
        
        public static string String_Enviroment_SampleGuidePath {
            get {
                return ResourceManager.GetString("String_Enviroment_SampleGuidePath", resourceCulture);
            }
        }
        
        public static string String_Enviroment_SampleGuidePath2 {
            get {
                return ResourceManager.GetString("String_Enviroment_SampleGuidePath2", resourceCulture);
            }
        }
        
        public static string String_Enviroment_SaveFileFilter {
            get {
                return ResourceManager.GetString("String_Enviroment_SaveFileFilter", resourceCulture);
            }
        }
        
        public static string String_Enviroment_SaveText {
            get {
                return ResourceManager.GetString("String_Enviroment_SaveText", resourceCulture);
            }
        }
        
        public static string String_Enviroment_SaveToolTip {
            get {
                return ResourceManager.GetString("String_Enviroment_SaveToolTip", resourceCulture);
            }
        }
        
        public static string String_Enviroment_SendCommandExceptionMsg {
            get {
                return ResourceManager.GetString("String_Enviroment_SendCommandExceptionMsg", resourceCulture);
            }
        }
        
        public static string String_Enviroment_SharepointSite {
            get {
                return ResourceManager.GetString("String_Enviroment_SharepointSite", resourceCulture);
            }
        }
        
        public static string String_Enviroment_SolutionTreeName {
            get {
                return ResourceManager.GetString("String_Enviroment_SolutionTreeName", resourceCulture);
            }
        }
        
        public static string String_Enviroment_StatusStrip {
            get {
                return ResourceManager.GetString("String_Enviroment_StatusStrip", resourceCulture);
            }
        }
        
        public static string String_Enviroment_StatusStrip1 {
            get {
                return ResourceManager.GetString("String_Enviroment_StatusStrip1", resourceCulture);
            }
        }
        
        public static string String_Enviroment_StatusStripFont {
            get {
                return ResourceManager.GetString("String_Enviroment_StatusStripFont", resourceCulture);
            }
        }
        
        public static string String_Enviroment_StoolboxItem {
            get {
                return ResourceManager.GetString("String_Enviroment_StoolboxItem", resourceCulture);
            }
        }
        
        public static string String_Enviroment_SystemObject {
            get {
                return ResourceManager.GetString("String_Enviroment_SystemObject", resourceCulture);
            }
        }
        
        public static string String_Enviroment_TemplatesPath {
            get {
                return ResourceManager.GetString("String_Enviroment_TemplatesPath", resourceCulture);
            }
        }
        
        public static string String_Enviroment_TextDeplySucceeded {
            get {
                return ResourceManager.GetString("String_Enviroment_TextDeplySucceeded", resourceCulture);
            }
        }
        
        public static string String_Enviroment_ToolboxBPConfig {
            get {
                return ResourceManager.GetString("String_Enviroment_ToolboxBPConfig", resourceCulture);
            }
        }
        
        public static string String_Enviroment_ToolboxItem {
            get {
                return ResourceManager.GetString("String_Enviroment_ToolboxItem", resourceCulture);
            }
        }
        
        public static string String_Enviroment_ToolBoxSerilizerGetItemText {
            get {
                return ResourceManager.GetString("String_Enviroment_ToolBoxSerilizerGetItemText", resourceCulture);
            }
        }
        
        public static string String_Enviroment_UndoText {
            get {
                return ResourceManager.GetString("String_Enviroment_UndoText", resourceCulture);
            }
        }
        
        public static string String_Enviroment_UndoToolTip {
            get {
                return ResourceManager.GetString("String_Enviroment_UndoToolTip", resourceCulture);
            }
        }
        
        public static string String_Enviroment_WizardNotFound {
            get {
                return ResourceManager.GetString("String_Enviroment_WizardNotFound", resourceCulture);
            }
        }
        
        public static string String_Environment_InvalidConnectionString {
            get {
                return ResourceManager.GetString("String_Environment_InvalidConnectionString", resourceCulture);
            }
        }
        
        public static string String_Environment_InvalidPathMsg {
            get {
                return ResourceManager.GetString("String_Environment_InvalidPathMsg", resourceCulture);
            }
        }
        
        public static string String_Environment_InvalidPathMsgTitle {
            get {
                return ResourceManager.GetString("String_Environment_InvalidPathMsgTitle", resourceCulture);
            }
        }
        
        public static string String_Environment_SaveChangesAsAdministrator {
            get {
                return ResourceManager.GetString("String_Environment_SaveChangesAsAdministrator", resourceCulture);
            }
        }
        
        public static string String_Environment_SmoExt {
            get {
                return ResourceManager.GetString("String_Environment_SmoExt", resourceCulture);
            }
        }
        
        public static string String_Environmentfield_Error1 {
            get {
                return ResourceManager.GetString("String_Environmentfield_Error1", resourceCulture);
            }
        }
        
        public static string String_Environmentfield_Error2 {
            get {
                return ResourceManager.GetString("String_Environmentfield_Error2", resourceCulture);
            }
        }
        
        public static string String_Exception_EnvLibFailed {
            get {
                return ResourceManager.GetString("String_Exception_EnvLibFailed", resourceCulture);
            }
        }
        
        public static string String_Exception_ErrorTitle {
            get {
                return ResourceManager.GetString("String_Exception_ErrorTitle", resourceCulture);
            }
        }
        
        public static string String_Exception_InvalidSite {
            get {
                return ResourceManager.GetString("String_Exception_InvalidSite", resourceCulture);
            }
        }
        
        public static string String_Exception_InvaliSite {
            get {
                return ResourceManager.GetString("String_Exception_InvaliSite", resourceCulture);
            }
        }
        
        public static string String_Exception_InvaliSite1 {
            get {
                return ResourceManager.GetString("String_Exception_InvaliSite1", resourceCulture);
            }
        }
        
        public static string String_Exception_MelneLinConfigurationManagerXMLEmpty {
            get {
                return ResourceManager.GetString("String_Exception_MelneLinConfigurationManagerXMLEmpty", resourceCulture);
            }
        }
        
        public static string String_Exception_SiteCannotConnect {
            get {
                return ResourceManager.GetString("String_Exception_SiteCannotConnect", resourceCulture);
            }
        }
        
        public static string String_Exception_TheFieldnameEmpty {
            get {
                return ResourceManager.GetString("String_Exception_TheFieldnameEmpty", resourceCulture);
            }
        }
        
        public static string String_Exception_Title {
            get {
                return ResourceManager.GetString("String_Exception_Title", resourceCulture);
            }
        }
        
        public static string String_Exception_Title1 {
            get {
                return ResourceManager.GetString("String_Exception_Title1", resourceCulture);
            }
        }
        
        public static string String_Exception_UriWellFomat {
            get {
                return ResourceManager.GetString("String_Exception_UriWellFomat", resourceCulture);
            }
        }
        
        public static string String_FeedBack_FeedBackAppPath {
            get {
                return ResourceManager.GetString("String_FeedBack_FeedBackAppPath", resourceCulture);
            }
        }
        
        public static string String_FeedBack_FeedBackGroup {
            get {
                return ResourceManager.GetString("String_FeedBack_FeedBackGroup", resourceCulture);
            }
        }
        
        public static string String_Framework_Warning {
            get {
                return ResourceManager.GetString("String_Framework_Warning", resourceCulture);
            }
        }
        
        public static string String_frmNew_btnCreate {
            get {
                return ResourceManager.GetString("String_frmNew_btnCreate", resourceCulture);
            }
        }
        
        public static string String_frmNew_lblHeader {
            get {
                return ResourceManager.GetString("String_frmNew_lblHeader", resourceCulture);
            }
        }
        
        public static string String_frmNew_lblItemLocation {
            get {
                return ResourceManager.GetString("String_frmNew_lblItemLocation", resourceCulture);
            }
        }
        
        public static string String_frmNew_lblItemName {
            get {
                return ResourceManager.GetString("String_frmNew_lblItemName", resourceCulture);
            }
        }
        
        public static string String_frmNew_lblItemNames {
            get {
                return ResourceManager.GetString("String_frmNew_lblItemNames", resourceCulture);
            }
        }
        
        public static string String_frmNew_lblTemplatesTypes {
            get {
                return ResourceManager.GetString("String_frmNew_lblTemplatesTypes", resourceCulture);
            }
        }
        
        public static string String_frmNew_lblTypes {
            get {
                return ResourceManager.GetString("String_frmNew_lblTypes", resourceCulture);
            }
        }
        
        public static string String_HomeName {
            get {
                return ResourceManager.GetString("String_HomeName", resourceCulture);
            }
        }
        
        public static string String_InProgressWindow_HeadingCompile {
            get {
                return ResourceManager.GetString("String_InProgressWindow_HeadingCompile", resourceCulture);
            }
        }
        
        public static string String_InProgressWindow_HeadingDeploy {
            get {
                return ResourceManager.GetString("String_InProgressWindow_HeadingDeploy", resourceCulture);
            }
        }
        
        public static string String_InProgressWindow_TitleCompile {
            get {
                return ResourceManager.GetString("String_InProgressWindow_TitleCompile", resourceCulture);
            }
        }
        
        public static string String_InProgressWindow_TitleDeploy {
            get {
                return ResourceManager.GetString("String_InProgressWindow_TitleDeploy", resourceCulture);
            }
        }
        
        public static string String_IP_InvalidSiteMsg {
            get {
                return ResourceManager.GetString("String_IP_InvalidSiteMsg", resourceCulture);
            }
        }
        
        public static string String_IP_InvalidSiteMsgTitel {
            get {
                return ResourceManager.GetString("String_IP_InvalidSiteMsgTitel", resourceCulture);
            }
        }
        
        public static string String_IP_IPFormBrowsExtension {
            get {
                return ResourceManager.GetString("String_IP_IPFormBrowsExtension", resourceCulture);
            }
        }
        
        public static string String_IP_IPFormLabelText {
            get {
                return ResourceManager.GetString("String_IP_IPFormLabelText", resourceCulture);
            }
        }
        
        public static string String_IP_IPFormsRegFolder {
            get {
                return ResourceManager.GetString("String_IP_IPFormsRegFolder", resourceCulture);
            }
        }
        
        public static string String_IP_IPFormTitel {
            get {
                return ResourceManager.GetString("String_IP_IPFormTitel", resourceCulture);
            }
        }
        
        public static string String_IP_IPTemplateEmptyMsgTitel {
            get {
                return ResourceManager.GetString("String_IP_IPTemplateEmptyMsgTitel", resourceCulture);
            }
        }
        
        public static string String_IP_IPTemplateTitelEmpty {
            get {
                return ResourceManager.GetString("String_IP_IPTemplateTitelEmpty", resourceCulture);
            }
        }
        
        public static string String_IP_SharePointSiteFolder {
            get {
                return ResourceManager.GetString("String_IP_SharePointSiteFolder", resourceCulture);
            }
        }
        
        public static string String_IP_SPSiteEmptyMsg {
            get {
                return ResourceManager.GetString("String_IP_SPSiteEmptyMsg", resourceCulture);
            }
        }
        
        public static string String_IP_SPSiteEmptyMsgNormal {
            get {
                return ResourceManager.GetString("String_IP_SPSiteEmptyMsgNormal", resourceCulture);
            }
        }
        
        public static string String_IP_SPSiteEmptyMsgTitel {
            get {
                return ResourceManager.GetString("String_IP_SPSiteEmptyMsgTitel", resourceCulture);
            }
        }
        
        public static string String_K2_ButtonSpecExit {
            get {
                return ResourceManager.GetString("String_K2_ButtonSpecExit", resourceCulture);
            }
        }
        
        public static string String_K2_ButtonSpecOptions {
            get {
                return ResourceManager.GetString("String_K2_ButtonSpecOptions", resourceCulture);
            }
        }
        
        public static string String_K2_ContextItemAddItem {
            get {
                return ResourceManager.GetString("String_K2_ContextItemAddItem", resourceCulture);
            }
        }
        
        public static string String_K2_ContextItemCreateTemplate {
            get {
                return ResourceManager.GetString("String_K2_ContextItemCreateTemplate", resourceCulture);
            }
        }
        
        public static string String_K2_ContextItemExclude {
            get {
                return ResourceManager.GetString("String_K2_ContextItemExclude", resourceCulture);
            }
        }
        
        public static string String_K2_ContextItemInclude {
            get {
                return ResourceManager.GetString("String_K2_ContextItemInclude", resourceCulture);
            }
        }
        
        public static string String_K2_ContextItemProperties {
            get {
                return ResourceManager.GetString("String_K2_ContextItemProperties", resourceCulture);
            }
        }
        
        public static string String_K2_ContextItemRemove {
            get {
                return ResourceManager.GetString("String_K2_ContextItemRemove", resourceCulture);
            }
        }
        
        public static string String_K2_ContextMenuRename {
            get {
                return ResourceManager.GetString("String_K2_ContextMenuRename", resourceCulture);
            }
        }
        
        public static string String_K2_DeleteMsgBody {
            get {
                return ResourceManager.GetString("String_K2_DeleteMsgBody", resourceCulture);
            }
        }
        
        public static string String_K2_DeleteMsgTitel {
            get {
                return ResourceManager.GetString("String_K2_DeleteMsgTitel", resourceCulture);
            }
        }
        
        public static string String_K2_FeedBackGroupName {
            get {
                return ResourceManager.GetString("String_K2_FeedBackGroupName", resourceCulture);
            }
        }
        
        public static string String_K2_FeedBackGroupToolTipBody {
            get {
                return ResourceManager.GetString("String_K2_FeedBackGroupToolTipBody", resourceCulture);
            }
        }
        
        public static string String_K2_FeedBackGroupToolTipTitel {
            get {
                return ResourceManager.GetString("String_K2_FeedBackGroupToolTipTitel", resourceCulture);
            }
        }
        
        public static string String_K2_GeneralProcPropWizTitel {
            get {
                return ResourceManager.GetString("String_K2_GeneralProcPropWizTitel", resourceCulture);
            }
        }
        
        public static string String_K2_GroupBtnFeedback {
            get {
                return ResourceManager.GetString("String_K2_GroupBtnFeedback", resourceCulture);
            }
        }
        
        public static string String_K2_GroupBtnNew {
            get {
                return ResourceManager.GetString("String_K2_GroupBtnNew", resourceCulture);
            }
        }
        
        public static string String_K2_GroupBtnOpen {
            get {
                return ResourceManager.GetString("String_K2_GroupBtnOpen", resourceCulture);
            }
        }
        
        public static string String_K2_LastSelectedPageRegValue {
            get {
                return ResourceManager.GetString("String_K2_LastSelectedPageRegValue", resourceCulture);
            }
        }
        
        public static string String_K2_ObjectBrowserTitel {
            get {
                return ResourceManager.GetString("String_K2_ObjectBrowserTitel", resourceCulture);
            }
        }
        
        public static string String_K2_ObjectBrowserToolBody {
            get {
                return ResourceManager.GetString("String_K2_ObjectBrowserToolBody", resourceCulture);
            }
        }
        
        public static string String_K2_PageToolBodyActivityWiz {
            get {
                return ResourceManager.GetString("String_K2_PageToolBodyActivityWiz", resourceCulture);
            }
        }
        
        public static string String_K2_PageToolBodyEventWiz {
            get {
                return ResourceManager.GetString("String_K2_PageToolBodyEventWiz", resourceCulture);
            }
        }
        
        public static string String_K2_PageToolBodyLineWiz {
            get {
                return ResourceManager.GetString("String_K2_PageToolBodyLineWiz", resourceCulture);
            }
        }
        
        public static string String_K2_PageToolBodyProcessWiz {
            get {
                return ResourceManager.GetString("String_K2_PageToolBodyProcessWiz", resourceCulture);
            }
        }
        
        public static string String_K2_PageToolTipActivityWizards {
            get {
                return ResourceManager.GetString("String_K2_PageToolTipActivityWizards", resourceCulture);
            }
        }
        
        public static string String_K2_PageToolTipEventWizards {
            get {
                return ResourceManager.GetString("String_K2_PageToolTipEventWizards", resourceCulture);
            }
        }
        
        public static string String_K2_PageToolTipLineWizards {
            get {
                return ResourceManager.GetString("String_K2_PageToolTipLineWizards", resourceCulture);
            }
        }
        
        public static string String_K2_PageToolTipProcessWizards {
            get {
                return ResourceManager.GetString("String_K2_PageToolTipProcessWizards", resourceCulture);
            }
        }
        
        public static string String_K2_QATButtonRegValue {
            get {
                return ResourceManager.GetString("String_K2_QATButtonRegValue", resourceCulture);
            }
        }
        
        public static string String_K2_QATLocationConstantAbove {
            get {
                return ResourceManager.GetString("String_K2_QATLocationConstantAbove", resourceCulture);
            }
        }
        
        public static string String_K2_QATLocationConstantBelow {
            get {
                return ResourceManager.GetString("String_K2_QATLocationConstantBelow", resourceCulture);
            }
        }
        
        public static string String_K2_QATLocationConstantHidden {
            get {
                return ResourceManager.GetString("String_K2_QATLocationConstantHidden", resourceCulture);
            }
        }
        
        public static string String_K2_QATLocationRegFolder {
            get {
                return ResourceManager.GetString("String_K2_QATLocationRegFolder", resourceCulture);
            }
        }
        
        public static string String_K2_RemoveFolderName {
            get {
                return ResourceManager.GetString("String_K2_RemoveFolderName", resourceCulture);
            }
        }
        
        public static string String_K2_RibbonStateRegValue {
            get {
                return ResourceManager.GetString("String_K2_RibbonStateRegValue", resourceCulture);
            }
        }
        
        public static string String_K2_SolutionExplorer_ProjectName {
            get {
                return ResourceManager.GetString("String_K2_SolutionExplorer_ProjectName", resourceCulture);
            }
        }
        
        public static string String_K2_SolutionExplorer_ProjectRename {
            get {
                return ResourceManager.GetString("String_K2_SolutionExplorer_ProjectRename", resourceCulture);
            }
        }
        
        public static string String_K2_SolutionExplorerTitel {
            get {
                return ResourceManager.GetString("String_K2_SolutionExplorerTitel", resourceCulture);
            }
        }
        
        public static string String_K2_SolutionToolBody {
            get {
                return ResourceManager.GetString("String_K2_SolutionToolBody", resourceCulture);
            }
        }
        
        public static string String_K2_StringFalse {
            get {
                return ResourceManager.GetString("String_K2_StringFalse", resourceCulture);
            }
        }
        
        public static string String_K2_StringTrue {
            get {
                return ResourceManager.GetString("String_K2_StringTrue", resourceCulture);
            }
        }
        
        public static string String_K2_ToolBoxSizeRegValue {
            get {
                return ResourceManager.GetString("String_K2_ToolBoxSizeRegValue", resourceCulture);
            }
        }
        
        public static string String_K2_ZoomRegValue {
            get {
                return ResourceManager.GetString("String_K2_ZoomRegValue", resourceCulture);
            }
        }
        
        public static string String_K2ConnectionTest_InvalidString {
            get {
                return ResourceManager.GetString("String_K2ConnectionTest_InvalidString", resourceCulture);
            }
        }
        
        public static string String_K2ConnectionTest_OPNull {
            get {
                return ResourceManager.GetString("String_K2ConnectionTest_OPNull", resourceCulture);
            }
        }
        
        public static string String_K2ConnectionTest_PingFailed {
            get {
                return ResourceManager.GetString("String_K2ConnectionTest_PingFailed", resourceCulture);
            }
        }
        
        public static string String_Main_CopyImgName {
            get {
                return ResourceManager.GetString("String_Main_CopyImgName", resourceCulture);
            }
        }
        
        public static string String_Main_CopyImgName1 {
            get {
                return ResourceManager.GetString("String_Main_CopyImgName1", resourceCulture);
            }
        }
        
        public static string String_Main_CopyImgShortcut {
            get {
                return ResourceManager.GetString("String_Main_CopyImgShortcut", resourceCulture);
            }
        }
        
        public static string String_Main_CopyImgShortcut1 {
            get {
                return ResourceManager.GetString("String_Main_CopyImgShortcut1", resourceCulture);
            }
        }
        
        public static string String_Main_CopyImgToolBody {
            get {
                return ResourceManager.GetString("String_Main_CopyImgToolBody", resourceCulture);
            }
        }
        
        public static string String_Main_CopyImgToolBody1 {
            get {
                return ResourceManager.GetString("String_Main_CopyImgToolBody1", resourceCulture);
            }
        }
        
        public static string String_Main_CopyImgToolHeader {
            get {
                return ResourceManager.GetString("String_Main_CopyImgToolHeader", resourceCulture);
            }
        }
        
        public static string String_Main_CopyImgToolHeader1 {
            get {
                return ResourceManager.GetString("String_Main_CopyImgToolHeader1", resourceCulture);
            }
        }
        
        public static string String_Main_CopyName {
            get {
                return ResourceManager.GetString("String_Main_CopyName", resourceCulture);
            }
        }
        
        public static string String_Main_CopyName1 {
            get {
                return ResourceManager.GetString("String_Main_CopyName1", resourceCulture);
            }
        }
        
        public static string String_Main_CopyShortcut {
            get {
                return ResourceManager.GetString("String_Main_CopyShortcut", resourceCulture);
            }
        }
        
        public static string String_Main_CopyShortcut1 {
            get {
                return ResourceManager.GetString("String_Main_CopyShortcut1", resourceCulture);
            }
        }
        
        public static string String_Main_CopyToolBody {
            get {
                return ResourceManager.GetString("String_Main_CopyToolBody", resourceCulture);
            }
        }
        
        public static string String_Main_CopyToolBody1 {
            get {
                return ResourceManager.GetString("String_Main_CopyToolBody1", resourceCulture);
            }
        }
        
        public static string String_Main_CopyToolHeader {
            get {
                return ResourceManager.GetString("String_Main_CopyToolHeader", resourceCulture);
            }
        }
        
        public static string String_Main_CopyToolHeader1 {
            get {
                return ResourceManager.GetString("String_Main_CopyToolHeader1", resourceCulture);
            }
        }
        
        public static string String_Main_CutName {
            get {
                return ResourceManager.GetString("String_Main_CutName", resourceCulture);
            }
        }
        
        public static string String_Main_CutName1 {
            get {
                return ResourceManager.GetString("String_Main_CutName1", resourceCulture);
            }
        }
        
        public static string String_Main_CutShortcut {
            get {
                return ResourceManager.GetString("String_Main_CutShortcut", resourceCulture);
            }
        }
        
        public static string String_Main_CutShortcut1 {
            get {
                return ResourceManager.GetString("String_Main_CutShortcut1", resourceCulture);
            }
        }
        
        public static string String_Main_CutToolBody {
            get {
                return ResourceManager.GetString("String_Main_CutToolBody", resourceCulture);
            }
        }
        
        public static string String_Main_CutToolBody1 {
            get {
                return ResourceManager.GetString("String_Main_CutToolBody1", resourceCulture);
            }
        }
        
        public static string String_Main_CutToolHeader {
            get {
                return ResourceManager.GetString("String_Main_CutToolHeader", resourceCulture);
            }
        }
        
        public static string String_Main_CutToolHeader1 {
            get {
                return ResourceManager.GetString("String_Main_CutToolHeader1", resourceCulture);
            }
        }
        
        public static string String_Main_DeploymentPackage {
            get {
                return ResourceManager.GetString("String_Main_DeploymentPackage", resourceCulture);
            }
        }
        
        public static string String_Main_DeploymentPackagePath {
            get {
                return ResourceManager.GetString("String_Main_DeploymentPackagePath", resourceCulture);
            }
        }
        
        public static string String_Main_DeployName {
            get {
                return ResourceManager.GetString("String_Main_DeployName", resourceCulture);
            }
        }
        
        public static string String_Main_DeployShortcut {
            get {
                return ResourceManager.GetString("String_Main_DeployShortcut", resourceCulture);
            }
        }
        
        public static string String_Main_DeployToolBody {
            get {
                return ResourceManager.GetString("String_Main_DeployToolBody", resourceCulture);
            }
        }
        
        public static string String_Main_DeployToolHeader {
            get {
                return ResourceManager.GetString("String_Main_DeployToolHeader", resourceCulture);
            }
        }
        
        public static string String_Main_ExcludeName {
            get {
                return ResourceManager.GetString("String_Main_ExcludeName", resourceCulture);
            }
        }
        
        public static string String_Main_ExcludeShortcut {
            get {
                return ResourceManager.GetString("String_Main_ExcludeShortcut", resourceCulture);
            }
        }
        
        public static string String_Main_ExcludeToolBody {
            get {
                return ResourceManager.GetString("String_Main_ExcludeToolBody", resourceCulture);
            }
        }
        
        public static string String_Main_ExcludeToolHeader {
            get {
                return ResourceManager.GetString("String_Main_ExcludeToolHeader", resourceCulture);
            }
        }
        
        public static string String_Main_FeedbackName {
            get {
                return ResourceManager.GetString("String_Main_FeedbackName", resourceCulture);
            }
        }
        
        public static string String_Main_FeedbackShortcut {
            get {
                return ResourceManager.GetString("String_Main_FeedbackShortcut", resourceCulture);
            }
        }
        
        public static string String_Main_FeedbackToolBody {
            get {
                return ResourceManager.GetString("String_Main_FeedbackToolBody", resourceCulture);
            }
        }
        
        public static string String_Main_FeedbackToolHeader {
            get {
                return ResourceManager.GetString("String_Main_FeedbackToolHeader", resourceCulture);
            }
        }
        
        public static string String_Main_IncludeName {
            get {
                return ResourceManager.GetString("String_Main_IncludeName", resourceCulture);
            }
        }
        
        public static string String_Main_IncludeShortcut {
            get {
                return ResourceManager.GetString("String_Main_IncludeShortcut", resourceCulture);
            }
        }
        
        public static string String_Main_IncludeToolBody {
            get {
                return ResourceManager.GetString("String_Main_IncludeToolBody", resourceCulture);
            }
        }
    }
}
