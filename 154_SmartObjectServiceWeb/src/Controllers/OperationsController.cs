using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using SourceCode.Web.Api.Common.Caching;
using SourceCode.Web.Api.Common.Security;
using SmartObjectService.Web.Properties;

namespace SmartObjectService.Web.Controllers
{
    /// <summary>
    /// Controller for handling admin operations for the service as a whole 
    /// such as refreshing meta data cached in memory, memcache, or redis.
    /// </summary>
    public class OperationsController : ApiController
    {
        /// <summary>
        /// Invokes the given s object operation.
        /// </summary>
        /// <param name="operation">The operation.</param>
        [ServerRightsAuthorizationFilter(RequireAdmin = true)]
        public HttpResponseMessage Get(string operation)
        {
            try
            {
                // Parsing ignores case, so refresh and REFRESH both match; Enum.TryParse also
                // accepts numeric strings such as 0.
                if (!Enum.TryParse(operation, true, out ServiceOperation so))
                {
                    throw new HttpResponseException(HttpStatusCode.BadRequest);
                }

                if (so == ServiceOperation.Refresh)
                {
                    // If no IApplicationCache is registered, a null cache manager is passed on.
                    IApplicationCache cacheManager = Configuration.DependencyResolver.GetService(typeof(IApplicationCache)) as IApplicationCache;
                    SmartObjectSettingsSync.Execute(cacheManager, Configuration);

                    return Request.CreateResponse(HttpStatusCode.OK, Resources.httpResponse_RefreshComplete);
                }

                throw new HttpResponseException(HttpStatusCode.BadRequest);
            }
            catch (HttpResponseException ex)
            {
                // HttpResponseException is caught first so the 400 responses are returned as is,
                // rather than wrapped as 500 by the general catch.
                return ex.Response;
            }
            catch (Exception ex)
            {
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex);
            }
        }

        private enum ServiceOperation
        {
            Refresh
        }
    }
}
