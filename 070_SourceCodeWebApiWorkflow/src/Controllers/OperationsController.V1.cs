/*
 * Serves an admin-only GET at op/{operation} that accepts only "refresh" in any casing, re-runs
 * the workflow settings sync against the application cache from the global dependency resolver,
 * and turns any sync failure into a 500 response.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Swashbuckle.Swagger.Annotations;
using SourceCode.Web.Api.Common.Caching;
using SourceCode.Web.Api.Common.Security;
using SourceCode.Web.Api.Workflow.Discovery;
using SourceCode.Web.Api.Workflow.Resources;
using TRex.Metadata;

namespace SourceCode.Web.Api.Workflow.Controllers
{
  [Route("op/{operation}")]
  [ServerRightsAuthorizationFilter(RequireAdmin = true)]
  public class OperationsController : ApiController
  {
    [HttpGet]
    [SwaggerResponse(HttpStatusCode.OK, "Returns a message verify the success of the operation", typeof(string))]
    [SwaggerResponse(HttpStatusCode.BadRequest, "Returns information about the error that occurred.", typeof(HttpError))]
    [SwaggerResponse(HttpStatusCode.NotFound, "Returns information about the error that occurred.", typeof(HttpError))]
    [MethodGroup("Operations")]
    [Metadata(FriendlyName = "Refresh Endpoint", Visibility = VisibilityType.Important)]
    public string Get(string operation)
    {
      // Null, whitespace or any other name gets a 404 before any sync starts; "Refresh" passes,
      // "refresh2" does not.
      if (string.IsNullOrWhiteSpace(operation) || !operation.Equals("refresh", StringComparison.OrdinalIgnoreCase))
        throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound, HttpResponses.OperationMethodNotFound));

      try
      {
        // The cache is resolved with "as", so a resolver without an IApplicationCache passes null
        // into Execute.
        WorkflowSettingsSync.Execute(GlobalConfiguration.Configuration.DependencyResolver.GetService(typeof(IApplicationCache)) as IApplicationCache);
        return HttpResponses.WorkflowRefreshCompleted;
      }
      catch (Exception)
      {
        // The caught exception's details are not returned; the client sees only the resource
        // message formatted with "v1".
        throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, string.Format(HttpResponses.WorkflowRefreshException, "v1")));
      }
    }
  }
}
