/*
 * Runs after a deployment to move the categories of deployed SharePoint list-setting artifacts and
 * refresh the related list, workflow and form settings. DoPostDeploy handles every ListSetting
 * item in the plan. For each one it opens an impersonated category server connection and builds a
 * site-and-list category path under the SharePoint root category through
 * CreateNewCategoryStructure and CreateCategory. It then moves category data into that path with
 * the MoveCategoryData overloads, while HandleUnassociatedObjects and the associated-SmartObject
 * loop place objects that belong elsewhere. Next it writes the new category id and any renamed
 * list SmartObject name back through SPDataService and updates matching workflow settings and form
 * URLs. After all list settings, DeleteDeployedToCategoryIfEmpty removes emptied source
 * categories, and GetCategoryDataIdentifier supplies the key every lookup uses to find a plan item
 * in a category's data list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Reflection;
using SourceCode.Categories.Client;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;
using SourceCode.ComponentModel.Services;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.Runtime.Services.Extensibility;
using SourceCode.Runtime.Services.SharePoint;
using SourceCode.Runtime.Services.SharePoint.Interfaces;
using SourceCode.Runtime.Services.SharePoint.Objects;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Services.SharePoint15.Common;

namespace SourceCode.Runtime.Services.SharePoint
{
    /// <summary>
    /// Registers this class as a deployment collator for the ListSetting type in the
    /// urn:SourceCode/SharePoint namespace, with collation, collation-dependent and schema-monitor
    /// handling flags.
    /// </summary>
    [DeploymentCollatorExport]
    [HandlesType("ListSetting", "urn:SourceCode/SharePoint", HandlesTypeFlags.Collation | HandlesTypeFlags.CollationDependent | HandlesTypeFlags.SchemaMonitor | HandlesTypeFlags.SchemaMonitorAlways)]
    public class DeploymentCollator : SharePointRuntimeService
    {
        /// <summary>
        /// Injected by MEF composition. DoPostDeploy clears its cache first, and the helpers use it
        /// to supply the host server connection string and to persist list settings, workflow
        /// settings and form URLs.
        /// </summary>
        [Import(typeof(ISPDataService))]
        internal ISPDataService SPDataService;

        /// <summary>
        /// Injected by MEF and only read for the current session owner's FQN used for
        /// impersonation. If it is null, the null-conditional chain passes a null FQN to
        /// ImpersonateUser.
        /// </summary>
        [Import(typeof(IServerMarshaling))]
        internal IServerMarshaling _serverMarshaling;

        /// <summary>
        /// Full type name, used as the class part of the log source string in EnsureListUrls.
        /// </summary>
        private static readonly string ExecutingClass = typeof(DeploymentCollator).FullName;

        /// <summary>
        /// Processes each ListSetting deployment item in turn. A SmartObject failure with a
        /// readable message fails only that item and the loop continues. Any other exception fails
        /// the item and propagates, which skips the later items and the empty-category cleanup.
        /// </summary>
        public override void DoPostDeploy(DeploymentPlan plan)
        {
            //Cache is not needed at post deployment step.
            SPDataService.ClearCache();

            // Declared outside the loop so both catch blocks and the cleanup catch can mark the
            // item that was being processed when the error occurred.
            DeploymentItem currentDeploymentItem = null;
            // Reassigned for each list setting that reaches the connection step. After the loop,
            // the values from the last such list setting are the ones used to delete emptied
            // categories.
            CategoryServer categoryServer = null;
            CategoryManager categoryManager = null;
            // Source categories whose contents were moved. Each is checked after the loop and
            // deleted if nothing remains in it or below it.
            var deployedToCategories = new List<Category>();

            // Find all the deployment items that need moving first.
            foreach (var listSetting in
                from di in plan.SelectMany(o => o)
                where ((ComplexType)di.Item).BaseType.IsInheritedFrom("ListSetting", "urn:SourceCode/SharePoint")
                select di)
            {
                try
                {
                    currentDeploymentItem = listSetting;
                    var item = listSetting.Item as ComplexType;
                    var itemNs = FormalNamespace.Parse(item.Namespace);

                    // Reloads the list setting with forward and reverse references and member
                    // references. This reloaded type, not the plan item, is what ToObject converts
                    // and what EnsureListUrls later reads form properties from.
                    var i1 = GetItemOptions.CreateInclude(item, GetOptionFlags.References | GetOptionFlags.ReferencesReverse | GetOptionFlags.ReferenceMembers | GetOptionFlags.MemberReferences);
                    // The cast assumes the item's service is a ListSettingsRuntimeService. A null
                    // result skips this list setting without any log entry.
                    var updatedListSetting = (listSetting.Service as ListSettingsRuntimeService).GetComplexType(i1).Result as ComplexType;

                    ISPListSetting newListSetting = null;
                    if (updatedListSetting != null)
                    {
                        // Converts the reloaded type into the list-setting object whose
                        // CategoryID, site, list and form URL values drive the rest of this
                        // iteration. A null result also skips the list setting.
                        newListSetting = ListSettingsRuntimeService.ToObject(updatedListSetting, plan.QueryContext);
                        if (newListSetting != null)
                        {
                            categoryServer = new CategoryServer();

                            // The connection is disposed at the end of this block, after every
                            // category move, settings update and form URL check for this list
                            // setting.
                            using (categoryServer.Connection)
                            {
                                bool categoryAlreayExists;
                                // Impersonate user like we would for any other admin operation like deploy, dehydrate, rehydrate.
                                categoryServer.CreateConnection();
                                categoryServer.Connection.Open(SPDataService.HostServerConnectionString);
                                // The FQN comes from the session manager context of the injected
                                // marshaling service.
                                ImpersonateUser(categoryServer.Connection, _serverMarshaling?.GetSessionManagerContext().CurrentSessionOwner.FQN);

                                // Get the root SmartObject category that was deployed.
                                categoryManager = categoryServer.GetCategoryManager(1, true);
                                // CategoryID is converted through its string form. A non-numeric
                                // value throws FormatException, which the general catch records on
                                // the item before rethrowing.
                                var deployedToCategory = categoryManager.Categories.GetCategoryById(int.Parse(newListSetting.CategoryID.ToString()));
                                // Null means the category recorded on the list setting was not
                                // found. The else branch only logs an error, and the list setting
                                // is left unchanged.
                                if (deployedToCategory != null)
                                {
                                    // Builds or reuses the site and list category path for the
                                    // main list. It returns null when neither SharePoint root
                                    // category exists, and the existence flag it reports is not
                                    // read afterwards.
                                    var categoryToMoveTo = CreateNewCategoryStructure(categoryServer, categoryManager, newListSetting.List.Site, newListSetting.SiteURL, newListSetting.List.Site.RootWebURL, newListSetting.ListDisplayName, bool.Parse(newListSetting.IsDocumentLibrary.ToString()), out categoryAlreayExists);
                                    var associatedSmos = new Dictionary<DeploymentItem, int>();
                                    // Returns the list SmartObject's system name after any rename
                                    // in this plan. It also fills associatedSmos with the
                                    // SmartObjects joined to it by association, each mapped to the
                                    // id of the category it was deployed into.
                                    var newListSmartObjectSystemName = GetListSmartObjectSystemName(plan, newListSetting, out associatedSmos);
                                    // isDoclib and isDocumentLibrary are declared outside the
                                    // association loop and reset for each associated
                                    // SmartObject.
                                    bool isDoclib = false;
                                    if (categoryToMoveTo != null)
                                    {
                                        // The query is deferred. It is enumerated by
                                        // MoveCategoryData and again, for each child category
                                        // checked, by ChildCategoryContainsDeploymentItems.
                                        var objectList = from o in plan.SelectMany(o => o)
                                                         where !((ComplexType)o.Item).BaseType.IsInheritedFrom("Category", "urn:SourceCode/Category") ||
                                                               !((ComplexType)o.Item).BaseType.IsInheritedFrom("ServiceObject", "urn:SourceCode/SmartObjects")
                                                         select o;

                                        List<ComplexType> unassociatedObjects = null;
                                        // Moves each object's entry from the deployed category
                                        // into the new list category. Objects not found directly
                                        // in the deployed category come back in
                                        // unassociatedObjects.
                                        MoveCategoryData(categoryServer, categoryManager, deployedToCategory, categoryToMoveTo, objectList, out unassociatedObjects);

                                        // Need to see if the other deployed objects are from another list, and move them too.
                                        HandleUnassociatedObjects(categoryServer, categoryManager, unassociatedObjects, updatedListSetting, plan, categoryToMoveTo);

                                        var isDocumentLibrary = true;

                                        // Each associated SmartObject is placed in the category
                                        // structure of its own list or library. That target is
                                        // worked out from its service object's list setting or,
                                        // failing that, from the content type.
                                        foreach (var item1 in associatedSmos)
                                        {
                                            isDoclib = false;
                                            isDocumentLibrary = true;
                                            // The value is the category id read from the plan's
                                            // Category item in FindAssociatedSmartObjects. A
                                            // category that cannot be found skips this
                                            // SmartObject.
                                            var deployedToCategoryAssoc = categoryManager.Categories.GetCategoryById(item1.Value);
                                            if (deployedToCategoryAssoc != null)
                                            {
                                                var listName = string.Empty;
                                                var smo = item1.Key.Item as ComplexType;
                                                // Only the first ServiceObject reference is used. A
                                                // SmartObject without one stays in its current
                                                // category.
                                                var smoServiceObject = smo.References.OfType<TypeRef>().FirstOrDefault(x => x.IsInheritedFrom("ServiceObject", "urn:SourceCode/SmartObjects"));
                                                ISPListSetting smoListSetting = null;

                                                if (smoServiceObject != null)
                                                {
                                                    // Loads the service object from the plan model with
                                                    // its references, so its List and ListSetting
                                                    // references can be inspected.
                                                    var m = plan.Model.GetItem(GetItemOptions.CreateInclude(smoServiceObject, GetOptionFlags.Item | GetOptionFlags.References)).Result as ComplexType;
                                                    if (m != null)
                                                    {
                                                        // The List reference's name later becomes the
                                                        // display name of the target list category.
                                                        var smoServiceObjectLS = m.References.OfType<TypeRef>().FirstOrDefault(x => x.BaseType.IsInheritedFrom("List", "urn:SourceCode/SharePoint"));
                                                        if (smoServiceObjectLS != null)
                                                        {
                                                            listName = (smoServiceObjectLS as TypeRef).Name;
                                                            var smoServiceObjectLSSearch = (m as ComplexType).References.OfType<TypeRef>().Where(x => x.IsInheritedFrom("ListSetting", "urn:SourceCode/SharePoint")).FirstOrDefault();
                                                            // A service object that references a list but no
                                                            // list setting is treated as an error. The exception
                                                            // reaches the general catch, which fails the current
                                                            // list-setting item and rethrows.
                                                            if (smoServiceObjectLSSearch == null)
                                                            {
                                                                throw new Exception(string.Format(Resources.missing_list_setting, m.Name));
                                                            }

                                                            var listsettingupdate =
                                                                (smoServiceObjectLSSearch != null) ? plan.Model.GetItem(GetItemOptions.CreateInclude(smoServiceObjectLSSearch, GetOptionFlags.Item | GetOptionFlags.References)).Result as ComplexType : null;

                                                            if (listsettingupdate != null)
                                                            {
                                                                // Converted so that the associated SmartObject's own
                                                                // site and root site URLs decide where its category
                                                                // goes.
                                                                smoListSetting = ListSettingsRuntimeService.ToObject(listsettingupdate, plan.QueryContext) as ISPListSetting;
                                                                var updatedPropertyListSetting = listsettingupdate.GetMember<Property>("IsDocumentLibrary");
                                                                // When the IsDocumentLibrary value parses as a bool,
                                                                // it chooses between Libraries and Lists; for
                                                                // example "False" gives isDocumentLibrary false and
                                                                // a Lists category. A failed parse sets
                                                                // isDocumentLibrary to false and leaves isDoclib
                                                                // false, so the content-type check below runs.
                                                                if (updatedPropertyListSetting != null && bool.TryParse(updatedPropertyListSetting.GetValue(), out isDocumentLibrary))
                                                                {
                                                                    isDoclib = true;
                                                                }
                                                            }
                                                        }

                                                        // Falls back to the content type of the
                                                        // SmartObject's service object. A List result sets
                                                        // isDocumentLibrary false, a DocumentLibrary result
                                                        // leaves it as it stands, and None leaves the
                                                        // SmartObject where it is.
                                                        if (!isDoclib)
                                                        {
                                                            ListType listtype = GetServiceObjectListType(smo.GetReference(), plan);
                                                            if (listtype != ListType.None)
                                                            {
                                                                if (listtype == ListType.List)
                                                                    isDocumentLibrary = false;
                                                                isDoclib = true;
                                                            }
                                                        }
                                                    }

                                                    // A move needs both a decided list type and a loaded
                                                    // list setting. Without the list setting there is no
                                                    // site to build a category path from.
                                                    if (isDoclib && smoListSetting != null)
                                                    {
                                                        var categoryToMoveToAssoc = CreateNewCategoryStructure(categoryServer, categoryManager, smoListSetting.List.Site, smoListSetting.SiteURL, smoListSetting.List.Site.RootWebURL, listName, isDocumentLibrary, out categoryAlreayExists);

                                                        unassociatedObjects = null;
                                                        // Only this SmartObject's item is passed, so any
                                                        // child-category search in MoveCategoryDataInternal
                                                        // is limited to categories holding it. The
                                                        // unassociated output is not used here.
                                                        MoveCategoryData(categoryServer, categoryManager, deployedToCategoryAssoc, categoryToMoveToAssoc, new List<DeploymentItem>() { item1.Key }, out unassociatedObjects);
                                                    }
                                                }
                                            }
                                        }

                                        // Recorded only when a target structure was built, so only
                                        // categories that data was moved out of are considered for
                                        // deletion.
                                        deployedToCategories.Add(deployedToCategory);
                                    }

                                    // Without a SharePoint root category nothing was moved, so the
                                    // deployed category is kept.
                                    categoryToMoveTo = categoryToMoveTo ?? deployedToCategory;
                                    // Saves the new list category id, or the original one when no
                                    // new category was built, together with the list SmartObject
                                    // name when one was found.
                                    UpdateListSetting(newListSetting.Id, categoryToMoveTo.Id, newListSmartObjectSystemName, newListSetting.SiteURL);
                                    var depWorkflowsInfolder = GetWorkflowsInCategory(categoryServer, categoryManager, categoryToMoveTo);
                                    // Points workflow settings that share this list setting's root
                                    // namespace and belong to its id at the list SmartObject name
                                    // found above.
                                    UpdateWorkflowSettings(newListSmartObjectSystemName, newListSetting, plan, itemNs);

                                    // Get any form in the same category to update form URLS. (Ignore any that are in subcategories, impossible to be sure they are from the list setting)
                                    var depFormsInfolder = GetFormsInCategory(categoryServer, categoryManager, categoryToMoveTo);

                                    // Form GUIDs are gathered from the final category, so only
                                    // forms placed directly in it can have their URLs refreshed.
                                    EnsureListUrls(categoryServer.Connection, newListSetting, updatedListSetting, plan, depFormsInfolder);
                                }
                                else
                                {
                                    // found no deployed category, this should never happen.
                                    var methodName = "DoPostDeploy";
                                    // The log source is assembly:class:method, formatted with the
                                    // invariant culture.
                                    var sourceName = string.Format(CultureInfo.InvariantCulture, "{0}:{1}:{2}", ExecutingAssembly, "DeploymentCollator", methodName);
                                    var message = string.Format(CultureInfo.InvariantCulture, Resources.warning_deployment_category_not_updated, newListSetting.CategoryID.ToString());
                                    _logger.LogErrorMessage(sourceName, message);
                                }
                            }
                        }
                    }
                }
                catch (SmartObjectException sex)
                {
                    // Helper turns the SmartObject error into a message. An empty result means the
                    // error is not recorded here, so the exception is rethrown unchanged.
                    var msg = Helper.HandleSmartObjectException(sex);
                    if (!string.IsNullOrEmpty(msg))
                    {
                        _logger.LogErrorMessage("SourceCode.Runtime.Services.SharePoint.dll", msg);
                        // With a message, the item is marked Failed, and processing moves on to
                        // the next list setting.
                        currentDeploymentItem?.SetDeploymentResult(DeploymentResultStatus.Failed, msg, sex);
                    }
                    else
                    {
                        throw;
                    }
                }
                catch (Exception ex)
                {
                    // When the innermost exception is a SmartObjectException with a readable
                    // message, that message and that inner exception are recorded on the item.
                    // Otherwise the outer exception's message is kept.
                    var baseEx = ex.GetBaseException();
                    var msg = ex.Message;

                    if (baseEx is SmartObjectException)
                    {
                        msg = Helper.HandleSmartObjectException(baseEx as SmartObjectException);

                        if (!string.IsNullOrEmpty(msg))
                        {
                            ex = baseEx;
                        }
                        else
                        {
                            msg = ex.Message;
                        }
                    }

                    currentDeploymentItem?.SetDeploymentResult(DeploymentResultStatus.Failed, msg, ex);

                    // The caught exception, not the inner one, is rethrown, ending DoPostDeploy.
                    throw;
                }
            }

            // delete categories that we moved from if they are empty.
            try
            {
                // Both are null when no list setting reached the category step, and in that case
                // no cleanup is attempted.
                if (categoryServer != null && categoryManager != null)
                {
                    foreach (var i in deployedToCategories)
                    {
                        DeleteDeployedToCategoryIfEmpty(categoryServer, categoryManager, i);
                    }
                }
            }
            catch (Exception ex)
            {
                // A cleanup failure is recorded against the last list-setting item that was
                // processed.
                currentDeploymentItem?.SetDeploymentResult(DeploymentResultStatus.Failed, ex.Message, ex);

                throw;
            }
        }

        /// <summary>
        /// Nothing is prepared before deployment. All the work happens in DoPostDeploy.
        /// </summary>
        public override void DoPreDeploy(DeploymentPlan plan) { }

        /// <summary>
        /// Calls the non-public ImpersonateInternal method of BaseAPIConnection through reflection,
        /// passing the user FQN, the UserRequested impersonation type and true.
        /// </summary>
        private void ImpersonateUser(BaseAPIConnection connection, string userFqn)
        {
            Assembly hostClientAssembly = Assembly.GetAssembly(connection.GetType());
            MethodInfo miImpersonateUser = typeof(BaseAPIConnection).GetMethod("ImpersonateInternal", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.InvokeMethod);
            // The enum type is looked up by name in the assembly that defines the connection's
            // runtime type, and the value name is parsed case-insensitively.
            object impersonationType = Enum.Parse(hostClientAssembly.GetType("SourceCode.Hosting.Client.BaseAPI.ImpersonationType"), "UserRequested", true);
            // If the method or the enum type is not found, the reflection calls throw, and
            // DoPostDeploy's general catch fails the item.
            miImpersonateUser.Invoke(connection, new object[] { userFqn, impersonationType, true });
        }

        /// <summary>
        /// Gets the type of the service object list.
        /// </summary>
        /// <param name="smartObjectTR">The smart object tr.</param>
        /// <param name="plan">The plan.</param>
        /// <returns></returns>
        private ListType GetServiceObjectListType(TypeRef smartObjectTR, DeploymentPlan plan)
        {
            // Resolves the SmartObject through the query context, then its first ServiceObject
            // reference, then that service object's DefaultContentTypeId string.
            var i1 = GetItemOptions.CreateInclude(smartObjectTR, GetOptionFlags.Item | GetOptionFlags.References);
            var smo = (ComplexType)plan.QueryContext.GetItem(i1).Result;

            var soTR = smo.References.OfType<TypeRef>().FirstOrDefault(x => x.IsInheritedFrom("ServiceObject", "urn:SourceCode/SmartObjects"));

            if (soTR != null)
            {
                var i2 = GetItemOptions.CreateInclude(soTR, GetOptionFlags.Item | GetOptionFlags.String | GetOptionFlags.StringValue);
                var so = (ComplexType)plan.QueryContext.GetItem(i2).Result;
                if (so != null)
                {
                    var prop = so.GetMember<Property>("DefaultContentTypeId");
                    var ctID = prop.GetValue();
                    if (!string.IsNullOrEmpty(ctID))
                    {
                        // IDs starting with 0x0101, compared case-insensitively, count as a
                        // document library, and any other non-empty ID counts as a list. An empty
                        // ID, or no service object, falls through to None.
                        return ctID.StartsWith("0x0101", StringComparison.OrdinalIgnoreCase) ? ListType.DocumentLibrary : ListType.List;
                    }
                }
            }

            return ListType.None;
        }

        /// <summary>
        /// Checks to see if there are any new forms referenced from the list setting and updates the forms URLs on the list settings.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="listSetting">The list setting.</param>
        /// <param name="listSettingCT">The list setting ct.</param>
        /// <param name="plan">The plan.</param>
        /// <param name="formsForCategory">The forms for category.</param>
        private void EnsureListUrls(Hosting.Client.BaseAPI.BaseAPIConnection connection, ISPListSetting listSetting, ComplexType listSettingCT, DeploymentPlan plan, List<string> formsForCategory)
        {
            // Collects the form names and URLs to save. SiteURL and ListId identify the list
            // regardless of which forms match.
            var formUrls = new ListFormUrls();
            formUrls.SiteURL = listSetting.SiteURL;
            formUrls.ListId = listSetting.ListID;

            // Set when any form matched. Nothing is saved unless it is true.
            bool updatedForm = false;

            IEnumerable<Property> props = null;
            var formPropertyFormalNamespace = new FormalNamespaceAtom("FormProperty");
            // Form link properties live in a FormProperty namespace under the list setting's
            // property namespace. Only members in exactly that namespace, compared
            // case-insensitively, are checked.
            var propNamespace = Helper.GetPropertyNamespace(listSettingCT.Namespace, listSettingCT.Name);
            var searchNamespace = new FormalNamespace(propNamespace, formPropertyFormalNamespace);

            // Deferred query, evaluated again each time props is used below.
            props = listSettingCT.Members.OfType<Property>().Where(r => r.Namespace.ToString().Equals(searchNamespace.ToString(), StringComparison.OrdinalIgnoreCase));

            // Looks at every SmartForms Form item in the plan, but only forms whose Guid appears
            // among the forms of the list's category are considered.
            foreach (var deploymentItem in plan.SelectMany(o => o).Where(p => ((ComplexType)p.Item).BaseType.IsInheritedFrom("Form", "urn:SourceCode/SmartForms")))
            {
                var item = deploymentItem.Item as ComplexType;

                var formGUID = item.GetMember<Property>("Guid").GetValue();
                // formsForCategory holds the string forms of the category's Form data entries.
                // This is an exact, case-sensitive string comparison with the Guid property value.
                if (formsForCategory.Contains(formGUID))
                {
                    // Only Name changes matter. The break at the end of each branch means only the
                    // first such change per form is used.
                    var changes = item.GetChanges().OfType<PropertyChangeInstruction>().Where(x => x.Property.Name.Equals("Name"));

                    foreach (var change in changes)
                    {
                        // When the list setting has form properties, a form matches by the exact
                        // form name referenced from NewForm, EditForm or DisplayForm. Otherwise
                        // the else branch matches by the prefix of the new name.
                        if (props.Any()) // new list setting does contain these properties.
                        {
                            foreach (var member in props)
                            {
                                if (member.Name.Equals("NewForm"))
                                {
                                    if (!string.IsNullOrEmpty(listSetting.StartFormURL))
                                    {
                                        // The first reference into the SmartForms Form namespace
                                        // is the form this property points at. The renamed form
                                        // counts only if its new name equals that reference's
                                        // name, and only if the list setting holds a URL for that
                                        // slot.
                                        var formRef = member.References.OfType<TypeRef>()
                                            .Where(x => x.Namespace.Equals("urn:SourceCode/SmartForms/Form"))
                                            .FirstOrDefault();

                                        if (formRef != null)
                                        {
                                            if (change.NewValue.ToString().Equals(formRef.Name))
                                            {
                                                formUrls.NewFormName = change.NewValue.ToString();
                                                formUrls.NewFormURL = listSetting.StartFormURL;
                                                updatedForm = true;
                                            }
                                        }
                                    }
                                }

                                if (member.Name.Equals("EditForm"))
                                {
                                    if (!string.IsNullOrEmpty(listSetting.EditFormURL))
                                    {
                                        var formRef = member.References.OfType<TypeRef>()
                                            .Where(x => x.Namespace.Equals("urn:SourceCode/SmartForms/Form"))
                                            .FirstOrDefault();

                                        if (formRef != null)
                                        {
                                            if (change.NewValue.ToString().Equals(formRef.Name))
                                            {
                                                formUrls.EditFormName = change.NewValue.ToString();
                                                formUrls.EditFormURL = listSetting.EditFormURL;
                                                updatedForm = true;
                                            }
                                        }
                                    }
                                }

                                if (member.Name.Equals("DisplayForm"))
                                {
                                    if (!string.IsNullOrEmpty(listSetting.DisplayFormURL))
                                    {
                                        var formRef = member.References.OfType<TypeRef>()
                                            .Where(x => x.Namespace.Equals("urn:SourceCode/SmartForms/Form"))
                                            .FirstOrDefault();

                                        if (formRef != null)
                                        {
                                            if (change.NewValue.ToString().Equals(formRef.Name))
                                            {
                                                formUrls.DisplayFormName = change.NewValue.ToString();
                                                formUrls.DisplayFormURL = listSetting.DisplayFormURL;
                                                updatedForm = true;
                                            }
                                        }
                                    }
                                }
                            }

                            break; // already found the set of Properties to look for don't continue
                        }
                        else
                        {
                            // Prefix fallback, case-insensitive: a form renamed to "Edit Item"
                            // fills the edit slot, while one renamed to "Details" matches nothing.
                            // Each slot also needs the list setting's matching URL to be
                            // non-empty.
                            if (change.NewValue.ToString().StartsWith("New", StringComparison.OrdinalIgnoreCase))
                            {
                                if (!string.IsNullOrEmpty(listSetting.StartFormURL))
                                {
                                    formUrls.NewFormName = change.NewValue.ToString();
                                    formUrls.NewFormURL = listSetting.StartFormURL;
                                    updatedForm = true;
                                }
                            }

                            if (change.NewValue.ToString().StartsWith("Display", StringComparison.OrdinalIgnoreCase))
                            {
                                if (!string.IsNullOrEmpty(listSetting.DisplayFormURL))
                                {
                                    formUrls.DisplayFormName = change.NewValue.ToString();
                                    formUrls.DisplayFormURL = listSetting.DisplayFormURL;
                                    updatedForm = true;
                                }
                            }

                            if (change.NewValue.ToString().StartsWith("Edit", StringComparison.OrdinalIgnoreCase))
                            {
                                if (!string.IsNullOrEmpty(listSetting.EditFormURL))
                                {
                                    formUrls.EditFormName = change.NewValue.ToString();
                                    formUrls.EditFormURL = listSetting.EditFormURL;
                                    updatedForm = true;
                                }
                            }

                            break;
                        }
                    }
                }
            }

            // The runtime URL comes first from the environment field referenced by the list
            // setting. If that is missing or has no value, the environment fields are searched by
            // name.
            if (updatedForm)
            {
                // get the environment field used for url.
                ValueRef srFormUrl = null;
                string srFormUrlValue = string.Empty;
                // Only the first reference into the environment settings fields namespace is used.
                var envRef = listSettingCT.References.FindItems<MemberRefBase>(x => x.Namespace.Equals("urn:SourceCode/EnvironmentSettings/Fields")).FirstOrDefault();
                if (envRef != null)
                {
                    srFormUrl = Helper.SearchForEnvironmentFieldValue(plan.QueryContext, envRef.Name, "SmartForms Runtime URL");
                }

                if (srFormUrl == null || srFormUrl.Value == null)
                {
                    ComplexType notMatchImportItem = null;
                    // A matching field is preferred, and otherwise the item returned through
                    // notMatchImportItem supplies the value. If both are null, the value stays
                    // empty and an error is logged below.
                    var envField = Helper.SearchForEnvironmentField(plan.QueryContext, "SmartForms Runtime URL", out notMatchImportItem);
                    if (envField != null)
                    {
                        srFormUrlValue = envField.GetMember<Property>("FieldValue").GetValue();
                    }
                    else if (notMatchImportItem != null)
                    {
                        srFormUrlValue = notMatchImportItem.GetMember<Property>("FieldValue").GetValue();
                    }
                }
                else
                {
                    srFormUrlValue = srFormUrl.Value.ToString();
                }

                if (!string.IsNullOrEmpty(srFormUrlValue))
                {
                    // This will save to the Service Objects field on the site.
                    ListFormUrls.UpdateFormUrlsWithTargetFieldValue(formUrls, srFormUrlValue);
                    // Saved before the list setting update below, which takes its URLs from the
                    // same formUrls object after UpdateFormUrlsWithTargetFieldValue has run.
                    SPDataService.SaveSharePointListFormURLs(formUrls);

                    // Update form URLS, this should update the Service Object field as well.
                    var updatedListSetting = new SourceCode.Runtime.Services.SharePoint.Objects.ListSetting();
                    // Only the id, the site URL and the non-empty form URLs are set on this new
                    // object before AddUpdateListSetting.
                    updatedListSetting.Id = listSetting.Id;
                    if (!string.IsNullOrEmpty(listSetting.SiteURL))
                    {
                        updatedListSetting.SiteURL = listSetting.SiteURL;
                    }

                    if (!string.IsNullOrEmpty(formUrls.EditFormURL))
                    {
                        updatedListSetting.EditFormURL = formUrls.EditFormURL;
                    }

                    if (!string.IsNullOrEmpty(formUrls.NewFormURL))
                    {
                        updatedListSetting.StartFormURL = formUrls.NewFormURL;
                    }

                    if (!string.IsNullOrEmpty(formUrls.DisplayFormURL))
                    {
                        updatedListSetting.DisplayFormURL = formUrls.DisplayFormURL;
                    }

                    SPDataService.AddUpdateListSetting(updatedListSetting);
                }
                else
                {
                    // Without a runtime URL no form URLs are saved, and the logged error names the
                    // missing environment field.
                    var methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
                    var sourceName = string.Format(CultureInfo.InvariantCulture, "{0}:{1}:{2}", ExecutingAssembly, ExecutingClass, methodName);
                    var message = string.Format(CultureInfo.InvariantCulture, Resources.warning_unable_to_find_environmentField, "SmartForms Runtime URL");
                    _logger.LogErrorMessage(sourceName, message);
                }
            }
        }

        private bool AnyDeploymentErrors(DeploymentPlan plan)
        {
            // Checks if there was any error during deployment.
            return plan.SelectMany(o => o).Any(p => p.DeploymentResult.Result == DeploymentResultStatus.Failed);
        }

        /// <summary>
        /// First looks for a SmartObject item in the plan whose first Name change has the list
        /// setting's SmartObjectName as its old value, compared case-insensitively; a rename from
        /// "Tasks" to "Tasks_1" returns "Tasks_1". Without such a rename it starts from the stored
        /// name and searches the plan model. If nothing matches, the stored name is returned and
        /// associatedSmos stays empty.
        /// </summary>
        private string GetListSmartObjectSystemName(DeploymentPlan plan, ISPListSetting listSetting, out Dictionary<DeploymentItem, int> associatedSmos)
        {
            associatedSmos = new Dictionary<DeploymentItem, int>();
            string listSmartObjectSystemName = string.Empty;
            // find smartobject metadata name from current plan, only if it exists in this plan.
            var currentPlanSOs = from o in plan.SelectMany(o => o)
                                 where ((ComplexType)o.Item).BaseType.IsInheritedFrom("SmartObject", "urn:SourceCode/SmartObjects")
                                 select o;

            foreach (var so in currentPlanSOs)
            {
                var smoComplexType = (ComplexType)so.Item;
                // Only the first Name change of each SmartObject is compared.
                var nameChangeSmo = smoComplexType.GetChanges().OfType<PropertyChangeInstruction>().FirstOrDefault(x => x.Property.Name.Equals("Name"));
                if (nameChangeSmo != null && listSetting.SmartObjectName.Equals(nameChangeSmo.OldValue.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    listSmartObjectSystemName = nameChangeSmo.NewValue.ToString();

                    FindAssociatedSmartObjects(plan, smoComplexType, currentPlanSOs, ref associatedSmos);

                    // Stops at the first match, so at most one list SmartObject supplies
                    // associations.
                    break;
                }
            }

            if (string.IsNullOrEmpty(listSmartObjectSystemName))
            {
                bool isSmo = false;

                listSmartObjectSystemName = listSetting.SmartObjectName;

                // SMO's have been deployed out of order, this is a rehydration case.
                // have to query the SO to check if the metadata names have changed.
                foreach (var so in plan.Model.Members.OfType<ComplexType>().Where(p => p.BaseType.IsInheritedFrom("SmartObject", "urn:SourceCode/SmartObjects")))
                {
                    // Any property change counts here, not just Name changes, and the first match
                    // ends both loops.
                    foreach (var nameChangeSmo in so.GetChanges().OfType<PropertyChangeInstruction>())
                    {
                        if (nameChangeSmo.OldValue.ToString().Equals(listSetting.SmartObjectName, StringComparison.OrdinalIgnoreCase))
                        {
                            isSmo = true;
                            listSmartObjectSystemName = nameChangeSmo.NewValue.ToString();
                            FindAssociatedSmartObjects(plan, so, currentPlanSOs, ref associatedSmos);
                            break;
                        }
                    }

                    if (isSmo)
                    {
                        break;
                    }
                }
            }

            return listSmartObjectSystemName;
        }

        /// <summary>
        /// Follows each SmartObject Association referenced by the list SmartObject to the
        /// association item in the plan. It reads the association's property references that point
        /// at another SmartObject, then finds the plan Category item that references that
        /// SmartObject to learn its category id. Each SmartObject is added at most once, keyed by
        /// its deployment item.
        /// </summary>
        private void FindAssociatedSmartObjects(DeploymentPlan plan, ComplexType listSmartObject, IEnumerable<DeploymentItem> smartObjects, ref Dictionary<DeploymentItem, int> associatedSmos)
        {
            var listSmartObjectAssociations = listSmartObject.References.OfType<TypeRef>().Where(x => x.BaseType.IsInheritedFrom("SmartObject Association", "urn:SourceCode/SmartObjects"));

            foreach (var assoc in listSmartObjectAssociations)
            {
                var matchingSmoAssoc = plan.SelectMany(o => o)
                            .Where(p => ((ComplexType)p.Item).BaseType.IsInheritedFrom("SmartObject Association", "urn:SourceCode/SmartObjects"))
                            .Where(x => ((INamedItem)x.Item).Name.Equals(assoc.Name, StringComparison.OrdinalIgnoreCase))
                            .FirstOrDefault();

                if (matchingSmoAssoc != null)
                {
                    // Property references under the list SmartObject's own Properties namespace
                    // are skipped, leaving the ones on the other side of the association.
                    var associationForSearchNS = new FormalNamespace(listSmartObject.Namespace, listSmartObject.Name, new FormalNamespaceAtom[] { new FormalNamespaceAtom("Properties") });
                    foreach (var propertyRef in (matchingSmoAssoc.Item as ComplexType).References.OfType<PropertyRef>()
                                .Where(x => !x.Namespace.Equals(associationForSearchNS.ToString(), StringComparison.OrdinalIgnoreCase)))
                    {
                        var searchNs = FormalNamespace.Parse(propertyRef.Namespace);

                        // Only references rooted in the SmartObject namespace name another
                        // SmartObject, and ObjectName gives that SmartObject's name.
                        if (searchNs.RootNamespace.ToString().Equals("urn:SourceCode/SmartObjects/SmartObject"))
                        {
                            var assocSmoTR = new TypeRef(searchNs.ObjectName, searchNs.RootNamespace);

                            foreach (var depItem in plan.SelectMany(o => o).Where(p => ((ComplexType)p.Item).BaseType.IsInheritedFrom("Category", "urn:SourceCode/Category")))
                            {
                                var item = depItem.Item as ComplexType;

                                // Name matches here are case-insensitive, while the lookup in
                                // smartObjects below is case-sensitive.
                                if (item.References.OfType<TypeRef>().Any(x => x.BaseType.IsInheritedFrom("SmartObject", "urn:SourceCode/SmartObjects") && x.Name.Equals(assocSmoTR.Name, StringComparison.OrdinalIgnoreCase)))
                                {
                                    var idProperty = item.Members.OfType<Property>().FirstOrDefault(p => p.Name.Equals("Id"));
                                    if (idProperty != null)
                                    {
                                        // The Id value is parsed with int.Parse, so a non-numeric
                                        // id throws.
                                        var value = idProperty.GetValue();
                                        var smoItem = smartObjects.FirstOrDefault(x => ((ModelItemBase)x.Item as ComplexType).Name.Equals(assocSmoTR.Name));

                                        // guard against already added associatives that have multiple associations
                                        if (smoItem == null || associatedSmos.ContainsKey(smoItem))
                                        {
                                            // In every case the search over category items ends
                                            // after the first matching category that has an Id
                                            // property.
                                            break;
                                        }

                                        associatedSmos.Add(smoItem, int.Parse(value));
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a fresh list setting object carrying only the id, the category id, the site URL
        /// and, when non-empty, the SmartObject name, and passes it to AddUpdateListSetting.
        /// </summary>
        private void UpdateListSetting(Guid settingId, int categoryId, string listSmartObjectSystemName, string siteURL)
        {
            var settingToUpdate = new SourceCode.Runtime.Services.SharePoint.Objects.ListSetting();
            settingToUpdate.Id = settingId;
            settingToUpdate.CategoryID = categoryId;
            settingToUpdate.SiteURL = siteURL;

            if (!string.IsNullOrEmpty(listSmartObjectSystemName))
            {
                settingToUpdate.SmartObjectName = listSmartObjectSystemName;
            }

            SPDataService.AddUpdateListSetting(settingToUpdate);
        }

        /// <summary>
        /// validNs is the list setting's own namespace, so only workflow settings that share its
        /// root namespace are loaded and converted.
        /// </summary>
        private void UpdateWorkflowSettings(string listSmartObjectSystemName, ISPListSetting listSetting, DeploymentPlan plan, FormalNamespace validNs)
        {
            foreach (var workflowSetting in
                                         from o in plan.SelectMany(o => o)
                                         where ((ComplexType)o.Item).BaseType.IsInheritedFrom("WorkflowSetting", "urn:SourceCode/SharePoint")
                                         select o)
            {
                var workflowComplexType = workflowSetting.Item as ComplexType;

                if (FormalNamespace.Parse(workflowComplexType.Namespace).RootNamespace.Equals(validNs.RootNamespace, StringComparison.OrdinalIgnoreCase))
                {
                    var i1 = GetItemOptions.CreateInclude(workflowComplexType, GetOptionFlags.References | GetOptionFlags.ReferencesReverse | GetOptionFlags.ReferenceMembers | GetOptionFlags.MemberReferences);
                    var m = plan.QueryContext.GetItem(i1).Result as TypedItemBase;

                    ISPWorkflowSetting setting = null;

                    if (m != null)
                    {
                        setting = WorkflowSettingsRuntimeService.ToObject(m as ComplexType, plan.QueryContext) as ISPWorkflowSetting;

                        if (setting != null)
                        {
                            // Only workflow settings linked to this list setting's id are saved.
                            // The SmartObject name is replaced only when a name was found;
                            // otherwise the setting is saved as loaded.
                            if (setting.ListSettingId.Equals(listSetting.Id))
                            {
                                if (!string.IsNullOrEmpty(listSmartObjectSystemName))
                                {
                                    setting.SmartObjectName = listSmartObjectSystemName;
                                }

                                // Update associated workflow setting to match new (Possibly) list smartobject.
                                SPDataService.AddUpateWorkflowSetting(setting);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the root's child whose system and display names are both "SharePoint 2013",
        /// compared case-insensitively, or else one named "SharePoint" in both. It returns null if
        /// neither exists, in which case CreateNewCategoryStructure builds nothing.
        /// </summary>
        private Category GetRootSharePointCategory(CategoryManager categoryManager)
        {
            Category rootCategory = categoryManager.RootCategory;

            // find categorys named SharePoint 2013/SharePoint.
            var searchRootCategory = rootCategory.GetChildCategories().Where(x => x.Metadata.DisplayName.Equals("SharePoint 2013", StringComparison.OrdinalIgnoreCase) && x.Name.Equals("SharePoint 2013", StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

            if (searchRootCategory == null)
            {
                searchRootCategory = rootCategory.GetChildCategories().Where(x => x.Metadata.DisplayName.Equals("SharePoint", StringComparison.OrdinalIgnoreCase) && x.Name.Equals("SharePoint", StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            }

            return searchRootCategory;
        }

        /// <summary>
        /// Builds a path under the SharePoint root category from the site URL relative to the root
        /// site, reusing any categories that already exist. The top level is a category named by
        /// GenerateInstanceDisplayName for the root site URL. A list on the root site itself gives
        /// top &gt; Lists &gt; list name. A subsite URL such as rootsiteUrl + "/hr/" yields the
        /// segments "/" and "hr/", giving top &gt; Sites &gt; subsite title &gt; Sites &gt; Lists
        /// &gt; list name. Document libraries get Libraries instead of Lists.
        /// </summary>
        private Category CreateNewCategoryStructure(CategoryServer categoryServer, CategoryManager categoryManager, ISPSite site, string newSiteUrl, string rootsiteUrl, string newListName, bool isDocumentLibrary, out bool categoryAlreadyExists)
        {
            string catListFlavour = isDocumentLibrary ? "Libraries" : "Lists";
            // Stays true when no SharePoint root exists. Otherwise it reports on the last
            // CreateCategory call, the one for the list-name category.
            categoryAlreadyExists = true;
            var rootSpCategory = GetRootSharePointCategory(categoryManager);
            if (rootSpCategory != null)
            {
                // This is going to find a category named the hostname of the root site and create it if not found.
                var categoryDisplayName = ServiceInstanceArtifactNaming.GenerateInstanceDisplayName(rootsiteUrl);
                var categoryToAddTo = CreateCategory(categoryServer, categoryManager, rootSpCategory, categoryDisplayName, categoryDisplayName, false, out categoryAlreadyExists);

                // Need to create Sites and Lists or Libraries category structure.
                bool skipSitesCat = false;
                // Both URLs are lower-cased before the root part is removed, so casing differences
                // between them do not matter. The remainder is resolved against a placeholder host
                // only to split it into path segments.
                var relURL = newSiteUrl.ToLower().Replace(rootsiteUrl.ToLower(), string.Empty);
                var uri = new Uri(new Uri("http://placeholderHost"), relURL);
                // A single "/" segment means the site is the root site. Lists or Libraries then go
                // directly under the top category, and no Sites level is made.
                if (uri.Segments[0].Equals("/") && uri.Segments.Count() == 1)
                {
                    categoryToAddTo = CreateCategory(categoryServer, categoryManager, categoryToAddTo, catListFlavour, catListFlavour, true, out categoryAlreadyExists);
                    skipSitesCat = true;
                }

                string segmentConstruct = string.Empty;

                foreach (var segment in uri.Segments)
                {
                    // Accumulates the raw segments so that each subsite is looked up by its full
                    // path from the root site.
                    segmentConstruct += segment;

                    // Segments are unescaped only for these checks. The escaped form is what goes
                    // into segmentConstruct.
                    var checkSegment = Uri.UnescapeDataString(segment);

                    if (checkSegment.Equals("/"))
                    {
                        if (!skipSitesCat)
                        {
                            categoryToAddTo = CreateCategory(categoryServer, categoryManager, categoryToAddTo, "Sites", "Sites", true, out categoryAlreadyExists);
                        }
                    }
                    else if (checkSegment.Length > 1)
                    {
                        // Each segment longer than one character is resolved to an actual subsite,
                        // so the subsite's title, not the URL segment, names the category. A
                        // subsite that cannot be found aborts with InvalidOperationException.
                        var subSiteRelativeUrl = Helper.GetSiteRelativeURL(rootsiteUrl + segmentConstruct);
                        var subsite = ((ISPCSOMDataService)_spDataService).GetSharePointSite(subSiteRelativeUrl, site.Server, rootsiteUrl);
                        if (subsite == null)
                        {
                            throw new InvalidOperationException(string.Format(Resources.exception_cannot_get_subsite, new Uri(new Uri(rootsiteUrl), new Uri(subSiteRelativeUrl, UriKind.Relative))));
                        }

                        var subCatName = subsite.Title;

                        categoryToAddTo = CreateCategory(categoryServer, categoryManager, categoryToAddTo, subCatName, subCatName, true, out categoryAlreadyExists);

                        // A segment ending in "/" gets a Sites level beneath its subsite category.
                        if (checkSegment.EndsWith("/"))
                        {
                            categoryToAddTo = CreateCategory(categoryServer, categoryManager, categoryToAddTo, "Sites", "Sites", true, out categoryAlreadyExists);
                        }
                    }
                }

                if (!skipSitesCat)
                {
                    categoryToAddTo = CreateCategory(categoryServer, categoryManager, categoryToAddTo, catListFlavour, catListFlavour, true, out categoryAlreadyExists);
                }

                // The list name is used as given, without the first-letter capitalisation applied
                // to the Sites, Lists, Libraries and subsite levels.
                categoryToAddTo = CreateCategory(categoryServer, categoryManager, categoryToAddTo, newListName, newListName, false, out categoryAlreadyExists);

                return categoryToAddTo;
            }

            return null;
        }

        /// <summary>
        /// Upper-cases only the first character, using the current culture, and keeps the rest; for
        /// example "sites" becomes "Sites". An empty string makes First throw.
        /// </summary>
        private string FormatCategoryName(string input)
        {
            return input.First().ToString().ToUpper() + String.Join("", input.Skip(1));
        }

        /// <summary>
        /// Returns the string forms of the Workflow entries held directly in the category.
        /// Sub-categories are not searched.
        /// </summary>
        private List<string> GetWorkflowsInCategory(CategoryServer categoryServer, CategoryManager categoryManager, Category targetCategory)
        {
            List<string> worfklowsInTargetCategory = new List<string>();

            foreach (CategoryData cd in targetCategory.DataList)
            {
                if (cd.DataType == CategoryServer.dataType.Workflow)
                {
                    worfklowsInTargetCategory.Add(cd.ToString());
                }
            }

            return worfklowsInTargetCategory;
        }

        /// <summary>
        /// Returns the string forms of the Form entries held directly in the category.
        /// EnsureListUrls compares these strings with form Guid values.
        /// </summary>
        private List<string> GetFormsInCategory(CategoryServer categoryServer, CategoryManager categoryManager, Category targetCategory)
        {
            List<string> worfklowsInTargetCategory = new List<string>();

            foreach (CategoryData cd in targetCategory.DataList)
            {
                if (cd.DataType == CategoryServer.dataType.Form)
                {
                    worfklowsInTargetCategory.Add(cd.ToString());
                }
            }

            return worfklowsInTargetCategory;
        }

        /// <summary>
        /// Returns the child of parentCategory whose system name matches case-insensitively,
        /// creating and saving one through the category server if none exists. With updateCasing,
        /// both names first pass through FormatCategoryName, so "lists" is looked up and created as
        /// "Lists". categoryAlreayExists is false only when a new category was created.
        /// </summary>
        private Category CreateCategory(CategoryServer categoryServer, CategoryManager categoryManager, Category parentCategory, string categorySystemName, string categoryDisplayName, bool updateCasing, out bool categoryAlreayExists)
        {
            if (updateCasing)
            {
                categorySystemName = FormatCategoryName(categorySystemName);
                categoryDisplayName = FormatCategoryName(categoryDisplayName);
            }

            categoryAlreayExists = true;

            var categoryToCreate = parentCategory.GetChildCategories().Where(x => x.Name.Equals(categorySystemName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

            if (categoryToCreate == null)
            {
                categoryAlreayExists = false;
                categoryToCreate = categoryManager.NewCategory();
                categoryToCreate.Metadata.DisplayName = categoryDisplayName;
                categoryToCreate.Name = categorySystemName;
                categoryToCreate.SetParentCategory(parentCategory);
                categoryServer.AddCategory(categoryToCreate);
            }

            return categoryToCreate;
        }

        /// <summary>
        /// Deletes the highest empty category on the path from the deployed category up to, but not
        /// including, the SharePoint root category. Nothing is deleted when the deployed category
        /// still holds data or the chosen category cannot be reloaded.
        /// </summary>
        private void DeleteDeployedToCategoryIfEmpty(CategoryServer categoryServer, CategoryManager categoryManager, Category deployedToCategory)
        {
            Category sharePointRootCategory = GetRootSharePointCategory(categoryManager);

            var categoryToDelete = GetCategoryForDelete(deployedToCategory, sharePointRootCategory);

            if (categoryToDelete > -1)
            {
                var category = categoryManager.Categories.GetCategoryById(categoryToDelete);
                // HasData is checked again on the reloaded category before it is deleted.
                if (category != null && !HasData(category)) //Category empty, delete category sub structure
                {
                    categoryServer.DeleteCategory(category);
                }
            }
        }

        /// <summary>
        /// Walks upwards while the current category and everything below it hold no data,
        /// remembering the last empty id; with empty categories 40 and its parent 35 under a parent
        /// 30 that still has data, the walk records 40, then 35, and stops at 30, returning 35. The
        /// walk also stops on reaching the SharePoint root or any category whose id is lower than
        /// the root's. A result of -1 means the starting category is not empty.
        /// </summary>
        private int GetCategoryForDelete(Category cat, Category sharePointRootCat)
        {
            int categryeToDelete = -1;

            while (!HasData(cat))
            {
                categryeToDelete = cat.Id;

                cat = cat.ParentCategory;
                if (sharePointRootCat.Id.Equals(cat.Id) || cat.Id < sharePointRootCat.Id)
                {
                    break;
                }
            }

            return categryeToDelete;
        }

        /// <summary>
        /// True when the category or any category below it holds data entries. Children with their
        /// own children are checked recursively, and the loop stops early once a recursive check
        /// finds data.
        /// </summary>
        private bool HasData(Category cat)
        {
            bool hasData = false;
            if (cat.DataList.Count > 0)
            {
                return true;
            }

            foreach (var childCateory in cat.GetChildCategories())
            {
                if (childCateory != null)
                {
                    if (childCateory.ChildCategoryIds.Count > 0)
                    {
                        hasData = hasData || HasData(childCateory);

                        if (hasData)
                        {
                            break;
                        }
                    }

                    if (childCateory.DataList.Count > 0)
                    {
                        hasData = true;
                    }
                }
            }

            return hasData;
        }

        /// <summary>
        /// For unassociated SmartObjects whose service object is a DocumentSet tied to the current
        /// list setting, finds the category the SmartObject was deployed into through the plan's
        /// Category item. It moves the SmartObject into a Document Set &gt; list display name
        /// category and deletes the source category if it is now empty.
        /// </summary>
        private void HandleUnassociatedObjects(CategoryServer categoryServer, CategoryManager categoryManager, List<ComplexType> unassociatedObjects, ComplexType listSettingComplexType, DeploymentPlan plan, Category primaryListMoveToCategory)
        {
            // Without a target list category there is nowhere to anchor the Document Set category.
            if (primaryListMoveToCategory == null)
            {
                return;
            }

            foreach (var complexType in unassociatedObjects)
            {
                if (complexType.IsInheritedFrom("SmartObject", "urn:SourceCode/SmartObjects"))
                {
                    var smoServiceObjectReferences = complexType.References.OfType<TypeRef>().FirstOrDefault(x => x.IsInheritedFrom("ServiceObject", "urn:SourceCode/SmartObjects"));

                    if (smoServiceObjectReferences != null)
                    {
                        IEnumerable<ComplexType> listSoSmo = null;
                        // Matches service objects in the plan by name and namespace,
                        // case-insensitively.
                        listSoSmo = from o in plan.SelectMany(o => o)
                                    where ((ComplexType)o.Item).BaseType.IsInheritedFrom("ServiceObject", "urn:SourceCode/SmartObjects") &&
                                          smoServiceObjectReferences.Name.Equals(((INamedItem)o.Item).Name, StringComparison.OrdinalIgnoreCase) &&
                                          smoServiceObjectReferences.Namespace.Equals(o.Item.Namespace, StringComparison.OrdinalIgnoreCase)
                                    select o.Item as ComplexType;

                        // When the plan has no match, the service object is loaded through the
                        // query context instead.
                        if (!(listSoSmo.Count() > 0))
                        {
                            // service object did possibly not match any deployment items in current plan.
                            // have to check on server side.
                            var serviceObject = complexType.References.OfType<TypeRef>().FirstOrDefault(x => x.IsInheritedFrom("ServiceObject", "urn:SourceCode/SmartObjects"));
                            if (serviceObject != null)
                            {
                                var getoptions = GetItemOptions.CreateInclude(serviceObject, GetOptionFlags.References | GetOptionFlags.ReferencesReverse | GetOptionFlags.ReferenceMembers | GetOptionFlags.MemberReferences);
                                var queryResult = plan.QueryContext.GetItem(getoptions);
                                if (queryResult.Result != null)
                                {
                                    listSoSmo = new List<ComplexType>() { queryResult.Result as ComplexType };
                                }
                            }
                        }

                        foreach (var listSo in listSoSmo)
                        {
                            var soListSPType = listSo.GetMember<Property>("SharePointType").GetValue();

                            // Only service objects whose SharePointType is DocumentSet, compared
                            // case-insensitively, are handled further.
                            if (!string.IsNullOrEmpty(soListSPType))
                            {
                                // only concerned with Lists/Document Sets, document libraries would be in own category
                                if (string.IsNullOrEmpty(soListSPType) || soListSPType.Equals("DocumentSet", StringComparison.OrdinalIgnoreCase))
                                {
                                    var listSettingRef = listSo.References.OfType<TypeRef>().FirstOrDefault(x => x.IsInheritedFrom("ListSetting", "urn:SourceCode/SharePoint"));
                                    if (listSettingRef != null && listSettingRef.Name.Equals(listSettingComplexType.Name, StringComparison.OrdinalIgnoreCase) && listSettingRef.Namespace.Equals(listSettingComplexType.Namespace, StringComparison.OrdinalIgnoreCase))
                                    {
                                        // found resources for another list setting.
                                        var categoryInGradDeployment = plan.SelectMany(o => o).FirstOrDefault(p => ((ComplexType)p.Item).BaseType.IsInheritedFrom("Category", "urn:SourceCode/Category") && ((ComplexType)p.Item).References.OfType<TypeRef>().Any(x => x.Name.Equals(complexType.Name, StringComparison.OrdinalIgnoreCase) && x.Namespace.Equals(complexType.Namespace, StringComparison.OrdinalIgnoreCase)));

                                        if (categoryInGradDeployment != null)
                                        {
                                            var originalCategoryId = ((ComplexType)categoryInGradDeployment.Item).GetMember<Property>("Id").GetValue();
                                            var orginalCategory = categoryManager.Categories.GetCategoryById(int.Parse(originalCategoryId.ToString()));
                                            if (orginalCategory != null)
                                            {
                                                // Two levels up from the list category is the
                                                // category that holds Lists or Libraries, so the
                                                // Document Set branch sits beside that level; for
                                                // example top > Lists > Orders gives top > Document
                                                // Set > list display name.
                                                var docSetsCategory = primaryListMoveToCategory.ParentCategory.ParentCategory; // parent category of Sites.

                                                bool categoryAlreayExists;
                                                var categoryToMoveTo = CreateCategory(categoryServer, categoryManager, docSetsCategory, "Document Set", "Document Set", false, out categoryAlreayExists);

                                                var listDisplayName = listSettingComplexType.GetMember<Property>("ListDisplayName").GetValue();
                                                if (!string.IsNullOrEmpty(listDisplayName))
                                                {
                                                    var docSetCategory = CreateCategory(categoryServer, categoryManager, categoryToMoveTo, listDisplayName, listDisplayName, false, out categoryAlreayExists);

                                                    List<ComplexType> updatedGraphUnassociatedObjects = null;

                                                    // Uses the ComplexType overload, so the SmartObject
                                                    // is moved only if it sits directly in the original
                                                    // category.
                                                    MoveCategoryData(categoryServer, categoryManager, orginalCategory, docSetCategory, new List<ComplexType>() { complexType }, out updatedGraphUnassociatedObjects);

                                                    DeleteDeployedToCategoryIfEmpty(categoryServer, categoryManager, orginalCategory);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Passes an empty deployment item list, so MoveCategoryDataInternal never descends into
        /// child categories for these objects.
        /// </summary>
        private void MoveCategoryData(CategoryServer categoryServer, CategoryManager categoryManager, Category deployedToCategory, Category newCategory, IEnumerable<ComplexType> objectList, out List<ComplexType> unassociatedObjects)
        {
            unassociatedObjects = new List<ComplexType>();

            foreach (ComplexType complexType in objectList)
            {
                unassociatedObjects.AddRange(MoveCategoryDataInternal(categoryServer, categoryManager, deployedToCategory, newCategory, complexType, new List<DeploymentItem>()));
            }
        }

        /// <summary>
        /// Passes the whole objectList along, so child categories holding any of these items are
        /// mirrored under the new category. objectList is enumerated once here and again inside
        /// each child check.
        /// </summary>
        private void MoveCategoryData(CategoryServer categoryServer, CategoryManager categoryManager, Category deployedToCategory, Category newCategory, IEnumerable<DeploymentItem> objectList, out List<ComplexType> unassociatedObjects)
        {
            unassociatedObjects = new List<ComplexType>();
            foreach (var o in objectList)
            {
                var item = o.Item as ComplexType;
                unassociatedObjects.AddRange(MoveCategoryDataInternal(categoryServer, categoryManager, deployedToCategory, newCategory, item, objectList));
            }
        }

        /// <summary>
        /// Gets the object's category data key. If the deployed category holds that entry, it is
        /// passed to UpdateCategoryData together with the new category. Otherwise the object is
        /// reported as unassociated, and each child category holding the entry and any of the
        /// listed deployment items is recreated under the new category with the same names and
        /// searched in the same way.
        /// </summary>
        private List<ComplexType> MoveCategoryDataInternal(CategoryServer categoryServer, CategoryManager categoryManager, Category deployedToCategory, Category newCategory, ComplexType complexType, IEnumerable<DeploymentItem> objectlist)
        {
            var unAssociatedObjects = new List<ComplexType>();

            string dataIdentifier = GetCategoryDataIdentifier(complexType);

            // Objects without a key, such as types outside the namespaces
            // GetCategoryDataIdentifier handles, are neither moved nor reported.
            if (dataIdentifier == null)
            {
                return unAssociatedObjects;
            }

            if (deployedToCategory.DataList[dataIdentifier] != null)
            {
                categoryServer.UpdateCategoryData(newCategory, deployedToCategory.DataList[dataIdentifier]);
            }
            else // See if another list setting deployed this object.
            {
                // Added even if a child category below is then found holding it. Results from the
                // recursive calls are discarded.
                unAssociatedObjects.Add(complexType);
                foreach (var childCategory in deployedToCategory.GetChildCategories())
                {
                    if (childCategory != null && childCategory.DataList.Count > 0 && childCategory.DataList[dataIdentifier] != null)
                    {
                        if (ChildCategoryContainsDeploymentItems(childCategory, objectlist))
                        {
                            bool categoryAlreayExists;
                            var childCategoryToBeMovedTo = CreateCategory(categoryServer, categoryManager, newCategory, childCategory.Name, childCategory.Metadata.DisplayName, false, out categoryAlreayExists);
                            MoveCategoryDataInternal(categoryServer, categoryManager, childCategory, childCategoryToBeMovedTo, complexType, objectlist);
                        }
                    }
                }
            }

            return unAssociatedObjects;
        }

        /// <summary>
        /// True as soon as any listed deployment item's data key is present in the category's data
        /// list. An empty list gives false.
        /// </summary>
        private bool ChildCategoryContainsDeploymentItems(Category category, IEnumerable<DeploymentItem> objectlist)
        {
            foreach (var o in objectlist)
            {
                var item = o.Item as ComplexType;
                string dataIdentifier = GetCategoryDataIdentifier(item);

                if (category.DataList[dataIdentifier] != null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Produces the key used in category data lists. SmartObjects, views and forms use their
        /// Guid property normalised through Guid.Parse, so differently cased or braced GUID text
        /// gives the same lowercase hyphenated key, and invalid GUID text throws. Web workflows use
        /// their ID as an integer string, so "007" becomes "7". Workflows use their name, and
        /// anything else, or a missing or non-numeric web workflow ID, gives null.
        /// </summary>
        private string GetCategoryDataIdentifier(ComplexType complexType)
        {
            string ns = complexType.Namespace;
            switch (ns)
            {
                case "urn:SourceCode/SmartObjects/SmartObject":
                case "urn:SourceCode/SmartForms/View":
                case "urn:SourceCode/SmartForms/Form":
                    var guid = (complexType as ComplexType).GetMember<Property>("Guid");
                    if (guid != null && guid.Value != null && guid.Value is ValueRef && ((ValueRef)guid.Value).Value != null)
                    {
                        return Guid.Parse(((ValueRef)guid.Value).Value.ToString()).ToString();
                    }

                    break;

                case "urn:SourceCode/WebWorkflows":
                    var webWorkflowID = (complexType as ComplexType).GetMember<Property>("ID");
                    if (webWorkflowID != null && webWorkflowID.Value != null && webWorkflowID.Value is ValueRef && ((ValueRef)webWorkflowID.Value).Value != null)
                    {
                        int webWorkflowIDint = -1;

                        if (int.TryParse(((ValueRef)webWorkflowID.Value).Value.ToString(), out webWorkflowIDint))
                        {
                            return webWorkflowIDint.ToString();
                        }
                    }

                    break;

                case "urn:SourceCode/Workflows":
                    return complexType.Name;
            }

            return null;
        }

        /// <summary>
        /// Result of GetServiceObjectListType. None means the content type could not be read, so no
        /// list type is decided from it.
        /// </summary>
        private enum ListType
        {
            None = 0,
            DocumentLibrary = 1,
            List = 2,
        }
    }
}
