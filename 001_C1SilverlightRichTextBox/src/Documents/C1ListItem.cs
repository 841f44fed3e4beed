namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// An item of a list: blocks laid out like a paragraph's content.
    /// </summary>
    public class C1ListItem : C1Block
    {
    }
}
