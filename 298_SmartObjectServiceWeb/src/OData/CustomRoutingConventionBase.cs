/*
 * Shared base for the custom OData conventions. It sends every path to one default controller,
 * except the metadata document and the service root, which it leaves to other conventions.
 * Subclasses override SelectAction and call HandleRequest first, to decline paths outside their
 * template.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Web.Http.Controllers;
using Microsoft.AspNet.OData.Routing;
using Microsoft.AspNet.OData.Routing.Conventions;
using SmartObjectService.Web.Extensions;

namespace SmartObjectService.Web.OData
{
    /// <summary>
    /// Base routing convention that sends OData requests to the default controller.
    /// </summary>
    public class CustomRoutingConventionBase : IODataRoutingConvention
    {
        /// <inheritdoc/>
        public string SelectController(ODataPath oDataPath, HttpRequestMessage request)
        {
            if (oDataPath == null)
            {
                throw new ArgumentNullException(nameof(oDataPath));
            }

            // Returning null means this convention does not claim the metadata or root path, so
            // another registered convention can serve it.
            if (oDataPath.Is(Constants.MetadataPath) || oDataPath.Is("~"))
                return null;

            return Constants.DefaultController;
        }

        /// <inheritdoc/>
        public virtual string SelectAction(ODataPath odataPath, HttpControllerContext controllerContext, ILookup<string, HttpActionDescriptor> actionMap)
        {
            // By default no action is chosen, so the base class alone routes nothing to an action.
            return null;
        }

        /// <summary>
        /// True only when the path matches the given template. Subclasses use a false result as
        /// their cue to return null.
        /// </summary>
        protected bool HandleRequest(ODataPath oDataPath, HttpControllerContext controllerContext, string pathTemplate)
        {
            if (!oDataPath.Is(pathTemplate))
            {
                return false;
            }
            return true;
        }
    }
}
