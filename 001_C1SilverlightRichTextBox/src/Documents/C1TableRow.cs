namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// A row of a table: its cells, left to right.
    /// </summary>
    public class C1TableRow : C1Block
    {
    }
}
