using SmartObjectService.Web.Models;
using SourceCode.SmartObjects.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace SmartObjectService.Web.Extensions
{
    public static class SmartObjectReaderExtensions
    {
        /// <summary>
        /// Gets the properties in the reader as a list of property facades.
        /// </summary>
        /// <param name="smartObject">known smartObject definition</param>
        public static IList<SmartPropertyFacade> GetProperties(this SmartObjectReader reader, SmartObject smartObject)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");
            if (smartObject == null)
                throw new ArgumentNullException("smartObject");

            var properties = new List<SmartPropertyFacade>();
            // A definition with no properties leaves every column unmatched.
            var definedProperties = smartObject.Properties?.Cast<SmartProperty>().ToList() ?? new List<SmartProperty>();
            for (var i = 0; i < reader.FieldCount; i++)
            {
                var propertyName = reader.GetName(i);
                // A display-name match wins over a property-name match.
                var definedProperty = definedProperties.FirstOrDefault(p => p.Metadata.DisplayName.Equals(propertyName, StringComparison.OrdinalIgnoreCase))  // match based on display-name
                    ?? definedProperties.FirstOrDefault(p => p.Name.Equals(propertyName, StringComparison.OrdinalIgnoreCase)); // match based on property-name
                if (definedProperty == null)
                {
                    // Unmatched columns get PropertyType.Default and are never unique. Their value
                    // is parsed from its string form using the reader's field type, so it is null
                    // when the field type is null.
                    properties.Add(SmartPropertyFacade.Create(propertyName.PrefixInvalidODataPropertyName(smartObject.Name), PropertyType.Default, reader.GetFieldType(i)?.GetValueOf(reader.GetValue(i)?.ToString()), false));
                }
                else
                {
                    // Names go through the same prefixing as metadata, so a column named like the
                    // object itself gets the ODataProperty_ prefix.
                    properties.Add(SmartPropertyFacade.Create(definedProperty.Name.PrefixInvalidODataPropertyName(smartObject.Name), definedProperty.Type, reader.GetSmartPropertyFacadeValue(i, definedProperty.TypeKind()), definedProperty.IsUnique));
                }
            }

            return properties;
        }

        // returns the same data as indexer by name, but is much more efficient if you know the field type of the value -- and will hopefully convert the data-type for us.
        private static object GetSmartPropertyFacadeValue(this SmartObjectReader reader, int fieldIndex, Type toType)
        {
            // A database null maps to null before any conversion is tried.
            if (reader.IsDBNull(fieldIndex))
                return null;

            if (toType != null)
            {
                var value = reader.GetValue(fieldIndex);
                // The conversion uses the current culture, so culture-sensitive text depends on
                // the server's settings.
                return value != null ? Converter.ChangeType(value, toType, CultureInfo.CurrentCulture) : null;
            }

            // support get actual data.
            var type = reader.GetFieldType(fieldIndex);
            // All integral widths are widened to long, so callers see one integer type whatever
            // the column's size.
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.SByte: case TypeCode.Byte:
                case TypeCode.Int16: case TypeCode.Int32: case TypeCode.Int64:
                    return reader.GetInt64(fieldIndex);
                default:
                    return reader.GetValue(fieldIndex);
            }
        }
    }
}
