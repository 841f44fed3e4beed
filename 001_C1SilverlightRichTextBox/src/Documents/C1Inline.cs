namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// An element that flows within a line: a run of text or an element of the user interface.
    /// </summary>
    public abstract class C1Inline : C1TextElement
    {
    }
}
