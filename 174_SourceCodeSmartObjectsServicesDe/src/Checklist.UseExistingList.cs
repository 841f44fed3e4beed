/*
 * Rebinds a package's list item to an existing SharePoint list and then renames what depends on
 * it. UseExistingList resolves the target list, repoints the list setting's references and site
 * URL, and renames the service instance. It then walks the helper SmartObjects twice: first to
 * rename their system names, then to resync their list field references and the matching method
 * type's property names. The service object and SmartObject renames it collects feed
 * RefactorAssociationSystemNames, which rewrites association names by prefix, suffix and method
 * name. UseExistingList holds the mutex lock for its whole run and writes each edit through a
 * committed changeset before synchronizing the session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;
using SourceCode.ComponentModel.Services;
using SourceCode.ComponentModel.Validation;
using SourceCode.Deployment.Management;
using SourceCode.Hosting.Client.BaseAPI;
using ModelComplexType = SourceCode.ComponentModel.ComplexType;
using ModelProperty = SourceCode.ComponentModel.Property;
using SourceCode.SharePoint15.Utilities;

namespace SourceCode.SmartObjects.Services.Deployment
{
    internal partial class Checklist
    {
        /// <summary>
        /// Works on the session's model in place; oldRootWebUrl as passed is overwritten in both
        /// branches by the list setting's current ListSiteRootwebUrl value.
        /// </summary>
        private static void UseExistingList(ClientSession session, ITypedItem item, ModelComplexType target, IChangesetManagerService changeService, string oldRootWebUrl, string inputExistingItemName, string inputExistingItemNamespace, ModelComplexType listSettingCT)
        {
            // The lock covers resolution, every changeset, synchronization and AutoResolve, so
            // concurrent callers cannot interleave renames on the shared model.
            lock (mutex)
            {
                // Captured before item.Name is replaced by the target's name further down;
                // RefactorSmartObjecNames receives this pre-rename name.
                var oldTargetItemName = item.Name;
                // The target is looked up by the chosen name and namespace, typed against the base
                // type List in urn:SourceCode/SharePoint.
                if (target == null)
                    target = (ModelComplexType)session.GetItem(GetItemOptions.Create(new TypeRef(inputExistingItemName, inputExistingItemNamespace, new TypeRef("List", "urn:SourceCode/SharePoint")))).Result;
                if (target == null)
                    throw new InvalidOperationException(string.Format(Resources.UnableToResolveTarget, inputExistingItemName, inputExistingItemNamespace));

                //find ListSetting fragments and refactor them
                var oldInstanceName = string.Empty;
                var newInstanceName = string.Empty;
                if (listSettingCT == null)
                {
                    // Without a supplied list setting, the first model type inheriting the
                    // SharePoint ListSetting settings type is used.
                    listSettingCT = session.Model.Members.OfType<ModelComplexType>().Where(x => x.IsInheritedFrom("Source Code SharePoint 2010 and 2013 ListSetting Settings_SharePoint", SharePointConstants.Namespace)).FirstOrDefault();
                    var listSiteUrlProperty = listSettingCT.GetMember<ModelProperty>("ListSiteRootwebUrl");
                    oldRootWebUrl = listSiteUrlProperty.GetValue();
                    oldInstanceName = ServiceInstanceArtifactNaming.GetNameFromDisplay(ServiceInstanceArtifactNaming.GenerateInstanceDisplayName(oldRootWebUrl));
                    // The package reference is found anywhere in the model by the item's current
                    // name and namespace, not through the list setting's references.
                    var listPackageReference = session.Model.GetModelItemsByName<TypeRef>(item.Name, item.Namespace).FirstOrDefault();
                    if (listPackageReference != null)
                        using (var changeset = changeService.Create("ApplyConfigureListSetting"))
                        {
                            // Pointing the reference at the chosen existing list is what makes the
                            // package use it instead of creating its own.
                            listPackageReference.Name = inputExistingItemName;
                            listPackageReference.Namespace = inputExistingItemNamespace;
                            //update the site url of list setting
                            if (listSiteUrlProperty != null)
                            {
                                var targetSiteUrl = target.GetMember<ModelProperty>("ListSiteRootwebUrl");
                                if (targetSiteUrl != null)
                                {
                                    // The setting takes the target list's site URL, and the new
                                    // instance name is derived from that URL for the service
                                    // instance rename below.
                                    listSiteUrlProperty.Value = targetSiteUrl.Value;
                                    newInstanceName = ServiceInstanceArtifactNaming.GetNameFromDisplay(ServiceInstanceArtifactNaming.GenerateInstanceDisplayName(targetSiteUrl.GetValue()));
                                }
                            }

                            changeset.Commit();
                        }
                }
                else
                {
                    // A supplied list setting is searched for its List, List Site and List
                    // Allowable Configuration references by base type name, ignoring case.
                    AddToList(listSettingCT);
                    var listSiteUrlProperty = listSettingCT.GetMember<ModelProperty>("ListSiteRootwebUrl");
                    oldRootWebUrl = listSiteUrlProperty.GetValue();
                    oldInstanceName = ServiceInstanceArtifactNaming.GetNameFromDisplay(ServiceInstanceArtifactNaming.GenerateInstanceDisplayName(oldRootWebUrl));
                    var oldlistSetting = listSettingCT.References.OfType<TypeRef>().Where(x => x.BaseType.Name.Equals("List Allowable Configuration", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
                    var siteRef = listSettingCT.References.OfType<TypeRef>().Where(x => x.BaseType.Name.Equals("List Site", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
                    var listPackageReference = listSettingCT.References.OfType<TypeRef>().Where(y => y.BaseType.Name.Equals("List", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
                    if (listPackageReference != null)
                        using (var changeset = changeService.Create("ApplyConfigureListSetting"))
                        {
                            //update list setting Package reference in List Setting
                            listPackageReference.Name = inputExistingItemName;
                            listPackageReference.Namespace = inputExistingItemNamespace;

                            //update list allowable configuration reference in List setting
                            var targetlistSetting = target.References.OfType<TypeRef>().Where(x => x.BaseType.Name.Equals("List Allowable Configuration", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
                            // The allowable configuration reference is copied from the target only
                            // when its name or namespace differs, compared ignoring case.
                            if (targetlistSetting != null)
                                if (!targetlistSetting.Name.Equals(oldlistSetting.Name, StringComparison.OrdinalIgnoreCase) || !targetlistSetting.Namespace.Equals(oldlistSetting.Namespace, StringComparison.OrdinalIgnoreCase))
                                {
                                    oldlistSetting.Name = targetlistSetting.Name;
                                    oldlistSetting.Namespace = targetlistSetting.Namespace;
                                }
                            var targetSiteRef = target.References.OfType<TypeRef>().Where(x => x.BaseType.Name.Equals("List Site", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
                            // The site reference is compared by name only; the namespace is copied
                            // along with the name whenever the names differ.
                            if ((targetSiteRef != null) && !targetSiteRef.Name.Equals(siteRef.Name, StringComparison.OrdinalIgnoreCase))
                            {
                                siteRef.Name = targetSiteRef.Name;
                                siteRef.Namespace = targetSiteRef.Namespace;
                            }

                            //update the site url of list setting
                            if (listSiteUrlProperty != null)
                            {
                                var targetSiteUrl = target.GetMember<ModelProperty>("ListSiteRootwebUrl");
                                if (targetSiteUrl != null)
                                {
                                    listSiteUrlProperty.Value = targetSiteUrl.Value;
                                    newInstanceName = ServiceInstanceArtifactNaming.GetNameFromDisplay(ServiceInstanceArtifactNaming.GenerateInstanceDisplayName(targetSiteUrl.GetValue()));
                                }
                            }

                            changeset.Commit();
                        }

                }
                // If no list reference or target site URL was found, newInstanceName is still the
                // empty string when passed here.
                RefactorServiceObjectServiceInstance(newInstanceName, oldInstanceName, changeService, session);
                if (target == null)
                    target = (ModelComplexType)((IQueryContext)session).GetItem(GetItemOptions.Create(new TypeRef(inputExistingItemName, inputExistingItemNamespace, new TypeRef("List", "urn:SourceCode/SharePoint")))).Result;
                if (target == null)
                    throw new InvalidOperationException(string.Format(Resources.UnableToResolveTarget, inputExistingItemName, inputExistingItemNamespace));

                // From here on, item.Name is the target's name, so the reference checks in both
                // loops below match on the new name.
                item.Name = target.Name;
                // The namespace is replaced only when the target's differs from the requested one
                // ignoring case.
                if (!inputExistingItemNamespace.Equals(target.Namespace, StringComparison.OrdinalIgnoreCase))
                    item.Namespace = target.Namespace;

                //Change Values for renaming 
                var newTargetListName = target.Name;
                var newSPWebUrl = target.GetMember<ModelProperty>("ListSiteRootwebUrl").GetValue();
                var newListEntityTypeName = target.GetMember<ModelProperty>("ListEntityTypeName").GetValue();
                var newListRelativeUrl = target.GetMember<ModelProperty>("ListRelativeUrl").GetValue();
                var newInstanceNameForProcessing = ServiceInstanceArtifactNaming.GetNameFromDisplay(ServiceInstanceArtifactNaming.GenerateInstanceDisplayName(newSPWebUrl));
                // Deferred LINQ query: it is re-evaluated by each of the two loops, so the second
                // loop sees the model after the first loop's commits.
                var newComplexTypesList = session.Model.Members.OfType<ModelComplexType>().Where(x => ((TypedItemBase)x).Description == "Source Code HelperSmartObjects");
                // Keys pair an old SmartObject name suffix (Item1) with its replacement (Item2),
                // as consumed by RefactorAssociationSystemNames.
                var allChangedSmartObjectNames = new Dictionary<Tuple<string, string>, TypeRef>();
                var listFieldIdList = new Dictionary<uint, ITypedItem>();
                var listFieldIdUsed = new HashSet<uint>();
                // The expected system name is built from the target's site URL, list name,
                // relative URL and entity type name; SmartObjects are compared against it below.
                var newSoName = ServiceInstanceArtifactNaming.GenerateServiceObjectSystemName(newSPWebUrl, newTargetListName, newListRelativeUrl, newListEntityTypeName, (BaseAPIConnection)null);
                // Stays false until the first matching SmartObject has been processed, so
                // RefactorSoSystemNames always runs for that first one.
                var isListSetupDetected = false;
                var allChangedServiceObjectNames = new Dictionary<string, string>();

                //find all SmartObjects and refactor
                foreach (var so in newComplexTypesList.OrderBy(n => n.Name))
                {
                    // Only helper SmartObjects that reference the list item by name, ignoring
                    // case, are processed, in name order.
                    if (so.References.OfType<TypeRef>().Any(x => x.Name.Equals(item.Name, StringComparison.OrdinalIgnoreCase)))
                    {
                        var oldSoName = so.Name;
                        var isCurrentSoExistList = false;
                        using (var changeset = changeService.Create("RefactorPackageForNewSoName: " + so.Id))
                        {
                            // Marks the SmartObject whose name already equals the generated system
                            // name, which RefactorSmartObjecNames treats specially.
                            if (so.Name.Equals(newSoName, StringComparison.OrdinalIgnoreCase))
                                isCurrentSoExistList = true;

                            // After the first match, RefactorSoSystemNames runs only for
                            // SmartObjects whose names do not contain newSoName; each call's
                            // returned dictionary replaces the previous one.
                            if (isListSetupDetected == false || (isListSetupDetected == true && so.Name.IndexOf(newSoName, StringComparison.OrdinalIgnoreCase) == -1))
                                allChangedServiceObjectNames = RefactorSoSystemNames(session, so.Name, newSoName);
                            isListSetupDetected = true;

                            // A SmartObject is renamed to newSoName only if the call above left
                            // its name unchanged and its name does not start with newSoName plus
                            // an underscore. For example, with newSoName X, a SmartObject named
                            // X_Items keeps its name.
                            if (oldSoName.Equals(so.Name, StringComparison.OrdinalIgnoreCase) && !oldSoName.StartsWith(newSoName + "_"))
                                so.Name = newSoName;//Refactor only sobjects which was not renamed during SO Package creation

                            changeset.Commit();
                        }

                        //refactor smartobject names based on  List Name
                        try
                        {
                            // Any exception from this call is swallowed, so the loop continues
                            // with the next SmartObject.
                            RefactorSmartObjecNames(session, changeService, so, newSoName, isCurrentSoExistList, newSPWebUrl, oldRootWebUrl, oldTargetItemName, target.GetReference(), ref allChangedSmartObjectNames, ref listFieldIdUsed, ref listFieldIdList);
                        }
                        catch { }
                    }
                }

                //Refactor SO field
                foreach (var so in newComplexTypesList)
                {
                    //if SO refer Package Object type then Refactor fields
                    if (so.References.OfType<TypeRef>().Any(x => x.Name.Equals(item.Name, StringComparison.OrdinalIgnoreCase)))
                    {
                        //retrieve all refereced ListField  ids.
                        var listReferenceIds = so.References.OfType<PropertyRef>().Where(x => x.Description == "SysSPListFieldId").ToList();
                        var soReference = so.GetReference();
                        // The method type is the first model type holding a TypeRef whose Id
                        // equals this SmartObject's reference Id; it may be null.
                        ModelComplexType listMethod = so.Model.Members.OfType<ModelComplexType>().Where(x => x.References.OfType<TypeRef>().Any(y => y.Id == soReference.Id)).FirstOrDefault();

                        foreach (var id in listReferenceIds)
                        {

                            using (var changeset = changeService.Create("RefactorPackageForFieldRefNames: " + so.Id))
                            {
                                // Leaving through continue disposes the changeset without calling
                                // Commit.
                                var fieldProperty = ((IQueryContext)session).GetItem(GetItemOptions.Create(id)).Result as ModelProperty;
                                if (fieldProperty == null)
                                    continue;

                                //get changes made by user(rename only of user made rename)
                                var changes = id.GetChanges().OfType<PropertyChangeInstruction>().Where(x => x.Property.Name.Equals("Name")).FirstOrDefault();
                                // When the reference has a recorded Name change, the old value
                                // comes from that change; otherwise, below, it is the reference's
                                // own current value.
                                if (changes != null)
                                {
                                    string oldValue = null;
                                    var newValue = fieldProperty.Value.GetValueRefFromReference().Value.ToString();
                                    if (changes.OldValue != null)
                                        oldValue = ((ValueRef)changes.OldValue).GetValueRefFromReference().Value.ToString();
                                    // On a difference the reference takes the field's value, and
                                    // method properties named after the old value are renamed to
                                    // the new one, compared case-sensitively.
                                    if (oldValue != null && !oldValue.Equals(newValue))
                                    {
                                        id.Value = fieldProperty.Value;
                                        if (listMethod != null)
                                            listMethod.FindItems<ModelProperty>(x => x.Name.Equals(oldValue)).ToList().ForEach(x => x.Name = newValue);
                                    }
                                }
                                else
                                {
                                    var oldValue = id.Value.GetValueRefFromReference().Value.ToString();
                                    var newValue = fieldProperty.Value.GetValueRefFromReference().Value.ToString();
                                    if (!oldValue.Equals(newValue))
                                    {
                                        id.Value = fieldProperty.Value;
                                        if (listMethod != null)
                                            listMethod.FindItems<ModelProperty>(x => x.Name.Equals(oldValue)).ToList().ForEach(x => x.Name = newValue);
                                    }
                                }

                                changeset.Commit();
                            }
                        }

                        //Refactor all of the spsmo GUIDs
                        if (listMethod != null)
                            RefactorSpSmoGuid(session, listMethod);

                        // Each SmartObject processed here is passed to AddToList after its fields
                        // and GUIDs are refactored.
                        AddToList(so);
                    }
                }
                // The association pass is skipped when neither rename map has entries.
                if (allChangedServiceObjectNames.Count > 0 || allChangedSmartObjectNames.Count > 0)
                {
                    //Refactor Associations
                    RefactorAssociationSystemNames(session, allChangedServiceObjectNames, allChangedSmartObjectNames);
                }

                // Synchronizing before AutoResolve lets it work on the model state after all
                // committed changes.
                session.Synchronize();
                AutoResolve(session, (Model)session.Model);
            }
        }

        /// <summary>
        /// Rewrites each SmartObject association's name from the collected service object renames
        /// (name prefix), SmartObject renames (name suffix) and a recorded method name change, then
        /// renames only when the result differs ignoring case.
        /// </summary>
        private static void RefactorAssociationSystemNames(ClientSession session, Dictionary<string, string> allChangedServiceObjectNames, Dictionary<Tuple<string, string>, TypeRef> allChangedSmartObjectNames)
        {
            // Candidates are complex types flagged as Type that inherit SmartObject Association
            // from urn:SourceCode/SmartObjects.
            foreach (var association in session.Model.Members.OfType<ModelComplexType>().Where(x => x.Flags.Contains(ComplexTypeFlags.Type) && x.IsInheritedFrom("SmartObject Association", "urn:SourceCode/SmartObjects")))
            {
                var renamedItem = association.Name;
                // The Where lambda reads the variable renamedItem, so each later entry is tested
                // against the name as already rewritten by earlier entries.
                foreach (var changedItem in allChangedServiceObjectNames.Where(x => renamedItem.StartsWith(x.Key)))
                {
                    var oldFirstPartLen = changedItem.Key.Length;
                    // The old prefix plus the one character after it are dropped and replaced by
                    // the new name and an underscore. For example, OldSvc_Items_Tasks with OldSvc
                    // mapped to NewSvc becomes NewSvc_Items_Tasks.
                    renamedItem = changedItem.Value + "_" + renamedItem.Substring(oldFirstPartLen + 1);
                }
                foreach (var changedItem in allChangedSmartObjectNames.Where(x => renamedItem.EndsWith(x.Key.Item1)))
                {
                    var oldSecondPartLen = changedItem.Key.Item1.Length;
                    // The old suffix is cut off and the new one appended. For example,
                    // NewSvc_Items_OldSo with key (OldSo, NewSo) becomes NewSvc_Items_NewSo.
                    renamedItem = renamedItem.Substring(0, renamedItem.Length - oldSecondPartLen) + changedItem.Key.Item2;
                }
             
                //Check for Method rename
                PropertyRef Reference=null;
                // The method reference is taken as the third reference when there are more than
                // two, otherwise as the second.
                if (association.References.Count > 2)
                {
                    Reference = association.References[2] as PropertyRef;
                }
                else
                {
                    Reference = association.References[1] as PropertyRef;
                }
                if (Reference != null)
                {
                    var methodPropertyChanges = Reference.GetChanges().OfType<PropertyChangeInstruction>().Where(x => x.Property.Name.Equals("Name"))?.FirstOrDefault();

                    // The method rename applies only when the old method name occurs inside the
                    // name but not at its end, so it never competes with the SmartObject suffix
                    // rewrite. Every occurrence is replaced.
                    if (methodPropertyChanges != null && renamedItem.Contains(methodPropertyChanges.OldValue.ToString()) && !renamedItem.EndsWith(methodPropertyChanges.OldValue.ToString()))
                    {
                        renamedItem = renamedItem.Replace(methodPropertyChanges.OldValue.ToString(), methodPropertyChanges.NewValue.ToString());
                    }
                }
                


                // The comparison ignores case, so a change that differs only in letter case is not
                // written.
                if (!association.Name.Equals(renamedItem, StringComparison.OrdinalIgnoreCase))
                {
                    // This changeset is created on the session's model directly rather than
                    // through the changeset manager service used by UseExistingList.
                    using (var changeset = session.Model.CreateChangeset("RefactorAssociationSystemNames: " + association.Id))
                    {
                        association.Name = renamedItem;
                        changeset.Commit();
                    }

                    AddToList(association);
                }
            }
            // Synchronizes once after the renames; UseExistingList synchronizes again afterwards.
            session.Synchronize();
        }
    }
}
