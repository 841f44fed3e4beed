/*
 * Declares the visibility and enabled flags of a hyperlink behaviour for client script, using the
 * same embedded script resource path that CustomToolBarButton passes to ControlHelper. Each value
 * is stored under its property name, with a fallback of true that matches its DefaultValue
 * attribute.
 */
using System.ComponentModel;
using System.Resources;
using System.Web.UI;
using System.Web.UI.WebControls;
using SourceCode.Forms.Controls.Web.Shared;

namespace SourceCode.Forms.Controls.Web
{
	/// <summary>
	/// TargetControlType limits attachment to HyperLink controls.
	/// </summary>
	[ClientScriptResource("SourceCode.Forms.Controls.Web.CustomToolbarButtonBehavior", "SourceCode.Forms.Controls.Web.CustomToolbarButton.JS.CustomToolbarButtonBehaviour.js")]
	[TargetControlType(typeof(HyperLink))]
	public class CustomToolbarButtonExtender : ExtenderControlBase
	{
		/// <summary>
		/// The client names mix forms: isVisible and isEnabled have no leading underscore, while
		/// the parent flags use _isParentVisible and _isParentEnabled, so the script must read each
		/// one under its exact name.
		/// </summary>
		[ClientPropertyName("isVisible")]
		[DefaultValue(true)]
        [ExtenderControlProperty]
        public bool IsVisible
        {
			get { return GetPropertyValue("IsVisible", true); }
            set { SetPropertyValue("IsVisible", value); }
		}

        [ClientPropertyName("_isParentVisible")]
        [DefaultValue(true)]
        [Description("Indicates whether the control's parent is visible or not")]
        [ExtenderControlProperty]
        public bool IsParentVisible
        {
            get { return GetPropertyValue("IsParentVisible", true); }
            set { SetPropertyValue("IsParentVisible", value); }
        }

        [ClientPropertyName("isEnabled")]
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
	}
}
