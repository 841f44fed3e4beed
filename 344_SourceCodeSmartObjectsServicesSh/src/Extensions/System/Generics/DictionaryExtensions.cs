/*
 * Converts a string-keyed dictionary into an ExpandoObject. Nested dictionaries become nested
 * expandos, including dictionaries held directly in a collection, and every other ICollection
 * becomes a List<object>.
 */
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics
{
    public static class DictionaryExtensions
    {
        public static ExpandoObject ToExpandoObject(this IDictionary<string, object> dictionary)
        {
            ExpandoObject expando = new ExpandoObject();
            IDictionary<string, object> expandoDictionary = expando;

            foreach (KeyValuePair<string, object> keyValuePair in dictionary)
            {
                // The dictionary test must come first, because a dictionary is also an ICollection
                // and would otherwise become a list of key-value pairs.
                if (keyValuePair.Value is IDictionary<string, object>)
                {
                    ExpandoObject expandoChild = ((IDictionary<string, object>)keyValuePair.Value).ToExpandoObject();
                    expandoDictionary.Add(keyValuePair.Key, expandoChild);
                }
                else if (keyValuePair.Value is ICollection)
                {
                    List<object> itemList = new List<object>();
                    foreach (var item in (ICollection)keyValuePair.Value)
                    {
                        if (item is IDictionary<string, object>)
                        {
                            ExpandoObject expandoItem = ((IDictionary<string, object>)item).ToExpandoObject();
                            itemList.Add(expandoItem);
                        }
                        else
                        {
                            // Items that are not dictionaries, including nested collections, are
                            // copied as they are, without recursion.
                            itemList.Add(item);
                        }
                    }

                    expandoDictionary.Add(keyValuePair.Key, itemList);
                }
                else
                {
                    // Null values fail both type tests and land here unchanged.
                    expandoDictionary.Add(keyValuePair);
                }
            }

            return expando;
        }
    }
}
