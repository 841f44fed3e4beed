/*
 * Hands every request the same CorsPolicyProvider, created once per factory without settings, so
 * that provider resolves them on first use.
 */
using System.Net.Http;
using System.Web.Http.Cors;
using SourceCode.Web.Api.Common.Logging;

namespace SourceCode.Web.Api.Scim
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
