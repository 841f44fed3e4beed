using Newtonsoft.Json;

namespace SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Model
{
    /// <summary>
    /// OAuth token response.
    /// </summary>
    internal class OAuthTokenResponse
    {
        /// <summary>
        /// Access token.
        /// </summary>
        [JsonProperty("access_token")]
        internal string AccessToken 
        { 
            get; 
            set; 
        }

        /// <summary>
        /// OAuth Id.
        /// </summary>
        [JsonProperty("id")]
        internal string Id
        {
            get;
            set;
        }

        /// <summary>
        /// Instance url.
        /// </summary>
        [JsonProperty("instance_url")]
        internal string InstanceUrl
        {
            get;
            set;
        }

        /// <summary>
        /// Issued at date/time.
        /// </summary>
        [JsonProperty("issued_at")]
        internal string IssuedAt
        {
            get;
            set;
        }

        /// <summary>
        /// Refresh token.
        /// </summary>
        [JsonProperty("refresh_token")]
        internal string RefreshToken
        {
            get;
            set;
        }

        /// <summary>
        /// Signature.
        /// </summary>
        [JsonProperty("signature")]
        internal string Signature
        {
            get;
            set;
        }

        /// <summary>
        /// Returns null for empty or null json, and throws on malformed json.
        /// </summary>
        internal static OAuthTokenResponse Deserialize(string json)
        {
            return JsonConvert.DeserializeObject<OAuthTokenResponse>(json);
        }
    }
}
