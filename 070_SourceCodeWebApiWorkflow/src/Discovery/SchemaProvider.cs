using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.Web.Api.Common.Extensions;
using SourceCode.Web.Api.Common.Logging;

namespace SourceCode.Web.Api.Workflow.Discovery
{
    /// <summary>
    /// This wrapper class exists purely because Swagger doesn't recognise the example if the <see cref="object"/>is a <see cref="JObject"/>.
    /// </summary>
    public abstract class SchemaProvider
    {
        protected const string ExamplesNamespace = "Examples";

        /// <summary>
        /// Invoked by SchemaProviderFilter through a parameterless constructor.
        /// </summary>
        public abstract object CreateExample();

        protected static object GetSwaggerExample<T>()
            where T : class
        {
            return GetSwaggerExample<T>(ExamplesNamespace);
        }

        /// <summary>
        /// Returns the object from the embedded JSON file that follows the following pattern: 
        /// [namespacePrefix].[<see cref="System.Type.Name"/>]`+`.json`;
        /// <example>
        /// command.Examples.GetEnvironmentFieldsById.json
        /// </example>
        /// </summary>
        /// <typeparam name="T">The first or last class in a namespace to find, i.e. <see cref="T"/>.`+`</typeparam>
        /// <param name="namespacePrefix">The namespace with which to search.</param>
        /// <param name="justValidJson">Whether the example only has to be valid JSON instead of matching <typeparamref name="T"/>.</param>
        /// <returns>The object from the JSON file with the matching namespace otherwise null.</returns>
        protected static object GetSwaggerExample<T>(string namespacePrefix = null,
            bool justValidJson = false) where T : class
        {
            var t = typeof(T);

            var fullExample =
                !string.IsNullOrWhiteSpace(namespacePrefix)
                    ? $"{namespacePrefix}.{t.Name}.json"
                    : $"{t.Name}.json";

            // The resource is matched by suffix, so the first resource name ending with the file
            // name is used.
            if (t.Assembly.TryGetResourceText(s => s.EndsWith(fullExample), out var exampleText))
            {
                List<string> errors = null;

                if (justValidJson)
                    try
                    {
                        // Parse gives a clear error for malformed JSON before the deserialization.
                        JToken.Parse(exampleText);
                        // Deserialized untyped, so the example keeps the file's exact shape.
                        return JsonConvert.DeserializeObject(exampleText);
                    }
                    catch (Exception ex)
                    {
                        DevLog.Warn(ex, ex.Message);
                    }
                else if (exampleText.CanDeserialize<T>(out errors))
                    return JsonConvert.DeserializeObject(exampleText);

                if (errors != null)
                    DevLog.Warn(string.Join(Environment.NewLine, errors));
                // A placeholder message object is returned, never null, so the schema always shows
                // something.
                return _noExample;
            }

            DevLog.Warn("Failed to get resource ending with '{0}'.", fullExample);
            return _noExample;
        }

        /// <summary>
        /// A single shared instance is returned on every failure.
        /// </summary>
        private static readonly object _noExample = new JObject
        {
            {"Message", Resources.Swagger.ModelExampleErrorMessage}
        };
    }
}
