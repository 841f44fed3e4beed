// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Microsoft.Graph
{
    public class DelegateAuthenticationProvider : IAuthenticationProvider
    {
        private readonly Func<HttpRequestMessage, Task> _authenticate;

        public DelegateAuthenticationProvider(Func<HttpRequestMessage, Task> authenticate)
        {
            _authenticate = authenticate;
        }

        public Task AuthenticateRequestAsync(HttpRequestMessage request)
        {
            // A null delegate throws here; the library's provider checks for null and returns a
            // finished task.
            return _authenticate(request);
        }
    }
}
