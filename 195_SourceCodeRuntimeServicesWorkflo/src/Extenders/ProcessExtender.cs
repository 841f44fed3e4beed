/*
 * Builds a design-time ComplexType model of a workflow process from its persisted document during
 * shredding, and writes design-time edits back into that document during alter. Shred defers all
 * building to a completion callback. The callback assembles activity, event, escalation, rule,
 * assembly-reference, current-view and data-field members, pairs shredded children with the types
 * they belong to, and then lets every imported process feature extend the result. Alter routes a
 * change in one of three ways: forced-update properties go to the process features, other property
 * value edits are written into data field or activity nodes, and activity DisplayName changes
 * update the activity node. The static Name is kept per thread and is read only when a namespace
 * is created.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;
using SourceCode.ComponentModel.Services;
using SourceCode.PersistableObjects.Dom;
using SourceCode.Runtime.Services.PersistableObjects;
using SourceCode.Runtime.Services.PersistableObjects.PersistableTypes.Workflow;

namespace SourceCode.Runtime.Services.Workflow.Extenders
{
    /// <summary>
    /// The attributes register this extender for Process types derived from Object in
    /// urn:SourceCode/Workflow, for shredding, design and export filtering, and tie it to one
    /// persistable object type name.
    /// </summary>
    [WorkflowExtenderExport]
    [Extensibility.HandlesType("Process", "urn:SourceCode/Workflow", "Object", "urn:SourceCode/Workflow", Extensibility.HandlesTypeFlags.ShredOut | Extensibility.HandlesTypeFlags.Design | Extensibility.HandlesTypeFlags.ExportFilter)]
    [PersistableObjects.HandlesPoType("SourceCode.Workflow.Design.DefaultProcess", "SourceCode.Workflow.Authoring, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d")]
    internal sealed class ProcessExtender : WorkflowExtenderBase
    {
        /// <summary>
        /// Because of ThreadStatic each thread sees its own value, and on a thread that never
        /// assigned it the value is null.
        /// </summary>
        [ThreadStatic]
        internal static string Name;

        /// <summary>
        /// Filled by composition and used only to look up workflow assembly files during shredding.
        /// </summary>
        [Import(typeof(IQueryContext))]
        private IQueryContext _queryContext;

        /// <summary>
        /// Holds every composed process feature extender; both Shred and Alter check for null
        /// before iterating it.
        /// </summary>
        [ImportMany(typeof(ProcessFeatureExtenderBase))]
        private IEnumerable<ProcessFeatureExtenderBase> _processFeatures;

        public ProcessExtender() : base()
        {
        }

        /// <summary>
        /// Ignores obj and getOptions and nests the thread's current Name under the incoming
        /// namespace.
        /// </summary>
        protected override FormalNamespace OnCreateNamespace(FormalNamespace formalNamespace, PoObject obj, GetItemOptions getOptions)
        {
            return new FormalNamespace(formalNamespace, Name);
        }

        /// <summary>
        /// Checks its arguments, then registers a completion callback that builds the process type,
        /// so no type is built while Shred itself runs.
        /// </summary>
        protected override void Shred(PoShredInformation information, TypeRef typeRef)
        {
            if (information == null)
            {
                throw new ArgumentNullException("information");
            }
            if (typeRef == null)
            {
                throw new ArgumentNullException("typeRef");
            }
            // The children are requested here, but AddChildrenToComplexTypes only enumerates them
            // with ToList when the callback runs.
            var children = information.GetChildren();
            information
                .CompletesWith((ctx) =>
                {
                    // CreateBaseType resolves to this class's override, so the new type's base
                    // chain starts with Process.
                    var ct = new ComplexType(typeRef.Name, typeRef.Namespace, CreateBaseType());
                    AddChildrenToComplexTypes(children, ct, information, typeRef);
                    // forced turns true as soon as one feature exists, so ForceUpdate runs once
                    // after all features; with a null or empty feature set it never runs.
                    bool forced = false;

                    if (_processFeatures != null)
                    {
                        foreach (ProcessFeatureExtenderBase feature in _processFeatures)
                        {
                            forced = true;
                            feature.ExtendProcess(ctx, ct);
                        }
                    }

                    if (forced)
                    {
                        ct.ForceUpdate();
                    }

                    // EventsImplicit is added whether or not any feature ran.
                    ct.Flags |= ComplexTypeFlags.EventsImplicit;
                    return ct;
                });
        }

        /// <summary>
        /// Adds members to ct from the process document and pairs shredded children with the member
        /// types they belong to. Children whose Result matches an event by namespace and name are
        /// attached directly. Document objects for unmatched events, escalations, rules and
        /// activities are queued as pairs. Anything still unclaimed is added to ct itself.
        /// </summary>
        private void AddChildrenToComplexTypes(IEnumerable<PoShredInformation> children, ComplexType ct, PoShredInformation information, TypeRef typeRef)
        {
            // we want to be able to remove from this list
            var tmp = children.ToList();
            // Each entry pairs a document object with the member type it should be shredded into;
            // AddToAndRemoveFromSource consumes these after the document walk.
            var addToAndRemove = new List<Tuple<PoObject, ComplexType>>();

            // Every member namespace below is derived from the process type's own namespace.
            var fn = FormalNamespace.Parse(ct.CreateNamespace());
            // When the document is null, the activity, reference and CurrentView sections are
            // skipped, but the remaining children and the data fields are still added.
            var proc = information.PoObject.Document;
            if (proc != null)
            {
                // Activities
                var activityNs = new FormalNamespace(fn, "Activity");
                // The start activity is treated the same as the activities in the Activities list.
                var acts = proc.Properties("Process").Properties("Activities").Properties("Activity").Concat(
                    proc.Properties("Process").Properties("StartActivity"));
                foreach (var act in acts)
                {
                    var name = (string)act.PropertyValue("Name");
                    var displayName = (string)act.PropertyValue("DisplayName");
                    // Each activity becomes a member type named after the activity, in an Activity
                    // namespace under the process namespace.
                    var actCt = new ComplexType(name, activityNs.ToString(), new TypeRef("Activity", "urn:SourceCode/Workflow"));
                    // An empty or missing DisplayName leaves whatever display name the constructor
                    // assigned.
                    if (!string.IsNullOrEmpty(displayName))
                    {
                        actCt.DisplayName = displayName;
                    }
                    ct.Members.Add(actCt);
                    // we're going to create a child event namespace defining the events that have changed
                    var eventsNs = new FormalNamespace(FormalNamespace.Parse(actCt.CreateNamespace()), "Event").ToString();
                    foreach (var evt in act.Properties("Events").Properties("Event"))
                    {
                        var eventName = (string)evt.PropertyValue("Name");
                        // The event type's base chain is EventItem, then Object, then
                        // PersistableObject.
                        var eventCt = new ComplexType(eventName, eventsNs, new TypeRef("EventItem", "urn:SourceCode/Workflow", new TypeRef("Object", "urn:SourceCode/Workflow", new TypeRef("PersistableObject", "urn:SourceCode/ComponentModel"))));
                        actCt.Members.Add(eventCt);

                        bool hasEvent = false;
                        // Linear search over the children not yet claimed. The first match is
                        // attached to the event type and removed, so it cannot also match a later
                        // event or be added to ct at the end. The break right after RemoveAt means
                        // the index shift never skips an element.
                        for (int i = 0; i < tmp.Count; i++)
                        {
                            // no need to Parse here, since the ns has to be set when the typedref comes in
                            var info = tmp[i].Result as TypedItemBase;
                            if (info != null)
                            {
                                if (info.Namespace == eventsNs && info.Name == eventName)
                                {
                                    tmp[i].AddTo(eventCt);
                                    tmp.RemoveAt(i);
                                    hasEvent = true;
                                    break;
                                }
                            }
                        }

                        // When no shredded child claimed this event, the event item is looked up
                        // anywhere in the document by its EventItemGuid and queued for pairing
                        // with the event type.
                        if (!hasEvent)
                        {
                            var eventGuid = (Guid)evt.PropertyValue("EventItemGuid");
                            var eventObj = information.PoObject.Document.DescendantObjects(eventGuid).FirstOrDefault();
                            addToAndRemove.Add(Tuple.Create(eventObj, eventCt));
                        }
                    }

                    // we're going to create a child escalation namespace defining the escalations that have changed
                    var escsNs = new FormalNamespace(FormalNamespace.Parse(actCt.CreateNamespace()), "Escalation");
                    var escsNsStr = escsNs.ToString();
                    foreach (var esc in act.Properties("Escalations").Objects())
                    {
                        var escName = (string)esc.PropertyValue("Name");
                        var escNs = new FormalNamespace(escsNs, escName).ToString();

                        var actionGuid = (Guid?)esc.PropertyValue("ActionGuid");
                        var ruleGuid = (Guid?)esc.PropertyValue("RuleGuid");

                        // An escalation with neither an ActionGuid nor a RuleGuid gets no member
                        // at all. The escalation type lives in the Escalation namespace, but its
                        // Action and Rule children use the deeper escNs, which also carries the
                        // escalation's name. For example, an escalation with only a RuleGuid
                        // yields one escalation type with a single Rule child.
                        if (actionGuid.HasValue || ruleGuid.HasValue)
                        {
                            var escCt = new ComplexType(escName, escsNsStr, new TypeRef("Escalation", "urn:SourceCode/Workflow", base.CreateBaseType()));
                            actCt.Members.Add(escCt);
                            if (actionGuid.HasValue)
                            {
                                var act2Ns = new ComplexType("Action", escNs, new TypeRef("EscalationAction", "urn:SourceCode/Workflow", base.CreateBaseType()));
                                escCt.Members.Add(act2Ns);
                                var act2Obj = information.PoObject.Document.DescendantObjects(actionGuid.Value).FirstOrDefault();
                                addToAndRemove.Add(Tuple.Create(act2Obj, act2Ns));
                            }
                            if (ruleGuid.HasValue)
                            {
                                var rule = new ComplexType("Rule", escNs, new TypeRef("EscalationRule", "urn:SourceCode/Workflow", base.CreateBaseType()));
                                escCt.Members.Add(rule);
                                var ruleObj = information.PoObject.Document.DescendantObjects(ruleGuid.Value).FirstOrDefault();
                                addToAndRemove.Add(Tuple.Create(ruleObj, rule));
                            }
                        }
                    }

                    // Each of the four rule kinds is added only when its guid is set and the
                    // referenced object exists in the document; see ShredSimpleProperty.
                    ShredSimpleProperty(addToAndRemove, proc, act, actCt, "DestinationRuleGuid", "DestinationRule", () => new TypeRef("DestinationRule", "urn:SourceCode/Workflow", base.CreateBaseType()));
                    ShredSimpleProperty(addToAndRemove, proc, act, actCt, "PrecedingRuleGuid", "PrecedingRule", () => new TypeRef("PrecedingRule", "urn:SourceCode/Workflow", base.CreateBaseType()));
                    ShredSimpleProperty(addToAndRemove, proc, act, actCt, "StartRuleGuid", "StartRule", () => new TypeRef("StartRule", "urn:SourceCode/Workflow", base.CreateBaseType()));
                    ShredSimpleProperty(addToAndRemove, proc, act, actCt, "SucceedingRuleGuid", "SucceedingRule", () => new TypeRef("SucceedingRule", "urn:SourceCode/Workflow", base.CreateBaseType()));

                    // The activity object itself is queued last, paired with its activity type.
                    addToAndRemove.Add(Tuple.Create(act, actCt));
                }

                // Assemblies
                foreach (var child in proc.Properties("Process").Properties("References").Objects())
                {
                    switch (child.Name)
                    {
                        case @"AssemblyReference":
                            // A missing CopyLocal counts as 1, so only references explicitly
                            // marked with another value, or with no path, are skipped.
                            var cl = (int?)child.PropertyValue("CopyLocal");
                            if (!cl.HasValue)
                            {
                                cl = 1;
                            }
                            var path = (string)child.PropertyValue("Path");
                            if (cl == 1 && !string.IsNullOrEmpty(path))
                            {
                                // Keeps the text after the last backslash, so "C:\lib\Foo.dll"
                                // becomes "Foo.dll". A path with no backslash gives -1 + 1 = 0 and
                                // is kept whole.
                                path = path.Substring(path.LastIndexOf('\\') + 1); // just need the file name
                                // The Version atom is the wildcard "*", so the query can return
                                // every stored version of the file under this process's name.
                                var ns = new FormalNamespace("urn:SourceCode/Files/Workflow/Assembly", ct.Name, new FormalNamespaceAtom("Version", "*")).ToString();
                                var assemblyRef = new TypeRef(path, ns.ToString(), new TypeRef("Assembly", "urn:SourceCode/Files/Workflow/Assembly", new TypeRef("Assembly", "urn:SourceCode/Files", new TypeRef("File", "urn:SourceCode/Files"))));

                                // Candidates are ordered by their integer Version atom, and
                                // LastOrDefault takes the highest. A missing or non-numeric
                                // version counts as -1, so versions "x", "2" and "10" sort as -1,
                                // 2, 10 and "10" is chosen. Because OrderBy is stable, ties keep
                                // query order and the last of them wins.
                                assemblyRef = _queryContext.FindItems(QueryItemOptions.Create(assemblyRef)).Result
                                    .OfType<TypeRef>().OrderBy(x =>
                                        {
                                            var attemptTryValue = FormalNamespace.Parse(x.Namespace).Where(y => y.PropertyName == "Version")
                                                .Select(y => y.ItemName).FirstOrDefault();

                                            int value = -1;
                                            if (!string.IsNullOrEmpty(attemptTryValue) && !int.TryParse(attemptTryValue, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out value))
                                            {
                                                // TryParse sets value to 0 when it fails, so it is
                                                // reset here to keep unparsable versions below
                                                // version 0.
                                                value = -1;
                                            }
                                            return value;
                                        }).LastOrDefault();

                                // When no stored version is found, the reference is dropped
                                // without error.
                                if (assemblyRef != null)
                                {
                                    assemblyRef.Required = true;
                                    ct.References.Add(assemblyRef);
                                }
                            }
                            break;

                        // A project reference aborts the whole shred with ProjectRefException.
                        case @"ProjectReference":
                            throw new ProjectRefException();
                    }
                }

                // CurrentView
                foreach (var process in proc.Properties("Process"))
                {
                    // Adds one read-only text property, CurrentView, in the process namespace for
                    // each Process node.
                    ct.Members.Add(new Property("CurrentView", fn.ToString(), new TypeRef(DataType.Text), AssignableModifiers.ReadOnly, new ValueRef((string)process.PropertyValue("CurrentView")), false));
                } // Process\CurrentView
            }

            // Queued pairs are applied first, then every child still in tmp is added straight to
            // the process type.
            tmp.AddToAndRemoveFromSource(addToAndRemove);
            tmp.AddTo(ct);
            // Datafields
            var dfNs = new FormalNamespace(fn, new FormalNamespaceAtom("DataField"));
            foreach (var item in information.PoObject.Properties("DataFields").Properties("DataField"))
            {
                ShredDataField(ct, dfNs, item);
            }

            //Activity datafiels.... dont do it in the Activity complex type since it will inherit correctly,
            // this is here so that we have any access to Activity datafields at design time.
            foreach (var item in information.PoObject.Properties("Activities").Properties("Activity"))
            {
                // The namespace nests a DataField atom under an Activity atom carrying the
                // activity's name, mirroring the path that AlterProperty walks back.
                var dfNs2 = new FormalNamespace(
                    new FormalNamespace(fn, new FormalNamespaceAtom("Activity", (string)item.PropertyValue("Name"))),
                    new FormalNamespaceAtom("DataField"));
                foreach (var childItem in item.Properties("DataFields").Properties("DataField"))
                {
                    ShredDataField(ct, dfNs2, childItem);
                }
            }
        }

        /// <summary>
        /// Adds one property for a data field. Failure to read or convert Type, Value, Hidden or
        /// MetaData skips the field silently. Hidden equal to 1 makes the property private, and
        /// MetaData equal to "System" makes it read-only; Name is read outside the try block.
        /// </summary>
        private static void ShredDataField(ComplexType ct, FormalNamespace dfNs, PoObject item)
        {
            TypeRef type;
            object value = null;
            MemberScope scope = MemberScope.Public;
            var modifiers = AssignableModifiers.ReadWrite;
            try
            {
                type = ConvertFromWorkflowType((string)item.PropertyValue("Type"));
                value = (string)item.PropertyValue("Value");
                if ((int?)item.PropertyValue("Hidden") == 1)
                {
                    scope = MemberScope.Private;
                }
                if ((string)item.PropertyValue("MetaData") == "System")
                {
                    modifiers = AssignableModifiers.ReadOnly;
                }
            }
            catch
            {
                return;
            }

            var dfMember = new Property((string)item.PropertyValue("Name"), dfNs.ToString(), type, modifiers, ToValueRef(value, type), false)
            {
                Scope = scope
            };

            ct.Members.Add(dfMember);
        }

        /// <summary>
        /// Adds a child type named ctName in the activity's namespace only when the guid property
        /// is set and the document contains that object, and queues that object for shredding into
        /// the new type. baseType is invoked only in that case.
        /// </summary>
        private static void ShredSimpleProperty(List<Tuple<PoObject, ComplexType>> targets, PoDocument doc, PoObject activity, ComplexType actCt, string propertyName, string ctName, Func<TypeRef> baseType)
        {
            var guid = (Guid?)activity.PropertyValue(propertyName);
            if (guid.HasValue)
            {
                var ruleObj = doc.DescendantObjects(guid.Value).FirstOrDefault();
                if (ruleObj != null)
                {
                    var ruleCt = new ComplexType(ctName, actCt.CreateNamespace(), baseType());
                    actCt.Members.Add(ruleCt);
                    targets.Add(Tuple.Create(ruleObj, ruleCt));
                }
            }
        }

        protected override TypeRef CreateBaseType()
        {
            // Puts Process on top of whatever base type the base class creates.
            return new TypeRef("Process", "urn:SourceCode/Workflow", base.CreateBaseType());
        }

        /// <summary>
        /// A Property, or any item inside one, is routed by the property's state. Forced-update
        /// properties inside a Process-derived type go to every feature's AlterProcess. Other
        /// property changes, except renames of Name or Namespace, are written into the document by
        /// AlterProperty. A changed Activity-derived type that is not inside a property goes to
        /// AlterActivity. base.Alter runs afterwards in every case that does not throw.
        /// </summary>
        public override void Alter(PoAlterInformation alterInfo)
        {
            if (alterInfo == null)
            {
                throw new ArgumentNullException("alterInfo");
            }
            var prop = alterInfo.ChangedItem as Property ?? alterInfo.ChangedItem.GetParentOfType<Property>();
            if (prop != null)
            {
                var propChange = alterInfo.Change as PropertyChangeInstruction;
                if (prop.IsForcedUpdate())
                {
                    var ct = prop.GetParentOfType<ComplexType>();
                    if (ct != null && ct.IsInheritedFrom("Process", "urn:SourceCode/Workflow"))
                    {
                        if (_processFeatures != null)
                        {
                            foreach (var feature in _processFeatures)
                            {
                                feature.AlterProcess(alterInfo, ct);
                            }
                        }
                    }
                }
                else if (propChange != null && propChange.Property.Name != "Name" && propChange.Property.Name != "Namespace")
                {
                    AlterProperty(alterInfo, prop);
                }
            }
            else
            {
                var actCt = alterInfo.ChangedItem as ComplexType;
                if (actCt != null && actCt.IsInheritedFrom("Activity", "urn:SourceCode/Workflow"))
                {
                    AlterActivity(alterInfo, actCt);
                }
            }
            base.Alter(alterInfo);
        }

        /// <summary>
        /// Only DisplayName changes have an effect. The activity node in the replacement document
        /// is found by the changed item's name, and its DisplayName content is replaced with the
        /// new value. Any other property leaves the document untouched.
        /// </summary>
        private void AlterActivity(PoAlterInformation alterInfo, ComplexType ct)
        {
            IEnumerable<PoObject> targets = null;
            var propChange = alterInfo.Change as PropertyChangeInstruction;
            if (propChange != null)
            {
                if (targets == null)
                {
                    targets = new[] { alterInfo.Replacement };
                }

                switch (propChange.Property.Name)
                {
                    case "DisplayName":
                        targets = targets.Properties("Activities").Properties("Activity").Where(x => (string)x.PropertyValue("Name") == alterInfo.ChangedItem.Name);
                        var objToModify = targets.Properties("DisplayName").FirstOrDefault();
                        // An activity without a DisplayName node is left as it is; no node is
                        // created.
                        if (objToModify == null)
                        {
                            return;
                        }
                        objToModify.Clear();
                        objToModify.Append(new PoValue(propChange.NewValue.ToString()));
                        return;

                    default:
                        targets = Enumerable.Empty<PoObject>();
                        break;
                }
            }
        }

        /// <summary>
        /// Walks the property's namespace atoms in order, narrowing from the replacement document
        /// at each step. An Activity atom with a name selects that activity. A DataField atom
        /// without an item name selects the Value node of the data field named after the property.
        /// Atoms Activity(Approve), DataField thus reach
        /// Activities/Activity[Name=Approve]/DataFields/DataField[Name=prop.Name]/Value. Any other
        /// atom or form stops without writing.
        /// </summary>
        private void AlterProperty(PoAlterInformation alterInfo, Property prop)
        {
            IEnumerable<PoObject> targets = null;
            foreach (var atom in FormalNamespace.Parse(prop.Namespace))
            {
                if (targets == null)
                {
                    targets = new[] { alterInfo.Replacement };
                }

                switch (atom.PropertyName)
                {
                    case "DataField":
                        if (atom.ItemName == null) // don't support full namespace deep edits!
                        {
                            targets = targets.Properties("DataFields").Properties("DataField").Where(x => (string)x.PropertyValue("Name") == prop.Name).Properties("Value");
                        }
                        else
                        {
                            return;
                        }
                        break;

                    case "Activity":
                        if (atom.ItemName != null)
                        {
                            targets = targets.Properties("Activities").Properties("Activity").Where(x => (string)x.PropertyValue("Name") == atom.ItemName);
                        }
                        else
                        {
                            return;
                        }
                        break;

                    default:
                        targets = Enumerable.Empty<PoObject>();
                        return;
                }
            }

            // targets remains null only when the namespace has no atoms, and then nothing is
            // written.
            if (targets == null)
            {
                return;
            }

            var obj = targets.FirstOrDefault();
            if (obj == null)
            {
                return;
            }

            // Only the first matching node is changed: its content is cleared and replaced with
            // the property's current value object.
            obj.Clear();

            obj.Append(new PoValue(prop.Value.GetObjectFromReference()));
        }
    }
}
