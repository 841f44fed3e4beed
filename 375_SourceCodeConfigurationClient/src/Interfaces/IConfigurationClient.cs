/*
 * Describes a client for a remote configuration service covering features, services, service
 * types, the environment's shard and variables. Every operation comes in a blocking form and a
 * Task-returning form that also takes a CancellationToken. No member takes an API version or
 * environment id; in RequestFactory those come from its two fields. Every operation here has a
 * matching Create method in RequestFactory.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using SourceCode.Configuration.Client.Models;

namespace SourceCode.Configuration.Client.Interfaces
{
    public interface IConfigurationClient
    {
        #region FeatureManagement
        IEnumerable<FeatureResponse> GetFeatures();

        Task<IEnumerable<FeatureResponse>> GetFeaturesAsync(CancellationToken cancellationToken);
        /// <summary>
        /// The feature name fills the {featureName:featureName} path token in the matching
        /// CreateGetFeatureStateRequest, not a query parameter.
        /// </summary>
        FeatureState GetFeatureState(string featureName);
        Task<FeatureState> GetFeatureStateAsync(string featureName, CancellationToken cancelToken);

        void UpdateFeatureState(string featureName, FeatureState featureState);
        Task UpdateFeatureStateAsync(string featureName, FeatureState featureState, CancellationToken cancelToken);

        /// <summary>
        /// The feature's fields are taken separately here, while the matching builder,
        /// CreatePostFeatureRequest, takes a FeatureRequest body.
        /// </summary>
        void RegisterFeature(string featureName, string displayName, string description, bool isActive);
        Task RegisterFeatureAsync(string featureName, string displayName, string description, bool isActive, CancellationToken cancellationToken);
        void UnregisterFeature(string featureName);
        Task UnregisterFeatureAsync(string featureName, CancellationToken cancellationToken);

        #endregion FeatureManagement

        #region ServiceManagement

        /// <summary>
        /// serviceTypeId is a string and serviceId an int, matching how the service routes' tokens
        /// are filled.
        /// </summary>
        Service GetService(
            string serviceTypeId,
            int serviceId);
        Task<Service> GetServiceAsync(
            string serviceTypeId,
            int serviceId,
            CancellationToken cancelToken);

        IEnumerable<Service> GetServices(
            string serviceTypeId);
        Task<IEnumerable<Service>> GetServicesAsync(
            string serviceTypeId,
            CancellationToken cancellationToken);

        /// <summary>
        /// Unlike the other blocking members, this one also takes a CancellationToken.
        /// </summary>
        Service RegisterService(
            string serviceTypeId,
            ServiceRequest serviceRequest,
            CancellationToken cancellationToken);
        Task<Service> RegisterServiceAsync(
            string serviceTypeId,
            ServiceRequest serviceRequest,
            CancellationToken cancellationToken);

        /// <summary>
        /// ServiceState starts at Running = 1, so Stopped is 2 and the default value 0 matches
        /// neither member.
        /// </summary>
        void UpdateServiceStatus(
            string serviceTypeId,
            int serviceId,
            ServiceState status);
        Task UpdateServiceStatusAsync(
            string serviceTypeId,
            int serviceId,
            ServiceState status,
            CancellationToken cancelToken);
        #endregion ServiceManagement

        #region ServiceTypeManagement

        /// <summary>
        /// Adding returns the created ServiceType, while UpdateServiceType returns nothing.
        /// </summary>
        ServiceType AddServiceType(
            ServiceTypeRequest serviceTypeRequest);
        Task<ServiceType> AddServiceTypeAsync(
            ServiceTypeRequest serviceTypeRequest,
            CancellationToken cancellationToken);

        ServiceType GetServiceType(
            string serviceTypeId);
        Task<ServiceType> GetServiceTypeAsync(
            string serviceTypeId,
            CancellationToken cancellationToken);

        IEnumerable<ServiceType> GetServiceTypes();
        Task<IEnumerable<ServiceType>> GetServiceTypesAsync(
            CancellationToken cancellationToken);

        void RemoveServiceType(
            string serviceTypeId);
        Task RemoveServiceTypeAsync(
            string serviceTypeId,
            CancellationToken cancellationToken);

        void UpdateServiceType(
            string serviceTypeId,
            ServiceTypeRequest serviceTypeRequest);
        Task UpdateServiceTypeAsync(
            string serviceTypeId,
            ServiceTypeRequest serviceTypeRequest,
            CancellationToken cancellationToken);

        #endregion ServiceTypeManagement

        #region ShardManagement

        /// <summary>
        /// Shard members take no key, because the shard route reuses the environment id token; the
        /// shard is the configured environment's.
        /// </summary>
        ShardResponse GetShard();
        Task<ShardResponse> GetShardAsync(CancellationToken cancelToken);

        void DeleteShard();
        Task DeleteShardAsync(CancellationToken cancelToken);

        /// <summary>
        /// The matching builder sends value as a query parameter.
        /// </summary>
        void UpdateShard(string value);
        Task UpdateShardAsync(string value, CancellationToken cancelToken);

        #endregion ShardManagement

        /// <summary>
        /// In the matching builders, reads go to the path under variables/node/ plus the machine
        /// name. Set and delete use the environment's /variables path with query parameters
        /// instead.
        /// </summary>
        Variable GetVariable(string variableToken);
        Task<Variable> GetVariableAsync(string variableToken, CancellationToken cancelToken);
        IEnumerable<Variable> GetVariables();
        Task<IEnumerable<Variable>> GetVariablesAsync(CancellationToken cancellationToken);
        /// <summary>
        /// The matching builder sends encrypt as the text True or False.
        /// </summary>
        void SetVariable(string variableToken, string variableValue, bool encrypt);
        Task SetVariableAsync(string variableToken, string variableValue, bool encrypt, CancellationToken cancelToken);
        void DeleteVariable(string variableToken);
        Task DeleteVariableAsync(string variableToken, CancellationToken cancelToken);
    }
}
