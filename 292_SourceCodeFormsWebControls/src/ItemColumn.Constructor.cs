/*
 * Gives ItemColumn its parameterless constructor and the alignment field it keeps, which starts at
 * left until something assigns it.
 */
namespace SourceCode.Forms.Web.Controls
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Web;
  using System.Web.SessionState;
  using System.Web.UI;
  using System.Web.UI.WebControls;
  using System.Web.UI.HtmlControls;
  using System.Web.Script.Serialization;


  public partial class ItemColumn
  {
    /// <summary>
    /// Defaults to left, the same as GridColumn.
    /// </summary>
    private Alignment _alignment = Alignment.left;

    /// <summary>
    /// Sets nothing itself; the field initializer supplies the alignment.
    /// </summary>
    public ItemColumn()
    {
    }
  }
}
