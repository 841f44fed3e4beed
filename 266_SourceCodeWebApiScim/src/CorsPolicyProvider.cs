/*
 * Supplies Web API's CORS policy for each request. A base policy that allows any header and method
 * with credentials is copied, and the allowed origins are read from the settings context on every
 * call, so origin changes take effect without a restart. Settings come from the internal
 * constructor; otherwise they are resolved from the dependency resolver on the first request and
 * then kept.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Cors;
using System.Web.Http;
using System.Web.Http.Cors;
using SourceCode.Web.Api.Common.DataContexts;
using SourceCode.Web.Api.Common.Logging;

namespace SourceCode.Web.Api.Scim
{
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
  public sealed class CorsPolicyProvider : Attribute, ICorsPolicyProvider
  {
    public CorsPolicyProvider()
    {
      DevLog.Debug($"Instantiating {nameof(CorsPolicyProvider)}.");
      // This is only a template. Each returned policy copies its header, method and credential
      // flags, while its Origins stay empty.
      _policy = new CorsPolicy()
      {
        AllowAnyHeader = true,//https://tools.ietf.org/html/rfc6454#section-7.4
        AllowAnyMethod = true,//https://tools.ietf.org/html/rfc6454#section-7.4 
        SupportsCredentials = true,
      };
    }

    internal CorsPolicyProvider(ISettingsContext settings) : this()
    {
      DevLog.WarnIfNull(settings, "Settings object is null.");
      _settings = settings;
    }


    public Task<CorsPolicy> GetCorsPolicyAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
      DevLog.Debug("{0}({1}, cancellationToken", nameof(GetCorsPolicyAsync), request?.Headers?.Referrer);
      if (_settings == null)
      {
        // Settings are resolved lazily because the parameterless constructor, which the factory
        // uses, has none. A null result or failed cast leaves the field null, so resolution is
        // retried on the next call.
        _settings = GlobalConfiguration.Configuration.DependencyResolver.GetService(typeof(ISettingsContext)) as ISettingsContext;
      }
      var origins = _settings?.CorsSettings?.AllowedOrigins;
      DevLog.WarnIfNull(origins, "List of allowed origins is null.");
      DevLog.Debug($"Retrieved {origins?.Count} origins from cache. Clearing {_policy?.Origins?.Count} origins from active policy.");
      DevLog.WarnIfNull(_policy, "Existing CORS policy is null.");
      // Built fresh from the base policy on each call so removed origins stop being allowed; with no
      // configured origins the policy allows none.
      var policy = new CorsPolicy()
      {
        AllowAnyHeader = _policy.AllowAnyHeader,
        AllowAnyMethod = _policy.AllowAnyMethod,
        SupportsCredentials = _policy.SupportsCredentials,
      };
      if (origins != null && origins.Any())
      {
        foreach (var url in origins)
        {
          DevLog.Debug("Adding '{0}' to active policy.", url);
          // Entries are added exactly as stored, with no trimming or deduplication here.
          policy.Origins.Add(url);
        }
      }
      DevLog.Debug($"New active CORS policy:\n {policy}");
      // A separate policy instance is returned on every call.
      return Task.FromResult<CorsPolicy>(policy);
    }

    private readonly CorsPolicy _policy;
    private ISettingsContext _settings;
  }
}
