using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
namespace C1.Silverlight.RichTextBox
{
    /// <summary>
    /// A text box class which does not handle key events
    /// on certain Ctrl shortcuts, so they can be processed
    /// by the parent RichTextBox class.
    /// </summary>
    internal class FilteredTextBox : TextBox
    {
        /// <summary>
        /// Shortcuts added to Filter are not handled here, so they can reach the parent rich text
        /// box.
        /// </summary>
        public FilteredTextBox()
        {
            Filter = new List<Shortcut>();
        }

        public List<Shortcut> Filter { get; private set; }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            var shortcut = new Shortcut(Keyboard.Modifiers, e.Key);
            // Matching uses the modifiers held right now together with the key, so Ctrl+B and
            // Ctrl+Shift+B are different entries.
            if (!Filter.Contains(shortcut))
            {
                base.OnKeyDown(e);
            }
        }
    }
}
