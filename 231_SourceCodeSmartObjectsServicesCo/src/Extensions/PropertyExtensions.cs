/*
 * Reads a property's formatted value, treating empty or scnull text as no value. It reaches the
 * owning service object and its type mappings through parent links, and fills a result table with
 * one row for each value of a list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.ConnectService.Extensions
{
    public static class PropertyExtensions
    {
        public static string GetFormattedStringValue(this Property property)
        {
            object value = property.GetFormattedValue();
            return value == null ? string.Empty : value.ToString();
        }

        /// <summary>
        /// FormatValue runs first and may change Value. If the string form is then null, empty or
        /// "scnull" in any case, the result is null; otherwise the formatted object itself is
        /// returned.
        /// </summary>
        public static object GetFormattedValue(this Property property)
        {
            if (property == null)
                throw new ArgumentNullException("property");

            property.FormatValue();

            string value = property.Value == null ? null : property.Value.ToString();
            if (string.IsNullOrEmpty(value) || value.Equals("scnull", StringComparison.InvariantCultureIgnoreCase))
                return null;

            return property.Value;
        }

        public static ServiceObject GetServiceObject(this Property property)
        {
            if (property == null)
                throw new ArgumentNullException("property");

            return property.Parent.Parent;
        }

        public static TypeMappings GetTypeMappings(this Property property)
        {
            if (property == null)
                throw new ArgumentNullException("property");

            return (TypeMappings)property.GetServiceObject().GetServiceInstance().ServiceConfiguration["typemapping"];

        }

        /// <summary>
        /// A null list leaves the result table untouched, while an empty list still resets it and
        /// adds no rows. Each value is written into this one property before its row is bound.
        /// </summary>
        public static void PopulateList(this Property returnProperty, IEnumerable arrayValues)
        {
            if (arrayValues == null)
                return;

            returnProperty.Parent.InitResultTable();
            foreach (var value in arrayValues)
            {
                returnProperty.Value = value;
                returnProperty.Parent.BindPropertiesToResultTable();
            }
        }

    }
}
