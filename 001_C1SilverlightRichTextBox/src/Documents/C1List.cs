namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// A block of list items, one under the other.
    /// </summary>
    public class C1List : C1Block
    {
    }
}
