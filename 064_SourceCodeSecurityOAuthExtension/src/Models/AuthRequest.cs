/*
 * Builds the JSON body of a login request from a dictionary of named token values. Create walks
 * the dictionary and looks up each key in a static table that ignores case. For each match it
 * calls a setter that writes through a ref parameter, so the struct is filled in place. Fields
 * left unset stay null and are omitted when the struct is serialized.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SourceCode.Security.OAuth.Extensions.Models
{
    public struct AuthRequest
    {
        /// <summary>
        /// "Password" and "password" both map to UpdatePassword, so if the input holds both,
        /// whichever non-empty one comes later wins.
        /// </summary>
        private static readonly Dictionary<string, UpdateRequest> _update = new Dictionary<string, UpdateRequest>(System.StringComparer.OrdinalIgnoreCase)
        {
            { Constants.Models.TenancyName, UpdateTenancyName},
            { Constants.Models.UsernameOrEmailAddress, UpdateUsernameOrEmailAddress },
            { Constants.Models.Password, UpdatePassword}
        };

        [JsonProperty(Constants.Models.TenancyName, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string TenancyName { get; set; }

        [JsonProperty(Constants.Models.UsernameOrEmailAddress, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string UsernameOrEmailAddress { get; set; }

        [JsonProperty(Constants.Models.Password, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Password { get; set; }

        public static AuthRequest Create(IReadOnlyDictionary<string, OAuthResourceValue> oauthResource)
        {
            var body = new AuthRequest();
            
            foreach (var kvp in oauthResource)
            {
                // Null or empty values are skipped, so a blank entry never clears a field; unknown
                // keys are ignored.
                if (!string.IsNullOrEmpty(kvp.Value.Value) && _update.TryGetValue(kvp.Key, out var update))
                {
                    update.Invoke(ref body, kvp.Value.Value);
                }
            }

            return body;
        }

        /// <summary>
        /// The parameter is ref because AuthRequest is a struct; a by-value parameter would set
        /// only a copy.
        /// </summary>
        private delegate void UpdateRequest(ref AuthRequest authRequest, string value);

        private static void UpdateTenancyName(ref AuthRequest authRequest, string value)
        {
            authRequest.TenancyName = value;
        }

        private static void UpdateUsernameOrEmailAddress(ref AuthRequest authRequest, string value)
        {
            authRequest.UsernameOrEmailAddress = value;
        }

        private static void UpdatePassword(ref AuthRequest authRequest, string value)
        {
            authRequest.Password = value;
        }
    }
}
