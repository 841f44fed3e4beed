/*
 * Exposes get, update and delete of a shard keyed by an environment GUID, each action checking the
 * GUID and model state before calling the injected shard repository. That repository is the
 * controller's only state and must be non-null at construction.
 */
namespace SourceCode.Configuration.Api.Controllers
{
	using System;
	using System.ComponentModel.DataAnnotations;
	using System.Threading;
	using System.Threading.Tasks;

	using Extensions;

	using Microsoft.AspNetCore.Authorization;
	using Microsoft.AspNetCore.Mvc;

	using SourceCode.Configuration.Api.Constants;
	using SourceCode.Configuration.Api.Models.Extensions;
	using SourceCode.Configuration.Api.Models.Response;
	using SourceCode.Configuration.Interfaces;

	/// <summary>
	/// Requires the RegionOwnerPolicy authorization policy; every action sits under
	/// "api/v1.0/shards".
	/// </summary>
	[ApiController]
	[Authorize(Policy = "RegionOwnerPolicy")]
	[Route(RouteConstants.Shard.All)]
	public sealed class ShardsController : ControllerBase
	{
		private readonly IShardRepository _shardRepository;

		/// <summary>
		/// Initializes a new instance of the <see cref="ShardsController"/> class.
		/// </summary>
		/// <param name="shardRepository">The repository factory.</param>
		/// <exception cref="ArgumentNullException">A valid RepositoryFactory should be supplied</exception>
		public ShardsController(IShardRepository shardRepository)
		{
			_shardRepository = shardRepository ?? throw new ArgumentNullException("A valid RepositoryFactory should be supplied", nameof(shardRepository));
		}

		[ProducesResponseType(200)]
		[HttpGet(RouteConstants.Shard.IdToken)]
		public async Task<ActionResult<ShardResponse>> GetShardAsync([FromRoute(Name = RouteConstants.Environment.Id), Required] Guid environmentId, CancellationToken cancellationToken)
		{
			// A non-GUID segment already fails the guid route constraint, so this catches only the
			// empty GUID.
			if (environmentId == default(Guid))
				return BadRequest(ServiceConstants.InvalidGuidMessage);

			// [ApiController] normally answers invalid model state with a 400 before the action
			// runs, so this check matters only if that behavior is turned off.
			if (!ModelState.IsValid)
				return BadRequest(ModelState);

			var result = await this._shardRepository.GetShard(environmentId, cancellationToken).ConfigureAwait(false);

			// A null from the repository means no shard for that environment, giving 404.
			if (result == null)
				return NotFound();

			return Ok(result.ToShardResponse());
		}

		/// <summary>
		/// value is a simple type absent from the route, so [ApiController] binds it from the query
		/// string, e.g. ?value=...; [Required] makes its absence a validation error.
		/// </summary>
		[ProducesResponseType(200)]
		[HttpPut(RouteConstants.Shard.IdToken)]
		public async Task<ActionResult<ShardResponse>> UpdateShardAsync([FromRoute(Name = RouteConstants.Environment.Id), Required] Guid environmentId, [Required] string value, CancellationToken cancellationToken)
		{
			if (environmentId == default(Guid))
				return BadRequest(ServiceConstants.InvalidGuidMessage);

			if (!ModelState.IsValid)
				return BadRequest(ModelState);

			// Returns 204 without first checking that the shard exists.
			await this._shardRepository.UpdateShard(environmentId, value, cancellationToken).ConfigureAwait(false);

			return NoContent();
		}

		[ProducesResponseType(200)]
		[HttpDelete(RouteConstants.Shard.IdToken)]
		public async Task<ActionResult<ShardResponse>> DeleteShardAsync([FromRoute(Name = RouteConstants.Environment.Id), Required] Guid environmentId, CancellationToken cancellationToken)
		{
			if (environmentId == default(Guid))
				return BadRequest(ServiceConstants.InvalidGuidMessage);

			if (!ModelState.IsValid)
				return BadRequest(ModelState);

			await this._shardRepository.DeleteShard(environmentId, cancellationToken).ConfigureAwait(false);

			return NoContent();
		}
	}
}
