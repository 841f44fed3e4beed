/*
 * Declares the values that a TextArea control sends to the TextAreaBehavior client script: a
 * format string, visible, enabled and read-only flags for the control and its parent, a width, a
 * tab index, a time zone and a data type. Each property keeps its value under its own name through
 * the ExtenderControlBase helpers and falls back to a default when unset. Unlike the grid and
 * table extenders, this class has no constructor that turns on client state.
 */
namespace SourceCode.Forms.Controls.Web
{
  using SourceCode.Forms.Controls.Web.Shared;
  using TargetControlTypeAttribute = SourceCode.Forms.Controls.Web.Shared.TargetControlTypeAttribute;
  using SourceCode.Forms.Web.Controls.Input;
  using System.ComponentModel;
  using System.Web.UI;

  [ClientScriptResource("SourceCode.Forms.Controls.Web.TextAreaBehavior", "SourceCode.Forms.Controls.Web.TextArea.JS.TexAreaBehavior.js")]
  [TargetControlType(typeof(TextArea))]
  public class TextAreaExtender : ExtenderControlBase
  {
    [DefaultValue("")]
    [ExtenderControlProperty]
    [ClientPropertyName("_format")]
    public string Format
    {
      get
      {
        // An unset format reads as the empty string, matching the DefaultValue attribute.
        return GetPropertyValue("Format", "");
      }
      set
      {
        SetPropertyValue("Format", value);
      }
    }

    [DefaultValue(true)]
    [ExtenderControlProperty]
    [ClientPropertyName("_isVisible")]
    public bool IsVisible
    {
      get
      {
        // IsVisible and IsParentVisible both default to true, and each is delivered to its own
        // client field.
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
    [ClientPropertyName("_isReadOnly")]
    [DefaultValue(false)]
    [Description("Indicates whether the control is read-only or not")]
    public bool IsReadOnly
    {
      get
      {
        // The control's read-only flag is kept apart from the parent's, and both default to false.
        return GetPropertyValue("IsReadOnly", false);
      }
      set
      {
        SetPropertyValue("IsReadOnly", value);
      }
    }

    [ExtenderControlProperty]
    [ClientPropertyName("_isParentReadOnly")]
    [DefaultValue(false)]
    [Description("Indicates whether the control's parent is read-only or not")]
    public bool IsParentReadOnly
    {
      get
      {
        return GetPropertyValue("IsParentReadOnly", false);
      }
      set
      {
        SetPropertyValue("IsParentReadOnly", value);
      }
    }

    [ExtenderControlProperty]
    [ClientPropertyName("_width")]
    [DefaultValue("100%")]
    [Description("Indicates the control's width")]
    public string Width
    {
      get
      {
        // A string, so the default "100%" and other unit-bearing widths reach the client as
        // written.
        return GetPropertyValue("Width", "100%");
      }
      set
      {
        SetPropertyValue("Width", value);
      }
    }

    [ClientPropertyName("_tabIndex")]
    [DefaultValue(0)]
    [ExtenderControlProperty]
    public short TabIndex
    {
      get
      {
        // The cast keeps the fallback typed as short, matching the property type.
        return GetPropertyValue("TabIndex", (short)0);
      }
      set
      {
        SetPropertyValue("TabIndex", value);
      }
    }

    [ClientPropertyName("_timeZone")]
    [DefaultValue("")]
    [Description("The TimeZone of the control.")]
    [ExtenderControlProperty]
    public string TimeZone
    {
      get
      {
        // Empty when unset, in line with its DefaultValue attribute.
        return GetPropertyValue("TimeZone", string.Empty);
      }
      set
      {
        SetPropertyValue("TimeZone", value);
      }
    }

    [ClientPropertyName("_dataType")]
    [DefaultValue("")]
    [Description("The data type of the control.")]
    public string DataType
    {
      get
      {
        // A DataType that was never set reads as "datetime".
        return GetPropertyValue("DataType", "datetime");
      }
      set
      {
        SetPropertyValue("DataType", value);
      }
    }
  }
}
