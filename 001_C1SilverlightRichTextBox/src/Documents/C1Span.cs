namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// An inline that groups other inlines under one style.
    /// </summary>
    public class C1Span : C1Inline
    {
        public C1TextElementCollection Inlines
        {
            get { return Children; }
        }
    }
}
