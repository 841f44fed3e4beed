using System;
using System.Collections.Generic;
using SourceCode.Forms.Authoring;

namespace SourceCode.Forms.Utilities.TableLayout
{
    public class TableLayoutBase
    {

		/// <summary>
		/// Returns null for a column never written, which callers treat as empty.
		/// </summary>
		protected static CellInfo getValueAtPosition(Dictionary<int, CellInfo> rowArray, int colIndex)
		{
			// Note! table array is 0 based.
			if (!rowArray.ContainsKey(colIndex))
				return null;

			return rowArray[colIndex];
		}

		/// <summary>
		/// Find the next empty cell under the layout table view, considering spans in the position
		/// </summary>
		/// <param name="tableArray">two dimensional space used for calculating empty spaces in table</param>
		/// <param name="rowIndex">row we want to check</param>
		/// <param name="fromIndex">col index to start search from</param>
		/// <param name="maxColumns">Max column possible due to table layout size</param>
		/// <param name="cellSize">The cell span columns. (how many space to check ahead to make sure we have empty space)</param>
		/// <returns>the next available cell index</returns>
		protected static int findNextEmptyCellInRow(Dictionary<int, Dictionary<int, CellInfo>> tableArray,
			int rowIndex, int fromIndex, int maxColumns, int cellSize)
		{
			if(tableArray == null)
			{
				throw new ArgumentNullException("tableArray");
			}

			if (!tableArray.ContainsKey(rowIndex))
			{
				tableArray.Add(rowIndex, new Dictionary<int, CellInfo>());
				return fromIndex;
			}

			if (fromIndex >= maxColumns)
			{
				return fromIndex;
			}

			Dictionary<int, CellInfo> rowArray = tableArray[rowIndex];

			// get next empty cell starting from 
			int nextEmptyCellIndex = -1;
			for (int colIndex = fromIndex; colIndex < maxColumns; colIndex++)
			{
				bool isRangeEmpty = true;
				for (int i = 0; i < cellSize; i++)
				{
					CellInfo testCell = getValueAtPosition(rowArray, colIndex + i);

					isRangeEmpty = isRangeEmpty && isEmptyCell(testCell);
					if (!isRangeEmpty)
						break;
				}
				if (isRangeEmpty)
				{
					nextEmptyCellIndex = colIndex;
					break;
				}
			}

			//if index is not assign. indicate that we cannot find any next empty position in current row.
			if (nextEmptyCellIndex == -1)
			{
				nextEmptyCellIndex = maxColumns;
			}

			return nextEmptyCellIndex;
		}

		protected static bool isEmptyCell(CellInfo cellInfo)
		{
			// Only "id" and "ref" mark a position as taken; any other type counts as empty.
			if (cellInfo == null || (cellInfo.type != "id" && cellInfo.type != "ref"))
				return true;

			return false;
		}

		protected static CellInfo getTableArrayAtPosition(Dictionary<int, Dictionary<int, CellInfo>> tableArray, int rowIndex, int colIndex)
		{
			CellInfo cellValue = null;
			if (tableArray.ContainsKey(rowIndex) && tableArray[rowIndex].ContainsKey(colIndex))
				cellValue = tableArray[rowIndex][colIndex];

			return cellValue;
		}

		protected static void setTableArrayAtPosition(Dictionary<int, Dictionary<int, CellInfo>> tableArray, int rowIndex, int colIndex, CellInfo value)
		{
			if (!tableArray.ContainsKey(rowIndex))
			{
				tableArray.Add(rowIndex, new Dictionary<int, CellInfo>());
			}

			tableArray[rowIndex][colIndex] = value;
		}

		protected static bool isTableArrayAtPositionOccupied(Dictionary<int, Dictionary<int, CellInfo>> tableArray, int rowIndex, int colIndex)
		{
			CellInfo cellValue = getTableArrayAtPosition(tableArray, rowIndex, colIndex);

			return cellValue != null && (cellValue.type == "ref" || cellValue.type == "id");
		}

		/// <summary>
		/// Indexes rows 0..Count-1, so rows must be stored contiguously from zero or the lookup
		/// throws.
		/// </summary>
		protected static int getMaxColCountInTableArray(Dictionary<int, Dictionary<int, CellInfo>> tableArray)
		{
			int maxCol = 0;
			for (int rIndex = 0; rIndex < tableArray.Count; rIndex++)
			{
				foreach (KeyValuePair<int, CellInfo> colCell in tableArray[rIndex])
				{
					// check current max col
					if (maxCol < colCell.Value.colIndex)
					{
						maxCol = colCell.Value.colIndex;
					}
				}
			}

			return maxCol + 1;
		}

		/// <summary>
		/// Counts cells with "id" at columns 0 through colIndex inclusive; an inserted cell is
		/// placed after every origin cell in that range.
		/// </summary>
		protected static int getCellInsertLocationInRow(Dictionary<int, Dictionary<int, CellInfo>> tableArray, int rowIndex, int colIndex)
		{
			int insertLocation = 0;
			if (tableArray.ContainsKey(rowIndex))
			{
				for (int index = 0; index <= colIndex; index++)
				{
					// check if current col location hold id or ref
					CellInfo refCell = getTableArrayAtPosition(tableArray, rowIndex, index);
					if (refCell != null && refCell.type == "id")
					{
						insertLocation++;
					}
				}
			}
			return insertLocation;
		}

	}
}
