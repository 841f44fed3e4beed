/*
 * Code-behind for the error master page; its load handler does nothing.
 */
namespace SourceCode.BeltaTia.MasterPages
{
  using System;
  using System.Web.UI;

  public partial class Error : MasterPage
  {
    protected void Page_Load(object sender, EventArgs e)
    {
    }
  }
}
