/*
 * Serves configuration variables from an in-memory table instead of a remote service, so the host
 * can run against fixed values. The constructor copies the supplied key/value pairs once into a
 * case-insensitive dictionary of Variable objects. Both variable lookups then read that dictionary
 * and never change it. When no values are given, every instance points at one shared empty table
 * and every lookup returns null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using SourceCode.Configuration.Client.Interfaces;
using SourceCode.Configuration.Client.Models;

namespace SourceCode.JsServiceProvider.Host.Config;

/// <summary>
/// Implements IConfigurationClient so it can stand in wherever that client is injected; GetVariable
/// and GetVariableAsync are the only members that read the stored values.
/// </summary>
[ExcludeFromCodeCoverage]
internal sealed class ConfigurationClientDebug : IConfigurationClient
{
    /// <summary>
    /// Shared empty table used when no values are supplied; it has capacity zero and the same
    /// ignore-case comparer as a populated table, so lookups behave alike. Nothing writes to it
    /// after creation, which is what lets all instances share it.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, Variable> s_empty = new Dictionary<string, Variable>(0, StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Set only in the constructor; keys compare with OrdinalIgnoreCase, so "DbName" and "DBNAME"
    /// find the same entry.
    /// </summary>
    private readonly IReadOnlyDictionary<string, Variable> _configurationValues;

    public ConfigurationClientDebug(IDictionary<string, string?>? configurationValues)
    {
        // Start from the shared empty table so that null or empty input needs no allocation and
        // the field is never null.
        _configurationValues = s_empty;

        // The property pattern is false for both null and a zero count, so both cases keep the
        // shared empty table.
        if (configurationValues is { Count: > 0 })
        {
            // Sized to the input count so the copy loop does not grow the table.
            var values = new Dictionary<string, Variable>(configurationValues.Count, StringComparer.OrdinalIgnoreCase);

            foreach (var (key, value) in configurationValues)
            {
                // Add throws ArgumentException on a repeated key. Because this table ignores case,
                // a case-sensitive input dictionary holding both "key" and "KEY" makes the
                // constructor throw. A null value is kept as a Variable whose VariableValue is
                // null, so that token is found but carries no value, while a missing token yields
                // no Variable at all.
                values.Add(key, new Variable { VariableToken = key, VariableValue = value });
            }

            // Assigned only after every entry is added, so the field never refers to a half-filled
            // table.
            _configurationValues = values;
        }
    }

    /// <summary>
    /// Returns the stored Variable for the token, matched ignoring case, or null when it is absent.
    /// On a miss TryGetValue leaves result at its default of null, so no branch is needed. A null
    /// token makes the dictionary throw ArgumentNullException.
    /// </summary>
    public Variable? GetVariable(string variableToken)
    {
        _configurationValues.TryGetValue(variableToken, out var result);
        return result;
    }

    /// <summary>
    /// Same lookup as GetVariable, returned as an already completed task; the cancellation token is
    /// not consulted because no work is deferred.
    /// </summary>
    public Task<Variable?> GetVariableAsync(string variableToken, CancellationToken cancellationToken)
    {
        _configurationValues.TryGetValue(variableToken, out var result);
        return Task.FromResult(result);
    }

    [ExcludeFromCodeCoverage]
    public IEnumerable<FeatureResponse> GetFeatures() => throw new NotImplementedException();

    [ExcludeFromCodeCoverage]
    public Task<IEnumerable<FeatureResponse>> GetFeaturesAsync(CancellationToken cancellationToken) => throw new NotImplementedException();

    [ExcludeFromCodeCoverage]
    public FeatureState GetFeatureState(string featureName) => throw new NotImplementedException();

    [ExcludeFromCodeCoverage]
    public Task<FeatureState> GetFeatureStateAsync(string featureName, CancellationToken cancellationToken) => throw new NotImplementedException();

    [ExcludeFromCodeCoverage]
    public Service? GetService(string serviceTypeId, int serviceId) => throw new NotImplementedException();

    [ExcludeFromCodeCoverage]
    public Task<Service?> GetServiceAsync(string serviceTypeId, int serviceId, CancellationToken cancellationToken) => throw new NotImplementedException();

    [ExcludeFromCodeCoverage]
    public IEnumerable<Service> GetServices(string serviceTypeId) => throw new NotImplementedException();

    [ExcludeFromCodeCoverage]
    public Task<IEnumerable<Service>> GetServicesAsync(string serviceTypeId, CancellationToken cancellationToken) => throw new NotImplementedException();

    [ExcludeFromCodeCoverage]
    public IEnumerable<Variable> GetVariables() => throw new NotImplementedException();

    [ExcludeFromCodeCoverage]
    public Task<IEnumerable<Variable>> GetVariablesAsync(CancellationToken cancellationToken) => throw new NotImplementedException();

    [ExcludeFromCodeCoverage]
    public void SetVariable(string variableToken, string variableValue, bool encrypt) => throw new NotImplementedException();

    [ExcludeFromCodeCoverage]
    public async Task SetVariableAsync(string variableToken, string variableValue, bool encrypt, CancellationToken cancelToken) => throw new NotImplementedException();

    [ExcludeFromCodeCoverage]
    public void DeleteVariable(string variableToken) => throw new NotImplementedException();

    [ExcludeFromCodeCoverage]
    public async Task DeleteVariableAsync(string variableToken, CancellationToken cancelToken) => throw new NotImplementedException();

    [ExcludeFromCodeCoverage]
    public void RegisterFeature(string featureName, string displayName, string description, bool isActive) => throw new NotImplementedException();

    [ExcludeFromCodeCoverage]
    public Task RegisterFeatureAsync(string featureName, string displayName, string description, bool isActive, CancellationToken cancellationToken) => throw new NotImplementedException();

    [ExcludeFromCodeCoverage]
    public void UnregisterFeature(string featureName) => throw new NotImplementedException();

    [ExcludeFromCodeCoverage]
    public Task UnregisterFeatureAsync(string featureName, CancellationToken cancellationToken) => throw new NotImplementedException();

    [ExcludeFromCodeCoverage]
    public void UpdateFeatureState(string featureName, FeatureState featureState) => throw new NotImplementedException();

    [ExcludeFromCodeCoverage]
    public Task UpdateFeatureStateAsync(string featureName, FeatureState featureState, CancellationToken cancellationToken) => throw new NotImplementedException();

    [ExcludeFromCodeCoverage]
    public ServiceType AddServiceType(ServiceTypeRequest serviceTypeRequest) => throw new NotImplementedException();

    [ExcludeFromCodeCoverage]
    public ServiceType GetServiceType(string serviceTypeId) => throw new NotImplementedException();

    [ExcludeFromCodeCoverage]
    public Task<ServiceType> GetServiceTypeAsync(string serviceTypeId, CancellationToken cancellationToken) => throw new NotImplementedException();

    [ExcludeFromCodeCoverage]
    public IEnumerable<ServiceType> GetServiceTypes() => throw new NotImplementedException();

    [ExcludeFromCodeCoverage]
    Service IConfigurationClient.RegisterService(string serviceTypeId, ServiceRequest serviceRequest, CancellationToken cancellationToken) => throw new NotImplementedException();

    [ExcludeFromCodeCoverage]
    Task<Service> IConfigurationClient.RegisterServiceAsync(string serviceTypeId, ServiceRequest serviceRequest, CancellationToken cancellationToken) => throw new NotImplementedException();

    [ExcludeFromCodeCoverage]
    public Task<ServiceType> AddServiceTypeAsync(ServiceTypeRequest serviceTypeRequest, CancellationToken cancellationToken) => throw new NotImplementedException();

    [ExcludeFromCodeCoverage]
    public void UpdateServiceStatus(string serviceTypeId, int serviceId, ServiceState status) => throw new NotImplementedException();

    [ExcludeFromCodeCoverage]
    public Task UpdateServiceStatusAsync(string serviceTypeId, int serviceId, ServiceState status, CancellationToken cancellationToken) => throw new NotImplementedException();

    [ExcludeFromCodeCoverage]
    public Task<IEnumerable<ServiceType>> GetServiceTypesAsync(CancellationToken cancellationToken) => throw new NotImplementedException();

    [ExcludeFromCodeCoverage]
    public void RemoveServiceType(string serviceTypeId) => throw new NotImplementedException();

    [ExcludeFromCodeCoverage]
    public Task RemoveServiceTypeAsync(string serviceTypeId, CancellationToken cancellationToken) => throw new NotImplementedException();

    [ExcludeFromCodeCoverage]
    public void UpdateServiceType(string serviceTypeId, ServiceTypeRequest serviceTypeRequest) => throw new NotImplementedException();

    [ExcludeFromCodeCoverage]
    public Task UpdateServiceTypeAsync(string serviceTypeId, ServiceTypeRequest serviceTypeRequest, CancellationToken cancellationToken) => throw new NotImplementedException();

    [ExcludeFromCodeCoverage]
    public ShardResponse? GetShard() => throw new NotImplementedException();

    [ExcludeFromCodeCoverage]
    public Task<ShardResponse?> GetShardAsync(CancellationToken cancelToken) => throw new NotImplementedException();

    [ExcludeFromCodeCoverage]
    public void DeleteShard() => throw new NotImplementedException();

    [ExcludeFromCodeCoverage]
    public Task DeleteShardAsync(CancellationToken cancelToken) => throw new NotImplementedException();

    [ExcludeFromCodeCoverage]
    public void UpdateShard(string value) => throw new NotImplementedException();

    [ExcludeFromCodeCoverage]
    public Task UpdateShardAsync(string value, CancellationToken cancelToken) => throw new NotImplementedException();
}
