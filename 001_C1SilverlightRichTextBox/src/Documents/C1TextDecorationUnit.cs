namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// The unit of a text decoration's thickness and offset: the font's size, pixels, or the
    /// thickness of the decoration's line.
    /// </summary>
    public enum C1TextDecorationUnit
    {
        Font,
        Pixel,
        Line,
    }
}
