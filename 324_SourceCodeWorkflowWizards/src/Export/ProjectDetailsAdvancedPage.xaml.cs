/*
 * Shows an export wizard page that lists the current project's contents as a tree. When the page
 * is initialized, localized resources are applied and PopulateProjectTree reads the project from
 * the wizard's shared WizardData. It writes the project name to a label, then builds rows for
 * non-excluded process and SmartObject files, followed by folders. Each folder becomes an
 * expandable TreeViewItem that RecurseFolder fills depth first, adding that folder's file rows and
 * then its subfolders. The page only displays the project and never changes it.
 */
using System;
using System.Windows.Controls;
using System.IO;
using Deploy = SourceCode.Workflow.Wizards.Deployment;
using WizFramework = SourceCode.Workflow.WizardFramework;
using System.Windows.Media.Imaging;
using WizardPageForm = SourceCode.Workflow.WizardFramework.WizardPage;
using SourceCode.Workflow.WizardFramework.Localization;
using System.Globalization;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Wizards.Deployment.Resources;

namespace SourceCode.Workflow.Wizards.Export
{
    public partial class ProjectDetailsAdvancedPage : WizFramework.WizardPage
    {
        /// <summary>
        /// Wizard that owns this page; its WizardData.Project is the source of everything the tree
        /// shows.
        /// </summary>
        private ExportWizard _exportWizard;
        /// <summary>
        /// Set to true by RecurseFolder each time it adds a file row or a subfolder item; nothing
        /// in this class resets it or reads it back.
        /// </summary>
        private bool hasfiles;

        public ProjectDetailsAdvancedPage(ExportWizard ExportWizard)
        {
            _exportWizard = ExportWizard;
            this.InitializeComponent();
            this.PageHelpIndex = "30003";
        }

        #region Properties
        private SourceCode.Workflow.WizardFramework.Localization.ResManager _resMngr;
        public SourceCode.Workflow.WizardFramework.Localization.ResManager ResMngr
        {
            get
            {
                // Created on first use, so it exists when OnInitialized calls InitializeResources,
                // and is created again if read after Dispose has cleared it.
                if (_resMngr == null)
                {
                    _resMngr = new SourceCode.Workflow.WizardFramework.Localization.ResManager(ExportWizard.ResourceString);
                }
                return _resMngr;
            }
        }

        public CultureInfo CI
        {
            get
            {
                // Read from the current thread on each access rather than stored.
                return CultureInfo.CurrentUICulture;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// method to activate the page
        /// </summary>
        /// <returns>boolean</returns>
        protected override bool OnActivate()
        {
            // Always lets the page be shown; the tree is not rebuilt on activation.
            return true;
        }
        /// <summary>
        /// method to handle intl pge
        /// </summary>
        /// <param name="e">eventsargs</param>
        protected override void OnInitialized(EventArgs e)
        {
            // Order matters: base initialization, then localized resources, then the tree, which
            // is built once here.
            base.OnInitialized(e);
            ResMngr.InitializeResources(this);
            Initialize(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposes the manager only if it was ever created, then clears the field so a
                // later ResMngr read would make a new one.
                if (_resMngr != null)
                {
                    _resMngr.Dispose();
                }
                _resMngr = null;
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// method to initialize the page
        /// </summary>
        /// <param name="e">eventsargs</param>
        void Initialize(EventArgs e)
        {
            PopulateProjectTree();
        }

        void PopulateProjectTree()
        {

            // A null project or project name would throw a NullReferenceException here.
            SourceCode.Framework.IProject project = _exportWizard.WizardData.Project;
            lblProjectTitle.Text = project.Name.ToString();




            //get the required icons
            System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
            IconBitmapDecoder iconDecoder2 = null;
            System.Windows.Media.ImageSource imageSourceIcon2 = null;
            BitmapImage bi = new BitmapImage();
            System.Windows.Controls.Image img = new System.Windows.Controls.Image(); ;
            // Top-level files become plain Canvas rows added straight to the TreeView, so they
            // have no expander. Excluded files, and files whose content type is neither a Process
            // nor a SmartObjectDefinition, get no row.
            foreach (SourceCode.Framework.IProjectFile pFile in project.Files)
            {
                if (pFile.Excluded == false)
                {
                    img = new System.Windows.Controls.Image();
                    Label label = new Label();
                    Canvas panel = new Canvas();

                    // Each row is a Canvas 18 units tall holding an icon and a 26-tall label; the
                    // Canvas height sets the row spacing and the label may extend past it.
                    label.Height = 26;
                    // IsAssignableFrom also accepts content types derived from Process.
                    if (typeof(Process).IsAssignableFrom(pFile.ContentType))
                    {
                        // Process rows use a PNG bitmap converted from the resource, while
                        // SmartObject and folder icons are decoded as icons below.
                        bi = SourceCode.Workflow.WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(SourceCode.Workflow.Wizards.Deployment.Resources.Resource.Process, System.Drawing.Imaging.ImageFormat.Png);

                        img.Source = bi;

                        label.Content = pFile.Name;
                        // A very wide label keeps long file names from being cut off at the
                        // label's edge.
                        label.Width = 5000;

                        panel.Height = 18;
                        panel.Children.Add(img);
                        panel.Children.Add(label);
                        ProjectTreeView.Items.Add(panel);

                        // The label starts 15 units in so it sits right of the icon, and the icon
                        // is moved 2 units down.
                        Canvas.SetLeft(label, 15);
                        Canvas.SetTop(img, 2);
                    }
                    if (typeof(SourceCode.SmartObjects.Authoring.SmartObjectDefinition).IsAssignableFrom(pFile.ContentType))
                    {
                        memoryStream = new System.IO.MemoryStream();
                        // The icon resource is saved into a new stream and its first frame
                        // decoded, so each row gets its own image source.
                        SourceCode.Workflow.Wizards.Deployment.Resources.Resource.SmartObject.Save(memoryStream);
                        iconDecoder2 = new IconBitmapDecoder(memoryStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
                        imageSourceIcon2 = iconDecoder2.Frames[0];

                        img.Source = imageSourceIcon2;

                        label.Content = pFile.Name;
                        label.Width = 5000;

                        panel.Height = 18;
                        panel.Children.Add(img);
                        panel.Children.Add(label);
                        ProjectTreeView.Items.Add(panel);

                        Canvas.SetLeft(label, 15);
                        // SmartObject icons are shifted 2 units left, unlike process icons.
                        Canvas.SetLeft(img, -2);
                        Canvas.SetTop(img, 2);
                    }
                }
            }

            // Folders are handled after all top-level files, so they appear below them.
            foreach (SourceCode.Framework.IProjectFolder pFolder in _exportWizard.WizardData.Project.Folders)
            {
                Label label = new Label();
                Canvas panel = new Canvas();
                img = new System.Windows.Controls.Image();

                label.Height = 26;
                memoryStream = new System.IO.MemoryStream();
                SourceCode.Workflow.Wizards.Deployment.Resources.Resource.folder_closed16x16.Save(memoryStream);
                iconDecoder2 = new IconBitmapDecoder(memoryStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
                imageSourceIcon2 = iconDecoder2.Frames[0];

                img.Source = imageSourceIcon2;

                panel.Height = 18;
                panel.Children.Add(img);
                panel.Children.Add(label);

                label.Content = pFolder.Name;
                label.Width = 5000;
                // Unlike file rows, each folder gets a TreeViewItem with the icon-and-name panel
                // as its header, so it can be expanded.
                TreeViewItem item = new TreeViewItem();
                item.Header = panel;

                Canvas.SetLeft(label, 15);
                Canvas.SetTop(img, 2);

                // A folder with no subfolders and no files is left out. Because RecurseFolder
                // always returns true, a folder with at least one file or subfolder is added even
                // if none of its files produce rows. Example: folder A holding process P and an
                // empty folder B yields A with child P, and B is not shown.
                if (pFolder.Folders.Count > 0 || pFolder.Files.Count > 0)
                {
                    if (RecurseFolder(pFolder, item) == true)
                        ProjectTreeView.Items.Add(item);
                }
            }
        }

        //recursive function
        bool RecurseFolder(SourceCode.Framework.IProjectFolder folder, TreeViewItem treeViewItem)
        {

            //get the required icons
            System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
            // Fills treeViewItem for folder: file rows first, with the same layout and type rules
            // as the top-level loop, then a TreeViewItem for each non-empty subfolder.
            IconBitmapDecoder iconDecoder2 = null;
            System.Windows.Media.ImageSource imageSourceIcon2 = null;
            BitmapImage bi = new BitmapImage();
            System.Windows.Controls.Image img = new System.Windows.Controls.Image(); ;
            foreach (SourceCode.Framework.IProjectFile pFile in folder.Files)
            {
                if (pFile.Excluded == false)
                {
                    img = new System.Windows.Controls.Image();
                    Label label = new Label();
                    Canvas panel = new Canvas();

                    label.Height = 26;
                    if (typeof(Process).IsAssignableFrom(pFile.ContentType))
                    {
                        bi = SourceCode.Workflow.WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(Deploy.Resources.Resource.Process, System.Drawing.Imaging.ImageFormat.Png);

                        img.Source = bi;

                        label.Content = pFile.Name;
                        label.Width = 5000;

                        panel.Height = 18;
                        panel.Children.Add(img);
                        panel.Children.Add(label);
                        // Rows go into the folder's item rather than the TreeView, which nests
                        // them under the folder.
                        treeViewItem.Items.Add(panel);

                        Canvas.SetLeft(label, 15);
                        Canvas.SetTop(img, 2);
                        hasfiles = true;
                    }
                    if (typeof(SourceCode.SmartObjects.Authoring.SmartObjectDefinition).IsAssignableFrom(pFile.ContentType))
                    {
                        memoryStream = new System.IO.MemoryStream();
                        SourceCode.Workflow.Wizards.Deployment.Resources.Resource.SmartObject.Save(memoryStream);
                        iconDecoder2 = new IconBitmapDecoder(memoryStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
                        imageSourceIcon2 = iconDecoder2.Frames[0];

                        img.Source = imageSourceIcon2;

                        label.Content = pFile.Name;
                        label.Width = 5000;

                        panel.Height = 18;
                        panel.Children.Add(img);
                        panel.Children.Add(label);
                        treeViewItem.Items.Add(panel);

                        Canvas.SetLeft(label, 15);
                        Canvas.SetLeft(img, -2);
                        Canvas.SetTop(img, 2);
                        hasfiles = true;
                    }
                }
            }

            // Subfolders pass the same emptiness check as top-level folders. Recursion stops at
            // folders with neither files nor subfolders, so its depth equals the project's folder
            // nesting.
            foreach (SourceCode.Framework.IProjectFolder pFolder in folder.Folders)
            {
                Label label = new Label();
                Canvas panel = new Canvas();
                img = new System.Windows.Controls.Image();

                label.Height = 26;
                memoryStream = new System.IO.MemoryStream();
                SourceCode.Workflow.Wizards.Deployment.Resources.Resource.folder_closed16x16.Save(memoryStream);
                iconDecoder2 = new IconBitmapDecoder(memoryStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
                imageSourceIcon2 = iconDecoder2.Frames[0];

                img.Source = imageSourceIcon2;

                panel.Height = 18;
                panel.Children.Add(img);
                panel.Children.Add(label);

                label.Content = pFolder.Name;
                label.Width = 5000;
                TreeViewItem item = new TreeViewItem();
                item.Header = panel;

                Canvas.SetLeft(label, 15);
                Canvas.SetTop(img, 2);
                if (pFolder.Folders.Count > 0 || pFolder.Files.Count > 0)
                {
                    // The child item is filled completely by the recursive call before it is
                    // attached to this folder's item.
                    if (RecurseFolder(pFolder, item) == true)
                    {
                        treeViewItem.Items.Add(item);
                        hasfiles = true;
                    }
                }
            }
            // Returns true whether or not anything was added, so the callers' checks of the result
            // never drop a folder.
            return true;
        }
        #endregion
    }
}
