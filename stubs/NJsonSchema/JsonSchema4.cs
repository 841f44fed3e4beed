/*
 * Turns a schema into indented JSON with only its type, title, format, properties, items and
 * extension entries, whereas NJsonSchema also writes the $schema keyword and many keywords this
 * stub does not hold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

// Stand-in (see the project file): a JSON schema with its type, format, properties, array item
// schema and extension entries ("x-..."), written out as JSON by ToJson.
namespace NJsonSchema
{
    public class JsonSchema4
    {
        public string Title { get; set; }

        public JsonObjectType Type { get; set; }

        public string Format { get; set; }

        public IDictionary<string, JsonProperty> Properties { get; } = new Dictionary<string, JsonProperty>();

        public JsonSchema4 Item { get; set; }

        public IDictionary<string, object> ExtensionData { get; set; }

        public string ToJson()
        {
            return ToJObject().ToString(Formatting.Indented);
        }

        internal JObject ToJObject()
        {
            var json = new JObject();
            var types = Enum.GetValues(typeof(JsonObjectType)).Cast<JsonObjectType>()
                .Where(t => t != JsonObjectType.None && Type.HasFlag(t))
                .Select(t => t.ToString().ToLowerInvariant())
                .ToList();
            if (types.Count == 1)
                json["type"] = types[0];
            else if (types.Count > 1)
                json["type"] = new JArray(types);
            if (!string.IsNullOrEmpty(Title))
                json["title"] = Title;
            if (!string.IsNullOrEmpty(Format))
                json["format"] = Format;
            if (Properties.Count > 0)
                json["properties"] = new JObject(Properties.Select(p => new JProperty(p.Key, p.Value.ToJObject())));
            if (Item != null)
                json["items"] = Item.ToJObject();
            if (ExtensionData != null)
            {
                foreach (var entry in ExtensionData)
                    json[entry.Key] = ToToken(entry.Value);
            }
            return json;
        }

        private static JToken ToToken(object value)
        {
            if (value is JsonSchema4 schema)
                return schema.ToJObject();
            if (value is IDictionary<string, object> dictionary)
                return new JObject(dictionary.Select(e => new JProperty(e.Key, ToToken(e.Value))));
            return value == null ? JValue.CreateNull() : JToken.FromObject(value);
        }
    }
}
