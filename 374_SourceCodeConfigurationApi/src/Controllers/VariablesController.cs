/*
 * Exposes an environment's variables over HTTP. Each action checks the environment id and the
 * model state, then takes the environment's repository from the base class and calls it. The
 * result is mapped to a VariableResponse or a status code. Only callers meeting the environment
 * owner policy reach these actions. A lookup that finds no variable raises
 * VariableNotFoundException, which the single get and the delete turn into 404.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using SourceCode.Configuration.Api.Constants;
using SourceCode.Configuration.Api.Models.Response;
using SourceCode.Configuration.Interfaces;
using SourceCode.Configuration.Interfaces.Exceptions;
using System.ComponentModel.DataAnnotations;

namespace SourceCode.Configuration.Api.Controllers
{
    /// <summary>
    /// Variables are read per node, where a node's own value stands before the environment's; they are written and
    /// deleted for the whole environment, with the token in the query string.
    /// </summary>
    [ApiController]
    [Authorize(Policy = "EnvironmentOwnerPolicy")]
    [Route(RouteConstants.Variable.All)]
    public sealed class VariablesController : EnvironmentControlledApiBase
    {
        public VariablesController(IRepositoryFactory repositoryFactory) : base(repositoryFactory) { }

        [ProducesResponseType(StatusCodes.Status200OK)]
        [HttpGet(RouteConstants.Variable.AllNode)]
        public async Task<ActionResult<List<VariableResponse>>> GetVariables([Required, FromRoute(Name = RouteConstants.Environment.Id)] Guid environmentId, [Required] string nodeName, CancellationToken cancellationToken)
        {
            // The default Guid is refused with 400 before any repository is opened.
            if (environmentId == default(Guid)) { return BadRequest(ServiceConstants.InvalidGuidMessage); }
            // Failed binding, such as a missing nodeName, returns 400 with the model state errors.
            if (!ModelState.IsValid) { return BadRequest(ModelState); }

            var variables = await GetRepository(environmentId).GetVariablesAsync(nodeName, cancellationToken).ConfigureAwait(false);

            // A node with no variables gives 200 with an empty list.
            return Ok(variables.Select(v => new VariableResponse(v.Token, v.Value)).ToList());
        }

        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        [HttpGet(RouteConstants.Variable.OneNode)]
        public async Task<ActionResult<VariableResponse>> GetVariable([Required, FromRoute(Name = RouteConstants.Environment.Id)] Guid environmentId, [Required] string nodeName, [Required] string variableToken, CancellationToken cancellationToken)
        {
            if (environmentId == default(Guid)) { return BadRequest(ServiceConstants.InvalidGuidMessage); }
            if (!ModelState.IsValid) { return BadRequest(ModelState); }

            try
            {
                var variable = await GetRepository(environmentId).GetVariableAsync(nodeName, variableToken, cancellationToken).ConfigureAwait(false);
                return Ok(new VariableResponse(variable.Token, variable.Value));
            }
            catch (VariableNotFoundException e)
            {
                // The exception's message becomes the 404 body.
                return NotFound(e.Message);
            }
        }

        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [HttpPut]
        public async Task<ActionResult> SetVariable([Required, FromRoute(Name = RouteConstants.Environment.Id)] Guid environmentId, [Required, FromQuery] string variableToken, [FromQuery] string variableValue, [FromQuery] bool encrypt, CancellationToken cancellationToken)
        {
            if (environmentId == default(Guid)) { return BadRequest(ServiceConstants.InvalidGuidMessage); }
            if (!ModelState.IsValid) { return BadRequest(ModelState); }

            // variableValue is optional and may be null, and encrypt is false when absent. No
            // exception is caught here, so any repository failure leaves the action unhandled;
            // otherwise the answer is 204.
            await GetRepository(environmentId).UpdateVariableAsync(variableToken, variableValue, encrypt, cancellationToken).ConfigureAwait(false);

            return NoContent();
        }

        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        [HttpDelete]
        public async Task<ActionResult> DeleteVariable([Required, FromRoute(Name = RouteConstants.Environment.Id)] Guid environmentId, [Required, FromQuery] string variableToken, CancellationToken cancellationToken)
        {
            if (environmentId == default(Guid)) { return BadRequest(ServiceConstants.InvalidGuidMessage); }
            if (!ModelState.IsValid) { return BadRequest(ModelState); }

            try
            {
                // Deleting a token that does not exist gives 404, not 204.
                await GetRepository(environmentId).DeleteVariableAsync(variableToken, cancellationToken).ConfigureAwait(false);
                return NoContent();
            }
            catch (VariableNotFoundException e)
            {
                return NotFound(e.Message);
            }
        }
    }
}
