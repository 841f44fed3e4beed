using System;
using System.Collections.Generic;
using System.Linq;
using C1.Silverlight.RichTextBox.Documents;

namespace C1.Silverlight.RichTextBox
{
    /// <summary>
    /// Searches over lists of items that cover ranges of a document, kept sorted by their start.
    /// </summary>
    internal static class Algorithms
    {
        /// <summary>
        /// The index of the last item that starts at or before the position, or -1 when every
        /// item starts after it.
        /// </summary>
        public static int FindValue<T>(IList<T> items, Func<T, C1TextPointer> getStart, Func<T, C1TextPointer> getEnd, C1TextPointer position)
        {
            int low = 0;
            int high = items.Count - 1;
            int found = -1;
            while (low <= high)
            {
                int middle = (low + high) / 2;
                if (getStart(items[middle]).GetOffsetToPosition(position) >= 0)
                {
                    found = middle;
                    low = middle + 1;
                }
                else
                {
                    high = middle - 1;
                }
            }
            return found;
        }

        /// <summary>
        /// The index of the last item that starts at or before the value, or -1 when every item
        /// starts after it.
        /// </summary>
        public static int FindValue<T, V>(IList<T> items, Func<T, V> getStart, Func<T, V> getEnd, V value)
            where V : struct, IComparable<V>
        {
            int low = 0;
            int high = items.Count - 1;
            int found = -1;
            while (low <= high)
            {
                int middle = (low + high) / 2;
                if (getStart(items[middle]).CompareTo(value) <= 0)
                {
                    found = middle;
                    low = middle + 1;
                }
                else
                {
                    high = middle - 1;
                }
            }
            return found;
        }

        /// <summary>The items, in order, that overlap the span from start to end (ends included).</summary>
        public static IEnumerable<T> FindRange<T>(IList<T> items, Func<T, double> getStart, Func<T, double> getEnd, double start, double end)
        {
            return items.Where(item => getStart(item) <= end && getEnd(item) >= start);
        }

        /// <summary>
        /// Cuts a sequence into runs of neighbours: two neighbours stay in one run while the
        /// predicate holds for them.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> GroupSequences<T>(IEnumerable<T> items, Func<T, T, bool> sameGroup)
        {
            var group = new List<T>();
            foreach (T item in items)
            {
                if (group.Count > 0 && !sameGroup(group[group.Count - 1], item))
                {
                    yield return group;
                    group = new List<T>();
                }
                group.Add(item);
            }
            if (group.Count > 0)
            {
                yield return group;
            }
        }
    }
}
