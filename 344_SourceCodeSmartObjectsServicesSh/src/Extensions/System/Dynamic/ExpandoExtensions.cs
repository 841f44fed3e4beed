using System.Collections.Generic;
using System.Dynamic;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Dynamic
{
    /// <summary>
    /// Contains extensions to manipulate the Expando dynamic object.
    /// </summary>
    public static class ExpandoExtensions
    {
        /// <summary>
        /// Clones the specified source expando object.
        /// </summary>
        /// <param name="sourceExpandoObject">The source expando object.</param>
        /// <returns>A copy of the source expando object</returns>
        public static ExpandoObject Clone(this ExpandoObject sourceExpandoObject)
        {
            // Every value is converted with ToString(), so the copy holds strings only. Nested
            // objects become their type name or their ToString text. A null value throws here.
            ExpandoObject sourceExpando = sourceExpandoObject;

            var tempDict = new Dictionary<string, object>();
            foreach (var item in sourceExpando)
            {
                var key = item.Key;
                var oldValue = item.Value.ToString();
                tempDict.Add(key, oldValue);
            }
            // Because every value is now a string, ToExpandoObject adds nothing nested, and the
            // result has a single level.
            var newExpando = tempDict.ToExpandoObject();

            return newExpando;
        }
    }
}
