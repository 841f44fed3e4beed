/*
 * Renames items in a deployment session's model so that SharePoint-backed service objects, and the
 * SmartObjects, associations and workflows built on them, follow names derived from each list's
 * site, relative URL and entity type. It also reports list field data for remapping. RefactorModel
 * collects typed service objects and de-duplicates the SharePoint list types they reference. For
 * each list it renames the service objects in per-object changesets, then the dependent
 * SmartObjects, workflows and associations, carrying old-to-new name dictionaries between these
 * steps. RefactorAssociationSystemNames rewrites association names by prefix, suffix and
 * project-name substitution, GetPrimaryList sorts a model's lists into primary, lookup and other
 * lists, and GetListFields opens a read-only session by code and merges several field tables built
 * from that classification.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;
using SourceCode.Deployment.Management;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Execution;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    public partial class Execute
    {
        /// <summary>
        /// Traverse all Service Objects in the package, check the source list name, source site name and complex type name to refactor to:
        /// ListName_SiteName_ComplexTypeName
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        public static void RefactorModel(LoadStateData loadStateData, Session session)
        {
            ServiceInstanceArtifactNaming.GetNameFromDisplay(
                ServiceInstanceArtifactNaming.GenerateInstanceDisplayName(GetGeneralSetting(
                    loadStateData.SiteUrl, string.Empty, "RootSiteURL").Value));
            //Step 1: Get all Lists from Service Type "SharePoint" (in current package)
            var allLists =
                session.Model.Members.OfType<ComplexType>()
                    .Where(x => x.Flags.Contains(ComplexTypeFlags.TypedInstance) && x.IsInheritedFrom("ServiceObject", "urn:SourceCode/SmartObjects"));

            //Step 2: Get all Lists "References" from Step 1
            Dictionary<Tuple<string, string>, TypeRef> removedDuplicateTypeRefList = new Dictionary<Tuple<string, string>, TypeRef>();
            // allLists is a deferred LINQ query, so every enumeration, here and in the ordered
            // loop below, re-reads the model members and sees names changed by earlier changesets.
            foreach (var so in allLists)
            {
                var allTypeRef = so.References.OfType<TypeRef>().Where(x => x.IsInheritedFrom("List", "urn:SourceCode/SharePoint"));
                foreach (var tref in allTypeRef)
                {
                    // Duplicates are detected by the (Name, Namespace) pair using the tuple's
                    // default ordinal, case-sensitive string equality. The first TypeRef seen for
                    // a pair is kept, so a list referenced by several service objects is
                    // refactored once.
                    Tuple<string, string> refname = new Tuple<string, string>(tref.Name, tref.Namespace);
                    if (!removedDuplicateTypeRefList.ContainsKey(refname))
                    {
                        removedDuplicateTypeRefList.Add(refname, tref);
                    }
                }
            }

            // These collections outlive a single list. isConfigReconfigured is reset per service
            // object, allChangedSmartObjectNames accumulates old/new SmartObject name pairs for
            // every list, and allIds and refactoredIds are passed by reference to
            // RefactorAllObjectsToSmoName and compared in step 5.
            bool isConfigReconfigured = false;
            Dictionary<Tuple<string, string>, TypeRef> allChangedSmartObjectNames = new Dictionary<Tuple<string, string>, TypeRef>();
            Dictionary<uint, ITypedItem> allIds = new Dictionary<uint, ITypedItem>();
            HashSet<uint> refactoredIds = new HashSet<uint>();

            //Step 3: Get list from DB and do renaming Service Object by Service Instance, List, Document Url, Entity
            foreach (var listToRefactor in removedDuplicateTypeRefList.Values)
            {
                string typeRefName = string.Empty;
                string RootWebUrl = string.Empty;
                string EntityTypeName = string.Empty;
                string RelativeUrl = string.Empty;

                // The list type is fetched recursively so its members can be read. If the result
                // is not a ComplexType, the four strings stay empty and the renaming block below
                // is skipped for this list.
                var res = session.GetItem(GetItemOptions.CreateInclude(listToRefactor, GetOptionFlags.Recursive));

                if (res.Result is ComplexType fetchedComplexType)
                {
                    typeRefName = fetchedComplexType.Name;
                    RootWebUrl = fetchedComplexType.GetMember<Property>("ListSiteRootwebUrl").GetValue();
                    EntityTypeName = fetchedComplexType.GetMember<Property>("ListEntityTypeName").GetValue();
                    RelativeUrl = fetchedComplexType.GetMember<Property>("ListRelativeUrl").GetValue();
                }

                // All four values are needed to build the new service object name. Any missing
                // value skips renaming for this list, though step 5 still runs for it.
                if (!string.IsNullOrEmpty(typeRefName) && !string.IsNullOrEmpty(RootWebUrl)
                    && !string.IsNullOrEmpty(EntityTypeName) && !string.IsNullOrEmpty(RelativeUrl))
                {
                    //Backwards compatible for legacy serviceobject
                    var newSoName = ServiceInstanceArtifactNaming.GenerateServiceObjectSystemName(
                        RootWebUrl, typeRefName, RelativeUrl, EntityTypeName);

                    // Stays false until the first service object, in name order, that references
                    // this list has been handled. After that, RefactorSoSystemNames runs again
                    // only for service objects whose names do not already contain newSoName.
                    bool firstListInPackage = false;
                    // This is for Unique Prefix Support. Each List Name that is referenced in SO and other SOs will be renamed like SONAME + LISTNAME
                    Dictionary<string, string> allChangedServiceObjectNames = new Dictionary<string, string>();
                    // Ordering by name makes the choice of the first service object for
                    // firstListInPackage the same on every run over the same model.
                    foreach (var so in allLists.OrderBy(x => x.Name))
                    {
                        var originalName = so.Name;
                        isConfigReconfigured = false;
                        using (var changeset = session.Model.CreateChangeset("RefactorPackageForNewSoName: " + so.Id))
                        {
                            if (so.References.OfType<TypeRef>().Where(x => x.Name.Equals(listToRefactor.Name, StringComparison.OrdinalIgnoreCase) && x.Namespace.Equals(listToRefactor.Namespace, StringComparison.OrdinalIgnoreCase)).Any())
                            {
                                // A service object that already carries the target name is marked
                                // as reconfigured, so its SmartObject names are still recomputed
                                // below even when no Name change is recorded for it.
                                if (so.Name.Equals(newSoName, StringComparison.OrdinalIgnoreCase))
                                    isConfigReconfigured = true;

                                if (firstListInPackage == false || so.Name.IndexOf(newSoName, StringComparison.OrdinalIgnoreCase) == -1)
                                {
                                    allChangedServiceObjectNames = RefactorSoSystemNames(session, so.Name, newSoName);
                                }

                                firstListInPackage = true;
                                // originalName was captured before RefactorSoSystemNames, so the
                                // direct rename applies only if the name is still unchanged and is
                                // not already a prefixed form. For example, with newSoName
                                // "Site_Tasks", a service object named "Tasks" becomes
                                // "Site_Tasks", while one named "Site_Tasks_Archive" keeps its
                                // name.
                                if (originalName.Equals(so.Name, StringComparison.OrdinalIgnoreCase) && !originalName.StartsWith(newSoName + "_"))
                                {
                                    so.Name = newSoName;
                                }
                            }
                            // The changeset is committed whether or not anything was renamed in
                            // it.
                            changeset.Commit();
                        }

                        // We already changed the SO.Name then we also need to check the CreationItem.ConnectionName
                        if (so.References.OfType<TypeRef>().Where(x => x.Name.Equals(listToRefactor.Name, StringComparison.OrdinalIgnoreCase) && x.Namespace.Equals(listToRefactor.Namespace, StringComparison.OrdinalIgnoreCase)).Any())
                        {
                            string deployedSmoName = string.Empty;
                            string newSmoName = string.Empty;

                            using (var changeset = session.Model.CreateChangeset("RefactorPackageForNewSmoName: " + so.Id))
                            {
                                // A recorded Name change targeting the service object itself means
                                // it was renamed. Together with isConfigReconfigured, this decides
                                // whether the SmartObjects must follow.
                                var changedCreationItem = so.GetChanges().OfType<PropertyChangeInstruction>()
                                    .FirstOrDefault(x => x.TargetItemId == so.Id && x.Property.Name.Equals("Name", StringComparison.OrdinalIgnoreCase));

                                if (changedCreationItem != null || isConfigReconfigured)
                                {

                                    // Without an old root web URL, the deployed SmartObject name
                                    // is taken from the model. The first typed SmartObject whose
                                    // references include this service object supplies it,
                                    // preferring the old value of a recorded Name change for that
                                    // SmartObject over its current name.
                                    if (string.IsNullOrEmpty(loadStateData.OldRootWebUrl))
                                    {
                                        var executionList = session.Model.GetModelItemsByName<TypeRef>(so.Name, so.Namespace).Select(x => x.GetRootParentOfType<ComplexType>())
                                                                .Where(x => x.IsInheritedFrom("SmartObject", "urn:SourceCode/SmartObjects")).ToList();

                                        var allExecutionList = session.Model.Members.OfType<ComplexType>()
                                                                .Where(x => x.Flags.Contains(ComplexTypeFlags.TypedInstance)
                                                                        && x.IsInheritedFrom("SmartObject", "urn:SourceCode/SmartObjects")
                                                                        && x.References.Contains(so.GetReference())).ToList();

                                        var refactorSmo = allExecutionList.FirstOrDefault();
                                        if (refactorSmo != null)
                                        {
                                            var smoChange = so.GetChanges().OfType<PropertyChangeInstruction>()
                                                .FirstOrDefault(x => x.TargetItemId == refactorSmo.Id && x.Property.Name.Equals("Name", StringComparison.OrdinalIgnoreCase));

                                            if (smoChange != null)
                                            {
                                                deployedSmoName = smoChange.OldValue.ToString();
                                            }
                                            else
                                            {
                                                deployedSmoName = refactorSmo.Name;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // The old name is rebuilt from OldRootWebUrl plus the part
                                        // of RootWebUrl beyond SiteUrl's length. For example, a
                                        // SiteUrl of 20 characters and a RootWebUrl of 25 leave
                                        // the last 5 characters, such as "/team". When not
                                        // reconfigured, changedCreationItem is non-null because of
                                        // the condition above, so its old value is the former
                                        // service object name.
                                        var relativeUrl = RootWebUrl.Length > loadStateData.SiteUrl.Length ? RootWebUrl.Substring(loadStateData.SiteUrl.Length) : "";
                                        deployedSmoName = ServiceInstanceArtifactNaming.GenerateSmartObjectSystemName(
                                                            loadStateData.OldRootWebUrl + relativeUrl,
                                                            isConfigReconfigured ? newSoName : changedCreationItem.OldValue.ToString());
                                    }

                                    // The new SmartObject name comes from the current root web URL
                                    // and the service object's name as it stands after the rename
                                    // above.
                                    newSmoName = ServiceInstanceArtifactNaming.GenerateSmartObjectSystemName(RootWebUrl, so.Name);

                                    // Only the first list that produces a given (old, new) pair is
                                    // stored against it. The pairs are later used for association
                                    // names in step 4 and for the remaining items in step 5.
                                    Tuple<string, string> key = Tuple.Create(deployedSmoName, newSmoName);
                                    if (!allChangedSmartObjectNames.ContainsKey(key))
                                    {
                                        allChangedSmartObjectNames.Add(key, listToRefactor);
                                    }

                                    // When no deployed name was found, the pair is still recorded,
                                    // but no model objects are renamed to the new SmartObject
                                    // name.
                                    if (!string.IsNullOrEmpty(deployedSmoName))
                                    {
                                        RefactorAllObjectsToSmoName(session.Model, deployedSmoName, newSmoName, ref refactoredIds, ref allIds);
                                    }
                                }

                                changeset.Commit();
                            }
                        }

                    }

                    string typeRefNewName = listToRefactor.Name;

                    // Only the list named in loadStateData.ListName is treated as renamed from
                    // OldListName; every other list uses its own name as both old and new. An
                    // empty old name for that list throws.
                    string typeRefOldName = listToRefactor.Name.Equals(loadStateData.ListName, StringComparison.OrdinalIgnoreCase) ? loadStateData.OldListName : listToRefactor.Name;

                    if (!string.IsNullOrEmpty(typeRefOldName))
                    {
                        RefactorWorkflowNameToPrefixListName(session.Model, typeRefOldName, typeRefNewName, loadStateData.OldSiteName);
                    }
                    else
                    {
                        throw new ArgumentNullException("SiteName");
                    }

                    //Step 4: Association Name need to be prefixed with List Name
                    if (allChangedServiceObjectNames.Count > 0
                            || allChangedSmartObjectNames.Count > 0)
                    {
                        RefactorAssociationSystemNames(session, allChangedServiceObjectNames, allChangedSmartObjectNames);
                    }
                }

                //Step 5: Refactor remaining objects
                var allIdsNotRefactored = allIds.Where(x => !refactoredIds.Contains(x.Key));
                using (var changeset = session.Model.CreateChangeset("RefactorRemainingItemsForNewSmoName"))
                {
                    foreach (var unRefactoredId in allIdsNotRefactored)
                    {
                        // Every value in allIds is cast to ComplexType, so a collected item of any
                        // other type makes the cast throw.
                        RefactorRemainingObjectsToAppendSmoName(session, (ComplexType)unRefactoredId.Value, allChangedSmartObjectNames);
                    }

                    changeset.Commit();
                }
            }
        }

        /// <summary>
        /// Association Name should be prefixed with List name
        /// </summary>
        private static void RefactorAssociationSystemNames(Session session, Dictionary<string, string> allChangedServiceObjectNames, Dictionary<Tuple<string, string>, TypeRef> allChangedSmartObjectNames)
        {
            // Only typed instances inheriting from SmartObject Association are considered. Each
            // name passes through three rewrites in order and is saved only if the result differs.
            var allAssoc = session.Model.Members.OfType<ComplexType>()
                           .Where(x => x.Flags.Contains(ComplexTypeFlags.TypedInstance)
                                    && x.IsInheritedFrom("SmartObject Association", "urn:SourceCode/SmartObjects"));

            foreach (var assoc in allAssoc)
            {
                // Replace SO Name
                string renamedItem = assoc.Name;
                // The Where predicate is evaluated lazily against renamedItem as it changes, so a
                // later key is tested against the name produced by an earlier replacement. The key
                // plus one separator character is replaced: with key "Tasks" and value
                // "Site_Tasks", "Tasks_Orders" becomes "Site_Tasks_Orders". A name exactly equal
                // to a key makes Substring throw, because length + 1 exceeds the name's length.
                foreach (var allChangedSoNames in allChangedServiceObjectNames.Where(x => renamedItem.StartsWith(x.Key)))
                {
                    int length = allChangedSoNames.Key.Length;
                    renamedItem = allChangedSoNames.Value + "_" + renamedItem.Substring(length + 1);
                }

                // Replace SMO Name
                foreach (var allChangedSmartObjectName in allChangedSmartObjectNames.Where(x => renamedItem.EndsWith(x.Key.Item1)))
                {
                    // The suffix matching the old SmartObject name is swapped for the new one.
                    // With the pair ("OrderSmo", "Site_OrderSmo"), "Tasks_OrderSmo" becomes
                    // "Tasks_Site_OrderSmo". As above, each later pair is tested against the
                    // already updated name.
                    int length = allChangedSmartObjectName.Key.Item1.Length;
                    renamedItem = renamedItem.Substring(0, renamedItem.Length - length) + allChangedSmartObjectName.Key.Item2;
                }

                // Replace Project Name   
                PropertyRef refProject = null;
                // The project reference is read from index 2 when more than two references exist
                // and from index 1 otherwise, so an association is expected to carry at least two
                // references.
                if (assoc.References.Count > 2)
                {
                    refProject = assoc.References[2] as PropertyRef;
                }
                else
                {
                    refProject = assoc.References[1] as PropertyRef;
                }

                if (refProject != null)
                {
                    var projectNameChange = refProject.GetChanges().OfType<PropertyChangeInstruction>()
                        .FirstOrDefault(x => x.Property.Name.Equals("Name"));

                    if (projectNameChange != null)
                    {
                        // The project rename applies only where the old project name occurs inside
                        // the name but not at its end, which leaves the SmartObject suffix handled
                        // above untouched. Replace changes every occurrence and matches case
                        // exactly.
                        if (renamedItem.Contains(projectNameChange.OldValue.ToString())
                         && !renamedItem.EndsWith(projectNameChange.OldValue.ToString()))
                        {
                            renamedItem = renamedItem.Replace(projectNameChange.OldValue.ToString(), projectNameChange.NewValue.ToString());
                        }
                    }
                }

                // If not match to any above rules, not try to change
                if (!assoc.Name.Equals(renamedItem, StringComparison.OrdinalIgnoreCase))
                {
                    // The comparison above ignores case, so a rewrite that only changes letter
                    // case is not saved. Each renamed association gets its own changeset.
                    using (var changeset = session.Model.CreateChangeset("RefactorAssociationSystemNames: " + assoc.Id))
                    {
                        assoc.Name = renamedItem;
                        changeset.Commit();
                    }
                }
            }

        }

        /// <summary>
        /// Classifies the list types referenced by typed service objects in the model. Primary
        /// lists match the model's IsPrimaryList value by name and namespace, or were renamed away
        /// from that name. Lookup lists are non-primary lists that a primary-related service object
        /// reaches through a PropertyRef, and oocLists ends up holding the remaining non-primary
        /// lists.
        /// </summary>
        private static HashSet<TypeRef> GetPrimaryList(IModel model, out HashSet<TypeRef> oocLists, out HashSet<TypeRef> lookupLists)
        {
            HashSet<ComplexType> listRelatedSOs = new HashSet<ComplexType>();

            // The IsPrimaryList model property is parsed as a formal namespace. Its object name is
            // compared case-insensitively with list names, and its root namespace with list
            // namespaces.
            FormalNamespace primaryListFormalName = FormalNamespace.Parse(model.ModelProperties["IsPrimaryList"]);
            string primListName = primaryListFormalName.ObjectName;
            HashSet<TypeRef> primaryLists = new HashSet<TypeRef>();

            oocLists = new HashSet<TypeRef>();
            lookupLists = new HashSet<TypeRef>();

            foreach (var so in model.Members.OfType<ComplexType>().Where(x => x.IsInheritedFrom("ServiceObject", "urn:SourceCode/SmartObjects")
                                                                                && x.Flags.Contains(ComplexTypeFlags.TypedInstance)))
            {
                foreach (var tref in so.References.OfType<TypeRef>().Where(x => x.IsInheritedFrom("List", "urn:SourceCode/SharePoint")))
                {
                    // A list renamed away from the primary name still counts as primary when a
                    // recorded Name change has that name as its old string value; in this branch
                    // the namespace is not compared.
                    if (tref.GetChanges().OfType<PropertyChangeInstruction>().Where(x => x.Property.Name.Equals("Name", StringComparison.OrdinalIgnoreCase)
                                            && x.OldValue is string
                                            && x.OldValue.ToString().Equals(primListName, StringComparison.OrdinalIgnoreCase)).Any())
                    {
                        primaryLists.Add(tref);
                        listRelatedSOs.Add(so);
                    }
                    else if (primListName.Equals(tref.Name, StringComparison.OrdinalIgnoreCase)
                                && primaryListFormalName.RootNamespace.Equals(tref.Namespace, StringComparison.OrdinalIgnoreCase))
                    {
                        primaryLists.Add(tref);
                        listRelatedSOs.Add(so);
                    }
                    else
                    {
                        if (!primaryLists.Contains(tref) && !oocLists.Contains(tref))
                            oocLists.Add(tref);
                    }
                }

                // This check runs after every service object, against all related service objects
                // and all non-primary lists collected so far. The pass after the last service
                // object therefore covers every pair.
                if (primaryLists.FirstOrDefault() != null && listRelatedSOs.Any())
                {
                    // The out parameter is copied to a local because C# does not allow a lambda to
                    // capture an out parameter.
                    HashSet<TypeRef> oocListTemp = oocLists;
                    foreach (var allRelatedSo in listRelatedSOs)
                    {
                        foreach (var propRef in allRelatedSo.References.OfType<PropertyRef>().Where(x => oocListTemp.Contains(x.Target)))
                        {
                            if (!(lookupLists.Contains(propRef.Target as TypeRef)))
                                lookupLists.Add(propRef.Target as TypeRef);
                        }
                    }
                }
            }

            // Lookup lists are removed from oocLists at the end, so the two output sets share no
            // list.
            oocLists = new HashSet<TypeRef>(oocLists.Except(lookupLists));

            return primaryLists;
        }

        /// <summary>
        /// Builds the field and list mapping table for an import session whose code is stored in
        /// the k2_Int_Result property of the service instance's first service object. A missing
        /// property throws ArgumentNullException.
        /// </summary>
        public DataTable GetListFields(SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceInstance service)
        {
            if (service == null)
                throw new ArgumentNullException(nameof(service));

            if (service.ServiceObjects[0].Properties["k2_Int_Result"] == null)
                throw new ArgumentNullException("SessionName");

            var sessionCode = service.ServiceObjects[0].Properties["k2_Int_Result"].Value.ToString();

            DataTable results = null;
            try
            {
                using (var dplMgr = new PackageDeploymentManager())
                {
                    using (var conn = dplMgr.CreateConnection())
                    {
                        dplMgr.Connection.Open(ConnectionString);

                        // The session is opened read-only by its code. A null result means no
                        // session with that code exists and raises InvalidOperationException.
                        using (ClientSession session = dplMgr.OpenSession(sessionCode, OpenSessionOptions.ReadOnly))
                        {
                            if (session == null)
                            {
                                throw new InvalidOperationException(Resources.SessionDoesNotExistError);
                            }
                            else
                            {
                                session.DisconnectOnClose = true;

                                using (var resultTable = new DataTable("Results") { Locale = CultureInfo.InvariantCulture })
                                {

                                    // List Attributes that we need:
                                    var fieldColumns = resultTable.Columns;
                                    // Columns added by name alone are string columns, so every
                                    // value in the result table is text. The table has twenty
                                    // columns, with the last six describing conflicts and
                                    // remapping targets.
                                    fieldColumns.Add("TypeRefId");
                                    fieldColumns.Add("k2_Int_Result");
                                    fieldColumns.Add("FieldName");
                                    fieldColumns.Add("FieldType");
                                    fieldColumns.Add("FieldStatus");
                                    fieldColumns.Add("FieldNamespace");
                                    fieldColumns.Add("SourceType");
                                    fieldColumns.Add("Hidden");
                                    fieldColumns.Add("ComplexTypeId");
                                    fieldColumns.Add("ComplexTypeDisplayName");
                                    fieldColumns.Add("ComplexTypeName");
                                    fieldColumns.Add("ComplexTypeNamespace");
                                    fieldColumns.Add("BasetypeName");
                                    fieldColumns.Add("BasetypeNamespace");
                                    //Attribute for check, the above are original ones.
                                    fieldColumns.Add("ConflictHasTarget");
                                    fieldColumns.Add("ConflictIsResolved");

                                    fieldColumns.Add("ListId");
                                    fieldColumns.Add("TargetItemDisplayName");
                                    fieldColumns.Add("TargetItemName");
                                    fieldColumns.Add("TargetItemNamespace");
                                    // The model is classified once. The same primary set drives
                                    // source fields, target fields and target lists, while the
                                    // lookup set drives the source lists offered for remapping.
                                    HashSet<TypeRef> sourcePrimaryList = GetPrimaryList(session.Model, out HashSet<TypeRef> sourceOOCList, out HashSet<TypeRef> sourceLookupList);
                                    results = GetSourceListFields(session, resultTable, sourcePrimaryList);

                                    // The table has no primary key, so each Merge appends the
                                    // incoming rows to results instead of matching them with
                                    // existing ones.
                                    results.Merge(GetTargetListFields(session, results, sourcePrimaryList));

                                    results.Merge(GetSourceListsForRemapping(session, results, sourceLookupList));

                                    results.Merge(GetTargetListsForRemapping(session, results, sourcePrimaryList));

                                    session.Synchronize();

                                    return results;
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                if (results != null)
                {
                    results.Dispose();
                }
            }
        }
    }
}
