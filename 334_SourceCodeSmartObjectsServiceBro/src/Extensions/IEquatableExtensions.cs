/*
 * Compares two references that may be null: two nulls are equal, a single null is not, and
 * otherwise the type's own Equals decides.
 */
using System;

namespace SourceCode.SmartObjects.ServiceBrokerStore.Extensions
{
    internal static class IEquatableExtensions
    {
        public static bool EqualsWithNullCheck<T>(this T first, T second) where T : class, IEquatable<T>
        {
            if (first == null && second == null)
            {
                return true;
            }
            if (first == null || second == null)
            {
                return false;
            }
            return first.Equals(second);
        }

    }
}
