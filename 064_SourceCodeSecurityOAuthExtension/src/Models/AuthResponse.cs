/*
 * Holds the fields read from the token endpoint's JSON reply, each as a string. UiPathClient reads
 * only Result, which it uses as the access token.
 */
using Newtonsoft.Json;

namespace SourceCode.Security.OAuth.Extensions.Models
{
    public struct AuthResponse
    {
        /// <summary>
        /// Ignore omits null members only when this struct is serialized; fields missing from a
        /// reply simply stay null after reading.
        /// </summary>
        [JsonProperty(Constants.Models.Result, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Result { get; set; }

        [JsonProperty(Constants.Models.TargetUrl, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string TargetUrl { get; set; }

        [JsonProperty(Constants.Models.Success, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Success { get; set; }

        [JsonProperty(Constants.Models.Error, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Error { get; set; }

        [JsonProperty(Constants.Models.UnAuthorizedRequest, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string UnAuthorizedRequest { get; set; }

        [JsonProperty(Constants.Models.Abp, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Abp { get; set; }
    }
}
