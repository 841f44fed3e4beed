/*
 * Declares the settings that a HyperLink used as a toolbar button sends to the
 * ToolbarButtonBehavior client script: visible and enabled flags for the button and its parent, an
 * image class and a tab index. Each property stores its value by name through the
 * ExtenderControlBase helpers and supplies a default when unset. There are no read-only or width
 * settings here, and client state is not switched on.
 */
namespace SourceCode.Forms.Controls.Web
{
  using SourceCode.Forms.Controls.Web.Shared;
  using TargetControlTypeAttribute = SourceCode.Forms.Controls.Web.Shared.TargetControlTypeAttribute;
  using System.ComponentModel;
  using System.Web.UI;
  using System.Web.UI.WebControls;

  [ClientScriptResource("SourceCode.Forms.Controls.Web.ToolbarButtonBehavior", "SourceCode.Forms.Controls.Web.ToolbarButton.JS.ToolbarButtonBehaviour.js")]
  [TargetControlType(typeof(HyperLink))]
  public class ToolbarButtonExtender : ExtenderControlBase
  {
    [DefaultValue(true)]
    [ExtenderControlProperty]
    [ClientPropertyName("_isVisible")]
    public bool IsVisible
    {
      get
      {
        // Both visibility flags default to true, so a button shows unless it or its parent is
        // hidden.
        return GetPropertyValue("IsVisible", true);
      }
      set
      {
        SetPropertyValue("IsVisible", value);
      }
    }

    [ExtenderControlProperty]
    [ClientPropertyName("_isParentVisible")]
    [DefaultValue(true)]
    [Description("Indicates whether the control's parent is visible or not")]
    public bool IsParentVisible
    {
      get
      {
        return GetPropertyValue("IsParentVisible", true);
      }
      set
      {
        SetPropertyValue("IsParentVisible", value);
      }
    }

    [ExtenderControlProperty]
    [ClientPropertyName("_isEnabled")]
    [DefaultValue(true)]
    [Description("Indicates whether the control is visible or not")]
    public bool IsEnabled
    {
      get
      {
        // The button's own enabled flag is stored apart from its parent's, and both default to
        // true.
        return GetPropertyValue("IsEnabled", true);
      }
      set
      {
        SetPropertyValue("IsEnabled", value);
      }
    }

    [ExtenderControlProperty]
    [ClientPropertyName("_isParentEnabled")]
    [DefaultValue(true)]
    [Description("Indicates whether the control is visible or not")]
    public bool IsParentEnabled
    {
      get
      {
        return GetPropertyValue("IsParentEnabled", true);
      }
      set
      {
        SetPropertyValue("IsParentEnabled", value);
      }
    }

    [ExtenderControlProperty]
    [ClientPropertyName("_imageClass")]
    [DefaultValue("generic")]
    [Description("Indicates the control's image class")]
    public string ImageClass
    {
      get
      {
        // An unset image class reads as "generic", the same value as the DefaultValue attribute,
        // so the two must be changed together.
        return GetPropertyValue("ImageClass", "generic");
      }
      set
      {
        SetPropertyValue("ImageClass", value);
      }
    }

    [ClientPropertyName("_tabIndex")]
    [DefaultValue(0)]
    [ExtenderControlProperty]
    public short TabIndex
    {
      get
      {
        // The fallback is cast to short so that it matches the property's type.
        return GetPropertyValue("TabIndex", (short)0);
      }
      set
      {
        SetPropertyValue("TabIndex", value);
      }
    }
  }
}
