// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System.Net;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>An OAuth access token, sent as a bearer token.</summary>
    public class OAuthCredentials : ExchangeCredentials
    {
        private readonly string _token;

        public OAuthCredentials(string token)
        {
            _token = token;
        }

        internal override void Apply(HttpWebRequest request)
        {
            request.Headers[HttpRequestHeader.Authorization] = "Bearer " + _token;
        }
    }
}
