namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// A range that follows the changes of its document: after each change its ends are moved as
    /// the change moves positions in the elements it touched. Text inserted at either end stays
    /// outside the range.
    /// </summary>
    public class AutoTextRange
    {
        public AutoTextRange(C1TextRange range)
        {
            Value = range;
            var document = range.Start.Element.Root as C1Document;
            if (document != null)
            {
                document.TextChanged += (sender, e) => Value = new C1TextRange(Move(Value.Start, e, true), Move(Value.End, e, false));
            }
        }

        public C1TextRange Value { get; private set; }

        private static C1TextPointer Move(C1TextPointer position, C1TextChangedEventArgs e, bool isStart)
        {
            System.Func<C1TextPointer, bool, C1TextPointer> map;
            if (e.PointerMap == null || !e.PointerMap.TryGetValue(position.Element, out map))
            {
                return position;
            }
            return map(position, isStart);
        }
    }
}
