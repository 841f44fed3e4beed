/*
 * Turns JSON Schema objects, as found in Swagger documents, into trees of SwaggerSchema for the
 * JSON.NET converters built on this class. ReadSchema calls itself for allOf members, array items,
 * additionalProperties and each named property. A schema with no title of its own is named from
 * the caller's entityName plus a suffix. Extension names and values, property names and required
 * names are XML-attribute-encoded before they are stored. The base ReadJson and WriteJson both
 * throw, and ReadSchema is protected so that derived converters can use it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Extensions;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Generator.Descriptors {
    using Security = System.Web.Security;
    /// <summary>
    /// T is the type that CanConvert matches; the class only supplies schema parsing and converter
    /// plumbing around it.
    /// </summary>
    public abstract class SwaggerConverterBase<T> : JsonConverter {
        /// <summary>
        /// Appended to the parent entity name to name an additionalProperties value schema, so
        /// "tags" gives "tagsEntity".
        /// </summary>
        private const string AdditionalPropertiesSuffix = "Entity";
        /// <summary>
        /// Appended to the parent entity name to name array item schemas, so "orders" gives
        /// "ordersItem".
        /// </summary>
        private const string ArrayItemsSuffix = "Item";
        private const string DefinitionsReferencePrefix = "#/definitions/";

        /// <summary>
        /// Sections run in a fixed order, and allOf, arrays and object-valued additionalProperties
        /// each return early, so the sections after them never run for those shapes. A null obj
        /// gives an empty SwaggerSchema, for example when a child token is not an object and its
        /// "as JObject" cast yields null.
        /// </summary>
        protected SwaggerSchema ReadSchema(JObject obj, string entityName = "") {
            SwaggerSchema swaggerSchema = new SwaggerSchema();

            if (obj == null)
                return swaggerSchema;

            #region x-k2-* extensions
            // Only vendor properties starting with "x-k2-" are kept; a nested value is stored as
            // its JSON text from ToString.
            var extensions = obj.Properties()?.Where(p => !string.IsNullOrWhiteSpace(p.Name) && p.Name.StartsWith("x-k2-"));

            if (extensions != null) {
                foreach (var extension in extensions)
                    swaggerSchema.Extensions.Add(Security.AntiXss.AntiXssEncoder.XmlAttributeEncode(extension.Name), Security.AntiXss.AntiXssEncoder.XmlAttributeEncode(extension.Value.ToString()));
            }
            #endregion

            #region Composition
            var allof = obj.Property("allOf");
            if (allof != null) {
                // An allOf that is not an array, or is an empty array, falls through and the
                // object is read as an ordinary schema.
                if (allof.Value is JArray allOf && allOf.Count > 0) {
                    swaggerSchema.Type = "object";
                    swaggerSchema.AllOf = new List<SwaggerSchema>();

                    Dictionary<string, SwaggerSchema> props = new Dictionary<string, SwaggerSchema>();
                    List<string> requiredNames = new List<string>();

                    foreach (JToken token in allOf) {
                        if (token is JObject item) {
                            SwaggerSchema itemSchema = ReadSchema(item, entityName);
                            swaggerSchema.AllOf.Add(itemSchema);

                            // When several members carry a $ref, the last one wins:
                            // [{"$ref":"A"},{"$ref":"B"}] leaves Ref as B.
                            if (!string.IsNullOrWhiteSpace(itemSchema.Ref))
                                swaggerSchema.Ref = itemSchema.Ref;

                            if (itemSchema.Properties != null) {
                                foreach (var prop in itemSchema.Properties) {
                                    // On a name clash the earliest allOf member keeps the property
                                    // and later definitions of it are dropped.
                                    if (!props.ContainsKey(prop.Key))
                                        props.Add(prop.Key, prop.Value);
                                }
                            }

                            if (itemSchema.RequiredProperties != null) {
                                foreach (var prop in itemSchema.RequiredProperties) {
                                    // Required names are merged without duplicates, in first-seen
                                    // order.
                                    if (!requiredNames.Contains(prop))
                                        requiredNames.Add(prop);
                                }
                            }
                        }
                    }

                    if (props.Count > 0)
                        swaggerSchema.Properties = props;

                    if (requiredNames.Count > 0)
                        swaggerSchema.RequiredProperties = requiredNames;

                    // The composite's own title takes precedence; otherwise the capitalized
                    // entityName names it.
                    JProperty titleAlloff = obj.Property("title");
                    if (!string.IsNullOrWhiteSpace(titleAlloff?.Value?.ToString()))
                        swaggerSchema.Title = titleAlloff.Value.ToString();
                    else
                        swaggerSchema.Title = entityName.Capitalize();

                    // Type, items, format and the object's own properties or required list are not
                    // read for an allOf schema.
                    return swaggerSchema;
                }
            }
            #endregion

            #region Reference
            var reference = obj.Property("$ref");
            if (reference != null) {
                // A direct $ref is used first; otherwise a parameter- or response-style "schema"
                // wrapper is checked for one.
                swaggerSchema.Ref = reference.Value?.ToString();
            } else {
                JProperty embedded = obj.Property("schema");
                if (embedded != null) {
                    var embeddedReference = (embedded.Value as JObject).Property("$ref");
                    if (embeddedReference != null)
                        swaggerSchema.Ref = embeddedReference.Value?.ToString();
                }
            }
            #endregion

            #region Type
            JProperty typeCheck = obj.Property("type");
            // A missing type defaults to "object", which then lets a wrapped "schema" supply the
            // real type, such as "array".
            swaggerSchema.Type =  typeCheck?.Value?.ToString() ?? "object";
            if (swaggerSchema.Type == null || swaggerSchema.Type == "object") {
                JProperty embeddedSchema = obj.Property("schema");
                if (embeddedSchema != null) {
                    var embeddedType = (embeddedSchema.Value as JObject).Property("type");
                    if (embeddedType != null)
                        swaggerSchema.Type = embeddedType?.Value?.ToString() ?? "object";
                }
            }
            #endregion

            #region Array
            if (swaggerSchema.IsArray()) {
                JProperty items = obj.Property("items");
                // Items come from the object itself, or from a wrapped "schema" only when the
                // object has no "items" property.
                if (items != null) {
                    if (items?.Value != null)
                        swaggerSchema.Items = ReadSchema(items.Value as JObject, entityName + ArrayItemsSuffix);
                } else {
                    JProperty embeddedSchema = obj.Property("schema");
                    if (embeddedSchema != null) {
                        var embeddedItems = (embeddedSchema.Value as JObject).Property("items");
                        if (embeddedItems != null)
                            swaggerSchema.Items = ReadSchema(embeddedItems.Value as JObject, entityName + ArrayItemsSuffix);
                    }
                }
                
                // Arrays end here, so they get no title, format or properties of their own; those
                // belong to the item schema.
                return swaggerSchema;
            }
            #endregion

            #region Title
            JProperty title = obj.Property("title");
            // Without an explicit title, only schemas without a Ref get the entityName title, so
            // referenced schemas keep no title here.
            if (!string.IsNullOrWhiteSpace(title?.Value?.ToString())) {
                swaggerSchema.Title = title.Value.ToString();
            } else if (string.IsNullOrWhiteSpace(swaggerSchema.Ref)) {
                swaggerSchema.Title = entityName.Capitalize();
            }
            #endregion

            #region AdditionalProperties
            JProperty additionalProperties = obj.Property("additionalProperties");
            // Only an object-valued additionalProperties counts; a boolean value is ignored and
            // reading continues.
            if (additionalProperties?.Value != null && additionalProperties.Value.Type == JTokenType.Object) {
                swaggerSchema.AdditionalProperties = ReadSchema(additionalProperties.Value as JObject, entityName + AdditionalPropertiesSuffix);
                // A map-style schema stops here; its value type is described only by the
                // AdditionalProperties schema.
                return swaggerSchema;
            }
            #endregion

            #region Format
            JProperty format = obj.Property("format");
            if (format?.Value != null)
                swaggerSchema.Format = format.Value.ToString();
            #endregion

            #region Properties
            JProperty properties = obj.Property("properties");
            JObject properiesSchema = properties?.Value as JObject;
            
            // The wrapped "schema" is consulted only when "properties" is absent; a non-object
            // "properties" value leaves Properties unset.
            if (properties != null) {
                if (properiesSchema != null) {
                    Dictionary<string, SwaggerSchema> props = new Dictionary<string, SwaggerSchema>();
                    foreach (JProperty property in properiesSchema.Properties()) {
                        // The encoded name serves both as the dictionary key and as the child's
                        // entityName, so an untitled child is titled from it.
                        var name = Security.AntiXss.AntiXssEncoder.XmlAttributeEncode(property.Name);
                        var propertySchema = ReadSchema(property.Value as JObject, name);
                        props.Add(name, propertySchema);
                    }
                    swaggerSchema.Properties = props;
                }
            }
            else {
                JProperty embeddedSchema = obj.Property("schema");
                if (embeddedSchema != null) {
                    properiesSchema = (embeddedSchema.Value as JObject).Property("properties")?.Value as JObject;
                    if (properiesSchema != null) {
                        Dictionary<string, SwaggerSchema> props = new Dictionary<string, SwaggerSchema>();
                        foreach (JProperty property in properiesSchema.Properties()) {
                            var name = Security.AntiXss.AntiXssEncoder.XmlAttributeEncode(property.Name);
                            var propertySchema = ReadSchema(property.Value as JObject, name);
                            props.Add(name, propertySchema);
                        }
                        swaggerSchema.Properties = props;
                    }
                }
            }
            #endregion

            #region Required properties
            JProperty required = obj.Property("required");
            if (required?.Value is JArray requiredProperties) {
                // Values<string>() reads each array entry as a string, and each name is encoded
                // the same way as the property keys so the two can be matched.
                foreach (var propertyName in requiredProperties.Values<string>()) {
                    swaggerSchema.RequiredProperties.Add(Security.AntiXss.AntiXssEncoder.XmlAttributeEncode(propertyName));
                }
            }
            #endregion

            return swaggerSchema;
        }

        public override bool CanConvert(Type objectType) {
            // True when objectType is T or a base class or interface of T, for example object.
            return objectType.IsAssignableFrom(typeof(T));
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
            // Writing is not supported: any attempt to serialize through this converter throws.
            throw new NotImplementedException("Converter does not support serialization");
        }

        /// <summary>
        /// The base class does not read JSON itself; deserialization through it throws.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
            throw new NotImplementedException("Serialization not implemented");
        }
    }
}
