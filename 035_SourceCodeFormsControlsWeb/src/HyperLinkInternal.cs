using System.Web.UI.WebControls;
using SourceCode.Forms.Controls.Web.Shared;

namespace SourceCode.Forms.Controls.Web
{
  /// <summary>
  /// Hyperlink whose ids are exactly the assigned control id, like the other internal controls.
  /// </summary>
  public class HyperLinkInternal : HyperLink, IControlInternal
  {
    private string _controlID = "";

    public string ControlID
    {
      get { return _controlID; }
      set
      {
        ID = value;
        _controlID = value;
      }
    }

    public override string UniqueID => _controlID;

    public override string ClientID => _controlID;
  }
}
