using System;
using System.Collections;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections
{
    /// <summary>
    /// Writes a model's keyed values as one JSON object and reads them back through the collection's untyped Add, so
    /// that a value that does not fit the collection's value type is kept as its default, as the controller does.
    /// </summary>
    public class VariantDictionaryCollectionConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType.IsGenericType && objectType.GetGenericTypeDefinition() == typeof(VariantDictionaryCollection<,>);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            foreach (DictionaryEntry entry in (IDictionary)value)
            {
                writer.WritePropertyName(Convert.ToString(entry.Key));
                serializer.Serialize(writer, entry.Value);
            }
            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }
            Type[] types = objectType.GetGenericArguments();
            object result = existingValue ?? Activator.CreateInstance(objectType);
            var add = objectType.GetMethod("Add", new[] { types[0], typeof(object) });
            foreach (JProperty property in JObject.Load(reader).Properties())
            {
                add.Invoke(result, new[] { Convert.ChangeType(property.Name, types[0]), property.Value.ToObject(types[1], serializer) });
            }
            return result;
        }
    }
}
