namespace SourceCode.Forms.Controls.Web.ControlPack.Properties {
    using System;
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Progress {
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Progress() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SourceCode.Forms.Controls.Web.ControlPack.Properties.Progress", typeof(Progress).Assembly);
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
        
        internal static string AccessibilityProgressMultiStatusText {
            get {
                return ResourceManager.GetString("AccessibilityProgressMultiStatusText", resourceCulture);
            }
        }
        
        internal static string AccessibilityProgressStatusText {
            get {
                return ResourceManager.GetString("AccessibilityProgressStatusText", resourceCulture);
            }
        }
        
        internal static string AssociatedJoinPropertyLabelText {
            get {
                return ResourceManager.GetString("AssociatedJoinPropertyLabelText", resourceCulture);
            }
        }
        
        internal static string AssociationMethodLabelText {
            get {
                return ResourceManager.GetString("AssociationMethodLabelText", resourceCulture);
            }
        }
        
        internal static string AssociationSOLabelText {
            get {
                return ResourceManager.GetString("AssociationSOLabelText", resourceCulture);
            }
        }
        
        internal static string ChildJoinPropertyLabelText {
            get {
                return ResourceManager.GetString("ChildJoinPropertyLabelText", resourceCulture);
            }
        }
        
        internal static string CompleteStatusText {
            get {
                return ResourceManager.GetString("CompleteStatusText", resourceCulture);
            }
        }
        
        internal static string ConditionalStylesLabelText {
            get {
                return ResourceManager.GetString("ConditionalStylesLabelText", resourceCulture);
            }
        }
        
        internal static string ControlDisplayName {
            get {
                return ResourceManager.GetString("ControlDisplayName", resourceCulture);
            }
        }
        
        internal static string ControlDisplayValue {
            get {
                return ResourceManager.GetString("ControlDisplayValue", resourceCulture);
            }
        }
        
        internal static string ControlNameLabelText {
            get {
                return ResourceManager.GetString("ControlNameLabelText", resourceCulture);
            }
        }
        
        internal static string ControlNotFound {
            get {
                return ResourceManager.GetString("ControlNotFound", resourceCulture);
            }
        }
        
        internal static string DataSourceCategoryText {
            get {
                return ResourceManager.GetString("DataSourceCategoryText", resourceCulture);
            }
        }
        
        internal static string DataSourceTypeLabelText {
            get {
                return ResourceManager.GetString("DataSourceTypeLabelText", resourceCulture);
            }
        }
        
        internal static string DefaultSOPropertyLabelText {
            get {
                return ResourceManager.GetString("DefaultSOPropertyLabelText", resourceCulture);
            }
        }
        
        internal static string DetailCategoryText {
            get {
                return ResourceManager.GetString("DetailCategoryText", resourceCulture);
            }
        }
        
        internal static string DisplayJoinPropertyLabelText {
            get {
                return ResourceManager.GetString("DisplayJoinPropertyLabelText", resourceCulture);
            }
        }
        
        internal static string DisplayMethodLabelText {
            get {
                return ResourceManager.GetString("DisplayMethodLabelText", resourceCulture);
            }
        }
        
        internal static string DisplaySOLabelText {
            get {
                return ResourceManager.GetString("DisplaySOLabelText", resourceCulture);
            }
        }
        
        internal static string DisplayTemplateLabelText {
            get {
                return ResourceManager.GetString("DisplayTemplateLabelText", resourceCulture);
            }
        }
        
        internal static string ErrorStatusText {
            get {
                return ResourceManager.GetString("ErrorStatusText", resourceCulture);
            }
        }
        
        internal static string FixedListItemsLabelText {
            get {
                return ResourceManager.GetString("FixedListItemsLabelText", resourceCulture);
            }
        }
        
        internal static string GeneralCategoryText {
            get {
                return ResourceManager.GetString("GeneralCategoryText", resourceCulture);
            }
        }
        
        internal static string InProgressIDLabelText {
            get {
                return ResourceManager.GetString("InProgressIDLabelText", resourceCulture);
            }
        }
        
        internal static string InProgressItemCategoryText {
            get {
                return ResourceManager.GetString("InProgressItemCategoryText", resourceCulture);
            }
        }
        
        internal static string InProgressStatusText {
            get {
                return ResourceManager.GetString("InProgressStatusText", resourceCulture);
            }
        }
        
        internal static string IsEnabledLabelText {
            get {
                return ResourceManager.GetString("IsEnabledLabelText", resourceCulture);
            }
        }
        
        internal static string IsReadOnlyLabelText {
            get {
                return ResourceManager.GetString("IsReadOnlyLabelText", resourceCulture);
            }
        }
        
        internal static string IsVisibleLabelText {
            get {
                return ResourceManager.GetString("IsVisibleLabelText", resourceCulture);
            }
        }
        
        internal static string NotImplemented {
            get {
                return ResourceManager.GetString("NotImplemented", resourceCulture);
            }
        }
        
        internal static string NotStartedStatusText {
            get {
                return ResourceManager.GetString("NotStartedStatusText", resourceCulture);
            }
        }
        
        internal static string ParentControlLabelText {
            get {
                return ResourceManager.GetString("ParentControlLabelText", resourceCulture);
            }
        }
        
        internal static string ParentJoinPropertyLabelText {
            get {
                return ResourceManager.GetString("ParentJoinPropertyLabelText", resourceCulture);
            }
        }
        
        internal static string PausedStatusText {
            get {
                return ResourceManager.GetString("PausedStatusText", resourceCulture);
            }
        }
        
        internal static string SelectedIDLabelText {
            get {
                return ResourceManager.GetString("SelectedIDLabelText", resourceCulture);
            }
        }
        
        internal static string SelectedItemCategoryText {
            get {
                return ResourceManager.GetString("SelectedItemCategoryText", resourceCulture);
            }
        }
        
        internal static string SettingsCategoryText {
            get {
                return ResourceManager.GetString("SettingsCategoryText", resourceCulture);
            }
        }
        
        internal static string StepText {
            get {
                return ResourceManager.GetString("StepText", resourceCulture);
            }
        }
        
        internal static string StylesLabelText {
            get {
                return ResourceManager.GetString("StylesLabelText", resourceCulture);
            }
        }
        
        internal static string ValuePropertyLabelText {
            get {
                return ResourceManager.GetString("ValuePropertyLabelText", resourceCulture);
            }
        }
        
        internal static string WidthLabelText {
            get {
                return ResourceManager.GetString("WidthLabelText", resourceCulture);
            }
        }
    }
}
