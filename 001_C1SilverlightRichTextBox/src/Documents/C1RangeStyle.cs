namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// A style laid over a range of the document (a spelling error's underline, a highlight);
    /// without a style the range is drawn as its elements are.
    /// </summary>
    public class C1RangeStyle
    {
        public C1RangeStyle(C1TextRange range)
            : this(range, null)
        {
        }

        public C1RangeStyle(C1TextRange range, C1TextElementStyle style)
        {
            Range = range;
            Style = style;
        }

        public C1TextRange Range { get; private set; }

        public C1TextElementStyle Style { get; private set; }
    }
}
