namespace Resources {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Web.Application.StronglyTypedResourceProxyBuilder", "10.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Management {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Management() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Resources.Management", global::System.Reflection.Assembly.Load("App_GlobalResources"));
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static string bcActionTaskRights {
            get {
                return ResourceManager.GetString("bcActionTaskRights", resourceCulture);
            }
        }
        
        internal static string bcErrorLogs {
            get {
                return ResourceManager.GetString("bcErrorLogs", resourceCulture);
            }
        }
        
        internal static string bcInstances {
            get {
                return ResourceManager.GetString("bcInstances", resourceCulture);
            }
        }
        
        internal static string bcMngProcInstsAll {
            get {
                return ResourceManager.GetString("bcMngProcInstsAll", resourceCulture);
            }
        }
        
        internal static string bcProcesses {
            get {
                return ResourceManager.GetString("bcProcesses", resourceCulture);
            }
        }
        
        internal static string bcProcessRights {
            get {
                return ResourceManager.GetString("bcProcessRights", resourceCulture);
            }
        }
        
        internal static string bcServerRights {
            get {
                return ResourceManager.GetString("bcServerRights", resourceCulture);
            }
        }
        
        internal static string bcStringTable {
            get {
                return ResourceManager.GetString("bcStringTable", resourceCulture);
            }
        }
        
        internal static string bcUsersGroups {
            get {
                return ResourceManager.GetString("bcUsersGroups", resourceCulture);
            }
        }
        
        internal static string bcVersions {
            get {
                return ResourceManager.GetString("bcVersions", resourceCulture);
            }
        }
        
        internal static string bcWorkflowServer {
            get {
                return ResourceManager.GetString("bcWorkflowServer", resourceCulture);
            }
        }
        
        internal static string bcWorkingHours {
            get {
                return ResourceManager.GetString("bcWorkingHours", resourceCulture);
            }
        }
        
        internal static string bcWorklists {
            get {
                return ResourceManager.GetString("bcWorklists", resourceCulture);
            }
        }
        
        internal static string btnActInstRights {
            get {
                return ResourceManager.GetString("btnActInstRights", resourceCulture);
            }
        }
        
        internal static string btnAdd {
            get {
                return ResourceManager.GetString("btnAdd", resourceCulture);
            }
        }
        
        internal static string btnAddDate {
            get {
                return ResourceManager.GetString("btnAddDate", resourceCulture);
            }
        }
        
        internal static string btnAdditionalSettings {
            get {
                return ResourceManager.GetString("btnAdditionalSettings", resourceCulture);
            }
        }
        
        internal static string btnAddRoleItem {
            get {
                return ResourceManager.GetString("btnAddRoleItem", resourceCulture);
            }
        }
        
        internal static string btnAddToAD {
            get {
                return ResourceManager.GetString("btnAddToAD", resourceCulture);
            }
        }
        
        internal static string btnArchive {
            get {
                return ResourceManager.GetString("btnArchive", resourceCulture);
            }
        }
        
        internal static string btnBack {
            get {
                return ResourceManager.GetString("btnBack", resourceCulture);
            }
        }
        
        internal static string btnCancel {
            get {
                return ResourceManager.GetString("btnCancel", resourceCulture);
            }
        }
        
        internal static string btnClearAll {
            get {
                return ResourceManager.GetString("btnClearAll", resourceCulture);
            }
        }
        
        internal static string btnClose {
            get {
                return ResourceManager.GetString("btnClose", resourceCulture);
            }
        }
        
        internal static string btnConfigureSettings {
            get {
                return ResourceManager.GetString("btnConfigureSettings", resourceCulture);
            }
        }
        
        internal static string btnDefault {
            get {
                return ResourceManager.GetString("btnDefault", resourceCulture);
            }
        }
        
        internal static string btnDelete {
            get {
                return ResourceManager.GetString("btnDelete", resourceCulture);
            }
        }
        
        internal static string btnDeleteProcess {
            get {
                return ResourceManager.GetString("btnDeleteProcess", resourceCulture);
            }
        }
        
        internal static string btnDeleteProcessSet {
            get {
                return ResourceManager.GetString("btnDeleteProcessSet", resourceCulture);
            }
        }
        
        internal static string btnDeleteRole {
            get {
                return ResourceManager.GetString("btnDeleteRole", resourceCulture);
            }
        }
        
        internal static string btnEdit {
            get {
                return ResourceManager.GetString("btnEdit", resourceCulture);
            }
        }
        
        internal static string btnEditConfig {
            get {
                return ResourceManager.GetString("btnEditConfig", resourceCulture);
            }
        }
        
        internal static string btnFilterName {
            get {
                return ResourceManager.GetString("btnFilterName", resourceCulture);
            }
        }
        
        internal static string btnFind {
            get {
                return ResourceManager.GetString("btnFind", resourceCulture);
            }
        }
        
        internal static string btnGoto {
            get {
                return ResourceManager.GetString("btnGoto", resourceCulture);
            }
        }
        
        internal static string btnManage {
            get {
                return ResourceManager.GetString("btnManage", resourceCulture);
            }
        }
        
        internal static string btnNext {
            get {
                return ResourceManager.GetString("btnNext", resourceCulture);
            }
        }
        
        internal static string btnNo {
            get {
                return ResourceManager.GetString("btnNo", resourceCulture);
            }
        }
        
        internal static string btnOK {
            get {
                return ResourceManager.GetString("btnOK", resourceCulture);
            }
        }
        
        internal static string btnRedirect {
            get {
                return ResourceManager.GetString("btnRedirect", resourceCulture);
            }
        }
        
        internal static string btnRefresh {
            get {
                return ResourceManager.GetString("btnRefresh", resourceCulture);
            }
        }
        
        internal static string btnRelease {
            get {
                return ResourceManager.GetString("btnRelease", resourceCulture);
            }
        }
        
        internal static string btnRemove {
            get {
                return ResourceManager.GetString("btnRemove", resourceCulture);
            }
        }
        
        internal static string btnRemoveAll {
            get {
                return ResourceManager.GetString("btnRemoveAll", resourceCulture);
            }
        }
        
        internal static string btnRemoveDate {
            get {
                return ResourceManager.GetString("btnRemoveDate", resourceCulture);
            }
        }
        
        internal static string btnRemoveRoleItem {
            get {
                return ResourceManager.GetString("btnRemoveRoleItem", resourceCulture);
            }
        }
        
        internal static string btnReset {
            get {
                return ResourceManager.GetString("btnReset", resourceCulture);
            }
        }
        
        internal static string btnRestore {
            get {
                return ResourceManager.GetString("btnRestore", resourceCulture);
            }
        }
        
        internal static string btnRetrieve {
            get {
                return ResourceManager.GetString("btnRetrieve", resourceCulture);
            }
        }
        
        internal static string btnRetry {
            get {
                return ResourceManager.GetString("btnRetry", resourceCulture);
            }
        }
        
        internal static string btnSave {
            get {
                return ResourceManager.GetString("btnSave", resourceCulture);
            }
        }
        
        internal static string btnSearch {
            get {
                return ResourceManager.GetString("btnSearch", resourceCulture);
            }
        }
        
        internal static string btnSecurity {
            get {
                return ResourceManager.GetString("btnSecurity", resourceCulture);
            }
        }
        
        internal static string btnSelect {
            get {
                return ResourceManager.GetString("btnSelect", resourceCulture);
            }
        }
        
        internal static string btnSelectAll {
            get {
                return ResourceManager.GetString("btnSelectAll", resourceCulture);
            }
        }
        
        internal static string btnSelectDB {
            get {
                return ResourceManager.GetString("btnSelectDB", resourceCulture);
            }
        }
        
        internal static string btnShowDependencies {
            get {
                return ResourceManager.GetString("btnShowDependencies", resourceCulture);
            }
        }
        
        internal static string btnStart {
            get {
                return ResourceManager.GetString("btnStart", resourceCulture);
            }
        }
        
        internal static string btnStartAsync {
            get {
                return ResourceManager.GetString("btnStartAsync", resourceCulture);
            }
        }
        
        internal static string btnStartNew {
            get {
                return ResourceManager.GetString("btnStartNew", resourceCulture);
            }
        }
        
        internal static string btnStop {
            get {
                return ResourceManager.GetString("btnStop", resourceCulture);
            }
        }
        
        internal static string btnTest {
            get {
                return ResourceManager.GetString("btnTest", resourceCulture);
            }
        }
        
        internal static string btnViewDetails {
            get {
                return ResourceManager.GetString("btnViewDetails", resourceCulture);
            }
        }
        
        internal static string btnYes {
            get {
                return ResourceManager.GetString("btnYes", resourceCulture);
            }
        }
        
        internal static string cbo_Contains {
            get {
                return ResourceManager.GetString("cbo_Contains", resourceCulture);
            }
        }
        
        internal static string cbo_Email {
            get {
                return ResourceManager.GetString("cbo_Email", resourceCulture);
            }
        }
        
        internal static string cbo_EndsWith {
            get {
                return ResourceManager.GetString("cbo_EndsWith", resourceCulture);
            }
        }
        
        internal static string cbo_EqualTo {
            get {
                return ResourceManager.GetString("cbo_EqualTo", resourceCulture);
            }
        }
        
        internal static string cbo_GroupName {
            get {
                return ResourceManager.GetString("cbo_GroupName", resourceCulture);
            }
        }
        
        internal static string cbo_RoleName {
            get {
                return ResourceManager.GetString("cbo_RoleName", resourceCulture);
            }
        }
        
        internal static string cbo_StartsWith {
            get {
                return ResourceManager.GetString("cbo_StartsWith", resourceCulture);
            }
        }
        
        internal static string cbo_UserName {
            get {
                return ResourceManager.GetString("cbo_UserName", resourceCulture);
            }
        }
        
        internal static string config_ProductDetails {
            get {
                return ResourceManager.GetString("config_ProductDetails", resourceCulture);
            }
        }
        
        internal static string config_ProductVersion {
            get {
                return ResourceManager.GetString("config_ProductVersion", resourceCulture);
            }
        }
        
        internal static string config_ServerDetails {
            get {
                return ResourceManager.GetString("config_ServerDetails", resourceCulture);
            }
        }
        
        internal static string cx_Refresh {
            get {
                return ResourceManager.GetString("cx_Refresh", resourceCulture);
            }
        }
        
        internal static string ddExclude {
            get {
                return ResourceManager.GetString("ddExclude", resourceCulture);
            }
        }
        
        internal static string ddInclude {
            get {
                return ResourceManager.GetString("ddInclude", resourceCulture);
            }
        }
        
        internal static string ErrorLog_Date {
            get {
                return ResourceManager.GetString("ErrorLog_Date", resourceCulture);
            }
        }
        
        internal static string ErrorLog_Description {
            get {
                return ResourceManager.GetString("ErrorLog_Description", resourceCulture);
            }
        }
        
        internal static string ErrorLog_errLogId {
            get {
                return ResourceManager.GetString("ErrorLog_errLogId", resourceCulture);
            }
        }
        
        internal static string ErrorLog_folio {
            get {
                return ResourceManager.GetString("ErrorLog_folio", resourceCulture);
            }
        }
        
        internal static string ErrorLog_Process {
            get {
                return ResourceManager.GetString("ErrorLog_Process", resourceCulture);
            }
        }
        
        internal static string ErrorLog_procinstid {
            get {
                return ResourceManager.GetString("ErrorLog_procinstid", resourceCulture);
            }
        }
        
        internal static string ErrorLog_Source {
            get {
                return ResourceManager.GetString("ErrorLog_Source", resourceCulture);
            }
        }
        
        internal static string ErrorLog_StartDate {
            get {
                return ResourceManager.GetString("ErrorLog_StartDate", resourceCulture);
            }
        }
        
        internal static string ErrorOOOIncorrectDateOnSave {
            get {
                return ResourceManager.GetString("ErrorOOOIncorrectDateOnSave", resourceCulture);
            }
        }
        
        internal static string ErrorOOONoDestinationUsersOnSave {
            get {
                return ResourceManager.GetString("ErrorOOONoDestinationUsersOnSave", resourceCulture);
            }
        }
        
        internal static string ErrorOOOOnSave {
            get {
                return ResourceManager.GetString("ErrorOOOOnSave", resourceCulture);
            }
        }
        
        internal static string Error_ArchivingIsDisabled {
            get {
                return ResourceManager.GetString("Error_ArchivingIsDisabled", resourceCulture);
            }
        }
        
        internal static string Error_UserNotAdmin {
            get {
                return ResourceManager.GetString("Error_UserNotAdmin", resourceCulture);
            }
        }
        
        internal static string exError {
            get {
                return ResourceManager.GetString("exError", resourceCulture);
            }
        }
        
        internal static string exHdrDelete {
            get {
                return ResourceManager.GetString("exHdrDelete", resourceCulture);
            }
        }
        
        internal static string exHelp {
            get {
                return ResourceManager.GetString("exHelp", resourceCulture);
            }
        }
        
        internal static string exInfo {
            get {
                return ResourceManager.GetString("exInfo", resourceCulture);
            }
        }
        
        internal static string exWarning {
            get {
                return ResourceManager.GetString("exWarning", resourceCulture);
            }
        }
        
        internal static string ex_AdminCompare {
            get {
                return ResourceManager.GetString("ex_AdminCompare", resourceCulture);
            }
        }
        
        internal static string ex_AdminRights {
            get {
                return ResourceManager.GetString("ex_AdminRights", resourceCulture);
            }
        }
        
        internal static string ex_ColumnNotFound {
            get {
                return ResourceManager.GetString("ex_ColumnNotFound", resourceCulture);
            }
        }
        
        internal static string ex_ConfirmUnLimit {
            get {
                return ResourceManager.GetString("ex_ConfirmUnLimit", resourceCulture);
            }
        }
        
        internal static string ex_Delete {
            get {
                return ResourceManager.GetString("ex_Delete", resourceCulture);
            }
        }
        
        internal static string ex_DomainAccessible {
            get {
                return ResourceManager.GetString("ex_DomainAccessible", resourceCulture);
            }
        }
        
        internal static string ex_DomainUnreachable {
            get {
                return ResourceManager.GetString("ex_DomainUnreachable", resourceCulture);
            }
        }
        
        internal static string ex_DupDates {
            get {
                return ResourceManager.GetString("ex_DupDates", resourceCulture);
            }
        }
        
        internal static string ex_DuplicateLdap {
            get {
                return ResourceManager.GetString("ex_DuplicateLdap", resourceCulture);
            }
        }
        
        internal static string ex_DuplicateNetBios {
            get {
                return ResourceManager.GetString("ex_DuplicateNetBios", resourceCulture);
            }
        }
        
        internal static string ex_DuplicateNetBiosAndLDAP {
            get {
                return ResourceManager.GetString("ex_DuplicateNetBiosAndLDAP", resourceCulture);
            }
        }
        
        internal static string ex_EndTimeBeforeStartTime {
            get {
                return ResourceManager.GetString("ex_EndTimeBeforeStartTime", resourceCulture);
            }
        }
        
        internal static string ex_erroDuplicateEnvironmentField {
            get {
                return ResourceManager.GetString("ex_erroDuplicateEnvironmentField", resourceCulture);
            }
        }
        
        internal static string ex_erroDuplicateEnvironmentInstance {
            get {
                return ResourceManager.GetString("ex_erroDuplicateEnvironmentInstance", resourceCulture);
            }
        }
        
        internal static string ex_erroDuplicateEnvironmentTemplate {
            get {
                return ResourceManager.GetString("ex_erroDuplicateEnvironmentTemplate", resourceCulture);
            }
        }
        
        internal static string ex_erroDuplicateFieldType {
            get {
                return ResourceManager.GetString("ex_erroDuplicateFieldType", resourceCulture);
            }
        }
        
        internal static string ex_erroDuplicatePluginType {
            get {
                return ResourceManager.GetString("ex_erroDuplicatePluginType", resourceCulture);
            }
        }
        
        internal static string ex_erroDuplicateTemplateEnvironmentField {
            get {
                return ResourceManager.GetString("ex_erroDuplicateTemplateEnvironmentField", resourceCulture);
            }
        }
        
        internal static string ex_Error {
            get {
                return ResourceManager.GetString("ex_Error", resourceCulture);
            }
        }
        
        internal static string ex_ExDates {
            get {
                return ResourceManager.GetString("ex_ExDates", resourceCulture);
            }
        }
        
        internal static string ex_Information {
            get {
                return ResourceManager.GetString("ex_Information", resourceCulture);
            }
        }
        
        internal static string ex_InvalidAdCache {
            get {
                return ResourceManager.GetString("ex_InvalidAdCache", resourceCulture);
            }
        }
        
        internal static string ex_InvFromDate {
            get {
                return ResourceManager.GetString("ex_InvFromDate", resourceCulture);
            }
        }
        
        internal static string ex_InvRole {
            get {
                return ResourceManager.GetString("ex_InvRole", resourceCulture);
            }
        }
        
        internal static string ex_InvToDate {
            get {
                return ResourceManager.GetString("ex_InvToDate", resourceCulture);
            }
        }
        
        internal static string ex_NoArchiveDB {
            get {
                return ResourceManager.GetString("ex_NoArchiveDB", resourceCulture);
            }
        }
        
        internal static string ex_NoDataLevelMapping {
            get {
                return ResourceManager.GetString("ex_NoDataLevelMapping", resourceCulture);
            }
        }
        
        internal static string ex_NoListMethods {
            get {
                return ResourceManager.GetString("ex_NoListMethods", resourceCulture);
            }
        }
        
        internal static string ex_NoLogDB {
            get {
                return ResourceManager.GetString("ex_NoLogDB", resourceCulture);
            }
        }
        
        internal static string ex_NoMeth {
            get {
                return ResourceManager.GetString("ex_NoMeth", resourceCulture);
            }
        }
        
        internal static string ex_NoProp {
            get {
                return ResourceManager.GetString("ex_NoProp", resourceCulture);
            }
        }
        
        internal static string ex_NoSO {
            get {
                return ResourceManager.GetString("ex_NoSO", resourceCulture);
            }
        }
        
        internal static string ex_NoSQLServer {
            get {
                return ResourceManager.GetString("ex_NoSQLServer", resourceCulture);
            }
        }
        
        internal static string ex_NoStringTableEntries {
            get {
                return ResourceManager.GetString("ex_NoStringTableEntries", resourceCulture);
            }
        }
        
        internal static string ex_NoWorkingHours {
            get {
                return ResourceManager.GetString("ex_NoWorkingHours", resourceCulture);
            }
        }
        
        internal static string ex_RequiredAdCache {
            get {
                return ResourceManager.GetString("ex_RequiredAdCache", resourceCulture);
            }
        }
        
        internal static string ex_RequiredLdap {
            get {
                return ResourceManager.GetString("ex_RequiredLdap", resourceCulture);
            }
        }
        
        internal static string ex_RequiredNetBios {
            get {
                return ResourceManager.GetString("ex_RequiredNetBios", resourceCulture);
            }
        }
        
        internal static string ex_ReqValuesAddSO {
            get {
                return ResourceManager.GetString("ex_ReqValuesAddSO", resourceCulture);
            }
        }
        
        internal static string ex_RoleDependancies {
            get {
                return ResourceManager.GetString("ex_RoleDependancies", resourceCulture);
            }
        }
        
        internal static string ex_SelectItem {
            get {
                return ResourceManager.GetString("ex_SelectItem", resourceCulture);
            }
        }
        
        internal static string ex_SelectUsrsAdd {
            get {
                return ResourceManager.GetString("ex_SelectUsrsAdd", resourceCulture);
            }
        }
        
        internal static string ex_ServiceInstanceNotUpdated {
            get {
                return ResourceManager.GetString("ex_ServiceInstanceNotUpdated", resourceCulture);
            }
        }
        
        internal static string ex_SpecDates {
            get {
                return ResourceManager.GetString("ex_SpecDates", resourceCulture);
            }
        }
        
        internal static string ex_UnableToConnect {
            get {
                return ResourceManager.GetString("ex_UnableToConnect", resourceCulture);
            }
        }
        
        internal static string ex_ZoneName {
            get {
                return ResourceManager.GetString("ex_ZoneName", resourceCulture);
            }
        }
        
        internal static string Filter_Empty_Items {
            get {
                return ResourceManager.GetString("Filter_Empty_Items", resourceCulture);
            }
        }
        
        internal static string Filter_No_Items {
            get {
                return ResourceManager.GetString("Filter_No_Items", resourceCulture);
            }
        }
        
        internal static string Filter_RefineSelectedFilter {
            get {
                return ResourceManager.GetString("Filter_RefineSelectedFilter", resourceCulture);
            }
        }
        
        internal static string fw2 {
            get {
                return ResourceManager.GetString("fw2", resourceCulture);
            }
        }
        
        internal static string hdrActionName {
            get {
                return ResourceManager.GetString("hdrActionName", resourceCulture);
            }
        }
        
        internal static string hdrActivity {
            get {
                return ResourceManager.GetString("hdrActivity", resourceCulture);
            }
        }
        
        internal static string hdrActivityName {
            get {
                return ResourceManager.GetString("hdrActivityName", resourceCulture);
            }
        }
        
        internal static string hdrAddDomain {
            get {
                return ResourceManager.GetString("hdrAddDomain", resourceCulture);
            }
        }
        
        internal static string hdrAddedByDefault {
            get {
                return ResourceManager.GetString("hdrAddedByDefault", resourceCulture);
            }
        }
        
        internal static string hdrAddEnvironment {
            get {
                return ResourceManager.GetString("hdrAddEnvironment", resourceCulture);
            }
        }
        
        internal static string hdrAddField {
            get {
                return ResourceManager.GetString("hdrAddField", resourceCulture);
            }
        }
        
        internal static string hdrAddFieldType {
            get {
                return ResourceManager.GetString("hdrAddFieldType", resourceCulture);
            }
        }
        
        internal static string hdrAddGroupProvider {
            get {
                return ResourceManager.GetString("hdrAddGroupProvider", resourceCulture);
            }
        }
        
        internal static string hdrAddPluginType {
            get {
                return ResourceManager.GetString("hdrAddPluginType", resourceCulture);
            }
        }
        
        internal static string hdrAddTemplate {
            get {
                return ResourceManager.GetString("hdrAddTemplate", resourceCulture);
            }
        }
        
        internal static string hdrAdmin {
            get {
                return ResourceManager.GetString("hdrAdmin", resourceCulture);
            }
        }
        
        internal static string hdrArchiveDB {
            get {
                return ResourceManager.GetString("hdrArchiveDB", resourceCulture);
            }
        }
        
        internal static string hdrAssociatedSO {
            get {
                return ResourceManager.GetString("hdrAssociatedSO", resourceCulture);
            }
        }
        
        internal static string hdrCanImpersonate {
            get {
                return ResourceManager.GetString("hdrCanImpersonate", resourceCulture);
            }
        }
        
        internal static string hdrDate {
            get {
                return ResourceManager.GetString("hdrDate", resourceCulture);
            }
        }
        
        internal static string hdrDefault {
            get {
                return ResourceManager.GetString("hdrDefault", resourceCulture);
            }
        }
        
        internal static string hdrDenied {
            get {
                return ResourceManager.GetString("hdrDenied", resourceCulture);
            }
        }
        
        internal static string hdrDescription {
            get {
                return ResourceManager.GetString("hdrDescription", resourceCulture);
            }
        }
        
        internal static string hdrDestination {
            get {
                return ResourceManager.GetString("hdrDestination", resourceCulture);
            }
        }
        
        internal static string hdrDisplayName {
            get {
                return ResourceManager.GetString("hdrDisplayName", resourceCulture);
            }
        }
        
        internal static string hdrDomain {
            get {
                return ResourceManager.GetString("hdrDomain", resourceCulture);
            }
        }
        
        internal static string hdrDomains {
            get {
                return ResourceManager.GetString("hdrDomains", resourceCulture);
            }
        }
        
        internal static string hdrDynamic {
            get {
                return ResourceManager.GetString("hdrDynamic", resourceCulture);
            }
        }
        
        internal static string hdrEditDomain {
            get {
                return ResourceManager.GetString("hdrEditDomain", resourceCulture);
            }
        }
        
        internal static string hdrEditEnvironment {
            get {
                return ResourceManager.GetString("hdrEditEnvironment", resourceCulture);
            }
        }
        
        internal static string hdrEditField {
            get {
                return ResourceManager.GetString("hdrEditField", resourceCulture);
            }
        }
        
        internal static string hdrEditFieldType {
            get {
                return ResourceManager.GetString("hdrEditFieldType", resourceCulture);
            }
        }
        
        internal static string hdrEditGroupProvider {
            get {
                return ResourceManager.GetString("hdrEditGroupProvider", resourceCulture);
            }
        }
        
        internal static string hdrEditPluginType {
            get {
                return ResourceManager.GetString("hdrEditPluginType", resourceCulture);
            }
        }
        
        internal static string hdrEditRunAsCredentials {
            get {
                return ResourceManager.GetString("hdrEditRunAsCredentials", resourceCulture);
            }
        }
        
        internal static string hdrEditTemplate {
            get {
                return ResourceManager.GetString("hdrEditTemplate", resourceCulture);
            }
        }
        
        internal static string hdrEnvironmentLibrary {
            get {
                return ResourceManager.GetString("hdrEnvironmentLibrary", resourceCulture);
            }
        }
        
        internal static string hdrEnvironmentManagement {
            get {
                return ResourceManager.GetString("hdrEnvironmentManagement", resourceCulture);
            }
        }
        
        internal static string hdrErrorTitle {
            get {
                return ResourceManager.GetString("hdrErrorTitle", resourceCulture);
            }
        }
        
        internal static string hdrEvent {
            get {
                return ResourceManager.GetString("hdrEvent", resourceCulture);
            }
        }
        
        internal static string hdrExecute {
            get {
                return ResourceManager.GetString("hdrExecute", resourceCulture);
            }
        }
        
        internal static string hdrExpiryDate {
            get {
                return ResourceManager.GetString("hdrExpiryDate", resourceCulture);
            }
        }
        
        internal static string hdrExport {
            get {
                return ResourceManager.GetString("hdrExport", resourceCulture);
            }
        }
        
        internal static string hdrExportUser {
            get {
                return ResourceManager.GetString("hdrExportUser", resourceCulture);
            }
        }
        
        internal static string hdrFieldManagement {
            get {
                return ResourceManager.GetString("hdrFieldManagement", resourceCulture);
            }
        }
        
        internal static string hdrFieldTypeManagement {
            get {
                return ResourceManager.GetString("hdrFieldTypeManagement", resourceCulture);
            }
        }
        
        internal static string hdrFolio {
            get {
                return ResourceManager.GetString("hdrFolio", resourceCulture);
            }
        }
        
        internal static string hdrFriendlyName {
            get {
                return ResourceManager.GetString("hdrFriendlyName", resourceCulture);
            }
        }
        
        internal static string hdrFromDate {
            get {
                return ResourceManager.GetString("hdrFromDate", resourceCulture);
            }
        }
        
        internal static string hdrGroupProviders {
            get {
                return ResourceManager.GetString("hdrGroupProviders", resourceCulture);
            }
        }
        
        internal static string hdrGuid {
            get {
                return ResourceManager.GetString("hdrGuid", resourceCulture);
            }
        }
        
        internal static string hdrID {
            get {
                return ResourceManager.GetString("hdrID", resourceCulture);
            }
        }
        
        internal static string hdrInformation {
            get {
                return ResourceManager.GetString("hdrInformation", resourceCulture);
            }
        }
        
        internal static string hdrInterval {
            get {
                return ResourceManager.GetString("hdrInterval", resourceCulture);
            }
        }
        
        internal static string hdrK2 {
            get {
                return ResourceManager.GetString("hdrK2", resourceCulture);
            }
        }
        
        internal static string hdrLabel {
            get {
                return ResourceManager.GetString("hdrLabel", resourceCulture);
            }
        }
        
        internal static string hdrLicenseKey {
            get {
                return ResourceManager.GetString("hdrLicenseKey", resourceCulture);
            }
        }
        
        internal static string hdrLogDB {
            get {
                return ResourceManager.GetString("hdrLogDB", resourceCulture);
            }
        }
        
        internal static string hdrMap {
            get {
                return ResourceManager.GetString("hdrMap", resourceCulture);
            }
        }
        
        internal static string hdrMode {
            get {
                return ResourceManager.GetString("hdrMode", resourceCulture);
            }
        }
        
        internal static string hdrName {
            get {
                return ResourceManager.GetString("hdrName", resourceCulture);
            }
        }
        
        internal static string hdrOriginator {
            get {
                return ResourceManager.GetString("hdrOriginator", resourceCulture);
            }
        }
        
        internal static string hdrOutOfOffice {
            get {
                return ResourceManager.GetString("hdrOutOfOffice", resourceCulture);
            }
        }
        
        internal static string hdrPermissions {
            get {
                return ResourceManager.GetString("hdrPermissions", resourceCulture);
            }
        }
        
        internal static string hdrPlugin {
            get {
                return ResourceManager.GetString("hdrPlugin", resourceCulture);
            }
        }
        
        internal static string hdrPluginManagement {
            get {
                return ResourceManager.GetString("hdrPluginManagement", resourceCulture);
            }
        }
        
        internal static string hdrProcess {
            get {
                return ResourceManager.GetString("hdrProcess", resourceCulture);
            }
        }
        
        internal static string hdrProcessName {
            get {
                return ResourceManager.GetString("hdrProcessName", resourceCulture);
            }
        }
        
        internal static string hdrProcessors {
            get {
                return ResourceManager.GetString("hdrProcessors", resourceCulture);
            }
        }
        
        internal static string hdrProcFullName {
            get {
                return ResourceManager.GetString("hdrProcFullName", resourceCulture);
            }
        }
        
        internal static string hdrProduct {
            get {
                return ResourceManager.GetString("hdrProduct", resourceCulture);
            }
        }
        
        internal static string hdrReplaceWith {
            get {
                return ResourceManager.GetString("hdrReplaceWith", resourceCulture);
            }
        }
        
        internal static string hdrRunAs {
            get {
                return ResourceManager.GetString("hdrRunAs", resourceCulture);
            }
        }
        
        internal static string hdrSelected {
            get {
                return ResourceManager.GetString("hdrSelected", resourceCulture);
            }
        }
        
        internal static string hdrServerEvent {
            get {
                return ResourceManager.GetString("hdrServerEvent", resourceCulture);
            }
        }
        
        internal static string hdrSite {
            get {
                return ResourceManager.GetString("hdrSite", resourceCulture);
            }
        }
        
        internal static string hdrSource {
            get {
                return ResourceManager.GetString("hdrSource", resourceCulture);
            }
        }
        
        internal static string hdrStart {
            get {
                return ResourceManager.GetString("hdrStart", resourceCulture);
            }
        }
        
        internal static string hdrStartDate {
            get {
                return ResourceManager.GetString("hdrStartDate", resourceCulture);
            }
        }
        
        internal static string hdrStatus {
            get {
                return ResourceManager.GetString("hdrStatus", resourceCulture);
            }
        }
        
        internal static string hdrSystemKey {
            get {
                return ResourceManager.GetString("hdrSystemKey", resourceCulture);
            }
        }
        
        internal static string hdrTemplateManagement {
            get {
                return ResourceManager.GetString("hdrTemplateManagement", resourceCulture);
            }
        }
        
        internal static string hdrToDate {
            get {
                return ResourceManager.GetString("hdrToDate", resourceCulture);
            }
        }
        
        internal static string hdrType {
            get {
                return ResourceManager.GetString("hdrType", resourceCulture);
            }
        }
        
        internal static string hdrUniqueID {
            get {
                return ResourceManager.GetString("hdrUniqueID", resourceCulture);
            }
        }
        
        internal static string hdrUser {
            get {
                return ResourceManager.GetString("hdrUser", resourceCulture);
            }
        }
        
        internal static string hdrUserGroup {
            get {
                return ResourceManager.GetString("hdrUserGroup", resourceCulture);
            }
        }
        
        internal static string hdrUserManagers {
            get {
                return ResourceManager.GetString("hdrUserManagers", resourceCulture);
            }
        }
        
        internal static string hdrUserManagerSettings {
            get {
                return ResourceManager.GetString("hdrUserManagerSettings", resourceCulture);
            }
        }
        
        internal static string hdrUserName {
            get {
                return ResourceManager.GetString("hdrUserName", resourceCulture);
            }
        }
        
        internal static string hdrUsers {
            get {
                return ResourceManager.GetString("hdrUsers", resourceCulture);
            }
        }
        
        internal static string hdrValue {
            get {
                return ResourceManager.GetString("hdrValue", resourceCulture);
            }
        }
        
        internal static string hdrVersion {
            get {
                return ResourceManager.GetString("hdrVersion", resourceCulture);
            }
        }
        
        internal static string hdrView {
            get {
                return ResourceManager.GetString("hdrView", resourceCulture);
            }
        }
        
        internal static string hdrViewPart {
            get {
                return ResourceManager.GetString("hdrViewPart", resourceCulture);
            }
        }
        
        internal static string hdrWarning {
            get {
                return ResourceManager.GetString("hdrWarning", resourceCulture);
            }
        }
        
        internal static string hdrZone {
            get {
                return ResourceManager.GetString("hdrZone", resourceCulture);
            }
        }
        
        internal static string hdr_Activities {
            get {
                return ResourceManager.GetString("hdr_Activities", resourceCulture);
            }
        }
        
        internal static string hdr_AddLicense {
            get {
                return ResourceManager.GetString("hdr_AddLicense", resourceCulture);
            }
        }
        
        internal static string hdr_AddRole {
            get {
                return ResourceManager.GetString("hdr_AddRole", resourceCulture);
            }
        }
        
        internal static string hdr_AssignRights {
            get {
                return ResourceManager.GetString("hdr_AssignRights", resourceCulture);
            }
        }
        
        internal static string hdr_Confirmaiton {
            get {
                return ResourceManager.GetString("hdr_Confirmaiton", resourceCulture);
            }
        }
        
        internal static string hdr_DeleteLicense {
            get {
                return ResourceManager.GetString("hdr_DeleteLicense", resourceCulture);
            }
        }
        
        internal static string hdr_DLMapSettings {
            get {
                return ResourceManager.GetString("hdr_DLMapSettings", resourceCulture);
            }
        }
        
        internal static string hdr_Goto {
            get {
                return ResourceManager.GetString("hdr_Goto", resourceCulture);
            }
        }
        
        internal static string hdr_GotoSuccess {
            get {
                return ResourceManager.GetString("hdr_GotoSuccess", resourceCulture);
            }
        }
        
        internal static string hdr_Information {
            get {
                return ResourceManager.GetString("hdr_Information", resourceCulture);
            }
        }
        
        internal static string hdr_InstanceRights {
            get {
                return ResourceManager.GetString("hdr_InstanceRights", resourceCulture);
            }
        }
        
        internal static string hdr_LdapPath {
            get {
                return ResourceManager.GetString("hdr_LdapPath", resourceCulture);
            }
        }
        
        internal static string hdr_License {
            get {
                return ResourceManager.GetString("hdr_License", resourceCulture);
            }
        }
        
        internal static string hdr_LicensedUsers {
            get {
                return ResourceManager.GetString("hdr_LicensedUsers", resourceCulture);
            }
        }
        
        internal static string hdr_LicenseEdit {
            get {
                return ResourceManager.GetString("hdr_LicenseEdit", resourceCulture);
            }
        }
        
        internal static string hdr_LicenseError {
            get {
                return ResourceManager.GetString("hdr_LicenseError", resourceCulture);
            }
        }
        
        internal static string hdr_LicenseManagment {
            get {
                return ResourceManager.GetString("hdr_LicenseManagment", resourceCulture);
            }
        }
        
        internal static string hdr_LicenseRemove {
            get {
                return ResourceManager.GetString("hdr_LicenseRemove", resourceCulture);
            }
        }
        
        internal static string hdr_LicenseReset {
            get {
                return ResourceManager.GetString("hdr_LicenseReset", resourceCulture);
            }
        }
        
        internal static string hdr_Management {
            get {
                return ResourceManager.GetString("hdr_Management", resourceCulture);
            }
        }
        
        internal static string hdr_MapDLAccess {
            get {
                return ResourceManager.GetString("hdr_MapDLAccess", resourceCulture);
            }
        }
        
        internal static string hdr_NetBiosName {
            get {
                return ResourceManager.GetString("hdr_NetBiosName", resourceCulture);
            }
        }
        
        internal static string hdr_RolesAdd {
            get {
                return ResourceManager.GetString("hdr_RolesAdd", resourceCulture);
            }
        }
        
        internal static string hdr_SelectRedirUser {
            get {
                return ResourceManager.GetString("hdr_SelectRedirUser", resourceCulture);
            }
        }
        
        internal static string hdr_SQLServer {
            get {
                return ResourceManager.GetString("hdr_SQLServer", resourceCulture);
            }
        }
        
        internal static string hdr_ViewPermsFor {
            get {
                return ResourceManager.GetString("hdr_ViewPermsFor", resourceCulture);
            }
        }
        
        internal static string hlDeleteSave {
            get {
                return ResourceManager.GetString("hlDeleteSave", resourceCulture);
            }
        }
        
        internal static string JSOOONoSettingsChanged {
            get {
                return ResourceManager.GetString("JSOOONoSettingsChanged", resourceCulture);
            }
        }
        
        internal static string js_DomainADConnectionString {
            get {
                return ResourceManager.GetString("js_DomainADConnectionString", resourceCulture);
            }
        }
        
        internal static string lbl0000 {
            get {
                return ResourceManager.GetString("lbl0000", resourceCulture);
            }
        }
        
        internal static string lbl0100 {
            get {
                return ResourceManager.GetString("lbl0100", resourceCulture);
            }
        }
        
        internal static string lbl0200 {
            get {
                return ResourceManager.GetString("lbl0200", resourceCulture);
            }
        }
        
        internal static string lbl0300 {
            get {
                return ResourceManager.GetString("lbl0300", resourceCulture);
            }
        }
        
        internal static string lbl0400 {
            get {
                return ResourceManager.GetString("lbl0400", resourceCulture);
            }
        }
        
        internal static string lbl0500 {
            get {
                return ResourceManager.GetString("lbl0500", resourceCulture);
            }
        }
        
        internal static string lbl0600 {
            get {
                return ResourceManager.GetString("lbl0600", resourceCulture);
            }
        }
        
        internal static string lbl0700 {
            get {
                return ResourceManager.GetString("lbl0700", resourceCulture);
            }
        }
        
        internal static string lbl0800 {
            get {
                return ResourceManager.GetString("lbl0800", resourceCulture);
            }
        }
        
        internal static string lbl0900 {
            get {
                return ResourceManager.GetString("lbl0900", resourceCulture);
            }
        }
        
        internal static string lbl1000 {
            get {
                return ResourceManager.GetString("lbl1000", resourceCulture);
            }
        }
        
        internal static string lbl1100 {
            get {
                return ResourceManager.GetString("lbl1100", resourceCulture);
            }
        }
        
        internal static string lbl1200 {
            get {
                return ResourceManager.GetString("lbl1200", resourceCulture);
            }
        }
        
        internal static string lbl1300 {
            get {
                return ResourceManager.GetString("lbl1300", resourceCulture);
            }
        }
        
        internal static string lbl1400 {
            get {
                return ResourceManager.GetString("lbl1400", resourceCulture);
            }
        }
        
        internal static string lbl1500 {
            get {
                return ResourceManager.GetString("lbl1500", resourceCulture);
            }
        }
        
        internal static string lbl1600 {
            get {
                return ResourceManager.GetString("lbl1600", resourceCulture);
            }
        }
        
        internal static string lbl1700 {
            get {
                return ResourceManager.GetString("lbl1700", resourceCulture);
            }
        }
        
        internal static string lbl1800 {
            get {
                return ResourceManager.GetString("lbl1800", resourceCulture);
            }
        }
        
        internal static string lbl1900 {
            get {
                return ResourceManager.GetString("lbl1900", resourceCulture);
            }
        }
        
        internal static string lbl2000 {
            get {
                return ResourceManager.GetString("lbl2000", resourceCulture);
            }
        }
        
        internal static string lbl2100 {
            get {
                return ResourceManager.GetString("lbl2100", resourceCulture);
            }
        }
        
        internal static string lbl2200 {
            get {
                return ResourceManager.GetString("lbl2200", resourceCulture);
            }
        }
        
        internal static string lbl2300 {
            get {
                return ResourceManager.GetString("lbl2300", resourceCulture);
            }
        }
        
        internal static string lbl2400 {
            get {
                return ResourceManager.GetString("lbl2400", resourceCulture);
            }
        }
        
        internal static string lblActivityLevel {
            get {
                return ResourceManager.GetString("lblActivityLevel", resourceCulture);
            }
        }
        
        internal static string lblActivityName {
            get {
                return ResourceManager.GetString("lblActivityName", resourceCulture);
            }
        }
        
        internal static string lblAdCache {
            get {
                return ResourceManager.GetString("lblAdCache", resourceCulture);
            }
        }
        
        internal static string lblAddedByDefault {
            get {
                return ResourceManager.GetString("lblAddedByDefault", resourceCulture);
            }
        }
        
        internal static string lblAll {
            get {
                return ResourceManager.GetString("lblAll", resourceCulture);
            }
        }
        
        internal static string lblAllowAnon {
            get {
                return ResourceManager.GetString("lblAllowAnon", resourceCulture);
            }
        }
        
        internal static string lblAppName {
            get {
                return ResourceManager.GetString("lblAppName", resourceCulture);
            }
        }
        
        internal static string lblArchiveDB {
            get {
                return ResourceManager.GetString("lblArchiveDB", resourceCulture);
            }
        }
        
        internal static string lblArchiving {
            get {
                return ResourceManager.GetString("lblArchiving", resourceCulture);
            }
        }
        
        internal static string lblAssembly {
            get {
                return ResourceManager.GetString("lblAssembly", resourceCulture);
            }
        }
        
        internal static string lblChangeSO1 {
            get {
                return ResourceManager.GetString("lblChangeSO1", resourceCulture);
            }
        }
        
        internal static string lblChangeSO2 {
            get {
                return ResourceManager.GetString("lblChangeSO2", resourceCulture);
            }
        }
        
        internal static string lblClientEventCodeErrors {
            get {
                return ResourceManager.GetString("lblClientEventCodeErrors", resourceCulture);
            }
        }
        
        internal static string lblConfirmPassword {
            get {
                return ResourceManager.GetString("lblConfirmPassword", resourceCulture);
            }
        }
        
        internal static string lblConnString {
            get {
                return ResourceManager.GetString("lblConnString", resourceCulture);
            }
        }
        
        internal static string lblCPUConfig {
            get {
                return ResourceManager.GetString("lblCPUConfig", resourceCulture);
            }
        }
        
        internal static string lblData {
            get {
                return ResourceManager.GetString("lblData", resourceCulture);
            }
        }
        
        internal static string lblDataField {
            get {
                return ResourceManager.GetString("lblDataField", resourceCulture);
            }
        }
        
        internal static string lblDataXmlFields {
            get {
                return ResourceManager.GetString("lblDataXmlFields", resourceCulture);
            }
        }
        
        internal static string lblDate {
            get {
                return ResourceManager.GetString("lblDate", resourceCulture);
            }
        }
        
        internal static string lblDateFilter {
            get {
                return ResourceManager.GetString("lblDateFilter", resourceCulture);
            }
        }
        
        internal static string lblDaylightSave {
            get {
                return ResourceManager.GetString("lblDaylightSave", resourceCulture);
            }
        }
        
        internal static string lblDaysOfWeek {
            get {
                return ResourceManager.GetString("lblDaysOfWeek", resourceCulture);
            }
        }
        
        internal static string lblDBName {
            get {
                return ResourceManager.GetString("lblDBName", resourceCulture);
            }
        }
        
        internal static string lblDefaultZone {
            get {
                return ResourceManager.GetString("lblDefaultZone", resourceCulture);
            }
        }
        
        internal static string lblDefPlatform {
            get {
                return ResourceManager.GetString("lblDefPlatform", resourceCulture);
            }
        }
        
        internal static string lblDeleteDependenciesDescription {
            get {
                return ResourceManager.GetString("lblDeleteDependenciesDescription", resourceCulture);
            }
        }
        
        internal static string lblDeleteDependenciesRequery {
            get {
                return ResourceManager.GetString("lblDeleteDependenciesRequery", resourceCulture);
            }
        }
        
        internal static string lblDeleteDependenciesTitle {
            get {
                return ResourceManager.GetString("lblDeleteDependenciesTitle", resourceCulture);
            }
        }
        
        internal static string lblDeleteLogEntries {
            get {
                return ResourceManager.GetString("lblDeleteLogEntries", resourceCulture);
            }
        }
        
        internal static string lblDeleteNoDependencies {
            get {
                return ResourceManager.GetString("lblDeleteNoDependencies", resourceCulture);
            }
        }
        
        internal static string lblDeleteTitle {
            get {
                return ResourceManager.GetString("lblDeleteTitle", resourceCulture);
            }
        }
        
        internal static string lblDeleteWorkflowSmartObjects {
            get {
                return ResourceManager.GetString("lblDeleteWorkflowSmartObjects", resourceCulture);
            }
        }
        
        internal static string lblDescription {
            get {
                return ResourceManager.GetString("lblDescription", resourceCulture);
            }
        }
        
        internal static string lblDestination {
            get {
                return ResourceManager.GetString("lblDestination", resourceCulture);
            }
        }
        
        internal static string lblDestinationRuleErrors {
            get {
                return ResourceManager.GetString("lblDestinationRuleErrors", resourceCulture);
            }
        }
        
        internal static string lblDisplayManagedUsers {
            get {
                return ResourceManager.GetString("lblDisplayManagedUsers", resourceCulture);
            }
        }
        
        internal static string lblDomain {
            get {
                return ResourceManager.GetString("lblDomain", resourceCulture);
            }
        }
        
        internal static string lblDownload {
            get {
                return ResourceManager.GetString("lblDownload", resourceCulture);
            }
        }
        
        internal static string lblDynQueues {
            get {
                return ResourceManager.GetString("lblDynQueues", resourceCulture);
            }
        }
        
        internal static string lblEmail {
            get {
                return ResourceManager.GetString("lblEmail", resourceCulture);
            }
        }
        
        internal static string lblEndTime {
            get {
                return ResourceManager.GetString("lblEndTime", resourceCulture);
            }
        }
        
        internal static string lblEnvironmentDesc {
            get {
                return ResourceManager.GetString("lblEnvironmentDesc", resourceCulture);
            }
        }
        
        internal static string lblEnvironmentName {
            get {
                return ResourceManager.GetString("lblEnvironmentName", resourceCulture);
            }
        }
        
        internal static string lblEscalationActionErrors {
            get {
                return ResourceManager.GetString("lblEscalationActionErrors", resourceCulture);
            }
        }
        
        internal static string lblEscalationRuleErrors {
            get {
                return ResourceManager.GetString("lblEscalationRuleErrors", resourceCulture);
            }
        }
        
        internal static string lblEventLevel {
            get {
                return ResourceManager.GetString("lblEventLevel", resourceCulture);
            }
        }
        
        internal static string lblEventName {
            get {
                return ResourceManager.GetString("lblEventName", resourceCulture);
            }
        }
        
        internal static string lblExceptionDates {
            get {
                return ResourceManager.GetString("lblExceptionDates", resourceCulture);
            }
        }
        
        internal static string lblExpiryDate {
            get {
                return ResourceManager.GetString("lblExpiryDate", resourceCulture);
            }
        }
        
        internal static string lblFieldDesc {
            get {
                return ResourceManager.GetString("lblFieldDesc", resourceCulture);
            }
        }
        
        internal static string lblFieldName {
            get {
                return ResourceManager.GetString("lblFieldName", resourceCulture);
            }
        }
        
        internal static string lblFieldType {
            get {
                return ResourceManager.GetString("lblFieldType", resourceCulture);
            }
        }
        
        internal static string lblFieldTypeAssemblyInfo {
            get {
                return ResourceManager.GetString("lblFieldTypeAssemblyInfo", resourceCulture);
            }
        }
        
        internal static string lblFieldTypeDesc {
            get {
                return ResourceManager.GetString("lblFieldTypeDesc", resourceCulture);
            }
        }
        
        internal static string lblFieldTypeName {
            get {
                return ResourceManager.GetString("lblFieldTypeName", resourceCulture);
            }
        }
        
        internal static string lblFieldTypeNamespace {
            get {
                return ResourceManager.GetString("lblFieldTypeNamespace", resourceCulture);
            }
        }
        
        internal static string lblFieldTypePlugin {
            get {
                return ResourceManager.GetString("lblFieldTypePlugin", resourceCulture);
            }
        }
        
        internal static string lblFieldValue {
            get {
                return ResourceManager.GetString("lblFieldValue", resourceCulture);
            }
        }
        
        internal static string lblFile {
            get {
                return ResourceManager.GetString("lblFile", resourceCulture);
            }
        }
        
        internal static string lblFilterName {
            get {
                return ResourceManager.GetString("lblFilterName", resourceCulture);
            }
        }
        
        internal static string lblFinishRule {
            get {
                return ResourceManager.GetString("lblFinishRule", resourceCulture);
            }
        }
        
        internal static string lblFolio {
            get {
                return ResourceManager.GetString("lblFolio", resourceCulture);
            }
        }
        
        internal static string lblFrameworkVer {
            get {
                return ResourceManager.GetString("lblFrameworkVer", resourceCulture);
            }
        }
        
        internal static string lblFriday {
            get {
                return ResourceManager.GetString("lblFriday", resourceCulture);
            }
        }
        
        internal static string lblFromDate {
            get {
                return ResourceManager.GetString("lblFromDate", resourceCulture);
            }
        }
        
        internal static string lblGeneralFilter {
            get {
                return ResourceManager.GetString("lblGeneralFilter", resourceCulture);
            }
        }
        
        internal static string lblGotoSuccess {
            get {
                return ResourceManager.GetString("lblGotoSuccess", resourceCulture);
            }
        }
        
        internal static string lblGroupName {
            get {
                return ResourceManager.GetString("lblGroupName", resourceCulture);
            }
        }
        
        internal static string lblGroups {
            get {
                return ResourceManager.GetString("lblGroups", resourceCulture);
            }
        }
        
        internal static string lblHostServerName {
            get {
                return ResourceManager.GetString("lblHostServerName", resourceCulture);
            }
        }
        
        internal static string lblHostServerPort {
            get {
                return ResourceManager.GetString("lblHostServerPort", resourceCulture);
            }
        }
        
        internal static string lblIgnoreForeignPrincipals {
            get {
                return ResourceManager.GetString("lblIgnoreForeignPrincipals", resourceCulture);
            }
        }
        
        internal static string lblIgnoreUserGroups {
            get {
                return ResourceManager.GetString("lblIgnoreUserGroups", resourceCulture);
            }
        }
        
        internal static string lblIPCErrors {
            get {
                return ResourceManager.GetString("lblIPCErrors", resourceCulture);
            }
        }
        
        internal static string lblIPCSettings {
            get {
                return ResourceManager.GetString("lblIPCSettings", resourceCulture);
            }
        }
        
        internal static string lblLdapPath {
            get {
                return ResourceManager.GetString("lblLdapPath", resourceCulture);
            }
        }
        
        internal static string lblLicenseAdd {
            get {
                return ResourceManager.GetString("lblLicenseAdd", resourceCulture);
            }
        }
        
        internal static string lblLicenseAllocation {
            get {
                return ResourceManager.GetString("lblLicenseAllocation", resourceCulture);
            }
        }
        
        internal static string lblLicensedObjects {
            get {
                return ResourceManager.GetString("lblLicensedObjects", resourceCulture);
            }
        }
        
        internal static string lblLicensedUsers {
            get {
                return ResourceManager.GetString("lblLicensedUsers", resourceCulture);
            }
        }
        
        internal static string lblLicenseEdit {
            get {
                return ResourceManager.GetString("lblLicenseEdit", resourceCulture);
            }
        }
        
        internal static string lblLicenseExpiryDate {
            get {
                return ResourceManager.GetString("lblLicenseExpiryDate", resourceCulture);
            }
        }
        
        internal static string lblLicenseKey {
            get {
                return ResourceManager.GetString("lblLicenseKey", resourceCulture);
            }
        }
        
        internal static string lblLicenseMode {
            get {
                return ResourceManager.GetString("lblLicenseMode", resourceCulture);
            }
        }
        
        internal static string lblLicenseProduct {
            get {
                return ResourceManager.GetString("lblLicenseProduct", resourceCulture);
            }
        }
        
        internal static string lblLicenseReset {
            get {
                return ResourceManager.GetString("lblLicenseReset", resourceCulture);
            }
        }
        
        internal static string lblLicenseSummary {
            get {
                return ResourceManager.GetString("lblLicenseSummary", resourceCulture);
            }
        }
        
        internal static string lblLicenseTotal {
            get {
                return ResourceManager.GetString("lblLicenseTotal", resourceCulture);
            }
        }
        
        internal static string lblLicenseType {
            get {
                return ResourceManager.GetString("lblLicenseType", resourceCulture);
            }
        }
        
        internal static string lblLineRuleErrors {
            get {
                return ResourceManager.GetString("lblLineRuleErrors", resourceCulture);
            }
        }
        
        internal static string lblLoadDataFields {
            get {
                return ResourceManager.GetString("lblLoadDataFields", resourceCulture);
            }
        }
        
        internal static string lblLocal {
            get {
                return ResourceManager.GetString("lblLocal", resourceCulture);
            }
        }
        
        internal static string lblLogDB {
            get {
                return ResourceManager.GetString("lblLogDB", resourceCulture);
            }
        }
        
        internal static string lblMachineKey {
            get {
                return ResourceManager.GetString("lblMachineKey", resourceCulture);
            }
        }
        
        internal static string lblManagedUsers {
            get {
                return ResourceManager.GetString("lblManagedUsers", resourceCulture);
            }
        }
        
        internal static string lblManageWFServer {
            get {
                return ResourceManager.GetString("lblManageWFServer", resourceCulture);
            }
        }
        
        internal static string lblMaxProcInst {
            get {
                return ResourceManager.GetString("lblMaxProcInst", resourceCulture);
            }
        }
        
        internal static string lblMaxProcInstJobs {
            get {
                return ResourceManager.GetString("lblMaxProcInstJobs", resourceCulture);
            }
        }
        
        internal static string lblMethodName {
            get {
                return ResourceManager.GetString("lblMethodName", resourceCulture);
            }
        }
        
        internal static string lblMonday {
            get {
                return ResourceManager.GetString("lblMonday", resourceCulture);
            }
        }
        
        internal static string lblName {
            get {
                return ResourceManager.GetString("lblName", resourceCulture);
            }
        }
        
        internal static string lblNetBiosName {
            get {
                return ResourceManager.GetString("lblNetBiosName", resourceCulture);
            }
        }
        
        internal static string lblNewUsers {
            get {
                return ResourceManager.GetString("lblNewUsers", resourceCulture);
            }
        }
        
        internal static string lblNoLimit {
            get {
                return ResourceManager.GetString("lblNoLimit", resourceCulture);
            }
        }
        
        internal static string lblNonWorkingHours {
            get {
                return ResourceManager.GetString("lblNonWorkingHours", resourceCulture);
            }
        }
        
        internal static string lblNoResultsReturned {
            get {
                return ResourceManager.GetString("lblNoResultsReturned", resourceCulture);
            }
        }
        
        internal static string lblOriginator {
            get {
                return ResourceManager.GetString("lblOriginator", resourceCulture);
            }
        }
        
        internal static string lblPassword {
            get {
                return ResourceManager.GetString("lblPassword", resourceCulture);
            }
        }
        
        internal static string lblPluginTypeAssemblyInfo {
            get {
                return ResourceManager.GetString("lblPluginTypeAssemblyInfo", resourceCulture);
            }
        }
        
        internal static string lblPluginTypeDesc {
            get {
                return ResourceManager.GetString("lblPluginTypeDesc", resourceCulture);
            }
        }
        
        internal static string lblPluginTypeName {
            get {
                return ResourceManager.GetString("lblPluginTypeName", resourceCulture);
            }
        }
        
        internal static string lblPluginTypeNamespace {
            get {
                return ResourceManager.GetString("lblPluginTypeNamespace", resourceCulture);
            }
        }
        
        internal static string lblPollingInt {
            get {
                return ResourceManager.GetString("lblPollingInt", resourceCulture);
            }
        }
        
        internal static string lblPrecedingRuleErrors {
            get {
                return ResourceManager.GetString("lblPrecedingRuleErrors", resourceCulture);
            }
        }
        
        internal static string lblProcesses {
            get {
                return ResourceManager.GetString("lblProcesses", resourceCulture);
            }
        }
        
        internal static string lblProcessFullName {
            get {
                return ResourceManager.GetString("lblProcessFullName", resourceCulture);
            }
        }
        
        internal static string lblProcessLevel {
            get {
                return ResourceManager.GetString("lblProcessLevel", resourceCulture);
            }
        }
        
        internal static string lblProcessName {
            get {
                return ResourceManager.GetString("lblProcessName", resourceCulture);
            }
        }
        
        internal static string lblPropertyName {
            get {
                return ResourceManager.GetString("lblPropertyName", resourceCulture);
            }
        }
        
        internal static string lblProviderName {
            get {
                return ResourceManager.GetString("lblProviderName", resourceCulture);
            }
        }
        
        internal static string lblProviderType {
            get {
                return ResourceManager.GetString("lblProviderType", resourceCulture);
            }
        }
        
        internal static string lblReplaceWith {
            get {
                return ResourceManager.GetString("lblReplaceWith", resourceCulture);
            }
        }
        
        internal static string lblRequired {
            get {
                return ResourceManager.GetString("lblRequired", resourceCulture);
            }
        }
        
        internal static string lblResetLicense {
            get {
                return ResourceManager.GetString("lblResetLicense", resourceCulture);
            }
        }
        
        internal static string lblResolveNestedGroups {
            get {
                return ResourceManager.GetString("lblResolveNestedGroups", resourceCulture);
            }
        }
        
        internal static string lblRetryCount {
            get {
                return ResourceManager.GetString("lblRetryCount", resourceCulture);
            }
        }
        
        internal static string lblRetryInt {
            get {
                return ResourceManager.GetString("lblRetryInt", resourceCulture);
            }
        }
        
        internal static string lblRoleDesc {
            get {
                return ResourceManager.GetString("lblRoleDesc", resourceCulture);
            }
        }
        
        internal static string lblRoleName {
            get {
                return ResourceManager.GetString("lblRoleName", resourceCulture);
            }
        }
        
        internal static string lblRoles {
            get {
                return ResourceManager.GetString("lblRoles", resourceCulture);
            }
        }
        
        internal static string lblRunAsUserName {
            get {
                return ResourceManager.GetString("lblRunAsUserName", resourceCulture);
            }
        }
        
        internal static string lblRunAsUserName_Tooltip {
            get {
                return ResourceManager.GetString("lblRunAsUserName_Tooltip", resourceCulture);
            }
        }
        
        internal static string lblSaturday {
            get {
                return ResourceManager.GetString("lblSaturday", resourceCulture);
            }
        }
        
        internal static string lblSearch {
            get {
                return ResourceManager.GetString("lblSearch", resourceCulture);
            }
        }
        
        internal static string lblSearchFor {
            get {
                return ResourceManager.GetString("lblSearchFor", resourceCulture);
            }
        }
        
        internal static string lblSecurityLabel {
            get {
                return ResourceManager.GetString("lblSecurityLabel", resourceCulture);
            }
        }
        
        internal static string lblServerEventCodeErrors {
            get {
                return ResourceManager.GetString("lblServerEventCodeErrors", resourceCulture);
            }
        }
        
        internal static string lblServerName {
            get {
                return ResourceManager.GetString("lblServerName", resourceCulture);
            }
        }
        
        internal static string lblServerPort {
            get {
                return ResourceManager.GetString("lblServerPort", resourceCulture);
            }
        }
        
        internal static string lblServerTimeout {
            get {
                return ResourceManager.GetString("lblServerTimeout", resourceCulture);
            }
        }
        
        internal static string lblServiceAccount {
            get {
                return ResourceManager.GetString("lblServiceAccount", resourceCulture);
            }
        }
        
        internal static string lblServices {
            get {
                return ResourceManager.GetString("lblServices", resourceCulture);
            }
        }
        
        internal static string lblServiceTypeList {
            get {
                return ResourceManager.GetString("lblServiceTypeList", resourceCulture);
            }
        }
        
        internal static string lblSetAsDefault {
            get {
                return ResourceManager.GetString("lblSetAsDefault", resourceCulture);
            }
        }
        
        internal static string lblSetDefProcess {
            get {
                return ResourceManager.GetString("lblSetDefProcess", resourceCulture);
            }
        }
        
        internal static string lblSiteName {
            get {
                return ResourceManager.GetString("lblSiteName", resourceCulture);
            }
        }
        
        internal static string lblSmartObject {
            get {
                return ResourceManager.GetString("lblSmartObject", resourceCulture);
            }
        }
        
        internal static string lblSmartObjects {
            get {
                return ResourceManager.GetString("lblSmartObjects", resourceCulture);
            }
        }
        
        internal static string lblSortColumn {
            get {
                return ResourceManager.GetString("lblSortColumn", resourceCulture);
            }
        }
        
        internal static string lblSortOrder {
            get {
                return ResourceManager.GetString("lblSortOrder", resourceCulture);
            }
        }
        
        internal static string lblSpecAccount {
            get {
                return ResourceManager.GetString("lblSpecAccount", resourceCulture);
            }
        }
        
        internal static string lblSpecialDates {
            get {
                return ResourceManager.GetString("lblSpecialDates", resourceCulture);
            }
        }
        
        internal static string lblSpecialDatesTab {
            get {
                return ResourceManager.GetString("lblSpecialDatesTab", resourceCulture);
            }
        }
        
        internal static string lblSpecifiedAccount {
            get {
                return ResourceManager.GetString("lblSpecifiedAccount", resourceCulture);
            }
        }
        
        internal static string lblSpecifyCriteria {
            get {
                return ResourceManager.GetString("lblSpecifyCriteria", resourceCulture);
            }
        }
        
        internal static string lblSpecifyLimit {
            get {
                return ResourceManager.GetString("lblSpecifyLimit", resourceCulture);
            }
        }
        
        internal static string lblSQLAuth {
            get {
                return ResourceManager.GetString("lblSQLAuth", resourceCulture);
            }
        }
        
        internal static string lblSQLServer {
            get {
                return ResourceManager.GetString("lblSQLServer", resourceCulture);
            }
        }
        
        internal static string lblStartRuleErrors {
            get {
                return ResourceManager.GetString("lblStartRuleErrors", resourceCulture);
            }
        }
        
        internal static string lblStartTime {
            get {
                return ResourceManager.GetString("lblStartTime", resourceCulture);
            }
        }
        
        internal static string lblSucceedingRuleErrors {
            get {
                return ResourceManager.GetString("lblSucceedingRuleErrors", resourceCulture);
            }
        }
        
        internal static string lblSunday {
            get {
                return ResourceManager.GetString("lblSunday", resourceCulture);
            }
        }
        
        internal static string lblSysAccount {
            get {
                return ResourceManager.GetString("lblSysAccount", resourceCulture);
            }
        }
        
        internal static string lblSystemKey {
            get {
                return ResourceManager.GetString("lblSystemKey", resourceCulture);
            }
        }
        
        internal static string lblTemplateDesc {
            get {
                return ResourceManager.GetString("lblTemplateDesc", resourceCulture);
            }
        }
        
        internal static string lblTemplateName {
            get {
                return ResourceManager.GetString("lblTemplateName", resourceCulture);
            }
        }
        
        internal static string lblThursday {
            get {
                return ResourceManager.GetString("lblThursday", resourceCulture);
            }
        }
        
        internal static string lblToDate {
            get {
                return ResourceManager.GetString("lblToDate", resourceCulture);
            }
        }
        
        internal static string lblTrace {
            get {
                return ResourceManager.GetString("lblTrace", resourceCulture);
            }
        }
        
        internal static string lblTuesday {
            get {
                return ResourceManager.GetString("lblTuesday", resourceCulture);
            }
        }
        
        internal static string lblType {
            get {
                return ResourceManager.GetString("lblType", resourceCulture);
            }
        }
        
        internal static string lblUseDate {
            get {
                return ResourceManager.GetString("lblUseDate", resourceCulture);
            }
        }
        
        internal static string lblUserManagerSettingsDetails {
            get {
                return ResourceManager.GetString("lblUserManagerSettingsDetails", resourceCulture);
            }
        }
        
        internal static string lblUserName {
            get {
                return ResourceManager.GetString("lblUserName", resourceCulture);
            }
        }
        
        internal static string lblUsers {
            get {
                return ResourceManager.GetString("lblUsers", resourceCulture);
            }
        }
        
        internal static string lblUsersAndGroups {
            get {
                return ResourceManager.GetString("lblUsersAndGroups", resourceCulture);
            }
        }
        
        internal static string lblWebExportLabel {
            get {
                return ResourceManager.GetString("lblWebExportLabel", resourceCulture);
            }
        }
        
        internal static string lblWednesday {
            get {
                return ResourceManager.GetString("lblWednesday", resourceCulture);
            }
        }
        
        internal static string lblWinAuth {
            get {
                return ResourceManager.GetString("lblWinAuth", resourceCulture);
            }
        }
        
        internal static string lblWorkingHours {
            get {
                return ResourceManager.GetString("lblWorkingHours", resourceCulture);
            }
        }
        
        internal static string lblWorkingHoursTab {
            get {
                return ResourceManager.GetString("lblWorkingHoursTab", resourceCulture);
            }
        }
        
        internal static string lblWorklistRemove {
            get {
                return ResourceManager.GetString("lblWorklistRemove", resourceCulture);
            }
        }
        
        internal static string lblXMLField {
            get {
                return ResourceManager.GetString("lblXMLField", resourceCulture);
            }
        }
        
        internal static string lblZoneDesc {
            get {
                return ResourceManager.GetString("lblZoneDesc", resourceCulture);
            }
        }
        
        internal static string lblZoneDetailsTab {
            get {
                return ResourceManager.GetString("lblZoneDetailsTab", resourceCulture);
            }
        }
        
        internal static string lblZoneGMT {
            get {
                return ResourceManager.GetString("lblZoneGMT", resourceCulture);
            }
        }
        
        internal static string lblZoneName {
            get {
                return ResourceManager.GetString("lblZoneName", resourceCulture);
            }
        }
        
        internal static string licensing_OverLabel {
            get {
                return ResourceManager.GetString("licensing_OverLabel", resourceCulture);
            }
        }
        
        internal static string licensing_RemainingLabel {
            get {
                return ResourceManager.GetString("licensing_RemainingLabel", resourceCulture);
            }
        }
        
        internal static string man_Back {
            get {
                return ResourceManager.GetString("man_Back", resourceCulture);
            }
        }
        
        internal static string man_Compare_Operator {
            get {
                return ResourceManager.GetString("man_Compare_Operator", resourceCulture);
            }
        }
        
        internal static string man_First {
            get {
                return ResourceManager.GetString("man_First", resourceCulture);
            }
        }
        
        internal static string man_Last {
            get {
                return ResourceManager.GetString("man_Last", resourceCulture);
            }
        }
        
        internal static string man_Logical_Operator {
            get {
                return ResourceManager.GetString("man_Logical_Operator", resourceCulture);
            }
        }
        
        internal static string man_Next {
            get {
                return ResourceManager.GetString("man_Next", resourceCulture);
            }
        }
        
        internal static string man_Quick_Search {
            get {
                return ResourceManager.GetString("man_Quick_Search", resourceCulture);
            }
        }
        
        internal static string man_Selected_Filter {
            get {
                return ResourceManager.GetString("man_Selected_Filter", resourceCulture);
            }
        }
        
        internal static string message_SFRequired {
            get {
                return ResourceManager.GetString("message_SFRequired", resourceCulture);
            }
        }
        
        internal static string msgCreateProcInst {
            get {
                return ResourceManager.GetString("msgCreateProcInst", resourceCulture);
            }
        }
        
        internal static string msgDefaultEnvironment {
            get {
                return ResourceManager.GetString("msgDefaultEnvironment", resourceCulture);
            }
        }
        
        internal static string msgDefaultTemplate {
            get {
                return ResourceManager.GetString("msgDefaultTemplate", resourceCulture);
            }
        }
        
        internal static string msgDelete {
            get {
                return ResourceManager.GetString("msgDelete", resourceCulture);
            }
        }
        
        internal static string msg_DeleteDomain {
            get {
                return ResourceManager.GetString("msg_DeleteDomain", resourceCulture);
            }
        }
        
        internal static string msgEnvironmentFieldName {
            get {
                return ResourceManager.GetString("msgEnvironmentFieldName", resourceCulture);
            }
        }
        
        internal static string msgEnvironmentName {
            get {
                return ResourceManager.GetString("msgEnvironmentName", resourceCulture);
            }
        }
        
        internal static string msgFieldAssembly {
            get {
                return ResourceManager.GetString("msgFieldAssembly", resourceCulture);
            }
        }
        
        internal static string msgFieldNamespace {
            get {
                return ResourceManager.GetString("msgFieldNamespace", resourceCulture);
            }
        }
        
        internal static string msgFieldTypeName {
            get {
                return ResourceManager.GetString("msgFieldTypeName", resourceCulture);
            }
        }
        
        internal static string msgInvalidCredentials {
            get {
                return ResourceManager.GetString("msgInvalidCredentials", resourceCulture);
            }
        }
        
        internal static string msgInvalidPermissions {
            get {
                return ResourceManager.GetString("msgInvalidPermissions", resourceCulture);
            }
        }
        
        internal static string msgLicenseAddedOK {
            get {
                return ResourceManager.GetString("msgLicenseAddedOK", resourceCulture);
            }
        }
        
        internal static string msgLicenseKeyAlreadyAdded {
            get {
                return ResourceManager.GetString("msgLicenseKeyAlreadyAdded", resourceCulture);
            }
        }
        
        internal static string msgLicenseKeyInvalid {
            get {
                return ResourceManager.GetString("msgLicenseKeyInvalid", resourceCulture);
            }
        }
        
        internal static string msgLicenseUpdateOK {
            get {
                return ResourceManager.GetString("msgLicenseUpdateOK", resourceCulture);
            }
        }
        
        internal static string msgLicenseUpdateOKServer {
            get {
                return ResourceManager.GetString("msgLicenseUpdateOKServer", resourceCulture);
            }
        }
        
        internal static string msgPluginAssembly {
            get {
                return ResourceManager.GetString("msgPluginAssembly", resourceCulture);
            }
        }
        
        internal static string msgPluginNamespace {
            get {
                return ResourceManager.GetString("msgPluginNamespace", resourceCulture);
            }
        }
        
        internal static string msgPluginTypeName {
            get {
                return ResourceManager.GetString("msgPluginTypeName", resourceCulture);
            }
        }
        
        internal static string msgSpecialCharacters {
            get {
                return ResourceManager.GetString("msgSpecialCharacters", resourceCulture);
            }
        }
        
        internal static string msgTemplateFieldName {
            get {
                return ResourceManager.GetString("msgTemplateFieldName", resourceCulture);
            }
        }
        
        internal static string msgTemplateName {
            get {
                return ResourceManager.GetString("msgTemplateName", resourceCulture);
            }
        }
        
        internal static string msg_ConfirmDelete {
            get {
                return ResourceManager.GetString("msg_ConfirmDelete", resourceCulture);
            }
        }
        
        internal static string msg_ConfirmNestedLoops {
            get {
                return ResourceManager.GetString("msg_ConfirmNestedLoops", resourceCulture);
            }
        }
        
        internal static string msg_ConfirmUnLimit {
            get {
                return ResourceManager.GetString("msg_ConfirmUnLimit", resourceCulture);
            }
        }
        
        internal static string msg_DeleteGroupProvider {
            get {
                return ResourceManager.GetString("msg_DeleteGroupProvider", resourceCulture);
            }
        }
        
        internal static string msg_DeleteLicense {
            get {
                return ResourceManager.GetString("msg_DeleteLicense", resourceCulture);
            }
        }
        
        internal static string msg_DeleteUser {
            get {
                return ResourceManager.GetString("msg_DeleteUser", resourceCulture);
            }
        }
        
        internal static string msg_DomainAccessible {
            get {
                return ResourceManager.GetString("msg_DomainAccessible", resourceCulture);
            }
        }
        
        internal static string msg_DomainUnreachable {
            get {
                return ResourceManager.GetString("msg_DomainUnreachable", resourceCulture);
            }
        }
        
        internal static string msg_Done {
            get {
                return ResourceManager.GetString("msg_Done", resourceCulture);
            }
        }
        
        internal static string msg_DuplicateLdap {
            get {
                return ResourceManager.GetString("msg_DuplicateLdap", resourceCulture);
            }
        }
        
        internal static string msg_DuplicateNetBios {
            get {
                return ResourceManager.GetString("msg_DuplicateNetBios", resourceCulture);
            }
        }
        
        internal static string msg_DuplicateNetBiosAndLDAP {
            get {
                return ResourceManager.GetString("msg_DuplicateNetBiosAndLDAP", resourceCulture);
            }
        }
        
        internal static string msg_InvalidAdCache {
            get {
                return ResourceManager.GetString("msg_InvalidAdCache", resourceCulture);
            }
        }
        
        internal static string msg_InvalidLDAPFormat {
            get {
                return ResourceManager.GetString("msg_InvalidLDAPFormat", resourceCulture);
            }
        }
        
        internal static string msg_InvalidLimit {
            get {
                return ResourceManager.GetString("msg_InvalidLimit", resourceCulture);
            }
        }
        
        internal static string msg_LdapIncorrectFormat {
            get {
                return ResourceManager.GetString("msg_LdapIncorrectFormat", resourceCulture);
            }
        }
        
        internal static string msg_LicenseNoUsersSelected {
            get {
                return ResourceManager.GetString("msg_LicenseNoUsersSelected", resourceCulture);
            }
        }
        
        internal static string msg_LicenseRequired {
            get {
                return ResourceManager.GetString("msg_LicenseRequired", resourceCulture);
            }
        }
        
        internal static string msg_LicenseUpdateDone {
            get {
                return ResourceManager.GetString("msg_LicenseUpdateDone", resourceCulture);
            }
        }
        
        internal static string msg_LogEntries {
            get {
                return ResourceManager.GetString("msg_LogEntries", resourceCulture);
            }
        }
        
        internal static string msg_NetBiosNameMismatch {
            get {
                return ResourceManager.GetString("msg_NetBiosNameMismatch", resourceCulture);
            }
        }
        
        internal static string msg_NoLocalhost {
            get {
                return ResourceManager.GetString("msg_NoLocalhost", resourceCulture);
            }
        }
        
        internal static string msg_ProcessDeleteAssociation {
            get {
                return ResourceManager.GetString("msg_ProcessDeleteAssociation", resourceCulture);
            }
        }
        
        internal static string msg_ProcessDeleteEventBus {
            get {
                return ResourceManager.GetString("msg_ProcessDeleteEventBus", resourceCulture);
            }
        }
        
        internal static string msg_ProcessDeleteIPCOrphan {
            get {
                return ResourceManager.GetString("msg_ProcessDeleteIPCOrphan", resourceCulture);
            }
        }
        
        internal static string msg_ProcessDeleteProcessInstances {
            get {
                return ResourceManager.GetString("msg_ProcessDeleteProcessInstances", resourceCulture);
            }
        }
        
        internal static string msg_ProcessDeleteReportingSmartObject {
            get {
                return ResourceManager.GetString("msg_ProcessDeleteReportingSmartObject", resourceCulture);
            }
        }
        
        internal static string msg_ProcessDeleteSharePoint {
            get {
                return ResourceManager.GetString("msg_ProcessDeleteSharePoint", resourceCulture);
            }
        }
        
        internal static string msg_ProviderNameExistAlready {
            get {
                return ResourceManager.GetString("msg_ProviderNameExistAlready", resourceCulture);
            }
        }
        
        internal static string msg_RequiredAdCache {
            get {
                return ResourceManager.GetString("msg_RequiredAdCache", resourceCulture);
            }
        }
        
        internal static string msg_RequiredLdap {
            get {
                return ResourceManager.GetString("msg_RequiredLdap", resourceCulture);
            }
        }
        
        internal static string msg_RequiredLimit {
            get {
                return ResourceManager.GetString("msg_RequiredLimit", resourceCulture);
            }
        }
        
        internal static string msg_RequiredNetBios {
            get {
                return ResourceManager.GetString("msg_RequiredNetBios", resourceCulture);
            }
        }
        
        internal static string msg_RequiredNetBiosAndLdap {
            get {
                return ResourceManager.GetString("msg_RequiredNetBiosAndLdap", resourceCulture);
            }
        }
        
        internal static string msg_RequiredProvName {
            get {
                return ResourceManager.GetString("msg_RequiredProvName", resourceCulture);
            }
        }
        
        internal static string msg_RequiredProvNameSite {
            get {
                return ResourceManager.GetString("msg_RequiredProvNameSite", resourceCulture);
            }
        }
        
        internal static string msg_RequiredSiteName {
            get {
                return ResourceManager.GetString("msg_RequiredSiteName", resourceCulture);
            }
        }
        
        internal static string msg_SubDomain {
            get {
                return ResourceManager.GetString("msg_SubDomain", resourceCulture);
            }
        }
        
        internal static string msg_TestLdapPath {
            get {
                return ResourceManager.GetString("msg_TestLdapPath", resourceCulture);
            }
        }
        
        internal static string msg_TimeOut {
            get {
                return ResourceManager.GetString("msg_TimeOut", resourceCulture);
            }
        }
        
        internal static string msg_ValidUrl {
            get {
                return ResourceManager.GetString("msg_ValidUrl", resourceCulture);
            }
        }
        
        internal static string NoZone {
            get {
                return ResourceManager.GetString("NoZone", resourceCulture);
            }
        }
        
        internal static string pluginName {
            get {
                return ResourceManager.GetString("pluginName", resourceCulture);
            }
        }
        
        internal static string ProcessInstance_folioType {
            get {
                return ResourceManager.GetString("ProcessInstance_folioType", resourceCulture);
            }
        }
        
        internal static string ProcessInstance_Originator {
            get {
                return ResourceManager.GetString("ProcessInstance_Originator", resourceCulture);
            }
        }
        
        internal static string ProcessInstance_ProcessFullName {
            get {
                return ResourceManager.GetString("ProcessInstance_ProcessFullName", resourceCulture);
            }
        }
        
        internal static string ProcessInstance_StartDate {
            get {
                return ResourceManager.GetString("ProcessInstance_StartDate", resourceCulture);
            }
        }
        
        internal static string ProcessInstance_Status {
            get {
                return ResourceManager.GetString("ProcessInstance_Status", resourceCulture);
            }
        }
        
        internal static string ProcessRights_Admin {
            get {
                return ResourceManager.GetString("ProcessRights_Admin", resourceCulture);
            }
        }
        
        internal static string ProcessRights_ServerEvent {
            get {
                return ResourceManager.GetString("ProcessRights_ServerEvent", resourceCulture);
            }
        }
        
        internal static string ProcessRights_Start {
            get {
                return ResourceManager.GetString("ProcessRights_Start", resourceCulture);
            }
        }
        
        internal static string ProcessRights_Type {
            get {
                return ResourceManager.GetString("ProcessRights_Type", resourceCulture);
            }
        }
        
        internal static string ProcessRights_User {
            get {
                return ResourceManager.GetString("ProcessRights_User", resourceCulture);
            }
        }
        
        internal static string ProcessRights_View {
            get {
                return ResourceManager.GetString("ProcessRights_View", resourceCulture);
            }
        }
        
        internal static string ProcessRights_ViewParticipate {
            get {
                return ResourceManager.GetString("ProcessRights_ViewParticipate", resourceCulture);
            }
        }
        
        internal static string propEmail {
            get {
                return ResourceManager.GetString("propEmail", resourceCulture);
            }
        }
        
        internal static string propName {
            get {
                return ResourceManager.GetString("propName", resourceCulture);
            }
        }
        
        internal static string que_Redirect {
            get {
                return ResourceManager.GetString("que_Redirect", resourceCulture);
            }
        }
        
        internal static string rbDeleteAll {
            get {
                return ResourceManager.GetString("rbDeleteAll", resourceCulture);
            }
        }
        
        internal static string rbDeleteNotDefault {
            get {
                return ResourceManager.GetString("rbDeleteNotDefault", resourceCulture);
            }
        }
        
        internal static string rbDeleteSelected {
            get {
                return ResourceManager.GetString("rbDeleteSelected", resourceCulture);
            }
        }
        
        internal static string ResultOOOSaveStatusSuccess {
            get {
                return ResourceManager.GetString("ResultOOOSaveStatusSuccess", resourceCulture);
            }
        }
        
        internal static string Roles_roleStatus {
            get {
                return ResourceManager.GetString("Roles_roleStatus", resourceCulture);
            }
        }
        
        internal static string Roles_Type {
            get {
                return ResourceManager.GetString("Roles_Type", resourceCulture);
            }
        }
        
        internal static string Roles_userName {
            get {
                return ResourceManager.GetString("Roles_userName", resourceCulture);
            }
        }
        
        internal static string Security_Admin {
            get {
                return ResourceManager.GetString("Security_Admin", resourceCulture);
            }
        }
        
        internal static string Security_Export {
            get {
                return ResourceManager.GetString("Security_Export", resourceCulture);
            }
        }
        
        internal static string Security_Impersonate {
            get {
                return ResourceManager.GetString("Security_Impersonate", resourceCulture);
            }
        }
        
        internal static string Security_User {
            get {
                return ResourceManager.GetString("Security_User", resourceCulture);
            }
        }
        
        internal static string status_Active {
            get {
                return ResourceManager.GetString("status_Active", resourceCulture);
            }
        }
        
        internal static string status_Complete {
            get {
                return ResourceManager.GetString("status_Complete", resourceCulture);
            }
        }
        
        internal static string status_Deleted {
            get {
                return ResourceManager.GetString("status_Deleted", resourceCulture);
            }
        }
        
        internal static string status_Error {
            get {
                return ResourceManager.GetString("status_Error", resourceCulture);
            }
        }
        
        internal static string status_Running {
            get {
                return ResourceManager.GetString("status_Running", resourceCulture);
            }
        }
        
        internal static string status_Stopped {
            get {
                return ResourceManager.GetString("status_Stopped", resourceCulture);
            }
        }
        
        internal static string SummaryViewLabelExpiryDate {
            get {
                return ResourceManager.GetString("SummaryViewLabelExpiryDate", resourceCulture);
            }
        }
        
        internal static string SummaryViewLabelLicenseDetails {
            get {
                return ResourceManager.GetString("SummaryViewLabelLicenseDetails", resourceCulture);
            }
        }
        
        internal static string SummaryViewLabelObject {
            get {
                return ResourceManager.GetString("SummaryViewLabelObject", resourceCulture);
            }
        }
        
        internal static string SummaryViewLabelObjects {
            get {
                return ResourceManager.GetString("SummaryViewLabelObjects", resourceCulture);
            }
        }
        
        internal static string SummaryViewLabelOver {
            get {
                return ResourceManager.GetString("SummaryViewLabelOver", resourceCulture);
            }
        }
        
        internal static string SummaryViewLabelRemaining {
            get {
                return ResourceManager.GetString("SummaryViewLabelRemaining", resourceCulture);
            }
        }
        
        internal static string SummaryViewLabelUser {
            get {
                return ResourceManager.GetString("SummaryViewLabelUser", resourceCulture);
            }
        }
        
        internal static string SummaryViewLabelUsers {
            get {
                return ResourceManager.GetString("SummaryViewLabelUsers", resourceCulture);
            }
        }
        
        internal static string tabAdvanced {
            get {
                return ResourceManager.GetString("tabAdvanced", resourceCulture);
            }
        }
        
        internal static string tabDatabase {
            get {
                return ResourceManager.GetString("tabDatabase", resourceCulture);
            }
        }
        
        internal static string tabDataLevelMapping {
            get {
                return ResourceManager.GetString("tabDataLevelMapping", resourceCulture);
            }
        }
        
        internal static string tabGeneral {
            get {
                return ResourceManager.GetString("tabGeneral", resourceCulture);
            }
        }
        
        internal static string tabProperties {
            get {
                return ResourceManager.GetString("tabProperties", resourceCulture);
            }
        }
        
        internal static string tabSecurity {
            get {
                return ResourceManager.GetString("tabSecurity", resourceCulture);
            }
        }
        
        internal static string tabService {
            get {
                return ResourceManager.GetString("tabService", resourceCulture);
            }
        }
        
        internal static string tabSpecific {
            get {
                return ResourceManager.GetString("tabSpecific", resourceCulture);
            }
        }
        
        internal static string tabUser {
            get {
                return ResourceManager.GetString("tabUser", resourceCulture);
            }
        }
        
        internal static string threadHigh {
            get {
                return ResourceManager.GetString("threadHigh", resourceCulture);
            }
        }
        
        internal static string threadLow {
            get {
                return ResourceManager.GetString("threadLow", resourceCulture);
            }
        }
        
        internal static string threadNormal {
            get {
                return ResourceManager.GetString("threadNormal", resourceCulture);
            }
        }
        
        internal static string titleOutOfOfficeUsersManagement {
            get {
                return ResourceManager.GetString("titleOutOfOfficeUsersManagement", resourceCulture);
            }
        }
        
        internal static string titleRoleManagement {
            get {
                return ResourceManager.GetString("titleRoleManagement", resourceCulture);
            }
        }
        
        internal static string title_ProcManagement {
            get {
                return ResourceManager.GetString("title_ProcManagement", resourceCulture);
            }
        }
        
        internal static string typeEveryone {
            get {
                return ResourceManager.GetString("typeEveryone", resourceCulture);
            }
        }
        
        internal static string typeGroup {
            get {
                return ResourceManager.GetString("typeGroup", resourceCulture);
            }
        }
        
        internal static string typeRole {
            get {
                return ResourceManager.GetString("typeRole", resourceCulture);
            }
        }
        
        internal static string typeUser {
            get {
                return ResourceManager.GetString("typeUser", resourceCulture);
            }
        }
        
        internal static string userAnonymous {
            get {
                return ResourceManager.GetString("userAnonymous", resourceCulture);
            }
        }
        
        internal static string Versions_Date {
            get {
                return ResourceManager.GetString("Versions_Date", resourceCulture);
            }
        }
        
        internal static string Versions_default {
            get {
                return ResourceManager.GetString("Versions_default", resourceCulture);
            }
        }
        
        internal static string Versions_Desc {
            get {
                return ResourceManager.GetString("Versions_Desc", resourceCulture);
            }
        }
        
        internal static string Versions_Label {
            get {
                return ResourceManager.GetString("Versions_Label", resourceCulture);
            }
        }
        
        internal static string Versions_Source {
            get {
                return ResourceManager.GetString("Versions_Source", resourceCulture);
            }
        }
        
        internal static string Versions_User {
            get {
                return ResourceManager.GetString("Versions_User", resourceCulture);
            }
        }
        
        internal static string Versions_versionNumber {
            get {
                return ResourceManager.GetString("Versions_versionNumber", resourceCulture);
            }
        }
        
        internal static string warn_ChangeDomainConfig {
            get {
                return ResourceManager.GetString("warn_ChangeDomainConfig", resourceCulture);
            }
        }
        
        internal static string warn_ChangeDomainUnaccessible {
            get {
                return ResourceManager.GetString("warn_ChangeDomainUnaccessible", resourceCulture);
            }
        }
        
        internal static string warn_DateAdded {
            get {
                return ResourceManager.GetString("warn_DateAdded", resourceCulture);
            }
        }
        
        internal static string warn_DefaultVer {
            get {
                return ResourceManager.GetString("warn_DefaultVer", resourceCulture);
            }
        }
        
        internal static string warn_DelegateOne {
            get {
                return ResourceManager.GetString("warn_DelegateOne", resourceCulture);
            }
        }
        
        internal static string warn_DeleteAll {
            get {
                return ResourceManager.GetString("warn_DeleteAll", resourceCulture);
            }
        }
        
        internal static string warn_DeleteVersions {
            get {
                return ResourceManager.GetString("warn_DeleteVersions", resourceCulture);
            }
        }
        
        internal static string warn_DomainUnreachableNetbiosMismatch {
            get {
                return ResourceManager.GetString("warn_DomainUnreachableNetbiosMismatch", resourceCulture);
            }
        }
        
        internal static string warn_DomainUnreachableSubdomain {
            get {
                return ResourceManager.GetString("warn_DomainUnreachableSubdomain", resourceCulture);
            }
        }
        
        internal static string warn_LookupNoData {
            get {
                return ResourceManager.GetString("warn_LookupNoData", resourceCulture);
            }
        }
        
        internal static string warn_NoDelegateSel {
            get {
                return ResourceManager.GetString("warn_NoDelegateSel", resourceCulture);
            }
        }
        
        internal static string warn_NoRole {
            get {
                return ResourceManager.GetString("warn_NoRole", resourceCulture);
            }
        }
        
        internal static string warn_ProcInstStarted {
            get {
                return ResourceManager.GetString("warn_ProcInstStarted", resourceCulture);
            }
        }
        
        internal static string warn_ProcInstStopped {
            get {
                return ResourceManager.GetString("warn_ProcInstStopped", resourceCulture);
            }
        }
        
        internal static string warn_Redirect {
            get {
                return ResourceManager.GetString("warn_Redirect", resourceCulture);
            }
        }
        
        internal static string warn_ReqValues {
            get {
                return ResourceManager.GetString("warn_ReqValues", resourceCulture);
            }
        }
        
        internal static string warn_SelectItem {
            get {
                return ResourceManager.GetString("warn_SelectItem", resourceCulture);
            }
        }
        
        internal static string warn_SelectProcInst {
            get {
                return ResourceManager.GetString("warn_SelectProcInst", resourceCulture);
            }
        }
        
        internal static string warn_SelectUser {
            get {
                return ResourceManager.GetString("warn_SelectUser", resourceCulture);
            }
        }
        
        internal static string warn_SelGotoInst {
            get {
                return ResourceManager.GetString("warn_SelGotoInst", resourceCulture);
            }
        }
        
        internal static string warn_SelGotoInstOnly {
            get {
                return ResourceManager.GetString("warn_SelGotoInstOnly", resourceCulture);
            }
        }
        
        internal static string warn_SelUsrDelegate {
            get {
                return ResourceManager.GetString("warn_SelUsrDelegate", resourceCulture);
            }
        }
        
        internal static string warn_SpecialChars {
            get {
                return ResourceManager.GetString("warn_SpecialChars", resourceCulture);
            }
        }
        
        internal static string Worklist_actDisplayName {
            get {
                return ResourceManager.GetString("Worklist_actDisplayName", resourceCulture);
            }
        }
        
        internal static string Worklist_actName {
            get {
                return ResourceManager.GetString("Worklist_actName", resourceCulture);
            }
        }
        
        internal static string Worklist_destination {
            get {
                return ResourceManager.GetString("Worklist_destination", resourceCulture);
            }
        }
        
        internal static string Worklist_eventName {
            get {
                return ResourceManager.GetString("Worklist_eventName", resourceCulture);
            }
        }
        
        internal static string Worklist_folio {
            get {
                return ResourceManager.GetString("Worklist_folio", resourceCulture);
            }
        }
        
        internal static string Worklist_processName {
            get {
                return ResourceManager.GetString("Worklist_processName", resourceCulture);
            }
        }
        
        internal static string Worklist_startDate {
            get {
                return ResourceManager.GetString("Worklist_startDate", resourceCulture);
            }
        }
        
        internal static string Worklist_Status {
            get {
                return ResourceManager.GetString("Worklist_Status", resourceCulture);
            }
        }
        
        internal static string _Edit_String_Table {
            get {
                return ResourceManager.GetString("_Edit_String_Table", resourceCulture);
            }
        }
    }
}
