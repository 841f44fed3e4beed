/*
 * Converts names between SmartObject and OData form. Pluralize builds plural names with a shared
 * English service. The Prefix methods put "OData_" or "ODataProperty_" in front of names whose
 * first character is not an ASCII letter, and AsSmartObjectField removes either prefix again.
 */
using System;
using System.Data.Entity.Design.PluralizationServices;
using System.Globalization;

namespace SmartObjectService.Web.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// The service is built once for English, the only culture it supports.
        /// </summary>
        private static readonly PluralizationService _pluralizationService = PluralizationService.CreateService(CultureInfo.GetCultureInfo("en-US"));
        /// <summary>
        /// A blank input gives an empty string, and a word the service already sees as plural is
        /// returned unchanged.
        /// </summary>
        public static string Pluralize(this string str)
        {
            if (String.IsNullOrWhiteSpace(str))
            {
                return String.Empty;
            }

            if (!_pluralizationService.IsPlural(str))
            {
                return _pluralizationService.Pluralize(str);
            }
            return str;
        }

        /// <summary>
        /// At most one prefix is removed. "ODataProperty_" does not begin with "OData_", so the two
        /// checks never overlap. Example: "OData_1Name" becomes "1Name".
        /// </summary>
        public static string AsSmartObjectField(this string field)
        {
            if (string.IsNullOrWhiteSpace(field))
            {
                return string.Empty;
            }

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

        public static string PrefixInvalidODataEntityName(this string name)
        {
            return PrefixInvalidODataField(name, "OData_");
        }

        /// <summary>
        /// A name equal to conflictingNameCheck is always prefixed, even when it starts with a
        /// letter: "Customer" checked against "Customer" becomes "ODataProperty_Customer".
        /// </summary>
        public static string PrefixInvalidODataPropertyName(this string propertyName, string conflictingNameCheck)
        {
            if (string.IsNullOrWhiteSpace(propertyName))
            {
                return string.Empty;
            }

            if (conflictingNameCheck == null || conflictingNameCheck.Equals(propertyName, StringComparison.CurrentCulture) == false)
            {
                return PrefixInvalidODataField(propertyName, "ODataProperty_");
            }
            return string.Concat("ODataProperty_", propertyName);
        }

        private static string PrefixInvalidODataField(this string field, string prefix)
        {
            if (string.IsNullOrWhiteSpace(field))
            {
                return string.Empty;
            }

            char firstLetter = field[0];
            // 0x41–0x5A is 'A'–'Z' and 0x61–0x7A is 'a'–'z'. So "2ndLine", "_id" and "Édition" all
            // get the prefix, while "Name" does not.
            if (!(firstLetter <= 0x5A && firstLetter >= 0x41 || firstLetter <= 0x7A && firstLetter >= 0x61))
            {
                return prefix + field;
            }
            return field;
        }
    }
}
