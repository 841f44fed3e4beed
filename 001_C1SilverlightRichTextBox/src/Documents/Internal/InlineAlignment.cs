namespace C1.Silverlight.RichTextBox.Documents.Internal
{
    /// <summary>
    /// How a piece of a line is drawn against the line: pieces on the baseline share one text
    /// block, the others are drawn on their own.
    /// </summary>
    internal enum InlineAlignment
    {
        Baseline,
        Shifted,
    }
}
