/*
 * Builds the export wizard page where the user picks a target environment and its servers and
 * names the deployment label. When the page is initialized, it runs these steps in order: load
 * resources, build a tree of the project's non-excluded files and folders, load every
 * environment's fields into WizardData.EnvironmentFields, set a default label name, lay out the
 * grid rows, then apply saved history values. Choosing an environment refills the two server
 * combos from that environment's fields, and each server combo's selection handler copies the
 * chosen field name into WizardData. The label name and description are copied back into
 * WizardData whenever the page is left or validated.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Resources;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.SmartObjects.Authoring;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Wizards.Deployment.Resources;
using SourceCode.Workflow.WizardFramework.Localization;


namespace SourceCode.Workflow.Wizards.Export
{
    /// <summary>
    /// Interaction logic for ProjectDetailsPage.xaml
    /// </summary>
    public partial class ProjectDetailsPage : WizardPage
    {
        /// <summary>
        /// Shared wizard whose WizardData every handler reads and writes, and whose
        /// EnvironmentLibrary supplies the environments and their fields.
        /// </summary>
        private ExportWizard _exportWizard;

        private bool hasfiles = false;
        /// <summary>
        /// Created on first use by ResMngr rather than in the constructor.
        /// </summary>
        private SourceCode.Workflow.WizardFramework.Localization.ResManager _resMngr;

        /// <summary>
        /// Initialize the page
        /// </summary>
        /// <param name="ExportWizard"></param>
        public ProjectDetailsPage(ExportWizard ExportWizard)
        {
            // Assigned before InitializeComponent because the OnInitialized override runs when the
            // markup finishes loading, and it reaches this field through Initialize.
            this._exportWizard = ExportWizard;

            InitializeComponent();

            this.PageHelpIndex = "30002";
        }

        #region Public Properties

        /// <summary>
        /// Resource manager
        /// </summary>
        public SourceCode.Workflow.WizardFramework.Localization.ResManager ResMngr
        {
            get
            {
                // Lazily built from the static ResourceString of the wizard type, so the first
                // caller, normally OnInitialized, creates the instance every later lookup reuses.
                if (this._resMngr == null)
                {
                    this._resMngr = new SourceCode.Workflow.WizardFramework.Localization.ResManager(ExportWizard.ResourceString);
                }
                return this._resMngr;
            }
        }

        /// <summary>
        /// Current selected culture
        /// </summary>
        public System.Globalization.CultureInfo CI
        {
            // Read on every access rather than cached, so it follows any change to the thread's UI
            // culture.
            get
            {
                return System.Globalization.CultureInfo.CurrentUICulture;
            }
        }

        #endregion



        #region Protected Methods

        /// <summary>
        /// Called when page is shown
        /// </summary>
        protected override bool OnActivate()
        {
            // This branch uses the wizard's WizardMode, while SetRows uses
            // WizardData.AdvancedMode, so the description text and the row layout are chosen by
            // two separate settings.
            if (this.Wizard.WizardMode == WizardModes.Normal)
            {
                lblDescription1.Text = this.GetResString("lblDescription1Normal");
                // In Normal mode the second description line shows the project name instead of a
                // resource string.
                lblDescription2.Text = this._exportWizard.WizardData.Project.Name;

            }
            else
            {
                lblDescription1.Text = this.GetResString("lblDescription1Advanced");
                lblDescription2.Text = this.GetResString("lblDescription2");
            }

            // Reapplied on each activation so the visible rows follow AdvancedMode if it changed
            // after initialization.
            this.SetRows();

            return true;
        }

        /// <summary>
        /// Called when page is hidden
        /// </summary>
        protected override bool OnDeactivate()
        {

            // Copying here as well as in OnValidate means the typed label reaches WizardData
            // whether the user leaves the page backward or forward.
            this._exportWizard.WizardData.DeploymentLabelName = txtVersionName.Text;
            this._exportWizard.WizardData.DeploymentLabelDescription = txtVersionDescription.Text;
            return base.OnDeactivate();

        }

        /// <summary>
        /// Called when user presses next/finish
        /// </summary>
        /// <returns></returns>
        protected override bool OnValidate()
        {

            this._exportWizard.WizardData.DeploymentLabelName = txtVersionName.Text;
            this._exportWizard.WizardData.DeploymentLabelDescription = txtVersionDescription.Text;

            return base.OnValidate();
        }

        /// <summary>
        /// Localization
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Resources are applied before Initialize so the controls carry localized text before
            // they are filled with data.
            this.ResMngr.InitializeResources(this);

            // The order inside Initialize matters: environments must be loaded before
            // SetHistoryValues tries to select saved entries in the combos.
            this.Initialize(e);

        }

        /// <summary>
        /// If environment selection has changed, refresh the fields
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cboEnvironment_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                // Without an environment library the server combos are left untouched.
                if (this._exportWizard.EnvironmentLibrary != null)
                {
                    Label lblItem = new Label();
                    // Environment combo items are the plain name strings added by GetEnvironments,
                    // so ToString yields the environment name stored in WizardData.
                    this._exportWizard.WizardData.SelectedEnvironment = cboEnvironment.SelectedItem.ToString();
                    // The loop does not stop at the first match, so if two environments differ
                    // only by letter case, the last one fills the combos.
                    foreach (EnvironmentInstance envInstance in this._exportWizard.EnvironmentLibrary.CurrentTemplate.Environments)
                    {
                        // Names are compared ordinally and ignoring case, so "Dev" selects an
                        // environment named "DEV".
                        if (string.Compare(this._exportWizard.WizardData.SelectedEnvironment, envInstance.EnvironmentName, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // Reloads this environment's fields from the library before searching
                            // them for server entries.
                            _exportWizard.EnvironmentLibrary.GetEnvironmentFields(envInstance);

                            // Only fields of the workflow management server field type are listed;
                            // an empty list leaves the combo empty because the loop bound Count -
                            // 1 is -1.
                            List<EnvironmentField> matchingFields = envInstance.FindMatchingFields(typeof(WorkflowManagementServerField));
                            cboWorkflowManagementServer.Items.Clear();
                            for (int i = 0; i <= matchingFields.Count - 1; i++)
                            {
                                lblItem = new Label();
                                lblItem.Height = 16.0;
                                lblItem.Content = matchingFields[i].FieldName;
                                // Each item shows the field name and keeps the field value in Tag,
                                // but the selection handlers store only the shown name in
                                // WizardData.
                                lblItem.Tag = matchingFields[i].Value;
                                cboWorkflowManagementServer.Items.Add(lblItem);
                            }
                            // Shows the environment's default server field by name; like the
                            // SmartObject default below, a missing default leaves the combo with
                            // no text.
                            try { cboWorkflowManagementServer.Text = envInstance.GetDefaultField(typeof(WorkflowManagementServerField)).FieldName; }
                            catch (NullReferenceException) { }

                            // Same fill pattern as above, this time with the SmartObject server
                            // fields.
                            matchingFields = envInstance.FindMatchingFields(typeof(SmartObjectField));
                            cboSmartObjectServer.Items.Clear();
                            for (int i = 0; i <= matchingFields.Count - 1; i++)
                            {
                                lblItem = new Label();
                                lblItem.Height = 16.0;
                                lblItem.Content = matchingFields[i].FieldName;
                                lblItem.Tag = matchingFields[i].Value;
                                cboSmartObjectServer.Items.Add(lblItem);
                            }
                            // Any failure while reading the default field, not only a null result,
                            // is ignored and leaves the combo text unchanged.
                            try { cboSmartObjectServer.Text = envInstance.GetDefaultField(typeof(SmartObjectField)).FieldName; }
                            catch (Exception) { }
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        private void cboWorkflowServer_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                // Items are the Labels built in cboEnvironment_SelectionChanged, so the cast
                // matches them.
                Label lblItem = (Label)cboWorkflowManagementServer.SelectedItem;
                // Clearing the items during an environment change leaves no selected item;
                // returning here keeps the previously stored server name in WizardData.
                if (lblItem == null)
                    return;

                // Stores the field name shown in the combo, not the field value held in Tag.
                this._exportWizard.WizardData.WorkflowManagementServer = lblItem.Content.ToString();
            }
            catch (Exception) { }
        }

        private void cboSmartObjectServer_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                Label lblItem = (Label)cboSmartObjectServer.SelectedItem;
                if (lblItem == null)
                    return;

                // Stores the SmartObject server field name; the null check above covers the
                // cleared-list case in the same way as the workflow server handler.
                this._exportWizard.WizardData.SmartObjectServer = lblItem.Content.ToString();
            }
            catch (Exception) { }
        }

        private void cboSmartFunctionServer_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                Label lblItem = (Label)cboSmartFunctionServer.SelectedItem;
                if (lblItem == null)
                    return;

                // Same pattern for the SmartFunction server: the shown name goes into WizardData,
                // and exceptions are ignored.
                this._exportWizard.WizardData.SmartFunctionServer = lblItem.Content.ToString();

            }
            catch (Exception) { }
        }

        #endregion

        private void cboCategory_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {

        }

        #region Private Methods

        /// <summary>
        /// Get the value of the specified resource
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        private string GetResString(string field)
        {
            // Looks up a localized string by key through the lazily created resource manager.
            return this.ResMngr.GetString(field);
        }

        private static string GetLogonUser()
        {
            try
            {
                string user = System.Security.Principal.WindowsIdentity.GetCurrent().Name.ToString();
                return user;
            }
            catch
            {
                // Any failure yields an empty string, so the default label then starts with " - ".
                return "";
            }
        }

        /// <summary>
        /// Create a grd length from a double
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        private GridLength GridLength(double val)
        {
            // The single-argument constructor creates a pixel-based length; SetRows passes 0 to
            // collapse a row and positive values for fixed heights.
            return new GridLength(val);
        }

        /// <summary>
        /// Set historical values, project tree, and set rows to be shown/hidden
        /// </summary>
        /// <param name="e"></param>
        private void Initialize(EventArgs e)
        {
            // The tree is built once, during initialization, and is not rebuilt on activation.
            this.PopulateProjectTree();

            this.GetEnvironments();
            // The default label is the user name, " - ", and the current time formatted by the
            // current culture; it is stored in WizardData and shown in the text box.
            this._exportWizard.WizardData.DeploymentLabelName = GetLogonUser() + " - " + DateTime.Now.ToString();
            txtVersionName.Text = this._exportWizard.WizardData.DeploymentLabelName;
            this.SetRows();
            // Runs last so that any saved history label overwrites the default name set just
            // above.
            SetHistoryValues();
        }

        /// <summary>
        /// Populate the environment combo box with the available environments
        /// </summary>
        private void GetEnvironments()
        {
            try
            {
                if (this._exportWizard.EnvironmentLibrary != null)
                {
                    if (this._exportWizard.EnvironmentLibrary.CurrentTemplate != null)
                    {
                        // The connection stays open across the whole loop so that each
                        // environment's fields can be loaded, and it is closed after the loop.
                        _exportWizard.EnvironmentLibrary.ConnectToServer();

                        // Clearing first keeps environments from an earlier load out of the
                        // dictionary.
                        _exportWizard.WizardData.EnvironmentFields.Clear();
                        foreach (EnvironmentInstance environmentInstance in _exportWizard.EnvironmentLibrary.CurrentTemplate.Environments)
                        {
                            // Set only inside the loop, so it becomes true only when the template
                            // lists at least one environment.
                            _exportWizard.WizardData.IsConnectedToEnvironment = true;
                            cboEnvironment.Items.Add(environmentInstance.EnvironmentName);
                            _exportWizard.EnvironmentLibrary.GetEnvironmentFields(environmentInstance);

                            Dictionary<string, string> environmentFields = new Dictionary<string, string>();
                            foreach (EnvironmentField environmentField in environmentInstance.EnvironmentFields)
                            {
                                // For duplicate field names the first value wins; for example, two
                                // fields named A with values 1 and 2 leave A mapped to 1.
                                if (!environmentFields.ContainsKey(environmentField.FieldName))
                                {
                                    environmentFields.Add(environmentField.FieldName, environmentField.Value);
                                }
                            }
                            // A repeated environment name replaces the earlier field dictionary
                            // instead of throwing on a duplicate key.
                            if (!_exportWizard.WizardData.EnvironmentFields.ContainsKey(environmentInstance.EnvironmentName))
                            {
                                _exportWizard.WizardData.EnvironmentFields.Add(environmentInstance.EnvironmentName, environmentFields);
                            }
                            else
                            {
                                _exportWizard.WizardData.EnvironmentFields[environmentInstance.EnvironmentName] = environmentFields;
                            }

                        }
                        _exportWizard.EnvironmentLibrary.Disconnect();
                    }

                    // The library's current environment becomes the default text; SetHistoryValues
                    // may later replace it with a saved choice.
                    if (this._exportWizard.EnvironmentLibrary.CurrentEnvironment != null)
                    {
                        cboEnvironment.Text = this._exportWizard.EnvironmentLibrary.CurrentEnvironment.EnvironmentName;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Populate the project tree
        /// </summary>
        private void PopulateProjectTree()
        {
            try
            {
                IProject project = this._exportWizard.WizardData.Project;
                MemoryStream ms = new MemoryStream();
                IconBitmapDecoder item = null;
                ImageSource bitmapSource = null;
                BitmapImage bitImage = new BitmapImage();
                Image imgProj = new Image();

                #region Parent level

                // Top-level files are added straight to the tree as Canvas rows, not as
                // TreeViewItems, so they have no expander.
                foreach (IProjectFile file in project.Files)
                {
                    if (file.Excluded == false)
                    {
                        imgProj = new Image();
                        Label label = new Label();
                        Canvas canvas = new Canvas();


                        label.Height = 26.0;
                        // Process files get a PNG icon built from the Process resource.
                        if (typeof(Process).IsAssignableFrom(file.ContentType))
                        {
                            bitImage = CommonMethods.CreateBitmapFromSource(Resource.Process, ImageFormat.Png);
                            imgProj.Source = bitImage;
                        }

                        // For SmartObject files, the SmartObject icon resource is saved to a
                        // stream and decoded, and its first frame becomes the image.
                        if (typeof(SmartObjectDefinition).IsAssignableFrom(file.ContentType))
                        {
                            label = new Label();
                            ms = new MemoryStream();
                            Resource.SmartObject.Save(ms);
                            item = new IconBitmapDecoder(ms, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
                            bitmapSource = item.Frames[0];
                            imgProj.Source = bitmapSource;
                        }

                        // Files of any other content type are still listed at this level, with a
                        // label but an empty image.
                        label.Content = file.Name;
                        label.Width = 5000.0;
                        canvas.Height = 18.0;
                        canvas.Children.Add(imgProj);
                        canvas.Children.Add(label);
                        // The Canvas is added to the tree before its children are positioned;
                        // attached Canvas properties take effect whenever they are set.
                        this.ProjectTreeView.Items.Add(canvas);

                        Canvas.SetLeft(label, 15.0);
                        Canvas.SetLeft(imgProj, -2.0);
                        Canvas.SetTop(imgProj, 2.0);
                    }
                }
                // Requires the project to implement IProjectFoldersContainer; otherwise the cast
                // throws and the catch block rethrows the exception.
                foreach (IProjectFolder folder in ((IProjectFoldersContainer)this._exportWizard.WizardData.Project).Folders)
                {
                    Label doc = new Label();
                    Canvas stackPanel = new Canvas();
                    imgProj = new Image();
                    doc.Height = 26.0;

                    ms = new MemoryStream();
                    Resource.folder_closed16x16.Save(ms);
                    item = new IconBitmapDecoder(ms, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
                    bitmapSource = item.Frames[0];


                    imgProj.Source = bitmapSource;



                    stackPanel.Height = 18.0;
                    stackPanel.Children.Add(imgProj);
                    stackPanel.Children.Add(doc);
                    doc.Content = folder.Name;
                    doc.Width = 5000.0;
                    TreeViewItem subTreeViewItem = new TreeViewItem();

                    subTreeViewItem.Header = stackPanel;

                    Canvas.SetLeft(doc, 15.0);
                    Canvas.SetTop(imgProj, 2.0);

                    // Folders with no subfolders and no files are skipped entirely.
                    if (folder.Folders.Count > 0 || folder.Files.Count > 0)
                    {
                        // The folder item is filled by RecurseFolder first and only then attached
                        // to the tree.
                        if (this.RecurseFolder(folder, subTreeViewItem))
                        {
                            this.ProjectTreeView.Items.Add(subTreeViewItem);
                        }
                    }
                }

                #endregion
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Recursively adds all items to the project tree
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="treeViewItem"></param>
        private bool RecurseFolder(IProjectFolder folder, TreeViewItem treeViewItem)
        {
            // Fills treeViewItem depth-first: the folder's own files first, then one child item
            // for each non-empty subfolder.
            MemoryStream ms = new MemoryStream();
            IconBitmapDecoder item = null;
            ImageSource bitmapSource = null;
            BitmapImage bitImage = new BitmapImage();
            Image imgProj = new Image();
            // Unlike the top level, files here are added only when they are Processes or
            // SmartObjects; other content types are not shown.
            foreach (IProjectFile file in folder.Files)
            {
                if (file.Excluded == false)
                {
                    imgProj = new Image();
                    Label label = new Label();
                    Canvas canvas = new Canvas();
                    label.Height = 26.0;
                    label.Width = 5000.0;
                    // Process rows reuse the same layout as at the top level: an 18-unit Canvas
                    // with the label offset 15 to the right of the icon.
                    if (typeof(Process).IsAssignableFrom(file.ContentType))
                    {
                        bitImage = CommonMethods.CreateBitmapFromSource(Resource.Process, ImageFormat.Png);
                        imgProj.Source = bitImage;
                        label.Content = file.Name;
                        label.Width = 5000.0;
                        canvas.Height = 18.0;
                        canvas.Children.Add(imgProj);
                        canvas.Children.Add(label);
                        treeViewItem.Items.Add(canvas);

                        Canvas.SetLeft(label, 15.0);
                        Canvas.SetTop(imgProj, 2.0);

                        hasfiles = true;
                    }

                    // SmartObject rows also shift the icon 2 units left, matching the top-level
                    // SmartObject layout.
                    if (typeof(SmartObjectDefinition).IsAssignableFrom(file.ContentType))
                    {
                        ms = new MemoryStream();
                        Resource.SmartObject.Save(ms);
                        item = new IconBitmapDecoder(ms, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
                        bitmapSource = item.Frames[0];
                        imgProj.Source = bitmapSource;
                        label.Content = file.Name;
                        label.Width = 5000.0;
                        canvas.Height = 18.0;
                        canvas.Children.Add(imgProj);
                        canvas.Children.Add(label);
                        treeViewItem.Items.Add(canvas);
                        Canvas.SetLeft(label, 15.0);
                        Canvas.SetLeft(imgProj, -2.0);
                        Canvas.SetTop(imgProj, 2.0);

                        hasfiles = true;
                    }
                }
            }
            // Subfolders get a closed-folder icon decoded from an icon resource, in the same way
            // as top-level folders.
            foreach (IProjectFolder projectFolder in folder.Folders)
            {
                Label doc = new Label();
                Canvas stackPanel = new Canvas();
                imgProj = new Image();
                doc.Height = 26.0;

                ms = new MemoryStream();
                Resource.folder_closed16x16.Save(ms);
                item = new IconBitmapDecoder(ms, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
                bitmapSource = item.Frames[0];


                imgProj.Source = bitmapSource;

                stackPanel.Height = 18.0;
                stackPanel.Children.Add(imgProj);
                stackPanel.Children.Add(doc);
                doc.Content = projectFolder.Name;
                TreeViewItem subTreeViewItem = new TreeViewItem();


                subTreeViewItem.Header = stackPanel;

                Canvas.SetLeft(doc, 15.0);
                Canvas.SetTop(imgProj, 2.0);

                // A subfolder is recursed into only when it has subfolders or files, which also
                // bounds the recursion at the leaves.
                if (projectFolder.Folders.Count > 0 || projectFolder.Files.Count > 0)
                {
                    if (this.RecurseFolder(projectFolder, subTreeViewItem))
                    {
                        treeViewItem.Items.Add(subTreeViewItem);
                        hasfiles = true;
                    }
                }
            }
            // Every path ends by returning true, so callers attach each folder that has any
            // subfolders or files, even when all its files are excluded.
            return true;
        }

        /// <summary>
        /// Determine what rows should be visible
        /// </summary>
        private void SetRows()
        {
            // The grid must define at least 22 rows; both branches write indexes 0 to 21, and a
            // height of 0 collapses a row.
            if (!_exportWizard.WizardData.AdvancedMode)
            {
                // Non-advanced layout keeps only rows 0, 1, 12, 13 and 20, at heights of 18, 25,
                // 18, 5 and 150, which adds up to 216 units.
                this.grdMain.RowDefinitions[0].Height = this.GridLength(18.0);
                this.grdMain.RowDefinitions[1].Height = this.GridLength(25.0);

                // Rows 2 to 11 collapse, hiding every row they contain in this mode.
                this.grdMain.RowDefinitions[2].Height = this.GridLength(0);
                this.grdMain.RowDefinitions[3].Height = this.GridLength(0);
                this.grdMain.RowDefinitions[4].Height = this.GridLength(0);
                this.grdMain.RowDefinitions[5].Height = this.GridLength(0);
                this.grdMain.RowDefinitions[6].Height = this.GridLength(0);
                this.grdMain.RowDefinitions[7].Height = this.GridLength(0);
                this.grdMain.RowDefinitions[8].Height = this.GridLength(0);
                this.grdMain.RowDefinitions[9].Height = this.GridLength(0);
                this.grdMain.RowDefinitions[10].Height = this.GridLength(0);
                this.grdMain.RowDefinitions[11].Height = this.GridLength(0);

                this.grdMain.RowDefinitions[12].Height = this.GridLength(18.0);
                this.grdMain.RowDefinitions[13].Height = this.GridLength(5.0);

                this.grdMain.RowDefinitions[14].Height = this.GridLength(0.0);
                this.grdMain.RowDefinitions[15].Height = this.GridLength(0.0);
                this.grdMain.RowDefinitions[16].Height = this.GridLength(0.0);
                this.grdMain.RowDefinitions[17].Height = this.GridLength(0.0);
                this.grdMain.RowDefinitions[18].Height = this.GridLength(0.0);
                this.grdMain.RowDefinitions[19].Height = this.GridLength(0.0);

                // Row 20 is shown at 150 units only in this mode; the advanced branch collapses
                // it.
                this.grdMain.RowDefinitions[20].Height = this.GridLength(150.0);

                this.grdMain.RowDefinitions[21].Height = this.GridLength(0.0);
            }
            else
            {
                // The advanced layout opens rows 0 to 7, 9 and 11 to 16, adding up to 201 units,
                // while rows 8, 10 and 17 to 21 stay collapsed.
                this.grdMain.RowDefinitions[0].Height = this.GridLength(18.0);
                this.grdMain.RowDefinitions[1].Height = this.GridLength(25.0);
                this.grdMain.RowDefinitions[2].Height = this.GridLength(5.0);
                this.grdMain.RowDefinitions[3].Height = this.GridLength(5.0);
                this.grdMain.RowDefinitions[4].Height = this.GridLength(25.0);
                this.grdMain.RowDefinitions[5].Height = this.GridLength(5.0);
                this.grdMain.RowDefinitions[6].Height = this.GridLength(25.0);
                this.grdMain.RowDefinitions[7].Height = this.GridLength(5.0);
                this.grdMain.RowDefinitions[8].Height = this.GridLength(0.0);
                this.grdMain.RowDefinitions[9].Height = this.GridLength(5.0);
                this.grdMain.RowDefinitions[10].Height = this.GridLength(0.0);
                this.grdMain.RowDefinitions[11].Height = this.GridLength(5.0);

                this.grdMain.RowDefinitions[12].Height = this.GridLength(18.0);
                this.grdMain.RowDefinitions[13].Height = this.GridLength(5.0);

                this.grdMain.RowDefinitions[14].Height = this.GridLength(25.0);
                this.grdMain.RowDefinitions[15].Height = this.GridLength(5.0);
                this.grdMain.RowDefinitions[16].Height = this.GridLength(25.0);
                this.grdMain.RowDefinitions[17].Height = this.GridLength(0);
                this.grdMain.RowDefinitions[18].Height = this.GridLength(0);
                this.grdMain.RowDefinitions[19].Height = this.GridLength(0);
                this.grdMain.RowDefinitions[20].Height = this.GridLength(0);
                this.grdMain.RowDefinitions[21].Height = this.GridLength(0);
            }
        }

        /// <summary>
        /// Set values if any previous history exists
        /// </summary>
        private void SetHistoryValues()
        {
            try
            {
                // Each saved value is applied only when it is neither null nor empty, so missing
                // history leaves the defaults from Initialize in place.
                if (_exportWizard.WizardData.HistorySelectedEnvironment != null && _exportWizard.WizardData.HistorySelectedEnvironment != string.Empty)
                {
                    cboEnvironment.Text = this._exportWizard.WizardData.HistorySelectedEnvironment;
                }
                if (_exportWizard.WizardData.HistorySelectedWorkflowManagementServer != null && _exportWizard.WizardData.HistorySelectedWorkflowManagementServer != string.Empty)
                {
                    // The "$Field=" marker is removed before display; for example,
                    // "$Field=Server1" becomes "Server1".
                    cboWorkflowManagementServer.Text = this._exportWizard.WizardData.HistorySelectedWorkflowManagementServer.Replace("$Field=", "");
                }
                if (_exportWizard.WizardData.HistorySelectedSmartObjectServer != null && _exportWizard.WizardData.HistorySelectedSmartObjectServer != string.Empty)
                {
                    cboSmartObjectServer.Text = this._exportWizard.WizardData.HistorySelectedSmartObjectServer.Replace("$Field=", "");
                }
                if (_exportWizard.WizardData.HistoryLabelName != null && _exportWizard.WizardData.HistoryLabelName != string.Empty)
                {
                    // A saved label name replaces the user-and-time default written in Initialize.
                    this.txtVersionName.Text = this._exportWizard.WizardData.HistoryLabelName.Replace("$Field=", "");
                }
                if (_exportWizard.WizardData.HistoryLabelDescription != null && _exportWizard.WizardData.HistoryLabelDescription != string.Empty)
                {
                    this.txtVersionDescription.Text = this._exportWizard.WizardData.HistoryLabelDescription.Replace("$Field=", "");
                }
                // When nothing is selected and items exist, the first item is selected by default.
                if (cboEnvironment.SelectedIndex == -1 && cboEnvironment.Items.Count >= 1)
                {
                    // Moving the selection from -1 to 0 raises cboEnvironment_SelectionChanged,
                    // which fills the server combos before the two checks below look for their
                    // items.
                    cboEnvironment.SelectedIndex = 0;
                }
                if (cboWorkflowManagementServer.SelectedIndex == -1 && cboWorkflowManagementServer.Items.Count >= 1)
                {
                    // A selection made here also raises the server handler, which stores the
                    // chosen name in WizardData.
                    cboWorkflowManagementServer.SelectedIndex = 0;
                }
                if (cboSmartObjectServer.SelectedIndex == -1 && cboSmartObjectServer.Items.Count >= 1)
                {
                    cboSmartObjectServer.SelectedIndex = 0;
                }
            }
            catch { }

        }

        #endregion
    }
}
