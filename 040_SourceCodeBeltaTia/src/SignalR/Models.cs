/*
 * Converts bulk instruction items between JSON and objects for the SignalR layer. An attribute
 * attaches InstructionConverter to BulkInstructionItem. Its ReadJson loads a JObject and passes it
 * to the static Deserialize of the requested type, and its WriteJson passes the value to the
 * static Serialize of its runtime type. BulkInstructionItem uses its numeric "type" field to
 * choose which concrete class the "instruction" field becomes. Instruction and InstructionResult
 * are property bags mapped by their JsonProperty names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.BeltaTia.SignalR
{
    [JsonConverter(typeof(InstructionConverter))]
    public class BulkInstructionItem : IBulkInstructionItem
    {
        [JsonProperty("type")]
        public int Type { get; set; }

        [JsonProperty("instruction")]
        public IInstruction Instruction { get; set; }

        public static BulkInstructionItem Deserialize(JObject jObject)
        {
            try
            {
                // Dynamic access gives null for an absent "type" property, so a missing type
                // becomes 0 and falls through to the array branch below.
                dynamic dynamicObject = jObject;
                var item = new BulkInstructionItem
                {
                    Type = dynamicObject.type != null ? (int)dynamicObject.type : 0,
                };

                // Types 1 and 2 map to SimpleInstructionObject; every other value, including 0,
                // maps to ArrayInstructionObject. For example, {"type":3,"instruction":...} is
                // read as an array instruction.
                if(item.Type == 1 || item.Type == 2)
                {
                    item.Instruction = jObject["instruction"].ToObject<SimpleInstructionObject>();
                }
                else
                {
                    item.Instruction = jObject["instruction"].ToObject<ArrayInstructionObject>();
                }

                return item;
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a HubException that keeps the original message and
                // inner exception. This includes an absent "instruction" property, which makes the
                // indexer return null before ToObject is called.
                throw new Microsoft.AspNet.SignalR.HubException(ex.Message, ex);
            }
        }
        

        /// <summary>
        /// Writes {"type":n,"instruction":...} in that order. The instruction is handed back to the
        /// serializer, so its runtime type decides how it is written, and a null instruction goes
        /// through the serializer as well.
        /// </summary>
        public static void Serialize(JsonWriter writer, BulkInstructionItem value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("type");
            writer.WriteValue(value.Type);

            writer.WritePropertyName("instruction");
            serializer.Serialize(writer, value.Instruction);

            writer.WriteEndObject();
        }
    }
    
    public class Instruction : IInstruction
    {
        [JsonProperty("context")]
        public Context Context { get; set; }
    }

    public class InstructionResult : IInstructionResult
    {
        [JsonProperty("targettedObjectIds")]
        public List<String> TargettedObjectIds { get; set; }

        [JsonProperty("complextObjectId")]
        public String ComplextObjectId { get; set; }

        [JsonProperty("addedObjectIds")]
        public List<String> AddedObjectIds { get; set; }

        [JsonProperty("removedObjectIds")]
        public List<String> RemovedObjectIds { get; set; }
    }

    

    public class InstructionConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // The match is on the exact runtime type, so a subclass of any of these four types
            // matches no branch.
            var type = value.GetType();

            if (type == typeof(BulkInstructionItem))
            {
                if(value is BulkInstructionItem)
                {
                    BulkInstructionItem.Serialize(writer, (BulkInstructionItem) value, serializer);
                    return;
                }
            }
            else if (type == typeof(SimpleInstructionObject))
            {

                if (value is SimpleInstructionObject)
                {
                    SimpleInstructionObject.Serialize(writer, (SimpleInstructionObject)value, serializer);
                    return;
                }

            }
            else if (type == typeof(ArrayInstructionObject))
            {

                if (value is ArrayInstructionObject)
                {
                    ArrayInstructionObject.Serialize(writer, (ArrayInstructionObject) value, serializer);
                    return;
                }

            }
            else if (type == typeof(Context))
            {

                if (value is Context)
                {
                    Context.Serialize(writer, (Context)value, serializer);
                }

            }


        }

        /// <summary>
        /// objectType decides which static Deserialize runs. The whole token is loaded first so
        /// that each Deserialize can read its fields in any order.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Load JObject from stream

            JObject jObject = JObject.Load(reader);


            if (objectType == typeof(BulkInstructionItem))
            {
                return BulkInstructionItem.Deserialize(jObject);
            }
            else if (objectType == typeof(SimpleInstructionObject))
            {
                return SimpleInstructionObject.Deserialize(jObject);
            }
            else if(objectType == typeof(ArrayInstructionObject))
            {
                return ArrayInstructionObject.Deserialize(jObject);
            }
            else if (objectType == typeof(Context))
            {
                return Context.Deserialize(jObject);
            }

            // Any objectType outside the four handled ones is read as null.
            return null;
        }

        /// <summary>
        /// Returning false stops the serializer from choosing this converter from its converter
        /// list. It still runs wherever a JsonConverter attribute names it, as on
        /// BulkInstructionItem above.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return false;
        }
    }
}
