/*
 * Rebinds items of a loaded deployment package to existing SharePoint lists, service objects and
 * SmartObject names, and also renames service objects when their service instance changes. The
 * service-object entry point reads its inputs from the service object's properties and opens a
 * client session that disconnects on close. It then hands off to a session-level overload together
 * with a case-insensitive set of string pairs. The list refactor follows a SmartObject's
 * references through its list service object and SharePoint service to a ListSetting item, and
 * passes the web and document library items it finds to AddToList. It then calls UseExistingList
 * once per target list and finishes with AutoResolve. Name and namespace changes are each made
 * inside a changeset that is committed at the end, and the session is synchronized after the
 * SmartObject rename.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;
using SourceCode.ComponentModel.Services;
using SourceCode.Deployment.Management;
using SourceCode.SharePoint15.Utilities;
using SourceCode.SmartObjects.Services.Deployment.Common.SM;
using SourceCode.SmartObjects.Services.Deployment.Common.Modeler;
using SourceCode.SmartObjects.Services.Deployment.Data;
using ModelComplexType = SourceCode.ComponentModel.ComplexType;
using ModelProperty = SourceCode.ComponentModel.Property;

namespace SourceCode.SmartObjects.Services.Deployment
{
    internal partial class Checklist
    {
        #region Private Methods

        /// <summary>
        /// Refactors a List name to a new name throughout a package, preserving the 
        /// attached SharePoint service's Website url property.
        /// </summary>
        /// <param name="clientSession"><see cref="ClientSession"/> instance for the loaded package.</param>
        /// <param name="item">The List object that we are attempting to rename.</param>
        /// <param name="target">The new name of the List.</param>
        /// <param name="changeService">The changeset manager service.</param>
        /// <param name="oldRootWebUrl">The old root web url.</param>
        private static void RefactorSmartObjectListDependencies(ClientSession clientSession, ITypedItem item, ModelComplexType target, IChangesetManagerService changeService, string oldRootWebUrl, ref HashSet<Tuple<string, string>> listsRefactored)
        {
            // The SmartObject is looked up again by name and namespace in the session model; when
            // nothing matches, all the SharePoint handling is skipped and only the generic
            // AddToList/AutoResolve at the end runs.
            var originalSmartObject = clientSession.Model.GetModelItemsByName<ModelComplexType>(item.Name, item.Namespace).FirstOrDefault();
            if (originalSmartObject != null)
            {
                // Only TypeRef references are considered here, and the filter below keeps those
                // whose base type name matches the list service type case-insensitively.
                var allReferences = originalSmartObject.References.OfType<TypeRef>();
                // find all references to Sharepoint List service objects (we expect only one reference normally)
                foreach (var @ref in allReferences.Where(x => x.BaseType.Name.Equals(SharePointUtilities.ListServiceType, StringComparison.OrdinalIgnoreCase)))
                {
                    // The list service object must itself resolve to a ComplexType in the session
                    // model, otherwise this reference is skipped entirely, including the Endpoint
                    // remapping below.
                    var soTRef = clientSession.Model.GetModelItemsByName<ModelComplexType>(@ref.Name, @ref.Namespace).FirstOrDefault();
                    if (soTRef != null)
                    {
                        // find all references to Sharepoint service (we expect only one reference normally)
                        var soTRefTRefsOfSpServiceObject = soTRef.References.OfType<TypeRef>().FirstOrDefault(x => x.BaseType.Name.Equals(SharePointUtilities.SharePointServiceType, StringComparison.OrdinalIgnoreCase));
                        // Holds the resolved SharePoint service item; it is only assigned when the
                        // list service object actually references a SharePoint service.
                        ITypedItem soTRefTRefsRef;
                        if (soTRefTRefsOfSpServiceObject != null)
                        {
                            // Resolving the service reference by name and namespace confirms that
                            // it exists in the loaded model before its ListSetting is searched.
                            soTRefTRefsRef = clientSession.Model.GetModelItemsByName<ITypedItem>(soTRefTRefsOfSpServiceObject.Name, soTRefTRefsOfSpServiceObject.Namespace).FirstOrDefault();
                            if (soTRefTRefsOfSpServiceObject != null && soTRefTRefsRef != null)
                            {
                                // The ListSetting item of the old service lives in a namespace
                                // formed from the service reference's namespace and name, so that
                                // pair is turned into a FormalNamespace string for the lookup.
                                var oldRootNamespace = new FormalNamespace(soTRefTRefsOfSpServiceObject.Namespace, soTRefTRefsOfSpServiceObject.Name);
                                var listToRefactor = clientSession.Model.GetModelItemsByName<ModelComplexType>("ListSetting", oldRootNamespace.ToString()).FirstOrDefault();

                                // On the target side, the first reference inheriting from the
                                // SharePoint service type identifies the service whose list the
                                // SmartObject should bind to.
                                var targetTRef = target.References.OfType<TypeRef>().FirstOrDefault(x => x.IsInheritedFrom(SharePointUtilities.SharePointServiceType));
                                if (targetTRef != null)
                                {
                                    // The target service is fetched through the client session
                                    // from its TypeRef, not by a name search in the model as on
                                    // the old side.
                                    var targetItem = (ModelComplexType)clientSession.GetItem(GetItemOptions.Create(targetTRef)).Result;
                                    if (targetItem != null)
                                    {
                                        // Within the target service, the reference inheriting from
                                        // List in urn:SourceCode/SharePoint names the list that
                                        // becomes the new binding.
                                        var targetListTRef = targetItem.References.OfType<TypeRef>().FirstOrDefault(x => x.IsInheritedFrom("List", "urn:SourceCode/SharePoint"));
                                        var targetList = (ModelComplexType)((IQueryContext)clientSession).GetItem(GetItemOptions.Create(targetListTRef)).Result;

                                        // Nothing is rebound unless both the old ListSetting and
                                        // the target list were found.
                                        if (listToRefactor != null && targetList != null)
                                        {
                                            // The first ListSetting reference inheriting from the
                                            // web service or operation service type leads to the
                                            // old web, whose related items are collected below.
                                            var oldWebTypeRef = listToRefactor.References.OfType<TypeRef>().Where(x => x.IsInheritedFrom(SharePointUtilities.WebServiceType, SharePointUtilities.SharePointOperationServiceType)).FirstOrDefault();

                                            if (oldWebTypeRef != null)
                                            {
                                                // The web reference, the web item and its related
                                                // SharePoint items are all passed to AddToList, the
                                                // same call used for the SmartObject itself at the
                                                // end.
                                                AddToList(oldWebTypeRef);
                                                var oldWeb = clientSession.Model.GetItem(GetItemOptions.Create(oldWebTypeRef)).Result as ModelComplexType;
                                                if (oldWeb != null)
                                                {
                                                    AddToList(oldWeb);
                                                }
                                                // Only references of the web that inherit from the
                                                // operation service, SharePoint service or document
                                                // library types are followed one level down.
                                                foreach (var webReferenceTypeRef in oldWeb.References.OfType<TypeRef>().Where(x => x.IsInheritedFrom(SharePointUtilities.SharePointOperationServiceType) || x.IsInheritedFrom(SharePointUtilities.SharePointServiceType) || x.IsInheritedFrom(SharePointUtilities.DocumentLibraryServiceType)))
                                                {
                                                    var subWebReferenceItem = clientSession.Model.GetItem(GetItemOptions.Create(webReferenceTypeRef)).Result as ModelComplexType;
                                                    if (subWebReferenceItem != null)
                                                    {
                                                        AddToList(subWebReferenceItem);
                                                    }
                                                    // A second level is followed only for document
                                                    // library references, so nested document libraries
                                                    // are collected too.
                                                    foreach (var insideSubWebReferenceTypeRef in subWebReferenceItem.References.OfType<TypeRef>().Where(x => x.IsInheritedFrom(SharePointUtilities.DocumentLibraryServiceType)))
                                                    {
                                                        var insideSubWebReferenceItem = clientSession.Model.GetItem(GetItemOptions.Create(insideSubWebReferenceTypeRef)).Result as ModelComplexType;
                                                        if (insideSubWebReferenceItem != null)
                                                        {
                                                            AddToList(insideSubWebReferenceItem);
                                                        }
                                                    }
                                                }
                                            }

                                            // Only change a List's reference to the package being refactored.
                                            // If the List already exists in the system and has no references to
                                            // other packages being refactored, we shouldn't change anything.
                                            if (listsRefactored.Add(Tuple.Create(targetListTRef.Name, targetListTRef.Namespace)))
                                            {
                                                // The set is shared by reference across calls, so
                                                // Add returns false for a list already handled and
                                                // UseExistingList runs once per list: with two
                                                // SmartObjects bound to the same target list name
                                                // and namespace, the first call rebinds it and the
                                                // second skips it.
                                                UseExistingList(clientSession, soTRefTRefsRef, targetList, changeService, oldRootWebUrl, targetListTRef.Name, targetListTRef.Namespace, listToRefactor);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        //Need to handle case where we refactor List name and the SO has an Endpoint property
                        var spServiceRefWhichIsObject = soTRef.References.OfType<TypeRef>().Where(x => x.BaseType != null).FirstOrDefault();
                        // The first reference that has a base type decides this branch; it must be
                        // the SharePoint service type, compared case-insensitively.
                        if (spServiceRefWhichIsObject != null && spServiceRefWhichIsObject.BaseType.Name.Equals(SharePointServiceType, StringComparison.OrdinalIgnoreCase))
                        {
                            //find the smartobject property
                            foreach (var spStringProperty in soTRef.References.OfType<PropertyRef>().Where(x => x.Name.Contains(@"Endpoint")))
                            {
                                // The visitor walks the pending changes starting from the Endpoint
                                // property, and only Name changes are then read from it.
                                using (var renameVisitor = new ChangesVisitor())
                                {
                                    renameVisitor.Begin(spStringProperty);
                                    foreach (var renameChange in renameVisitor.Changes.OfType<PropertyChangeInstruction>().Where(x => x.Property.Name.Equals("Name")))
                                    {
                                        // Both the old and the new value must be ValueRef
                                        // instances so that their wrapped values can be read as
                                        // the old and new internal names.
                                        if (renameChange.NewValue != null && renameChange.NewValue is ValueRef && renameChange.OldValue != null && renameChange.OldValue is ValueRef)
                                        {
                                            string newInternalName = ((ValueRef)renameChange.NewValue).Value.ToString();
                                            string oldInternalName = ((ValueRef)renameChange.OldValue).Value.ToString();
                                            // The rename gets its own changeset on the original
                                            // SmartObject's model. Every property whose name
                                            // equals the old internal name exactly and
                                            // case-sensitively takes the new name, so with old "A"
                                            // and new "B" each property "A" becomes "B" while "a"
                                            // is left alone.
                                            using (var changeSet = originalSmartObject.Model.CreateChangeset("SP Property Remapping"))
                                            {
                                                foreach (var item2 in originalSmartObject.FindItems<ModelProperty>(x => x.Name.Equals(oldInternalName)))
                                                {
                                                    item2.Name = newInternalName;
                                                }
                                                changeSet.Commit();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // do a normal refactor for all other items
            AddToList(item);
            // AutoResolve runs on the session's model after the item has been queued, whether or
            // not any SharePoint list was rebound above.
            AutoResolve(clientSession, (Model)clientSession.Model);
        }

        /// <summary>
        /// Derives the old and new system names of a SmartObject, records the pair with the list it
        /// came from and rewrites objects to the new name; the ref collections carry results across
        /// calls for several SmartObjects.
        /// </summary>
        private static void RefactorSmartObjecNames(ClientSession session, IChangesetManagerService changeService, ModelComplexType so, string newSoSystemName,
                                                     bool hasSameSystemName, string rootWebUrl, string oldRootWebUrl, string oldListName, TypeRef listToRefactor,
            ref Dictionary<Tuple<string, string>, TypeRef> allChangedSmartObjectNames, ref HashSet<uint> refactoredIds, ref Dictionary<uint, ITypedItem> refactoredItems)
        {
            // The changeset is named after the SmartObject id and is committed even when no name
            // change was found, so the change history stays consistent for every call.
            using (var changeSet = changeService.Create("RefactorPackageForNewSmoName: " + so.Id))
            {
                // if the name doesn't have an actual change, don't refactor names
                var change = so.GetChanges().OfType<PropertyChangeInstruction>().Where(x => x.TargetItemId == so.Id && x.Property.Name.Equals("Name", StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                // Work proceeds only for a pending Name change on the SmartObject itself or when
                // the caller reports the system name is kept. When hasSameSystemName is false,
                // change is therefore non-null, which the cross-package branch below relies on.
                if (change != null || hasSameSystemName)
                {
                    //Refactor Smo lists
                    var oldSmoSystemName = string.Empty;
                    if (string.IsNullOrEmpty(oldRootWebUrl)) //The user is refactoring a list name WITHIN a project, and not across packages
                    {
                        // Finds the first deployable SmartObject (inheriting SmartObject in
                        // urn:SourceCode/SmartObjects) that references this item. Its old name
                        // comes from its own pending Name change, else from its current name; when
                        // no such SmartObject exists, the old name stays empty and no renaming
                        // happens.
                        var deployableSmo = session.Model.Members.OfType<ModelComplexType>().Where(x =>
                            x.Flags.Contains(ComplexTypeFlags.Deployable) && x.IsInheritedFrom("SmartObject", "urn:SourceCode/SmartObjects") &&
                            x.References.Contains(so.GetReference())).FirstOrDefault();

                        //change existing smartobjects that are deployable AND reference this package
                        if (deployableSmo != null)
                        {
                            var change2 = so.GetChanges().OfType<PropertyChangeInstruction>().Where(x => x.TargetItemId == deployableSmo.Id && x.Property.Name.Equals("Name", StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                            if (change2 != null)
                            {
                                // The Name change's old value holds the system name before the
                                // rename.
                                oldSmoSystemName = change2.OldValue.ToString();
                            }
                            else
                            {
                                oldSmoSystemName = deployableSmo.Name;
                            }
                        }
                    }
                    else //The user is renaming SharePoint Provider Settings (Root web url) between different packages.
                    {
                        // Across packages, the old system name is rebuilt from the old root web
                        // url and either the new name (when the system name is kept) or the name
                        // before the rename.
                        oldSmoSystemName = ServiceInstanceArtifactNaming.GenerateSmartObjectSystemName(oldRootWebUrl,
                            hasSameSystemName
                                ? newSoSystemName
                                : change.OldValue.ToString());
                    }
                    // The new system name always combines the current root web url with the
                    // SmartObject's current name.
                    var newSmoSystemName = ServiceInstanceArtifactNaming.GenerateSmartObjectSystemName(rootWebUrl, so.Name);
                    var nameTuple = Tuple.Create(oldSmoSystemName, newSmoSystemName);

                    // The smo naming convention has been broken. Ignore any work done for the smo!
                    if (!string.IsNullOrEmpty(oldSmoSystemName))
                    {
                        // The pair of old and new names is the key, so for a repeated pair the
                        // list recorded first is kept.
                        if (!allChangedSmartObjectNames.ContainsKey(nameTuple))
                        {
                            allChangedSmartObjectNames.Add(nameTuple, listToRefactor);
                        }

                        // Objects are renamed even when the pair was already recorded, so each
                        // SmartObject passed in gets its own rewrite.
                        RefactorAllObjectsToSmoName(session, oldSmoSystemName, newSmoSystemName, so, oldListName, ref refactoredIds, ref refactoredItems);
                    }
                }
                changeSet.Commit();
            }

            // Synchronizing runs after the changeset is committed and disposed, so the session
            // reflects the renamed objects.
            session.Synchronize();


        }

        #endregion

        #region Service Methods
        #region List Methods
        /// <summary>
        /// Opens the named session with all options and fails with the session-missing error when
        /// none is returned, before any model work is done.
        /// </summary>
        private static void UseExisting(DeploymentService broker, string sessionNameStr, uint complexTypeId, string sourceItemNameStr, string sourceItemNamespaceStr, string existingItemNameStr, string existingItemNamespaceStr)
        {
            using (var manager = broker.GetManagerInstance())
            {
                //Open session
                var clientSession = manager.OpenSession(sessionNameStr, OpenSessionOptions.All);

                if (clientSession == null)
                {
                    throw new InvalidOperationException(Resources.SessionDoesNotExistError);
                }

                // Pairs are compared case-insensitively and the set is passed by reference, so it
                // collects pairs across everything done in this one session.
                var allRefactoredSmoIds = new HashSet<Tuple<string, string>>(StringTupleComparer.OrdinalIgnoreCase);

                using (clientSession)
                {
                    // DisconnectOnClose is set before the work runs, so disposing the session at
                    // the end of the using block also disconnects it.
                    clientSession.DisconnectOnClose = true;
                    UseExisting(sessionNameStr, complexTypeId, sourceItemNameStr, sourceItemNamespaceStr, existingItemNameStr, existingItemNamespaceStr, clientSession, true, ref allRefactoredSmoIds);
                }
            }
        }
        #endregion List Methods
        #region Service Object Methods

        private static void UseExisting(DeploymentService broker)
        {
            // Input values come from the properties of the service object registered under this
            // class's Name.
            var obj = broker.Service.ServiceObjects[Name];

            string sessionNameStr = obj.Properties["SessionName"].Value.ToString();
            // The id starts at 0 and TryParse also yields 0 when the text is not a valid unsigned
            // integer.
            uint complexTypeId = 0;
            uint.TryParse((string)obj.Properties["ComplexTypeId"].Value, out complexTypeId);
            string sourceItemNameStr = (string)obj.Properties["SourceItemName"].Value;
            string sourceItemNamespaceStr = (string)obj.Properties["SourceItemNamespace"].Value;
            string existingItemNameStr = (string)obj.Properties["ExistingItemName"].Value;
            string existingItemNamespaceStr = (string)obj.Properties["ExistingItemNamespace"].Value;
            
            var dt = new DataTable();
            CreateDataTableColumns(dt);

            // All parsed values are passed on unchanged to the overload that opens the session.
            UseExisting(broker, sessionNameStr, complexTypeId, sourceItemNameStr, sourceItemNamespaceStr, existingItemNameStr, existingItemNamespaceStr);
        }
        #endregion Service Object Methods

        /// <summary>
        /// Changes a SmartObject to bind to an existing target ComplexType instance.
        /// </summary>
        /// <param name="session">The ClientSession.</param>
        /// <param name="item">The SmartObject to modify.</param>
        /// <param name="target">The new target for the SmartObject.</param>
        /// <param name="changeService">The changeset manager service.</param>
        /// <param name="oldRootWebUrl">The old root web url.</param>
        /// <param name="inputExistingItemName">The SSO name of the target to bind to.</param>
        /// <param name="inputExistingItemNamespace">The namespace of the target to bind to.</param>
        private static void UseExistingServiceObject(ClientSession session, ITypedItem item, ModelComplexType target, IChangesetManagerService changeService, string oldRootWebUrl, string inputExistingItemName, string inputExistingItemNamespace)
        {
            // A null target is rejected before any model lookup.
            if (target == null) throw new ArgumentNullException("target");
            var originalSmartObject = session.Model.GetModelItemsByName<ModelComplexType>(item.Name, item.Namespace).FirstOrDefault();

            #region Refactor Sharepoint List SmartObject
            // SmartObjects referencing a List in urn:SourceCode/SharePoint are redirected through
            // their ListSetting; all other items are rebound through their comparison result.
            if (originalSmartObject.References.OfType<TypeRef>().Any(x => x.IsInheritedFrom("List", "urn:SourceCode/SharePoint")))
            {
                var oldListRef = originalSmartObject.References.OfType<TypeRef>().FirstOrDefault(x => x.IsInheritedFrom("List", "urn:SourceCode/SharePoint"));

                var oldRef = session.Model.GetModelItemsByName<ITypedItem>(oldListRef.Name, oldListRef.Namespace).FirstOrDefault();

                if (oldListRef != null && oldRef != null)
                {
                    // As in the list refactor, the ListSetting item is found in the namespace
                    // formed from the old list reference's namespace and name.
                    var oldRootNamespace = new FormalNamespace(oldListRef.Namespace, oldListRef.Name);
                    var listToRefactor = session.Model.GetModelItemsByName<ModelComplexType>("ListSetting", oldRootNamespace.ToString()).FirstOrDefault();
                    // Here the target itself carries the List reference, not a SharePoint service
                    // that holds it.
                    var targetTRef = target.References.OfType<TypeRef>().FirstOrDefault(x => x.IsInheritedFrom("List", "urn:SourceCode/SharePoint"));

                    if (targetTRef != null)
                    {
                        var targetItem = (ModelComplexType)session.GetItem(GetItemOptions.Create(targetTRef)).Result;

                        if (listToRefactor != null && targetItem != null)
                        {
                            // The old reference, the target list and the old ListSetting are
                            // handed to UseExistingList together with the target list's name and
                            // namespace.
                            UseExistingList(session, oldRef, targetItem, changeService, oldRootWebUrl, targetTRef.Name, targetTRef.Namespace, listToRefactor);

                        }
                    }
                }
            }
            #endregion
            else
            {
                if (target == null)
                {
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Resources.UnableToResolveTarget, inputExistingItemName, inputExistingItemNamespace));
                }

                // Rebinding needs the item's comparison result from a prior analysis, keyed by
                // item id; without it the call stops with an error.
                var cr = session.ComparisonResults[item.Id];
                if (cr == null)
                {
                    throw new InvalidOperationException("item must be analyzed to rebind");
                }

                // The rebind is wrapped in a changeset named after the item and committed right
                // after UseTarget.
                using (var changeSet = changeService.Create(string.Format(CultureInfo.InvariantCulture, "UseExisting for {0}", item.Name)))
                {
                    // Reference items are bound to the target's reference, while other items are
                    // bound to the target object itself.
                    if (item is TypedItemRefBase)
                    {
                        cr.UseTarget(target.GetReference(), true);
                    }
                    else
                    {
                        cr.UseTarget(target, true);
                    }

                    changeSet.Commit();
                }
            }
        }
        #endregion Service Methods

        #region Modeler Service Override Methods -NOT USED-
        // Service Object Methods:
        // METHODS THAT ARE USED ONLY WITHIN A PACKAGE (Loaded SESSION)
        private static void RefactorServiceObjectServiceInstance(string newServiceInstanceName, string oldServiceInstanceName, IChangesetManagerService changeService, ClientSession session)
        {
            #region SmartObject Naming Conventions
            // With a null or empty new instance name the method changes nothing.
            if (!string.IsNullOrEmpty(newServiceInstanceName))
            {
                using (var changeSet = changeService.Create(Resources.RefactorSOObjectNames))
                {
                    // Selects service objects (inheriting ServiceObject in
                    // urn:SourceCode/SmartObjects) whose parsed namespace has an object name equal
                    // to the old instance name, ignoring case; objects without an object name are
                    // skipped.
                    foreach (var so in session.Model.OfType<ModelComplexType>().Where(x => x.IsInheritedFrom("ServiceObject", "urn:SourceCode/SmartObjects")).Select(so => new { so = so, fns = FormalNamespace.Parse(so.Namespace) }).
                        Where(so => so.fns.ObjectName != null && so.fns.ObjectName.Equals(oldServiceInstanceName, StringComparison.OrdinalIgnoreCase)))
                    {

                        // The root namespace is kept and only the object name is replaced, so a
                        // namespace with root R and object name "Old" becomes R with "New".
                        var newNS = new FormalNamespace(so.fns.RootNamespace, newServiceInstanceName);

                        so.so.Namespace = newNS.ToString();
                    }
                    // All namespace changes of the loop are committed together as one changeset.
                    changeSet.Commit();
                }
            }
            #endregion SmartObject Naming Conventions
        }
        #endregion Modeler Service Override Methods *NOT USED*
    }
}
