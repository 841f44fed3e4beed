/*
 * Routes a GET on one entity addressed by key to an action on the default controller, and
 * otherwise returns null so that other conventions can try. The action name is "GetEntityBy"
 * followed by whatever the key extension writes for the key segment. The name is used only if the
 * controller actually has that action.
 */
using Microsoft.AspNet.OData.Routing;
using Microsoft.AspNet.OData.Routing.Conventions;
using Microsoft.OData.Edm;
using Microsoft.OData.UriParser;
using ODataPath = Microsoft.AspNet.OData.Routing.ODataPath;
using SmartObjectService.Web.Extensions;
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using System.Web.Http.Controllers;

namespace SmartObjectService.Web.OData
{
    internal class CustomEntityRoutingConvention : CustomRoutingConventionBase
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

            if (!HandleRequest(odataPath, controllerContext, Constants.EntityPathTemplate))
            {
                return null;
            }

            // Other HTTP methods on an entity path are declined, not rejected, so a later
            // convention can still take them.
            if (controllerContext.Request.Method.ToString() != HttpMethod.Get.ToString())
                return null;

            // Only the first declared key property is used, so further parts of a composite key
            // never reach the action name.
            var key = ((EdmEntityType)odataPath.Path.LastSegment.EdmType.AsElementType()).DeclaredKey.FirstOrDefault();

            if (!controllerContext.RouteData.TrySetEntityKey(key, odataPath.Segments[1], out StringBuilder params_))
            {
                return null;
            }

            // For example, if the key helper wrote "Id" into the builder, the action name becomes
            // "GetEntityById".
            params_.Insert(0, "GetEntityBy");
            var controllerName = params_.ToString();

            if (!actionMap.Contains(controllerName))
            {
                return null;
            }

            return controllerName;
        }
    }
}
