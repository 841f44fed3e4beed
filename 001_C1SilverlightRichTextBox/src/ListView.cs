using C1.Silverlight.RichTextBox.Documents;

namespace C1.Silverlight.RichTextBox
{
    /// <summary>
    /// The view of a list: its items are blocks, each flowed on lines of its own under the one
    /// before, as a flow view lays out the blocks it holds.
    /// </summary>
    internal class ListView : FlowView
    {
        public ListView(ViewManager documentView, C1TextElement element)
            : base(documentView, element)
        {
        }
    }
}
