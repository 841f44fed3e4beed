namespace Resources {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Web.Application.StronglyTypedResourceProxyBuilder", "9.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ReportIndex {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ReportIndex() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Resources.ReportIndex", global::System.Reflection.Assembly.Load("App_GlobalResources"));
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
        
        internal static string actDelete {
            get {
                return ResourceManager.GetString("actDelete", resourceCulture);
            }
        }
        
        internal static string actEdit {
            get {
                return ResourceManager.GetString("actEdit", resourceCulture);
            }
        }
        
        internal static string actExport {
            get {
                return ResourceManager.GetString("actExport", resourceCulture);
            }
        }
        
        internal static string alertDelete {
            get {
                return ResourceManager.GetString("alertDelete", resourceCulture);
            }
        }
        
        internal static string btnCancel {
            get {
                return ResourceManager.GetString("btnCancel", resourceCulture);
            }
        }
        
        internal static string btnExport {
            get {
                return ResourceManager.GetString("btnExport", resourceCulture);
            }
        }
        
        internal static string btnNew {
            get {
                return ResourceManager.GetString("btnNew", resourceCulture);
            }
        }
        
        internal static string btnNo {
            get {
                return ResourceManager.GetString("btnNo", resourceCulture);
            }
        }
        
        internal static string btnYes {
            get {
                return ResourceManager.GetString("btnYes", resourceCulture);
            }
        }
        
        internal static string lblA {
            get {
                return ResourceManager.GetString("lblA", resourceCulture);
            }
        }
        
        internal static string lblAction {
            get {
                return ResourceManager.GetString("lblAction", resourceCulture);
            }
        }
        
        internal static string lblAll {
            get {
                return ResourceManager.GetString("lblAll", resourceCulture);
            }
        }
        
        internal static string lblB {
            get {
                return ResourceManager.GetString("lblB", resourceCulture);
            }
        }
        
        internal static string lblC {
            get {
                return ResourceManager.GetString("lblC", resourceCulture);
            }
        }
        
        internal static string lblD {
            get {
                return ResourceManager.GetString("lblD", resourceCulture);
            }
        }
        
        internal static string lblDate {
            get {
                return ResourceManager.GetString("lblDate", resourceCulture);
            }
        }
        
        internal static string lblDescr {
            get {
                return ResourceManager.GetString("lblDescr", resourceCulture);
            }
        }
        
        internal static string lblE {
            get {
                return ResourceManager.GetString("lblE", resourceCulture);
            }
        }
        
        internal static string lblF {
            get {
                return ResourceManager.GetString("lblF", resourceCulture);
            }
        }
        
        internal static string lblG {
            get {
                return ResourceManager.GetString("lblG", resourceCulture);
            }
        }
        
        internal static string lblH {
            get {
                return ResourceManager.GetString("lblH", resourceCulture);
            }
        }
        
        internal static string lblI {
            get {
                return ResourceManager.GetString("lblI", resourceCulture);
            }
        }
        
        internal static string lblJ {
            get {
                return ResourceManager.GetString("lblJ", resourceCulture);
            }
        }
        
        internal static string lblK {
            get {
                return ResourceManager.GetString("lblK", resourceCulture);
            }
        }
        
        internal static string lblL {
            get {
                return ResourceManager.GetString("lblL", resourceCulture);
            }
        }
        
        internal static string lblM {
            get {
                return ResourceManager.GetString("lblM", resourceCulture);
            }
        }
        
        internal static string lblModified {
            get {
                return ResourceManager.GetString("lblModified", resourceCulture);
            }
        }
        
        internal static string lblN {
            get {
                return ResourceManager.GetString("lblN", resourceCulture);
            }
        }
        
        internal static string lblO {
            get {
                return ResourceManager.GetString("lblO", resourceCulture);
            }
        }
        
        internal static string lblP {
            get {
                return ResourceManager.GetString("lblP", resourceCulture);
            }
        }
        
        internal static string lblQ {
            get {
                return ResourceManager.GetString("lblQ", resourceCulture);
            }
        }
        
        internal static string lblR {
            get {
                return ResourceManager.GetString("lblR", resourceCulture);
            }
        }
        
        internal static string lblreportFolder {
            get {
                return ResourceManager.GetString("lblreportFolder", resourceCulture);
            }
        }
        
        internal static string lblReportName {
            get {
                return ResourceManager.GetString("lblReportName", resourceCulture);
            }
        }
        
        internal static string lblS {
            get {
                return ResourceManager.GetString("lblS", resourceCulture);
            }
        }
        
        internal static string lblT {
            get {
                return ResourceManager.GetString("lblT", resourceCulture);
            }
        }
        
        internal static string lblU {
            get {
                return ResourceManager.GetString("lblU", resourceCulture);
            }
        }
        
        internal static string lblV {
            get {
                return ResourceManager.GetString("lblV", resourceCulture);
            }
        }
        
        internal static string lblW {
            get {
                return ResourceManager.GetString("lblW", resourceCulture);
            }
        }
        
        internal static string lblX {
            get {
                return ResourceManager.GetString("lblX", resourceCulture);
            }
        }
        
        internal static string lblY {
            get {
                return ResourceManager.GetString("lblY", resourceCulture);
            }
        }
        
        internal static string lblZ {
            get {
                return ResourceManager.GetString("lblZ", resourceCulture);
            }
        }
        
        internal static string optCsv {
            get {
                return ResourceManager.GetString("optCsv", resourceCulture);
            }
        }
        
        internal static string optExcel {
            get {
                return ResourceManager.GetString("optExcel", resourceCulture);
            }
        }
        
        internal static string optPDF {
            get {
                return ResourceManager.GetString("optPDF", resourceCulture);
            }
        }
        
        internal static string optTiff {
            get {
                return ResourceManager.GetString("optTiff", resourceCulture);
            }
        }
        
        internal static string optWeb {
            get {
                return ResourceManager.GetString("optWeb", resourceCulture);
            }
        }
        
        internal static string optXml {
            get {
                return ResourceManager.GetString("optXml", resourceCulture);
            }
        }
    }
}
