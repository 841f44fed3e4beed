/*
 * Equality comparer for RuntimeTypeHandle keys that uses the handle's own Equals and GetHashCode,
 * exposed as one shared Instance.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.SocketService
{
    internal sealed class RuntimeTypeHandleComparer : IEqualityComparer<RuntimeTypeHandle>
    {
        public static readonly RuntimeTypeHandleComparer Instance = new RuntimeTypeHandleComparer();

        public bool Equals(RuntimeTypeHandle x, RuntimeTypeHandle y)
        {
            return x.Equals(y);
        }

        public int GetHashCode(RuntimeTypeHandle obj)
        {
            return obj.GetHashCode();
        }
    }
}
