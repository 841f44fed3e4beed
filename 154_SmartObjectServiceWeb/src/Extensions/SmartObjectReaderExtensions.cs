using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SourceCode.SmartObjects.Client;
using SmartObjectService.Web.Models;
using SourceCode.Web.Api.Common.Logging;

namespace SmartObjectService.Web.Extensions
{
  public static class SmartObjectReaderExtensions
  {
    /// <summary>
    /// Experimentally gets the <see cref="SmartPropertyFacade"/> instances based on the fields in <paramref name="reader"/>.
    /// </summary>
    /// <param name="reader">The <see cref="SmartObjectReader"/> that defines the available fields.</param>
    /// <param name="smartObject">Describes the returned results.</param>
    /// <returns>Returns a flattened <see cref="IList{T}"/> of <see cref="SmartPropertyFacade"/>s containing each field from the <see cref="SmartObjectReader"/>.</returns>
    public static IList<SmartPropertyFacade> GetProperties(this SmartObjectReader reader, SmartObject smartObject)
    {
      return reader.GetProperties(smartObject, false);
    }

    /// <summary>
    /// Experimentally gets the <see cref="SmartPropertyFacade"/> instances based on the fields in <paramref name="reader"/>.
    /// </summary>
    /// <param name="reader">The <see cref="SmartObjectReader"/> that defines the available fields.</param>
    /// <param name="smartObject">Describes the returned results.</param>
    /// <param name="mapWithColumnName">
    /// If true, maps <param name="reader"/> to SmartProperty via SmartProperty.Name; else false.
    /// </param>
    /// <returns>Returns a flattened <see cref="IList{T}"/> of <see cref="SmartPropertyFacade"/>s containing each field from the <see cref="SmartObjectReader"/>.</returns>
    public static IList<SmartPropertyFacade> GetProperties(this SmartObjectReader reader, SmartObject smartObject, bool mapWithColumnName)
    {
      if (reader == null)
        throw new ArgumentNullException(nameof(reader));

      if (smartObject == null)
        throw new ArgumentNullException(nameof(smartObject));

      IList<SmartPropertyFacade> properties = new List<SmartPropertyFacade>();

      IList<SmartProperty> smartPropertyList = smartObject.Properties?.Cast<SmartProperty>().ToList() ?? new List<SmartProperty>();

      for (int i = 0; i < reader.FieldCount; i++)
      {
        string propertyName = reader.GetName(i);
        SmartProperty foundProperty;
        // Display names are tried first and system names after, both ignoring case, so a display
        // name that equals another property's system name wins.
        if (!mapWithColumnName)
          foundProperty = smartPropertyList.FirstOrDefault(p => p.Metadata.DisplayName.Equals(propertyName, StringComparison.OrdinalIgnoreCase))
                ?? smartPropertyList.FirstOrDefault(p => p.Name.Equals(propertyName, StringComparison.OrdinalIgnoreCase));
        else
          foundProperty = smartPropertyList.FirstOrDefault(p => p.Name.Equals(propertyName, StringComparison.OrdinalIgnoreCase));

        if (foundProperty == null)
        {
          // Reader columns with no matching SmartObject property are still returned as nullable
          // Memo properties, typed from the field's CLR type and the value's string form.
          properties.Add(
            SmartPropertyFacade.Create(
              propertyName.PrefixInvalidODataPropertyName(smartObject.Name),
              PropertyType.Memo,
              reader.GetFieldType(i)?.GetValueOf(reader.GetValue(i)?.ToString()), false));
        }
        else
        {
          properties.Add(
            SmartPropertyFacade.Create(
              foundProperty.Name.PrefixInvalidODataPropertyName(smartObject.Name),
              foundProperty.Type,
              reader.GetSmartPropertyFacadeValue(i, foundProperty.TypeKind()), foundProperty.IsUnique));
        }
      }

      return properties;
    }

    private static object GetSmartPropertyFacadeValue(this SmartObjectReader reader, int fieldIndex, Type toType)
    {
      if (reader.IsDBNull(fieldIndex))
      {
        return null;
      }

      if (toType != null)
      {
        object value = reader.GetValue(fieldIndex);
        // The conversion uses the server's current culture, so a string value becomes a date or
        // number according to that culture.
        return value != null ? Converter.ChangeType(value, toType, CultureInfo.CurrentCulture) : null;
      }

      // KO-47223: Convert Int32s back to Int64; this cast is loosely typed so that a consumer that is expecting Int32 types is cast to Int32
      switch (Type.GetTypeCode(reader.GetFieldType(fieldIndex)))
      {
        case TypeCode.SByte:
        case TypeCode.Byte:
        case TypeCode.Int16:
        case TypeCode.Int32:
        case TypeCode.Int64:
          return reader.GetInt64(fieldIndex);

        default:
          return reader.GetValue(fieldIndex);
      }
    }
  }
}
