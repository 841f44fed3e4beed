using System.ComponentModel;
using System.Drawing.Design;
using System.Web.UI;
using System.Web.UI.WebControls;

using SourceCode.Forms.Controls.Web.Shared;


using SourceCode.Forms.Web.Controls;

namespace SourceCode.Forms.Controls.Web
{
  /// <summary>
  /// Registers the client behaviour script; each ClientPropertyName below names the field that
  /// behaviour receives the value under.
  /// </summary>
  [ClientScriptResource("SourceCode.Forms.Controls.Web.TabPanelBehavior", "SourceCode.Forms.Controls.Web.Additional.TabPanel.TabPanelBehaviour.js")]
  [TargetControlType(typeof(Tabs))]
	public class TabPanelExtender : ExtenderControlBase
	{
    #region Scenario and Tab Properties

    /// <summary>
    /// Gets or sets whether the tab panel is visible or not.
    /// This does not include the parents visibility
    /// </summary>
    [ExtenderControlProperty]
    [ClientPropertyName("_isVisible")]
    [DefaultValue(true)]
    [Description("Indicates whether the control is visible or not")]
    public bool IsVisible
    {
      // The fallback passed to GetPropertyValue repeats the DefaultValue attribute, so keep the
      // two in step when changing a default.
      get { return GetPropertyValue("IsVisible", true); }
      set { SetPropertyValue("IsVisible", value); }
    }

    /// <summary>
    /// Gets or sets whether the tab panel's parent control is visible or not. 
    /// This does not include the tab panel's visibility
    /// </summary>
    [ExtenderControlProperty]
    [ClientPropertyName("_isParentVisible")]
    [DefaultValue(true)]
    [Description("Indicates whether the control's parent is visible or not")]
    public bool IsParentVisible
    {
      get { return GetPropertyValue("IsParentVisible", true); }
      set { SetPropertyValue("IsParentVisible", value); }
    }

    /// <summary>
    /// Gets or sets whether the tab panel is enabled or not.
    /// This does not include the parents disabled state
    /// </summary>
    [ExtenderControlProperty]
    [ClientPropertyName("_isEnabled")]
    [DefaultValue(true)]
    [Description("Indicates whether the control is enabled or not")]
    public bool IsEnabled
    {
      get { return GetPropertyValue("IsEnabled", true); }
      set { SetPropertyValue("IsEnabled", value); }
    }

    /// <summary>
    /// Gets or sets the tab title
    /// </summary>
    [ExtenderControlProperty]
    [ClientPropertyName("_title")]
    [DefaultValue("")]
    [Description("The text displayed in the tab")]
    public string Title
    {
      // Title and ToolTip fall back to an empty string, never null, when unset.
      get { return GetPropertyValue("Title", ""); }
      set { SetPropertyValue("Title", value); }
    }

    /// <summary>
    /// Gets or sets the tab tooltip
    /// </summary>
    [ExtenderControlProperty]
    [ClientPropertyName("_toolTip")]
    [DefaultValue("")]
    [Description("The text for the tooltip of the tab")]
    public string ToolTip
    {
      get { return GetPropertyValue("ToolTip", ""); }
      set { SetPropertyValue("ToolTip", value); }
    }

    /// <summary>
    /// Gets or sets the active tag
    /// </summary>
    [DefaultValue("")]
    [ExtenderControlProperty]
    [ClientPropertyName("activeTag")]
    public string ActiveTag
    {
      // Sent to the client as "activeTag", without the leading underscore the other properties
      // use, so the client script must read that exact name.
      get { return GetPropertyValue("ActiveTag", ""); }
      set { SetPropertyValue("ActiveTag", value); }
    }

    #endregion
  }
}
