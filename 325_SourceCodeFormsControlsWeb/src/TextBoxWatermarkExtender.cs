namespace SourceCode.Forms.Controls.Web
{
  using SourceCode.Forms.Controls.Web.Shared;
  using TargetControlTypeAttribute = SourceCode.Forms.Controls.Web.Shared.TargetControlTypeAttribute;
  using System.ComponentModel;
  using System.Web.UI;

  /// <summary>
  /// Shows a watermark text in an empty text box or text area until the user types, with its own style class.
  /// </summary>
  [TargetControlType(typeof(Control))]
  public class TextBoxWatermarkExtender : ExtenderControlBase
  {
    [DefaultValue("")]
    [ExtenderControlProperty]
    [ClientPropertyName("_watermarkText")]
    public string WatermarkText
    {
      get
      {
        return GetPropertyValue("WatermarkText", "");
      }
      set
      {
        SetPropertyValue("WatermarkText", value);
      }
    }

    [DefaultValue("")]
    [ExtenderControlProperty]
    [ClientPropertyName("_watermarkCssClass")]
    public string WatermarkCssClass
    {
      get
      {
        return GetPropertyValue("WatermarkCssClass", "");
      }
      set
      {
        SetPropertyValue("WatermarkCssClass", value);
      }
    }
  }
}
