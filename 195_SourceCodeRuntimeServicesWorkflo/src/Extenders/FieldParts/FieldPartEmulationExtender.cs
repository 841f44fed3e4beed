/*
 * Two workflow extenders turn persisted design objects, destinations and artifact library field
 * parts, into complex types during shredding and write type-model edits back into those objects
 * during altering. Each Shred reads one value from the object and returns early if it is missing.
 * It then registers a completion callback that builds a ComplexType referencing an identity or
 * environment field found in the shred context. Alter goes the other way: a forced update copies
 * the referenced identity's name into the destination value, and renaming an artifact reference
 * rewrites FieldName. SearchForEnvironmentFieldPart is a static lookup that retries without its
 * base-type hint when the first search finds nothing.
 */
using System;
using System.Linq;

using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;
using SourceCode.PersistableObjects.Dom;
using SourceCode.Runtime.Services.PersistableObjects;
using SourceCode.Runtime.Services.Extensibility;
using SourceCode.Workflow.Design.SimpleRules;

using PBCore = SourceCode.Workflow.Design;

namespace SourceCode.Runtime.Services.Workflow.Extenders.FieldParts
{
    #region DestinationFieldPart
    /// <summary>
    /// Maps a SimpleRules Destination to a DestinationFieldPart type whose content is either its
    /// child items or one reference to a user, group or role.
    /// </summary>
    [WorkflowExtenderExport()]
    [HandlesPoType("SourceCode.Workflow.Design.SimpleRules.Destination", "SourceCode.Workflow.Design, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d")]
    [HandlesType("DestinationFieldPart", "urn:SourceCode/Workflow", "FieldPart", "urn:SourceCode/Workflow")]
    class DestinationFieldPartEmulationExtender : FieldPartExtenderBase
    {
        protected override void Shred(PoShredInformation information, TypeRef typeRef)
        {
            var shredContext = information.PoShredContext;

            // Walks Value/Parts/ValueTypePart/Value; only exactly one value is handled, so zero or
            // several values leave this object unshredded here.
            var valueTypePartValues = ((PoContainer)information.PoObject).Properties("Value").Properties("Parts").Properties("ValueTypePart").Properties("Value").Values<PoObject>();
            if (valueTypePartValues.Count() != 1)
            {
                return;
            }

            // The single value is read as the identity name, and an empty name also ends
            // shredding.
            var identityName = (string)valueTypePartValues.FirstOrDefault();
            if (string.IsNullOrEmpty(identityName))
                return;

            // Children are collected before the callback and captured by it, so completion works
            // from this list.
            var children = information.GetChildren();

            information.CompletesWith(si =>
            {
                var complexType = new ComplexType(typeRef.Name, typeRef.Namespace, typeRef.BaseType);
                // With no children the type is marked as a forced update and receives an identity
                // reference; otherwise the children alone make up its content.
                if (children.Count() == 0)
                {
                    complexType.ForceUpdate();
                    TypeRef identity = null;

                    // Lookups run in the order User, Group, Role and stop at the first hit, so a
                    // name that exists as both a user and a group resolves to the user.
                    identity = SearchForIdentity(shredContext, identityName, "User") ??
                               SearchForIdentity(shredContext, identityName, "Group") ??
                               SearchForIdentity(shredContext, identityName, "Role");

                    if (identity != null)
                    {
                        // Users, groups and identities without a base type become optional
                        // references, while a role keeps its Required value as found.
                        if (identity.BaseType == null || identity.BaseType.Name == "User" || identity.BaseType.Name == "Group")
                            identity.Required = false;

                        complexType.References.Add(identity);
                    }
                }
                else
                {
                    children.AddTo(complexType);
                }
                return complexType;
            }
            );
        }

        /// <summary>
        /// Builds a search probe: ("Sales", "Group") gives Sales in
        /// urn:SourceCode/Identities/Groups with base chain Group then Identity; any other type
        /// string returns null.
        /// </summary>
        private TypeRef CreateIdentity(string name, string type)
        {
            string typeNamespace = "urn:SourceCode/Identities/";
            var baseTypeRef = new TypeRef("Identity", "urn:SourceCode/Identities", null);
            switch (type)
            {
                case "User":
                    typeNamespace += "Users";
                    baseTypeRef = new TypeRef("User", "urn:SourceCode/Identities", baseTypeRef);
                    break;
                case "Role":
                    typeNamespace += "Roles";
                    baseTypeRef = new TypeRef("Role", "urn:SourceCode/Identities", baseTypeRef);
                    break;
                case "Group":
                    typeNamespace += "Groups";
                    baseTypeRef = new TypeRef("Group", "urn:SourceCode/Identities", baseTypeRef);
                    break;
                default:
                    return null;
            }
            return new TypeRef(name, typeNamespace, baseTypeRef);
        }

        private TypeRef SearchForIdentity(PoShredContext context, string name, string type)
        {
            // A match counts only if its name equals the requested name ignoring case.
            var match = context.FindItem<TypeRef>(CreateIdentity(name, type));
            if (match != null && string.Equals(match.Name, name, StringComparison.OrdinalIgnoreCase))
                return match;

            return null;
        }

        /// <summary>
        /// On a forced update, the first TypeRef reference of the parent complex type is written
        /// back as the ValueTypePart value. If that value is not single, the method returns before
        /// base.Alter runs.
        /// </summary>
        public override void Alter(PoAlterInformation alterInfo)
        {
            var alterContext = alterInfo.AlterContext;

            var complexType = alterInfo.ChangedItem.GetParentOfType<ComplexType>();
            if ((alterInfo.ChangedItem as Property).IsForcedUpdate())
            {
                var referenceItem = complexType.References.OfType<TypeRef>().FirstOrDefault();
                if (referenceItem != null)
                {
                    var valueTypePartValues = ((PoContainer)alterInfo.Replacement).Properties("Value").Properties("Parts").Properties("ValueTypePart").Properties("Value").Values<PoObject>();
                    if (valueTypePartValues.Count() != 1)
                    {
                        return;
                    }
                    valueTypePartValues.First().Value = referenceItem.Name;
                }
            }

            base.Alter(alterInfo);
        }

        /// <summary>
        /// Places DestinationFieldPart between this type and the base chain from
        /// FieldPartExtenderBase.
        /// </summary>
        protected override TypeRef CreateBaseType()
        {
            return new TypeRef("DestinationFieldPart", "urn:SourceCode/Workflow", base.CreateBaseType());
        }
    }
    #endregion

    #region ArtifactLibraryFieldPart
    [WorkflowExtenderExport()]
    [HandlesPoType("SourceCode.Workflow.Design.ArtifactLibraryFieldPart", "SourceCode.Workflow.Design, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d")]
    [HandlesType("ArtifactFieldPart", "urn:SourceCode/Workflow", "FieldPart", "urn:SourceCode/Workflow")]
    class ArtifactLibraryFieldPartExtender : FieldPartExtenderBase
    {
        /// <summary>
        /// Namespace shared by the probe types built in Shred and in SearchForEnvironmentFieldPart.
        /// </summary>
        private const string EnvironmentSettingsNamespace = "urn:SourceCode/EnvironmentSettings/Fields";

        protected override void Shred(PoShredInformation information, TypeRef typeRef)
        {
            var shredContext = information.PoShredContext;
            var poObject = information.PoObject;

            // FieldName names the environment field to reference; without it nothing is shredded.
            var fieldValue = (string)((PoContainer)poObject).PropertyValue("FieldName");
            if (string.IsNullOrEmpty(fieldValue))
            {
                return;
            }

            information.GetChildren();

            information.CompletesWith(si =>
            {
                var complexType = new ComplexType(typeRef.Name, typeRef.Namespace, typeRef.BaseType);


                // An existing Field type is preferred; if none is found, a new TypeRef with the
                // same name and namespace is created, so the complex type always gets exactly one
                // reference.
                TypeRef reference = shredContext.FindItem<TypeRef>(new TypeRef(fieldValue, EnvironmentSettingsNamespace, new TypeRef("Field", "urn:SourceCode/EnvironmentSettings", null)))
                                      ?? new TypeRef(fieldValue, EnvironmentSettingsNamespace, new TypeRef("Field", "urn:SourceCode/EnvironmentSettings"));

                complexType.References.Add(reference);

                return complexType;
            }
            );
        }

        /// <summary>
        /// Only property changes to Name are acted on; every other change is ignored and base.Alter
        /// is not called.
        /// </summary>
        public override void Alter(PoAlterInformation alterInfo)
        {
            var change = alterInfo.Change;
            switch (change.Type)
            {
                case ChangeType.PropertyChange:
                    {
                        var propertyChange = (PropertyChangeInstruction)change;
                        if (propertyChange.Property.Name == "Name")
                        {
                            Rename(alterInfo);
                        }
                    }
                    break;
            }
        }

        private void Rename(PoAlterInformation alterInfo)
        {
            var propertyChange = (PropertyChangeInstruction)alterInfo.Change;

            // We are only looking for TypeRefs.
            var typeRef = alterInfo.ChangedItem as TypeRef;
            if (typeRef == null)
                return;

            // And only interested in references for children of an ArtifactFieldPart.
            if (typeRef.Association != AssociationType.Reference)
                return;

            // The owning complex type must derive from ArtifactFieldPart, so that references in
            // other types are not touched.
            var complexType = typeRef.GetParentOfType<ComplexType>();
            if (!complexType.IsInheritedFrom("ArtifactFieldPart", "urn:SourceCode/Workflow"))
                return;

            // FieldName's content is replaced with the new name, keeping the persisted object in
            // step with the renamed reference.
            var fieldName = ((PoContainer)alterInfo.Replacement).Property("FieldName");
            ((PoContainer)fieldName).Clear();
            ((PoContainer)fieldName).Append(new PoValue(propertyChange.NewValue));
        }

        protected override TypeRef CreateBaseType()
        {
            return new TypeRef("ArtifactFieldPart", "urn:SourceCode/Workflow", base.CreateBaseType());
        }

        /// <summary>
        /// Searches for an environment field whose Guid FieldValue equals fieldValue, with any type
        /// name ("*") under the given base type. A hint that finds nothing is retried once with
        /// "Field". A failure with no hint returns null.
        /// </summary>
        public static TypeRef SearchForEnvironmentFieldPart(PoContextBase context, string fieldValue, string baseTypeHint)
        {
            if (string.IsNullOrEmpty(fieldValue))
                return null;

            // Find the Environment field this is for.
            var result = new PropertyRef(new TypeRef("*", EnvironmentSettingsNamespace, new TypeRef(baseTypeHint ?? "Field", "urn:SourceCode/EnvironmentSettings")), 
                                        "FieldValue", 
                                        new TypeRef(DataType.Guid),
                                        new ValueRef(fieldValue));

            result = context.FindItem<PropertyRef>(result);
            if (result == null || result.Target == null)
            {
                // Attempt to search for something else:
                if (baseTypeHint != null)
                    return SearchForEnvironmentFieldPart(context, fieldValue, null);

                return null;
            }

            // Yields null when the found property's target is not a TypeRef.
            return result.Target as TypeRef;
        }
    }
    #endregion
}
