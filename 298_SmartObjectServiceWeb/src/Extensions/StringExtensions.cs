/*
 * Converts names between SmartObject and OData forms. It pluralizes English words and adds or
 * strips the "OData_" and "ODataProperty_" prefixes.
 */
using System;
using System.Data.Entity.Design.PluralizationServices;
using System.Globalization;

namespace SmartObjectService.Web.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// The service is created once for English, the only culture it supports.
        /// </summary>
        private static readonly PluralizationService _pluralizationService = PluralizationService.CreateService(CultureInfo.GetCultureInfo("en-US"));

        /// <summary>
        /// Gets the plural form of the specified word
        /// </summary>
        /// <param name="str">The string to pluralize</param>
        /// <returns>The plural of the string</returns>
        public static string Pluralize(this string str)
        {
            if (string.IsNullOrWhiteSpace(str))
                return string.Empty;

            // A word that is already plural is returned unchanged, so repeated calls do not double
            // the ending.
            return _pluralizationService.IsPlural(str) ? str : _pluralizationService.Pluralize(str);
        }

        /// <summary>
        /// Strips at most one of the two prefixes, undoing the prefix methods below; for example,
        /// "ODataProperty_1st" becomes "1st".
        /// </summary>
        public static string AsSmartObjectField(this string field)
        {
            if (string.IsNullOrWhiteSpace(field))
                return string.Empty;

            if (field.StartsWith("OData_", StringComparison.CurrentCulture))
            {
                return field.Substring("OData_".Length);
            }
            if (field.StartsWith("ODataProperty_", StringComparison.CurrentCulture))
            {
                return field.Substring("ODataProperty_".Length);
            }

            return field;
        }

        public static string PrefixInvalidODataEntityName(this string name) => PrefixInvalidODataField(name, "OData_");

        /// <summary>
        /// A property named the same as the value it is checked against is always prefixed. Any
        /// other name is prefixed only when it fails the first-letter check below.
        /// </summary>
        public static string PrefixInvalidODataPropertyName(this string propertyName, string conflictingNameCheck)
        {
            if (string.IsNullOrWhiteSpace(propertyName))
                return string.Empty;

            return conflictingNameCheck?.Equals(propertyName, StringComparison.CurrentCulture) == true ? $"{"ODataProperty_"}{propertyName}" : PrefixInvalidODataField(propertyName, "ODataProperty_");
        }

        private static string PrefixInvalidODataField(this string field, string prefix)
        {
            if (string.IsNullOrWhiteSpace(field))
                return string.Empty;

            // Only a leading ASCII letter passes. For example, '1' (below 'A'), '_' (between 'Z'
            // and 'a') and 'é' (above 'z') all add the prefix, so "1st" becomes
            // "ODataProperty_1st".
            var c = field[0];
            return (c < 'A' ||
                    (c > 'Z' &&
                     c < 'a')
                    || c > 'z')
                ? $"{prefix}{field}"
                : field;
        }
    }
}
