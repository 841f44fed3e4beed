using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Web.Http;
using System.Web.Routing;
using Microsoft.AspNet.OData.Extensions;
using Microsoft.AspNet.OData.Formatter.Serialization;
using Microsoft.AspNet.OData.Routing;
using Microsoft.AspNet.OData.Routing.Conventions;
using Microsoft.OData;
using Microsoft.OData.Edm;
using Microsoft.OData.UriParser;
using SmartObjectService.Web.Extensions;
using SmartObjectService.Web.Handlers;
using SmartObjectService.Web.Models;
using SourceCode.Web.Api.Common.Interfaces;
using SourceCode.Web.Api.Common.Logging;

namespace SmartObjectService.Web.OData
{
    /// <summary>
    /// Manages OData routes and entities for the SmartObjectService application.
    /// </summary>
    public class SmartObjectODataMapper
    {
        private const string RouteName = "OData";

        private readonly EdmModel _model;
        private readonly EdmEntityContainer _container;
        private readonly ODataNavigationMapper _navigationMapper;
        private readonly ISmartObjectSettingsContext _settings;

        public const string DefaultEdmNamespace = "JalteTecObjects";

        /// <summary>
        /// Chains to the full constructor with the settings' own object collection; a null settings
        /// or a null collection reaches it as a null list, which that constructor handles.
        /// </summary>
        internal SmartObjectODataMapper(ISmartObjectSettingsContext settings)
            : this(settings, settings?.SmartObjects?.Values)
        { }

        internal SmartObjectODataMapper(ISmartObjectSettingsContext settings, IEnumerable<ISmartObjectFacade> smartObjects)
        {
            DevLog.WarnIfNull(settings, "Null settings context passed in to SMO OData mapper; expect HTTP 404 for all requests.");

            _settings = settings;
            _model = new EdmModel();
            _container = new EdmEntityContainer(DefaultEdmNamespace, "ODataService");

            if (smartObjects == null)
            {
                DevLog.Warn("Null SMO list passed to mapper; using the collection from settings.");
                smartObjects = settings?.SmartObjects?.Values;
            }
            // The "as" cast turns any facade that is not a SmartObjectFacade into null; those
            // entries stay in the list and are skipped later, so a list with only other facade
            // types still yields an empty model.
            var smos = smartObjects?.Select(s => s as SmartObjectFacade).ToList();
            // Only a null source list lands here; an empty list falls through and still produces
            // the container with no entity sets.
            if (smos == null)
            {
                DevLog.Warn("No SmartObjects for mapper to process; using empty OData model.");
                _navigationMapper = new ODataNavigationMapper();
                return;
            }
            // Collects every object whose plural form collides with another one's, e.g. if "Box"
            // and "Boxes" both pluralize to "Boxes", both names land here and both keep their
            // singular name as the entity set name. Null entries in the list are skipped here, as
            // they are in the loop below.
            var entitiesWithDuplicatePluralNames = new HashSet<string>(smos.Where(a => a != null).Select(a => new { Name = a.Name, PluralName = a.Name.Pluralize() })
                .GroupBy(a => a.PluralName)
                .Where(a => a.Count() > 1)
                .SelectMany(a => a.Select(b => b.Name)));
            // The navigation mapper receives the same collision set so its navigation targets use
            // the same set names that AddEntity assigns.
            _navigationMapper = new ODataNavigationMapper(entitiesWithDuplicatePluralNames);

            foreach (var smartObject in smos)
            {
                if (smartObject != null)
                {
                    AddEntity(smartObject, entitiesWithDuplicatePluralNames.Contains(smartObject.Name));
                }
            }
            // AddEntity never adds the container to the model, so this adds it once after all
            // entity sets are attached.
            if (_model.FindEntityContainer(_container.FullName()) == null)
            {
                // If the container is not part of the model yet, we need to manually add it.
                _model.AddElement(_container);
            }
            // Bindings resolve against entity sets, so they can only run after every object's set
            // exists in the container.
            if (_navigationMapper != null && _navigationMapper.HasAssociations)
            {
                // The model is ready to be used, be we need to add bindings for all of our navigation properties after
                // everything has been added to the model.
                _navigationMapper.BindProperties(_model);
            }
        }

        /// <summary>
        /// Destroys and recreates the Http and OData Routes to reflect any changes in the SmartObject List from the
        /// Service.
        /// </summary>
        public ODataRoute RefreshRoutes(HttpConfiguration config, RouteCollection routeCollection, params Action<HttpConfiguration, List<ISmartObjectFacade>>[] mapRoutes)
        {
            // Checked before the routes are cleared, so a null configuration leaves the existing
            // routes in place.
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }
            var pathHandler = GetPathHandler();
            var routingConventions = GetRoutingConventions(config);
            // The write lock stops requests from reading the route table while it is half cleared.
            using (routeCollection.GetWriteLock())
            {
                // Make sure we're cleared. Both are necessary to ensure URLs still do not resolve.

                // Clears any ASP.NET Routes mapped at the application level.
                routeCollection.Clear();

                // Clears any WebAPI Routes mapped to the supplied HttpConfiguration.
                config.Routes.Clear();
            }

            if (mapRoutes?.Any() == true)
            {
                foreach (var route in mapRoutes)
                {
                    // Each callback receives a fresh copy of the settings' object list, or null
                    // when settings or its collection is null.
                    route(config, _settings?.SmartObjects?.Values?.ToList());
                }
            }

            // The OData route is mapped after the callbacks, so it is added last to the cleared
            // configuration.
            return MapRoutes(config, _model, pathHandler, routingConventions);
        }

        /// <summary>
        /// Maps the OData service route for the current model to the supplied configuration.
        /// </summary>
        /// <returns>The mapped OData route.</returns>
        public ODataRoute MapRoutes(HttpConfiguration config)
        {
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }
            return MapRoutes(config, _model, GetPathHandler(), GetRoutingConventions(config));
        }

        private static ODataRoute MapRoutes(
            HttpConfiguration routes,
            Microsoft.OData.Edm.IEdmModel routeModel,
            IODataPathHandler pathHandler,
            IEnumerable<IODataRoutingConvention> routingConventions)
        {
            // Without these settings the client will exceed the max quota and break
            var maxSizeMb = int.Parse(ConfigurationManager.AppSettings["MaxReceivedMessageSize"] ?? "1");

            // MaxTop(null) removes the upper bound on $top, so the only row cap is the one the
            // client asks for.
            routes.Count().Filter().OrderBy().Expand().Select().MaxTop(null);

            // Requests are served under the "v4" prefix, and the services registered here replace
            // the library defaults for this route only.
            var routeBuilder = routes.MapODataServiceRoute(RouteName, "v4", (builder) => builder
                .AddService<ODataMessageInfo>(ServiceLifetime.Scoped)
                .AddServicePrototype(new ODataMessageReaderSettings()
                {
                    MessageQuotas = new ODataMessageQuotas()
                    {
                        MaxReceivedMessageSize = (long)maxSizeMb * 1024 * 1024
                    }
                })
                .AddService(ServiceLifetime.Singleton, sp => routeModel)
                .AddService<ODataUriParserSettings>(ServiceLifetime.Scoped)
                .AddService<UriPathParser>(ServiceLifetime.Scoped)
                .AddServicePrototype(new ODataSimplifiedOptions(ODataVersion.V401))
                .AddService<ODataSerializerProvider>(ServiceLifetime.Scoped, sp => new NamedStreamPropertiesSerializerProvider(sp))
                .AddService(ServiceLifetime.Singleton, sp => pathHandler)
                .AddService(ServiceLifetime.Scoped, sp => routingConventions));
            return routeBuilder;
        }

        /// <summary>
        /// Currently under no circumstances will Arguments be included in the path handler.
        /// </summary>
        /// <returns></returns>
        private static IODataPathHandler GetPathHandler()
        {
            return new CustomODataPathHandler();
        }

        /// <summary>
        /// Currently used to force inclusion of Associations as Arguments. Otherwise, Associations are left out of OData completely.
        /// </summary>
        /// <param name="configuration"></param>
        /// <returns></returns>
        internal static IEnumerable<IODataRoutingConvention> GetRoutingConventions(HttpConfiguration configuration)
        {
            // The custom conventions are inserted at index 0 and are therefore tried before the
            // defaults. Each insert pushes the previous one down, so the final order is unbound
            // function, entity set, entity, then navigation.
            IList<IODataRoutingConvention> conventions = ODataRoutingConventions.CreateDefault();

            //Insert custom conventions
            conventions.Insert(0, new CustomNavigationRoutingConvention());
            conventions.Insert(0, new CustomEntityRoutingConvention());
            conventions.Insert(0, new CustomEntitySetRoutingConvention());
            conventions.Insert(0, new CustomUnboundFunctionRoutingConvention());

            return conventions;
        }

        /// <summary>
        /// Adds an <see cref="EdmEntityType"/> for the SmartObject to the <see cref="EdmModel"/>, registers its associations
        /// with the navigation mapper and adds an entity set for it to the container.
        /// </summary>
        /// <param name="smartObject"></param>
        /// <param name="disablePluralEntitySetName">Disables the default behavior to pluralize SmartObject names for use as an entity set.
        /// This is necessary in certain situations to correctly enumerate navigation property values.</param>
        private void AddEntity(SmartObjectFacade smartObject, bool disablePluralEntitySetName)
        {
            if (smartObject == null)
            {
                throw new ArgumentNullException(nameof(smartObject));
            }
            EdmEntityType entityType = new EdmEntityType(DefaultEdmNamespace, smartObject.Name);

            // We need to maintain a hard reference to the EntityType for the SMO prior to adding properties because
            // navigation/mapping operations sometimes happen afterwards and some of those *require* the original type.
            if (smartObject.Associations.Count > 0)
            {
                _navigationMapper.Add(entityType, smartObject.Associations);
            }

            if (smartObject.Properties != null && smartObject.Properties.Count > 0)
            {
                // There are occassions when SMOs don't have primary keys (i.e. Views), so we look at this information resiliently.
                // This is basically going to be required to run any queries against our service, because OData data must be identifiable.
                SmartPropertyFacade keySmartProperty = GetKeyProperty(smartObject);
                if (keySmartProperty != null)
                {
                    var edmTypeKind = keySmartProperty.EdmTypeKind();
                    // A key with an unknown type is not added, which leaves the entity type with
                    // no key.
                    if (edmTypeKind != EdmPrimitiveTypeKind.None)
                    {
                        entityType.AddKeys(
                            entityType.AddStructuralProperty(keySmartProperty.Name,
                                edmTypeKind,
                                isNullable: false));
                    }
                }

                // Properties that are already present on the type are skipped, so no duplicates are added.
                var propertiesToEnumerate = smartObject?.Properties?.Where(p => p != keySmartProperty);
                foreach (var property in propertiesToEnumerate)
                {
                    // The first property with a given name wins; later properties with the same
                    // name are dropped.
                    if (entityType.FindProperty(property.Name) == null)
                    {
                        var edmPrimitiveTypeKind = property.EdmTypeKind();

                        // Ignore any unset Properties and/or unknown data types.
                        if (edmPrimitiveTypeKind != EdmPrimitiveTypeKind.None)
                        {
                            entityType.AddStructuralProperty(property.Name, edmPrimitiveTypeKind);
                        }
                    }
                }
            }

            _model.AddElement(entityType);

            // Lastly, we obtain the optionally-pluralized SmartObject name and use it for the EntitySet name.
            string pluralEntitySetName = disablePluralEntitySetName ? smartObject.Name : smartObject.Name.Pluralize();
            _container.AddEntitySet(pluralEntitySetName, entityType);
        }

        [Conditional("DEBUG")]
        private void AssertAllEntitiesHaveAnEntitySet()
        {
            foreach (var item in _model.SchemaElements)
            {
                if (item is IEdmEntityType entityElement)
                {
                    // Reports any entity whose pluralized name has no set. It also stops on the
                    // objects that were deliberately given singular set names, and it only runs in
                    // DEBUG builds.
                    if (_container.EntitySets().All(s => s.Name != ((IEdmNamedElement)entityElement).Name.Pluralize()))
                    {
                        Debugger.Break();
                    }
                }
            }
        }

        private SmartObjectService.Web.Models.SmartPropertyFacade GetKeyProperty(SmartObjectFacade smartObject)
        {
            SmartPropertyFacade keySmartProperty = null;

            // A primary key may be specified in our settings for the SmartObject.
            if (smartObject.Guid != Guid.Empty)
            {
                // A configured key is only looked up for objects with a non-empty Guid.
                if (_settings?.PrimaryKeys != null && _settings.PrimaryKeys.TryGetValue(smartObject.Guid, out string identifier))
                {
                    // The SmartObject is already normalized, so the identifier is normalized the same way before matching.
                    string normalized = identifier.PrefixInvalidODataPropertyName(smartObject.Name);

                    keySmartProperty = smartObject?
                        .Properties?
                        .FirstOrDefault(a => a.Name.Equals(normalized, System.StringComparison.OrdinalIgnoreCase));
                }
            }

            // Otherwise, we simply use the first property as the primary key for the entity.
            return keySmartProperty ?? (keySmartProperty = smartObject?.Properties?.FirstOrDefault()) ?? null;
        }
    }
}
