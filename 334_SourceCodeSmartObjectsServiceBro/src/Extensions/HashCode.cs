/*
 * Builds hash codes by starting from 17 and, for each value, multiplying by 31 and adding its
 * default hash, so the order of chained calls changes the result.
 */
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.SmartObjects.ServiceBrokerStore.Extensions
{
    internal static class HashCode
    {
        public const int Start = 17;

        public static int Hash<T>(this int hash, T obj)
        {
            var h = EqualityComparer<T>.Default.GetHashCode(obj);
            return hash * 31 + h;
        }

        public static int HashEnumerable<T>(this int hash, IEnumerable<T> collection)
        {
            // Null and empty collections both add the hash of a null reference, which is 0, so
            // 17.HashEnumerable(empty) is 527.
            if (collection == null || !collection.Any())
            {
                return hash.Hash(null as IEnumerable<T>);
            }
            foreach (var item in collection)
            {
                hash = hash.Hash(item);
            }
            return hash;
        }
    }
}
