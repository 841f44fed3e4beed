/*
 * Orders SmartObjects by the string value of one named property, using ordinal comparison.
 */
using SourceCode.SmartObjects.Client;
using System.Collections.Generic;

namespace SmartObjectService.Web.Extensions
{
    public class SmartObjectPropertyValueComparer : IComparer<SmartObject>
    {
        private readonly string _propertyName;

        public SmartObjectPropertyValueComparer(string propertyName)
        {
            _propertyName = propertyName;
        }

        public int Compare(SmartObject x, SmartObject y)
        {
            var xCompareKey = x.Properties[_propertyName].Value;
            var yCompareKey = y.Properties[_propertyName].Value;
            // The comparison is ordinal, so case and culture are ignored: "B" sorts before "a",
            // and a null value sorts before any string.
            return string.CompareOrdinal(xCompareKey, yCompareKey);
        }
    }
}
