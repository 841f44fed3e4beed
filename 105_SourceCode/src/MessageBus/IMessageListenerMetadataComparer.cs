/*
 * Orders listener metadata by ascending Priority, then by identity hash code, so two distinct
 * entries never compare as equal. The shared Instance avoids creating a comparer for each use.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace SourceCode.MessageBus
{
    /// <summary>
    /// Orders listener metadata by Priority; a null entry sorts first.
    /// </summary>
    public class IMessageListenerMetadataComparer : IComparer<IMessageListenerMetadata>
    {
        public static readonly IMessageListenerMetadataComparer Instance = new IMessageListenerMetadataComparer();

        public int Compare(IMessageListenerMetadata x, IMessageListenerMetadata y)
        {
            if (x == null && y == null)
                return 0;
            if (x == null)
                return -1;
            if (y == null)
                return 1;
            int result = x.Priority.CompareTo(y.Priority);
            // Equal priorities on different objects fall back to identity hash codes. If even
            // those collide, 1 is returned, so the result is still non-zero.
            if (result == 0 && !ReferenceEquals(x, y))
                result = RuntimeHelpers.GetHashCode(x).CompareTo(RuntimeHelpers.GetHashCode(y));
            return (result == 0 && !ReferenceEquals(x, y)) ? 1 : result;
        }
    }
}
