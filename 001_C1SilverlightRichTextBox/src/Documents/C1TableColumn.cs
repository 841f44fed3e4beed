using System.Windows.Media;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// A column of a table: the width asked for it and the background of its cells.
    /// </summary>
    public class C1TableColumn
    {
        public C1TableColumn()
        {
            Width = C1TableLength.Auto;
        }

        public C1TableLength Width { get; set; }

        public Brush Background { get; set; }
    }
}
