using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Web.Http;
using System.Web.Http.OData.Extensions;
using System.Web.Http.OData.Routing;
using System.Web.Http.OData.Routing.Conventions;
using System.Web.Routing;
using Microsoft.Data.Edm;
using Microsoft.Data.Edm.Library;
using Microsoft.Data.OData;
using SmartObjectService.Web.Extensions;
using SmartObjectService.Web.Handlers;
using SourceCode.Web.Api.Common.Extensions;
using SourceCode.Web.Api.Common.Interfaces;
using SourceCode.Web.Api.Common.Logging;

namespace SmartObjectService.Web.OData
{
    /// <summary>
    /// Handles the OData mapping logic that creates the EDM to use for OData output.
    /// </summary>
    public class SmartObjectODataMapper
    {
        private const string RouteName = "OData";

        private readonly EdmModel _model;
        private readonly EdmEntityContainer _container;
        private readonly ODataNavigationMapper _navigationMapper;
        private readonly ISmartObjectSettingsContext _settings;

        /// <summary>
        /// Gets the default namespace to use when declaring an EDM.
        /// </summary>
        public const string DefaultEdmNamespace = "JalteTecObjects";

        /// <summary>
        /// Initializes a new instance of the <see cref="SmartObjectODataMapper"/> class.
        /// </summary>
        /// <param name="settings">The current settings context.</param>
        /// <remarks>
        /// Used by DI container for the default route setup for startup, done this way so the
        /// route rebuild method can use the same code needed to create a new model/mapper.
        /// </remarks>
        internal SmartObjectODataMapper(ISmartObjectSettingsContext settings)
            : this(settings, settings?.SmartObjects?.Values)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SmartObjectODataMapper"/> class.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <param name="smartObjects">The smart objects.</param>
        internal SmartObjectODataMapper(ISmartObjectSettingsContext settings, IEnumerable<ISmartObjectFacade> smartObjects)
        {
            // A null settings context is logged but not rejected, so construction still succeeds
            // and yields an empty model.
            DevLog.WarnIfNull(settings, $"Null {nameof(settings)} context passed in to SMO OData mapper; expect HTTP 404 for all requests.");

            _settings = settings;
            _model = new EdmModel();
            _container = new EdmEntityContainer(DefaultEdmNamespace, "ODataService");

            // A null list falls back to the settings collection; an empty list does not, and
            // produces a container with no entity sets.
            if (smartObjects == null)
            {
                DevLog.Warn($"Null SMO list passed to mapper; using the collection from {nameof(settings)}.");
                smartObjects = settings?.SmartObjects?.Values;
            }

            // Facades that are not Models.SmartObjectFacade become null entries here and are
            // skipped in the loop below, so they never reach the model.
            var so = smartObjects?.Select(s => s as Models.SmartObjectFacade).ToList();
            if (so == null)
            {
                DevLog.Warn($"No SmartObjects for mapper to process; using empty OData model.");
                _navigationMapper = new ODataNavigationMapper();
                return;
            }

            // now find any name duplications and disable the collection suffix
            var smoDisablePluralSuffix = new HashSet<string>(so.Where(a => a != null).Select(a => new { Name = a.Name, PluralName = a.Name.Pluralize() }).GroupBy(a => a.PluralName).Where(a => a.Count() > 1).SelectMany(a => a.Select(b => b.Name)));
            // The navigation mapper gets the same set of names as the entity sets, so links
            // resolve to the singular set names used for colliding objects.
            _navigationMapper = new ODataNavigationMapper(smoDisablePluralSuffix);

            // setup the entities
            foreach (var smartObject in so)
            {
                if (smartObject != null)
                {
                    // An object whose plural collides with another's keeps its own name as the set
                    // name; for two objects whose names pluralize to the same string, each set
                    // uses its plain name.
                    this.AddEntity(smartObject, smoDisablePluralSuffix.Contains(smartObject.Name));
                }
            }

            // Only add the container in if there is something there
            // cannot use next of schema elements to find out about whether anything was setup as the DependencyResolver uses the SchemaElements collection to setup some internal caches
            if (_model.FindEntityContainer(_container.FullName()) == null)
            {
                // The container is added at most once, even when AddEntity already placed nothing
                // and the model is otherwise empty.
                _model.AddElement(_container);
            }

            // default container should always get set
            ODataUtils.SetIsDefaultEntityContainer(_model, _container, true);

            // setup associations
            if (_navigationMapper != null && _navigationMapper.HasAssociations)
            {
                // Associations are bound only after every entity type exists in the model, since
                // binding needs both ends of each relationship.
                _navigationMapper.BindProperties(_model);
            }
        }

        /// <summary>
        /// Clears the current routes, runs the given route mappings again and maps the OData route.
        /// </summary>
        /// <returns>The mapped OData route.</returns>
        public ODataRoute RefreshRoutes(HttpConfiguration config, RouteCollection routeCollection, params Action<HttpConfiguration, List<ISmartObjectFacade>>[] mapRoutes)
        {
            // resolve handler and conventions
            if (config == null)
            {
                // Checked before the routes are cleared so a bad call leaves the existing routes
                // untouched.
                throw new ArgumentNullException(nameof(config));
            }

            // Handler and conventions are built before the clear so nothing between the clear and
            // the new mapping can fail on their creation.
            var pathHandler = GetPathHandler();
            var routingConventions = GetRoutingConventions();

            // delete the current set of routes one by one to try to avoid exceptions due to other traffic
            using (routeCollection.GetWriteLock())
            {
                // Both the MVC route table and the Web API route table are emptied under the write
                // lock; a request arriving meanwhile sees neither old nor partial routes.
                routeCollection.Clear();
                config.Routes.Clear();
            }

            // remapping if any - as these calling action can perform their own logic and the previous map settings no longer exist after the clear above
            if (mapRoutes != null && mapRoutes.Any())
            {
                foreach (var routeMap in mapRoutes)
                {
                    // Each mapping action receives the current settings list, not the list this
                    // mapper was built from, and may get null when settings has no objects.
                    routeMap(config, _settings?.SmartObjects?.Values?.ToList());
                }
            }

            // The OData route is mapped last, after any callers' routes, and always uses the model
            // built at construction.
            return MapRoutes(config.Routes, _model, pathHandler, routingConventions);
        }

        /// <summary>
        /// Maps the EDM created by this object to a route usable by the API controllers to expose OData output.
        /// </summary>
        /// <param name="config">The API configuration where routes are stored.</param>
        public ODataRoute MapRoutes(HttpConfiguration config)
        {
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }

            return MapRoutes(config.Routes, _model, GetPathHandler(), GetRoutingConventions());
        }

        /// <summary>
        /// Maps the specified OData model to a route usable by the API controllers to expose OData output.
        /// </summary>
        /// <param name="routes">The routes.</param>
        /// <param name="routeModel">The route model.</param>
        /// <param name="pathHandler">The path handler.</param>
        /// <param name="routingConventions">The routing conventions.</param>
        private static ODataRoute MapRoutes(HttpRouteCollection routes, IEdmModel routeModel, IODataPathHandler pathHandler, IEnumerable<IODataRoutingConvention> routingConventions)
        {
            // The route prefix is fixed to "v3" and the route name to "OData"; mapping twice into
            // the same collection without clearing reuses that name.
            return routes.MapODataServiceRoute(RouteName, "v3", routeModel, pathHandler, routingConventions);
        }

        /// <summary>
        /// Gets an OData path handler to use when defining a route.
        /// </summary>
        /// <returns>A path handler to use when defining a route.</returns>
        private static IODataPathHandler GetPathHandler()
        {
            return new CustomODataPathHandler();
        }

        /// <summary>
        /// Gets routing conventions to use when defining a route.
        /// </summary>
        /// <returns>A set of routing conventions to use when defining a route.</returns>
        internal static IEnumerable<IODataRoutingConvention> GetRoutingConventions()
        {
            var conventions = ODataRoutingConventions.CreateDefault();

            // Insert the custom convention(s), e.g. to add the custom controller for the root routing entry
            conventions.Insert(0, new CustomNavigationRoutingConvention());
            // Inserting at index 0 twice leaves the entity convention first and the navigation
            // convention second, ahead of every default convention.
            conventions.Insert(0, new CustomEntityRoutingConvention());

            return conventions;
        }

        /// <summary>
        /// Adds the entity.
        /// </summary>
        /// <param name="smartObject">The smart object.</param>
        /// <param name="disablePluralEntitySetName">if set to <c>true</c> the entity set name will be singular.</param>
        /// <exception cref="System.ArgumentNullException">smartObject</exception>
        private void AddEntity(Models.SmartObjectFacade smartObject, bool disablePluralEntitySetName)
        {
            if (smartObject == null)
            {
                throw new ArgumentNullException(nameof(smartObject));
            }

            // Add entity
            var entity = new EdmEntityType(DefaultEdmNamespace, smartObject.Name);
            // Associations are registered with the entity type before its properties are added;
            // binding happens later in the constructor.
            if (smartObject.Associations.Count > 0)
            {
                _navigationMapper.Add(entity, smartObject.Associations);
            }

            // Add properties to type using PK override if can be found
            if (smartObject.Properties != null && smartObject.Properties.Count > 0)
            {
                var keyProperty = GetKeyProperty(smartObject);

                // set up the primary key first
                if (keyProperty != null)
                {
                    // A key whose type has no EDM primitive kind is dropped, leaving the entity
                    // without a key.
                    var primitiveKind = keyProperty.EdmTypeKind();
                    if (primitiveKind != EdmPrimitiveTypeKind.None)
                    {
                        // The key is added non-nullable and first, so it is the first structural
                        // property of the type.
                        var primaryKey = entity.AddStructuralProperty(keyProperty.Name, primitiveKind, false);
                        entity.AddKeys(primaryKey);
                    }
                }

                // Add the remaining properties not picked as the key
                foreach (var property in smartObject.Properties.Where(p => p != keyProperty))
                {
                    var propertyName = property.Name;
                    // Skips names already on the type, so a duplicate property name keeps only its
                    // first occurrence.
                    if (entity.FindProperty(propertyName) == null)
                    {
                        var primitiveKind = property.EdmTypeKind();
                        if (primitiveKind != EdmPrimitiveTypeKind.None)
                        {
                            entity.AddStructuralProperty(propertyName, primitiveKind);
                        }
                    }
                }
            }

            // The type is added to the model even when it has no properties or no key.
            _model.AddElement(entity);

            // entity collection name can (optionally) be the singular name (ex: a 1-to-1 navigation property with a single collection for the related SO)
            // (by default) it will be the plural name
            var entityCollectionName = disablePluralEntitySetName ? smartObject.Name : smartObject.Name.Pluralize();

            // Create an entity set and relate the rest up.
            _container.AddEntitySet(entityCollectionName, entity);
        }

        // normally we don't want debugging assertions like this in production code
        // but this is rather useful when testing out mapping logic because the DependencyResolver internally will not throw an exception
        // for missing set names and trying to do things like query for collections or navigation properties can break things unless the set name is there
        [Conditional("DEBUG")]
        private void AssertAllEntitiesHaveAnEntitySet()
        {
            // EntitySet names are used in linking OData navigation collections (as they're open ended and can be used for any entity, not just associations
            // ie: you don't need associations to get links to related data, you need an entity collection; associations just make defining relationships easier
            foreach (var entity in _model.SchemaElements)
            {
                // This check assumes plural set names, so objects given singular set names by the
                // constructor also trigger the break.
                if (entity is IEdmEntityType entityElement && _container.EntitySets().All(s => s.Name != entityElement.Name.Pluralize()))
                {
                    Debugger.Break();
                }
            }
        }

        /// <summary>
        /// Tries to use the PK override if one was supplied in <see cref="ISmartObjectSettingsContext.PrimaryKeys"/>. If not, uses the first property in the list.
        /// </summary>
        /// <param name="smartObject">The SMO to pick a key on.</param>
        /// <returns>The property that should be used as the primary key for <paramref name="smartObject"/>.</returns>
        private Models.SmartPropertyFacade GetKeyProperty(Models.SmartObjectFacade smartObject)
        {
            Models.SmartPropertyFacade primaryKey = null;

            // An override is looked up only for objects with a non-empty Guid; otherwise the first
            // property becomes the key.
            if (smartObject.Guid != Guid.Empty && _settings?.PrimaryKeys != null && _settings.PrimaryKeys.TryGetValue(smartObject.Guid, out var selectedPrimaryKey))
            {
                // Handle the case where the metadata is using reserved keywords by recognizing the alias created by this filter
                selectedPrimaryKey = selectedPrimaryKey.PrefixInvalidODataPropertyName(smartObject.Name);

                // The match ignores case, and an override naming no existing property falls back
                // to the first property below.
                primaryKey = smartObject?.Properties?.FirstOrDefault(a => a.Name.Equals(selectedPrimaryKey, StringComparison.OrdinalIgnoreCase));
            }

            // Returns null when the object has no properties.
            return primaryKey ?? smartObject?.Properties?.FirstOrDefault();
        }
    }
}
