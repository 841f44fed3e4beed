/*
 * Turns a Swagger 2.0 or OpenAPI 3.0-or-later JSON document into C# source text and compiles it.
 * The constructor reads the document's version, deserializes it into the matching descriptor type
 * and takes that type's schema-to-class-name map. GenerateClasses and GenerateProxy each append
 * one source unit to a shared list, one built from the name map and the other from the
 * descriptor's paths. CompileAssembly compiles whatever that list holds when it runs, so both
 * generators must be called first for their output to be included. IsSwaggerDescriptor uses the
 * same version probe to check raw JSON on its own.
 */
using SourceCode.SmartObjects.Services.Endpoints.Rest.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Generator.Descriptors;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Generator
{

    public class SwaggerAssemblyBuilder : AssemblyBuilder
    {

        /// <summary>
        /// Generated C# source units, in the order the Generate methods added them; Classes exposes
        /// this list and CompileAssembly compiles it as one set.
        /// </summary>
        readonly IList<string> _codeUnits = new List<string>();

        readonly ISwaggerDescriptor _serviceDescriptor;

        /// <summary>
        /// Maps each schema to the class name generated for it; stays null when the document's
        /// version matches neither branch of the constructor.
        /// </summary>
        readonly IReadOnlyDictionary<SwaggerSchema, string> _nameMap;

        /// <summary>
        /// Null when built through the two-argument constructor, so generation then runs with no
        /// configuration.
        /// </summary>
        ServiceConfiguration _serviceConfig;

        /// <summary>
        /// Documents at or above this version take the OpenAPI 3 path; for example "3.0.1" compares
        /// as 3.0.1 &gt;= 3.0.
        /// </summary>
        private readonly Version targetVersion = new Version("3.0");

        public SwaggerAssemblyBuilder(string descriptorJson, string assemblyName) : base(assemblyName)
        {
            _serviceConfig = null;
            // A document without an "openapi" or "swagger" key is treated as 2.0, and a version
            // string that Version cannot parse, such as one with a single component, makes the
            // constructor throw.
            var swaggerVersion = new Version("2.0");
            var documentVersion = ReadSwaggerVersion(descriptorJson);
            if (documentVersion != null)
            {
                swaggerVersion = new Version(documentVersion);
            }
            if (swaggerVersion >= targetVersion)
            {
                // Publishes the configuration, null in this constructor, to the shared
                // deserialization context before parsing, so code run during V3 deserialization
                // can read it.
                JsonDeserializationContext.ServiceConfig.Value = _serviceConfig;
                _serviceDescriptor = ParseSwaggerFileV3(descriptorJson, _serviceConfig);
                _nameMap = SwaggerDescriptorV3.GetNameMap();

            }
            else if (swaggerVersion == new Version("2.0"))
            {
                // Only exactly 2.0 is handled here; any other version below 3.0, such as 1.2 or
                // 2.1, leaves the descriptor and name map null, so GenerateClasses then throws
                // ArgumentNullException from the entity factory and GenerateProxy adds nothing.
                _serviceDescriptor = ParseSwaggerFile(descriptorJson);
                _nameMap = SwaggerDescriptor.GetNameMap();
            }
        }

        public SwaggerAssemblyBuilder(string descriptorJson, string assemblyName, ServiceConfiguration serviceConfig) : base(assemblyName)
        {
            _serviceConfig = serviceConfig;
            var swaggerVersion = new Version("2.0");
            var documentVersion = ReadSwaggerVersion(descriptorJson);
            if (documentVersion != null)
            {
                swaggerVersion = new Version(documentVersion);
            }
            if (swaggerVersion >= targetVersion)
            {
                JsonDeserializationContext.ServiceConfig.Value = _serviceConfig;
                _serviceDescriptor = ParseSwaggerFileV3(descriptorJson, _serviceConfig);
                _nameMap = SwaggerDescriptorV3.GetNameMap();
                // Clears the context after parsing so this configuration is not seen by later
                // deserializations.
                JsonDeserializationContext.ServiceConfig.Value = null;
            }
            else if (swaggerVersion == new Version("2.0"))
            {
                _serviceDescriptor = ParseSwaggerFile(descriptorJson);
                _nameMap = SwaggerDescriptor.GetNameMap();
            }
        }

        internal IEnumerable<string> Classes
        {
            get { return _codeUnits; }
        }

        public override void GenerateClasses()
        {
            // UseJObject is true only when the configuration holds the string "true" (any case)
            // under this key; a missing configuration or key, a non-string value, or unparsable
            // text all leave it false.
            bool.TryParse(_serviceConfig?[Resources.Config_JObject] as string, out bool UseJObject);
                    
            // The factory hands the template one entity per name-map entry, and the rendered text
            // becomes a single source unit.
            var entities = new EntityTemplate(new SwaggerEntityFactory(_nameMap), AssemblyName, UseJObject);
            _codeUnits.Add(entities.TransformText());
        }

        public override void GenerateProxy()
        {
            var swaggerDescriptor = _serviceDescriptor as SwaggerDescriptor;
            var swaggerDescriptorV3 = _serviceDescriptor as SwaggerDescriptorV3;
            // Only one branch can match because the descriptor has one concrete type; a descriptor
            // with null or empty paths adds no proxy unit.
            if (swaggerDescriptor != null)
            {
                if (swaggerDescriptor.Paths != null && swaggerDescriptor.Paths.Any())
                {
                    var proxy = new RestProxyTemplate(new SwaggerEndpointsFactory(swaggerDescriptor, AssemblyName, _serviceConfig), AssemblyName);
                    _codeUnits.Add(proxy.TransformText());
                }
            }
            else if (swaggerDescriptorV3 != null)
            {
                if (swaggerDescriptorV3.Paths != null && swaggerDescriptorV3.Paths.Any())
                {
                    var proxy = new RestProxyTemplate(new SwaggerEndpointsFactory(swaggerDescriptorV3, AssemblyName, _serviceConfig), AssemblyName);
                    _codeUnits.Add(proxy.TransformText());
                }
            }

        }


        protected override CompilerResults CompileAssembly(CompilerParameters compilerParameters, CodeDomProvider codeProvider)
        {
            if (codeProvider == null)
            {
                throw new ArgumentNullException(nameof(codeProvider));
            }

            var sourceCode = _codeUnits.ToArray();

            return codeProvider.CompileAssemblyFromSource(compilerParameters, sourceCode); // ...then we ask the  provider to compile that file into a binary assembly

        }

        static SwaggerDescriptor ParseSwaggerFile(string json)
        {

            try
            {
                // Only JSON syntax errors are wrapped; other deserialization exceptions reach the
                // caller unchanged.
                return JsonConvert.DeserializeObject<SwaggerDescriptor>(json);
            }
            catch (JsonReaderException ex)
            {
                throw new ServiceDescriptorException(Resources.Error_ServiceDescriptor_UnableToParse, ex);
            }

        }

        static SwaggerDescriptorV3 ParseSwaggerFileV3(string json, ServiceConfiguration serviceConfig = null)
        {

            try
            {
                // The configuration travels in StreamingContext.Context, where serialization
                // callbacks for the V3 descriptor types can read it.
                var serializer = JsonSerializer.Create(new JsonSerializerSettings()
                {
                    Context = new StreamingContext(StreamingContextStates.All, serviceConfig)
                });
                using (StringReader sr = new StringReader(json))
                {
                    using (JsonTextReader jsonTextReader = new JsonTextReader(sr))
                    {
                        return serializer.Deserialize<SwaggerDescriptorV3>(jsonTextReader);
                    }
                }
            }
            catch (JsonReaderException ex)
            {
                throw new ServiceDescriptorException(Resources.Error_ServiceDescriptor_UnableToParse, ex);
            }

        }

        /// <summary>
        /// The document's "openapi" value, else its "swagger" value, both keys matched
        /// case-insensitively; null when the JSON has neither.
        /// </summary>
        private static string ReadSwaggerVersion(string json)
        {
            try
            {
                var root = JObject.Parse(json);
                // "openapi" is tried first, so a document that carries both keys reports its
                // openapi value.
                if (root.TryGetValue("openapi", StringComparison.OrdinalIgnoreCase, out JToken token)
                    || root.TryGetValue("swagger", StringComparison.OrdinalIgnoreCase, out token))
                    return token.Value<string>();
            }
            catch (Exception)
            {
                // do nothing
            }
            return null;
        }

        public static bool IsSwaggerDescriptor(string json)
        {
            // Invalid JSON, a root that is not an object, or a root with neither version key
            // gives no version, and so false.
            return Version.TryParse(ReadSwaggerVersion(json), out var parsed) && parsed >= Constants.RequiredDescriptorVersion;
        }

    }
}
