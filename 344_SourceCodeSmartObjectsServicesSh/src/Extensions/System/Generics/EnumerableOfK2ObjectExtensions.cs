using System;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics
{
    /// <summary>
    /// Contains extensions for enumerables of IK2Field
    /// </summary>
    public static class EnumerableOfK2ObjectExtensions
    {
        /// <summary>
        /// Determines whether a field with the given property value exists in the specified k2 fields.
        /// </summary>
        /// <param name="k2Fields">The k2 fields.</param>
        /// <param name="searchProperty">The search property.</param>
        /// <param name="propertyValue">The property value.</param>
        /// <returns>
        ///   <c>true</c> if a field in the specified k2 fields has the property value; otherwise, <c>false</c>.
        /// </returns>
        public static bool FieldExistsInCollection(this IList<IK2Field> k2Fields, string searchProperty, string propertyValue)
        {
            // Fields that lack the property, or whose TryGetProperty fails, are skipped. The match
            // ignores case, and the loop stops at the first hit.
            foreach (IK2Field field in k2Fields)
            {
                string parameterValue;
                if (field.TryGetProperty(searchProperty, out parameterValue) && parameterValue.Equals(propertyValue, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
