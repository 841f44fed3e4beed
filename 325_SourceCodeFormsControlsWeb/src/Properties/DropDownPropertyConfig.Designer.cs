namespace SourceCode.Forms.Controls.Web.Properties {
    using System;
    
    
    /// <summary>
    /// The strings of the drop-down list's property configuration panel, read from the embedded resource file of the same name. No part holds
    /// their texts, so the file is empty and each lookup gives null.
    /// </summary>
    internal class DropDownPropertyConfig {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("SourceCode.Forms.Controls.Web.Properties.DropDownPropertyConfig", typeof(DropDownPropertyConfig).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string ChildJoinProperty {
            get { return ResourceManager.GetString("ChildJoinProperty", resourceCulture); }
        }

        internal static string CompositeSOName {
            get { return ResourceManager.GetString("CompositeSOName", resourceCulture); }
        }

        internal static string DisplayItems {
            get { return ResourceManager.GetString("DisplayItems", resourceCulture); }
        }

        internal static string DisplayTemplateHeader {
            get { return ResourceManager.GetString("DisplayTemplateHeader", resourceCulture); }
        }

        internal static string DropDownConfigHeader {
            get { return ResourceManager.GetString("DropDownConfigHeader", resourceCulture); }
        }

        internal static string EmptyFixedListValidation {
            get { return ResourceManager.GetString("EmptyFixedListValidation", resourceCulture); }
        }

        internal static string FilterFromControl {
            get { return ResourceManager.GetString("FilterFromControl", resourceCulture); }
        }

        internal static string FixedListDialogTitle {
            get { return ResourceManager.GetString("FixedListDialogTitle", resourceCulture); }
        }

        internal static string FixedListItemsLabel {
            get { return ResourceManager.GetString("FixedListItemsLabel", resourceCulture); }
        }

        internal static string FixedListItemsWatermark {
            get { return ResourceManager.GetString("FixedListItemsWatermark", resourceCulture); }
        }

        internal static string FixedListLabel {
            get { return ResourceManager.GetString("FixedListLabel", resourceCulture); }
        }

        internal static string ItemsRequired {
            get { return ResourceManager.GetString("ItemsRequired", resourceCulture); }
        }

        internal static string LabelDefault {
            get { return ResourceManager.GetString("LabelDefault", resourceCulture); }
        }

        internal static string LabelDefault_Tooltip {
            get { return ResourceManager.GetString("LabelDefault_Tooltip", resourceCulture); }
        }

        internal static string OptionNone {
            get { return ResourceManager.GetString("OptionNone", resourceCulture); }
        }

        internal static string ParentControl {
            get { return ResourceManager.GetString("ParentControl", resourceCulture); }
        }

        internal static string ParentJoinProperty {
            get { return ResourceManager.GetString("ParentJoinProperty", resourceCulture); }
        }

        internal static string PreloadDataCheck {
            get { return ResourceManager.GetString("PreloadDataCheck", resourceCulture); }
        }

        internal static string PreloadDataCheckTooltip {
            get { return ResourceManager.GetString("PreloadDataCheckTooltip", resourceCulture); }
        }

        internal static string SelectLookupSOHeader {
            get { return ResourceManager.GetString("SelectLookupSOHeader", resourceCulture); }
        }

        internal static string SelectLookupSoError {
            get { return ResourceManager.GetString("SelectLookupSoError", resourceCulture); }
        }

        internal static string SelectSOHeader {
            get { return ResourceManager.GetString("SelectSOHeader", resourceCulture); }
        }

        internal static string SelectSoError {
            get { return ResourceManager.GetString("SelectSoError", resourceCulture); }
        }

        internal static string UseCompositeSO {
            get { return ResourceManager.GetString("UseCompositeSO", resourceCulture); }
        }

        internal static string UseFixedListAsDataSource {
            get { return ResourceManager.GetString("UseFixedListAsDataSource", resourceCulture); }
        }

        internal static string UseSmartObjectAsDataSource {
            get { return ResourceManager.GetString("UseSmartObjectAsDataSource", resourceCulture); }
        }

        internal static string labelDisplay {
            get { return ResourceManager.GetString("labelDisplay", resourceCulture); }
        }

        internal static string labelListSmartObject {
            get { return ResourceManager.GetString("labelListSmartObject", resourceCulture); }
        }

        internal static string labelLookupJoinProperty {
            get { return ResourceManager.GetString("labelLookupJoinProperty", resourceCulture); }
        }

        internal static string labelLookupMethod {
            get { return ResourceManager.GetString("labelLookupMethod", resourceCulture); }
        }

        internal static string labelLookupSmartObject {
            get { return ResourceManager.GetString("labelLookupSmartObject", resourceCulture); }
        }

        internal static string labelMethod {
            get { return ResourceManager.GetString("labelMethod", resourceCulture); }
        }

        internal static string labelSmartObject {
            get { return ResourceManager.GetString("labelSmartObject", resourceCulture); }
        }

        internal static string labelSourceJoinProperty {
            get { return ResourceManager.GetString("labelSourceJoinProperty", resourceCulture); }
        }

        internal static string labelValue {
            get { return ResourceManager.GetString("labelValue", resourceCulture); }
        }

        internal static string nodeAssociatedSmartObjects {
            get { return ResourceManager.GetString("nodeAssociatedSmartObjects", resourceCulture); }
        }

        internal static string nodeCompositeSmartObjects {
            get { return ResourceManager.GetString("nodeCompositeSmartObjects", resourceCulture); }
        }

        internal static string withDisplaySo {
            get { return ResourceManager.GetString("withDisplaySo", resourceCulture); }
        }

        internal static string withoutDisplaySo {
            get { return ResourceManager.GetString("withoutDisplaySo", resourceCulture); }
        }
    }
}
