using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Cors;

// Stand-in (see the project file): gives the policy for a request.
namespace System.Web.Http.Cors
{
    public interface ICorsPolicyProvider
    {
        Task<CorsPolicy> GetCorsPolicyAsync(HttpRequestMessage request, CancellationToken cancellationToken);
    }
}
