using System.Collections.Generic;
using System.Linq;
using C1.Silverlight.RichTextBox.Documents;

namespace C1.Silverlight.RichTextBox
{
    /// <summary>
    /// The slots of a table: each row's cells placed left to right, a cell taking as many slots as
    /// it spans and the slots that cells of rows above still span being passed over. Content of
    /// the table that is not a row, or of a row that is not a cell, has no slot and is ignored.
    /// </summary>
    internal class CellGrid
    {
        private readonly List<C1TableCell[]> _slots = new List<C1TableCell[]>();
        private readonly List<C1TextElement> _ignoredElements = new List<C1TextElement>();
        private readonly List<C1TableCell> _colSpanCells = new List<C1TableCell>();

        public CellGrid(C1TextElement table)
        {
            var rows = new List<C1TableRow>();
            CollectRows(table, rows);

            var grid = new List<List<C1TableCell>>();
            for (int i = 0; i < rows.Count; i++)
            {
                while (grid.Count <= i)
                {
                    grid.Add(new List<C1TableCell>());
                }
                int column = 0;
                foreach (C1TextElement child in rows[i].Children)
                {
                    var cell = child as C1TableCell;
                    if (cell == null)
                    {
                        _ignoredElements.Add(child);
                        continue;
                    }
                    while (column < grid[i].Count && grid[i][column] != null)
                    {
                        column++;
                    }
                    if (cell.ColumnSpan > 1)
                    {
                        _colSpanCells.Add(cell);
                    }
                    // A row span reaching past the last row is cut at the last row.
                    for (int r = i; r < i + cell.RowSpan && r < rows.Count; r++)
                    {
                        while (grid.Count <= r)
                        {
                            grid.Add(new List<C1TableCell>());
                        }
                        for (int c = column; c < column + cell.ColumnSpan; c++)
                        {
                            while (grid[r].Count <= c)
                            {
                                grid[r].Add(null);
                            }
                            grid[r][c] = cell;
                        }
                    }
                    column += cell.ColumnSpan;
                }
            }

            ColumnCount = grid.Count == 0 ? 0 : grid.Max(r => r.Count);
            foreach (List<C1TableCell> row in grid)
            {
                var slots = new C1TableCell[ColumnCount];
                row.CopyTo(slots);
                _slots.Add(slots);
            }
        }

        private void CollectRows(C1TextElement element, List<C1TableRow> rows)
        {
            foreach (C1TextElement child in element.Children)
            {
                if (child is C1TableRow)
                {
                    rows.Add((C1TableRow)child);
                }
                else if (!(child is C1TableCell) && child.Children.Any(c => c is C1TableRow))
                {
                    // A group of rows: its rows are the table's.
                    CollectRows(child, rows);
                }
                else
                {
                    _ignoredElements.Add(child);
                }
            }
        }

        public int RowCount
        {
            get { return _slots.Count; }
        }

        public int ColumnCount { get; private set; }

        /// <summary>The cell in a slot; null for an empty slot or one outside the grid.</summary>
        public C1TableCell this[int row, int column]
        {
            get
            {
                if (row < 0 || row >= RowCount || column < 0 || column >= ColumnCount)
                {
                    return null;
                }
                return _slots[row][column];
            }
        }

        public IEnumerable<C1TextElement> IgnoredElements
        {
            get { return _ignoredElements; }
        }

        public IEnumerable<C1TableCell> ColSpanCells
        {
            get { return _colSpanCells; }
        }

        /// <summary>
        /// The collapsed border between two neighbouring slots: the thicker of the two cells' facing
        /// sides, the first cell winning a tie. Null where neither slot has a cell, or both hold the
        /// same cell.
        /// </summary>
        public BorderSide GetBorder(int row1, int column1, int row2, int column2)
        {
            C1TableCell first = this[row1, column1];
            C1TableCell second = this[row2, column2];
            if (first == second)
            {
                return null;
            }

            double firstThickness = first == null ? -1 : Side(first, row2 - row1, column2 - column1);
            double secondThickness = second == null ? -1 : Side(second, row1 - row2, column1 - column2);
            return firstThickness >= secondThickness
                ? new BorderSide(first, firstThickness)
                : new BorderSide(second, secondThickness);
        }

        private static double Side(C1TableCell cell, int down, int right)
        {
            var thickness = cell.BorderThickness;
            if (down > 0) return thickness.Bottom;
            if (down < 0) return thickness.Top;
            if (right > 0) return thickness.Right;
            return thickness.Left;
        }
    }
}
