// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.SharePoint.Client.Taxonomy;
using Newtonsoft.Json.Linq;

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// Turns values of a client query answer into .NET values: dates come as "/Date(y,m,d,h,mi,s,ms)/"
    /// (month from 0) or "/Date(milliseconds)/", Guids as "/Guid(...)/", values with an
    /// _ObjectType_ as the client value of that type.
    /// </summary>
    internal static class ClientJson
    {
        private static readonly Regex DateParts = new Regex(@"^/Date\((-?\d+)(?:,(\d+),(\d+),(\d+),(\d+),(\d+),(\d+))?\)/$");
        private static readonly Regex GuidValue = new Regex(@"^/Guid\(([^)]*)\)/$");

        private static readonly Dictionary<string, Type> ValueTypes = new Dictionary<string, Type>(StringComparer.Ordinal)
        {
            { "SP.FieldUserValue", typeof(FieldUserValue) },
            { "SP.FieldLookupValue", typeof(FieldLookupValue) },
            { "SP.FieldUrlValue", typeof(FieldUrlValue) },
            { "SP.ContentTypeId", typeof(ContentTypeId) },
            { "SP.Taxonomy.TaxonomyFieldValue", typeof(TaxonomyFieldValue) },
        };

        internal static object Convert(JToken token, Type type)
        {
            if (token == null || token.Type == JTokenType.Null || token.Type == JTokenType.Undefined)
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;

            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target == typeof(object))
                return ToObject(token);
            if (target == typeof(DateTime))
                return ToDate(token);
            if (target == typeof(Guid))
                return ToGuid(token);
            if (target.IsEnum)
                return token.Type == JTokenType.String ? Enum.Parse(target, (string)token, true) : Enum.ToObject(target, (long)token);
            if (typeof(ClientValue).IsAssignableFrom(target))
            {
                var value = (ClientValue)Activator.CreateInstance(target, true);
                value.FromJson(token);
                return value;
            }
            if (target == typeof(System.IO.Stream))
                return new System.IO.MemoryStream(System.Convert.FromBase64String((string)token));
            if (target == typeof(string))
                return token.Type == JTokenType.String ? (string)token : token.ToString(Newtonsoft.Json.Formatting.None);
            if (target.IsArray)
            {
                var elementType = target.GetElementType();
                var items = ((JArray)token).Select(item => Convert(item, elementType)).ToArray();
                var array = Array.CreateInstance(elementType, items.Length);
                Array.Copy(items, array, items.Length);
                return array;
            }
            return token.ToObject(target);
        }

        /// <summary>A field value or other untyped value.</summary>
        internal static object ToObject(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                case JTokenType.String:
                    var text = (string)token;
                    if (DateParts.IsMatch(text))
                        return ToDate(token);
                    if (GuidValue.IsMatch(text))
                        return ToGuid(token);
                    return text;
                case JTokenType.Integer:
                    var number = (long)token;
                    return number >= int.MinValue && number <= int.MaxValue ? (object)(int)number : number;
                case JTokenType.Float:
                    return (double)token;
                case JTokenType.Boolean:
                    return (bool)token;
                case JTokenType.Date:
                    return (DateTime)token;
                case JTokenType.Array:
                    var values = token.Select(ToObject).ToArray();
                    var elementType = values.Length > 0 && values.All(v => v != null && v.GetType() == values[0].GetType()) ? values[0].GetType() : typeof(object);
                    var array = Array.CreateInstance(elementType, values.Length);
                    Array.Copy(values, array, values.Length);
                    return array;
                default:
                    Type valueType;
                    var objectType = (string)token["_ObjectType_"];
                    if (objectType != null && ValueTypes.TryGetValue(objectType, out valueType))
                        return Convert(token, valueType);
                    return ((JObject)token).Properties().Where(p => p.Name != "_ObjectType_").ToDictionary(p => p.Name, p => ToObject(p.Value));
            }
        }

        internal static DateTime ToDate(JToken token)
        {
            if (token.Type == JTokenType.Date)
                return (DateTime)token;
            var text = (string)token;
            var match = DateParts.Match(text);
            if (!match.Success)
                return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
            Func<int, int> part = i => int.Parse(match.Groups[i].Value, CultureInfo.InvariantCulture);
            if (!match.Groups[2].Success)
                return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(long.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture));
            return new DateTime(part(1), part(2) + 1, part(3), part(4), part(5), part(6), part(7), DateTimeKind.Utc);
        }

        internal static Guid ToGuid(JToken token)
        {
            var text = (string)token;
            var match = GuidValue.Match(text);
            return new Guid(match.Success ? match.Groups[1].Value : text);
        }
    }
}
