/*
 * Reads one operation object of a path item into a SwaggerBaseOperation, walking a JObject by hand
 * instead of relying on default binding. ReadJson checks the token, loads the object and calls
 * ReadOperation. ReadOperation fills the id and media types and hands each parameter and response
 * to ReadParameter and ReadResponse. Those use the inherited ReadSchema for nested schemas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Extensions;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Generator.Descriptors
{
    public class SwaggerOperationConverter : SwaggerConverterBase<SwaggerBaseOperation>
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            if (objectType == null)
            {
                throw new ArgumentNullException("objectType");
            }

            // Anything other than an object, such as an array under "get", is rejected with a
            // ServiceDescriptorException naming the operation section.
            if (reader.TokenType != JsonToken.StartObject)
            {
                throw new ServiceDescriptorException(Resources.Exception_InvalidSwaggerSection, "operation", null);
            }

            // Loading sits outside the try, so malformed JSON here still throws. Failures inside
            // ReadOperation are swallowed.
            var obj = JObject.Load(reader);

            // Any exception while reading returns null, so that HTTP method's slot in the path
            // item stays empty and the rest of the document is still read.
            try
            {
                return this.ReadOperation(obj);
            }
            catch (Exception)
            {
            }

            return null;
        }

        private SwaggerBaseOperation ReadOperation(JObject obj)
        {
            if (obj == null)
            {
                return null;
            }

            var operation = new SwaggerBaseOperation();

            obj.SetFromProperty("operationId", JTokenType.String, o => operation.MethodName = o.Value<string>());
            obj.SetFromProperty("consumes", JTokenType.Array, o => operation.Consumes = o.Values<string>().ToArray());
            obj.SetFromProperty("produces", JTokenType.Array, o => operation.Produces = o.Values<string>().ToArray());

            // Only an array is read. Null entries are skipped, but an entry that isn't an object
            // reaches ReadParameter as null and stays in the list as a null parameter.
            if (obj.TryGetValue("parameters", out var parameters) && parameters.Type == JTokenType.Array)
            {
                var items = parameters as JArray;
                if (items != null)
                {
                    operation.Parameters = items.Where(p => p != null).Select(p => this.ReadParameter(p as JObject)).ToList();
                }
            }

            // Responses are set only when the value is an object with at least one property. Keys
            // such as "200" or "default" are kept verbatim, and a non-object value becomes a null
            // entry.
            if (obj.TryGetValue("responses", out var responses))
            {
                var items = responses as JObject;
                if (items != null && items.Properties().Any())
                {
                    operation.Responses = items.Properties().ToDictionary(p => p.Name, p => this.ReadResponse(p.Value as JObject));
                }
            }

            // Matching uses case-sensitive, culture-sensitive StartsWith, so differently cased
            // prefixes are not copied. Each value is the token's JSON text with every match of
            // Constants.InjectionCodeCharacters removed, and a null value becomes an empty string.
            foreach (var property in obj.Properties().Where(p => p != null && p.Name.StartsWith(SwaggerDescriptor.ExtensionPrefix)).Where(e => !string.IsNullOrWhiteSpace(e?.Name)))
            {
                operation.Extensions.Add(property.Name, Constants.InjectionCodeCharacters.Replace(property.Value?.ToString() ?? string.Empty, string.Empty));
            }

            return operation;
        }

        private SwaggerParameter ReadParameter(JObject obj)
        {
            if (obj == null)
            {
                return null;
            }

            var parameter = new SwaggerParameter();

            // Name, location and description are XML-attribute encoded as they are read, so the
            // "body" comparison below sees the encoded text.
            obj.SetFromProperty("name", JTokenType.String, p => parameter.Name = System.Web.Security.AntiXss.AntiXssEncoder.XmlAttributeEncode(p.Value<string>()));
            obj.SetFromProperty("in", JTokenType.String, p => parameter.In = System.Web.Security.AntiXss.AntiXssEncoder.XmlAttributeEncode(p.Value<string>()));
            obj.SetFromProperty("description", JTokenType.String, p => parameter.Description = System.Web.Security.AntiXss.AntiXssEncoder.XmlAttributeEncode(p.Value<string>()));
            obj.SetFromProperty("required", JTokenType.Boolean, p => parameter.Required = p.Value<bool>());

            // If "in" is absent, In stays null and the parameter is read as a non-body parameter.
            if (string.Equals(parameter.In, "body", StringComparison.OrdinalIgnoreCase))
            {
                // A body parameter carries its shape in a nested schema, and its own type and
                // format are not read.
                obj.SetFromProperty("schema", JTokenType.Object, p => parameter.Schema = this.ReadSchema(p as JObject, string.Empty));
            }
            else
            {
                obj.SetFromProperty("type", JTokenType.String, p => parameter.Type = p.ToSafeString("object"));
                obj.SetFromProperty("format", JTokenType.String, p => parameter.Format = p.ToSafeString());
            }

            if (parameter.IsArray())
            {
                obj.SetFromProperty("items", JTokenType.Object, p => parameter.Items = this.ReadSchema(p as JObject, string.Empty));
                // The name is parsed case-sensitively against the CollectionFormat members, and
                // Enum.TryParse also accepts numeric text such as "1". Text that doesn't parse
                // falls back to csv, which is also the value when the key is missing.
                obj.SetFromProperty("collectionFormat", JTokenType.String, p => parameter.CollectionFormat = Enum.TryParse(p.Value<string>(), out Descriptors.CollectionFormat result) ? result : Descriptors.CollectionFormat.csv);
            }

            return parameter;
        }

        private SwaggerResponse ReadResponse(JObject obj)
        {
            if (obj == null)
            {
                return null;
            }

            // The description is the token's text, passed through the HTML-encoding setter. The
            // schema is read by ReadSchema with an empty name.
            var result = new SwaggerResponse();

            var prop = obj.Property("description");
            if (prop != null && prop.HasValues)
            {
                result.Description = prop.Value?.ToString();
            }

            prop = obj.Property("schema");
            if (prop != null && prop.HasValues)
            {
                result.Schema = this.ReadSchema(prop.Value as JObject, string.Empty);
            }

            prop = obj.Property("headers");
            // Without a headers object, the response is returned with Headers left null rather
            // than empty.
            if (prop == null || !prop.HasValues || !(prop.Value is JObject value))
            {
                return result;
            }

            result.Headers = new Dictionary<string, SwaggerHeader>();

            foreach (var header in value.Properties())
            {
                var schema = this.ReadSchema(header.Value as JObject, string.Empty);
                // Only type and description are copied from each header's schema. Format, items
                // and the other fields are dropped.
                result.Headers.Add(header.Name, new SwaggerHeader { Type = schema.Type, Description = schema.Description });
            }

            return result;
        }
    }
}
