using Microsoft.OData.Edm;
using SmartObjectService.Web.Exceptions;
using SmartObjectService.Web.Models;
using SmartObjectService.Web.Properties;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SmartObjectService.Web.OData
{
    /// <summary>
    /// Holds the associations of each entity type until the model's entity container exists, then
    /// binds them.
    /// </summary>
    internal class ODataNavigationMapper
    {
        #region " Ctor(s) "

        public ODataNavigationMapper()
            : this(null)
        {
        }

        #endregion

        #region " Private Instance Members "

        /// <summary>
        /// Keys are entity type instances, so adding the same type twice throws in Add.
        /// </summary>
        private readonly IDictionary<EdmEntityType, IEnumerable<AssociationFacade>> _typeAssociations
             = new Dictionary<EdmEntityType, IEnumerable<AssociationFacade>>();

        // SO plural names that conflict with other SOs - either be the singular name of the SO, or a similar Service Object name
        // For example SO Names:
        // - A (Folders > plural name is conflicting)
        // - B (Folders > plural name is not conflicting)
        // - C (Files > plural name is not conflicting)
        // - D (Folders > plural name is conflicting)
        // - E AKA Service Object (Folders > plural name is conflicting) > has a Service Object which is tied to D
        // - F AKA Service Object (Files   > plural name is not conflicting) > has a Service Object which is tied to C
        // - G AKA Service Object (Signals > plural name is not conflicting)
        // - This set of conflicting names would be: ["folders"]
        private readonly HashSet<string> _conflictingPluralSmartObjectNames;

        #endregion

        #region " Public Instance Members "

        public ODataNavigationMapper(HashSet<string> conflictingPluralSmartObjectNames)
        {
            // A null set is replaced with an empty one so the associations never receive null.
            _conflictingPluralSmartObjectNames = conflictingPluralSmartObjectNames ?? new HashSet<string>();
        }

        public void Add(EdmEntityType type, IEnumerable<AssociationFacade> associations)
        {
            _typeAssociations.Add(type, associations);
        }

        public bool HasAssociations => _typeAssociations != null && _typeAssociations.Any();

        public void BindProperties(EdmModel model)
        {
            // When there are no associations, the model is neither checked nor required.
            if (!HasAssociations) return;

            if (model == null) throw new ArgumentNullException(nameof(model));
            // The container name must match the name used when the model was built, or binding
            // fails with a schema error.
            var container = model.FindEntityContainer("ODataService");
            if (container == null) throw Exceptions.ExceptionHelper.InvalidODataSchema(Resources.exEntityContainerNotFound, "ODataService");

            foreach (var kvp in _typeAssociations)
            {
                foreach (var assoc in kvp.Value)
                {
                    // Assign conflicting names
                    assoc.ConflictingPluralSmartObjectNames = _conflictingPluralSmartObjectNames;

                    // Bind association
                    assoc.BindAssociation(container, kvp.Key);
                }
            }
        }

        #endregion
    }
}
