/*
 * Holds two routing conventions on top of the shared base. One maps entity set requests to actions
 * named after the HTTP verb. The other maps GET calls of unbound functions to "Get" plus the
 * function name. Each returns null for paths outside its template or for actions the controller
 * lacks. Only the entity set convention rejects a request outright.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Controllers;
using Microsoft.AspNet.OData.Routing;
using Constants = SmartObjectService.Web.Constants;

namespace SmartObjectService.Web.OData
{
    internal class CustomEntitySetRoutingConvention : CustomRoutingConventionBase
    {
        public override string SelectAction(ODataPath odataPath, HttpControllerContext controllerContext, ILookup<string, HttpActionDescriptor> actionMap)
        {
            if (odataPath == null)
            {
                throw new ArgumentNullException(nameof(odataPath));
            }

            if (controllerContext == null)
            {
                throw new ArgumentNullException(nameof(controllerContext));
            }

            if (actionMap == null)
            {
                throw new ArgumentNullException(nameof(actionMap));
            }

            if (!HandleRequest(odataPath, controllerContext, Constants.EntitySetPathTemplate))
            {
                return null;
            }

            var method = controllerContext.Request.Method.ToString();

            // Unlike the other conventions, an unsupported verb on a matching entity set path ends
            // the request with 405 and a message instead of falling through.
            if (method != "GET" && method != "POST" && method != "PUT" && method != "DELETE")
            {
                throw new HttpResponseException(
                    new HttpResponseMessage(HttpStatusCode.MethodNotAllowed)
                    {
                        Content = new StringContent($"The requested resource does not support method '{method}'")
                    });
            }

            // The verb becomes a Pascal-cased action name, so "POST" gives "P" plus "ost", which
            // makes "Post".
            var controllerName = $"{method[0]}{method.Substring(1).ToLower()}";

            if (!actionMap.Contains(controllerName))
            {
                return null;
            }

            return controllerName;
        }
    }

    internal class CustomUnboundFunctionRoutingConvention : CustomRoutingConventionBase
    {
        public override string SelectAction(ODataPath odataPath, HttpControllerContext controllerContext, ILookup<string, HttpActionDescriptor> actionMap)
        {
            if (odataPath == null)
            {
                throw new ArgumentNullException(nameof(odataPath));
            }

            if (controllerContext == null)
            {
                throw new ArgumentNullException(nameof(controllerContext));
            }

            if (actionMap == null)
            {
                throw new ArgumentNullException(nameof(actionMap));
            }

            if (!HandleRequest(odataPath, controllerContext, Constants.UnboundFunctionPathTemplate))
            {
                return null;
            }

            // Non-GET calls to a function path are declined so that other conventions can still
            // handle them.
            if (controllerContext.Request.Method.ToString() != HttpMethod.Get.ToString())
                return null;

            // The first segment's identifier names the function, so a function "Foo" maps to the
            // action "GetFoo".
            var controllerName = "Get" + odataPath.Segments[0].Identifier;

            if (!actionMap.Contains(controllerName))
            {
                return null;
            }

            return controllerName;
        }
    }
}
