/*
 * Supplies the Web API CORS policy. Each request gets a freshly built policy that allows any
 * header, any method and credentials. The allowed origins are copied from the settings context's
 * CorsSettings. The settings come from the internal constructor or, failing that, are looked up in
 * the global dependency resolver on a request and then kept in the field.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Cors;
using System.Web.Http;
using System.Web.Http.Cors;
using SourceCode.Web.Api.Common.Logging;

namespace SmartObjectService.Web.Cors
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = false)]
    public class CorsPolicyProvider : Attribute, ICorsPolicyProvider
    {
        /// <summary>
        /// Acts only as a template: its three flags are copied into each new policy, and its
        /// Origins list is never filled.
        /// </summary>
        private readonly CorsPolicy _policy;
        private ISmartObjectSettingsContext _settings;

        public CorsPolicyProvider()
        {
            DevLog.Debug("Instantiating CorsPolicyProvider.");

            // The base of the policy built for each request; headers, methods and credentials
            // are always allowed.
            _policy = new CorsPolicy
                {
                    AllowAnyHeader = true,
                    AllowAnyMethod = true,
                    SupportsCredentials = true
                };
        }

        /// <summary>
        /// Lets the settings be supplied directly. A null is only logged, and a later request falls
        /// back to the resolver lookup.
        /// </summary>
        internal CorsPolicyProvider(ISmartObjectSettingsContext settings) : this()
        {
            DevLog.WarnIfNull(settings, "Settings object is null.");
            _settings = settings;
        }

        public Task<CorsPolicy> GetCorsPolicyAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            DevLog.Debug("{0}({1}, cancellationToken", nameof(GetCorsPolicyAsync), request?.Headers?.Referrer);
            // The lookup result is stored only when it is not null. If the resolver has no
            // settings, the lookup is tried again on the next request.
            if (_settings == null)
            {
                _settings = GlobalConfiguration.Configuration.DependencyResolver.GetService(typeof(ISmartObjectSettingsContext)) as ISmartObjectSettingsContext;
            }
            var newCollection = _settings?.CorsSettings?.AllowedOrigins;
            DevLog.WarnIfNull(newCollection, "List of allowed origins is null.");
            DevLog.Debug("Retrieved {0} origins from cache. Clearing {1} origins from active policy.",
                         newCollection?.Count,
                         _policy?.Origins?.Count);

            DevLog.WarnIfNull(_policy, "Existing CORS policy is null.");
            // A new policy is built from the settings on every request, so changes take effect
            // without a restart and concurrent requests do not share one list.
            var policy = new CorsPolicy
                {
                    AllowAnyHeader = _policy.AllowAnyHeader,
                    AllowAnyMethod = _policy.AllowAnyMethod,
                    SupportsCredentials = _policy.SupportsCredentials
                };
            // Null or empty origins leave the policy with no origins. Because AllowAnyOrigin is
            // not set, no cross-origin caller then matches.
            if (newCollection != null && newCollection.Any())
            {
                foreach (var s in newCollection)
                {
                    DevLog.Debug("Adding '{0}' to active policy.", s);
                    policy.Origins.Add(s);
                }
            }

            DevLog.Debug("New active CORS policy:\n {0}", policy.ToString());

            // The policy is built synchronously, so it is wrapped in a completed task.
            return Task.FromResult(policy);
        }
    }
}
