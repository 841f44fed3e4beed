/*
 * Helpers for untyped sequences. One copies a sequence into an array whose element type is found
 * by reflection; the other reads just the first item. Both return null for a null input.
 */
namespace SourceCode.SmartObjects.Services.Endpoints.Common.Extensions
{
    using System;
    using System.Collections;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;

    public static class IEnumerableExtensions
    {
        /// <summary>
        ///     Convert an enumerable into a array.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Enumerable can be null so it is valid."), SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Enumerable can be null so it is valid.")]
        public static object ConvertEnumerableToArray(this IEnumerable enumerable)
        {
            if (enumerable == null)
            {
                return null;
            }

            // GetArrayOrEnumerableElementType decides the element type, and Array.SetValue below
            // throws if an item can't be stored as that type.
            Type type = enumerable.GetType().GetArrayOrEnumerableElementType();

            // The sequence is enumerated here only to count it, then enumerated again in the loop.
            // It must therefore yield the same items both times, or the indexes won't fit the
            // array.
            object[] castedValue = enumerable.Cast<object>().ToArray();
            // An empty sequence yields a zero-length array, not null.
            Array array = Array.CreateInstance(type, castedValue.Count());
            int idx = 0;
            foreach (object value in enumerable)
            {
                array.SetValue(value, idx);
                idx++;
            }

            return array;
        }

        /// <summary>
        ///     Get the first element of a enumerable. If enumerable is null the return value will also be null.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Null check is done."), SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Null check is done.")]
        public static object GetFirstElement(this IEnumerable enumerable)
        {
            if (enumerable != null)
            {
                IEnumerator enumerator = enumerable.GetEnumerator();
                // An empty sequence and a null first item both give null, so callers can't tell
                // these apart.
                if (enumerator.MoveNext())
                {
                    return enumerator.Current;
                }
            }

            return null;
        }
    }
}
