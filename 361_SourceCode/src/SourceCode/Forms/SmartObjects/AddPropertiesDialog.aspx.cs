/*
 * When the composite query value is "true", shows grid column 4; otherwise it pre-checks the
 * SmartBox property checkbox inside the grid.
 */
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Web.Controls.Input;
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SourceCode.Forms.SmartObjects
{
  [ValidateAntiXSRFToken]
  public partial class AddPropertiesDialog : System.Web.UI.Page
  {
    protected void Page_Load(object sender, EventArgs e)
    {
      // The comparison is case-sensitive, so "True" takes the else branch.
      if (Request.QueryString["composite"] == "true")
      {
        AddSmartObjectProperties.Columns[4].Hidden = false;       
      }
      else
      {
        ((Checkbox)AddSmartObjectProperties.FindControl("NewSOPropertySmartBox")).Checked = true;
      }
    }
  }
}
