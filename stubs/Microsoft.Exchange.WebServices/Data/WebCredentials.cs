// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System.Net;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>A user name and password, with a domain for Windows accounts.</summary>
    public class WebCredentials : ExchangeCredentials
    {
        private readonly NetworkCredential _credential;

        public WebCredentials(string username, string password)
        {
            _credential = new NetworkCredential(username, password);
        }

        public WebCredentials(string username, string password, string domain)
        {
            _credential = new NetworkCredential(username, password, domain);
        }

        internal override void Apply(HttpWebRequest request)
        {
            request.Credentials = _credential;
        }
    }
}
