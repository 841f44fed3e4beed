/*
 * Converts a persisted SmartObject event item into a ComplexType model, and pushes edits to that
 * model back into the persisted object. Shred reads the item's Properties/Locals dictionary for
 * the instance name, GUID, method type, method name and Server entry. It then defers building the
 * event type until completion, where it adds a method reference to the SmartObject instance and
 * groups child shreds under Server, Inputs and Returns members. Alter works the other way: when
 * the referenced SmartObject type changes, it rewrites the Name, Guid and DisplayName locals and
 * renames parameter keys that were renamed on the instance, then calls the base Alter. The static
 * helpers at the end walk the dictionary-entry structure that both paths read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;
using SourceCode.PersistableObjects.Dom;
using SourceCode.Runtime.Services.Extensibility;
using SourceCode.Runtime.Services.PersistableObjects;

namespace SourceCode.Runtime.Services.Workflow.Extenders.Events
{
    [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1313:ParameterNamesMustBeginWithLowerCaseLetter", Justification = "So much easier to recognize these strings when they're capitalized like this.")]
    [WorkflowExtenderExport]
    [HandlesPoType("SourceCode.Workflow.Design.SmartObjects.SmartObjectEventItem", "SourceCode.Workflow.Design, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d")]
    [HandlesType("SmartObjectEventItem", "urn:SourceCode/Workflow", "EventItem", "urn:SourceCode/Workflow")]
    internal class SmartObjectEventExtender : EventExtenderBase
    {
        /// <summary>
        /// Root namespace for SmartObject instance types; each instance namespace is built by
        /// appending the instance name to it.
        /// </summary>
        private static readonly FormalNamespace SmartObjectInstanceNs = new FormalNamespace("urn:SourceCode/SmartObjects/SmartObject");
        /// <summary>
        /// The two parameter dictionaries under Properties that Alter scans for renamed parameters.
        /// </summary>
        private static readonly string[] PropertyCollections = { "Inputs", "Returns" };

        /// <inheritdoc />
        protected override void Shred(PoShredInformation information, TypeRef typeRef)
        {
            var context = information.PoShredContext;
            var target = information.PoObject;

            // An item without a GUID produces no type. The same silent return applies when
            // Properties, Locals or any required local below is missing.
            if (!target.Guid.HasValue)
            {
                return;
            }

            var props = target.Property("Properties");
            if (props == null)
            {
                return;
            }

            var locals = props.Property("Locals");
            if (locals == null)
            {
                return;
            }

            string name = (string)GetDictionaryValue(locals, "Name");
            Guid? instanceGuid = (Guid?)GetDictionaryValue(locals, "Guid");
            // IsList only matters when MethodType is absent: the string "True" selects "list", and
            // anything else, including a missing value, selects "read".
            string listMethodType = (string)GetDictionaryValue(locals, "IsList") == "True" ? "list" : "read";
            string methodType = (string)GetDictionaryValue(locals, "MethodType") ?? listMethodType;
            string methodName = (string)GetDictionaryValue(locals, "MethodName");
            // Only the first entry keyed "Server" is used; the completion callback uses it to pick
            // the children that sit under it.
            var server = GetDictionaryEntries(locals, "Server").FirstOrDefault();

            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(methodType) || string.IsNullOrEmpty(methodName) || server == null)
            {
                return;
            }

            // Children are captured now so the completion callback can distribute them by which
            // dictionary entry each sits under.
            var childShreds = information.GetChildren();

            // The type is built in a callback, so the lookups against si.PoShredContext run at
            // completion time rather than while this item is being shredded.
            information.CompletesWith(si =>
            {
                var eventCt = new ComplexType(typeRef.Name, typeRef.Namespace, typeRef.BaseType);
                eventCt.DisplayName = "SmartObject Wizard";
                eventCt.ForceUpdate();
                var eventNs = eventCt.CreateNamespace();

                var soInstanceNs = new FormalNamespace(SmartObjectInstanceNs, name);
                var soInstanceCt = new TypeRef(name, SmartObjectInstanceNs.ToString(), new TypeRef("SmartObject", "urn:SourceCode/SmartObjects", (TypeRef)null));

                // The return-type namespace nests as instance namespace, then a Methods atom whose
                // item is the method name, then ReturnType. The return type is named after the
                // method type, for example "list" or "read".
                var returnTypeNs = new FormalNamespace(new FormalNamespace(soInstanceNs, new FormalNamespaceAtom("Methods", methodName)), "ReturnType");
                var methodsNs = new FormalNamespace(soInstanceNs, "Methods");
                var soReturnType = new TypeRef(methodType, returnTypeNs.ToString(), (TypeRef)null);

                MethodRef soMethodRef;

                // If no type with the stored name is found but a GUID is stored, the code looks
                // for a SmartObject type whose GUID property equals that GUID. On a match, the
                // name and every namespace derived from it are rebuilt from the found type, so the
                // method reference below points at that type.
                if (si.PoShredContext.FindItem(soInstanceCt) == null && instanceGuid != null)
                {
                    var instanceGuidRef = new ValueRef(instanceGuid.Value);
                    var soInstancePropertyRef = new PropertyRef(new TypeRef("*", "urn:SourceCode/SmartObjects/SmartObject", new TypeRef("SmartObject", "urn:SourceCode/SmartObjects")), "GUID", new TypeRef(DataType.Guid), instanceGuidRef);
                    soInstancePropertyRef = si.PoShredContext.FindItem(soInstancePropertyRef);
                    if (soInstancePropertyRef != null && soInstancePropertyRef.Target is TypeRef)
                    {
                        soInstanceCt = (TypeRef)soInstancePropertyRef.Target;
                        name = soInstanceCt.Name;
                        soInstanceNs = new FormalNamespace(SmartObjectInstanceNs, name);
                        returnTypeNs = new FormalNamespace(new FormalNamespace(soInstanceNs, new FormalNamespaceAtom("Methods", methodName)), "ReturnType");
                        methodsNs = new FormalNamespace(soInstanceNs, "Methods");
                        soReturnType = new TypeRef(methodType, returnTypeNs.ToString(), (TypeRef)null);
                    }
                }

                // Alter later reads this reference's target back to find the instance type when a
                // forced update arrives.
                soMethodRef = new MethodRef(soInstanceCt, methodName, methodsNs.ToString(), soReturnType);
                eventCt.References.Add(soMethodRef);

                var serverCt = new ComplexType("Server", eventNs, new TypeRef("K2Field", "urn:SourceCode/Workflow", (TypeRef)null));
                eventCt.Members.Add(serverCt);

                // Only children under the Server entry go here. Children under none of Server,
                // Inputs or Returns are added nowhere.
                foreach (var child in childShreds)
                {
                    if (child.PoObject.IsUnder(server))
                    {
                        child.AddTo(serverCt);
                    }
                }

                // The Inputs and Returns members are created only when their dictionaries exist.
                // AssignChildren splits each one further by entry.
                var inputDict = props.Property("Inputs");
                if (inputDict != null)
                {
                    var inputsCt = new ComplexType("Inputs", eventNs, new TypeRef("Inputs", "urn:SourceCode/Workflow", new TypeRef("K2Field", "urn:SourceCode/Workflow", (TypeRef)null)));
                    eventCt.Members.Add(inputsCt);

                    AssignChildren(childShreds, inputDict, inputsCt);
                }

                var returnDict = props.Property("Returns");
                if (returnDict != null)
                {
                    var returnsCt = new ComplexType("Returns", eventNs, new TypeRef("Returns", "urn:SourceCode/Workflow", new TypeRef("K2Field", "urn:SourceCode/Workflow", (TypeRef)null)));
                    eventCt.Members.Add(returnsCt);

                    AssignChildren(childShreds, returnDict, returnsCt);
                }

                return eventCt;
            });
        }

        /// <summary>
        /// Creates a member named by an entry's Key the first time a child is found under that
        /// entry, then adds every such child to it, so entries with no children get no member. Each
        /// child is checked against every entry.
        /// </summary>
        private void AssignChildren(IEnumerable<PoShredInformation> children, PoObject dictionary, ComplexType target)
        {
            var ns = target.CreateNamespace();

            foreach (var entry in dictionary.Properties("PersistableObjectDictionaryEntry"))
            {
                ComplexType childCt = null;

                foreach (var child in children)
                {
                    if (child.PoObject.IsUnder(entry))
                    {
                        if (childCt == null)
                        {
                            childCt = new ComplexType((string)entry.PropertyValue("Key"), ns, new TypeRef("PersistableObjectDictionaryEntry", "urn:SourceCode/Workflow", new TypeRef("K2Field", "urn:SourceCode/Workflow", (TypeRef)null)));
                            target.Members.Add(childCt);
                        }

                        child.AddTo(childCt);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the SmartObject type the change refers to: directly when the changed item is a
        /// TypeRef, or, for a forced-update property change, from the first MethodRef target on the
        /// enclosing event type.
        /// </summary>
        public override void Alter(PoAlterInformation alterInfo)
        {
            var context = alterInfo.AlterContext;

            var eventCt = alterInfo.ChangedItem.GetParentOfType<ComplexType>();
            var soInstanceTr = alterInfo.ChangedItem as TypeRef;
            if (soInstanceTr == null && (alterInfo.ChangedItem as Property).IsForcedUpdate())
            {
                soInstanceTr = eventCt.References.OfType<MethodRef>().Select(x => x.Target).OfType<TypeRef>().FirstOrDefault();
            }

            // Only types inheriting from SmartObject in urn:SourceCode/SmartObjects are handled
            // here; anything else goes straight to base.Alter.
            if (soInstanceTr != null && soInstanceTr.IsInheritedFrom("SmartObject", "urn:SourceCode/SmartObjects"))
            {
                // Update the comment (display name) with the SmartObject's display name.
                var soObject = alterInfo.Replacement.Properties("Properties").Properties("Locals").FirstOrDefault();
                if (soObject != null)
                {
                    // Nothing is written to the containers unless the resolved type has a Guid
                    // property holding a value.
                    var soInstanceCt = context.GetComplexType(GetItemOptions.CreateInclude(soInstanceTr, GetOptionFlags.IncludeItem));
                    if (soInstanceCt != null)
                    {
                        var instanceNs = soInstanceCt.CreateNamespace();

                        var guidProperty = soInstanceCt.GetMember<Property>("Guid", instanceNs);
                        if (guidProperty != null)
                        {
                            var guid = guidProperty.Value.GetValueTypeFromReference<Guid>();
                            if (guid != null)
                            {
                                var guidValue = guid.Value;

                                // The PoObject structure of the SO event item.
                                var nameContainer = soObject.PersistableObjectDictionaryEntry("Name").Properties("Value").Properties("Parts").Properties("ValueTypePart").Properties("Value").FirstOrDefault();
                                var guidContainer = soObject.PersistableObjectDictionaryEntry("Guid").Properties("Value").Properties("Parts").Properties("ValueTypePart").Properties("Value").FirstOrDefault();
                                var displayNameContainer = soObject.PersistableObjectDictionaryEntry("DisplayName").Properties("Value").Properties("Parts").Properties("ValueTypePart").Properties("Value").FirstOrDefault();

                                // Clear each container and add the Name and GUID values.
                                if (nameContainer != null)
                                {
                                    nameContainer.Clear();
                                    nameContainer.Append(new PoValue(soInstanceTr.Name));
                                }

                                if (guidContainer != null)
                                {
                                    guidContainer.Clear();
                                    // The "D" format writes the GUID as hyphen-separated hex
                                    // groups without braces.
                                    guidContainer.Append(new PoValue(guidValue.ToString("D")));
                                }

                                if (displayNameContainer != null)
                                {
                                    // Set the comment based on the SmartObject's display name.
                                    displayNameContainer.Clear();
                                    displayNameContainer.Append(new PoValue(soInstanceCt.DisplayName));
                                }
                            }
                        }
                    }

                    // The type is fetched again through the reference's own model, this time to
                    // read its recorded property changes rather than its values.
                    soInstanceCt = soInstanceTr.Model.GetItem(GetItemOptions.CreateInclude(soInstanceTr, GetOptionFlags.IncludeItem))?.Result as ComplexType;
                    if (soInstanceCt != null)
                    {
                        // Build a Dictionary to ensure that input and return parameter references are updated on a SO instance (instance) name change.
                        var paramInsMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

                        // Only the instance's own properties qualify: a namespace with exactly one
                        // atom, "Properties", with no item name, under the SmartObject root and
                        // with an object name equal to the instance name, ignoring case.
                        foreach (var soParamProperty in soInstanceCt.Members.OfType<Property>())
                        {
                            var soParamNs = FormalNamespace.Parse(soParamProperty.Namespace);

                            if (soParamNs.AtomCount == 1 && string.Equals(soParamNs.RootNamespace, SmartObjectInstanceNs.ToString(), StringComparison.Ordinal) && string.Equals(soParamNs.ObjectName, soInstanceCt.Name, StringComparison.OrdinalIgnoreCase) && soParamNs[0].ItemName == null && string.Equals(soParamNs[0].PropertyName, "Properties"))
                            {
                                foreach (var change in soParamProperty.GetChanges().OfType<PropertyChangeInstruction>())
                                {
                                    // Find all Name property changes in the Input and Return properties that change the ParameterName of a SmartObject instance.
                                    if (change.Property.Name.Equals("Name"))
                                    {
                                        var oldName = change.OldValue as string;
                                        var newName = change.NewValue as string;

                                        // Create a 1:1 map for old name to new name.
                                        if (oldName != null && newName != null)
                                        {
                                            // A later rename of the same old name overwrites the
                                            // earlier mapping. Lookups ignore case because of the
                                            // comparer above.
                                            paramInsMap[oldName] = newName;
                                        }
                                    }
                                }
                            }
                        }

                        // In both Inputs and Returns, the entry Key and the Value's Name are each
                        // rewritten on their own when found in the map, so one can change without
                        // the other.
                        foreach (var paramType in PropertyCollections)
                        {
                            // Get all dictionary entries for both Input and Return parameters.
                            foreach (var dictionaryEntry in alterInfo.Replacement.Properties("Properties").Properties(paramType).Properties("PersistableObjectDictionaryEntry"))
                            {
                                var key = dictionaryEntry.Property("Key");
                                var smartObjInputParameter = dictionaryEntry.Properties("Value").Properties("Name").FirstOrDefault();

                                string newName;
                                if (key != null && paramInsMap.TryGetValue((string)key, out newName))
                                {
                                    key.Clear();
                                    key.Append(new PoValue(newName));
                                }

                                if (smartObjInputParameter != null && paramInsMap.TryGetValue((string)smartObjInputParameter, out newName))
                                {
                                    smartObjInputParameter.Clear();
                                    smartObjInputParameter.Append(new PoValue(newName));
                                }
                            }
                        }
                    }
                }
            }

            // The base Alter runs in every case, after any rewriting above.
            base.Alter(alterInfo);
        }

        /// <inheritdoc />
        protected override TypeRef CreateBaseType()
        {
            // Chains SmartObjectEventItem onto whatever base type the event extender base
            // supplies.
            return new TypeRef("SmartObjectEventItem", "urn:SourceCode/Workflow", base.CreateBaseType());
        }

        private static IEnumerable<PoObject> GetDictionaryEntries(PoObject obj, string name)
        {
            return obj.Properties("PersistableObjectDictionaryEntry").Where(x => (string)x.PropertyValue("Key") == name);
        }

        private static IEnumerable<PoObject> GetDictionaryEntryValues(PoObject obj, string name)
        {
            // Follows the path Value, Value, Parts beneath each matching entry. GetDictionaryValue
            // continues the path from here.
            return GetDictionaryEntries(obj, name).Properties("Value").Properties("Value").Properties("Parts");
        }

        private static PoValue GetDictionaryValue(PoObject obj, string name)
        {
            // Takes the first value along ValueTypePart, Value. It yields null when no entry has
            // the key or the path is incomplete, and Shred treats that null as an absent local.
            return GetDictionaryEntryValues(obj, name).Properties("ValueTypePart").Properties("Value").Values().FirstOrDefault();
        }
    }
}
