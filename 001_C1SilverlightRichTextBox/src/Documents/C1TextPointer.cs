using System;
using System.Collections.Generic;
using System.Linq;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// A position in a document: an element and an offset in its content (a character of a run,
    /// a child of a container). Positions are counted over the document's symbols: each element
    /// is its start tag, its content and its end tag, so moving into or out of an element is one
    /// step, as is each character.
    /// </summary>
    public class C1TextPointer : IComparable<C1TextPointer>
    {
        public C1TextPointer(C1TextElement element, int offset)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            Element = element;
            Offset = offset;
        }

        public C1TextElement Element { get; private set; }

        public int Offset { get; private set; }

        /// <summary>The side the position keeps to where one position ends a line and starts the next.</summary>
        public LogicalDirection LogicalDirection { get; set; }

        /// <summary>Negative where this position is before the other, 0 where they are the same, positive after.</summary>
        public int CompareTo(C1TextPointer other)
        {
            return -GetOffsetToPosition(other);
        }

        /// <summary>The number of symbols from this position to the other (negative before it).</summary>
        public int GetOffsetToPosition(C1TextPointer position)
        {
            return position.Symbol - Symbol;
        }

        /// <summary>The position the given number of symbols away, in the same document.</summary>
        public C1TextPointer GetPositionAtOffset(int offset)
        {
            C1TextElement root = Element.Root;
            int target = Symbol + offset;
            if (target < 1 || target > root.SymbolLength + 1)
            {
                throw new ArgumentOutOfRangeException("offset");
            }
            return Find(root, 0, target);
        }

        /// <summary>
        /// The position the given number of symbols away, or null past either end of the
        /// document, counting only the symbols the filter
        /// takes (C1TextRange.TextTagFilter: the characters) and stepping over the others.
        /// </summary>
        public C1TextPointer GetPositionAtOffset(int offset, Predicate<object> filter)
        {
            var root = Element.Root;
            var symbols = new C1TextRange(root.ContentStart, root.ContentEnd).Symbols.ToList();
            int index = Symbol - 1;
            int step = Math.Sign(offset);
            for (int counted = 0; counted < Math.Abs(offset); index += step)
            {
                int symbol = step > 0 ? index : index - 1;
                if (symbol < 0 || symbol >= symbols.Count)
                {
                    return null;
                }
                if (filter(symbols[symbol]))
                {
                    counted++;
                }
            }
            return GetPositionAtOffset(index - (Symbol - 1));
        }

        /// <summary>This position and each after it, one symbol at a time, to the end of the document.</summary>
        public IEnumerable<C1TextPointer> Enumerate()
        {
            int last = Element.Root.SymbolLength + 1 - Symbol;
            for (int offset = 0; offset <= last; offset++)
            {
                yield return GetPositionAtOffset(offset);
            }
        }

        /// <summary>The offset of the position in the text of its document, as the rich text box counts it.</summary>
        public int TextOffset
        {
            get { return new C1TextRange(Element.Root.ContentStart, this).Text.Length; }
        }

        /// <summary>The symbols before this position, the root's start tag being the first.</summary>
        internal int Symbol
        {
            get { return Start(Element) + 1 + Element.SymbolsBefore(Offset); }
        }

        private static int Start(C1TextElement element)
        {
            return element.Parent == null ? 0 : new C1TextPointer(element.Parent, element.Index).Symbol;
        }

        private static C1TextPointer Find(C1TextElement element, int start, int target)
        {
            if (element.Children.Count == 0)
            {
                return new C1TextPointer(element, target - start - 1);
            }
            int cursor = start + 1;
            for (int i = 0; i < element.Children.Count; i++)
            {
                if (target == cursor)
                {
                    return new C1TextPointer(element, i);
                }
                int size = element.Children[i].SymbolLength + 2;
                if (target < cursor + size)
                {
                    return Find(element.Children[i], cursor, target);
                }
                cursor += size;
            }
            return new C1TextPointer(element, element.Children.Count);
        }

        public static bool operator <(C1TextPointer left, C1TextPointer right)
        {
            return left.GetOffsetToPosition(right) > 0;
        }

        public static bool operator >(C1TextPointer left, C1TextPointer right)
        {
            return left.GetOffsetToPosition(right) < 0;
        }

        public static bool operator <=(C1TextPointer left, C1TextPointer right)
        {
            return left.GetOffsetToPosition(right) >= 0;
        }

        public static bool operator >=(C1TextPointer left, C1TextPointer right)
        {
            return left.GetOffsetToPosition(right) <= 0;
        }

        public static bool operator ==(C1TextPointer left, C1TextPointer right)
        {
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        public static bool operator !=(C1TextPointer left, C1TextPointer right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            var other = obj as C1TextPointer;
            return other != null && ReferenceEquals(other.Element, Element) && other.Offset == Offset;
        }

        public override int GetHashCode()
        {
            return Element.GetHashCode() ^ Offset;
        }
    }
}
