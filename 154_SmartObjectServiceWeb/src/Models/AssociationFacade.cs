using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.OData.Edm;
using SmartObjectService.Web.Extensions;
using SourceCode.SmartObjects.Client;
using EdmMultiplicity = Microsoft.OData.Edm.EdmMultiplicity;

namespace SmartObjectService.Web.Models
{
    /// <summary>
    /// A endpoint class designed for working with <see cref="Association"/> objects.
    /// </summary>
    [DebuggerDisplay("SoName: {SoName}, Type: {Type}")]
    public class AssociationFacade
    {
        #region Properties

        /// <summary>
        /// Gets or sets the internal name of the <see cref="SmartObjectFacade"/> to which this association binds.
        /// </summary>
        /// <value>A <see cref="string"/> value.</value>
        public string SoName { get; set; }

        /// <summary>
        /// Gets or sets the type of the current <see cref="AssociationFacade"/>, 1-to-1 or 1-to-Many.
        /// </summary>
        /// <value>A <see cref="AssociationType"/> value.</value>
        public AssociationType Type { get; set; }

        /// <summary>
        /// Gets or sets a collection of plural names of <see cref="SmartObjectFacade"/> objects
        /// that conflict with the current association name when pluralized for EDMX.
        /// </summary>
        /// <value>An <see cref="HashSet{T}"/>.</value>
        public HashSet<string> ConflictingPluralSmartObjectNames { get; set; }

        /// <summary>
        /// Gets or sets a collection of <see cref="AssociatedPropertyFacade"/> objects that represents
        /// the keys for the associations between <see cref="SmartObjectFacade"/> objects.
        /// </summary>
        /// <value>An <see cref="IList{T}"/> of <see cref="AssociatedPropertyFacade"/> type.</value>
        public IList<AssociatedPropertyFacade> AssociatedProperties { get; set; }

        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        public AssociationFacade()
        {
            // Starts non-null so GetTargetProperties and GetSourceProperties can filter against
            // it; Create replaces it only when the source association has at least one property.
            AssociatedProperties = new List<AssociatedPropertyFacade>(1);
        }

        /// <summary>
        /// Initializes a new instance of <see cref="AssociationFacade" /> with the specified <see cref="Association"/> object.
        /// </summary>
        public static AssociationFacade Create(Association association)
        {
            if (association == null)
            {
                return new AssociationFacade();
            }

            // SoName and Type are copied first; AssociatedProperties keeps the empty default when
            // the source has none.
            AssociationFacade facade = Create(association.SoName, association.Type);

            if (association.AssociatedProperties != null && association.AssociatedProperties.Count > 0)
            {
                facade.AssociatedProperties = AssociatedPropertyFacade.Create(association.AssociatedProperties);
            }

            return facade;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="AssociationFacade"/>
        /// with the specified SmartObject name and association type.
        /// </summary>
        public static AssociationFacade Create(string soName, AssociationType type)
        {
            return new AssociationFacade
            {
                SoName = soName,
                Type = type
            };
        }

        /// <summary>
        /// Binds the current association as a navigation property to the specified <see cref="IEdmEntityType"/> object.
        /// </summary>
        /// <param name="container">The collection of <see cref="IEdmEntitySet"/> types.</param>
        /// <param name="entityType">The <see cref="IEdmEntityType"/> object.</param>
        public void BindAssociation(IEdmEntityContainer container, EdmEntityType entityType)
        {
            if (container == null) { return; }
            if (entityType == null) { return; }

            // The name is resolved the same way as the entity set names, plural unless that
            // clashes, so the lookup finds the set registered for this type.
            string entityName = GetNonConflictingEntityName(entityType.Name);
            if (!(container.FindEntitySet(entityName) is EdmEntitySet entityTypeEntitySet)) { return; }
            if (!TryGetTargetEntitySet(container, out EdmEntitySet entity)) { return; }
            // Requires ConflictingPluralSmartObjectNames to be set, since
            // GetNonConflictingEntityName enumerates it.
            if (!(entity.EntityType() is EdmEntityType entityTypeTarget)) { return; }

            EdmNavigationPropertyInfo navigationTarget = new EdmNavigationPropertyInfo
            {
                Target = entityTypeTarget
            };

            EdmNavigationPropertyInfo navigationSource = new EdmNavigationPropertyInfo
            {
                Target = entityType
            };

            IList<Microsoft.OData.Edm.IEdmStructuralProperty> targetProperties = GetTargetProperties(entityType);
            IList<Microsoft.OData.Edm.IEdmStructuralProperty> sourceProperties = GetSourceProperties(entityTypeTarget);

            // The principal side decides which navigation carries the dependent properties; if
            // neither type is principal over the mapped keys, no navigation is added.
            if (entityType.IsEntityPrincipal(targetProperties))
            {
                navigationSource.DependentProperties = sourceProperties;
            }
            else if (entityTypeTarget.IsEntityPrincipal(sourceProperties))
            {
                navigationTarget.DependentProperties = targetProperties;
            }
            else
            {
                return;
            }

            switch (Type)
            {
                case AssociationType.OneToOne:
                    // One-to-one is exposed only from the source type, with zero-or-one
                    // multiplicity on both ends, and only the source entity set gets a navigation
                    // target.
                    navigationTarget.SetNavigation(entityType, EdmMultiplicity.ZeroOrOne);
                    navigationSource.SetNavigation(entityTypeTarget, EdmMultiplicity.ZeroOrOne);

                    IEdmNavigationProperty publicNavProp = entityType.AddUnidirectionalNavigation(navigationTarget);

                    // Add the navigation target to the underlying entity set
                    entityTypeEntitySet.AddNavigationTarget(publicNavProp, entity);
                    break;

                case AssociationType.OneToMany:
                    List<string> associationNames = new List<string>();
                    // For a self-association the type's own name is reserved first, so the
                    // generated navigation name cannot collide with it.
                    if (entityType == entityTypeTarget)
                    {
                        associationNames.Add(entityType.Name);
                    }

                    navigationTarget.Name = entityType.GetUniquePropertyName(entityTypeTarget.Name, associationNames);
                    navigationTarget.TargetMultiplicity = EdmMultiplicity.ZeroOrOne;

                    // Reserving the first name keeps the partner navigation from receiving the
                    // same name on a self-association.
                    associationNames.Add(navigationTarget.Name);

                    // The many-side navigation on the target is named after the entity set name,
                    // which is plural unless it conflicts, e.g. an Order type could expose Orders.
                    navigationSource.Name = entityTypeTarget.GetUniquePropertyName(entityName, associationNames);
                    navigationSource.TargetMultiplicity = EdmMultiplicity.Many;

                    IEdmNavigationProperty sourceNavProp = entityTypeTarget.AddBidirectionalNavigation(navigationSource, navigationTarget);

                    // Both directions are registered so each entity set can resolve its navigation
                    // to the other, via the property and its partner.
                    entity.AddNavigationTarget(sourceNavProp, entityTypeEntitySet);
                    entityTypeEntitySet.AddNavigationTarget(sourceNavProp.Partner, entity);
                    break;

                default:
                    return;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the current instance has a target entity.
        /// </summary>
        public bool TryGetTargetEntitySet(IEdmEntityContainer container, out EdmEntitySet entitySet)
        {
            // SoName is prefixed the same way entity names are prefixed in Initialize, then
            // pluralized, to match the registered set name.
            string entityName = GetNonConflictingEntityName(SoName.PrefixInvalidODataEntityName());
            entitySet = container.FindEntitySet(entityName) as EdmEntitySet;
            return entitySet != null;
        }

        /// <summary>
        /// Gets the collection of associated target properties.
        /// </summary>
        private IList<Microsoft.OData.Edm.IEdmStructuralProperty> GetTargetProperties(EdmEntityType entity)
        {
            if (AssociatedProperties == null)
            {
                return new List<Microsoft.OData.Edm.IEdmStructuralProperty>();
            }

            // Target properties are those whose names appear as MapTo values; source properties
            // below match on Name.
            return entity.StructuralProperties().Where(p =>
                AssociatedProperties.Select(ap => ap.MapTo).Contains(p.Name)).ToList();
        }

        /// <summary>
        /// Gets the collection of associated source properties.
        /// </summary>
        private IList<Microsoft.OData.Edm.IEdmStructuralProperty> GetSourceProperties(EdmEntityType entity)
        {
            if (AssociatedProperties == null)
            {
                return new List<Microsoft.OData.Edm.IEdmStructuralProperty>();
            }

            return entity.StructuralProperties().Where(p =>
                AssociatedProperties.Select(ap => ap.Name).Contains(p.Name)).ToList();
        }

        /// <summary>
        /// Gets a non-conflicting entity name.
        /// In certain cases where pluralization is not possible, then the singular name is provided.
        /// An example of this is SmartObject names that end in special characters like a dollar sign.
        /// </summary>
        private string GetNonConflictingEntityName(string name)
        {
            string nameUsed = name.Pluralize();
            // If either the singular or plural form is listed as conflicting, the singular name is
            // used, so two objects never map to the same plural set name.
            return ConflictingPluralSmartObjectNames.Any(c => c == name || c == nameUsed) ? name : nameUsed;
        }
    }
}
