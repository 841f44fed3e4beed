using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

// Stand-in (see the project file): a route handler that redirects to a path under the root URL
// its resolver gives for the request.
namespace Swashbuckle.Application
{
    public class RedirectHandler : HttpMessageHandler
    {
        private readonly Func<HttpRequestMessage, string> _rootUrlResolver;
        private readonly string _redirectPath;

        public RedirectHandler(Func<HttpRequestMessage, string> rootUrlResolver, string redirectPath)
        {
            _rootUrlResolver = rootUrlResolver;
            _redirectPath = redirectPath;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var response = request.CreateResponse(HttpStatusCode.MovedPermanently);
            response.Headers.Location = new Uri(_rootUrlResolver(request) + "/" + _redirectPath);
            return Task.FromResult(response);
        }
    }
}
