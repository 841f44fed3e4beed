/*
 * Page marked with ValidateAntiXSRFToken with an empty load handler, declaring the parameter name,
 * description and type fields.
 */
using System;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Management;
using System.Web.UI;

namespace SourceCode.Forms.SmartObjects
{
  [ValidateAntiXSRFToken]
  public partial class ParameterDialog : System.Web.UI.Page
  {
    protected void Page_Load(object sender, EventArgs e)
    {
    }
  }
}
