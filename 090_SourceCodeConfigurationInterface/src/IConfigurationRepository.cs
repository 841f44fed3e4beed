/*
 * Declares the asynchronous contract for a configuration store, obtained per environment through
 * IRepositoryFactory. It covers feature flags addressed by name, services grouped under a
 * service-type Guid, and variables keyed by token. Every method takes a CancellationToken, and
 * implementations must be disposed.
 */
using SourceCode.Configuration.Interfaces.Dto;

namespace SourceCode.Configuration.Interfaces
{
    public interface IConfigurationRepository : IDisposable
    {
        Task PollAsync(CancellationToken cancellationToken);

        Task<FeatureResponseDto> GetFeatureAsync(string featureName, CancellationToken cancellationToken);

        Task<IEnumerable<FeatureResponseDto>> GetFeaturesAsync(CancellationToken cancellationToken);

        Task SetFeatureStatusAsync(string featureName, bool enabled, CancellationToken cancellationToken);

        Task RegisterFeatureAsync(FeatureRegisterRequestDto featureToRegisterDto, CancellationToken cancellationToken);

        Task UnregisterFeature(string featureName, CancellationToken cancellationToken);

        /// <summary>
        /// The returned DTO carries the integer ID that AnnounceServiceAsync, GetServiceAsync and
        /// DeleteServiceAsync expect as serviceId.
        /// </summary>
        Task<ServiceResponseDto> RegisterServiceAsync(Guid serviceTypeId, ServiceRequestDto newService, CancellationToken cancellationToken);

        /// <summary>
        /// The running argument sets the service's running state, which GetServiceAsync later
        /// reports as IsRunning.
        /// </summary>
        Task AnnounceServiceAsync(Guid serviceTypeId, int serviceId, bool running, CancellationToken cancellationToken);

        Task<ServiceResponseDto> GetServiceAsync(Guid serviceTypeId, int serviceId, CancellationToken cancellationToken);

        Task<IEnumerable<ServiceResponseDto>> GetServicesAsync(Guid serviceTypeId, CancellationToken cancellationToken);

        Task AddServiceTypeAsync(ServiceTypeDto serviceType, CancellationToken cancellationToken);

        Task<ServiceTypeDto> GetServiceTypeAsync(Guid serviceTypeId, CancellationToken cancellationToken);

        Task<IEnumerable<ServiceTypeDto>> GetServiceTypesAsync(CancellationToken cancellationToken);

        Task RemoveServiceTypeAsync(Guid serviceTypeId, CancellationToken cancellationToken);

        Task UpdateServiceTypeAsync(ServiceTypeDto serviceType, CancellationToken cancellationToken);

        Task DeleteServiceAsync(Guid serviceTypeId, int serviceId, CancellationToken cancellationToken);

        Task DeleteVariableAsync(string variableToken, CancellationToken cancellationToken);

        /// <summary>
        /// Reads are scoped by nodeName, but DeleteVariableAsync and UpdateVariableAsync take only
        /// the token.
        /// </summary>
        Task<VariableResponseDto> GetVariableAsync(string nodeName, string variableToken, CancellationToken cancellationToken);

        Task<IEnumerable<VariableResponseDto>> GetVariablesAsync(string nodeName, CancellationToken cancellationToken);

        /// <summary>
        /// The encrypt flag travels with the new value, and the implementation decides how to apply
        /// it.
        /// </summary>
        Task UpdateVariableAsync(string variableToken, string variableValue, bool encrypt, CancellationToken cancellationToken);
    }
}
