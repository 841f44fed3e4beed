/*
 * Lays out and draws a table element by turning its cells into a grid, sizing the columns and rows
 * from the cell views' measured widths and heights, and handing each cell view its position and
 * size. A change to available size, columns, text or a child's size leads to Flow. Flow rebuilds
 * the grid, writes border, background and margin values onto the views, computes column widths in
 * three passes, and then stacks the rows into lines. Arrange then gives each cell view a container
 * size covering the columns and rows it spans. The fields _cellGrid, _columns, _rows and _lines
 * are replaced on each Flow and read by Arrange, Draw, DrawBorders and GetPositionFromPoint. Hit
 * testing maps a point to a grid slot and passes it on to the cell view found there.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using C1.Silverlight.RichTextBox.Documents;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Linq;

namespace C1.Silverlight.RichTextBox
{
    /// <summary>
    /// A view whose Lines hold one Line per grid row that starts at least one cell, and whose
    /// fragments are the cell views themselves.
    /// </summary>
    internal class TableView : TextElementView
    {
        /// <summary>
        /// True only while Flow runs, so that size changes the flow itself causes in cell views do
        /// not start a nested Flow through ChildSizeChanged.
        /// </summary>
        private bool _flowingChildren;
        /// <summary>
        /// Rebuilt on each Flow. A row in which every cell continues from the row above produces no
        /// Line, so this can hold fewer entries than _rows.
        /// </summary>
        private List<Line> _lines;
        /// <summary>
        /// One entry per column index of the grid, or per declared column if there are more of
        /// those, filled by FullRecalc, CalcEffectiveWidth and DistributeColumns.
        /// </summary>
        private List<Column> _columns;
        /// <summary>
        /// One entry per grid row, including rows without a Line, with Top as the running sum of
        /// the heights above.
        /// </summary>
        private List<Row> _rows;
        /// <summary>
        /// Maps each (row, column) slot to the cell covering it, so a spanning cell fills several
        /// slots. Loops compare neighbouring slots with == to tell where a span ends.
        /// </summary>
        private CellGrid _cellGrid;

        public TableView(ViewManager documentView, C1TextElement element)
            : base(documentView, element)
        {
            C1Table table = element as C1Table;
            if (table != null)
            {
                // ColumnsChanged exists only on a table, so that handler is attached only when the
                // element is a C1Table. Both handlers simply call Flow.
                ViewManager.AttachEvent(table, () => table.ColumnsChanged += ColumnsChanged, () => table.ColumnsChanged -= ColumnsChanged);
            }

            ViewManager.AttachEvent(element, () => element.TextChanged += TextChanged, () => element.TextChanged -= TextChanged);

            // A new available width needs a full reflow, because column widths depend on it. A new
            // container size only changes how the already measured cells are placed.
            AvailableSizeChanged += s => Flow();
            ContainerSizeChanged += s => Arrange();
        }

        public override List<Line> Lines
        {
            get
            {
                return _lines;
            }
        }

        public IEnumerable<Column> Columns
        {
            get
            {
                return _columns;
            }
        }

        public IEnumerable<Row> Rows
        {
            get
            {
                return _rows;
            }
        }

        public CellGrid CellGrid
        {
            get { return _cellGrid; }
        }

        private void Flow()
        {
            // A zero width means no width has been given yet. Returning here keeps the lists from
            // the previous Flow, which are still null before the first successful call.
            if (AvailableSize.Width == 0)
            {
                return;
            }

            // Set before any cell view is touched, because setting margins and available sizes
            // below can report child size changes back to this view.
            _flowingChildren = true;

            // Everything after this line reads the new grid, so it must be built first.
            _cellGrid = new CellGrid(Element);

            // Views of elements that the grid leaves out are cleaned so that stale layout for them
            // is not kept.
            foreach (C1TextElement ignoredElement in _cellGrid.IgnoredElements)
            {
                ViewManager.CleanViews(ignoredElement.EnumerateSubtree());
            }

            // Borders, backgrounds and margins are written onto the views before FlowRows, so the
            // margins are already in place when cells are given their available sizes.
            UpdateBorder();
            UpdateCellBrushes();
            UpdateCellsMargin();
            _lines = FlowRows();

            // Cleared before the redraw, so later child size changes trigger a Flow again.
            _flowingChildren = false;

            ViewManager.IncrementLayoutGeneration();
            ViewManager.Redraw();

            // DesiredSize is taken from the new lines before Arrange runs, because Arrange copies
            // it into FinalSize.
            DesiredSize = LinesSize(Lines);

            Arrange();
            ViewManager.IncrementLayoutGeneration();
            ViewManager.Redraw();
        }

        /// <summary>
        /// Writes each cell view's margin from its neighbours in the grid. The margin starts from
        /// the view's margin override, or zero, and only sides that face a different cell, or no
        /// cell, are overwritten.
        /// </summary>
        private void UpdateCellsMargin()
        {
            bool isBorderCollapse = Element.GetValue<bool>(C1Table.BorderCollapseProperty);
            Size borderSpacing = Element.GetValue<Size>(C1Table.BorderSpacingProperty);

            for (int rowIndex = 0; rowIndex < _cellGrid.RowCount; rowIndex++)
            {
                for (int colIndex = 0; colIndex < _cellGrid.ColumnCount; colIndex++)
                {
                    // A spanning cell is met at every slot it covers. At each slot, only the sides
                    // where the neighbour is another cell are written.
                    C1TableCell cell = _cellGrid[rowIndex, colIndex];
                    if (cell != null)
                    {
                        TextElementView view = ViewManager.GetView(cell);
                        if (view != null)
                        {
                            // Neighbour slots can lie outside the grid (index -1 or one past the
                            // end). A null neighbour is handled like any other different cell in
                            // collapsed mode, and gets the full spacing in separated mode.
                            C1TableCell cellAbove = _cellGrid[rowIndex - 1, colIndex];
                            C1TableCell cellBelow = _cellGrid[rowIndex + 1, colIndex];
                            C1TableCell cellLeft = _cellGrid[rowIndex, colIndex - 1];
                            C1TableCell cellRight = _cellGrid[rowIndex, colIndex + 1];

                            Thickness cellMargin = view.StyleOverride.ContainsKey(C1TextElement.MarginProperty) ? (Thickness)view.StyleOverride[C1TextElement.MarginProperty] : new Thickness();
                            // Collapsed mode: the margin is half the shared border minus the
                            // cell's own border on that side, so the cell's content sits inside
                            // the line DrawBorders draws. For example, a shared border of 4 and a
                            // left border of 1 give a left margin of 2 - 1 = 1. The result can be
                            // negative.
                            if (isBorderCollapse == true)
                            {
                                Thickness thickness = cell.BorderThickness;
                                if (cellLeft != cell)
                                {
                                    cellMargin.Left = _cellGrid.GetBorder(rowIndex, colIndex, rowIndex, colIndex - 1).Thickness / 2 - thickness.Left;
                                }
                                if (cellRight != cell)
                                {
                                    cellMargin.Right = _cellGrid.GetBorder(rowIndex, colIndex, rowIndex, colIndex + 1).Thickness / 2 - thickness.Right;
                                }
                                if (cellAbove != cell)
                                {
                                    cellMargin.Top = _cellGrid.GetBorder(rowIndex, colIndex, rowIndex - 1, colIndex).Thickness / 2 - thickness.Top;
                                }
                                if (cellBelow != cell)
                                {
                                    cellMargin.Bottom = _cellGrid.GetBorder(rowIndex, colIndex, rowIndex + 1, colIndex).Thickness / 2 - thickness.Bottom;
                                }
                            }
                            else
                            {
                                // Separated mode: a side on the grid edge gets the whole spacing,
                                // and a side next to another cell gets half. With a spacing width
                                // of 6, an edge cell gets 6 on the outer side and 3 inside, so two
                                // neighbours are 3 + 3 = 6 apart.
                                if (cellAbove != cell)
                                {
                                    cellMargin.Top = borderSpacing.Height * (cellAbove == null ? 1 : 0.5);
                                }
                                if (cellBelow != cell)
                                {
                                    cellMargin.Bottom = borderSpacing.Height * (cellBelow == null ? 1 : 0.5);
                                }
                                if (cellLeft != cell)
                                {
                                    cellMargin.Left = borderSpacing.Width * (cellLeft == null ? 1 : 0.5);
                                }
                                if (cellRight != cell)
                                {
                                    cellMargin.Right = borderSpacing.Width * (cellRight == null ? 1 : 0.5);
                                }
                            }

                            view.SetValue(C1TextElement.MarginProperty, cellMargin);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Column widths are computed in a fixed order: per-column min and max from single-column
        /// cells, then spreading of spanning cells, then fitting to the available width. Row layout
        /// reads the CalcWidth values that this order produces.
        /// </summary>
        private List<Line> FlowRows()
        {
            _columns = FullRecalc(ViewManager, Element, _cellGrid);
            CalcEffectiveWidth(ViewManager, Element, _columns, _cellGrid);
            DistributeColumns(_columns, AvailableSize);

            _rows = new List<Row>();

            List<Line> resultLines = new List<Line>();

            float top = 0;
            for (int i = 0; i < _cellGrid.RowCount; i++)
            {
                Line line = new Line(this) { RelativeTop = top };

                float rowHeight = 0;
                // Each cell adds its height divided by its RowSpan. The row takes the largest
                // value, rounded up to a whole number; for example, a cell 90 high spanning 3 rows
                // asks for 30 in each of them.
                Action<float> onCellHeight = height => rowHeight = (float)Math.Ceiling(Math.Max(rowHeight, height));

                float left = 0;
                for (int j = 0; j < _cellGrid.ColumnCount; )
                {
                    C1TableCell cell = _cellGrid[i, j];

                    // The first empty slot ends the row, so any cells to the right of a gap are
                    // not laid out in this row.
                    if (cell == null)
                    {
                        break;
                    }

                    TextElementView cellView = ViewManager.GetView(cell);
                    // A cell continuing from the row above is not placed again. Its column width
                    // is added to `left`, so the next cell that starts in this row is shifted past
                    // it, and its share of height still counts toward this row.
                    if (cell == _cellGrid[i - 1, j])
                    {
                        onCellHeight(cellView.DesiredSize.Height / cell.RowSpan);
                        left += _columns[j].CalcWidth;
                        j++;
                        continue;
                    }

                    Thickness cellMargin = cellView.StyleOverride.ContainsKey(C1TextElement.MarginProperty) ? (Thickness)cellView.StyleOverride[C1TextElement.MarginProperty] : new Thickness();
                    // The offset of columns covered by cells from above is added to the left
                    // margin. For example, a 50-wide spanned column followed by an 80-wide cell
                    // gives that cell a margin of +50 and an available width of 130, so the
                    // fragments tile the row.
                    cellMargin.Left += left;
                    cellView.SetValue(C1TextElement.MarginProperty, cellMargin);

                    // Adds the widths of all columns this cell spans, stopping at the first slot
                    // that holds a different cell.
                    for (; _cellGrid[i, j] == cell; j++)
                    {
                        left += _columns[j].CalcWidth;
                    }

                    // Setting the width here measures the cell at its final column width, so the
                    // DesiredSize read next reflects that width.
                    cellView.AvailableSize = new Sizef(left, float.PositiveInfinity);

                    var cellHeight = cellView.DesiredSize.Height / cell.RowSpan;
                    onCellHeight(cellHeight);
                    line.Add(new LineFragment(cellView, left, cellHeight));

                    // Resets the offset so the next cell starts counting from its own position.
                    left = 0;
                }

                if (line.Fragments.Count > 0)
                {
                    // Lines are chained through Previous in the order they are added, skipping
                    // rows that produced no Line.
                    line.Previous = resultLines.LastOrDefault();

                    resultLines.Add(line);
                }

                _rows.Add(new Row
                    {
                        CalcHeight = rowHeight,
                        Top = top,
                    });

                top += rowHeight;
            }

            return resultLines;
        }

        /// <summary>
        /// CSS2 Recommendations
        /// http://www.w3.org/TR/REC-CSS2/tables.html#width-layout
        /// </summary>
        private static void DistributeColumns(List<Column> layouts, Sizef availableSize)
        {
            // With infinite available width, the table width becomes the sum of the columns'
            // MaxWidth values, rounded up.
            float tableWidth = availableSize.Width;
            if (float.IsPositiveInfinity(tableWidth))
            {
                tableWidth = (float)Math.Ceiling(layouts.Sum(l => l.MaxWidth));
                layouts.ForEach(l => l.Width = C1TableLength.Auto);
            }
            int tableColumnCount = layouts.Count;
            float availableWidth = tableWidth;
            bool maybehasPercentElement = false;
            int countOfAutoElement = 0;
            int pixelElementCount = 0;
            float autoEffMaxWidthSum = 0;
            float pixelEffMaxWidthSum = 0;
            float percentSum = 0;
            float autoEffMinWidthSum = 0;
            int emptyColumnCount = 0;
            // Every column starts at its effective minimum, and availableWidth becomes the table
            // width minus all minimums. Auto columns that hold only empty cells are counted apart
            // and left out of the auto sums.
            for (int i = 0; i < tableColumnCount; i++)
            {
                float effMinWidthI = layouts[i].EffMinWidth;
                layouts[i].CalcWidth = effMinWidthI;
                availableWidth -= effMinWidthI;

                switch (layouts[i].EffWidth.UnitType)
                {
                    case C1TableUnitType.Percent:
                        maybehasPercentElement = true;
                        percentSum += (float)layouts[i].EffWidth.Value;
                        break;
                    case C1TableUnitType.Pixel:
                        pixelElementCount++;
                        pixelEffMaxWidthSum += layouts[i].EffMaxWidth;
                        break;
                    case C1TableUnitType.Auto:
                        if (layouts[i].EmptyCellsOnly)
                        {
                            emptyColumnCount++;
                        }
                        else
                        {
                            countOfAutoElement++;
                            autoEffMaxWidthSum += layouts[i].EffMaxWidth;
                            autoEffMinWidthSum += effMinWidthI;
                        }
                        break;
                }
            }
            if (availableWidth > 0)
            {
                // Apply percentages if resulting percentages are sane.
                if (maybehasPercentElement)
                {
                    for (int i = 0; i < tableColumnCount; i++)
                    {
                        C1TableLength effWidthI = layouts[i].EffWidth;
                        if (effWidthI.IsPercent)
                        {
                            // A percent column gets the larger of its minimum and its share of the
                            // table width, and the difference is charged to availableWidth. For
                            // example, 25% of 400 with a minimum of 30 gives 100, which lowers
                            // availableWidth by 70.
                            var width = (float)Math.Max(layouts[i].EffMinWidth, tableWidth * effWidthI.Value / 100);
                            availableWidth += layouts[i].CalcWidth - width;
                            layouts[i].CalcWidth = width;
                        }
                    }

                    // Reduce percentages if over 100%.
                    if (percentSum > 100)
                    {
                        // The pixel excess over 100% is removed from percent columns starting at
                        // the last one, never below a column's minimum. For example, 60% and 60%
                        // of 400 gives 240 each; the excess of 80 takes the last column to 160.
                        float overPercent = tableWidth * (percentSum - 100) / 100;
                        for (int i = tableColumnCount - 1; i >= 0; i--)
                        {
                            if (layouts[i].EffWidth.IsPercent)
                            {
                                var width = layouts[i].CalcWidth;
                                var amount = Math.Min(width, overPercent);
                                overPercent -= amount;
                                var newWidth = Math.Max(layouts[i].EffMinWidth, width - amount);
                                availableWidth += width - newWidth;
                                layouts[i].CalcWidth = newWidth;
                            }
                        }
                    }
                }
            }

            if (availableWidth > 0)
            {
                for (int i = 0; i < tableColumnCount; i++)
                {
                    C1TableLength effWidthI = layouts[i].EffWidth;
                    // Absolute columns are raised to their declared value when that is larger than
                    // the width they already have.
                    if (effWidthI.IsAbsolute && effWidthI.Value > layouts[i].CalcWidth)
                    {
                        availableWidth += layouts[i].CalcWidth - (float)effWidthI.Value;
                        layouts[i].CalcWidth = (float)effWidthI.Value;
                    }
                }
            }


            if (availableWidth > 0 && countOfAutoElement > 0)
            {
                // The auto columns' minimums are added back so the auto space is shared again from
                // the start. Each auto column gets the larger of its current width and the
                // remaining width times its share of the remaining max sum.
                availableWidth += autoEffMinWidthSum;
                for (int i = 0; i < tableColumnCount; i++)
                {
                    C1TableLength effWidthI = layouts[i].EffWidth;
                    if (effWidthI.IsAuto && autoEffMaxWidthSum > 0 && !layouts[i].EmptyCellsOnly)
                    {
                        // Example: 100 left over plus minimums of 20 and 20 gives 140. With maxes
                        // of 60 and 20, the first column gets 140*60/80 = 105 and the second gets
                        // the remaining 35*20/20 = 35.
                        float width = Math.Max(layouts[i].CalcWidth, availableWidth * layouts[i].EffMaxWidth / autoEffMaxWidthSum);
                        availableWidth -= width;
                        autoEffMaxWidthSum -= layouts[i].EffMaxWidth;
                        layouts[i].CalcWidth = width;
                    }
                }
            }
            if (availableWidth > 0 && pixelElementCount > 0)
            {
                for (int i = 0; i < tableColumnCount; i++)
                {
                    C1TableLength effWidthI = layouts[i].EffWidth;
                    if (effWidthI.IsAbsolute)
                    {
                        // Leftover width is added to absolute columns in proportion to
                        // EffMaxWidth. Both the remainder and the divisor shrink as the loop goes
                        // on, so the last column takes what is left.
                        float width = availableWidth * layouts[i].EffMaxWidth / pixelEffMaxWidthSum;
                        availableWidth -= width;
                        pixelEffMaxWidthSum -= layouts[i].EffMaxWidth;
                        layouts[i].CalcWidth += width;
                    }
                }
            }
            if (availableWidth > 0 && percentSum < 100)
            {
                for (int i = 0; i < tableColumnCount; i++)
                {
                    C1TableLength effWidthI = layouts[i].EffWidth;
                    if (effWidthI.IsPercent)
                    {
                        // When the declared percentages sum to under 100, the leftover width is
                        // shared among percent columns in proportion to their percent. The loop
                        // stops once the width or the percent is used up.
                        float width = (float)(availableWidth * effWidthI.Value / percentSum);
                        availableWidth -= width;
                        percentSum -= (float)effWidthI.Value;
                        layouts[i].CalcWidth += width;
                        if (availableWidth <= 0 || percentSum <= 0)
                        {
                            break;
                        }
                    }
                }
            }
            if (availableWidth > 0 && tableColumnCount > emptyColumnCount)
            {
                var count = tableColumnCount - emptyColumnCount;
                // Any remainder is split evenly from the last column to the first, skipping auto
                // columns that hold only empty cells. For example, 30 over 3 columns gives 10
                // each, because count falls along with availableWidth.
                for (int i = tableColumnCount; i-- > 0; )
                {
                    if (!layouts[i].EffWidth.IsAuto || !layouts[i].EmptyCellsOnly)
                    {
                        float width = availableWidth / count;
                        availableWidth -= width;
                        count--;
                        layouts[i].CalcWidth += width;
                    }
                }
            }
            // A negative availableWidth means the columns exceed the table width. Auto columns are
            // shrunk first, then absolute, then percent, each in proportion to its slack above
            // EffMinWidth and starting at the last column.
            if (availableWidth < 0)
            {
                if (availableWidth < 0)
                {
                    // Backtrack through auto elements, subtracting width starting at the end.
                    // If this backtracking loop reduces the width of a column to its minimum, subtraction continues with the next
                    // auto element until there are no auto elements left.
                    float autoSum = 0;
                    for (int i = tableColumnCount - 1; i >= 0; i--)
                    {
                        C1TableLength effWidthI = layouts[i].EffWidth;
                        if (effWidthI.IsAuto)
                        {
                            autoSum += layouts[i].CalcWidth - layouts[i].EffMinWidth;
                        }
                    }
                    for (int i = tableColumnCount - 1; i >= 0 && autoSum > 0; i--)
                    {
                        C1TableLength effWidthI = layouts[i].EffWidth;
                        if (effWidthI.IsAuto)
                        {
                            float iw = layouts[i].CalcWidth - layouts[i].EffMinWidth;
                            // Example: a deficit of -30 with auto slacks of 40 and 20 (sum 60).
                            // The last column gets -30*20/60 = -10, which leaves -20 against a
                            // slack sum of 40. The next column gets -20*40/40 = -20, which reaches
                            // 0 and stops the loop.
                            float width = availableWidth * iw / autoSum;
                            layouts[i].CalcWidth += width;
                            availableWidth -= width;
                            autoSum -= iw;
                            if (availableWidth >= 0)
                            {
                                break;
                            }
                        }
                    }
                }

                if (availableWidth < 0)
                {
                    // Backtrack through absolute elements.
                    float pixelSum = 0;
                    for (int i = tableColumnCount - 1; i >= 0; i--)
                    {
                        C1TableLength effWidthI = layouts[i].EffWidth;
                        if (effWidthI.IsAbsolute)
                        {
                            pixelSum += layouts[i].CalcWidth - layouts[i].EffMinWidth;
                        }
                    }
                    for (int i = tableColumnCount - 1; i >= 0 && pixelSum > 0; i--)
                    {
                        C1TableLength effWidthI = layouts[i].EffWidth;
                        if (effWidthI.IsAbsolute)
                        {
                            float iw = layouts[i].CalcWidth - layouts[i].EffMinWidth;
                            float width = availableWidth * iw / pixelSum;
                            layouts[i].CalcWidth += width;
                            availableWidth -= width;
                            pixelSum -= iw;
                            if (availableWidth >= 0)
                            {
                                break;
                            }
                        }
                    }
                }

                if (availableWidth < 0)
                {
                    // Backtrack through percent elements if available width is insufficient bellow minimum preferred.
                    float percentSumMin = 0;
                    for (int i = tableColumnCount - 1; i >= 0; i--)
                    {
                        C1TableLength effWidthI = layouts[i].EffWidth;
                        if (effWidthI.IsPercent)
                        {
                            percentSumMin += layouts[i].CalcWidth - layouts[i].EffMinWidth;
                        }
                    }
                    for (int i = tableColumnCount - 1; i >= 0 && percentSumMin > 0; i--)
                    {
                        C1TableLength effWidthI = layouts[i].EffWidth;
                        if (effWidthI.IsPercent)
                        {
                            float iw = layouts[i].CalcWidth - layouts[i].EffMinWidth;
                            float width = availableWidth * iw / percentSumMin;
                            layouts[i].CalcWidth += width;
                            availableWidth -= width;
                            percentSumMin -= iw;
                            if (availableWidth >= 0)
                            {
                                break;
                            }
                        }
                    }
                }
            }

            // Left offsets are running sums of the final widths. GetPositionFromPoint and hit
            // testing depend on them.
            float left = 0;
            foreach (Column layout in layouts)
            {
                layout.Left = left;
                left += layout.CalcWidth;
            }
        }

        private static List<Column> FullRecalc(ViewManager viewManager, C1TextElement el, CellGrid cellGrid)
        {
            // A non-table element has no declared columns, so every column is Auto.
            Collection<C1TableColumn> elementColumns =
                el is C1Table ? (el as C1Table).Columns : new Collection<C1TableColumn>();

            List<Column> layouts = new List<Column>();
            // There is one layout per declared column or per grid column, whichever is more.
            // Columns with no declaration are Auto.
            int layoutCount = Math.Max(elementColumns.Count(), cellGrid.ColumnCount);
            for (int i = 0; i < layoutCount; i++)
            {
                layouts.Add(new Column
                {
                    Width = elementColumns.Count > i ? elementColumns[i].Width : C1TableLength.Auto,
                });
            }

            for (int i = 0; i < layoutCount; i++)
            {
                RecalcColumn(viewManager, cellGrid, i, layouts[i]);
            }

            return layouts;
        }

        private static void RecalcColumn(ViewManager viewManager, CellGrid cellGrid, int colIndex, Column layout)
        {
            for (int i = 0; i < cellGrid.RowCount; i++)
            {
                C1TableCell cell = cellGrid[i, colIndex];

                // A cell counts as having content if it has children, a nonzero border or nonzero
                // padding. Any such cell in the column clears EmptyCellsOnly.
                bool hasContent = cell != null
                    && (cell.Children.Count > 0
                        || cell.BorderThickness != new Thickness()
                        || cell.Padding != new Thickness());
                if (hasContent)
                {
                    layout.EmptyCellsOnly = false;
                }

                // A slot holding the same cell as the slot to its left continues a column span and
                // adds no width. The content check above has already been applied to it.
                if (colIndex > 0 && cellGrid[i, colIndex - 1] == cell)
                {
                    continue;
                }

                if (cell != null && cell.ColumnSpan == 1)
                {
                    var cellView = viewManager.GetView(cell);
                    // An unmeasured cell is given unlimited space before its minimum and preferred
                    // widths are read.
                    if (cellView.AvailableSize.Width == 0)
                    {
                        cellView.AvailableSize = new Sizef(float.PositiveInfinity, float.PositiveInfinity);
                    }

                    layout.MinWidth = Math.Max(layout.MinWidth,
                        Math.Max(cellView.MinimumWidth, hasContent ? 1 : 0)); //Fix case Empty Cell Column has MinWidth == 0
                    // MaxWidth is at least 1 for any single-column cell, even one with no content.
                    layout.MaxWidth = Math.Max(layout.MaxWidth, Math.Max(cellView.PreferredWidth, 1));
                }
                else if (cell != null)
                {
                    if (colIndex == 0 || cellGrid[i, colIndex - 1] != cell)
                    {
                        // A cell spanning several columns adds only a token width to its first
                        // column here. Its real widths are spread over its columns by
                        // CalcEffectiveWidth.
                        layout.MinWidth = Math.Max(layout.MinWidth, hasContent ? 1 : 0);
                        layout.MaxWidth = Math.Max(layout.MaxWidth, 1);
                    }
                }
            }

            // This keeps MaxWidth >= MinWidth, which the proportional sharing in DistributeColumns
            // relies on.
            layout.MaxWidth = Math.Max(layout.MaxWidth, layout.MinWidth);
        }

        private static void CalcEffectiveWidth(ViewManager viewManager, C1TextElement el, List<Column> layouts, CellGrid cellGrid)
        {
            float minPercentage = 0;
            // In collapsed mode the horizontal spacing is 0, so spans add no spacing.
            float borderSpacingH = (float)(el.GetValue<bool>(C1Table.BorderCollapseProperty) ? 0 : el.GetValue<Size>(C1Table.BorderSpacingProperty).Width);

            foreach (Column layout in layouts)
            {
                // The Eff fields start as copies of the plain values. Only spanning cells change
                // them afterwards.
                layout.EffWidth = layout.Width;
                layout.EffMinWidth = layout.MinWidth;
                layout.EffMaxWidth = layout.MaxWidth;
            }

            foreach (C1TableCell cell in cellGrid.ColSpanCells)
            {
                TextElementView cellView = viewManager.GetView(cell);
                int colSpan = cell.ColumnSpan;
                IList<C1TextElement> siblings = cell.Parent.Children;
                // The first column of the cell is the sum of ColumnSpan over the cells before it
                // among its parent's children.
                int firstColumn = siblings.TakeWhile(e => e != cell).OfType<C1TableCell>().Sum(c => c.ColumnSpan);
                C1TableLength effWidth = layouts[firstColumn].Width;
                int column = firstColumn;

                // Each spanned column takes away one spacing. With a minimum of 100, spacing of 4
                // and a span of 3, this gives 104 - 12 = 92, so the cell's needs exclude the
                // spacing inside it.
                float borderMinWd = cellView.MinimumWidth + borderSpacingH;
                float borderPrefWd = cellView.PreferredWidth + borderSpacingH;
                float spanMaxWd = 0;
                float spanMinWdLimit = 0;
                float spanMaxWdLimit = 0;
                bool spanHasPercent = true;
                bool spanHasAuto = false;
                bool noEmptyCellsInSpan = true;

                // This walks the spanned columns, stopping at the last layout. It sums their
                // percents and their Eff minimum and maximum widths, and notes whether any is Auto
                // and whether any holds content.
                while (column < layouts.Count && colSpan > 0)
                {
                    switch (layouts[column].Width.UnitType)
                    {
                        case C1TableUnitType.Percent:
                            spanMaxWd += (float)layouts[column].Width.Value;
                            break;
                        case C1TableUnitType.Auto:
                            spanHasAuto = true;
                            break;
                    }
                    if (!layouts[column].EmptyCellsOnly)
                    {
                        noEmptyCellsInSpan = false;
                    }

                    colSpan--;
                    spanMinWdLimit += layouts[column].EffMinWidth;
                    spanMaxWdLimit += layouts[column].EffMaxWidth;
                    column++;

                    borderMinWd -= borderSpacingH;
                    borderPrefWd -= borderSpacingH;
                }

                if (effWidth.IsPercent)
                {
                    if (spanMaxWd > effWidth.Value || spanHasPercent)
                    {
                        effWidth = C1TableLength.Auto; // Cell should be ignored
                    }
                    else
                    {
                     var spanWidth = Math.Max(spanMaxWdLimit, borderPrefWd);
                     minPercentage = Math.Max(minPercentage, spanWidth * 100 / (float)effWidth.Value);
                     // The percent left over after the spanned percent columns is shared among the
                     // other spanned columns in proportion to EffMaxWidth, truncated to a whole
                     // percent. A share of 0 makes the column Auto.
                     double sizeRemainder = effWidth.Value - spanMaxWd;
                     float spanMax = 0;
                        for (int i = firstColumn; i < column; i++)
                        {
                            if (!layouts[i].EffWidth.IsPercent)
                            {
                                spanMax += layouts[i].EffMaxWidth;
                            }
                        }
                        for (int i = firstColumn; i < column && spanMax > 0; i++)
                        {
                            if (!layouts[i].EffWidth.IsPercent)
                            {
                                var width = (int)(sizeRemainder * layouts[i].EffMaxWidth / spanMax);
                                spanMax -= layouts[i].EffMaxWidth;
                                sizeRemainder -= width;
                                if (width > 0)
                                {
                                    layouts[i].EffWidth = new C1TableLength(width,
                                    C1TableUnitType.Percent);
                                }
                                else
                                {
                                    layouts[i].EffWidth = C1TableLength.Auto;
                                }
                            }
                        }
                    }
                }

                // If the cell needs more than the columns' combined minimums and any of them is
                // Auto, each minimum is raised in proportion to EffMaxWidth, capped so that the
                // total rise equals the shortfall.
                if (borderMinWd > spanMinWdLimit)
                {
                    var spanMax = spanMaxWdLimit;
                    var spanMin = spanMinWdLimit;
                    if (spanHasAuto)
                    {
                        for (int i = firstColumn; spanMax >= 0 && i < column && spanMin < borderMinWd; i++)
                        {
                            // Example: need 120, mins 20 and 30, maxes 40 and 60. The first column
                            // becomes max(20, 120*40/100) = 48, leaving a need of 72. The second
                            // becomes 72*60/60 = 72, so 48 + 72 = 120.
                            float colMinWd = Math.Max(layouts[i].EffMinWidth, spanMax > 0 ? borderMinWd * layouts[i].EffMaxWidth / spanMax : borderMinWd);
                            colMinWd = Math.Min(layouts[i].EffMinWidth + (borderMinWd - spanMin), colMinWd);
                            spanMax -= layouts[i].EffMaxWidth;
                            spanMin -= layouts[i].EffMinWidth;
                            borderMinWd -= colMinWd;
                            layouts[i].EffMinWidth = colMinWd;
                        }
                    }
                }
                if (!effWidth.IsPercent)
                {
                    // If the cell's preferred width exceeds the columns' combined maximum, each
                    // column's EffMaxWidth is raised in proportion and never lowered. For example,
                    // 200 over maxes of 50 and 50 gives 100 each.
                    if (borderPrefWd > spanMaxWdLimit)
                    {
                        float spanMax = spanMaxWdLimit;
                        for (int i = firstColumn; spanMax >= 0 && i < column; i++)
                        {
                            var width = Math.Max(layouts[i].EffMaxWidth, spanMax > 0 ? borderPrefWd * layouts[i].EffMaxWidth / spanMax : borderPrefWd);
                            spanMax -= layouts[i].EffMaxWidth;
                            borderPrefWd -= width;
                            layouts[i].EffMaxWidth = width;
                        }
                    }
                }
                else
                {
                    for (int i = firstColumn; i < column; i++)
                    {
                        layouts[i].MaxWidth = Math.Max(layouts[i].MaxWidth, layouts[i].MinWidth); // The effective max width of each column is the max(max cell width, effective min width).
                    }
                }
                // This flag stays true only when every spanned column held only empty cells. In
                // that case all of those columns are marked as not empty.
                if (noEmptyCellsInSpan)
                {
                    for (int i = firstColumn; i < column; i++)
                    {
                        layouts[i].EmptyCellsOnly = false;
                    }
                }
            }
        }

        private void Arrange()
        {
            // Uses the same row walk as FlowRows, so each cell's container starts at the same
            // offset that its left margin received.
            for (int i = 0; i < _cellGrid.RowCount; i++)
            {
                float availableWidth = 0;
                for (int j = 0; j < _cellGrid.ColumnCount; )
                {
                    C1TableCell cell = _cellGrid[i, j];
                    if (cell == null)
                    {
                        break;
                    }

                    if (cell == _cellGrid[i - 1, j])
                    {
                        availableWidth += _columns[j].CalcWidth;
                        j++;
                        continue;
                    }

                    float cellContainerHeight = 0;
                    // The container height is the sum of the heights of the rows the cell spans;
                    // for example, rows of 30 and 40 give 70.
                    for (int k = i; _cellGrid[k, j] == cell; k++)
                    {
                        cellContainerHeight += _rows[k].CalcHeight;
                    }

                    for (; _cellGrid[i, j] == cell; j++)
                    {
                        availableWidth += _columns[j].CalcWidth;
                    }

                    TextElementView cellView = ViewManager.GetView(cell);
                    cellView.ContainerSize = new Sizef(availableWidth, cellContainerHeight);

                    availableWidth = 0;
                }
            }

            // Arrange does not resize the table, so the final size is the size Flow measured.
            FinalSize = DesiredSize;
        }

        #region Columns & Rows classes
        /// <summary>
        /// Width holds the declared width; the Eff fields are after spanning cells; CalcWidth is
        /// the final width and Left the offset from the table's left edge.
        /// </summary>
        public class Column
        {
            public C1TableLength Width;
            public C1TableLength EffWidth;
            public float CalcWidth;
            public float MinWidth;
            public float EffMinWidth;
            public float MaxWidth;
            public float EffMaxWidth;
            /// <summary>
            /// Starts true and is cleared as soon as any cell in the column has content.
            /// DistributeColumns uses it to leave empty auto columns out of sharing.
            /// </summary>
            public bool EmptyCellsOnly = true;
            public float Left;

            /// <summary>
            /// Compares every field, so two layouts are equal only when all their widths, flags and
            /// offsets match.
            /// </summary>
            public override bool Equals(object obj)
            {
                var p = obj as Column;
                return p != null && 
                        p.Width == Width && 
                        p.EffWidth ==  EffWidth && 
                        p.CalcWidth == CalcWidth &&
                        p.MinWidth == MinWidth &&
                        p.EffMinWidth == EffMinWidth &&
                        p.MaxWidth == MaxWidth &&
                        p.EffMaxWidth == EffMaxWidth &&
                        p.EmptyCellsOnly == EmptyCellsOnly &&
                        p.Left == Left;
            }
        }

        /// <summary>
        /// Height and top offset of a grid row, as computed by FlowRows.
        /// </summary>
        public class Row
        {
            public float CalcHeight;
            public float Top;

            public override bool Equals(object obj)
            {
                var p = obj as Row;
                return p != null && p.CalcHeight == CalcHeight && p.Top == Top;
            }
        }
        #endregion

        private void ColumnsChanged(object sender, EventArgs e)
        {
            Flow();
        }

        public override void ChildSizeChanged(C1TextElement child)
        {
            // Change reports raised while this view is flowing, or while its element's root is not
            // the document this view manager shows, do not start a reflow.
            if (_flowingChildren
                || Element.Root != ViewManager.Document)
            {
                return;
            }

            Flow();
        }

        private void TextChanged(object sender, C1TextChangedEventArgs args)
        {
            Flow();
        }

        public override void Draw(DrawContext context)
        {
            // Each cell is drawn once, from the row where it starts, because only those rows hold
            // a fragment for it.
            foreach (Line line in Lines)
            {
                foreach (LineFragment lineFragment in line.Fragments)
                {
                    TextElementView cellView = ViewManager.GetView(lineFragment.Element);
                    cellView.Draw(context);
                }
            }

            DrawBorders();
        }

        private void DrawBorders()
        {
            // Borders are drawn here only in collapsed mode. In separated mode, cell and table
            // views keep their own border values, which UpdateCellBrushes and UpdateBorder leave
            // as they were.
            if (Element.GetValue<bool>(C1Table.BorderCollapseProperty))
            {
                Canvas canvas = new Canvas();

                Action<BorderSide, Point, Point> draw = (b, p1, p2) =>
                {
                    System.Windows.Shapes.Line line = new System.Windows.Shapes.Line
                    {
                        Stroke = b.Source.BorderBrush,
                        StrokeThickness = Math.Round(b.Thickness),
                        X1 = Math.Round(p1.X),
                        Y1 = Math.Round(p1.Y),
                        X2 = Math.Round(p2.X),
                        Y2 = Math.Round(p2.Y),
                    };
                    canvas.Children.Add(line);
                    // A line's z-order grows with its thickness, so thicker borders lie over
                    // thinner ones where they cross; for example, a thickness of 1.5 gives 150.
                    Canvas.SetZIndex(line, (int)(b.Thickness * 100));
                };

                float top = 0;
                // The loops run one step past the last row and column, so the bottom and right
                // outer edges are drawn. Each grid point draws the horizontal border above its
                // slot and the vertical border to its left.
                for (int i = 0; i <= _cellGrid.RowCount; i++)
                {
                    float left = 0;
                    for (int j = 0; j <= _cellGrid.ColumnCount; j++)
                    {
                        BorderSide cellHBorder = _cellGrid.GetBorder(i - 1, j, i, j);
                        BorderSide cellVBorder = _cellGrid.GetBorder(i, j - 1, i, j);

                        if (cellHBorder != null)
                        {
                            // Each line is extended by half of its source cell's border on both
                            // ends, so lines meet at the corners.
                            draw(cellHBorder,
                                new Point(left - cellHBorder.Source.BorderThickness.Left / 2, top),
                                new Point(left + _columns[j].CalcWidth + cellHBorder.Source.BorderThickness.Right / 2, top));
                        }
                        if (cellVBorder != null)
                        {
                            draw(cellVBorder,
                                new Point(left, top - cellVBorder.Source.BorderThickness.Top / 2),
                                new Point(left, top + _rows[i].CalcHeight + cellVBorder.Source.BorderThickness.Bottom / 2));
                        }

                        // Offsets grow only for real columns and rows, so the last step draws the
                        // closing edge at the table's full width and height.
                        if (j < _cellGrid.ColumnCount)
                        {
                            left += _columns[j].CalcWidth;
                        }
                    }

                    if (i < _cellGrid.RowCount)
                    {
                        top += _rows[i].CalcHeight;
                    }
                }

                Canvas.SetLeft(canvas, Origin.X);
                Canvas.SetTop(canvas, Origin.Y);
                Canvas.SetZIndex(canvas, 10);

                ViewManager.Draw(new Line(this), canvas);
            }
        }

        public override C1TextPointer GetPositionFromPoint(Point point)
        {
            // With no columns there is nothing to hit, so the table's start is returned.
            if (_columns.Count == 0)
            {
                return Element.ContentStart;
            }

            int column = Algorithms.FindValue<Column, double>(_columns, i => i.Left + Origin.X, i => i.Left + i.CalcWidth + Origin.X, point.X);
            // Results are clamped into range, so points outside the table map to the nearest edge
            // column or row.
            column = Math.Max(0, Math.Min(column, _columns.Count - 1));

            int row = Algorithms.FindValue<Row, double>(_rows, i => i.Top + Origin.Y, i => i.Top + i.CalcHeight + Origin.Y, point.Y);
            row = Math.Max(0, Math.Min(row, _rows.Count - 1));

            C1TableCell cell = _cellGrid[row, column];
            // An empty slot is resolved by moving left in the same row until a cell is found. If
            // the row has none, the table's start is returned.
            while (column >= 0)
            {
                if (cell != null)
                {
                    TextElementView cellView = ViewManager.GetView(cell);
                    return cellView.GetPositionFromPoint(point);
                }
                else
                {
                    cell = _cellGrid[row, --column];
                }
            }

            return Element.ContentStart;
        }

        private void UpdateCellBrushes()
        {
            for (int i = 0; i < _cellGrid.RowCount; i++)
            {
                for (int j = 0; j < _cellGrid.ColumnCount; )
                {
                    C1TableCell cell = _cellGrid[i, j];
                    if (cell == null)
                    {
                        break;
                    }

                    // Only a cell's first slot in the row is handled; slots continuing from the
                    // row above are skipped.
                    if (cell == _cellGrid[i - 1, j])
                    {
                        j++;
                        continue;
                    }

                    TextElementView view = ViewManager.GetView(cell);

                    // In collapsed mode the cell's own border brush is set to null, because
                    // DrawBorders draws those lines.
                    if (Element.GetValue<bool>(C1Table.BorderCollapseProperty))
                    {
                        view.SetValue<Brush>(C1TextElement.BorderBrushProperty, null);
                    }
                    else
                    {
                        view.ClearValue(C1TextElement.BorderBrushProperty);
                    }

                    // The background comes from the cell or its nearest ancestor with a brush. At
                    // a table, the background of column j wins over the table's own.
                    for (C1TextElement p = cell; p != null; p = p.Parent)
                    {
                        C1Table table = p as C1Table;

                        Brush brush = null;

                        if (table != null && table.Columns.Count > j && table.Columns[j].Background != null)
                        {
                            brush = table.Columns[j].Background;
                        }
                        else if (p.Background != null)
                        {
                            brush = p.Background;
                        }

                        if (brush != null)
                        {
                            view.SetValue(C1TextElement.BackgroundProperty, brush);
                            break;
                        }

                        // The walk stops at the first enclosing table, so an outer table's
                        // background is never used.
                        if (table != null)
                        {
                            break;
                        }
                    }

                    // Skips the rest of this cell's slots in the row.
                    while (_cellGrid[i, j] == cell)
                    {
                        j++;
                    }
                }
            }
        }


        private void UpdateBorder()
        {
            TextElementView view = ViewManager.GetView(Element);

            // Collapsed mode removes the table's own brush and thickness, so the outer edge is
            // drawn only by DrawBorders. Separated mode clears the overrides so the element's
            // values apply.
            if (Element.GetValue<bool>(C1Table.BorderCollapseProperty))
            {
                view.SetValue<Brush>(C1TextElement.BorderBrushProperty, null);
                view.SetValue(C1TextElement.BorderThicknessProperty, new Thickness());
            }
            else
            {
                view.ClearValue(C1TextElement.BorderBrushProperty);
                view.ClearValue(C1TextElement.BorderThicknessProperty);
            }
        }
    }
}
