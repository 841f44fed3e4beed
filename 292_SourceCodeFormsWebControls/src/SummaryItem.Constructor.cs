/*
 * Gives SummaryItem a public parameterless constructor that sets no state, so code can create it
 * with no arguments.
 */
namespace SourceCode.Forms.Web.Controls
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Web;
  using System.Web.SessionState;
  using System.Web.UI;
  using System.Web.UI.WebControls;
  using System.Web.UI.HtmlControls;
  using System.Web.Script.Serialization;


  public partial class SummaryItem
  {
    public SummaryItem()
    {

    }
  }
}
