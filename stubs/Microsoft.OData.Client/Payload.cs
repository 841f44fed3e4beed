// Stand-in for the OData client library (see Microsoft.OData.Client.csproj): URL literals, and
// the JSON of entities and values (v4's JSON format; with ODATA_V3 v3's verbose JSON).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;
using Newtonsoft.Json.Linq;
#if ODATA_V3
using System.Data.Services.Common;

namespace System.Data.Services.Client
#else
namespace Microsoft.OData.Client
#endif
{
    /// <summary>
    /// Values written as literals of the URL: keys, conditions and operation parameters.
    /// </summary>
    internal static class Literal
    {
        internal static string Format(object value)
        {
            var invariant = CultureInfo.InvariantCulture;
            if (value == null) return "null";
            if (value is string) return "'" + ((string)value).Replace("'", "''") + "'";
            if (value is bool) return (bool)value ? "true" : "false";
            if (value is Enum) return "'" + value + "'";
#if ODATA_V3
            if (value is Guid) return "guid'" + value + "'";
            if (value is DateTime) return "datetime'" + ((DateTime)value).ToString("yyyy-MM-ddTHH:mm:ss.FFFFFFF", invariant) + "'";
            if (value is DateTimeOffset) return "datetimeoffset'" + XmlConvert.ToString((DateTimeOffset)value) + "'";
            if (value is TimeSpan) return "time'" + XmlConvert.ToString((TimeSpan)value) + "'";
            if (value is long) return ((long)value).ToString(invariant) + "L";
            if (value is decimal) return ((decimal)value).ToString(invariant) + "M";
            if (value is double) return ((double)value).ToString("R", invariant) + "D";
            if (value is float) return ((float)value).ToString("R", invariant) + "f";
            if (value is byte[]) return "X'" + string.Concat(((byte[])value).Select(b => b.ToString("X2"))) + "'";
#else
            if (value is Guid) return value.ToString();
            if (value is DateTime) return XmlConvert.ToString(new DateTimeOffset(Utc((DateTime)value)));
            if (value is DateTimeOffset) return XmlConvert.ToString((DateTimeOffset)value);
            if (value is TimeSpan) return "duration'" + XmlConvert.ToString((TimeSpan)value) + "'";
            if (value is double) return ((double)value).ToString("R", invariant);
            if (value is float) return ((float)value).ToString("R", invariant);
            if (value is byte[]) return "binary'" + Convert.ToBase64String((byte[])value).Replace('+', '-').Replace('/', '_') + "'";
#endif
            return Convert.ToString(value, invariant);
        }

        internal static DateTime Utc(DateTime value)
        {
            return value.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(value, DateTimeKind.Utc) : value.ToUniversalTime();
        }
    }

    /// <summary>
    /// Reads the JSON of an answer into the proxy types, and writes entities and parameters as
    /// JSON.
    /// </summary>
    internal sealed class Payload
    {
        private readonly DataServiceContext _context;

        internal Payload(DataServiceContext context)
        {
            _context = context;
        }

        /// <summary>
        /// The items of an answer: a collection's members, or the one value it holds; with the
        /// count and the next page's link the service sent.
        /// </summary>
        internal List<JToken> Items(JToken root, out long? count, out Uri nextLink)
        {
            count = null;
            nextLink = null;
#if ODATA_V3
            var data = root is JObject && ((JObject)root)["d"] != null ? ((JObject)root)["d"] : root;
            var results = data is JObject ? ((JObject)data)["results"] as JArray : null;
            if (results != null)
            {
                var total = data["__count"];
                if (total != null) count = long.Parse(total.ToString(), CultureInfo.InvariantCulture);
                var next = data["__next"];
                if (next != null) nextLink = _context.Absolute(next.ToString());
                return results.ToList();
            }
            if (data is JArray) return data.ToList();
            var single = data as JObject;
            if (single != null && single["__metadata"] == null && single.Count == 1 && !(single.Properties().First().Value is JObject))
                return new List<JToken> { single.Properties().First().Value };
            return new List<JToken> { data };
#else
            var obj = root as JObject;
            if (obj != null && obj["value"] != null && obj["@odata.type"] == null && obj.Properties().All(p => p.Name == "value" || p.Name.StartsWith("@", StringComparison.Ordinal)))
            {
                var total = obj["@odata.count"];
                if (total != null) count = long.Parse(total.ToString(), CultureInfo.InvariantCulture);
                var next = obj["@odata.nextLink"];
                if (next != null) nextLink = _context.Absolute(next.ToString());
                var value = obj["value"];
                return value is JArray ? value.ToList() : new List<JToken> { value };
            }
            return new List<JToken> { root };
#endif
        }

        internal object ReadValue(JToken token, Type type)
        {
            if (token == null || token.Type == JTokenType.Null || token.Type == JTokenType.Undefined)
                return null;
            var underlying = Nullable.GetUnderlyingType(type) ?? type;
            if (underlying == typeof(string)) return token.Type == JTokenType.String ? (string)token : token.ToString(Newtonsoft.Json.Formatting.None);
            if (underlying == typeof(byte[])) return Convert.FromBase64String((string)token);
            if (underlying == typeof(Guid)) return Guid.Parse((string)token);
            if (underlying == typeof(TimeSpan)) return XmlConvert.ToTimeSpan((string)token);
            if (underlying == typeof(DateTime)) return ReadDate(token).UtcDateTime;
            if (underlying == typeof(DateTimeOffset)) return ReadDate(token);
            if (underlying.IsEnum)
                return token.Type == JTokenType.String ? Enum.Parse(underlying, ((string)token).Replace(" ", ""), true) : Enum.ToObject(underlying, token.ToObject<long>());
            if (underlying.IsPrimitive || underlying == typeof(decimal))
            {
                if (token.Type == JTokenType.String)
                {
                    var text = (string)token;
                    if (underlying == typeof(double) || underlying == typeof(float))
                        text = text == "INF" ? "Infinity" : text == "-INF" ? "-Infinity" : text;
                    return Convert.ChangeType(text, underlying, CultureInfo.InvariantCulture);
                }
                return token.ToObject(underlying);
            }
            var elementType = CollectionElementType(underlying);
            if (elementType != null)
            {
#if ODATA_V3
                if (token is JObject && token["results"] != null) token = token["results"];
#endif
                var items = token as JArray;
                if (items == null)
                    throw new InvalidOperationException("A collection of the service is not a JSON array.");
                var collection = NewCollection(underlying, elementType, items.Count);
                int i = 0;
                foreach (var item in items)
                {
                    var value = _context.IsEntityType(elementType) ? ReadEntity((JObject)item, elementType, null) : ReadValue(item, elementType);
                    if (collection is Array) ((Array)collection).SetValue(value, i++);
                    else ((IList)collection).Add(value);
                }
                return collection;
            }
            var complex = token as JObject;
            if (complex == null)
                throw new InvalidOperationException("The value '" + token + "' is not a " + underlying.Name + ".");
            var instance = Activator.CreateInstance(ResolveType(complex, underlying));
            ReadProperties(complex, instance, null);
            return instance;
        }

        /// <summary>
        /// An entity of the answer: the tracked one of the same identity as it is, or a new one
        /// with its properties, named streams and expanded navigation properties read.
        /// </summary>
        internal object ReadEntity(JObject json, Type type, string entitySetName)
        {
            var identity = Identity(json);
            var tracked = identity == null ? null : _context.FindByIdentity(identity);
            if (tracked != null)
                return tracked.Entity;
            var instance = Activator.CreateInstance(ResolveType(json, type));
            var descriptor = _context.Track(instance, entitySetName, EntityStates.Unchanged);
            ReadEntityInto(json, descriptor);
            return instance;
        }

        /// <summary>
        /// Reads an entity's properties and links into the entity of a descriptor.
        /// </summary>
        internal void ReadEntityInto(JObject json, EntityDescriptor descriptor)
        {
            var instance = descriptor.Entity;
#if ODATA_V3
            var metadata = json["__metadata"] as JObject;
            if (metadata != null)
            {
                if (metadata["uri"] != null) descriptor.Identity = descriptor.EditLink = _context.Absolute((string)metadata["uri"]);
                if (metadata["type"] != null) descriptor.ServerTypeName = (string)metadata["type"];
                if (metadata["media_src"] != null) descriptor.ReadStreamUri = _context.Absolute((string)metadata["media_src"]);
                if (metadata["edit_media"] != null) descriptor.EditStreamUri = _context.Absolute((string)metadata["edit_media"]);
            }
#else
            if (json["@odata.type"] != null) descriptor.ServerTypeName = ((string)json["@odata.type"]).TrimStart('#');
            if (json["@odata.id"] != null) descriptor.Identity = _context.Absolute((string)json["@odata.id"]);
            if (json["@odata.editLink"] != null) descriptor.EditLink = _context.Absolute((string)json["@odata.editLink"]);
            if (json["@odata.mediaReadLink"] != null) descriptor.ReadStreamUri = _context.Absolute((string)json["@odata.mediaReadLink"]);
            if (json["@odata.mediaEditLink"] != null) descriptor.EditStreamUri = _context.Absolute((string)json["@odata.mediaEditLink"]);
#endif
            ReadProperties(json, instance, descriptor);
            if (descriptor.Identity == null)
                descriptor.Identity = _context.KeyUri(descriptor);
            if (descriptor.EditLink == null)
                descriptor.EditLink = descriptor.Identity;
            if (descriptor.Identity != null)
                _context.IndexIdentity(descriptor);
            if (descriptor.ReadStreamUri == null && instance.GetType().GetCustomAttributes(typeof(HasStreamAttribute), true).Any() && descriptor.EditLink != null)
                descriptor.ReadStreamUri = new Uri(descriptor.EditLink + "/$value");
            if (descriptor.EditStreamUri == null)
                descriptor.EditStreamUri = descriptor.ReadStreamUri;
        }

        private void ReadProperties(JObject json, object instance, EntityDescriptor descriptor)
        {
            var type = instance.GetType();
            foreach (var property in json.Properties())
            {
                var name = property.Name;
#if ODATA_V3
                if (name == "__metadata") continue;
#else
                if (name.Contains("@")) continue;
#endif
                var clr = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                if (clr == null || !clr.CanWrite)
                {
                    if (_context.IgnoreMissingProperties) continue;
                    throw new InvalidOperationException("The property '" + name + "' does not exist on type '" + type.FullName + "'.");
                }
                if (clr.PropertyType == typeof(DataServiceStreamLink))
                {
                    clr.SetValue(instance, ReadStreamLink(json, name, descriptor));
                    continue;
                }
#if ODATA_V3
                if (property.Value is JObject && property.Value["__deferred"] != null) continue;
#endif
                var elementType = CollectionElementType(clr.PropertyType) ?? clr.PropertyType;
                if (_context.IsEntityType(elementType) && property.Value is JObject && elementType == clr.PropertyType)
                    clr.SetValue(instance, ReadEntity((JObject)property.Value, elementType, null));
                else
                    clr.SetValue(instance, ReadValue(property.Value, clr.PropertyType));
            }
            foreach (var stream in type.GetProperties().Where(p => p.PropertyType == typeof(DataServiceStreamLink) && p.CanWrite && json[p.Name] == null))
                stream.SetValue(instance, ReadStreamLink(json, stream.Name, descriptor));
        }

        private DataServiceStreamLink ReadStreamLink(JObject json, string name, EntityDescriptor descriptor)
        {
            var link = new DataServiceStreamLink(name);
#if ODATA_V3
            var resource = json[name] is JObject ? json[name]["__mediaresource"] as JObject : null;
            if (resource != null)
            {
                if (resource["media_src"] != null) link.SelfLink = _context.Absolute((string)resource["media_src"]);
                if (resource["edit_media"] != null) link.EditLink = _context.Absolute((string)resource["edit_media"]);
                if (resource["content_type"] != null) link.ContentType = (string)resource["content_type"];
                if (resource["media_etag"] != null) link.ETag = (string)resource["media_etag"];
            }
#else
            if (json[name + "@odata.mediaReadLink"] != null) link.SelfLink = _context.Absolute((string)json[name + "@odata.mediaReadLink"]);
            if (json[name + "@odata.mediaEditLink"] != null) link.EditLink = _context.Absolute((string)json[name + "@odata.mediaEditLink"]);
            if (json[name + "@odata.mediaContentType"] != null) link.ContentType = (string)json[name + "@odata.mediaContentType"];
            if (json[name + "@odata.mediaEtag"] != null) link.ETag = (string)json[name + "@odata.mediaEtag"];
#endif
            if (descriptor != null)
                descriptor.NamedStreams[name] = link;
            return link;
        }

        private Type ResolveType(JObject json, Type declared)
        {
#if ODATA_V3
            var name = json["__metadata"] != null ? (string)json["__metadata"]["type"] : null;
#else
            var name = json["@odata.type"] != null ? ((string)json["@odata.type"]).TrimStart('#') : null;
#endif
            var resolved = name == null ? null : _context.ClientType(name);
            return resolved != null && declared.IsAssignableFrom(resolved) ? resolved : declared;
        }

        private static DateTimeOffset ReadDate(JToken token)
        {
            if (token.Type == JTokenType.Date)
            {
                var value = ((JValue)token).Value;
                return value is DateTimeOffset ? (DateTimeOffset)value : new DateTimeOffset(Literal.Utc((DateTime)value));
            }
            var text = (string)token;
            if (text.StartsWith("/Date(", StringComparison.Ordinal))
            {
                var inner = text.Substring(6, text.IndexOf(')') - 6);
                int sign = Math.Max(inner.LastIndexOf('+'), inner.LastIndexOf('-'));
                var offset = TimeSpan.Zero;
                if (sign > 0)
                {
                    offset = TimeSpan.FromMinutes(int.Parse(inner.Substring(sign), CultureInfo.InvariantCulture));
                    inner = inner.Substring(0, sign);
                }
                var utc = new DateTimeOffset(1970, 1, 1, 0, 0, 0, TimeSpan.Zero).AddMilliseconds(long.Parse(inner, CultureInfo.InvariantCulture));
                return utc.ToOffset(offset);
            }
            if (text.Length == 10)
                return new DateTimeOffset(DateTime.ParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture), TimeSpan.Zero);
            return DateTimeOffset.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);
        }

        private Uri Identity(JObject json)
        {
#if ODATA_V3
            var metadata = json["__metadata"] as JObject;
            return metadata != null && metadata["uri"] != null ? _context.Absolute((string)metadata["uri"]) : null;
#else
            return json["@odata.id"] != null ? _context.Absolute((string)json["@odata.id"]) : null;
#endif
        }

        internal static Type CollectionElementType(Type type)
        {
            if (type == typeof(string) || type == typeof(byte[]))
                return null;
            if (type.IsArray)
                return type.GetElementType();
            var collection = type.IsInterface && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(ICollection<>) ? type
                : type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICollection<>));
            if (collection == null && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                collection = type;
            return collection == null ? null : collection.GetGenericArguments()[0];
        }

        private static object NewCollection(Type type, Type elementType, int count)
        {
            if (type.IsArray)
                return Array.CreateInstance(elementType, count);
            if (type.IsInterface || type.IsAbstract)
                return Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
            return Activator.CreateInstance(type);
        }

        /// <summary>
        /// The JSON of an entity or complex value: its type and every property but navigation
        /// properties and named streams.
        /// </summary>
        internal JObject WriteObject(object instance)
        {
            var json = new JObject();
            var serverType = _context.ServerTypeName(instance.GetType());
#if ODATA_V3
            json["__metadata"] = new JObject { ["type"] = serverType };
#else
            json["@odata.type"] = "#" + serverType;
#endif
            foreach (var property in instance.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!property.CanRead || property.GetIndexParameters().Length > 0 || property.PropertyType == typeof(DataServiceStreamLink))
                    continue;
                var elementType = CollectionElementType(property.PropertyType) ?? property.PropertyType;
                if (_context.IsEntityType(elementType))
                    continue;
                json[property.Name] = WriteValue(property.GetValue(instance));
            }
            return json;
        }

        internal JToken WriteValue(object value)
        {
            if (value == null) return JValue.CreateNull();
            if (value is string || value is bool || value is int || value is short || value is byte || value is sbyte || value is double || value is float)
                return new JValue(value);
            if (value is Guid) return new JValue(value.ToString());
            if (value is byte[]) return new JValue(Convert.ToBase64String((byte[])value));
            if (value is TimeSpan) return new JValue(XmlConvert.ToString((TimeSpan)value));
#if ODATA_V3
            if (value is long || value is decimal) return new JValue(Convert.ToString(value, CultureInfo.InvariantCulture));
            if (value is DateTime) return new JValue("/Date(" + (long)(Literal.Utc((DateTime)value) - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds + ")/");
            if (value is Enum) return new JValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
#else
            if (value is long || value is decimal) return new JValue(value);
            if (value is DateTime) return new JValue(XmlConvert.ToString(new DateTimeOffset(Literal.Utc((DateTime)value))));
            if (value is Enum) return new JValue(value.ToString());
#endif
            if (value is DateTimeOffset) return new JValue(XmlConvert.ToString((DateTimeOffset)value));
            if (value is IEnumerable)
            {
                var items = new JArray(((IEnumerable)value).Cast<object>().Select(WriteValue));
#if ODATA_V3
                return new JObject { ["results"] = items };
#else
                return items;
#endif
            }
            if (value.GetType().IsPrimitive)
                return new JValue(value);
            return WriteObject(value);
        }
    }
}
