/*
 * JSON converter that reads the "components" object of an OpenAPI v3 document into a dictionary of
 * schemas keyed by encoded, capitalised name. Each schema found is also recorded in a static name
 * map, which lasts across reads and across every instance until ClearNameMap is called. Any
 * parsing failure is wrapped in a ServiceDescriptorException.
 */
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
    /// Converts OpenAPI v3 component schemas (models) into collection kept by name.
    /// </summary>
    public class SwaggerDefinitionsConverterV3 : SwaggerConverterBase<IDictionary<String, SwaggerSchema>>
    {
        #region Fields

        private const String UnknownTypePrefix = "UnknownType_";

        /// <summary>
        /// Static and shared by every converter instance and thread, keyed by the schema objects
        /// themselves; it is kept across documents until cleared.
        /// </summary>
        private static readonly IDictionary<SwaggerSchema, String> _nameMap = new Dictionary<SwaggerSchema, String>();

        #endregion

        #region Properties

        /// <summary>
        /// A cast view of the same dictionary, not a copy, so readers see entries added after they
        /// obtained it.
        /// </summary>
        public static IReadOnlyDictionary<SwaggerSchema, String> NameMap => (IReadOnlyDictionary<SwaggerSchema, String>)_nameMap;

        #endregion

        #region Methods
        
        public override Object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer)
        {
            if (reader == null) { throw new ArgumentNullException(nameof(reader)); }
            if (objectType == null) { throw new ArgumentNullException(nameof(objectType)); }
            try
            {
                return ReadSwaggerComponentsSchemas(reader);
            }
            catch (Exception ex)
            {
                // A failure inside the inner try arrives already wrapped, so the caller then sees
                // two nested ServiceDescriptorExceptions.
                throw new ServiceDescriptorException(Resources.Exception_FailedToParseSwaggerFile, ex);
            }
        }

        private Object ReadSwaggerComponentsSchemas(JsonReader reader)
        {
            // The reader must sit on the opening brace of "components"; otherwise the section is
            // rejected before anything is loaded.
            if (reader.TokenType != JsonToken.StartObject) { throw new ServiceDescriptorException(Resources.Exception_InvalidSwaggerSection, "components", null); }
            IDictionary<String, SwaggerSchema> models = new Dictionary<String, SwaggerSchema>();
            try
            {
                var components = JObject.Load(reader);
                // A components object with no "schemas" key returns an empty dictionary.
                if (components.ContainsKey("schemas"))
                {
                    // The cast throws if "schemas" is not an object; that error is caught below
                    // and wrapped.
                    foreach (var property in ((JObject) components["schemas"]).Properties())
                    {
                        // Encodes the name for XML attributes before capitalising it, so the
                        // dictionary key can differ from the raw JSON name.
                        var name = AntiXssEncoder.XmlAttributeEncode(property.Name).Capitalize();
                        // Schema entries whose value is not a JSON object are skipped silently.
                        if (property.Value is JObject prop)
                        {
                            var definition = ReadSchema(prop, name);
                            if (definition != null)
                            {
                                // Two names that encode and capitalise to the same key make Add
                                // throw, which fails the whole read.
                                models.Add(name, definition);
                                if (!_nameMap.ContainsKey(definition)) // Also register it in the name map
                                {
                                    // A blank name gets a generated unique name, but only in the
                                    // map; the models dictionary has already stored it under the
                                    // blank key.
                                    if (String.IsNullOrWhiteSpace(name)) { name = $"{UnknownTypePrefix}{Guid.NewGuid()}"; }
                                    _nameMap.Add(definition, name);
                                }
                            }
                        }
                    }
                }
                return models;
            }
            catch (Exception ex)
            {
                throw new ServiceDescriptorException(Resources.Exception_FailedToParseSwaggerFile, ex);
            }
        }

        /// <summary>
        /// Call between documents, since entries from earlier reads otherwise stay in the shared
        /// map.
        /// </summary>
        public static void ClearNameMap()
        {
            _nameMap.Clear();
        }

        #endregion
    }
}
