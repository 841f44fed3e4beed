using SourceCode.SmartObjects.Services.DocGen.Extensions;
using SourceCode.SmartObjects.Services.DocGen.Helpers;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System;

namespace SourceCode.SmartObjects.Services.DocGen
{
    /// <summary>
    /// Built from the service instance configuration; holds the versioned REST root and the
    /// credentials used to call the document-generation service.
    /// </summary>
    internal class DgServiceContext
    {
        /// <summary>
        /// Appended to the configured root, so a root ending in a slash yields a double slash in
        /// RootUrl.
        /// </summary>
        private const string V2ServicePath = @"/restapi/v2";

        public DgServiceContext(string rootUrl, string apiKey, string apiUserId, string apiPassword)
        {
            // Password is not verified here, so an empty password passes this constructor;
            // TryGetServiceSettings checks it earlier.
            Verify.StringNotNullOrEmpty("rootUrl", rootUrl);
            Verify.StringNotNullOrEmpty("apiKey", apiKey);
            Verify.StringNotNullOrEmpty("apiUserId", apiUserId);

            //Consolidate Service Setup
            RootUrl = rootUrl + V2ServicePath;
            // Throws UriFormatException if the root plus path is not an absolute URI.
            RootUri = new Uri(RootUrl);
            ApiKey = apiKey;
            Username = apiUserId;
            Password = apiPassword;
            AuthenticationMode = AuthenticationMode.Static;
        }

        /// <summary>
        /// Set to Static (the configured username and password) by the constructor; the OAuthToken
        /// property is left unset by the constructor.
        /// </summary>
        public AuthenticationMode AuthenticationMode { get; private set; }

        /// <summary>
        /// Username of user in DocGen.
        /// </summary>
        public string Username { get; private set; }

        /// <summary>
        /// Password of user in DocGen.
        /// </summary>
        public string Password { get; private set; }

        /// <summary>
        /// The root url of docgen
        /// </summary>
        public string RootUrl { get; private set; }

        /// <summary>
        /// Gets the root URI object for the {RootUrl}.
        /// </summary>
        public Uri RootUri { get; set; }

        /// <summary>
        /// Your absolute secret API Key that is applicable to authenticate with DocGen Endpoints, please keep this value secure and secret.
        /// </summary>
        public string ApiKey { get; private set; }

        /// <summary>
        /// The authentication JavaScript Object Notation (JSON) Web Token (JWT)
        /// </summary>
        public string OAuthToken { get; private set; }

        /// <summary>
        /// Get Service Context based on ServiceInstance Properties
        /// </summary>
        /// <param name="service">Current ServiceInstance</param>
        /// <returns></returns>
        internal static DgServiceContext FromServiceInstance(ServiceInstance service)
        {
            // Read before the switch so the rootUrl and ApiKey lookups run whatever the mode.
            AuthenticationMode mode = service.ServiceConfiguration.ServiceAuthentication.AuthenticationMode;
            //make sure to trim whitespaces or any other characters added
            string rootUrl = service.GetConfigValue<string>(DocGenService.PropDocGenUrlKey, true).Trim();
            // Passed false here while the URL lookup passes true, so an absent key is allowed to
            // reach this point; the constructor then rejects null or empty.
            string ApiKey = service.GetConfigValue<string>(DocGenService.PropApiKey, false);
            if (!string.IsNullOrEmpty(ApiKey))
            {
                // Trimmed only when present because Trim on null would throw.
                ApiKey = ApiKey.Trim();
            }            
            switch (mode)
            {
                case AuthenticationMode.ServiceAccount:
                    // we don't support "Service Account" mode since we need to know 
                    // which user is connected with DocGen
                    return null;
                case AuthenticationMode.Static:
                // Any mode other than ServiceAccount, including unknown ones, is treated as
                // username and password.
                default:
                    string userName = service.ServiceConfiguration.ServiceAuthentication.UserName;
                    string password = service.ServiceConfiguration.ServiceAuthentication.Password;
                    // Throws from Verify if the URL, key or user name is empty.
                    return new DgServiceContext(rootUrl, ApiKey, userName, password);
            }
        }
    }
}
