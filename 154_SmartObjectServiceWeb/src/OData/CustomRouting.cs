using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.OData;
using System.Web.Http.OData.Extensions;
using System.Web.Http.OData.Formatter.Serialization;
using System.Web.Http.OData.Routing;
using System.Web.Http.OData.Routing.Conventions;
using SourceCode.Web.Api.Common.Interfaces;
using Microsoft.Data.Edm;
using Microsoft.Data.Edm.Library;
using Microsoft.Data.OData;
using SmartObjectService.Web.Exceptions;
using SmartObjectService.Web.Extensions;
using SmartObjectService.Web.Models;
using System.Web.Security.AntiXss;

namespace SmartObjectService.Web.OData
{
    /// <summary>
    /// Customization of the entity routing convention
    /// </summary>
    internal class CustomEntityRoutingConvention : CustomRoutingConventionBase
    {
        /// <summary>
        /// Select the action to use.
        /// </summary>
        /// <param name="odataPath">The odata path.</param>
        /// <param name="controllerContext">The controller context.</param>
        /// <param name="actionMap">The action map.</param>
        /// <returns>The selected action.</returns>
        public override string SelectAction(ODataPath odataPath, HttpControllerContext controllerContext, ILookup<string, HttpActionDescriptor> actionMap)
        {
            if (odataPath == null)
            {
                throw new ArgumentNullException("odataPath");
            }

            if (controllerContext == null)
            {
                throw new ArgumentNullException("controllerContext");
            }

            if (actionMap == null)
            {
                throw new ArgumentNullException("actionMap");
            }

            if (!HandleRequest(odataPath, controllerContext, Constants.EntityPathTemplate))
            {
                return null;
            }

            // Only the first declared key property is used, so entities with composite keys are
            // routed by their first key alone.
            IEdmStructuralProperty keyProperty = odataPath.EntitySet.ElementType.DeclaredKey.FirstOrDefault<IEdmStructuralProperty>();
            StringBuilder newSelection;
            // TrySetEntityKey fills newSelection with the action-name suffix for the key. The
            // prefix is inserted in front of it, so the result reads as "GetEntityBy" followed by
            // that suffix.
            bool isKeySet = controllerContext.RouteData.TrySetEntityKey(keyProperty, odataPath.Segments[1], out newSelection);
            if (!isKeySet)
            {
                return null;
            }

            newSelection.Insert(0, "GetEntityBy");
            string newActionName = newSelection.ToString();

            // Returning null when the controller has no action by that name lets the next routing
            // convention try the request instead of failing here.
            if (!actionMap.Contains(newActionName))
            {
                return null;
            }

            return newActionName;
        }
    }
    #region CustomNavigationPathSegment

    /// <summary>
    /// Customize a path navigation segment
    /// </summary>
    internal class CustomNavigationPathSegment : NavigationPathSegment
    {
        #region Members

        private readonly IEdmModel _model;
        #endregion Members

        #region Constructors

        public CustomNavigationPathSegment(IEdmNavigationProperty navigationProperty, IEdmModel model)
            : base(navigationProperty)
        {
            _model = model;
        }
        #endregion Constructors

        #region NavigationPathSegment Overrides

        /// <summary>
        /// Falls back to the partner's declaring type when the model has no navigation target
        /// binding for this property. That type is then looked up in the "ODataService" container.
        /// </summary>
        public override IEdmEntitySet GetEntitySet(IEdmEntitySet previousEntitySet)
        {
            if (NavigationProperty == null || previousEntitySet == null)
            {
                return null;
            }

            // Attempt to find a navigation target based on the navigationproperty
            IEdmEntitySet target = previousEntitySet.FindNavigationTarget(NavigationProperty);
            if (target != null)
            {
                return target;
            }
            // Attempt to get a partner target
            IEdmEntityType type = this.NavigationProperty?.Partner?.DeclaringEntityType();
            if (type == null)
            {
                return null;
            }

            target = _model?.FindEntitySet("ODataService", type);
            return target;
        }
        #endregion NavigationPathSegment Overrides
    }
    #endregion CustomNavigationPathSegment

    /// <summary>
    /// Customization of the navigation routing convention
    /// </summary>
    public class CustomNavigationRoutingConvention : CustomRoutingConventionBase
    {
        #region IODataRoutingConvention

        public override string SelectAction(ODataPath odataPath, HttpControllerContext controllerContext, ILookup<string, HttpActionDescriptor> actionMap)
        {
            if (odataPath == null)
            {
                throw new ArgumentNullException("odataPath");
            }

            if (controllerContext == null)
            {
                throw new ArgumentNullException("controllerContext");
            }

            if (actionMap == null)
            {
                throw new ArgumentNullException("actionMap");
            }

            // Ensure the navigation path is of type Entity
            if (!HandleRequest(odataPath, controllerContext, Constants.NavigationPathTemplate))
            {
                return null;
            }

            // Get the naviagtion segment
            NavigationPathSegment navigationSegment = odataPath.Segments[2] as NavigationPathSegment;
            if (navigationSegment == null)
            {
                return null;
            }

            EntitySetPathSegment initialPathSegment = odataPath.Segments[0] as EntitySetPathSegment;
            if (initialPathSegment == null)
            {
                return null;
            }

            IEdmStructuralProperty keyProperty = initialPathSegment.EntitySet.ElementType.DeclaredKey.FirstOrDefault<IEdmStructuralProperty>();
            StringBuilder newSelection;
            bool isKeySet = controllerContext.RouteData.TrySetEntityKey(keyProperty, odataPath.Segments[1], out newSelection);
            if (!isKeySet)
            {
                return null;
            }

            // The action is chosen by the partner's multiplicity. When the partner end is Many,
            // the list action is selected, otherwise the single-item action. Partner must be
            // non-null here, or this line throws.
            newSelection.Insert(0, navigationSegment.NavigationProperty.Partner.Multiplicity() == EdmMultiplicity.Many ? "GetAssociatedListForEntityBy" : "GetAssociatedItemForEntityBy");
            string newActionName = newSelection.ToString();
            if (!actionMap.Contains(newActionName))
            {
                return null;
            }

            return newActionName;
        }
        #endregion IODataRoutingConvention
    }

    /// <summary>
    /// Represents a routing convention base.
    /// </summary>
    public class CustomRoutingConventionBase : IODataRoutingConvention
    {
        /// <summary>
        /// Selects a controller for OData Paths.
        /// </summary>
        /// <param name="oDataPath"> The OData path.</param>
        /// <param name="request"> The request.</param>
        /// <returns> The controller name for oData.</returns>
        public string SelectController(ODataPath oDataPath, HttpRequestMessage request)
        {
            if (oDataPath == null)
            {
                throw new ArgumentNullException("oDataPath");
            }

            // We don't handle metadata requests so just return null per the routing convention
            if (oDataPath.Is(Constants.MetadataPath) || oDataPath.Is(ODataSegmentKinds.ServiceBase))
            {
                return null;
            }

            return Constants.DefaultController;
        }

        /// <summary>
        /// Selects the action.
        /// </summary>
        /// <param name="odataPath">The odata path.</param>
        /// <param name="controllerContext">The controller context.</param>
        /// <param name="actionMap">The action map.</param>
        /// <returns></returns>
        public virtual string SelectAction(ODataPath odataPath, HttpControllerContext controllerContext, ILookup<string, HttpActionDescriptor> actionMap)
        {
            return null;
        }

        /// <summary>
        /// Determines if the conventions should handle the request based on the path and controller.
        /// </summary>
        /// <param name="oDataPath">The OData path.</param>
        /// <param name="controllerContext">The controller context.</param>
        /// <param name="pathTemplate">The path template.</param>
        /// <returns>True if the convention should handle the request or false if CustomerRoutingConvention will handle it.</returns>
        protected bool HandleRequest(ODataPath oDataPath, HttpControllerContext controllerContext, string pathTemplate)
        {
            // Only GET requests are customised. Any other method returns false, so the default
            // conventions route writes.
            if (controllerContext.Request.Method != HttpMethod.Get)
            {
                return false;
            }

            if (!oDataPath.Is(pathTemplate))
            {
                return false;
            }

            return true;
        }
    }
    /// <summary>
    /// Custom entity serializer to handle Media properties as Named properties.
    /// </summary>
    public class NamedStreamEntityTypeSerializer : ODataEntityTypeSerializer
    {
        public NamedStreamEntityTypeSerializer(ODataSerializerProvider serializerProvider) : base(serializerProvider)
        {
        }

        public override ODataProperty CreateStructuralProperty(IEdmStructuralProperty structuralProperty, EntityInstanceContext entityInstanceContext)
        {
            ODataProperty property = null;
            // Stream properties are written as named stream links instead of inline values. This
            // keeps media and images as separate resources.
            if (structuralProperty.Type.IsStream())
            {
                property = ToNamedStreamProperty(entityInstanceContext, structuralProperty);
            }
            else
            {
                // A MissingMethodException from the base serializer is swallowed. The property
                // then comes back null and is left out of the entity.
                try
                {
                    property = base.CreateStructuralProperty(structuralProperty, entityInstanceContext);
                }
                catch (MissingMethodException)
                {
                }
            }
            return property;
        }

        private static ODataProperty ToNamedStreamProperty(EntityInstanceContext entityContext, IEdmStructuralProperty streamProperty)
        {
            var link = GenerateLink(entityContext, streamProperty.Name);
            return new ODataProperty
            {
                Name = streamProperty.Name,
                Value = new ODataStreamReferenceValue { ReadLink = link == null ? null : new Uri(link) }
            };
        }

        private static string GenerateLink(EntityInstanceContext entityContext, string propertyName)
        {
            // The link uses the first key property only. When its value cannot be read, the method
            // returns null, and ToNamedStreamProperty then writes no read link.
            IEdmStructuralProperty keyProperty = entityContext.EntityType.Key().FirstOrDefault<IEdmStructuralProperty>();

            object keyValue;
            if (((System.Web.Http.OData.IEdmStructuredObject)entityContext.EdmObject).TryGetPropertyValue(keyProperty.Name, out keyValue))
            {
                var requestUri = entityContext.Url.Request.RequestUri;

                var uriBuilder = new UriBuilder(requestUri.Scheme, requestUri.Host);
                uriBuilder.Port = requestUri.Port;
                // The path keeps the first two request path segments as the service root. For
                // example, with "/a/b/Entities(1)" the path becomes "a/b/". This assumes the
                // request path has at least three segments.
                uriBuilder.Path = requestUri.Segments[1] + requestUri.Segments[2];
                // Each part of the link is URL-encoded, giving a link of the form
                // "resources/Type(key)/Property". This form matches the smartobjectName and
                // mediaPropertyName route constraint.
                return uriBuilder.ToString() + $"resources/{AntiXssEncoder.UrlEncode(entityContext.EntityType.Name)}({AntiXssEncoder.UrlEncode(keyValue.ToString())})/{AntiXssEncoder.UrlEncode(propertyName)}";
            }
            return null;
        }
    }

    /// <summary>
    /// Customized serializer provider
    /// </summary>
    public class NamedStreamPropertiesSerializerProvider : DefaultODataSerializerProvider
    {
        private readonly NamedStreamEntityTypeSerializer _customEntityTypeSerializer;

        public NamedStreamPropertiesSerializerProvider()
        {
            // One entity serializer instance is shared by all entity types. All other EDM types
            // fall through to the default provider.
            _customEntityTypeSerializer = new NamedStreamEntityTypeSerializer(this);
        }

        public override ODataEdmTypeSerializer GetEdmTypeSerializer(IEdmTypeReference edmType)
        {
            if (edmType.IsEntity())
            {
                return _customEntityTypeSerializer;
            }
            return base.GetEdmTypeSerializer(edmType);
        }
    }
}
