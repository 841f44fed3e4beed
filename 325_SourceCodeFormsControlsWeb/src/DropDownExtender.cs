/*
 * Configures a client-side drop-down behavior attached to a DropDownList, and holds no logic of
 * its own. Each public property stores its setting through the base class's name-keyed
 * GetPropertyValue/SetPropertyValue pair. The ExtenderControlProperty and ClientPropertyName
 * attributes mark each property to be handed to the script behavior under the underscore-prefixed
 * field name. The server page sets properties, the base class keeps them, and the script named in
 * ClientScriptResource works with them on the client.
 */
#pragma warning disable 1591 
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using SourceCode.Forms.Controls.Web.Shared;

namespace SourceCode.Forms.Controls.Web
{
    /// <summary>
    /// TargetControlType limits the extender to DropDownList targets. In ClientScriptResource, the
    /// first string is the client behavior's type name and the second is the resource path of the
    /// script that defines it.
    /// </summary>
    [TargetControlType(typeof(DropDownList))]
    [ClientScriptResource("SourceCode.Forms.Controls.Web.DropDownBehavior", "SourceCode.Forms.Controls.Web.DropDown.JS.DropDownBehavior.js")]    
    public class DropDownExtender : ExtenderControlBase
    {
        /// <summary>
        /// Every property has the same shape: the DefaultValue attribute, the getter's fallback
        /// argument and the key string must agree. If the getter and setter keys differ, a set
        /// value is stored under one key and never read back. If DefaultValue differs from the
        /// fallback, designers and serializers treat the fallback as a non-default value.
        /// </summary>
        [ExtenderControlProperty]
        [DefaultValue("")]
        [ClientPropertyName("_displaytemplate")]
        public string DisplayTemplate
        {
            // The getter passes an empty string as its fallback, matching DefaultValue("").
            get { return GetPropertyValue("DisplayTemplate", ""); }
            set { SetPropertyValue("DisplayTemplate", value); }
        }

        [ExtenderControlProperty]
        [DefaultValue("")]
        [ClientPropertyName("_valueproperty")]
        public string ValueProperty
        { 
            get { return GetPropertyValue("ValueProperty", ""); }
            set { SetPropertyValue("ValueProperty", value); }
        }
        
        /// <summary>
        /// AssociationSO, AssociationMethod and AssociatedJoinProperty form one group, and
        /// DisplaySO, DisplayMethod and DisplayJoinProperty a parallel one. Nothing here checks
        /// that a group is filled in together, so each member can be set or left empty on its own.
        /// </summary>
        [ExtenderControlProperty]
        [DefaultValue("")]
        [ClientPropertyName("_associationSO")]
        public string AssociationSO
        { 
            get { return GetPropertyValue("AssociationSO", ""); }
            set { SetPropertyValue("AssociationSO", value); }
        }

        [DefaultValue("")]
        [ExtenderControlProperty]
        [ClientPropertyName("_associationMethod")]
        public string AssociationMethod
        {
            // string.Empty and "" are the same value, so this fallback still agrees with
            // DefaultValue("").
            get { return GetPropertyValue("AssociationMethod", string.Empty); }
            set { SetPropertyValue("AssociationMethod", value); }
        }

        [DefaultValue("")]
        [ExtenderControlProperty]
        [ClientPropertyName("_associatedJoinProperty")]
        public string AssociatedJoinProperty
        {
            get { return GetPropertyValue("AssociatedJoinProperty", string.Empty); }
            set { SetPropertyValue("AssociatedJoinProperty", value); }
        }

        [DefaultValue("")]
        [ExtenderControlProperty]
        [ClientPropertyName("_displaySO")]
        public string DisplaySO
        {
            get { return GetPropertyValue("DisplaySO", string.Empty); }
            set { SetPropertyValue("DisplaySO", value); }
        }

        [DefaultValue("")]
        [ExtenderControlProperty]
        [ClientPropertyName("_displayMethod")]
        public string DisplayMethod
        {
            get { return GetPropertyValue("DisplayMethod", string.Empty); }
            set { SetPropertyValue("DisplayMethod", value); }
        }

        [DefaultValue("")]
        [ExtenderControlProperty]
        [ClientPropertyName("_displayJoinProperty")]
        public string DisplayJoinProperty
        {
            get { return GetPropertyValue("DisplayJoinProperty", string.Empty); }
            set { SetPropertyValue("DisplayJoinProperty", value); }
        }

        /// <summary>
        /// The visibility and enabled flags default to true and the two read-only flags to false,
        /// so an untouched extender starts visible, enabled and editable. The control's own flags
        /// and its parent's are stored separately, and this class never combines them.
        /// </summary>
        [DefaultValue(true)]
        [ExtenderControlProperty]
        [ClientPropertyName("_isVisible")]
        public bool IsVisible
        {
            get { return GetPropertyValue("IsVisible", true); }
            set { SetPropertyValue("IsVisible", value); }
        }

        [ExtenderControlProperty]
        [ClientPropertyName("_isParentVisible")]
        [DefaultValue(true)]
        [Description("Indicates whether the control's parent is visible or not")]
        public bool IsParentVisible
        {
            get { return GetPropertyValue("IsParentVisible", true); }
            set { SetPropertyValue("IsParentVisible", value); }
        }

        [ExtenderControlProperty]
        [ClientPropertyName("_isEnabled")]
        [DefaultValue(true)]
        [Description("Indicates whether the control is visible or not")]
        public bool IsEnabled
        {
            get { return GetPropertyValue("IsEnabled", true); }
            set { SetPropertyValue("IsEnabled", value); }
        }

        [ExtenderControlProperty]
        [ClientPropertyName("_allowEmptySelection")]
        [DefaultValue(true)]
        [Description("Indicates whether the control has an empty option")]
        public bool AllowEmptySelection
        {
            get { return GetPropertyValue("AllowEmptySelection", true); }
            set { SetPropertyValue("AllowEmptySelection", value); }
        }

        /// <summary>
        /// DataSourceType is free text, and nothing here checks that it names one of the choices
        /// its description gives.
        /// </summary>
        [ExtenderControlProperty]
        [DefaultValue("")]
        [ClientPropertyName("_dataSourceType")]
        [Description("Indicates the type of datasource to be used - either Smartobject data or static data")]
        public string DataSourceType
        {
            get { return GetPropertyValue("DataSourceType", ""); }
            set { SetPropertyValue("DataSourceType", value); }
        }

        /// <summary>
        /// FixedListItems is kept as a single string, and this class neither parses nor validates
        /// its XML.
        /// </summary>
        [ExtenderControlProperty]
        [DefaultValue("")]
        [ClientPropertyName("_fixedListItems")]
        [Description("XML structure containing fixed list items for static data implementation")]
        public string FixedListItems
        {
            get { return GetPropertyValue("FixedListItems", ""); }
            set { SetPropertyValue("FixedListItems", value); }
        }

        [ExtenderControlProperty]
        [ClientPropertyName("_isParentEnabled")]
        [DefaultValue(true)]
        [Description("Indicates whether the control is visible or not")]
        public bool IsParentEnabled
        {
            get { return GetPropertyValue("IsParentEnabled", true); }
            set { SetPropertyValue("IsParentEnabled", value); }
        }

        [ExtenderControlProperty]
        [ClientPropertyName("_isReadOnly")]
        [DefaultValue(false)]
        public bool IsReadOnly
        {
            get { return GetPropertyValue("IsReadOnly", false); }
            set { SetPropertyValue("IsReadOnly", value); }
        }

        [ExtenderControlProperty]
        [ClientPropertyName("_isParentReadOnly")]
        [DefaultValue(false)]
        [Description("Indicates whether the control's parent is read-only or not")]
        public bool IsParentReadOnly
        {
            get { return GetPropertyValue("IsParentReadOnly", false); }
            set { SetPropertyValue("IsParentReadOnly", value); }
        }

        [ExtenderControlProperty]
        [DefaultValue("")]
        [ClientPropertyName("_waterMarkText")]
        public string WaterMarkText
        {
            get { return GetPropertyValue("WaterMarkText", ""); }
            set { SetPropertyValue("WaterMarkText", value); }
        }

        /// <summary>
        /// Width is a string rather than a Unit, so values such as "100%" or "250px" are stored
        /// exactly as written.
        /// </summary>
        [ExtenderControlProperty]
        [DefaultValue("100%")]
        [ClientPropertyName("_width")]
        public string Width
        {
            get { return GetPropertyValue("Width", "100%"); }
            set { SetPropertyValue("Width", value); }
        }

        [ExtenderControlProperty]
        [DefaultValue(0)]
        [ClientPropertyName("_tabIndex")]
        public short TabIndex
        {
            // The cast keeps the fallback typed as short to match the property, since a bare 0
            // literal is an int.
            get { return GetPropertyValue("TabIndex", (short)0); }
            set { SetPropertyValue("TabIndex", value); }
        }

        /// <summary>
        /// DefaultSOProperty defaults to empty like the other data-binding names and is passed to
        /// the client as _defaultSOProperty.
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("_defaultSOProperty")]
        [DefaultValue("")]
        public string DefaultSOProperty
        {
            get { return GetPropertyValue("DefaultSOProperty", ""); }
            set { SetPropertyValue("DefaultSOProperty", value); }
        }
    }
}

#pragma warning restore 1591 
