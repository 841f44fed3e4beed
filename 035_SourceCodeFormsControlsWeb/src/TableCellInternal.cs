using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using SourceCode.Forms.Controls.Web.Shared;

namespace SourceCode.Forms.Controls.Web
{
  public class TableCellInternal : HtmlTableCell, IControlInternal
  {
    /// <summary>
    /// Backs ClientID and UniqueID, so the cell renders exactly the assigned id.
    /// </summary>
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

    //Override to change class to attribute to be compatible with rendering a table cell from dependency properties
    public string CssClass
    {
      get { return Attributes["class"]; }
      set { Attributes["class"] = value; }
    }

    public bool Enabled { get; set; }

    public override string UniqueID => _controlID;

    public override string ClientID => _controlID;

    /// <summary>
    /// OnPreRender is called with styles from css styling properties are set (after css Style properties are set on HTML Controls)
    /// </summary>
    /// <param name="e"></param>
    protected override void OnPreRender(EventArgs e)
    {
      //Apply sizing options after css styling has been applied
      if (!string.IsNullOrEmpty(Width))
      {
        // Width and Height are copied into the style and then cleared, so the table cell's own
        // width and height attributes are not also rendered.
        Style.Add(HtmlTextWriterStyle.Width, Width);
        Width = null;
      }
      if (!string.IsNullOrEmpty(Height))
      {
        Style.Add(HtmlTextWriterStyle.Height, Height);
        Height = null;
      }

      base.OnPreRender(e);
    }
  }
}
