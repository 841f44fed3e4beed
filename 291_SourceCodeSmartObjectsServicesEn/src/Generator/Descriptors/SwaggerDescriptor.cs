/*
 * Root of a Swagger 2.0 document as Newtonsoft.Json binds it. Each JSON section maps to a
 * property, and definitions and paths go through their own converters. The host, base path and
 * scheme setters clean values as they are assigned, so the stored values are already normalized
 * once binding finishes.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Extensions;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Generator.Descriptors
{
    public class SwaggerDescriptor : ISwaggerDescriptor
    {
        /// <summary>
        /// SwaggerOperationConverter copies operation properties whose names start with this prefix
        /// into the operation's Extensions.
        /// </summary>
        public const string ExtensionPrefix = "x-k2-";
        private string _basePath;
        private string _host;
        private IList<string> _supportedUrlSchemes;

        /// <summary>
        /// The map that GetNameMap returns is static state on SwaggerDefinitionsConverter, shared
        /// by every descriptor, and constructing a descriptor calls ClearNameMap on it.
        /// </summary>
        public SwaggerDescriptor() => SwaggerDefinitionsConverter.ClearNameMap();

        [JsonProperty("basePath")]
        public string BasePath
        {
            get => _basePath;
            // Slashes are trimmed from both ends before ToSafeRestUrl runs, so "/api/v1/" reaches
            // it as "api/v1".
            set => _basePath = value.Trim('/').ToSafeRestUrl();
        }

        [JsonProperty("parameters")]
        public IDictionary<string, SwaggerParameter> CommonParameters { get; set; }

        [JsonProperty("responses")]
        public IDictionary<string, SwaggerResponse> CommonResponses { get; set; }

        [JsonConverter(typeof(SwaggerDefinitionsConverter)), JsonProperty("definitions")]
        public IDictionary<string, SwaggerSchema> Entities { get; set; }

        [JsonProperty("host")]
        public string Host
        {
            get => _host;
            set => _host = value.Trim('/').ToSafeRestUrl();
        }

        [JsonConverter(typeof(SwaggerPathDictionaryConverter)), JsonProperty("paths")]
        public IDictionary<string, SwaggerPathItem> Paths { get; set; }

        [JsonProperty("schemes")]
        public IList<string> SupportedUrlSchemes
        {
            get => _supportedUrlSchemes;
            set
            {
                // Keeps only the schemes also listed in Constants.SupportedUrlSchemes, ignoring
                // case, in input order with duplicates dropped. If none match, it falls back to a
                // single "http".
                _supportedUrlSchemes = value.Intersect(Constants.SupportedUrlSchemes, System.StringComparer.CurrentCultureIgnoreCase).ToList();
                if (!_supportedUrlSchemes.Any())
                {
                    _supportedUrlSchemes = new List<string> { "http" };
                }
            }
        }

        [JsonProperty("swagger")]
        public string SwaggerVersion { get; set; }

        public static IReadOnlyDictionary<SwaggerSchema, string> GetNameMap() => SwaggerDefinitionsConverter.NameMap;
    }
}
