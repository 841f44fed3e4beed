/*
 * Flattens a dictionary into alternating key and value items, so {ID: 7, Value: "x"} becomes [ID,
 * 7, Value, "x"]. This is the argument form the Dac execute calls in K2DbContext receive.
 */
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.WebApiSettings.Extensions
{
    internal static class IDictionaryExtensions
    {
        internal static IList<object> ToFlatObjectList<TKey, TValue>(this IDictionary<TKey, TValue> dictionary)
        {
            if (typeof(TValue) is IEnumerable<TValue>) {
                // We currently don't handle arrays
                return null;
            }

            var flatList = new List<object>();

            foreach (var kvp in dictionary) {
                flatList.Add(kvp.Key);
                flatList.Add(kvp.Value);
            }

            return flatList;
        }
    }
}
