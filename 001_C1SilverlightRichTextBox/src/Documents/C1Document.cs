namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// The root of a rich text: it raises TextChanging before each change of its elements, where
    /// the history records how to undo it, and TextChanged after (see C1TextElement).
    /// </summary>
    public class C1Document : C1TextElement
    {
    }
}
