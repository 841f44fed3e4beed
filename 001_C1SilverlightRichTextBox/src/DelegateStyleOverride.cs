/*
 * Adapts a function to IStyleOverride: GetStyles hands each range straight to the delegate given
 * at construction and returns its result unchanged.
 */
using System;
using System.Collections.Generic;
using C1.Silverlight.RichTextBox.Documents;

namespace C1.Silverlight.RichTextBox
{
    internal class DelegateStyleOverride : IStyleOverride
    {
        Func<C1TextRange, IEnumerable<C1RangeStyle>> _getStyles;

        public DelegateStyleOverride(Func<C1TextRange, IEnumerable<C1RangeStyle>> getStyles)
        {
            _getStyles = getStyles;
        }

        public IEnumerable<C1RangeStyle> GetStyles(C1TextRange range)
        {
            return _getStyles(range);
        }

        public event EventHandler<StyleOverrideChangeEventArgs> StylesChanged;
    }
}
