using C1.Silverlight.RichTextBox.Documents;

namespace C1.Silverlight.RichTextBox
{
    /// <summary>
    /// A collapsed border between two table slots: the cell whose side it is, and its thickness.
    /// </summary>
    internal class BorderSide
    {
        public BorderSide(C1TableCell source, double thickness)
        {
            Source = source;
            Thickness = thickness;
        }

        public C1TableCell Source { get; private set; }

        public double Thickness { get; private set; }
    }
}
