using System;
using System.Collections.Generic;
using System.Web.Security.AntiXss;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Generator.Descriptors;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Generator
{
    /// <summary>
    /// Produces the schema map for the "definitions" section and records in a static map one name
    /// per schema instance across reads.
    /// </summary>
    public class SwaggerDefinitionsConverter : SwaggerConverterBase<IDictionary<string, SwaggerSchema>>
    {
        /// <summary>
        /// Store generated schema names so that duplicates can be discovered and named properly
        /// </summary>
        private static readonly IDictionary<SwaggerSchema, string> _nameMap = new Dictionary<SwaggerSchema, string>();

        /// <summary>
        /// Initialize On re-import happens, when the user decides to re-import after they have added new methods etc, we need to re-initialize
        /// </summary>
        public static IReadOnlyDictionary<SwaggerSchema, string> NameMap => (IReadOnlyDictionary<SwaggerSchema, string>)_nameMap;

        private const string UnknownTypePrefix = "UnknownType_";

        /// <inheritdoc />
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader == null)
                throw new ArgumentNullException(nameof(reader));
            if (objectType == null)
                throw new ArgumentNullException(nameof(objectType));

            try
            {
                return ReadSwaggerDefinitions(reader);
            }
            catch (Exception ex)
            {
                throw new ServiceDescriptorException(Resources.Exception_FailedToParseSwaggerFile, ex);
            }
        }

        /// <summary>
        /// Read Globally - We handle reading swagger in this case, understanding what the immediate items we need
        /// </summary>
        private object ReadSwaggerDefinitions(JsonReader reader)
        {
            // The reader must sit on the opening brace of the definitions object; anything else is
            // rejected before loading.
            if (reader.TokenType != JsonToken.StartObject)
                throw new ServiceDescriptorException(Resources.Exception_InvalidSwaggerSection, "definitions", null);

            IDictionary<string, SwaggerSchema> results = new Dictionary<string, SwaggerSchema>();

            try
            {
                var jObject = JObject.Load(reader);
                var properties = jObject.Properties();
                foreach (var property in properties)
                {
                    // Names are encoded and capitalized before use, so two raw names that end up
                    // identical make Add throw; that definition is then dropped by the inner
                    // catch.
                    var key = AntiXssEncoder.XmlAttributeEncode(property.Name).Capitalize();
                    try
                    {
                        if (property.Value is JObject jItem)
                        {
                            SwaggerSchema value = ReadSchema(jItem, key);
                            if (value != null)
                            {
                                results.Add(key, value);
                                // Only the first name seen for a schema object is kept; later
                                // reads of an equal schema keep the earlier name.
                                if (!_nameMap.ContainsKey(value))
                                {
                                    // A blank key still gets a unique map entry, e.g.
                                    // "UnknownType_" followed by a new GUID.
                                    if (string.IsNullOrWhiteSpace(key))
                                        key = $"{UnknownTypePrefix}{Guid.NewGuid()}";

                                    _nameMap.Add(value, key);
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Invalid/unsupported JSON types should be ignored - they will still be obtainable as UnknownType's and be deserialized
                        // by Broker, but they won't be available as servicetype properties and so on.
                    }
                }

                return results;
            }
            catch (Exception ex)
            {
                throw new ServiceDescriptorException(Resources.Exception_FailedToParseSwaggerFile, ex);
            }
        }

        /// <summary>
        /// The map is static and shared, so it must be cleared before a re-import or names from the
        /// previous import stay in place.
        /// </summary>
        public static void ClearNameMap()
        {
            _nameMap.Clear();
        }
    }
}
