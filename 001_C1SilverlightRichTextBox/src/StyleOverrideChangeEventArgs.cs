using System;
using C1.Silverlight.RichTextBox.Documents;

namespace C1.Silverlight.RichTextBox
{
    /// <summary>
    /// Tells that the styles a style override lays over the given range have changed.
    /// </summary>
    public class StyleOverrideChangeEventArgs : EventArgs
    {
        public StyleOverrideChangeEventArgs(C1TextRange range)
        {
            Range = range;
        }

        public C1TextRange Range { get; private set; }
    }
}
