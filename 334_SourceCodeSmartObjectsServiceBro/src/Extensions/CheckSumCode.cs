/*
 * Folds ICheckSum values into a running checksum by multiplying by 31 and adding, the same step
 * Hash uses, so model types can chain Hash and CheckSum calls from 17.
 */
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.ServiceBrokerStore.Model;

namespace SourceCode.SmartObjects.ServiceBrokerStore.Extensions
{
    public static class CheckSumCode
    {
        public const int Start = 17;

        /// <summary>
        /// A null obj adds the default comparer's hash of null, which is 0, so 17.CheckSum(null) is
        /// 527; otherwise the object's own GetCheckSum is folded in.
        /// </summary>
        public static int CheckSum<T>(this int checkSum, T obj) where T : ICheckSum => checkSum * 31 + (obj == null ? EqualityComparer<T>.Default.GetHashCode(obj) : obj.GetCheckSum());

        public static int CheckSumEnumerable<T>(this int checkSum, IEnumerable<T> collection) where T : ICheckSum
        {
            // Null and empty collections both add 0, which matches SequenceEqualWithNullCheck
            // treating them as equal.
            if (collection == null || !collection.Any())
            {
                return checkSum.Hash(default(IEnumerable<T>));
            }
            foreach (var item in collection)
            {
                checkSum = checkSum.CheckSum(item);
            }
            return checkSum;
        }
    }
}
