namespace Resources {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Web.Application.StronglyTypedResourceProxyBuilder", "9.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ReportDesigner {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ReportDesigner() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Resources.ReportDesigner", global::System.Reflection.Assembly.Load("App_GlobalResources"));
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string Actions {
            get {
                return ResourceManager.GetString("Actions", resourceCulture);
            }
        }
        
        internal static string alertName {
            get {
                return ResourceManager.GetString("alertName", resourceCulture);
            }
        }
        
        internal static string alertNoObj {
            get {
                return ResourceManager.GetString("alertNoObj", resourceCulture);
            }
        }
        
        internal static string AllRelated {
            get {
                return ResourceManager.GetString("AllRelated", resourceCulture);
            }
        }
        
        internal static string AllReports {
            get {
                return ResourceManager.GetString("AllReports", resourceCulture);
            }
        }
        
        internal static string AllReportsHelpText {
            get {
                return ResourceManager.GetString("AllReportsHelpText", resourceCulture);
            }
        }
        
        internal static string altHide {
            get {
                return ResourceManager.GetString("altHide", resourceCulture);
            }
        }
        
        internal static string altShow {
            get {
                return ResourceManager.GetString("altShow", resourceCulture);
            }
        }
        
        internal static string btnCancel {
            get {
                return ResourceManager.GetString("btnCancel", resourceCulture);
            }
        }
        
        internal static string btnCreateReport {
            get {
                return ResourceManager.GetString("btnCreateReport", resourceCulture);
            }
        }
        
        internal static string btnEdit {
            get {
                return ResourceManager.GetString("btnEdit", resourceCulture);
            }
        }
        
        internal static string btnImportReport {
            get {
                return ResourceManager.GetString("btnImportReport", resourceCulture);
            }
        }
        
        internal static string btnOK {
            get {
                return ResourceManager.GetString("btnOK", resourceCulture);
            }
        }
        
        internal static string btnPreview {
            get {
                return ResourceManager.GetString("btnPreview", resourceCulture);
            }
        }
        
        internal static string btnRefresh {
            get {
                return ResourceManager.GetString("btnRefresh", resourceCulture);
            }
        }
        
        internal static string btnRun {
            get {
                return ResourceManager.GetString("btnRun", resourceCulture);
            }
        }
        
        internal static string btnSave {
            get {
                return ResourceManager.GetString("btnSave", resourceCulture);
            }
        }
        
        internal static string btnSaveAs {
            get {
                return ResourceManager.GetString("btnSaveAs", resourceCulture);
            }
        }
        
        internal static string btnSearch {
            get {
                return ResourceManager.GetString("btnSearch", resourceCulture);
            }
        }
        
        internal static string ColumnHead_CreateDate {
            get {
                return ResourceManager.GetString("ColumnHead_CreateDate", resourceCulture);
            }
        }
        
        internal static string ColumnHead_Delete {
            get {
                return ResourceManager.GetString("ColumnHead_Delete", resourceCulture);
            }
        }
        
        internal static string ColumnHead_Description {
            get {
                return ResourceManager.GetString("ColumnHead_Description", resourceCulture);
            }
        }
        
        internal static string ColumnHead_Edit {
            get {
                return ResourceManager.GetString("ColumnHead_Edit", resourceCulture);
            }
        }
        
        internal static string ColumnHead_Name {
            get {
                return ResourceManager.GetString("ColumnHead_Name", resourceCulture);
            }
        }
        
        internal static string ColumnHead_Owner {
            get {
                return ResourceManager.GetString("ColumnHead_Owner", resourceCulture);
            }
        }
        
        internal static string ColumnHead_ViewDate {
            get {
                return ResourceManager.GetString("ColumnHead_ViewDate", resourceCulture);
            }
        }
        
        internal static string ContextReport_Delete {
            get {
                return ResourceManager.GetString("ContextReport_Delete", resourceCulture);
            }
        }
        
        internal static string ContextReport_Edit {
            get {
                return ResourceManager.GetString("ContextReport_Edit", resourceCulture);
            }
        }
        
        internal static string ContextReport_Run {
            get {
                return ResourceManager.GetString("ContextReport_Run", resourceCulture);
            }
        }
        
        internal static string CountHeaderPost {
            get {
                return ResourceManager.GetString("CountHeaderPost", resourceCulture);
            }
        }
        
        internal static string CountHeaderPre {
            get {
                return ResourceManager.GetString("CountHeaderPre", resourceCulture);
            }
        }
        
        internal static string DrillTab {
            get {
                return ResourceManager.GetString("DrillTab", resourceCulture);
            }
        }
        
        internal static string ExceptionMessage {
            get {
                return ResourceManager.GetString("ExceptionMessage", resourceCulture);
            }
        }
        
        internal static string ExceptionTitle {
            get {
                return ResourceManager.GetString("ExceptionTitle", resourceCulture);
            }
        }
        
        internal static string ExceptionType {
            get {
                return ResourceManager.GetString("ExceptionType", resourceCulture);
            }
        }
        
        internal static string filterCondition {
            get {
                return ResourceManager.GetString("filterCondition", resourceCulture);
            }
        }
        
        internal static string FormatTab {
            get {
                return ResourceManager.GetString("FormatTab", resourceCulture);
            }
        }
        
        internal static string image {
            get {
                return ResourceManager.GetString("image", resourceCulture);
            }
        }
        
        internal static string ImportReports {
            get {
                return ResourceManager.GetString("ImportReports", resourceCulture);
            }
        }
        
        internal static string lblEndDate {
            get {
                return ResourceManager.GetString("lblEndDate", resourceCulture);
            }
        }
        
        internal static string locCancelButton {
            get {
                return ResourceManager.GetString("locCancelButton", resourceCulture);
            }
        }
        
        internal static string locRenameButton {
            get {
                return ResourceManager.GetString("locRenameButton", resourceCulture);
            }
        }
        
        internal static string locReplaceButton {
            get {
                return ResourceManager.GetString("locReplaceButton", resourceCulture);
            }
        }
        
        internal static string locReportDesignerCheckIntegratedModeErrorMessage {
            get {
                return ResourceManager.GetString("locReportDesignerCheckIntegratedModeErrorMessage", resourceCulture);
            }
        }
        
        internal static string locReportDesignerCheckIntegratedModeImportError {
            get {
                return ResourceManager.GetString("locReportDesignerCheckIntegratedModeImportError", resourceCulture);
            }
        }
        
        internal static string locReportDesignerCheckIntegratedModePublishError {
            get {
                return ResourceManager.GetString("locReportDesignerCheckIntegratedModePublishError", resourceCulture);
            }
        }
        
        internal static string locReportDesignerExportDescr {
            get {
                return ResourceManager.GetString("locReportDesignerExportDescr", resourceCulture);
            }
        }
        
        internal static string locReportDesignerExportPopupHead {
            get {
                return ResourceManager.GetString("locReportDesignerExportPopupHead", resourceCulture);
            }
        }
        
        internal static string locReportDesignerMainMenuHeading1 {
            get {
                return ResourceManager.GetString("locReportDesignerMainMenuHeading1", resourceCulture);
            }
        }
        
        internal static string locReportDesignerMainMenuHeading2 {
            get {
                return ResourceManager.GetString("locReportDesignerMainMenuHeading2", resourceCulture);
            }
        }
        
        internal static string locReportDesignerMainMenuHeading3 {
            get {
                return ResourceManager.GetString("locReportDesignerMainMenuHeading3", resourceCulture);
            }
        }
        
        internal static string locReportDesignerMainMenuHeading4 {
            get {
                return ResourceManager.GetString("locReportDesignerMainMenuHeading4", resourceCulture);
            }
        }
        
        internal static string mnuDelete {
            get {
                return ResourceManager.GetString("mnuDelete", resourceCulture);
            }
        }
        
        internal static string op {
            get {
                return ResourceManager.GetString("op", resourceCulture);
            }
        }
        
        internal static string optGraph {
            get {
                return ResourceManager.GetString("optGraph", resourceCulture);
            }
        }
        
        internal static string optMatrix {
            get {
                return ResourceManager.GetString("optMatrix", resourceCulture);
            }
        }
        
        internal static string optSummary {
            get {
                return ResourceManager.GetString("optSummary", resourceCulture);
            }
        }
        
        internal static string optTabular {
            get {
                return ResourceManager.GetString("optTabular", resourceCulture);
            }
        }
        
        internal static string RecentlyAdded {
            get {
                return ResourceManager.GetString("RecentlyAdded", resourceCulture);
            }
        }
        
        internal static string RecentlyAddedHelpText {
            get {
                return ResourceManager.GetString("RecentlyAddedHelpText", resourceCulture);
            }
        }
        
        internal static string RecentlyViewed {
            get {
                return ResourceManager.GetString("RecentlyViewed", resourceCulture);
            }
        }
        
        internal static string RecentlyViewedHelpText {
            get {
                return ResourceManager.GetString("RecentlyViewedHelpText", resourceCulture);
            }
        }
        
        internal static string RefreshButton {
            get {
                return ResourceManager.GetString("RefreshButton", resourceCulture);
            }
        }
        
        internal static string report {
            get {
                return ResourceManager.GetString("report", resourceCulture);
            }
        }
        
        internal static string ReportCategoryTreeExceptionHeading {
            get {
                return ResourceManager.GetString("ReportCategoryTreeExceptionHeading", resourceCulture);
            }
        }
        
        internal static string ReportCategoryTreeSelectHeading {
            get {
                return ResourceManager.GetString("ReportCategoryTreeSelectHeading", resourceCulture);
            }
        }
        
        internal static string ReportImportInfo {
            get {
                return ResourceManager.GetString("ReportImportInfo", resourceCulture);
            }
        }
        
        internal static string ReportInfo {
            get {
                return ResourceManager.GetString("ReportInfo", resourceCulture);
            }
        }
        
        internal static string ReportingServices {
            get {
                return ResourceManager.GetString("ReportingServices", resourceCulture);
            }
        }
        
        internal static string ReportOptions {
            get {
                return ResourceManager.GetString("ReportOptions", resourceCulture);
            }
        }
        
        internal static string ReportPageHeading {
            get {
                return ResourceManager.GetString("ReportPageHeading", resourceCulture);
            }
        }
        
        internal static string ReportPopupConfirmDelete {
            get {
                return ResourceManager.GetString("ReportPopupConfirmDelete", resourceCulture);
            }
        }
        
        internal static string ReportPopupConfirmDelete1 {
            get {
                return ResourceManager.GetString("ReportPopupConfirmDelete1", resourceCulture);
            }
        }
        
        internal static string ReportPopupHeadingDelete {
            get {
                return ResourceManager.GetString("ReportPopupHeadingDelete", resourceCulture);
            }
        }
        
        internal static string Reports {
            get {
                return ResourceManager.GetString("Reports", resourceCulture);
            }
        }
        
        internal static string ReportType {
            get {
                return ResourceManager.GetString("ReportType", resourceCulture);
            }
        }
        
        internal static string RowGrouping {
            get {
                return ResourceManager.GetString("RowGrouping", resourceCulture);
            }
        }
        
        internal static string SaveToCategorySystem {
            get {
                return ResourceManager.GetString("SaveToCategorySystem", resourceCulture);
            }
        }
        
        internal static string SearchText {
            get {
                return ResourceManager.GetString("SearchText", resourceCulture);
            }
        }
        
        internal static string StylingTab {
            get {
                return ResourceManager.GetString("StylingTab", resourceCulture);
            }
        }
    }
}
