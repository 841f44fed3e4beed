/*
 * Gives Web API one shared CorsPolicyProvider for every request. Its settings are therefore
 * resolved through the dependency resolver.
 */
using System.Net.Http;
using System.Web.Http.Cors;

namespace SmartObjectService.Web.Cors
{
    public class CorsPolicyProviderFactory : ICorsPolicyProviderFactory
    {
        public ICorsPolicyProvider GetCorsPolicyProvider(HttpRequestMessage request)
        {
            return _provider;
        }

        private readonly ICorsPolicyProvider _provider = new CorsPolicyProvider();
    }
}
