namespace SourceCode.MelneLin.Resources {
    public partial class Resource2 {
        
        public static string String_Main_IncludeToolHeader {
            get {
                return ResourceManager.GetString("String_Main_IncludeToolHeader", resourceCulture);
            }
        }
        
        public static string String_Main_NaviModeOutlook {
            get {
                return ResourceManager.GetString("String_Main_NaviModeOutlook", resourceCulture);
            }
        }
        
        public static string String_Main_NewFolderName {
            get {
                return ResourceManager.GetString("String_Main_NewFolderName", resourceCulture);
            }
        }
        
        public static string String_Main_NewFolderShorcut {
            get {
                return ResourceManager.GetString("String_Main_NewFolderShorcut", resourceCulture);
            }
        }
        
        public static string String_Main_NewFolderToolBody {
            get {
                return ResourceManager.GetString("String_Main_NewFolderToolBody", resourceCulture);
            }
        }
        
        public static string String_Main_NewFolderToolHeader {
            get {
                return ResourceManager.GetString("String_Main_NewFolderToolHeader", resourceCulture);
            }
        }
        
        public static string String_Main_NewName {
            get {
                return ResourceManager.GetString("String_Main_NewName", resourceCulture);
            }
        }
        
        public static string String_Main_NewShortcut {
            get {
                return ResourceManager.GetString("String_Main_NewShortcut", resourceCulture);
            }
        }
        
        public static string String_Main_NewToolBody {
            get {
                return ResourceManager.GetString("String_Main_NewToolBody", resourceCulture);
            }
        }
        
        public static string String_Main_NewToolHeader {
            get {
                return ResourceManager.GetString("String_Main_NewToolHeader", resourceCulture);
            }
        }
        
        public static string String_Main_OpenName {
            get {
                return ResourceManager.GetString("String_Main_OpenName", resourceCulture);
            }
        }
        
        public static string String_Main_OpenShortcut {
            get {
                return ResourceManager.GetString("String_Main_OpenShortcut", resourceCulture);
            }
        }
        
        public static string String_Main_OpenToolBody {
            get {
                return ResourceManager.GetString("String_Main_OpenToolBody", resourceCulture);
            }
        }
        
        public static string String_Main_OpenToolHeader {
            get {
                return ResourceManager.GetString("String_Main_OpenToolHeader", resourceCulture);
            }
        }
        
        public static string String_Main_PastName {
            get {
                return ResourceManager.GetString("String_Main_PastName", resourceCulture);
            }
        }
        
        public static string String_Main_PastName1 {
            get {
                return ResourceManager.GetString("String_Main_PastName1", resourceCulture);
            }
        }
        
        public static string String_Main_PastToolBody {
            get {
                return ResourceManager.GetString("String_Main_PastToolBody", resourceCulture);
            }
        }
        
        public static string String_Main_PastToolBody1 {
            get {
                return ResourceManager.GetString("String_Main_PastToolBody1", resourceCulture);
            }
        }
        
        public static string String_Main_PastToolHeader {
            get {
                return ResourceManager.GetString("String_Main_PastToolHeader", resourceCulture);
            }
        }
        
        public static string String_Main_PastToolHeader1 {
            get {
                return ResourceManager.GetString("String_Main_PastToolHeader1", resourceCulture);
            }
        }
        
        public static string String_Main_Question {
            get {
                return ResourceManager.GetString("String_Main_Question", resourceCulture);
            }
        }
        
        public static string String_Main_RefName {
            get {
                return ResourceManager.GetString("String_Main_RefName", resourceCulture);
            }
        }
        
        public static string String_Main_RefShortcut {
            get {
                return ResourceManager.GetString("String_Main_RefShortcut", resourceCulture);
            }
        }
        
        public static string String_Main_RefToolBody {
            get {
                return ResourceManager.GetString("String_Main_RefToolBody", resourceCulture);
            }
        }
        
        public static string String_Main_RefToolHeader {
            get {
                return ResourceManager.GetString("String_Main_RefToolHeader", resourceCulture);
            }
        }
        
        public static string String_Main_SaveChangesMsg {
            get {
                return ResourceManager.GetString("String_Main_SaveChangesMsg", resourceCulture);
            }
        }
        
        public static string String_Main_Savemsg2 {
            get {
                return ResourceManager.GetString("String_Main_Savemsg2", resourceCulture);
            }
        }
        
        public static string String_Main_SelectAllName {
            get {
                return ResourceManager.GetString("String_Main_SelectAllName", resourceCulture);
            }
        }
        
        public static string String_Main_SelectAllName1 {
            get {
                return ResourceManager.GetString("String_Main_SelectAllName1", resourceCulture);
            }
        }
        
        public static string String_Main_SelectAllShortcut {
            get {
                return ResourceManager.GetString("String_Main_SelectAllShortcut", resourceCulture);
            }
        }
        
        public static string String_Main_SelectAllShortcut1 {
            get {
                return ResourceManager.GetString("String_Main_SelectAllShortcut1", resourceCulture);
            }
        }
        
        public static string String_Main_SelectAllToolBody {
            get {
                return ResourceManager.GetString("String_Main_SelectAllToolBody", resourceCulture);
            }
        }
        
        public static string String_Main_SelectAllToolBody1 {
            get {
                return ResourceManager.GetString("String_Main_SelectAllToolBody1", resourceCulture);
            }
        }
        
        public static string String_Main_StartText {
            get {
                return ResourceManager.GetString("String_Main_StartText", resourceCulture);
            }
        }
        
        public static string String_Main_TempsHidegettingStarted {
            get {
                return ResourceManager.GetString("String_Main_TempsHidegettingStarted", resourceCulture);
            }
        }
        
        public static string String_Main_TempsRecentfiels {
            get {
                return ResourceManager.GetString("String_Main_TempsRecentfiels", resourceCulture);
            }
        }
        
        public static string String_Main_WindowPositionLeft {
            get {
                return ResourceManager.GetString("String_Main_WindowPositionLeft", resourceCulture);
            }
        }
        
        public static string String_Main_WindowPositionTop {
            get {
                return ResourceManager.GetString("String_Main_WindowPositionTop", resourceCulture);
            }
        }
        
        public static string String_Main_WindowSizeHeight {
            get {
                return ResourceManager.GetString("String_Main_WindowSizeHeight", resourceCulture);
            }
        }
        
        public static string String_Main_WindowSizeWidth {
            get {
                return ResourceManager.GetString("String_Main_WindowSizeWidth", resourceCulture);
            }
        }
        
        public static string String_Main_WindowState {
            get {
                return ResourceManager.GetString("String_Main_WindowState", resourceCulture);
            }
        }
        
        public static string String_MainSelectAllToolHeader {
            get {
                return ResourceManager.GetString("String_MainSelectAllToolHeader", resourceCulture);
            }
        }
        
        public static string String_MainSelectAllToolHeader1 {
            get {
                return ResourceManager.GetString("String_MainSelectAllToolHeader1", resourceCulture);
            }
        }
        
        public static string String_Mian_PastShortcut {
            get {
                return ResourceManager.GetString("String_Mian_PastShortcut", resourceCulture);
            }
        }
        
        public static string String_Mian_PastShortcut1 {
            get {
                return ResourceManager.GetString("String_Mian_PastShortcut1", resourceCulture);
            }
        }
        
        public static string String_msg_DeleteReadonlyFile1 {
            get {
                return ResourceManager.GetString("String_msg_DeleteReadonlyFile1", resourceCulture);
            }
        }
        
        public static string String_msg_DeleteReadonlyFile2 {
            get {
                return ResourceManager.GetString("String_msg_DeleteReadonlyFile2", resourceCulture);
            }
        }
        
        public static string String_msg_Delfailed {
            get {
                return ResourceManager.GetString("String_msg_Delfailed", resourceCulture);
            }
        }
        
        public static string String_msg_Prjnotsaved {
            get {
                return ResourceManager.GetString("String_msg_Prjnotsaved", resourceCulture);
            }
        }
        
        public static string String_Msg_ReadOnly1 {
            get {
                return ResourceManager.GetString("String_Msg_ReadOnly1", resourceCulture);
            }
        }
        
        public static string String_msg_Readonlyinfolder {
            get {
                return ResourceManager.GetString("String_msg_Readonlyinfolder", resourceCulture);
            }
        }
        
        public static string String_Msg_ReadonlyTitle {
            get {
                return ResourceManager.GetString("String_Msg_ReadonlyTitle", resourceCulture);
            }
        }
        
        public static string String_Msg_ReaOnly2 {
            get {
                return ResourceManager.GetString("String_Msg_ReaOnly2", resourceCulture);
            }
        }
        
        public static string String_msg_SavedfailedNotice {
            get {
                return ResourceManager.GetString("String_msg_SavedfailedNotice", resourceCulture);
            }
        }
        
        public static string String_Msgbox_Overwrite {
            get {
                return ResourceManager.GetString("String_Msgbox_Overwrite", resourceCulture);
            }
        }
        
        public static string String_MsgBox_Saveas {
            get {
                return ResourceManager.GetString("String_MsgBox_Saveas", resourceCulture);
            }
        }
        
        public static string String_Name {
            get {
                return ResourceManager.GetString("String_Name", resourceCulture);
            }
        }
        
        public static string String_Name1 {
            get {
                return ResourceManager.GetString("String_Name1", resourceCulture);
            }
        }
        
        public static string String_NameFormat {
            get {
                return ResourceManager.GetString("String_NameFormat", resourceCulture);
            }
        }
        
        public static string String_New_BtnMainProjName {
            get {
                return ResourceManager.GetString("String_New_BtnMainProjName", resourceCulture);
            }
        }
        
        public static string String_New_ConfigeratonFolder {
            get {
                return ResourceManager.GetString("String_New_ConfigeratonFolder", resourceCulture);
            }
        }
        
        public static string String_New_DuplicateFileException1 {
            get {
                return ResourceManager.GetString("String_New_DuplicateFileException1", resourceCulture);
            }
        }
        
        public static string String_New_EnvirmentFieldError {
            get {
                return ResourceManager.GetString("String_New_EnvirmentFieldError", resourceCulture);
            }
        }
        
        public static string String_New_InvalidName {
            get {
                return ResourceManager.GetString("String_New_InvalidName", resourceCulture);
            }
        }
        
        public static string String_New_InvalidName1 {
            get {
                return ResourceManager.GetString("String_New_InvalidName1", resourceCulture);
            }
        }
        
        public static string String_New_InvalidNameMsg {
            get {
                return ResourceManager.GetString("String_New_InvalidNameMsg", resourceCulture);
            }
        }
        
        public static string String_New_InvalidNameMsg1 {
            get {
                return ResourceManager.GetString("String_New_InvalidNameMsg1", resourceCulture);
            }
        }
        
        public static string String_New_InvalidProjectName {
            get {
                return ResourceManager.GetString("String_New_InvalidProjectName", resourceCulture);
            }
        }
        
        public static string String_New_IPFormTempFolder {
            get {
                return ResourceManager.GetString("String_New_IPFormTempFolder", resourceCulture);
            }
        }
        
        public static string String_New_MenuItemName {
            get {
                return ResourceManager.GetString("String_New_MenuItemName", resourceCulture);
            }
        }
        
        public static string String_New_NewProccMsgPart1 {
            get {
                return ResourceManager.GetString("String_New_NewProccMsgPart1", resourceCulture);
            }
        }
        
        public static string String_New_NewProccMsgPart2 {
            get {
                return ResourceManager.GetString("String_New_NewProccMsgPart2", resourceCulture);
            }
        }
        
        public static string String_New_NewProcessMsgTitel {
            get {
                return ResourceManager.GetString("String_New_NewProcessMsgTitel", resourceCulture);
            }
        }
        
        public static string String_New_NewProcMsg {
            get {
                return ResourceManager.GetString("String_New_NewProcMsg", resourceCulture);
            }
        }
        
        public static string String_New_NewProcMsgTitel {
            get {
                return ResourceManager.GetString("String_New_NewProcMsgTitel", resourceCulture);
            }
        }
        
        public static string String_New_Process {
            get {
                return ResourceManager.GetString("String_New_Process", resourceCulture);
            }
        }
        
        public static string String_New_RecentFilesPath {
            get {
                return ResourceManager.GetString("String_New_RecentFilesPath", resourceCulture);
            }
        }
        
        public static string String_New_RecentFilesXML {
            get {
                return ResourceManager.GetString("String_New_RecentFilesXML", resourceCulture);
            }
        }
        
        public static string String_New_ReplaceDesignContentType {
            get {
                return ResourceManager.GetString("String_New_ReplaceDesignContentType", resourceCulture);
            }
        }
        
        public static string String_New_ReplaceDesignTypeWithF {
            get {
                return ResourceManager.GetString("String_New_ReplaceDesignTypeWithF", resourceCulture);
            }
        }
        
        public static string String_New_ReplaceDesignTypeWithT {
            get {
                return ResourceManager.GetString("String_New_ReplaceDesignTypeWithT", resourceCulture);
            }
        }
        
        public static string String_New_ReplaceOldGUID {
            get {
                return ResourceManager.GetString("String_New_ReplaceOldGUID", resourceCulture);
            }
        }
        
        public static string String_New_ReplaceOldMainPath {
            get {
                return ResourceManager.GetString("String_New_ReplaceOldMainPath", resourceCulture);
            }
        }
        
        public static string String_New_ReplaceProjectGuide {
            get {
                return ResourceManager.GetString("String_New_ReplaceProjectGuide", resourceCulture);
            }
        }
        
        public static string String_New_ReplaceProjectGuide2 {
            get {
                return ResourceManager.GetString("String_New_ReplaceProjectGuide2", resourceCulture);
            }
        }
        
        public static string String_New_ReplaceWorkflowName {
            get {
                return ResourceManager.GetString("String_New_ReplaceWorkflowName", resourceCulture);
            }
        }
        
        public static string String_New_SelectProjNode {
            get {
                return ResourceManager.GetString("String_New_SelectProjNode", resourceCulture);
            }
        }
        
        public static string String_New_SelectVersionNode {
            get {
                return ResourceManager.GetString("String_New_SelectVersionNode", resourceCulture);
            }
        }
        
        public static string String_New_Smo {
            get {
                return ResourceManager.GetString("String_New_Smo", resourceCulture);
            }
        }
        
        public static string String_New_SPTemplateFile {
            get {
                return ResourceManager.GetString("String_New_SPTemplateFile", resourceCulture);
            }
        }
        
        public static string String_New_TemplateNetworkFile {
            get {
                return ResourceManager.GetString("String_New_TemplateNetworkFile", resourceCulture);
            }
        }
        
        public static string String_New_TemplatesFolder {
            get {
                return ResourceManager.GetString("String_New_TemplatesFolder", resourceCulture);
            }
        }
        
        public static string String_New_TemplateWorkFlowInt {
            get {
                return ResourceManager.GetString("String_New_TemplateWorkFlowInt", resourceCulture);
            }
        }
        
        public static string String_Option_Discription {
            get {
                return ResourceManager.GetString("String_Option_Discription", resourceCulture);
            }
        }
        
        public static string String_Option_ProfileDefaultDisplay {
            get {
                return ResourceManager.GetString("String_Option_ProfileDefaultDisplay", resourceCulture);
            }
        }
        
        public static string String_Options_btnClearCaption {
            get {
                return ResourceManager.GetString("String_Options_btnClearCaption", resourceCulture);
            }
        }
        
        public static string String_Options_ClearHistory {
            get {
                return ResourceManager.GetString("String_Options_ClearHistory", resourceCulture);
            }
        }
        
        public static string String_Options_ClearHistoryButtonText1 {
            get {
                return ResourceManager.GetString("String_Options_ClearHistoryButtonText1", resourceCulture);
            }
        }
        
        public static string String_Options_ClearHistoryButtonText2 {
            get {
                return ResourceManager.GetString("String_Options_ClearHistoryButtonText2", resourceCulture);
            }
        }
        
        public static string String_Options_ClearHistoryDescription {
            get {
                return ResourceManager.GetString("String_Options_ClearHistoryDescription", resourceCulture);
            }
        }
        
        public static string String_Options_ClearSites {
            get {
                return ResourceManager.GetString("String_Options_ClearSites", resourceCulture);
            }
        }
        
        public static string String_Options_ClearSitesButtonText1 {
            get {
                return ResourceManager.GetString("String_Options_ClearSitesButtonText1", resourceCulture);
            }
        }
        
        public static string String_Options_ClearSitesButtonText2 {
            get {
                return ResourceManager.GetString("String_Options_ClearSitesButtonText2", resourceCulture);
            }
        }
        
        public static string String_Options_ClearSitesDescription {
            get {
                return ResourceManager.GetString("String_Options_ClearSitesDescription", resourceCulture);
            }
        }
        
        public static string String_Options_Connection {
            get {
                return ResourceManager.GetString("String_Options_Connection", resourceCulture);
            }
        }
        
        public static string String_Options_ConnectionHeader {
            get {
                return ResourceManager.GetString("String_Options_ConnectionHeader", resourceCulture);
            }
        }
        
        public static string String_Options_Connectionheaderlabel {
            get {
                return ResourceManager.GetString("String_Options_Connectionheaderlabel", resourceCulture);
            }
        }
        
        public static string String_Options_ConnectionName {
            get {
                return ResourceManager.GetString("String_Options_ConnectionName", resourceCulture);
            }
        }
        
        public static string String_Options_Display {
            get {
                return ResourceManager.GetString("String_Options_Display", resourceCulture);
            }
        }
        
        public static string String_Options_DisplayName {
            get {
                return ResourceManager.GetString("String_Options_DisplayName", resourceCulture);
            }
        }
        
        public static string String_Options_FrameworkChangedWarningMessage {
            get {
                return ResourceManager.GetString("String_Options_FrameworkChangedWarningMessage", resourceCulture);
            }
        }
        
        public static string String_Options_FrameworkChangedWarningTitle {
            get {
                return ResourceManager.GetString("String_Options_FrameworkChangedWarningTitle", resourceCulture);
            }
        }
        
        public static string String_Options_General {
            get {
                return ResourceManager.GetString("String_Options_General", resourceCulture);
            }
        }
        
        public static string String_Options_GeneralName {
            get {
                return ResourceManager.GetString("String_Options_GeneralName", resourceCulture);
            }
        }
        
        public static string String_Options_HeaderText {
            get {
                return ResourceManager.GetString("String_Options_HeaderText", resourceCulture);
            }
        }
        
        public static string String_Options_HeaderValueConnections {
            get {
                return ResourceManager.GetString("String_Options_HeaderValueConnections", resourceCulture);
            }
        }
        
        public static string String_Options_HeaderVlauesDisplay {
            get {
                return ResourceManager.GetString("String_Options_HeaderVlauesDisplay", resourceCulture);
            }
        }
        
        public static string String_Options_Large {
            get {
                return ResourceManager.GetString("String_Options_Large", resourceCulture);
            }
        }
        
        public static string String_Options_lblgeneral {
            get {
                return ResourceManager.GetString("String_Options_lblgeneral", resourceCulture);
            }
        }
        
        public static string String_Options_List {
            get {
                return ResourceManager.GetString("String_Options_List", resourceCulture);
            }
        }
        
        public static string String_Options_ProfileDisplaysettings {
            get {
                return ResourceManager.GetString("String_Options_ProfileDisplaysettings", resourceCulture);
            }
        }
        
        public static string String_Options_Sites {
            get {
                return ResourceManager.GetString("String_Options_Sites", resourceCulture);
            }
        }
        
        public static string String_Options_TargetFrameworkDescription {
            get {
                return ResourceManager.GetString("String_Options_TargetFrameworkDescription", resourceCulture);
            }
        }
        
        public static string String_Options_TargetFrameworkHeader {
            get {
                return ResourceManager.GetString("String_Options_TargetFrameworkHeader", resourceCulture);
            }
        }
        
        public static string String_Options_TargetFrameworkLabel {
            get {
                return ResourceManager.GetString("String_Options_TargetFrameworkLabel", resourceCulture);
            }
        }
        
        public static string String_Pearl_CloseName {
            get {
                return ResourceManager.GetString("String_Pearl_CloseName", resourceCulture);
            }
        }
        
        public static string String_Pearl_DeployName {
            get {
                return ResourceManager.GetString("String_Pearl_DeployName", resourceCulture);
            }
        }
        
        public static string String_Pearl_ExitName {
            get {
                return ResourceManager.GetString("String_Pearl_ExitName", resourceCulture);
            }
        }
        
        public static string String_Pearl_NewName {
            get {
                return ResourceManager.GetString("String_Pearl_NewName", resourceCulture);
            }
        }
        
        public static string String_Pearl_OpenName {
            get {
                return ResourceManager.GetString("String_Pearl_OpenName", resourceCulture);
            }
        }
        
        public static string String_Pearl_PrintName {
            get {
                return ResourceManager.GetString("String_Pearl_PrintName", resourceCulture);
            }
        }
        
        public static string String_Pearl_SaveName {
            get {
                return ResourceManager.GetString("String_Pearl_SaveName", resourceCulture);
            }
        }
        
        public static string String_Pearl_Seperator {
            get {
                return ResourceManager.GetString("String_Pearl_Seperator", resourceCulture);
            }
        }
        
        public static string String_Process_ActionsOutcome {
            get {
                return ResourceManager.GetString("String_Process_ActionsOutcome", resourceCulture);
            }
        }
        
        public static string String_Process_ActionsOutComes {
            get {
                return ResourceManager.GetString("String_Process_ActionsOutComes", resourceCulture);
            }
        }
        
        public static string String_Process_ActivatePrjErrMsg {
            get {
                return ResourceManager.GetString("String_Process_ActivatePrjErrMsg", resourceCulture);
            }
        }
        
        public static string String_Process_ActivatePrjErrMsg2 {
            get {
                return ResourceManager.GetString("String_Process_ActivatePrjErrMsg2", resourceCulture);
            }
        }
        
        public static string String_Process_Activity {
            get {
                return ResourceManager.GetString("String_Process_Activity", resourceCulture);
            }
        }
        
        public static string String_Process_AssosiationWizGUID {
            get {
                return ResourceManager.GetString("String_Process_AssosiationWizGUID", resourceCulture);
            }
        }
        
        public static string String_Process_Blank {
            get {
                return ResourceManager.GetString("String_Process_Blank", resourceCulture);
            }
        }
        
        public static string String_Process_BlankK2Process {
            get {
                return ResourceManager.GetString("String_Process_BlankK2Process", resourceCulture);
            }
        }
        
        public static string String_Process_BlankPRocess {
            get {
                return ResourceManager.GetString("String_Process_BlankPRocess", resourceCulture);
            }
        }
        
        public static string String_Process_BlankProcessDiscription {
            get {
                return ResourceManager.GetString("String_Process_BlankProcessDiscription", resourceCulture);
            }
        }
        
        public static string String_Process_DefualtProcessName {
            get {
                return ResourceManager.GetString("String_Process_DefualtProcessName", resourceCulture);
            }
        }
        
        public static string String_Process_DefualtProcessWizard {
            get {
                return ResourceManager.GetString("String_Process_DefualtProcessWizard", resourceCulture);
            }
        }
        
        public static string String_Process_Event {
            get {
                return ResourceManager.GetString("String_Process_Event", resourceCulture);
            }
        }
        
        public static string String_Process_EventsProcessDiscription {
            get {
                return ResourceManager.GetString("String_Process_EventsProcessDiscription", resourceCulture);
            }
        }
        
        public static string String_Process_EventsProcessName {
            get {
                return ResourceManager.GetString("String_Process_EventsProcessName", resourceCulture);
            }
        }
        
        public static string String_Process_EventsProcessTitel {
            get {
                return ResourceManager.GetString("String_Process_EventsProcessTitel", resourceCulture);
            }
        }
        
        public static string String_Process_EventsProcessWizardGUID {
            get {
                return ResourceManager.GetString("String_Process_EventsProcessWizardGUID", resourceCulture);
            }
        }
        
        public static string String_Process_Excalations {
            get {
                return ResourceManager.GetString("String_Process_Excalations", resourceCulture);
            }
        }
        
        public static string String_Process_Format {
            get {
                return ResourceManager.GetString("String_Process_Format", resourceCulture);
            }
        }
        
        public static string String_Process_GEtPreviewDescriptionEndNode {
            get {
                return ResourceManager.GetString("String_Process_GEtPreviewDescriptionEndNode", resourceCulture);
            }
        }
        
        public static string String_Process_GEtPreviewDescriptionStartNode {
            get {
                return ResourceManager.GetString("String_Process_GEtPreviewDescriptionStartNode", resourceCulture);
            }
        }
        
        public static string String_Process_GetPreviewtitelEndNode {
            get {
                return ResourceManager.GetString("String_Process_GetPreviewtitelEndNode", resourceCulture);
            }
        }
        
        public static string String_Process_GetPreviewTitelStartNode {
            get {
                return ResourceManager.GetString("String_Process_GetPreviewTitelStartNode", resourceCulture);
            }
        }
        
        public static string String_Process_Integration {
            get {
                return ResourceManager.GetString("String_Process_Integration", resourceCulture);
            }
        }
        
        public static string String_Process_IntSPEventsGUID {
            get {
                return ResourceManager.GetString("String_Process_IntSPEventsGUID", resourceCulture);
            }
        }
        
        public static string String_Process_IntSPWorkflowWizGUID {
            get {
                return ResourceManager.GetString("String_Process_IntSPWorkflowWizGUID", resourceCulture);
            }
        }
        
        public static string String_Process_IPForms {
            get {
                return ResourceManager.GetString("String_Process_IPForms", resourceCulture);
            }
        }
        
        public static string String_Process_IPPreviewDescription {
            get {
                return ResourceManager.GetString("String_Process_IPPreviewDescription", resourceCulture);
            }
        }
        
        public static string String_Process_IPPreviewTitel {
            get {
                return ResourceManager.GetString("String_Process_IPPreviewTitel", resourceCulture);
            }
        }
        
        public static string String_Process_IPProcessNAme {
            get {
                return ResourceManager.GetString("String_Process_IPProcessNAme", resourceCulture);
            }
        }
        
        public static string String_Process_IPProcessWizard {
            get {
                return ResourceManager.GetString("String_Process_IPProcessWizard", resourceCulture);
            }
        }
        
        public static string String_Process_K2SPSites {
            get {
                return ResourceManager.GetString("String_Process_K2SPSites", resourceCulture);
            }
        }
        
        public static string String_Process_MelneLin {
            get {
                return ResourceManager.GetString("String_Process_MelneLin", resourceCulture);
            }
        }
        
        public static string String_Process_kprx {
            get {
                return ResourceManager.GetString("String_Process_kprx", resourceCulture);
            }
        }
        
        public static string String_Process_OpenPrjItem {
            get {
                return ResourceManager.GetString("String_Process_OpenPrjItem", resourceCulture);
            }
        }
        
        public static string String_Process_ProcessEscalations {
            get {
                return ResourceManager.GetString("String_Process_ProcessEscalations", resourceCulture);
            }
        }
        
        public static string String_Process_ProcessGeneralPropWiz {
            get {
                return ResourceManager.GetString("String_Process_ProcessGeneralPropWiz", resourceCulture);
            }
        }
        
        public static string String_Process_ProcessRibbon {
            get {
                return ResourceManager.GetString("String_Process_ProcessRibbon", resourceCulture);
            }
        }
        
        public static string String_Process_ProcessRibbonFormat {
            get {
                return ResourceManager.GetString("String_Process_ProcessRibbonFormat", resourceCulture);
            }
        }
        
        public static string String_Process_Properties {
            get {
                return ResourceManager.GetString("String_Process_Properties", resourceCulture);
            }
        }
        
        public static string String_Process_PropertyWiz {
            get {
                return ResourceManager.GetString("String_Process_PropertyWiz", resourceCulture);
            }
        }
        
        public static string String_Process_Rule {
            get {
                return ResourceManager.GetString("String_Process_Rule", resourceCulture);
            }
        }
        
        public static string String_Process_SendCommandErrMsg {
            get {
                return ResourceManager.GetString("String_Process_SendCommandErrMsg", resourceCulture);
            }
        }
        
        public static string String_Process_Small {
            get {
                return ResourceManager.GetString("String_Process_Small", resourceCulture);
            }
        }
        
        public static string String_Process_SPAssosationDescritpion {
            get {
                return ResourceManager.GetString("String_Process_SPAssosationDescritpion", resourceCulture);
            }
        }
        
        public static string String_Process_SPEvents {
            get {
                return ResourceManager.GetString("String_Process_SPEvents", resourceCulture);
            }
        }
        
        public static string String_Process_SPMsgTitel {
            get {
                return ResourceManager.GetString("String_Process_SPMsgTitel", resourceCulture);
            }
        }
        
        public static string String_Process_SPProcessName {
            get {
                return ResourceManager.GetString("String_Process_SPProcessName", resourceCulture);
            }
        }
        
        public static string String_Process_SPProcessPreciewTitel {
            get {
                return ResourceManager.GetString("String_Process_SPProcessPreciewTitel", resourceCulture);
            }
        }
        
        public static string String_Process_SPProcessPreviewDiscription {
            get {
                return ResourceManager.GetString("String_Process_SPProcessPreviewDiscription", resourceCulture);
            }
        }
        
        public static string String_Process_SPProcessWizardGUID {
            get {
                return ResourceManager.GetString("String_Process_SPProcessWizardGUID", resourceCulture);
            }
        }
        
        public static string String_Process_SPWorkflow {
            get {
                return ResourceManager.GetString("String_Process_SPWorkflow", resourceCulture);
            }
        }
        
        public static string String_Process_Tasks {
            get {
                return ResourceManager.GetString("String_Process_Tasks", resourceCulture);
            }
        }
        
        public static string String_Process_Template {
            get {
                return ResourceManager.GetString("String_Process_Template", resourceCulture);
            }
        }
        
        public static string String_Process_ValidateSiteUrl {
            get {
                return ResourceManager.GetString("String_Process_ValidateSiteUrl", resourceCulture);
            }
        }
        
        public static string String_Process_WizNotFound {
            get {
                return ResourceManager.GetString("String_Process_WizNotFound", resourceCulture);
            }
        }
        
        public static string String_Process_WorkFlowHistory {
            get {
                return ResourceManager.GetString("String_Process_WorkFlowHistory", resourceCulture);
            }
        }
        
        public static string String_ProcessHelper_ContextEdit {
            get {
                return ResourceManager.GetString("String_ProcessHelper_ContextEdit", resourceCulture);
            }
        }
        
        public static string String_ProcessHelper_ContextRefresh {
            get {
                return ResourceManager.GetString("String_ProcessHelper_ContextRefresh", resourceCulture);
            }
        }
        
        public static string String_ProfileConfig_File {
            get {
                return ResourceManager.GetString("String_ProfileConfig_File", resourceCulture);
            }
        }
        
        public static string String_Program_ApplicationFailure {
            get {
                return ResourceManager.GetString("String_Program_ApplicationFailure", resourceCulture);
            }
        }
        
        public static string String_psActivityPropertiesBody {
            get {
                return ResourceManager.GetString("String_psActivityPropertiesBody", resourceCulture);
            }
        }
        
        public static string String_psActivityPropertiesHeader {
            get {
                return ResourceManager.GetString("String_psActivityPropertiesHeader", resourceCulture);
            }
        }
        
        public static string String_psActivityPropertiesName {
            get {
                return ResourceManager.GetString("String_psActivityPropertiesName", resourceCulture);
            }
        }
        
        public static string String_psActivityPropertiesShortcut {
            get {
                return ResourceManager.GetString("String_psActivityPropertiesShortcut", resourceCulture);
            }
        }
        
        public static string String_psAssociationsBody {
            get {
                return ResourceManager.GetString("String_psAssociationsBody", resourceCulture);
            }
        }
        
        public static string String_psAssociationsHeader {
            get {
                return ResourceManager.GetString("String_psAssociationsHeader", resourceCulture);
            }
        }
        
        public static string String_psAssociationsName {
            get {
                return ResourceManager.GetString("String_psAssociationsName", resourceCulture);
            }
        }
        
        public static string String_psAssosiationsShortcut {
            get {
                return ResourceManager.GetString("String_psAssosiationsShortcut", resourceCulture);
            }
        }
        
        public static string String_psDestinationBody {
            get {
                return ResourceManager.GetString("String_psDestinationBody", resourceCulture);
            }
        }
        
        public static string String_psDestinationHeader {
            get {
                return ResourceManager.GetString("String_psDestinationHeader", resourceCulture);
            }
        }
        
        public static string String_psDestinationName {
            get {
                return ResourceManager.GetString("String_psDestinationName", resourceCulture);
            }
        }
        
        public static string String_psDestinationsShortcut {
            get {
                return ResourceManager.GetString("String_psDestinationsShortcut", resourceCulture);
            }
        }
        
        public static string String_psEscalationsBody {
            get {
                return ResourceManager.GetString("String_psEscalationsBody", resourceCulture);
            }
        }
        
        public static string String_psEscalationsHeader {
            get {
                return ResourceManager.GetString("String_psEscalationsHeader", resourceCulture);
            }
        }
    }
}
