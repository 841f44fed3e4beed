using System;

namespace SourceCode.Sync.Providers.AAD.Config
{
    /// <summary>
    /// Immutable connection settings for the directory client.
    /// </summary>
    internal sealed class AadClientConfig
    {
        /// <summary>
        /// 	Gets the AAD Uri.
        /// </summary>
        public string Fqdn { get; }

        public string AuthEndpoint { get; }

        public bool ValidateAuthority { get; }

        /// <summary>
        /// 	Gets the OAuth resource identifier.
        /// </summary>
        public Guid   OAuthResourceId       { get; }
        public string OAuthResourceAudience { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AadClientConfig"/> class.
        /// </summary>
        public AadClientConfig(string clientFqdn, Guid oAuthResourceId, string oAuthResourceAudience)
        {
            // Blank or whitespace-only values are rejected, but they are reported as null
            // arguments.
            if (string.IsNullOrWhiteSpace(clientFqdn))
                throw new ArgumentNullException(nameof(clientFqdn));
            if (oAuthResourceId == Guid.Empty)
                throw new ArgumentNullException(nameof(oAuthResourceId));

            // Trims surrounding spaces and slashes, so " host/ " is stored as "host".
            Fqdn                = clientFqdn.Trim().Trim('/');
            OAuthResourceId     = oAuthResourceId;
            // The audience is not validated and may be null.
            OAuthResourceAudience = oAuthResourceAudience;
        }
    }
}
