namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// Whether an element is drawn: a hidden one keeps its room, a collapsed one takes none.
    /// </summary>
    public enum C1Visibility
    {
        Visible,
        Hidden,
        Collapsed,
    }
}
