/*
 * Shows one SmartObject definition as a node in an object browser, with a context menu, child
 * nodes for its methods and drag data. The constructor stores the definition and a local/server
 * flag, then InitializeItem derives the node's text, image, AllowDrag and AllowQuery from them.
 * Expanding the node builds a client SmartObject from the definition's XML and adds up to two
 * child roots, one for single methods and one for list methods. The menu verbs refresh the
 * definition from a project or a server, copy a server definition into a project file, or delete
 * it from the server. After any change to soDefinition, InitializeItem must run again so the
 * display and flags match.
 */
using System;
using System.ComponentModel.Design;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Client;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Framework.Runtime;
using System.IO;
using SourceCode.Framework.Configuration;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.Plugins;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.EnvironmentSettings;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Authoring;
using Process = SourceCode.Workflow.Authoring.Process;
using SourceCode.Workflow.Plugins.Properties;
using SourceCode.Workflow.VisualDesigners.WizardHost;
namespace SourceCode.Workflow.Plugins.SmartObjectBrowser.PreviousVersion
{
    /// <summary>
    /// Node for one definition. When LocalSmartObject is false the definition comes from a server
    /// reached through SOEnvironmentField's connection string, and save-to-project and delete are
    /// offered. When it is true, refresh looks up the definition among project files instead.
    /// </summary>
    public class SmartObjectBrowserSmartObjectItem : EnvironmentPluginField
    {
        /// <summary>
        /// Signature of the event raised at the end of QueryMenu, after this node's own verbs are
        /// added, so handlers can add to or inspect e.Verbs.
        /// </summary>
        public delegate void QueryMenuExecutingHandler(QueryMenuEventArgs e);
        /// <summary>
        /// Signature of the event raised at the end of OnLoadItems, whether or not any child roots
        /// were added.
        /// </summary>
        public delegate void OnLoadItemsExecutingHandler(SmartObjectBrowserSmartObjectItem smartObjectItem);

        private SmartObjectDefinition _sodefinition = null;
        /// <summary>
        /// Copied onto each child root in OnLoadItems, and it decides which source
        /// RefeshSmartObjectDefinition reads from.
        /// </summary>
        private bool _localSmartObject = false;

        /// <summary>
        /// InitializeItem runs last because it reads soDefinition and the plugin context. The
        /// definition must therefore be set, and not null, before that call.
        /// </summary>
        public SmartObjectBrowserSmartObjectItem(ObjectBrowserPlugin plugin, SmartObjectField environmentfield, SmartObjectDefinition smartobjectdefinition, bool localSmartObject)
            : base(plugin, environmentfield)
        {
            soDefinition = smartobjectdefinition;
            LocalSmartObject = localSmartObject;
            InitializeItem();
        }

        /// <summary>
        /// Casts the base class's field back to the SmartObjectField type the constructor accepts.
        /// Its ConnectionString is used by server refresh and delete, and the field itself is
        /// handed to the child roots.
        /// </summary>
        public SmartObjectField SOEnvironmentField
        {
            get { return (SmartObjectField)EnvironmentFieldInstance; }
        }

        /// <summary>
        /// Only this class replaces the definition, in RefeshSmartObjectDefinition. Every
        /// replacement is followed there by InitializeItem.
        /// </summary>
        public SmartObjectDefinition soDefinition
        {
            get
            {
                return _sodefinition;
            }
            private set
            {
                _sodefinition = value;
            }
        }

        /// <summary>
        /// The constructor sets this flag, and OnLoadItems passes its value on to the child method
        /// roots.
        /// </summary>
        internal bool LocalSmartObject
        {
            get { return _localSmartObject; }
            set { _localSmartObject = value; }
        }

        /// <summary>
        /// Each get builds a new part. It returns null when there is no environment field, and
        /// GetDragDataObject tests for that case before using it.
        /// </summary>
        public ArtifactLibraryFieldPart EnvironmentFieldPart
        {
            get
            {
                ArtifactLibraryFieldPart environment = null;
                if (EnvironmentFieldInstance != null)
                {
                    environment = new ArtifactLibraryFieldPart(EnvironmentFieldInstance);
                }
                return environment;
            }
        }

        /// <summary>
        /// Each get creates a new client server object and builds a new SmartObject from the
        /// current definition's XML. Callers that need it more than once, like OnLoadItems, store
        /// it in a local first.
        /// </summary>
        public SourceCode.SmartObjects.Client.SmartObject SmartObject
        {
            get
            {
                SmartObjectClientServer soserver = new SmartObjectClientServer();
                return soserver.GetSmartObjectFromDefinition(soDefinition.ToXml());
            }
        }

        /// <summary>
        /// Refresh is always offered. Save-to-project and delete are added only for server
        /// definitions. For example, with projects A and B open the verbs are Refresh, the save
        /// submenu header, A, B and Delete. With one project they are Refresh, Save and Delete.
        /// </summary>
        public override void QueryMenu(QueryMenuEventArgs e)
        {
            e.Verbs.Add(new ObjectBrowserVerb(Resources.MenuItemText_Refresh, new EventHandler(RefreshClick)));
            if (!LocalSmartObject)
            {
                // With no site, no environment or zero projects, no save verb is added, but delete
                // is still offered.
                if (ObjectBrowserPlugin.Site != null)
                {
                    IEnvironment environment = ObjectBrowserPlugin.Site.GetService(typeof(IEnvironment)) as IEnvironment;
                    if (environment != null && environment.Projects.Count > 0)
                    {
                        if (environment.Projects.Count > 1)
                        {
                            // The header carries the dynamic submenu command id instead of a
                            // handler. Each project verb in the dynamic group calls
                            // SaveToLocalClick, which finds the target project by comparing the
                            // verb's Text with the project names.
                            e.Verbs.Add(new ObjectBrowserVerb(Resources.MenuItemText_SaveToLocal, StandardCommandIdentifiers.ObjectBrowserDynamicSubMenu));
                            foreach (IProject project in environment.Projects)
                            {
                                e.Verbs.Add(new ObjectBrowserVerb(project.Name, new EventHandler(SaveToLocalClick), ObjectBrowserVerbGroups.Dynamic));
                            }
                        }
                        else
                        {
                            // With exactly one project, SaveToLocalClick uses Projects[0] and
                            // ignores the sender.
                            e.Verbs.Add(new ObjectBrowserVerb(Resources.MenuItemText_SaveToLocal, new EventHandler(SaveToLocalClick)));
                        }
                    }
                }
                e.Verbs.Add(new ObjectBrowserVerb(Resources.MenuItemText_DeleteSO, new EventHandler(DeleteSOClick)));
            }
            if (QueryMenuExecuting != null) QueryMenuExecuting(e);
        }
        /// <summary>
        /// Child nodes are built only when InitializeItem allowed querying and the context is a
        /// Process or the other accepted context type. In every other case the node stays without
        /// method children.
        /// </summary>
        protected override void OnLoadItems()
        {
            if (AllowQuery)
            {
                if ((ObjectBrowserPlugin.Context != null) && (ObjectBrowserPlugin.Context is Process || ObjectBrowserPlugin.Context is K2Object))
                {
                    SmartObject smartObject = null;
                    try
                    {
                        // Read once into a local, because every read of the property builds a new
                        // object from the definition XML.
                        smartObject = SmartObject;
                        //Handle single methods
                        if (smartObject.Methods.Count > 0)
                        {
                            // Each child root receives the whole method collection, the
                            // environment field and the local flag. An empty collection adds no
                            // root.
                            SmartObjectBrowserSingleMethodRootItem singleMethodRootItem = new SmartObjectBrowserSingleMethodRootItem(ObjectBrowserPlugin, SOEnvironmentField, smartObject.Methods);
                            singleMethodRootItem.LocalSmartObject = _localSmartObject;
                            Items.Add(singleMethodRootItem);
                        }

                        //Load list methods
                        if (smartObject.ListMethods.Count > 0)
                        {
                            SmartObjectBrowserListMethodRootItem listMethodRootItem = new SmartObjectBrowserListMethodRootItem(ObjectBrowserPlugin, SOEnvironmentField, smartObject.ListMethods);
                            listMethodRootItem.LocalSmartObject = _localSmartObject;
                            Items.Add(listMethodRootItem);
                        }
                    }
                    catch (Exception ex)
                    {
                        ModalWindow.ShowMessage(ObjectBrowserPlugin.WindowHandle, ModalWindowIconTypes.Error, Resources.MessageBoxTitle_General, ex.Message, ModalWindowButtonTypes.OK);
                    }
                    finally
                    {
                        smartObject = null;
                    }
                }
            }
            // Fires even when AllowQuery is false or the context type did not match.
            if (OnLoadItemsExecuting != null) OnLoadItemsExecuting(this);
        }

        public event QueryMenuExecutingHandler QueryMenuExecuting;
        public event OnLoadItemsExecutingHandler OnLoadItemsExecuting;

        public override string DragDataFormat
        {
            get { return ClipBoardFormats.CF_PersistableObjectFormat; }
        }
        public override object DragData
        {
            get { return GetDragDataObject(); }
        }

        /// <summary>
        /// Derives display and permission state from the definition and the context. For example,
        /// an inconsistent definition shown as "Customer" gets the text "Customer(Error:
        /// Inconsistent)", the error image, and both AllowDrag and AllowQuery set to false. A null
        /// context disables both flags for any definition.
        /// </summary>
        private void InitializeItem()
        {
            string imageKey = "SmartObjectItems";
            string inconsisText = string.Empty;
            if (soDefinition.Inconsistent)
            {
                imageKey = "SmartObjectItemsError";
                inconsisText = "(Error: Inconsistent)";
            }
            // The suffix is appended with no separator. For a consistent definition it is empty,
            // so the text is just the display name.
            Text = this.soDefinition.Metadata.DisplayName + inconsisText;
            Image = ObjectBrowserPlugin.Images[imageKey];
            if (ObjectBrowserPlugin.Context != null)
            {
                AllowDrag = !soDefinition.Inconsistent;
                // When the context is itself a definition, dragging is still allowed for a
                // consistent item, but method children are never loaded.
                if (ObjectBrowserPlugin.Context is SmartObjectDefinition)
                {
                    AllowQuery = false;
                }
                else
                {
                    AllowQuery = !soDefinition.Inconsistent;
                }
            }
            else
            {
                AllowDrag = false;
                AllowQuery = false;
            }
        }
        /// <summary>
        /// Returns null when dragging is not allowed. When the context is a definition, the
        /// definition is wrapped in a field part and serialized. In other contexts, a field part
        /// for the client SmartObject is used, with its server taken from this item's environment
        /// field or from the environment's default.
        /// </summary>
        private object GetDragDataObject()
        {
            MemoryStream ms = null;
            if (AllowDrag)
            {
                if (ObjectBrowserPlugin.Context is SmartObjectDefinition)
                {
                    SmartDefinitionFieldPart sdfp = new SmartDefinitionFieldPart();
                    sdfp.InternalText = soDefinition.Metadata.DisplayName;
                    sdfp.Data = soDefinition;
                    SerializationInfoProvider serinfoprovider = new SerializationInfoProvider();
                    if (ms == null) ms = new MemoryStream();
                    // The serializer writes the wrapped definition into the stream, which is
                    // returned as the drag data.
                    serinfoprovider.Save(sdfp, ms);
                }
                else
                {
                    SmartObjectFieldPart sofp = new SmartObjectFieldPart(SmartObject);
                    if (EnvironmentFieldPart != null)
                    {
                        sofp.Server = new K2Field(new K2FieldPart[] { EnvironmentFieldPart });
                    }
                    else
                    {
                        // Fallback when this item has no environment field: use the current
                        // environment's default SmartObject field. If there is none, Server stays
                        // unset.
                        SourceCode.EnvironmentSettings.Client.EnvironmentField o = EnvironmentPlugin.EnvironmentSettingsManager.CurrentEnvironment.GetDefaultField(typeof(SourceCode.Workflow.Design.EnvironmentSettings.SmartObjectField));
                        if (o != null) sofp.Server = new K2Field(new K2FieldPart[] { new ArtifactLibraryFieldPart(o) });
                    }
                    ms = sofp.CloneToStream() as MemoryStream;
                }
            }
            return ms;
        }
        /// <summary>
        /// The definition is reloaded first so InitializeItem sees the new data. The children are
        /// then cleared so the next load rebuilds them from the new definition and not the old one.
        /// </summary>
        private void RefreshClick(object sender, EventArgs e)
        {
            RefeshSmartObjectDefinition();
            Items.Clear();
            Refresh();
        }
        /// <summary>
        /// Local items take the context definition directly, or search the matching project's
        /// definition files by Guid. The project comes from the Process context or, failing that,
        /// the environment's first project. Server items fetch the definition by Guid over the
        /// field's connection string. Exceptions are rethrown to the caller.
        /// </summary>
        private void RefeshSmartObjectDefinition()
        {
            if (LocalSmartObject)
            {
                if (ObjectBrowserPlugin.Context is SmartObjectDefinition)
                {
                    soDefinition = (SmartObjectDefinition)ObjectBrowserPlugin.Context;
                }
                else
                {
                    IProject project = null;
                    if (ObjectBrowserPlugin.Context is Process && (ObjectBrowserPlugin.Context as Process).Project != null)
                    {
                        project = (ObjectBrowserPlugin.Context as Process).Project;
                    }
                    else if (ObjectBrowserPlugin.Context is SmartObjectDefinition)
                    {
                        project = (ObjectBrowserPlugin.Context as SmartObjectDefinition).Project as IProject;
                    }
                    else
                    {
                        // Fallback when the context gives no project: the first project of the
                        // environment. With no environment or no projects, the definition is left
                        // unchanged.
                        IEnvironment environment = ObjectBrowserPlugin.GetService(typeof(IEnvironment)) as IEnvironment;
                        if (environment != null && environment.Projects.Count > 0)
                        {
                            project = environment.Projects[0];
                        }
                    }

                    if (project != null)
                    {
                        // The match is by Guid. The search stops at the first match, and
                        // InitializeItem and Refresh below run in either case.
                        foreach (SmartObjectDefinition sod in project.FindFilesOfType<SmartObjectDefinition>(true))
                        {
                            if (sod.Guid == soDefinition.Guid)
                            {
                                soDefinition = sod;
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                SourceCode.Workflow.Common.HostedServers.SmartObjects soService = null;
                try
                {
                    soService = new SourceCode.Workflow.Common.HostedServers.SmartObjects(SOEnvironmentField.ConnectionString);
                    soDefinition = soService.GetSmartObjectDefinition(soDefinition.Guid, false);
                }
                catch (Exception x)
                {
                    throw x;
                }
                finally
                {
                    // The server client is disposed whether or not the fetch succeeded.
                    if (soService != null)
                    {
                        soService.Dispose();
                        soService = null;
                    }
                }
            }
            // Must follow any replacement so the text, image, AllowDrag and AllowQuery reflect the
            // new definition.
            InitializeItem();
            Refresh();
        }

        /// <summary>
        /// Copies this server definition into a project as a .sodx file named after its display
        /// name. If any execution block uses the workflow or reporting service instance, the user
        /// is warned, and the file is saved with Excluded set. Cancelling a warning or an overwrite
        /// prompt skips the save. Every error, including a missing project, ends in the outer
        /// catch.
        /// </summary>
        private void SaveToLocalClick(object sender, EventArgs e)
        {
            try
            {
                bool saveToLocal = true;
                bool setToExcluded = false;
                SourceCode.Workflow.Design.SmartObjectServices.WorkflowReportingService reportingService = new SourceCode.Workflow.Design.SmartObjectServices.WorkflowReportingService();
                SourceCode.Workflow.Design.SmartObjectServices.WorkflowService workflowService = new SourceCode.Workflow.Design.SmartObjectServices.WorkflowService();
                bool reportingServiceFound = false;
                bool workFlowServiceFound = false;
                string reportingServiceName = string.Empty;
                string workFlowServiceName = string.Empty;
                try
                {
                    foreach (SmartMethodDefinition smartMethod in soDefinition.Methods)
                    {
                        foreach (ExecutionBlock exBlock in smartMethod.ExecutionBlocks)
                        {
                            // Every execution block of every method is checked. When several
                            // blocks match, the last one found supplies the service name used in
                            // the warning.
                            if (exBlock.ServiceInstance.Guid == reportingService.ServiceInstanceGuid)
                            {
                                reportingServiceFound = true;
                                reportingServiceName = exBlock.ServiceInstance.ServiceType;
                            }
                            if (exBlock.ServiceInstance.Guid == workflowService.ServiceInstanceGuid)
                            {
                                workFlowServiceFound = true;
                                workFlowServiceName = exBlock.ServiceInstance.ServiceType;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    reportingService = null;
                    workflowService = null;
                }
                // For example, a definition using only the workflow service shows one warning.
                // Choosing OK saves it as excluded, and choosing Cancel saves nothing. Both
                // warnings are shown when both services are used, and one Cancel is enough to stop
                // the save.
                if (workFlowServiceFound)
                {
                    if (ModalWindow.ShowMessage(ObjectBrowserPlugin.WindowHandle, ModalWindowIconTypes.Warning, Resources.MessageBoxTitle_General, string.Format(Resources.WorkflowSmartObjectService_SaveToLocal_Warning, workFlowServiceName, soDefinition.Metadata.DisplayName), ModalWindowButtonTypes.OK, ModalWindowButtonTypes.Cancel) == ModalWindowButtonTypes.Cancel)
                    {
                        saveToLocal = false;
                    }
                    setToExcluded = true;
                }
                if (reportingServiceFound)
                {
                    if (ModalWindow.ShowMessage(ObjectBrowserPlugin.WindowHandle, ModalWindowIconTypes.Warning, Resources.MessageBoxTitle_General, string.Format(Resources.WorkflowSmartObjectService_SaveToLocal_Warning, reportingServiceName, soDefinition.Metadata.DisplayName), ModalWindowButtonTypes.OK, ModalWindowButtonTypes.Cancel) == ModalWindowButtonTypes.Cancel)
                    {
                        saveToLocal = false;
                    }
                    setToExcluded = true;
                }

                if (saveToLocal)
                {
                    IProject project = null;
                    IEnvironment environment = ObjectBrowserPlugin.Site.GetService(typeof(IEnvironment)) as IEnvironment;
                    if (environment != null)
                    {
                        // With one project it is used regardless of which verb was clicked.
                        // Otherwise the clicked verb's Text must equal a project name.
                        if (environment.Projects.Count > 0 && environment.Projects.Count == 1)
                        {
                            project = environment.Projects[0];
                        }
                        else
                        {
                            DesignerVerb verb = sender as DesignerVerb;
                            foreach (IProject p in environment.Projects)
                            {
                                if (p.Name.Equals(verb.Text))
                                {
                                    project = p;
                                    break;
                                }
                            }
                        }
                    }

                    // Reached when there is no environment or no project name matches the verb.
                    // The outer catch shows the exception's message.
                    if (project == null)
                    {
                        throw new MissingServiceException(typeof(IProject));
                    }

                    IProjectFile pfile = project.CreateNewFile();
                    pfile.FileName = soDefinition.Metadata.DisplayName + ".sodx";
                    bool isMasterFile = false;
                    // For a new name, an empty file is created on disk if absent before the file
                    // is added, so the project entry has a backing file. For an existing name, the
                    // user is asked to confirm overwriting it.
                    if (!project.Files.Contains(pfile))
                    {
                        if (!File.Exists(Path.Combine(project.FolderPath, pfile.FileName)))
                        {
                            using (FileStream fs = File.Create(Path.Combine(project.FolderPath, pfile.FileName))) { }
                        }
                        project.Files.Add(pfile);
                    }
                    else
                    {
                        if (ModalWindow.ShowMessage(ObjectBrowserPlugin.WindowHandle, Resources.MessageBoxTitle_General, string.Format(Resources.SmartObjectExistOverrideQuestion, pfile.Name), ModalWindowButtonTypes.OK, ModalWindowButtonTypes.Cancel) == ModalWindowButtonTypes.OK)
                        {
                            // An open editor window for the file is closed before its content is
                            // replaced below.
                            if (project.Files[pfile.FileName].IsOpen)
                            {
                                IDocumentService svc = project.GetService(typeof(IDocumentService)) as IDocumentService;
                                if (svc != null)
                                {
                                    svc.CloseWindow(project.Files[pfile.FileName].FullFileName, false);
                                }
                            }
                        }
                        else
                        {
                            saveToLocal = false;
                        }
                    }
                    if (saveToLocal)
                    {
                        // Reloads from the server first, so the file receives the latest
                        // definition and not the one loaded when the node was built.
                        RefeshSmartObjectDefinition();
                        using (SerializationInfoProvider serlinfoprovider = new SerializationInfoProvider())
                        {
                            using (MemoryStream ms = new MemoryStream())
                            {
                                // The stream is rewound after writing because Load reads from the
                                // current position. Without the Seek it would start at the end of
                                // the data.
                                serlinfoprovider.Save(soDefinition, ms);
                                ms.Seek(0, SeekOrigin.Begin);
                                project.Files[pfile.FileName].Content = serlinfoprovider.Load(ms);
                            }
                        }
                        (project.Files[pfile.FileName].Content as SmartObjectDefinition).AddDeploymentCategory(GetCategoryFromParentItem(Parent));
                        project.Files[pfile.FileName].Excluded = setToExcluded;
                        project.Files[pfile.FileName].Save();
                        isMasterFile = true;
                    }
                    if (isMasterFile)
                    {
                        // Only the local-item roots are refreshed, so the new or overwritten file
                        // shows up under them.
                        foreach (IObjectBrowserItem smartobjectitem in ObjectBrowserPlugin.RootItem.Items)
                        {
                            if (smartobjectitem is SmartObjectBrowserLocalItem)
                            {
                                smartobjectitem.Refresh();
                            }
                        }
                    }
                }
            }
            catch (Exception x)
            {
                // Duplicate names get their own message, and any other exception shows its own
                // text.
                if (x is DuplicateNameException)
                {
                    ModalWindow.ShowMessage(ObjectBrowserPlugin.WindowHandle, ModalWindowIconTypes.Error, Resources.MessageBoxTitle_General, Resources.SmartObjectBrowserItem_DuplicateName, ModalWindowButtonTypes.OK);
                }
                else
                {
                    ModalWindow.ShowMessage(ObjectBrowserPlugin.WindowHandle, ModalWindowIconTypes.Error, Resources.MessageBoxTitle_General, x.Message, ModalWindowButtonTypes.OK);
                }
            }
        }

        /// <summary>
        /// Asks for confirmation, then deletes the definition on the server by Guid. Dependency and
        /// other errors are shown in a message box. After OK the parent is refreshed whether or not
        /// the delete succeeded, and Cancel changes nothing.
        /// </summary>
        private void DeleteSOClick(object sender, EventArgs e)
        {
            string confirmDeleteMessage = string.Format("Are you sure you want to remove the SmartObject {0}?", this.soDefinition.Metadata.DisplayName);
            string detailMessage = string.Empty;

            if (soDefinition.Associations.Count > 0)
            {
                // For example, with two associations the question gets a warning prefix, and the
                // detail text has a header line plus one line per association naming it and its
                // SmartObject.
                confirmDeleteMessage = string.Format("There are Association(s) linked to this SmartObject. {0}", confirmDeleteMessage);
                detailMessage = "Assocations:\n";
                foreach (AssociationDefinition associationDefiniton in soDefinition.Associations)
                {
                    detailMessage += string.Format("Association {0} used on SmartObject {1}.\n", associationDefiniton.Name, associationDefiniton.SmartObjectName);
                }
            }
            if (ModalWindow.ShowMessage(ObjectBrowserPlugin.WindowHandle, ModalWindowIconTypes.Question, Resources.MessageBoxTitle_General, confirmDeleteMessage, detailMessage, ModalWindowButtonTypes.OK, ModalWindowButtonTypes.Cancel) == ModalWindowButtonTypes.OK)
            {
                SourceCode.Workflow.Common.HostedServers.SmartObjects smartObjects = null;
                try
                {
                    smartObjects = new SourceCode.Workflow.Common.HostedServers.SmartObjects(SOEnvironmentField.ConnectionString);
                    smartObjects.DeleteSmartObject(soDefinition.Guid);
                }
                catch (SourceCode.SmartObjects.Management.DependancyException dex)
                {
                    ModalWindow.ShowMessage(ObjectBrowserPlugin.WindowHandle, ModalWindowIconTypes.Error, Resources.MessageBoxTitle_General, dex.Message, ModalWindowButtonTypes.OK);
                }
                catch (Exception ex)
                {
                    ModalWindow.ShowMessage(ObjectBrowserPlugin.WindowHandle, ModalWindowIconTypes.Error, Resources.MessageBoxTitle_General, ex.Message, ModalWindowButtonTypes.OK);
                }
                finally
                {
                    if (smartObjects != null)
                    {
                        // The server client is disposed on every path after the delete attempt.
                        smartObjects.Dispose();
                        smartObjects = null;
                    }
                }
                Parent.Refresh();
            }
        }

        /// <summary>
        /// Walks up the chain of category nodes, joining their texts with backslashes from the top
        /// down. For example, "Sales" under "Finance" under a non-category root gives
        /// "Finance\Sales". A node that is not a category, including null, returns empty and ends
        /// the recursion.
        /// </summary>
        private string GetCategoryFromParentItem(ObjectBrowserItem item)
        {
            string category = string.Empty;
            if (item is SmartObjectBrowserCategoryItem)
            {
                string parentcate = GetCategoryFromParentItem(item.Parent);
                if (string.IsNullOrEmpty(parentcate))
                {
                    category = item.Text;
                }
                else
                {
                    category = string.Format(@"{0}\{1}", parentcate, item.Text);
                }
            }
            return category;
        }
    }
}
