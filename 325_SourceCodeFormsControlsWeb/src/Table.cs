/*
 * Builds the server-side markup for a table layout control that arranges nested controls in the
 * rows and cells described by a GridLayout. CreateChildControls chooses between an HTML table tree
 * (CreateTableChildControls) and a CSS grid tree (CreateGridChildControls) from the control state
 * and a per-control render version. In Design and Run states RenderControl also writes a wrapped
 * grid or a placeholder table. Both child-building paths style cells from the cell's own Style and
 * the control's first Style, and nest each cell's layout control. They pad empty cells with a
 * non-breaking space and, outside Design and Run, add a client extender that targets the table's
 * id. An "InTable" entry in a shared item store marks the outermost table being rendered, so only
 * that table receives the root-table class.
 */
using SourceCode.Forms.Client;
using SourceCode.Forms.Client.Styling;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Controls.Web.Shared.Base.Common;
using SourceCode.Forms.Controls.Web.Utilities;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities;
using SourceCode.Forms.Web.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Style = SourceCode.Forms.Client.Styling.Style;
using VerticalAlign = SourceCode.Forms.Client.Styling.VerticalAlign;
using TextAlign = SourceCode.Forms.Client.Styling.TextAlign;
using Unit = System.Web.UI.WebControls.Unit;
using Control = System.Web.UI.Control;

namespace SourceCode.Forms.Controls.Web
{
	/// <summary>
	/// Exposes GridLayout through IGridLayoutControl, the same interface
	/// AddGridCellControlToContainer uses to hand Grid layouts to nested controls.
	/// </summary>
	public class Table : BaseControl, IGridLayoutControl 
	{
		private bool _isVisible;
		private int _rows;
		private int _columns;
		private string _style;
		private GridLayout _gridLayout;
		private Forms.Web.Controls.Panel _panel;
		private WebStyleBuilder _webStyleBuilder;
		private Unit _width;

		/// <summary>
		/// Set by RegisterInsideTable on each RenderControl call and false until then; true only
		/// when no other table had already placed "InTable" in the shared store.
		/// </summary>
		private bool _isRootTable = false;

		/// <summary>
		/// Static, so every Table instance reads and writes the same item store for the "InTable"
		/// and "InAreaItem" keys.
		/// </summary>
		internal static IHttpContextItems _httpContextItem;
		static Table()
		{
			_httpContextItem = new HttpContextItems();
		}
		private const string ROOT_TABLE_CLASS = "root-table";

		/// <summary>
		/// The defaults give a visible, non-responsive 2 by 2 placeholder table; view state is
		/// switched off, so these properties are not carried across postbacks through view state.
		/// </summary>
		public Table()
		{
			ControlHelper.HandleExtraPaths(this, behaviorExtraPaths: new[] { "TableBehaviour:SourceCode.Forms.Controls.Web.Table.JS.TableBehavior.js" });
			Name = "Table";
			FriendlyName = "Table";
			StyleSheetName = "Table";

			_isVisible = true;
			IsResponsive = false;
			_rows = 2;
			_columns = 2;

			_webStyleBuilder = new WebStyleBuilder();
			_webStyleBuilder.DoBorders = true;
			_webStyleBuilder.DoColumnSpacing = false;
			_webStyleBuilder.DoFonts = true;
			_webStyleBuilder.DoMargins = false;
			_webStyleBuilder.DoPadding = true;
			_webStyleBuilder.DoTextAlign = false;
			_webStyleBuilder.DoVerticalAlign = false;
			_webStyleBuilder.DoBackground = false;
			EnableViewState = false;
		}

		/// <summary>
		/// Zero or negative values are ignored and the previous count kept; in this class the count
		/// only drives RenderDefault's placeholder columns.
		/// </summary>
		public int Columns
		{
			get
			{
				return _columns;
			}

			set
			{
				if (value > 0)
				{
					_columns = value;
				}
			}
		}

		public GridLayout GridLayout
			{
			get
			{
				return _gridLayout;
			}

			set
			{
				_gridLayout = value;
			}
		}

		/// <summary>
		/// Only a Forms.Web.Controls.Panel is stored; any other WebControl, or null, leaves the
		/// current panel unchanged.
		/// </summary>
		public WebControl GridPanelContainer
		{
			get
			{
				return _panel;
			}
			set
			{
				if (value is Forms.Web.Controls.Panel)
				{
					_panel = value as Forms.Web.Controls.Panel;
				}
			}
		}

		/// <summary>
		/// Zero or negative values are ignored; like Columns, the count only sizes RenderDefault's
		/// placeholder table.
		/// </summary>
		public int Rows
		{
			get
			{
				return _rows;
			}

			set
			{
				if (value > 0)
				{
					_rows = value;
				}
			}
		}

		public bool IsVisible
		{
			get
			{
				return _isVisible;
			}
			set
			{
				_isVisible = value;
			}
		}

		/// <summary>
		/// Adds the with-responsive class to the built table or grid and is passed on to the
		/// extender.
		/// </summary>
		public bool IsResponsive
		{
			get;
			set;
		}

		public string ClientStyle
		{
			get
			{
				return _style;
			}
			set
			{
				_style = value;
			}
		}

		/// <summary>
		/// An empty Width is turned into 100% for the extender and the wrapper panels.
		/// </summary>
		public Unit Width 
		{
			get 
			{
				return _width;
			}
			set 
			{
				_width = value;
			}
		}

		/// <summary>
		/// Registers before rendering and deregisters afterwards, so tables rendered inside this
		/// one find "InTable" already set and are not treated as root.
		/// </summary>
		public override void RenderControl(HtmlTextWriter writer)
		{
			RegisterInsideTable();

			if (State == ControlState.Configure)
			{
				// Controls[0] is the table or grid added by CreateChildControls; here the
				// root-table class is added only when the table also sits inside an area item.
				if (_isRootTable && IsInAreaItem())
				{
					((HtmlControl)Controls[0]).Attributes["class"] += $" {ROOT_TABLE_CLASS}";
				}
			}

			base.RenderControl(writer);
			// This if has no braces, so only the if/else below depends on it;
			// DeregisterInsideTable still runs in every state.
			if (State == ControlState.Design || State == ControlState.Run)
				if (_gridLayout != null)
				{
					// With a layout present the grid form is written; without one, the Rows by
					// Columns placeholder from RenderDefault is written instead.
					var pl = RenderGrid();
					pl.Page = Page;
					pl.RenderControl(writer);
				}
				else
				{
					var tb = RenderDefault();
					tb.Page = Page;
					tb.RenderControl(writer);
					if (State != ControlState.Design && State != ControlState.Run)
					{
						try
						{
							TableExtender ext = new TableExtender();
							ext.ControlID = ControlID;
							ext.TargetControlID = tb.ControlID;
							ext.IsVisible = IsVisible;
							ext.IsParentVisible = IsParentVisible;
							ext.IsEnabled = IsEnabled;
							ext.IsParentEnabled = IsParentEnabled;
							ext.IsParentReadOnly = IsParentReadOnly;
							ext.IsReadOnly = IsReadOnly;
							ext.IsResponsive = IsResponsive;
							ext.RenderControl(writer);
						}
						catch (Exception ex)
						{
						}
					}
				}
			DeregisterInsideTable();
		}

		/// <summary>
		/// A render version of 2 or more recorded for this control id forces the grid path even in
		/// Configure state, and an id with no entry counts as an older version. Example: Configure
		/// with version 1 builds an HTML table, Configure with version 2 builds a grid, and Design
		/// or Run always build the grid.
		/// </summary>
		protected override void CreateChildControls()
		{
			base.CreateChildControls();

			bool isRenderVersion2 = false;
			if (RenderVersionMap.Current.RenderVersionIndexedByControlId.ContainsKey(ControlID.ToString()) == true)
			{
				isRenderVersion2 = RenderVersionMap.Current.RenderVersionIndexedByControlId[ControlID.ToString()] >= 2;
			}


			if (State == ControlState.Configure && !isRenderVersion2)
			{
				CreateTableChildControls();
			}
			else
			{
				CreateGridChildControls();
			}

		}


		/// <summary>
		/// The first table to register becomes root and owns the "InTable" entry; later tables
		/// leave the entry as it is.
		/// </summary>
		private void RegisterInsideTable()
		{
				//Gets set to false of the static variable was already set to True
				_isRootTable = !_httpContextItem.Items.Contains("InTable");

			if (_isRootTable)
				_httpContextItem.Items.Add("InTable", true);
		}
		/// <summary>
		/// Only the root table removes the entry, so a nested table that finishes rendering does
		/// not clear the flag while the outer table is still rendering.
		/// </summary>
		private void DeregisterInsideTable()
		{
			if (_isRootTable && _httpContextItem.Items.Contains("InTable"))
					_httpContextItem.Items.Remove("InTable");
		}

		/// <summary>
		/// Reads a key that this class never writes; its presence means the table is rendered
		/// inside an area item.
		/// </summary>
		private bool IsInAreaItem()
		{
				return _httpContextItem.Items.Contains("InAreaItem");
		}

		/// <summary>
		/// Returns null when the layout has no rows or its first row has no cells.
		/// </summary>
		private Style getFirstCellStyle(GridLayout gridLayout)
		{
			Style styles = null;

			if (gridLayout.Rows.Count > 0)
				if (gridLayout.Rows[0].Cells.Count > 0)
					styles = gridLayout.Rows[0].Cells[0].Style;

				return styles;
		}

		/// <summary>
		/// Once the border CSS is written, and only when no default border is set, adds a one-sided
		/// class for each side that has a border while the opposite side does not. Example: only
		/// Bottom set gives " border-bottom-only"; Top and Bottom both set give neither the top nor
		/// the bottom class.
		/// </summary>
		private void setControlBorderStyles(GridInternal control, Style style)
		{
			SetBorderStyle(control, style);
			if (style.Border != null)
			{
				if (style.Border.Default == null)
				{
					if (style.Border.Bottom != null && style.Border.Top == null)
						control.CssClass += " border-bottom-only";
					if (style.Border.Right != null && style.Border.Left == null)
						control.CssClass += " border-right-only";
					if (style.Border.Top != null && style.Border.Bottom == null)
						control.CssClass += " border-top-only";
					if (style.Border.Left != null && style.Border.Right == null)
						control.CssClass += " border-left-only";
				}
			}
		}

		/// <summary>
		/// Builds the reflective grid as this control's child and styles it from Styles[0]. It
		/// fills each cell with its nested layout control or a non-breaking space, and outside
		/// Design and Run adds a GridExtender after the grid.
		/// </summary>
		internal void CreateGridChildControls()
		{
			const bool renderAsReflectiveGrid = true;

			var mainGrid = new GridInternal(_gridLayout, renderAsReflectiveGrid);

			// If there is no actual existing von control then the controlid is not unique we need to prevent a clash with the extender control that has the id of this control
			mainGrid.ControlID = ControlID + ((State == ControlState.Design || State == ControlState.Run) ? string.Empty : "_Table");

			mainGrid.Name = ControlName;
			mainGrid.CssClass = "SFC SourceCode-Forms-Controls-Web-Table Grid-Layout";

			// Borders are taken from the control's first style only; later entries in Styles are
			// not read here.
			if (Styles.Count > 0)
			{
				setControlBorderStyles(mainGrid, Styles[0]);
			}

			if (!IsVisible)
			{
				mainGrid.Style.Add("display", "none");
			}

			if (IsResponsive)
			{
				mainGrid.CssClass += " with-responsive";
			}

			var width = Width;
			mainGrid.Style.Add("width", Width.ToString());

			if (Styles.Count > 0 && Styles[0] != null)
			{
				SetTableBackgroundStyle(mainGrid, Styles[0]);
			}
			mainGrid.Name = ControlName;

			mainGrid.Enabled = IsEnabled && IsParentEnabled;


			mainGrid.AddGridAttributes();

			// Runs for each generated cell: applies the cell style, and nests the cell's layout
			// control when the cell has one; cells without a layout are left for FillInControls.
			mainGrid.CreateGridCells((tableCell, gridCell) =>
			{
				SetTableCellStyle(tableCell, gridCell.Style);

				if (gridCell.Layout != null)
					AddGridCellControlToContainer(gridCell, tableCell);

				return true;
			});

			FillInControls(mainGrid);

			Controls.Add(mainGrid);

			if (State != ControlState.Design && State != ControlState.Run)
			{
				try
				{
					GridExtender ext = new GridExtender();
					ext.ControlID = ControlID;
					// Matches the "_Table" suffix given to the grid id above, so the extender
					// targets the grid while keeping the plain ControlID for itself.
					ext.TargetControlID = ControlID + "_Table";
					ext.IsVisible = IsVisible;
					ext.IsParentVisible = IsParentVisible;
					ext.IsEnabled = IsEnabled;
					ext.IsParentReadOnly = IsParentReadOnly;
					ext.IsReadOnly = IsReadOnly;
					ext.IsParentEnabled = IsParentEnabled;
					ext.IsResponsive = IsResponsive;
					// An empty Width is sent to the client as "100%".
					ext.Width = _width.IsEmpty == true ? "100%" : _width.ToString();
					Controls.Add(ext);

				}
				catch (Exception ex)
				{
				}
			}

			// Relies on the value left by the latest RegisterInsideTable call.
			if (_isRootTable)
				mainGrid.CssClass += $" {ROOT_TABLE_CLASS}";
		}

		/// <summary>
		/// HTML table counterpart of CreateGridChildControls; it needs a non-null GridLayout
		/// because it enumerates the layout's rows directly. Cells are created in layout order,
		/// which FillInControls relies on when it finds each cell by row and cell index.
		/// </summary>
		internal void CreateTableChildControls() 
		{
			int rowIndex = -1;
			int maxColumnPerTable = -1;

			var mainTable = new TableInternal(_gridLayout);
			mainTable.Style.Add("table-layout", "fixed");
			mainTable.ControlID = ControlID + ((State == ControlState.Design || State == ControlState.Run) ? string.Empty : "_Table");
			mainTable.Name = ControlName;
			mainTable.CssClass = "SFC SourceCode-Forms-Controls-Web-Table";

			if (!IsVisible)
			{
				mainTable.Style.Add("display", "none");
			}

			if (IsResponsive)
			{
				mainTable.CssClass += " with-responsive";
			}

			var width = Width;
			mainTable.Style.Add("width", Width.ToString());

			if (Styles.Count > 0 && Styles[0] != null)
			{
				SetTableBackgroundStyle(mainTable, Styles[0]);
			}

			foreach (var gridRow in _gridLayout.Rows)
			{
				rowIndex++;
				var cellIndex = -1;
				var htmlTableRow = new TableRowInternal();
				htmlTableRow.ControlID = Guid.NewGuid().ToString();
				foreach (var gridCell in gridRow.Cells)
				{
					cellIndex++;
					var tableCell = new TableCellInternal();

					// If these properties set CssClass, the next line replaces that value.
					ControlUtils.Instance.ApplyProperties(tableCell, gridCell.Properties);

					tableCell.CssClass = "editor-cell droptarget";

					if (!string.IsNullOrEmpty(gridCell.Properties["ControlName"])) tableCell.Attributes.Add("name", gridCell.Properties["ControlName"]);

					// Spans of 1 or less are left unset, so the HTML default of one applies.
					if (gridCell.ColumnSpan > 1)
					{
						tableCell.ColSpan = gridCell.ColumnSpan;
					}
					if (gridCell.RowSpan > 1)
					{
						tableCell.RowSpan = gridCell.RowSpan;
					}
					// The cell id reuses the layout cell's Guid, so it is the same on every build,
					// unlike the row id, which is a fresh Guid each time.
					tableCell.ControlID = gridCell.Guid.ToString();

					SetTableCellStyle(tableCell, gridCell.Style);

					htmlTableRow.Cells.Add(tableCell);
				}

				if (cellIndex > maxColumnPerTable)
				{
					maxColumnPerTable = cellIndex;
				}

				mainTable.Rows.Add(htmlTableRow);
			}

			FillInControls(mainTable);

			Controls.Add(mainTable);

			if (State != ControlState.Design && State != ControlState.Run)
			{
				try
				{
					TableExtender ext = new TableExtender();
					ext.ControlID = ControlID;
					ext.TargetControlID = ControlID + "_Table";
					ext.IsVisible = IsVisible;
					ext.IsParentVisible = IsParentVisible;
					ext.IsEnabled = IsEnabled;
					ext.IsParentReadOnly = IsParentReadOnly;
					ext.IsReadOnly = IsReadOnly;
					ext.IsParentEnabled = IsParentEnabled;
					ext.IsResponsive = IsResponsive;
					ext.Width = _width.IsEmpty == true ? "100%" : _width.ToString();
					Controls.Add(ext);

				}
				catch (Exception ex)
				{
				}
			}

			if (_isRootTable)
				mainTable.CssClass += $" {ROOT_TABLE_CLASS}";
		}

		/// <summary>
		/// Appends className unless the class attribute already contains it as a substring; with no
		/// class attribute the result starts with a space, e.g. null plus "align-right" gives "
		/// align-right".
		/// </summary>
		private void addClass(HtmlContainerControl tableCell, string className)
		{
			var element = tableCell.Attributes["class"];
			if (element == null || !element.Contains(className))
			{
				element = element + " "+ className;
				tableCell.Attributes["class"] = element;
			}
		}
		/// <summary>
		/// Only Middle or Bottom and Center or Right produce classes, e.g. Bottom gives
		/// "align-bottom"; other values add nothing. A background of "#" alone counts as unset.
		/// Padding and borders are applied only when the control has at least one style: first
		/// Styles[0], then the cell's own style, so the cell's values are written last. With no
		/// control styles, the cell's own padding and borders are skipped too.
		/// </summary>
		internal void SetTableCellStyle(HtmlContainerControl tableCell, Style style)
		{
			if (style.VerticalAlign == VerticalAlign.Middle || style.VerticalAlign == VerticalAlign.Bottom)
				addClass(tableCell, "align-" + style.VerticalAlign.ToString().ToLowerInvariant());

			if (style.TextAlign == TextAlign.Center || style.TextAlign == TextAlign.Right)
				addClass(tableCell, "align-" + style.TextAlign.ToString().ToLowerInvariant());

			if (!string.IsNullOrEmpty(style.BackgroundColor) && !style.BackgroundColor.Equals("#"))
			{
				tableCell.Style.Add("background-color", style.BackgroundColor.ToString().ToLowerInvariant());
			}

			if (Styles.Count > 0)
			{
				SetStyle(tableCell, Styles[0]);
				SetStyle(tableCell, style);
			}
		}

		/// <summary>
		/// A null style adds nothing; a colour and an image are handled independently.
		/// </summary>
		internal void SetTableBackgroundStyle(HtmlContainerControl control, Style style) 
		{
			if (style != null && style.BackgroundColor != null)
			{
				control.Style.Add("background-color", style.BackgroundColor);
			}
			var backgroundImage = style?.BackgroundImage;
			if (backgroundImage != null)
			{
				// An ImageId of 0 means there is no image, so only the corner radius is mapped, in
				// the else branch.
				if (backgroundImage.ImageId != 0)
				{
					// A root-deployed app has the virtual path "/", which is dropped to avoid a
					// double slash; e.g. the app path "/Forms" with ImageId 42 gives
					// "/Forms/Image.ashx?ImID=42".
					var basePath = HttpRuntime.AppDomainAppVirtualPath == "/" ? "" : HttpRuntime.AppDomainAppVirtualPath;
					control.Style.Add("background-image", $"{basePath}/Image.ashx?ImID={backgroundImage.ImageId}");
					control.Style.Add("background-repeat", "no-repeat");
					control.Style.Add("background-size", "auto");
					control.Style.Add("background-position", "top center");
					control.Style.Add("border-radius", "");

					// Applied after the fixed defaults above, so values mapped from the image
					// settings are written after them.
					Dictionary<string, string> map = StyleHelper.CreateCssStylesMapping(backgroundImage);
					StyleHelper.ApplyStyles(control, map);
				}
				else {
					Dictionary<string, string> map = StyleHelper.CreateCssStylesMapping(backgroundImage.Radius);
					StyleHelper.ApplyStyles(control, map);
				}
				if (backgroundImage.Shadow)
				{
					control.Attributes["class"] += " with-shadow";
				}
				
			}
		}

		private void SetStyle(HtmlControl htmlElement, Style tableInlineStyle)
		{
			SetPadding(htmlElement, tableInlineStyle);
			SetBorderStyle(htmlElement, tableInlineStyle);
		}

		/// <summary>
		/// Each side falls back to the default padding when its own value is null; e.g. Top null
		/// with Default set writes padding-top from Default, and a side with neither value set is
		/// skipped.
		/// </summary>
		private void SetPadding(HtmlControl htmlElement, Style inlineStyle)
		{
			var top = inlineStyle.Padding.Top ?? inlineStyle.Padding.Default;
			var left = inlineStyle.Padding.Left ?? inlineStyle.Padding.Default;
			var right = inlineStyle.Padding.Right ?? inlineStyle.Padding.Default;
			var bottom = inlineStyle.Padding.Bottom ?? inlineStyle.Padding.Default;

			if (top != null)
			{
				htmlElement.Style.Add("padding-top", top.ToString());
			}
			if (left != null)
			{
				htmlElement.Style.Add("padding-left", left.ToString());
			}
			if (right != null)
			{
				htmlElement.Style.Add("padding-right", right.ToString());
			}
			if (bottom != null)
			{
				htmlElement.Style.Add("padding-bottom", bottom.ToString());
			}
		}

		/// <summary>
		/// The default border is written first and each individual side after it, so side settings
		/// come after the shorthand values.
		/// </summary>
		private void SetBorderStyle(HtmlControl htmlElement, Style inlineStyle)
		{
			if (inlineStyle.Border.Default != null)
			{
				htmlElement.Style.Add("border-color", inlineStyle.Border.Default.Color);
				htmlElement.Style.Add("border-style", inlineStyle.Border.Default.Style.ToString());
				htmlElement.Style.Add("border-width", inlineStyle.Border.Default.Width.ToString());
			}
			if (inlineStyle.Border.Top != null)
			{
				htmlElement.Style.Add("border-top-color", inlineStyle.Border.Top.Color);
				htmlElement.Style.Add("border-top-style", inlineStyle.Border.Top.Style.ToString());
				htmlElement.Style.Add("border-top-width", inlineStyle.Border.Top.Width.ToString());
			}
			if (inlineStyle.Border.Left != null)
			{
				htmlElement.Style.Add("border-left-color", inlineStyle.Border.Left.Color);
				htmlElement.Style.Add("border-left-style", inlineStyle.Border.Left.Style.ToString());
				htmlElement.Style.Add("border-left-width", inlineStyle.Border.Left.Width.ToString());
			}
			if (inlineStyle.Border.Right != null)
			{
				htmlElement.Style.Add("border-right-color", inlineStyle.Border.Right.Color);
				htmlElement.Style.Add("border-right-style", inlineStyle.Border.Right.Style.ToString());
				htmlElement.Style.Add("border-right-width", inlineStyle.Border.Right.Width.ToString());
			}
			if (inlineStyle.Border.Bottom != null)
			{
				htmlElement.Style.Add("border-bottom-color", inlineStyle.Border.Bottom.Color);
				htmlElement.Style.Add("border-bottom-style", inlineStyle.Border.Bottom.Style.ToString());
				htmlElement.Style.Add("border-bottom-width", inlineStyle.Border.Bottom.Width.ToString());
			}
		}


		private void FillInControls(GridInternal mainGrid)
		{
			foreach (GridCellInternal cell in mainGrid.Cells)
				FillCellWithEmptyContentIfEmpty(cell);
		}


		/// <summary>
		/// Walks the layout and the table with the same row and cell counters, so the table must
		/// hold one row per layout row and one cell per layout cell, in the same order. Nested
		/// controls are added first, so the non-breaking-space pass only fills cells that are still
		/// empty.
		/// </summary>
		private void FillInControls(TableInternal mainTable)
		{

			var rowIndex = 0;
			var cellIndex = 0;
			foreach (var gridRow in _gridLayout.Rows)
			{
				cellIndex = 0;
				foreach (var gridCell in gridRow.Cells)
				{
					if (gridCell.Layout != null)
					{
						var htmlTableCell = mainTable.Rows[rowIndex].Cells[cellIndex];
						AddGridCellControlToContainer(gridCell, htmlTableCell);
					}
					cellIndex++;
				}
				rowIndex++;
			}

			foreach (HtmlTableRow gridRow in mainTable.Rows)
			{
				foreach (HtmlTableCell gridCell in gridRow.Cells)
				{
					FillCellWithEmptyContentIfEmpty(gridCell);
				}
			}
		}

		/// <summary>
		/// Adds a single non-breaking-space literal only when the cell has no child controls, so
		/// cells that hold a nested control are left as they are.
		/// </summary>
		private void FillCellWithEmptyContentIfEmpty(HtmlContainerControl cell)
		{
			if (cell.Controls.Count == 0)
			{
				var currentCell = new Literal();
				currentCell.Text = "&nbsp;";
				cell.Controls.Add(currentCell);
			}
		}

		/// <summary>
		/// Creates the control named by the layout's type, hands it the matching Flow, Grid or
		/// Section layout through the corresponding interface, copies this table's State and then
		/// adds it to the container. The parent flags set at the top are overwritten by
		/// BubbleParentPropertiesToControl with values combined with this table's own flags.
		/// </summary>
		private void AddGridCellControlToContainer(GridCell gridCell, HtmlContainerControl container)
		{
			var wsControl = ControlUtils.Instance.RetrieveControl(gridCell.Layout.Type.FullName);
			wsControl.IsParentEnabled = IsParentEnabled;
			wsControl.IsParentReadOnly = IsParentReadOnly;
			wsControl.FilePath = FilePath;
			switch (gridCell.Layout.LayoutType)
			{
				case LayoutType.Flow:
					(wsControl as IFlowLayoutControl).FlowLayout = gridCell.Layout as FlowLayout;
					break;
				case LayoutType.Grid:
					(wsControl as IGridLayoutControl).GridLayout = gridCell.Layout as GridLayout;
					break;
				case LayoutType.Section:
					(wsControl as ISectionLayoutControl).SectionLayout = gridCell.Layout as SectionLayout;
					break;
			}
			wsControl.State = State;

			// The visibility passed down requires both IsVisible and the ASP.NET Visible property.
			BubbleParentPropertiesToControl(wsControl, IsParentEnabled, IsEnabled,
				IsVisible && Visible, IsParentReadOnly, IsReadOnly);

			container.Controls.Add(wsControl as Control);
		}

		/// <summary>
		/// Enabled is combined with AND and read-only with OR: a table with IsEnabled false under
		/// an enabled parent gives the child IsParentEnabled false, and either this table or its
		/// parent being read-only makes the child's IsParentReadOnly true. When hidden, the child's
		/// IsVisible is also set to false through reflection if that property exists.
		/// </summary>
		private void BubbleParentPropertiesToControl(IControl WSControl, bool isParentEnabled, bool enabled, bool visible, bool isParentReadOnly, bool isReadOnly)
		{
			WSControl.IsParentEnabled = isParentEnabled & enabled;
			WSControl.IsParentReadOnly = isReadOnly | isParentReadOnly;
			WSControl.IsParentVisible = visible && IsParentVisible;
			if (!visible)
			{
				var property = WSControl.GetType().GetProperty("Visible");
				property = WSControl.GetType().GetProperty("IsVisible");
				if (property != null)
					property.SetValue(WSControl, false, null);
			}
		}

		/// <summary>
		/// Renders the default design-time view.
		/// </summary>
		/// <returns>newly rendered table</returns>
		private TableInternal RenderDefault()
		{
			var mainTable = new TableInternal(_gridLayout);
			mainTable.CssClass = "editor-table";
			mainTable.ControlID = Guid.NewGuid().ToString();
			mainTable.Name = ControlName;

			// As in RenderControl, the root-table class is added only when the table is also
			// inside an area item.
			if (_isRootTable && IsInAreaItem())
			{
					mainTable.CssClass += $" {ROOT_TABLE_CLASS}";
			}

			// Start Gening one row
			for (int r = 0; r < _rows; r++)
			{
				var tableRow = new TableRowInternal();
				tableRow.ControlID = Guid.NewGuid().ToString();
				tableRow.CssClass = "editor-row";
				tableRow.Attributes.Add("layouttype", "row");

				// Create Columns
				for (int c = 0; c < _columns; c++)
				{
					var tableCell = new TableCellInternal();
					tableCell.CssClass = "editor-cell droptarget";
					tableCell.Attributes.Add("layouttype", "cell");
					// Integer division over the column count plus one: 2 columns give 100/3 = 33,
					// so each cell is 33% wide; 3 columns give 25%.
					tableCell.Width = Unit.Percentage((100 / (_columns + 1))).ToString();
					tableCell.ControlID = Guid.NewGuid().ToString();
					var emptyStringCell = new Literal();
					emptyStringCell.Text = "&nbsp;";
					tableCell.Controls.Add(emptyStringCell);
					tableRow.Cells.Add(tableCell);
				}
				mainTable.Rows.Add(tableRow);
			}

			return mainTable;
		}

		/// <summary>
		/// Wraps a non-reflective grid in a controlwrapper panel and an inner resize panel whose id
		/// is "resize_" plus ControlID. The outer panel's id gets "_DesignPanel" in Design and Run
		/// states, and its width defaults to 100% when Width is empty. Cells are styled and filled
		/// the same way as in CreateGridChildControls.
		/// </summary>
		private PanelInternal RenderGrid()
		{
			var mainPanel = new PanelInternal();
			mainPanel.ControlID = ControlID + ((State == ControlState.Design || State == ControlState.Run) ? "_DesignPanel" : string.Empty);
			mainPanel.CssClass = "controlwrapper";
			mainPanel.Attributes.Add("layout", "Table");
			mainPanel.Attributes.Add("layouttype", "layoutcontainer");
			mainPanel.Width = _width.IsEmpty == true ? Unit.Percentage(100.0) : _width;

			var panel = new PanelInternal();

			panel.ControlID = "resize_" + ControlID;
			panel.CssClass = "resizewrapper";
			mainPanel.Controls.Add(panel);

			const bool renderAsReflectiveGrid = false;

			var mainGrid = new GridInternal(_gridLayout, renderAsReflectiveGrid);
			// A fresh Guid id each build, so this grid's id never collides with the ControlID used
			// elsewhere.
			mainGrid.ControlID = Guid.NewGuid().ToString();
			//Need the Class for the wrkflow
			if (State == ControlState.Configure)
				mainGrid.CssClass = "SFC SourceCode-Forms-Controls-Web-Table";

			mainGrid.CssClass += "editor-table editor-grid";

			if (_isRootTable && IsInAreaItem())
			{
				mainGrid.CssClass += $" {ROOT_TABLE_CLASS}";
			}

			if (Styles.Count > 0)
			{
				setControlBorderStyles(mainGrid, Styles[0]);
				SetTableBackgroundStyle(mainGrid, Styles[0]);
			}
			mainGrid.Name = ControlName;

			mainGrid.Enabled = IsEnabled && IsParentEnabled;


			mainGrid.AddGridAttributes();

			mainGrid.CreateGridCells((tableCell, gridCell) =>
			{
				SetTableCellStyle(tableCell, gridCell.Style);

				if (gridCell.Layout != null)
					AddGridCellControlToContainer(gridCell, tableCell);

				return true;
			});

			FillInControls(mainGrid);

			panel.Controls.Add(mainGrid);
			if (State != ControlState.Design && State != ControlState.Run)
			{
				try
				{
					GridExtender ext = new GridExtender();
					ext.ControlID = ControlID;
					ext.TargetControlID = mainGrid.ControlID;
					ext.IsVisible = IsVisible;
					ext.IsParentVisible = IsParentVisible;
					ext.IsEnabled = IsEnabled;
					ext.IsParentReadOnly = IsParentReadOnly;
					ext.IsReadOnly = IsReadOnly;
					ext.IsParentEnabled = IsParentEnabled;
					ext.IsResponsive = IsResponsive;
					ext.Width = _width.IsEmpty == true ? "100%" : _width.ToString();
					panel.Controls.Add(ext);

				}
				catch (Exception ex)
				{
				}
			}


			var main = mainPanel;

			return main;
		}

		/// <summary>
		/// Table-based counterpart of RenderGrid with the same wrapper panels. Rows and cells come
		/// from the layout with editor classes and layouttype attributes, and alignment is written
		/// as inline vertical-align and text-align styles rather than classes. Rows and cells are
		/// disabled unless both IsEnabled and IsParentEnabled hold.
		/// </summary>
		private PanelInternal RenderTable()
		{

			int rowIndex = -1;
			int maxColumnPerTable = -1;

			var mainPanel = new PanelInternal();
			mainPanel.ControlID = ControlID + ((State == ControlState.Design || State == ControlState.Run) ? "_DesignPanel" : string.Empty);
			mainPanel.CssClass = "controlwrapper";
			mainPanel.Attributes.Add("layout", "Table");
			mainPanel.Attributes.Add("layouttype", "layoutcontainer");
			mainPanel.Width = _width.IsEmpty == true ? Unit.Percentage(100.0) : _width;

			var panel = new PanelInternal();
			panel.ControlID = "resize_" + ControlID;
			panel.CssClass = "resizewrapper";
			mainPanel.Controls.Add(panel);

			var mainTable = new TableInternal(_gridLayout);
			mainTable.ControlID = Guid.NewGuid().ToString();
			mainTable.CssClass = "editor-table";
			mainTable.Name = ControlName;
			mainTable.Enabled = IsEnabled && IsParentEnabled;

			foreach (var gridRow in _gridLayout.Rows)
			{
				rowIndex++;
				var cellIndex = -1;
				var htmlTableRow = new TableRowInternal();
				htmlTableRow.ControlID = Guid.NewGuid().ToString();
				// If the row properties set CssClass, the "editor-row" class below replaces it.
				ControlUtils.Instance.ApplyProperties(htmlTableRow, gridRow.Properties);
				htmlTableRow.CssClass = "editor-row";
				htmlTableRow.Attributes.Add("layouttype", "row");
				htmlTableRow.Enabled = IsEnabled && IsParentEnabled;

				foreach (var gridCell in gridRow.Cells)
				{
					cellIndex++;
					var tableCell = new TableCellInternal();
					ControlUtils.Instance.ApplyProperties(tableCell, gridCell.Properties);
					tableCell.Enabled = IsEnabled && IsParentEnabled;
					tableCell.CssClass = "editor-cell droptarget";

					if (!string.IsNullOrEmpty(gridCell.Properties["ControlName"])) tableCell.Attributes.Add("name", gridCell.Properties["ControlName"]);

					if (gridCell.Style.VerticalAlign == VerticalAlign.Middle || gridCell.Style.VerticalAlign == VerticalAlign.Bottom)
						tableCell.Style.Add("vertical-align", gridCell.Style.VerticalAlign.ToString().ToLowerInvariant());

					if (gridCell.Style.TextAlign == TextAlign.Center || gridCell.Style.TextAlign == TextAlign.Right)
						tableCell.Style.Add("text-align", gridCell.Style.TextAlign.ToString().ToLowerInvariant());

					tableCell.Attributes.Add("layouttype", "cell");
					if (gridCell.ColumnSpan > 1)
					{
						tableCell.ColSpan = gridCell.ColumnSpan;
					}
					if (gridCell.RowSpan > 1)
					{
						tableCell.RowSpan = gridCell.RowSpan;
					}
					tableCell.ControlID = gridCell.Guid.ToString();

					htmlTableRow.Cells.Add(tableCell);
				}

				if (cellIndex > maxColumnPerTable)
				{
					maxColumnPerTable = cellIndex;
				}

				mainTable.Rows.Add(htmlTableRow);
			}


			// The rows and cells were built above in layout order, which FillInControls needs for
			// its index lookups.
			FillInControls(mainTable);

			panel.Controls.Add(mainTable);

			if (State != ControlState.Design && State != ControlState.Run)
			{
				try
				{
					TableExtender ext = new TableExtender();
					ext.ControlID = ControlID;
					// Targets the table's Guid id directly rather than a suffixed ControlID.
					ext.TargetControlID = mainTable.ControlID;
					ext.IsVisible = IsVisible;
					ext.IsParentVisible = IsParentVisible;
					ext.IsEnabled = IsEnabled;
					ext.IsParentReadOnly = IsParentReadOnly;
					ext.IsReadOnly = IsReadOnly;
					ext.IsParentEnabled = IsParentEnabled;
					ext.IsResponsive = IsResponsive;
					ext.Width = _width.IsEmpty == true ? "100%" : _width.ToString();
					panel.Controls.Add(ext);
				}
				catch (Exception ex)
				{
				}
			}

			return mainPanel;
		}
	}
}
