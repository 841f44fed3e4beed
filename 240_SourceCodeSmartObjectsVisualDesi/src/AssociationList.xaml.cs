/*
 * Shows the associations of one SmartObject definition in a single-selection list on a wizard
 * page, and lets the user add, edit, remove one or remove all of them. A DataSet with one table is
 * the list's data context, and its rows mirror _SoDef.Associations in the same order. The edit and
 * delete handlers index both with the selected row, so the two must stay aligned. New or changed
 * associations reach the table through the definition's ItemAdded event and each association's
 * PropertyChanged event. Add and edit run the configured association wizard inside a designer
 * transaction, while removals also clean up the matching association on a related or composite
 * definition, opening its project file when needed and closing it again.
 */
using System;
using System.ComponentModel.Design;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SourceCode.Configuration;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.VisualDesigners.Properties;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Plugins;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.WizardFramework;

namespace SourceCode.SmartObjects.VisualDesigners
{
    /// <summary>
    /// Interaction logic for AssociationList.xaml
    /// </summary>
    public partial class AssociationList : WizardPage
    {
        /// <summary>
        /// Owner window for message boxes and wizards; it is set only through the Window property
        /// and cleared in Dispose.
        /// </summary>
        ModalWindow _window;
        /// <summary>
        /// Holds the single "assoc" table bound to listView1, where row i describes
        /// _SoDef.Associations[i].
        /// </summary>
        DataSet _set;
        /// <summary>
        /// The definition being edited. This page subscribes to its ItemAdded event and to
        /// PropertyChanged of each of its associations, and drops those subscriptions in Dispose.
        /// </summary>
        SmartObjectDefinition _SoDef;


        public AssociationList(SmartObjectDefinition soDef)
        {
            // The order of these steps matters: controls exist only after InitializeComponent, and
            // _set must exist before InitializeAssociations fills it. DataContext is assigned
            // last, so the list binds to an already populated table.
            InitializeComponent();

            _set = new DataSet();

            InitializeResources();

            // Single selection is required because Edit_Assoc and Delete_Assoc each act on one
            // SelectedIndex into both the table and the association collection.
            listView1.SelectionMode = SelectionMode.Single;
            this.Loaded += new RoutedEventHandler(AssociationList_Loaded);

            // Edit, Remove and Remove All start with dimmed images and disabled buttons. Selection
            // changes and InitializeAssociations switch them to the active images when there is
            // something to act on.
            AddImage.Source = SOImage.GetItemPicture("Add.gif");
            EditImage.Source = SOImage.GetItemPicture("EditDim.gif");
            RemoveImage.Source = SOImage.GetItemPicture("RemoveDim.gif");
            RemoveAllImage.Source = SOImage.GetItemPicture("RemoveAllDim.gif");

            EditButton.IsEnabled = false;
            DeleteButton.IsEnabled = false;
            DeleteAllButton.IsEnabled = false;

            _SoDef = soDef;
            // Associations added to the definition after construction reach the list through this
            // handler rather than through a rebuild of the table.
            this._SoDef.ItemAdded += new EventHandler<ItemChangeEventArgs>(_SoDef_ItemAdded);

            InitializeAssociations(soDef);

            listView1.DataContext = _set;
        }

        /// <summary>
        /// Write-only. It must be assigned before any handler that shows a dialog or runs a wizard,
        /// because those handlers read _window.WindowHandle directly.
        /// </summary>
        internal ModalWindow Window
        {
            set { _window = value; }
        }



        #region "Private Methods"


        /// <summary>
        /// Fills the captions and column headers from resources, so listView1's View must be a
        /// GridView with at least three columns. The three header texts set here are also what
        /// ListView1_DoubleClick compares against to ignore clicks on the header.
        /// </summary>
        private void InitializeResources()
        {
            TitleBarContent = SmartObjectResources.AssociationHead;

            AssocAdd.Content = SmartObjectResources.AssocAdd;
            AssocEdit.Content = SmartObjectResources.AssocEdit;
            AssocRemove.Content = SmartObjectResources.AssocRemove;
            AssocRemoveAll.Content = SmartObjectResources.AssocRemoveAll;

            GridView grid = listView1.View as GridView;
            grid.Columns[0].Header = SmartObjectResources.AssocAlias;
            grid.Columns[1].Header = SmartObjectResources.AssocSmartObject;
            grid.Columns[2].Header = SmartObjectResources.AssocRelationship;
        }

        private void InitializeAssociations(SmartObjectDefinition soDef)
        {
            // Builds the table with columns for alias, system name, display name and relationship
            // text, then adds one row per association in collection order, so row indexes match
            // association indexes. With zero associations the table stays empty and Remove All
            // stays disabled.
            DataTable table = new DataTable("assoc");
            _set.Tables.Add(table);

            table.Columns.Add("aliasName");
            table.Columns.Add("soName");
            table.Columns.Add("soDisplayname");
            table.Columns.Add("type");

            // Remove All becomes active only when there is at least one association to remove.
            if (soDef.Associations.Count > 0)
            {
                RemoveAllImage.Source = SOImage.GetItemPicture("RemoveAll.gif");
                DeleteAllButton.IsEnabled = true;
            }

            for (int i = 0; i < soDef.Associations.Count; i++)
            {
                DataRow row = table.NewRow();

                row["aliasName"] = soDef.Associations[i].AssociationDisplay.DisplayName;
                row["soName"] = soDef.Associations[i].SmartObjectName;
                row["soDisplayname"] = soDef.Associations[i].Metadata.DisplayName;
                row["type"] = this.GetTypeDescription(soDef.Associations[i]);

                table.Rows.Add(row);

                // Removing before adding keeps at most one subscription of this handler per
                // association, even if this page had already subscribed to it.
                soDef.Associations[i].PropertyChanged -= this.AssociationList_PropertyChanged;
                soDef.Associations[i].PropertyChanged += this.AssociationList_PropertyChanged;
            }
        }

        private string GetTypeDescription(AssociationDefinition associationDefinition)
        {
            // Maps the association type to its display text. Any type other than the four listed
            // falls back to the manual-association text.
            switch (associationDefinition.AssociationType)
            {
                case AssociationType.OneToMany:
                    return SmartObjectResources.AssocTypeAutoOneMany;
                case AssociationType.ManyToOne:
                    return SmartObjectResources.AssocTypeManyOne;
                case AssociationType.ManyToMany:
                    return SmartObjectResources.AssocTypeManyMany;
                case AssociationType.OneToOne:
                    return SmartObjectResources.AssocTypeOneOne;
                default:
                    return SmartObjectResources.AssocTypeManual;
            }
        }

        /// <summary>
        /// this will get or create the definition.
        /// </summary>
        private SmartObjectDefinition GetLocalSODefinition(SmartObjectDefinition soDef, IBuildProject project)
        {
            // Adds soDef to the project as a new .sodx file named after its display name. It
            // returns the file's Content cast to SmartObjectDefinition after saving, or null when
            // that cast fails. Any exception is rethrown to the caller.
            try
            {
                SmartObjectDefinition newSoDef = null;
                IProjectFolder serviceFolder = null;

                // When the definition carries a "folder" service element, its value is split on
                // backslashes, and every segment except the last becomes a nested project folder,
                // reusing an existing folder with the same name. For example, "Sales\Orders\Item"
                // yields Sales and then Sales\Orders, and the file goes into Orders. A value with
                // no backslash creates no folder.
                if (soDef.Metadata.ServiceElements.GetIndexByName("folder") > -1)
                {
                    string[] paths = soDef.Metadata.ServiceElements["folder"].Value.Split("\\".ToCharArray());
                    for (int i = 0; i < paths.Length - 1; i++)
                    {
                        // serviceFolder is null only while handling the first segment. So that
                        // segment is looked up among the project's top-level folders, and every
                        // later one among the current folder's subfolders.
                        if (serviceFolder == null)
                        {
                            if (project.Folders.Contains(paths[i]))
                            {
                                serviceFolder = project.Folders[paths[i]];
                            }
                            else
                            {
                                serviceFolder = project.CreateNewFolder();
                                serviceFolder.Name = paths[i];
                                project.Folders.Add(serviceFolder);
                            }
                        }
                        else
                        {
                            if (serviceFolder.Folders.Contains(paths[i]))
                            {
                                serviceFolder = serviceFolder.Folders[paths[i]];
                            }
                            else
                            {
                                IProjectFolder curFolder = serviceFolder.CreateNewFolder();
                                curFolder.Name = paths[i];
                                serviceFolder.Folders.Add(curFolder);
                                serviceFolder = curFolder;
                            }
                        }
                    }
                }

                //Add the file and save it
                if (serviceFolder == null)
                {
                    // With no folder element, or one without a backslash, the file is added at the
                    // project root.
                    IProjectFile newFile = project.CreateNewFile();
                    newFile.FileName = soDef.Metadata.DisplayName + ".sodx";
                    newFile.Content = soDef;

                    // Any file already at this path is deleted, and an empty one is created,
                    // before the project file is added and saved. The path is built from the
                    // edited definition's project folder path and the file name alone, without the
                    // subfolder, in both branches.
                    if (File.Exists(Path.Combine(this._SoDef.Project.FolderPath, newFile.FileName)))
                    {
                        File.Delete(Path.Combine(this._SoDef.Project.FolderPath, newFile.FileName));
                    }

                    if (!File.Exists(Path.Combine(this._SoDef.Project.FolderPath, newFile.FileName)))
                    {
                        using (File.Create(Path.Combine(this._SoDef.Project.FolderPath, newFile.FileName)))
                        {
                        }
                    }
                    project.Files.Add(newFile);
                    newFile.Save();
                    newSoDef = newFile.Content as SmartObjectDefinition;
                }
                else
                {
                    // The same steps as the root case, except that the file is created in, and
                    // added to, the innermost folder built above.
                    IProjectFile newFile = serviceFolder.CreateNewFile();
                    newFile.FileName = soDef.Metadata.DisplayName + ".sodx";
                    newFile.Content = soDef;

                    if (File.Exists(Path.Combine(this._SoDef.Project.FolderPath, newFile.FileName)))
                    {
                        File.Delete(Path.Combine(this._SoDef.Project.FolderPath, newFile.FileName));
                    }

                    if (!File.Exists(Path.Combine(this._SoDef.Project.FolderPath, newFile.FileName)))
                    {
                        using (File.Create(Path.Combine(this._SoDef.Project.FolderPath, newFile.FileName)))
                        {
                        }
                    }
                    serviceFolder.Files.Add(newFile);
                    newFile.Save();
                    newSoDef = newFile.Content as SmartObjectDefinition;
                }

                return newSoDef;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// this will get the Definition in the project. This will return minus the open state and will not close it if its found.
        /// </summary>
        private SmartObjectDefinition GetDefinitioninProject(IBuildProject project, string name, out Boolean closeFile)
        {
            // closeFile reports whether this call opened the file; when it is true, the caller
            // owns closing it. Files are matched by exact file name (display name plus ".sodx"),
            // first among the project's root files and then through the folder tree.
            closeFile = false;
            // No we must search for the specified SO (non-generic)

            // Search Items directly in the project
            for (int i = 0; i < project.Files.Count; i++)
            {
                if (project.Files[i].FileName == name + ".sodx")
                {
                    if (!project.Files[i].IsOpen)
                    {
                        closeFile = true;
                        project.Files[i].Open(false);
                    }
                    return project.Files[i].Content as SmartObjectDefinition;
                }
            }

            // Search sub folders
            IProjectFolderCollection folders = project.Folders;
            return GetFolderFile(folders, name, out closeFile);
        }

        private SmartObjectDefinition GetFolderFile(IProjectFolderCollection folders, string name, out Boolean closeFile)
        {
            // Searches depth first: each folder's own files are checked before its subfolders, and
            // the first match wins. Returns null when folders is null or nothing matches.
            closeFile = false;
            if ((folders != null))
            {
                for (int i = 0; i < folders.Count; i++)
                {
                    for (int merpiePiet = 0; merpiePiet < folders[i].Files.Count; merpiePiet++)
                    {
                        if (folders[i].Files[merpiePiet].FileName == name + ".sodx")
                        {
                            if (!folders[i].Files[merpiePiet].IsOpen)
                            {
                                closeFile = true;
                                folders[i].Files[merpiePiet].Open(false);
                            }
                            return folders[i].Files[merpiePiet].Content as SmartObjectDefinition;
                        }
                    }

                    // The recursive call assigns closeFile. After a miss it is false again, and
                    // after a hit it reflects whether the nested file was opened here.
                    if (folders[i].Folders.Count != 0)
                    {
                        SmartObjectDefinition k = GetFolderFile(folders[i].Folders, name, out closeFile);
                        if (k != null)
                        {
                            return k;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// this will get the Definition in the project. This will return minus the open state and will not close it if its found.
        /// </summary>
        private SmartObjectDefinition GetDefinitioninProjectByName(IBuildProject project, string systemname, out Boolean closeFile)
        {
            // Unlike GetDefinitioninProject, this matches on the definition's system Name, so each
            // file whose content type is SmartObjectDefinition is opened to read it. A file opened
            // only for this check is closed again when it does not match, so on return closeFile
            // is true only when the returned definition's file was opened here.
            closeFile = false;
            SmartObjectDefinition compDef = null;

            for (int i = 0; i < project.Files.Count; i++)
            {
                if (project.Files[i].ContentType == typeof(SmartObjectDefinition))
                {
                    if (!project.Files[i].IsOpen)
                    {
                        closeFile = true;
                        project.Files[i].Open(false);
                    }

                    // A root file whose Content is null counts as a non-match and is closed again
                    // if it was opened here.
                    if (project.Files[i].Content != null && (project.Files[i].Content as SmartObjectDefinition).Name == systemname)
                    {
                        compDef = project.Files[i].Content as SmartObjectDefinition;
                    }

                    if (compDef != null)
                    {
                        return compDef;
                    }
                    else
                    {
                        if (closeFile)
                        {
                            project.Files[i].Close();
                            closeFile = false;
                        }
                    }
                }
            }

            // Search sub folders
            IProjectFolderCollection folders = project.Folders;
            return GetFolderFileByName(folders, systemname, out closeFile);
        }

        private SmartObjectDefinition GetFolderFileByName(IProjectFolderCollection folders, string name, out Boolean closeFile)
        {
            // Folder counterpart of the root search in GetDefinitioninProjectByName, with the same
            // open, compare and close-on-miss steps. It recurses into a folder's subfolders after
            // that folder's own files and returns null when nothing matches.
            closeFile = false;
            SmartObjectDefinition compDef = null;
            if ((folders != null))
            {
                for (int i = 0; i < folders.Count; i++)
                {
                    for (int merpiePiet = 0; merpiePiet < folders[i].Files.Count; merpiePiet++)
                    {
                        if (folders[i].Files[merpiePiet].ContentType == typeof(SmartObjectDefinition))
                        {
                            if (!folders[i].Files[merpiePiet].IsOpen)
                            {
                                closeFile = true;
                                folders[i].Files[merpiePiet].Open(false);
                            }

                            if ((folders[i].Files[merpiePiet].Content as SmartObjectDefinition).Name == name)
                            {
                                compDef = folders[i].Files[merpiePiet].Content as SmartObjectDefinition;
                            }

                            if (compDef != null)
                            {
                                return compDef;
                            }
                            else
                            {
                                if (closeFile)
                                {
                                    folders[i].Files[merpiePiet].Close();
                                    closeFile = false;
                                }
                            }
                        }
                    }

                    if (folders[i].Folders.Count != 0)
                    {
                        SmartObjectDefinition k = GetFolderFileByName(folders[i].Folders, name, out closeFile);
                        if (k != null)
                        {
                            return k;
                        }
                    }
                }
            }
            return null;
        }

        private void Preview_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter edits and Delete removes the selected association. Both targets check the
            // selection themselves, and other keys are ignored.
            if (e.Key == Key.Return)
            {
                this.Edit_Assoc(sender, e);
                return;
            }

            if (e.Key == Key.Delete)
            {
                this.Delete_Assoc(sender, e);
                return;
            }
        }

        private void _SoDef_ItemAdded(object sender, ItemChangeEventArgs e)
        {
            // Keeps the table in step when an item is added to the definition, handling only
            // AssociationDefinition items. Rows are matched by alias display name, so a repeated
            // add refreshes the existing row's type text instead of adding a second row.
            if (e.Item is AssociationDefinition)
            {
                // Single quotes are doubled because DataTable.Select takes a filter expression in
                // which a quote inside a quoted string is written as two. For example, an alias
                // Order's Lines becomes the filter aliasName='Order''s Lines'.
                if (_set.Tables[0].Select("aliasName='" + (e.Item as AssociationDefinition).AssociationDisplay.DisplayName.Replace("'", "''") + "'").Length == 0)
                {
                    DataRow row = _set.Tables[0].NewRow();

                    row["aliasName"] = (e.Item as AssociationDefinition).AssociationDisplay.DisplayName;
                    row["soName"] = (e.Item as AssociationDefinition).SmartObjectName;
                    row["soDisplayname"] = (e.Item as AssociationDefinition).Metadata.DisplayName;
                    row["type"] = this.GetTypeDescription(e.Item as AssociationDefinition);

                    // The new row is appended at the end. Row indexes therefore stay aligned with
                    // association indexes as long as the new association is also last in the
                    // collection.
                    _set.Tables[0].Rows.Add(row);

                    this.RemoveAllImage.Source = SOImage.GetItemPicture("RemoveAll.gif");
                    this.DeleteAllButton.IsEnabled = true;
                }
                else
                {
                    // Repeats the first Select, which already found a match, and refreshes the
                    // type text of the first matching row.
                    if (_set.Tables[0].Select("aliasName='" + (e.Item as AssociationDefinition).AssociationDisplay.DisplayName.Replace("'", "''") + "'").Length > 0)
                    {
                        _set.Tables[0].Select("aliasName='" + (e.Item as AssociationDefinition).AssociationDisplay.DisplayName.Replace("'", "''") + "'")[0]["type"] = this.GetTypeDescription(e.Item as AssociationDefinition);
                    }
                }

                (e.Item as AssociationDefinition).PropertyChanged -= this.AssociationList_PropertyChanged;
                (e.Item as AssociationDefinition).PropertyChanged += this.AssociationList_PropertyChanged;

                // Runs for new and existing rows alike, since the list is non-empty in either
                // case.
                this.RemoveAllImage.Source = SOImage.GetItemPicture("RemoveAll.gif");
                this.DeleteAllButton.IsEnabled = true;
            }
        }

        #endregion


        #region "Event Handlers"

        // used for the access keys
        private void AssociationList_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on each Loaded event and puts keyboard focus on the Add button.
            AddButton.Focus();
        }

        private void AssociationList_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Refreshes the relationship text when an association raises PropertyChanged. The row
            // is found by matching the alias column against the association's Name, escaped as in
            // _SoDef_ItemAdded; if no row matches, nothing changes.
            if (e.Item is AssociationDefinition)
            {
                DataRow[] rows = _set.Tables[0].Select("aliasName='" + (e.Item as AssociationDefinition).Name.Replace("'", "''") + "'");
                if (rows.Length > 0)
                {
                    rows[0]["type"] = GetTypeDescription(e.Item as AssociationDefinition);
                }
            }
        }

        private void listView1_SelectionChanged(object sender, EventArgs e)
        {
            // Only ever enables Edit and Remove. Nothing here dims them when the selection is
            // cleared; Delete_Assoc and DeleteAll_Assoc do that after removing rows.
            if (listView1.SelectedIndex > -1)
            {
                this.EditImage.Source = SOImage.GetItemPicture("Edit.gif");
                this.RemoveImage.Source = SOImage.GetItemPicture("Remove.gif");

                this.EditButton.IsEnabled = true;
                this.DeleteButton.IsEnabled = true;
            }
        }

        #endregion

        #region "Click Handlers"

        private void Add_Assoc(object sender, System.EventArgs e)
        {
            // Runs the configured "Association Wizard" inside one designer transaction, so the
            // wizard's changes are committed together on Finish, or cancelled on Cancel, on any
            // other result, or on an exception. This method never touches the table; rows for
            // associations the wizard adds come from _SoDef_ItemAdded.
            using (DesignerTransaction designerTransaction = (_SoDef.Site.GetService(typeof(IDesignerHost)) as IDesignerHost).CreateTransaction(SmartObjectResources.AddAssocWizard))
            {
                try
                {
                    IPropertyWizard wizard = ConfigurationManager.CreateInstance(ConfigurationManager.Wizards["Association Wizard"]);
                    // The second slot of the source array is null and the index is -1. Edit_Assoc,
                    // by contrast, passes the related definition and the selected index.
                    WizardInitializeArgs wizardInitializeArgs = new WizardInitializeArgs(new SmartObjectDefinition[] { this._SoDef, null }, false, -1);
                    IObjectBrowserService objectBrowserService = (this._SoDef.Site.GetService(typeof(IObjectBrowserService)) as IObjectBrowserService);
                    IWizardService wizardService = this._SoDef.Site.GetService(typeof(IWizardService)) as IWizardService;

                    if (wizardService == null)
                    {
                        // A missing wizard service throws here and is caught below, so the
                        // transaction is cancelled and the click has no visible effect.
                        throw new MissingServiceException(typeof(IWizardService));
                    }

                    WizardHostResults results = wizardService.RunWizard(_window.WindowHandle, wizard, wizardInitializeArgs, this._SoDef, true, SmartObjectResources.AddAssocWizard);

                    // Button states are refreshed after the wizard closes whenever a row is still
                    // selected.
                    if (listView1.SelectedIndex > -1)
                    {
                        this.EditImage.Source = SOImage.GetItemPicture("Edit.gif");
                        this.RemoveImage.Source = SOImage.GetItemPicture("Remove.gif");

                        this.EditButton.IsEnabled = true;
                        this.DeleteButton.IsEnabled = true;
                    }

                    switch (results)
                    {
                        case WizardHostResults.Finish:
                            designerTransaction.Commit();
                            break;

                        case WizardHostResults.Cancel:
                        default:
                            designerTransaction.Cancel();
                            break;
                    }
                }
                catch
                {
                    designerTransaction.Cancel();
                }
            }
        }

        private void Edit_Assoc(object sender, System.EventArgs e)
        {
            // Edits the selected association with the same wizard, passing this definition and the
            // associated one. Before that, it resolves an environment connection string and opens
            // a management server connection with it. For many-to-many associations, it also makes
            // sure the composite definition is present in the project.
            if (listView1.SelectedIndex > -1)
            {
                #region Environment

                // Environment lookup: the project's IEnvironmentLibraryService is preferred;
                // otherwise a settings manager is built against the host server named in
                // configuration. Any exception here is swallowed and leaves envField null.
                EnvironmentField envField = null;
                try
                {
                    if (this._SoDef != null)
                    {
                        IEnvironmentLibraryService envLibService = ((IServiceProvider)this._SoDef.Project).GetService(typeof(IEnvironmentLibraryService)) as IEnvironmentLibraryService;
                        EnvironmentSettingsManager envMan = null;

                        if (envLibService != null)
                        {
                            envMan = envLibService.EnvironmentSettingsManager;
                        }
                        else
                        {
                            envMan = new EnvironmentSettingsManager(false);
                            string connectionString = ConfigurationManager.HostServer;
                            envMan.ConnectionString = connectionString;
                            // With an empty host server string, the reconnect-and-retry below is
                            // skipped even when no environment templates were found.
                            bool failToDetect = string.IsNullOrEmpty(connectionString);
                            envMan.InitializeSettingsManager(false);
                            if (!failToDetect && envMan.EnvironmentTemplates.Count <= 0)
                            {
                                //The above will fail sometimes, so we are going to try again if we receive an empty environment templates list
                                envMan.ConnectToServer();
                                envMan.InitializeSettingsManager(true);
                                envMan.Disconnect();
                            }
                        }

                        if (envMan != null)
                        {
                            // The default SmartObject field of the current environment supplies
                            // the value passed to Connection.Open below.
                            envField = envMan.CurrentEnvironment.GetDefaultField(typeof(SourceCode.Workflow.Design.EnvironmentSettings.SmartObjectField));
                        }
                    }
                }
                catch
                {
                }

                #endregion Environment

                SmartObjectManagementServer connection = new SmartObjectManagementServer();
                connection.CreateConnection();
                connection.Connection.Open(envField.Value);

                ModalWindowButtonTypes yesOrNo = ModalWindowButtonTypes.Yes;
                Boolean closeFile = false;
                // The composite definition is looked up by the association's CompositeObject
                // system name across the whole project, and closeFile tells whether this lookup
                // opened its file.
                SmartObjectDefinition compDef = this.GetDefinitioninProjectByName(_SoDef.Project, this._SoDef.Associations[listView1.SelectedIndex].CompositeObject, out closeFile);
                // A many-to-many association whose composite definition is missing from the
                // project asks the user whether to fetch it from the server. For every other case,
                // yesOrNo stays Yes.
                if (this._SoDef.Associations[listView1.SelectedIndex].AssociationType == AssociationType.ManyToMany && compDef == null)
                {
                    yesOrNo = ModalWindow.ShowMessage(_window.WindowHandle,
                                  ModalWindowIconTypes.Information,
                                  SmartObjectResources.InformationHead,
                                  string.Format(SmartObjectResources.EditManyManyAssocMessage, _set.Tables[0].Rows[listView1.SelectedIndex]["soDisplayname"]),
                                  ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No);
                    if (yesOrNo == ModalWindowButtonTypes.Yes)
                    {
                        try
                        {
                            SmartObjectDefinition definition = new SmartObjectDefinition();
                            string xmlstring = connection.GetSmartObjectDefinition(this._SoDef.Associations[listView1.SelectedIndex].CompositeObject);
                            definition.FromXml(xmlstring);

                            // The XML fetched by system name is loaded into a new definition and
                            // written into the project by GetLocalSODefinition, placed according
                            // to its "folder" element. The returned definition is not used here.
                            this.GetLocalSODefinition(definition, this._SoDef.Project);
                        }
                        catch
                        {
                            ModalWindow.ShowMessage(_window.WindowHandle,
                                                        ModalWindowIconTypes.Error,
                                                        SmartObjectResources.ErrorHead,
                                                        string.Format(SmartObjectResources.EditManyManyNotFoundAssocMessage, this._SoDef.Associations[listView1.SelectedIndex].CompositeObject),
                                                        ModalWindowButtonTypes.Ok);
                            // Any failure while fetching or saving shows an error naming the
                            // composite object and sets No, so the wizard below does not run.
                            yesOrNo = ModalWindowButtonTypes.No;
                        }
                    }
                }

                // The composite definition was needed only as a presence check, so its file is
                // closed again when this method opened it.
                if (compDef != null)
                {
                    if (compDef.ProjectFile != null && closeFile)
                    {
                        compDef.ProjectFile.Close();
                    }
                    compDef = null;
                }

                if (yesOrNo == ModalWindowButtonTypes.Yes)
                {

                    IPropertyWizard wizard = ConfigurationManager.CreateInstance(ConfigurationManager.Wizards["Association Wizard"]);
                    SmartObjectDefinition[] source = new SmartObjectDefinition[] { this._SoDef, null };

                    Boolean assocCloseFile = false;
                    // The associated definition is first searched in the project by a file name
                    // built from the row's display name. If it is absent, it is loaded from the
                    // server by the row's system name into a new instance, and newIntance marks it
                    // for disposal after the wizard.
                    SmartObjectDefinition assocSoDef = this.GetDefinitioninProject(this._SoDef.Project, ((DataRowView)listView1.SelectedValue)["soDisplayname"].ToString(), out assocCloseFile);

                    Boolean newIntance = false;
                    if (assocSoDef == null)
                    {
                        assocSoDef = new SmartObjectDefinition();
                        string xmlstring = connection.GetSmartObjectDefinition(((DataRowView)listView1.SelectedValue)["soName"].ToString());
                        assocSoDef.FromXml(xmlstring);

                        newIntance = true;
                    }
                    else
                    {
                        if (assocSoDef.IsDisposed)
                        {
                            // A definition found in the project but already disposed cannot be
                            // handed to the wizard, so the edit stops with
                            // ObjectDisposedException.
                            throw new ObjectDisposedException("assocSoDef");
                        }
                    }
                    source[1] = assocSoDef;

                    // The selected list index is passed as the wizard's index argument, which
                    // relies on row order matching _SoDef.Associations.
                    WizardInitializeArgs args = new WizardInitializeArgs(source, false, listView1.SelectedIndex);

                    using (DesignerTransaction transaction = (this._SoDef.Site.GetService(typeof(IDesignerHost)) as IDesignerHost).CreateTransaction(SmartObjectResources.EditAssocWizard))
                    {
                        try
                        {
                            IObjectBrowserService objectBrowserService = (this._SoDef.Site.GetService(typeof(IObjectBrowserService)) as IObjectBrowserService);
                            IWizardService wizardService = this._SoDef.Site.GetService(typeof(IWizardService)) as IWizardService;

                            if (wizardService == null)
                            {
                                throw new MissingServiceException(typeof(IWizardService));
                            }

                            WizardHostResults results = wizardService.RunWizard(_window.WindowHandle, wizard, args, this._SoDef, true, SmartObjectResources.AddAssocWizard);

                            if (listView1.SelectedIndex > -1)
                            {
                                this.EditImage.Source = SOImage.GetItemPicture("Edit.gif");
                                this.RemoveImage.Source = SOImage.GetItemPicture("Remove.gif");

                                this.EditButton.IsEnabled = true;
                                this.DeleteButton.IsEnabled = true;
                            }

                            switch (results)
                            {
                                case WizardHostResults.Finish:
                                    transaction.Commit();
                                    break;

                                case WizardHostResults.Cancel:
                                default:
                                    transaction.Cancel();
                                    break;
                            }
                        }
                        catch
                        {
                            transaction.Cancel();
                        }
                    }

                    // Only a server-loaded instance is disposed. A definition taken from the
                    // project is left intact, and its file is closed only if this method opened
                    // it.
                    if (newIntance)
                    {
                        assocSoDef.Dispose();
                    }
                    connection.Connection.Close();

                    if (assocSoDef != null)
                    {
                        if (assocSoDef.ProjectFile != null && assocCloseFile)
                        {
                            assocSoDef.ProjectFile.Close();
                        }
                        assocSoDef = null;
                    }
                }
            }
        }

        private void ListView1_DoubleClick(object sender, MouseEventArgs e)
        {
            // Opens the editor when a row is double-clicked, but not when the column header is.
            // Clicks count only when the original source is a Border, TextBlock or CheckBox.
            // Borders with a LinearGradientBrush background, and text blocks showing one of the
            // three header captions, are treated as header parts and ignored. As a result, a cell
            // whose text equals a header caption is ignored too.
            if (listView1.SelectedIndex > -1)
            {
                if (e.OriginalSource is Border || e.OriginalSource is TextBlock || e.OriginalSource is CheckBox)
                {
                    if (!(e.OriginalSource is Border && (e.OriginalSource as Border).Background is LinearGradientBrush))
                    {
                        if (e.OriginalSource is TextBlock)
                        {
                            if (!(e.OriginalSource is TextBlock && ((e.OriginalSource as TextBlock).Text == SmartObjectResources.AssocAlias ||
                                                               (e.OriginalSource as TextBlock).Text == SmartObjectResources.AssocSmartObject ||
                                                               (e.OriginalSource as TextBlock).Text == SmartObjectResources.AssocRelationship)))
                            {
                                this.Edit_Assoc(sender, e);
                            }
                        }
                        else
                        {
                            this.Edit_Assoc(sender, e);
                        }
                    }
                }
            }
        }

        private void Delete_Assoc(object sender, System.EventArgs e)
        {
            // After confirmation, removes the selected association inside one designer
            // transaction. The cleanup depends on the kind of association: one with an association
            // service object, many-to-many, manual with a composite partner, or plain. It then
            // removes the matching association from the related definition and deletes the table
            // rows, keeping row indexes in step with the collection.
            if (listView1.SelectedIndex > -1)
            {
                ModalWindowButtonTypes yesOrNo = ModalWindow.ShowMessage(_window.WindowHandle,
                                                  ModalWindowIconTypes.Warning,
                                                  SmartObjectResources.WarningHead,
                                                  string.Format(SmartObjectResources.DeleteAssocMessage, _set.Tables[0].Rows[listView1.SelectedIndex]["soDisplayname"]),
                                                  ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No);
                if (yesOrNo == ModalWindowButtonTypes.Yes)
                {
                    using (DesignerTransaction transaction = (_SoDef.Site.GetService(typeof(IDesignerHost)) as IDesignerHost).CreateTransaction(SmartObjectResources.RemoveAssociation))
                    {
                        // Receives the partner association's former index when a manual
                        // association has a second entry in this definition; -1 means only the
                        // selected row is removed.
                        int index = -1;

                        this._SoDef.Associations[listView1.SelectedIndex].PropertyChanged -= this.AssociationList_PropertyChanged;
                        // The name and display name are captured now because the association is
                        // already gone from the collection when RemoveAssocFromOtherSo needs them
                        // at the end.
                        string assocName = this._SoDef.Associations[listView1.SelectedIndex].Name;
                        string assocSO = this._SoDef.Associations[listView1.SelectedIndex].Metadata.DisplayName;

                        // With a service object, a second prompt lets the user decide whether
                        // RemoveAssociation is called with both flags true or both false.
                        if (this._SoDef.Associations[listView1.SelectedIndex].AssociationServiceObject != null)
                        {
                            if (ModalWindow.ShowMessage(_window.WindowHandle,
                                                        ModalWindowIconTypes.Warning,
                                                        SmartObjectResources.WarningHead,
                                                        string.Format(SmartObjectResources.DeleteAssocesMethodsMessage, _set.Tables[0].Rows[listView1.SelectedIndex]["soDisplayname"]),
                                                        ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No) == ModalWindowButtonTypes.Yes)
                            {
                                this._SoDef.RemoveAssociation(this._SoDef.Associations[listView1.SelectedIndex], true, true);
                            }
                            else
                            {
                                this._SoDef.RemoveAssociation(this._SoDef.Associations[listView1.SelectedIndex], false, false);
                            }
                        }
                        // many-many
                        else if (this._SoDef.Associations[listView1.SelectedIndex].AssociationType == AssociationType.ManyToMany)
                        {
                            Boolean closeFile = false;
                            SmartObjectDefinition compDef = this.GetDefinitioninProjectByName(_SoDef.Project, this._SoDef.Associations[listView1.SelectedIndex].CompositeObject, out closeFile);

                            if (compDef != null)
                            {
                                string soName = this._SoDef.Associations[listView1.SelectedIndex].SmartObjectName;
                                string orgName = this._SoDef.Name;
                                AssociationDefinition assocComp = null;
                                AssociationDefinition assocOrg = null;

                                if (compDef.Associations.ContainsName(compDef.Name + "_" + soName))
                                {
                                    assocComp = compDef.Associations[compDef.Name + "_" + soName];
                                }

                                if (compDef.Associations.ContainsName(compDef.Name + "_" + orgName))
                                {
                                    assocOrg = compDef.Associations[compDef.Name + "_" + orgName];
                                }

                                if (compDef.Associations.ContainsName(orgName + "_" + soName + "_" + soName))
                                {
                                    assocComp = compDef.Associations[orgName + "_" + soName + "_" + soName];
                                }

                                if (compDef.Associations.ContainsName(orgName + "_" + soName + "_" + orgName))
                                {
                                    assocOrg = compDef.Associations[orgName + "_" + soName + "_" + orgName];
                                }

                                if (assocComp != null)
                                {
                                    compDef.RemoveAssociation(assocComp);
                                }

                                if (assocOrg != null)
                                {

                                    compDef.RemoveAssociation(assocOrg);
                                }

                                compDef.ProjectFile.Save();
                                compDef.Save();

                                if(closeFile)
                                {
                                    compDef.ProjectFile.Close();
                                }
                                
                                compDef = null;
                            }


                            // After removal, the ManuallyAssociated service element is set to
                            // False whenever it exists, without counting the associations that
                            // remain.
                            this._SoDef.RemoveAssociation(this._SoDef.Associations[listView1.SelectedIndex]);

                            //Check if there are any left, Change the ManuallyAssociated belonging back to False
                            if (this._SoDef.Metadata.ServiceElements.ContainsName("ManuallyAssociated"))
                                this._SoDef.Metadata.ServiceElements["ManuallyAssociated"].Value = "False";
                        }
                        //Manual
                        else if(!string.IsNullOrEmpty(this._SoDef.Associations[listView1.SelectedIndex].CompositeAssociation))
                        {
                            // A manual association links to others through CompositeAssociation.
                            // The other definition's association of that name is removed first.
                            // Then the first other association in this definition with the same
                            // CompositeAssociation (compared case-insensitively) is removed along
                            // with its own counterpart, and the selected one is removed last.
                            string otherassociationName = this._SoDef.Associations[listView1.SelectedIndex].CompositeAssociation;

                            this.RemoveAssocFromOtherSo(assocSO, otherassociationName);

                            // The selected association is captured before the loop because
                            // removing a partner at a lower index shifts the collection, after
                            // which SelectedIndex no longer points at it.
                            AssociationDefinition assoc = this._SoDef.Associations[listView1.SelectedIndex];

                            for (int j = 0; j < this._SoDef.Associations.Count; j++)
                            {
                                //Check if its the other assoc 
                                if (string.Compare(this._SoDef.Associations[j].CompositeAssociation, otherassociationName, true) == 0 && j != listView1.SelectedIndex)
                                {
                                    //Remove from other smaprt object
                                    this.RemoveAssocFromOtherSo(this._SoDef.Associations[j].Metadata.DisplayName, otherassociationName);

                                    //Remove from this 
                                    this._SoDef.RemoveAssociation(this._SoDef.Associations[j]);

                                    // Records the partner's former index so its table row can be
                                    // removed below.
                                    index = j;

                                    break;
                                }
                            }

                            this._SoDef.RemoveAssociation(assoc);

                            //Check if there are any left, Change the ManuallyAssociated belonging back to False
                            if (this._SoDef.Metadata.ServiceElements.ContainsName("ManuallyAssociated"))
                                this._SoDef.Metadata.ServiceElements["ManuallyAssociated"].Value = "False";
                        }
                            //Just remove
                        else
                        {
                            this._SoDef.RemoveAssociation(this._SoDef.Associations[listView1.SelectedIndex]);
                        }

                        //Lets remove the other side if its manual then update it.
                        this.RemoveAssocFromOtherSo(assocSO, assocName);

                        // Just above, RemoveAssocFromOtherSo runs for every kind; when the related
                        // definition has no association with that name, nothing changes there. For
                        // the rows: if the selected row is 1 and the partner is at 3, removing row
                        // 1 moves the partner's row to 2, so index - 1 is removed. If the partner
                        // is at 0 and the selected row is 2, row 0 is unaffected and removed as
                        // is.
                        int rowsDeleted = listView1.SelectedIndex;

                        _set.Tables[0].Rows.RemoveAt(listView1.SelectedIndex);

                        if (index > -1)
                        {
                            if (rowsDeleted < index)
                            {
                                _set.Tables[0].Rows.RemoveAt(index - 1);
                            }
                            else
                            {
                                _set.Tables[0].Rows.RemoveAt(index);
                            }

                        }

                        // Commit happens only on this path. If an exception leaves the using block
                        // first, disposing an uncommitted DesignerTransaction cancels it.
                        transaction.Commit();
                    }
                }
            }

            // These checks run even when nothing was deleted. They dim Edit and Remove when no row
            // is selected, and Remove All when the list is empty.
            if (listView1.SelectedIndex == -1)
            {
                this.EditImage.Source = SOImage.GetItemPicture("EditDim.gif");
                this.RemoveImage.Source = SOImage.GetItemPicture("RemoveDim.gif");

                EditButton.IsEnabled = false;
                DeleteButton.IsEnabled = false;
            }

            if (listView1.Items.Count == 0)
            {
                DeleteAllButton.IsEnabled = false;
                this.RemoveAllImage.Source = SOImage.GetItemPicture("RemoveAllDim.gif");
            }
        }

        private void RemoveAssocFromOtherSo(string assocSO, string associationName)
        {
            //Lets remove the other side if its manual then update it.
            Boolean newInstance = false;
            // Finds the definition whose file name is assocSO plus ".sodx" and removes its
            // association named associationName. It then saves the project file and the
            // definition, and closes the file again if this call opened it. The variable named
            // newInstance receives the lookup's closeFile flag.
            SmartObjectDefinition assocSoDef = this.GetDefinitioninProject(_SoDef.Project, assocSO, out newInstance);

            if (assocSoDef != null)
            {
                if (assocSoDef.Associations.FindItemIndexByName(associationName) > -1)
                {
                    AssociationDefinition assoc = assocSoDef.Associations[assocSoDef.Associations.FindItemIndexByName(associationName)];
                    // With a service object, the user chooses whether both RemoveAssociation flags
                    // are true or false. The message uses the selected row's display name while
                    // that row still exists, and otherwise the association's own display name.
                    if (assoc.AssociationServiceObject != null)
                    {
                        // The message text uses the selected row of this list when one still
                        // exists, and otherwise the association's display name.
                        if (ModalWindow.ShowMessage(_window.WindowHandle,
                                                    ModalWindowIconTypes.Question,
                                                    SmartObjectResources.QuestionHead,
                                                    string.Format(SmartObjectResources.DeleteAssocesMethodsMessage, (listView1.SelectedIndex > -1 && listView1.SelectedIndex < _set.Tables[0].Rows.Count) ? _set.Tables[0].Rows[listView1.SelectedIndex]["soDisplayname"] : assoc.Metadata.DisplayName),
                                                    ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No) == ModalWindowButtonTypes.Yes)
                        {
                            assocSoDef.RemoveAssociation(assoc, true, true);

                            // A blank method is added and then removed at the returned index
                            // before saving.
                            int newIndex = assocSoDef.Methods.Add(new SmartMethodDefinition());
                            assocSoDef.Methods.RemoveAt(newIndex);

                            assocSoDef.ProjectFile.Save();
                            assocSoDef.Save();
                        }
                        else
                        {
                            assocSoDef.RemoveAssociation(assoc, false, false);

                            assocSoDef.ProjectFile.Save();
                            assocSoDef.Save();
                        }
                    }
                    else
                    {
                        assocSoDef.RemoveAssociation(assoc);

                        assocSoDef.ProjectFile.Save();
                        assocSoDef.Save();
                    }
                }

                if (newInstance)
                {
                    assocSoDef.ProjectFile.Close();
                }
                assocSoDef = null;
            }
        }

        private void DeleteAll_Assoc(object sender, System.EventArgs e)
        {
            // One confirmation first empties the whole table. Every association is then removed
            // from the last index down, so removals never shift indexes still to be visited; for
            // three associations the order is 2, 1, 0. For each one, a kind-specific cleanup like
            // Delete_Assoc's is applied, and then the counterpart on the related definition is
            // removed.
            ModalWindowButtonTypes yesOrNo = ModalWindow.ShowMessage(_window.WindowHandle,
                                                     ModalWindowIconTypes.Warning,
                                                     SmartObjectResources.WarningHead,
                                                     SmartObjectResources.DeleteAssocesMessage,
                                                     ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No);
            if (yesOrNo == ModalWindowButtonTypes.Yes)
            {
                // The table is emptied before any removal, so the loop below does not need to keep
                // rows aligned with associations.
                this._set.Tables[0].Rows.Clear();

                for (int i = this._SoDef.Associations.Count - 1; i >= 0; i--)
                {
                    this._SoDef.Associations[i].PropertyChanged -= this.AssociationList_PropertyChanged;
                    string assocName = this._SoDef.Associations[i].Name;
                    string assocSO = this._SoDef.Associations[i].Metadata.DisplayName;

                    if (this._SoDef.Associations[i].AssociationServiceObject != null)
                    {
                        // With a service object, this prompt names the association's SmartObject
                        // system name rather than the row display text that Delete_Assoc uses.
                        if (ModalWindow.ShowMessage(_window.WindowHandle,
                                                    ModalWindowIconTypes.Question,
                                                    SmartObjectResources.QuestionHead,
                                                    string.Format(SmartObjectResources.DeleteAssocesMethodsMessage, this._SoDef.Associations[i].SmartObjectName),
                                                    ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No) == ModalWindowButtonTypes.Yes)
                        {
                            this._SoDef.RemoveAssociation(this._SoDef.Associations[i], true, true);
                        }
                        else
                        {
                            this._SoDef.RemoveAssociation(this._SoDef.Associations[i], false, false);
                        }
                    }
                    // many-many
                    else if (this._SoDef.Associations[i].AssociationType == AssociationType.ManyToMany)
                    {
                        Boolean closeFile = false;
                        SmartObjectDefinition compDef = this.GetDefinitioninProjectByName(_SoDef.Project, this._SoDef.Associations[i].CompositeObject, out closeFile);

                        if (compDef != null)
                        {
                            string soName = this._SoDef.Associations[i].SmartObjectName;
                            string orgName = this._SoDef.Name;
                            AssociationDefinition assocComp = null;
                            AssociationDefinition assocOrg = null;

                            if (compDef.Associations.ContainsName(compDef.Name + "_" + soName))
                            {
                                assocComp = compDef.Associations[compDef.Name + "_" + soName];
                            }

                            if (compDef.Associations.ContainsName(compDef.Name + "_" + orgName))
                            {
                                assocOrg = compDef.Associations[compDef.Name + "_" + orgName];
                            }

                            if (compDef.Associations.ContainsName(orgName + "_" + soName + "_" + soName))
                            {
                                assocComp = compDef.Associations[orgName + "_" + soName + "_" + soName];
                            }

                            if (compDef.Associations.ContainsName(orgName + "_" + soName + "_" + orgName))
                            {
                                assocOrg = compDef.Associations[orgName + "_" + soName + "_" + orgName];
                            }

                            if (assocComp != null)
                            {
                                compDef.RemoveAssociation(assocComp);
                            }

                            if (assocOrg != null)
                            {

                                compDef.RemoveAssociation(assocOrg);
                            }

                            compDef.ProjectFile.Save();
                            compDef.Save();

                            if (closeFile)
                            {
                                compDef.ProjectFile.Close();
                            }

                            compDef = null;
                        }

                        this._SoDef.RemoveAssociation(this._SoDef.Associations[i]);
                    }
                    //Manual
                    else if (!string.IsNullOrEmpty(this._SoDef.Associations[i].CompositeAssociation))
                    {
                        // Only the other definition's association named by CompositeAssociation is
                        // removed here. A second association in this definition that shares the
                        // same name is handled on its own turn of the loop.
                        string otherassociationName = this._SoDef.Associations[i].CompositeAssociation;

                        this.RemoveAssocFromOtherSo(assocSO, otherassociationName);

                        AssociationDefinition assoc = this._SoDef.Associations[i];

                        this._SoDef.RemoveAssociation(assoc);
                    }
                    //Just remove
                    else
                    {
                        this._SoDef.RemoveAssociation(this._SoDef.Associations[i]);
                    }

                    //Lets remove the other side if its manual then update it.
                    Boolean newInstance = false;
                    // Inline counterpart of RemoveAssocFromOtherSo for the association's own name,
                    // except that only the definition is saved. The file is closed only when it
                    // was opened here and still has a project file.
                    SmartObjectDefinition assocSoDef = this.GetDefinitioninProject(_SoDef.Project, assocSO, out newInstance);
                    if (assocSoDef != null)
                    {
                        if (assocSoDef.Associations.FindItemIndexByName(assocName) > -1)
                        {
                            AssociationDefinition assoc = assocSoDef.Associations[assocSoDef.Associations.FindItemIndexByName(assocName)];
                            if (assoc.AssociationServiceObject != null)
                            {
                                if (ModalWindow.ShowMessage(_window.WindowHandle,
                                                            ModalWindowIconTypes.Question,
                                                            SmartObjectResources.QuestionHead,
                                                            string.Format(SmartObjectResources.DeleteAssocesMethodsMessage, assoc.Metadata.DisplayName),
                                                            ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No) == ModalWindowButtonTypes.Yes)
                                {
                                    assocSoDef.RemoveAssociation(assoc, true, true);
                                }
                                else
                                {
                                    assocSoDef.RemoveAssociation(assoc, false, false);
                                }
                            }
                            else
                            {
                                assocSoDef.RemoveAssociation(assoc);
                            }

                            assocSoDef.Save();
                        }

                        if (newInstance && assocSoDef.ProjectFile != null)
                        {
                            assocSoDef.ProjectFile.Close();
                        }

                        assocSoDef = null;
                    }
                }

                // Every button except Add ends up dimmed and disabled, because the list is now
                // empty.
                this.EditImage.Source = SOImage.GetItemPicture("EditDim.gif");
                this.RemoveImage.Source = SOImage.GetItemPicture("RemoveDim.gif");
                this.RemoveAllImage.Source = SOImage.GetItemPicture("RemoveAllDim.gif");

                EditButton.IsEnabled = false;
                DeleteButton.IsEnabled = false;
                DeleteAllButton.IsEnabled = false;
            }
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            // Detaches every event subscription this page made and releases the DataSet, so _SoDef
            // can outlive the page without calling back into it. The field references are cleared
            // even when disposing is false.
            if (disposing)
            {
                if (_SoDef != null)
                {
                    // A new delegate instance still removes the earlier subscription, because
                    // delegates compare equal by target and method.
                    this._SoDef.ItemAdded -= new EventHandler<ItemChangeEventArgs>(this._SoDef_ItemAdded);

                    if (this._SoDef.Associations != null)
                    {
                        for (int i = 0; i < this._SoDef.Associations.Count; i++)
                        {
                            this._SoDef.Associations[i].PropertyChanged -= this.AssociationList_PropertyChanged;
                        }
                    }
                }

                if (_set != null)
                {
                    // Tables.Clear inside the loop drops Count to zero, so the loop body runs at
                    // most once and clears every table in that pass.
                    for (int i = 0; i < _set.Tables.Count; i++)
                    {
                        _set.Tables[i].Rows.Clear();
                        _set.Tables.Clear();
                    }
                    _set.Dispose();
                }

                this.Loaded -= this.AssociationList_Loaded;
            }
            _window = null;
            _set = null;
            _SoDef = null;

            base.Dispose(disposing);
        }

    }
}
