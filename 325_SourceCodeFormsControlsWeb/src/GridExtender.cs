/*
 * Declares the server-side settings that a GridInternal control sends to the TableBehavior client
 * script: enabled, visible and read-only flags for the control and for its parent, a responsive
 * flag and a width. Each property reads and writes a named value through the ExtenderControlBase
 * helpers, and ClientPropertyName gives the client-side field it fills. The properties and script
 * match those of TableExtender; only the target control type differs.
 */
namespace SourceCode.Forms.Controls.Web
{
    using SourceCode.Forms.Controls.Web.Shared;
    using TargetControlTypeAttribute = SourceCode.Forms.Controls.Web.Shared.TargetControlTypeAttribute;
    using System.ComponentModel;
    using System.Web.UI;

    [TargetControlType(typeof(GridInternal))]
    [ClientScriptResource("SourceCode.Forms.Controls.Web.TableBehavior", "SourceCode.Forms.Controls.Web.Table.JS.TableBehavior.js")]
    public class GridExtender : ExtenderControlBase
    {
        /// <summary>
        /// Client state is turned on in the constructor, so it is in force before any property is
        /// set or the page renders.
        /// </summary>
        public GridExtender()
        {
            EnableClientState = true;
        }

        [ExtenderControlProperty]
        [ClientPropertyName("_isEnabled")]
        [DefaultValue(true)]
        public bool IsEnabled
        {
            // The fallback passed to GetPropertyValue repeats the DefaultValue attribute, so a
            // change to one default needs the same change in the other.
            get { return GetPropertyValue("IsEnabled", true); }
            set { SetPropertyValue("IsEnabled", value); }
        }

        /// <summary>
        /// The parent's flag is a separate value from IsEnabled, and each is sent to the client as
        /// its own field.
        /// </summary>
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
        [ClientPropertyName("_isVisible")]
        [DefaultValue(true)]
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
        [ClientPropertyName("_isReadOnly")]
        [DefaultValue(false)]
        public bool IsReadOnly
        {
            // Defaults to false, so a grid is editable unless this or IsParentReadOnly is set.
            get { return GetPropertyValue("IsReadOnly", false); }
            set { SetPropertyValue("IsReadOnly", value); }
        }

        [ExtenderControlProperty]
        [ClientPropertyName("_isParentReadOnly")]
        [DefaultValue(false)]
        public bool IsParentReadOnly
        {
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
            // Kept as a string so a unit such as the default percentage reaches the client
            // unchanged.
            get { return GetPropertyValue("Width", "100%"); }
            set { SetPropertyValue("Width", value); }
        }
    }
}
