using System;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// An inline that holds other inlines and leads to an address when followed.
    /// </summary>
    public class C1Hyperlink : C1Inline
    {
        public Uri NavigateUri { get; set; }
    }
}
