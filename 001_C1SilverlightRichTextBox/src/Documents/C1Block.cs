namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// An element that stands on lines of its own: a paragraph, a list and its items, a table and
    /// its cells. Its text alignment is taken by the blocks inside it.
    /// </summary>
    public abstract class C1Block : C1TextElement
    {
        public static readonly StyleProperty TextIndentProperty = new StyleProperty("TextIndent", 0.0, false, true);
        public static readonly StyleProperty TextAlignmentProperty = new StyleProperty("TextAlignment", C1TextAlignment.Left, true, true);

        public double TextIndent { get { return GetValue<double>(TextIndentProperty); } set { SetValue(TextIndentProperty, value); } }

        public C1TextAlignment TextAlignment { get { return GetValue<C1TextAlignment>(TextAlignmentProperty); } set { SetValue(TextAlignmentProperty, value); } }
    }
}
