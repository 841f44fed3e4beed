using System.Windows;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// A block that hosts an element of the user interface on a line of its own. Like the inline
    /// container, its content is the one element.
    /// </summary>
    public class C1BlockUIContainer : C1Block
    {
        public FrameworkElement Child { get; set; }

        public override C1TextPointer ContentEnd
        {
            get { return new C1TextPointer(this, Child == null ? 0 : 1); }
        }

        public override C1TextElement Clone()
        {
            var copy = (C1BlockUIContainer)ShallowClone();
            copy.Child = Child;
            return copy;
        }

        internal override object GetContent(int index)
        {
            return index == 0 ? Child : null;
        }
    }
}
