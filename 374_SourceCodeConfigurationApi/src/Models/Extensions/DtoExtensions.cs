/*
 * Performs field-by-field conversions that add no defaults or checks. A null source throws when
 * its first member is read. A service's nested service type is converted through
 * ServiceTypeExtensions.
 */
using SourceCode.Configuration.Api.Extensions;
using SourceCode.Configuration.Api.Models.Response;
using SourceCode.Configuration.Interfaces.Dto;

namespace SourceCode.Configuration.Api.Models.Extensions
{
    /// <summary>
    /// Turns the API's requests into the repository's DTOs, and its DTOs into the API's responses (service types: ServiceTypeExtensions).
    /// </summary>
    public static class DtoExtensions
    {
        public static FeatureResponse ToFeatureResponse(this FeatureRegisterRequestDto feature)
        {
            // IsActive true maps to Active and false to Inactive; no other status is produced
            // here.
            return new FeatureResponse(feature.Name, feature.DisplayName, feature.Description, feature.IsActive ? FeatureStatus.Active : FeatureStatus.Inactive);
        }

        public static ServiceRequestDto ToServiceRequestDto(this ServiceRequest service)
        {
            return new ServiceRequestDto(service.Name, service.Port);
        }

        public static ServiceResponse ToServiceResponse(this ServiceResponseDto service)
        {
            // A service without a service type gets a null one in the response rather than an
            // error.
            return new ServiceResponse(service.ID, service.Name, service.Port, service.IsRunning, service.LastUpdate, service.ServiceType?.ToServiceTypeResponse());
        }

        public static ShardResponse ToShardResponse(this ShardResponseDto shard)
        {
            return new ShardResponse(shard.EnvironmentId, shard.Value);
        }
    }
}
