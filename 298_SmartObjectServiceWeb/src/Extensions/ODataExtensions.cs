using Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Extensions;
using Microsoft.AspNet.OData.Formatter;
using Microsoft.AspNet.OData.Formatter.Serialization;
using Microsoft.AspNet.OData.Query;
using Microsoft.AspNet.OData.Routing;
using Microsoft.OData.Edm;
using Microsoft.OData.UriParser;
using ODataPath = Microsoft.AspNet.OData.Routing.ODataPath;
using SmartObjectService.Web.DataContexts;
using SmartObjectService.Web.Exceptions;
using SmartObjectService.Web.Models;
using SmartObjectService.Web.OData;
using SourceCode.SmartObjects.Client;
using SourceCode.Web.Api.Common.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Web.Http.Routing;

namespace SmartObjectService.Web.Extensions
{
    /// <summary>
    /// Extension methods for simplifying working with OData.
    /// </summary>
    public static class ODataExtensions
    {
        #region Static Methods

        #region ToSmartPropertyType

        /// <summary>
        /// Map a <see cref="IEdmTypeReference"/> type to a <see cref="PropertyType"/>.
        /// </summary>
        /// <param name="type"><see cref="IEdmTypeReference"/>.</param>
        /// <returns><see cref="PropertyType"/>.</returns>
        public static PropertyType ToSmartPropertyType(this IEdmTypeReference type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            // Only primitive EDM types map to a smart object property type. Entity, complex,
            // collection and other kinds fall through to the NotSupportedException below.
            if (type.Definition.TypeKind == EdmTypeKind.Primitive)
            {
                // Kinds with no case of their own fall back to Memo. Examples are Double, Single,
                // Byte, Binary and Date.
                switch (type.PrimitiveKind())
                {
                    case EdmPrimitiveTypeKind.String:
                        return PropertyType.Text;
                    case EdmPrimitiveTypeKind.Guid:
                        return PropertyType.Guid;
                    // All three integer widths collapse into Number, so mapping back cannot
                    // recover the original width.
                    case EdmPrimitiveTypeKind.Int16:
                    case EdmPrimitiveTypeKind.Int32:
                    case EdmPrimitiveTypeKind.Int64:
                        return PropertyType.Number;
                    // Only DateTimeOffset maps to DateTime, because OData v4 has no DateTime
                    // primitive.
                    case EdmPrimitiveTypeKind.DateTimeOffset:
                        return PropertyType.DateTime;
                    case EdmPrimitiveTypeKind.Decimal:
                        return PropertyType.Decimal;
                    case EdmPrimitiveTypeKind.TimeOfDay:
                        return PropertyType.Time;
                    case EdmPrimitiveTypeKind.Boolean:
                        return PropertyType.YesNo;
                    default:
                        return PropertyType.Memo;
                }
            }

            throw new NotSupportedException(string.Format(System.Globalization.CultureInfo.CurrentCulture, "Type '{0}' is not supported.", type.Definition.TypeKind.ToString("G")));
        }
        #endregion

        #region Create

        /// <summary>
        /// Create a collection of <see cref="IEdmEntityObject"/> objects from a collection of <see cref="SmartObjectFacade"/> objects.
        /// </summary>
        /// <param name="collectionType"><see cref="IEdmCollectionType"/>.</param>
        /// <param name="smartObjects">A collection of <see cref="SmartObjectFacade"/> objects.</param>
        /// <returns>The collection of <see cref="IEdmEntityObject"/> objects that was created.</returns>
        public static IEnumerable<IEdmEntityObject> Create(this IEdmCollectionType collectionType, IEnumerable<SmartObjectFacade> smartObjects) => Create(collectionType, smartObjects, null);

        /// <summary>
        /// Create a collection of <see cref="IEdmEntityObject"/> objects from a collection of <see cref="SmartObjectFacade"/> objects.
        /// </summary>
        /// <param name="collectionType"><see cref="IEdmCollectionType"/>.</param>
        /// <param name="smartObjects">A collection of <see cref="SmartObjectFacade"/> objects.</param>
        /// <param name="queryOptions"><see cref="ODataQueryOptions"/> containing the $expand or $select query options.</param>
        /// <returns>The collection of <see cref="IEdmEntityObject"/> objects that was created.</returns>
        public static IEnumerable<IEdmEntityObject> Create(this IEdmCollectionType collectionType, IEnumerable<SmartObjectFacade> smartObjects, ODataQueryOptions queryOptions)
        {
            if (collectionType == null)
            {
                throw new ArgumentNullException(nameof(collectionType));
            }

            if (smartObjects == null)
            {
                throw new ArgumentNullException(nameof(smartObjects));
            }

            using (new WebMetrics($"{nameof(ODataExtensions)}.{nameof(IEdmCollectionType)}.{nameof(Create)}"))
            {

                // The collection is typed with the collection type itself, while each item is
                // built against its element entity type.
                var collection = new EdmEntityObjectCollection(new EdmCollectionTypeReference(collectionType));
                var elementType = collectionType.ElementType.AsEntity();

                // Items are built eagerly, one per input record and in the same order. Every item
                // runs its own $expand lookups when query options are given.
                foreach (var smartObject in smartObjects)
                {
                    collection.Add(Create(elementType, smartObject, queryOptions));
                }

                return collection;
            }
        }

        /// <summary>
        /// Create an <see cref="IEdmEntityObject"/> object from a <see cref="SmartObjectFacade"/>.
        /// </summary>
        /// <param name="entityType"><see cref="IEdmEntityType"/>.</param>
        /// <param name="smartObject">The <see cref="SmartObjectFacade"/>.</param>
        /// <returns>The <see cref="IEdmEntityObject"/> that was created.</returns>
        public static IEdmEntityObject Create(this IEdmEntityType entityType, SmartObjectFacade smartObject)
        {
            if (entityType == null)
            {
                throw new ArgumentNullException(nameof(entityType));
            }

            // The reference is marked nullable. The other overload then adds the properties.
            return Create(new EdmEntityTypeReference(entityType, true), smartObject);
        }

        /// <summary>
        /// Create an <see cref="IEdmEntityObject"/> object from a <see cref="SmartObjectFacade"/>.
        /// </summary>
        /// <param name="typeReference"><see cref="IEdmEntityTypeReference"/>.</param>
        /// <param name="smartObject">The <see cref="SmartObjectFacade"/>.</param>
        /// <returns>The <see cref="IEdmEntityObject"/> that was created.</returns>
        public static IEdmEntityObject Create(this IEdmEntityTypeReference typeReference, SmartObjectFacade smartObject) => Create(typeReference, smartObject, null);

        /// <summary>
        /// Create an <see cref="IEdmEntityObject"/> object from a <see cref="SmartObjectFacade"/> expanding include object.
        /// </summary>
        /// <param name="typeReference"><see cref="IEdmEntityTypeReference"/>.</param>
        /// <param name="smartObject">The <see cref="SmartObjectFacade"/>.</param>
        /// <param name="queryOptions"><see cref="ODataQueryOptions"/> containing the $expand or $select query options.</param>
        /// <returns>The <see cref="IEdmEntityObject"/> that was created.</returns>
        public static IEdmEntityObject Create(this IEdmEntityTypeReference typeReference, SmartObjectFacade smartObject, ODataQueryOptions queryOptions)
        {
            if (typeReference == null)
            {
                throw new ArgumentNullException(nameof(typeReference));
            }

            // The entity starts empty. Only the properties that the record carries are set on it.
            var delta = new EdmEntityObject(typeReference);
            foreach (var property in smartObject.Properties)
            {
                // Property names are passed through PrefixInvalidODataPropertyName with the smart
                // object name. This keeps the keys in step with the names given to the entity
                // type's properties. If the type has no such name, TrySetPropertyValue returns
                // false and the value is dropped without an error.
                delta.TrySetPropertyValue(property.Name.PrefixInvalidODataPropertyName(smartObject.Name), property.Value);
            }

            // Expansion runs only after every scalar property is set. Expand reads the key values
            // back from this entity.
            if (queryOptions?.SelectExpand != null)
            {
                return Expand(typeReference, delta, queryOptions.SelectExpand);
            }

            return delta;
        }
        #endregion

        #region IHttpRouteData

        /// <summary>
        /// Set the route key on the specified <see cref="IHttpRouteData"/> using the specified <see cref="IEdmStructuralProperty"/> and <see cref="ODataPathSegment"/>.
        /// </summary>
        /// <param name="routeData"><see cref="IHttpRouteData"/>.</param>
        /// <param name="key"><see cref="IEdmStructuralProperty"/>.</param>
        /// <param name="pathSegment"><see cref="ODataPathSegment"/>.</param>
        /// <param name="actionNameBuilder">Extended <see cref="ODataRouteConstants.Action"/> name.</param>
        /// <returns>true if the key on the <see cref="IHttpRouteData"/> is set; otherwise, false.</returns>
        public static bool TrySetEntityKey(this IHttpRouteData routeData, IEdmStructuralProperty key, ODataPathSegment pathSegment, out System.Text.StringBuilder actionNameBuilder)
        {
            if (routeData == null)
            {
                throw new ArgumentNullException(nameof(routeData));
            }

            actionNameBuilder = null;

            if (key == null)
            {
                return false;
            }

            // Only a key segment supplies a key value. Any other segment leaves actionNameBuilder
            // null and the route unchanged.
            if (!(pathSegment is KeySegment keySegment))
            {
                return false;
            }

            // The action name starts with the key's type name, such as "Int32" or "String".
            // Callers append to it to pick a key-specific action.
            actionNameBuilder = new System.Text.StringBuilder(key.TypeName());
            // Only the first key value is stored. For a composite key the other parts are not
            // placed in the route values.
            routeData.Values[ODataRouteConstants.Key] = keySegment.Keys.FirstOrDefault().Value;
            return true;
        }

        /// <summary>
        /// Get the name of the specified <see cref="IEdmStructuralProperty"/> type.
        /// </summary>
        /// <param name="property"><see cref="IEdmStructuralProperty"/>.</param>
        /// <returns>name of the specified <see cref="IEdmStructuralProperty"/> type.</returns>
        public static string TypeName(this IEdmStructuralProperty property)
        {
            if (property == null)
            {
                throw new ArgumentNullException(nameof(property));
            }

            // A property without a type yields the literal "Unknown" instead of throwing.
            if (property.Type == null)
            {
                return "Unknown";
            }

            // Primitive types return their EDM name, for example "Int32". Entity types return
            // their declared name.
            var primitiveType = property.Type.AsPrimitive();
            if (primitiveType == null)
            {
                var entityType = property.Type.AsEntity();
                if (entityType == null)
                {
                    return entityType.FullName().Split('.').DefaultIfEmpty("Unknown").LastOrDefault();
                }

                return entityType.EntityDefinition().Name;
            }

            return primitiveType.PrimitiveDefinition().Name;
        }
        #endregion

        #region ODataQueryOptions

        /// <summary>
        /// Applies the pagination query to the smart object collection.
        /// </summary>
        /// <param name="options"><see cref="ODataQueryOptions"/>.</param>
        /// <param name="smartObjectsFacade">Collection of smart objects to apply query to.</param>
        /// <returns>The filtered results.</returns>
        public static IEnumerable<SmartObjectFacade> ApplyTo(this ODataQueryOptions options, IEnumerable<SmartObjectFacade> smartObjectsFacade)
        {
            // Skip must come before Top, so that $skip=10&$top=5 yields records 11 to 15 and not
            // the first five.
            smartObjectsFacade = options.Skip(smartObjectsFacade);
            smartObjectsFacade = options.Top(smartObjectsFacade);
            return smartObjectsFacade;
        }

        /// <summary>
        /// Applies the skip query to the smart object collection.
        /// </summary>
        /// <param name="options"><see cref="ODataQueryOptions"/>.</param>
        /// <param name="smartObjectsFacade">Collection of smart objects to apply skip to.</param>
        /// <returns>The skipped results.</returns>
        private static IEnumerable<SmartObjectFacade> Skip(this ODataQueryOptions options, IEnumerable<SmartObjectFacade> smartObjectsFacade)
        {
            // With no $skip the sequence is returned as it is. No ordering is imposed.
            if (options.Skip == null)
            {
                return smartObjectsFacade;
            }

            // When paging without $orderby, the records are sorted by the first declared key
            // before skipping, so that pages stay in a stable order across requests.
            if (options.Top != null && options.OrderBy == null)
            {
                var key = options.DeclaredKey().FirstOrDefault().Name;
                smartObjectsFacade = smartObjectsFacade.OrderBy(s => s.Properties.FirstOrDefault(p => p.Name == key).Value);
            }

            return smartObjectsFacade.Skip(options.Skip.Value);
        }

        /// <summary>
        /// Applies the top query to the smart object collection.
        /// </summary>
        /// <param name="options"><see cref="ODataQueryOptions"/>.</param>
        /// <param name="smartObjectsFacade">Collection of smart objects to apply top to.</param>
        /// <returns>The top results.</returns>
        private static IEnumerable<SmartObjectFacade> Top(this ODataQueryOptions options, IEnumerable<SmartObjectFacade> smartObjectsFacade)
        {
            if (options.Top != null)
            {
                return smartObjectsFacade.Take(options.Top.Value);
            }

            return smartObjectsFacade;
        }

        /// <summary>
        /// Gets the declared key of the entity type the query options apply to.
        /// </summary>
        /// <param name="options"><see cref="ODataQueryOptions"/>.</param>
        /// <returns>The declared key properties.</returns>
        private static IEnumerable<IEdmStructuralProperty> DeclaredKey(this ODataQueryOptions options) => (options.Context.ElementType as EdmEntityType).DeclaredKey;
        #endregion

        #region ODataPath

        /// <summary>
        /// Returns true if this matches the specified kind; otherwise; false.
        /// </summary>
        /// <param name="oDataPath"><see cref="ODataPath"/> object.</param>
        /// <param name="pathKind">Path kind to match.</param>
        /// <returns>True if this matches the specified kind; otherwise; false.</returns>
        public static bool Is(this ODataPath oDataPath, string pathKind) => oDataPath.PathTemplate.Equals(pathKind, StringComparison.Ordinal);
        #endregion

        #region IEdmEntityType

        /// <summary>
        /// Gets an unique property name suggestion for the entity type.
        /// </summary>
        /// <param name="entityType"><see cref="EdmEntityType"/>.</param>
        /// <param name="suggestedName">Suggested name to verify uniqueness.</param>
        /// <param name="ignoreName">Ignore a unique name lookup.</param>
        /// <returns>System.String.</returns>
        /// <remarks>
        /// Ignore name usefull when checking navigation property name uniqueness
        /// when target name is equal to principle name (self referenced).
        /// </remarks>
        public static string GetUniquePropertyName(this EdmEntityType entityType, string suggestedName, string ignoreName)
        {
            // A blank ignoreName is treated as no exclusions at all.
            if (!string.IsNullOrWhiteSpace(ignoreName))
            {
                return entityType.GetUniquePropertyName(suggestedName, new[] { ignoreName });
            }

            return entityType.GetUniquePropertyName(suggestedName);
        }

        /// <summary>
        /// Gets an unique property name suggestion for the entity type.
        /// </summary>
        /// <param name="entityType"><see cref="EdmEntityType"/>.</param>
        /// <param name="suggestedName">Suggested name to verify uniqueness.</param>
        /// <param name="ignoreNames">List of names to ignore when looking for uniqueness.</param>
        /// <returns>System.String.</returns>
        /// <remarks>
        /// Ignore name usefull when checking navigation property name uniqueness
        /// when target name is equal to principle name (self referenced).
        /// </remarks>
        public static string GetUniquePropertyName(this EdmEntityType entityType, string suggestedName, IEnumerable<string> ignoreNames = null)
        {
            // The names already taken are the ignore list plus every structural and navigation
            // property name on the type. A null entityType leaves only the ignore list.
            IEnumerable<string> names = ignoreNames ?? new List<string>();

            if (entityType != null)
            {
                names = names.Union(entityType.Properties().Select(p => p.Name)).Union(entityType.NavigationProperties().Select(n => n.Name));
            }

            // The names are materialised once, because the loop below scans them again on every
            // try.
            names = names.ToList();

            // If the suggested name is free under a case-insensitive comparison, it is returned
            // unchanged.
            if (!names.Any(p => p.Equals(suggestedName, StringComparison.OrdinalIgnoreCase)))
            {
                return suggestedName;
            }

            // A counter is appended until no taken name matches. For example, "Order" with "Order"
            // and "Order1" taken becomes "Order2".
            var uniqueName = suggestedName;
            var count = 0;
            while (names.Contains(uniqueName))
            {
                count++;

                uniqueName = suggestedName + count.ToString();
            }

            return uniqueName;
        }
        #endregion

        #region EdmEntityType

        /// <summary>
        /// Determines whether entity type has a navigation property.
        /// </summary>
        /// <param name="entityType"><see cref="EdmEntityType"/>.</param>
        /// <param name="targetEntityType"><see cref="EdmEntityType"/> target.</param>
        /// <param name="multiplicity"><see cref="EdmMultiplicity"/>.</param>
        /// <returns>true if the specified entity type has navigation property; otherwise, false.</returns>
        public static bool HasNavigationProperty(this EdmEntityType entityType, EdmEntityType targetEntityType, EdmMultiplicity multiplicity)
        {
            if (entityType == null || targetEntityType == null)
            {
                return false;
            }

            return entityType.NavigationProperties().Any(p =>
            {
                // A match needs three things: the same target multiplicity, a property named after
                // the target type, and a partner named after this type. All names are compared
                // with the current culture.
                return p.TargetMultiplicity() == multiplicity && (p.Name?.Equals(targetEntityType.Name, StringComparison.CurrentCulture) ?? false) && (p.Partner?.Name?.Equals(entityType.Name, StringComparison.CurrentCulture) ?? false);
            });
        }

        /// <summary>
        /// Checks <see cref="EdmEntityType.DeclaredKey"/> is a property of <see cref="EdmEntityType"/>.
        /// </summary>
        /// <param name="entityType"><see cref="EdmEntityType"/>.</param>
        /// <param name="properties">Collection of <see cref="IEdmStructuralProperty"/> to verify against <see cref="EdmEntityType.DeclaredKey"/>.</param>
        /// <returns>true if declared key are properties of the <see cref="EdmEntityType"/>; otherwise, false.</returns>
        public static bool IsEntityPrincipal(this IEdmEntityType entityType, IEnumerable<IEdmStructuralProperty> properties) => entityType.DeclaredKey.Any(e => properties.Any(p => p.Name.Equals(e.Name, StringComparison.OrdinalIgnoreCase)));

        /// <summary>
        /// Sets the <see cref="EdmNavigationPropertyInfo"/> to a <see cref="EdmMultiplicity"/>.
        /// </summary>
        /// <param name="propertyInfo"><see cref="EdmNavigationPropertyInfo"/> object.</param>
        /// <param name="currentEntityType"><see cref="EdmEntityType"/> object.</param>
        /// <param name="multiplicity"><see cref="EdmMultiplicity"/> object.</param>
        public static void SetNavigation(this EdmNavigationPropertyInfo propertyInfo, EdmEntityType currentEntityType, EdmMultiplicity multiplicity)
        {
            if (propertyInfo == null || currentEntityType == null)
            {
                return;
            }

            // Only concrete EdmEntityType targets are named. Other targets leave propertyInfo
            // untouched.
            if (!(propertyInfo.Target is EdmEntityType targetType))
            {
                return;
            }

            if (multiplicity == EdmMultiplicity.One && currentEntityType.HasNavigationProperty(targetType, multiplicity))
            {
                // rename navigation property name when it's equals to the target navigation property
                // A:this.B >> B:?.A? (A cannot be the navigation name as the target already define this) >> B:?.Target
                propertyInfo.Name = targetType.Name;
            }
            else
            {
                // In the general case the name is taken from the target type, with a numeric
                // suffix when this type already uses that name. An example is "Customer1".
                propertyInfo.Name = currentEntityType.GetUniquePropertyName(targetType.Name);
            }

            // The multiplicity is set in both branches, after the name has been chosen.
            propertyInfo.TargetMultiplicity = multiplicity;
        }
        #endregion

        #region IEdmNavigationProperty Methods

        /// <summary>
        /// Gets the entity and key information of both ends of a navigation property.
        /// </summary>
        /// <param name="navigationProperty"><see cref="IEdmNavigationProperty"/>.</param>
        /// <returns>The <see cref="NavigationInfo"/>, or null if neither end has a declaring entity type.</returns>
        public static NavigationInfo GetNavigationInfo(this IEdmNavigationProperty navigationProperty)
        {
            using (new WebMetrics($"{nameof(ODataExtensions)}.{nameof(IEdmNavigationProperty)}.{nameof(GetNavigationInfo)}"))
            {
                var entity = navigationProperty?.DeclaringEntityType();
                var partner = navigationProperty?.Partner?.DeclaringEntityType();
                // Info is built even when only one end has a declaring type. The fields for the
                // missing end stay null.
                if (entity != null || partner != null)
                {
                    return new NavigationInfo
                    {
                        EntityName = entity?.Name,
                        PrimaryKeyName = entity?.DeclaredKey?.FirstOrDefault()?.Name,
                        ForeignKeyName = navigationProperty?.DependentProperties()?.FirstOrDefault()?.Name,
                        PartnerEntityName = partner?.Name,
                        PartnerPrimaryKey = partner?.DeclaredKey?.FirstOrDefault()?.Name,
                        PartnerForeignKey = navigationProperty?.Partner?.DependentProperties()?.FirstOrDefault()?.Name
                    };
                }

                return null;
            }
        }
        #endregion

        #region IEdmModel Methods

        /// <summary>
        /// Find a <see cref="IEdmEntitySet"/> from a <see cref="IEdmEntityType"/>.
        /// </summary>
        /// <param name="model"><see cref="IEdmModel"/> object.</param>
        /// <param name="containerName">Container name.</param>
        /// <param name="entityType"><see cref="IEdmEntityType"/> object.</param>
        /// <returns>The <see cref="IEdmEntitySet"/> or null if not found.</returns>
        public static IEdmEntitySet FindEntitySet(this IEdmModel model, string containerName, IEdmEntityType entityType)
        {
            if (entityType == null)
            {
                return null;
            }

            var container = model?.FindEntityContainer(containerName);
            if (container == null)
            {
                return null;
            }

            var entitySets = container.EntitySets();
            if (entitySets == null)
            {
                return null;
            }

            // The set is matched by type reference identity. The first set whose element type is
            // this exact instance is returned.
            return entitySets.FirstOrDefault(s => s.EntityType() == entityType);
        }

        #endregion

        #region FilterQueryOption
        /// <summary>
        /// Checks if query options contain SQL query operators.
        /// </summary>
        /// <param name="filter">Filter being applied</param>
        /// <returns>Whether of not query has SQL query operators</returns>
        internal static bool ContainsSqlQueryOperators(this FilterQueryOption filter) => true;
        #endregion

        #region Private Methods

        private static IEdmEntityObject Expand(this IEdmEntityTypeReference typeReference, EdmEntityObject entity, SelectExpandQueryOption selectExpandQueryOption)
        {
            using (new WebMetrics($"{nameof(ODataExtensions)}.{nameof(IEdmEntityTypeReference)}.{nameof(Expand)}"))
            {
                // Only $expand is handled here. $select alone leaves the entity as it was built.
                if (string.IsNullOrWhiteSpace(selectExpandQueryOption?.RawExpand))
                {
                    return entity;
                }

                // The raw $expand text is split on commas and each item is trimmed. Nested options
                // such as "Orders($select=Id)" are not parsed, so they match no property name and
                // are skipped.
                var expandItems = selectExpandQueryOption.RawExpand.
                    Split(',').
                    Where(e => !string.IsNullOrWhiteSpace(e)).
                    Select(e => e.Trim());

                foreach (var expandItem in expandItems)
                {
                    // Items are matched to declared navigation properties ignoring case. Unknown
                    // names are skipped without an error.
                    var prop = typeReference?.DeclaredNavigationProperties()?.FirstOrDefault(n => string.Equals(n.Name, expandItem, StringComparison.OrdinalIgnoreCase));
                    if (prop is EdmNavigationProperty edmNavigationProperty)
                    {
                        var navigationInfo = edmNavigationProperty.GetNavigationInfo();
                        var key = string.Empty;
                        var foreignKey = string.Empty;

                        // On the principal side this entity's primary key is matched against the
                        // partner's foreign key. On the dependent side this entity's foreign key
                        // is matched against the partner's primary key.
                        if (edmNavigationProperty.IsPrincipal())
                        {
                            key = navigationInfo.PrimaryKeyName;
                            foreignKey = navigationInfo.PartnerForeignKey;
                        }
                        else
                        {
                            key = navigationInfo.ForeignKeyName;
                            foreignKey = navigationInfo.PartnerPrimaryKey;
                        }

                        // The key value must already be set on the entity, which is why scalar
                        // properties are filled first. A key that is missing fails the whole
                        // request.
                        if (!entity.TryGetPropertyValue(key, out object value))
                        {
                            throw ExceptionHelper.UnableToGetPropertyValue(key);
                        }

                        var elementType = edmNavigationProperty.ToEntityType();
                        var kind = edmNavigationProperty.Type.TypeKind();
                        IEdmObject obj = null;

                        // A collection navigation lists every related record whose foreign key
                        // equals the value. The context is disposed before the results are turned
                        // into entities.
                        if (kind == EdmTypeKind.Collection)
                        {
                            IEnumerable<SmartObjectFacade> expandedObjects;
                            using (ISmartObjectContext context = WebApiConfig.SmartObjectFactory.Create(elementType, null, new SmartObjectSqlExecutionStrategy()))
                            {
                                expandedObjects = context.ExecuteAssociationList(foreignKey, value);
                            }

                            if (expandedObjects != null)
                            {
                                var collectionType = new EdmCollectionType(new EdmEntityTypeReference(elementType, true));
                                // Expanded items are built without query options, so expansion
                                // goes only one level deep.
                                var collection = collectionType.Create(expandedObjects);

                                obj = new EdmEntityObjectCollection(new EdmCollectionTypeReference(collectionType), collection.ToList());
                            }
                        }
                        else if (kind == EdmTypeKind.Entity)
                        {
                            // A null key value means there is no related record. No lookup is made
                            // and the property is set to null.
                            if (value != null)
                            {
                                SmartObjectFacade expandedObject;
                                using (ISmartObjectContext context = WebApiConfig.SmartObjectFactory.Create(elementType, null, new SmartObjectSqlExecutionStrategy()))
                                {
                                    expandedObject = context.ExecuteAssociationRead(foreignKey, value, null, null, null);
                                }

                                if (expandedObject != null)
                                {
                                    obj = elementType.Create(expandedObject);
                                }
                            }
                        }

                        // The navigation property is always assigned, even as null when nothing
                        // was found. The name is the declared one, not the casing used in $expand.
                        if (!entity.TrySetPropertyValue(edmNavigationProperty.Name, obj))
                        {
                            throw ExceptionHelper.UnableToSetPropertyValue(edmNavigationProperty.Name);
                        }
                    }
                }

                return entity;
            }
        }
        #endregion
        #endregion
    }
}
