/*
 * Propagates the switch of a SharePoint field reference to an existing field through a deployment
 * model, then renames the service objects, SmartObjects, forms and views whose system names embed
 * the old value. UseExistingField drives the process. It resolves name-mismatch conflicts against
 * the target, uses GetPrimaryList to sort the model's SharePoint lists into primary, lookup and
 * out-of-context sets, and then rewrites additional-field service objects, field values and
 * SmartObject properties. Each edit sits in its own changeset from the changeset service and is
 * committed before the session is synchronized or compared again. The methods in the region rename
 * system artifacts by splicing a new name over the position the IndexOf, LastIndexOf and Replace
 * helpers report.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;
using SourceCode.Deployment.Management;
using ModelComplexType = SourceCode.ComponentModel.ComplexType;
using ModelProperty = SourceCode.ComponentModel.Property;

namespace SourceCode.SmartObjects.Services.Deployment
{
    internal partial class Checklist
    {
        /// <summary>
        /// Sorts every SharePoint List reference held by root ServiceObject types into three sets:
        /// the primary list (returned), lookup lists that the primary list's service object points
        /// at through property references, and the remaining out-of-context lists. The two out sets
        /// never overlap.
        /// </summary>
        private static HashSet<TypeRef> GetPrimaryList(IModel model, out HashSet<TypeRef> oocLists, out HashSet<TypeRef> lookupLists)
        {
            // The model property holds a formal name, and only its object-name part is compared
            // with list names below.
            var complexSo = model.ModelProperties["IsPrimaryList"];
            var fullName = FormalNamespace.Parse(complexSo);
            var primListName = fullName.ObjectName;

            var primLists = new HashSet<TypeRef>();
            oocLists = new HashSet<TypeRef>();
            lookupLists = new HashSet<TypeRef>();
            ModelComplexType primListSo = null;

            // Only root complex types inheriting ServiceObject are scanned, so lists referenced
            // solely by non-root or other types end up in none of the three sets.
            var typeRefs = ((IModelItemContainer)model).Members.OfType<ModelComplexType>()
                .Where(x => x.IsInheritedFrom("ServiceObject", "urn:SourceCode/SmartObjects")
                && x.Flags.Contains(ComplexTypeFlags.Root));


            foreach (var soItem in typeRefs)
            {
                var typedItems = soItem.References.OfType<TypeRef>().Where(x => x.IsInheritedFrom("List", "urn:SourceCode/SharePoint"));
                foreach (var field in typedItems)
                {
                    // A list whose recorded Name change has the primary list's name as its old
                    // value counts as primary, case-insensitively, so a list renamed after being
                    // marked primary is still found.
                    var propertyChangeNames = field.GetChanges().OfType<PropertyChangeInstruction>().Where(x => x.Property.Name.Equals("Name", StringComparison.OrdinalIgnoreCase) && x.OldValue is string && x.OldValue.ToString().Equals(primListName, StringComparison.OrdinalIgnoreCase));
                    if (propertyChangeNames.Any())
                    {
                        primLists.Add(field);
                        // When several service objects hold a primary list, primListSo ends as the
                        // last one found, and only its references feed the lookup set.
                        primListSo = soItem;
                    }

                    // Matching on the current name applies only while no primary list has been
                    // found, so the result depends on order. If list A (renamed from "Tasks")
                    // comes before list B (currently named "Tasks"), A is primary and B goes to
                    // oocLists. In the reverse order, both are primary.
                    if (primLists.Count == 0 && fullName.ObjectName.Equals(field.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        primLists.Add(field);
                        primListSo = soItem;
                    }
                    else if (!primLists.Contains(field) && !oocLists.Contains(field))
                    {
                        // Any other list becomes out-of-context, and the Contains checks keep each
                        // list in one set only.
                        oocLists.Add(field);
                    }
                }
            }

            //Associations between Actual field & lookup respectively.
            if (primLists.FirstOrDefault() != null && primListSo != null)
            {
                // Out parameters cannot be captured by a lambda, so the set is copied to a local
                // for the Where filter.
                var oocListTemp = oocLists;
                foreach (var propRef in primListSo.References.OfType<PropertyRef>().Where(x => oocListTemp.Contains(x.Target)))
                {
                    // The HashSet would ignore a duplicate Add anyway, so this check only skips
                    // the second cast.
                    if (!lookupLists.Contains(propRef.Target as TypeRef))
                    {
                        lookupLists.Add(propRef.Target as TypeRef);
                    }
                }
            }
            // Lookup lists are removed from the out-of-context set, which is rebuilt as a new
            // HashSet rather than changed in place.
            oocLists = new HashSet<TypeRef>(oocLists.Except(lookupLists));
            return primLists;
        }

        /// <summary>
        /// Acts only when inputType is a TypeRef. It points conflicting references at the target
        /// field, renames additional-field service objects and their SmartObjects from the old
        /// field value to the new one, copies the session's field values into the model, renames
        /// matching SmartObject properties, and finally refactors association system names.
        /// </summary>
        private static void UseExistingField(ClientSession clientSession, ITypedItem inputType, ModelComplexType target, IChangesetManagerService changeService, string inputExistingItemName, string inputExistingItemNamespace)
        {
            if (inputType is TypeRef)
            {
                var typeToProcess = (TypeRef)inputType;
                if (target == null)
                {
                    // Without a supplied target, the item is fetched by the given name and
                    // namespace with the SharePoint Field type as its base. If that also yields
                    // null, the method throws before changing anything.
                    target = (ModelComplexType)clientSession.GetItem(GetItemOptions.Create(new TypeRef(inputExistingItemName, inputExistingItemNamespace, new TypeRef("Field", "urn:SourceCode/SharePoint")))).Result;
                }

                if (target == null)
                {
                    throw new InvalidOperationException(string.Format(Resources.UnableToResolveTarget, inputExistingItemName, inputExistingItemNamespace));
                }
                // Each model item sharing the processed type's name and namespace is checked. Only
                // NameMismatch conflicts are redirected to the target, in their own changeset, and
                // each is resolved after its commit.
                foreach (var id in clientSession.Model.GetModelItemsByName<TypedItemRefBase>(typeToProcess.Name, typeToProcess.Namespace).Select(x => x.Id))
                {
                    var result = clientSession.ComparisonResults[id];
                    if (result != null && result.ConflictType == ConflictType.NameMismatch)
                    {
                        using (var changeset = changeService.Create($"RefactorFieldReferences for {typeToProcess.Name}"))
                        {
                            result.UseTarget(target.GetReference(), true);
                            changeset.Commit();
                        }
                        clientSession.ResolveConflict(result);
                    }
                }

                //Get the primary list to process
                HashSet<TypeRef> oocLists;
                HashSet<TypeRef> lookupLists;
                // The primary list is computed once, after the conflicts are resolved, and is used
                // below to decide which additional-field service objects to rename.
                var primLists = GetPrimaryList(clientSession.Model, out oocLists, out lookupLists);

                // Only references whose parent item is a PropertyRef are processed; all others are
                // skipped.
                foreach (var reference in ((Model)clientSession.Model).GetItemReferences(typeToProcess.Name, typeToProcess.Namespace))
                {
                    //First Step: rename the String Properties based on the field change done.
                    var parentProp = reference.ParentItem;

                    if (parentProp is PropertyRef)
                    {
                        var propRef = (PropertyRef)parentProp;
                        // fieldData is the session's copy of the property. If it or any of the
                        // three values is null, the whole reference is skipped.
                        var fieldData = clientSession.GetItem(GetItemOptions.Create(propRef as TypedItemRefBase)).Result as ModelProperty;
                        if (fieldData != null && propRef.Value != null && fieldData.Value != null && propRef.GetValueRefFromReference().Value != null)
                        {
                            // strValue is the property's current value. Service objects whose
                            // names end with "_" plus this value are treated as the
                            // additional-field objects of this field.
                            var strValue = propRef.GetValueRefFromReference().Value.ToString();
                            foreach (var oldAdditionalFieldSo in ((IModelItemContainer)clientSession.Model).Members.OfType<ModelComplexType>().Where(soItem => soItem.Name.EndsWith("_" + strValue)))
                            {
                                // Renaming requires that the object references a primary list and
                                // that its name does not already end with the new value. The
                                // second-step value copy further down runs for every suffix match
                                // regardless.
                                if (oldAdditionalFieldSo != null
                                    && oldAdditionalFieldSo.References.OfType<TypeRef>().Any(fieldRef => primLists.Contains(fieldRef))
                                    && oldAdditionalFieldSo.Name.EndsWith("_" + strValue) && !oldAdditionalFieldSo.Name.EndsWith("_" + fieldData.GetValue()))
                                {
                                    // string.Replace swaps every occurrence, not only the suffix.
                                    // For example, "Tasks_Status" with "Status" changed to "State"
                                    // becomes "Tasks_State".
                                    var newAdditionalFieldName = oldAdditionalFieldSo.Name.Replace("_" + strValue, "_" + fieldData.GetValue());

                                    // Because this comparison ignores case, a rename that would
                                    // only change letter case is skipped.
                                    if (!newAdditionalFieldName.Equals(oldAdditionalFieldSo.Name, StringComparison.OrdinalIgnoreCase))
                                    {
                                        ModelComplexType soToRefactor;

                                        using (var changeset = changeService.Create(string.Format("Refactor Additional Field SO's for {0}", oldAdditionalFieldSo.Name)))
                                        {
                                            oldAdditionalFieldSo.Name = newAdditionalFieldName;
                                            // After the rename, the item is looked up under its
                                            // new name. If one exists, the renamed object's
                                            // comparison result is resolved to use it as the
                                            // target.
                                            var newstatusSoRef = clientSession.GetItem(GetItemOptions.Create((TypeRef)oldAdditionalFieldSo)).Result as ModelComplexType;
                                            if (newstatusSoRef != null)
                                            {
                                                var result = clientSession.ComparisonResults[oldAdditionalFieldSo.Id];
                                                if (result != null)
                                                {
                                                    ResolveResultToUseTarget(clientSession, result, newstatusSoRef);
                                                }
                                            }
                                            changeset.Commit();
                                        }
                                        // The session is synchronized after the commit and before
                                        // the renamed object's reference is read and matched
                                        // against the model's members.
                                        clientSession.Synchronize();
                                        var soReference = oldAdditionalFieldSo.GetReference();

                                        // Looks for the root ServiceObject whose reference equals
                                        // the renamed object's reference; a null result skips the
                                        // SmartObject rename.
                                        soToRefactor = ((IModelItemContainer)clientSession.Model).Members.OfType<ModelComplexType>().Where(x => x.Flags.Contains(ComplexTypeFlags.Root)
                                                       && x.IsInheritedFrom("ServiceObject", "urn:SourceCode/SmartObjects")).FirstOrDefault(x => x.GetReference().Equals(soReference));

                                        if (soToRefactor != null && LastIndexOf(soToRefactor.Name, strValue, fieldData.GetValue()) > -1)
                                        {
                                            //Refactor the Name to the Right Name
                                            var soToRefactorChanged = false;
                                            // The flag records whether the name actually changed,
                                            // so the comparison and Guid copy below run only after
                                            // a real rename.
                                            using (var changeset = changeService.Create("Refactor SmartObjectName Fields for Additional Field SO's with id : " + oldAdditionalFieldSo.Id))
                                            {
                                                var newsoToRefactorName = Replace(soToRefactor.Name, strValue, fieldData.GetValue(), fieldData.GetValue());
                                                if (!soToRefactor.Name.Equals(newsoToRefactorName, StringComparison.OrdinalIgnoreCase))
                                                {
                                                    soToRefactor.Name = newsoToRefactorName;
                                                    soToRefactorChanged = true;
                                                }
                                                changeset.Commit();
                                            }

                                            if (soToRefactorChanged)
                                            {
                                                // The renamed object is compared, its "Guid" field
                                                // values are filled from the target, and the
                                                // comparison is then resolved to keep the source and
                                                // synchronized.
                                                var stateResult = clientSession.Compare(soToRefactor);
                                                using (var changeset = changeService.Create("Refactor Renamed SmartObject Properties for Additional Field SO's with id : " + oldAdditionalFieldSo.Id))
                                                {
                                                    UpdateSourcePropertyValueUsingTargetValueForFields(clientSession, stateResult, soToRefactor, "Guid");
                                                    changeset.Commit();
                                                }
                                                ResolveResultToUseSource(clientSession, stateResult, soToRefactor);
                                                clientSession.Synchronize();
                                            }
                                        }
                                    }
                                }

                                //Second Step Rename all the fields inside the SOs
                                using (var changeset = changeService.Create("Refactor Fields for Additional Field SO's with id : " + oldAdditionalFieldSo.Id))
                                {
                                    // The field references are copied into a list before any
                                    // values are assigned in the loop.
                                    foreach (var field in oldAdditionalFieldSo.References.OfType<PropertyRef>().Where(x => x.IsInheritedFrom("Field", "urn:SourceCode/SharePoint")).ToList())
                                    {
                                        var primListField = clientSession.GetItem(GetItemOptions.Create(field as TypedItemRefBase)).Result as ModelProperty;
                                        // When the model's value differs from the session's, every
                                        // PropertyRef in the model with the same name and
                                        // namespace is set to the session value first, and then
                                        // the field itself is set.
                                        if (primListField != null && !field.Value.Equals(primListField.Value))
                                        {
                                            foreach (var item in oldAdditionalFieldSo.Model.GetItemReferences(field.Name, field.Namespace).OfType<PropertyRef>())
                                            {
                                                if (!item.Value.Equals(primListField.Value))
                                                {
                                                    item.Value = primListField.Value;
                                                }
                                            }
                                            field.Value = primListField.Value;
                                        }
                                    }
                                    changeset.Commit();
                                }
                            }

                            // The value is saved before it is overwritten just below, because the
                            // else-branch further down needs the old value.
                            var previousValue = propRef.Value;
                            //Refactor the field property value
                            if (!propRef.Value.Equals(fieldData.Value))
                            {
                                // The property value is overwritten in its own changeset, and only
                                // when it differs from the session's copy.
                                using (var changeset = changeService.Create(string.Format("Refactor Field Property Value for {0}", propRef.Name)))
                                {
                                    propRef.Value = fieldData.Value;
                                    changeset.Commit();
                                }
                            }

                            //Second Step is to fix back the SmartObject Property incase if refer to the same FIELD_SO
                            using (var changeset = changeService.Create("Refactor SmartObject properties for field: " + propRef.Id))
                            {
                                // Every root SmartObject is visited inside one changeset.
                                // soToRefactor is the SharePoint Field complex type sharing the
                                // SmartObject's reference. When it is null, only propRef's value
                                // is updated.
                                foreach (var so in ((IModelItemContainer)clientSession.Model).Members.OfType<ModelComplexType>().Where(x => x.Flags.Contains(ComplexTypeFlags.Root) && x.IsInheritedFrom("SmartObject", "urn:SourceCode/SmartObjects")))
                                {
                                    var soReference = so.GetReference();
                                    var soToRefactor = so.Model.Members.OfType<ModelComplexType>().Where(x => x.IsInheritedFrom("Field", "urn:SourceCode/SharePoint")).
                                        FirstOrDefault(x => x.GetReference().Equals(soReference));
                                    // The session's copy of the property is fetched again for each
                                    // SmartObject, and the propRef assignments below simply repeat
                                    // the same value.
                                    var primListField = clientSession.GetItem(GetItemOptions.Create(propRef as TypedItemRefBase)).Result as ModelProperty;
                                    if (primListField != null)
                                    {
                                        // When the property itself was renamed, the old value is
                                        // read from the recorded Name change. Otherwise it is read
                                        // from the property value saved before it was
                                        // overwritten.
                                        var changedName = propRef.GetChanges().OfType<PropertyChangeInstruction>().FirstOrDefault(x => x.Property.Name.Equals("Name", StringComparison.OrdinalIgnoreCase));
                                        if (changedName != null)
                                        {
                                            string oldValue = null;
                                            var newValueRef = primListField.Value.GetValueRefFromReference().Value.ToString();
                                            // When the recorded change has no old value, oldValue
                                            // stays null. string.Equals then reports a difference,
                                            // so propRef is updated, but no property name matches
                                            // null, so nothing is renamed.
                                            if (changedName.OldValue != null)
                                            {
                                                oldValue = ((ValueRef)changedName.OldValue).GetValueRefFromReference().Value.ToString();
                                            }

                                            if (!string.Equals(oldValue, newValueRef.ToString()))
                                            {
                                                propRef.Value = primListField.Value;
                                                if (soToRefactor != null)
                                                {
                                                    // Properties are matched case-insensitively by
                                                    // either their name or their value, and each match
                                                    // receives the new value as its name.
                                                    var items = soToRefactor.FindItems<ModelProperty>(property => property.Name.Equals(oldValue, StringComparison.OrdinalIgnoreCase) || property.GetValue().Equals(oldValue, StringComparison.OrdinalIgnoreCase));
                                                    foreach (var item in items)
                                                    {
                                                        item.Name = newValueRef;
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Both sides are read through
                                            // GetValueRefFromReference. The comparison here is
                                            // case-sensitive, unlike the property match below.
                                            var oldValue = previousValue.GetValueRefFromReference().Value.ToString();
                                            var newValue = primListField.Value.GetValueRefFromReference().Value.ToString();

                                            if (!oldValue.Equals(newValue.ToString()))
                                            {
                                                propRef.Value = primListField.Value;
                                                if (soToRefactor != null)
                                                {
                                                    var items = soToRefactor.FindItems<ModelProperty>(property => property.Name.Equals(oldValue, StringComparison.OrdinalIgnoreCase) || property.GetValue().Equals(oldValue, StringComparison.OrdinalIgnoreCase));
                                                    foreach (var item in items)
                                                    {
                                                        item.Name = newValue;
                                                    }
                                                }
                                            }
                                        }

                                    }
                                }
                                // This single commit covers the property edits for all
                                // SmartObjects visited for this reference.
                                changeset.Commit();
                            }
                        }
                    }
                }

                // Runs once after all references are processed, starting with empty name and type
                // maps.
                RefactorAssociationSystemNames(clientSession, new Dictionary<string, string>(), new Dictionary<Tuple<string, string>, TypeRef>());
            }
        }

        #region RefactorSystemArtifactsWithNewSoName

        /// <summary>
        /// Returns a map from each matching root ServiceObject's old system name to its new name.
        /// Names are renamed only when oldSoName does not contain "_Attachments"; in that case each
        /// entry keeps an empty string as its value.
        /// </summary>
        private static Dictionary<string, string> RefactorSoSystemNames(ClientSession session, string oldSoName, string newSoName)
        {
            var refSoAndSystemNames = new Dictionary<string, string>();
            foreach (var targetSo in ((IModelItemContainer)session.Model).Members.OfType<ModelComplexType>().Where(x => x.Flags.Contains(ComplexTypeFlags.Root) && x.IsInheritedFrom("ServiceObject", "urn:SourceCode/SmartObjects")))
            {
                var systemName = targetSo.Name;
                // The prefix test is case-sensitive, while the exact-name test ignores case.
                if (systemName.StartsWith(oldSoName + "_") || systemName.Equals(oldSoName, StringComparison.OrdinalIgnoreCase))
                {
                    // An entry is created with an empty value first, so a duplicate name keeps one
                    // key, and a later assignment overwrites its value.
                    if (!refSoAndSystemNames.ContainsKey(systemName))
                        refSoAndSystemNames.Add(systemName, "");

                    if (!oldSoName.Contains("_Attachments"))
                    {
                        var index = IndexOf(systemName, oldSoName, newSoName);
                        if (index >= 0)
                        {
                            // The old name's length is removed at the index, and the new name is
                            // inserted there. For example, with index 0, "Orders_Status" with
                            // "Orders" changed to "Invoices" becomes "Invoices_Status".
                            var tempNewSystemName = systemName.Remove(index, oldSoName.Length).Insert(index, newSoName);
                            targetSo.Name = tempNewSystemName;
                            refSoAndSystemNames[systemName] = tempNewSystemName;
                        }
                        else
                        {
                            // When no position is found, the object is left unrenamed and maps to
                            // its own name.
                            refSoAndSystemNames[systemName] = systemName;
                        }
                    }
                }
            }
            return refSoAndSystemNames;
        }

        /// <summary>
        /// Renames SmartObjects whose system names contain "_Management_" so they carry the new
        /// service instance name. The model argument supplies the candidates, and the session is
        /// used for comparison, lookup and synchronization.
        /// </summary>
        private static void RefactorSystemArtifactsToPrefixServiceInstanceName(ClientSession session, Model model, string oldServiceInstanceName, string newServiceInstanceName)
        {
            // Candidates are the targets of member references that inherit SmartObject.
            var serviceSossList = model.OfType<MemberRefBase>().Where(x => x.GetTargetOfType<MemberRefBase>().IsInheritedFrom("SmartObject", "urn:SourceCode/SmartObjects")).Select(x => x.GetTargetOfType<MemberRefBase>());
            foreach (var soItem in serviceSossList)
            {
                if (soItem.Name.Contains("_Management_"))
                {
                    var index = IndexOf(soItem.Name, oldServiceInstanceName, newServiceInstanceName);
                    if (index > -1)
                    {
                        // A name equal to the old instance name, ignoring case, is replaced by the
                        // new name outright.
                        if (soItem.Name.Equals(oldServiceInstanceName, StringComparison.OrdinalIgnoreCase))
                        {
                            var newSoSystemName = newServiceInstanceName;
                            if (!soItem.Name.Equals(newSoSystemName, StringComparison.OrdinalIgnoreCase))
                            {
                                soItem.Name = newSoSystemName;
                            }
                        }
                        else
                        {
                            // The old instance name is spliced out at the index. For example, with
                            // index 0, "Old_Management_Tasks" with "Old" changed to "New" becomes
                            // "New_Management_Tasks".
                            var newSoSystemName = soItem.Name.Remove(index, oldServiceInstanceName.Length).Insert(index, newServiceInstanceName);
                            if (!soItem.Name.Equals(newSoSystemName, StringComparison.OrdinalIgnoreCase))
                            {
                                // This branch does not assign the name. It compares the item and,
                                // if a SmartObject already exists under the new name, resolves the
                                // comparison to that target. The session is synchronized whether
                                // or not one is found.
                                var result = session.Compare(soItem);
                                var soToRefactor = session.FindItems(QueryItemOptions.Create(new TypeRef(newSoSystemName, "urn:SourceCode/SmartObjects/SmartObject"))).Result.FirstOrDefault();
                                if (soToRefactor != null)
                                {
                                    ResolveResultToUseTarget(session, result, soToRefactor);
                                }
                                session.Synchronize();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Renames root SmartObjects, forms and views whose names contain the old SmartObject
        /// system name, records them in the two collections, and then passes the service object's
        /// first SharePoint list on to the workflow-name refactoring.
        /// </summary>
        private static void RefactorAllObjectsToSmoName(ClientSession session, string oldSmoSystemName, string newSmoSystemName, ModelComplexType so, string oldListName, ref HashSet<uint> refactoredIds, ref Dictionary<uint, ITypedItem> refactoredItems)
        {
            var children = ((Model)session.Model).Members.OfType<ModelComplexType>()
                .Where(x => x.Flags.Contains(ComplexTypeFlags.Root)
                && (x.IsInheritedFrom("SmartObject", "urn:SourceCode/SmartObjects")
                || x.IsInheritedFrom("Form", "urn:SourceCode/SmartForms") || x.IsInheritedFrom("View", "urn:SourceCode/SmartForms")));

            foreach (var child in children)
            {
                bool matchFound = false;
                // Only names in which the IndexOf helper finds the old system name are rewritten.
                if (IndexOf(child.Name, oldSmoSystemName, newSmoSystemName) > -1)
                {
                    var newSystemName = string.Empty;
                    // An exact match, ignoring case, takes the new name directly; otherwise the
                    // Replace helper builds the name.
                    if (child.Name.Equals(oldSmoSystemName, StringComparison.OrdinalIgnoreCase))
                    {
                        newSystemName = newSmoSystemName;
                    }
                    else
                    {
                        newSystemName = Replace(child.Name, oldSmoSystemName, newSmoSystemName, newSmoSystemName);
                    }
                    if (!child.Name.Equals(newSystemName, StringComparison.OrdinalIgnoreCase))
                    {
                        child.Name = newSystemName;
                        matchFound = true;
                    }
                    // AddToList runs for every match, even when the name ends up unchanged.
                    AddToList(child as ModelComplexType);
                }
                // Ids are recorded only for items actually renamed.
                if (matchFound)
                {
                    refactoredIds.Add(child.Id);
                }

                // Every candidate, renamed or not, is added once by Id, and the first entry for an
                // Id is kept.
                if (!refactoredItems.ContainsKey(child.Id))
                {
                    refactoredItems.Add(child.Id, child);
                }
            }
            //Refactor the SharePoint lists
            var primlist = so.References.OfType<TypeRef>().FirstOrDefault(x => x.IsInheritedFrom("List", "urn:SourceCode/SharePoint"));
            // Only the first SharePoint List referenced by the service object is considered;
            // without one, the workflow step is skipped.
            if (primlist != null)
            {
                var primListSo = (ModelComplexType)session.GetItem(GetItemOptions.Create(primlist)).Result;
                var siteName = primlist.Name;
                var listName = GetSiteName(session, primListSo);
                // The list reference's Name is passed as the site-name argument, and GetSiteName's
                // result is passed as the list-name argument.
                RefactorWorkflowNameToPrefixListName(session, (Model)session.Model, oldListName, siteName, listName);
            }
        }
        #endregion
    }
}
