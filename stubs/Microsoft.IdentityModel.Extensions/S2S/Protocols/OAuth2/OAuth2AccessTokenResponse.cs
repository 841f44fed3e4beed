// Stand-in for SharePoint's server-to-server token library (not served): the token server's reply
// to an access token request.
namespace Microsoft.IdentityModel.S2S.Protocols.OAuth2
{
    public class OAuth2AccessTokenResponse : OAuth2Message
    {
        public string AccessToken { get; internal set; }

        /// <summary>
        /// The lifetime in seconds, as the token server wrote it.
        /// </summary>
        public string ExpiresIn { get; internal set; }
    }
}
