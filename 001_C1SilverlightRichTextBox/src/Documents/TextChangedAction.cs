namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// What a change did to the document.
    /// </summary>
    public enum TextChangedAction
    {
        Insert,
        Remove,
        Replace,
        StyleChange,
    }
}
