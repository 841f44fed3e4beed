/*
 * Records which SmartObjects, service instances, fields and methods a smart wizard event refers
 * to, and rewrites the wizard data when one of those items changes. During shredding it reads the
 * event's wizard XML and the process-level ItemReferences XML field, resolves each discovered
 * mapping or control to a reference, and stores each reference in a child complex type under a
 * type built for the event. The child's name prefix (P_, S_, AD_, or none for field mappings) and
 * its base kind, chosen in CreateComplexType, connect the two phases. When a referenced item
 * changes, Alter picks a handler from that base kind, and AlterXmlEntry parses the P_/S_ name back
 * into the UniqueName used during shredding. Each handler then rewrites a value, a key or the
 * WizardXML property on the replacement object.
 */
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;
using SourceCode.PersistableObjects.Dom;
using SourceCode.Runtime.Services.Extensibility;
using SourceCode.Runtime.Services.PersistableObjects;
using SourceCode.Runtime.Services.Workflow;
using SourceCode.Runtime.Services.Workflow.Extenders;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace SourceCode.Runtime.Services.SmartWizards
{
    /// <summary>
    /// Registers the extender for the event item type in two assembly versions and for four type
    /// names in the smart wizard namespace.
    /// </summary>
    [WorkflowExtenderExport]
    [HandlesPoType("SourceCode.Workflow.SmartWizards.Design.JalteTecWizardEventItem", "SourceCode.Workflow.SmartWizards.Design, Version=1.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d")]
    [HandlesPoType("SourceCode.Workflow.SmartWizards.Design.JalteTecWizardEventItem", "SourceCode.Workflow.SmartWizards.Design, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d")]
    [HandlesType("SmartWizard", "urn:SourceCode/Workflow/SmartWizard")]
    [HandlesType("SmartWizardDictionaryEntry", "urn:SourceCode/Workflow/SmartWizard")]
    [HandlesType("SmartWizardXmlDictionaryEntry", "urn:SourceCode/Workflow/SmartWizard")]
    [HandlesType("SmartWizardGridDictionaryEntry", "urn:SourceCode/Workflow/SmartWizard")]
    class SmartWizardExtender
        : EventExtenderBase
    {
        /// <summary>
        /// Maps a method return-type name to its capitalized form, ignoring case. AlterXmlEntry
        /// looks names up here, and a name not in the map leaves the method type null, which
        /// UpdateValue then skips.
        /// </summary>
        static readonly IDictionary<string, string> _toCorrectMethodType = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "create", "Create" }, { "read", "Read" }, { "update", "Update" }, { "delete", "Delete" }, { "list", "List" }, { "execute", "Execute" }
        };
        // Handlers for particular types of items that might be embedded into the WizardXML nodes...
        static readonly IDictionary<string, Func<PoShredInformation, PoObject, IEnumerable<RefBase>>> _additionalShredders = new Dictionary<string, Func<PoShredInformation, PoObject, IEnumerable<RefBase>>>(StringComparer.Ordinal)
        {
            { "SiteUrl", ShredSiteUrl }, { "lblSiteUrl", ShredSiteUrl }
        };

        /// <summary>
        /// Places the SmartWizard type on top of whatever base type the base class builds, so the
        /// types made in Shred derive from it.
        /// </summary>
        protected override TypeRef CreateBaseType()
        {
            return new TypeRef("SmartWizard", "urn:SourceCode/Workflow/SmartWizard", base.CreateBaseType());
        }

        /// <summary>
        /// Builds the reference type for one wizard event. The actual work is deferred into a
        /// CompletesWith callback, which returns the finished complex type.
        /// </summary>
        protected override void Shred(PoShredInformation information, TypeRef typeRef)
        {
            // The SmartWizardContext sub-context supplies the wizard XML for the event object
            // being shredded.
            var context = ((PoContextBase)information.PoShredContext).GetSubContext(() => new SmartWizardContext());
            var wizardElement = context.GetSmartWizardXml(information.PoObject);

            // Walks from the object's document to Process/XmlFields/XmlField, keeps the entry
            // named ItemReferences with Process scope, and takes its first Value. The result is
            // null when there is no such field.
            string itemReferencesXmlData = (string)((PoContainer)((PoNode)information.PoObject).Document).Properties("Process").Properties("XmlFields").Properties("XmlField").Where(x => (string)x.PropertyValue("Name") == "ItemReferences" && (string)x.PropertyValue("Scope") == "Process").Properties("Value").Values().FirstOrDefault();
            // The "<null />" fallback keeps the parse well-formed, so a missing field yields an
            // empty root instead of an exception. This parse runs before the wizard XML null check
            // below.
            var itemReferencesXml = XDocument.Parse(itemReferencesXmlData ?? "<null />");

            // Without wizard XML, CompletesWith is never called and no reference type is produced.
            if (wizardElement == null)
                return;

            information.CompletesWith(ifo =>
            {
                // Children are added to this type as members, and it is returned as the shredded
                // result for the event.
                ComplexType dummyType = new ComplexType(typeRef.Name, typeRef.Namespace, typeRef.BaseType);

                // SmartObject mappings, which can use the ItemReferences XML, come first, followed
                // by controls. Each item's Reference is resolved here and then stored in one or
                // two child types.
                foreach (SmartWizardReferredItem referredItem in SmartWizardReferredItem.DiscoverSmartObjectMappings(ifo.PoObject, wizardElement, itemReferencesXml).Concat(SmartWizardReferredItem.DiscoverControls(ifo.PoObject, wizardElement)))
                {
                    switch (referredItem.Primary.Nature)
                    {
                        // Resolution order for a service instance: look up by Guid, then look up
                        // by name, then fall back to an unresolved reference. The Guid is
                        // preferred in that fallback, so the relationship is recorded even when
                        // nothing matches.
                        case SmartWizardReferredAssociationNature.ServiceInstanceGuid:
                        case SmartWizardReferredAssociationNature.ServiceInstanceName:
                            if (referredItem.Primary.Guid.HasValue)
                            {
                                referredItem.Reference = ifo.PoShredContext.FindItem<PropertyRef>(ReferenceBuilder.CreateServiceInstanceSearchReference(referredItem.Primary.Guid.Value, null, false));
                            }

                            // Checked again because the Guid lookup may not run, or FindItem may
                            // return null when nothing matches.
                            if (referredItem.Reference == null)
                            {
                                var siRef = ifo.PoShredContext.FindItem<TypeRef>(ReferenceBuilder.CreateServiceInstanceReference(referredItem.Primary.Value, null));
                                if (siRef != null)
                                    referredItem.Reference = siRef;
                            }

                            // Still unresolved, so a reference is built without a lookup. This
                            // keeps the dependency visible for later alteration.
                            if (referredItem.Reference == null)
                            {
                                if (referredItem.Primary.Guid.HasValue)
                                    referredItem.Reference = ReferenceBuilder.CreateServiceInstanceSearchReference(referredItem.Primary.Guid.Value, null, true);
                                else
                                    referredItem.Reference = ReferenceBuilder.CreateServiceInstanceReference(referredItem.Primary.Value, null);
                            }
                            break;

                        // Same three-step order as for service instances. The name is only used
                        // when it is non-empty, so an item with no Guid and an empty name keeps a
                        // null Reference and gets no P_ child.
                        case SmartWizardReferredAssociationNature.SmartObjectName:
                        case SmartWizardReferredAssociationNature.SmartObjectGuid:
                            if (referredItem.Primary.Guid.HasValue)
                            {
                                referredItem.Reference = ifo.PoShredContext.FindItem<PropertyRef>(ReferenceBuilder.CreateSmartObjectSearchReference(referredItem.Primary.Guid.Value, false));
                            }

                            if (referredItem.Reference == null && !String.IsNullOrEmpty(referredItem.Primary.Value))
                            {
                                var soRef = ifo.PoShredContext.FindItem<TypeRef>(ReferenceBuilder.CreateSmartObjectReference(referredItem.Primary.Value));
                                if (soRef != null)
                                    referredItem.Reference = soRef;
                            }

                            if (referredItem.Reference == null)
                            {
                                if (referredItem.Primary.Guid.HasValue)
                                    referredItem.Reference = ReferenceBuilder.CreateSmartObjectSearchReference(referredItem.Primary.Guid.Value, true);
                                else if (!String.IsNullOrEmpty(referredItem.Primary.Value))
                                    referredItem.Reference = ReferenceBuilder.CreateSmartObjectReference(referredItem.Primary.Value);
                            }
                            break;
                    }

                    // A field mapping produces a single child named exactly by UniqueName, with no
                    // prefix, holding a reference to the field on the resolved SmartObject.
                    if (referredItem.Field.Nature == SmartWizardReferredAssociationNature.SmartObjectFieldName && referredItem.Reference != null)
                    {
                        var propertyRef = ReferenceBuilder.CreateFieldReference((TypeRef)referredItem.Reference, referredItem.Field.Value);

                        // When the SmartObject definition can be loaded, the field's own member
                        // reference replaces the constructed one. A missing SmartObject or field
                        // keeps the constructed reference.
                        var so = ifo.PoShredContext.GetItem<ComplexType>((TypeRef)referredItem.Reference, GetOptionFlags.DoNotThrowOnInvalidItemId);
                        if (so != null)
                        {
                            var field = so.GetMember<Property>(referredItem.Field.Value);
                            if (field != null)
                                propertyRef = field.GetReference();
                        }

                        CreateComplexType(dummyType, referredItem.UniqueName, referredItem.Field.RepresentativeObject, referredItem.Field.RepresentativeNode, c => c.References.Add(propertyRef));
                    }
                    else
                    {
                        // The P_ prefix marks the primary reference. AlterXmlEntry relies on this
                        // prefix to find the entry again.
                        if (referredItem.Reference != null)
                            CreateComplexType(dummyType, "P_" + referredItem.UniqueName, referredItem.Primary.RepresentativeObject, referredItem.Primary.RepresentativeNode, c => c.References.Add(referredItem.Reference));

                        // An S_ child is made only when the primary reference is a type and both a
                        // method name and a method type were found. It holds a method reference
                        // built from those three values.
                        if (referredItem.Reference is TypeRef && referredItem.Secondary.Nature == SmartWizardReferredAssociationNature.SmartObjectMethodName && referredItem.Tertiary.Nature == SmartWizardReferredAssociationNature.SmartObjectMethodType)
                            CreateComplexType(dummyType, "S_" + referredItem.UniqueName, referredItem.Secondary.RepresentativeObject, referredItem.Secondary.RepresentativeNode, c => c.References.Add(ReferenceBuilder.CreateSmartObjectMethodReference((TypeRef)referredItem.Reference, referredItem.Secondary.Value, referredItem.Tertiary.Value)));
                    }
                }

                // Extra dictionary entries in myfields are matched by their Key against
                // _additionalShredders, comparing ordinally and with case. For example, the key
                // "SiteUrl" runs ShredSiteUrl, while "siteurl" runs nothing.
                foreach (var myField in ((PoContainer)ifo.PoObject).Properties("myfields").Properties("PersistableObjectDictionaryEntry"))
                {
                    string myFieldKey = (string)((PoContainer)myField).Property("Key");
                    if (!String.IsNullOrEmpty(myFieldKey) && _additionalShredders.TryGetValue(myFieldKey, out var shredder))
                    {
                        // ToArray runs the lazy shredder once. The resulting array is then both
                        // tested and captured by the populate callback.
                        var addedRefs = shredder(ifo, myField).ToArray();
                        // An AD_ child is made only when the shredder returned at least one
                        // reference. There is no XML node behind it, so null is passed for the
                        // node.
                        if (addedRefs.Any())
                            CreateComplexType(dummyType, "AD_" + myFieldKey, myField, null, c => { foreach (var addedRef in addedRefs) c.References.Add(addedRef); });
                    }

                }

                return dummyType;
            });
        }

        /// <summary>
        /// Yields a reference to the service instance whose Site Url best matches the entry's first
        /// ValueTypePart value, followed by any unmatched tail. Nothing is yielded for an empty
        /// value.
        /// </summary>
        private static IEnumerable<RefBase> ShredSiteUrl(PoShredInformation info, PoObject dictionaryEntry)
        {
            string possibleSiteUrl = (string)((PoContainer)dictionaryEntry).Properties("Value").Properties("Parts").Properties("ValueTypePart").Properties("Value").FirstOrDefault();
            if (!string.IsNullOrEmpty(possibleSiteUrl))
            {
                // The final part value might not be a fully qualified Site URL.
                // In a case when it represents a relative sub-site that would be fully qualified by
                // the Framework at the runtime, we would still like to recognize the relationship.
                // Therefore, we will "progressively" prune off chunks from the end until we find a
                // referred ServiceInstance.
                int index = possibleSiteUrl.Length;
                while (index > 0)
                {
                    string piece = possibleSiteUrl.Substring(0, index);
                    // Searches service instances of the named service type by their "Site Url"
                    // property, using the current prefix.
                    var propertyRef = ReferenceBuilder.CreateServiceInstanceSearchReference("Site Url", new ValueRef(piece), null, "SourceCode.SmartObjects.Services.SharePoint.SharePointService");
                    propertyRef = info.PoShredContext.FindItem<PropertyRef>(propertyRef);
                    if (propertyRef != null)
                    {
                        // Found a matching ServiceInstance... Return the reference to it, along with the (now relative) Site Url value...
                        yield return propertyRef;
                        if (index < possibleSiteUrl.Length)
                            yield return new ValueRef(possibleSiteUrl.Substring(index));
                        yield break; // Found a thing, so we're done here.
                    }

                    // Kick to the last "/" we can find towards beginning of the string...
                    index = possibleSiteUrl.LastIndexOf('/', index - 1);
                }

                // If, after the search, nothing was found, we will just return a peculiar instance reference...
                yield return ReferenceBuilder.CreateServiceInstanceSearchReference("Site Url", new ValueRef(possibleSiteUrl), "Unknown ServiceInstance", "SourceCode.SmartObjects.Services.SharePoint.SharePointService");
            }
        }

        /// <summary>
        /// Only the first matching inheritance test runs a handler. A change whose parent is not a
        /// complex type, or whose parent is of another kind, leaves the replacement as it is.
        /// </summary>
        public override void Alter(PoAlterInformation alterInfo)
        {
            var parentCt = alterInfo.ChangedItem.GetParentOfType<ComplexType>();
            if (parentCt != null)
            {
                if (parentCt.IsInheritedFrom("SmartWizardDictionaryEntry", "urn:SourceCode/Workflow/SmartWizard"))
                    AlterDictionaryEntry(alterInfo, parentCt);
                else if (parentCt.IsInheritedFrom("SmartWizardXmlEntry", "urn:SourceCode/Workflow/SmartWizard"))
                    AlterXmlEntry(alterInfo, parentCt);
                else if (parentCt.IsInheritedFrom("SmartWizardXmlDictionaryEntry", "urn:SourceCode/Workflow/SmartWizard"))
                    AlterXmlDictionaryEntry(alterInfo, parentCt);
                else if (parentCt.IsInheritedFrom("SmartWizardGridDictionaryEntry", "urn:SourceCode/Workflow/SmartWizard"))
                    AlterXmlDictionaryEntryKey(alterInfo, parentCt); // This handles the modification of the dictionary key used for Grids...
            }
        }

        /// <summary>
        /// Replaces the old name with the new name inside the dictionary entry's XML value when the
        /// first reference's Name or Value property changed.
        /// </summary>
        private void AlterXmlDictionaryEntry(PoAlterInformation alterInfo, ComplexType parentCt)
        {
            // Modify the dictionary element, changing the referred object name (at the minimum)
            var baseReference = parentCt.References.FirstOrDefault();
            // Only the first reference is inspected, and only its first change to a property named
            // Name or Value. With no reference or no such change, nothing is rewritten.
            var valueChange = (baseReference == null ? null : baseReference.GetChanges().OfType<PropertyChangeInstruction>().Where(x => x.Property.Name == "Name" || x.Property.Name == "Value").FirstOrDefault());

            if (valueChange != null)
            {
                // Both values are converted to strings using the invariant culture, so they
                // compare the same way as the XML text below.
                string oldName = (string)Convert.ChangeType(valueChange.OldValue, typeof(string), CultureInfo.InvariantCulture);
                string newName = (string)Convert.ChangeType(valueChange.NewValue, typeof(string), CultureInfo.InvariantCulture);

                var replacementValue = alterInfo.Replacement.Properties("Value").Properties("Parts").Properties("ValueTypePart").Properties("Value").FirstOrDefault();
                if (replacementValue != null)
                {
                    // The stored value must be a well-formed XML document. A parse failure throws
                    // here rather than being ignored.
                    var doc = XDocument.Parse((string)replacementValue);
                    // Only Content and Id children of Path/Item elements are examined. A node is
                    // replaced only when its text equals the old name exactly.
                    foreach (var entryNode in doc.Elements("Path").Elements("Item").SelectMany(x => x.Elements("Content").Concat(x.Elements("Id"))))
                    {
                        if (entryNode.Value == oldName)
                            entryNode.Value = newName;
                    }

                    // The whole value is replaced with the edited XML wrapped as CDATA.
                    replacementValue.Clear();
                    replacementValue.Append(new PoValue(doc.Root.ToString()).AsCData());
                }
            }
        }

        /// <summary>
        /// Rewrites a grid dictionary key so that it ends with the name of the first reference,
        /// provided that reference is a property reference.
        /// </summary>
        private void AlterXmlDictionaryEntryKey(PoAlterInformation alterInfo, ComplexType parentCt)
        {
            var baseReference = parentCt.References.FirstOrDefault() as PropertyRef;

            // Move the name to the new base control information for the grid...
            if (baseReference != null)
            {
                string name = baseReference.Name;

                var keyOfDictionaryEntry = alterInfo.Replacement.Property("Key");
                if (keyOfDictionaryEntry != null)
                {
                    string metaInfoKeyFormat = String.Empty;
                    // Only two key prefixes are recognized, and they are disjoint. For example,
                    // with name "Total", the key "gridInputs_Old" becomes "gridInputs_Total". Any
                    // other key, or a missing key, is left as it is.
                    if (((string)keyOfDictionaryEntry).StartsWith("gridInputsUpdate_"))
                        metaInfoKeyFormat = "gridInputsUpdate_";
                    else if (((string)keyOfDictionaryEntry).StartsWith("gridInputs_"))
                        metaInfoKeyFormat = "gridInputs_";

                    if (!String.IsNullOrEmpty(metaInfoKeyFormat))
                    {
                        keyOfDictionaryEntry.Clear();
                        keyOfDictionaryEntry.Append(new PoValue(metaInfoKeyFormat + name));
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites the wizard XML for a P_ or S_ entry so that the SmartObject, method name and
        /// method type match the changed reference.
        /// </summary>
        private void AlterXmlEntry(PoAlterInformation alterInfo, ComplexType parentCt)
        {
            // The wizard XML is read from the replacement object here, not from the original. A
            // replacement without wizard XML leaves everything unchanged.
            var ctx = alterInfo.AlterContext.GetSubContext(() => new SmartWizardContext());
            var wizardElement = ctx.GetSmartWizardXml(alterInfo.Replacement);
            if (wizardElement == null)
                return;

            // The first reference is tried as a type, a property and a method reference. At most
            // one of these casts succeeds.
            var baseReference = parentCt.References.FirstOrDefault() as TypeRef;
            var propertyReference = parentCt.References.FirstOrDefault() as PropertyRef;
            var methodReference = parentCt.References.FirstOrDefault() as MethodRef;
            string entityName;
            string methodName = null;
            string methodType = null;

            // For a type reference the entity name is the type name. For a property reference it
            // is the Guid in "D" format (hyphenated, without braces). For a method reference it is
            // the target's name, plus the method name and the mapped method type. Any other
            // reference ends the method without changes.
            if (baseReference != null)
                entityName = baseReference.Name;
            else if (propertyReference != null && propertyReference.Value != null && propertyReference.Value.GetValueTypeFromReference<Guid>() != null)
                entityName = propertyReference.Value.GetValueTypeFromReference<Guid>().Value.ToString("D");
            else if (methodReference != null)
            {
                entityName = methodReference.Target.Name;
                methodName = methodReference.Name;
                _toCorrectMethodType.TryGetValue(methodReference.ReturnType.Name, out methodType);
            }
            else
                return;

            // Only children created with the P_ or S_ prefix (in either case) are handled here.
            // Removing the two-character prefix gives back the UniqueName assigned during
            // shredding.
            string modifyingName = parentCt.Name;
            if (modifyingName.StartsWith("P_", StringComparison.OrdinalIgnoreCase) || modifyingName.StartsWith("S_", StringComparison.OrdinalIgnoreCase))
                modifyingName = modifyingName.Substring(2);
            else
                return;

            // This semi-error-prone method parses out the indices from the name of the references...

            int firstIndex = modifyingName.IndexOf('_');
            // Each search starts after the previous underscore, and -1 propagates when an earlier
            // underscore is missing.
            int secondIndex = firstIndex < 0 ? -1 : modifyingName.IndexOf('_', firstIndex + 1);
            int thirdIndex = secondIndex < 0 ? -1 : modifyingName.IndexOf('_', secondIndex + 1);

            // Worked example: in "ab_3_7_z" the underscores are at positions 2, 4 and 6. The
            // segments between them give firstIndex 3 and secondIndex 7. With fewer underscores,
            // the raw positions remain. A segment that is not a number makes XmlConvert throw a
            // FormatException.
            if (firstIndex > 0 && secondIndex > 0)
                firstIndex = XmlConvert.ToInt32(modifyingName.Substring(firstIndex + 1, secondIndex - firstIndex - 1));

            if (secondIndex > 0 && thirdIndex > 0)
                secondIndex = XmlConvert.ToInt32(modifyingName.Substring(secondIndex + 1, thirdIndex - secondIndex - 1));

            // Rediscovers items in the replacement without the ItemReferences XML and keeps only
            // those whose UniqueName matches the altered child.
            foreach (var referredItem in SmartWizardReferredItem.DiscoverSmartObjectMappings(alterInfo.Replacement, wizardElement, null).Concat(SmartWizardReferredItem.DiscoverControls(alterInfo.Replacement, wizardElement)).Where(x => x.UniqueName == modifyingName))
            {
                if (referredItem.Primary.Nature == SmartWizardReferredAssociationNature.SmartObjectName || referredItem.Primary.Nature == SmartWizardReferredAssociationNature.SmartObjectGuid)
                    UpdateValue(referredItem.Primary, entityName, firstIndex);

                if (referredItem.Secondary.Nature == SmartWizardReferredAssociationNature.SmartObjectMethodName)
                    UpdateValue(referredItem.Secondary, methodName, secondIndex);

                if (referredItem.Tertiary.Nature == SmartWizardReferredAssociationNature.SmartObjectMethodType)
                    UpdateValue(referredItem.Tertiary, methodType, -2); // Any arbitrary value, really...
            }

            // The wizard element, whose nodes were edited above, is serialized back into the
            // WizardXML property. If that property is missing, the edits are not written.
            var wizardXmlPoValue = alterInfo.Replacement.Property("WizardXML");
            if (wizardXmlPoValue != null)
            {
                wizardXmlPoValue.Clear();
                wizardXmlPoValue.Append(new PoValue(wizardElement.ToString()));
            }
        }

        /// <summary>
        /// Replaces a node's text with newValue only when the node exists, the value is not null,
        /// and the first token is a plain literal.
        /// </summary>
        private void UpdateValue(SmartWizardReferredAssociation association, string newValue, int index)
        {
            if (association.RepresentativeNode == null || newValue == null)
                return;

            // A node that is not an element is treated as an attribute.
            var itemValue = ((association.RepresentativeNode is XElement) ? ((XElement)association.RepresentativeNode).Value : ((XAttribute)association.RepresentativeNode).Value);

            var stringBuilder = new StringBuilder();
            // Only the first token is examined. The loop either breaks after writing newValue or
            // returns, so a value containing any parser token is never rewritten.
            foreach (var token in SmartWizardToken.Tokenize(itemValue))
            {
                // We directly look at the token record, as this value represents the round-trip ability (or lack of) for the parser.
                // An index of -1 means the value is a plain literal, which is replaced as a whole by the new value.
                // Any other token is left untouched.
                if (token.Index == -1)
                {
                    stringBuilder.Append(newValue);
                    break;
                }
                else
                    return; // Just ignore and go home. No need to do anything else for the rest of the method.
            }

            if (association.RepresentativeNode is XElement)
                ((XElement)association.RepresentativeNode).Value = stringBuilder.ToString();
            else if (association.RepresentativeNode is XAttribute)
                ((XAttribute)association.RepresentativeNode).Value = stringBuilder.ToString();
        }

        /// <summary>
        /// Builds the dictionary entry's new value by joining, in order, contributions from every
        /// reference. Type references contribute their name, and property references contribute a
        /// Guid or string value. For example, a single type reference named "Orders" yields
        /// "Orders".
        /// </summary>
        private void AlterDictionaryEntry(PoAlterInformation alterInfo, ComplexType parentCt)
        {
            var concatenation = new StringBuilder();
            bool success = false;
            foreach (var referenceBase in parentCt.References)
            {
                var typeRef = referenceBase as TypeRef;
                var propertyRef = referenceBase as PropertyRef;
                if (typeRef != null)
                {
                    success = true;
                    concatenation.Append(typeRef.Name);
                }
                else if (propertyRef != null && propertyRef.Value != null)
                {
                    // Resolves the reference to the live member first, so the value read below
                    // reflects the altered item. The Value null check was done on the original
                    // reference.
                    propertyRef = FindMemberPropertyRef(alterInfo, propertyRef);

                    // A Guid value takes priority. The string form is only tried when there is no
                    // Guid.
                    Guid? guidValue = propertyRef.Value.GetValueTypeFromReference<Guid>();
                    if (guidValue != null)
                    {
                        success = true;
                        concatenation.Append(PoConvert.ChangeType<string>(guidValue.Value));
                    }
                    else
                    {
                        string stringValue = propertyRef.Value.GetRefTypeFromReference<string>();
                        if (stringValue != null)
                        {
                            success = true;
                            concatenation.Append(stringValue);
                        }
                    }
                }
            }

            var replacementValue = alterInfo.Replacement.Properties("Value").Properties("Parts").Properties("ValueTypePart").Properties("Value").FirstOrDefault();
            // The value is written only when some reference contributed non-empty text and the
            // target value node exists. In every other case the replacement is left untouched.
            if (success && (replacementValue != null) && (concatenation.Length > 0))
            {
                replacementValue.Clear();
                replacementValue.Append(new PoValue(concatenation.ToString()) { IsCData = true });
            }
        }

        /// <summary>
        /// Returns the member reference matching rf from the alter context, or else from the loaded
        /// target type. It falls back to rf itself, so it never returns null.
        /// </summary>
        private PropertyRef FindMemberPropertyRef(PoAlterInformation alterInfo, PropertyRef rf)
        {
            var fieldInfo = alterInfo.AlterContext.FindItem<PropertyRef>(rf);
            if (fieldInfo == null)
            {
                var targetType = rf.Target as TypeRef;
                if (targetType != null)
                {
                    // Every lookup failure is suppressed, so a missing or badly keyed target type
                    // simply yields null.
                    var ct = alterInfo.AlterContext.GetItem<ComplexType>(targetType, GetOptionFlags.DoNotThrowOnInvalidItemId | GetOptionFlags.DoNotThrowOnInvalidKey | GetOptionFlags.DoNotThrowOnInvalidNamespace | GetOptionFlags.DoNotThrowOnNullOrEmptyItemId | GetOptionFlags.DoNotThrowOnNullOrEmptyKey | GetOptionFlags.DoNotThrowOnNullOrEmptyNamespace);
                    if (ct != null)
                    {
                        // The member is matched by both name and namespace.
                        var member = ct.GetMember<Property>(rf.Name, rf.Namespace);
                        if (member != null)
                            fieldInfo = member.GetReference();
                    }
                }
            }

            return fieldInfo ?? rf;
        }

        /// <summary>
        /// Adds a named child type holding references to target, unless a member with that name
        /// already exists in target's namespace. In that case populate is not called and the
        /// existing child is kept.
        /// </summary>
        private static void CreateComplexType(ComplexType target, string name, PoObject representativeObject, XObject representativeNode, Action<ComplexType> populate)
        {
            var file = target.CreateNamespace();
            var existingSmartWizardReference = target.GetMember<ComplexType>(name, file);
            if (existingSmartWizardReference == null)
            {
                // The kind chooses the Alter handler later. An object with a Guid whose name
                // starts with "P_CDX_" becomes an XML dictionary entry, one starting with "FLD_"
                // becomes a grid entry, and any other name becomes a plain dictionary entry.
                // Objects without a Guid, and a missing object, become XML entries.
                string kind;
                if (representativeObject != null)
                {
                    if (representativeObject.Guid.HasValue)
                    {
                        if (name.StartsWith("P_CDX_"))
                            kind = "SmartWizardXmlDictionaryEntry";
                        else if (name.StartsWith("FLD_"))
                            kind = "SmartWizardGridDictionaryEntry";
                        else
                            kind = "SmartWizardDictionaryEntry";
                    }
                    else
                        kind = "SmartWizardXmlEntry";
                }
                else
                    kind = "SmartWizardXmlEntry";

                // The child derives from the chosen kind in the smart wizard namespace, so
                // IsInheritedFrom in Alter can recognize it.
                ComplexType referenceType = new ComplexType(name, file, new TypeRef(kind, "urn:SourceCode/Workflow/SmartWizard"));
                // References are filled in before the child is added to target, and ForceUpdate is
                // called after the add.
                populate(referenceType);
                target.Members.Add(referenceType);
                referenceType.ForceUpdate();

                // In addition to the main reference (which may differ depending on the kind of control being reference)
                // we want to make sure that, where possible, we capture the Guid pertaining to the control, so that we can
                // alter it at AlterTime or Deploy Time... This will only be available for dictionary (ie: InfoPath) entities...
                if (representativeObject != null && representativeObject.Guid.HasValue)
                {
                    // The property is declared with type scope and holds the representative
                    // object's Guid as its value.
                    referenceType.Members.Add(new Property("OriginalGuid", referenceType.CreateNamespace(), new TypeRef(DataType.Guid), AssignableModifiers.Public, new ValueRef(representativeObject.Guid.Value)) { Scope = MemberScope.Type });
                }
            }
        }
    }
}
