/*
 * Lists the official-file entries of a records-management wizard and lets the user add, edit and
 * remove them through a two-page modal wizard. The page's data object is either a
 * RecordsManagementWizard or a RecordsManagementPropertyWizard, and the m-prefixed properties
 * forward to whichever one it is. The SPOfficialFiles collection held by that wizard is the real
 * data. A two-column DataTable bound to lstDocuments is only a view of that collection, rebuilt by
 * PopulateDocumentTable after every change. GetCollectionIndex maps a list row back to its
 * collection entry by the same rule that decides which entries get a row. Initialize must run
 * before ConfigurePageView does any work; until then the null table makes it return early.
 */
namespace SourceCode.Workflow.Wizards.SharePoint.RecordsManagement
{
    using System;
    using System.Data;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Net;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using SourceCode.Framework;
    using SourceCode.Workflow.Authoring;
    using SourceCode.Workflow.Design;
    using SourceCode.Workflow.Design.UI;
    using SourceCode.Workflow.SharePoint.Common;
    using SourceCode.Workflow.WizardFramework;
    using SourceCode.Workflow.WizardFramework.Controls;
    using SourceCode.Workflow.WizardFramework.Localization;
    using Design = SourceCode.Workflow.Design.SharePoint.RecordsManagement;

    /// <summary>
    /// Interaction logic for MultipleDocumentsPage.xaml
    /// </summary>
    public partial class MultipleDocumentsPage : WizardPage
    {
        #region Members

        /// <summary>
        /// View of the collection with two K2Field columns, Col1 and Col2. In Initialize it is
        /// replaced by the table added to _DocumentDataset, which is the list's DataContext.
        /// </summary>
        DataTable _DocumentTable;
        DataSet _DocumentDataset;
        /// <summary>
        /// Set in Initialize from the "RecordsManagementDisplayName" resource; ShowMiniWizard reads
        /// the same resource again for the modal title.
        /// </summary>
        string _popupTitle = "";

        /// <summary>
        /// Reset to false just before each modal is shown and set by modal_CancelClicked, so only a
        /// cancel in the current modal keeps the edit from being saved.
        /// </summary>
        bool _modalCanceled;
        /// <summary>
        /// Created in Initialize from ResourcePath; GetResString reads through it, so it must exist
        /// before any string lookup.
        /// </summary>
        ResManager _resourceManager;

        /// <summary>
        /// Ribbon items built in Initialize. Their enabled state follows the list: Edit and Remove
        /// need a selected row, and Remove All needs at least one row.
        /// </summary>
        K2RibbonItem _addFile;
        K2RibbonItem _removeFile;
        K2RibbonItem _editFile;
        K2RibbonItem _removeAll;

        /// <summary>
        /// Working entry edited by the modal pages: a fresh SPOfficialFiles when adding, or a clone
        /// of the collection entry when editing. The collection is only written after the modal
        /// closes without a cancel.
        /// </summary>
        Design.SPOfficialFiles _tempOfficialFile;
        /// <summary>
        /// Placed by Initialize in row 0 of grdMain, spanning two columns.
        /// </summary>
        K2Ribbon _listRibbon = new K2Ribbon();

        private SourceCode.Workflow.WizardFramework.Controls.K2TextBox _k2PartOfProcessField;

        #endregion

        #region Constructors
        /// <summary>
        /// Only builds the XAML and sets the help index; the ribbon, table and bindings are created
        /// later by Initialize, once the plug-in context is set.
        /// </summary>
        public MultipleDocumentsPage(PersistableContainerObject obj)
            : base(obj)
        {
            this.InitializeComponent();
            this.PageHelpIndex = "17005";
        }

        #region Dispose Pattern
        /// <summary>
        /// When disposing is true, it disposes the resource manager, table, dataset, ribbon items
        /// and text box, detaches the list and ribbon handlers, and clears those references. The
        /// data fields and _tempOfficialFile are set to null whether or not disposing is true, and
        /// then the base class disposes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                
                if (_resourceManager != null)
                {
                    _resourceManager.Dispose();
                }
            
                if (_DocumentTable != null)
                {
                    _DocumentTable.Dispose();
                }

                if (_DocumentDataset != null)
                {
                    _DocumentDataset.Dispose();
                }

                if (_addFile != null)
                {
                    _addFile.Dispose();
                }

                if (_removeFile != null)
                {
                    _removeFile.Dispose();
                }

                if (_editFile != null)
                {
                    _editFile.Dispose();
                }

                if (_removeAll != null)
                {
                    _removeAll.Dispose();
                }

                if (_k2PartOfProcessField != null)
                {
                    _k2PartOfProcessField.Dispose();
                }

                lstDocuments.MouseDoubleClick -= new MouseButtonEventHandler(lstDocuments_MouseDoubleClick);
                lstDocuments.MouseDown -= new MouseButtonEventHandler(lstDocuments_MouseDown);
                lstDocuments.SelectionChanged -= new SelectionChangedEventHandler(lstDocuments_SelectionChanged);
                _addFile.Click -= new RoutedEventHandler(addFile_Click);
                _removeFile.Click -= new RoutedEventHandler(removeFile_Click);
                _editFile.Click -= new RoutedEventHandler(editFile_Click);
                _removeAll.Click -= new RoutedEventHandler(removeAll_Click);

                _k2PartOfProcessField = null;

                _removeAll = null;
                _editFile = null;
                _removeFile = null;
                _addFile = null;

                lstDocuments = null;
            }
            _DocumentDataset = null;
            _DocumentTable = null;
            _resourceManager = null;
            _tempOfficialFile = null;

            base.Dispose(disposing);
        }
        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// The data object is tried as each wizard type. The m-properties below check
        /// RecordsManagementWizard first, then RecordsManagementPropertyWizard.
        /// </summary>
        RecordsManagementWizard RecordsManagementWizard
        {
            get { return this.DataObject as RecordsManagementWizard; }
        }

        RecordsManagementPropertyWizard RecordsManagementPropertyWizard
        {
            get { return this.DataObject as RecordsManagementPropertyWizard; }
        }

        public SourceCode.Workflow.Design.SharePoint.RecordsManagement.SPOfficialFiles OfficialFile
        {
            get { return _OfficialFile; }
            set { _OfficialFile = value; }
        }

        SourceCode.Workflow.Design.SharePoint.RecordsManagement.SPOfficialFiles _OfficialFile;

        #endregion

        #region Methods

        #region Protected

        /// <summary>
        /// Override the OnSetPluginContext method to put our initialization code
        /// </summary>
        protected override void OnSetPluginContext()
        {
            // The base runs first so the plug-in context is in place before Initialize reads the
            // wizard's resources and builds the controls.
            base.OnSetPluginContext();

            this.Initialize();
        }

        /// <summary>
        /// Override the OnActivate method to put our load code
        /// </summary>
        /// <returns><b>false</b> to indicate the page should not be allowed to be left</returns>
        protected override bool OnActivate()
        {
            // Rebuilds the rows from the collection each time the page is entered, so the list
            // matches the collection's current contents; the page can always be entered.
            this.LoadData();

            return true;
        }

        /// <summary>
        /// Override the OnDeactivate method to put our save code
        /// </summary>
        /// <returns><b>false</b> to indicate the page should not be allowed to be left</returns>
        protected override bool OnDeactivate()
        {
            // Leaving the page is always allowed; SaveData only has the wizard re-evaluate which
            // pages to show.
            this.SaveData();

            return true;
        }

        /// <summary>
        /// Override the OnValidate method to put our validation code
        /// </summary>
        /// <returns><b>False</b> to indicate the page should not be allowed to be moved forward from</returns>
        protected override bool OnValidate()
        {
            this.HideErrors();

            // Counts the list rows, not the collection. A collection holding only entries with no
            // name and no part-of-process field produces no rows, so it still fails this check.
            if (lstDocuments.Items.Count == 0)
            {
                this.ShowK2Error(lstDocuments, Resources.Resource.errorSpecifyAtLeastOneEntry);
                return false;
            }
            return true;
        }

        #endregion

        #region Private

        private void lstDocuments_MouseDown(object sender, MouseButtonEventArgs e)
        {
            
        }

        /// <summary>
        /// A double-click edits the selected row, as the Edit button does.
        /// </summary>
        private void lstDocuments_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.HideErrors();

            int selectedIndex = lstDocuments.SelectedIndex;

            if (selectedIndex != -1)
            {
                this.ShowMiniWizard(selectedIndex, false);
            }

            // ShowMiniWizard ends by clearing the selection. Setting the index again re-selects
            // the edited row, and SelectionChanged then re-enables Edit and Remove.
            lstDocuments.SelectedIndex = selectedIndex;
        }

        /// <summary>
        /// Opens the modal in add mode for a normal document entry; the row is appended by
        /// PopulateDocumentTable only if the modal was not cancelled.
        /// </summary>
        private void addFile_Click(object sender, RoutedEventArgs e)
        {
            this.HideErrors();

            this.ShowMiniWizard(-1, false);

            // Selects the last row, which is the new entry when it was added with a row, since new
            // entries go to the end of the collection.
            lstDocuments.SelectedIndex = lstDocuments.Items.Count - 1;
            if (_DocumentTable.Rows.Count == 0)
            {
                _removeAll.IsEnabled = false;
            }
            else
            {
                _removeAll.IsEnabled = true;
            }
        }

        /// <summary>
        /// Removes the selected entry from the collection itself and then rebuilds the table, so
        /// the list and the collection stay in step.
        /// </summary>
        private void removeFile_Click(object sender, RoutedEventArgs e)
        {
            this.HideErrors();

            if (lstDocuments.SelectedIndex != -1)
            {
                Design.SPOfficialFilesCollection documentCollection = this.mGetCollectionToUse;
                // The list index is mapped to the collection index, skipping entries that
                // produced no row in PopulateDocumentTable.
                documentCollection.RemoveAt(this.GetCollectionIndex(lstDocuments.SelectedIndex));
                this.PopulateDocumentTable();
            }
            // Edit, Remove and Remove All are all enabled or all disabled together, depending on
            // whether any row is left.
            if (lstDocuments.Items.Count == 0)
            {
                _removeFile.IsEnabled = false;
                _editFile.IsEnabled = false;
                _removeAll.IsEnabled = false;
            }
            else
            {
                _removeFile.IsEnabled = true;
                _editFile.IsEnabled = true;
                _removeAll.IsEnabled = true;
            }

            // When the rebuild leaves nothing selected, the last row is selected. For example,
            // removing the middle of three rows leaves two rows, and row 1 is then selected.
            if (lstDocuments.SelectedIndex.Equals(-1))
            {
                if (!lstDocuments.Items.Count.Equals(0))
                {
                    lstDocuments.SelectedIndex = lstDocuments.Items.Count - 1;
                }
            }
        }

        /// <summary>
        /// Clears the collection and the table together, so the list is empty and OnValidate fails
        /// until a new entry is added.
        /// </summary>
        private void removeAll_Click(object sender, RoutedEventArgs e)
        {
            this.HideErrors();
            Design.SPOfficialFilesCollection convertedOfficialFilesFiles = this.mGetCollectionToUse;

            if (convertedOfficialFilesFiles.Count > 0)
            {
                convertedOfficialFilesFiles.Clear();
                _DocumentTable.Rows.Clear();
            }
            _removeFile.IsEnabled = false;
            _editFile.IsEnabled = false;
            // Remove All then follows the number of rows left in the table.
            if (_DocumentTable.Rows.Count == 0)
            {
                _removeAll.IsEnabled = false;
            }
            else
            {
                _removeAll.IsEnabled = true;
            }
        }

        /// <summary>
        /// Same steps as the double-click path, but keyboard focus is also returned to the list
        /// after the modal closes.
        /// </summary>
        private void editFile_Click(object sender, RoutedEventArgs e)
        {
            this.HideErrors();

            int selectedIndex = lstDocuments.SelectedIndex;

            if (selectedIndex != -1)
            {
                this.ShowMiniWizard(selectedIndex, false);
            }

            lstDocuments.SelectedIndex = selectedIndex;

            lstDocuments.Focus();
        }

        /// <summary>
        /// Raised by the modal's Cancel button; ShowMiniWizard checks the flag after Show returns
        /// to decide whether to save.
        /// </summary>
        private void modal_CancelClicked(object sender, ModalWindowButtonClickEventArgs e)
        {
            this.HideErrors();

            _modalCanceled = true;
        }

        /// <summary>
        /// Edit and Remove are usable only while a row is selected.
        /// </summary>
        private void lstDocuments_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.HideErrors();

            if (!lstDocuments.SelectedIndex.Equals(-1))
            {
                //Enable RemoveFile
                _removeFile.IsEnabled = true;
                //Enable Edit File
                _editFile.IsEnabled = true;
            }
            else
            {
                _removeFile.IsEnabled = false;
                _editFile.IsEnabled = false;
            }
        }

        

        #region Not Used
        private void Send_Content_txtProcessField_Drop(object sender, DragEventArgs e)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        

        private void Send_Content_txtProcessField_Drop1(object sender, DragEventArgs e)
        {
            
        }
        #endregion

        /// <summary>
        /// Handler for the Add context-menu entry labelled by MultipleDocumentsPageCol1. It opens
        /// the modal for a new entry marked as part of a process field.
        /// </summary>
        private void addProcessFields_Click(object sender, RoutedEventArgs e)
        {
            this.ShowMiniWizard(-1, true);
        }

        /// <summary>
        /// Has the wizard re-evaluate which pages it shows when this page is left.
        /// </summary>
        private void SaveData()
        {
            this.HideErrors();

            Design.SPOfficialFilesCollection documentCollection = this.mGetCollectionToUse;
            this.mTogglePages();
        }

        /// <summary>
        /// Everything shown comes from the collection, so loading is the same as rebuilding the
        /// view.
        /// </summary>
        private void LoadData()
        {
            this.ConfigurePageView();
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        private void Initialize()
        {
            // Must run before any GetResString call; the popup title is read right after the
            // resources are applied to this page.
            _resourceManager = new ResManager(RecordsManagementWizard.ResourcePath);

            _resourceManager.InitializeResources(this);
            _popupTitle = GetResString("RecordsManagementDisplayName");

            // The Add button carries a context menu with two entries: MultipleDocumentsPageCol2
            // adds a normal entry through the same handler as the button, and
            // MultipleDocumentsPageCol1 adds a part-of-process entry.
            K2ContextMenu contextMenuExisting = new K2ContextMenu();

            _addFile = new K2RibbonItem();
            _addFile.SetContent(Wizards.Outcome.Resources.Resource.lblOutcomePropertyPage_ribbonAdd, this.GetImage(SPSharedResources.Add));
            _addFile.Click += new RoutedEventHandler(addFile_Click);

            K2MenuItem menuItemExisting1 = new K2MenuItem();
            menuItemExisting1.Header = Resources.Resource.MultipleDocumentsPageCol1;
            menuItemExisting1.Click += new RoutedEventHandler(addProcessFields_Click);

            K2MenuItem menuItemNew1 = new K2MenuItem();
            menuItemNew1.Header = Resources.Resource.MultipleDocumentsPageCol2;
            menuItemNew1.Click += new RoutedEventHandler(addFile_Click);

            contextMenuExisting.Items.Add(menuItemNew1);
            contextMenuExisting.Items.Add(menuItemExisting1);
          

            _addFile.SetContextMenu(contextMenuExisting);

            // Ribbon order is Add, Edit, Remove, Remove All, with a separator after each of the
            // first three.
            _listRibbon.Items.Add(_addFile);
            _listRibbon.Items.Add(new K2RibbonSeperator());

            _editFile = new K2RibbonItem();
            _editFile.SetContent(Wizards.Outcome.Resources.Resource.lblOutcomePropertyPage_ribbonEdit, this.GetImage(SPSharedResources.Edit));
            _editFile.Click += new RoutedEventHandler(editFile_Click);
            _listRibbon.Items.Add(_editFile);
            _listRibbon.Items.Add(new K2RibbonSeperator());
            
            _removeFile = new K2RibbonItem();
            _removeFile.SetContent(Wizards.Outcome.Resources.Resource.lblOutcomePropertyPage_ribbonRemove, this.GetImage(SPSharedResources.Delete));
            _removeFile.Click += new RoutedEventHandler(removeFile_Click);
            _listRibbon.Items.Add(_removeFile);
            _listRibbon.Items.Add(new K2RibbonSeperator());

            _removeAll = new K2RibbonItem();
            _removeAll.SetContent(Wizards.Outcome.Resources.Resource.lblOutcomePropertyPage_ribbonRemoveAll, this.GetImage(SPSharedResources.DeleteAll));
            _removeAll.Click += new RoutedEventHandler(removeAll_Click);
            _listRibbon.Items.Add(_removeAll);

            Grid.SetColumn(_listRibbon, 0);
            Grid.SetRow(_listRibbon, 0);
            Grid.SetColumnSpan(_listRibbon, 2);

            grdMain.Children.Add(_listRibbon);

            // The first DataTable is replaced at once by the one returned from Tables.Add, so
            // _DocumentTable is the dataset's own table named "tbl1".
            _DocumentTable = new DataTable();
            _DocumentDataset = new DataSet();
            _DocumentTable = _DocumentDataset.Tables.Add("tbl1");

            // The list does not take keyboard focus itself; editFile_Click still calls Focus after
            // the modal.
            lstDocuments.Focusable = false;

            // The cells hold K2Field objects rather than text, so each column draws them with a
            // FieldPartRenderer.
            _DocumentTable.Columns.Add("Col1", typeof(K2Field));
            _DocumentTable.Columns.Add("Col2", typeof(K2Field));

            // Each cell template builds a FieldPartRenderer whose K2FieldProperty is bound to the
            // row's Col1 or Col2. The XAML GridView must already define at least two columns for
            // the assignments below.
            FrameworkElementFactory fac1Col1 = new FrameworkElementFactory(typeof(FieldPartRenderer));
            FrameworkElementFactory fac1Col2 = new FrameworkElementFactory(typeof(FieldPartRenderer));

            fac1Col1.SetValue(FieldPartRenderer.K2FieldProperty, new System.Windows.Data.Binding("Col1"));
            fac1Col2.SetValue(FieldPartRenderer.K2FieldProperty, new System.Windows.Data.Binding("Col2"));

            DataTemplate dt1col1, dt1col2;

            dt1col1 = new DataTemplate(typeof(FieldPartRenderer));
            dt1col2 = new DataTemplate(typeof(FieldPartRenderer));

            dt1col1.VisualTree = fac1Col1;
            dt1col2.VisualTree = fac1Col2;

            GridView myView = lstDocuments.View as GridView;

            myView.Columns[0].CellTemplate = dt1col1;
            myView.Columns[1].CellTemplate = dt1col2;

            lstDocuments.DataContext = _DocumentDataset;

            lstDocuments.SelectionChanged += new SelectionChangedEventHandler(lstDocuments_SelectionChanged);
            lstDocuments.MouseDown += new MouseButtonEventHandler(lstDocuments_MouseDown);
            lstDocuments.MouseDoubleClick += new MouseButtonEventHandler(lstDocuments_MouseDoubleClick);

            // Single-field text box created here and disposed with the page.
            _k2PartOfProcessField = new SourceCode.Workflow.WizardFramework.Controls.K2TextBox();
            _k2PartOfProcessField.SingleField = true;

            // Now that the table exists, this call actually fills the rows and sets the button
            // states.
            this.ConfigurePageView();
        }

        /// <summary>
        /// Hides the errors.
        /// </summary>
        private void HideErrors()
        {
            // Every user action first clears the error shown on the list by OnValidate.
            this.HideK2Error(lstDocuments);
        }

        /// <summary>
        /// Populates the document table.
        /// </summary>
        private void PopulateDocumentTable()
        {
            // Rebuilds every row from the collection. Col1 shows the document name when
            // ProcessField has no parts and ProcessField otherwise; a non-empty PartOfProcessField
            // overrides either. A row is kept only when the name or the PartOfProcessField has
            // parts, which is the same rule GetCollectionIndex uses. For example, entries [A with
            // a name, B blank, C with a process field] give rows [A, C], and row 1 maps back to
            // entry 2.
            try
            {

                Boolean add = false;
                

                Design.SPOfficialFilesCollection documentCollection = this.mGetCollectionToUse;

                if (documentCollection.Count != 0)
                {
               
                    DataRow convertDataRow;

                    string[] partNames = new string[1];

                    _DocumentTable.Rows.Clear();

                    for (int i = 0; i <= documentCollection.Count - 1; i++)
                    {
                        add = false;

                        convertDataRow = _DocumentTable.NewRow();
                        partNames = new string[2];

                        if (documentCollection[i].ProcessField.Parts.Count == 0)
                        {
                            convertDataRow["Col1"] = documentCollection[i].Document.Name.Clone<Authoring.K2Field>();
                            if (documentCollection[i].Document.Name.Parts.Count > 0)
                            {
                                add = true;
                            }
                        }
                        else
                        {
                            convertDataRow["Col1"] = documentCollection[i].ProcessField.Clone<Authoring.K2Field>();
                            if (documentCollection[i].Document.Name.Parts.Count > 0)
                            {
                                add = true;
                            }
                        }

                        if(documentCollection[i].Document.PartOfProcessField.Parts.Count > 0)
                        {
                            convertDataRow["Col1"] = documentCollection[i].Document.PartOfProcessField.Clone<Authoring.K2Field>();
                            add = true;
                        }

                        
                        // Col2 is filled only for the UploadOfficialFile action. It shows either
                        // the default-records-center label or the entry's record site URL; for any
                        // other action Col2 stays empty.
                        Design.ActionTypes action = this.mEventProperties.Action;                              
                        if (action == Design.ActionTypes.UploadOfficialFile) 
                        {
                            if (documentCollection[i].UseDefaultRecordsCenter)
                            {
                                SourceCode.Workflow.Design.ValueTypePart Part = new SourceCode.Workflow.Design.ValueTypePart(Resources.Resource.lblDefaultRecordsCenterListViewEntry);
                                Authoring.K2Field field = new Authoring.K2Field();
                                field.Parts.Add(Part);
                                convertDataRow["Col2"] = field.Clone<Authoring.K2Field>();
                            }
                            else
                            {
                                convertDataRow["Col2"] = documentCollection[i].Record.SiteURL.Clone<Authoring.K2Field>();
                            }
                        }
                        if (add == true)
                        {
                            _DocumentTable.Rows.Add(convertDataRow);
                        }
                    }
                }
                else
                {
           
                    _DocumentTable.Rows.Clear();
                }

                // Rebuilding leaves no selection, so Edit and Remove are disabled whenever rows
                // exist. An empty table leaves the button states to the caller.
                if (_DocumentTable.Rows.Count > 0)
                {
                    _removeFile.IsEnabled = false;
                    _editFile.IsEnabled = false;
                    _removeAll.IsEnabled = true;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns the specified field from the embedded resources.
        /// </summary>
        /// <param name="field">The field to be retrieved.</param>
        /// <returns>String</returns>
        private string GetResString(string field)
        {
            // Looks the key up in the resource manager created by Initialize.
            return _resourceManager.ResMngr.GetString(field);
        }

        /// <summary>
        /// selectedDocument is a list row index, or -1 to add a new entry. IsProcessField only
        /// matters for a new entry. When editing, the entry is replaced by a clone of the stored
        /// one, and the flag is recomputed from that clone's PartOfProcessField.
        /// </summary>
        private void ShowMiniWizard(int selectedDocument, Boolean IsProcessField)
        {
            try
            {
                SourceCode.Framework.IModalWindow modal = null;
                SourceCode.Framework.IWizardHostService host = this.mHost;
                SourceCode.Framework.IWizardPage[] pages = null;

                //Initialize a default values for the new item.

                if (this.RecordsManagementWizard != null)
                {
                    _tempOfficialFile = new Design.SPOfficialFiles(this.RecordsManagementWizard);
                }

                if (this.RecordsManagementPropertyWizard != null)
                {
                    _tempOfficialFile = new Design.SPOfficialFiles(this.RecordsManagementPropertyWizard);
                }

                // Marks the fresh entry as part of a process field; the edit path below replaces
                // this entry with the stored one.
                _tempOfficialFile.Document.PartOfProcess = IsProcessField;

                Design.SPOfficialFilesCollection documentCollection = this.mGetCollectionToUse;

                if (selectedDocument != -1)
                {
                    selectedDocument = this.GetCollectionIndex(selectedDocument);
                    _tempOfficialFile = documentCollection[selectedDocument].Clone<Design.SPOfficialFiles>();
                    IsProcessField = (_tempOfficialFile.Document.PartOfProcessField.Parts.Count != 0);
                }

                // Stored on the wizard, where HasDuplicateEntry also reads it.
                this.mIsprocess = IsProcessField;
                DocumentConnectionPage page = null;
                RecordsConnectionPage rpage = null;

                if (this.RecordsManagementWizard != null)
                {
                    page = new DocumentConnectionPage(this.RecordsManagementWizard, _tempOfficialFile);
                    rpage = new RecordsConnectionPage(this.RecordsManagementWizard, _tempOfficialFile);
                }

                if (this.RecordsManagementPropertyWizard != null)
                {
                    page = new DocumentConnectionPage(this.RecordsManagementPropertyWizard, _tempOfficialFile);
                    rpage = new RecordsConnectionPage(this.RecordsManagementPropertyWizard, _tempOfficialFile);
                }

                // Tells the records page it is editing an existing entry rather than adding one.
                if (selectedDocument != -1)
                {
                    rpage.IsEditing = true;
                }

                pages = new IWizardPage[] { page, rpage };

                try
                {
                    // Shows both pages in one modal window sized 560 by 95.
                    modal = host.ShowModalWindow(pages, new System.Drawing.Size(560, 95), false);
                    modal.SetTitle(this.GetResString("RecordsManagementDisplayName"));
                    modal.EnableStandardWizardBehaviour();
                    modal.CancelClicked += new EventHandler<ModalWindowButtonClickEventArgs>(this.modal_CancelClicked);
                    // Reset right before Show so a cancel from an earlier modal has no effect
                    // here.
                    _modalCanceled = false;
                    modal.Show();
                }
                finally
                {
                    // The finally block disposes the modal and detaches the cancel handler even
                    // when Show throws.
                    modal.Dispose();
                    modal.CancelClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(this.modal_CancelClicked);
                    modal = null;
                }

                if (!_modalCanceled)
                {
                    // With no rows listed, the collection holds only entries that produce no row,
                    // such as the blank default entry the wizard starts each collection with. They
                    // are cleared before the first entry is added.
                    if (lstDocuments.Items.Count == 0)
                    {
                        documentCollection.Clear();
                    }

                    if (selectedDocument != -1)
                    {
                        // The index was mapped from the list row to the collection entry above.
                        documentCollection[selectedDocument] = _tempOfficialFile;
                    }
                    //Add new mappings
                    else
                    {
                        // New entries are added only for the UploadOfficialFile action; for any
                        // other action a completed add changes nothing.
                        Design.ActionTypes action = this.mEventProperties.Action;
                        if (action == Design.ActionTypes.UploadOfficialFile)
                        {
                            documentCollection.Add(_tempOfficialFile.Clone<Design.SPOfficialFiles>());
                        }

                    }

                    this.PopulateDocumentTable();
                    
                }
                // Clears the selection after every modal, cancelled or not; the edit handlers
                // restore it afterwards.
                lstDocuments.SelectedIndex = (-1);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Always false in process-field mode. Otherwise, an entry is a duplicate when its document
        /// site URL, library and name match an existing entry's ignoring case and outer spaces, and
        /// UseDefaultRecordsCenter is the same on both. When the default records center is not
        /// used, the record site URLs must also match. For example, " Docs" and "docs" in the same
        /// library match.
        /// </summary>
        private bool HasDuplicateEntry(Design.SPOfficialFiles offFile, Design.SPOfficialFilesCollection collection)
        {
            if (mIsprocess)
            {
                return false;
            }
            foreach (Design.SPOfficialFiles offFiles in collection)
            {
                if (IsFieldsEqual(offFiles.Document.SiteURL, offFile.Document.SiteURL) &&
                    IsFieldsEqual(offFiles.Document.Library, offFile.Document.Library) &&
                    IsFieldsEqual(offFiles.Document.Name, offFile.Document.Name) &&
                    offFiles.UseDefaultRecordsCenter == offFile.UseDefaultRecordsCenter)
                {
                    if (!offFiles.UseDefaultRecordsCenter)
                    {
                        if (IsFieldsEqual(offFiles.Record.SiteURL, offFile.Record.SiteURL))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Walks the collection counting only entries that PopulateDocumentTable shows as rows. For
        /// example, with entries [blank, A, B] and rowIndex 1, the blank entry is skipped, A counts
        /// down to 0, and B returns index 2. Returns -1 when there are fewer shown entries than the
        /// row index.
        /// </summary>
        private int GetCollectionIndex(int rowIndex)
        {
            Design.SPOfficialFilesCollection documentCollection = this.mGetCollectionToUse;
            for (int i = 0; i < documentCollection.Count; i++)
            {
                if (documentCollection[i].Document.Name.Parts.Count > 0 ||
                    documentCollection[i].Document.PartOfProcessField.Parts.Count > 0)
                {
                    if (rowIndex == 0)
                    {
                        return i;
                    }
                    rowIndex--;
                }
            }
            return -1;
        }

        /// <summary>
        /// Compares DesignTimeValue after lower-casing and trimming. Both fields and their
        /// DesignTimeValue must be non-null, or the call throws.
        /// </summary>
        private bool IsFieldsEqual(Authoring.K2Field field1, Authoring.K2Field field2)
        {
            return (field1.DesignTimeValue.ToLower().Trim().Equals(field2.DesignTimeValue.ToLower().Trim()));
        }

        /// <summary>
        /// Turns a System.Drawing bitmap into a WPF Image by encoding it as PNG through
        /// CommonMethods.CreateBitmapFromSource.
        /// </summary>
        private System.Windows.Controls.Image GetImage(System.Drawing.Bitmap image)
        {
            System.Windows.Controls.Image returnImage = new System.Windows.Controls.Image();
            returnImage.Source = CommonMethods.CreateBitmapFromSource(image, ImageFormat.Png);

            return returnImage;
        }

        #region Config

        public void ConfigurePageView()
        {
            //The first time this gets hit we dont really need to do this.
            if (_DocumentTable == null)
            {
                return;
            }

            // Rebuilds the rows, clears the selection, and disables Edit and Remove; Remove All
            // follows whether any row is listed.
            this.PopulateDocumentTable();
            Design.SPOfficialFilesCollection documents = this.mGetCollectionToUse;
            _removeFile.IsEnabled = false;
            _editFile.IsEnabled = false;
            lstDocuments.SelectedIndex = -1;
            if (lstDocuments.Items.Count == 0)
            {
                _removeAll.IsEnabled = false;
            }
            else
            {
                _removeAll.IsEnabled = true;
            }
        }
        #endregion

        #region Convenience Properties

        /// <summary>
        /// Returns the collection held by whichever wizard the data object is, or null if it is
        /// neither. The callers use Count on it without checking for null, so the data object must
        /// be one of the two wizard types.
        /// </summary>
        public Design.SPOfficialFilesCollection mGetCollectionToUse
        {
            get
            {

                if (this.RecordsManagementWizard != null)
                {
                    return this.RecordsManagementWizard.GetCollectionToUse();
                }

                if (this.RecordsManagementPropertyWizard != null)
                {
                    return this.RecordsManagementPropertyWizard.GetCollectionToUse();
                }

                return null;
            }
        }

        /// <summary>
        /// The Action read from these properties decides whether Col2 is filled and whether new
        /// entries are added. The setter writes to each wizard type that the data object casts to.
        /// </summary>
        public Design.PropertyBag mEventProperties
        {
            get
            {

                if (this.RecordsManagementWizard != null)
                {
                    return this.RecordsManagementWizard.EventProperties;
                }

                if (this.RecordsManagementPropertyWizard != null)
                {
                    return this.RecordsManagementPropertyWizard.EventProperties;
                }

                return null;
            }

            set
            {
                if (this.RecordsManagementWizard != null)
                {
                    this.RecordsManagementWizard.EventProperties = value;
                }

                if (this.RecordsManagementPropertyWizard != null)
                {
                    this.RecordsManagementPropertyWizard.EventProperties = value;
                }
            }
        }

        /// <summary>
        /// Credential cache of whichever wizard type the data object is, or null if it is neither.
        /// </summary>
        public CredentialCache mCredentialCache
        {
            get
            {
                if (this.RecordsManagementWizard != null)
                {
                    return this.RecordsManagementWizard.CredentialCache;
                }

                if (this.RecordsManagementPropertyWizard != null)
                {
                    return this.RecordsManagementPropertyWizard.CredentialCache;
                }

                return null;
            }
        }

        /// <summary>
        /// Both wizard types are returned as the shared PropertyWizard type; null if the data
        /// object is neither.
        /// </summary>
        public SourceCode.Workflow.WizardFramework.PropertyWizard mPropertyWizard
        {
            get
            {
                if (this.RecordsManagementWizard != null)
                {
                    return this.RecordsManagementWizard;
                }

                if (this.RecordsManagementPropertyWizard != null)
                {
                    return this.RecordsManagementPropertyWizard;
                }

                return null;
            }
        }

        public Design.RecordsManagementEvent mRecordsManagementEvent
        {
            get
            {
                if (this.RecordsManagementWizard != null)
                {
                    return this.RecordsManagementWizard.RecordsManagementEvent;
                }

                if (this.RecordsManagementPropertyWizard != null)
                {
                    return this.RecordsManagementPropertyWizard.RecordsManagementEvent;
                }

                return null;
            }
            set
            {
                if (this.RecordsManagementWizard != null)
                {
                    this.RecordsManagementWizard.RecordsManagementEvent = value;
                }

                if (this.RecordsManagementPropertyWizard != null)
                {
                    this.RecordsManagementPropertyWizard.RecordsManagementEvent = value;
                }
            }
        }

        /// <summary>
        /// Falls back to the default WizardModes value when the data object is neither wizard type.
        /// </summary>
        public SourceCode.Framework.WizardModes mMode
        {
            get
            {
                if (this.RecordsManagementWizard != null)
                {
                    return this.RecordsManagementWizard.WizardMode;
                }

                if (this.RecordsManagementPropertyWizard != null)
                {
                    return this.RecordsManagementPropertyWizard.WizardMode;
                }

                return default(WizardModes);
            }
        }

        /// <summary>
        /// The flag lives on the wizard rather than on this page, so it is shared with anything
        /// else that reads the wizard's IsProcessField. It reads false, and a set is ignored, when
        /// the data object is neither wizard type.
        /// </summary>
        public bool mIsprocess
        {
            get
            {
                if (this.RecordsManagementWizard != null)
                {
                    return this.RecordsManagementWizard.IsProcessField;
                }

                if (this.RecordsManagementPropertyWizard != null)
                {
                    return this.RecordsManagementPropertyWizard.IsProcessField;
                }

                return false;
            }
            set
            {
                if (this.RecordsManagementWizard != null)
                {
                    this.RecordsManagementWizard.IsProcessField = value;
                }

                if (this.RecordsManagementPropertyWizard != null)
                {
                    this.RecordsManagementPropertyWizard.IsProcessField = value;
                }
            }
        }

        /// <summary>
        /// ShowMiniWizard opens its modal window through this host, so it must not be null when a
        /// modal is shown.
        /// </summary>
        public SourceCode.Framework.IWizardHostService mHost
        {
            get
            {
                if (this.RecordsManagementWizard != null)
                {
                    return this.RecordsManagementWizard.Host;
                }

                if (this.RecordsManagementPropertyWizard != null)
                {
                    return this.RecordsManagementPropertyWizard.Host;
                }

                return null;
            }
        }

        /// <summary>
        /// Asks the wizard to show or hide its pages to match the current entries; it is called
        /// from SaveData when the page is left.
        /// </summary>
        private void mTogglePages()
        {
            if (this.RecordsManagementWizard != null)
            {
                this.RecordsManagementWizard.ToggleCorrectPages();
            }

            if (this.RecordsManagementPropertyWizard != null)
            {
                this.RecordsManagementPropertyWizard.ToggleCorrectPages();
            }
        }

        #endregion
        #endregion
        #endregion
    }
}
