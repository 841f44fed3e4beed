/*
 * ToString and FromString are built to round-trip: dates go out in the "o" format and come back
 * with RoundtripKind, binary goes out and back as Base64, and numbers use the invariant culture
 * both ways, so 1.5 is "1.5" whatever the server culture.
 */
using System;
using System.Globalization;
using System.Xml;
using SourceCode.Client.Workflow;

namespace SourceCode.Services.WebApi.Models
{
    /// <summary>
    /// Turns workflow field values into the invariant text the REST models carry, and that text back
    /// into a field's own value type.
    /// </summary>
    public static class K2Convert
    {
        public static string ToString(object value)
        {
            switch (value)
            {
                case null:
                    return null;
                // An XML field's value is a reader factory; the outer XML from the first content
                // node on is read, and the reader is disposed afterwards.
                case Func<XmlReader> xml:
                    using (XmlReader reader = xml())
                    {
                        if (reader == null)
                            return null;
                        reader.MoveToContent();
                        return reader.ReadOuterXml();
                    }
                // DateTime is matched before IFormattable so it gets the round-trip format rather
                // than the general one.
                case DateTime date:
                    return date.ToString("o", CultureInfo.InvariantCulture);
                case byte[] bytes:
                    return Convert.ToBase64String(bytes);
                case IFormattable formattable:
                    return formattable.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return value.ToString();
            }
        }

        public static object FromString(string value, DataFieldType type)
        {
            // Null text stays null for every field type.
            if (value == null)
                return null;
            switch (type)
            {
                // Text that does not parse throws from these Parse calls; there is no fallback
                // value.
                case DataFieldType.Boolean:
                    return bool.Parse(value);
                case DataFieldType.DateTime:
                    return DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                case DataFieldType.Decimal:
                    return decimal.Parse(value, CultureInfo.InvariantCulture);
                case DataFieldType.Double:
                    return double.Parse(value, CultureInfo.InvariantCulture);
                case DataFieldType.Integer:
                    return int.Parse(value, CultureInfo.InvariantCulture);
                case DataFieldType.Long:
                    return long.Parse(value, CultureInfo.InvariantCulture);
                case DataFieldType.Binary:
                    return Convert.FromBase64String(value);
                // Any type not listed is returned as the text itself.
                default:
                    return value;
            }
        }
    }
}
