/*
 * Serves a GET for the method list of one SmartObject. The SmartObject name comes from the key of
 * the second OData path segment. A context built by WebApiConfig.SmartObjectFactory is asked for
 * its methods, and the action returns 200 with them, or 404 when the list is null. Errors are
 * turned into HTTP error responses through ExceptionHelper.
 */
using System;
using System.Linq;
using System.Web.Http;
using Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Extensions;
using Microsoft.AspNet.OData.Query;
using Microsoft.OData.UriParser;
using SmartObjectService.Web.Exceptions;
using SmartObjectService.Web.Models;
using SmartObjectService.Web.OData;
using SmartObjectService.Web.Properties;
using SourceCode.Hosting.Exceptions;
using SourceCode.SmartObjects.Client;

namespace SmartObjectService.Web.Controllers
{
    public class MethodsController : ApiController
    {
        [HttpGet]
        public IHttpActionResult Get()
        {
            // get SmartObject name from URI
            try
            {
                var oPath = Request.ODataProperties().Path;
                // The second segment must carry the key, so a path holding only an entity set
                // segment is rejected with 400.
                if (oPath.Segments.Count < 2)
                {
                    throw ExceptionHelper.BadRequest(string.Format(Resources.Error_Missing_Or_Invalid_Parameter, "KeySegment"), Request);
                }
                if (!(oPath.Segments[1] is KeySegment keySegment))
                {
                    throw ExceptionHelper.BadRequest(string.Format(Resources.Error_Missing_Or_Invalid_Parameter, "KeySegment"), Request);
                }

                // Only the first key value is used. With no keys, FirstOrDefault gives a default
                // pair whose Value is null, so the name becomes null.
                var smartObjectName = (string)keySegment.Keys.FirstOrDefault().Value;

                // No query options are passed because only the method list is needed. The context
                // is disposed as soon as the result is taken.
                using (var context = WebApiConfig.SmartObjectFactory.Create(smartObjectName, (ODataQueryOptions)null))
                {
                    var result = context.GetMethodList();
                    return result != null ? (IHttpActionResult)Ok(result) : NotFound();
                }
            }
            catch (AuthenticationException authEx)
            {
                throw ExceptionHelper.ODataAuthException(Request, authEx);
            }
            catch (HttpResponseException)
            {
                throw;
            }
            catch (SmartObjectException soEx)
            {
                throw ExceptionHelper.SmartObjectError(Request, soEx);
            }
            catch (Exception ex)
            {
                throw ExceptionHelper.Unhandled(Request, ex);
            }
        }
    }

}
