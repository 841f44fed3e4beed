/*
 * Turns association definitions into service broker store association records, one record per
 * definition. The public overload converts a whole sequence by calling the private overload for
 * each item. The private overload fills the record's names and GUIDs, orients both ends of the
 * association, and then builds one property pair per associated property. ManyToOne definitions
 * are stored as OneToMany with both ends swapped. Their property pairs are flipped the same way,
 * so each stored association reads in one direction.
 */
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.ServiceBrokerStore.Model;

namespace SourceCode.SmartObjects.Runtime
{
    internal static class
        SmartObjectAssociationConverter
    {
        internal static IEnumerable<SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObjectAssociation> CreateFrom(
            IEnumerable<AssociationDefinition> associationDefinitions
        )
        {
            // ToArray converts every definition immediately. An exception from one bad definition
            // is raised here, not later while the caller enumerates the result.
            return associationDefinitions.Select(i => CreateFrom(i)).ToArray();
        }

        private static
            SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObjectAssociation
            CreateFrom(AssociationDefinition associationDefinitions)
        {
            // AssociationObjectExtender may be null, and then both service-extend fields stay
            // null. AssociationDisplay is read without a check.
            var serviceBrokerAssociation =
                new
                    SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObjectAssociation
                    {
                        AssociationName = associationDefinitions.Name,

                        CompositeSmartObjectGuid =
                            associationDefinitions.CompositeObjectGuid,

                        CompositeSmartObjectName =
                            associationDefinitions.CompositeObject,

                        DisplayName =
                            associationDefinitions.AssociationDisplay.DisplayName,

                        Description =
                            associationDefinitions.AssociationDisplay.Description,

                        ServiceExtendObjectServiceInstanceGuid =
                            associationDefinitions.AssociationObjectExtender
                                ?.ServiceGuid,

                        ServiceExtendObjectName =
                            associationDefinitions.AssociationObjectExtender?.Name
                    };

            // A ManyToOne definition is stored as its OneToMany mirror. For example, a definition
            // on Order (SmartObjectDefinition) pointing to Customer (SmartObjectName) is stored
            // with Customer as the SmartObject and Order as the reference.
            if (associationDefinitions.AssociationType ==
                SourceCode.SmartObjects.AssociationType.ManyToOne)
            {
                serviceBrokerAssociation.AssociationType =
                    SourceCode.SmartObjects.AssociationType.OneToMany;
                //Reverse Reference
                serviceBrokerAssociation.RefSmartObjectName =
                    associationDefinitions.SmartObjectDefinition.Name;
                serviceBrokerAssociation.RefSmartObjectGuid =
                    associationDefinitions.SmartObjectDefinition.Guid;
                serviceBrokerAssociation.SmartObjectName =
                    associationDefinitions.SmartObjectName;
                serviceBrokerAssociation.SmartObjectGuid =
                    associationDefinitions.Guid;
            }
            else
            {
                // Every other type is kept as is. The defining SmartObject is the SmartObject side
                // and the named target is the reference side.
                serviceBrokerAssociation.AssociationType =
                    associationDefinitions.AssociationType;
                serviceBrokerAssociation.RefSmartObjectName =
                    associationDefinitions.SmartObjectName;
                serviceBrokerAssociation.RefSmartObjectGuid =
                    associationDefinitions.Guid;
                serviceBrokerAssociation.SmartObjectName =
                    associationDefinitions.SmartObjectDefinition.Name;
                serviceBrokerAssociation.SmartObjectGuid =
                    associationDefinitions.SmartObjectDefinition.Guid;
            }

            foreach (var associatedProp in associationDefinitions.AssociatedProperties)
            {
                var prop = new SourceCode.SmartObjects.ServiceBrokerStore.Model.
                    SmartObjectAssociationProperty();

                // The property direction follows the same swap as above: ManyToOne maps Name to
                // MapTo, and every other type maps MapTo to Name. CompositeProperty is only copied
                // in the non-swapped case.
                if (associationDefinitions.AssociationType ==
                    SourceCode.SmartObjects.AssociationType.ManyToOne)
                {
                    prop.From = associatedProp.Name;
                    prop.To = associatedProp.MapTo;
                }
                else
                {
                    prop.From = associatedProp.MapTo;
                    prop.To = associatedProp.Name;
                    prop.CompositeProperty = associatedProp.CompositeProperty;
                }

                // These GUIDs are read back from the record after the branch above has already
                // oriented it. That keeps every property consistent with the stored direction, and
                // it is why this loop must run after that branch.
                prop.SmartObjectGuid = serviceBrokerAssociation.SmartObjectGuid;
                prop.RefSmartObjectGuid = serviceBrokerAssociation.RefSmartObjectGuid;
                serviceBrokerAssociation.Properties.Add(prop);
            }

            return serviceBrokerAssociation;
        }
    }
}
