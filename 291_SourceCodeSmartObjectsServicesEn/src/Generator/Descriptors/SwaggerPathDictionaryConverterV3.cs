/*
 * Builds the dictionary of path items from the OpenAPI 3 paths object, keyed by a cleaned-up path.
 * Each value is deserialized with ToObject, which uses a new default serializer, so the operations
 * inside do not see the outer serializer's context. Any failure is rethrown as a
 * ServiceDescriptorException.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Extensions;
using System;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Generator.Descriptors
{
    /// <summary>
    /// Converts the swagger paths section into a Dictionary
    /// </summary>
    public class SwaggerPathDictionaryConverterV3 : SwaggerConverterBase<IDictionary<string, SwaggerPathItemV3>>
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType != JsonToken.StartObject)
            {
                throw new ServiceDescriptorException(Resources.Exception_InvalidSwaggerSection, "paths");
            }
            IDictionary<string, SwaggerPathItemV3> dictionary = new Dictionary<string, SwaggerPathItemV3>();
            try
            {
                var obj = JObject.Load(reader);
                foreach (var prop in obj.Properties())
                {
                    // Leading slashes and backslashes are trimmed before ToSafeRestUrl, so
                    // /pets/{id} starts as pets/{id}. Two paths that end up with the same key make
                    // Add throw.
                    dictionary.Add(prop.Name.TrimStart(new char[] { '/', '\\' }).ToSafeRestUrl(), prop.Value.ToObject<SwaggerPathItemV3>());
                }
                return dictionary;
            }
            catch (Exception ex)
            {
                throw new ServiceDescriptorException(Resources.Exception_FailedToParseSwaggerFile, ex);
            }
        }
    }
}
