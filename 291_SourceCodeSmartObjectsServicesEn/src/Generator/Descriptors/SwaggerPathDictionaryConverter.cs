/*
 * Turns the "paths" object into a dictionary keyed by cleaned route. Each value is bound as a
 * SwaggerPathItem, whose per-method converters parse the operations.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Extensions;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Generator.Descriptors
{
    public class SwaggerPathDictionaryConverter : SwaggerConverterBase<IDictionary<string, SwaggerPathItem>>
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType != JsonToken.StartObject)
            {
                throw new ServiceDescriptorException(Resources.Exception_InvalidSwaggerSection, "paths", null);
            }

            IDictionary<string, SwaggerPathItem> paths = new Dictionary<string, SwaggerPathItem>();

            try
            {
                var jObject = JObject.Load(reader);
                var props = jObject.Properties();
                foreach (var property in props)
                {
                    // Leading '/' and '\' are trimmed before ToSafeRestUrl, so "/pets" and "pets"
                    // collide, Add throws, and the catch wraps that in a
                    // ServiceDescriptorException. ToObject uses a default serializer, not the one
                    // passed in.
                    paths.Add(property.Name.TrimStart('/', '\\').ToSafeRestUrl(), property.Value.ToObject<SwaggerPathItem>());
                }

                return paths;

            }
            catch (Exception ex)
            {
                throw new ServiceDescriptorException(Resources.Exception_FailedToParseSwaggerFile, ex);
            }
        }
    }
}
