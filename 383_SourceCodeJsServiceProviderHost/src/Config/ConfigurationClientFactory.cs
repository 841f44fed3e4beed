/*
 * Builds the configuration client for the environment named in the current request's route. Create
 * reads the environmentId route value. If the endpoint starts with "develop:", it returns a debug
 * client fed by DevelopmentValues. Otherwise it loads a client certificate through
 * ICertificateLoader, creates a remote ConfigurationClient, and wraps it in
 * ConfigurationClientCache with a one-minute policy for the host connection string. Requests
 * without a usable environment id get null instead of a client.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using SourceCode.Configuration.Client;
using SourceCode.Configuration.Client.Interfaces;
using SourceCode.Extensions.Certificate;
using SourceCode.Extensions.Certificate.Interfaces;
using SR = SourceCode.JsServiceProvider.Host.Properties.Resources;

namespace SourceCode.JsServiceProvider.Host.Config;

internal static class ConfigurationClientFactory
{
    private static readonly TimeSpan s_oneMinuteTimeSpan = TimeSpan.FromSeconds(60);
    /// <summary>
    /// Kept as one static delegate instance, so removing it before adding it targets the same
    /// delegate and it is never registered twice.
    /// </summary>
    private static readonly RemoteCertificateValidationCallback s_acceptAnyCertificate = (_, _, _, _) => true;

    public static async Task<IConfigurationClient> Create(IServiceProvider provider)
    {
        // Assumes an active MVC action context, so this is meant to be resolved while a routed
        // request is being handled.
        var actionContext = provider.GetRequiredService<IActionContextAccessor>().ActionContext!;
        var environmentId = actionContext.RouteData.Values["environmentId"];

        // A missing value, text that is not a GUID, and the empty GUID all produce null rather
        // than an exception, so callers receive a null client.
        if (environmentId == null ||
            !Guid.TryParse(environmentId.ToString(), out var environmentIdGuid) ||
            environmentIdGuid == Guid.Empty)
        {
            return null!;
        }

        var configSettings = provider.GetRequiredService<IOptions<ConfigurationServiceSettings>>();
        var settings = configSettings.Value;

        // The prefix check ignores case, so "Develop:local" also selects the debug client, and no
        // certificate is loaded on that path.
        if (settings.Endpoint.StartsWith("develop:", StringComparison.OrdinalIgnoreCase))
        {
            return new ConfigurationClientDebug(settings.DevelopmentValues);
        }

        var certLoader = provider.GetRequiredService<ICertificateLoader>();
        var client = await Create(settings, environmentIdGuid, certLoader, CancellationToken.None);

        // Only the host server connection string variable for this environment gets a cache
        // lifetime, of one minute.
        var cachePolicies = new Dictionary<CacheValueKey<string>, TimeSpan>
        {
            [new CacheValueKey<string>(environmentIdGuid, "[HOSTSERVERCONNECTIONSTRING]")] = s_oneMinuteTimeSpan,
        };

        var memoryCache = provider.GetRequiredService<IMemoryCache>();
        var cacheClient = new ConfigurationClientCache(client, cachePolicies, memoryCache, environmentIdGuid);

        return cacheClient;
    }

    private static async Task<IConfigurationClient> Create(ConfigurationServiceSettings configSettings, Guid environmentId, ICertificateLoader certLoader, CancellationToken cancellationToken)
    {
        if (configSettings == null)
        {
            throw new ArgumentNullException(nameof(configSettings));
        }

        if (configSettings.Certificate == null)
        {
            throw new ArgumentNullException(nameof(configSettings.Certificate));
        }

        var endpoint = new Uri(configSettings.Endpoint, UriKind.Absolute);
        var store = configSettings.Certificate.Store;
        var location = configSettings.Certificate.Location;
        var allowInvalid = configSettings?.Certificate?.AllowInvalid ?? false;

        var certInfo = new CertificateInfo
        {
            AllowInvalid = allowInvalid
        };

        // A vault name switches to lookup by certificate name in that vault. Otherwise the
        // certificate is found in a local store by subject and issuer, and an empty or whitespace
        // subject fails with InvalidOperationException.
        if (!string.IsNullOrEmpty(configSettings.Certificate.VaultName))
        {
            certInfo.CertificateName = configSettings.Certificate.CertificateName;
            certInfo.VaultName = configSettings.Certificate.VaultName;
        }
        else
        {
            if (string.IsNullOrWhiteSpace(configSettings.Certificate.Subject))
            {
                throw new InvalidOperationException(SR.CertificateInvalidSubjectException);
            }

            certInfo.Store = store.ToString();
            certInfo.Location = location.ToString();
            certInfo.Subject = configSettings.Certificate.Subject;
            certInfo.Issuer = configSettings.Certificate.Issuer;
        }

        var certificate = await certLoader.LoadCertificateAsync(certInfo, cancellationToken);

        // Need this to allow self signed certificates to be accepted.
        if (allowInvalid)
        {
            // ServicePointManager's callback is process-wide, so once any client allows invalid
            // certificates, the accept-all delegate stays registered for the process; removing it
            // first keeps repeated calls from stacking copies.
            ServicePointManager.ServerCertificateValidationCallback -= s_acceptAnyCertificate;
            ServicePointManager.ServerCertificateValidationCallback += s_acceptAnyCertificate;
        }

        return ConfigurationClient.Create(endpoint, environmentId, certificate);
    }
}
