namespace SourceCode.Forms.Controls.Web
{
    using System.ComponentModel;
    using System.Web.UI;
    using SourceCode.Forms.Controls.Web.Shared;
    using TargetControlTypeAttribute = SourceCode.Forms.Controls.Web.Shared.TargetControlTypeAttribute;
    using SourceCode.Forms.Web.Controls.Input;

    /// <summary>
    /// Extender control for MultiselectCheckBox
    /// </summary>
    [ClientScriptResource("SourceCode.Forms.Controls.Web.MultiSelectCheckBoxBehavior", "SourceCode.Forms.Controls.Web.MultiSelectCheckBox.JS.MultiSelectCheckBoxBehaviour.js")]
    [TargetControlType(typeof(TextArea))]
    public class MultiSelectCheckBoxExtender : ExtenderControlBase
    {
        /// <summary>
        /// Gets or sets the IsHorizontal property
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("_isHorizontal")]
        [DefaultValue(false)]
        [Description("Indicates whether the items is displayed horizontally or not")]
        public bool IsHorizontal
        {
            get
            {
                // The fallback is false, matching the DefaultValue attribute, so an unset
                // value reads as vertical just as the designer treats false as the default.
                return this.GetPropertyValue("IsHorizontal", false);
            }

            set
            {
                this.SetPropertyValue("IsHorizontal", value);
            }
        }

        /// <summary>
        /// Gets or sets the StackCapacity property
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("_stackCapacity")]
        [DefaultValue(1)]
        public int StackCapacity
        {
            get
            {
                // One is used as the fallback when nothing was stored, matching the DefaultValue
                // attribute.
                return this.GetPropertyValue("StackCapacity", 1);
            }

            set
            {
                this.SetPropertyValue("StackCapacity", value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the control is visible
        /// </summary>
        [DefaultValue(true)]
        [ExtenderControlProperty]
        [ClientPropertyName("_isVisible")]
        public bool IsVisible
        {
            get
            {
                // Visibility is sent to the client script together with IsParentVisible, so both
                // are kept as separate settings rather than being combined on the server.
                return this.GetPropertyValue("IsVisible", true);
            }

            set
            {
                this.SetPropertyValue("IsVisible", value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the control's parent is visible or not
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("_isParentVisible")]
        [DefaultValue(true)]
        [Description("Indicates whether the control's parent is visible or not")]
        public bool IsParentVisible
        {
            get
            {
                return this.GetPropertyValue("IsParentVisible", true);
            }

            set
            {
                this.SetPropertyValue("IsParentVisible", value);
            }
        }

        /// <summary>
        /// Gets or sets the DisplayTemplate property
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("_displayTemplate")]
        [DefaultValue("")]
        public string DisplayTemplate
        {
            get
            {
                // An empty template is the fallback when none was set, so the client script
                // receives an empty string and never null from an unset property.
                return this.GetPropertyValue("DisplayTemplate", string.Empty);
            }

            set
            {
                this.SetPropertyValue("DisplayTemplate", value);
            }
        }

        /// <summary>
        /// Gets or sets the ValueProperty property
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("_valueProperty")]
        [DefaultValue("")]
        public string ValueProperty
        {
            get
            {
                return this.GetPropertyValue("ValueProperty", string.Empty);
            }

            set
            {
                this.SetPropertyValue("ValueProperty", value);
            }
        }

        /// <summary>
        /// Gets or sets the AssociationSO property
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("_associationSO")]
        [DefaultValue("")]
        public string AssociationSO
        {
            get
            {
                // The association settings are passed through as plain strings; no check is made
                // here that they name anything that exists.
                return this.GetPropertyValue("AssociationSO", string.Empty);
            }

            set
            {
                this.SetPropertyValue("AssociationSO", value);
            }
        }

        /// <summary>
        /// Gets or sets IsComposite property
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("_isComposite")]
        [DefaultValue(false)]
        public bool IsComposite
        {
            get
            {
                // IsComposite falls back to false, which matches its DefaultValue attribute.
                return this.GetPropertyValue("IsComposite", false);
            }

            set
            {
                this.SetPropertyValue("IsComposite", value);
            }
        }

        /// <summary>
        /// Gets or sets the AssociationMethod property
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("_associationMethod")]
        [DefaultValue("")]
        public string AssociationMethod
        {
            get
            {
                return this.GetPropertyValue("AssociationMethod", string.Empty);
            }

            set
            {
                this.SetPropertyValue("AssociationMethod", value);
            }
        }

        /// <summary>
        /// Gets or sets the AssociatedJoinProperty property
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("_associatedJoinProperty")]
        [DefaultValue("")]
        public string AssociatedJoinProperty
        {
            get
            {
                return this.GetPropertyValue("AssociatedJoinProperty", string.Empty);
            }

            set
            {
                this.SetPropertyValue("AssociatedJoinProperty", value);
            }
        }

        /// <summary>
        /// Gets or sets the DisplaySO property
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("_displaySO")]
        [DefaultValue("")]
        public string DisplaySO
        {
            get
            {
                return this.GetPropertyValue("DisplaySO", string.Empty);
            }

            set
            {
                this.SetPropertyValue("DisplaySO", value);
            }
        }

        /// <summary>
        /// Gets or sets the DisplayMethod property
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("_displayMethod")]
        [DefaultValue("")]
        public string DisplayMethod
        {
            get
            {
                return this.GetPropertyValue("DisplayMethod", string.Empty);
            }

            set
            {
                this.SetPropertyValue("DisplayMethod", value);
            }
        }

        /// <summary>
        /// Gets or sets the DisplayJoinProperty property
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("_displayJoinProperty")]
        [DefaultValue("")]
        public string DisplayJoinProperty
        {
            get
            {
                return this.GetPropertyValue("DisplayJoinProperty", string.Empty);
            }

            set
            {
                this.SetPropertyValue("DisplayJoinProperty", value);
            }
        }

        /// <summary>
        /// Gets or sets the Width property
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("_width")]
        [DefaultValue("100%")]
        public string Width
        {
            get
            {
                // Width is a CSS-style string, so units such as "100%" or "px" must be part of the
                // value itself.
                return this.GetPropertyValue("Width", "100%");
            }

            set
            {
                this.SetPropertyValue("Width", value);
            }
        }

        /// <summary>
        /// Gets or sets the Height property
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("_height")]
        [DefaultValue("")]
        public string Height
        {
            get
            {
                // An empty height falls back to an empty string, which leaves sizing to the client
                // script.
                return this.GetPropertyValue("Height", "");
            }

            set
            {
                this.SetPropertyValue("Height", value);
            }
        }

        /// <summary>
        /// Gets or sets the IsReadOnly property
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("_isReadOnly")]
        [DefaultValue(false)]
        public bool IsReadOnly
        {
            get
            {
                return this.GetPropertyValue("IsReadOnly", false);
            }

            set
            {
                this.SetPropertyValue("IsReadOnly", value);
            }
        }

        /// <summary>
        /// Gets or sets the IsParentReadOnly property
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("_isParentReadOnly")]
        [DefaultValue(false)]
        public bool IsParentReadOnly
        {
            get
            {
                // The parent read-only flag is stored apart from IsReadOnly, so each can be set on
                // its own.
                return this.GetPropertyValue("IsParentReadOnly", false);
            }

            set
            {
                this.SetPropertyValue("IsParentReadOnly", value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the control is enabled or not
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("_isEnabled")]
        [DefaultValue(true)]
        [Description("Indicates whether the control is visible or not")]
        public bool IsEnabled
        {
            get
            {
                // The Description attribute above speaks of visibility, but this getter reads and
                // returns the enabled state.
                return this.GetPropertyValue("IsEnabled", true);
            }

            set
            {
                this.SetPropertyValue("IsEnabled", value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the control is borderless or not
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("_isBorderless")]
        [DefaultValue(true)]
        [Description("Indicates whether the control is borderless or not")]
        public bool IsBorderless
        {
            get
            {
                // Borderless defaults to true, so the control renders without a border unless this
                // is set to false.
                return this.GetPropertyValue("IsBorderless", true);
            }

            set
            {
                this.SetPropertyValue("IsBorderless", value);
            }
        }

        /// <summary>
        /// Gets or sets the WaterMarkText property
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("_waterMarkText")]
        [DefaultValue("")]
        public string WaterMarkText
        {
            get
            {
                return this.GetPropertyValue("WaterMarkText", string.Empty);
            }

            set
            {
                this.SetPropertyValue("WaterMarkText", value);
            }
        }

        /// <summary>
        /// data source type -either we get the items bound to it or else it can be from smartobject data
        /// </summary>
        [ExtenderControlProperty]
        [DefaultValue("")]
        [ClientPropertyName("_dataSourceType")]
        [Description("Indicates the type of datasource to be used - either Smartobject data or static data")]
        public string DataSourceType
        {
            get
            {
                // The data source type is passed as free text; nothing here restricts which values
                // are accepted.
                return this.GetPropertyValue("DataSourceType", "");
            }

            set
            {
                this.SetPropertyValue("DataSourceType", value);
            }
        }

        /// <summary>
        /// Gets or sets the fixed list items
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("_fixedListItems")]
        [DefaultValue("")]
        [Description("XML structure containing fixed list items for static data implementation")]
        public string FixedListItems
        {
            get
            {
                // Fixed list items are a string holding an XML structure and are passed on as they
                // are, without being parsed here.
                return this.GetPropertyValue("FixedListItems", "");
            }

            set
            {
                this.SetPropertyValue("FixedListItems", value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the parent control is enabled or not
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("_isParentEnabled")]
        [DefaultValue(true)]
        [Description("Indicates whether the parent control is enabled or not")]
        public bool IsParentEnabled
        {
            get
            {
                return this.GetPropertyValue("IsParentEnabled", true);
            }

            set
            {
                this.SetPropertyValue("IsParentEnabled", value);
            }
        }

        /// <summary>
        /// Gets or sets the TabIndex
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("_tabIndex")]
        [DefaultValue(0)]
        public short TabIndex
        {
            get
            {
                // The explicit short type argument makes the zero literal a short, so it matches
                // the property type.
                return this.GetPropertyValue<short>("TabIndex", 0);
            }

            set
            {
                this.SetPropertyValue<short>("TabIndex", value);
            }
        }

        /// <summary>
        /// Gets or sets the DefaultSOProperty
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("_defaultSOProperty")]
        [DefaultValue("")]
        public string DefaultSOProperty
        {
            get
            {
                // An empty string is the fallback when no default property was set.
                return this.GetPropertyValue("DefaultSOProperty", "");
            }

            set
            {
                this.SetPropertyValue("DefaultSOProperty", value);
            }
        }

        /// <summary>
        /// Gets or sets the Tooltip
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("_tooltip")]
        [DefaultValue("")]
        public string Tooltip
        {
            get
            {
                // The tooltip text is passed to the client script as given, with no encoding
                // applied here.
                return this.GetPropertyValue("Tooltip", "");
            }

            set
            {
                this.SetPropertyValue("Tooltip", value);
            }
        }
    }
}
