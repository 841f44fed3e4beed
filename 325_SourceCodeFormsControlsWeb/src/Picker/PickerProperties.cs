/*
 * Declares the settings that an extender sends to the PickerBehavior client script for a
 * PickerTextBox, which the TargetControlType attribute names. Each property reads and writes one
 * keyed entry through the base class's GetPropertyValue and SetPropertyValue. It passes a fallback
 * that matches its DefaultValue attribute. ClientPropertyName names the client-side field that
 * receives the value. No property checks, trims or clamps what it is given, so empty strings,
 * negative numbers and zero reach the client unchanged.
 */
using System;
using Resources = SourceCode.Forms.Controls.Web.Properties.PickerProperties;

using SourceCode.Forms.Controls.Web.Shared;
using System.Web.UI;
using SourceCode.Forms.Controls.Web.Framework;
using System.ComponentModel;

namespace SourceCode.Forms.Controls.Web.Picker
{
    /// <summary>
    /// Properties to be set on the picker client script 
    /// </summary>
    [ClientScriptResource("SourceCode.Forms.Controls.Web.PickerBehavior",
        "SourceCode.Forms.Controls.Web.Picker.Resources.PickerBehavior.js")]

    [TargetControlType(typeof(PickerTextBox))]
    public class PickerProperties : FormsControlProperties
    {
        /// <summary>
        /// The type of data source used by the picker.
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("_dataSourceType")]
        public string DataSourceType
        {
            // The first argument is the storage key and the second is the value the getter falls
            // back to, here an empty string.
            get { return GetPropertyValue("DataSourceType", String.Empty); }
            // The setter must use the same key as the getter, or a stored value would never be
            // read back.
            set { SetPropertyValue("DataSourceType", value); }
        }

        /// <summary>
        /// SmartObject property.
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("_smartObject")]
        public string SmartObject
        {
            // The client field _smartObject gets this string exactly as stored.
            get { return GetPropertyValue("SmartObject", String.Empty); }
            set { SetPropertyValue("SmartObject", value); }
        }

        /// <summary>
        /// SmartObject Method property.
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("_smartObjectMethod")]
        public string SmartObjectMethod
        {
            // This is kept as a plain string beside SmartObject, so nothing here ties the method
            // to the object it is set with.
            get { return GetPropertyValue("SmartObjectMethod", String.Empty); }
            set { SetPropertyValue("SmartObjectMethod", value); }
        }

        /// <summary>
        /// Filter Property
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("_filterProperty")]
        public string FilterProperty
        {
            // The client field is _filterProperty, which does not follow the property name
            // exactly.
            get { return GetPropertyValue("FilterProperty", String.Empty); }
            set { SetPropertyValue("FilterProperty", value); }
        }

        /// <summary>
        /// Identifier Property
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("_identifier")]
        public string Identifier
        {
            // The client field _identifier receives this value; SaveXML below works alongside it.
            get { return GetPropertyValue("Identifier", String.Empty); }
            set { SetPropertyValue("Identifier", value); }
        }

        /// <summary>
        /// Display template.
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("_display")]
        public string DisplayTemplate
        {
            // This is stored under the key "Display", not "DisplayTemplate", so any code that
            // reads the entry by key must use "Display".
            get { return GetPropertyValue("Display", String.Empty); }
            set { SetPropertyValue("Display", value); }
        }

        /// <summary>
        /// Determines the delimiter to be used when passing multiple values to the destination.
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("_delimiter")]
        [DefaultValue(";")]
        public string Delimiter
        {
            // The fallback ";" matches the DefaultValue attribute. If one changes without the
            // other, tooling that relies on DefaultValue and the runtime value disagree.
            get { return GetPropertyValue("Delimiter", ";"); }
            set { SetPropertyValue("Delimiter", value); }
        }

        /// <summary>
        /// Determines whether to save the Xml, not the Identifier
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("_saveXML")]
        [DefaultValue(false)]
        public bool SaveXML
        {
            // The fallback is false, matching DefaultValue(false).
            get { return GetPropertyValue("SaveXML", false); }
            set { SetPropertyValue("SaveXML", value); }
        }

        /// <summary>
        /// Determines whether the user can select multiple values
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("_allowMultipleSelections")]
        [DefaultValue(true)]
        public bool AllowMultipleSelections
        {
            // The fallback is true, so multiple selections are on unless set otherwise.
            get { return GetPropertyValue("AllowMultipleSelections", true); }
            set { SetPropertyValue("AllowMultipleSelections", value); }
        }

        /// <summary>
        /// Determines whether the control's parent is visible or not.
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("_isParentVisible")]
        [DefaultValue(true)]
        [Description("Indicates whether the control's parent is visible or not")]
        public bool IsParentVisible
        {
            // The fallback is true, so the parent counts as visible until told otherwise.
            get { return GetPropertyValue("IsParentVisible", true); }
            set { SetPropertyValue("IsParentVisible", value); }
        }

        /// <summary>
        /// Determines whether the control's parent is enabled or not.
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("_isParentEnabled")]
        [DefaultValue(true)]
        [Description("Indicates whether the control is visible or not")]
        public bool IsParentEnabled
        {
            // The fallback is true, matching DefaultValue(true).
            get { return GetPropertyValue("IsParentEnabled", true); }
            set { SetPropertyValue("IsParentEnabled", value); }
        }

        /// <summary>
        /// Determines whether the control is read-only or not.
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("_isReadOnly")]
        [DefaultValue(false)]
        public bool IsReadOnly
        {
            // The control's own read-only flag, kept separate from IsParentReadOnly below.
            get { return GetPropertyValue("IsReadOnly", false); }
            set { SetPropertyValue("IsReadOnly", value); }
        }

        /// <summary>
        /// The parent's read-only flag is stored under its own key, so the control's state and the
        /// parent's state can be set independently.
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("_isParentReadOnly")]
        [DefaultValue(false)]
        [Description("Indicates whether the control is read-only or not")]
        public bool IsParentReadOnly
        {
            // The fallback is false, matching the attribute.
            get { return GetPropertyValue("IsParentReadOnly", false); }
            set { SetPropertyValue("IsParentReadOnly", value); }
        }

        /// <summary>
        /// The tooltip of the control.
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("_toolTip")]
        [DefaultValue("")]
        public string Tooltip
        {
            // The literal "" is the same value as the String.Empty used by the other string
            // properties.
            get { return GetPropertyValue("Tooltip", ""); }
            set { SetPropertyValue("Tooltip", value); }
        }

        /// <summary>
        /// The maximum number of rows; the fallback is 1.
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("_maxRows")]
        [DefaultValue(1)]
        public int MaxRows
        {
            // The fallback of 1 must stay equal to the DefaultValue above it.
            get { return GetPropertyValue("MaxRows", 1); }
            set { SetPropertyValue("MaxRows", value); }
        }

        /// <summary>
        /// The search limit; the fallback is 100.
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("_searchLimit")]
        [DefaultValue(100)]
        public int SearchLimit
        {
            // Any int is stored, including zero or negative values.
            get { return GetPropertyValue("SearchLimit", 100); }
            set { SetPropertyValue("SearchLimit", value); }
        }

        /// <summary>
        /// The page size; the fallback is 10.
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("_pageSize")]
        [DefaultValue(10)]
        public int PageSize
        {
            // The fallback of 10 matches DefaultValue(10).
            get { return GetPropertyValue("PageSize", 10); }
            set { SetPropertyValue("PageSize", value); }
        }

        /// <summary>
        /// This flag and the ones after it fall back to the same value as their DefaultValue
        /// attribute.
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("_changeOnEditCompleted")]
        [DefaultValue(false)]
        public bool ChangeOnEditCompleted
        {
            // The fallback is false.
            get { return GetPropertyValue("ChangeOnEditCompleted", false); }
            set { SetPropertyValue("ChangeOnEditCompleted", value); }
        }

        [ExtenderControlProperty]
        [ClientPropertyName("_setValueUseContains")]
        [DefaultValue(false)]
        public bool SetValueUseContains
        {
            // The fallback is false.
            get { return GetPropertyValue("SetValueUseContains", false); }
            set { SetPropertyValue("SetValueUseContains", value); }
        }

        /// <summary>
        /// The fallback is true, so trimming is on unless turned off.
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("_trimIdentifier")]
        [DefaultValue(true)]
        public bool TrimIdentifier
        {
            // The fallback is true, matching DefaultValue(true).
            get { return GetPropertyValue("TrimIdentifier", true); }
            set { SetPropertyValue("TrimIdentifier", value); }
        }

        [ExtenderControlProperty]
        [ClientPropertyName("_executionCacheEnabled")]
        [DefaultValue(true)]
        public bool ExecutionCacheEnabled
        {
            // The fallback is true, matching DefaultValue(true).
            get { return GetPropertyValue("ExecutionCacheEnabled", true); }
            set { SetPropertyValue("ExecutionCacheEnabled", value); }
        }

        /// <summary>
        /// The fallback 5000 is repeated in the getter and in the attribute, so both must change
        /// together.
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("_executionCacheDuration")]
        [DefaultValue(5000)]
        public int ExecutionCacheDuration
        {
            // This is stored as an int and passed through unchanged.
            get { return GetPropertyValue("ExecutionCacheDuration", 5000); }
            set { SetPropertyValue("ExecutionCacheDuration", value); }
        }

        /// <summary>
        /// Determines the value of the tab index property.
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("_tabIndex")]
        [DefaultValue(0)]
        public short TabIndex
        {
            // The cast to short makes the fallback's type match the property, so the call works
            // with a short rather than an int.
            get { return GetPropertyValue("TabIndex", (short)0); }
            set { SetPropertyValue("TabIndex", value); }
        }
    }
}
