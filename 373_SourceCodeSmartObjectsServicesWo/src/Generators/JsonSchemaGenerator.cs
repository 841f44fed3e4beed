using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SourceCode.SmartObjects.Services.WorkflowImporter.Generators
{
    /// <summary>
    /// Generates JSON Schema from JSON content
    /// </summary>
    public static class JsonSchemaGenerator
    {
        /// <summary>
        /// Generates a JSON Schema from a JSON string
        /// </summary>
        public static string GenerateSchemaFromJsonString(string jsonContent)
        {
            // Parse the JSON
            JToken jsonData = JToken.Parse(jsonContent);

            // Create the schema object
            var schema = new JObject
            {
                ["$schema"] = "http://json-schema.org/draft-07/schema#",
                ["type"] = GetJsonType(jsonData)
            };

            // If it's an object, add properties
            if (jsonData is JObject jsonObject)
            {
                // Only the root object lists every property as required. Nested objects get
                // properties but no required list.
                schema["properties"] = GenerateProperties(jsonObject);

                // Mark all properties of the object as required
                var required = new JArray(jsonObject.Properties().Select(p => p.Name));
                schema["required"] = required;
            }
            // If it's an array, generate schema for array items
            else if (jsonData is JArray jsonArray && jsonArray.Count > 0)
            {
                // Item schemas come from the first element alone. For [1, "a"] the items type is
                // "integer", and an empty array gets no items entry.
                schema["items"] = GenerateItemSchema(jsonArray.First());
            }

            return schema.ToString(Formatting.Indented);
        }

        private static string GetJsonType(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    return "object";
                case JTokenType.Array:
                    return "array";
                case JTokenType.Integer:
                    return "integer";
                case JTokenType.Float:
                    return "number";
                case JTokenType.String:
                    return "string";
                case JTokenType.Boolean:
                    return "boolean";
                case JTokenType.Null:
                    return "null";
                default:
                    // Dates, Guids, URIs and other tokens Json.NET reads as special types are
                    // reported as "string", because the schema is produced from parsed tokens, not
                    // raw text.
                    return "string"; // Default to string for unknown types
            }
        }

        /// <summary>
        /// Recurses once per nesting level, so very deep input can exhaust the stack.
        /// </summary>
        private static JObject GenerateProperties(JObject obj)
        {
            var properties = new JObject();

            foreach (var prop in obj.Properties())
            {
                var propSchema = new JObject();
                propSchema["type"] = GetJsonType(prop.Value);

                // If the property is an object, recursively generate its schema
                if (prop.Value is JObject childObj)
                {
                    propSchema["properties"] = GenerateProperties(childObj);
                }
                // If the property is an array, generate schema for its items
                else if (prop.Value is JArray childArray && childArray.Count > 0)
                {
                    // An array nested directly inside an array keeps only its item type.
                    // GenerateItemSchema recurses into objects, not arrays.
                    propSchema["items"] = GenerateItemSchema(childArray.First());
                }

                properties[prop.Name] = propSchema;
            }

            return properties;
        }

        private static JObject GenerateItemSchema(JToken item)
        {
            var itemSchema = new JObject();
            itemSchema["type"] = GetJsonType(item);

            // If it's an object, recursively generate its schema
            if (item is JObject objItem)
            {
                itemSchema["properties"] = GenerateProperties(objItem);
            }

            return itemSchema;
        }
    }
}
