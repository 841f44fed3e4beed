/*
 * Generic helpers for sequences, objects and strings: splitting a sequence into arrays of a fixed
 * size, converting an object to a target type by casting or through type converters, and cutting a
 * string into pieces of a fixed length. DependencyResolver.TryGet uses TryConvert to turn a stored
 * value into the requested type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SourceCode.Sync.Extensions
{
    /// <summary />
    public static class SyncExtensions
    {
        /// <summary />
        public static IEnumerable<IEnumerable<T>> Batch<T>(this IEnumerable<T> items, int maxItems)
        {
            if (items == null)
            {
                yield break;
            }

            // A non-positive maxItems means a single batch that holds everything, and Count()
            // enumerates the source one extra time before batching starts. An empty source yields
            // no batches.
            int arraySize = (maxItems > 0) ? maxItems : items.Count();

            using (IEnumerator<T> iter = items.GetEnumerator())
            {
                while (iter.MoveNext())
                {
                    // Each batch starts from the element MoveNext has just produced and then fills
                    // up to arraySize; 7 items with maxItems 3 give batches of length 3, 3 and 1.
                    int length = 1;
                    var array = new T[arraySize];
                    array[0] = iter.Current;
                    for (int i = 1; (i < arraySize) && iter.MoveNext(); i++)
                    {
                        array[i] = iter.Current;
                        length++;
                    }

                    // Only the last batch can be short, and it is trimmed so that no default slots
                    // follow its items.
                    if (length < arraySize)
                    {
                        Array.Resize(ref array, length);
                    }

                    yield return array;
                }
            }
        }

        /// <summary />
        public static T TryConvert<T>(this object value)
        {
            if (value == null)
            {
                return default(T);
            }

            // A blank or whitespace string requested as any type other than string becomes
            // default(T) and never reaches a converter, so "" requested as int gives 0.
            if (value is string && typeof(T) != value.GetType() && string.IsNullOrWhiteSpace(TryConvert<string>(value)))
            {
                return default(T);
            }

            if (value is T)
            {
                return (T)value;
            }

            try
            {
                if (typeof(T) is IConvertible)
                {
                    return (T)Convert.ChangeType(value, typeof(T));
                }
            }
            catch (InvalidCastException) { }
            catch (FormatException) { }

            // The source type's converter is tried first and the target type's converter second;
            // if neither can convert, NotSupportedException is thrown.
            var converter = TypeDescriptor.GetConverter(value.GetType());
            if (converter != null && converter.CanConvertTo(typeof(T)))
            {
                return (T)converter.ConvertTo(value, typeof(T));
            }

            converter = TypeDescriptor.GetConverter(typeof(T));
            if (converter != null && converter.CanConvertFrom(value.GetType()))
            {
                return (T)converter.ConvertFrom(value);
            }

            throw new NotSupportedException();
        }

        /// <summary />
        public static IEnumerable<string> SplitBy(this string str, int chunkLength)
        {
            // Null, empty or a non-positive length yields the input once, unchanged.
            if (string.IsNullOrEmpty(str) || chunkLength <= 0)
            {
                yield return str;
                yield break;
            }

            int i = 0;
            while (i < str.Length)
            {
                // Math.Min shortens the last piece, so "abcdefg" split by 3 gives "abc", "def" and
                // "g".
                yield return str.Substring(i, Math.Min(str.Length - i, chunkLength));
                i += chunkLength;
            }
        }
    }
}
