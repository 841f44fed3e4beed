/*
 * Backs a wizard page where the user sets a folder path and a file name for an upload item held by
 * the document wizard definition. On activation, InitScreen wires resources, context services and
 * window handles into two K2 text boxes, places them in the grid with their context-browser
 * buttons, resets their fields, and loads the values stored on the definition's CurrentItem. The
 * two browse buttons open standard folder and file dialogs and write single-value fields into the
 * boxes. The _dir1 and _dir2 fields keep the last folder chosen between clicks. OnValidate checks
 * both boxes, and OnDeactivate writes clones of both fields back to the current item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Wizards.SharePoint;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Wizards.Validation;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SharePoint.Documents;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.VisualDesigners;
using SP = SourceCode.Workflow.SharePoint.Common;
using SourceCode.Workflow.Plugins;
using System.Globalization;
using System.IO;
using System.Windows.Markup;
using System.CodeDom.Compiler;
using System.ComponentModel;

namespace SourceCode.Workflow.Wizards.SharePoint.Documents
{
    /// <summary>
    /// Interaction logic for UploadFileSystemPage.xaml
    /// </summary>
    public partial class UploadFileSystemPage : WizardPage
    {
        /// <summary>
        /// Used only when the page has no Wizard; the PropertyWizard getter prefers Wizard whenever
        /// it is set.
        /// </summary>
        PropertyWizard _propertyWizard;
        Window _controlParentWindow;
        ResManager _resMngr;
        WizardData _wizardData;
        DocumentWizardDefinition _documentWizardDefinition;
        /// <summary>
        /// Scratch field owned by the page; btnBrowse2_Click clears and refills it each time, then
        /// assigns a clone of it to the folder box.
        /// </summary>
        K2Field _tmpK2Field;
        UploadFileSystemItem _currentUploadFileSystemItem;

        public PropertyWizard PropertyWizard
        {
            get
            {
                // Throws only when neither a stored wizard nor the page's Wizard exists; otherwise
                // Wizard overwrites the stored value so later reads follow it.
                if (this._propertyWizard == null && this.Wizard == null)
                    throw new NullReferenceException("PropertyWizard cannot be null.");
                if (this.Wizard != null)
                    this._propertyWizard = this.Wizard;

                return this._propertyWizard;
            }
            set
            {
                this._propertyWizard = value;
            }
        }
        public Window ControlParentWindow
        {
            get { return _controlParentWindow; }
            set { _controlParentWindow = value; }
        }
        public DocumentEvent Event
        {
            get
            {
                return this.DataObject as DocumentEvent;
            }
        }
        public DocumentEventItem EventItem
        {
            get
            {
                // Assumes DataObject is a DocumentEvent; any other object makes the cast yield
                // null and this line throw.
                return (this.DataObject as DocumentEvent).EventItem as DocumentEventItem;
            }
        }
        public ResManager ResMngr
        {
            get
            {
                // Created on first use and released in Dispose.
                if (this._resMngr == null)
                    this._resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource");
                return this._resMngr;
            }
        }
        public CultureInfo CI
        {
            get
            {
                return CultureInfo.CurrentUICulture;
            }      
        }
        public WizardData WizardData
        {
            get { return _wizardData; }
            set { _wizardData = value; }
        }

        /// <summary>
        /// _dir1 is the folder the folder browser opens in, starting at the C drive root; _dir2
        /// holds the directory of the last file picked in the file dialog.
        /// </summary>
        string _dir1 = @"c:\", _dir2 = @"";
        K2TextBox _k2txtFolder = new K2TextBox();
        K2TextBox _k2txtFileSystem = new K2TextBox();

        Button _btnFolder = new Button();
        Button _btnFileSystem = new Button();

        #region Methods

        //Methods
        public UploadFileSystemPage(PersistableContainerObject obj, WizardData wizardData)
            : base(obj)
        {
            InitializeComponent();

            // Needs EventItem's parent to be a DocumentEvent carrying a DocumentWizardDefinition;
            // the page reads and writes CurrentItem through it.
            _documentWizardDefinition = (this.EventItem.Parent as DocumentEvent).WizardDefinition as DocumentWizardDefinition;
            WizardData = wizardData;
            _tmpK2Field = new K2Field(this.EventItem);
            this.PageHelpIndex = "16003";
            this.btnFileSystemBrowse1.Click += new RoutedEventHandler(this.btnBrowse1_Click);
            this.btnFileSystemBrowse2.Click += new RoutedEventHandler(this.btnBrowse2_Click);
            this.Loaded += new RoutedEventHandler(this.FileSystem_Loaded);
        }
        protected override void OnSetPluginContext()
        {
            // Runs the same three setup steps that InitScreen repeats on every activation.
            base.OnSetPluginContext();
            this.InitializeResources();
            this.SetControlsPluginContext();
            this.SetK2TextBoxHandles();
        }
        protected override bool OnActivate()
        {
            this.InitScreen();
            return true;
        }
        protected override bool OnDeactivate()
        {
            UploadFileSystemItem tmpUploadFileSystemItem = _documentWizardDefinition.CurrentItem as UploadFileSystemItem;
            // Stores clones instead of the text boxes' own field objects; the cast is not checked
            // here.
            tmpUploadFileSystemItem.UploadPath = _k2txtFolder.K2Field.Clone<K2Field>(); 
            tmpUploadFileSystemItem.UploadFileName = _k2txtFileSystem.K2Field.Clone<K2Field>(); 

            return true;
        }
        protected override bool OnValidate()
        {
            bool result = true;
            string err;

            //validate Folder
            if (_k2txtFolder.IsEmpty)
            {
                this.ShowK2Error(_k2txtFolder, Resources.Resource.errorDirectoryPath);
                result = false;
            }
            else
            {
                // A true result from CheckForValidPath rejects the folder with the same message as
                // an empty box.
                if ((K2Regex.CheckForValidPath(_k2txtFolder.DesignTimeValue)) == true)
                {
                    this.ShowK2Error(_k2txtFolder, Resources.Resource.errorDirectoryPath);
                    result = false;
                }                     
                else
                {
                    // A box that is not empty but has an empty design-time value skips the
                    // remaining folder checks and passes.
                    if (!String.IsNullOrEmpty(_k2txtFolder.DesignTimeValue))
                    {
                        this.HideK2Error(_k2txtFolder);
                        DirectoryInfo tmpDir = null;
                        try
                        {
                            // An exception from the DirectoryInfo constructor is caught and
                            // reported as an invalid path, and the existence check is skipped.
                            tmpDir = new DirectoryInfo(_k2txtFolder.DesignTimeValue);
                        }
                        catch
                        {
                            this.ShowK2Error(_k2txtFolder, Resources.Resource.errorDirectoryPath);
                            result = false;
                        }
                        if (result == true)
                        {
                            if (!tmpDir.Exists)
                            {
                                // A missing folder does not fail on its own: the user is asked,
                                // and only a No answer blocks the page.
                                if (WizardHost.ModalWindow.ShowMessage(PropertyWizard.Host.WindowHandle, SPSharedResources.warningHeading_FolderPath, SPSharedResources.warningFolderPath, ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No) == ModalWindowButtonTypes.No)
                                    result = false;
                            }

                        }
                    }
                }

            }

            // The file-name checks run even when the folder failed, so both boxes can show errors
            // at once.
            if (_k2txtFileSystem.IsEmpty)
            {
                this.ShowK2Error(_k2txtFileSystem, Resources.Resource.errorFileName);
                result = false;
            }
            else
            {
                // The file-name check runs only when FieldPartCount is 0; otherwise a non-empty
                // box passes and any error shown earlier stays visible.
                if (_k2txtFileSystem.FieldPartCount.Equals(0))
                    if (StandardValidation.IsFileName(_k2txtFileSystem.DesignTimeValue, true, out err))
                        this.HideK2Error(_k2txtFileSystem);
                    else
                    {
                        this.ShowK2Error(_k2txtFileSystem, err);
                        result = false;
                    }
            }
            return result;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Removing a newly created handler works because delegates compare equal by target
                // and method.
                if (this.btnFileSystemBrowse1 != null)
                    this.btnFileSystemBrowse1.Click -= new RoutedEventHandler(this.btnBrowse1_Click);
                if (this.btnFileSystemBrowse2 != null)
                    this.btnFileSystemBrowse2.Click -= new RoutedEventHandler(this.btnBrowse2_Click);

                this.Loaded -= new RoutedEventHandler(this.FileSystem_Loaded);

                if (this._k2txtFileSystem != null)
                {
                    this._k2txtFileSystem.Dispose();
                    this._k2txtFileSystem = null;
                }

                if (this._k2txtFolder != null)
                {
                    this._k2txtFolder.Dispose();
                    this._k2txtFolder = null;
                }

                if (this._resMngr != null)
                    this._resMngr.Dispose();
                if ( this._tmpK2Field != null)
                    this._tmpK2Field.Dispose();
            }

            // These references are cleared even when disposing is false; only the managed Dispose
            // calls depend on it.
            this._resMngr = null;
            this._tmpK2Field = null;
            this._currentUploadFileSystemItem = null;

            base.Dispose(disposing);
        }


        #region Events

        //Events
        private void btnBrowse1_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog tmpFolderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            tmpFolderBrowserDialog.ShowNewFolderButton = false;
            tmpFolderBrowserDialog.SelectedPath = _dir1;
            if (tmpFolderBrowserDialog.ShowDialog().Equals(System.Windows.Forms.DialogResult.OK))
            {
                K2Field tmpField = new K2Field(this.EventItem);
                // The folder box gets a new field holding only the chosen path, replacing whatever
                // parts it had.
                tmpField.Parts.Add(new ValueTypePart( tmpFolderBrowserDialog.SelectedPath ));
                _k2txtFolder.K2Field = tmpField;
                _dir1 = tmpFolderBrowserDialog.SelectedPath;
            }
        }
        private void btnBrowse2_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
            string typeFilter = "All Files (*.*)|*.*";
            ofd.Filter = typeFilter;
            // The dialog starts in the folder box's design-time value, so a folder chosen first
            // sets where the file search begins.
            ofd.InitialDirectory = _k2txtFolder.DesignTimeValue;
            ofd.Multiselect = false;
           if (ofd.ShowDialog().Value)
            {
                _dir2 = ofd.FileName;
                if (_dir2.Trim() != "")
                {
                    // Keeps the text before the last backslash; for C:\data\report.txt that gives
                    // C:\data, and for C:\a.txt it gives C:.
                    _dir2 = _dir2.Substring(0, _dir2.LastIndexOf(@"\"));
                    // This is a case-sensitive string comparison made before a root gets its
                    // backslash, so C: differs from the initial c:\ and updates the folder box.
                    if (_dir1 != _dir2)
                    {
                        if (_dir2.EndsWith(":"))
                           _dir2 = _dir2 + @"\";
                        _dir1 = _dir2;
                        _tmpK2Field.Parts.Clear();
                        _tmpK2Field.Parts.Add(new ValueTypePart(_dir2));
                        _k2txtFolder.K2Field = _tmpK2Field.Clone<K2Field>();
                    }
                }

                string tmpFileName = ofd.FileName;
                // Takes the text after the last backslash: C:\data\report.txt has length 18 and
                // its last backslash at index 7, so the substring from 8 of length 10 is
                // report.txt.
                tmpFileName = tmpFileName.Substring(tmpFileName.LastIndexOf('\\')+1, tmpFileName.Length-tmpFileName.LastIndexOf('\\')-1);  //Remove drive and path information

                K2Field tmpField = new K2Field(this.EventItem);
                tmpField.Parts.Add(new ValueTypePart(tmpFileName));
                _k2txtFileSystem.K2Field = tmpField;
            }
        }
        private void FileSystem_Loaded(object sender, RoutedEventArgs e)
        {
            this._k2txtFolder.Focus();
            this._k2txtFolder.SelectAll();
            // The folder box gets focus with its text selected, and comes first in tab order.
            this._k2txtFolder.TabIndex = 0;
            this._k2txtFileSystem.TabIndex = 1;
        }
        #endregion

        #region ControlInit
        // Control Initialization
        internal void InitScreenLayout()
        {
            // Each control is removed before it is added again, because InitScreen runs on every
            // activation and WPF rejects adding an element that is already a child.
            if (grdMain.Children.Contains(this._k2txtFolder))
                grdMain.Children.Remove(this._k2txtFolder);
            if (grdMain.Children.Contains(this._btnFolder))
                grdMain.Children.Remove(this._btnFolder);

            if (grdMain.Children.Contains(this._k2txtFileSystem))
                grdMain.Children.Remove(this._k2txtFileSystem);
            if (grdMain.Children.Contains(this._btnFileSystem))
                grdMain.Children.Remove(this._btnFileSystem);


            // Both text boxes sit in column 1 and their buttons in column 3; the folder row is the
            // grid's first row by default and the file row is row 2.
            Grid.SetColumn(this._k2txtFolder, 1);
            grdMain.Children.Add(this._k2txtFolder);


            Grid.SetColumn(this._btnFolder, 3);
            grdMain.Children.Add(this._btnFolder);



            Grid.SetColumn(this._k2txtFileSystem, 1);
            Grid.SetRow(this._k2txtFileSystem, 2);
            grdMain.Children.Add(this._k2txtFileSystem);

            Grid.SetColumn(this._btnFileSystem, 3);
            Grid.SetRow(this._btnFileSystem, 2);
            grdMain.Children.Add(this._btnFileSystem);
        }

        internal void InitControls()
        {
            // Initializing quick picks
            this._btnFolder.Style = (Style)this.FindResource("K2ContextBrowserButtonStyle");
            this._k2txtFolder.ContextBrowserButton = this._btnFolder;
            this._k2txtFolder.SingleField = false;
            // Both boxes are reset to empty fields here; PopulatePage must run afterwards to load
            // the saved values.
            this._k2txtFolder.K2Field = new K2Field(this.EventItem);

            // Initializing quick picks
            this._btnFileSystem.Style = (Style)this.FindResource("K2ContextBrowserButtonStyle");
            this._k2txtFileSystem.ContextBrowserButton = this._btnFileSystem;
            this._k2txtFileSystem.SingleField = false;
            this._k2txtFileSystem.K2Field = new K2Field(this.EventItem);


            Shared.SetK2TextboxProperties(this._k2txtFolder, true);

            Shared.SetK2TextboxProperties(this._k2txtFileSystem, true);
        }

        internal void PopulatePage()
        {
            // If CurrentItem is not an UploadFileSystemItem, both boxes keep the empty fields from
            // InitControls.
            _currentUploadFileSystemItem = _documentWizardDefinition.CurrentItem as UploadFileSystemItem;

            if (_currentUploadFileSystemItem != null)
            {
                if (_currentUploadFileSystemItem != null)
                {
                    _k2txtFolder.K2Field = _currentUploadFileSystemItem.UploadPath;
                }
                if (_currentUploadFileSystemItem != null)
                {
                    _k2txtFileSystem.K2Field = _currentUploadFileSystemItem.UploadFileName;
                }
            }
        }

        internal void InitScreen()
        {
            this.InitializeResources();
            this.SetControlsPluginContext();
            this.SetK2TextBoxHandles();

            // Initializing screen layout and controls
            this.InitScreenLayout();
            this.InitControls();
            this.PopulatePage();
        }

        internal void InitializeResources()
        {
            ResMngr.InitializeResources(this);
        }

        void SetControlsPluginContext()
        {
            // The getter throws instead of returning null when no wizard exists, so this check
            // does not cover that case.
            if (this.PropertyWizard != null)
            {
                Shared.AddContextService(this._k2txtFolder, this.PropertyWizard);
                Shared.AddContextService(this._k2txtFileSystem, this.PropertyWizard);
            }
        }

        void SetK2TextBoxHandles()
        {
            // With no parent window set, the boxes get the host's window handle; if the host is
            // missing too, neither is set.
            if (this.ControlParentWindow == null)
            {
                if(this.PropertyWizard.Host != null)
                {
                    IntPtr modalWindowHandle = this.PropertyWizard.Host.WindowHandle;
                    this._k2txtFolder.ParentWindowHandle = this.PropertyWizard.Host.WindowHandle;
                    this._k2txtFileSystem.ParentWindowHandle = this.PropertyWizard.Host.WindowHandle;
                }
            }
            else
            {
                this._k2txtFolder.ParentWindow = this.ControlParentWindow;
                this._k2txtFileSystem.ParentWindow = this.ControlParentWindow;
            }
        }

        #endregion

        #endregion
    }
}
