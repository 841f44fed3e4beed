namespace Resources {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Web.Application.StronglyTypedResourceProxyBuilder", "9.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ReportViewer {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ReportViewer() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Resources.ReportViewer", global::System.Reflection.Assembly.Load("App_GlobalResources"));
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
        
        internal static string CreateNewReport {
            get {
                return ResourceManager.GetString("CreateNewReport", resourceCulture);
            }
        }
        
        internal static string CurrentFilters {
            get {
                return ResourceManager.GetString("CurrentFilters", resourceCulture);
            }
        }
        
        internal static string EditFilter {
            get {
                return ResourceManager.GetString("EditFilter", resourceCulture);
            }
        }
        
        internal static string EditFilterItems {
            get {
                return ResourceManager.GetString("EditFilterItems", resourceCulture);
            }
        }
        
        internal static string EditReport {
            get {
                return ResourceManager.GetString("EditReport", resourceCulture);
            }
        }
        
        internal static string GroupBy {
            get {
                return ResourceManager.GetString("GroupBy", resourceCulture);
            }
        }
        
        internal static string MaximizeFilterOptions {
            get {
                return ResourceManager.GetString("MaximizeFilterOptions", resourceCulture);
            }
        }
        
        internal static string MinimizeFilterOptions {
            get {
                return ResourceManager.GetString("MinimizeFilterOptions", resourceCulture);
            }
        }
        
        internal static string ModifyGrouping {
            get {
                return ResourceManager.GetString("ModifyGrouping", resourceCulture);
            }
        }
        
        internal static string NoneSelected {
            get {
                return ResourceManager.GetString("NoneSelected", resourceCulture);
            }
        }
        
        internal static string Parameters {
            get {
                return ResourceManager.GetString("Parameters", resourceCulture);
            }
        }
        
        internal static string PopupReportCancelConfirm {
            get {
                return ResourceManager.GetString("PopupReportCancelConfirm", resourceCulture);
            }
        }
        
        internal static string PopupReportGrouping {
            get {
                return ResourceManager.GetString("PopupReportGrouping", resourceCulture);
            }
        }
        
        internal static string PopupReportGroupingWarning {
            get {
                return ResourceManager.GetString("PopupReportGroupingWarning", resourceCulture);
            }
        }
        
        internal static string PopupReportInfoHeading {
            get {
                return ResourceManager.GetString("PopupReportInfoHeading", resourceCulture);
            }
        }
        
        internal static string PopupReportInfoText {
            get {
                return ResourceManager.GetString("PopupReportInfoText", resourceCulture);
            }
        }
        
        internal static string PopupSaveReportAs {
            get {
                return ResourceManager.GetString("PopupSaveReportAs", resourceCulture);
            }
        }
        
        internal static string PopupSaveReportAsCategory {
            get {
                return ResourceManager.GetString("PopupSaveReportAsCategory", resourceCulture);
            }
        }
        
        internal static string PopupSaveReportAsInfo {
            get {
                return ResourceManager.GetString("PopupSaveReportAsInfo", resourceCulture);
            }
        }
        
        internal static string PopupSaveReportAsUniqueName {
            get {
                return ResourceManager.GetString("PopupSaveReportAsUniqueName", resourceCulture);
            }
        }
        
        internal static string ReportColumnGrouping {
            get {
                return ResourceManager.GetString("ReportColumnGrouping", resourceCulture);
            }
        }
        
        internal static string ReportGroupAnd {
            get {
                return ResourceManager.GetString("ReportGroupAnd", resourceCulture);
            }
        }
        
        internal static string ReportGroupings {
            get {
                return ResourceManager.GetString("ReportGroupings", resourceCulture);
            }
        }
        
        internal static string ReportOptions {
            get {
                return ResourceManager.GetString("ReportOptions", resourceCulture);
            }
        }
        
        internal static string ReportRowGrouping {
            get {
                return ResourceManager.GetString("ReportRowGrouping", resourceCulture);
            }
        }
        
        internal static string ReportViewerHeading {
            get {
                return ResourceManager.GetString("ReportViewerHeading", resourceCulture);
            }
        }
        
        internal static string ReportViewerInfo {
            get {
                return ResourceManager.GetString("ReportViewerInfo", resourceCulture);
            }
        }
        
        internal static string ReRunReport {
            get {
                return ResourceManager.GetString("ReRunReport", resourceCulture);
            }
        }
    }
}
