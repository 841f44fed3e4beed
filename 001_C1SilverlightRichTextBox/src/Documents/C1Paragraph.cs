namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// A block of inlines, laid out into lines.
    /// </summary>
    public class C1Paragraph : C1Block
    {
    }
}
