using System.Net.Http;

// Stand-in (see the project file): gives the policy provider for a request.
namespace System.Web.Http.Cors
{
    public interface ICorsPolicyProviderFactory
    {
        ICorsPolicyProvider GetCorsPolicyProvider(HttpRequestMessage request);
    }
}
