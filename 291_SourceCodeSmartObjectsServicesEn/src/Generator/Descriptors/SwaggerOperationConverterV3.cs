/*
 * Turns one operation object from an OpenAPI 3 paths entry into a SwaggerOperationV3. ReadJson
 * checks the token, loads it into a JObject and hands it to ReadOperation. ReadOperation fills the
 * method name, media types, parameters, responses, request body and x-k2- extensions through
 * ReadParameter, ReadResponse and ReadRequestBody, and the last two share ReadContent, which reads
 * schemas with the base class's ReadSchema. A flag in the ServiceConfiguration decides which
 * schema layout ReadParameter uses. Any exception raised while reading the operation is swallowed,
 * and the operation comes back as null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Extensions;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Security.AntiXss;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Generator.Descriptors
{
    /// <summary>
    /// Converts a JSON object (SwaggerOperationV3) into a Swagger model containing all its details.
    /// </summary>
    public class SwaggerOperationConverterV3 : SwaggerConverterBase<SwaggerBaseOperation>
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }
            else if (objectType == null)
            {
                throw new ArgumentNullException(nameof(objectType));
            }

            // A value that is not an object stops the read with a ServiceDescriptorException that
            // names the operation section.
            if (reader.TokenType != JsonToken.StartObject)
            {
                throw new ServiceDescriptorException(Resources.Exception_InvalidSwaggerSection, "operation");
            }

            var obj = JObject.Load(reader);

            try
            {
                // Uses a ServiceConfiguration passed in the serializer's context first. When the
                // serializer is null or its context holds something else,
                // JsonDeserializationContext.ServiceConfig supplies one, which is needed when the
                // operation is reached through a serializer created without that context.
                var serviceConfig = serializer?.Context.Context as ServiceConfiguration ?? JsonDeserializationContext.ServiceConfig.Value;

                return ReadOperation(obj, serviceConfig);
            }
            catch (Exception)
            {
            }

            // Reached only after ReadOperation threw, so the caller sees no operation for this
            // HTTP method rather than an error.
            return null;
        }

        private SwaggerOperationV3 ReadOperation(JObject obj, ServiceConfiguration serviceConfig = null)
        {
            if (obj == null)
            {
                return null;
            }

            var operation = new SwaggerOperationV3();

            // Each SetFromProperty call names a JSON property, the token type it must have and the
            // assignment to run with it; consumes and produces are copied into new arrays.
            obj.SetFromProperty("operationId", JTokenType.String, o => operation.MethodName = o.Value<string>());
            obj.SetFromProperty("consumes", JTokenType.Array, o => operation.Consumes = o.Values<string>().ToArray());
            obj.SetFromProperty("produces", JTokenType.Array, o => operation.Produces = o.Values<string>().ToArray());

            // Process all parameters
            JToken opParameters;
            if (obj.TryGetValue("parameters", out opParameters) && opParameters.Type == JTokenType.Array)
            {
                var parameters = opParameters as JArray;
                if (parameters != null)
                {
                    // Null entries are dropped, but an entry that is not an object still yields a
                    // null element because ReadParameter returns null for it, so the list can hold
                    // nulls.
                    operation.Parameters = parameters.Where(p => p != null).Select(p => ReadParameter(p as JObject, serviceConfig)).ToList();
                }
            }

            if (obj.TryGetValue("responses", out opParameters))
            {
                var responses = opParameters as JObject;
                if (responses != null && responses.Properties().Any())
                {
                    // Keys are the response codes as written, such as 200 or default. JObject
                    // property names are unique, so ToDictionary meets no duplicate key, and a
                    // response that is not an object becomes a null value. An empty responses
                    // object leaves Responses unset.
                    operation.Responses = responses.Properties().ToDictionary(p => p.Name, p => ReadResponse(p.Value as JObject));
                }
            }

            if (obj.TryGetValue("requestBody", out opParameters))
            {
                var requestBodies = opParameters as JObject;
                if (requestBodies != null && requestBodies.Properties().Any())
                {
                    // An empty requestBody object is skipped and leaves RequestBody null.
                    operation.RequestBody = ReadRequestBody(requestBodies);
                }
            }

            // Only properties whose names start with the x-k2- prefix are taken as extensions.
            var extensions = obj.Properties().Where(p => p != null && p.Name.StartsWith(SwaggerDescriptorV3.ExtensionPrefix)).Where(e => !string.IsNullOrWhiteSpace(e?.Name));
            foreach (var extension in extensions)
            {
                // The value is stored as text with every match of InjectionCodeCharacters removed,
                // and a null value becomes an empty string. Extensions starts empty for each new
                // operation and property names are unique, so Add meets no existing key.
                operation.Extensions.Add(extension.Name, Constants.InjectionCodeCharacters.Replace(extension.Value?.ToString() ?? string.Empty, string.Empty));
            }

            return operation;
        }

        private SwaggerParameter ReadParameter(JObject obj, ServiceConfiguration serviceConfig = null)
        {
            if (obj == null)
            {
                return null;
            }

            var parameter = new SwaggerParameter();

            // The name, location and description are XML-attribute-encoded before being stored.
            obj.SetFromProperty("name", JTokenType.String, p => parameter.Name = AntiXssEncoder.XmlAttributeEncode(p.Value<string>()));
            obj.SetFromProperty("in", JTokenType.String, p => parameter.In = AntiXssEncoder.XmlAttributeEncode(p.Value<string>()));
            obj.SetFromProperty("description", JTokenType.String, p => parameter.Description = AntiXssEncoder.XmlAttributeEncode(p.Value<string>()));
            obj.SetFromProperty("required", JTokenType.Boolean, p => parameter.Required = p.Value<bool>());
            obj.SetFromProperty("schema", JTokenType.Object, p =>
            {
                var schema = p as JObject;
                if (schema != null)
                {
                    bool newOptions = false;
                    try
                    {
                        // The flag is set only when the config value, upper-cased, equals TRUE, so
                        // true and True also match. A missing config, or any exception while
                        // reading it, keeps the older layout.
                        newOptions = serviceConfig != null && serviceConfig[Resources.Config_IsNewInstance]?.ToString().ToUpper() == "TRUE";
                    }
                    catch { }

                    // In the newer layout, type and items are read from the schema object itself.
                    if (newOptions)
                    {
                        schema.SetFromProperty("type", JTokenType.String, innerP => parameter.Type = innerP.ToSafeString("object"));
                        schema.SetFromProperty("items", JTokenType.Object, innerP => parameter.Items = ReadSchema(innerP as JObject));
                    }
                    else
                    {
                        // In the older layout, the same values are looked up on the parameter
                        // object by dotted schema paths.
                        obj.SetFromProperty("schema.type", JTokenType.String, innerP => parameter.Type = innerP.ToSafeString("object"));
                        obj.SetFromProperty("schema.items", JTokenType.Object, innerP => parameter.Items = ReadSchema(innerP as JObject));
                    }
                }
            });

            // Check if the schema has an array
            if (parameter.IsArray())
            {
                // Process the sub-schema
                obj.SetFromProperty("schema.items", JTokenType.Object, p => parameter.Items = ReadSchema(p as JObject));

                // Find the collection format if not it falls back to the default
                obj.SetFromProperty("collectionFormat", JTokenType.String, p => parameter.CollectionFormat = Enum.TryParse<CollectionFormat>(p.Value<string>(), out CollectionFormat result) ? result : default(CollectionFormat));
            }

            // By this point an array parameter has also had schema.items read again and
            // collectionFormat parsed, and any value that TryParse rejects falls back to
            // default(CollectionFormat).
            return parameter;
        }

        private SwaggerResponse ReadResponse(JObject obj)
        {
            if (obj == null)
            {
                return null;
            }

            var response = new SwaggerResponse();

            // Each part of the response is optional, and a missing part leaves its property null.
            var prop = obj.Property("description");
            if (prop != null && prop.HasValues)
            {
                response.Description = prop.Value?.ToString();
            }

            prop = obj.Property("content");
            if (prop != null && prop.HasValues)
            {
                response.Content = ReadContent(prop.Value as JObject);
            }

            prop = obj.Property("headers");
            if (prop != null && prop.HasValues && prop.Value is JObject)
            {
                response.Headers = new Dictionary<string, SwaggerHeader>();
                foreach (var header in ((JObject)prop.Value).Properties())
                {
                    // Each header is read as a schema, and only its type and description are kept.
                    SwaggerSchema headerSchema = ReadSchema(header.Value as JObject);
                    response.Headers.Add(header.Name, new SwaggerHeader() { Type = headerSchema.Type, Description = headerSchema.Description });
                }
            }

            return response;
        }

        /// <summary>
        /// Reads request body component from the definition file.
        /// </summary>
        private RequestBody ReadRequestBody(JObject obj)
        {
            if (obj == null)
            {
                return null;
            }

            RequestBody requestBody = new RequestBody();

            var prop = obj.Property("description");
            if (prop != null && prop.HasValues)
            {
                requestBody.Description = prop.Value?.ToString();
            }

            prop = obj.Property("content");
            if (prop != null && prop.HasValues)
            {
                requestBody.Content = ReadContent(prop.Value as JObject);
            }

            prop = obj.Property("required");
            if (prop != null && prop.HasValues)
            {
                // A required value that cannot be converted to bool throws, and ReadJson's catch
                // turns that into a null operation.
                requestBody.Required = (prop.Value?.ToObject<bool>() ?? false);
            }

            return requestBody;
        }

        /// <summary>
        /// Reads the content for Json, XML and form data content objects.
        /// </summary>
        private Content ReadContent(JObject obj)
        {
            if (obj == null)
            {
                return null;
            }

            var content = new Content();

            // Only application/json, application/xml and application/x-www-form-urlencoded are
            // read, so any other media type, such as text/plain, is ignored. Each media type
            // object is passed whole to ReadSchema.
            var prop = obj.Property("application/json");
            if (prop != null && prop.HasValues)
            {
                content.JsonSchema = ReadSchema(prop.Value as JObject);
            }

            prop = obj.Property("application/xml");
            if (prop != null && prop.HasValues)
            {
                content.XmlSchema = ReadSchema(prop.Value as JObject);
            }

            prop = obj.Property("application/x-www-form-urlencoded");
            if (prop != null && prop.HasValues)
            {
                content.FormUrlEncodedSchema = ReadSchema(prop.Value as JObject);
            }

            // An object with none of the three media types still yields a Content whose schemas
            // are all null.
            return content;
        }
    }
}
