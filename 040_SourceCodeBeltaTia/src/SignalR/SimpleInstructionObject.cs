/*
 * Holds one hub instruction as plain properties and converts it to and from JSON by hand, with the
 * class attribute directing Json.NET to InstructionConverter. Deserialize reads an already parsed
 * JObject and rethrows any failure as a HubException. Serialize writes the same six camel-case
 * keys back in a fixed order.
 */
using System;
using Microsoft.AspNet.SignalR;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

// ReSharper disable once CheckNamespace
namespace SourceCode.BeltaTia.SignalR
{
    [JsonConverter(typeof(InstructionConverter))]
    public class SimpleInstructionObject : IInstruction
    {
        [JsonProperty("propertyName")]
        public string PropertyName { get; set; }

        [JsonProperty("objectReference")]
        public string ObjectReference { get; set; }

        [JsonProperty("json")]
        public string Json { get; set; }

        [JsonProperty("value")]
        public object Value { get; set; }

        [JsonProperty("isList")]
        public bool IsList { get; set; }

        [JsonProperty("context")]
        public Context Context { get; set; }

        public static SimpleInstructionObject Deserialize(JObject jObject)
        {
            try
            {
                // Dynamic access on a JObject yields null for a missing key, so each null check
                // below picks a default instead of throwing.
                dynamic instruction = jObject;
                return new SimpleInstructionObject
                    {
                        IsList = instruction.isList != null ? instruction.isList : false,
                        Context = jObject["context"].ToObject<Context>(),
                        Json = instruction.json != null ? instruction.json : null,
                        ObjectReference = instruction.objectReference != null ? instruction.objectReference : null,
                        PropertyName = instruction.propertyName != null ? instruction.propertyName : null,
                        Value = instruction.value != null ? instruction.value.Value : null,
                    };
            }
            catch (Exception ex)
            {
                throw new HubException(ex.Message, ex);
            }
        }

        public static void Serialize(JsonWriter writer, SimpleInstructionObject value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName("propertyName");
            writer.WriteValue(value.PropertyName);

            writer.WritePropertyName("context");
            // Context goes through the serializer so that its own mapping applies, unlike the
            // scalar fields written directly.
            serializer.Serialize(writer, value.Context);

            writer.WritePropertyName("objectReference");
            writer.WriteValue(value.ObjectReference);

            writer.WritePropertyName("json");
            writer.WriteValue(value.Json);

            writer.WritePropertyName("value");
            writer.WriteValue(value.Value);

            writer.WritePropertyName("isList");
            writer.WriteValue(value.IsList);

            writer.WriteEndObject();
        }
    }

}
