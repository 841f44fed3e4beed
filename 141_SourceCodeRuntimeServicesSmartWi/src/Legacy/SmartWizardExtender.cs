/*
 * Updates smart wizard data in a persistable document after the items that wizard controls point
 * to are renamed or replaced. Alter reads the wizard's WizardXML and the document's ItemReferences
 * XML field. It then rewrites values in the "myfields" dictionary, mapping elements of the parsed
 * wizard XML and the item reference settings held by an SOItemReferenceManager, and it writes the
 * manager's XML back into the ItemReferences field once changes were recorded. A static key list,
 * reset in OnBeforeShredChildren, keeps a dictionary entry or mapping from being rewritten twice
 * in one pass. Renames not carried by a direct reference are looked up in a ChangesVisitor, which
 * is built on first need and cached per alter context through GetChangesInfo.
 */
#pragma warning disable 1591

using System;
using System.Xml.Linq;
using System.Linq;
using System.Collections.Generic;
using SourceCode.Workflow.ItemReferences.SmartObjectItem;
using SourceCode.Workflow.ItemReferences.Base;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;
using SourceCode.Runtime.Services.Extensibility;
using SourceCode.Runtime.Services.PersistableObjects;
using SourceCode.Runtime.Services.Workflow;
using SourceCode.Runtime.Services.Workflow.Extenders;
using SourceCode.PersistableObjects.Dom;

namespace SourceCode.Runtime.Services.SmartWizards.Legacy
{
    /// <summary>
    /// Used to break dependencies for removal and renames of Service types, SmartObjects and ItemReferences.
    /// </summary>
    [WorkflowExtenderExport]
    [HandlesType("itemreference", "urn:sourcecode/componentmodel/itemreferences")]
    [HandlesType("smartwizard", "urn:sourcecode/componentmodel/smartwizards", "itemreference", "urn:sourcecode/componentmodel/itemreferences")]
    [HandlesType("SmartWizardItemRef", "urn:SourceCode/SmartWizards", "itemreference", "urn:sourcecode/componentmodel/itemreferences")]
    class SmartWizardExtender : EventExtenderBase
    {
        /// <summary>
        /// Name and namespace of the item-reference base type, the same pair given as base in the
        /// HandlesType attributes above.
        /// </summary>
        public const string BaseTypeNamesSpace = "urn:sourcecode/componentmodel/itemreferences";
        public const string BaseTypeName = "itemreference";
        /// <summary>
        /// Serves as a ResultType value, as the mapping attribute holding the SmartObject name, and
        /// as the base type name compared in Alter.
        /// </summary>
        private const string SmartObject = "SmartObject";
        /// <summary>
        /// Dictionary key of the control entry that holds the selected SmartObject name.
        /// </summary>
        private const string SmartObjectName = "SmartObjectName";
        private const string ServiceInstance = "ServiceInstance";
        /// <summary>
        /// Dictionary key of the control entry that holds the selected service instance name.
        /// </summary>
        private const string ServiceInstanceName = "ServiceInstanceName";
        /// <summary>
        /// ResultType value for controls that reference nothing; such controls are skipped.
        /// </summary>
        private const string None = "None";
        /// <summary>
        /// Name of the XmlField entry on the document root whose Value holds the item references
        /// XML.
        /// </summary>
        private const string ItemReferences = "ItemReferences";
        static readonly FormalNamespace SmartObjectInstanceNs = new FormalNamespace("urn:SourceCode/SmartObjects/SmartObject");
        static readonly FormalNamespace ServiceInstanceNs = new FormalNamespace("urn:SourceCode/SmartObjects/ServiceInstance");
        /// <summary>
        /// Static, so every extender instance shares one list; it holds dictionary entry GUIDs in
        /// "B" format and "WizXml"-prefixed mapping names already handled in the current pass.
        /// </summary>
        private static List<string> _alterContext = new List<string>();  //fixes bulk upgrades preventing mass confusion

        /// <summary>
        /// Builds the type chain "smartwizard" on top of whatever base type the base class creates.
        /// </summary>
        protected override TypeRef CreateBaseType()
        {
            return new TypeRef("smartwizard", "urn:sourcecode/componentmodel/smartwizards", base.CreateBaseType());
        }

        /// <summary>
        /// Does nothing for this type.
        /// </summary>
        protected override void Shred(PoShredInformation information, TypeRef typeRef)
        {
        }

        /// <summary>
        /// Starts each shred with an empty key list, so keys recorded in an earlier pass don't
        /// block changes in this one.
        /// </summary>
        protected override void OnBeforeShredChildren(PoShredContext context, PoObject obj, GetItemOptions getOptions)
        {
            _alterContext = new List<string>();
            base.OnBeforeShredChildren(context, obj, getOptions);
        }

        /// <summary>
        /// Runs in a fixed order: first item reference settings, then WizardXML controls or
        /// mappings, then process-wide renames; finally the manager's XML is stored when that last
        /// step reports changes.
        /// </summary>
        public override void Alter(PoAlterInformation alterInfo)
        {
            bool changesMade = false;
            // Nearest ComplexType ancestor of the changed item; it can be null, and each branch
            // below tests for that before use.
            var wizardAssemblyItem = alterInfo.ChangedItem.GetParentOfType<ComplexType>();
            // Assumes the reference is a PoContainer with a WizardXML property; the first value is
            // taken, or null when there is none.
            string wizardXml = (string)((PoContainer)((PoContainer)alterInfo.Reference).Property("WizardXML")).Values().FirstOrDefault();
            // Selects the XmlField whose Name equals "ItemReferences" and takes its first Value;
            // null when the document has no such field.
            string itemReferencesXml = (string)((PoContainer)alterInfo.Reference.Document.RootObject).Properties("XmlFields").Properties("XmlField").Where(tmp => (string)((PoContainer)tmp).PropertyValue("Name") == ItemReferences).Properties("Value").Values().FirstOrDefault();
            SOItemReferenceManager manager = new SOItemReferenceManager(itemReferencesXml);
            // Touches only SmartWizardItemRef types; it edits the manager's settings before any
            // WizardXML work, and the returned dictionary isn't used here.
            ApplyItemRefChanges(manager, itemReferencesXml, wizardAssemblyItem);

            // An empty or missing WizardXML skips the control and mapping passes, but the
            // process-wide pass below still runs.
            if (!string.IsNullOrEmpty(wizardXml))
            {
                // XElement.Parse throws on malformed XML and nothing in Alter catches it, so the
                // whole alter fails in that case.
                XElement wizardRoot = XElement.Parse(wizardXml);
                if (wizardRoot != null)
                {
                    // Two wizard kinds are handled: XML-control wizards, which rewrite dictionary
                    // entries per control, and item-ref wizards, which rewrite SmartObject
                    // mappings.
                    if (wizardAssemblyItem != null && wizardAssemblyItem.IsInheritedFrom("SmartWizardXmlControl", "urn:SourceCode/SmartWizards"))
                    {
                        // The first TypeRef among the wizard type's references is taken as the new
                        // target item for every control below.
                        TypeRef itemRef = wizardAssemblyItem.References.OfType<TypeRef>().FirstOrDefault();
                        if (itemRef != null)
                        {
                            // Expects a WizardPages element, with a Body in each WizardPage;
                            // Element returns null when one is missing, and the following call on
                            // it would throw.
                            foreach (XElement wizardPage in wizardRoot.Element("WizardPages").Elements("WizardPage"))
                            {
                                foreach (XElement wControl in wizardPage.Element("Body").Elements())
                                {
                                    // Only controls whose ResultType is present and not "None" can
                                    // hold a reference.
                                    if (wControl.Attribute("ResultType") != null && wControl.Attribute("ResultType").Value != None)
                                    {
                                        // Finds the dictionary entry keyed by the control's Name
                                        // attribute; SingleOrDefault throws if two entries share
                                        // that key.
                                        var persistableObjectDictionaryEntry = ((PoContainer)((PoContainer)alterInfo.Reference).Property("myfields")).Properties("PersistableObjectDictionaryEntry")
                                            .SingleOrDefault(tmp => (string)((PoContainer)((PoContainer)tmp).Property("Key")).Values().FirstOrDefault() == wControl.Attribute("Name").Value);
                                        if (persistableObjectDictionaryEntry != null)
                                        {
                                            bool applyStandardChanges = true;
                                            switch (wControl.Attribute("ResultType").Value)
                                            {
                                                // When the target's base type isn't named
                                                // SmartObject, the control is resolved with a null
                                                // itemRef, so its new name comes from the recorded
                                                // Name changes rather than from the target.
                                                case SmartObject:
                                                    if (!itemRef.BaseType.Name.Equals(SmartObject, StringComparison.OrdinalIgnoreCase))
                                                    {
                                                        applyStandardChanges = false;
                                                    }
                                                    ApplySmartObjectNameChange(alterInfo, wControl.Attribute("Name").Value, applyStandardChanges ? itemRef : null, wizardAssemblyItem);
                                                    // The shared SmartObjectName entry is always
                                                    // resolved through the recorded changes, whatever
                                                    // the target is.
                                                    ApplySmartObjectNameChange(alterInfo, SmartObjectName, null, wizardAssemblyItem);
                                                    break;
                                                // The ServiceInstanceName entry is rewritten from
                                                // the target even when the target isn't a service
                                                // instance; only the standard change is suppressed
                                                // in that case.
                                                case ServiceInstance:
                                                    if (!itemRef.IsInheritedFrom("Service Instance", "urn:SourceCode/SmartObjects"))
                                                    {
                                                        applyStandardChanges = false;
                                                    }
                                                    ApplyServiceInstanceNameChange(alterInfo, ServiceInstanceName, itemRef);
                                                    ApplySmartObjectNameChange(alterInfo, SmartObjectName, null, wizardAssemblyItem);
                                                    break;
                                                // Any other ResultType leaves the control's entry
                                                // untouched.
                                                default:
                                                    applyStandardChanges = false;
                                                    break;
                                            }

                                            // The standard change runs at most once per entry GUID
                                            // in a pass, because ApplyStandardPoObjectChanges
                                            // records the key.
                                            if (applyStandardChanges)
                                            {
                                                ApplyStandardPoObjectChanges(persistableObjectDictionaryEntry, alterInfo, itemRef);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (wizardAssemblyItem != null && wizardAssemblyItem.IsInheritedFrom("SmartWizardItemRef", "urn:SourceCode/SmartWizards"))
                    {
                        // Item-ref wizards rewrite their SmartObjectMapping elements and the
                        // control entries those mappings name.
                        ApplySmartWizardsItemRefChanges(wizardAssemblyItem, wizardRoot, alterInfo);
                    }
                }
            }

            // Null when wizardAssemblyItem is null; the reference pass below is then skipped.
            var rootComplexType = wizardAssemblyItem != null ? wizardAssemblyItem.GetRootParentOfType<ComplexType>() : null;
            // Only WorkflowSetting references found under the root type trigger the process-wide
            // pass.
            var itemRefReferences = rootComplexType != null ? ReferenceVisitor.GetReferences(rootComplexType).OfType<TypeRef>().Where(x => x.IsInheritedFrom("WorkflowSetting", "urn:SourceCode/SharePoint")) : null;
            // changesMade is not set before this point, so the pass runs whenever such references
            // exist.
            if (!changesMade && itemRefReferences != null && itemRefReferences.Any())
            {
                // Sets changesMade through its out parameter; it is the only source of true for
                // the write-back below.
                ApplyItemRefChangesToRCComponents(rootComplexType, manager, alterInfo.AlterContext, out changesMade);
            }

            if (changesMade)
            {
                // The manager serializes all settings updated so far, including those from
                // ApplyItemRefChanges earlier in Alter.
                itemReferencesXml = manager.ItemReferencesXml;
                // Same lookup as at the start of Alter, but it keeps the Value container so its
                // content can be replaced.
                var itemReferencesPoEntry = ((PoContainer)alterInfo.Reference.Document.RootObject).Properties("XmlFields").Properties("XmlField").Where(tmp => (string)((PoContainer)tmp).PropertyValue("Name") == ItemReferences).Properties("Value").FirstOrDefault();
                // Without a matching field the updated XML is not stored anywhere; when there is
                // one, its old content is cleared and a single new value is appended.
                if (itemReferencesPoEntry != null)
                {
                    ((PoContainer)itemReferencesPoEntry).Clear();
                    ((PoContainer)itemReferencesPoEntry).Append(new PoValue(itemReferencesXml));
                }
            }
        }

        /// <summary>
        /// Rewrites one dictionary entry's stored value to point at itemRef; entries without a GUID
        /// get an empty key and are skipped.
        /// </summary>
        void ApplyStandardPoObjectChanges(PoObject persistableObjectDictionaryEntry, PoAlterInformation alterInfo, TypeRef itemRef)
        {
            // "B" format wraps the GUID in braces, so these keys never collide with the
            // "WizXml"-prefixed mapping keys in the same list.
            string KeyString = persistableObjectDictionaryEntry.Guid.HasValue ? persistableObjectDictionaryEntry.Guid.Value.ToString("B") : "";
            if (!string.IsNullOrEmpty(KeyString) && !_alterContext.Contains(KeyString))
            {
                _alterContext.Add(KeyString);
                // The stored value sits at Value/Parts/ValueTypePart/Value; each cast assumes a
                // container at every step.
                var val = ((PoContainer)((PoContainer)((PoContainer)((PoContainer)((PoContainer)persistableObjectDictionaryEntry).Property("Value")).Property("Parts")).Property("ValueTypePart")).Property("Value")).Values().FirstOrDefault();
                if (val != null)
                {
                    try
                    {
                        Guid lookup;
                        // A stored GUID is replaced by the target type's own Guid property,
                        // written in the default hyphenated form without braces; any other text,
                        // such as "Orders", is replaced by the target's name.
                        if (Guid.TryParse((string)val, out lookup))
                        {
                            // Resolves the target through the alter context; a missing item or
                            // member, or a value that isn't a Guid, throws and falls into the
                            // catch.
                            Guid g = (Guid)alterInfo.AlterContext.GetItem<ComplexType>(itemRef).GetMember<Property>("Guid").Value.GetValueRefFromReference().Value;
                            string result = g.ToString();
                            val.ReplaceWith(new PoValue(result));
                        }
                        else
                        {
                            val.ReplaceWith(new PoValue(itemRef.Name));
                        }
                    }
                    catch
                    {
                        // Any failure in the GUID path falls back to writing the target's name.
                        val.ReplaceWith(new PoValue(itemRef.Name));
                    }
                }
            }
        }

        /// <summary>
        /// The wizard type's first MethodRef supplies all new values: its target type gives the
        /// SmartObject name, and its own name and return type name go into each mapping's Method
        /// element.
        /// </summary>
        void ApplySmartWizardsItemRefChanges(ComplexType parentCt, XElement wizardRoot, PoAlterInformation alterInfo)
        {
            //gets us the method, this is where we will extract our new reference
            var method = parentCt.References.OfType<MethodRef>().FirstOrDefault();
            if (method != null)
            {
                //this gets us the TypeRef
                TypeRef smartObjectTypeRef = ((MemberRefBase)method).Target as TypeRef;
                if (smartObjectTypeRef != null)
                {
                    //this gets us the target info
                    TypeRef returnTypeRef = method.ReturnType;
                    if (returnTypeRef != null)
                    {
                        var so = smartObjectTypeRef.Name;
                        var method_name = method.Name;
                        var return_name = returnTypeRef.Name;

                        // Expects a SmartObjectMappings element; each mapping needs a Name
                        // attribute and a SmartObject attribute.
                        foreach (XElement mapping in wizardRoot.Element("SmartObjectMappings").Elements("SmartObjectMapping"))
                        {
                            // Each mapping is handled once per pass; its key is recorded before
                            // the member lookup, so a mapping with no matching member is not
                            // retried in that pass either.
                            if (!_alterContext.Contains("WizXml" + mapping.Attribute("Name").Value))
                            {
                                _alterContext.Add("WizXml" + mapping.Attribute("Name").Value);

                                // Only mappings with a member named "WizXml" plus the mapping name
                                // on the wizard type are rewritten.
                                ComplexType selectedMethodCustomType = parentCt.GetMember<ComplexType>("WizXml" + mapping.Attribute("Name").Value);
                                if (selectedMethodCustomType != null)
                                {
                                    // The Method element, when present, must carry both Name and
                                    // Type attributes.
                                    if (mapping.Element("Method") != null)
                                    {
                                        mapping.Element("Method").Attribute("Name").Value = method_name;
                                        mapping.Element("Method").Attribute("Type").Value = return_name;
                                    }

                                    string smartObject = mapping.Attribute(SmartObject).Value;

                                    // A braced value names a control rather than a SmartObject:
                                    // for "{SOPicker}", the dictionary entry keyed "SOPicker"
                                    // receives the new SmartObject name, while an unbraced value
                                    // is overwritten in the mapping itself.
                                    if (smartObject.StartsWith("{") && smartObject.EndsWith("}"))
                                    {
                                        // Trim strips every leading and trailing brace, not only
                                        // one pair.
                                        string controlName = smartObject.Trim('{', '}');
                                        var persistableObjectDictionaryEntry = ((PoContainer)((PoContainer)alterInfo.Reference).Property("myfields")).Properties("PersistableObjectDictionaryEntry")
                                            .SingleOrDefault(tmp => (string)((PoContainer)((PoContainer)tmp).Property("Key")).Values().FirstOrDefault() == controlName);
                                        if (persistableObjectDictionaryEntry != null)
                                        {
                                            var val = ((PoContainer)((PoContainer)((PoContainer)((PoContainer)((PoContainer)persistableObjectDictionaryEntry).Property("Value")).Property("Parts")).Property("ValueTypePart")).Property("Value")).Values().FirstOrDefault();
                                            if (val != null)
                                            {
                                                val.ReplaceWith(new PoValue(so));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        mapping.Attribute(SmartObject).Value = so;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updates the manager's settings for an item-ref wizard type from its first MethodRef;
        /// nothing happens without XML, a type, or the SmartWizardItemRef base.
        /// </summary>
        Dictionary<string, string> ApplyItemRefChanges(SOItemReferenceManager soManager, string itemRefXml, ComplexType parentCt)
        {
            Dictionary<string, string> alreadyAppliedChanges = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (!string.IsNullOrEmpty(itemRefXml) && parentCt != null && parentCt.IsInheritedFrom("SmartWizardItemRef", "urn:SourceCode/SmartWizards"))
            {
                var method = parentCt.References.OfType<MethodRef>().FirstOrDefault();
                if (method != null)
                {
                    //this gets us the TypeRef
                    TypeRef smartObjectTypeRef = ((MemberRefBase)method).Target as TypeRef;
                    if (smartObjectTypeRef != null)
                    {
                        //this gets us the target info
                        TypeRef returnTypeRef = method.ReturnType;
                        if (returnTypeRef != null)
                        {
                            // The item reference name is the type name minus a case-insensitive
                            // "ItmRef" prefix, so "ItmRefOrders" gives "Orders"; names without the
                            // prefix are skipped.
                            var itemRefName = parentCt.Name.StartsWith("ItmRef", StringComparison.OrdinalIgnoreCase) ? parentCt.Name.Remove(0, 6) : null;

                            if (itemRefName != null)
                            {
                                // Returns null when the manager holds no item reference of that
                                // name, and the update is then skipped.
                                var refItem = soManager.GetSmartObjectItemReference(itemRefName);

                                if (refItem != null)
                                {
                                    var settings = soManager.GetSettings(refItem);

                                    var so = smartObjectTypeRef.Name;
                                    var method_name = method.Name;
                                    var return_name = returnTypeRef.Name;
                                    // Object name, method name and method type are all overwritten
                                    // from the MethodRef, then stored back under the reference's
                                    // own name.
                                    settings.Method.ObjectName = so;
                                    settings.Method.MethodName = method_name;
                                    settings.Method.MethodType = return_name;
                                    soManager.UpdateSettings(refItem.Name, settings);
                                }
                            }
                        }
                    }
                }
            }

            return alreadyAppliedChanges;
        }

        /// <summary>
        /// Same GUID-or-name rewrite as ApplyStandardPoObjectChanges, applied to the entry keyed by
        /// controlName, but without the once-per-pass key check.
        /// </summary>
        void ApplyServiceInstanceNameChange(PoAlterInformation alterInfo, string controlName, TypeRef itemRef)
        {
            // SingleOrDefault throws if more than one dictionary entry carries the key.
            var persistableObjectDictionaryEntry = ((PoContainer)((PoContainer)alterInfo.Reference).Property("myfields")).Properties("PersistableObjectDictionaryEntry").SingleOrDefault(tmp => (string)((PoContainer)((PoContainer)tmp).Property("Key")).Values().FirstOrDefault() == controlName);
            if (persistableObjectDictionaryEntry != null)
            {
                var val = ((PoContainer)((PoContainer)((PoContainer)((PoContainer)((PoContainer)persistableObjectDictionaryEntry).Property("Value")).Property("Parts")).Property("ValueTypePart")).Property("Value")).Values().FirstOrDefault();
                if (val != null)
                {
                    try
                    {
                        Guid lookup;
                        if (Guid.TryParse((string)val, out lookup))
                        {
                            Guid g = (Guid)alterInfo.AlterContext.GetItem<ComplexType>(itemRef).GetMember<Property>("Guid").Value.GetValueRefFromReference().Value;
                            string result = g.ToString();
                            val.ReplaceWith(new PoValue(result));
                        }
                        else
                        {
                            val.ReplaceWith(new PoValue(itemRef.Name));
                        }
                    }
                    catch
                    {
                        // Any failure while resolving the target's Guid falls back to writing the
                        // target's name.
                        val.ReplaceWith(new PoValue(itemRef.Name));
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites the entry keyed by controlName; a null itemRef means the new name must be found
        /// among the recorded Name changes instead of taken from a target.
        /// </summary>
        void ApplySmartObjectNameChange(PoAlterInformation alterInfo, string controlName, TypeRef itemRef, ComplexType parentCt)
        {
            var persistableObjectDictionaryEntry = ((PoContainer)((PoContainer)alterInfo.Reference).Property("myfields")).Properties("PersistableObjectDictionaryEntry").SingleOrDefault(tmp => (string)((PoContainer)((PoContainer)tmp).Property("Key")).Values().FirstOrDefault() == controlName);
            if (persistableObjectDictionaryEntry != null)
            {
                var value = ((PoContainer)((PoContainer)((PoContainer)((PoContainer)((PoContainer)persistableObjectDictionaryEntry).Property("Value")).Property("Parts")).Property("ValueTypePart")).Property("Value")).Values().FirstOrDefault();
                if (value != null)
                {
                    // The changes visitor is built only when a lookup needs it and is then kept on
                    // the alter context, so later calls in the same alter reuse it.
                    if (GetChangesInfo(alterInfo.AlterContext).AllChanges == null && itemRef == null)
                    {
                        GetChangesInfo(alterInfo.AlterContext).AllChanges = new ChangesVisitor();
                        GetChangesInfo(alterInfo.AlterContext).AllChanges.Begin(parentCt.Model);
                    }
                    string smartObjectName = null;
                    if (itemRef == null)
                    {
                        // Picks the first Name change whose old value matches the stored value,
                        // ignoring case: a stored "Orders" with a change from Orders to
                        // SalesOrders yields "SalesOrders".
                        var change = GetChangesInfo(alterInfo.AlterContext).AllChanges.Changes.OfType<PropertyChangeInstruction>().Where(x => (x.Property.Name.Equals("Name", StringComparison.OrdinalIgnoreCase))
                            && x.OldValue.ToString().Equals((string)value, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                        if (change != null)
                        {
                            smartObjectName = (string)change.NewValue;
                        }
                    }
                    else
                    {
                        smartObjectName = itemRef.Name;
                    }

                    try
                    {
                        //if this was a previously saved workflow, lets handle it in the alter
                        Guid originalRef;
                        // A stored GUID is replaced with the target's Guid property; if that
                        // lookup fails, the catch writes the name found above, when there is one.
                        if (Guid.TryParse((string)value, out originalRef))
                        {
                            Guid g = (Guid)alterInfo.AlterContext.GetItem<ComplexType>(itemRef).GetMember<Property>("Guid").Value.GetValueRefFromReference().Value;
                            smartObjectName = g.ToString();
                            value.ReplaceWith(new PoValue(smartObjectName));
                        }
                        else if (smartObjectName != null)
                        {
                            value.ReplaceWith(new PoValue(smartObjectName));
                        }
                    }
                    catch
                    {
                        if (smartObjectName != null)
                        {
                            value.ReplaceWith(new PoValue(smartObjectName));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Brings item reference settings in line with renames, in three passes; each pass skips
        /// the names a previous one has already updated, so a reference changes at most once per
        /// pass order.
        /// </summary>
        private void ApplyItemRefChangesToRCComponents(ComplexType processCT, SOItemReferenceManager soManager, PoContextBase alterInfo, out bool changesMade)
        {
            try
            {
                // Names of item references already updated in this call; the later passes exclude
                // them.
                HashSet<String> appliedChanges = new HashSet<string>();
                changesMade = false;
                bool foundAttachments = false;
                // SmartObject references anywhere in the process type drive the first pass.
                var smartObjectReferences = ReferenceVisitor.GetReferences(processCT).OfType<TypeRef>().Where(x => x.IsInheritedFrom(SmartObject, "urn:SourceCode/SmartObjects"));
                foreach (var reference in smartObjectReferences)
                {
                    #region Object Name Property Change Handling
                    // Only the first Name change recorded on each reference is used.
                    PropertyChangeInstruction change = reference.GetChanges().OfType<PropertyChangeInstruction>().Where(x => x.Property.Name.Equals("Name", StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                    if (change != null)
                    {
                        // Matches the manager's item reference by the old name, ignoring case.
                        ItemReference existingReference = soManager.GetSmartObjectItemReferences().Where(x => x.Name.Equals(change.OldValue.ToString(), StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                        // The old and new values are compared with object Equals, so for strings a
                        // case-only rename counts as a change here.
                        if (existingReference != null && !change.OldValue.Equals(change.NewValue))
                        {
                            changesMade = true;
                            SOSettings existingSettings = soManager.GetSettings(existingReference);
                            existingSettings.Method.ObjectName = change.NewValue.ToString();
                            existingSettings.Method.MethodName = existingSettings.Method.MethodName;
                            existingSettings.Method.MethodType = existingSettings.Method.MethodType;
                            soManager.UpdateSettings(existingReference.Name, existingSettings);
                            appliedChanges.Add(existingReference.Name);
                        }

                        if (!foundAttachments)
                        {
                            // Attachment lists are followed only when the process has no direct
                            // reference ending in "_Attachments": a rename from Orders to
                            // SalesOrders then renames the "Orders_Attachments" item to
                            // "SalesOrders_Attachments", once per call.
                            if (!smartObjectReferences.Any(x => x.Name.EndsWith("_Attachments", StringComparison.OrdinalIgnoreCase)))
                            {
                                var attachmentListSO = soManager.GetSmartObjectItemReferences().Where(x => x.Name.Equals(change.OldValue.ToString() + "_Attachments", StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                                // With no matching attachment item, foundAttachments stays false
                                // and the next renamed reference tries again.
                                if (attachmentListSO == null)
                                    continue;

                                changesMade = true;
                                SOSettings attSettings = soManager.GetSettings(attachmentListSO);
                                attSettings.Method.ObjectName = change.NewValue.ToString() + "_Attachments"; ;
                                attSettings.Method.MethodName = attSettings.Method.MethodName;
                                attSettings.Method.MethodType = attSettings.Method.MethodType;
                                soManager.UpdateSettings(attachmentListSO.Name, attSettings);
                                foundAttachments = true;
                                appliedChanges.Add(attachmentListSO.Name);
                            }
                        }
                        else
                        {
                            foundAttachments = true;
                        }

                    }
                    #endregion
                }

                //check for Service Instance changes here
                var refs = soManager.GetSmartObjectItemReferences();
                // Second pass: item references whose object name follows the "<service
                // instance>_Management_<rest>" form, matched against Name changes of the service
                // instance.
                foreach (ItemReference reference in refs.Where(x => !appliedChanges.Contains(x.Name)))
                {
                    if (reference != null)
                    {
                        SOSettings settings = soManager.GetSettings(reference);
                        // IndexOf finds the first "_Management_": for "HR_Management_Employee" the
                        // instance name is "HR" and the suffix "_Management_Employee", so a rename
                        // of HR to People gives "People_Management_Employee".
                        if (settings.Method.ObjectName.Contains("_Management_"))
                        {
                            int index = settings.Method.ObjectName.IndexOf("_Management_");
                            string postpend = settings.Method.ObjectName.Remove(0, index);
                            string serviceInstanceName = settings.Method.ObjectName.Remove(index);
                            // The visitor is created on first use and stays on the context for
                            // later lookups.
                            if (GetChangesInfo(alterInfo).AllChanges == null)
                            {
                                GetChangesInfo(alterInfo).AllChanges = new ChangesVisitor();
                                GetChangesInfo(alterInfo).AllChanges.Begin(processCT.Model);
                            }

                            PropertyChangeInstruction serviceInstanceChange = GetChangesInfo(alterInfo).AllChanges.Changes.OfType<PropertyChangeInstruction>().Where(x => (x.Property.Name.Equals("Name", StringComparison.OrdinalIgnoreCase))
                                && x.OldValue.ToString().Equals(serviceInstanceName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                            // Case-insensitive comparison, so renames that only change case are
                            // ignored in this pass.
                            if (serviceInstanceChange != null && !serviceInstanceChange.OldValue.ToString().Equals(serviceInstanceChange.NewValue.ToString(), StringComparison.OrdinalIgnoreCase))
                            {
                                changesMade = true;
                                settings.Method.ObjectName = serviceInstanceChange.NewValue.ToString() + postpend;
                                settings.Method.MethodName = settings.Method.MethodName;
                                settings.Method.MethodType = settings.Method.MethodType;
                                string existingName = reference.Name;
                                soManager.UpdateSettings(reference.Name, settings);
                                appliedChanges.Add(reference.Name);
                            }
                        }
                    }
                }
                // Third pass: remaining item references whose full object name matches the old
                // value of a Name change take the new name.
                foreach (ItemReference reference in refs.Where(x => !appliedChanges.Contains(x.Name)))
                {
                    SOSettings settings = soManager.GetSettings(reference);
                    if (GetChangesInfo(alterInfo).AllChanges == null)
                    {
                        GetChangesInfo(alterInfo).AllChanges = new ChangesVisitor();
                        GetChangesInfo(alterInfo).AllChanges.Begin(processCT.Model);
                    }
                    foreach (PropertyChangeInstruction soChange in GetChangesInfo(alterInfo).AllChanges.Changes.OfType<PropertyChangeInstruction>().Where(x => (x.Property.Name.Equals("Name", StringComparison.OrdinalIgnoreCase))
                        && x.OldValue.ToString().Equals(settings.Method.ObjectName, StringComparison.OrdinalIgnoreCase)))
                    {
                        // Changes that differ only in case are ignored, as in the service instance
                        // pass.
                        if (!soChange.OldValue.ToString().Equals(soChange.NewValue.ToString(), StringComparison.OrdinalIgnoreCase))
                        {
                            changesMade = true;
                            settings.Method.ObjectName = soChange.NewValue.ToString();
                            settings.Method.MethodName = settings.Method.MethodName;
                            settings.Method.MethodType = settings.Method.MethodType;
                            soManager.UpdateSettings(reference.Name, settings);
                            appliedChanges.Add(reference.Name);
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the ChangesInformation held for the given context, with the factory supplying a
        /// new, empty one where needed; callers fill its AllChanges on first use.
        /// </summary>
        private ChangesInformation GetChangesInfo(PoContextBase context)
        {
            return context.GetSubContext(() =>
            {
                return new ChangesInformation();
            });
        }

        /// <summary>
        /// Per-context holder for the changes visitor, shared by every method that looks up
        /// recorded renames.
        /// </summary>
        sealed class ChangesInformation
        {
            /// <summary>
            /// Null until a method first needs recorded changes; it is then begun on the model and
            /// reused.
            /// </summary>
            public ChangesVisitor AllChanges;
        }
    }
}

#pragma warning restore 1591
