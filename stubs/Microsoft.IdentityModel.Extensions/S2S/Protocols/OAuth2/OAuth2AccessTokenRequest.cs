// Stand-in for SharePoint's server-to-server token library (not served): an OAuth2 access token
// request, sent as a form.
using System.Collections.Generic;

namespace Microsoft.IdentityModel.S2S.Protocols.OAuth2
{
    public class OAuth2AccessTokenRequest : OAuth2Message
    {
        internal readonly Dictionary<string, string> Parameters = new Dictionary<string, string>();

        public string Resource
        {
            get { return Parameters.TryGetValue("resource", out var value) ? value : null; }
            set { Parameters["resource"] = value; }
        }
    }
}
