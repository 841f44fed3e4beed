namespace SourceCode.Configuration.Api.Controllers
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel.DataAnnotations;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;

	using Extensions;

	using Microsoft.AspNetCore.Authorization;
	using Microsoft.AspNetCore.Mvc;

	using Models.Response;

	using SourceCode.Configuration.Api.Constants;
	using SourceCode.Configuration.Interfaces;
	using SourceCode.Configuration.Interfaces.Dto;

	/// <summary>
	/// All actions here need the EnvironmentOwnerPolicy, and every route sits under an environment
	/// GUID, e.g. api/v1.0/environments/{environmentId:guid}/serviceTypes.
	/// </summary>
	[ApiController]
	[Route(RouteConstants.ServiceType.All)]
	[Authorize(Policy = "EnvironmentOwnerPolicy")]
	public class ServiceTypesController : EnvironmentControlledApiBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceTypesController"/> class.
		/// </summary>
		/// <param name="repositoryFactory">The repository factory.</param>
		public ServiceTypesController(IRepositoryFactory repositoryFactory)
			: base(repositoryFactory)
		{
		}

		/// <summary>
		/// Adds the service type to the environment asynchronous.
		/// </summary>
		/// <param name="environmentId">The environment identifier.</param>
		/// <param name="serviceTypeRequest">The service type.</param>
		/// <returns>A Task specifying whether the service type was added.</returns>
		[ProducesResponseType(201)]
		[HttpPost]
		public async Task<ActionResult<ServiceTypeResponse>> AddServiceType([FromRoute(Name = RouteConstants.Environment.Id), Required] Guid environmentId, [FromBody, Required] ServiceTypeRequest serviceTypeRequest, CancellationToken cancellationToken)
		{
			// An empty GUID binds without error, so it is rejected here; otherwise it would reach
			// the repository as a real key.
			if (environmentId == default(Guid))
				return BadRequest(ServiceConstants.InvalidGuidMessage);

			// The body is checked apart from ModelState so a missing body gets a clear message
			// rather than a list of model errors.
			if (serviceTypeRequest == null)
				return BadRequest("A body needs to be provided.");

			if (!ModelState.IsValid)
				return BadRequest(ModelState);

			// The server always mints the new identifier, so any id the client sends is ignored
			// and repeated posts create separate entries.
			var serviceType = serviceTypeRequest.ToServiceTypeDto(Guid.NewGuid());

			await this.GetRepository(environmentId)
				.AddServiceTypeAsync(serviceType, cancellationToken)
				.ConfigureAwait(false);

			// This returns 200 with the created type, even though 201 is declared above.
			return Ok(serviceType.ToServiceTypeResponse());
		}

		/// <summary>
		/// Gets the service type.
		/// </summary>
		/// <param name="environmentId">The environment identifier.</param>
		/// <param name="serviceTypeId">The service type identifier.</param>
		/// <returns>>A Task containing the service type.</returns>
		[ProducesResponseType(200)]
		[ProducesResponseType(404)]
		[HttpGet(RouteConstants.ServiceType.NameToken)]
		public async Task<ActionResult<ServiceTypeResponse>> GetServiceType([FromRoute(Name = RouteConstants.Environment.Id), Required] Guid environmentId, [Required] Guid serviceTypeId, CancellationToken cancellationToken)
		{
			// Both identifiers must be non-empty; neither is ever passed to the repository as an
			// empty GUID.
			if (environmentId == default(Guid) || serviceTypeId == default(Guid))
				return BadRequest(ServiceConstants.InvalidGuidMessage);

			if (!ModelState.IsValid)
				return BadRequest(ModelState);

			var serviceType = await this.GetRepository(environmentId)
				.GetServiceTypeAsync(serviceTypeId, cancellationToken)
				.ConfigureAwait(false);

			// A null from the repository means the type is not in this environment, so it maps to
			// 404.
			if (serviceType == null)
				return NotFound();

			return Ok(serviceType.ToServiceTypeResponse());
		}

		/// <summary>
		/// Gets the service types.
		/// </summary>
		/// <param name="environmentId">The environment identifier.</param>
		/// <returns>A Task containing a list of service types.</returns>
		[ProducesResponseType(404)]
		[HttpGet]
		public async Task<ActionResult<List<ServiceTypeResponse>>> GetServiceTypes([FromRoute(Name = RouteConstants.Environment.Id), Required] Guid environmentId, CancellationToken cancellationToken)
		{
			if (environmentId == default(Guid))
				return BadRequest(ServiceConstants.InvalidGuidMessage);

			if (!ModelState.IsValid)
				return BadRequest(ModelState);

			var serviceTypes = await this.GetRepository(environmentId)
				.GetServiceTypesAsync(cancellationToken)
				.ConfigureAwait(false);

			// An environment with no types gives an empty list with 200, not 404.
			return Ok(serviceTypes.Select(s => s.ToServiceTypeResponse()).ToList());
		}

		/// <summary>
		/// Remove the service type from the managed environment.
		/// </summary>
		/// <param name="environmentId">The environment identifier.</param>
		/// <param name="serviceTypeId">The service type identifier.</param>
		/// <returns>A Task specifying whether the service type was removed.</returns>
		[ProducesResponseType(200)]
		[ProducesResponseType(404)]
		[HttpDelete(RouteConstants.ServiceType.NameToken)]
		public async Task<ActionResult> RemoveServiceType([FromRoute(Name = RouteConstants.Environment.Id), Required] Guid environmentId, [Required] Guid serviceTypeId, CancellationToken cancellationToken)
		{
			if (environmentId == default(Guid) || serviceTypeId == default(Guid))
				return BadRequest(ServiceConstants.InvalidGuidMessage);

			if (!ModelState.IsValid)
				return BadRequest(ModelState);

			// The existence check is a separate read before the remove, so another request can
			// change the type between the two calls.
			var exists = await TypeExists(environmentId, serviceTypeId, cancellationToken);

			if (!exists)
				return NotFound();

			await this.GetRepository(environmentId)
				.RemoveServiceTypeAsync(serviceTypeId, cancellationToken)
				.ConfigureAwait(false);

			return Ok();
		}

		/// <summary>
		/// Updates the service type.
		/// </summary>
		/// <param name="environmentId">The environment identifier.</param>
		/// <param name="serviceTypeId">The service type identifier.</param>
		/// <param name="serviceTypeRequest">The service type.</param>
		/// <returns>A Task specifying whether the service type was updated.</returns>
		[ProducesResponseType(200)]
		[HttpPut(RouteConstants.ServiceType.NameToken)]
		public async Task<ActionResult> UpdateServiceType([FromRoute(Name = RouteConstants.Environment.Id), Required] Guid environmentId, [Required] Guid serviceTypeId, [FromBody, Required] ServiceTypeRequest serviceTypeRequest, CancellationToken cancellationToken)
		{
			if (environmentId == default(Guid) || serviceTypeId == default(Guid))
				return BadRequest(ServiceConstants.InvalidGuidMessage);

			// The body is checked before existence, so a missing body gets 400 even when the type
			// does not exist.
			if (serviceTypeRequest == null)
				return BadRequest("A body needs to be provided.");

			if (!ModelState.IsValid)
				return BadRequest(ModelState);

			var exists = await TypeExists(environmentId, serviceTypeId, cancellationToken);

			if (!exists)
				return NotFound();

			// The route id is kept for the stored type, so the body cannot move an update onto
			// another id.
			var serviceType = serviceTypeRequest.ToServiceTypeDto(serviceTypeId);

			await this.GetRepository(environmentId)
				.UpdateServiceTypeAsync(serviceType, cancellationToken)
				.ConfigureAwait(false);

			return Ok();
		}
		#region Private functions

		/// <summary>
		/// This does a full fetch of the type and keeps only whether it came back non-null.
		/// </summary>
		private async Task<bool> TypeExists(Guid environmentId, Guid serviceTypeId, CancellationToken cancellationToken)
		{
			var serviceType = await this.GetRepository(environmentId)
				.GetServiceTypeAsync(serviceTypeId, cancellationToken)
				.ConfigureAwait(false);

			return serviceType != null;
		}

		#endregion
	}
}
