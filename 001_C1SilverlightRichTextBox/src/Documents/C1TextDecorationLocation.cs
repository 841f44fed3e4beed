namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// Where a text decoration is drawn across the text.
    /// </summary>
    public enum C1TextDecorationLocation
    {
        Underline,
        OverLine,
        Strikethrough,
        Baseline,
        Line,
    }
}
