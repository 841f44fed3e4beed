using System;
using System.Collections.Generic;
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
    }
}
