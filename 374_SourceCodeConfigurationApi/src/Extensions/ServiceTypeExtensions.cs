/*
 * Converts service types between the API's request and response models and the repository DTO,
 * copying each field one to one.
 */
using SourceCode.Configuration.Api.Models.Response;
using SourceCode.Configuration.Interfaces.Dto;

namespace SourceCode.Configuration.Api.Extensions
{
    public static class ServiceTypeExtensions
    {
        /// <summary>
        /// The request carries no id, so the caller supplies the one the DTO gets.
        /// </summary>
        public static ServiceTypeDto ToServiceTypeDto(this ServiceTypeRequest serviceType, Guid id)
        {
            return new ServiceTypeDto(id, serviceType.DisplayName, serviceType.Endpoint, serviceType.Enabled, serviceType.TimeoutInMinutes);
        }

        public static ServiceTypeResponse ToServiceTypeResponse(this ServiceTypeDto serviceType)
        {
            return new ServiceTypeResponse(serviceType.ID, serviceType.DisplayName, serviceType.Endpoint, serviceType.Enabled, serviceType.TimeoutInMinutes);
        }
    }
}
