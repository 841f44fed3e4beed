/*
 * Holds the fields shared by Swagger operations as read from a definition, and picks an
 * operation's success response. The operationId setter passes the name through ToSafeName as it is
 * assigned, and falls back to an empty string when the regex times out. GetSuccessResponse reads
 * only Responses, so Responses must be set before it is called.
 */
using Newtonsoft.Json;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Extensions;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Generator.Descriptors
{
    /// <summary>
    /// Base operation model for all versions of the Swagger operaion.
    /// </summary>
    public class SwaggerBaseOperation
    {
        private string _methodName;

        /// <summary>
        /// Response key used when an operation declares no 2xx status code.
        /// </summary>
        private const string DefaultResponseLabel = "default";

        public SwaggerBaseOperation()
        {
            // Created here because the setter is private, so readers add entries to this instance
            // rather than replace it.
            Extensions = new Dictionary<string, string>();
        }

        [JsonProperty("consumes")]
        public IList<string> Consumes { get; set; }

        [JsonProperty("deprecated")]
        public bool Deprecated { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("operationId")]
        public string MethodName
        {
            get
            {
                return _methodName;
            }

            set
            {
                try
                {
                    _methodName = value.ToSafeName();
                }
                catch (RegexMatchTimeoutException)
                {
                    _methodName = string.Empty;
                }
            }
        }

        [JsonProperty("parameters")]
        public IList<SwaggerParameter> Parameters { get; set; }

        [JsonProperty("produces")]
        public IList<string> Produces { get; set; }

        [JsonProperty("responses")]
        public IDictionary<string, SwaggerResponse> Responses { get; set; }

        [JsonProperty("schemes")]
        public IList<string> UrlSchemes { get; set; }

        [JsonProperty("vendorExtensions")]
        public Dictionary<string, string> Extensions { get; private set; }

        /// <summary>
        /// Returns the success response of the operation.
        /// </summary>
        /// <returns>Success response, otherwise null</returns>
        public SwaggerResponse GetSuccessResponse()
        {
            // Takes every response whose code starts with '2', or the 'default' response if there
            // are none, and returns the value under the lowest key. For example, keys 404, 201 and
            // 200 give 200, and keys 404 and default give default. Key 404 alone gives an empty
            // pair whose Value is null.
            return Responses.Where(r => !string.IsNullOrEmpty(r.Key) && r.Key.Length > 0 && r.Key[0] == '2')
                .DefaultIfEmpty(Responses.FirstOrDefault(r => r.Key == DefaultResponseLabel))
                .OrderBy(r => r.Key)
                .FirstOrDefault()
                .Value;
        }
    }
}
