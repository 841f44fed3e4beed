// Stand-in for SharePoint's server-to-server token library (not served): posts an access token
// request to the token server as a form and reads its JSON reply. A refused request throws the
// WebException of the reply.
using System;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;

namespace Microsoft.IdentityModel.S2S.Protocols.OAuth2
{
    public class OAuth2S2SClient
    {
        public OAuth2Message Issue(string securityTokenServiceUrl, OAuth2AccessTokenRequest oauth2Request)
        {
            string body = string.Join("&", oauth2Request.Parameters.Where(p => p.Value != null).Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value)));
            string reply;
            using (var client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                reply = client.UploadString(securityTokenServiceUrl, body);
            }
            JObject values = JObject.Parse(reply);
            return new OAuth2AccessTokenResponse
            {
                AccessToken = (string)values["access_token"],
                ExpiresIn = (string)values["expires_in"]
            };
        }
    }
}
