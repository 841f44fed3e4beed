/*
 * Builds the rows describing deployment comparison results and resolves each compared item's
 * conflicts automatically according to the type it inherits from. AutoResolve walks the shared
 * _itemsToCompare list and compares each item through the ClientSession. For complex types it
 * opens a changeset, picks the source or target per type family, then excludes or resolves the
 * conflict. After every item it synchronizes the session, and it clears the list at the end.
 * TypedItemInfo resolves names, namespaces, display names and image paths for
 * ExtractSourceInformation and ExtractTargetInformation, and CreateDataTableColumns defines the
 * table schema those values belong to.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Reflection;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;
using SourceCode.ComponentModel.Services;
using SourceCode.Deployment.Management;
using ModelComplexType = SourceCode.ComponentModel.ComplexType;
using ModelProperty = SourceCode.ComponentModel.Property;

namespace SourceCode.SmartObjects.Services.Deployment
{
    internal partial class Checklist
    {
        /// <summary>
        /// Returns true only through a two-level check: the item's complex type references a type
        /// inheriting ServiceObject, and that type's own complex type references a type inheriting
        /// List under urn:SourceCode/SharePoint. A null argument throws; an item that cannot be
        /// resolved returns false.
        /// </summary>
        private static bool isSPSmoType(ITypedItem smoTypedItem)
        {
            if (smoTypedItem == null)
            {
                throw new ArgumentNullException(nameof(smoTypedItem));
            }

            // A complex type is used as it is; any other typed item is looked up by name and
            // namespace in its own model, and the first match is taken.
            ModelComplexType complexType = null;
            if (smoTypedItem is ModelComplexType)
            {
                complexType = (ModelComplexType)smoTypedItem;
            }
            else if (smoTypedItem.Model != null)
            {
                complexType = smoTypedItem.Model.GetModelItemsByName<ModelComplexType>(smoTypedItem.Name, smoTypedItem.Namespace).FirstOrDefault();
            }

            // An item without a model, or with no match in that model, reports false rather than
            // throwing.
            if (complexType == null)
            {
                return false;
            }

            // Each ServiceObject reference is resolved in the same model as the item. The first
            // one whose complex type also references a List type ends the search with true;
            // unresolvable references are skipped.
            foreach (var typeref in complexType.References.OfType<TypeRef>().Where(r => r.IsInheritedFrom("ServiceObject", "urn:SourceCode/SmartObjects")))
            {
                var ct = complexType.Model.GetModelItemsByName<ModelComplexType>(typeref.Name, typeref.Namespace).FirstOrDefault();

                if (ct != null)
                {
                    var so_tr = ct.References.OfType<TypeRef>().FirstOrDefault(x => x.IsInheritedFrom("List", "urn:SourceCode/SharePoint"));
                    if (so_tr != null)
                    {
                        return true;                       
                    }
                }
            }

                return false;
        }

        /// <summary>
        /// Missing conflicts get a resource-based message naming the base type and the item. Every
        /// other conflict treats result.Message as a format string, with the source name as {0};
        /// for example, "{0} was changed" with source Orders gives "Orders was changed".
        /// </summary>
        private static string GetMessage(ComparisonResult result)
        {
            var sourceItemName = result.Source.Name;

            string messageText = result.Message;

            if (result.ConflictType == ConflictType.Missing)
            {
                // The default base type name stays in place when the source is neither a complex
                // type nor a type reference, or when it has no base type.
                string objectBaseTypeName = ComplexTypeResources.ObjectBaseTypeName;
                if (result.Source is ModelComplexType)
                {

                    ModelComplexType ct = result.Source as ModelComplexType;
                    objectBaseTypeName = (ct.BaseType != null ? ct.BaseType.DisplayName : objectBaseTypeName);
                }
                else if (result.Source is TypeRef)
                {

                    TypeRef tr = result.Source as TypeRef;
                    objectBaseTypeName = (tr.BaseType != null ? tr.BaseType.DisplayName : objectBaseTypeName);

                }
                return String.Format(ComplexTypeResources.ErrorMissingStatusMessage, objectBaseTypeName, result.Source.Name);
            }

            return String.Format(messageText, sourceItemName);
        }      

        /// <summary>
        /// Columns added without a type default to string; ComplexTypeId is int and the flag
        /// columns are bool. DataTable rejects a duplicate column name, so this runs only once per
        /// table.
        /// </summary>
        private static void CreateDataTableColumns(DataTable returnTable)
        {
            returnTable.Columns.Add("SessionName");
            returnTable.Columns.Add("ComplexTypeId", typeof(int));
            returnTable.Columns.Add("DisplayName");
            returnTable.Columns.Add("ItemName");
            returnTable.Columns.Add("ItemNamespace");
            returnTable.Columns.Add("ItemBaseDisplayName");
            returnTable.Columns.Add("ItemBaseTypeName");
            returnTable.Columns.Add("ItemBaseTypeNamespace");
            returnTable.Columns.Add("ItemImagePath");
            returnTable.Columns.Add("MessageTypeImagePath");
            returnTable.Columns.Add("Message");
            returnTable.Columns.Add("HasTarget", typeof(bool));
            returnTable.Columns.Add("UseTarget", typeof(bool));
            returnTable.Columns.Add("AllowUseSource", typeof(bool));
            returnTable.Columns.Add("AllowUseTarget", typeof(bool));
            returnTable.Columns.Add("Resolved", typeof(bool));
            returnTable.Columns.Add("ExistingItemDisplayName");
            returnTable.Columns.Add("ExistingItemName");
            returnTable.Columns.Add("ExistingItemNamespace");
            returnTable.Columns.Add("ConfigureUrl");
            returnTable.Columns.Add("IsExcluded", typeof(bool));
            returnTable.Columns.Add("IsSystem", typeof(bool));
            returnTable.Columns.Add("TargetItemImagePath");
        }

        /// <summary>
        /// Fills the display fields for a source item, then adds its base type's names when the
        /// item is a type reference or complex type. For other item kinds the base fields stay
        /// empty and no flags apply. isSystem is reassigned by every later TypedItemInfo call, so
        /// when a base type exists it reflects the last item looked up.
        /// </summary>
        internal static void ExtractSourceInformation(ClientSession clientSession, ITypedItem source, out string sourceDisplayName, out string sourceName, out string sourceNamespace, out string sourceImagePath, out string sourceBaseName, out string sourceBaseNamespace, out string sourceBaseDisplayName, out bool isSystem)
		{
            sourceBaseName = String.Empty;
            sourceBaseNamespace = String.Empty;
		    sourceBaseDisplayName = String.Empty;
            sourceImagePath = String.Empty;

            // With default flags, the " Reference" suffix below can only appear for type
            // references and complex types.
            var sourceFlags = default(ComplexTypeFlags);
            TypedItemInfo(clientSession.Model, source, out sourceDisplayName, out sourceName, out sourceNamespace, out sourceImagePath, out isSystem);

            TypeRef sourceBaseTypeRef = null;

            if (source.ItemType == ItemTypes.TypeReference)
            {
                var typeRef = (TypeRef)source;
                sourceBaseTypeRef = typeRef.BaseType;
                sourceFlags = typeRef.Flags;
            }
            else if (source.ItemType == ItemTypes.ComplexType)
            {
                var complexType = (ModelComplexType)source;
                sourceBaseTypeRef = complexType.BaseType;
                sourceFlags = complexType.Flags;
            }

            if (sourceBaseTypeRef != null)
            {
                // The base type's image path is not wanted, so it goes into a throwaway variable.
                var tempValuesToDiscard = String.Empty;
                TypedItemInfo(clientSession.Model, sourceBaseTypeRef, out sourceBaseDisplayName, out sourceBaseName, out sourceBaseNamespace, out tempValuesToDiscard, out isSystem);

                // When the base type itself derives from a type inheriting Service Instance, the
                // grandparent's display name is put in front. For example, grandparent "SQL
                // Service" and base "Orders Instance" give "SQL Service (Orders Instance)".
                if (sourceBaseTypeRef.BaseType != null && sourceBaseTypeRef.BaseType.IsInheritedFrom("Service Instance", "urn:SourceCode/SmartObjects"))
                {
                    string baseTempSourceBaseDisplayName, baseTempSourceBaseName, baseTempSourceBaseNamespace, baseTempSourceBaseImagePath;
                    TypedItemInfo(clientSession.Model, sourceBaseTypeRef.BaseType, out baseTempSourceBaseDisplayName, out baseTempSourceBaseName, out baseTempSourceBaseNamespace, out baseTempSourceBaseImagePath, out isSystem);

                    // An empty grandparent display name leaves the plain base display name
                    // unchanged.
                    if (!String.IsNullOrEmpty(baseTempSourceBaseDisplayName))
                    {
                        sourceBaseDisplayName = String.Format("{0} ({1})", baseTempSourceBaseDisplayName, sourceBaseDisplayName);
                    }
		        }
            }

            // Items packaged by reference get " Reference" appended, so "Orders" becomes "Orders
            // Reference"; with no base type the result is just " Reference".
            if (sourceFlags.Contains(ComplexTypeFlags.PackageByReference))
            {
                sourceBaseDisplayName = sourceBaseDisplayName + " Reference";
            }
        }

        /// <summary>
        /// Starts from the item's own name and namespace, an empty display name and a false system
        /// flag. Property and method references are resolved through the context, and their values
        /// are used when the lookup succeeds. Type references take the reference's values and then
        /// recurse into the resolved complex type. Complex types only compute a display name. Any
        /// other item type keeps an empty display name.
        /// </summary>
        private static void TypedItemInfo(IQueryContext resolvingContext, ITypedItem item, out string displayName, out string name, out string ns, out string imagePath, out bool isSystem)
        {
            name = item.Name;
            displayName = String.Empty;
            ns = item.Namespace;
            isSystem = false;
            // The image path comes from the item as given. Only the type-reference recursion
            // replaces it, using the resolved complex type.
            imagePath = ImagePath.GetImagePath(item);

            var complexType = item as ModelComplexType;
            var propertyRef = item as PropertyRef;
            var methodRef = item as MethodRef;
            ModelProperty property = null;
            Method method = null;

            switch (item.ItemType)
            {
                case ItemTypes.PropertyReference:
                    // The include options come from the reference itself. If the lookup yields
                    // nothing, or something that is not a property, the reference's own name and
                    // namespace remain and the display name stays empty.
                    property = resolvingContext.GetItem(GetItemOptions.CreateInclude(propertyRef)).Result as ModelProperty;
                    if (property != null)
                    {
                        name = property.Name;
                        ns = property.Namespace;
                        displayName = property.DisplayName;
                    }
                    break;

                case ItemTypes.MethodReference:
                    method = resolvingContext.GetItem(GetItemOptions.CreateInclude(methodRef)).Result as Method;
                    if (method != null)
                    {
                        name = method.Name;
                        ns = method.Namespace;
                        displayName = method.DisplayName;
                    }
                    break;

                case ItemTypes.TypeReference:
                    TypeRef typeref = item as TypeRef;
                    name = typeref.Name;
                    displayName = typeref.DisplayName;
                    ns = typeref.Namespace;
                    // The System flag is read from the reference's flags before the reference is
                    // resolved to its complex type.
                    isSystem = typeref.Flags.Contains(ComplexTypeFlags.System);
                    complexType = ComplexType.GetComplexTypeFromTypeRef(resolvingContext, typeref);
                    if (complexType != null)
                    {
                        // The recursive call recomputes every output from the complex type,
                        // overwriting the values just set from the reference, including the image
                        // path and system flag.
                        TypedItemInfo(resolvingContext, complexType, out displayName, out name, out ns, out imagePath, out isSystem);
                    }
                    break;

                case ItemTypes.ComplexType:
                    // A null or empty DisplayName falls back to Name, so complex types never
                    // return an empty display name unless the name itself is empty.
                    displayName = String.IsNullOrEmpty(complexType.DisplayName) ? complexType.Name : complexType.DisplayName;
                    break;
            }
        }

        /// <summary>
        /// A null target yields empty strings and false instead of an exception. Otherwise the
        /// session itself is passed as the resolving context, whereas ExtractSourceInformation
        /// passes the session's Model.
        /// </summary>
        private static void ExtractTargetInformation(ClientSession clientSession, ITypedItem target, out string targetDisplayName, out string targetName, out string targetNamespace, out bool isSystem, out string targetImagePath)
        {
            targetDisplayName = String.Empty;
            targetName = String.Empty;
            targetNamespace = String.Empty;
            isSystem = false;
            targetImagePath = String.Empty;

            if (target == null)
            {
                return;
            }

            TypedItemInfo(clientSession, target, out targetDisplayName, out targetName, out targetNamespace, out targetImagePath, out isSystem);
        }

        /// <summary>
        /// Processes every queued item in order and then empties the shared _itemsToCompare list,
        /// so a later call does not repeat work. If an exception escapes mid-loop, the clear is
        /// skipped and the list keeps its remaining items.
        /// </summary>
        private static void AutoResolve(ClientSession session, Model model)
        {
            foreach (ITypedItem item in _itemsToCompare)
            {
                var compareResult = session.Compare(item);
                // Only complex types with a comparison result that has a source are resolved.
                // Other items are still synchronized below.
                if (compareResult != null && item is ModelComplexType)
                {
                    if (compareResult.Source != null)
                    {
                        // The resolution runs inside a changeset named "Update Property". Commit
                        // is reached only when AutoResolve returns normally.
                        using (IModelChangeset changeSet = session.Model.CreateChangeset("Update Property"))
                        {
                            AutoResolve(session, compareResult, item);
                            changeSet.Commit();
                        }
                    }
                }

                // Synchronizing after each item lets the next comparison see the changes made for
                // this one.
                session.Synchronize();
            }

            _itemsToCompare.Clear();
        }

        /// <summary>
        /// Picks a resolution strategy from the first matching IsInheritedFrom test, so the order
        /// of the branches decides which rule applies. Afterwards, an Excluded status leads to
        /// ExcludeConflict. Any status other than Exists or ImmutableConflict is handed to
        /// ResolveConflict, and the session is synchronized.
        /// </summary>
        private static void AutoResolve(ClientSession session, ComparisonResult result, ITypedItem item)
        {
            try
            {
                if (item.IsInheritedFrom("Category", "urn:SourceCode/Category")
                    || item.IsInheritedFrom("Event", "urn:SourceCode/EventBus"))
                {
                    // Simple objects we dont want to syncronize, so always use the source item.
                    ResolveResultToUseSource(session, result, item);
                }
                else
                if (item.IsInheritedFrom("Field", "urn:SourceCode/EnvironmentSettings"))
                {
                    // Miscellaneous environment fields always take the source. Other fields take
                    // the target when one exists; otherwise this branch leaves the result as the
                    // comparison produced it.
                    if (item.IsInheritedFrom("Miscellaneous Field", "urn:SourceCode/EnvironmentSettings"))
                    {
                        ResolveResultToUseSource(session, result, item);
                    }
                    else if (result.Target != null)
                    {
                        ResolveResultToUseTarget(session, result, result.Target);
                    }
                }
                else if(item.IsInheritedFrom("View", "urn:SourceCode/SmartForms") 
                        || item.IsInheritedFrom("Form", "urn:SourceCode/SmartForms")) 
                {
                    // Same with simple things we just merge the guids
                    if (result.Target != null && result.Target.Name.Equals(item.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        // A target with the same name, compared case-insensitively, supplies its
                        // Guid to the source item. Any other case sends the item through
                        // RefactorItemIdentifiers for its Guid instead.
                        UpdateSourcePropertyValueUsingTargetValue(session, result, (ModelComplexType)item, "Guid");
                    }
                    else
                    {
                        RefactorItemIdentifiers(session, (ModelComplexType)item, "Guid");
                    }

                    // Views and forms packaged by reference are not forced to the source; their
                    // result keeps whatever the comparison chose.
                    if (item is ModelComplexType && !((ModelComplexType)item).Flags.Contains(ComplexTypeFlags.PackageByReference))
                    {
                        ResolveResultToUseSource(session, result, item);
                    }

                    // Synchronizing here makes the Guid change visible to the session before the
                    // final exclude or resolve step.
                    session.Synchronize();
                }
                else if (item.IsInheritedFrom("Service Instance", "urn:SourceCode/SmartObjects"))
                {
                    // Takes the first reference whose type inherits Service; the instance's own
                    // result decides the resolution below.
                    var serviceTypeRef = ((ModelComplexType)item).References.OfType<TypeRef>().Where(x => x.IsInheritedFrom("Service", "urn:SourceCode/SmartObjects")).FirstOrDefault();
                    string serviceName = serviceTypeRef.Name;
                    bool usingDefault = false;

                    // An existing target service instance is always preferred over deploying the
                    // source one.
                    if (result.Target != null)
                    {
                        ResolveResultToUseTarget(session, result, result.Target);
                    }
                    else if (!(result.Target == null && usingDefault) && result.Target == null && !usingDefault)
                    {
                        ResolveResultToUseSource(session, result, item);
                    }
                }
                else if (item.IsInheritedFrom("SmartObject", "urn:SourceCode/SmartObjects"))
                {
                    // Both flags start true and are then set by DetermineAllowUseStates; they gate
                    // the choices below and the reset after re-comparison.
                    var sourceAllowUseStates = true;
                    var targetAllowUseStates = true;
                    DetermineAllowUseStates(item, out sourceAllowUseStates, out targetAllowUseStates);
                    
                    var so = (ModelComplexType)item;

                    // Assume the target SmartObject is the right one and update its service instance reference.
                    if (so.Flags.Contains(ComplexTypeFlags.PackageByReference)
                        && result.Status != ComparisonResultStatus.Missing
                        && result.Target != null )
                    {
                        // A by-reference SmartObject that exists on the target with a target item
                        // takes the target.
                        ResolveResultToUseTarget(session, result, result.Target);
                    }
                    else if (!so.Flags.Contains(ComplexTypeFlags.PackageByReference) && result.Status == ComparisonResultStatus.Missing
                        && sourceAllowUseStates)
                    {
                        // A SmartObject that is not by reference and is missing on the target is
                        // deployed from the source, provided the source may be used.
                        ResolveResultToUseSource(session, result, item);
                    }
                    else if (targetAllowUseStates && result.Target != null && result.Resolution != ConflictResolution.Exclude)
                    {
                        // Otherwise, when the target may be used and the result is not excluded,
                        // the source's Service Instance references are collected. They are
                        // compared with those of the target object.
                        var prevSIRefs = ((ModelComplexType)result.Source).References.Where(x => x is TypeRef && ((TypeRef)x).IsInheritedFrom("Service Instance", "urn:SourceCode/SmartObjects")).ToArray();
                        if (result.Target is TypeRef)
                        {
                            // Is the target SmartObject the right one and has the ServiceInstance already been updated stop #62458
                            var target = session.GetItem(GetItemOptions.Create((TypeRef)result.Target)).Result as ModelComplexType;
                            // The target is loaded as a complex type. When it cannot be loaded,
                            // the result is left unchanged.
                            if (target != null)
                            {
                                bool foundSI = false;
                                foreach (var si in (IEnumerable<RefBase>)target.References.Where(x => x is TypeRef && ((TypeRef)x).IsInheritedFrom("Service Instance", "urn:SourceCode/SmartObjects")))
                                {
                                    // Names are compared with ordinal, case-sensitive equality. A
                                    // source referencing "Instance1" matches a target referencing
                                    // "Instance1" but not "instance1".
                                    if (prevSIRefs.Where(x => ((TypeRef)x).Name.Equals(((TypeRef)si).Name)).Any())
                                        foundSI = true;
                                }

                                // The target is chosen only when at least one Service Instance
                                // reference name is shared with the source.
                                if (foundSI)
                                    ResolveResultToUseTarget(session, result, result.Target);
                            }
                        }
                    }

                    // Check the name and namespaces of both the source and target SmartObject to ensure
                    // we use the GUID of the target when importing into the target environment.
                    bool done2 = false;
                    // Whatever was chosen above, the Guid is aligned: a same-name target, compared
                    // case-insensitively, lends its Guid, and any other case refactors the
                    // source's Guid.
                    if (result.Target != null
                        && result.Target.Name.Equals(item.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        UpdateSourcePropertyValueUsingTargetValue(session, result, (ModelComplexType)item, "Guid");
                        done2 = true;
                    }
                    else
                    {
                        RefactorItemIdentifiers(session, (ModelComplexType)item, "Guid");
                        // Both branches set done2, so the synchronize and re-compare always run
                        // for SmartObjects.
                        done2 = true;
                    }

                    if (done2)
                    {
                        // After synchronizing, the item is compared again and result is replaced.
                        // The final exclude or resolve step then acts on this new comparison. If
                        // the new resolution contradicts the allow-use flags, the result is reset
                        // to a conflict. For example: target allowed, source not, and not
                        // excluded; or source allowed, target not, and excluded.
                        session.Synchronize();

                        // Re-run to see status now that the preceding changes have
                        // been applied to the source SmartObject
                        result = session.Compare(item);

                        // Sometimes the kepkore makes bad choices.  We reset the result in this case...
                        if ((targetAllowUseStates && !sourceAllowUseStates && result.Resolution != ConflictResolution.Exclude)
                            || (!targetAllowUseStates && sourceAllowUseStates && result.Resolution == ConflictResolution.Exclude))
                        {
                            // Honor the smart contract on this one and reset as conflict
                            result.ResetAsConflict();
                        }
                    }
                }
                else if (item.IsInheritedFrom("SmartObject Association", "urn:SourceCode/SmartObjects"))
                {
                    // Associations are only deployed from the source when missing; existing
                    // associations keep the comparison's outcome.
                    if (result.Status == ComparisonResultStatus.Missing)
                    {
                        ResolveResultToUseSource(session, result, item);
                    }
                }
                else if (item.IsInheritedFrom("ServiceObject", "urn:SourceCode/SmartObjects")) // Treat SharePoint SmartObjects differently
                {
                    // Items referencing a List type are treated as list-based. For each of their
                    // Service Instance references, a same-named instance in the
                    // urn:SourceCode/SmartObjects/ServiceInstance namespace is looked up on the
                    // target.
                    bool hasListBase = ((ModelComplexType)item).References.OfType<TypeRef>().Any(x => x.IsInheritedFrom("List", "urn:SourceCode/SharePoint"));
                    string serviceInstanceName = String.Empty;

                    if (hasListBase)
                    {
                        foreach (TypeRef tf in ((ModelComplexType)item).References.OfType<TypeRef>().Where(x => x.IsInheritedFrom("Service Instance", "urn:SourceCode/SmartObjects")))
                        {
                            // Each referenced instance is compared separately, and its own result
                            // is pointed at the found target instance.
                            var si_result = session.Compare(tf);
                            var new_tf = session.FindItems(QueryItemOptions.Create(new TypeRef(tf.Name,"urn:SourceCode/SmartObjects/ServiceInstance"))).Result.FirstOrDefault();
                            
                            if (new_tf != null)
                            {
                                ResolveResultToUseTarget(session, si_result, new_tf);
                                // If several instances are found, the last one found supplies the
                                // name used to build the lookup reference below.
                                serviceInstanceName = new_tf.Name;
                            }
                        }
                    }

                    // A list-based item whose target matches both name and namespace, compared
                    // case-insensitively, takes the target directly.
                    if (result.Target != null && hasListBase && result.Target.Name.Equals(item.Name, StringComparison.OrdinalIgnoreCase)
                        && result.Target.Namespace.Equals(item.Namespace, StringComparison.OrdinalIgnoreCase))
                    {
                        ResolveResultToUseTarget(session, result, result.Target);
                    }
                    else
                    {
                        // In every other case, the match is searched for by reference. Non-list
                        // items always use their own reference. List-based items use the same name
                        // in a namespace built from the ServiceObject URN and the matched instance
                        // name, when an instance was found.
                        TypeRef spItemRef = null;
                        if (!String.IsNullOrWhiteSpace(serviceInstanceName))
                        {
                            spItemRef = new TypeRef(item.Name, new FormalNamespace("urn:SourceCode/SmartObjects/ServiceObject", serviceInstanceName).ToString());
                        }
                        else
                        {
                            spItemRef = ((ModelComplexType)item).GetReference();
                        }

                        // See if we can find a match of the same name and namespace on the target.
                        // Even if imported SmartObjects are from a different environmnet they will 
                        // usually have the same name, but we need to check to be sure.
                        var tr = (TypeRef)session.FindItems(QueryItemOptions.Create(spItemRef)).Result.FirstOrDefault();

                        // The first match found becomes the target; with no match, the source is
                        // deployed.
                        if (tr != null)
                        {
                            ResolveResultToUseTarget(session, result, tr);
                        }
                        else
                        {
                            ResolveResultToUseSource(session, result, item);
                        }
                    }
                }
                else if (item.IsInheritedFrom("Workflow", "urn:SourceCode/Workflow") || item.IsInheritedFrom("Process", "urn:SourceCode/Workflow"))
                {
                    // Workflows and processes are only deployed from the source when missing and
                    // not packaged by reference; otherwise the comparison's outcome stands.
                    if (result.Status == ComparisonResultStatus.Missing)
                    {
                        if (item is ModelComplexType && !((ModelComplexType)item).Flags.Contains(ComplexTypeFlags.PackageByReference))
                        {
                            ResolveResultToUseSource(session, result, item);
                        }
                    }
                }
                else if (item.IsInheritedFrom("SharePoint", "urn:SourceCode/SharePoint")
                    || item.IsInheritedFrom("EventReceiver", "urn:SourceCode/SharePoint")
                    || item.IsInheritedFrom("EventSetting", "urn:SourceCode/SharePoint")
                    || item.IsInheritedFrom("GeneralSetting", "urn:SourceCode/SharePoint")
                    || item.IsInheritedFrom("Item", "urn:SourceCode/SharePoint")
                    || item.IsInheritedFrom("ListSetting", "urn:SourceCode/SharePoint")
                    || item.IsInheritedFrom("WorkflowEvent", "urn:SourceCode/SharePoint")
                    || item.IsInheritedFrom("WorkflowSetting", "urn:SourceCode/SharePoint")
                    || item.IsInheritedFrom("Server", "urn:SourceCode/SharePoint")
                    || item.IsInheritedFrom("Site", "urn:SourceCode/SharePoint")) // treat SharePoint differently
                {
                    // See if target SmartObject has the same name and namespace as the source.
                    // This is a fairly unique match and means syncronisation would work, therefore
                    // the target item is the best resolution.
                    if (result.Target != null && result.Target.Name.Equals(item.Name, StringComparison.OrdinalIgnoreCase)
                        && result.Target.Namespace.Equals(item.Namespace, StringComparison.OrdinalIgnoreCase))
                    {
                        // A target matching both name and namespace, compared case-insensitively,
                        // supplies its Id to the source. Otherwise
                        // RefactorSharePointItemIdentifiers changes the source's identifiers.
                        UpdateSourcePropertyValueUsingTargetValue(session, result, (ModelComplexType)item, "Id");
                    }
                    else
                    {
                        RefactorSharePointItemIdentifiers(session, (ModelComplexType)item);
                    }

                    // Only items missing on the target are then forced to the source; existing
                    // items keep the comparison's resolution after the identifier change.
                    if (result.Status == ComparisonResultStatus.Missing)
                    {
                        ResolveResultToUseSource(session, result, item);
                    }
                }
                else
                {
                    // By default resolve all other results to use the source item.
                    ResolveResultToUseSource(session, result, item);
                }

                // The status is read after the branch above has run, so it reflects any resolution
                // or re-comparison done there.
                if (result.Status == ComparisonResultStatus.Excluded)
                {
                    // Exclude any results that have not been resolved.
                    session.ExcludeConflict(result);
                }
                else if (result.Status != ComparisonResultStatus.Exists
                    && result.Status != ComparisonResultStatus.ImmutableConflict)
                {
                    // Exists and ImmutableConflict results are not submitted for resolution.
                    session.ResolveConflict(result);
                }

                // The final synchronize makes the excluded or resolved state visible to the next
                // comparison in the outer loop.
                session.Synchronize();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Reloads the source item through the session with its members included. For Changed or
        /// Unchanged conflicts, it copies into the given item's named property the value of the
        /// reloaded item's unique member with the same name. The value comes from the session's
        /// copy of the source, not from result.Target. Other conflict types, and items without that
        /// property, are left untouched.
        /// </summary>
        private static void UpdateSourcePropertyValueUsingTargetValueForFields(ClientSession session, ComparisonResult result, ModelComplexType sourceItem, string propertyName)
        {
            try
            {
                var sourceCt = (ModelComplexType)session.GetItem(SourceCode.ComponentModel.GetItemOptions.CreateInclude(sourceItem.GetReference(), SourceCode.ComponentModel.GetOptionFlags.Members)).Result;
                if (sourceCt != null)
                {
                    if (result.ConflictType == ConflictType.Changed || result.ConflictType == ConflictType.Unchanged)
                    {
                        var sourceProperty = sourceItem.GetMember<ModelProperty>(propertyName);
                        if (sourceProperty != null)
                        {
                            // The name match ignores case, and only members marked Unique qualify;
                            // the first such member supplies the value.
                            var sourcePropertyByManual = sourceCt.Members.OfType<ModelProperty>().Where(x => x.Unique
                                && x.Name.Equals(propertyName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

                            sourceProperty.Value = sourcePropertyByManual.Value;
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
