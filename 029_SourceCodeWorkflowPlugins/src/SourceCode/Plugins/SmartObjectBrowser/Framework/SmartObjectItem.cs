/*
 * Represents a whole SmartObject definition as an object browser node and runs the refresh,
 * save-to-local and delete actions on it. The constructor marks an inconsistent definition with an
 * error icon and a text suffix. For a local item it listens to the definition's property changes
 * so that a rename updates the node text. The context menu always offers refresh, and for server
 * items it also offers save-to-local and delete. Each verb handler calls a protected virtual
 * method that subclasses may override. Save-to-local warns about workflow and reporting service
 * dependencies, writes a freshly reloaded copy of the definition into a .sodx project file, and
 * refreshes the local branches of the tree.
 */
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Common.HostedServers;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Design.SmartObjectServices;
using SourceCode.Workflow.Plugins;
using SourceCode.Workflow.Plugins.EnvironmentSettings;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.SmartObjectBrowser.Framework.Resources;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Management;
using System;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;

namespace SourceCode.Plugins.SmartObjectBrowser.Framework
{
    public abstract class SmartObjectItem : EnvironmentPluginField
    {
        /// <summary>
        /// The definition shown by this node. A refresh can replace it with a newly fetched
        /// instance.
        /// </summary>
        private SmartObjectDefinition _sodefinition;
        private bool _localSmartObject;
        public SmartObjectItem(ObjectBrowserPlugin plugin, SmartObjectField environmentfield, SmartObjectDefinition smartobjectdefinition, bool localSmartObject)
            : base(plugin, environmentfield)
        {
            // The definition must be assigned before LocalSmartObject, because that setter
            // subscribes to or unsubscribes from the definition's event and would throw on a null
            // definition.
            soDefinition = smartobjectdefinition;
            LocalSmartObject = localSmartObject;
            string image = "SmartObjectItems";
            string error = string.Empty;
            // For example, an inconsistent definition named "Customer" is shown as
            // "Customer(Error: Inconsistent)" with the error icon, because the suffix is appended
            // with no space.
            if (soDefinition.Inconsistent)
            {
                image = "SmartObjectItemsError";
                error = "(Error: Inconsistent)";
            }
            Text = soDefinition.Metadata.DisplayName + error;
            Image = ObjectBrowserPlugin.Images[image];
            AllowDrag = false;
            AllowQuery = false;
        }

        /// <summary>
        /// Only a DisplayName change updates the node. The new value is cast to string, so the text
        /// follows renames made to a local definition.
        /// </summary>
        private void soDefinition_AnyItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("DisplayName"))
            {
                Text = (string)e.NewValue;
            }
        }

        public SmartObjectField SOEnvironmentField
        {
            get
            {
                return EnvironmentFieldInstance as SmartObjectField;
            }
        }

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
        public bool LocalSmartObject
        {
            get
            {
                return _localSmartObject;
            }
            private set
            {
                _localSmartObject = value;
                // A local definition can be edited in the project, so the node tracks its renames.
                // A server item uses the remove branch instead.
                if (value)
                {
                    soDefinition.AnyItemPropertyChanged += soDefinition_AnyItemPropertyChanged;
                }
                else
                {
                    soDefinition.AnyItemPropertyChanged -= soDefinition_AnyItemPropertyChanged;
                }
            }
        }

        public ArtifactLibraryFieldPart EnvironmentFieldPart
        {
            get
            {
                ArtifactLibraryFieldPart field = null;
                if (EnvironmentFieldInstance != null)
                    field = new ArtifactLibraryFieldPart(EnvironmentFieldInstance);

                return field;
            }
        }

        /// <summary>
        /// Each read creates a new client server object and builds a SmartObject from the
        /// definition's XML.
        /// </summary>
        public SmartObject SmartObject
        {
            get
            {
                var soClientServer = new SmartObjectClientServer();
                return soClientServer.GetSmartObjectFromDefinition(soDefinition.ToXml());
            }
        }

        public override void QueryMenu(QueryMenuEventArgs e)
        {
            // Refresh is added first for every item. The remaining verbs are offered only for
            // items that come from the server.
            e.Verbs.Add(new ObjectBrowserVerb(Resource.MenuItemText_Refresh, new EventHandler(RefreshClick)));

            if (!LocalSmartObject)
            {

                if (AllowSaveToLocal && ObjectBrowserPlugin.Site != null)
                {
                    // The save verb is offered only when the site provides an environment with at
                    // least one open project.
                    IEnvironment environment = ObjectBrowserPlugin.Site.GetService(typeof(IEnvironment)) as IEnvironment;
                    if (environment != null && environment.Projects.Count > 0)
                    {
                        // With several projects, a header verb opens a dynamic submenu with one
                        // entry per project, each showing the project name. For example, projects
                        // "A" and "B" give two entries. The save handler later matches the clicked
                        // verb's Text against the project names.
                        if (environment.Projects.Count > 1)
                        {
                            e.Verbs.Add(new ObjectBrowserVerb(Resource.MenuItemText_SaveToLocal, StandardCommandIdentifiers.ObjectBrowserDynamicSubMenu));
                            foreach (IProject project in environment.Projects)
                            {
                                e.Verbs.Add(new ObjectBrowserVerb(project.Name, new EventHandler(SaveToLocalClick), ObjectBrowserVerbGroups.Dynamic));
                            }
                        }
                        else
                        {
                            e.Verbs.Add(new ObjectBrowserVerb(Resource.MenuItemText_SaveToLocal, new EventHandler(SaveToLocalClick)));
                        }
                    }
                }

                // Delete removes the SmartObject from the server, so it is never offered for a
                // local item.
                e.Verbs.Add(new ObjectBrowserVerb(Resource.MenuItemText_DeleteSO, new EventHandler(DeleteSOClick)));
            }
        }

        public override string DragDataFormat
        {
            get { return ClipBoardFormats.CF_PersistableObjectFormat; }
        }

        protected override void Dispose(bool disposing)
        {
            // The handler is detached before the reference is cleared, so the definition's event
            // no longer points back to this disposed node.
            if (_sodefinition != null)
            {
                _sodefinition.AnyItemPropertyChanged -= soDefinition_AnyItemPropertyChanged;
                _sodefinition = null;
            }

            base.Dispose(disposing);
        }

        public override string Description
        {
            get
            {
                return string.Empty;
            }
        }

        void RefreshClick(object sender, EventArgs e)
        {
            OnSmartObjectItemRefresh();
        }

        void SaveToLocalClick(object sender, EventArgs e)
        {
            // The sender is cast to DesignerVerb so that the save logic can read the chosen
            // project name from its Text. Any other sender arrives as null.
            OnSmartObjectItemSaveToLocal(sender as DesignerVerb);
        }

        void DeleteSOClick(object sender, EventArgs e)
        {
            OnSmartObjectItemDelete();
        }

        /// <summary>
        /// For a local item, the project comes from the plugin context when that context is a
        /// project file, and otherwise from the first project in the environment. The method then
        /// scans that project's SmartObject definitions for one with the same Guid. If none
        /// matches, the current definition is kept. For a server item, the definition is fetched
        /// again by Guid through the field's connection string. In both cases the node refreshes
        /// afterwards.
        /// </summary>
        private void RefeshSmartObjectDefinition()
        {
            if (LocalSmartObject)
            {
                IProject project = null;
                if (ObjectBrowserPlugin.Context is IProjectFileContent && (ObjectBrowserPlugin.Context as IProjectFileContent).Project != null)
                {
                    project = (ObjectBrowserPlugin.Context as IProjectFileContent).Project as IProject;
                }
                else
                {
                    IEnvironment environment = ObjectBrowserPlugin.GetService(typeof(IEnvironment)) as IEnvironment;
                    if (environment != null && environment.Projects.Count > 0)
                    {
                        project = environment.Projects[0];
                    }
                }
                if (project != null)
                {
                    foreach (SmartObjectDefinition def in project.FindFilesOfType<SmartObjectDefinition>(true))
                    {
                        if (def.Guid == soDefinition.Guid)
                        {
                            soDefinition = def;
                            break;
                        }
                    }
                }
            }
            else
            {
                using (var smartobjects = new SourceCode.Workflow.Common.HostedServers.SmartObjects(SOEnvironmentField.ConnectionString))
                {
                    soDefinition = smartobjects.GetSmartObjectDefinition(soDefinition.Guid, false);
                }
            }

            Refresh();
        }

        /// <summary>
        /// The category path is built by recursing up through consecutive CategoryItem ancestors.
        /// For example, a parent "Sales" inside "Regional" inside a non-category item gives
        /// "Regional\Sales". A parent that is not a CategoryItem, or is null, gives an empty
        /// string.
        /// </summary>
        private string GetCategoryFromParentItem(ObjectBrowserItem item)
        {
            string category = string.Empty;
             
            if (item is CategoryItem)
            {
                string parentitem = GetCategoryFromParentItem(item.Parent);
                if (string.IsNullOrEmpty(parentitem))
                    category = item.Text;
                else
                    category = string.Format("{0}\\{1}", parentitem, item.Text);
            }
            return category;
        }

        /// <summary>
        /// The definition is reloaded before the children are cleared, so that children rebuilt on
        /// the next load reflect the new definition.
        /// </summary>
        protected virtual void OnSmartObjectItemRefresh()
        {
            RefeshSmartObjectDefinition();
            Items.Clear();
            Refresh();
        }

        /// <summary>
        /// Context changes in the object browser are blocked for the whole save. The method returns
        /// before doing anything when there is no site or no object browser service.
        /// </summary>
        protected virtual void OnSmartObjectItemSaveToLocal(DesignerVerb verb)
        {
            IObjectBrowserService objectBrowserService = null;
            if (ObjectBrowserPlugin.Site != null)
            {
                objectBrowserService = ObjectBrowserPlugin.Site.GetService(typeof(IObjectBrowserService)) as IObjectBrowserService;
                if (objectBrowserService == null)
                    return;
                objectBrowserService.CanChangeContext = false;
            }
            else
                return;           

            try
            {
                bool cont = true;// just asume we can continue. That we can save the SO locally
                bool uselistmethods = false;

                WorkflowReportingService reportService = new WorkflowReportingService();
                WorkflowService workflowService = new WorkflowService();
                bool reportserviceFound = false;
                bool workflowserviceFound = false;
                string reportsservicetype = string.Empty;
                string workflowservicetype = string.Empty;

                try
                {
                    // Every execution block of every method is checked against the workflow and
                    // reporting service instance Guids. The service type of each match is recorded
                    // for the warning text.
                    foreach(SmartMethodDefinition methodDef in soDefinition.Methods)
                    {
                        foreach (ExecutionBlock exBlock in methodDef.ExecutionBlocks)
                        {
                            if (exBlock.ServiceInstance.Guid == reportService.ServiceInstanceGuid)
                            {
                                reportserviceFound = true;
                                reportsservicetype = exBlock.ServiceInstance.ServiceType;
                            }
                            if (exBlock.ServiceInstance.Guid == workflowService.ServiceInstanceGuid)
                            {
                                workflowserviceFound = true;
                                workflowservicetype = exBlock.ServiceInstance.ServiceType;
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
                    reportService = null;
                    workflowService = null;
                }
                // Each dependency found raises its own OK/Cancel warning, and Cancel on either one
                // stops the save. For example, if both are found and the user picks OK then
                // Cancel, nothing is saved. Finding either service also marks the saved file as
                // excluded.
                if (workflowserviceFound)
                {
                    if (ModalWindow.ShowMessage(ObjectBrowserPlugin.WindowHandle,ModalWindowIconTypes.Warning, Resource.MessageBoxTitle_General, string.Format(Resource.WorkflowSmartObjectService_SaveToLocal_Warning, workflowservicetype, soDefinition.Metadata.DisplayName), ModalWindowButtonTypes.OK, ModalWindowButtonTypes.Cancel) == ModalWindowButtonTypes.Cancel)
                    {
                        cont = false;
                    }
                    uselistmethods = true;
                }
                if (reportserviceFound)
                {
                    if (ModalWindow.ShowMessage(ObjectBrowserPlugin.WindowHandle, ModalWindowIconTypes.Warning, Resource.MessageBoxTitle_General, string.Format(Resource.WorkflowSmartObjectService_SaveToLocal_Warning, reportsservicetype, soDefinition.Metadata.DisplayName), ModalWindowButtonTypes.OK, ModalWindowButtonTypes.Cancel) == ModalWindowButtonTypes.Cancel)
                    {
                        cont = false;
                    }
                    uselistmethods = true;
                }

                if (cont)
                {
                    IProject project = null;
                    IEnvironment environment = ObjectBrowserPlugin.Site.GetService(typeof(IEnvironment)) as IEnvironment;
                    if (environment != null)
                    {
                        // With exactly one project it is used directly. Otherwise the project
                        // whose name equals the clicked verb's text is chosen. If no project is
                        // found, the exception thrown below is caught and shown as an error
                        // dialog.
                        if (environment.Projects.Count > 0 && environment.Projects.Count == 1)
                        {
                            project = environment.Projects[0];
                        }
                        else
                        {
                            foreach (IProject proj in environment.Projects)
                            {
                                if (proj.Name.Equals(verb.Text))
                                {
                                    project = proj;
                                    break;
                                }

                            }
                        }
                    }
                    if (project == null)
                        throw new MissingServiceException(typeof(IProject));

                    {
                        IProjectFile projectFile = project.CreateNewFile();
                        // The file is named after the display name. For example, "Customer"
                        // becomes "Customer.sodx".
                        projectFile.FileName = soDefinition.Metadata.DisplayName + ".sodx";
                        {
                            bool save = false;
                            // For a new file, an empty file is created on disk if one is not
                            // already there, and then it is added to the project. For an existing
                            // file, the user must confirm the overwrite. If the existing file is
                            // open, its window is closed first, and Cancel stops the save.
                            if (!project.Files.Contains(projectFile))
                            {
                                if (!System.IO.File.Exists(Path.Combine(project.FolderPath, projectFile.FileName)))
                                {
                                    System.IO.File.Create(Path.Combine(project.FolderPath, projectFile.FileName)).Close();
                                }
                                project.Files.Add(projectFile);
                            }
                            else
                            {
                                if (ModalWindow.ShowMessage(ObjectBrowserPlugin.WindowHandle, Resource.MessageBoxTitle_General, string.Format(Resource.SmartObjectExistOverrideQuestion, projectFile.Name), ModalWindowButtonTypes.OK, ModalWindowButtonTypes.Cancel) == ModalWindowButtonTypes.OK)
                                {
                                    if (project.Files[projectFile.FileName].IsOpen)
                                    {
                                        IDocumentService documentService = project.GetService(typeof(IDocumentService)) as IDocumentService;
                                        if (documentService != null)
                                        {
                                            documentService.CloseWindow(project.Files[projectFile.FileName].FullFileName, false);
                                        }
                                    }
                                }
                                else
                                {
                                    cont = false;
                                }
                            }
                            if (cont)
                            {
                                // The definition is reloaded so that the latest version is saved.
                                RefeshSmartObjectDefinition(); // make sure def is upto date
                                using(var provider = new SerializationInfoProvider())
                                { 
                                    using (var ms = new MemoryStream())
                                    {
                                        // The definition is serialized to memory and the stream is
                                        // rewound before loading, so the project file's content is
                                        // loaded back from those bytes rather than set to the
                                        // browser's own definition object.
                                        provider.Save(soDefinition, ms);
                                        ms.Seek(0,SeekOrigin.Begin);
                                        project.Files[projectFile.FileName].Content = provider.Load(ms);
                                    }
                                }                            
                                (project.Files[projectFile.FileName].Content as SmartObjectDefinition).AddDeploymentCategory(GetCategoryFromParentItem(Parent));
                                // Files whose definition uses the workflow or reporting services
                                // are saved as excluded.
                                project.Files[projectFile.FileName].Excluded = uselistmethods;
                                project.Files[projectFile.FileName].Save();
                                save = true;
                            }
                            if (save)
                            {
                                // Only the LocalItem branches under the root are refreshed, so the
                                // new file appears in the local view.
                                foreach (IObjectBrowserItem item in ObjectBrowserPlugin.RootItem.Items)
                                {
                                    if (item is LocalItem)
                                        item.Refresh();
                                }
                            }
                        }
                    }
                }
            }
            catch (DuplicateNameException)
            {
                ModalWindow.ShowMessage(ObjectBrowserPlugin.WindowHandle, ModalWindowIconTypes.Error, Resource.MessageBoxTitle_General, Resource.SmartObjectBrowserItem_DuplicateName, ModalWindowButtonTypes.OK);
            }
            catch (Exception ex)
            {
                ModalWindow.ShowMessage(ObjectBrowserPlugin.WindowHandle, ModalWindowIconTypes.Error, Resource.MessageBoxTitle_General, ex.Message, ModalWindowButtonTypes.OK);
            }
            
            // This runs after either catch has shown its error, so the browser can change context
            // again even when the save failed.
            objectBrowserService.CanChangeContext = true;
        }

        protected virtual void OnSmartObjectItemDelete()
        {
            // When associations exist, the question is prefixed with a warning and the details
            // list one line per association. For example, two associations produce two
            // "Association ... used on SmartObject ..." lines.
            string message = string.Format("Are you sure you want to remove the SmartObject {0}?", soDefinition.Metadata.DisplayName);
            string details = string.Empty;
            if (soDefinition.Associations.Count > 0)
            {
                message = string.Format("There are Association(s) linked to this SmartObject. {0}", message);
                details = "Assocations:\n";
                foreach (AssociationDefinition association in soDefinition.Associations)
	            {
                    details += string.Format("Association {0} used on SmartObject {1}.\n", association.Name, association.SmartObjectName);
	            }
            }
            if (ModalWindow.ShowMessage(ObjectBrowserPlugin.WindowHandle, ModalWindowIconTypes.Question, Resource.MessageBoxTitle_General, message, details, ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No) == ModalWindowButtonTypes.Yes)
            {
                // The delete is sent to the server by Guid. Dependency errors and other errors are
                // each shown in an error dialog instead of being passed on.
                using (var smartobjects = new SourceCode.Workflow.Common.HostedServers.SmartObjects(SOEnvironmentField.ConnectionString))
                {
                    try
                    {
                        smartobjects.DeleteSmartObject(soDefinition.Guid);
                    }
                    catch (DependancyException ex)
                    {
                        ModalWindow.ShowMessage(ObjectBrowserPlugin.WindowHandle, ModalWindowIconTypes.Error, Resource.MessageBoxTitle_General, ex.Message, ModalWindowButtonTypes.OK);
                    }
                    catch (Exception ex)
                    {
                        ModalWindow.ShowMessage(ObjectBrowserPlugin.WindowHandle, ModalWindowIconTypes.Error, Resource.MessageBoxTitle_General, ex.Message, ModalWindowButtonTypes.OK);
                    }
                }

                // The parent is refreshed after any Yes answer, whether or not the delete
                // succeeded.
                this.Parent.Refresh();
            }
        }

        /// <summary>
        /// A subclass can return false to hide the save-to-local verb. The delete verb is still
        /// shown for server items.
        /// </summary>
        protected virtual bool AllowSaveToLocal
        {
            get
            {
                return true;
            }
        }
    }
}
