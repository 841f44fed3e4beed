namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// How the lines of a block are placed across its width.
    /// </summary>
    public enum C1TextAlignment
    {
        Left,
        Right,
        Center,
        Justify,
    }
}
