using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Data.Edm;
using Microsoft.Data.Edm.Csdl;
using Microsoft.Data.Edm.Library;
using SmartObjectService.Web.Exceptions;
using SmartObjectService.Web.Models;

namespace SmartObjectService.Web.OData
{
        /// <summary>
        /// Processes the multi-depth navigations, which can't be associated on initial creation
        /// </summary>
        internal class ODataNavigationMapper
        {
            /// <summary>
            /// Navigations that span more than one entity are collected here and bound only after
            /// all entity types exist, because they can't be associated when the types are first
            /// created.
            /// </summary>
            public ODataNavigationMapper() : this(null) {}

            private readonly HashSet<string> _conflictingPluralSmartObjectNames;

            public ODataNavigationMapper(HashSet<string> conflictingPluralSmartObjectNames)
            {
                // A null set is replaced with an empty one, so associations always receive a
                // non-null collection.
                _conflictingPluralSmartObjectNames = conflictingPluralSmartObjectNames ?? new HashSet<string>();
            }

            /// <summary>
            /// Schema entity type to associations
            /// </summary>
            private readonly IDictionary<EdmEntityType, IEnumerable<AssociationFacade>> _typeAssociations = new Dictionary<EdmEntityType, IEnumerable<AssociationFacade>>();

            /// <summary>
            /// Adds an entitytype and set of smartobject associations to this helper
            /// </summary>
            /// <param name="type"></param>
            /// <param name="associations"></param>
            public void Add(EdmEntityType type, IEnumerable<AssociationFacade> associations)
            {
                // Dictionary.Add throws if the same entity type is added twice.
                _typeAssociations.Add(type, associations);
            }

            public bool HasAssociations => _typeAssociations != null && _typeAssociations.Any();

            /// <summary>
            /// Associates (binds) each association into the model, using the factory to produce actual navigation properties
            /// </summary>
            /// <param name="model"></param>
            public void BindProperties(EdmModel model)
            {
                // The method returns before checking model, so a null model is only rejected when
                // there are associations to bind.
                if (!HasAssociations) { return; }
                if (model == null) { throw new ArgumentNullException(nameof(model)); }

                IEdmEntityContainer container = model.FindDeclaredEntityContainer("ODataService");
                if (container == null)
                {
                    // All bindings target the "ODataService" container. The method throws if the
                    // model does not declare that container.
                    throw ExceptionHelper.InvalidODataSchema(Properties.Resources.exEntityContainerNotFound, "ODataService");
                }
                foreach (KeyValuePair<EdmEntityType, IEnumerable<AssociationFacade>> typeAssociations in _typeAssociations)
                {
                    // Binds the association as navigation properties, based on the type
                    foreach (AssociationFacade association in typeAssociations.Value)
                    {
                    // Every association shares the same set instance of conflicting plural names.
                    // That set must be assigned before BindAssociation runs.
                    association.ConflictingPluralSmartObjectNames = _conflictingPluralSmartObjectNames;
                        association.BindAssociation(container, typeAssociations.Key);
                    }
                }
            }
        }
}
