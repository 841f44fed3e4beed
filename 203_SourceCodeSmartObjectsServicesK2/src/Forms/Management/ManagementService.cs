/*
 * Provides broker methods that copy, delete, read and list forms and views, along with their
 * parameters. Each call gets a FormsManager from GetBaseAPIServer and wraps its Connection in a
 * using block, so the connection is disposed when that call returns. To copy, the method reads the
 * definition XML, clones it into authoring objects under a new name, and deploys it to the folder
 * that a separate category ManagementService resolves from the category id. Read results are
 * converted into SmartFormInfo, SmartViewInfo and the parameter types, and creator and modifier
 * display names are resolved through CacheClient.UserRoleManager.
 */
namespace SourceCode.SmartObjects.Services.K2Management.Forms.Management
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;

    using SourceCode.SmartObjects.Services.K2Management.Extensions;
    using SourceCode.SmartObjects.Services.K2Management.Model.Cache;
    using SourceCode.SmartObjects.Services.K2Management.Forms.Management;
    using SourceCode.SmartObjects.Services.K2Management.Attributes;
    using SourceCode.SmartObjects.Services.K2Management.Properties;

    using SourceCode.Forms.Design;
    using SourceCode.Forms.Management;
    using SourceCode.Forms.Management.Filters;
    using SourceCode.HostClientAPI;
    using SourceCode.SmartObjects.Services.K2Management.Categories.Client;
    using SourceCode.Xml;
    using K2Management;

    public class ManagementService : K2ManagementServer<FormsManager>
    {
        public ManagementService(BrokerBase brokerBase)
            : base(brokerBase)
        {
        }

        /// <summary>
        /// Copies a form together with each view its definition lists. The views and the form are
        /// cloned in one shared CloningContext and deployed in a single call, and the method
        /// returns the new form's Guid. If the display name already exists in the target category,
        /// it throws before anything is loaded or cloned.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
        public Guid CopyForm(Guid FormGuid, string NewDisplayName, int CategoryId)
        {
            var formManager = this.GetBaseAPIServer();
            using (formManager.Connection)
            {
                if (new SourceCode.Forms.Utilities.FormsHelper(formManager.Connection).DoesFormDisplayNameExistInCategory(NewDisplayName, CategoryId))
                {
                    throw new Exception(String.Format(Resources.errorNameExistsInTargetCategory, "Form", NewDisplayName));
                }

                using (var form = DefinitionUtility.LoadForm(formManager.Connection, formManager.GetFormDefinition(FormGuid)))
                {
                    using (var cloningcontext = new SourceCode.Framework.CloningContext())
                    {
                        // Walks the form definition XML element by element. Each Item element with
                        // a ViewID attribute names a view to clone. Item elements without that
                        // attribute are skipped.
                        using (XmlReader reader = formManager.GetFormDefinition(FormGuid).CreateXmlReader())
                        {
                            var definitions = new SourceCode.Forms.Authoring.Definitions();
                            while (reader.Read())
                            {
                                if (reader.NodeType == XmlNodeType.Element)
                                {
                                    if (reader.Name.Equals("Item") && reader.AttributeCount > 0)
                                    {
                                        var sId = reader.GetAttribute("ViewID");
                                        if (sId != null)
                                        {
                                            // new Guid throws a FormatException if the ViewID
                                            // attribute is not a valid Guid string, and the whole
                                            // copy stops.
                                            var viewId = new Guid(sId);
                                            // The source view's Name is passed as the display name
                                            // of its copy. GetClonedView still gives the copy a
                                            // Name from GetUniqueViewName.
                                            var oldName = formManager.GetView(viewId).Name;
                                            var definition = GetClonedView(viewId, oldName, cloningcontext, formManager);
                                            definitions.Add(definition);
                                        }
                                    }
                                }
                            }

                            // The form is cloned after all its views, in the same context passed
                            // to CloneInContext. It is added last, so one XML document from
                            // definitions.ToXml carries everything to Deploy.
                            var definitionClone = GetClonedForm(FormGuid, NewDisplayName, cloningcontext, formManager);
                            definitions.Add(definitionClone);
                            // The category id is turned into a folder by a category
                            // ManagementService on the same broker. The folder's full name is the
                            // location passed to Deploy.
                            var categoryManager = new SourceCode.SmartObjects.Services.K2Management.Categories.Client.ManagementService(this.BrokerBase).GetCategoryManager(false);
                            var folder = categoryManager.VerifyCategory(CategoryId);
                            formManager.Deploy(definitions.ToXml(), categoryManager.GetFullName(folder));

                            return definitionClone.Guid;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies one view by itself and returns the deployed copy's Guid. Passing a null context
        /// makes GetClonedView use plain Clone. As in CopyForm, a display name that already exists
        /// in the target category throws before any cloning.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
        public Guid CopyView(Guid ViewGuid, string NewDisplayName, int CategoryId)
        {
            var formManager = this.GetBaseAPIServer();
            using (formManager.Connection)
            {
                if (new SourceCode.Forms.Utilities.FormsHelper(formManager.Connection).DoesViewDisplayNameExistInCategory(NewDisplayName, CategoryId))
                {
                    throw new Exception(String.Format(Resources.errorNameExistsInTargetCategory, "View", NewDisplayName));
                }

                // The clone is disposed when this block ends, so its Guid is read inside the block
                // before the method returns.
                using (var definitionCopy = this.GetClonedView(ViewGuid, NewDisplayName, null, formManager))
                {
                    var categoryManager = new SourceCode.SmartObjects.Services.K2Management.Categories.Client.ManagementService(this.BrokerBase).GetCategoryManager(false);
                    var folder = categoryManager.VerifyCategory(CategoryId);
                    formManager.Deploy(definitionCopy.ToXml(), categoryManager.GetFullName(folder));

                    return definitionCopy.Guid;
                }
            }
        }

        /// <summary>
        /// Deletes the form with the given Guid through FormsManager within the connection's using
        /// block. DeleteView below follows the same pattern for views.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
        public void DeleteForm(Guid objectGuid)
        {
            FormsManager formManager = this.GetBaseAPIServer();
            using (formManager.Connection)
            {
                formManager.DeleteForm(objectGuid);
            }
        }

        [AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
        public void DeleteView(Guid objectGuid)
        {
            FormsManager formManager = this.GetBaseAPIServer();
            using (formManager.Connection)
            {
                formManager.DeleteView(objectGuid);
            }
        }

        /// <summary>
        /// Returns null when GetForm gives no form info, because SmartFormInfo.Convert maps null to
        /// null.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
        public SmartFormInfo GetForm(Guid objectGuid)
        {
            FormsManager formManager = this.GetBaseAPIServer();
            using (formManager.Connection)
            {
                return SmartFormInfo.Convert(formManager.GetForm(objectGuid), this.CacheClient.UserRoleManager);
            }
        }

        /// <summary>
        /// Returns null, not an empty array, when the form is not found. ToArray runs the deferred
        /// parameter mapping while the connection is still open.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
        public FormParameter[] GetFormParameters(Guid objectGuid)
        {
            FormsManager formManager = this.GetBaseAPIServer();
            using (formManager.Connection)
            {
                FormInfo formInfo = formManager.GetForm(objectGuid);
                if (formInfo != null)
                {
                    return FormParameter.GetEnumerable(formInfo.Parameters).ToArray();
                }

                return null;
            }
        }

        /// <summary>
        /// With a category id, the method looks that category up, collects the Guids held by its
        /// form-type data entries, and loads those forms in one call. Without an id, it reads every
        /// form. ApplicationFormsOnly then keeps only forms whose IsApplication is true.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
        [AccessMethod(BrokerType.Workspace, AuthorizationInfo.Everyone)]
        public SmartFormInfo[] GetFormsForCategory(int? CategoryId = null, bool ApplicationFormsOnly = false)
        {
            IEnumerable<SmartFormInfo> forms;
            if (CategoryId != null)
            {

                var categoryService = new SourceCode.SmartObjects.Services.K2Management.Categories.Client.ManagementService(this.BrokerBase);

                // The explorer is queried with a one-element id list. SelectMany flattens every
                // form-type data entry of every returned category into a single sequence.
                var categories = categoryService.GetCategoryExplorer(true, new List<int>() { CategoryId.Value }).Categories;
                var formcategories = CategoryData.GetEnumerable(
                    categories
                    .SelectMany(c => c.DataList.Where(d => d.DataType == SourceCode.Categories.Client.CategoryServer.dataType.form), (c, d) => d), this.BrokerBase);

                // Each entry's Data must hold a Guid string, or new Guid throws. Select is lazy,
                // so the parsing happens only when the sequence is enumerated through LoadForms.
                var formids = formcategories.Select(cat => new Guid(cat.Data));
                // LoadForms calls the server before it returns, but the conversion to
                // SmartFormInfo waits until the ToArray at the end of this method.
                forms = this.LoadForms(formids);
            }
            else
            {
                FormsManager formManager = this.GetBaseAPIServer();
                using (formManager.Connection)
                {
                    // ToArray runs inside the using block, so this path holds a finished array
                    // before the connection closes.
                    forms = SmartFormInfo.GetEnumerable(formManager.GetForms().Forms, this.CacheClient.UserRoleManager).ToArray();
                }
            }

            // The filter applies to both paths. If no form is an application, the result is an
            // empty array rather than null.
            if (ApplicationFormsOnly)
            {
                forms = forms.Where(form => form.IsApplication);
            }

            return forms.ToArray();
        }

        /// <summary>
        /// Asks the server for application forms whose category path equals the argument, using an
        /// Equals filter wrapped in a Criteria. A null CategoryPath is passed into the filter
        /// unchanged. Results are converted and materialised before the connection closes.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
        [AccessMethod(BrokerType.Workspace, AuthorizationInfo.Everyone)]
        public SmartFormInfo[] GetApplicationFormsForCategory(string CategoryPath=null)
        {
            FormsManager formManager = this.GetBaseAPIServer<FormsManager>();
            using (formManager.Connection)
            {
                var categoryFilter = new Equals(new PropertyExpression(FilterProperty.CategoryPath), new ValueExpression(CategoryPath));
                var catPath = new Criteria(0, 0, categoryFilter);
                return SmartFormInfo.GetEnumerable(formManager.GetApplicationForms(catPath).Forms, this.CacheClient.UserRoleManager).ToArray();
            }
        }

        /// <summary>
        /// Throws ArgumentNullException for a null array. Entries with an empty Value are dropped,
        /// and the remaining Values are sent to GetForms as form names. Forms that match an entry
        /// come back newest first by that entry's CreatedAt.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
        [AccessMethod(BrokerType.Workspace, AuthorizationInfo.Everyone)]
        public SmartFormRecentItem[] GetFormsFromMostRecentApplications(Site.RecentItem[] RecentItemsWithApplicationName)
        {
            if (RecentItemsWithApplicationName == null)
            {
                throw new ArgumentNullException(nameof(RecentItemsWithApplicationName));
            }

            FormsManager formManager = this.GetBaseAPIServer();
            using (formManager.Connection)
            {
                // ToList is needed because the list is read twice: once for the names sent to
                // GetForms, and again as each loaded form looks up its entry. For example, Values
                // A, empty and B give the names A and B.
                var recentItems = RecentItemsWithApplicationName.Where(formItem => !string.IsNullOrEmpty(formItem.Value)).ToList();
                return SmartFormRecentItem
                    .GetEnumerable(formManager.GetForms(recentItems.Select(formItem => formItem.Value)).Forms, recentItems)
                    .OrderByDescending(item => item.CreatedAt).ToArray();
            }
        }

        /// <summary>
        /// Delegates to the internal overload and passes the cached user role manager. It returns
        /// null when the view does not exist.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
        public SmartViewInfo GetView(Guid objectGuid)
        {
            return this.GetView(objectGuid, this.CacheClient.UserRoleManager);
        }

        /// <summary>
        /// Mirrors GetFormParameters for views: it returns null for an unknown view and
        /// materialises the mapped parameters before the connection closes.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
        public ViewParameter[] GetViewParameters(Guid objectGuid)
        {
            FormsManager formManager = this.GetBaseAPIServer();
            using (formManager.Connection)
            {
                ViewInfo viewInfo = formManager.GetView(objectGuid);
                if (viewInfo != null)
                {
                    return ViewParameter.GetEnumerable(viewInfo.Parameters).ToArray();
                }

                return null;
            }
        }

        /// <summary>
        /// The caller supplies the cache used to resolve creator and modifier display names.
        /// </summary>
        internal SmartViewInfo GetView(Guid objectGuid, UserRoleManagerCache userRoleManagerCache)
        {
            FormsManager formManager = this.GetBaseAPIServer();
            using (formManager.Connection)
            {
                return SmartViewInfo.Convert(formManager.GetView(objectGuid), userRoleManagerCache);
            }
        }

        /// <summary>
        /// Loads the form definition and throws ArgumentException if it is null or empty. Otherwise
        /// it returns a copy ready to deploy. The clone uses CloneInContext when a context is given
        /// and plain Clone when it is not. DisplayName is the given text, while Name is what
        /// GetUniqueFormName derives from it.
        /// </summary>
        private SourceCode.Forms.Authoring.Form GetClonedForm(Guid formGuid, string newDisplayName, SourceCode.Framework.CloningContext cloningcontext, FormsManager server)
        {
            var definition = server.GetFormDefinition(formGuid);
            if (String.IsNullOrEmpty(definition))
            {
                throw new ArgumentException(String.Format(Resources.NoFormFound, formGuid));
            }
            else
            {
                // Only the template is disposed here. The returned clone belongs to the caller.
                using (var template = new SourceCode.Forms.Authoring.Form(definition))
                {
                    var cloned = cloningcontext == null ? (SourceCode.Forms.Authoring.Form)template.Clone() : template.CloneInContext<SourceCode.Forms.Authoring.Form>(cloningcontext);
                    cloned.DisplayName = newDisplayName;
                    cloned.Name = server.GetUniqueFormName(newDisplayName);
                    // If the control collection has an entry keyed by the clone's own Guid, that
                    // control takes the new Name. So do the ControlName property, the clone's Name
                    // and the control, which all share the value GetUniqueFormName returned.
                    if (cloned.Controls.Contains(cloned.Guid))
                    {
                        cloned.Controls[cloned.Guid].Name = cloned.Name;
                    }

                    cloned.Properties["ControlName"] = cloned.Name;
                    // The copy is always marked as a regular, user-modified item, whatever flags
                    // the source had.
                    cloned.IsInternal = false;
                    cloned.IsSystem = false;
                    cloned.IsUserModified = true;
                    return cloned;
                }
            }
        }

        /// <summary>
        /// Follows the same steps as GetClonedForm, but uses GetViewDefinition, NoViewFound and
        /// GetUniqueViewName. CopyView passes a null context here, and CopyForm passes its shared
        /// one.
        /// </summary>
        private SourceCode.Forms.Authoring.View GetClonedView(Guid viewGuid, string newDisplayName, SourceCode.Framework.CloningContext cloningcontext, FormsManager server)
        {
            var definition = server.GetViewDefinition(viewGuid);
            if (String.IsNullOrEmpty(definition))
            {
                throw new ArgumentException(String.Format(Resources.NoViewFound, viewGuid));
            }
            else
            {
                using (var template = new SourceCode.Forms.Authoring.View(definition))
                {
                    var cloned = cloningcontext == null ? (SourceCode.Forms.Authoring.View)template.Clone() : template.CloneInContext<SourceCode.Forms.Authoring.View>(cloningcontext);
                    cloned.DisplayName = newDisplayName;
                    cloned.Name = server.GetUniqueViewName(newDisplayName);
                    if (cloned.Controls.Contains(cloned.Guid))
                    {
                        cloned.Controls[cloned.Guid].Name = cloned.Name;
                    }

                    cloned.Properties["ControlName"] = cloned.Name;
                    cloned.IsInternal = false;
                    cloned.IsSystem = false;
                    cloned.IsUserModified = true;
                    return cloned;
                }
            }
        }

        /// <summary>
        /// Fetches the forms for all Guids in one GetForms call while the connection is open. The
        /// returned sequence is converted only as the caller enumerates it.
        /// </summary>
        private IEnumerable<SmartFormInfo> LoadForms(IEnumerable<Guid> formIds)
        {
            FormsManager formManager = this.GetBaseAPIServer();
            using (formManager.Connection)
            {
                return SmartFormInfo.GetEnumerable(formManager.GetForms(formIds).Forms, this.CacheClient.UserRoleManager);
            }
        }
    }
}
