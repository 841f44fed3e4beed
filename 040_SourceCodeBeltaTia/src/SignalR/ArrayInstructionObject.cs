/*
 * Converts an instruction made of a parent instruction, a context, an index and an array of child
 * instructions to and from JSON under the names parentInstructionObject, context, index and
 * objects. The JsonConverter attribute makes Json.NET use InstructionConverter for this type.
 * Deserialize reads those properties from a JObject and Serialize writes them under the same
 * names, so the two must change together.
 */
using Microsoft.AspNet.SignalR;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.BeltaTia.SignalR
{
    [JsonConverter(typeof(InstructionConverter))]
    public class ArrayInstructionObject : IInstruction
    {
        public static ArrayInstructionObject Deserialize(JObject jObject)
        {
            // Any failure while reading, such as a missing parentInstructionObject or context
            // property, is rethrown as a HubException carrying the original message and exception.
            try
            {
                dynamic data = jObject;
                ArrayInstructionObject tObj = new ArrayInstructionObject();
                tObj.ParentInstruction = jObject["parentInstructionObject"].ToObject<SimpleInstructionObject>();
                tObj.Context = jObject["context"].ToObject<Context>();
                // An absent index property reads as null here and falls back to 0, while
                // {"index":3} gives 3.
                tObj.Index = data.index != null ? data.index : 0;
                List<SimpleInstructionObject> objects = new List<SimpleInstructionObject>();
                // Each element is converted separately, so an absent objects property fails here
                // and surfaces as a HubException.
                foreach (dynamic obj in data.objects)
                {
                    objects.Add(obj.ToObject<SimpleInstructionObject>());
                }

                tObj.Objects = objects.ToArray();
                return tObj;
            }
            catch (Exception ex)
            {
                throw new HubException(ex.Message, ex);
            }
        }

        public static void Serialize(JsonWriter writer, ArrayInstructionObject value, JsonSerializer serializer)
        {
            // Index is written first, then parent, context and objects, each through the given
            // serializer so their own settings and converters apply.
            writer.WriteStartObject();

            writer.WritePropertyName("index");
            writer.WriteValue(value.Index);

            writer.WritePropertyName("parentInstructionObject");
            serializer.Serialize(writer, value.ParentInstruction);

            writer.WritePropertyName("context");
            serializer.Serialize(writer, value.Context);

            writer.WritePropertyName("objects");
            serializer.Serialize(writer, value.Objects);

            writer.WriteEndObject();
        }

        [JsonProperty("parentInstructionObject")]
        public SimpleInstructionObject ParentInstruction
        {
            get;
            set;
        }

        [JsonProperty("context")]
        public Context Context
        {
            get;
            set;
        }

        [JsonProperty("index")]
        public int Index
        {
            get;
            set;
        }

        [JsonProperty("objects")]
        public SimpleInstructionObject[] Objects
        {
            get;
            set;
        }
    }
}
