namespace SourceCode.Forms.Controls.Web
{
  using System.Web.UI;
  using System.Web.UI.Design;
  using System.Web.UI.HtmlControls;
  using System.Web.UI.WebControls;

  using SourceCode.Forms.Controls.Web.Shared.Design;

  /// <summary>
  /// All design-time behaviour comes from the generic base, tied to MaskedEditExtender by its type
  /// argument.
  /// </summary>
  internal class MaskedEditDesigner : ExtenderControlBaseDesigner<MaskedEditExtender>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="MaskedEditDesigner"/> class.
    /// </summary>
    public MaskedEditDesigner()
    {
    }
  }
}
