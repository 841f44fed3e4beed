namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// The part of a document between two positions; an empty range where both are the same.
    /// </summary>
    public class C1TextRange
    {
        public C1TextRange(C1TextPointer position)
            : this(position, position)
        {
        }

        public C1TextRange(C1TextPointer start, C1TextPointer end)
        {
            Start = start;
            End = end;
        }

        public C1TextPointer Start { get; private set; }

        public C1TextPointer End { get; private set; }

        /// <summary>Whether the ranges share a position; ranges that only touch do.</summary>
        public bool Intersects(C1TextRange range)
        {
            return Start.GetOffsetToPosition(range.End) >= 0 && range.Start.GetOffsetToPosition(End) >= 0;
        }
    }
}
