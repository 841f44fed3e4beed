/*
 * Declares the client-side state flags and tab index for a checkbox behaviour that attaches to
 * Checkbox controls and is implemented by an embedded script. Each property is kept through
 * GetPropertyValue and SetPropertyValue under its own name, with a getter fallback equal to its
 * DefaultValue attribute. Each value is published to the client under the underscored name given
 * in ClientPropertyName.
 */
using System.ComponentModel;
using System.Resources;
using System.Web.UI;
using System.Web.UI.WebControls;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Web.Controls.Input;

namespace SourceCode.Forms.Controls.Web
{
	/// <summary>
	/// Pairs the client component name with its embedded script resource; TargetControlType
	/// restricts the target to the Checkbox type from the Input namespace.
	/// </summary>
	[ClientScriptResource("SourceCode.Forms.Controls.Web.CheckBoxBehavior", "SourceCode.Forms.Controls.Web.CheckBox.JS.CheckBoxBehavior.js")]
	[TargetControlType(typeof(Checkbox))]
	public class CheckBoxExtender : ExtenderControlBase
	{
		[ClientPropertyName("_isVisible")]
		[DefaultValue(true)]
        [ExtenderControlProperty]
        public bool IsVisible
        {
			get { return GetPropertyValue("IsVisible", true); }
            set { SetPropertyValue("IsVisible", value); }
		}

        /// <summary>
        /// Parent visibility, enablement and read-only state are stored separately from the
        /// control's own flags and are not merged here. The visible and enabled flags fall back to
        /// true and the read-only flags to false.
        /// </summary>
        [ClientPropertyName("_isParentVisible")]
        [DefaultValue(true)]
        [Description("Indicates whether the control's parent is visible or not")]
        [ExtenderControlProperty]
        public bool IsParentVisible
        {
            get { return GetPropertyValue("IsParentVisible", true); }
            set { SetPropertyValue("IsParentVisible", value); }
        }

        [ClientPropertyName("_isEnabled")]
        [DefaultValue(true)]
        [ExtenderControlProperty]
        [Description("Indicates whether the control is visible or not")]
        public bool IsEnabled
        {
            get { return GetPropertyValue("IsEnabled", true); }
            set { SetPropertyValue("IsEnabled", value); }
        }

        [ClientPropertyName("_isParentEnabled")]
        [DefaultValue(true)]
        [ExtenderControlProperty]
        [Description("Indicates whether the parent control is enabled or not")]
        public bool IsParentEnabled
        {
            get { return GetPropertyValue("IsParentEnabled", true); }
            set { SetPropertyValue("IsParentEnabled", value); }
        }

        [ClientPropertyName("_isReadOnly")]
        [DefaultValue(false)]
        [ExtenderControlProperty]
        [Description("Indicates whether the control is read-only or not")]
        public bool IsReadOnly
        {
            get { return GetPropertyValue("IsReadOnly", false); }
            set { SetPropertyValue("IsReadOnly", value); }
        }

        [ClientPropertyName("_isParentReadOnly")]
        [DefaultValue(false)]
        [ExtenderControlProperty]
        [Description("Indicates whether the control's parent is read-only or not")]
        public bool IsParentReadOnly
        {
            get { return GetPropertyValue("IsParentReadOnly", false); }
            set { SetPropertyValue("IsParentReadOnly", value); }
        }

        /// <summary>
        /// The (short)0 cast makes the fallback that is passed match the property's short type.
        /// </summary>
        [ClientPropertyName("_tabIndex")]
        [DefaultValue(0)]
        [ExtenderControlProperty]
        public short TabIndex
        {
            get { return GetPropertyValue("TabIndex", (short)0); }
            set { SetPropertyValue("TabIndex", value); }
        }
	}
}
