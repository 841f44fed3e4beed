/*
 * Wraps another configuration client and caches single-variable lookups in an in-memory cache,
 * with a per-variable time-to-live read from a policy dictionary. Only GetVariable and
 * GetVariableAsync use the cache. Both build a key from the environment id and the variable token,
 * look up its TTL in the policy, and either call the wrapped client directly or go through the
 * cache. Every other member forwards straight to the wrapped client, so writes and deletes leave
 * any cached variable in place until its TTL runs out.
 */
using Microsoft.Extensions.Caching.Memory;
using SourceCode.Configuration.Client.Interfaces;
using SourceCode.Configuration.Client.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

namespace SourceCode.JsServiceProvider.Host.Config;

/// <summary>
/// Decorator over IConfigurationClient. The three injected collaborators and the environment id are
/// fixed at construction and shared by every call.
/// </summary>
internal sealed class ConfigurationClientCache : IConfigurationClient
{
    /// <summary>
    /// Serves every uncached call and supplies the value on each cache miss.
    /// </summary>
    private readonly IConfigurationClient _configurationClient;
    /// <summary>
    /// Per-key TTLs. A lookup is cached only if this holds a key equal to one built from this
    /// instance's environment id and the requested token.
    /// </summary>
    private readonly IReadOnlyDictionary<CacheValueKey<string>, TimeSpan> _cachePolicy;
    /// <summary>
    /// Entries are stored under the same CacheValueKey used for the policy lookup, so a shared
    /// cache keeps them apart by environment id and token.
    /// </summary>
    private readonly IMemoryCache _cache;
    /// <summary>
    /// Part of every cache and policy key built by this instance.
    /// </summary>
    private readonly Guid _environmentId;

    public ConfigurationClientCache(IConfigurationClient configurationClient,
        IReadOnlyDictionary<CacheValueKey<string>, TimeSpan> cachePolicy,
        IMemoryCache cache,
        Guid environmentId)
    {
        _configurationClient = configurationClient ?? throw new ArgumentNullException(nameof(configurationClient));
        // Unlike the other arguments, a null policy is accepted; it turns caching off for every
        // variable.
        _cachePolicy = cachePolicy;
        _cache = cache ?? throw new ArgumentNullException(nameof(cache));
        // An empty Guid is rejected, but with ArgumentNullException rather than ArgumentException.
        _environmentId = environmentId != Guid.Empty ? environmentId : throw new ArgumentNullException(nameof(environmentId));
    }

    #region IConfigurationClient

    public Variable GetVariable(string variableToken)
    {
        // The same key serves two purposes: it looks up the TTL and it names the cache entry.
        CacheValueKey<string> key = new(_environmentId, variableToken);
        // The call bypasses the cache when there is no policy, no entry for this key, or a zero
        // TTL. For example, a policy of {key: 00:05:00} caches the value for five minutes, while
        // an entry of TimeSpan.Zero makes every call hit the wrapped client. Filtering out zero
        // also keeps it away from relative expiration, which requires a positive span.
        if (_cachePolicy == null || !_cachePolicy.TryGetValue(key, out TimeSpan ttl) || ttl == TimeSpan.Zero)
        {
            return _configurationClient.GetVariable(variableToken);
        }

        // The factory runs only when the key is missing. IMemoryCache does not lock here, so
        // concurrent misses can each call the wrapped client, and the last write wins. A null
        // result is stored like any other value.
        return _cache.GetOrCreate(key, (entry) =>
        {
            // Expiration is counted from when the entry is created, not from the last access.
            // Repeated reads within the TTL do not extend the entry's life.
            entry.SetAbsoluteExpiration(ttl);
            return _configurationClient.GetVariable(variableToken);
        });
    }

    /// <summary>
    /// Asynchronous mirror of GetVariable with the same bypass rules. On a cache hit it returns
    /// without calling the wrapped client, so the token is not used.
    /// </summary>
    public async Task<Variable> GetVariableAsync(string variableToken, CancellationToken cancellationToken)
    {
        CacheValueKey<string> key = new(_environmentId, variableToken);
        if (_cachePolicy == null || !_cachePolicy.TryGetValue(key, out TimeSpan ttl) || ttl == TimeSpan.Zero)
        {
            return await _configurationClient.GetVariableAsync(variableToken, cancellationToken);
        }

        // As in the synchronous path, concurrent misses on the same key are not merged into a
        // single fetch.
        Variable result = await _cache.GetOrCreateAsync(key, async entry =>
        {
            entry.SetAbsoluteExpiration(ttl);
            // The token passed in is the one from the call that missed. Later callers that hit the
            // entry get the value this call fetched.
            Variable variable = await _configurationClient.GetVariableAsync(variableToken, cancellationToken);
            return variable;
        });
        return result;
    }

    /// <summary>
    /// This member and every one below it forward unchanged to the wrapped client, with no caching
    /// and no eviction.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public IEnumerable<FeatureResponse> GetFeatures()
        => _configurationClient.GetFeatures();

    [ExcludeFromCodeCoverage]
    public Task<IEnumerable<FeatureResponse>> GetFeaturesAsync(CancellationToken cancellationToken)
        => _configurationClient.GetFeaturesAsync(cancellationToken);

    [ExcludeFromCodeCoverage]
    public FeatureState GetFeatureState(string featureName)
        => _configurationClient.GetFeatureState(featureName);

    [ExcludeFromCodeCoverage]
    public Task<FeatureState> GetFeatureStateAsync(string featureName, CancellationToken cancellationToken)
        => _configurationClient.GetFeatureStateAsync(featureName, cancellationToken);

    [ExcludeFromCodeCoverage]
    public Service GetService(string serviceTypeId, int serviceId)
        => _configurationClient.GetService(serviceTypeId, serviceId);

    [ExcludeFromCodeCoverage]
    public Task<Service> GetServiceAsync(string serviceTypeId, int serviceId, CancellationToken cancellationToken)
        => _configurationClient.GetServiceAsync(serviceTypeId, serviceId, cancellationToken);

    [ExcludeFromCodeCoverage]
    public IEnumerable<Service> GetServices(string serviceTypeId)
        => _configurationClient.GetServices(serviceTypeId);

    [ExcludeFromCodeCoverage]
    public Task<IEnumerable<Service>> GetServicesAsync(string serviceTypeId, CancellationToken cancellationToken)
        => _configurationClient.GetServicesAsync(serviceTypeId, cancellationToken);

    [ExcludeFromCodeCoverage]
    public IEnumerable<Variable> GetVariables()
        => _configurationClient.GetVariables();

    [ExcludeFromCodeCoverage]
    public Task<IEnumerable<Variable>> GetVariablesAsync(CancellationToken cancellationToken)
        => _configurationClient.GetVariablesAsync(cancellationToken);

    /// <summary>
    /// Writing a variable does not remove the cached copy, so GetVariable can return the old value
    /// until its TTL expires.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public void SetVariable(string variableToken, string variableValue, bool encrypt)
        => _configurationClient.SetVariable(variableToken, variableValue, encrypt);

    /// <summary>
    /// Awaits the forwarded task rather than returning it, so exceptions surface through this
    /// method's own task.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public async Task SetVariableAsync(string variableToken, string variableValue, bool encrypt, CancellationToken cancelToken)
        => await _configurationClient.SetVariableAsync(variableToken, variableValue, encrypt, cancelToken);

    /// <summary>
    /// Deleting a variable also leaves any cached copy in place until it expires.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public void DeleteVariable(string variableToken)
        => _configurationClient.DeleteVariable(variableToken);

    /// <summary>
    /// Awaited like SetVariableAsync.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public async Task DeleteVariableAsync(string variableToken, CancellationToken cancelToken)
        => await _configurationClient.DeleteVariableAsync(variableToken, cancelToken);

    [ExcludeFromCodeCoverage]
    public void RegisterFeature(string featureName, string displayName, string description, bool isActive)
        => _configurationClient.RegisterFeature(featureName, displayName, description, isActive);

    /// <summary>
    /// Feature calls are never cached, so feature state always reflects the wrapped client.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public Task RegisterFeatureAsync(string featureName, string displayName, string description, bool isActive, CancellationToken cancellationToken)
        => _configurationClient.RegisterFeatureAsync(featureName, displayName, description, isActive, cancellationToken);

    [ExcludeFromCodeCoverage]
    public void UnregisterFeature(string featureName)
        => _configurationClient.UnregisterFeature(featureName);
    [ExcludeFromCodeCoverage]
    public Task UnregisterFeatureAsync(string featureName, CancellationToken cancellationToken)
       => _configurationClient.UnregisterFeatureAsync(featureName, cancellationToken);

    [ExcludeFromCodeCoverage]
    public void UpdateFeatureState(string featureName, FeatureState featureState)
        => _configurationClient.UpdateFeatureState(featureName, featureState);

    [ExcludeFromCodeCoverage]
    public Task UpdateFeatureStateAsync(string featureName, FeatureState featureState, CancellationToken cancellationToken)
        => _configurationClient.UpdateFeatureStateAsync(featureName, featureState, cancellationToken);

    /// <summary>
    /// Service-type and service calls are forwarded with their arguments unchanged.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public ServiceType AddServiceType(ServiceTypeRequest serviceTypeRequest)
        => _configurationClient.AddServiceType(serviceTypeRequest);

    [ExcludeFromCodeCoverage]
    public ServiceType GetServiceType(string serviceTypeId)
        => _configurationClient.GetServiceType(serviceTypeId);

    [ExcludeFromCodeCoverage]
    public Task<ServiceType> GetServiceTypeAsync(string serviceTypeId, CancellationToken cancellationToken)
        => _configurationClient.GetServiceTypeAsync(serviceTypeId, cancellationToken);

    [ExcludeFromCodeCoverage]
    public IEnumerable<ServiceType> GetServiceTypes()
        => _configurationClient.GetServiceTypes();

    [ExcludeFromCodeCoverage]
    public Task<ServiceType> AddServiceTypeAsync(ServiceTypeRequest serviceTypeRequest, CancellationToken cancellationToken)
        => _configurationClient.AddServiceTypeAsync(serviceTypeRequest, cancellationToken);

    [ExcludeFromCodeCoverage]
    public void UpdateServiceStatus(string serviceTypeId, int serviceId, ServiceState status)
        => _configurationClient.UpdateServiceStatus(serviceTypeId, serviceId, status);

    [ExcludeFromCodeCoverage]
    public Task UpdateServiceStatusAsync(string serviceTypeId, int serviceId, ServiceState status, CancellationToken cancellationToken)
        => _configurationClient.UpdateServiceStatusAsync(serviceTypeId, serviceId, status, cancellationToken);

    [ExcludeFromCodeCoverage]
    public Task<IEnumerable<ServiceType>> GetServiceTypesAsync(CancellationToken cancellationToken)
        => _configurationClient.GetServiceTypesAsync(cancellationToken);

    [ExcludeFromCodeCoverage]
    public void RemoveServiceType(string serviceTypeId)
        => _configurationClient.RemoveServiceType(serviceTypeId);

    [ExcludeFromCodeCoverage]
    public Task RemoveServiceTypeAsync(string serviceTypeId, CancellationToken cancellationToken)
        => _configurationClient.RemoveServiceTypeAsync(serviceTypeId, cancellationToken);

    [ExcludeFromCodeCoverage]
    public void UpdateServiceType(string serviceTypeId, ServiceTypeRequest serviceTypeRequest)
        => _configurationClient.UpdateServiceType(serviceTypeId, serviceTypeRequest);

    [ExcludeFromCodeCoverage]
    public Task UpdateServiceTypeAsync(string serviceTypeId, ServiceTypeRequest serviceTypeRequest, CancellationToken cancellationToken)
        => _configurationClient.UpdateServiceTypeAsync(serviceTypeId, serviceTypeRequest, cancellationToken);

    /// <summary>
    /// Shard reads and writes bypass the cache entirely.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public ShardResponse GetShard()
        => _configurationClient.GetShard();

    [ExcludeFromCodeCoverage]
    public Task<ShardResponse> GetShardAsync(CancellationToken cancelToken)
        => _configurationClient.GetShardAsync(cancelToken);

    [ExcludeFromCodeCoverage]
    public void DeleteShard()
        => _configurationClient.DeleteShard();

    [ExcludeFromCodeCoverage]
    public Task DeleteShardAsync(CancellationToken cancelToken)
        => _configurationClient.DeleteShardAsync(cancelToken);

    [ExcludeFromCodeCoverage]
    public void UpdateShard(string value)
        => _configurationClient.UpdateShard(value);

    [ExcludeFromCodeCoverage]
    public Task UpdateShardAsync(string value, CancellationToken cancelToken)
        => _configurationClient.UpdateShardAsync(value, cancelToken);

    /// <summary>
    /// Although this method is synchronous, it accepts a cancellation token and passes it to the
    /// wrapped client unchanged.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public Service RegisterService(string serviceTypeId, ServiceRequest serviceRequest, CancellationToken cancellationToken)
        => _configurationClient.RegisterService(serviceTypeId, serviceRequest, cancellationToken);

    /// <summary>
    /// Returns the wrapped client's task directly, without awaiting it here.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public Task<Service> RegisterServiceAsync(string serviceTypeId, ServiceRequest serviceRequest, CancellationToken cancellationToken)
        => _configurationClient.RegisterServiceAsync(serviceTypeId, serviceRequest, cancellationToken);
    #endregion
}
