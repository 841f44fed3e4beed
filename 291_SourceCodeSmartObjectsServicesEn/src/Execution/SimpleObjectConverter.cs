/*
 * Lets Json.NET treat string members as raw JSON. On read, any token becomes a string. On write, a
 * string stays a plain JSON string, and other values are serialized with the given serializer or
 * with default settings when it is null.
 */
#pragma warning disable SA1204, SA1600, CS1591
namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Execution
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public class SimpleObjectConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var jo = value is string text ? new JValue(text) : serializer != null ? JToken.FromObject(value, serializer) : JToken.FromObject(value);
            jo.WriteTo(writer);
        }

        /// <summary>
        /// An object or array token comes back as its JSON text.
        /// </summary>
        public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
            => JToken.Load(reader)?.ToString();

        public override bool CanConvert(System.Type objectType) => objectType == typeof(string);
    }
}
