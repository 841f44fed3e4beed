using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Generator
{
    /// <summary>
    /// Converter, is used to deal with the abstract base type where it converts to the concert type
    /// </summary>
    /// <typeparam name="T">Is the interface type.</typeparam>
    // ReSharper disable once UnusedMember.Global
    public class JsonIListConverter<T> : JsonConverter
    {
        /// <inheritdoc />
        public override bool CanConvert(Type objectType) => objectType == typeof(IList<T>);

        /// <inheritdoc />
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader == null)
                throw new ArgumentNullException(nameof(reader));

            // An empty array yields an empty list, never null.
            var list = new List<T>();
            // Each Read advances past the current token, so the loop stops at the closing bracket
            // of the array; non-object items such as numbers, strings or nulls are skipped rather
            // than failing the whole list.
            while (reader.Read() && reader.TokenType != JsonToken.EndArray)
            {
                if (reader.TokenType != JsonToken.StartObject)
                    continue;

                // JObject.Load consumes the whole object, leaving the reader on its end token so
                // the next Read moves to the following array item.
                var jItem = JObject.Load(reader);
                if (jItem == null)
                    continue;

                list.Add(jItem.ToObject<T>());
            }

            return list;
        }

        /// <inheritdoc />
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotImplementedException("Broker does not write/serialize descriptors");
    }
}
