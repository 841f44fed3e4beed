/*
 * Routes a request that follows a navigation property from a keyed entity to an action that
 * returns either one associated item or a list of them. The path must match the navigation
 * template, with the entity set as the first segment, the key as the second and the navigation
 * property as the third. The key extension fills a builder that is prefixed according to the
 * property's target multiplicity. Null is returned whenever the path shape, the key or the action
 * lookup fails. The class derives from the library's navigation convention, so it carries its own
 * template check instead of the custom base's.
 */
using Microsoft.AspNet.OData.Routing;
using Microsoft.AspNet.OData.Routing.Conventions;
using Microsoft.OData.Edm;
using Microsoft.OData.UriParser;
using ODataPath = Microsoft.AspNet.OData.Routing.ODataPath;
using SmartObjectService.Web.Exceptions;
using SmartObjectService.Web.Extensions;
using SmartObjectService.Web.Properties;
using System;
using System.Linq;
using System.Web.Http;
using System.Web.Http.Controllers;

namespace SmartObjectService.Web.OData
{
    /// <summary>
    /// https://www.odata.org/blog/feeling-lost-create-and-execute-odata-v4-format-urls/
    /// Bug fixed to correctly select for a single(1-to-0..1 or single instance 1-to-many) or collection (1-to-many) associations
    /// </summary>
    public class CustomNavigationRoutingConvention : NavigationRoutingConvention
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

            if (!HandleRequest(odataPath, controllerContext, Constants.NavigationPathTemplate))
            {
                return null;
            }

            // A third segment that is not a navigation property, such as a property access, makes
            // this convention decline the request.
            var navigationSegment = odataPath.Segments[2] as NavigationPropertySegment;
            if (navigationSegment == null)
            {
                return null;
            }

            var entityTypeSegment = odataPath.Segments[0] as EntitySetSegment;
            if (entityTypeSegment == null)
            {
                return null;
            }

            var navigationProperty = navigationSegment.NavigationProperty;
            // The key comes from the entity set's type and not from the navigation target, because
            // the second segment keys the source entity.
            var key = entityTypeSegment.EntitySet.EntityType().DeclaredKey.FirstOrDefault();
            if (!controllerContext.RouteData.TrySetEntityKey(key, odataPath.Segments[1], out var params_))
            {
                return null;
            }

            // Multiplicity Many picks the list prefix, and One or ZeroOrOne picks the item prefix.
            // For example, a collection property with "Id" in the builder yields
            // "GetAssociatedListForEntityById".
            params_.Insert(0, navigationProperty.TargetMultiplicity() == EdmMultiplicity.Many ? "GetAssociatedListForEntityBy" : "GetAssociatedItemForEntityBy");
            var controllerName = params_.ToString();
            if (!actionMap.Contains(controllerName))
            {
                return null;
            }

            return controllerName;
        }
        /// <summary>
        /// Matches on the path template alone. The controller context is accepted but not
        /// consulted.
        /// </summary>
        private bool HandleRequest(ODataPath oDataPath, HttpControllerContext controllerContext, string pathTemplate)
        {
            if (!oDataPath.Is(pathTemplate))
            {
                return false;
            }
            return true;
        }
    }
}
