/*
 * Handles SCIM user requests under a per-instance route, covering list, fetch, create, replace,
 * patch and delete. Each action follows the same order: it checks the caller with ValidateUser,
 * then checks provInstId, then checks that the body is present and valid, and only then writes an
 * audit Request entry. After that it calls the matching DataContext method, whose callback hands
 * back a result and/or a ScimError. It times that call and writes either an audit Error entry or
 * an audit Response entry before answering. The audit logger is the one piece of shared state, and
 * every audit entry carries the action's name.
 */
namespace SourceCode.Web.Api.Scim.Controllers
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel.DataAnnotations;
  using System.Diagnostics;
  using System.Net;
  using System.Web.Http;
  using SourceCode.Models.Scim;
  using SourceCode.Models.Scim.Paging;
  using SourceCode.Models.Scim.Querying;
  using SourceCode.Models.Scim.RequestOptions;
  using SourceCode.Web.Api.Scim.DataContext;
  using SourceCode.Web.Api.Scim.Models;
  using SourceCode.Web.Api.Scim.Interfaces;
  using Swashbuckle.Swagger.Annotations;

  /// <summary>
  /// The user controller.
  /// </summary>
  [RoutePrefix("v2/{provInstId}/users")]
  public class UserController : ScimApiController
  {
    /// <summary>
    /// Audit Interface
    /// </summary>
    private readonly IScimAuditLogger _audit;

    /// <summary>
    /// Each controller instance passes a fresh ScimDataContext to the base constructor, and the
    /// actions then reach the data layer through DataContext.
    /// </summary>
    public UserController(IScimAuditLogger audit) : base(new ScimDataContext())
    {
      // The logger is stored without a null check, so a null logger surfaces only at the first
      // _audit call inside an action, after validation has passed.
      _audit = audit;
    }

    /// <summary>
    /// Returns all SCIM users.
    /// </summary>
    [HttpGet]
    [Route("")]
    [SwaggerResponse(HttpStatusCode.OK, "Returns all SCIM users", typeof(ScimListResponse<ScimUserResponse>))]
    [SwaggerResponse(HttpStatusCode.BadRequest, Type = typeof(ScimError))]
    public IHttpActionResult GetUsers(
        [Required, FromUri(Name = "provInstId")]string provInstId)
    {
      // The caller check comes before any other work; when it fails, its prepared result is
      // returned as is and nothing is audited.
      if (!ValidateUser(out IHttpActionResult validate))
      {
        return validate;
      }

      // This overload also gives back the parsed query options and paging, which only the list
      // action needs; any failure result is returned unchanged.
      if (!Validate(provInstId, "provInstId", out IHttpActionResult invalidResult, out List<ScimQueryOption> options, out ScimPagingRequestOptions paging))
      {
        return invalidResult;
      }

      // includeResources asks for full user records, and maxCountResults caps how many come back
      // at ScimApiConstants.MaxListResultsCount.
      var requestOptions = new ScimRequestOptions(querying: options, paging: paging, includeResources: true, maxCountResults: ScimApiConstants.MaxListResultsCount);
      // audit Log
      DateTime startedAtUtc = DateTime.UtcNow;
      Stopwatch sw = Stopwatch.StartNew();
      // The request entry is written before the data call, so its duration is 0, and the resource
      // id is empty because a list targets no single user.
      _audit.Request(provInstId, Request, "", requestOptions, "GetUsers", startedAtUtc, 0);

      ScimPagedResponse<ScimUserResponse> usersScim = null;
      ScimError scimError = null;
      // The callback copies the page and the error into locals, which are read right after the
      // call returns; if the callback has not run by then, both stay null.
      DataContext.GetUsers(provInstId, requestOptions, (scimPaged, sErrors) =>
      {
        usersScim = scimPaged;
        scimError = sErrors;
      });
      sw.Stop();
      // ElapsedMilliseconds is a long and is cast to int here, for example 1234 ms becomes 1234.
      int durationMs = (int)sw.ElapsedMilliseconds;
      if (scimError != null)
      {
        _audit.Error(provInstId, Request, "", scimError, "GetUsers", startedAtUtc, durationMs);
        // Every action answers a data-layer error with the status code carried by the error.
        return Content(scimError.StatusCode, scimError);
      }
      // On success the whole page is logged as the response payload and then returned with 200.
      _audit.Response(provInstId, Request, "", usersScim, "GetUsers", startedAtUtc, durationMs);
      return Ok(usersScim);
    }

    /// <summary>
    /// Returns a SCIM user by ID.
    /// </summary>
    [HttpGet]
    [Route("{userId}")]
    [SwaggerResponse(HttpStatusCode.OK, "Returns a SCIM user by ID", typeof(ScimUserResponse))]
    [SwaggerResponse(HttpStatusCode.NotFound, "User not found", typeof(System.Web.Http.HttpError))]
    [SwaggerResponse(HttpStatusCode.BadRequest, Type = typeof(ScimError))]
    public IHttpActionResult GetUser(
        [Required, FromUri(Name = "provInstId")] string provInstId,
        [Required, FromUri(Name = "userId")] string userId)
    {
      if (!ValidateUser(out IHttpActionResult validate))
      {
        return validate;
      }
      // Single-user actions use the shorter overload, which checks provInstId alone and parses no
      // query or paging options.
      if (!Validate(provInstId, "provInstId", out IHttpActionResult invalidResult))
      {
        return invalidResult;
      }

      // audit Log
      DateTime startedAtUtc = DateTime.UtcNow;
      Stopwatch sw = Stopwatch.StartNew();
      // The userId from the route is logged here, while the response entry below logs the Id the
      // data layer returned.
      _audit.Request(provInstId, Request, userId, "", "GetUser", startedAtUtc, 0);

      ScimUserResponse userScim = null;
      ScimError scimError = null;
      DataContext.GetUser(provInstId, userId, (user, sErrors) =>
      {
        userScim = user;
        scimError = sErrors;
      });
      sw.Stop();
      int durationMs = (int)sw.ElapsedMilliseconds;
      if (scimError != null)
      {
        _audit.Error(provInstId, Request, userId, scimError, "GetUser", startedAtUtc, durationMs);
        return Content(scimError.StatusCode, scimError);
      }
      else if (userScim == null || userScim.Id == null)
      {
        // This branch is reached when the data layer reports no error but the user is missing or
        // has no Id; it answers with a plain 404 and writes no audit Response entry.
        return this.NotFound();
      }
      _audit.Response(provInstId, Request, userScim.Id, userScim, "GetUser", startedAtUtc, durationMs);

      return Ok(userScim);
    }

    /// <summary>
    /// Creates a new SCIM user.
    /// </summary>
    [HttpPost]
    [Route("")]
    [SwaggerResponse(HttpStatusCode.Created, "Creates a new SCIM user", typeof(ScimUserRequest))]
    [SwaggerResponse(HttpStatusCode.BadRequest, Type = typeof(ScimError))]
    [SwaggerResponse(HttpStatusCode.Conflict, Type = typeof(ScimError))]
    public IHttpActionResult CreateUser(
        [Required, FromUri(Name = "provInstId")] string provInstId,
        [Required, FromBody] ScimUserRequest scimUserRequest)
    {
      if (!ValidateUser(out IHttpActionResult validate))
      {
        return validate;
      }

      if (!Validate(provInstId, "provInstId", out IHttpActionResult invalidResult))
      {
        return invalidResult;
      }

      // The body is checked for null before ValidateRequestModel, because that method is called on
      // the body instance itself.
      if (scimUserRequest == null)
      {
        // The missing-body answer is a 400 ScimError of kind MissingParameter, and its message
        // comes from an ErrorResponse built around the text "Body is required.".
        return Content(HttpStatusCode.BadRequest, new ScimError(HttpStatusCode.BadRequest, new ErrorResponse(new Guid(), new Guid(), new Guid(), "Body is required.", null).Message, ScimErrorKind.MissingParameter));
      }

      // ValidateRequestModel returns null for a valid model; anything else becomes the 400 body.
      // Since this happens before the audit request entry, rejected bodies leave no audit trail.
      var validModelResult = scimUserRequest.ValidateRequestModel();
      if (validModelResult != null)
      {
        return Content(HttpStatusCode.BadRequest, validModelResult);
      }

      // audit Log
      DateTime startedAtUtc = DateTime.UtcNow;
      Stopwatch sw = Stopwatch.StartNew();
      // Create has no user id yet, so the request entry logs an empty resource id.
      _audit.Request(provInstId, Request, "", scimUserRequest, "CreateUser", startedAtUtc, 0);

      ScimUserResponse userScim = null;
      ScimError scimError = null;
      DataContext.CreateUser(provInstId, scimUserRequest, (user, sErrors) =>
      {
        userScim = user;
        scimError = sErrors;
      });
      sw.Stop();
      int durationMs = (int)sw.ElapsedMilliseconds;
      if (scimError != null)
      {
        _audit.Error(provInstId, Request, "", scimError, "CreateUser", startedAtUtc, durationMs);
        return Content(scimError.StatusCode, scimError);
      }
      _audit.Response(provInstId, Request, userScim.Id, userScim, "CreateUser", startedAtUtc, durationMs);
      // The Location header is the request URI with the new Id appended; for example,
      // .../v2/abc/users with Id 42 becomes .../v2/abc/users/42.
      return Created(Request.RequestUri + "/" + userScim.Id, userScim);
    }

    /// <summary>
    /// Replace an existing SCIM user.
    /// </summary>
    [HttpPut]
    [Route("{userId}")]
    [SwaggerResponse(HttpStatusCode.OK, "Replace an existing SCIM user", typeof(ScimReplaceUserRequest))]
    [SwaggerResponse(HttpStatusCode.NotFound, "User not found", typeof(System.Web.Http.HttpError))]
    [SwaggerResponse(HttpStatusCode.BadRequest, Type = typeof(ScimError))]
    [SwaggerResponse(HttpStatusCode.Conflict, Type = typeof(ScimError))]
    public IHttpActionResult ReplaceUser(
        [Required, FromUri(Name = "provInstId")] string provInstId,
        [Required, FromUri(Name = "userId")] string userId,
        [Required, FromBody] ScimReplaceUserRequest scimReplaceUserRequest)
    {
      if (!ValidateUser(out IHttpActionResult validate))
      {
        return validate;
      }

      if (!Validate(provInstId, "provInstId", out IHttpActionResult invalidResult))
      {
        return invalidResult;
      }

      if (scimReplaceUserRequest == null)
      {
        // Replace uses the same null-body answer as create, so clients see one error shape for a
        // missing body across all write actions.
        return Content(HttpStatusCode.BadRequest, new ScimError(HttpStatusCode.BadRequest, new ErrorResponse(new Guid(), new Guid(), new Guid(), "Body is required.", null).Message, ScimErrorKind.MissingParameter));
      }

      var validModelResult = scimReplaceUserRequest.ValidateRequestModel();
      if (validModelResult != null)
      {
        return Content(HttpStatusCode.BadRequest, validModelResult);
      }

      // audit Log
      DateTime startedAtUtc = DateTime.UtcNow;
      Stopwatch sw = Stopwatch.StartNew();
      // The route userId and the full replacement body are logged before the data layer is asked
      // to replace the user.
      _audit.Request(provInstId, Request, userId, scimReplaceUserRequest, "ReplaceUser", startedAtUtc, 0);

      ScimUserResponse userScim = null;
      ScimError scimError = null;
      DataContext.ReplaceUser(provInstId, userId, scimReplaceUserRequest, (user, sErrors) =>
      {
        userScim = user;
        scimError = sErrors;
      });
      sw.Stop();
      int durationMs = (int)sw.ElapsedMilliseconds;
      if (scimError != null)
      {
        _audit.Error(provInstId, Request, userId, scimError, "ReplaceUser", startedAtUtc, durationMs);
        return Content(scimError.StatusCode, scimError);
      }
      _audit.Response(provInstId, Request, userScim.Id, userScim, "ReplaceUser", startedAtUtc, durationMs);
      // A successful replace answers 200 with the user as returned by the data layer, not with the
      // request body.
      return Ok(userScim);
    }

    /// <summary>
    /// Patch an existing SCIM user.
    /// </summary>
    [HttpPatch]
    [Route("{userId}")]
    [SwaggerResponse(HttpStatusCode.OK, "Patch an existing SCIM user", typeof(ScimUserPatchRequest))]
    [SwaggerResponse(HttpStatusCode.NotFound, "User not found", typeof(System.Web.Http.HttpError))]
    [SwaggerResponse(HttpStatusCode.BadRequest, Type = typeof(ScimError))]
    public IHttpActionResult UpdateUser(
        [Required, FromUri(Name = "provInstId")] string provInstId,
        [Required, FromUri(Name = "userId")] string userId,
        [Required, FromBody] ScimUserPatchRequest scimUserPatchRequest)
    {
      if (!ValidateUser(out IHttpActionResult validate))
      {
        return validate;
      }

      if (!Validate(provInstId, "provInstId", out IHttpActionResult invalidResult))
      {
        return invalidResult;
      }

      if (scimUserPatchRequest == null)
      {
        // Patch also rejects a null body with the same MissingParameter error before it reaches
        // model validation.
        return Content(HttpStatusCode.BadRequest, new ScimError(HttpStatusCode.BadRequest, new ErrorResponse(new Guid(), new Guid(), new Guid(), "Body is required.", null).Message, ScimErrorKind.MissingParameter));
      }

      var validModelResult = scimUserPatchRequest.ValidateRequestModel();
      if (validModelResult != null)
      {
        return Content(HttpStatusCode.BadRequest, validModelResult);
      }

      // audit Log
      DateTime startedAtUtc = DateTime.UtcNow;
      Stopwatch sw = Stopwatch.StartNew();
      // The patch body is logged as the request payload, so the audit shows the requested
      // operations and not the resulting user.
      _audit.Request(provInstId, Request, userId, scimUserPatchRequest, "UpdateUser", startedAtUtc, 0);

      ScimUserResponse userScim = null;
      ScimError scimError = null;
      DataContext.UpdateUser(provInstId, userId, scimUserPatchRequest, (user, sErrors) =>
      {
        userScim = user;
        scimError = sErrors;
      });
      sw.Stop();
      int durationMs = (int)sw.ElapsedMilliseconds;
      if (scimError != null)
      {
        _audit.Error(provInstId, Request, userId, scimError, "UpdateUser", startedAtUtc, durationMs);
        return Content(scimError.StatusCode, scimError);
      }
      _audit.Response(provInstId, Request, userScim.Id, userScim, "UpdateUser", startedAtUtc, durationMs);
      // The patched user returned by the data layer is both logged and sent back with 200.
      return Ok(userScim);
    }

    /// <summary>
    /// Deletes a SCIM user.
    /// </summary>
    [HttpDelete]
    [Route("{userId}")]
    [SwaggerResponse(HttpStatusCode.NoContent, "Deletes a SCIM user", null)]
    [SwaggerResponse(HttpStatusCode.BadRequest, Type = typeof(ScimError))]
    [SwaggerResponse(HttpStatusCode.NotFound, "User not found", typeof(System.Web.Http.HttpError))]
    public IHttpActionResult DeleteUser(
        [Required, FromUri(Name = "provInstId")] string provInstId,
        [Required, FromUri(Name = "userId")] string userId)
    {
      if (!ValidateUser(out IHttpActionResult validate))
      {
        return validate;
      }

      if (!Validate(provInstId, "provInstId", out IHttpActionResult invalidResult))
      {
        return invalidResult;
      }

      // audit Log
      DateTime startedAtUtc = DateTime.UtcNow;
      Stopwatch sw = Stopwatch.StartNew();
      // Delete has no request body, so the literal "NoContent" is logged in the payload position.
      _audit.Request(provInstId, Request, userId, "NoContent", "DeleteUser", startedAtUtc, 0);

      ScimError scimError = null;
      // The delete callback carries only an error; no error means the delete counts as successful.
      DataContext.DeleteUser(provInstId, userId, (sErrors) =>
      {
        scimError = sErrors;
      });
      sw.Stop();
      int durationMs = (int)sw.ElapsedMilliseconds;
      if (scimError != null)
      {
        _audit.Error(provInstId, Request, userId, scimError, "DeleteUser", startedAtUtc, durationMs);
        return Content(scimError.StatusCode, scimError);
      }
      _audit.Response(provInstId, Request, userId, "NoContent", "DeleteUser", startedAtUtc, durationMs);
      // Success answers 204 with no body, matching the "NoContent" payload logged just above.
      return this.StatusCode(HttpStatusCode.NoContent);
    }
  }
}
