/*
 * Lets the user build and edit the list of holds on one official-file object inside a
 * records-management wizard, showing each hold as a row in a one-column list backed by a
 * DataTable. The page reaches its wizard, host, event properties and credentials through its
 * DataObject, which may be a RecordsManagementWizard or a RecordsManagementPropertyWizard. Ribbon
 * buttons and list clicks open a modal popup whose pages depend on the event's action. After the
 * popup closes, the hold is written back into Holds, and PopulateHoldsTable rebuilds the rows and
 * the row-to-hold index map from Holds. Validation requires at least one row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;
using SPDesign = SourceCode.Workflow.Design.SharePoint.RecordsManagement;
using SPSharedResources = SourceCode.Workflow.Design.SharePoint.RecordsManagement.Resources.Resource;

namespace SourceCode.Workflow.Wizards.SharePoint.RecordsManagement
{
    public partial class MultipleHoldsPage : WizardPage
    {
        #region Fields

        /// <summary>
        /// Single table named "tbl1" inside _RecordDataset. The list's DataContext is the dataset,
        /// and each row holds one K2Field in column "Col1", rendered by FieldPartRenderer.
        /// </summary>
        private DataTable _RecordTable;
        private DataSet _RecordDataset;

        private string _popupTitle = "";

        private K2Ribbon _listRibbon = new K2Ribbon();

        /// <summary>
        /// Reset to false before each popup opens and set to true by modal_CancelClicked.
        /// ShowMiniWizard writes the popup's hold back only while it is still false.
        /// </summary>
        private bool _modalCanceled = false;

        /// <summary>
        /// Maps list rows to Holds indexes: entry i is the Holds index of the hold shown in row i.
        /// PopulateHoldsTable rebuilds it and adds an entry only for holds that produce a row. For
        /// example, with three holds where the second has no Name parts, the map is [0, 2] and row
        /// 1 stands for Holds[2].
        /// </summary>
        private List<int> _rowHoldIndex = new List<int>();

        private ResManager _resourceManager;

        private K2RibbonItem _addFile;

        private K2RibbonItem _removeFile;

        private K2RibbonItem _editFile;

        private K2RibbonItem _removeAll;

        /// <summary>
        /// The official-file object whose Holds collection this page edits; the same instance is
        /// handed to each popup page.
        /// </summary>
        private SPDesign.SPOfficialFiles _OfficialFile;

        public SPDesign.SPOfficialFiles OfficialFile
        {
            get { return _OfficialFile; }
            set { _OfficialFile = value; }
        }

        #endregion Fields

        #region Constructor

        /// <summary>
        /// The official file is stored before InitializeComponent because initialization reaches
        /// OnInitialized, and from there PopulateHoldsTable reads _OfficialFile.Holds.
        /// </summary>
        public MultipleHoldsPage(PersistableContainerObject obj, SPDesign.SPOfficialFiles OfficialFile)
            : base(obj)
        {
            _OfficialFile = OfficialFile;
            InitializeComponent();
        }

        #endregion Constructor

        #region Handlers
        /// <summary>
        /// Repeats the activation setup when the plugin context is set. Titles, help index, button
        /// states and rows are therefore refreshed at that point as well.
        /// </summary>
        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();
            OnActivate();
        }

        /// <summary>
        /// Builds the resource manager, ribbon and table once the page's element tree has been
        /// initialized.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            InitializeControls();
        }

        /// <summary>
        /// Refreshes the page for the current action: texts first, then the help index for the two
        /// check actions (other actions keep the existing index), then a fresh table with no
        /// selection. Remove and Edit start disabled because nothing is selected, and Remove All
        /// follows whether the rebuilt list has any items.
        /// </summary>
        protected override bool OnActivate()
        {
            ConfigurePageView();          

            if (mEventProperties.Action == SPDesign.ActionTypes.CheckForHolds)
            {
                PageHelpIndex = "17011";
            }

            if (mEventProperties.Action == SPDesign.ActionTypes.CheckForRecords)
            {
                PageHelpIndex = "17013";
            } 
           
            _removeFile.IsEnabled = false;
            _editFile.IsEnabled = false;
            lstRecords.SelectedIndex = -1;
                       
            PopulateHoldsTable();

            // PopulateHoldsTable only enables Remove All when rows exist, so the empty case is
            // handled here.
            if (lstRecords.Items.Count == 0)
            {
                _removeAll.IsEnabled = false;
            }
            else
            {
                _removeAll.IsEnabled = true;
            }
            return true;
        }

        protected override bool OnDeactivate()
        {
            // Lets the owning wizard switch which of its pages are shown when this page is left.
            mTogglePages();
            return true;
        }

        /// <summary>
        /// Fails validation with an error on the list when it has no rows; otherwise returns true.
        /// Rows are counted, not Holds, so holds that PopulateHoldsTable left out of the table do
        /// not count as entries.
        /// </summary>
        protected override bool OnValidate()
        {
            bool result = false;
            
            HideErrors();

            if (lstRecords.Items.Count == 0)
            {
                ShowK2Error( lstRecords, SourceCode.Workflow.Wizards.SharePoint.RecordsManagement.Resources.Resource.errorSpecifyAtLeastOneEntry);
                return false;
            }
            return !result;
        }

        /// <summary>
        /// clears and dispose of objects
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Table, dataset, resource manager and ribbon items are released only on explicit
            // disposal, and each Click handler added in InitializeControls is detached. The
            // resource manager reference is cleared on both paths.
            if (disposing)
            {
                if (_RecordTable != null)
                {
                    _RecordTable.Dispose();
                    _RecordTable = null;
                }
                if (_RecordDataset != null)
                {
                    _RecordDataset.Dispose();
                    _RecordDataset = null;
                }
                if (_resourceManager != null)
                {
                    _resourceManager.Dispose();
                }
                if (_addFile != null)
                {
                    _addFile.Dispose();
                    _addFile.Click -= new RoutedEventHandler(addFile_Click);
                    _addFile = null;
                }
                if (_removeFile != null)
                {
                    _removeFile.Dispose();
                    _removeFile.Click -= new RoutedEventHandler(removeFile_Click);
                    _removeFile = null;
                }
                if (_editFile != null)
                {
                    _editFile.Dispose();
                    _editFile.Click -= new RoutedEventHandler(editFile_Click);
                    _editFile = null;
                }
                if (_removeAll != null)
                {
                    _removeAll.Dispose();
                    _removeAll.Click -= new RoutedEventHandler(removeAll_Click);
                    _removeAll = null;
                }
            }
            _resourceManager = null;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Records the current selection in RecordsManagementWizard.lastselection. Any exception
        /// from that assignment is swallowed, so a mouse press never fails.
        /// </summary>
        private void lstRecords_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                RecordsManagementWizard.lastselection = lstRecords.SelectedIndex;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Opens the popup for the double-clicked row, then restores the selection, which
        /// ShowMiniWizard resets to -1. With no selection, nothing opens.
        /// </summary>
        private void lstRecords_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            HideErrors();
            int selectedItemIndex = lstRecords.SelectedIndex;

            if (selectedItemIndex != -1)
            {
                ShowMiniWizard(selectedItemIndex);
            }

            lstRecords.SelectedIndex = selectedItemIndex;
        }

        /// <summary>
        /// Opens the popup for a new hold, then selects the last row, which is the new one when a
        /// hold was added. With an empty list, Count - 1 is -1, so the selection stays cleared.
        /// </summary>
        private void addFile_Click(object sender, RoutedEventArgs e)
        {

            HideErrors();
            ShowMiniWizard(-1);
            lstRecords.SelectedIndex = (this.lstRecords.Items.Count - 1);

            // Remove All follows the table's row count after the popup has closed.
            if (_RecordTable.Rows.Count == 0)
            {
                _removeAll.IsEnabled = false;
            }
            else
            {
               _removeAll.IsEnabled = true;
            }
        }

        /// <summary>
        /// Removes the hold behind the selected row through _rowHoldIndex and rebuilds the rows.
        /// All three buttons are then set from whether any rows remain, which overrides the
        /// disabled Remove and Edit states the rebuild leaves.
        /// </summary>
        private void removeFile_Click(object sender, RoutedEventArgs e)
        {
            HideErrors();
            if (this.lstRecords.SelectedIndex != -1)
            {
                // The list index is mapped to the Holds index of the hold that produced the row.
                _OfficialFile.Holds.RemoveAt(_rowHoldIndex[this.lstRecords.SelectedIndex]);
                PopulateHoldsTable();
            }

            if (lstRecords.Items.Count.Equals(0))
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

            // When the rebuild leaves no selection but rows remain, the last row is selected so
            // Edit and Remove stay usable.
            if (lstRecords.SelectedIndex.Equals(-1))
            {
                if (!lstRecords.Items.Count.Equals(0))
                {
                    this.lstRecords.SelectedIndex = (this.lstRecords.Items.Count - 1);
                }
            }
        }

        /// <summary>
        /// Empties Holds and the table directly, without a rebuild. Remove and Edit are disabled
        /// because no row can be selected afterwards.
        /// </summary>
        private void removeAll_Click(object sender, RoutedEventArgs e)
        {
            HideErrors();

            if (_OfficialFile.Holds.Count > 0)
            {
                _OfficialFile.Holds.Clear();
                _RecordTable.Rows.Clear();
            }
            _removeFile.IsEnabled = false;
            _editFile.IsEnabled = false;
            if (_RecordTable.Rows.Count == 0)
            {
                _removeAll.IsEnabled = false;
            }
            else
            {
                _removeAll.IsEnabled = true;
            }
        }

        /// <summary>
        /// Same flow as a double-click: the selected row's hold is edited, and the selection is
        /// restored afterwards.
        /// </summary>
        private void editFile_Click(object sender, RoutedEventArgs e)
        {
            HideErrors();
            int selectedItemIndex = lstRecords.SelectedIndex;

            if (selectedItemIndex != -1)
            {
                ShowMiniWizard(selectedItemIndex);
            }

            lstRecords.SelectedIndex = selectedItemIndex;
        }

        /// <summary>
        /// Only raises the flag; ShowMiniWizard checks it after the modal window has been shown and
        /// disposed.
        /// </summary>
        void modal_CancelClicked(object sender, ModalWindowButtonClickEventArgs e)
        {
            HideErrors();
            _modalCanceled = true;
        }

        /// <summary>
        /// Choosing manual entry enables both the ribbon and the list for editing.
        /// </summary>
        private void radManualAdd_Click(object sender, RoutedEventArgs e)
        {
            HideErrors();
            _listRibbon.IsEnabled = true;
            lstRecords.IsEnabled = true;
        }

        /// <summary>
        /// Only clears the error shown on the list.
        /// </summary>
        private void radAutomticAdd_Click(object sender, RoutedEventArgs e)
        {
            HideErrors();
        }

        /// <summary>
        /// Edit and Remove need a selected row, so they follow whether SelectedIndex is -1. The
        /// selection is also recorded in RecordsManagementWizard.lastselection, and any exception
        /// from that is ignored.
        /// </summary>
        private void lstRecords_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            HideErrors();

            if (!lstRecords.SelectedIndex.Equals(-1))
            {
                _removeFile.IsEnabled = true;
                _editFile.IsEnabled = true;
            }
            else
            {
                _removeFile.IsEnabled = false;
                _editFile.IsEnabled = false;
            }

            try
            {
                RecordsManagementWizard.lastselection = lstRecords.SelectedIndex;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Converts a resource bitmap to a PNG-based image source through CommonMethods and wraps
        /// it in a WPF Image, for use as a ribbon icon.
        /// </summary>
        private System.Windows.Controls.Image GetImage(Bitmap image)
        {
            System.Windows.Controls.Image i = new System.Windows.Controls.Image();
            i.Source = CommonMethods.CreateBitmapFromSource(image, ImageFormat.Png);
            return i;
        }

        #endregion Handlers

        #region Methods

        /// <summary>
        /// The order matters here. The resource manager must exist before GetResString is used, and
        /// the table and its column must exist before PopulateHoldsTable fills them.
        /// </summary>
        private void InitializeControls()
        {
            ////Create the resource manager object once its beeen constructed we can get resources
            this._resourceManager = new ResManager(RecordsManagementWizard.ResourcePath);
            ////Initialize this pages resources
            this._resourceManager.InitializeResources(this);

            _popupTitle = GetResString("Send_TitleBar_lblTitle");

            // The ribbon holds Add, Edit, Remove and Remove All, with separators between them. It
            // sits in row 0 of grdMain, spanning two columns.
            _addFile = new K2RibbonItem();
            _addFile.SetContent(SourceCode.Workflow.Wizards.Outcome.Resources.Resource.lblOutcomePropertyPage_ribbonAdd ,GetImage(SourceCode.Workflow.Design.SharePoint.RecordsManagement.Resources.Resource.Add));
            _addFile.Click += new RoutedEventHandler(addFile_Click);
            _listRibbon.Items.Add(_addFile);

            _listRibbon.Items.Add(new K2RibbonSeperator());

            _editFile = new K2RibbonItem();
            _editFile.SetContent(SourceCode.Workflow.Wizards.Outcome.Resources.Resource.lblOutcomePropertyPage_ribbonEdit ,GetImage(SourceCode.Workflow.Design.SharePoint.RecordsManagement.Resources.Resource.Edit));
            _editFile.Click += new RoutedEventHandler(editFile_Click);
            _listRibbon.Items.Add(_editFile);

            _listRibbon.Items.Add(new K2RibbonSeperator());

            _removeFile = new K2RibbonItem();
            _removeFile.SetContent(SourceCode.Workflow.Wizards.Outcome.Resources.Resource.lblOutcomePropertyPage_ribbonRemove ,GetImage(SourceCode.Workflow.Design.SharePoint.RecordsManagement.Resources.Resource.Delete));
            _removeFile.Click += new RoutedEventHandler(removeFile_Click);
            _listRibbon.Items.Add(_removeFile);
            _listRibbon.Items.Add(new K2RibbonSeperator());

            _removeAll = new K2RibbonItem();
            _removeAll.SetContent(SourceCode.Workflow.Wizards.Outcome.Resources.Resource.lblOutcomePropertyPage_ribbonRemoveAll ,GetImage(SourceCode.Workflow.Design.SharePoint.RecordsManagement.Resources.Resource.DeleteAll));
            _removeAll.Click += new RoutedEventHandler(removeAll_Click);
            _listRibbon.Items.Add(_removeAll);

            Grid.SetColumn(_listRibbon, 0);
            Grid.SetRow(_listRibbon, 0);
            Grid.SetColumnSpan(_listRibbon, 2);
            grdMain.Children.Add(_listRibbon);

            _RecordTable = new DataTable();
            _RecordDataset = new DataSet(); 
            // The table added to the dataset replaces the one created above, so _RecordTable is
            // the table the list reaches through the dataset.
            _RecordTable = _RecordDataset.Tables.Add("tbl1");

            lstRecords.DataContext = _RecordDataset;
            lstRecords.Focusable = false;

            // Each cell of the first GridView column renders the row's Col1 K2Field through a
            // FieldPartRenderer whose K2Field property is bound to Col1.
            _RecordTable.Columns.Add("Col1", typeof(K2Field));
            FrameworkElementFactory f1 = new FrameworkElementFactory(typeof(FieldPartRenderer));
            f1.SetValue(FieldPartRenderer.K2FieldProperty, new Binding("Col1"));
            DataTemplate cd1 = new DataTemplate(typeof(FieldPartRenderer));
            cd1.VisualTree = f1;
            (lstRecords.View as GridView).Columns[0].CellTemplate = cd1;
            
            PopulateHoldsTable();

            // The list's selection and double-click handlers are attached only after the first
            // fill.
            lstRecords.SelectionChanged += new SelectionChangedEventHandler(lstRecords_SelectionChanged);
            lstRecords.MouseDoubleClick += new MouseButtonEventHandler(lstRecords_MouseDoubleClick);
        }

        /// <summary>
        /// Adds a text column to the list view and a matching string column to the table, both
        /// keyed by ColumnBindingName, so each cell displays that column of its row.
        /// </summary>
        private void AddColumn(string ColumnTitle, string ColumnBindingName, int ColumnWidth)
        {
            GridViewColumn newcol = new GridViewColumn();
            newcol.Width = ColumnWidth;
            newcol.Header = ColumnTitle;
            newcol.DisplayMemberBinding = new Binding(ColumnBindingName);

            (lstRecords.View as GridView).Columns.Add(newcol);

            DataColumn mycol = new DataColumn(ColumnBindingName);
            _RecordTable.Columns.Add(mycol);
        }

        /// <summary>
        /// Rebuilds the rows and _rowHoldIndex from Holds. For CreateHoldOnRecord a row shows the
        /// display value of the hold's MetaData; for every other action it shows a clone of the
        /// hold's Name. A hold gets a row only when that field has content, so the table can have
        /// fewer rows than Holds. Exceptions during the rebuild are caught and ignored, leaving the
        /// rows added so far.
        /// </summary>
        private void PopulateHoldsTable()
        {
            try
            {
                bool populated = false;
                _rowHoldIndex.Clear();
                // Add rows to the new column 
                if (_OfficialFile.Holds.Count != 0)
                {
                    // A first hold whose MetaData design-time value is empty and whose Name has no
                    // parts is removed from Holds itself, not just left out of the table, before
                    // the rows are built.
                    if (_OfficialFile.Holds[0].MetaData.DesignTimeValue == "" && _OfficialFile.Holds[0].Name.Parts.Count == 0)
                    {
                        _OfficialFile.Holds.RemoveAt(0);
                    }

                    _RecordTable.Rows.Clear();
                    for (int tempCounter = 0; tempCounter <= _OfficialFile.Holds.Count - 1; tempCounter++)
                    {
                        populated = false;
                        DataRow r1 = _RecordTable.NewRow();
                        string[] columns = new string[1];

                        if (mEventProperties.Action == SPDesign.ActionTypes.CreateHoldOnRecord)
                        {

                            // The display value is wrapped in a new one-part K2Field, and the row
                            // stores a clone of that field.
                            string val = GetFieldDisplayValue2(_OfficialFile.Holds[tempCounter].MetaData);
                            ValueTypePart valuePart = new ValueTypePart(val);

                            K2Field metaData = new K2Field();
                            metaData.Parts.Add(valuePart);


                            r1[0] = metaData.Clone<K2Field>();

                            if (metaData.Parts.Count > 0)
                            {
                                populated = true;
                                // The field always has its single value part, so the row is kept
                                // only when that part's design-time value is non-empty. For
                                // example, empty MetaData makes GetFieldDisplayValue2 return ""
                                // and the hold gets no row.
                                if (metaData.Parts[0] is ValueTypePart && metaData.Parts[0].DesignTimeValue == "")
                                {
                                    populated = false;
                                }

                            }
                        }
                        else if (mEventProperties.Action == SPDesign.ActionTypes.ReleaseHoldOnRecord || mEventProperties.Action == SPDesign.ActionTypes.DeleteHold)
                        {
                            // The Holds.Count check is always true inside the loop; the row is
                            // kept only when the Name has at least one part.
                            if (_OfficialFile.Holds.Count > 0)
                            {
                                r1[0] = _OfficialFile.Holds[tempCounter].Name.Clone<K2Field>();

                                if (_OfficialFile.Holds[tempCounter].Name.Parts.Count > 0)
                                {
                                    populated = true;
                                }
                            }

                        }
                        else
                        {
                            r1[0] = _OfficialFile.Holds[tempCounter].Name.Clone<K2Field>();


                            if (_OfficialFile.Holds[tempCounter].Name.Parts.Count > 0)
                            {
                                populated = true;
                            }
                        }



                        // Only rows that are added get an index entry, which keeps row i paired
                        // with _rowHoldIndex[i].
                        if (populated)
                        {
                            _RecordTable.Rows.Add(r1);
                            _rowHoldIndex.Add(tempCounter);
                        }
                    }
                }
                else
                {
                    _RecordTable.Rows.Clear();
                }
                // After a rebuild that produced rows, Edit and Remove are disabled until a
                // selection change enables them, and Remove All is enabled. With no rows, the
                // button states are left to the caller.
                if (_RecordTable.Rows.Count > 0)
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
        /// Looks up a localized string by key in the resource manager created by
        /// InitializeControls, so it cannot be used before that method has run.
        /// </summary>
        private string GetResString(string field)
        {
            //Return localized resource string value using the object field name
            return this._resourceManager.ResMngr.GetString(field);
        }

        /// <summary>
        /// Opens the popup for one hold. Passing -1 creates a new hold; any other value must be a
        /// row of the list, and the hold behind that row is edited in place.
        /// </summary>
        private void ShowMiniWizard(int selectedHold)
        {
            try
            {
                // The cancel flag is reset here so that a cancel from an earlier popup does not
                // stop this one from saving.
                this._modalCanceled = false;
                IWizardHostService host = this.mHost;
                SPDesign.SPRecordHold holdToUseinMiniWiz = null;

                HoldPopUp recordsPopup = null;

                RecordsConnectionPage recordsPageConn = null;
                HoldMetaDataPage metaDataPage = null;


                // An edit works on the hold instance taken from Holds, so changes the popup pages
                // make apply to it directly. A new hold is only added to Holds after the popup
                // closes without a cancel.
                if (selectedHold != -1)
                {
                    // The list row is mapped to the Holds index of the hold that produced it.
                    selectedHold = _rowHoldIndex[selectedHold];
                    holdToUseinMiniWiz = this._OfficialFile.Holds[selectedHold];
                }
                else
                {
                    holdToUseinMiniWiz = new SPDesign.SPRecordHold();
                }

                // The popups are built for whichever wizard type the DataObject is. If it is both,
                // the property-wizard versions replace the first ones.
                if(this.RecordsManagementWizard != null)
                {
                   recordsPopup = new HoldPopUp(this.RecordsManagementWizard, holdToUseinMiniWiz, _OfficialFile);
                   recordsPageConn = new RecordsConnectionPage(this.RecordsManagementWizard, _OfficialFile); 
                }
                if(this.RecordsManagementPropertyWizard != null)
                {
                     recordsPopup = new HoldPopUp(this.RecordsManagementPropertyWizard, holdToUseinMiniWiz, _OfficialFile);
                    recordsPageConn = new RecordsConnectionPage(this.RecordsManagementPropertyWizard, _OfficialFile); 
                   
                }

                
                IModalWindow modal = null;
                try
                {
                    // CreateHoldOnRecord shows the connection page plus a metadata page tied to
                    // the "Holds" list. ReleaseHoldOnRecord and DeleteHold show only the
                    // connection page. Every other action shows HoldPopUp in a shorter window.
                    // Every page that takes a hold is given the same hold object.
                    if (mEventProperties.Action == SPDesign.ActionTypes.CreateHoldOnRecord)
                    {
                        if(this.RecordsManagementWizard != null)
                        {
                            metaDataPage = new HoldMetaDataPage(this.RecordsManagementWizard);
                        }
                       
                          if(this.RecordsManagementPropertyWizard != null)
                        {
                            metaDataPage = new HoldMetaDataPage(this.RecordsManagementPropertyWizard);
                        }
                        
                        metaDataPage.CredCache = this.mCredentialCache;
                        metaDataPage.CurrentProcess = this.mCurrentProcess();
                        metaDataPage.OfficialFile = this._OfficialFile;
                        metaDataPage.OfficialHold = holdToUseinMiniWiz;

                        recordsPageConn.OfficialHold = holdToUseinMiniWiz;

                        K2Field field = new K2Field();
                        field.Parts.Add(new ValueTypePart("Holds"));
                        metaDataPage.List = field.Clone<K2Field>();

                        modal = host.ShowModalWindow(new IWizardPage[] { recordsPageConn, metaDataPage }, new System.Drawing.Size(560, 145), false);
                    }
                    else if (mEventProperties.Action == SPDesign.ActionTypes.ReleaseHoldOnRecord || mEventProperties.Action == SPDesign.ActionTypes.DeleteHold)
                    {
                        recordsPageConn.OfficialHold = holdToUseinMiniWiz;
                        modal = host.ShowModalWindow(new IWizardPage[] { recordsPageConn }, new System.Drawing.Size(560, 145), false);
                    }
                    else
                    {
                        modal = host.ShowModalWindow(new IWizardPage[] { recordsPopup }, new System.Drawing.Size(560, 45), false);
                    }


                    // The title comes from a resource key, and cancel is routed to
                    // modal_CancelClicked before the window is shown.
                    modal.SetTitle(GetResString("RecordsManagementDisplayName"));
                    modal.CancelClicked += new EventHandler<ModalWindowButtonClickEventArgs>(modal_CancelClicked);
                    modal.EnableStandardWizardBehaviour();
                    modal.Show();
                }
                finally
                {
                    // The window is disposed and the cancel handler detached even when showing the
                    // window throws.
                    if (modal != null)
                    {
                        ((IDisposable)modal).Dispose();
                        modal.CancelClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(modal_CancelClicked);
                    }
                }
                // For CreateHoldOnRecord, the hold's MetaData is replaced with a clone of the
                // metadata page's hold MetaData. This runs before the cancel check, so it also
                // happens on cancel.
                if (mEventProperties.Action == SPDesign.ActionTypes.CreateHoldOnRecord)
                {
                    holdToUseinMiniWiz.MetaData = metaDataPage.OfficialHold.MetaData.Clone<K2Field>();
                }


                // An edit overwrites the hold at the mapped Holds index. A new hold is appended
                // unless HasDuplicateEntry finds one with the same name, in which case a message
                // is shown and nothing is added. The rows are rebuilt in every case.
                if (!_modalCanceled)
                {
                    int lstRecordsOriginalC = lstRecords.Items.Count;
                    int holdsOriginalC = _OfficialFile.Holds.Count;

                    if (selectedHold != -1)
                    {
                        _OfficialFile.Holds[selectedHold] = holdToUseinMiniWiz;
                    }
                    else
                    {
                        if (HasDuplicateEntry(holdToUseinMiniWiz, _OfficialFile))
                        {
                            ShowMessage("", SourceCode.Workflow.Wizards.SharePoint.RecordsManagement.Resources.Resource.errorDuplicateEntry);
                        }
                        else
                        {
                            _OfficialFile.Holds.Add(holdToUseinMiniWiz);
                        }
                    }
                    PopulateHoldsTable();
                }

                // The selection is cleared here. The double-click and Edit handlers restore their
                // own index afterwards, and Add selects the last row.
                lstRecords.SelectedIndex = -1;
            }
            catch
            {
                throw;
            }
        }

        private void HideErrors()
        {
            this.HideK2Error(lstRecords);
        }

        /// <summary>
        /// Extracts a display string from a field whose design-time value is XML with a Fields
        /// root. An empty value returns "". XML that fails to load, or lacks a Fields root, falls
        /// back to the raw design-time value through the outer catch.
        /// </summary>
        private string GetFieldDisplayValue2(K2Field field)
        {
            try
            {
                XmlDocument ddoc = new XmlDocument();
                // With XmlResolver set to null, LoadXml resolves no external entities or DTDs.
                ddoc.XmlResolver = null;
                string val = field.DesignTimeValue;

                if (val == "")
                {
                    return "";
                }
               


                string val2 = "";

                ddoc.LoadXml(val);

                // The XPath expressions start with "//", so they search the whole document rather
                // than the current child. The loop therefore returns on its first child, giving
                // the first Field's ValueFieldName text if present and otherwise its Value text;
                // <Fields><Field><Value>A</Value></Field></Fields> yields "A". With no child
                // nodes, "" is returned.
                foreach (System.Xml.XmlNode item in ddoc.SelectSingleNode("Fields").ChildNodes)
                {
                    try
                    {
                        if (item.SelectSingleNode("//Fields/Field/ValueFieldName") != null)
                        {
                            return item.SelectSingleNode("//Fields/Field/ValueFieldName").InnerText;
                        }
                        else
                        {
                            return item.SelectSingleNode("//Fields/Field/Value").InnerText;
                        }
                    }
                    catch (Exception ex)
                    {
                        // If reading fails, the Value text is read again here. An exception from
                        // this read reaches the outer catch, which returns the raw design-time
                        // value.
                        return item.SelectSingleNode("//Fields/Field/Value").InnerText;
                    }
                }
                  
                return val2;
            }
            catch
            {
                return field.DesignTimeValue;
            }
        }

        /// <summary>
        /// Shows an OK-only message box owned by the host window.
        /// </summary>
        private void ShowMessage(string Title, string Message)
        {
            ModalWindow.ShowMessage(this.mHost.WindowHandle, Title, Message, ModalWindowButtonTypes.OK);
        }

        /// <summary>
        /// A hold with an empty name is never a duplicate. Otherwise it is compared by name with
        /// every existing hold through IsFieldsEqual, and the first match returns true.
        /// </summary>
        private bool HasDuplicateEntry(SPDesign.SPRecordHold hold, SPDesign.SPOfficialFiles offFile)
        {
            // Get the value
            if (hold.Name.DesignTimeValue == "")
            {
                return false;
            }

            //loop through the holds collection.
            foreach (SPDesign.SPRecordHold spPair in offFile.Holds)
            {
                // if target key matches to a key already in list, return.
                if (IsFieldsEqual(spPair.Name, hold.Name))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Compares the design-time values case-insensitively after trimming, so " Legal Hold" and
        /// "legal hold " match.
        /// </summary>
        private bool IsFieldsEqual(K2Field field1, K2Field field2)
        {
            return field1.DesignTimeValue.ToLower().Trim().Equals(field2.DesignTimeValue.ToLower().Trim());
        }

        /// <summary>
        /// Sets the page's title and info bar texts from resource keys chosen by the action. Any
        /// other action leaves the texts as they were.
        /// </summary>
        public void ConfigurePageView()
        {
            switch (mEventProperties.Action)
                {
                // Create Hold View
                case SourceCode.Workflow.Design.SharePoint.RecordsManagement.ActionTypes.CreateHoldOnRecord:
                    pageRecordsManagementMultipleHoldsPage.TitleBarContent = this.GetResString("pageRecordsManagementMultipleHoldsCreatePage_TitleBarContent");
                    pageRecordsManagementMultipleHoldsPage.InfoBarContent = this.GetResString("pageRecordsManagementMultipleHoldsCreatePage_InfoBarContent");
  
                    break;
                // Release Hold View
                case SourceCode.Workflow.Design.SharePoint.RecordsManagement.ActionTypes.ReleaseHoldOnRecord:
                    pageRecordsManagementMultipleHoldsPage.TitleBarContent = this.GetResString("pageRecordsManagementMultipleHoldsReleasePage_TitleBarContent");
                    pageRecordsManagementMultipleHoldsPage.InfoBarContent = this.GetResString("pageRecordsManagementMultipleHoldsReleasePage_InfoBarContent");
                    
                    break;
                // Check For Holds View
                case SourceCode.Workflow.Design.SharePoint.RecordsManagement.ActionTypes.CheckForHolds:
                    pageRecordsManagementMultipleHoldsPage.TitleBarContent = this.GetResString("pageRecordsManagementMultipleHoldsPlacePage_TitleBarContent");
                    pageRecordsManagementMultipleHoldsPage.InfoBarContent = this.GetResString("pageRecordsManagementMultipleHoldsPlacePage_InfoBarContent");
                    break;
                // Check For Records View
                case SourceCode.Workflow.Design.SharePoint.RecordsManagement.ActionTypes.CheckForRecords:
                    pageRecordsManagementMultipleHoldsPage.TitleBarContent = this.GetResString("pageRecordsManagementMultipleHoldsRemovePage_TitleBarContent");
                    pageRecordsManagementMultipleHoldsPage.InfoBarContent = this.GetResString("pageRecordsManagementMultipleHoldsRemovePage_InfoBarContent");
                    break;
                default:
                    break;
                }
        }

        /// <summary>
        /// This and the proxies below read from RecordsManagementWizard first and fall back to
        /// RecordsManagementPropertyWizard. They return null when the DataObject is neither.
        /// </summary>
        private Process mCurrentProcess()
        {
            if (this.RecordsManagementWizard != null)
            {
                return this.RecordsManagementWizard.CurrentProcess;
            }
            if (this.RecordsManagementPropertyWizard != null)
            {
                return this.RecordsManagementPropertyWizard.CurrentProcess;
            }
            return null;
        }

        public SPDesign.SPOfficialFilesCollection mGetCollectionToUse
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
        /// The getter stops at the first wizard type found, while the setter writes to each wizard
        /// type the DataObject is.
        /// </summary>
        public SPDesign.PropertyBag mEventProperties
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

        public SPDesign.RecordsManagementEvent mRecordsManagementEvent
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
            // Like the other setters, this writes to both wizard types when the DataObject is
            // both.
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
        /// Falls back to WizardModes.Create when the DataObject is neither wizard type.
        /// </summary>
        public WizardModes mMode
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
                return WizardModes.Create;
            }
        }

        /// <summary>
        /// Reads as false when the DataObject is neither wizard type, and the setter then changes
        /// nothing.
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

        public IWizardHostService mHost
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
        /// Called from OnDeactivate; asks each wizard type the DataObject is to switch its pages.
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
        #endregion Methods

        #region Properties

        /// <summary>
        /// Both properties cast DataObject with as, so each one is null when DataObject is not of
        /// that type.
        /// </summary>
        private RecordsManagementWizard RecordsManagementWizard
        {
            get
            {
                return this.DataObject as RecordsManagementWizard;
            }
        }

        private RecordsManagementPropertyWizard RecordsManagementPropertyWizard
        {
            get
            {
                return this.DataObject as RecordsManagementPropertyWizard;
            }
        }

        #endregion Properties

    }
}
