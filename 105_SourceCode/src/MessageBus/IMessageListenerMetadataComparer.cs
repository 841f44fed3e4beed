using System.Collections.Generic;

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
            return x.Priority.CompareTo(y.Priority);
        }
    }
}
