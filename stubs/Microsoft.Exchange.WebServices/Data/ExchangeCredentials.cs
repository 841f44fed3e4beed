// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System.Net;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>How a request authenticates.</summary>
    public abstract class ExchangeCredentials
    {
        internal abstract void Apply(HttpWebRequest request);

        public static implicit operator ExchangeCredentials(NetworkCredential credentials)
        {
            return new WebCredentials(credentials.UserName, credentials.Password, credentials.Domain);
        }
    }
}
