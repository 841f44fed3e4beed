/*
 * Extends the WinForms DataGridView into a details grid where individual cells are tied to
 * registered controls, and click, enter and leave callbacks are routed per cell. Callers build
 * columns with the static column factories, add rows, then register controls by column and row
 * index through AddEmbeddedControl, which can also copy a label's colour, padding and alignment
 * onto the cell. The mouse overrides look up the registration for the cell under the pointer:
 * entering sets a hand cursor when the control's Tag marks it as a link, and a later click or
 * checkbox value change raises the registered callbacks. Cell selection is always suppressed and
 * mouse presses move focus to the next control, so apart from the manual checkbox toggle the grid
 * acts as a display surface.
 */
namespace SourceCode.SetupManager
{
    using System;
    using System.Collections;
    using System.Drawing;
    using System.Windows.Forms;

    public class DetailList : DataGridView
    {
        /// <summary>
        /// When true, clicking a read-only checkbox cell in OnCellMouseClick does nothing instead
        /// of showing the configuration-required message.
        /// </summary>
        public bool HideStandardReadonlyPopupMessage = false;

        /// <summary>
        /// Holds EmbeddedControl entries in registration order; the lookups scan it front to back
        /// and return the first match, so a second registration on the same cell is shadowed by the
        /// first.
        /// </summary>
        private readonly ArrayList _embeddedControls = new ArrayList();

        public DetailList()
        {
            this.InitializeComponent();
        }

        public enum DataGridViewColumnTypes
        {
            Text,
            CheckBox,
            ComboBox,
            Link,
            Image
        }

        /// <summary>
        /// Callbacks receive the row index first and the column index second, matching how the
        /// mouse overrides call OnClick, OnEnter and OnLeave.
        /// </summary>
        public delegate void LinkCellClickHandler(int row, int column);

        /// <summary>
        /// Stored in an embedded control's Tag; OnCellMouseEnter and OnCellClick treat the control
        /// as a link only when IsLink is true.
        /// </summary>
        public struct Dependencieslink
        {
            public bool IsLink;
            public int Index;
        }

        /// <summary>
        /// Every column it builds is made non-sortable, and Text and Link columns are left-aligned
        /// while Image columns are centred; the width is applied even when the column is set to
        /// fill.
        /// </summary>
        public static DataGridViewColumn CreateColumn(string header, DataGridViewColumnTypes type, int width, bool islastColumn = false, bool isFixedWidth = false, bool isReadOnly = false)
        {
            DataGridViewColumn col = null;

            switch (type)
            {
                case DataGridViewColumnTypes.Text:
                    col = new DataGridViewTextBoxColumn();
                    col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                    break;
                case DataGridViewColumnTypes.CheckBox:
                    col = new DataGridViewCheckBoxColumn();
                    break;
                case DataGridViewColumnTypes.ComboBox:
                    col = new DataGridViewComboBoxColumn();
                    break;
                case DataGridViewColumnTypes.Link:
                    col = new DataGridViewLinkColumn();
                    col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                    break;
                case DataGridViewColumnTypes.Image:
                    col = new DataGridViewImageColumn();
                    col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                    break;
            }

            // A Fill column takes up whatever horizontal space the other columns leave, which is
            // why only the last column should use it.
            if (islastColumn)
            {
                col.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            }

            if (isFixedWidth)
            {
                col.Resizable = DataGridViewTriState.False;
            }

            col.HeaderText = header;
            col.Width = width;
            col.ReadOnly = isReadOnly;
            col.SortMode = DataGridViewColumnSortMode.NotSortable;

            return col;
        }

        /// <summary>
        /// Builds a non-resizable, editable column that does not fill.
        /// </summary>
        public static DataGridViewColumn CreateFixedWidthColumn(string header, DataGridViewColumnTypes type, int width)
        {
            return CreateColumn(header, type, width, false, true, false);
        }

        public static DataGridViewColumn CreateFixedWidthColumn(string header, DataGridViewColumnTypes type, int width, bool isReadOnly)
        {
            return CreateColumn(header, type, width, false, true, isReadOnly);
        }

        /// <summary>
        /// Builds a resizable, editable column that stretches to fill the remaining grid width.
        /// </summary>
        public static DataGridViewColumn CreateLastColumn(string header, DataGridViewColumnTypes type, int width)
        {
            return CreateColumn(header, type, width, true, false, false);
        }

        /// <summary>
        /// Registers the control without callbacks or styling and with a RefTag of 0, so hover and
        /// click lookups find it but raise nothing; negative indices are not caught by the range
        /// check and instead fail in the Rows indexer.
        /// </summary>
        public void AddEmbeddedControl(Control c, int col, int row)
        {
            if (c == null)
            {
                throw new ArgumentNullException();
            }

            if (col >= this.Columns.Count || row >= this.Rows.Count)
            {
                throw new ArgumentOutOfRangeException();
            }

            var extrarow =
                    new EmbeddedControl
                    {
                            Control = c,
                            Column = col,
                            Row = row,
                            RefTag = 0,
                            Item = this.Rows[row]
                    };

            this._embeddedControls.Add(extrarow);
        }

        /// <summary>
        /// Registers the control with its click, enter and leave callbacks, then styles the grid
        /// cell from the label so the cell looks like the label it stands in for.
        /// </summary>
        public void AddEmbeddedControl(Control c, int col, int row, int iRef, Label lbl, LinkCellClickHandler click, LinkCellClickHandler enter, LinkCellClickHandler leave, bool readOnly = false)
        {
            if (c == null)
            {
                throw new ArgumentNullException();
            }

            if (col >= this.Columns.Count || row >= this.Rows.Count)
            {
                throw new ArgumentOutOfRangeException();
            }

            var embeddedControl =
                    new EmbeddedControl
                    {
                            Control = c,
                            Column = col,
                            Row = row,
                            RefTag = iRef,
                            Item = this.Rows[row]
                    }; // link primary key and embedded control together with this structure
            this._embeddedControls.Add(embeddedControl);

            // Handlers are attached after the entry is already in the list; a null handler adds
            // nothing and the matching On method then does nothing.
            embeddedControl.click += click;
            embeddedControl.leave += leave;
            embeddedControl.enter += enter;

            DataGridViewCell cell = this.Rows[row].Cells[col];
            // A new Verdana 8 point font is created for every registration.
            cell.Style.Font = new Font("Verdana", 8f, FontStyle.Regular, GraphicsUnit.Point, 0);
            cell.Style.ForeColor = lbl.ForeColor;
            cell.Style.Padding = lbl.Padding;
            cell.ReadOnly = readOnly;

            // The text box cell copies the current Value and keeps the original cell in Tag; after
            // the swap, `cell` still points at that original object, so the alignment set below
            // does not reach the displayed cell.
            if (readOnly)
            {
                // we want to have the value for copy and paste , but with no styling
                var cellval = new DataGridViewTextBoxCell { Tag = cell, Value = cell.Value };

                this.Rows[row].Cells[col] = cellval;
            }

            // Only the nine ContentAlignment values are mapped; any other value leaves the cell's
            // alignment unchanged.
            switch (lbl.TextAlign)
            {
                case ContentAlignment.MiddleCenter:
                    cell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                    break;
                case ContentAlignment.MiddleLeft:
                    cell.Style.Alignment = DataGridViewContentAlignment.MiddleLeft;
                    break;
                case ContentAlignment.MiddleRight:
                    cell.Style.Alignment = DataGridViewContentAlignment.MiddleRight;
                    break;
                case ContentAlignment.TopCenter:
                    cell.Style.Alignment = DataGridViewContentAlignment.TopCenter;
                    break;
                case ContentAlignment.TopRight:
                    cell.Style.Alignment = DataGridViewContentAlignment.TopRight;
                    break;
                case ContentAlignment.TopLeft:
                    cell.Style.Alignment = DataGridViewContentAlignment.TopLeft;
                    break;
                case ContentAlignment.BottomCenter:
                    cell.Style.Alignment = DataGridViewContentAlignment.BottomCenter;
                    break;
                case ContentAlignment.BottomRight:
                    cell.Style.Alignment = DataGridViewContentAlignment.BottomRight;
                    break;
                case ContentAlignment.BottomLeft:
                    cell.Style.Alignment = DataGridViewContentAlignment.BottomLeft;
                    break;
            }
        }

        /// <summary>
        /// Like the overload with enter and leave callbacks, but only wires a click handler, puts
        /// the label's text into the cell, makes the cell read-only when the control is disabled,
        /// and swaps in a plain cell when it is hidden.
        /// </summary>
        public void AddEmbeddedControl(Control c, int col, int row, int iRef, Label lbl, LinkCellClickHandler click, bool visible, bool enabled)
        {
            if (c == null)
            {
                throw new ArgumentNullException();
            }

            if (col >= this.Columns.Count || row >= this.Rows.Count)
            {
                throw new ArgumentOutOfRangeException();
            }

            var embeddedControl =
                    new EmbeddedControl
                    {
                            Control = c,
                            Column = col,
                            Row = row,
                            RefTag = iRef,
                            Item = this.Rows[row]
                    }; // link primary key and embedded control together with this structure;
            embeddedControl.click += click;
            this._embeddedControls.Add(embeddedControl);

            DataGridViewCell cell = this.Rows[row].Cells[col];
            cell.Style.Font = new Font("Verdana", 8f, FontStyle.Regular, GraphicsUnit.Point, 0);
            cell.Style.ForeColor = lbl.ForeColor;
            cell.Style.Padding = lbl.Padding;
            // A disabled control gives a read-only cell, which OnCellMouseClick then refuses to
            // toggle if it is a checkbox.
            cell.ReadOnly = !enabled;
            cell.Value = lbl.Text;

            if (!visible)
            {
                // we want to have the value for copy and paste , but with no styling
                var cellval = new DataGridViewTextBoxCell { Tag = cell, Value = cell.Value };

                // Same swap as the read-only case. Alignment set on `cell` stays on the object
                // kept in Tag.
                this.Rows[row].Cells[col] = cellval;
            }

            switch (lbl.TextAlign)
            {
                case ContentAlignment.MiddleCenter:
                    cell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                    break;
                case ContentAlignment.MiddleLeft:
                    cell.Style.Alignment = DataGridViewContentAlignment.MiddleLeft;
                    break;
                case ContentAlignment.MiddleRight:
                    cell.Style.Alignment = DataGridViewContentAlignment.MiddleRight;
                    break;
                case ContentAlignment.TopCenter:
                    cell.Style.Alignment = DataGridViewContentAlignment.TopCenter;
                    break;
                case ContentAlignment.TopRight:
                    cell.Style.Alignment = DataGridViewContentAlignment.TopRight;
                    break;
                case ContentAlignment.TopLeft:
                    cell.Style.Alignment = DataGridViewContentAlignment.TopLeft;
                    break;
                case ContentAlignment.BottomCenter:
                    cell.Style.Alignment = DataGridViewContentAlignment.BottomCenter;
                    break;
                case ContentAlignment.BottomRight:
                    cell.Style.Alignment = DataGridViewContentAlignment.BottomRight;
                    break;
                case ContentAlignment.BottomLeft:
                    cell.Style.Alignment = DataGridViewContentAlignment.BottomLeft;
                    break;
            }
        }

        /// <summary>
        /// Takes column before row, while GetEmbeddedContainer takes row before column; swapping
        /// the arguments silently looks up the wrong cell. Returns null when nothing is registered
        /// there, including header positions with index -1.
        /// </summary>
        public Control GetEmbeddedControl(int col, int row)
        {
            foreach (var ec in this._embeddedControls)
            {
                if (((EmbeddedControl)ec).Row == row && ((EmbeddedControl)ec).Column == col)
                {
                    return ((EmbeddedControl)ec).Control;
                }
            }

            return null;
        }

        /// <summary>
        /// Removes only the first registration for the control, and also takes it out of the grid's
        /// Controls collection; throws when the control was never registered.
        /// </summary>
        public void RemoveEmbeddedControl(Control c)
        {
            if (c == null)
            {
                throw new ArgumentNullException();
            }

            for (int i = 0; i < this._embeddedControls.Count; i++)
            {
                if (((EmbeddedControl)this._embeddedControls[i]).Control == c)
                {
                    this.Controls.Remove(c);
                    this._embeddedControls.RemoveAt(i);
                    return;
                }
            }

            throw new Exception("Control not found!");
        }

        /// <summary>
        /// Setting Value goes through the grid, so OnCellValueChanged runs and an embedded CheckBox
        /// at that cell fires its click callbacks.
        /// </summary>
        public void UpdateCell(int row, int col, object val)
        {
            this.Rows[row].Cells[col].Value = val;
        }

        /// <summary>
        /// Binds a control to a cell by the row and column indices captured at registration;
        /// lookups compare those integers only, not the stored row object, so they refer to
        /// positions rather than rows.
        /// </summary>
        public class EmbeddedControl
        {
            public int Column;
            public Control Control;
            public DataGridViewRow Item;
            /// <summary>
            /// Caller-supplied reference number; 0 for registrations made through the short
            /// overload.
            /// </summary>
            public int RefTag;
            public int Row;

            public event LinkCellClickHandler click;

            public event LinkCellClickHandler enter;

            public event LinkCellClickHandler leave;

            /// <summary>
            /// Each On method checks for subscribers first, so raising it on an entry with no
            /// handlers is a no-op.
            /// </summary>
            public void OnClick(int row, int column)
            {
                if (this.click != null)
                {
                    this.click(row, column);
                }
            }

            public void OnEnter(int row, int column)
            {
                if (this.enter != null)
                {
                    this.enter(row, column);
                }
            }

            public void OnLeave(int row, int column)
            {
                if (this.leave != null)
                {
                    this.leave(row, column);
                }
            }
        }

        /// <summary>
        /// Base is not called, so the grid's CellClick event is not raised for outside subscribers.
        /// The two branches exclude each other by the Tag's type, so one click raises at most one
        /// OnClick.
        /// </summary>
        protected override void OnCellClick(DataGridViewCellEventArgs e)
        {
            Control c = this.GetEmbeddedControl(e.ColumnIndex, e.RowIndex);

            // Relies on OnCellMouseEnter having set the hand cursor; a Tag such as true passes
            // Convert.ToBoolean, while false or a Dependencieslink does not.
            if (this.Cursor == Cursors.Hand && c.Tag != null && !(c.Tag is Dependencieslink) && Convert.ToBoolean(c.Tag))
            {
                this.GetEmbeddedContainer(e.RowIndex, e.ColumnIndex).OnClick(e.RowIndex, e.ColumnIndex);
            }

            // Link labels carry a Dependencieslink in Tag and are handled here without checking
            // the cursor.
            if (c is Label && c.Tag is Dependencieslink && ((Dependencieslink)c.Tag).IsLink)
            {
                this.GetEmbeddedContainer(e.RowIndex, e.ColumnIndex).OnClick(e.RowIndex, e.ColumnIndex);
            }
        }

        /// <summary>
        /// The grid uses EditProgrammatically, so a click does not toggle a checkbox by itself;
        /// this override flips the value directly, and the value change then reaches
        /// OnCellValueChanged. Base is not called, so CellMouseClick subscribers are not raised.
        /// </summary>
        protected override void OnCellMouseClick(DataGridViewCellMouseEventArgs e)
        {
            if (this.Rows.Count >= e.RowIndex && e.RowIndex >= 0 && this.Rows[e.RowIndex].Cells.Count >= e.ColumnIndex)
            {
                DataGridViewCell cell = this.Rows[e.RowIndex].Cells[e.ColumnIndex];

                if (cell is DataGridViewCheckBoxCell && !cell.ReadOnly)
                {
                    ((DataGridViewCheckBoxCell)cell).Value = !Convert.ToBoolean(((DataGridViewCheckBoxCell)cell).Value);
                }
                else
                {
                    // Reached for read-only checkbox cells; other cell types fall through
                    // silently.
                    if (cell is DataGridViewCheckBoxCell && !this.HideStandardReadonlyPopupMessage)
                    {
                        Global.MsgBox(this.TopLevelControl as Form, Global.Language.GetVariable("CONFIG_REQUIRED_DIALOG"));
                    }
                }

                // Deselects the clicked cell so no highlight is left behind.
                cell.Selected = false;
            }
        }

        /// <summary>
        /// After the base handling, focus moves forward to the next tab stop in the form, wrapping
        /// around; the grid itself has TabStop off, so it does not keep focus.
        /// </summary>
        protected override void OnCellMouseDown(DataGridViewCellMouseEventArgs e)
        {
            base.OnCellMouseDown(e);
            this.TopLevelControl.SelectNextControl(this, true, true, false, true);
        }

        /// <summary>
        /// Header rows arrive as -1, which never matches a registration because the Rows indexer
        /// rejects negative indices at registration time.
        /// </summary>
        protected override void OnCellMouseEnter(DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < this.Rows.Count)
            {
                if (this.GetEmbeddedControl(e.ColumnIndex, e.RowIndex) != null)
                {
                    Object cellValue = this.GetEmbeddedControl(e.ColumnIndex, e.RowIndex).Tag;
                    // The hand cursor is shown for a Dependencieslink with IsLink set or for a
                    // boolean true Tag, the same two cases OnCellClick acts on.
                    if (cellValue is DetailList.Dependencieslink && ((DetailList.Dependencieslink)cellValue).IsLink || cellValue is bool && Convert.ToBoolean(cellValue))
                    {
                        this.Cursor = Cursors.Hand;
                    }
                }

                EmbeddedControl c = this.GetEmbeddedContainer(e.RowIndex, e.ColumnIndex);

                if (c != null)
                {
                    c.OnEnter(e.RowIndex, e.ColumnIndex);
                }
            }

            base.OnCellMouseEnter(e);
        }

        /// <summary>
        /// The cursor is reset on every leave so the hand from one link cell does not carry over to
        /// the next cell.
        /// </summary>
        protected override void OnCellMouseLeave(DataGridViewCellEventArgs e)
        {
            this.Cursor = Cursors.Default;

            EmbeddedControl c = this.GetEmbeddedContainer(e.RowIndex, e.ColumnIndex);

            if (c != null)
            {
                c.OnLeave(e.RowIndex, e.ColumnIndex);
            }

            base.OnCellMouseLeave(e);
        }

        /// <summary>
        /// Base is not called, so CellValueChanged subscribers are not raised; only cells whose
        /// registered control is a CheckBox react, and they raise the click callbacks.
        /// </summary>
        protected override void OnCellValueChanged(DataGridViewCellEventArgs e)
        {
            if (this.GetEmbeddedControl(e.ColumnIndex, e.RowIndex) is CheckBox)
            {
                this.GetEmbeddedContainer(e.RowIndex, e.ColumnIndex).OnClick(e.RowIndex, e.ColumnIndex);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            this.TopLevelControl.SelectNextControl(this, true, true, false, true);
        }

        /// <summary>
        /// Both branches pass false to the base, so no cell can ever become selected; non-checkbox
        /// cells also push focus on to the next control.
        /// </summary>
        protected override void SetSelectedCellCore(int columnIndex, int rowIndex, bool selected)
        {
            if (this.Rows[rowIndex].Cells[columnIndex] is DataGridViewCheckBoxCell)
            {
                base.SetSelectedCellCore(columnIndex, rowIndex, false);
            }
            else
            {
                base.SetSelectedCellCore(columnIndex, rowIndex, false);

                // TopLevelControl is null until the grid is placed on a form, and selection can be
                // set before that.
                if (this.TopLevelControl != null)
                {
                    this.TopLevelControl.SelectNextControl(this, true, true, false, true);
                }
            }
        }

        /// <summary>
        /// Having a DataError handler stops the grid from showing its default error dialog; the
        /// empty body takes no other action.
        /// </summary>
        private void DetailList_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
        }

        /// <summary>
        /// Row-first counterpart of GetEmbeddedControl that returns the whole entry so its
        /// callbacks can be raised; null when the cell has no registration.
        /// </summary>
        private EmbeddedControl GetEmbeddedContainer(int row, int col)
        {
            foreach (var ec in this._embeddedControls)
            {
                if (((EmbeddedControl)ec).Row == row && ((EmbeddedControl)ec).Column == col)
                {
                    return (EmbeddedControl)ec;
                }
            }

            return null;
        }

        #region Component Designer generated code

        /// <summary>
        /// EditProgrammatically keeps cells from entering edit mode on click, which is why
        /// OnCellMouseClick toggles checkboxes by hand.
        /// </summary>
        private void InitializeComponent()
        {
            this.AllowUserToAddRows = false;
            this.AllowUserToDeleteRows = false;
            this.AllowUserToResizeRows = false;
            this.BackgroundColor = Color.White;
            this.CellBorderStyle = DataGridViewCellBorderStyle.None;
            this.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            this.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            this.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.DataError += this.DetailList_DataError;
            this.EditMode = DataGridViewEditMode.EditProgrammatically;
            this.ReadOnly = false;
            this.RowHeadersVisible = false;
            this.StandardTab = true;
            this.TabStop = false;
            this.RowTemplate.Height = 20;
        }
        #endregion Component Designer generated code
    }
}
