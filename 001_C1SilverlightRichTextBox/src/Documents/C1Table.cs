using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// A block of rows of cells. Its columns give widths and backgrounds; its borders are drawn
    /// apart around each cell, with the border spacing between them, or collapsed into one line
    /// between neighbours.
    /// </summary>
    public class C1Table : C1Block
    {
        public static readonly StyleProperty BorderCollapseProperty = new StyleProperty("BorderCollapse", false, false, true);
        public static readonly StyleProperty BorderSpacingProperty = new StyleProperty("BorderSpacing", null, false, true);

        private ObservableCollection<C1TableColumn> _columns;

        /// <summary>Raised when a column is added, removed or changed.</summary>
        public event EventHandler ColumnsChanged;

        /// <summary>The columns, made on first use.</summary>
        public Collection<C1TableColumn> Columns
        {
            get
            {
                if (_columns == null)
                {
                    _columns = new ObservableCollection<C1TableColumn>();
                    _columns.CollectionChanged += (s, e) => OnColumnsChanged();
                }
                return _columns;
            }
        }

        public bool BorderCollapse { get { return GetValue<bool>(BorderCollapseProperty); } set { SetValue(BorderCollapseProperty, value); } }

        public Size BorderSpacing { get { return GetValue<Size>(BorderSpacingProperty); } set { SetValue(BorderSpacingProperty, value); } }

        internal void OnColumnsChanged()
        {
            if (ColumnsChanged != null)
            {
                ColumnsChanged(this, EventArgs.Empty);
            }
        }
    }
}
