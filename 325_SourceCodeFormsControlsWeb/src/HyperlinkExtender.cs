/*
 * Declares the server-side settings of a hyperlink behaviour attached to a HyperLink control,
 * paired with the HyperlinkBehavior client type from the HyperlinkBehavior.js resource. Each
 * property reads through GetPropertyValue with a literal fallback and writes through
 * SetPropertyValue. Each one also carries a ClientPropertyName that gives its client-side name.
 */
namespace SourceCode.Forms.Controls.Web
{
    using System;
    using System.ComponentModel;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using SourceCode.Forms.Controls.Web.Shared;
    using TargetControlTypeAttribute = SourceCode.Forms.Controls.Web.Shared.TargetControlTypeAttribute;

    [TargetControlType(typeof(HyperLink))]
    [ClientScriptResource("SourceCode.Forms.Controls.Web.HyperlinkBehavior", "SourceCode.Forms.Controls.Web.Hyperlink.JS.HyperlinkBehavior.js")]
    public class HyperlinkExtender : ExtenderControlBase
    {
        /// <summary>
        /// IsVisible, IsEnabled and IsParentEnabled all fall back to true, so an unset extender
        /// reports itself as visible and enabled.
        /// </summary>
        [ExtenderControlProperty, ClientPropertyName("_isVisible")]
        [DefaultValue(true)]
        public bool IsVisible
        {
            get { return GetPropertyValue("IsVisible", true); }
            set { SetPropertyValue("IsVisible", value); }
        }

        [ExtenderControlProperty, ClientPropertyName("_isParentVisible")]
        [DefaultValue(true), Description("Indicates whether the control's parent is visible or not")]
        public bool IsParentVisible
        {
            get { return GetPropertyValue("IsParentVisible", true); }
            set { SetPropertyValue("IsParentVisible", value); }
        }

        /// <summary>
        /// Falls back to true, so a hyperlink counts as read-only until it is set otherwise.
        /// IsParentReadOnly below falls back to false.
        /// </summary>
        [ExtenderControlProperty, ClientPropertyName("_isReadOnly")]
        [DefaultValue(true)]
        public bool IsReadOnly
        {
            get { return GetPropertyValue("IsReadOnly", true); }
            set { SetPropertyValue("IsReadOnly", value); }
        }
        [ExtenderControlProperty, ClientPropertyName("_isParentReadOnly")]
        [DefaultValue(false)]
        public bool IsParentReadOnly
        {
            get { return GetPropertyValue("IsParentReadOnly", false); }
            set { SetPropertyValue("IsParentReadOnly", value); }
        }
        [ExtenderControlProperty, ClientPropertyName("_isEnabled")]
        [DefaultValue(true), Description("Indicates whether the control is visible or not")]
        public bool IsEnabled
        {
            get { return GetPropertyValue("IsEnabled", true); }
            set { SetPropertyValue("IsEnabled", value); }
        }

        [ExtenderControlProperty, ClientPropertyName("_isParentEnabled")]
        [DefaultValue(true), Description("Indicates whether the control is visible or not")]
        public bool IsParentEnabled
        {
            get { return GetPropertyValue("IsParentEnabled", true); }
            set { SetPropertyValue("IsParentEnabled", value); }
        }

        /// <summary>
        /// Stored under the key "Text", not "Display", so any code reading or writing this value by
        /// key has to use "Text". Its client-side name is still _display.
        /// </summary>
        [ExtenderControlProperty, ClientPropertyName("_display")]
        [DefaultValue(""), Description("Indicates the control's text")]
        public string Display
        {
            get { return GetPropertyValue("Text", ""); }
            set { SetPropertyValue("Text", value); }
        }

        [ExtenderControlProperty, ClientPropertyName("_url")]
        [DefaultValue(""), Description("Indicates the control's URL")]
        public string URL
        {
            get { return GetPropertyValue("URL", ""); }
            set { SetPropertyValue("URL", value); }
        }

        /// <summary>
        /// Falls back to "_blank", the HTML target that opens the link in a new browsing context.
        /// </summary>
        [ExtenderControlProperty, ClientPropertyName("_target")]
        [DefaultValue("_blank"), Description("Indicates the control's target")]
        public string Target
        {
            get { return GetPropertyValue("Target", "_blank"); }
            set { SetPropertyValue("Target", value); }
        }

        /// <summary>
        /// The cast keeps the fallback a short, matching the Int16 property.
        /// </summary>
        [ExtenderControlProperty, ClientPropertyName("_tabIndex")]
        [DefaultValue(0)]
        public Int16 TabIndex
        {
            get { return GetPropertyValue("TabIndex", (short)0); }
            set { SetPropertyValue("TabIndex", value); }
        }
    }
}
