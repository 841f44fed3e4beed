/*
 * Represents one cell of a CSS grid as an HTML container whose position and spans are stored as
 * string attributes. UpdateGridStyleAttributes turns those four values into standard and -ms-
 * prefixed placement styles, so Row, Column, RowSpan and ColSpan must all be set first.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using SourceCode.Forms.Controls.Web.Shared;

namespace SourceCode.Forms.Controls.Web
{
  public class GridCellInternal : HtmlContainerControl, IControlInternal
  {
    private string _controlID = string.Empty;

    public string ControlID
    {
      get { return _controlID; }
      set
      {
        // ID gets the attribute-encoded value while UniqueID and ClientID return the raw value.
        ID = HttpUtility.HtmlAttributeEncode(value);
        _controlID = value;
      }
    }

    //Col and Row and 1 Based grid index position
    public int Column
    {
      // Reading before the attribute is set throws, as int.Parse rejects a missing value.
      get { return int.Parse(Attributes["col"]); }
      set { Attributes["col"] = value.ToString(); }
    }

    public int Row
    {
      get { return int.Parse(Attributes["row"]); }
      set { Attributes["row"] = value.ToString(); }
    }

    public int ColSpan
    {
      get { return int.Parse(Attributes["colSpan"]); }
      set { Attributes["colSpan"] = value.ToString(); }
    }

    public int RowSpan
    {
      get { return int.Parse(Attributes["rowSpan"]); }
      set { Attributes["rowSpan"] = value.ToString(); }
    }
    public string CssClass
    {
      get { return Attributes["class"]; }
      set { Attributes["class"] = value; }
    }

    public bool Enabled { get; set; }

    public override string UniqueID => _controlID;

    public override string ClientID => _controlID;

    public void UpdateGridStyleAttributes()
    {
      Style.Add("grid-column-start", Column.ToString());
      // End lines are exclusive: Column 2 with ColSpan 3 gives start 2, end 5, and an -ms span of
      // 3.
      Style.Add("grid-column-end", (Column + ColSpan).ToString());
      Style.Add("-ms-grid-column", Column.ToString());
      Style.Add("-ms-grid-column-span", ColSpan.ToString());
      Style.Add("grid-row-start", Row.ToString());
      Style.Add("grid-row-end", (Row + RowSpan).ToString());
      Style.Add("-ms-grid-row", Row.ToString());
      Style.Add("-ms-grid-row-span", RowSpan.ToString());
    }
  }
}
