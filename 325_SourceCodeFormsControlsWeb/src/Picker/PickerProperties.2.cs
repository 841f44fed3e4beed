/*
 * Holds the picker's settings that are passed to its client-side behavior script. Each property
 * reads and writes a named value through the inherited GetPropertyValue and SetPropertyValue
 * helpers, and passes a fallback value to the getter. A ClientPropertyName attribute on each
 * property gives the underscore-prefixed name it has on the client side. The class attributes link
 * these settings to PickerTextBox as the target control and to the PickerBehavior.js resource as
 * the script. There is no logic beyond the property wrappers. A change must keep each property's
 * storage key, getter fallback and client name consistent with each other.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SourceCode.Forms.Controls.Web.Framework;
using SourceCode.Forms.Controls.Web.Shared;


namespace SourceCode.Forms.Controls.Web.Picker
{
    // The script string here is the same resource path that PickerRuntimeSearch registers under
    // its "PickerSearchConfig" key, so both must change together.
    [TargetControlType(typeof(PickerTextBox))]
    [ClientScriptResource("SourceCode.Forms.Controls.Web.PickerBehavior", "SourceCode.Forms.Controls.Web.Picker.Resources.PickerBehavior.js")]
    #region Default Properties
    /// <summary>
    /// Custom properties used for control rendering
    /// </summary>
    public class PickerProperties : FormsControlProperties
    {
        //alphabetize this file, please

        #region public Properties
        [ExtenderControlProperty]
        [ClientPropertyName("_dataSourceType")]
        public string DataSourceType
        {
            // The storage key repeats the property name, and String.Empty is the getter's
            // fallback; the string properties that follow use the same pattern.
            get { return GetPropertyValue<string>("DataSourceType", String.Empty); }
            set { SetPropertyValue<string>("DataSourceType", value); }
        }

        [ExtenderControlProperty]
        [ClientPropertyName("_smartObject")]
        public string SmartObject
        {
            get { return GetPropertyValue<string>("SmartObject", String.Empty); }
            set { SetPropertyValue<string>("SmartObject", value); }
        }

        [ExtenderControlProperty]
        [ClientPropertyName("_smartObjectMethod")]
        public string SmartObjectMethod
        {
            get { return GetPropertyValue<string>("SmartObjectMethod", String.Empty); }
            set { SetPropertyValue<string>("SmartObjectMethod", value); }
        }

        [ExtenderControlProperty]
        [ClientPropertyName("_filterProperty")]
        public string FilterProperty
        {
            get { return GetPropertyValue<string>("FilterProperty", String.Empty); }
            set { SetPropertyValue<string>("FilterProperty", value); }
        }

        [ExtenderControlProperty]
        [ClientPropertyName("_identifier")]
        public string Identifier
        {
            get { return GetPropertyValue<string>("Identifier", String.Empty); }
            set { SetPropertyValue<string>("Identifier", value); }
        }

        /// <summary>
        /// The storage key is "Display" and the client name is "_display", not "DisplayTemplate".
        /// Anything that reads this value by key or on the client uses the shorter name, and
        /// renaming the property changes neither.
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("_display")]
        public string DisplayTemplate
        {
            get { return GetPropertyValue<string>("Display", String.Empty); }
            set { SetPropertyValue<string>("Display", value); }
        }

        /// <summary>
        /// DefaultValue only tells designers and serializers what the default is; the getter
        /// fallback is the value actually used. Both say ";" and must be kept equal.
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("_delimiter")]
        [DefaultValue(";")]
        public string Delimiter
        {
            get { return GetPropertyValue<string>("Delimiter", ";"); }
            set { SetPropertyValue<string>("Delimiter", value); }
        }

        [ExtenderControlProperty]
        [ClientPropertyName("_saveXML")]
        [DefaultValue(false)]
        public bool SaveXML
        {
            // The bool properties pass a fallback that matches their DefaultValue attribute: false
            // for SaveXML, IsReadOnly, IsParentReadOnly, ChangeOnEditCompleted and
            // SetValueUseContains, and true for the others.
            get { return GetPropertyValue<bool>("SaveXML", false); }
            set { SetPropertyValue<bool>("SaveXML", value); }
        }

        /// <summary>
        /// Defaults to true, so a picker allows several selections unless it is explicitly set to
        /// false.
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("_allowMultipleSelections")]
        [DefaultValue(true)]
        public bool AllowMultipleSelections
        {
            get { return GetPropertyValue<bool>("AllowMultipleSelections", true); }
            set { SetPropertyValue<bool>("AllowMultipleSelections", value); }
        }

        [ExtenderControlProperty]
        [ClientPropertyName("_isParentVisible")]
        [DefaultValue(true)]
        [Description("Indicates whether the control's parent is visible or not")]
        public bool IsParentVisible
        {
            get { return GetPropertyValue<bool>("IsParentVisible", true); }
            set { SetPropertyValue<bool>("IsParentVisible", value); }
        }

        [ExtenderControlProperty]
        [ClientPropertyName("_isParentEnabled")]
        [DefaultValue(true)]
        [Description("Indicates whether the control is visible or not")]
        public bool IsParentEnabled
        {
            get { return GetPropertyValue<bool>("IsParentEnabled", true); }
            set { SetPropertyValue<bool>("IsParentEnabled", value); }
        }

        [ExtenderControlProperty]
        [ClientPropertyName("_isReadOnly")]
        [DefaultValue(false)]
        public bool IsReadOnly
        {
            get { return GetPropertyValue<bool>("IsReadOnly", false); }
            set { SetPropertyValue<bool>("IsReadOnly", value); }
        }

        [ExtenderControlProperty]
        [ClientPropertyName("_isParentReadOnly")]
        [DefaultValue(false)]
        [Description("Indicates whether the control is read-only or not")]
        public bool IsParentReadOnly
        {
            get { return GetPropertyValue<bool>("IsParentReadOnly", false); }
            set { SetPropertyValue<bool>("IsParentReadOnly", value); }
        }

        [ExtenderControlProperty]
        [ClientPropertyName("_toolTip")]
        [DefaultValue("")]
        public string Tooltip
        {
            // "" is the same value as the String.Empty fallback used by the other string
            // properties, and it matches the DefaultValue attribute.
            get { return GetPropertyValue<string>("Tooltip", ""); }
            set { SetPropertyValue<string>("Tooltip", value); }
        }

        [ExtenderControlProperty]
        [ClientPropertyName("_maxRows")]
        [DefaultValue(1)]
        public int MaxRows
        {
            // For a normal picker, PickerTextBox writes a MaxRows value to data-maxrows; the modal
            // runtime search picker ignores it and writes a fixed 3.
            get { return GetPropertyValue<int>("MaxRows", 1); }
            set { SetPropertyValue<int>("MaxRows", value); }
        }

        [ExtenderControlProperty]
        [ClientPropertyName("_searchLimit")]
        [DefaultValue(100)]
        public int SearchLimit
        {
            // SearchLimit (100) and PageSize (10) are independent ints. Nothing here checks that
            // one is smaller than the other or that either is positive.
            get { return GetPropertyValue<int>("SearchLimit", 100); }
            set { SetPropertyValue<int>("SearchLimit", value); }
        }

        [ExtenderControlProperty]
        [ClientPropertyName("_pageSize")]
        [DefaultValue(10)]
        public int PageSize
        {
            get { return GetPropertyValue<int>("PageSize", 10); }
            set { SetPropertyValue<int>("PageSize", value); }
        }

        [ExtenderControlProperty]
        [ClientPropertyName("_changeOnEditCompleted")]
        [DefaultValue(false)]
        public bool ChangeOnEditCompleted
        {
            get { return GetPropertyValue<bool>("ChangeOnEditCompleted", false); }
            set { SetPropertyValue<bool>("ChangeOnEditCompleted", value); }
        }

        [ExtenderControlProperty]
        [ClientPropertyName("_setValueUseContains")]
        [DefaultValue(false)]
        public bool SetValueUseContains
        {
            get { return GetPropertyValue<bool>("SetValueUseContains", false); }
            set { SetPropertyValue<bool>("SetValueUseContains", value); }
        }

        [ExtenderControlProperty]
        [ClientPropertyName("_trimIdentifier")]
        [DefaultValue(true)]
        public bool TrimIdentifier
        {
            get { return GetPropertyValue<bool>("TrimIdentifier", true); }
            set { SetPropertyValue<bool>("TrimIdentifier", value); }
        }

        [ExtenderControlProperty]
        [ClientPropertyName("_executionCacheEnabled")]
        [DefaultValue(true)]
        public bool ExecutionCacheEnabled
        {
            // The enabled flag and ExecutionCacheDuration are stored separately. Setting a
            // duration does not turn the cache on, and turning the cache off leaves the stored
            // duration unchanged.
            get { return GetPropertyValue<bool>("ExecutionCacheEnabled", true); }
            set { SetPropertyValue<bool>("ExecutionCacheEnabled", value); }
        }

        [ExtenderControlProperty]
        [ClientPropertyName("_executionCacheDuration")]
        [DefaultValue(5000)]
        public int ExecutionCacheDuration
        {
            // The default of 5000 appears twice, in the attribute and in the getter, so a change
            // must update both.
            get { return GetPropertyValue<int>("ExecutionCacheDuration", 5000); }
            set { SetPropertyValue<int>("ExecutionCacheDuration", value); }
        }

        [ExtenderControlProperty]
        [ClientPropertyName("_tabIndex")]
        [DefaultValue(0)]
        public short TabIndex
        {
            // The literal 0 converts to short implicitly in the getter. The DefaultValue attribute
            // holds it as an int.
            get { return GetPropertyValue<short>("TabIndex", 0); }
            set { SetPropertyValue<short>("TabIndex", value); }
        }
        #endregion 
    }
    #endregion
}
