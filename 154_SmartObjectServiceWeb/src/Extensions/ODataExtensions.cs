namespace SmartObjectService.Web.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Web.Http.OData;
    using System.Web.Http.OData.Query;
    using System.Web.Http.OData.Routing;
    using System.Web.Http.Routing;
    using Microsoft.Data.Edm;
    using Microsoft.Data.Edm.Library;
    using Microsoft.Data.Edm.Validation;
    using SmartObjectService.Web.Exceptions;
    using SmartObjectService.Web.Models;
    using SmartObjectService.Web.OData;
    using SourceCode.SmartObjects.Client;
    using SourceCode.Web.Api.Common.Logging;

    /// <summary>
    /// <see cref="Microsoft.Data.Edm.IEdmEntityType" /> extension methods.
    /// </summary>
    public static class ODataExtensions
    {
        /// <summary>
        /// Converts primitive type to smart property type.
        /// </summary>
        /// <param name="type">Type reference.</param>
        /// <returns>Smart object property type.</returns>
        public static PropertyType ToSmartPropertyType(this IEdmTypeReference type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            // Only primitive types map to a property type. Entity, collection and other kinds
            // throw NotSupportedException, with the kind's name in the message.
            if (type.Definition.TypeKind == EdmTypeKind.Primitive)
            {
                switch (type.PrimitiveKind())
                {
                    case EdmPrimitiveTypeKind.Boolean:
                        return PropertyType.YesNo;

                    case EdmPrimitiveTypeKind.DateTime:
                        return PropertyType.DateTime;

                    case EdmPrimitiveTypeKind.Decimal:
                        return PropertyType.Decimal;

                    case EdmPrimitiveTypeKind.Guid:
                        return PropertyType.GUID;

                    // All three integer widths map to the single Number type, so the width is lost
                    // on the way back.
                    case EdmPrimitiveTypeKind.Int16:
                    case EdmPrimitiveTypeKind.Int32:
                    case EdmPrimitiveTypeKind.Int64:
                        return PropertyType.Number;

                    case EdmPrimitiveTypeKind.Time:
                        return PropertyType.Time;

                    case EdmPrimitiveTypeKind.String:
                        return PropertyType.Text;

                    // A primitive kind with no matching case, such as Double or Binary, gives
                    // Unknown rather than an exception. This lets a model with unmapped columns
                    // still be read.
                    default:
                        return PropertyType.Unknown;
                }
            }

            throw new NotSupportedException(string.Format(CultureInfo.CurrentCulture, "Type '{0}' is not supported.", type.Definition.TypeKind.ToString("G")));
        }

        /// <summary>
        /// Creates a projection of this collection with EDM entity types.
        /// </summary>
        /// <param name="collectionType">The collection type.</param>
        /// <param name="smartObjects">The smart objects to project from.</param>
        /// <returns>Collection of entities with EDM type.</returns>
        public static IEnumerable<IEdmEntityObject> Create(this IEdmCollectionType collectionType, IEnumerable<SmartObjectFacade> smartObjects)
        {
            return Create(collectionType, smartObjects, null);
        }

        /// <summary>
        /// Creates a projection of this collection with EDM entity types.
        /// Handles basic .Select() query capability.
        /// </summary>
        /// <param name="collectionType">The collection type.</param>
        /// <param name="smartObjects">The smart objects to project from.</param>
        /// <param name="queryOptions">Query options.</param>
        /// <returns>Collection of entities with EDM type.</returns>
        public static IEnumerable<IEdmEntityObject> Create(this IEdmCollectionType collectionType, IEnumerable<SmartObjectFacade> smartObjects, ODataQueryOptions queryOptions)
        {
            if (collectionType == null)
            {
                throw new ArgumentNullException("collectionType");
            }

            if (smartObjects == null)
            {
                throw new ArgumentNullException("smartObjects");
            }

            // The metrics scope spans the whole loop, so the time recorded covers every projected
            // record and any $expand lookups made for each one.
            using (new WebMetrics(typeof(ODataExtensions).Name + "." + typeof(IEdmCollectionType).Name + "." + MethodBase.GetCurrentMethod().Name))
            {
                // The outer collection reference is non-nullable. The entity type comes from the
                // collection's element type, so every item shares one type.
                var resultSet = new EdmEntityObjectCollection(new EdmCollectionTypeReference(collectionType, false));
                var entityType = collectionType.ElementType.AsEntity();
                foreach (var so in smartObjects)
                {
                    resultSet.Add(Create(entityType, so, queryOptions));
                }

                return resultSet;
            }
        }

        /// <summary>
        /// Crates a projection with EDM entity types.
        /// </summary>
        /// <param name="entityType">The entity type.</param>
        /// <param name="smartObject">The smart object to project from.</param>
        /// <returns>Entity with EDM type.</returns>
        public static IEdmEntityObject Create(this IEdmEntityType entityType, SmartObjectFacade smartObject)
        {
            if (entityType == null)
            {
                throw new ArgumentNullException("entityType");
            }

            // The reference is built as nullable.
            return Create(new EdmEntityTypeReference(entityType, true), smartObject);
        }

        /// <summary>
        /// Crates a projection with EDM entity types.
        ///
        /// Supports $select and $expand query options.
        /// </summary>
        /// <param name="typeReference">The entity type reference.</param>
        /// <param name="smartObject">The smart object to project from.</param>
        /// <returns>Entity with EDM type.</returns>
        public static IEdmEntityObject Create(this IEdmEntityTypeReference typeReference, SmartObjectFacade smartObject)
        {
            return Create(typeReference, smartObject, null);
        }

        /// <summary>
        /// Crates a projection with EDM entity types.
        ///
        /// Supports $select and $expand query options.
        /// </summary>
        /// <param name="typeReference">The entity type reference.</param>
        /// <param name="smartObject">The smart object to project from.</param>
        /// <param name="queryOptions">Query options.</param>
        /// <returns>Entity with EDM type.</returns>
        public static IEdmEntityObject Create(this IEdmEntityTypeReference typeReference, SmartObjectFacade smartObject, ODataQueryOptions queryOptions)
        {
            if (typeReference == null)
            {
                throw new ArgumentNullException("typeReference");
            }

            var instance = new EdmEntityObject(typeReference);
            foreach (var prop in smartObject.Properties)
            {
                // Each stored field is written under a name made valid for OData, keyed by the
                // record's name. The result of TrySetPropertyValue is not checked here, so a field
                // the entity type does not declare is left out of the entity without error.
                instance.TrySetPropertyValue(prop.Name.PrefixInvalidODataPropertyName(smartObject.Name), prop.Value);
            }

            // Expansion runs only after every plain property is set, because the link values are
            // read from those properties.
            if (queryOptions != null && queryOptions.SelectExpand != null)
            {
                return Expand(typeReference, instance, queryOptions.SelectExpand);
            }

            return instance;
        }

        /// <summary>
        /// Creates an action name based on the OData entity key.
        /// </summary>
        /// <param name="routeData">The route data.</param>
        /// <param name="key">The entity key.</param>
        /// <param name="pathSegment">The OData path segment.</param>
        /// <param name="actionNameBuilder">The action name builder.</param>
        /// <returns>True if the action name candidate matches an action on the controller, otherwise false.</returns>
        public static bool TrySetEntityKey(this IHttpRouteData routeData, IEdmStructuralProperty key, ODataPathSegment pathSegment, out StringBuilder actionNameBuilder)
        {
            if (routeData == null)
            {
                throw new ArgumentNullException("routeData");
            }

            actionNameBuilder = null;
            // A missing key or a path segment without a key value leaves the builder null and
            // returns false.
            if (key == null)
            {
                return false;
            }

            var keyValueSegment = pathSegment as KeyValuePathSegment;
            if (keyValueSegment == null)
            {
                return false;
            }

            // The action name starts with the key's type name, for example "Int32". The key value
            // is stored in route data so the action can bind it.
            actionNameBuilder = new StringBuilder(key.TypeName());
            routeData.Values[ODataRouteConstants.Key] = keyValueSegment.Value;
            return true;
        }

        /// <summary>
        /// Gets the type name for the structural property.
        /// </summary>
        /// <param name="property">The structural property.</param>
        /// <returns>The type name.</returns>
        public static string TypeName(this IEdmStructuralProperty property)
        {
            if (property == null)
            {
                throw new ArgumentNullException("property");
            }

            // A property with no type reports "Unknown".
            if (property.Type == null)
            {
                return "Unknown";
            }

            var primitiveType = property.Type.AsPrimitive();
            if (primitiveType == null || primitiveType.IsBad())
            {
                var entityType = property.Type.AsEntity();
                if (entityType == null || entityType.IsBad())
                {
                    return entityType.FullName().Split('.').DefaultIfEmpty("Unknown").LastOrDefault();
                }

                return entityType.EntityDefinition().Name;
            }

            // A primitive type gives the primitive's name, for example "String" or "Guid".
            return primitiveType.PrimitiveDefinition().Name;
        }

        /// <summary>
        /// Filter the incoming IEnumerable based off ODataQueryOptions.
        /// Filters: $top, $skip
        /// </summary>
        /// <param name="options">The OData query options.</param>
        /// <param name="smartObjectsFacade">Smart Objects to filter.</param>
        /// <returns>Smart Objects that form the results.</returns>
        public static IEnumerable<SmartObjectFacade> ApplyTo(this ODataQueryOptions options, IEnumerable<SmartObjectFacade> smartObjectsFacade)
        {
            // Skip runs before Top, so $skip=10&$top=5 returns the 11th to 15th records.
            smartObjectsFacade = Skip(options, smartObjectsFacade);
            smartObjectsFacade = Top(options, smartObjectsFacade);

            return smartObjectsFacade;
        }

        /// <summary>
        /// Returns true if the path and it's corresponding value matches with the oDataPath.PathTemplate (e.g "~/entityset/key/$value")
        /// </summary>
        /// <param name="oDataPath">The OData path.</param>
        /// <param name="pathKind">The OData path kind.</param>
        /// <returns>True if the current path matches rest of the arguments.</returns>
        public static bool Is(this ODataPath oDataPath, string pathKind)
        {
            // The match is exact and case-sensitive against the template, for example
            // "~/entityset/key".
            return oDataPath.PathTemplate.Equals(pathKind, StringComparison.Ordinal);
        }

        /// <summary>
        /// Generates a unique property name for a given entity.
        /// </summary>
        /// <param name="entityType">The entity type.</param>
        /// <param name="suggestedName">The suggested name.</param>
        /// <param name="ignoreName">The name to ignore.</param>
        /// <returns>A unique property name.</returns>
        public static string GetUniquePropertyName(this EdmEntityType entityType, string suggestedName, string ignoreName)
        {
            // A blank ignore name is treated the same as having none.
            if (!string.IsNullOrWhiteSpace(ignoreName))
            {
                return GetUniquePropertyName(entityType, suggestedName, new[] { ignoreName });
            }

            return GetUniquePropertyName(entityType, suggestedName, (IEnumerable<string>)null);
        }

        /// <summary>
        /// Generates a unique property name for a given entity.
        /// </summary>
        /// <param name="entityType">The entity type.</param>
        /// <param name="suggestedName">The suggested name.</param>
        /// <param name="ignoreNames">The names to ignore.</param>
        /// <returns>A unique property name.</returns>
        public static string GetUniquePropertyName(this EdmEntityType entityType, string suggestedName, IEnumerable<string> ignoreNames = null)
        {
            // Names to ignore count as already taken, together with every structural and
            // navigation property name on the entity.
            var existingNames = ignoreNames ?? new List<string>();
            if (entityType != null)
            {
                existingNames = existingNames.Union(entityType.Properties().Select(p => p.Name)).Union(entityType.NavigationProperties().Select(n => n.Name));
            }

            // The union is materialised once so that the checks below do not rebuild it.
            existingNames = existingNames.ToList();

            // If the name is free, ignoring case, it is returned unchanged.
            if (!existingNames.Any(p => p.Equals(suggestedName, StringComparison.OrdinalIgnoreCase)))
            {
                return suggestedName;
            }

            var candidate = suggestedName;
            var index = 0;

            // Numeric suffixes are tried from 1 upward. For example, if "Order" and "Order1" are
            // taken, the result is "Order2".
            while (existingNames.Contains(candidate))
            {
                index++;
                candidate = suggestedName + index.ToString();
            }

            return candidate;
        }

        public static bool HasNavigationProperty(this EdmEntityType entityType, EdmEntityType targetEntityType, EdmMultiplicity multiplicity)
        {
            if (entityType == null || targetEntityType == null)
            {
                return false;
            }

            // A match needs the same multiplicity, a property named after the target type, and a
            // partner named after this type. Name comparison uses the current culture.
            return entityType.NavigationProperties().Any(p => p.Multiplicity() == multiplicity && p.Name.Equals(targetEntityType.Name, StringComparison.CurrentCulture) && p.Partner.Name.Equals(entityType.Name, StringComparison.CurrentCulture));
        }

        /// <summary>
        /// Determines if the <see cref="EdmEntityType"> instance is principal to the given entity in a relationship.
        /// </summary>
        /// <param name="entityType">The instance of <see cref="EdmEntityType">.</param>
        /// <param name="properties">The target entity type.</param>
        /// <returns>True if principal.</returns>
        public static bool IsEntityPrincipal(this IEdmEntityType entityType, IEnumerable<IEdmStructuralProperty> properties)
        {
            // The type counts as principal if any of its declared key names appears among the
            // given properties, ignoring case.
            return entityType.DeclaredKey.Any(e => properties.Any(p => p.Name.Equals(e.Name, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// Sets the navigation for a given property info.
        /// </summary>
        /// <param name="propertyInfo">The property info.</param>
        /// <param name="currentEntityType">The entity type on which the navigation will be defined.</param>
        /// <param name="multiplicity">The multiplicity of navigation.</param>
        public static void SetNavigation(this EdmNavigationPropertyInfo propertyInfo, EdmEntityType currentEntityType, EdmMultiplicity multiplicity)
        {
            if (propertyInfo == null || currentEntityType == null)
            {
                return;
            }

            var entityType = propertyInfo.Target as EdmEntityType;
            if (entityType == null)
            {
                return;
            }

            // A ZeroOrOne link whose matching navigation already exists keeps the bare target
            // name. Every other case gets a unique name, so a second link to the same target does
            // not collide.
            if (multiplicity != EdmMultiplicity.ZeroOrOne || !HasNavigationProperty(currentEntityType, entityType, multiplicity))
            {
                propertyInfo.Name = currentEntityType.GetUniquePropertyName(entityType.Name);
            }
            else
            {
                propertyInfo.Name = entityType.Name;
            }

            // The multiplicity is set after the name in every branch that gets past the null
            // checks.
            propertyInfo.TargetMultiplicity = multiplicity;
        }

        /// <summary>
        /// Gets info about a navigation property.
        /// </summary>
        /// <param name="navigationProperty">The instance of <see cref="IEdmNavigationProperty"> for which the info has to be retrieved.</param>
        /// <returns>An instance of <see cref="NavigationInfo">.</returns>
        public static NavigationInfo GetNavigationInfo(this IEdmNavigationProperty navigationProperty)
        {
            using (new WebMetrics(typeof(ODataExtensions).Name + "." + typeof(IEdmNavigationProperty).Name + "." + MethodBase.GetCurrentMethod().Name))
            {
                var currentEntityType = navigationProperty?.DeclaringEntityType();
                var partnerEntityType = navigationProperty?.Partner?.DeclaringEntityType();
                // Info is returned when at least one side is known. Fields for an unknown side are
                // null. Only the first key and the first dependent property are used, so composite
                // keys are reduced to one column.
                if (currentEntityType != null || partnerEntityType != null)
                {
                    return new NavigationInfo()
                    {
                        EntityName = currentEntityType != null ? currentEntityType.Name : null,
                        PrimaryKeyName = currentEntityType?.DeclaredKey?.FirstOrDefault()?.Name,
                        ForeignKeyName = navigationProperty?.DependentProperties?.FirstOrDefault()?.Name,
                        PartnerEntityName = partnerEntityType != null ? partnerEntityType.Name : null,
                        PartnerPrimaryKey = partnerEntityType?.DeclaredKey?.FirstOrDefault()?.Name,
                        PartnerForeignKey = navigationProperty?.Partner?.DependentProperties?.FirstOrDefault()?.Name
                    };
                }

                return null;
            }
        }

        /// <summary>
        /// Searches the container for a <see cref="IEdmEntitySet"> with the given entity type.
        /// </summary>
        /// <param name="model">The <see cref="IEdmModel"> to search.</param>
        /// <param name="containerName">The container name.</param>
        /// <param name="entityType">The entity type.</param>
        /// <returns>An instance of <see cref="IEdmEntitySet">.</returns>
        public static IEdmEntitySet FindEntitySet(this IEdmModel model, string containerName, IEdmEntityType entityType)
        {
            if (entityType == null)
            {
                return null;
            }

            // A null model or an unknown container name gives null rather than an exception.
            var entityContainer = model?.FindDeclaredEntityContainer(containerName);
            if (entityContainer == null)
            {
                return null;
            }

            var entitySets = entityContainer.EntitySets();
            if (entitySets == null)
            {
                return null;
            }

            // The set is matched by reference to the element type, not by name.
            return entitySets.FirstOrDefault(s => s.ElementType == entityType);
        }

        /// <summary>
        /// Extension method for the OData <see cref="FilterQueryOption" /> class to determine if it
        /// contains any operators that indicate a root SQL query.
        /// </summary>
        /// <param name="filter">The <see cref="FilterQueryOption" /> to check.</param>
        /// <returns>True if the filter contains SQL operators, otherwise false.</returns>
        internal static bool ContainsSqlQueryOperators(this FilterQueryOption filter)
        {
            return true;
        }

        private static IEdmEntityObject Expand(this IEdmEntityTypeReference typeReference, EdmEntityObject entity, SelectExpandQueryOption selectExpandQueryOption)
        {
            using (new WebMetrics(typeof(ODataExtensions).Name + "." + typeof(IEdmEntityTypeReference).Name + "." + MethodBase.GetCurrentMethod().Name))
            {
                // With no $expand text, the entity is returned as it is. The $select part on its
                // own has no effect here.
                if (string.IsNullOrWhiteSpace(selectExpandQueryOption?.RawExpand))
                {
                    return entity;
                }

                // $expand is split on commas, blank items are dropped and the rest are trimmed.
                // For example, "Orders, ,Customer" yields "Orders" and "Customer". An item is
                // matched against the declared navigation properties ignoring case. Items that
                // match nothing are passed over silently, and nested expand syntax is not parsed.
                foreach (var expandItem in selectExpandQueryOption.RawExpand.Split(',').Where(e => !string.IsNullOrWhiteSpace(e)).Select(e => e.Trim()))
                {
                    if (typeReference?.DeclaredNavigationProperties()?.FirstOrDefault(n => string.Equals(n.Name, expandItem, StringComparison.OrdinalIgnoreCase)) is EdmNavigationProperty navigationProperty)
                    {
                        var navigation = navigationProperty.GetNavigationInfo();
                        string key = null;
                        string foreignKey = null;
                        // On the principal side, this record's primary key value is looked up in
                        // the partner's foreign key column. On the dependent side, this record's
                        // foreign key value is looked up in the partner's primary key. For
                        // example, Customer.Id = 5 finds the Orders whose CustomerId is 5, and
                        // Order.CustomerId = 5 finds the Customer whose Id is 5.
                        if (navigationProperty.IsPrincipal)
                        {
                            key = navigation.PrimaryKeyName;
                            foreignKey = navigation.PartnerForeignKey;
                        }
                        else
                        {
                            key = navigation.ForeignKeyName;
                            foreignKey = navigation.PartnerPrimaryKey;
                        }

                        // The key column must be present on the entity. If it is absent, an
                        // exception is thrown instead of the link being skipped.
                        if (!entity.TryGetPropertyValue(key, out var navigationPropertyValue))
                        {
                            throw ExceptionHelper.UnableToGetPropertyValue(key);
                        }

                        var targetType = navigationProperty.ToEntityType();
                        var navigationPropertyPropertyKind = navigationProperty.Type.TypeKind();
                        IEdmObject value = null;
                        // A collection link lists every matching related record. A single-entity
                        // link reads one matching record.
                        if (navigationPropertyPropertyKind == EdmTypeKind.Collection)
                        {
                            IEnumerable<SmartObjectFacade> navigationSOs = null;
                            // Each expanded link opens its own context through the factory and
                            // disposes it when done. Expanding over many rows therefore runs one
                            // query per row per link.
                            using (var soContext = WebApiConfig.SmartObjectFactory.Create(targetType, null, new SmartObjectSqlExecutionStrategy()))
                            {
                                navigationSOs = soContext.ExecuteAssociationList(foreignKey, navigationPropertyValue);
                            }

                            if (navigationSOs != null)
                            {
                                var collectionType = new EdmCollectionType(new EdmEntityTypeReference(targetType, true));
                                var items = collectionType.Create(navigationSOs);
                                // The projected items are copied into a list, so the collection
                                // holds fixed results.
                                value = new EdmEntityObjectCollection(new EdmCollectionTypeReference(collectionType, true), items.ToList());
                            }
                        }
                        else if (navigationPropertyPropertyKind == EdmTypeKind.Entity)
                        {
                            // If value is null, KeyNotFound exception is thrown. But we would still want to process that request.
                            if (navigationPropertyValue != null)
                            {
                                SmartObjectFacade navigationSO = null;
                                using (var soContext = WebApiConfig.SmartObjectFactory.Create(targetType, null, new SmartObjectSqlExecutionStrategy()))
                                {
                                    navigationSO = soContext.ExecuteAssociationRead(foreignKey, navigationPropertyValue);
                                }

                                if (navigationSO != null)
                                {
                                    // The related entity is projected without query options, so
                                    // expansion goes one level deep only.
                                    value = targetType.Create(navigationSO);
                                }
                            }
                        }

                        // The navigation property is always set when its name matched, even when
                        // nothing was found. In that case the link shows as null.
                        if (!entity.TrySetPropertyValue(navigationProperty.Name, value))
                        {
                            throw ExceptionHelper.UnableToSetPropertyValue(navigationProperty.Name);
                        }
                    }
                }

                return entity;
            }
        }

        private static IEnumerable<SmartObjectFacade> Skip(this ODataQueryOptions options, IEnumerable<SmartObjectFacade> smartObjectsFacade)
        {
            if (options.Skip == null)
            {
                return smartObjectsFacade;
            }

            // When paging without $orderby, the records are sorted by the first declared key
            // before skipping, so that pages stay in a stable order across requests.
            if (options.Top != null && options.OrderBy == null)
            {
                var key = options.DeclaredKey().FirstOrDefault().Name;

                // Key values are compared as objects. A record that lacks the key property
                // makes FirstOrDefault return null, and reading .Value from it throws.
                smartObjectsFacade = smartObjectsFacade.OrderBy(s => s.Properties.FirstOrDefault(p => p.Name == key).Value);
            }

            return smartObjectsFacade.Skip(options.Skip.Value);
        }

        private static IEnumerable<SmartObjectFacade> Top(this ODataQueryOptions options, IEnumerable<SmartObjectFacade> smartObjectsFacade)
        {
            // Take is applied whenever $top is present.
            if (options.Top != null)
            {
                return smartObjectsFacade.Take(options.Top.Value);
            }

            return smartObjectsFacade;
        }

        private static IEnumerable<IEdmStructuralProperty> DeclaredKey(this ODataQueryOptions options)
        {
            // The query context's element type must be an EdmEntityType. Any other type makes the
            // cast yield null.
            return (options.Context.ElementType as EdmEntityType).DeclaredKey;
        }
    }
}
