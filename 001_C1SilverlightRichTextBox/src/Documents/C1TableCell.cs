namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// A cell of a table row, holding blocks; it may span several columns and rows.
    /// </summary>
    public class C1TableCell : C1Block
    {
        private int _rowSpan = 1;
        private int _columnSpan = 1;

        public int RowSpan
        {
            get { return _rowSpan; }
            set { _rowSpan = System.Math.Max(1, value); }
        }

        public int ColumnSpan
        {
            get { return _columnSpan; }
            set { _columnSpan = System.Math.Max(1, value); }
        }
    }
}
