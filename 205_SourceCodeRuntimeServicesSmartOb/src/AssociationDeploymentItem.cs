/*
 * Handles the SmartObject association item type for deployment and lookup. DeployItem reads a
 * SmartObject definition from a stream and matches it to the types resolved from the incoming
 * ComplexType. It rewrites the names and Guids of the owning, result and composite SmartObjects,
 * along with the service metadata and the property mappings, then passes the definition to
 * ServerLayer.DeployAssociation. Find, GetItem and GetItemDefinition locate an association by
 * first resolving the SmartObject that holds it. GetComplexItem then describes the association as
 * a ComplexType, and the requested flags decide whether definition members, references or a hashed
 * file definition are attached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;
using SourceCode.ComponentModel.Design;
using SourceCode.IO;
using System.Xml;

namespace SourceCode.Runtime.Services.SmartObjects
{
    class AssociationDeploymentItem : DeploymentItemBase
    {
        public AssociationDeploymentItem(RuntimeService runtimeService)
            : base((RuntimeService)runtimeService, SourceCode.Runtime.Services.SmartObjects.DeploymentItemType.Association)
        {
        }
        /// <summary>
        /// The stream holds a whole SmartObject definition, not only the association. The method
        /// returns Success whenever it finishes without an exception.
        /// </summary>
        public override DeploymentResult DeployItem(IQueryContext queryContext, Stream stream, ComplexType complexType)
        {
            SmartObjectDefinition SmartObjectDefinition = new SmartObjectDefinition();
            using (XmlTextReader xml = new XmlTextReader(stream))
            {
                SmartObjectDefinition.ReadXml(xml);
            }
            // Resolves the owning SmartObject by name and Guid; when nothing is found, the
            // definition keeps the name, Guid and display name read from the stream.
            ComplexType complexTypeForAssociation = complexType.GetReferenceComplexType(queryContext, new TypeRef(SmartObjectDefinition.Name, "urn:SourceCode/SmartObjects/SmartObject", new TypeRef("SmartObject", "urn:SourceCode/SmartObjects")), SmartObjectDefinition.Guid);
            if (complexTypeForAssociation != null)
            {
                // The Guid starts as the resolved type's default and is then moved along every
                // change instruction whose old value equals the current Guid. Example: with a
                // default of A and instructions A→B then B→C, in that order, A becomes B and then
                // C. The order of the instructions matters, because each one is compared with the
                // Guid as already updated.
                Guid SmartObjVersion = complexTypeForAssociation.GetDefaultMemberValue<Guid>("Guid");
                foreach (PropertyRef prop in complexType.References.OfType<PropertyRef>().Where(x => x.Name.Equals("Guid", StringComparison.OrdinalIgnoreCase)))
                {
                    foreach (PropertyChangeInstruction propertyChangeInstruction in prop.Value.GetChanges().OfType<PropertyChangeInstruction>())
                    {
                        if (propertyChangeInstruction.NewValue != null && propertyChangeInstruction.NewValue is ValueRef && propertyChangeInstruction.OldValue != null && propertyChangeInstruction.OldValue is ValueRef && ((ValueRef)propertyChangeInstruction.OldValue).Value.Equals(SmartObjVersion))
                        {
                            SmartObjVersion = new Guid(((ValueRef)propertyChangeInstruction.NewValue).Value.ToString());
                        }
                    }
                }
                SmartObjectDefinition.Name = complexTypeForAssociation.Name;
                SmartObjectDefinition.Guid = SmartObjVersion;
                SmartObjectDefinition.DisplayName = complexTypeForAssociation.DisplayName;
            }
            // Only the first association in the definition is renamed and deployed.
            AssociationDefinition Association = SmartObjectDefinition.Associations[0];
            Association.Name = complexType.Name;
            Association.AssociationDisplay.DisplayName = complexType.DisplayName;
            // Resolves the association's result SmartObject the same way, using the Guid stored on
            // the association.
            ComplexType complexTypeForResult = complexType.GetReferenceComplexType(queryContext, new TypeRef(Association.SmartObjectName, "urn:SourceCode/SmartObjects/SmartObject", new TypeRef("SmartObject", "urn:SourceCode/SmartObjects")), Association.Guid);
            if (complexTypeForResult != null)
            {
                Guid ResultSmartObjVersion = complexTypeForResult.GetDefaultMemberValue<Guid>("Guid");
                foreach (PropertyRef prop in complexType.References.OfType<PropertyRef>().Where(x => x.Name.Equals("Guid", StringComparison.OrdinalIgnoreCase)))
                {
                    // Unlike the owner loop above, this reads the change instructions from the
                    // PropertyRef itself rather than from its Value.
                    foreach (PropertyChangeInstruction propertyChangeInstruction in prop.GetChanges().OfType<PropertyChangeInstruction>())
                    {
                        if (propertyChangeInstruction.NewValue != null && propertyChangeInstruction.NewValue is ValueRef && propertyChangeInstruction.OldValue != null && propertyChangeInstruction.OldValue is ValueRef && ((ValueRef)propertyChangeInstruction.OldValue).Value.Equals(ResultSmartObjVersion))
                        {
                            ResultSmartObjVersion = new Guid(((ValueRef)propertyChangeInstruction.NewValue).Value.ToString());
                        }
                    }
                }
                Association.SmartObjectName = complexTypeForResult.Name;
                Association.Guid = ResultSmartObjVersion;
                Association.DisplayName = complexTypeForResult.DisplayName;
                //replace service object name
                ServiceElementDefinition serviceObjectElementSet;
                // When a serviceobject element exists, its value becomes the name of the first
                // referenced type that inherits from ServiceObject. It is left alone when no such
                // type exists or the name already matches.
                serviceObjectElementSet = Association.Metadata.ServiceElements["serviceobject"];
                if (serviceObjectElementSet != null)
                {
                    TypeRef serviceObjectTypeRef = complexTypeForResult.References.OfType<TypeRef>().Where(x => x.IsInheritedFrom("ServiceObject", "urn:SourceCode/SmartObjects")).FirstOrDefault();
                    if ((serviceObjectTypeRef != null) && (!serviceObjectElementSet.Value.Equals(serviceObjectTypeRef.Name)))
                    {
                        serviceObjectElementSet.Value = serviceObjectTypeRef.Name;
                    }
                }
                //replace service instance metadata
                serviceObjectElementSet = Association.Metadata.ServiceElements["serviceinstance"];
                if (serviceObjectElementSet != null)
                {
                    TypeRef serviceInstanceTypeRef = complexTypeForResult.References.OfType<TypeRef>().Where(x => x.IsInheritedFrom("Service Instance", "urn:SourceCode/SmartObjects")).FirstOrDefault();
                    ComplexType serviceInstanceType = queryContext.GetItem(GetItemOptions.Create(serviceInstanceTypeRef)).Result as ComplexType;
                    if (serviceInstanceType != null)
                    {
                        Property serviceInstanceGuidProperty = serviceInstanceType.GetMember<Property>("Guid");
                        if ((serviceInstanceGuidProperty != null) && (serviceInstanceGuidProperty.Value != null))
                        {
                            serviceObjectElementSet.Value = serviceInstanceGuidProperty.GetValue();
                        }
                    }
                }
                //change association property mapping
                foreach (PropertyRef prop in complexType.References.OfType<PropertyRef>())
                {
                    // Only changes to a property's Name are used here; each old/new pair renames
                    // the matching association mappings.
                    IEnumerable<PropertyChangeInstruction> propertyChangeInstructions = prop.GetChanges().OfType<PropertyChangeInstruction>().Where(x => x.Property.Name.Equals("Name", StringComparison.OrdinalIgnoreCase));
                    if (propertyChangeInstructions.Any())
                    {
                        foreach (PropertyChangeInstruction propertyChangeInstruction in propertyChangeInstructions)
                        {
                            UpdateAssociationProperty(Association, propertyChangeInstruction.OldValue.ToString(), propertyChangeInstruction.NewValue.ToString());
                        }
                    }
                }
            }
            // An empty CompositeObjectGuid means there is no composite object, so no lookup is
            // made. When one is found, its Guid is taken as-is from the default member value, with
            // no change instructions applied.
            if (Association.CompositeObjectGuid != Guid.Empty)
            {
                ComplexType complexTypeForComposite = complexType.GetReferenceComplexType(queryContext, new TypeRef(Association.CompositeObject, "urn:SourceCode/SmartObjects/SmartObject", new TypeRef("SmartObject", "urn:SourceCode/SmartObjects")), Association.CompositeObjectGuid);
                if (complexTypeForComposite != null)
                {
                    Association.CompositeObject = complexTypeForComposite.Name;
                    Association.CompositeObjectGuid = complexTypeForComposite.GetDefaultMemberValue<Guid>("Guid");
                }
            }
            ServerLayer.DeployAssociation(SmartObjectDefinition);
            return new DeploymentResult(DeploymentResultStatus.Success);
        }

        /// <summary>
        /// Name and MapTo are checked separately and case-insensitively. Example: renaming "id" to
        /// "key" changes a mapping with Name "ID" and MapTo "Id" in both fields, while a mapping
        /// with only MapTo "id" changes only MapTo.
        /// </summary>
        private void UpdateAssociationProperty(AssociationDefinition association, string oldName, string newName)
        {
            foreach (IAssociatedProperty prop in association.AssociatedProperties)
            {
                if (prop.Name.Equals(oldName, StringComparison.OrdinalIgnoreCase))
                {
                    prop.Name = newName;
                }
                if (prop.MapTo.Equals(oldName, StringComparison.OrdinalIgnoreCase))
                {
                    prop.MapTo = newName;
                }
            }
        }
        /// <summary>
        /// Runs lazily because it is an iterator, so no ServerLayer call happens until the result
        /// is enumerated. A name containing "*" scans every consistent association through FindAll.
        /// Any other name first resolves its owning SmartObject, and yields nothing when that
        /// SmartObject is unknown.
        /// </summary>
        public override IEnumerable<TypeRef> Find(TypeRef typeRef)
        {
            string associationName = typeRef.Name;
            if (associationName.Contains("*"))
            {
                foreach (TypeRef item in FindAll())
                {
                    if (item.Name.WildcardCompare(associationName))
                        yield return item;
                }
            }
            else
            {
                string smartObjectName = ServerLayer.GetAssociationSmartObjectName(associationName);
                if (string.IsNullOrEmpty(smartObjectName))
                    yield break;

                ISmartObjectDefinition smartObject = ServerLayer.GetSmartObjectDefinition(smartObjectName, SmartObjectDefinitionOptions.Cached);
                if (smartObject == null)
                    yield break;

                foreach (IAssociationDefinition association in ServerLayer.GetDeploymentAssociations(smartObject))
                {
                    // Inconsistent associations are never returned, matching FindAll and
                    // GetComplexItem.
                    if (association.IsConsistent(ServerLayer) && association.Name.WildcardCompare(associationName))
                    {
                        yield return new TypeRef(association.Name, "urn:SourceCode/SmartObjects/Association", new TypeRef("SmartObject Association", "urn:SourceCode/SmartObjects"));
                    }
                }
            }
        }

        public override ComplexType GetItem(GetItemOptions getOptions)
        {
            // Assumes getOptions.Item is a TypeRef; any other item type throws on the cast.
            string name = ((TypeRef)getOptions.Item).Name;

            string smartObjectName = ServerLayer.GetAssociationSmartObjectName(name);
            if (string.IsNullOrEmpty(smartObjectName))
                return null;
            // Uses the Direct option, while Find and GetItemDefinition use Cached.
            ISmartObjectDefinition smartObject = ServerLayer.GetSmartObjectDefinition(smartObjectName, SmartObjectDefinitionOptions.Direct);
            return GetComplexItem(smartObject, name, getOptions);
        }

        /// <summary>
        /// Returns null when no SmartObject holds an association of that name. Otherwise it returns
        /// the owning SmartObject's definition stream with the association included.
        /// </summary>
        public override Stream GetItemDefinition(TypeRef typeRef)
        {
            string name = typeRef.Name;

            string smartObjectName = ServerLayer.GetAssociationSmartObjectName(name);
            if (string.IsNullOrEmpty(smartObjectName))
                return null;

            ISmartObjectDefinition smartObject = ServerLayer.GetSmartObjectDefinition(smartObjectName, SmartObjectDefinitionOptions.Cached);
            return smartObject.GetDefinitionWithAssociation(name);
        }

        /// <summary>
        /// Walks the associations of every SmartObject and yields a TypeRef only for the consistent
        /// ones.
        /// </summary>
        private IEnumerable<TypeRef> FindAll()
        {
            IEnumerable<ISmartObjectDefinition> smartObjects = ServerLayer.GetSmartObjectDefinitions(SmartObjectDefinitionOptions.Direct);
            foreach (ISmartObjectDefinition smartObject in smartObjects)
            {
                foreach (IAssociationDefinition association in ServerLayer.GetDeploymentAssociations(smartObject))
                {
                    if (association.IsConsistent(ServerLayer))
                    {
                        yield return new TypeRef(association.Name, "urn:SourceCode/SmartObjects/Association", new TypeRef("SmartObject Association", "urn:SourceCode/SmartObjects"));
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for an unknown SmartObject, a missing association or an inconsistent one.
        /// GetOptionFlags.Definition adds an immutable AssociationType member and a file definition
        /// identified by a SHA of the content. GetOptionFlags.References adds references to related
        /// types.
        /// </summary>
        private ComplexType GetComplexItem(ISmartObjectDefinition smartObject, string associationName, GetItemOptions getOptions)
        {
            if (smartObject == null)
                return null;

            IAssociationDefinition association = ServerLayer.GetDeploymentAssociationByName(smartObject, associationName);

            if (association == null || !association.IsConsistent(ServerLayer))
                return null;

            ComplexType complexType = new ComplexType(associationName, "urn:SourceCode/SmartObjects/Association", new TypeRef("SmartObject Association", "urn:SourceCode/SmartObjects"));
            complexType.DisplayName = association.DisplayName;

            if (getOptions.Contains(GetOptionFlags.Definition))
            {
                Property associationType = new Property("AssociationType", Namespaces.GetAssociationMemberNamespace(associationName), new TypeRef(DataType.Text), AssignableModifiers.Immutable, new ValueRef(DataType.Text, association.AssociationType.ToString()));
                complexType.Members.Add(associationType);
            }

            if (getOptions.Contains(GetOptionFlags.References))
            {
                // For associations other than many-to-many, references describe both ends. Result
                // SmartObject properties are matched by each mapping's Name, and owning
                // SmartObject properties are matched by its MapTo. Each end also gets a Guid
                // reference.
                if (association.AssociationType != AssociationType.ManyToMany)
                {
                    ComplexType resultComplexType = new ComplexType(association.SmartObjectName, "urn:SourceCode/SmartObjects/SmartObject", new TypeRef("SmartObject", "urn:SourceCode/SmartObjects"));

                    ISmartObjectDefinition resultSmartObject = ServerLayer.GetSmartObjectDefinition(association.SmartObjectName, SmartObjectDefinitionOptions.Direct);
                    foreach (IAssociatedProperty associatedProperty in ServerLayer.GetAssociationProperties(association))
                    {
                        // A mapping whose Name has no case-insensitive match among the result
                        // SmartObject's properties adds no reference.
                        ISmartPropertyDefinition smartProperty = resultSmartObject.Properties.Where(x => x.Name.Equals(associatedProperty.Name, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                        if (smartProperty != null)
                        {
                            PropertyDefinitionType propertyType = smartProperty.Type;
                            PropertyRef complexTypeProperty = new PropertyRef(resultComplexType, associatedProperty.Name, Namespaces.GetSmartPropertyNamespace(resultComplexType.Name), propertyType.GetReturnType(), null);
                            complexType.AddReference(complexTypeProperty);
                        }
                    }
                    // This Guid reference uses the name that DeployItem filters on when it looks
                    // for Guid change instructions.
                    PropertyRef resultProperty = new PropertyRef(resultComplexType, "Guid", Namespaces.GetSmartObjectMemberNamespace(resultComplexType.Name), new TypeRef(DataType.Guid), new ValueRef(resultSmartObject.Guid));
                    complexType.References.Add(resultProperty);

                    ComplexType compositeObjectType = new ComplexType(smartObject.Name, "urn:SourceCode/SmartObjects/SmartObject", new TypeRef("SmartObject", "urn:SourceCode/SmartObjects"));
                    foreach (IAssociatedProperty associatedProperty in ServerLayer.GetAssociationProperties(association))
                    {
                        ISmartPropertyDefinition smartProperty = smartObject.Properties.Where(x => x.Name.Equals(associatedProperty.MapTo, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                        if (smartProperty != null)
                        {
                            PropertyRef compositeObjectProperty = new PropertyRef(compositeObjectType, associatedProperty.MapTo, Namespaces.GetSmartPropertyNamespace(compositeObjectType.Name), smartProperty.Type.GetReturnType(), null);
                            complexType.AddReference(compositeObjectProperty);

                        }
                    }
                    PropertyRef compositeObjectProp = new PropertyRef(compositeObjectType, "Guid", Namespaces.GetSmartObjectMemberNamespace(compositeObjectType.Name), new TypeRef(DataType.Guid), new ValueRef(smartObject.Guid));
                    complexType.References.Add(compositeObjectProp);
                }
                else
                {
                    // A many-to-many association references the composite object's associations
                    // whose CompositeAssociation equals this association's name, using a
                    // case-sensitive comparison.
                    ISmartObjectDefinition compositeObject = ServerLayer.GetSmartObjectDefinition(association.CompositeObject, SmartObjectDefinitionOptions.Cached);
                    foreach (IAssociationDefinition otherAssociation in ServerLayer.GetDeploymentAssociations(compositeObject))
                    {
                        if (string.Compare(otherAssociation.CompositeAssociation, association.Name) == 0)
                        {
                            TypeRef associationRef = new TypeRef(otherAssociation.Name, "urn:SourceCode/SmartObjects/Association", new TypeRef("SmartObject Association", "urn:SourceCode/SmartObjects"));
                            complexType.AddReference(associationRef);
                        }
                    }

                }


            }

            if (getOptions.Contains(GetOptionFlags.Definition))
            {
                // The SmartObject is marked not extendible before its association definition is
                // streamed.
                smartObject.IsExtendible = false;
                using (Stream associationContent = smartObject.GetDefinitionWithAssociation(associationName))
                {
                    // Example: for namespace N and name A, the file item's namespace is built from
                    // N and A with "FileDefinitions" added. Only the content's SHA is stored, and
                    // the stream is disposed once the hash is computed.
                    FormalNamespace determinedNamespace = new FormalNamespace(new FormalNamespace(complexType.Namespace, complexType.Name), "FileDefinitions");
                    complexType.Definition = new FileItem(complexType.Name, determinedNamespace.ToString(), associationContent.ComputeSHA());
                }
            }
            // Every returned association type is marked serializable, whichever flags were
            // requested.
            complexType.Flags |= ComplexTypeFlags.Serializable;
            return complexType;
        }
    }
}
