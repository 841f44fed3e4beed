/*
 * Provides one admin-only GET endpoint, hidden from the API explorer, that re-synchronises SCIM
 * settings when the operation is refresh. It runs ScimSettingsSync.Execute with the application
 * cache and returns a completion message; unknown operations get 404 and sync failures get 500.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using Swashbuckle.Swagger.Annotations;
using SourceCode.Web.Api.Common.Caching;
using SourceCode.Web.Api.Common.Security;
using SourceCode.Web.Api.Scim.Resources;
using SourceCode.Web.Api.Scim.Discovery;
using TRex.Metadata;

namespace SourceCode.Web.Api.Scim.Controllers
{
  [Route("op/{operation}")]
  [ServerRightsAuthorizationFilter(RequireAdmin = true)]
  [ApiExplorerSettings(IgnoreApi = true)]
  public class OperationsController: ApiController
  {
    [SwaggerResponse(HttpStatusCode.OK, "Returns a message verify the success of the operation", typeof(string))]
    [SwaggerResponse(HttpStatusCode.BadRequest, "Returns information about the error that occurred.", typeof(HttpError))]
    [SwaggerResponse(HttpStatusCode.NotFound, "Returns information about the error that occurred.", typeof(HttpError))]
    [MethodGroup("Operations")]
    [Metadata(Visibility = VisibilityType.Important, FriendlyName = "Refresh Endpoint")]
    public string Get(string operation)
    {
      // The match ignores case, so op/Refresh also runs; blank or other values count as unknown
      // operations.
      if (string.IsNullOrWhiteSpace(operation) || !operation.Equals("refresh", StringComparison.OrdinalIgnoreCase))
      {
        throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound, HttpResponses.OperationMethodNotFound));
      }

      try
      {
        // The as cast yields null when the resolver has no IApplicationCache, and that null is
        // passed on.
        ScimSettingsSync.Execute(GlobalConfiguration.Configuration.DependencyResolver.GetService(typeof(IApplicationCache)) as IApplicationCache);

        return HttpResponses.ScimRefreshCompleted;
      }
      catch (Exception)
      {
        // The exception is dropped; clients only see the ScimRefreshException message filled with
        // V1.
        throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, string.Format(HttpResponses.ScimRefreshException, "V1")));
      }
    }
  }
}
