/*
 * Extends a Tabs control with a client behaviour. It exposes visibility, parent visibility,
 * enabled state, title, tooltip and the tag to focus as properties that are sent to the client
 * script. Each property reads and writes through the base class's GetPropertyValue and
 * SetPropertyValue, keyed by its own name. ClientPropertyName sets the field name the behaviour
 * script sees.
 */
using System.ComponentModel;
using System.Web.UI;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Web.Controls;

namespace SourceCode.Forms.Controls.Web
{
    /// <summary>
    /// TabPanelExtender
    /// </summary>
    [ClientScriptResource("SourceCode.Forms.Controls.Web.TabPanelBehavior", "SourceCode.Forms.Controls.Web.Additional.TabPanel.TabPanelBehaviour.js")]
    [TargetControlType(typeof(Tabs))]
    public class TabPanelExtender : ExtenderControlBase
    {

        /// <summary>
        /// Visibility of the control
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("_isVisible")]
        [DefaultValue(true)]
        [Description("Indicates whether the control is visible or not")]
        public bool IsVisible
        {
            // Because nameof supplies the storage key, renaming the property also changes that
            // key. The fallback argument matches the DefaultValue attribute.
            get => GetPropertyValue(nameof(IsVisible), true);
            set => SetPropertyValue(nameof(IsVisible), value);
        }

        /// <summary>
        /// Visibility of the control's parent
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("_isParentVisible")]
        [DefaultValue(true)]
        [Description("Indicates whether the control's parent is visible or not")]
        public bool IsParentVisible
        {
            // The client field is _isParentVisible, which is kept separate from _isVisible, so the
            // script receives both flags.
            get => GetPropertyValue(nameof(IsParentVisible), true);
            set => SetPropertyValue(nameof(IsParentVisible), value);
        }

        /// <summary>
        /// Enabling of the control
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("_isEnabled")]
        [DefaultValue(true)]
        [Description("Indicates whether the control is enabled or not")]
        public bool IsEnabled
        {
            // The fallback true agrees with DefaultValue(true), so an enabled tab is the assumed
            // state.
            get => GetPropertyValue(nameof(IsEnabled), true);
            set => SetPropertyValue(nameof(IsEnabled), value);
        }

        /// <summary>
        /// Title of the tab
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("_title")]
        [DefaultValue("")]
        [Description("The text displayed in the tab")]
        public string Title
        {
            // The fallback empty string matches DefaultValue(""), giving a tab with no text unless
            // Title is set.
            get => GetPropertyValue(nameof(Title), "");
            set => SetPropertyValue(nameof(Title), value);
        }

        /// <summary>
        /// Tooltip of the tab
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("_toolTip")]
        [DefaultValue("")]
        [Description("The text for the tooltip of the tab")]
        public string ToolTip
        {
            // Stored under the key "ToolTip" and exposed to the client as _toolTip.
            get => GetPropertyValue(nameof(ToolTip), "");
            set => SetPropertyValue(nameof(ToolTip), value);
        }

        /// <summary>
        /// The tag that needs to be focused on
        /// </summary>
        [DefaultValue("")]
        [ExtenderControlProperty]
        [ClientPropertyName("activeTag")]
        public string ActiveTag
        {
            // Unlike the other properties, the client name carries no leading underscore: the
            // script receives activeTag.
            get => GetPropertyValue(nameof(ActiveTag), "");
            set => SetPropertyValue(nameof(ActiveTag), value);
        }
    }
}
