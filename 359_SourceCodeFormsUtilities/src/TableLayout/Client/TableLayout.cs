using System;
using System.Collections.Generic;
using SourceCode.Forms.Client;

namespace SourceCode.Forms.Utilities.TableLayout.Client
{
	/// <summary>
	/// Repairs grid layouts in client-model forms and views so every row and column position is
	/// covered by a cell or a span.
	/// </summary>
	public class TableLayout : TableLayoutBase
	{

		public static void FixDirtyGridLayouts(View view)
		{
			if (view == null)
			{
				return;
			}

			FixDirtyData(view.Canvas.Layout);

		}

		public static void FixDirtyGridLayouts(Form form)
		{
			if (form == null || form.Panels.Count == 0)
			{
				return;
			}
			foreach (Panel panel in form.Panels)
			{
				//get area and items
				foreach (Area area in panel.Areas)
				{
					foreach (var item in area.Items)
					{
						if (item.Canvas == null)
							continue;

						FixDirtyData(item.Canvas.Layout);
					}
				}
			}
		}

		/// <summary>
		/// Walks nested layouts recursively; a grid is repaired before its cells' child layouts are
		/// visited, so the loops below see the filled-in cells.
		/// </summary>
		public static void FixDirtyData(ILayout layout)
		{
			if (layout == null)
			{
				return;
			}

			//check which layout type we're at
			switch (layout.LayoutType)
			{
				case LayoutType.Flow:
					// Assumes the LayoutType matches the runtime type; a mismatch makes the cast
					// null and the next line throws.
					FlowLayout flowLayout = layout as FlowLayout;
					if (flowLayout.Items != null)
					{
						foreach (FlowItem flowItem in flowLayout.Items)
						{
							FixDirtyData(flowItem.Layout);
						}
					}
					break;
				case LayoutType.Grid:
					GridLayout grid = layout as GridLayout;
					//fix dirty data
					FixDirtyDataInLayout(grid);
					for (int rowIndex = 0; rowIndex < grid.Rows.Count; rowIndex++)
					{
						for (int colIndex = 0; colIndex < grid.Rows[rowIndex].Cells.Count; colIndex++)
						{
							GridCell cell = grid.Rows[rowIndex].Cells[colIndex];
							if (cell.Items != null)
							{
								foreach (var flow in cell.Items)
								{
                                    FixDirtyData(flow.Layout);
                                }
							}
						}
					}
					break;
				case LayoutType.Section:
					SectionLayout sectionLayout = layout as SectionLayout;
					foreach (Section section in sectionLayout.Sections)
					{
						if (section.Items != null)
						{
							foreach (FlowItem flowItem in section.Items)
							{
								FixDirtyData(flowItem.Layout);
							}
						}
					}
					break;
				default:
					break;
			}
		}

		/// <param name="tableArray">Two dimensional table array</param>
		/// <param name="gridLayout">Grid layout to be fixed</param>
		public static void FixDirtyDataInLayout(Dictionary<int, Dictionary<int, CellInfo>> tableArray, GridLayout gridLayout)
		{
			if (gridLayout == null || tableArray == null)
				return;

			// initialize table max size
			int currMax = getMaxColCountInTableArray(tableArray);

			int currentColumnCount = gridLayout.Columns.Count;
			int currentRowCount = gridLayout.Rows.Count;

			//add cell if not added
			int currNumberOfCol_ = currentColumnCount > currMax ? currentColumnCount : currMax;
			GridRow gridRow = null;
			// Rows come from the table array, which can hold more rows than the grid when row
			// spans extend past the last row; those rows are appended.
			for (int rowIndex = 0; rowIndex < tableArray.Count; rowIndex++)
			{
				//add column if not added
				for (int colIndex = 0; colIndex < currNumberOfCol_; colIndex++)
				{
					if (gridLayout.Rows.Count > rowIndex)
					{
						gridRow = gridLayout.Rows[rowIndex];
					}
					else
					{
						gridRow = new GridRow(gridLayout, Guid.NewGuid());
						gridLayout.Rows.Add(gridRow);
					}

					if (!isTableArrayAtPositionOccupied(tableArray, rowIndex, colIndex))
					{
						CellInfo cellInfo = new CellInfo("id", Guid.NewGuid(), rowIndex,
							colIndex, 1, 1);

						// update model. Position to insert
						int insertLoc = getCellInsertLocationInRow(tableArray, rowIndex, colIndex);
						// if position is past the last possible position, clamp it to the end of the row
						insertLoc = insertLoc > gridRow.Cells.Count ? gridRow.Cells.Count : insertLoc;

						GridCell gridCell = new GridCell(gridRow, Guid.NewGuid());
						gridRow.Cells.InsertAt(insertLoc, gridCell);	// add to cell
						// Recording the new cell keeps later insert positions in this row counting
						// it.
						tableArray[rowIndex][colIndex] = cellInfo;		// add to table array
					}
				}
			}

			// add column if current is lesser than needed mak ecolumn count
			if (currentColumnCount < currNumberOfCol_)
			{
				int nbrColToAdd = currNumberOfCol_ - currentColumnCount;
				for (int i = 0; i < nbrColToAdd; i++)
				{
					gridLayout.Columns.Add(new GridColumn(gridLayout, Guid.NewGuid()));
				}
			}
		}

		/// <summary>
		/// Only rewrites the grid when IsTableLayoutDirty reports a gap or a column-count mismatch.
		/// </summary>
		public static void FixDirtyDataInLayout(GridLayout gridLayout)
		{
			if (gridLayout == null)
				return;

			// create table array
			Dictionary<int, Dictionary<int, CellInfo>> tableArray = GenerateTableArray(gridLayout);

			//check if table is dirty
			if (!IsTableLayoutDirty(tableArray, gridLayout))
				return;

			//fix dirty grid layout (layout)
			FixDirtyDataInLayout(tableArray, gridLayout);
		}

		/// <summary>
		/// Maps each cell to row and column positions, placing it in the first free run wide enough
		/// for its column span. A spanning cell also marks every covered position as "ref", then
		/// its origin is overwritten with "id". Example: a 2x2 cell at row 0 column 0 marks (0,0)
		/// "id" and (0,1), (1,0), (1,1) "ref".
		/// </summary>
		public static Dictionary<int, Dictionary<int, CellInfo>> GenerateTableArray(GridLayout gridLayout)
		{
			Dictionary<int, Dictionary<int, CellInfo>> tableArray =
				new Dictionary<int, Dictionary<int, CellInfo>>();

			int currCellCount = 1;		// init cell count so it can be greater than any max col needed to calculate
			int currentRowIndex = 0;
			int currentColIndex = 0;
			int tableMaxCols = 1;
			//run thru all the automation row to create a table layout
			for (int rowIndex = 0; rowIndex < gridLayout.Rows.Count; rowIndex++)
			{
				currentColIndex = 0;	// reset col index at each new row
				// A row with no cells still gets its (empty) row, so later lookups by row index find it.
				if (!tableArray.ContainsKey(currentRowIndex))
					tableArray.Add(currentRowIndex, new Dictionary<int, CellInfo>());
				for (int colIndex = 0; colIndex < gridLayout.Rows[rowIndex].Cells.Count; colIndex++)
				{
					GridCell gridCell = gridLayout.Rows[rowIndex].Cells[colIndex];
					// Spans below one are treated as one so every cell occupies at least one
					// position.
					int rowSpan = Math.Max(gridCell.RowSpan, 1);
					int columnSpan = Math.Max(gridCell.ColumnSpan, 1);

					// update max column possible
					tableMaxCols = Math.Max(tableMaxCols, currentColIndex + columnSpan);

					// set current col id to the next available spot (considering span)
					currentColIndex = findNextEmptyCellInRow(tableArray, currentRowIndex, currentColIndex, currCellCount, columnSpan);

					// check if the cell has span (row span and col span)
					if (columnSpan > 1 || rowSpan > 1)
					{
						for (int rSpanIndex = 0; rSpanIndex < rowSpan; rSpanIndex++)
						{
							for (int cSpanIndex = 0; cSpanIndex < columnSpan; cSpanIndex++)
							{
								CellInfo cellInfoRef = new CellInfo((GridCell)null, "ref", gridCell.Guid,
									currentRowIndex + rSpanIndex, currentColIndex + cSpanIndex, rowSpan - rSpanIndex, (columnSpan - cSpanIndex));
								setTableArrayAtPosition(tableArray, currentRowIndex + rSpanIndex, currentColIndex + cSpanIndex, cellInfoRef);
							}
						}
					}

					CellInfo cellInfo = new CellInfo(gridCell, "id", gridCell.Guid, currentRowIndex,
							currentColIndex, rowSpan, columnSpan);
					setTableArrayAtPosition(tableArray, currentRowIndex, currentColIndex, cellInfo);

					// update currCellCount if it less than current column
					currCellCount = Math.Max(currCellCount, currentColIndex + columnSpan);

					currentColIndex += columnSpan;
				}
				currentRowIndex++;	// increment row

			}
			return tableArray;
		}

		/// <summary>
		/// Dirty when any position in the needed width is unoccupied, or the declared column count
		/// differs from the width the cells use.
		/// </summary>
		public static bool IsTableLayoutDirty(Dictionary<int, Dictionary<int, CellInfo>> tableArray, GridLayout gridLayout)
		{
			bool isTableLayoutDirty = false;

			int currentColumnCount = gridLayout.Columns.Count;
			int currentRowCount = gridLayout.Rows.Count;
			int tableArrayMaxSize = getMaxColCountInTableArray(tableArray);

			// if the col count is less than the col needed check if there are empty slots in the table, if true we want to fix the grid
			int needColCount = currentColumnCount > tableArrayMaxSize ? currentColumnCount : tableArrayMaxSize;
			for (int rowIndex = 0; rowIndex < tableArray.Count; rowIndex++)
			{
				for (int colIndex = 0; colIndex < needColCount; colIndex++)
				{
					// check if position is occupied
					if (!isTableArrayAtPositionOccupied(tableArray, rowIndex, colIndex))
						return true;
				}
			}

			if (currentColumnCount != tableArrayMaxSize)
				return true;

			return isTableLayoutDirty;
		}
	}
}
