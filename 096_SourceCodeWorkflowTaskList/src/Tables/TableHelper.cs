/*
 * Builds ASP.NET WebControls table markup for a task list: it clears a table, then writes a header
 * row of sortable column cells with optional divider and border cells, group rows that can be
 * collapsed, search-term highlighting inside cells, a paging row and a footer row. It also builds
 * a separate collaboration table from a SqlDataReader, with user details taken from an AD lookup.
 * Every method mutates the Table passed by ref. CreateGroupRow, WritePaging and WriteFooter read
 * pTable.Rows[0].Cells.Count, so a first row (normally the one WriteHeader adds right after
 * SetupTable) must exist before they are called. Client behaviour comes from JavaScript function
 * names written into onclick, onmouseover and onload attributes.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using SourceCode.Workflow.TaskList.Configuration;
using SourceCode.Workflow.TaskList.AD;
using SourceCode.Workflow.TaskList.Tables.Columns;
using System.Web.UI;

namespace SourceCode.Workflow.TaskList.Tables
{
 /// <summary>
	/// The TableHelper is a collections of helper methods that are used by various classes
	/// to generate tables.
	/// </summary>
	public class TableHelper
	{
		/// <summary>
		/// Setup method to reset the table's content and apply styles as required.
		/// </summary>
		/// <param name="pTable"></param>
		public static void SetupTable(ref Table pTable)
		{
			// Delegates to the overload with zero padding and zero spacing, so the table starts
			// empty and has no gaps between cells.
			SetupTable(ref pTable, 0, 0); 
		}

		/// <summary>
		/// Resets a Table control and applies a cell padding and spacing.
		/// </summary>
		/// <param name="pTable"></param>
		/// <param name="CellPadding"></param>
		/// <param name="CellSpacing"></param>
		public static void SetupTable(ref Table pTable, int CellPadding, int CellSpacing)
		{
			// Removes every existing row so that rendering again on the same Table instance starts
			// from nothing instead of adding to earlier rows.
			pTable.Rows.Clear();
			
			pTable.CellPadding = CellPadding;
			pTable.CellSpacing = CellSpacing;
		}

		/// <summary>
		/// Determines whether two columns are the same 
		/// </summary>
		/// <param name="pSelectedColumn"></param>
		/// <param name="pColumn"></param>
		/// <returns></returns>
		public static bool ColumnIsRelevant(string pSelectedColumn, string pColumn)
		{
			// True when the selected column is the localized "lblAll" text, meaning every column
			// counts, or when the two names match exactly. Both comparisons are ordinal and
			// case-sensitive.
			return pSelectedColumn.Equals(Resources.GetAvailableResources().GetString("lblAll")) || 
				pSelectedColumn.Equals(pColumn);
           
		}

		/// <summary>
		/// Checks whether the given filter matches with a pText value.
		/// </summary>
		/// <param name="pText"></param>
		/// <param name="pFilter"></param>
		/// <returns></returns>
		public static bool FilterMatchesWithCell(string pText, string pFilter)
		{
           
			// An empty filter never matches, although IndexOf with an empty string would return 0.
			// Otherwise the match is a case-insensitive substring test done by upper-casing both
			// sides; for example "Approve Order" with "order" finds "ORDER" at index 8 and returns
			// true.
			return !pFilter.Equals(string.Empty) && pText.ToUpper().IndexOf(pFilter.ToUpper()) > -1; 
		}

		/// <summary>
		/// Retrieves the value of a <see name="TableCell" />.
		/// </summary>
		/// <example>
		/// The value of &lt;td&gt;&lt;span&gt;&lt;strong&gt;Hello, World&lt;/strong>&lt;/span&gt;&lt;/td&gt;
		/// is <pre>Hello, World</pre>. The tags of the original values is not prepreved for text comparison. 
		/// 
		/// <b>Remarks</b>
		/// This method is required because we need to cater for the styling format we apply the values of a cell.
		/// </example>
		/// <param name="pCell"></param>
		/// <param name="pValue"></param>
		/// <returns></returns>
		public static TableCell RetrieveCellValue(TableCell pCell, ref string pValue)
		{
			// Stays null unless a Label is found at some depth, so a cell that has child controls
			// but no Label returns null.
			TableCell cell = null;
			if (pCell.Controls.Count > 0)
			{
				foreach (WebControl control in pCell.Controls)
				{
					// Exact type comparison, so only controls whose runtime type is Label itself
					// are read.
					if (control.GetType().Equals(typeof(Label)))
					{
						// Appends instead of assigning, so text split over several Labels comes
						// back whole. For example, the labels "Approve ", "Or" and "der" written
						// by PopulateCellWithFilter give "Approve Order".
						pValue += ((Label)control).Text;
						cell = pCell;
					}
					else if (control.GetType().Equals(typeof(Table)))
					{
						// A nested Table, such as the one CreateGroupRow puts in a group cell, is
						// searched cell by cell, and the same pValue is passed down through the
						// recursion.
						foreach (TableRow row in ((Table)control).Rows)
						{
							foreach (TableCell rowCell in row.Cells)
							{
								TableCell innerCell = RetrieveCellValue(rowCell, ref pValue);
								if (innerCell != null)
								{
									// When several inner cells hold labels, the last one found is
									// the one returned.
									cell = innerCell;
								}
							}
						}
					}
				}
        
				return cell;
			}
			else
			{
				// A cell with no child controls supplies its plain Text. This assigns rather than
				// appends, so when reached through recursion it replaces any text collected so
				// far.
				pValue = pCell.Text;
				return pCell;
			}
		}

		/// <summary>
		/// Compares the value of a <parameter name="pText"/> to the value of a <parameter name="pCell"/>.
		/// </summary>
		/// <param name="pText"></param>
		/// <param name="pCell"></param>
		/// <returns>A value of 0 if the <parameter name="pText" /> is equal to the value of <parameter name="pCell" />;
		/// -1 if <parameter name="pText" /> is less than the value of <parameter name="pCell" />; and 1 if 
		/// <parameter name="pText" /> is more than the value of <parameter name="pCell" />.</returns>
		public static int CompareCellValues(string pText, TableCell pCell)
		{
			string cellValue = string.Empty;
       
			// The returned cell is not needed here; only the flattened text in cellValue is used.
			RetrieveCellValue(pCell, ref cellValue);
       
			// The cell value is the instance being compared, so the result is positive when the
			// cell text sorts after pText; for example, a cell "B" against pText "A" gives 1.
			// String.CompareTo uses culture-sensitive comparison.
			return cellValue.CompareTo(pText);
		}

		/// <summary>
		/// Creates a single group row to the provided table.
		/// </summary>
		/// <param name="pPosition"></param>
		/// <param name="pFilter"></param>
		/// <param name="pGroupByText"></param>
		/// <param name="pSelectedColumn"></param>
		/// <param name="pConfiguration"></param>
		/// <param name="pTable"></param>
		public static void CreateGroupRow(int pPosition, string pFilter, string pGroupByText, string pSelectedColumn, TaskListConfigurationProperties pConfiguration, ref Table pTable)
		{

			TableRow row = new TableRow();         
        
          
			// Group rows get their own style, which tells them apart from data rows.
			row.CssClass = pConfiguration.Styles.GroupLabel;

			// WriteCell adds the optional left and right border cells to the row and returns the
			// content cell. It is given the header row's cell count so that the span it sets fits
			// the table's width.
			TableCell cell = WriteCell(string.Empty, ref row, pTable.Rows[0].Cells.Count, pConfiguration);

			// The content cell holds a one-row nested table: the first cell shows the Minus image
			// and the second cell shows the group value.
			Table nestedTable = new Table();
       
			TableRow nestedRow = new TableRow();
                    
			TableCell nestedCell = new TableCell();
			
			Image image = new Image();

			// The folder path and the file name are joined as they stand, so
			// ImageFolderRelativePath has to end with its own separator.
			image.ImageUrl = pConfiguration.ImageFolderRelativePath + "Minus.gif";
			nestedCell.Controls.Add(image);
			nestedCell.HorizontalAlign = HorizontalAlign.Left;
			nestedCell.VerticalAlign = VerticalAlign.Top;
            
			nestedCell.Style.Add("padding","0");
			nestedCell.Style.Add("spacing","0");
            
			nestedRow.Cells.Add(nestedCell);
			// The image cell is already in nestedRow. From here nestedCell is a new cell for the
			// group value, and it is added to the row further down.
			nestedCell = new TableCell();
            
			// The column matching the GroupBy setting decides how the group value is shown; it
			// receives the filter and selected column, so the group text can be highlighted in the
			// same way as data cells.
			pConfiguration.FindColumn(pConfiguration.GroupBy.ToString()).AddContentToCell(ref nestedCell, pConfiguration, pConfiguration.GroupBy.ToString(), pGroupByText, pFilter, pSelectedColumn);
            
			// The group text is escaped before it goes into the quoted script literal; for
			// example, O'Brien becomes O\'Brien, so the quote does not end the ToggleRowsForGroup
			// argument early.
			row.Attributes.Add("onclick", "javascript:ToggleRowsForGroup('" + EncodeScriptString(pGroupByText) + "', this);");
			// The row is inserted at pPosition instead of being appended, which puts the group
			// heading above its rows. pPosition must lie between 0 and the current row count.
			pTable.Rows.AddAt(pPosition, row);
        
			// Building the nested content after the row is inserted still works, because the row
			// holds references to these controls and they render later.
			nestedTable.Rows.Add(nestedRow);
			nestedTable.BorderWidth = Unit.Parse("0px");
			nestedRow.Cells.Add(nestedCell);
			cell.Controls.Add(nestedTable);
			cell.HorizontalAlign = HorizontalAlign.Left;

		
	
			cell.Style.Add("padding","0");
			cell.Style.Add("spacing","0");
            
			nestedCell.Style.Add("padding","0");
			nestedCell.Style.Add("spacing","0");

		
		}
        
		/// <summary>
		/// Writes a cell into the control with the background color applied to the given <parameter name="pFilter" />
		/// in that cell's value.
		/// </summary>
		/// <param name="pText"></param>
		/// <param name="pFilter"></param>
		/// <param name="pIsGroupCell"></param>
		/// <param name="pCell"></param>
		public static void PopulateCellWithFilter(string pText, string pFilter, bool pIsGroupCell, ref TableCell pCell)
		{
			// Splits pText into alternating plain and matched pieces, each in its own Label, and
			// gives matches a yellow background. For example, "Approve Order" with filter "or"
			// gives "Approve ", a highlighted "Or", then "der".
			string text = pText;
        
			while (text.Length > 0)
			{
				string textValue = text;
				// Only the first match in what remains is handled on each pass; later matches are
				// found on later passes.
				if (textValue.ToUpper().IndexOf(pFilter.ToUpper()) > -1)
				{
					// Cuts textValue down to the text before the match. With no match, textValue
					// stays the whole remainder, and the loop ends after this pass.
					textValue = textValue.Remove(textValue.ToUpper().IndexOf(pFilter.ToUpper()));
				}
				// Removes the plain prefix, so text now starts with the match, or is empty when
				// there was none.
				text = text.Remove(0, textValue.Length);
				if (textValue.Length > 0)
				{
					Label lblText = new Label();
					lblText.Text = textValue;
					pCell.Controls.Add(lblText);
				}
				// Any text still left begins with a match, so its first pFilter.Length characters
				// are the highlighted part.
				if (text.Length > 0)
				{
					Label lblBack = new Label();
					// The highlighted text is taken from the source and not from the filter, so
					// its original casing is kept ("Or", not "OR").
					lblBack.Text = text.Substring(0, pFilter.Length);
					lblBack.BackColor = System.Drawing.Color.Yellow;
					text = text.Remove(0, pFilter.Length);
					pCell.Controls.Add(lblBack);
				}
			}          
		}

		/// <summary>
		/// Writes the paging navigation links to the table.
		/// </summary>
		/// <param name="pConfiguration"></param>
		/// <param name="pTable"></param>
		/// <param name="StartRow"></param>
		/// <param name="LastRow"></param>
		public static void WritePaging(TaskListConfigurationProperties pConfiguration, ref Table pTable, int StartRow, bool LastRow, int totalCount)
		{
			// Builds one row: an optional left border cell, one wide cell holding the navigation
			// controls, and an optional right border cell.
			TableHeaderRow row = new TableHeaderRow();
        
			if (pConfiguration.Styles.TableLeftBorder != "")
			{
				TableCell cell = new TableCell();
				cell.CssClass = pConfiguration.Styles.TableLeftBorder;
				cell.Width = Unit.Pixel(1);

				row.Cells.Add(cell);
			}

			TableCell displayCell = new TableCell();
			displayCell.VerticalAlign = VerticalAlign.Middle;
        
			if (pConfiguration.Styles.TableLeftBorder != "")
			{
				// The width of the display cell comes from the header row's cell count; when
				// border styling is on, it spans four fewer columns.
				displayCell.ColumnSpan = pTable.Rows[0].Cells.Count - 4;
			}
			else
			{
				displayCell.ColumnSpan = pTable.Rows[0].Cells.Count;
			}
			// A full-width nested table with a single centered cell holds the smaller paging
			// table, which keeps the controls in the middle of the row.
			Table nestedTable = new Table();
			nestedTable.CellPadding = 0;
			nestedTable.CellSpacing = 0;
			nestedTable.Width = Unit.Percentage(100);
        
			TableRow nestedRow = new TableRow();

			Table pagingTable = new Table();
			pagingTable.CellPadding = 0;
			pagingTable.CellSpacing = 3;
        
			TableRow pagingRow = new TableRow();   
        
			TableCell cellLeftText = new TableCell();        
			cellLeftText.HorizontalAlign = HorizontalAlign.Center;
        
			TableCell cellPrevious = new TableCell();
        
			Image previousImage = new Image();
			previousImage.Style.Add(HtmlTextWriterStyle.MarginRight, "4px");
			// StartRow counts from 1, so a value of 1 means the first page and shows the disabled
			// Previous image.
			previousImage.ImageUrl = pConfiguration.ImageFolderRelativePath + ((StartRow == 1) ? "Navigation_Previous_Disabled.gif" : "Navigation_Previous.gif");
			// Only the cursor and the image change on the first page; the Paging_Navigate click
			// handler is attached either way.
			if (StartRow > 1)
			{
				cellPrevious.Style.Add("cursor", "hand");
			}
			cellPrevious.Style.Add("padding-top", "2px");                                            
			cellPrevious.Attributes.Add("onclick", "Paging_Navigate('Previous');");
			cellPrevious.Controls.Add(previousImage);                    
			pagingRow.Cells.Add(cellPrevious);

			TableCell cellPreviousText = new TableCell();
			cellPreviousText.CssClass = pConfiguration.Styles.QuickSearchTitle;
			LiteralControl literalControl1 = new LiteralControl();
			literalControl1.Text = Resources.GetAvailableResources().GetString("lblPrevious") + "&nbsp;&nbsp;|&nbsp;";
			cellPreviousText.Controls.Add(literalControl1);
			if (StartRow > 1)
			{
				cellPreviousText.Style.Add("cursor", "hand");
			}
			cellPreviousText.Attributes.Add("onclick", "Paging_Navigate('Previous');");
			pagingRow.Cells.Add(cellPreviousText);

#region Include Total Count
			TableCell cellPagingInfo = new TableCell();
			cellPagingInfo.CssClass = pConfiguration.Styles.QuickSearchTitle;
			// Current page = (StartRow - 1 + ItemsPerPage) / ItemsPerPage using integer division,
			// and total pages = ceiling(totalCount / ItemsPerPage). For example, StartRow 21,
			// ItemsPerPage 10 and totalCount 45 give page 3 of 5. An ItemsPerPage of zero makes
			// the integer division throw DivideByZeroException.
			cellPagingInfo.Text = string.Format(Resources.GetAvailableResources().GetString("lblPage"), ((StartRow - 1 + pConfiguration.ItemsPerPage) / pConfiguration.ItemsPerPage), Math.Ceiling((double)((float)totalCount / (float)pConfiguration.ItemsPerPage)));
			pagingRow.Cells.Add(cellPagingInfo);
#endregion

			TableCell cellNextText = new TableCell();
			cellNextText.CssClass = pConfiguration.Styles.QuickSearchTitle;
			LiteralControl literalControl2 = new LiteralControl();
			literalControl2.Text = "&nbsp;|&nbsp;&nbsp;" + Resources.GetAvailableResources().GetString("lblNext");
			cellNextText.Controls.Add(literalControl2);
			// LastRow true means there is no following page, so the hand cursor and the enabled
			// Next image are left out.
			if (!LastRow)
			{
				cellNextText.Style.Add("cursor", "hand");
			}
			cellNextText.Attributes.Add("onclick", "Paging_Navigate('Next');");
			pagingRow.Cells.Add(cellNextText);
			
			TableCell cellNext = new TableCell();

			Image nextImage = new Image();
			nextImage.Style.Add(HtmlTextWriterStyle.MarginLeft, "4px");
			nextImage.ImageUrl = pConfiguration.ImageFolderRelativePath + ((!LastRow) ? "Navigation_Next.gif" : "Navigation_Next_Disabled.gif");

			if (!LastRow)
			{
				cellNext.Style.Add("cursor", "hand");
			}
			cellNext.Attributes.Add("onclick", "Paging_Navigate('Next');");
			cellNext.Style.Add("padding-top", "2px");
			cellNext.Controls.Add(nextImage);
			pagingRow.Cells.Add(cellNext);
        
			pagingTable.Rows.Add(pagingRow);

			cellLeftText.Controls.Add(pagingTable);
			nestedRow.Cells.Add(cellLeftText);

			nestedTable.Rows.Add(nestedRow);
			displayCell.Controls.Add(nestedTable);                
			row.Cells.Add(displayCell);                
              
			if (pConfiguration.Styles.TableRightBorder != "")
			{
				TableCell cellB = new TableCell();
				cellB.CssClass = pConfiguration.Styles.TableRightBorder;
				cellB.Width = Unit.Pixel(1);

				row.Cells.Add(cellB);
			}
        
			// Appended after all existing rows, so it should be called once the data rows have
			// been written.
			pTable.Rows.Add(row);
		}

		/// <summary>
		/// Writes a footer to the <paramref name="pTable"/>
		/// </summary>
		/// <param name="pConfiguration"></param>
		/// <param name="pTable"></param>
		public static void WriteFooter(TaskListConfigurationProperties pConfiguration, ref Table pTable)
		{
			// A footer row is written only when the header divider style is set; otherwise this
			// adds nothing to the table.
			TableHeaderRow row = new TableHeaderRow();

			if (pConfiguration.Styles.TableHeaderCellDivider != "")
			{
				Image imageLeft = new Image();
				imageLeft.ImageUrl = pConfiguration.ImageFolderRelativePath + "bottom_border_white_left.gif";
            
				TableHeaderCell cellLeft = new TableHeaderCell();
				cellLeft.VerticalAlign = VerticalAlign.Middle;
				cellLeft.CssClass = pConfiguration.Styles.TableLeftBottomBorder;
				cellLeft.Wrap = false;
				cellLeft.Width = Unit.Pixel(1);
				cellLeft.Controls.Add(imageLeft);                    
				row.Cells.Add(cellLeft);

                
				TableHeaderCell cellBottom = new TableHeaderCell();
				cellBottom.CssClass = pConfiguration.Styles.TableBottomBorder;
				// The bottom edge spans the header's cell count minus four, and the left and right
				// corner cells sit on either side of it.
				cellBottom.ColumnSpan = pTable.Rows[0].Cells.Count - 4;
				row.Cells.Add(cellBottom);

				Image imageRight = new Image();
				imageRight.ImageUrl = pConfiguration.ImageFolderRelativePath + "bottom_border_white_right.gif";
				imageRight.ImageAlign = ImageAlign.Right;

				TableHeaderCell cellRight = new TableHeaderCell();
				cellRight.VerticalAlign = VerticalAlign.Middle;
				cellRight.HorizontalAlign = HorizontalAlign.Right;
				cellRight.CssClass = pConfiguration.Styles.TableRightBottomBorder;
				cellRight.Wrap = false;
				cellRight.Width = Unit.Pixel(1);
				cellRight.Controls.Add(imageRight);
				row.Cells.Add(cellRight);
            

				pTable.Rows.Add(row);
			}
		}

		/// <summary>
		/// Rendering the output header for the Tasklist webform-part.
		/// </summary>
		/// <param name="pConfiguration"></param>
		/// <param name="pTable"></param>
		/// <param name="pSortColumn"></param>
		/// <param name="pSortType"></param>
		/// <param name="ClientID"></param>
		public static void WriteHeader(TaskListConfigurationProperties pConfiguration, ref Table pTable, string pSortColumn, string pSortType, string ClientID, bool isConnected)
		{
			TableHeaderRow row = new TableHeaderRow();

			// Two header cells take the first column positions but are hidden with display:none,
			// so they take up no visible space.
			TableHeaderCell cellID = new TableHeaderCell();
			cellID.CssClass = pConfiguration.Styles.TableHeaderCell;
            cellID.Style.Add(HtmlTextWriterStyle.Display, "none");
			row.Cells.Add(cellID);

			TableHeaderCell cellNumber = new TableHeaderCell();
			cellNumber.CssClass = pConfiguration.Styles.TableHeaderCell;
			cellNumber.Style.Add(HtmlTextWriterStyle.Display, "none");
			row.Cells.Add(cellNumber);            

			if (pConfiguration.Styles.TableHeaderCellDivider != "")
			{
				Image divider = new Image();
				divider.ImageUrl = pConfiguration.ImageFolderRelativePath + "column_left.gif";

				TableHeaderCell cellDivider = new TableHeaderCell();
				cellDivider.VerticalAlign = VerticalAlign.Middle;
				cellDivider.CssClass = pConfiguration.Styles.TableHeaderCellDivider;
				cellDivider.Width = Unit.Pixel(1);                
				cellDivider.Controls.Add(divider);
				row.Cells.Add(cellDivider);
			}

            // When connected, an empty 12px header cell is added before the data columns.
            if (isConnected)
            {
                TableHeaderCell cell1 = new TableHeaderCell();
                cell1.CssClass = pConfiguration.Styles.TableHeaderCell;
                cell1.Width = new Unit(12, UnitType.Pixel);
                row.Cells.Add(cell1);
            }



			foreach (ColumnInformation column in pConfiguration.Columns)
			{
				// Invisible columns are skipped, and so is the group-by column, whose values
				// appear in the group rows that CreateGroupRow writes.
				if (column.Visible && !column.Name.Equals(pConfiguration.GroupBy))
				{
					// A column with no friendly name gets the "&nbsp;" placeholder so that it
					// still takes the full header layout; WriteCell shows that placeholder as an
					// empty label, and the cell is fixed at 33px.
					if (column.FriendlyName.Equals(string.Empty))
					{
						// A column is marked as sorted only when its name matches pSortColumn
						// exactly, including case.
						TableHeaderCell cell = WriteCell("&nbsp;", column.Name, ref row, 1, pSortColumn.Equals(column.Name), pSortType, pConfiguration, ClientID, column.ServerName);
						cell.Width = Unit.Parse("33px");
					}
					else
					{
						WriteCell(column.FriendlyName, column.Name, ref row, 1, pSortColumn.Equals(column.Name), pSortType, pConfiguration, ClientID, column.ServerName);
					}

				}                
			}

			if (pConfiguration.Styles.TableHeaderCellDivider != "")
			{
				Image divider = new Image();
				divider.ImageUrl = pConfiguration.ImageFolderRelativePath + "column_right.gif";
				divider.ImageAlign = ImageAlign.Right;

				TableHeaderCell cellDivider = new TableHeaderCell();
				cellDivider.VerticalAlign = VerticalAlign.Middle;
				cellDivider.HorizontalAlign = HorizontalAlign.Right;
				cellDivider.CssClass = pConfiguration.Styles.TableHeaderCellDivider;
				cellDivider.Width = Unit.Pixel(9);                
				cellDivider.Controls.Add(divider);
				row.Cells.Add(cellDivider);
			}

			// Written straight after SetupTable, this row becomes Rows[0], and the later row
			// builders take their column counts from it.
			pTable.Rows.Add(row);
		}    
    
		/// <summary>
		/// Writes a table cell to the table header row.
		/// </summary>
		/// <param name="pText"></param>
		/// <param name="pRow"></param>
		/// <param name="pColumnSpan"></param>
		/// <param name="pConfiguration"></param>
		/// <param name="ClientID"></param>
		/// <param name="ServerName"></param>
		/// <returns></returns>
		public static TableHeaderCell WriteCell(string pText, string pName, ref TableHeaderRow pRow, int pColumnSpan, bool pIsSortedColumn, string pSortType, TaskListConfigurationProperties pConfiguration, string ClientID, string ServerName)
		{
			// Builds a header cell and adds it to pRow, followed by a divider cell when divider
			// styling is on, and returns the header cell itself.
			TableHeaderCell cell = new TableHeaderCell();
			cell.VerticalAlign = VerticalAlign.Middle;
			cell.ColumnSpan = pColumnSpan;
			cell.CssClass = pConfiguration.Styles.TableHeaderCell;
			cell.Wrap = false;
			cell.Scope = TableHeaderScope.Column;
			cell.Style.Add("padding", "0px");
			// There are three cases. Non-empty text for an ordinary column gets a nested table
			// with a sort link and a menu arrow. The column named "Checkbox" gets a select-all
			// checkbox. Empty text leaves the header cell empty.
			if (!pText.Equals(string.Empty) && !(pName.Equals("Checkbox")))
			{
				Table nestedTable = new Table();
				nestedTable.Width = Unit.Parse("100%");
				nestedTable.Height = Unit.Parse("100%");
				nestedTable.CellPadding = 0;
				nestedTable.CellSpacing = 0;

				nestedTable.CssClass = pConfiguration.Styles.TableHeaderDivInActive;

				// Hover handlers are attached only for columns with a server name. On mouseout
				// they pass 'hidden', on mouseover an empty string, together with the active or
				// inactive style.
				if(!(String.IsNullOrEmpty(ServerName)))
				{
					nestedTable.Attributes.Add("onmouseover", "ChangeCellHeaderHover(this, '" + pConfiguration.Styles.TableHeaderDivActive + "', '');");
					nestedTable.Attributes.Add("onmouseout", "ChangeCellHeaderHover(this, '" + pConfiguration.Styles.TableHeaderDivInActive + "', 'hidden');"); 
				}

				TableRow nestedRow = new TableRow();
				TableCell nestedCell = new TableCell();
				TableCell nestedCell2 = new TableCell();

				nestedCell.Width = Unit.Parse("100%");
				nestedCell.Wrap = false;
				nestedCell.Style.Add("padding", "0px");
				nestedCell.Style.Add("padding-top", "2px");
				nestedCell.VerticalAlign = VerticalAlign.Middle;
				nestedCell.CssClass = pConfiguration.Styles.TableCell;

				// The column named ActivityInstance.Overdue shows a status image before its label.
				if (pName == "ActivityInstance.Overdue")
				{
					Image OverdueImage = new Image();
					OverdueImage.ImageUrl = pConfiguration.ImageFolderRelativePath + "ewr206.gif";
					OverdueImage.AlternateText = "Status";
					nestedCell.Controls.Add(OverdueImage);
				}

				HyperLink link = new HyperLink();
				link.NavigateUrl = "javascript:;";

				Label label = new Label();
				// The "&nbsp;" placeholder that WriteHeader passes for unnamed columns becomes an
				// empty label here.
				label.Text = pText == "&nbsp;" ? "" : pText;
				label.CssClass = pConfiguration.Styles.TableCell;
				link.Controls.Add(label);

				if (pIsSortedColumn)
				{
					Image imgSortImage = new Image();
					// Only the exact value "ASC" shows the ascending image; any other sort type
					// shows rsort.gif.
					if (pSortType.Equals("ASC"))
					{
						imgSortImage.ImageUrl = pConfiguration.ImageFolderRelativePath + "sort.gif";
					}
					else
					{
						imgSortImage.ImageUrl = pConfiguration.ImageFolderRelativePath + "rsort.gif";
					}
					link.Controls.Add(imgSortImage);
				} 
                
				link.Attributes.Add("onclick", "javascript:ClickedSortText('" + pName + "','" + ClientID + "');");
				// The server name decides what goes into the cell. A null name adds neither the
				// link nor the label, and the arrow cell is not added either. An empty name shows
				// the plain label without a sort link. A non-empty name shows the clickable link.
				if (ServerName != null)
				{
					if (ServerName != string.Empty)
					{
						nestedCell.Controls.Add(link);
					}
					else
					{
						nestedCell.Controls.Add(label);
					}
				}

				nestedRow.Cells.Add(nestedCell);

				nestedCell2 = new TableCell();

				cell.Style.Add("padding", "0px");
				// Clicking the arrow stores the column name in MenuSelectedColumn and opens the
				// menu named by ClientID followed by "_MenuSort".
				nestedCell2.Attributes.Add("onclick", "javascript:MenuSelectedColumn = '" + pName + "'; MSOWebPartPage_OpenMenu(" + ClientID + "_MenuSort, this);");
				nestedCell2.CssClass = pConfiguration.Styles.MenuDropDownArrow;
               
				Image img = new Image();
				img.ImageUrl = pConfiguration.ImageFolderRelativePath + "menudark.gif"; 
				nestedCell2.Controls.Add(img);
                
				// The arrow starts hidden and is shown by the hover handlers set above.
				nestedCell2.Style.Add("visibility", "hidden");

				nestedCell2.BorderWidth = 0;
				nestedCell2.Width = Unit.Parse("13px");

				if (ServerName != null)
				{
					nestedRow.Cells.Add(nestedCell2);
				}

				nestedTable.Rows.Add(nestedRow);                
				cell.Controls.Add(nestedTable);
			}
			else if(!pText.Equals(string.Empty) && (pName.Equals("Checkbox")))
			{
				System.Web.UI.HtmlControls.HtmlInputCheckBox batchCheckbox = new System.Web.UI.HtmlControls.HtmlInputCheckBox();
				batchCheckbox.Attributes.Add("onclick", "CheckAllBatchAction(this,'" + ClientID + "')");
				cell.Controls.Add(batchCheckbox);
			}
			// The header cell is always added, including when it is left empty.
			pRow.Cells.Add(cell);

			// Dividing line between columns
			if (pConfiguration.Styles.TableHeaderCellDivider != "")
			{
				Image divider = new Image();
				divider.ImageUrl = pConfiguration.ImageFolderRelativePath + "column_devider.gif";

				TableHeaderCell cellDivider = new TableHeaderCell();
				cellDivider.VerticalAlign = VerticalAlign.Middle;
				cellDivider.CssClass = pConfiguration.Styles.TableHeaderCellDivider;
				cellDivider.Wrap = false;
				cellDivider.Controls.Add(divider);
				pRow.Cells.Add(cellDivider);
			}
			return cell;
		}

		/// <summary>
		/// Writes a cell to the table row.
		/// </summary>
		/// <param name="pText"></param>
		/// <param name="pRow"></param>
		/// <param name="pColumnSpan"></param>
		/// <param name="pConfiguration"></param>
		/// <returns></returns>
		public static TableCell WriteCell(string pText, ref TableRow pRow, int pColumnSpan, TaskListConfigurationProperties pConfiguration)
		{           
			// The content cell is framed by 1px border cells when the left or right border styles
			// are set.
			if (pConfiguration.Styles.TableLeftBorder != "")
			{
				TableCell cell = new TableCell();
				cell.CssClass = pConfiguration.Styles.TableLeftBorder;
				cell.Width = Unit.Pixel(1);

				pRow.Cells.Add(cell);
			}

			TableCell cellCell = new TableCell();
			cellCell.HorizontalAlign = HorizontalAlign.Left;
			cellCell.VerticalAlign = VerticalAlign.Middle;
			cellCell.Text = pText;
			cellCell.Wrap = false;			
			// The span is four less than the count passed in. For example, a header row of 12
			// cells gives a content cell spanning 8 columns.
			cellCell.ColumnSpan = pColumnSpan - 4;			                
			pRow.Cells.Add(cellCell);
             
			if (pConfiguration.Styles.TableRightBorder != "")
			{
				TableCell cell = new TableCell();
				cell.CssClass = pConfiguration.Styles.TableRightBorder;
				cell.Width = Unit.Pixel(1);                
				pRow.Cells.Add(cell);
			}       

			return cellCell;
		}

		/// <summary>
		/// Adds the table row interacrive attributes/properties to a row.
		/// </summary>
		/// <param name="pRow"></param>
		/// <param name="pOdd"></param>
		/// <param name="pConfiguration"></param>
		public static void AddRowInteractiveAttributes(ref TableRow pRow, bool pOdd, TaskListConfigurationProperties pConfiguration)
		{
			// Odd rows use the alternate style and get it back on mouseout together with the base
			// cell class. Even rows keep their existing CssClass here and are reset to the base
			// cell class on mouseout.
			if (pOdd)
			{
				pRow.CssClass = pConfiguration.Styles.TableCellAlternate;
				pRow.Attributes.Add("onmouseout", "this.className='" + pConfiguration.Styles.TableCell + " " + pConfiguration.Styles.TableCellAlternate + "';");
			}
			else
			{
				pRow.Attributes.Add("onmouseout", "this.className='" + pConfiguration.Styles.TableCell + "';");
			}
		}

		/// <summary>
		/// Adds a collaboration user cell with the provided <paramref name="pHeaderText"/>.
		/// </summary>
		/// <param name="pHeaderText"></param>
		/// <param name="pTable"></param>
		private static void AddCollaborationUserHeaderCell(string pHeaderText, ref Table pTable)
		{
			TableRow row = new TableRow();	
			TableCell cell = new TableCell();
			// Spans three columns to match the three cells of each user row: spacer, presence icon
			// and name.
			cell.ColumnSpan = 3;
			// The heading is HTML-encoded because it is placed in the cell's raw Text.
			cell.Text = HttpUtility.HtmlEncode(pHeaderText);
			row.CssClass = "ms-vh2";
			row.Cells.Add(cell);
			pTable.Rows.Add(row);
		}

		/// <summary>
		/// Adds the details of a user to a collaboration user row.
		/// </summary>
		/// <param name="pUserName"></param>
		/// <param name="pUserStatus"></param>
		/// <param name="pTable"></param>
		/// <param name="pImageFilePath"></param>
		/// <param name="pASPFilePath"></param>
		private static void AddCollaborationUserDetails(string pUserName, string pUserStatus, ref Table pTable, string pImageFilePath, string pASPFilePath)
		{										
			TableRow row = new TableRow();
			TableCell cell = new TableCell();
			row.CssClass = "ms-vb";
			cell.Width = Unit.Parse("10px");
			row.Cells.Add(cell);

			// The directory lookup supplies the display name and mail. When it returns null, or a
			// field is null, pUserName is used instead.
			ADHelper.ADUserData user = ADHelper.GetUserInformation(pUserName);

			cell = new TableCell();
			Image image = new Image();
			image.BorderWidth = Unit.Parse("0");
			image.Height = Unit.Parse("12");
			image.Width = Unit.Parse("12");
			image.ImageUrl = pImageFilePath + "imnhdr.gif";
			// A new GUID gives each presence icon a different control ID, even when the same user
			// is listed more than once.
			image.ID = System.Guid.NewGuid().ToString();
			image.AlternateText = user == null || user.mail == null ? pUserName : user.mail;
			// The mail address, or the user name when there is none, is escaped before it goes
			// into the quoted ShowManIfWeCan argument.
			image.Attributes.Add("onload", "ShowManIfWeCan(this, '" + EncodeScriptString(user == null || user.mail == null ? pUserName : user.mail) + "')");			
			image.Attributes.Add("ShowOfflinePawn", "0");
            cell.Controls.Add(new LiteralControl("<span>"));
			cell.Controls.Add(image);
            cell.Controls.Add(new LiteralControl("</span>"));
            cell.Width = Unit.Parse("20px");
			row.Cells.Add(cell);

			cell = new TableCell();
			// Shows the display name, with the status in parentheses when one is given, for
			// example "Jane (Completed)"; the combined text is HTML-encoded.
			cell.Text = HttpUtility.HtmlEncode((user == null || user.name == null ? pUserName : user.name) + (!pUserStatus.Equals(string.Empty) ? " (" + pUserStatus + ")" : ""));
			cell.HorizontalAlign = HorizontalAlign.Left;
			row.Cells.Add(cell);
			pTable.Rows.Add(row);
		}

		/// <summary>
		/// Escapes a value for use inside a single- or double-quoted JavaScript string literal.
		/// </summary>
		/// <param name="pValue"></param>
		/// <returns></returns>
		private static string EncodeScriptString(string pValue)
		{
			// A null value returns an empty string, so callers can build the script without a null
			// check.
			if (pValue == null)
			{
				return string.Empty;
			}
			// Backslashes are doubled first, so the backslashes added by the later replacements
			// are not doubled again; for example, a'b\c becomes a\'b\\c. Angle brackets become
			// \x3C and \x3E, so the escaped value contains no literal < or >.
			return pValue.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"")
				.Replace("\r", "\\r").Replace("\n", "\\n").Replace("<", "\\x3C").Replace(">", "\\x3E");
		}

		/// <summary>
		/// Generates a table to be used for the collaboration dynamicmail page.
		/// </summary>
		/// <param name="pActivityData"></param>
		/// <param name="pTable"></param>
		/// <param name="pImageFilePath"></param>
		public static string CreateCollaborationTable(SqlDataReader pActivityData, ref Table pTable, string pImageFilePath, string pASPFilePath)
		{
			// An empty result hides the table and returns a message. A non-empty result rebuilds
			// the table and returns an empty string, so the caller can tell the two apart by the
			// returned text.
			if (pActivityData.HasRows)
			{
				pTable.Rows.Clear();
				pTable.CellPadding = 3;
				string prevActivity = string.Empty;
				while (pActivityData.Read())
				{
					// Rows were cleared just above, so this is true only on the first record; that
					// record's column 4 is shown once under the "Process Originator:" heading.
					if (pTable.Rows.Count == 0)
					{
						AddCollaborationUserHeaderCell("Process Originator:", ref pTable);
						AddCollaborationUserDetails(pActivityData[4].ToString(), string.Empty, ref pTable, pImageFilePath, pASPFilePath);
					}
					// Records are grouped by column 0 without regard to case, but only while
					// records with the same value come one after another; if they are not next to
					// each other, the same activity heading appears again. A first record whose
					// column 0 is empty matches the starting value, so it gets no heading.
					if (!pActivityData[0].ToString().ToUpper().Equals(prevActivity))
					{
						prevActivity = pActivityData[0].ToString().ToUpper();
						// An empty 30px row spaces each activity heading apart from the section
						// above it.
						TableRow row = new TableRow();
						TableCell cell = new TableCell();
						cell.ColumnSpan = 3;
						cell.Height = Unit.Parse("30px");
						row.Cells.Add(cell);
						pTable.Rows.Add(row);
						AddCollaborationUserHeaderCell("Activity - " + pActivityData[0] + " (" + pActivityData[3] + "):", ref pTable);
					}
					// Every record adds one user row, built from column 1 (the user) and column 2
					// (the status), under the current heading.
					AddCollaborationUserDetails(pActivityData[1].ToString(), pActivityData[2].ToString(), ref pTable, pImageFilePath, pASPFilePath);
				}
				// The reader is read to its end here but not closed; closing it is left to the
				// caller.
				pTable.Visible = true;
				return string.Empty;
			}
			else
			{
				pTable.Visible = false;
				return "No Activities can be found for the current Process.";
			}

		}
	}
}
