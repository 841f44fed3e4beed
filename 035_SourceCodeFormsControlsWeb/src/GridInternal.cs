using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Newtonsoft.Json;
using SourceCode.Forms.Client;
using SourceCode.Forms.Client.Styling;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Utilities.TableLayout;
using SourceCode.Forms.Utilities.TableLayout.Client;

namespace SourceCode.Forms.Controls.Web
{
  /// <summary>
  /// Lays out cells as a CSS grid and also writes the -ms- grid properties, carrying the same
  /// column and row templates.
  /// </summary>
  public class GridInternal : HtmlContainerControl, IControlInternal
  {
    private string _controlID = string.Empty;
    private const int MIN_COLUMN_WIDTH = 40;
    /// <summary>
    /// Pixel height given to rows that hold no single-row mapped cell at design time, so empty rows
    /// keep a visible height.
    /// </summary>
    private const int MIN_ROW_HEIGHT = 29;
    private readonly GridLayout _gridLayout;

    private bool _isRuntime;
    private HtmlGridCellCollection _cells;

    /// <summary>
    /// represents the grid as a 2d array
    /// </summary>
    private Dictionary<int, Dictionary<int, CellInfo>> _tableArray;

    public GridInternal() 
    {
      EnableViewState = false; 
      _cells = new HtmlGridCellCollection();
    }
    public GridInternal(GridLayout gridLayout, bool isRuntime)
    {
      _gridLayout = gridLayout;
      _cells = new HtmlGridCellCollection();
      _isRuntime = isRuntime;
    }

    public override string TagName => HtmlTextWriterTag.Div.ToString();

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

    [System.ComponentModel.DefaultValue("")]
    public string Height { get; set; }

    [System.ComponentModel.DefaultValue("")]
    public string Width { get; set; }

    public HtmlGridCellCollection Cells { get { return _cells; } }

    public GridCellInternal GetCell(int row, int column)
    {
      return _cells.GetCell(row, column);
    }

    /// <summary>
    /// OnPreRender is called with styles from css styling properties are set (after css Style properties are set on HTML Controls)
    /// </summary>
    /// <param name="e"></param>
    protected override void OnPreRender(EventArgs e)
    {
      //Apply sizing options after css styling has been applied
      if (!string.IsNullOrEmpty(Width))
      {
        this.Style.Add(HtmlTextWriterStyle.Width, Width);
        // Width and Height are cleared after being copied into Style so they are applied only
        // once, after css styling has been set.
        Width = null;
      }
      if (!string.IsNullOrEmpty(Height))
      {
        this.Style.Add(HtmlTextWriterStyle.Height, Height);
        Height = null;
      }

      base.OnPreRender(e);
    }

    /// <summary>
    /// Does nothing when no layout was given. Otherwise it writes the column and row templates and
    /// a data-options JSON with ids and sizes in layout order.
    /// </summary>
    public void AddGridAttributes()
    {
      var optionsDictionary = new Dictionary<string, object>();

      var rowHeights = new List<string>();
      var rowIds = new List<string>();
      var columnIds = new List<string>();
      var columnWidths = new List<string>();


      if (_gridLayout != null)
      {
        string gridTemplateColumns = string.Empty;
        var colIndex = 0;
        foreach (var column in _gridLayout.Columns)
        {
          string columnSize = formatColumnWidth(column.Size);
          // An unset column width becomes "auto", and "auto" is turned into 1fr so unsized columns
          // share the free space. For example, sizes "", "50", "100px" give "1fr 50% 100px ".
          string gridColumnSize = columnSize != "auto" ? columnSize : "1fr";
          gridTemplateColumns += gridColumnSize + " ";

          columnWidths.Add(gridColumnSize);
          columnIds.Add(column.Guid.ToString());
          colIndex++;
        }

        //Strip off any ; from columns size css property to prevent injection
        gridTemplateColumns = HttpUtility.HtmlAttributeEncode(gridTemplateColumns?.Replace(";", string.Empty));
        this.Style.Add("grid-template-columns", gridTemplateColumns);
        this.Style.Add("-ms-grid-columns", gridTemplateColumns);

        string gridTemplateRows = string.Empty;
        var rowIndex = 0;
        
        foreach (var row in _gridLayout.Rows)
        {

          // At runtime this is always "auto". At design time a row with only spanned or unmapped
          // cells gets 29px.
          gridTemplateRows += rowNeedsPreventingCollapsing(rowIndex) ? MIN_ROW_HEIGHT + "px " : "auto ";

          // The client receives "auto" for every row height, even when the CSS template uses the
          // minimum height.
          rowHeights.Add("auto");
          rowIds.Add(row.Guid.ToString());
          rowIndex++;
        }
        this.Style.Add("grid-template-rows", gridTemplateRows);
        this.Style.Add("-ms-grid-rows", gridTemplateRows);

        //Set the shared grid options as a data- attribute
        optionsDictionary["rowIds"] = rowIds;
        optionsDictionary["rowHeights"] = rowHeights;
        optionsDictionary["columnIds"] = columnIds;
        optionsDictionary["columnWidths"] = columnWidths;
        var optionsString = JsonConvert.SerializeObject(optionsDictionary);
        Attributes.Add("data-options", optionsString);
      }
    }

    /// <summary>
    /// If rowIndex row only has unmapped cells, mark it so that it can ask for a minimum row height, to prevent collapsing.
    /// </summary>
    /// <param name="rowIndex">row index (0-based) in the table array</param>
    /// <returns></returns>
    private bool rowNeedsPreventingCollapsing(int rowIndex)
    {

      bool rowNeedsPreventingCollapsing = false;

      if (!_isRuntime)
      {
        var tableArray = GetTableArray();
        // A row index that is missing from the table array is treated as not needing a minimum
        // height.
        if (tableArray.ContainsKey(rowIndex))
        {
          var rowCells = tableArray[rowIndex];


          rowNeedsPreventingCollapsing = true;

          foreach (var colCell in rowCells)
          {
            CellInfo cellInfo = colCell.Value;

            //Does the row contain at least one mapped cell that is one row tall
            if (cellInfo.type == "id" && cellInfo.gridCell.RowSpan <= 1)
            {
              rowNeedsPreventingCollapsing = false;
              break;
            }
          }
        }
      }
      return rowNeedsPreventingCollapsing;
    }

    private Dictionary<int, Dictionary<int, CellInfo>> GetTableArray()
    {
      if (_tableArray == null)
      {
        _tableArray = TableLayout.GenerateTableArray(_gridLayout);
      }

      return _tableArray;
    }


    /// <summary>
    /// The callback is called after the cell is in both Cells and Controls, and its return value is
    /// ignored.
    /// </summary>
    public void CreateGridCells(Func<HtmlContainerControl, GridCell, bool> cellCreateCallBack)
    {
      if (_gridLayout != null)
      {
        var tableArray = GetTableArray();

        //Create the cells for each row in the grid
        foreach (var rowCells in tableArray)
        {
          foreach (var colCells in rowCells.Value)
          {
            CellInfo cellInfo = colCells.Value;
            // Table array entries without a gridCell, such as positions covered by a span, create
            // no element.
            if (cellInfo.gridCell != null)
            {
              GridCell gridCell = cellInfo.gridCell;
              var rowIndex = cellInfo.rowIndex;
              var colIndex = cellInfo.colIndex;

              //Initialize shared concrete cell internal
              GridCellInternal cell = new GridCellInternal();
              ControlUtils.Instance.ApplyProperties(cell, gridCell.Properties);

              //Add cell styling
              cell.CssClass = "editor-cell droptarget";

              //Set ColSpan and RowSpan "1" based index positions in the grid
              var rowIndex1Based = rowIndex + 1;
              var colIndex1Based = colIndex + 1;
              cell.Attributes.Add("row", rowIndex1Based.ToString());
              cell.Attributes.Add("col", colIndex1Based.ToString());
              cell.Row = rowIndex1Based;
              cell.Column = colIndex1Based;
              // Spans below 1 are raised to 1, so the grid-row-end and grid-column-end values
              // always sit past the start.
              cell.RowSpan = Math.Max(gridCell.RowSpan, 1);
              cell.ColSpan = Math.Max(gridCell.ColumnSpan, 1);

              //Position after the cell's span, based on the 0 based index
              var colPosition = colIndex + cell.ColSpan;
              // For example, colIndex 2 with ColSpan 2 gives position 4. In a 4-column grid that
              // marks the cell lastcellinrow.
              var rowPosition = rowIndex + cell.RowSpan;

              //Add css classes to last cell in column and row
              if (colPosition >= _gridLayout.Columns.Count)
                cell.CssClass += " lastcellinrow";
              if (rowPosition >= _gridLayout.Rows.Count)
                cell.CssClass += " lastrow";

              if (!string.IsNullOrEmpty(gridCell.Properties["ControlName"]))
              {
                cell.Attributes.Add("name", gridCell.Properties["ControlName"]);

              }

              // Only top/middle and left/center add classes, so the bottom and right alignments
              // rely on default styling.
              if (gridCell.Style.VerticalAlign == VerticalAlign.Top ||
                  gridCell.Style.VerticalAlign == VerticalAlign.Middle)
              {
                cell.CssClass += " align-" + gridCell.Style.VerticalAlign.ToString().ToLowerInvariant();
              }

              if (gridCell.Style.TextAlign == TextAlign.Left || gridCell.Style.TextAlign == TextAlign.Center)
              {
                cell.CssClass += " align-" + gridCell.Style.TextAlign.ToString().ToLowerInvariant();
              }

              cell.Attributes.Add("layouttype", "cell");
              cell.Attributes.Add("controltype", "Cell");

              cell.UpdateGridStyleAttributes();

              // Set last so the encoded ID does not affect the attributes written earlier.
              cell.ControlID = gridCell.Guid.ToString();


              Cells.Add(cell);
              Controls.Add(cell);

              cellCreateCallBack(cell, gridCell);



            }
          }
        }

      }
    }

    protected override void CreateChildControls()
    {
      base.CreateChildControls();
    }

    protected override void RenderChildren(HtmlTextWriter writer)
    {
      base.RenderChildren(writer);
    }

    /// <summary>
    /// Format column width as length if size has not been set.
    /// </summary>
    /// <param name="width"></param>
    /// <returns></returns>
    private string formatColumnWidth(string width)
    {
      string formattedColumnWidth = width;

      // A bare number is read as a percentage, for example "25" becomes "25%". Other units such as
      // "em" also get "%" appended.
      if (!string.IsNullOrEmpty(width) && !width.Contains("px") && !width.Contains("%") && !width.Contains("fr"))
      {
        //Px or % not set, default to %
        formattedColumnWidth = width + "%";
      }

      if (string.IsNullOrEmpty(width))
      {
        //Column width has not been set, set width to auto
        formattedColumnWidth = "auto";
      }

      return formattedColumnWidth;
    }
  }
}
