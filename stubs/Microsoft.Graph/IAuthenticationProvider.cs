// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
using System.Net.Http;
using System.Threading.Tasks;

namespace Microsoft.Graph
{
    /// <summary>
    /// Puts the credentials on each request before it is sent.
    /// </summary>
    public interface IAuthenticationProvider
    {
        Task AuthenticateRequestAsync(HttpRequestMessage request);
    }
}
