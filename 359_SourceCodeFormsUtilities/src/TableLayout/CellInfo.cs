using System;
using SourceCode.Forms.Client;

namespace SourceCode.Forms.Utilities.TableLayout
{
	/// <summary>
	/// One position of a table layout's grid: "id" where a cell starts, "ref" where a spanning cell covers it.
	/// </summary>
	public class CellInfo
	{
		public GridCell gridCell;
		public string type;
		public Guid id;
		public int rowIndex;
		public int colIndex;
		public int rowSpan;
		public int colSpan;

		public CellInfo(string type, Guid id, int rowIndex, int colIndex, int rowSpan, int colSpan)
			: this(null, type, id, rowIndex, colIndex, rowSpan, colSpan)
		{
		}

		public CellInfo(GridCell cell, string type, Guid id, int rowIndex, int colIndex, int rowSpan, int colSpan)
		{
			this.gridCell = cell;
			this.type = type;
			this.id = id;
			this.rowIndex = rowIndex;
			this.colIndex = colIndex;
			this.rowSpan = rowSpan;
			this.colSpan = colSpan;
		}
	}
}
