/*
 * A Panel that starts a new ID naming scope for its children.
 */
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SourceCode.Forms.Controls.Web
{
  public class PanelNamingContainer : Panel, INamingContainer
  {
    public PanelNamingContainer()
    { 
    }
  }
}
