namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// A position that follows the changes of its document, as an AutoTextRange's start does: text
    /// inserted at it goes after it.
    /// </summary>
    public class AutoTextPosition
    {
        private readonly AutoTextRange _range;

        public AutoTextPosition(C1TextPointer position)
        {
            _range = new AutoTextRange(new C1TextRange(position));
        }

        public C1TextPointer Value
        {
            get { return _range.Value.Start; }
        }

        public static implicit operator C1TextPointer(AutoTextPosition position)
        {
            return position == null ? null : position.Value;
        }
    }
}
