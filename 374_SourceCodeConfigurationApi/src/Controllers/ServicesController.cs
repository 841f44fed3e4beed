/*
 * Serves HTTP endpoints that register, list, fetch, delete and set the status of integer-numbered
 * services belonging to one service type inside one environment. Every action first rejects a
 * default GUID for either the environment or the service type, then invalid model state, and then
 * calls the repository that GetRepository returns for the environment. Request models go to the
 * repository through ToServiceRequestDto, and repository results come back through
 * ToServiceResponse. The nested ServiceStatus enum drives AnnounceService, which reduces it to a
 * running flag. Access requires the "EnvironmentOwnerPolicy" authorization policy.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using SourceCode.Configuration.Api.Extensions;
using SourceCode.Configuration.Api.Models.Extensions;
using SourceCode.Configuration.Api.Models.Response;
using SourceCode.Configuration.Interfaces;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading;
using System.Threading.Tasks;

namespace SourceCode.Configuration.Api.Controllers
{
    /// <summary>
    /// Only environmentId carries a :guid constraint, so any text in the serviceTypeId segment
    /// matches this route and is left to model binding.
    /// </summary>
    [Route("api/v1.0/environments/{environmentId:guid}/serviceTypes/{serviceTypeId}/services")]
    [Authorize(Policy = "EnvironmentOwnerPolicy")]
    [ApiController]
    public class ServicesController : EnvironmentControlledApiBase
    {
        public ServicesController(IRepositoryFactory repositoryFactory) : base(repositoryFactory) { }

        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [HttpPut("{serviceId}/status/{status}")]
        public async Task<ActionResult> AnnounceService([Required, FromRoute(Name = "environmentId")] System.Guid environmentId, [Required, FromRoute(Name = "serviceTypeId")] System.Guid serviceTypeId, [Required, FromRoute(Name = "serviceId")] int serviceId, [Required] ServiceStatus status, CancellationToken cancellationToken)
        {
            // The check fails if either id is Guid's default value.
            if (environmentId == default(System.Guid) || serviceTypeId == default(System.Guid)) { return BadRequest("Ensure a valid GUID is specified."); }
            if (!ModelState.IsValid) { return BadRequest(ModelState); }

            // This read exists so that an unknown service id returns 404 before the announce call.
            var serviceResult = await GetRepository(environmentId).GetServiceAsync(serviceTypeId, serviceId, cancellationToken).ConfigureAwait(false);

            if (serviceResult == null) { return NotFound(); }

            // Running gives true; Stopped, or an undefined number such as 5 bound from the route,
            // gives false.
            await GetRepository(environmentId).AnnounceServiceAsync(serviceTypeId, serviceId, status == ServiceStatus.Running, cancellationToken).ConfigureAwait(false);

            return NoContent();
        }

        [ProducesResponseType(StatusCodes.Status200OK)]
        [HttpPost]
        public async Task<ActionResult<ServiceResponse>> RegisterService([Required, FromRoute(Name = "environmentId")] System.Guid environmentId, [Required, FromRoute(Name = "serviceTypeId")] System.Guid serviceTypeId, [Required, FromBody] ServiceRequest serviceRequest, CancellationToken cancellationToken)
        {
            if (environmentId == default(System.Guid) || serviceTypeId == default(System.Guid)) { return BadRequest("Ensure a valid GUID is specified."); }
            if (!ModelState.IsValid) { return BadRequest(ModelState); }

            // The response is 200 with the mapped service rather than 201 with a Location header.
            var serviceResult = await GetRepository(environmentId).RegisterServiceAsync(serviceTypeId, serviceRequest.ToServiceRequestDto(), cancellationToken).ConfigureAwait(false);

            return Ok(serviceResult.ToServiceResponse());
        }

        [ProducesResponseType(StatusCodes.Status200OK)]
        [HttpDelete]
        public async Task<ActionResult<ServiceResponse>> DeleteService([Required, FromRoute(Name = "environmentId")] System.Guid environmentId, [Required, FromRoute(Name = "serviceTypeId")] System.Guid serviceTypeId, [Required] int serviceId, CancellationToken cancellationToken)
        {
            if (environmentId == default(System.Guid) || serviceTypeId == default(System.Guid)) { return BadRequest("Ensure a valid GUID is specified."); }
            if (!ModelState.IsValid) { return BadRequest(ModelState); }

            // No lookup comes first, so unlike GetService an unknown id does not lead to 404 here.
            await GetRepository(environmentId).DeleteServiceAsync(serviceTypeId, serviceId, cancellationToken).ConfigureAwait(false);

            return NoContent();
        }

        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        [HttpGet("{serviceId}")]
        public async Task<ActionResult<ServiceResponse>> GetService([Required, FromRoute(Name = "environmentId")] System.Guid environmentId, [Required, FromRoute(Name = "serviceTypeId")] System.Guid serviceTypeId, [Required] int serviceId, CancellationToken cancellationToken)
        {
            if (environmentId == default(System.Guid) || serviceTypeId == default(System.Guid)) { return BadRequest("Ensure a valid GUID is specified."); }
            if (!ModelState.IsValid) { return BadRequest(ModelState); }

            // A null result means the service is not registered under this service type.
            var serviceResult = await GetRepository(environmentId).GetServiceAsync(serviceTypeId, serviceId, cancellationToken).ConfigureAwait(false);

            if (serviceResult == null)
            {
                return NotFound();
            }

            return Ok(serviceResult.ToServiceResponse());
        }

        [ProducesResponseType(StatusCodes.Status200OK)]
        [HttpGet]
        public async Task<ActionResult<List<ServiceResponse>>> GetServices([Required, FromRoute(Name = "environmentId")] System.Guid environmentId, [Required, FromRoute(Name = "serviceTypeId")] System.Guid serviceTypeId, CancellationToken cancellationToken)
        {
            if (environmentId == default(System.Guid) || serviceTypeId == default(System.Guid)) { return BadRequest("Ensure a valid GUID is specified."); }
            if (!ModelState.IsValid) { return BadRequest(ModelState); }

            var serviceResult = await GetRepository(environmentId).GetServicesAsync(serviceTypeId, cancellationToken).ConfigureAwait(false);

            // ToList builds the list now, so the returned value matches the declared List type.
            return Ok(serviceResult.Select(s => s.ToServiceResponse()).ToList());
        }

        /// <summary>
        /// The numbers 0 and 1 are what a numeric {status} route value must match.
        /// </summary>
        public enum ServiceStatus
        {
            Stopped = 0,
            Running = 1
        }
    }
}
