/*
 * Builds a simple table out of a vertical StackPanel: an optional heading Border at child index 0,
 * data rows as Grids, and footer Borders kept at the end of the children. Each row Grid holds a
 * collapsed focus Rectangle at index 0 and a Border at index 1. That Border's Tag carries the
 * row's item, and its DockPanel holds one fixed-width Border per cell. The lookup, selection and
 * styling methods all read rows through that layout. Style properties and column widths are read
 * only when an element is built, so they must be set before AddHeading, AddFooter and AddRow.
 * Selection is held in _selectedRow, changed by mouse-up on a row, by SetSelectedRow and by
 * DeleteItem, and reported through ItemClicked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Input;

namespace SourceCode.SmartObjects.VisualDesigners
{
    internal class CustomGrid : StackPanel, IDisposable
    {
        /// <summary>
        /// Count of footer Borders at the end of Children. AddRow inserts rows ahead of them, and
        /// DeleteItems, Dispose and row striping subtract this count. Only AddFooter changes it, by
        /// incrementing.
        /// </summary>
        int _noOfFooterRows;
        /// <summary>
        /// True once AddHeading has put the heading Border at child index 0; ChangeWidth,
        /// DeleteItems and Dispose then treat index 0 as the heading.
        /// </summary>
        bool _hasHeading;
        /// <summary>
        /// Child index recorded only by SetSelectedRow; it stays -1 until that is called, and mouse
        /// selection does not update it.
        /// </summary>
        int _selectedIndex = -1;

        //styles

        UIElement _selectedRow;
        /// <summary>
        /// Brush for rows at even child indices, with the alternate brush for odd ones. It is read
        /// when an element is built or restyled, so changing it later does not repaint existing
        /// rows.
        /// </summary>
        SolidColorBrush _rowBackground;
        Brush _headerBackground;
        Brush _headerBorder;
        Thickness _headerBorderThickness;
        Brush _rowBorder;
        Brush _footerBackground;
        Brush _footerBorder;
        Brush _selectedBackground;
        Brush _selectedBorder;
        SolidColorBrush _alternateRowBackground;

        /// <summary>
        /// Height of each data row's DockPanel and cells when built; SetRowHeight can later grow
        /// single rows past it.
        /// </summary>
        double _rowHeight;
        double _headerHeight;
        double _footerRowHeight;

        /// <summary>
        /// Width of each column by cell position. AddHeading(List, List), AddColumns and
        /// ChangeWidth store the caller's list itself, so later edits to that list, or the Clear in
        /// Dispose, are shared with the caller.
        /// </summary>
        List<double> _columnWidths;
        /// <summary>
        /// Footer Borders in the order added; each is also a child of the panel.
        /// </summary>
        List<UIElement> _footerChildren;
        /// <summary>
        /// Applied as the Margin of each row's DockPanel, inside the row Border, whereas _rowMargin
        /// is the Margin of the row Border inside its Grid.
        /// </summary>
        Thickness _rowPadding;
        Thickness _rowMargin;

        /// <summary>
        /// Used only as a template: AddRow copies its dash array, stroke and thickness into each
        /// row's own focus Rectangle.
        /// </summary>
        Rectangle _visualFocusRect;

        /// <summary>
        /// Width is not set here, so it keeps the FrameworkElement default of NaN until AddHeading
        /// or ChangeWidth sums the column widths. Rows and footers built before that get a NaN
        /// width as well.
        /// </summary>
        internal CustomGrid()
        {
            _columnWidths = new List<double>();
            _selectedRow = null;
            _noOfFooterRows = 0;
            _footerChildren = new List<UIElement>();
            _hasHeading = false;
        }

        /// <summary>
        /// The Grid of the selected row, not its Border, or null when nothing is selected.
        /// </summary>
        public UIElement SelectedRow
        {
            get { return _selectedRow; }
        }

        public SolidColorBrush RowBackground
        {
            get { return _rowBackground; }
            set { _rowBackground = value; }
        }

        public Brush HeaderBackground
        {
            get { return _headerBackground; }
            set { _headerBackground = value; }
        }
        public Brush HeaderBorder
        {
            get { return _headerBorder; }
            set { _headerBorder = value; }
        }
        public Thickness HeaderBorderThickness
        {
            get { return _headerBorderThickness; }
            set { _headerBorderThickness = value; }
        }

        public Brush RowBorder
        {
            get { return _rowBorder; }
            set { _rowBorder = value; }
        }

        public Brush FooterBackground
        {
            get { return _footerBackground; }
            set { _footerBackground = value; }
        }
        public Brush FooterBorder
        {
            get { return _footerBorder; }
            set { _footerBorder = value; }
        }

        public Brush SelectedBackground
        {
            get { return _selectedBackground; }
            set { _selectedBackground = value; }
        }

        public Brush SelectedBorder
        {
            get { return _selectedBorder; }
            set { _selectedBorder = value; }
        }

        public SolidColorBrush AlternateRowBackground
        {
            get { return _alternateRowBackground; }
            set { _alternateRowBackground = value; }
        }

        public double RowHeight
        {
            get { return _rowHeight; }
            set { _rowHeight = value; }
        }
        public double HeaderHeight
        {
            get { return _headerHeight; }
            set { _headerHeight = value; }
        }

        public double FooterRowHeight
        {
            get { return _footerRowHeight; }
            set { _footerRowHeight = value; }
        }


        /// <summary>
        /// Returns the live list, so edits by callers change the widths used for rows and footers
        /// built afterwards.
        /// </summary>
        public List<double> ColumnWidths
        {
            get { return _columnWidths; }
        }

        public List<UIElement> FooterChildren
        {
            get { return _footerChildren; }
        }

        public Thickness RowPadding
        {
            get { return _rowPadding; }
            set { _rowPadding = value; }
        }

        public Thickness RowMargin
        {
            get { return _rowMargin; }
            set { _rowMargin = value; }
        }

        public Rectangle VisualFocusRect
        {
            get { return _visualFocusRect; }
            set { _visualFocusRect = value; }
        }

        #region Heading Operations

        /// <summary>
        /// Must run before any row or footer is added, so that the heading lands at child index 0,
        /// which ChangeWidth and DeleteItems assume. The panel width becomes the sum of the widths,
        /// e.g. 120 + 80 + 200 = 400, and the heading panel takes that width. Headers are docked in
        /// list order and their widths are not set here.
        /// </summary>
        internal void AddHeading(List<double> columnWidths, List<TextBlock> columHeaders)
        {
            this._columnWidths = columnWidths;
            this._hasHeading = true;
            this.Width = 0;

            for (int i = 0; i < columnWidths.Count; i++)
            {
                this.Width += columnWidths[i];
            }

            DockPanel headingPanel = new DockPanel();
            headingPanel.Width = this.Width;
            headingPanel.Height = _headerHeight;
            headingPanel.Background = _headerBackground;

            Border headingBorder = new Border();
            headingBorder.Child = headingPanel;
            headingBorder.BorderThickness = _headerBorderThickness;
            headingBorder.BorderBrush = _headerBorder;

            for (int i = 0; i < columHeaders.Count; i++)
            {
                headingPanel.Children.Add(columHeaders[i]);
            }

            this.Orientation = Orientation.Vertical;
            this.Children.Add(headingBorder);
        }

        /// <summary>
        /// Like the other overload, but it takes the widths from the headers' own Width values. It
        /// appends them to whatever _columnWidths already holds, so cell i uses entry i of the
        /// combined list.
        /// </summary>
        internal void AddHeading(List<TextBlock> columHeaders)
        {
            _hasHeading = true;
            this.Width = 0;

            for (int i = 0; i < columHeaders.Count; i++)
            {
                _columnWidths.Add(columHeaders[i].Width);
                this.Width += columHeaders[i].Width;
            }

            DockPanel headingPanel = new DockPanel();
            headingPanel.Width = this.Width;
            headingPanel.Height = _headerHeight;
            headingPanel.Background = _headerBackground;

            Border headingBorder = new Border();
            headingBorder.Child = headingPanel;
            headingBorder.BorderThickness = _headerBorderThickness;
            headingBorder.BorderBrush = _headerBorder;

            for (int i = 0; i < columHeaders.Count; i++)
            {
                headingPanel.Children.Add(columHeaders[i]);
            }

            this.Orientation = Orientation.Vertical;
            this.Children.Add(headingBorder);
        }

        /// <summary>
        /// Sets the column widths for a grid without a heading; the panel Width is not changed.
        /// </summary>
        internal void AddColumns(List<double> columHeaders)
        {
            this._columnWidths = columHeaders;
        }


        #endregion

        #region Footer Operations
        /// <summary>
        /// Footer rows are appended after everything else and stay last, because AddRow inserts
        /// data rows ahead of them. The first footer gets the footer brushes and rounded corners.
        /// Later footers use row styling, striped by the child count before the append: an even
        /// count gives rowBackground.
        /// </summary>
        internal void AddFooter(List<UIElement> footerElements)
        {
            _noOfFooterRows++;
            DockPanel footerPanel = new DockPanel();
            footerPanel.Width = this.Width;
            footerPanel.Height = _footerRowHeight;

            Border footerBorder = new Border();
            footerBorder.Child = footerPanel;
            footerBorder.BorderThickness = new Thickness(1);

            if (_noOfFooterRows == 1)
            {
                footerBorder.CornerRadius = new CornerRadius(2);
                footerBorder.Background = _footerBackground;

                footerBorder.BorderBrush = _footerBorder;
            }
            else
            {
                footerBorder.BorderBrush = _rowBorder;
                if (this.Children.Count % 2 == 0)
                {
                    footerBorder.Background = _rowBackground;
                }
                else
                {
                    footerBorder.Background = _alternateRowBackground;
                }
            }

            // There must be no more elements than column widths, or _columnWidths[i] throws. When
            // there are fewer, the last element's cell spans the remaining columns, e.g. widths
            // [100, 80, 60] with two elements give cells of 100 and 140.
            for (int i = 0; i < footerElements.Count; i++)
            {
                Border columnBorder = new Border();
                columnBorder.Width = _columnWidths[i];
                columnBorder.Height = _footerRowHeight;
                columnBorder.Child = footerElements[i];

                // In the first footer, this spanning cell also gets the footer background.
                if (i == footerElements.Count - 1 && footerElements.Count < _columnWidths.Count)
                {
                    columnBorder.Width = calculateWidth(_columnWidths, i);
                    if (_noOfFooterRows == 1)
                    {
                        columnBorder.Background = _footerBackground;
                    }
                }
                footerPanel.Children.Add(columnBorder);
            }

            this.Children.Add(footerBorder);
            _footerChildren.Add(footerBorder);
        }

        #endregion


        #region Row Operations

        /// <summary>
        /// Builds one data row and returns its Grid. The row Border's Tag is set to item, and
        /// DeleteItem, GetRow, ReplaceItem and GetObject match it with Equals. Cell i is
        /// _columnWidths[i] wide, so columnItems must not outnumber the widths.
        /// </summary>
        internal Grid AddRow(List<UIElement> columnItems, object item)
        {
            DockPanel rowPanel = new DockPanel();
            rowPanel.Margin = _rowPadding;
            rowPanel.Width = this.Width;
            rowPanel.Height = _rowHeight;

            Border rowBorder = new Border();


            Rectangle rectangleBorder;

            // Each row needs its own Rectangle because a WPF element can have only one parent.
            // Without a template the Rectangle has no stroke.
            if (_visualFocusRect != null)
            {
                rectangleBorder = new Rectangle();
                rectangleBorder.StrokeDashArray = _visualFocusRect.StrokeDashArray;
                rectangleBorder.Stroke = _visualFocusRect.Stroke;
                rectangleBorder.StrokeThickness = _visualFocusRect.StrokeThickness;
            }
            else
            {
                rectangleBorder = new Rectangle();

            }

            Grid gridBorder = new Grid();

            rowBorder.Margin = _rowMargin;

            // The order matters: the Rectangle is child 0 and the Border child 1, which is the
            // layout every other method reads. The Rectangle stays collapsed until the row is
            // clicked.
            rectangleBorder.Visibility = Visibility.Collapsed;
            gridBorder.Children.Add(rectangleBorder);
            gridBorder.Children.Add(rowBorder);

            rowBorder.Child = rowPanel;
            rowBorder.BorderThickness = new Thickness(1);
            rowBorder.BorderBrush = _rowBorder;
            // Mouse-down is only marked handled; selection happens on mouse-up through the second
            // handler.
            rowBorder.MouseLeftButtonDown += new MouseButtonEventHandler(rowBorder_MouseLeftButtonDown);
            rowBorder.MouseUp += new MouseButtonEventHandler(rowBackground_MouseLeftButtonDown);

            // The stripe follows the child index the row will end up at. With a heading and no
            // rows, the count is 1, so the first row is odd and gets the alternate brush; the
            // click handler restores rows by the same index parity.
            if ((this.Children.Count - _noOfFooterRows) % 2 == 0)
            {
                rowBorder.Background = _rowBackground;
            }
            else
            {
                rowBorder.Background = _alternateRowBackground;
            }


            for (int i = 0; i < columnItems.Count; i++)
            {
                Border columnBorder = new Border();
                columnBorder.Width = _columnWidths[i];
                columnBorder.Height = _rowHeight;
                columnBorder.Child = columnItems[i];

                if (i == columnItems.Count - 1 && columnItems.Count < _columnWidths.Count)
                {
                    columnBorder.Width = calculateWidth(_columnWidths, i);
                }
                rowPanel.Children.Add(columnBorder);
            }

            // With footers present, the row goes just before them, which moves each footer down
            // one index. The loop then repaints every footer Border, the first one included, with
            // the row brushes by its new index parity.
            if (_noOfFooterRows > 0)
            {
                this.Children.Insert(this.Children.Count - _noOfFooterRows, gridBorder);
                for (int i = this.Children.Count - _noOfFooterRows; i < this.Children.Count; i++)
                {
                    Border border = this.Children[i] as Border;

                    if (i % 2 == 0)
                    {
                        border.Background = _rowBackground;
                    }
                    else
                    {
                        border.Background = _alternateRowBackground;
                    }
                }
            }
            else
            {
                this.Children.Add(gridBorder);
            }

            rowBorder.Tag = item;

            return gridBorder;
        }

        /// <summary>
        /// Same as AddRow, but sets the context menu on the returned row Grid.
        /// </summary>
        internal void AddRow(List<UIElement> list, object item, ContextMenu contextMenu)
        {
            AddRow(list, item).ContextMenu = contextMenu;
        }


        /// <summary>
        /// Removes by raw child index, so the range can cover the heading or footers; _hasHeading,
        /// _noOfFooterRows and the selection are not adjusted.
        /// </summary>
        internal void DeleteItems(int startPos, int count)
        {
            this.Children.RemoveRange(startPos, count);
        }

        internal void DeleteItem(object item)
        {
            // When the selected row holds the item, selection moves to the child that follows it.
            // If no data row follows, the selection is cleared.
            if (_selectedRow != null && ((_selectedRow as Grid).Children[1] as Border).Tag != null
                && ((_selectedRow as Grid).Children[1] as Border).Tag.Equals(item))
            {
                // A position of -1 means the selected Grid is no longer a child, and the selection
                // is then left unchanged.
                int position = this.Children.IndexOf(_selectedRow);
                if (position > -1)
                {
                    if (position + 1 < this.Children.Count && this.Children[position + 1] is Grid)
                    {
                        _selectedRow = this.Children[position + 1];
                        ((_selectedRow as Grid).Children[1] as Border).Background = _selectedBackground;
                        ((_selectedRow as Grid).Children[1] as Border).BorderBrush = _selectedBorder;
                    }
                    else
                    {
                        _selectedRow = null;
                    }
                }

            }

            // The loop uses Equals on Tag and removes only the first match. The break is needed
            // because removing during foreach would otherwise invalidate the enumerator. Children
            // that are not row Grids, such as the heading or footer Borders, are skipped.
            foreach (UIElement child in this.Children)
            {
                Grid grid = child as Grid;
                if (grid != null && (grid.Children[1] as Border).Tag != null)
                {
                    if ((grid.Children[1] as Border).Tag.Equals(item))
                    {
                        this.Children.Remove(grid);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the given Grid without touching the selection, even when it is the selected row.
        /// </summary>
        internal void DeleteItem(Grid rowItem)
        {
            this.Children.Remove(rowItem);
        }

        /// <summary>
        /// Removes only the data rows and keeps the heading and footers. With a heading, three rows
        /// and two footers (six children), RemoveRange(1, 6 - 2 - 1) removes indices 1 to 3.
        /// _selectedRow is not cleared; SetSelectedRow checks whether the selected row is still a
        /// child.
        /// </summary>
        internal void DeleteItems()
        {
            if (_hasHeading || _noOfFooterRows > 0)
            {
                if (_hasHeading)
                {
                    this.Children.RemoveRange(1, this.Children.Count - _noOfFooterRows - 1);
                }
                else
                {
                    this.Children.RemoveRange(0, this.Children.Count - _noOfFooterRows);
                }

            }
            else
            {
                this.Children.RemoveRange(0, this.Children.Count);

            }
        }

        /// <summary>
        /// row is a child index, which counts the heading, and column is a cell position. A
        /// heading, footer or out-of-range index ends in an exception that is rethrown to the
        /// caller.
        /// </summary>
        internal UIElement GetCell(int row, int column)
        {
            try
            {
                return ((((this.Children[row] as Grid).Children[1] as Border).Child as DockPanel).Children[column] as Border).Child;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Returns the child index of the first row whose Tag equals obj, or -1. The direct (Grid)
        /// cast throws on a child that is not a row Grid, so each child visited before a match must
        /// be a row.
        /// </summary>
        internal int GetRow(object obj)
        {
            for (int i = 0; i < this.Children.Count; i++)
            {
                if ((((Grid)this.Children[i]).Children[1] as Border).Tag != null)
                    if ((((Grid)this.Children[i]).Children[1] as Border).Tag.Equals(obj))
                        return i;
            }
            return -1;
        }

        /// <summary>
        /// Unlike DeleteItem, this retags every row whose Tag equals oldObject, not just the first;
        /// the cast rule of GetRow applies to every child.
        /// </summary>
        internal void ReplaceItem(object oldObject, object newObject)
        {
            for (int i = 0; i < this.Children.Count; i++)
            {
                if ((((Grid)this.Children[i]).Children[1] as Border).Tag != null)
                    if ((((Grid)this.Children[i]).Children[1] as Border).Tag.Equals(oldObject))
                        (((Grid)this.Children[i]).Children[1] as Border).Tag = newObject;
            }
        }

        /// <summary>
        /// Returns the Tag of the row at that child index; the (Grid) cast throws for the heading
        /// or a footer.
        /// </summary>
        internal object GetObject(int row)
        {
            return (((Grid)this.Children[row]).Children[1] as Border).Tag;
        }

        /// <summary>
        /// A negative value shrinks the row. Only the DockPanel and its cell Borders change: height
        /// 20 grown by 15 becomes 35 in each. The foreach assumes every panel child is a Border, as
        /// AddRow builds them.
        /// </summary>
        internal void SetRowHeight(int row, double increaseHeight)
        {
            DockPanel panel = (((this.Children[row] as Grid).Children[1]) as Border).Child as DockPanel;
            panel.Height = panel.Height + increaseHeight;
            foreach (Border dPanelChild in panel.Children)
            {
                dPanelChild.Height = dPanelChild.Height + increaseHeight;
            }
        }
        #endregion


        #region private method

        /// <summary>
        /// Sums the widths from position to the end, for a last cell that spans the leftover
        /// columns; widths [50, 70, 90] at position 1 give 160. The parameter hides the field of
        /// the same name.
        /// </summary>
        private double calculateWidth(List<double> _columnWidths, int position)
        {
            double width = 0;
            for (int i = position; i < _columnWidths.Count; i++)
            {
                width += _columnWidths[i];
            }
            return width;
        }

        #endregion

        #region EventHandlers
        /// <summary>
        /// Function is used to trigger click events registered in CustomGrid user
        /// </summary>
        public delegate void ItemClick(object sender, object item);
        /// <summary>
        /// Event to be used by CustomGrid user.
        /// </summary>
        public event ItemClick ItemClicked;

        /// <summary>
        /// Wired to the row Border's MouseUp. If the previous selection is still a child, it is
        /// restored to the stripe brush of its index parity, the row border and a collapsed focus
        /// rectangle. The clicked Border's Grid is then selected, its focus rectangle shown, and
        /// ItemClicked raised with the Border and its Tag. _selectedIndex is not updated here.
        /// </summary>
        private void rowBackground_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount > 0)
            {
                if (_selectedRow != null)
                {
                    if (this.Children.IndexOf(_selectedRow) > -1)
                    {
                        if (this.Children.IndexOf(_selectedRow) % 2 == 0)
                        {
                            ((_selectedRow as Grid).Children[1] as Border).Background = _rowBackground;
                        }
                        else
                        {
                            ((_selectedRow as Grid).Children[1] as Border).Background = _alternateRowBackground;
                        }

                        ((_selectedRow as Grid).Children[1] as Border).BorderBrush = _rowBorder;

                        ((_selectedRow as Grid).Children[0] as System.Windows.Shapes.Rectangle).Visibility = Visibility.Collapsed;
                    }
                }

                UIElement uielement = sender as UIElement;
                _selectedRow = ((uielement as Border).Parent as Grid);
                (uielement as Border).Background = _selectedBackground;

                (uielement as Border).BorderBrush = _selectedBorder;

                ((((uielement as Border).Parent as Grid).Children[0]) as System.Windows.Shapes.Rectangle).Visibility = Visibility.Visible;

                if (ItemClicked != null)
                {
                    ItemClicked((uielement as Border),(uielement as Border).Tag);
                }
            }
        }

        /// <summary>
        /// Marking mouse-down handled stops it routing further up the tree; selection waits for
        /// mouse-up.
        /// </summary>
        void rowBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Dispose(false) skips the list clearing and the child loop, and only drops the event
        /// subscribers and the stored references.
        /// </summary>
        ~CustomGrid()
        {
            Dispose(false);
            _isDisposed = true;
        }

        /// <summary>
        /// To be automated by CustomGrid user so that GC can collect the memory.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
                return;

            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        bool _isDisposed = false;


        /// <summary>
        /// With disposing true, the width and footer lists are cleared first. Because _columnWidths
        /// may be a caller's list, that list is emptied for the caller too. Both paths then null
        /// the event, brushes, lists and selection, so rows must not be built or selected after
        /// disposal.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_columnWidths != null)
                {
                    _columnWidths.Clear();
                }
                if (_footerChildren != null)
                {
                    _footerChildren.Clear();
                }

                // Visits the children before the footers and skips the heading at index 0.
                for (int i = 0; i < this.Children.Count - _noOfFooterRows; i++)
                {
                    if (i == 0 && _hasHeading)
                        continue;

                    this.Children[i].MouseLeftButtonDown -= rowBorder_MouseLeftButtonDown;
                    this.Children[i].MouseUp -= rowBackground_MouseLeftButtonDown;
                }
            }

            ItemClicked = null;

            _alternateRowBackground = null;
            _columnWidths = null;
            _footerBackground = null;
            _footerBorder = null;
            _footerChildren = null;
            _headerBackground = null;
            _headerBorder = null;
            _rowBackground = null;
            _rowBorder = null;
            _selectedBackground = null;
            _selectedBorder = null;
            _selectedRow = null;
            _visualFocusRect = null;
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }
        #endregion

        /// <summary>
        /// The foreach casts each child to Grid, so every child, heading and footers included, must
        /// be a row Grid. Rows with too few cells are skipped. A collapsed cell takes no layout
        /// space in its DockPanel.
        /// </summary>
        internal void HideColumn(int column)
        {
            foreach (Grid grid in this.Children)
            {
                DockPanel panel = (grid.Children[1] as Border).Child as DockPanel;

                if (panel.Children.Count > column)
                {

                    Border border = (panel.Children[column] as Border) as Border;
                    TextBlock tb = panel.Children[column] as TextBlock;

                    if (border != null)
                        border.Visibility = Visibility.Collapsed;
                    else if (tb != null)
                    {
                        tb.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of HideColumn, with the same requirement that every child be a row Grid.
        /// </summary>
        internal void ShowColumn(int column)
        {
            foreach (Grid grid in this.Children)
            {
                DockPanel panel = (grid.Children[1] as Border).Child as DockPanel;

                if (panel.Children.Count > column)
                {

                    Border border = (panel.Children[column] as Border) as Border;
                    TextBlock tb = panel.Children[column] as TextBlock;

                    if (border != null)
                        border.Visibility = Visibility.Visible;
                    else if (tb != null)
                    {
                        tb.Visibility = Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// rowNo is a child index. The heading or a footer is not a Grid and throws "invalid row",
        /// and an out-of-range index throws from the Children indexer.
        /// </summary>
        internal void HideRow(int rowNo)
        {
            UIElement grid = this.Children[rowNo] as Grid;
            if (grid != null)
                grid.Visibility = Visibility.Collapsed;
            else
                throw new Exception("invalid row");
        }

        internal void ShowRow(int rowNo)
        {
            Grid grid = this.Children[rowNo] as Grid;
            if (grid != null)
                grid.Visibility = Visibility.Visible;
            else
                throw new Exception("invalid row");
        }

        /// <summary>
        /// Resizes the panel, the heading cells and the cells of the last child only. Data rows and
        /// any earlier footer rows keep the widths they were built with. The list is stored by
        /// reference, as in AddColumns.
        /// </summary>
        internal void ChangeWidth(List<double> widths)
        {
            _columnWidths = widths;
            this.Width = 0;
            for (int i = 0; i < widths.Count; i++)
            {
                this.Width += widths[i];
            }


            if (_hasHeading)
            {
                DockPanel headingPanel = (this.Children[0] as Border).Child as DockPanel;
                headingPanel.Width = this.Width;

                for (int i = 0; i < widths.Count; i++)
                {

                    // Header TextBlocks take the width of their position; widths beyond the header
                    // count are ignored.
                    if (headingPanel.Children.Count > i)
                    {
                        (headingPanel.Children[i] as TextBlock).Width = widths[i];
                    }
                }
            }

            // The last footer cell spans the remaining columns again, e.g. widths [100, 80, 60]
            // with two footer cells give 100 and 140. Input controls get their own column width
            // minus 10, so a TextBox in the second cell becomes 70 wide, not 130.
            if (_noOfFooterRows != 0)
            {
                DockPanel footerPanel = (this.Children[this.Children.Count - 1] as Border).Child as DockPanel; ;
                footerPanel.Width = this.Width;

                for (int i = 0; i < widths.Count; i++)
                {

                    if (footerPanel.Children.Count > i)
                    {
                        Border columnBorder = (footerPanel.Children[i] as Border);


                        if (footerPanel.Children.Count > i + 1)
                        {
                            columnBorder.Width = widths[i];
                        }
                        else
                        {
                            double _width = 0;
                            for (int j = i; j < widths.Count; j++)
                            {
                                _width += widths[j];
                            }
                            columnBorder.Width = _width;
                        }

                        TextBox footerElm = (columnBorder.Child as TextBox);
                        if (footerElm != null)
                        {
                            footerElm.Width = widths[i] - 10;
                        }

                        ComboBox footerElmCmb = (columnBorder.Child as ComboBox);
                        if (footerElmCmb != null)
                        {
                            footerElmCmb.Width = widths[i] - 10;
                        }

                        CheckBox footerElmChB = (columnBorder.Child as CheckBox);
                        if (footerElmChB != null)
                        {
                            footerElmChB.Width = widths[i] - 10;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the row Grid at that child index, or null for the heading or a footer.
        /// </summary>
        internal Grid GetRowBorder(int position)
        {
            return this.Children[position] as Grid;
        }

        /// <summary>
        /// AddRow places and stripes the row after the last data row, then it is moved to pos,
        /// counted after its removal. Its stripe still reflects the first spot, and no other row is
        /// restriped.
        /// </summary>
        internal void InsertRow(List<UIElement> methodDisplayItems, object item, int pos)
        {
            Grid newRow = AddRow(methodDisplayItems, item);
            this.Children.Remove(newRow);
            this.Children.Insert(pos, newRow);
        }

        /// <summary>
        /// pos is a child index and must refer to a row Grid. If the old selection is no longer a
        /// child and _selectedIndex is at least 0 and below Count - 1, the row now at that index is
        /// restyled instead. The previous row always gets rowBackground, whatever its parity, and
        /// the new row's focus rectangle stays hidden.
        /// </summary>
        internal void SetSelectedRow(int pos)
        {
            if (_selectedRow != null)
            {
                if (this.Children.IndexOf(_selectedRow) == -1 && _selectedIndex > -1&& _selectedIndex < this.Children.Count-1)
                {
                    _selectedRow = this.Children[_selectedIndex] as Grid;
                }
                ((_selectedRow as Grid).Children[1] as Border).BorderBrush = _rowBorder;
                ((_selectedRow as Grid).Children[0] as System.Windows.Shapes.Rectangle).Visibility = Visibility.Collapsed;

                ((_selectedRow as Grid).Children[1] as Border).Background = _rowBackground;
            }

            UIElement uielement = this.Children[pos];
            _selectedIndex = pos;
            _selectedRow = uielement as Grid;
            (((Grid)uielement).Children[1] as Border).Background = _selectedBackground;

            (((Grid)uielement).Children[1] as Border).BorderBrush = _selectedBorder;
        }
        /// <summary>
        /// Hides only the focus rectangle; the row keeps its selected brushes and stays selected.
        /// </summary>
        internal void SetMouseFocusLost()
        {
            if (_selectedRow != null)
            {
                ((((_selectedRow as Grid).Children[0]) as System.Windows.Shapes.Rectangle)).Visibility = Visibility.Collapsed;
            }
        }
    }
}
