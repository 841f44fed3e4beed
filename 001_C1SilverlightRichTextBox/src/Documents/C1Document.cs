using System;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// The root of a rich text: it raises TextChanging before each change of its elements, where
    /// the history records how to undo it, and TextChanged after.
    /// </summary>
    public class C1Document : C1TextElement
    {
        public event EventHandler<C1TextChangedEventArgs> TextChanging;

        public event EventHandler<C1TextChangedEventArgs> TextChanged;

        internal void OnTextChanging(C1TextChangedEventArgs e)
        {
            if (TextChanging != null)
            {
                TextChanging(this, e);
            }
        }

        internal void OnTextChanged(C1TextChangedEventArgs e)
        {
            if (TextChanged != null)
            {
                TextChanged(this, e);
            }
        }
    }
}
