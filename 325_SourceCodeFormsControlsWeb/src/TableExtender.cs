/*
 * Declares the server-side settings that a TableInternal control sends to the TableBehavior client
 * script: enabled, visible and read-only flags for the control and its parent, a responsive flag
 * and a width. Values are stored under their property names through the ExtenderControlBase
 * helpers, and each ClientPropertyName names the client field that receives it. GridExtender
 * carries the same properties and script, so a change here likely needs a matching change there.
 */
namespace SourceCode.Forms.Controls.Web
{
    using SourceCode.Forms.Controls.Web.Shared;
    using TargetControlTypeAttribute = SourceCode.Forms.Controls.Web.Shared.TargetControlTypeAttribute;
    using System.ComponentModel;
    using System.Web.UI;

    [TargetControlType(typeof(TableInternal))]
    [ClientScriptResource("SourceCode.Forms.Controls.Web.TableBehavior", "SourceCode.Forms.Controls.Web.Table.JS.TableBehavior.js")]
    public class TableExtender : ExtenderControlBase
    {
        public TableExtender()
        {
            // Client state is enabled as soon as the extender is constructed, before any page code
            // sets a property.
            EnableClientState = true;
        }

        [ClientPropertyName("_isEnabled")]
        [DefaultValue(true)]
        [ExtenderControlProperty]
        public bool IsEnabled
        {
            // The getter's fallback must agree with the DefaultValue attribute above it, because
            // the two defaults are kept separately.
            get { return GetPropertyValue("IsEnabled", true); }
            set { SetPropertyValue("IsEnabled", value); }
        }

        [ExtenderControlProperty]
        [ClientPropertyName("_isParentEnabled")]
        [DefaultValue(true)]
        [Description("Indicates whether the control is visible or not")]
        public bool IsParentEnabled
        {
            get { return GetPropertyValue("IsParentEnabled", true); }
            // Separate from IsEnabled, so the control's own flag and its parent's flag reach the
            // client as two independent values.
            set { SetPropertyValue("IsParentEnabled", value); }
        }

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

        [ClientPropertyName("_isReadOnly")]
        [DefaultValue(false)]
        [ExtenderControlProperty]
        public bool IsReadOnly
        {
            get { return GetPropertyValue("IsReadOnly", false); }
            set { SetPropertyValue("IsReadOnly", value); }
        }
    
        [ClientPropertyName("_isParentReadOnly")]
        [DefaultValue(false)]
        [ExtenderControlProperty]
        public bool IsParentReadOnly
        {
            // Like IsReadOnly, this defaults to false, so the table stays editable unless one of
            // them is set.
            get { return GetPropertyValue("IsParentReadOnly", false); }
            set { SetPropertyValue("IsParentReadOnly", value); }
        }

        [ExtenderControlProperty]
        [ClientPropertyName("_isResponsive")]
        [DefaultValue(false)]
        public bool IsResponsive
        {
            get { return GetPropertyValue("IsResponsive", false); }
            set { SetPropertyValue("IsResponsive", value); }
        }

        [ExtenderControlProperty]
        [ClientPropertyName("_width")]
        [DefaultValue("100%")]
        public string Width
        {
            // A string, so a width such as the default "100%" is passed through with its unit.
            get { return GetPropertyValue("Width", "100%"); }
            set { SetPropertyValue("Width", value); }
        }
    }
}
