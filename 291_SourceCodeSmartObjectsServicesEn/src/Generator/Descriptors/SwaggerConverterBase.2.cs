using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Security.AntiXss;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Generator.Descriptors
{
    /// <summary>
    /// Base class for Json to swagger object converters
    /// </summary>
    public abstract class SwaggerConverterBase<T> : JsonConverter
    {
        private const string AdditionalPropertiesSuffix = "Entity";
        private const string ArrayItemsSuffix = "Item";
        private const string DefinitionsReferencePrefix = "#/definitions/";

        #region Methods

        /// <summary>
        /// Reads a swagger object's schema
        /// </summary>
        protected SwaggerSchema ReadSchema(JObject obj, string entityName = "")
        {
            var schema = new SwaggerSchema();

            // Returning an empty schema here also covers non-object values passed in with "as
            // JObject" by the recursive calls.
            if (obj == null)
                return schema;

            // Only "x-k2-" extensions are kept. They are read before the $ref check so that
            // reference schemas keep them too.
            var extensionProperties = obj.Properties()?.Where(p => !string.IsNullOrWhiteSpace(p.Name) && p.Name.StartsWith("x-k2-"));
            if (extensionProperties != null)
            {
                foreach (var extensionProperty in extensionProperties)
                {
                    schema.Extensions.Add(AntiXssEncoder.XmlAttributeEncode(extensionProperty.Name), AntiXssEncoder.XmlAttributeEncode(extensionProperty.Value.ToString()));
                }
            }

            var prop = obj.Property("$ref");
            var @ref = prop?.Value?.ToString();
            // Only references into the definitions section end the read here, so such a schema
            // carries its Ref and the extensions collected above, with no type or title. Other
            // $ref values are read as an inline schema.
            if (!string.IsNullOrWhiteSpace(@ref) && @ref.StartsWith(DefinitionsReferencePrefix, StringComparison.OrdinalIgnoreCase))
            {
                schema.Ref = @ref;
                return schema;
            }

            prop = obj.Property("type");
            // A schema with no "type" is treated as an object.
            schema.Type = prop?.Value?.ToString() ?? "object";

            if (schema.IsArray())
            {
                prop = obj.Property("items");
                if (prop?.Value != null)
                {
                    // A non-object "items" value reaches the recursion as null and yields an empty
                    // schema. The name gains a suffix, e.g. "orders" becomes "ordersItem".
                    schema.Items = ReadSchema(prop.Value as JObject, entityName + ArrayItemsSuffix);
                }

                return schema;
            }

            prop = obj.Property("title");
            if (!string.IsNullOrWhiteSpace(prop?.Value?.ToString()))
            {
                schema.Title = prop.Value.ToString();
            }
            else if (string.IsNullOrWhiteSpace(schema.Ref))
            {
                schema.Title = entityName.Capitalize();
            }

            prop = obj.Property("additionalProperties");
            if (prop?.Value != null)
            {
                schema.AdditionalProperties = ReadSchema(prop.Value as JObject, entityName + AdditionalPropertiesSuffix);

                // Map schemas return here, so any format, properties or required list beside
                // additionalProperties is ignored.
                return schema;
            }

            prop = obj.Property("format");
            if (prop?.Value != null)
            {
                schema.Format = prop.Value.ToString();
            }

            prop = obj.Property("properties");
            if (prop?.Value is JObject propertiesObj)
            {
                var schemas = new Dictionary<string, SwaggerSchema>();
                foreach (var property in propertiesObj.Properties())
                {
                    var propertyName = AntiXssEncoder.XmlAttributeEncode(property.Name);

                    // The encoded property name becomes the child's entity name, so a nested title
                    // derives from it.
                    var child = ReadSchema(property.Value as JObject, propertyName);
                    // Add throws if two properties encode to the same name.
                    schemas.Add(propertyName, child);
                }

                schema.Properties = schemas;
            }

            prop = obj.Property("required");
            if (prop?.Value is JArray requiredArr)
            {
                foreach (string name in requiredArr.Values<string>())
                {
                    schema.RequiredProperties.Add(AntiXssEncoder.XmlAttributeEncode(name));
                }
            }

            return schema;
        }

        #endregion Methods

        #region JsonConverter overrides

        /// <summary>
        /// Checks if the provided type can be converted
        /// </summary>
        /// <param name="objectType">Object type to be checked</param>
        /// <returns>True, if <paramref name="objectType"/> can be converted</returns>
        public override bool CanConvert(Type objectType)
        {
            // True for T itself and for any base class or interface of T.
            return objectType.IsAssignableFrom(typeof(T));
        }

        /// <summary>
        /// Writes the supplied object as JSON to the writer
        /// </summary>
        /// <param name="writer">JSON Writer</param>
        /// <param name="value">Value to write</param>
        /// <param name="serializer">Instance of JS serializer</param>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotImplementedException("Converter does not support serialization");
        }

        /// <summary>
        /// Reads the specified JSON from reader and marshals it into the supplied object
        /// </summary>
        /// <param name="reader">Reader to the JSON object</param>
        /// <param name="objectType">Type of the <paramref name="existingValue"/></param>
        /// <param name="existingValue">Object to marshal JSON to</param>
        /// <param name="serializer">Instance of the JS serializer</param>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotImplementedException("Serialization not implemented");
        }

        #endregion JsonConverter overrides
    }
}
