/*
 * Exposes SCIM group endpoints under v2/{provInstId}/groups for listing, reading, creating,
 * replacing, patching and deleting groups. Each action checks the caller with ValidateUser and
 * then checks provInstId; the list action also parses query and paging options, and the create,
 * replace and patch actions reject a null or invalid body. Next comes an audit Request entry, then
 * a single timed DataContext call whose callback fills local variables, then an audit Error or
 * Response entry with the elapsed milliseconds. Any ScimError from the data context becomes the
 * response body, sent with its own status code.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Swashbuckle.Swagger.Annotations;
using SourceCode.Models.Scim;
using SourceCode.Web.Api.Scim.DataContext;
using SourceCode.Web.Api.Scim.Resources;
using SourceCode.Web.Api.Scim.Models;
using SourceCode.Web.Api.Scim.Services;
using SourceCode.Web.Api.Scim.Services.Interfaces;
using SourceCode.Models.Scim.Patching;
using SourceCode.Models.Scim.RequestOptions;
using SourceCode.Models.Scim.Querying;
using SourceCode.Models.Scim.Paging;
using System.Collections.Generic;
using SourceCode.Web.Api.Scim.Interfaces;

namespace SourceCode.Web.Api.Scim.Controllers
{
  /// <summary>
  /// Routes every action below v2/{provInstId}/groups; each action binds provInstId from this
  /// prefix and, where its route has it, groupId from the URI.
  /// </summary>
  [RoutePrefix("v2/{provInstId}/groups")]
  public class GroupController : ScimApiController
  {
    /// <summary>
    /// Audit sink shared by all actions: a request that passes validation gets one Request entry
    /// and then one Error or Response entry, except on GetGroup's not-found path.
    /// </summary>
    private readonly IScimAuditLogger _audit;

    /// <summary>
    /// Each controller instance builds its own ScimDataContext for the base class, while the audit
    /// logger is supplied by the caller.
    /// </summary>
    public GroupController(IScimAuditLogger audit) : base(new ScimDataContext())
    {
      _audit = audit;
    }

    [HttpGet, Route("")]
    [SwaggerResponse(HttpStatusCode.OK, "Returns all SCIM Groups", typeof(ScimListResponse<ScimGroupResponse>))]
    [SwaggerResponse(HttpStatusCode.BadRequest, Type = typeof(ScimError))]
    public IHttpActionResult GetGroups([FromUri(Name = "provInstId"), Required] string provInstId)
    {
      // Caller validation runs first and before any auditing, so rejected callers leave no audit
      // entries.
      if (!ValidateUser(out IHttpActionResult errorResult))
        return errorResult;

      // Besides checking provInstId, this overload yields the parsed query options and paging
      // options that the list request is built from.
      if(!Validate(provInstId, nameof(provInstId), out errorResult, out List<ScimQueryOption> queryOptionsValidated, out ScimPagingRequestOptions pagingRequestOptionsValidated))
        return errorResult;

      // Combines the validated filter and paging options with ScimApiConstants.MaxListResultsCount
      // into one options object, which both the audit entry and the data context receive.
      var requestOptions = new ScimRequestOptions(queryOptionsValidated, pagingRequestOptionsValidated, true, ScimApiConstants.MaxListResultsCount);

      // startTime records the UTC wall-clock start for the audit entries, while the stopwatch
      // measures only the data-context call that follows.
      var startTime = DateTime.UtcNow;
      var watch = Stopwatch.StartNew();
      _audit.Request(provInstId, Request, string.Empty, requestOptions, nameof(GetGroups), startTime);

      ScimPagedResponse<ScimGroupResponse> groupsScimPagedResponse = null;
      ScimError scimErrors = null;
      // The results are read right after this call, so the code relies on the callback having run
      // before GetGroups returns; otherwise both locals stay null and Ok is sent with a null body.
      DataContext.GetGroups(provInstId, requestOptions, (groups, sErrors) =>
      {
        groupsScimPagedResponse = groups;
        scimErrors = sErrors;
      });
      watch.Stop();
      // ElapsedMilliseconds is a long and is cast to int for the audit calls, so a call taking
      // 1,250 ms is logged as 1250.
      var watchElapsedTime = (int) watch.ElapsedMilliseconds;
      // An error reported by the callback takes priority over any result it also passed back,
      // because this branch returns before the result is used.
      if (scimErrors != null)
      {
        _audit.Error(provInstId, Request, string.Empty, scimErrors, nameof(GetGroups), startTime, watchElapsedTime);
        // Data-context failures answer with the status code the error carries, such as 404 or 409.
        return Content(scimErrors.StatusCode, scimErrors);
      }
      _audit.Response(provInstId, Request, string.Empty, groupsScimPagedResponse, nameof(GetGroups), startTime, watchElapsedTime);
      return Ok(groupsScimPagedResponse);
    }

    [HttpGet, Route("{groupId}")]
    [SwaggerResponse(HttpStatusCode.OK, "Returns a SCIM group by ID", typeof(ScimGroupResponse))]
    [SwaggerResponse(HttpStatusCode.NotFound, "Group not found", typeof(HttpError))]
    [SwaggerResponse(HttpStatusCode.BadRequest, Type = typeof(ScimError))]
    public IHttpActionResult GetGroup([FromUri(Name = "provInstId"), Required] string provInstId, [FromUri(Name = "groupId"), Required] string groupId)
    {
      if (!ValidateUser(out IHttpActionResult errorResult))
        return errorResult;

      if(!Validate(provInstId, nameof(provInstId), out errorResult))
        return errorResult;

      var startTime = DateTime.UtcNow;
      var watch = Stopwatch.StartNew();
      // The URI's group id is audited as the target, with an empty string as the payload because a
      // GET has no body.
      _audit.Request(provInstId, Request, groupId, string.Empty, nameof(GetGroup), startTime);

      ScimGroupResponse groupScim = null;
      ScimError scimErrors = null;
      DataContext.GetGroup(provInstId, groupId, (group, sErrors) =>
      {
        groupScim = group;
        scimErrors = sErrors;
      });
      watch.Stop();
      var watchElapsedTime = (int) watch.ElapsedMilliseconds;
      if (scimErrors != null)
      {
        _audit.Error(provInstId, Request, groupId, scimErrors, nameof(GetGroup), startTime, watchElapsedTime);
        return Content(scimErrors.StatusCode, scimErrors);
      }
      // A missing group, or one without an Id, gets a plain Web API 404 rather than a ScimError,
      // and no Response or Error audit entry is written on this path.
      if (groupScim == null || groupScim.Id == null)
      {
        return NotFound();
      }

      // The audit entry uses the Id returned by the data context, not the groupId from the URI.
      _audit.Response(provInstId, Request, groupScim.Id, groupScim, nameof(GetGroup), startTime, watchElapsedTime);
      return Ok(groupScim);
    }

    [HttpPost, Route("")]
    [SwaggerResponse(HttpStatusCode.Created, "Creates a new SCIM group", typeof(ScimGroupRequest))]
    [SwaggerResponse(HttpStatusCode.BadRequest, Type = typeof(ScimError))]
    [SwaggerResponse(HttpStatusCode.Conflict, Type = typeof(ScimError))]
    public IHttpActionResult CreateGroup([FromUri(Name = "provInstId"), Required] string provInstId, [FromBody, Required] ScimGroupRequest scimGroupRequest)
    {
      if (!ValidateUser(out IHttpActionResult errorResult))
        return errorResult;

      if(!Validate(provInstId, nameof(provInstId), out errorResult))
        return errorResult;

      // A missing or unreadable body can bind as null; it is answered with a 400 ScimError of kind
      // InvalidValue that carries the ErrorResponse message, before any auditing.
      if (scimGroupRequest == null)
        return Content(
          HttpStatusCode.BadRequest,
          new ScimError(HttpStatusCode.BadRequest, new ErrorResponse(Guid.Empty, Guid.Empty, Guid.Empty, "Body is required.").Message, ScimErrorKind.InvalidValue));

      // ValidateRequestModel returns null for a valid model; any other result is sent back
      // unchanged as the 400 body.
      var validationErrorMessages = scimGroupRequest.ValidateRequestModel();
      if (validationErrorMessages != null)
        return Content(HttpStatusCode.BadRequest, validationErrorMessages);

      var startTime = DateTime.UtcNow;
      var watch = Stopwatch.StartNew();
      // The audit target is empty because the group id is only known after the data context
      // creates the group.
      _audit.Request(provInstId, Request, string.Empty, scimGroupRequest, nameof(CreateGroup), startTime);

      ScimGroupResponse groupScim = null;
      ScimError scimErrors = null;
      DataContext.CreateGroup(provInstId, scimGroupRequest, (group, sErrors) =>
      {
        groupScim = group;
        scimErrors = sErrors;
      });
      watch.Stop();
      var watchElapsedTime = (int) watch.ElapsedMilliseconds;
      if (scimErrors != null)
      {
        _audit.Error(provInstId, Request, string.Empty, scimErrors, nameof(CreateGroup), startTime, watchElapsedTime);
        return Content(scimErrors.StatusCode, scimErrors);
      }
      
      _audit.Response(provInstId, Request, groupScim.Id, groupScim, nameof(CreateGroup), startTime, watchElapsedTime);
      // Answers 201 with the new group; for example, a POST to .../v2/p1/groups that creates group
      // g7 gets a Location of .../v2/p1/groups/g7.
      return Created($@"{Request.RequestUri}/{groupScim.Id}", groupScim);
    }

    [HttpPut, Route("{groupId}")]
    [SwaggerResponse(HttpStatusCode.OK, "Replace an existing SCIM group", typeof(ScimReplaceGroupRequest))]
    [SwaggerResponse(HttpStatusCode.NotFound, "Group not found", typeof(HttpError))]
    [SwaggerResponse(HttpStatusCode.BadRequest, Type = typeof(ScimError))]
    [SwaggerResponse(HttpStatusCode.Conflict, Type = typeof(ScimError))]
    public IHttpActionResult ReplaceGroup([FromUri(Name = "provInstId"), Required] string provInstId, [FromUri(Name = "groupId"), Required] string groupId, [FromBody, Required] ScimReplaceGroupRequest scimReplaceGroupRequest)
    {
      if (!ValidateUser(out IHttpActionResult errorResult))
        return errorResult;

      if(!Validate(provInstId, nameof(provInstId), out errorResult))
        return errorResult;

      // Same null-body handling as CreateGroup: a 400 ScimError of kind InvalidValue.
      if (scimReplaceGroupRequest == null)
        return Content(
          HttpStatusCode.BadRequest,
          new ScimError(HttpStatusCode.BadRequest, new ErrorResponse(Guid.Empty, Guid.Empty, Guid.Empty, "Body is required.").Message, ScimErrorKind.InvalidValue));

      var validationErrorMessages = scimReplaceGroupRequest.ValidateRequestModel();
      if (validationErrorMessages != null)
        return Content(HttpStatusCode.BadRequest, validationErrorMessages);

      var startTime = DateTime.UtcNow;
      var watch = Stopwatch.StartNew();
      // Unlike create, the audit target here is the groupId from the URI, and the full replacement
      // body is logged.
      _audit.Request(provInstId, Request, groupId, scimReplaceGroupRequest, nameof(ReplaceGroup), startTime);

      ScimGroupResponse groupScim = null;
      ScimError scimErrors = null;
      this.DataContext.ReplaceGroup(provInstId, groupId, scimReplaceGroupRequest, (group, sErrors) =>
      {
        groupScim = group;
        scimErrors = sErrors;
      });
      watch.Stop();
      var watchElapsedTime = (int) watch.ElapsedMilliseconds;
      if (scimErrors != null)
      {
        _audit.Error(provInstId, Request, groupId, scimErrors, nameof(ReplaceGroup), startTime, watchElapsedTime);
        return Content(scimErrors.StatusCode, scimErrors);
      }

      _audit.Response(provInstId, Request, groupScim.Id, groupScim, nameof(ReplaceGroup), startTime, watchElapsedTime);
      // A successful replace answers 200 with the group exactly as the data context returned it.
      return Ok(groupScim);
    }

    [HttpPatch, Route("{groupId}")]
    [SwaggerResponse(HttpStatusCode.OK, "Patch an existing SCIM group", typeof(ScimGroupPatchRequest))]
    [SwaggerResponse(HttpStatusCode.NotFound, "Group not found", typeof(HttpError))]
    [SwaggerResponse(HttpStatusCode.BadRequest, Type = typeof(ScimError))]
    public IHttpActionResult UpdateGroup([FromUri(Name = "provInstId"), Required] string provInstId, [FromUri(Name = "groupId"), Required] string groupId, [FromBody, Required] ScimGroupPatchRequest scimGroupPatchRequest)
    {
      if (!ValidateUser(out IHttpActionResult errorResult))
        return errorResult;

      if (!Validate(provInstId, nameof(provInstId), out errorResult))
        return errorResult;

      if (scimGroupPatchRequest == null)
        return Content(
          HttpStatusCode.BadRequest,
          new ScimError(HttpStatusCode.BadRequest, new ErrorResponse(Guid.Empty, Guid.Empty, Guid.Empty, "Body is required.").Message, ScimErrorKind.InvalidValue));

      // Patch bodies go through the same model validation, so an invalid one is rejected with 400
      // before auditing or any data-context call.
      var validationErrorMessages = scimGroupPatchRequest.ValidateRequestModel();
      if (validationErrorMessages != null)
        return Content(HttpStatusCode.BadRequest, validationErrorMessages);

      var startTime = DateTime.UtcNow;
      var watch = Stopwatch.StartNew();
      _audit.Request(provInstId, Request, groupId, scimGroupPatchRequest, nameof(UpdateGroup), startTime);

      ScimGroupResponse groupScim = null;
      ScimError scimErrors = null;
      // PATCH maps to UpdateGroup on the data context, and the group it passes back is returned
      // with 200.
      this.DataContext.UpdateGroup(provInstId, groupId, scimGroupPatchRequest, (group, sErrors) =>
      {
        groupScim = group;
        scimErrors = sErrors;
      });
      watch.Stop();
      var watchElapsedTime = (int) watch.ElapsedMilliseconds;
      if (scimErrors != null)
      {
        _audit.Error(provInstId, Request, groupId, scimErrors, nameof(UpdateGroup), startTime, watchElapsedTime);
        return Content(scimErrors.StatusCode, scimErrors);
      }

      _audit.Response(provInstId, Request, groupScim.Id, groupScim, nameof(UpdateGroup), startTime, watchElapsedTime);
      return Ok(groupScim);
    }

    [HttpDelete, Route("{groupId}")]
    [SwaggerResponse(HttpStatusCode.NoContent, "Deletes a SCIM group")]
    [SwaggerResponse(HttpStatusCode.BadRequest, Type = typeof(ScimError))]
    [SwaggerResponse(HttpStatusCode.NotFound, "Group not found", typeof(HttpError))]
    public IHttpActionResult DeleteGroup([FromUri(Name = "provInstId"), Required] string provInstId, [FromUri(Name = "groupId"), Required] string groupId)
    {
      if (!ValidateUser(out IHttpActionResult errorResult))
        return errorResult;

      if (!Validate(provInstId, nameof(provInstId), out errorResult))
        return errorResult;

      var startTime = DateTime.UtcNow;
      var watch = Stopwatch.StartNew();
      // A delete has no body, so the text of HttpStatusCode.NoContent is logged as the payload in
      // both the request and response entries.
      _audit.Request(provInstId, Request, groupId, HttpStatusCode.NoContent.ToString(), nameof(DeleteGroup), startTime);

      ScimError scimErrors = null;
      // This callback carries only an error, so a null error after the call is what signals
      // success.
      this.DataContext.DeleteGroup(provInstId, groupId, sErrors =>
      {
        scimErrors = sErrors;
      });
      watch.Stop();
      var watchElapsedTime = (int) watch.ElapsedMilliseconds;
      if (scimErrors != null)
      {
        _audit.Error(provInstId, Request, groupId, scimErrors, nameof(DeleteGroup), startTime, watchElapsedTime);
        return Content(scimErrors.StatusCode, scimErrors);
      }

      _audit.Response(provInstId, Request, groupId, HttpStatusCode.NoContent.ToString(), nameof(DeleteGroup), startTime, watchElapsedTime);
      // Success is answered with 204 and no body.
      return StatusCode(HttpStatusCode.NoContent);
    }
  }
}
