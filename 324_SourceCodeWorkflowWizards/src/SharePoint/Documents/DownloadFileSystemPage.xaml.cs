/*
 * Edits one file-system download entry of a document event: a target folder, a file name and an
 * overwrite flag, with folder and name held as K2Field values in code-created K2TextBox controls.
 * On each activation InitScreen loads resources, attaches the wizard's context service, places the
 * text boxes and their browse buttons into grdMain, gives them fresh fields and then fills them
 * from the definition's current DownloadFileSystemItem. OnValidate checks the folder and name and
 * compares them against the other entries of the event item's collection. OnDeactivate writes
 * clones of both fields and the checkbox state back into the current item.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization.Interfaces;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Wizards.Validation;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SharePoint.Documents;
using SourceCode.Framework;
using SourceCode.Workflow.VisualDesigners.WizardHost;

namespace SourceCode.Workflow.Wizards.SharePoint.Documents
{
    /// <summary>
    /// Interaction logic for DownloadFileSystemPage.xaml
    /// </summary>
    public partial class DownloadFileSystemPage
    {
        #region Event Handlers

        private void btnGetFileBrowse_Click(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog())
            {
                folderBrowserDialog1.ShowNewFolderButton = false;
                folderBrowserDialog1.SelectedPath = _dir1;
                folderBrowserDialog1.ShowDialog();
                // A new field bound to EventItem replaces the folder box's whole field, so any
                // earlier parts, including dynamic ones, give way to a single literal
                // ValueTypePart holding the selected path.
                K2Field lcField = new K2Field(EventItem);
                lcField.Parts.Add(new ValueTypePart(folderBrowserDialog1.SelectedPath));
                _k2txtFolder.K2Field = lcField;
                // Remembering the path makes the next browse open at the folder chosen last,
                // rather than at the initial c:\.
                _dir1 = folderBrowserDialog1.SelectedPath;
            }
        }
       
        private void FileSystem_Loaded(object sender, RoutedEventArgs e)
        {
            // Selecting the folder text on load lets typing replace it at once; the tab order then
            // runs folder, file name, overwrite checkbox.
            _k2txtFolder.Focus();
            _k2txtFolder.SelectAll();
            
            _k2txtFolder.TabIndex = 0;
            _k2txtFileName.TabIndex = 1;
            chkFileSystemOverwrite.TabIndex = 2;

        }

        #endregion Event Handlers

        #region Properties

        public WizardFramework.PropertyWizard PropertyWizard
        {
            get
            {
                // Whenever the base Wizard is set it wins and is cached, so a value given through
                // the setter is only returned while Wizard is null. An exception is thrown only
                // when both are null.
                if (this._propertyWizard == null && this.Wizard == null)
                {
                    throw new NullReferenceException("PropertyWizard cannot be null.");
                }
                else if (this.Wizard != null)
                {
                    this._propertyWizard = this.Wizard;
                }
                return this._propertyWizard;
            }
            set
            {
                this._propertyWizard = value;
            }
        }

        /// <summary>
        /// Gets or sets ParentWindow that K2TextBox controls rendered on child window should refer to.
        /// </summary>
        public Window ControlParentWindow
        {
            get
            {
                return _controlParentWindow;
            }
            set
            {
                _controlParentWindow = value;
            }
        }

        public DocumentEvent Event
        {
            get
            {
                // The 'as' cast yields null when DataObject is not a DocumentEvent.
                return DataObject as DocumentEvent;
            }
        }

        public DocumentEventItem EventItem
        {
            get
            {
                // There is no null check here: DataObject must be a DocumentEvent, or this throws.
                // The constructor, validation and the browse handler all depend on it.
                return (DataObject as DocumentEvent).EventItem;
            }
        }

        public WizardFramework.Localization.ResManager ResMngr
        {
            get
            {
                // Created lazily on first use and released in Dispose.
                if (_resMngr == null)
                {
                    _resMngr = new WizardFramework.Localization.ResManager("SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource");
                }
                return _resMngr;
            }

        }

        public System.Globalization.CultureInfo CI
        {
            get
            {
                // Read on every access, so it follows the current UI culture at that moment.
                return System.Globalization.CultureInfo.CurrentUICulture;
            }
        }

        public Wizards.SharePoint.Common.WizardData WizardData
        {
            get
            {
                return _wizardData;
            }
            set
            {
                _wizardData = value;
            }
        }

        #endregion

        #region Construction/Initialization

        /// <summary>
        /// These boxes and buttons are not declared in markup; InitScreenLayout inserts them into
        /// grdMain and InitControls pairs each box with its button as its context browser.
        /// </summary>
        private K2TextBox _k2txtFolder = new K2TextBox();
        private K2TextBox _k2txtFileName = new K2TextBox();

        private Button _btnFolder = new Button();
        private Button _btnFileName = new Button();

        /// <summary>
        /// Starting folder for the browse dialog, updated after each browse.
        /// </summary>
        private string _dir1 = @"c:\";

        public DownloadFileSystemPage(PersistableContainerObject obj, Wizards.SharePoint.Common.WizardData wizardData)
            : base(obj)
        {
            InitializeComponent();
            // The definition is reached through EventItem.Parent; if either cast fails,
            // _documentWizardDefinition is null and the later reads of CurrentItem and
            // SelectedItemID will throw.
            _documentWizardDefinition = (EventItem.Parent as DocumentEvent).WizardDefinition as DocumentWizardDefinition;
            _wizardData = wizardData;
            // Scratch field that PopulatePage uses to build a default file name from the document
            // name.
            _tmpK2Field = new K2Field(EventItem);
            this.PageHelpIndex = "16010";

            btnGetFileBrowse.Click += new RoutedEventHandler(btnGetFileBrowse_Click);
            this.Loaded += new RoutedEventHandler(FileSystem_Loaded);
        }

        protected override void OnSetPluginContext()
        {
            // Resources and context services are also set again in InitScreen on each activation;
            // both steps are repeated on purpose, so running them twice is harmless.
            base.OnSetPluginContext();
            InitializeResources();
            SetControlsPluginContext();
        }

        protected override bool OnActivate()
        {
            // The page is rebuilt on every activation, so the values shown always come from the
            // definition's current item, not from leftover control state.
            InitScreen();
            return true;
        }

        protected override bool OnDeactivate()
        {
            var currentItem = _documentWizardDefinition.CurrentItem as DownloadFileSystemItem;

            // Clones are stored so that the item does not share field objects with the text boxes,
            // which PopulatePage handed the item's own fields.
            currentItem.DownloadPath = _k2txtFolder.K2Field.Clone<K2Field>();
            currentItem.DownloadFileName = _k2txtFileName.K2Field.Clone<K2Field>();
            // IsChecked.Value assumes the checkbox is never in its null (indeterminate) state,
            // because Nullable.Value throws in that case.
            currentItem.OverwriteLocal = chkFileSystemOverwrite.IsChecked.Value;

            return true;
        }

        protected override bool OnValidate()
        {
            // retVal only ever moves from true to false, so every check runs and both boxes can
            // show errors in one pass.
            bool retVal = true;
            string message = "";

            // Check for a valid download folder
            if (_k2txtFolder.IsEmpty)
            {
                // Path is required
                base.ShowK2Error(_k2txtFolder, Resources.Resource.errorDirectoryPath);
                // A true result from K2Regex.CheckForValidPath is treated as an invalid folder,
                // the same as an empty one.
                retVal = false;
            }
            else if (K2Regex.CheckForValidPath(_k2txtFolder.DesignTimeValue))
            {
                base.ShowK2Error(_k2txtFolder, Resources.Resource.errorDirectoryPath);
                retVal = false;
            }
            else if (!string.IsNullOrEmpty(_k2txtFolder.DesignTimeValue))
            {
                base.HideK2Error(_k2txtFolder);
                DirectoryInfo di = null;
                try
                {
                    // The DirectoryInfo constructor rejects malformed paths by throwing; that
                    // exception is turned into the folder error instead of escaping.
                    di = new DirectoryInfo(_k2txtFolder.DesignTimeValue);
                }
                catch (Exception)
                {
                    base.ShowK2Error(_k2txtFolder, Resources.Resource.errorDirectoryPath);
                    retVal = false;
                }

                if (retVal)
                    if (!di.Exists)
                    {
                        // A well-formed folder that does not exist yet needs the user's consent:
                        // No fails validation, while Yes accepts the path without creating
                        // anything here.
                        IWizardHostService host = PropertyWizard.Host;
                        // path does not yet exist and is valid
                        if (ModalWindow.ShowMessage(
                            host.WindowHandle,
                            SPSharedResources.warningHeading_FolderPath,
                            SPSharedResources.warningFolderPath,
                            new ModalWindowButtonTypes[] { ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No }).Equals(ModalWindowButtonTypes.No))
                        {
                            retVal = false;
                        }
                    }
            }

            // Check for a valid download filename
            if (_k2txtFileName.IsEmpty)
            {
                // Name is required
                base.ShowK2Error(_k2txtFileName, Resources.Resource.errorDocName);
                retVal = false;
            }
            else
            {
                // Only a purely literal name, with zero field parts, is checked by
                // StandardValidation; a name containing dynamic fields is accepted unchecked.
                if (_k2txtFileName.FieldPartCount.Equals(0)) // Currently does not support dynamic field values
                {
                    if (StandardValidation.IsFileName(_k2txtFileName.DesignTimeValue, true, out message))
                    {
                        base.HideK2Error(_k2txtFileName);
                    }
                    else
                    {
                        base.ShowK2Error(_k2txtFileName, message);
                        retVal = false;
                    }
                }
            }

            // Check for duplicate entries.
            int counter = 0;
            // counter tracks each entry's index in DownloadFileSystemColl. The entry at
            // SelectedItemID is the one being edited and is skipped. Once retVal is false, no more
            // entries are compared, but counter keeps counting.
            if (EventItem.DownloadFileSystemColl.Count > 0)
            {
                foreach (DownloadFileSystemItem download in EventItem.DownloadFileSystemColl)
                {
                    if (retVal)
                    {
                        if (!_documentWizardDefinition.SelectedItemID.Equals(counter))
                        {
                            // Only check for duplicate entrie when overwrite option is not chossn
                            if (!chkFileSystemOverwrite.IsChecked.Value)
                            {
                                // Parts[0] is read only while retVal is still true, so both boxes
                                // have passed their non-empty checks. Paths match by
                                // DesignTimeValue when the first part is literal, otherwise by the
                                // first part's Text only. String.Equals is case-sensitive, so
                                // "C:\Temp" and "c:\temp" count as different folders.
                                bool pathsEqual = false;
                                if (_k2txtFolder.K2Field.Parts[0].GetType().Equals(typeof(ValueTypePart)))
                                {
                                    if (_k2txtFolder.DesignTimeValue.Equals(download.DownloadPath.DesignTimeValue))
                                    {
                                        pathsEqual = true;
                                    }
                                }
                                else
                                {
                                    if (_k2txtFolder.K2Field.Parts[0].Text.Equals(download.DownloadPath.Parts[0].Text))
                                    {
                                        pathsEqual = true;
                                    }
                                }

                                // The file name is compared the same way, but only when the
                                // folders matched. For example, folder "c:\out" and name "a.txt"
                                // on both this page and another entry gives the duplicate error.
                                if (pathsEqual && _k2txtFileName.K2Field.Parts[0].GetType().Equals(typeof(ValueTypePart)))
                                {
                                    if (_k2txtFileName.DesignTimeValue.Equals(download.DownloadFileName.DesignTimeValue))
                                    {
                                        // Duplicate item!
                                        base.ShowK2Error(_k2txtFileName, SPSharedResources.errorDuplicateItem);
                                        retVal = false;
                                    }
                                }
                                else if (pathsEqual)
                                {
                                    if ((_k2txtFileName.K2Field.Parts[0].Text.Equals(download.DownloadFileName.Parts[0].Text)))
                                    {
                                        // Duplicate item!
                                        base.ShowK2Error(_k2txtFileName, SPSharedResources.errorDuplicateItem);
                                        retVal = false;
                                    }
                                }
                                else
                                {
                                    // Different folders can never be a duplicate, so any earlier
                                    // error on the name box is cleared.
                                    base.HideK2Error(_k2txtFileName);
                                }

                            }
                            else
                            {
                                // With overwrite chosen, the same target is allowed, so a leftover
                                // duplicate error is cleared.
                                base.HideK2Error(_k2txtFileName);
                            }
                        }
                    }
                    counter++;
                }
            }

            return retVal;
        }


        #endregion

        #region Cleanup

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (btnGetFileBrowse != null)
                    btnGetFileBrowse.Click -= new RoutedEventHandler(btnGetFileBrowse_Click);

                this.Loaded -= new RoutedEventHandler(FileSystem_Loaded);
                if (_k2txtFileName != null)
                {
                    _k2txtFileName.Dispose();
                    _k2txtFileName = null;
                }
                if (_k2txtFolder != null)
                {
                    _k2txtFolder.Dispose();
                    _k2txtFolder = null;
                }
                if (_resMngr != null)
                {
                    _resMngr.Dispose();
                }
                if (_tmpK2Field != null)
                {
                    _tmpK2Field.Dispose();
                }
            }
            // These references are cleared even when disposing is false, so the page keeps no hold
            // on them afterwards.
            _resMngr = null;
            _tmpK2Field = null;
            _currentDownloadFileSystemItem = null;
            base.Dispose(disposing);
        }

        #endregion

        #region Screen Layout/Style/Population

        internal void InitScreenLayout()
        {
            // Add folder textbox control into grid
            if (grdMain.Children.Contains(this._k2txtFolder))
                grdMain.Children.Remove(this._k2txtFolder);
            if (grdMain.Children.Contains(this._btnFolder))
                grdMain.Children.Remove(this._btnFolder);

            // Text boxes go in column 1 and their browse buttons in column 3; the file-name pair
            // sits in row 2.
            Grid.SetColumn(this._k2txtFolder, 1);
            grdMain.Children.Add(this._k2txtFolder);

            // Add folder browse button into grid
            Grid.SetColumn(this._btnFolder, 3);
            grdMain.Children.Add(this._btnFolder);

            // Add filename textbox control into grid
            if (grdMain.Children.Contains(this._k2txtFileName))
                grdMain.Children.Remove(this._k2txtFileName);
            if (grdMain.Children.Contains(this._btnFileName))
                grdMain.Children.Remove(this._btnFileName);

            Grid.SetColumn(this._k2txtFileName, 1);
            Grid.SetRow(this._k2txtFileName, 2);
            grdMain.Children.Add(this._k2txtFileName);

            // Add button into grid
            Grid.SetColumn(this._btnFileName, 3);
            Grid.SetRow(this._btnFileName, 2);
            grdMain.Children.Add(this._btnFileName);

        }

        internal void InitControls()
        {
            // Download folder textbox
            _k2txtFolder.ContextBrowserButton = this._btnFolder;
            // Each activation starts both boxes from empty fields bound to EventItem; PopulatePage
            // then replaces them with the current item's fields when there is one.
            _k2txtFolder.K2Field = new K2Field(EventItem);
            _k2txtFolder.SingleField = false;
            this._btnFolder.Style = (Style)FindResource("K2ContextBrowserButtonStyle");

            // Download filename textbox
            _k2txtFileName.ContextBrowserButton = this._btnFileName;
            _k2txtFileName.K2Field = new K2Field(EventItem);
            _k2txtFileName.SingleField = false;
            this._btnFileName.Style = (Style)FindResource("K2ContextBrowserButtonStyle");

            // Both text boxes get the same shared K2TextBox settings with the flag set to true.
            Shared.SetK2TextboxProperties(_k2txtFolder, true);
            Shared.SetK2TextboxProperties(_k2txtFileName, true);
        }

        /// <summary>
        /// Receives this document events data and populate the page
        /// </summary>
        internal void PopulatePage()
        {
            // If the current item is not a DownloadFileSystemItem, the boxes keep the empty fields
            // from InitControls and the checkbox keeps its old state.
            _currentDownloadFileSystemItem = _documentWizardDefinition.CurrentItem as DownloadFileSystemItem;
            if (_currentDownloadFileSystemItem != null)
            {
                _k2txtFolder.K2Field = _currentDownloadFileSystemItem.DownloadPath;
                _k2txtFileName.K2Field = _currentDownloadFileSystemItem.DownloadFileName;
                chkFileSystemOverwrite.IsChecked = _currentDownloadFileSystemItem.OverwriteLocal;

                // An empty file name defaults to a clone of the document-name parts, copied
                // through _tmpK2Field. A document named Report.docx thus pre-fills the name box
                // with the same parts.
                if (_k2txtFileName.IsEmpty)
                {
                    _tmpK2Field.Parts.Clear();
                    _tmpK2Field.Parts.AddRange((_documentWizardDefinition.CurrentItem as DownloadFileSystemItem).DocumentName.Parts.ToArray());
                    _k2txtFileName.K2Field = _tmpK2Field.Clone<K2Field>();
                }
            }
        }

        internal void InitScreen()
        {
            // Order matters: the controls must be in the grid and given fresh fields before
            // PopulatePage overwrites those fields.
            InitializeResources();
            SetControlsPluginContext();
            InitScreenLayout();
            InitControls();
            PopulatePage();
        }

        internal void InitializeResources()
        {
            ResMngr.InitializeResources(this);
        }

        private void SetControlsPluginContext()
        {
            // Gives both text boxes the wizard's context service, which their context browsers
            // use.
            if (PropertyWizard != null)
            {
                Shared.AddContextService(_k2txtFolder, PropertyWizard);
                Shared.AddContextService(_k2txtFileName, PropertyWizard);
            }
        }

        /// <summary>
        /// Set Handles for K2TextBox controls rendered in child window for ContextBrowser.
        /// </summary>
        private void SetK2TextBoxHandles()
        {
            // An explicit ControlParentWindow takes precedence; only without one do the boxes fall
            // back to the host's native window handle.
            if (ControlParentWindow != null)
            {
                //overwrite the parent window if we have one so we can do the positioning right
                _k2txtFolder.ParentWindow = ControlParentWindow;
                _k2txtFileName.ParentWindow = ControlParentWindow;
            }
            else
            {
                //otherwise fallback to the wizard host window
                if (PropertyWizard.Host != null)
                {
                    IntPtr hWnd = PropertyWizard.Host.WindowHandle;
                    _k2txtFolder.ParentWindowHandle = PropertyWizard.Host.WindowHandle;
                    _k2txtFileName.ParentWindowHandle = PropertyWizard.Host.WindowHandle;
                }
            }
        }

        #endregion
        /// <summary>
        /// Owner window for the text boxes' child windows, used by SetK2TextBoxHandles when set.
        /// </summary>
        private Window _controlParentWindow;

        private WizardFramework.Localization.ResManager _resMngr;
        /// <summary>
        /// Passed in through the constructor and exposed through the WizardData property.
        /// </summary>
        private Wizards.SharePoint.Common.WizardData _wizardData;
        private DocumentWizardDefinition _documentWizardDefinition;
        private K2Field _tmpK2Field;
        private WizardFramework.PropertyWizard _propertyWizard;
        /// <summary>
        /// The item last loaded by PopulatePage, cleared in Dispose.
        /// </summary>
        private DownloadFileSystemItem _currentDownloadFileSystemItem;
    }
}
