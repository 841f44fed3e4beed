/*
 * Sorts SmartObjects by the text value of one named property, using ordinal comparison, so it can
 * be handed to any sort that takes an IComparer.
 */
using System;
using System.Collections.Generic;
using SourceCode.SmartObjects.Client;

namespace SmartObjectService.Web.Extensions
{
    public class SmartObjectPropertyValueComparer : IComparer<SmartObject>
    {
        private readonly string _propertyName;

        public SmartObjectPropertyValueComparer(String propertyName)
        {
            _propertyName = propertyName;
        }

        public int Compare(SmartObject x, SmartObject y)
        {
            var val1 = x.Properties[_propertyName].Value;
            var val2 = y.Properties[_propertyName].Value;

            // Ordinal comparison goes by character codes, so "Zeta" sorts before "alpha" because
            // 'Z' (90) is less than 'a' (97); a null value sorts before any string.
            return String.CompareOrdinal(val1, val2);
        }
    }
}
