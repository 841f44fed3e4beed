using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using SourceCode.Forms.Client;
using SourceCode.Forms.Controls.Web.Shared;


namespace SourceCode.Forms.Controls.Web
{
  /// <summary>
  /// Renders as a plain HTML table. When a layout is given, it writes a colgroup holding one col
  /// per layout column ahead of the rows.
  /// </summary>
  public class TableInternal : HtmlTable, IControlInternal
  {

    private string _controlID = string.Empty;

    private readonly GridLayout _gridLayout;

    public TableInternal()
    {
      // Only the parameterless constructor turns off view state.
      EnableViewState = false;
    }
    public TableInternal(GridLayout gridLayout)
    {
      _gridLayout = gridLayout;
    }

    public override string ClientID => _controlID;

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

    public string CssClass
    {
      get { return Attributes["class"]; }
      set { Attributes["class"] = value; }
    }

    public string Name
    {
      get { return Attributes["name"]; }
      set { Attributes["name"] = value; }
    }

    public bool Enabled { get; set; }

    /// <summary>
    /// OnPreRender is called with styles from css styling properties are set (after css Style properties are set on HTML Controls)
    /// </summary>
    /// <param name="e"></param>
    protected override void OnPreRender(EventArgs e)
    {
      //Apply sizing options after css styling has been applied
      if (!string.IsNullOrEmpty(Width))
      {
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

    protected override void RenderChildren(HtmlTextWriter writer)
    {
      if (_gridLayout != null)
      {
        //Add colgroup and col elements so table checks for colgroup exists - we will hide them
        //Hiding them, because they will duplicate any individual column styles with the same css properties
        writer.WriteBeginTag("colgroup");
        writer.WriteAttribute("class", "editor-body-colgroup");
        writer.Write(">");
        foreach (GridColumn gridColumn in _gridLayout.Columns)
        {
          writer.WriteBeginTag("col");
          // A ";" is stripped and the value attribute-encoded so a column size cannot add further
          // style declarations. An empty size gives "width:".
          string columnWidth = HttpUtility.HtmlAttributeEncode(formatColumnWidth(gridColumn.Size)?.Replace(";", string.Empty));
          writer.WriteAttribute("style", "width:" + columnWidth);
          writer.WriteAttribute("data-width", columnWidth);
          writer.WriteAttribute("ID", gridColumn.Guid.ToString());
          writer.Write("/>");

        }
        writer.WriteEndTag("colgroup");
      }

      //Add cells
      base.RenderChildren(writer);
    }

    /// <summary>
    /// Format column width as length if size has not been set.
    /// </summary>
    /// <param name="width"></param>
    /// <returns></returns>
    private string formatColumnWidth(string width)
    {
      // Unlike the grid version, an empty width stays empty here rather than becoming "auto".
      string formattedColumnWidth = width;

      if (!string.IsNullOrEmpty(width) && !width.Contains("px") && !width.Contains("%") && !width.Contains("fr"))
      {
        //Px or % not set, default to %
        formattedColumnWidth = width + "%";
      }

      return formattedColumnWidth;
    }
  }
}
