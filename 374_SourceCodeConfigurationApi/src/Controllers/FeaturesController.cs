/*
 * Serves HTTP endpoints that list, read, switch on or off, register and remove named features
 * inside one environment. Every action first rejects the default GUID and invalid model state,
 * then works on the repository that GetRepository returns for the environment id from the route.
 * Repository records are mapped to FeatureResponse, and their boolean IsActive becomes
 * FeatureStatus.Active when true and Inactive when false. Writes check the current state first: a
 * missing feature yields 404 before a status change or removal, and an existing name yields 400
 * before registration. Access to every action requires the "EnvironmentOwnerPolicy" authorization
 * policy.
 */
using SourceCode.Configuration.Api.Models.Request;
using SourceCode.Configuration.Api.Models.Response;
using SourceCode.Configuration.Api.Models.Extensions;
using SourceCode.Configuration.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SourceCode.Configuration.Api.Controllers
{
    /// <summary>
    /// The :guid route constraint keeps non-GUID text from matching these actions at all, so the
    /// in-action check only has to catch a well-formed GUID equal to Guid's default value.
    /// </summary>
    [ApiController]
    [Authorize(Policy = "EnvironmentOwnerPolicy")]
    [Route("api/v1.0/environments/{environmentId:guid}/features")]
    public sealed class FeaturesController : EnvironmentControlledApiBase
    {
        /// <summary>
        /// The factory goes to the base class, which supplies GetRepository for each environment
        /// id.
        /// </summary>
        public FeaturesController(IRepositoryFactory repositoryFactory) : base(repositoryFactory) { }

        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [HttpGet]
        public async Task<ActionResult<System.Collections.Generic.IEnumerable<FeatureResponse>>> GetFeatures([Required, FromRoute(Name = "environmentId")] System.Guid environmentId, CancellationToken cancellationToken)
        {
            // A default environment id returns 400 before any repository call.
            if (environmentId == default(System.Guid)) { return BadRequest("Ensure a valid GUID is specified."); }
            if (!ModelState.IsValid) { return BadRequest(ModelState); }

            // All features of the environment are read in one call; nothing is filtered here.
            var features = await GetRepository(environmentId).GetFeaturesAsync(cancellationToken).ConfigureAwait(false);

            // The Select runs lazily when the result is serialized, so each stored feature becomes
            // one FeatureResponse in the repository's order.
            return Ok(features.Select(f => new FeatureResponse(f.Name, f.DisplayName, f.Description, f.IsActive ? FeatureStatus.Active : FeatureStatus.Inactive)));
        }
        
        [HttpGet("{featureName}", Name = "GetFeature")]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        public async Task<ActionResult<FeatureResponse>> GetFeature([Required, FromRoute(Name = "environmentId")] System.Guid environmentId, [Required] string featureName, CancellationToken cancellationToken)
        {
            if (environmentId == default(System.Guid)) { return BadRequest("Ensure a valid GUID is specified."); }
            if (!ModelState.IsValid) { return BadRequest(ModelState); }

            // featureName comes from the route segment; a null result is treated as "not found".
            var feature = await GetRepository(environmentId).GetFeatureAsync(featureName, cancellationToken).ConfigureAwait(false);

            // The 404 body is a plain message rather than a problem object.
            if (feature == null) { return NotFound("The specified feature could not be found."); }

            return Ok(new FeatureResponse(feature.Name, feature.DisplayName, feature.Description, feature.IsActive ? FeatureStatus.Active : FeatureStatus.Inactive));
        }

        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [HttpGet("{featureName}/Status")]
        public async Task<ActionResult<FeatureStatus>> GetFeatureStatus([Required, FromRoute(Name = "environmentId")] System.Guid environmentId, [Required] string featureName, CancellationToken cancellationToken)
        {
            if (environmentId == default(System.Guid)) { return BadRequest("Ensure a valid GUID is specified."); }
            if (!ModelState.IsValid) { return BadRequest(ModelState); }

            var feature = await GetRepository(environmentId).GetFeatureAsync(featureName, cancellationToken).ConfigureAwait(false);

            if (feature == null) { return NotFound("The specified feature was not found."); }
             
            // Only the status is returned, not the other feature fields.
            var featureStatus = feature.IsActive ? FeatureStatus.Active : FeatureStatus.Inactive;

            return Ok(featureStatus);
        }
        

        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        [HttpPut("{featureName}/Status/{status}")]
        public async Task<ActionResult> SetFeatureStatus([Required, FromRoute(Name = "environmentId")] System.Guid environmentId, [Required, FromRoute(Name = "featureName")] string featureName, [Required] FeatureStatus status, CancellationToken cancellationToken)
        {
            if (environmentId == default(System.Guid)) { return BadRequest("Ensure a valid GUID is specified."); }
            if (!ModelState.IsValid) { return BadRequest(ModelState); }

            // This read decides between 404 and the write, so the repository is reached twice for
            // one request.
            var feature = await GetRepository(environmentId).GetFeatureAsync(featureName, cancellationToken);

            if (feature == null) { return NotFound("The specified feature was not found."); }

            // The enum is reduced to a boolean: Active gives true, and Inactive or any other bound
            // value gives false.
            await GetRepository(environmentId).SetFeatureStatusAsync(featureName, status == FeatureStatus.Active, cancellationToken).ConfigureAwait(false);

            return Ok();
        }

        [HttpPost]
        [ProducesResponseType(StatusCodes.Status201Created)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        public async Task<IActionResult> RegisterFeature([Required, FromRoute(Name = "environmentId")] System.Guid environmentId, [Required, FromBody] FeatureRegisterRequest featureToRegister, CancellationToken cancellationToken)
        {
            if (environmentId == default(System.Guid)) { return BadRequest("Ensure a valid GUID is specified."); }
            // A missing body is reported before any repository work.
            if (featureToRegister == null) { return BadRequest("A body needs to be provided."); }
            // The whole feature list is loaded just to test for a duplicate name.
            var existingFeatures = await GetRepository(environmentId).GetFeaturesAsync(cancellationToken).ConfigureAwait(false);
            // Names are compared with string ==, which is ordinal and case-sensitive, so "Beta"
            // does not clash with an existing "beta".
            if (existingFeatures.Any(f => f.Name == featureToRegister.FeatureName))
            {
                return BadRequest($"A feature with the name '{featureToRegister.FeatureName}' already exists.");
            }
            if (!ModelState.IsValid) { return BadRequest(ModelState); }

            // The request fields are copied into the interface-layer DTO, which is both stored and
            // mapped back into the response body.
            var featureToRegisterDto = new Interfaces.Dto.FeatureRegisterRequestDto(featureToRegister.FeatureName, featureToRegister.DisplayName, featureToRegister.Description, featureToRegister.IsActive.Value);

            await GetRepository(environmentId).RegisterFeatureAsync(featureToRegisterDto, cancellationToken).ConfigureAwait(false);

            // "GetFeature" is the route name declared on GetFeature; the environmentId and
            // featureName values fill its template to build the Location header, so renaming that
            // route breaks this response.
            return CreatedAtRoute("GetFeature", new { environmentId, featureName = featureToRegister.FeatureName }, featureToRegisterDto.ToFeatureResponse());
        }

        [HttpDelete("{featureName}")]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<IActionResult> UnregisterFeature([Required, FromRoute(Name = "environmentId")] System.Guid environmentId, [Required] string featureName, CancellationToken cancellationToken)
        {
            if (environmentId == default(System.Guid)) { return BadRequest("Ensure a valid GUID is specified."); }
            if (!ModelState.IsValid) { return BadRequest(ModelState); }
            // Rejects an empty name with 400 before the lookup.
            if (System.String.IsNullOrEmpty(featureName)) { return BadRequest("A feature name should be supplied"); }

            var existingFeature = await GetRepository(environmentId).GetFeatureAsync(featureName, cancellationToken).ConfigureAwait(false);

            // The lookup lets an unknown name return 404 instead of reaching the removal call.
            if (existingFeature == null) { return NotFound("The specified feature could not be found"); }

            await GetRepository(environmentId).UnregisterFeature(featureName, cancellationToken).ConfigureAwait(false);

            // 204 carries no body.
            return NoContent();
        }
    }
}
