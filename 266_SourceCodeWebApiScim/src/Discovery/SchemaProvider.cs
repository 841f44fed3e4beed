/*
 * Builds the example object that Swagger shows for a model, taken from a JSON file embedded in the
 * model's assembly. Concrete providers implement CreateExample, usually by calling
 * GetSwaggerExample with their model type, and SchemaProviderFilter attaches that result to the
 * schema. The lookup matches an embedded resource name by suffix, checks that the text is usable,
 * and then deserializes it into an untyped JSON object. When the resource is missing or fails the
 * check, a warning is logged and a shared placeholder object holding an error message is returned
 * instead.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.Web.Api.Common.Extensions;
using SourceCode.Web.Api.Common.Logging;
using SourceCode.Web.Api.Scim.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SourceCode.Web.Api.Scim.Discovery
{
    public abstract class SchemaProvider
    {
        protected const string ExamplesNamespace = "Examples";

        /// <summary>
        /// Shared fallback example: a JObject with one "Message" property. It is built once in the
        /// static constructor and returned on every failed lookup.
        /// </summary>
        private static readonly object _noExample;

        static SchemaProvider()
        {
            var example = new JObject();
            example.Add("Message", Swagger.ModelExampleErrorMessage);
            _noExample = example;
        }

        public abstract object CreateExample();

        protected static object GetSwaggerExample<T>() where T : class => GetSwaggerExample<T>(ExamplesNamespace);

        protected static object GetSwaggerExample<T>(string namespacePrefix = null, bool justValidJson = false) where T : class
        {
            var reference = typeof(T);
            // With the default prefix and T = ScimUser, the pattern is "Examples.ScimUser.json",
            // so any resource ending with that text matches. A blank prefix gives just
            // "ScimUser.json".
            var pattern = string.IsNullOrWhiteSpace(namespacePrefix) ? reference.Name + ".json" : string.Concat(namespacePrefix, ".", reference.Name, ".json");
            if (reference.Assembly.TryGetResourceText(r => r.EndsWith(pattern), out var json))
            {
                // Can this json be deserialized to model T.
                List<string> errors = null;
                // In this mode the text only has to parse as JSON. A parse failure is logged and
                // falls through to the empty-errors warning and the placeholder.
                if (justValidJson)
                {
                    try
                    {
                        JToken.Parse(json);
                        return JsonConvert.DeserializeObject(json);
                    }
                    catch (Exception error)
                    {
                        DevLog.Warn(error, error.Message);
                    }
                }
                else if (json.CanDeserialize<T>(out errors))
                {
                    return JsonConvert.DeserializeObject(json);
                }
                DevLog.Warn(string.Join(Environment.NewLine, errors ?? new List<string>()), Array.Empty<object>());
                return _noExample;
            }
            else
            {
                DevLog.Warn("Failed to get resource ending with '{0}'.", pattern);
                return _noExample;
            }
        }
    }
}
