/*
 * Mirrors a process's item-reference list into its model and keeps that list in step when
 * SmartObjects are renamed. The list is XML held in a process-scoped XmlField named
 * "ItemReferences". ExtendProcess parses it into an "ItemReferences" complex type with one child
 * type per SmartObjectItem entry; each child holds a read-only type property and a SmartObject
 * method reference. AlterProcess builds a rename map from the changed model and rewrites object
 * names, and on per-entry fixes also method names and types, in the replacement's XML. It then
 * stores the XML back as CDATA.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;
using SourceCode.PersistableObjects.Dom;
using SourceCode.Runtime.Services.PersistableObjects;
using SourceCode.Runtime.Services.Workflow;
using SourceCode.Runtime.Services.Workflow.Extenders;

namespace SourceCode.Runtime.Services.SmartWizards.ItemReferences
{
    /// <summary>
    /// Process feature that creates an ItemReferences custom object so that
    /// the model is aware of all item references used in the process. This will
    /// then make it eligible for item reference refactoring.
    /// </summary>
    [ProcessFeatureExtenderExport]
    public class ItemReferenceProcessFeature : ProcessFeatureExtenderBase
    {
        /// <summary>
        /// Built from the enum's member names so that the type attribute can be checked before
        /// Enum.Parse. An unknown or differently cased type name is then skipped rather than making
        /// Enum.Parse throw.
        /// </summary>
        private static readonly HashSet<string> ItemReferenceTypes = new HashSet<string>(Enum.GetNames(typeof(ItemReferenceType)));

        /// <summary>
        /// Returns a new TypeRef chain on each call (Object in the Workflow namespace, based on
        /// PersistableObject), so no two complex types share one base instance.
        /// </summary>
        private TypeRef CreateProcessBaseType()
        {
            return new TypeRef("Object", "urn:SourceCode/Workflow",
                new TypeRef("PersistableObject", "urn:SourceCode/ComponentModel", null));
        }

        public override void ExtendProcess(PoShredInformation context, ComplexType process)
        {
            // The process namespace holds the "ItemReferences" container type; the variable is
            // later reassigned so that per-entry types nest under the container instead.
            string itemReferencesNamespace = process.CreateNamespace();
            XDocument itemReferences = GetItemReferences(context.PoObject.Document);
            // With no field or an empty value, no "ItemReferences" type is added. AlterProcess
            // later takes that absence to mean an older process.
            if (itemReferences == null) return;

            // Create the item references custom object type.
            var itemReferencesType = new ComplexType("ItemReferences", itemReferencesNamespace, CreateProcessBaseType());
            process.Members.Add(itemReferencesType);
            // From here on, the container's own namespace is used, so each entry type becomes a
            // member of the container.
            itemReferencesNamespace = itemReferencesType.CreateNamespace();

            // Expects a root <itemReferences> element with <itemReference type="…" name="…">
            // children, each carrying <settings><method> with objectName, methodName and
            // methodType.
            foreach (var itemReference in itemReferences.Elements("itemReferences").Elements("itemReference"))
            {
                string itemReferenceTypeName = (string)itemReference.Attribute("type");
                // Entries with no type attribute or with a type that is not an ItemReferenceType
                // member are ignored, not reported.
                if (itemReferenceTypeName == null) continue;
                if (!ItemReferenceTypes.Contains(itemReferenceTypeName)) continue;
                var itemReferenceType = (ItemReferenceType)Enum.Parse(typeof(ItemReferenceType), itemReferenceTypeName);

                // Create the item reference hierarchy.
                var itemReferenceComplexType = new ComplexType(
                    (string)itemReference.Attribute("name"),
                    itemReferencesNamespace, CreateProcessBaseType());
                // The entry type is named after the entry's name attribute and added to the
                // container before its members are filled in.
                itemReferencesType.Members.Add(itemReferenceComplexType);
                string itemReferenceNamespace = itemReferenceComplexType.CreateNamespace();

                // Add the identification property, as well as a reference back to the reference type.
                itemReferenceComplexType.Members.Add(new Property("ItemReferenceType", itemReferenceNamespace,
                    new TypeRef(DataType.Enum),
                    AssignableModifiers.ReadOnly,
                    new ValueRef(itemReferenceTypeName), false));

                // Unknown names were filtered out above, so the default case is reached only if
                // ItemReferenceType gains a member that has no case here. That would make the
                // whole extend throw.
                switch (itemReferenceType)
                {
                    case ItemReferenceType.SmartObjectItem:
                        DescribeSmartObjectItem(itemReferenceComplexType, itemReference);
                        break;
                    default:
                        throw new NotSupportedException();
                }
            }
        }

        /// <summary>
        /// Reads the XML from the replacement, while the rename map (see GetRemaps) is built from
        /// the reference document's XML and the changed item's model.
        /// </summary>
        public override void AlterProcess(PoAlterInformation context, ComplexType process)
        {
            XDocument itemReferences = GetItemReferences(context.Replacement);
            if (itemReferences == null) return;

            // Load the item references type.
            var itemReferencesType = process.GetMember<ComplexType>("ItemReferences");

            // Create the remapping context from what was changed.
            var remap = GetRemappingContext(context);

            // A present "ItemReferences" type means the process was extended with references. Each
            // entry is then fixed against its own model type. Otherwise the fallback scans item
            // reference parts in the reference document.
            if (itemReferencesType != null)
            {
                /*
                 * Take each reference listed in the Item References custom object 
                 * and dispatch it to be processed.
                 */
                foreach (var itemReferenceNode in itemReferences.Elements("itemReferences").Elements("itemReference"))
                {
                    string itemReferenceTypeName = (string)itemReferenceNode.Attribute("type");
                    if (itemReferenceTypeName == null) continue;
                    if (!ItemReferenceTypes.Contains(itemReferenceTypeName)) continue;
                    var itemReferenceType = (ItemReferenceType)Enum.Parse(typeof(ItemReferenceType), itemReferenceTypeName);

                    // Unlike ExtendProcess there is no default case, so a type without a handler
                    // is left unchanged.
                    switch (itemReferenceType)
                    {
                        case ItemReferenceType.SmartObjectItem:
                            FixSmartObjectItem(context, itemReferencesType, remap, itemReferenceNode);
                            break;
                    }
                }
            }
            else
            {
                // This process is old, as it contains no item references. Rectify this.
                RefactorAllSmartObjectItems(context, process, remap, itemReferences);
            }

            // Save the refactored item references.
            SetItemReferences(context.Replacement, itemReferences);
        }

        /// <summary>
        /// Casting a missing element to string yields null, so absent settings give null names
        /// instead of throwing. A method reference is added only when the object name is non-empty.
        /// Method name and type may still be null.
        /// </summary>
        private string DescribeSmartObjectItem(ComplexType refCt, XElement itemReferenceNode)
        {
            // Explicitly declare reference to handle upgrade cases where reference may be missing.
            string soName = (string)itemReferenceNode.Elements("settings").Elements("method").Elements("objectName").FirstOrDefault();
            string methodName = (string)itemReferenceNode.Elements("settings").Elements("method").Elements("methodName").FirstOrDefault();
            string methodType = (string)itemReferenceNode.Elements("settings").Elements("method").Elements("methodType").FirstOrDefault();

            if (!string.IsNullOrEmpty(soName))
            {
                refCt.References.Add(ReferenceBuilder.CreateSmartObjectMethodReference(soName, methodName, methodType));
            }

            return soName;
        }

        /// <summary>
        /// Works in two steps. The objectName text is renamed through the map. Then methodName and
        /// methodType are overwritten from the MethodRef on the matching entry type in the model,
        /// so the XML follows whatever method that reference now names.
        /// </summary>
        private static void FixSmartObjectItem(PoAlterInformation context, ComplexType itemReferences, ItemReferenceRemappingSubContext remap, XElement itemReferenceNode)
        {
            var objectName = itemReferenceNode.Elements("settings").Elements("method").Elements("objectName").FirstOrDefault();
            var methodName = itemReferenceNode.Elements("settings").Elements("method").Elements("methodName").FirstOrDefault();
            var methodType = itemReferenceNode.Elements("settings").Elements("method").Elements("methodType").FirstOrDefault();
            // As in DescribeSmartObjectItem, the name attribute and objectName value are read
            // through casts, so a node missing either does not throw here.
            string itemReferenceName = (string)itemReferenceNode.Attribute("name");

            // IfRemapped skips null or empty names, so the delegate runs only when the objectName
            // element exists and has text.
            remap.IfRemapped((string)objectName, delegate (string newName)
            {
                // Refactor value to match new SO name.
                objectName.Value = newName;
            });

            // Returns null when the container is null or the entry has no name attribute, which
            // skips the method update.
            var itemReferenceComplexType = itemReferences == null || itemReferenceName == null ? null :
                itemReferences.GetMember<ComplexType>(itemReferenceName);
            if (itemReferenceComplexType != null)
            {
                // Takes the first MethodRef on the entry type. ExtendProcess adds at most one
                // reference per entry, built by CreateSmartObjectMethodReference.
                var methodRef = itemReferenceComplexType.References.OfType<MethodRef>().FirstOrDefault();
                if (methodRef != null)
                {
                    // Refactor value to match new method name.
                    methodName.Value = methodRef.Name;

                    // Refactor value to match new output type.
                    methodType.Value = methodRef.ReturnType.Name;
                }
            }
        }

        /// <summary>
        /// Rectify lack of ItemReferences custom object for old processes.
        /// </summary>
        private void RefactorAllSmartObjectItems(PoAlterInformation context, ComplexType process, ItemReferenceRemappingSubContext remap, XDocument itemReferencesXml)
        {
            // Handle manual escape hatches.
            RefactorSmartObjectItem(context, remap, itemReferencesXml, context.Reference.Document.DescendantObjects(ItemReferenceFieldPartExtender.FormsItemReferencePart), "Value", "DisplayName");
            // Forms parts keep the name in "Value" and "DisplayName"; field parts keep it in
            // "ItemReferenceName" and "ItemReferenceDisplayName". Both sets are found in the
            // reference document, not the replacement.
            RefactorSmartObjectItem(context, remap, itemReferencesXml, context.Reference.Document.DescendantObjects(ItemReferenceFieldPartExtender.ItemReferenceFieldPart), "ItemReferenceName", "ItemReferenceDisplayName");

            // Handle places where we replace e.g. via a drop down.
            foreach (var itemReferenceNode in itemReferencesXml.Elements("itemReferences").Elements("itemReference"))
            {
                // After the parts, each entry's objectName is renamed directly. A missing
                // objectName element casts to null, which IfRemapped skips.
                var objectNameNode = itemReferenceNode.Elements("settings").Elements("method").Elements("objectName").FirstOrDefault();
                remap.IfRemapped((string)objectNameNode, delegate (string newName)
                {
                    objectNameNode.Value = newName;
                });
            }
        }

        /// <summary>
        /// Refactors item reference nodes from a pattern.
        /// </summary>
        private void RefactorSmartObjectItem(PoAlterInformation context, ItemReferenceRemappingSubContext remap, XDocument itemReferencesXml, IEnumerable<PoObject> enumerable, string itemReferenceNamePropertyName, string itemReferenceDisplayNamePropertyName)
        {
            // Each part's stored name is checked against the same map that holds SmartObject
            // names. It therefore matches only when that name equals a renamed SmartObject name or
            // one of its suffixed forms.
            foreach (PoObject fip in enumerable)
            {
                PoObject itemReferenceName = fip.Property(itemReferenceNamePropertyName);

                // Handle refactoring.
                string oldItemReferenceName = (string)itemReferenceName.Values().FirstOrDefault();
                // The map lookup ignores case, but the node search below compares name and type
                // exactly. A name that differs only in case is remapped yet finds no node.
                remap.IfRemapped(oldItemReferenceName, delegate (string newName)
                {
                    var node = itemReferencesXml
                        .Elements("itemReferences")
                        .Elements("itemReference")
                        .Where(x => (string)x.Attribute("name") == oldItemReferenceName && (string)x.Attribute("type") == ItemReferenceType.SmartObjectItem.ToString())
                        .FirstOrDefault();
                    if (node != null)
                    {
                        string oldMethodName = (string)node.Elements("settings").Elements("method").Elements("methodName").FirstOrDefault();
                        string oldMethodType = (string)node.Elements("settings").Elements("method").Elements("methodType").FirstOrDefault();

                        // Builds a reference to the new SmartObject name while keeping the entry's
                        // old method name and type, then hands the node to the shared refactoring
                        // helper with the property names for this kind of part.
                        var methodRef = ReferenceBuilder.CreateSmartObjectMethodReference(
                            newName,
                            oldMethodName,
                            oldMethodType);

                        ItemReferenceFieldPartExtender.RefactorSmartObjectItemReferenceNode(context, node, null, itemReferenceNamePropertyName, itemReferenceDisplayNamePropertyName, null, methodRef, remap, null);
                    }
                });

            }
        }

        /// <summary>
        /// Handles two shapes of container. A PoDocument keeps XmlFields under its "Process"
        /// property. A projected object, one with no Document, keeps them directly. Any other
        /// container gives null. The first field named "ItemReferences" with scope "Process" wins.
        /// </summary>
        private static XDocument GetItemReferences(PoContainer obj)
        {
            string itemReferencesXmlString = null;
            if (obj is PoDocument)
            {
                itemReferencesXmlString = (string)obj.Properties("Process")
                    .Properties("XmlFields").Properties("XmlField")
                    .Where(x => (string)x.PropertyValue("Name") == "ItemReferences" &&
                                (string)x.PropertyValue("Scope") == "Process")
                    .Properties("Value").Values().FirstOrDefault();
            }
            else if (obj.Document == null)
            {
                // PO object projected!
                itemReferencesXmlString = (string)obj.Properties("XmlFields").Properties("XmlField")
                    .Where(x => (string)x.PropertyValue("Name") == "ItemReferences" &&
                                (string)x.PropertyValue("Scope") == "Process")
                    .Properties("Value").Values().FirstOrDefault();
            }
            // Null or empty text counts as no item references. Non-empty text that is not
            // well-formed XML makes XDocument.Parse throw.
            if (string.IsNullOrEmpty(itemReferencesXmlString)) return null;
            return XDocument.Parse(itemReferencesXmlString);
        }

        /// <summary>
        /// Finds the Value property by the same path as GetItemReferences. If no such field exists,
        /// nothing is written and no field is created.
        /// </summary>
        private static void SetItemReferences(PoContainer obj, XDocument refs)
        {
            PoObject value = null;
            if (obj is PoDocument)
            {
                value = obj.Properties("Process")
                    .Properties("XmlFields").Properties("XmlField")
                    .Where(x => (string)x.PropertyValue("Name") == "ItemReferences" &&
                                (string)x.PropertyValue("Scope") == "Process")
                    .Properties("Value").FirstOrDefault();
            }
            else if (obj.Document == null)
            {
                // PO object projected!
                value = obj.Properties("XmlFields").Properties("XmlField")
                    .Where(x => (string)x.PropertyValue("Name") == "ItemReferences" &&
                                (string)x.PropertyValue("Scope") == "Process")
                    .Properties("Value").FirstOrDefault();
            }
            if (value != null)
            {
                // Clearing first means the Value holds exactly one CDATA value afterwards,
                // replacing any earlier content.
                value.Clear();
                value.Append(new PoValue(refs.ToString()) { IsCData = true });
            }
        }

        /// <summary>
        /// The map is obtained through the alter context's GetSubContext with a factory. It is
        /// public and static so that callers outside this class can use the same map.
        /// </summary>
        public static ItemReferenceRemappingSubContext GetRemappingContext(PoAlterInformation alterInformation)
        {
            return alterInformation.AlterContext.GetSubContext(() => CreateRemappingContext(alterInformation));
        }

        private static ItemReferenceRemappingSubContext CreateRemappingContext(PoAlterInformation alterInformation)
        {
            // The constructor enumerates GetRemaps, so the lazy iterator runs here. A later pair
            // with a key already seen overwrites the earlier one.
            return new ItemReferenceRemappingSubContext(GetRemaps(alterInformation));
        }

        /// <summary>
        /// Returns a list of renames that occurred during a dependency modification operation. <para/>
        /// The first item is the original name. The second item is the remapped name.
        /// </summary>
        private static IEnumerable<Tuple<string, string>> GetRemaps(PoAlterInformation alterInformation)
        {
            // Without item references in the reference document, the sequence is empty and nothing
            // is remapped.
            var itemReferencesXml = GetItemReferences(alterInformation.Reference.Document);
            if (itemReferencesXml == null) yield break;

            // Collects the object names the process refers to, excluding "_Attachments" names,
            // which are derived from their base names below. The set is ordinal, so this
            // membership check is case-sensitive.
            var itemReferenceObjects = new HashSet<string>(itemReferencesXml.Elements("itemReferences").Elements("itemReference").Elements("settings").Elements("method").Elements("objectName").Select(x => (string)x).Where(x => !x.EndsWith("_Attachments")), StringComparer.Ordinal);

            // Only TypeRefs inheriting from SmartObject in the SmartObjects namespace are
            // considered, and only those with a model attached.
            var refs = ReferenceVisitor.GetReferences(alterInformation.ChangedItem.Model, -1).OfType<TypeRef>().Where(x => x.IsInheritedFrom("SmartObject", "urn:SourceCode/SmartObjects"));
            foreach (TypeRef typeRef in refs.Where(x => x.Model != null))
            {
                // Uses the first property change whose property is named exactly "Name" as the
                // rename.
                var nameChange = typeRef.GetChanges().OfType<PropertyChangeInstruction>().FirstOrDefault(x => x.Property.Name.Equals("Name", StringComparison.Ordinal));
                // A rename is emitted only when its old name appears in the process's item
                // references.
                if (nameChange != null && itemReferenceObjects.Contains((string)nameChange.OldValue))
                {
                    // Each qualifying rename gives thirteen pairs. Renaming "Customer" to "Client"
                    // gives Customer→Client, Customer_Attachments→Client_Attachments, and eleven
                    // "_Management_…" pairs such as
                    // Customer_Management_List→Client_Management_List.
                    yield return Tuple.Create((string)nameChange.OldValue, (string)nameChange.NewValue);

                    // Consider attachments!
                    yield return Tuple.Create((string)nameChange.OldValue + "_Attachments", (string)nameChange.NewValue + "_Attachments");

                    // Consider forms management items!
                    yield return Tuple.Create((string)nameChange.OldValue + "_Management_List", (string)nameChange.NewValue + "_Management_List");
                    yield return Tuple.Create((string)nameChange.OldValue + "_Management_Site", (string)nameChange.NewValue + "_Management_Site");
                    yield return Tuple.Create((string)nameChange.OldValue + "_Management_Library", (string)nameChange.NewValue + "_Management_Library");
                    yield return Tuple.Create((string)nameChange.OldValue + "_Management_Event", (string)nameChange.NewValue + "_Management_Event");
                    yield return Tuple.Create((string)nameChange.OldValue + "_Management_Group", (string)nameChange.NewValue + "_Management_Group");
                    yield return Tuple.Create((string)nameChange.OldValue + "_Management_Role", (string)nameChange.NewValue + "_Management_Role");
                    yield return Tuple.Create((string)nameChange.OldValue + "_Management_User", (string)nameChange.NewValue + "_Management_User");
                    yield return Tuple.Create((string)nameChange.OldValue + "_Management_K2Application", (string)nameChange.NewValue + "_Management_K2Application");
                    yield return Tuple.Create((string)nameChange.OldValue + "_Management_ListTemplate", (string)nameChange.NewValue + "_Management_ListTemplate");
                    yield return Tuple.Create((string)nameChange.OldValue + "_Management_RecycleBin", (string)nameChange.NewValue + "_Management_RecycleBin");
                    yield return Tuple.Create((string)nameChange.OldValue + "_Management_SiteTemplate", (string)nameChange.NewValue + "_Management_SiteTemplate");
                }
            }
        }

    }
}
