namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// Where an inline sits in its line, or a block in the room its container gives it.
    /// </summary>
    public enum C1VerticalAlignment
    {
        Baseline,
        Top,
        Middle,
        Bottom,
        Sub,
        Super,
    }
}
