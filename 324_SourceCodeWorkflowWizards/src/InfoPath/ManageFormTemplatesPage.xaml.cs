/*
 * Shows the form templates of a FormTemplateCollection as a sortable list on a wizard page, with a
 * ribbon for adding, editing, removing, refreshing and designing them. The list is never bound to
 * the collection itself: each update rebuilds a DataSet projection and reselects the row whose key
 * matches _currentSelectedItemKey. Add and edit open a modal window over a working item held in
 * _tempFormTemplate. When Finish or OK is clicked, the value in _selectedAction decides whether
 * that item is added to the collection or copied back over the original. Closing the window clears
 * the working item and rebuilds the list. OnInitialized must run first, because _isInitialized
 * gates every event handler and the ribbon buttons it creates are used by toggleControls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Drawing = System.Drawing;
using Microsoft.Win32;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Common;
using SourceCode.Workflow.Common.InfoPath;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.InfoPath;
using SourceCode.Workflow.Management.InfoPath;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Wizards.InfoPath.Resources;
using SourceCode.Workflow.Wizards.SharePoint;

namespace SourceCode.Workflow.Wizards.InfoPath
{
    public partial class ManageFormTemplatesPage : WizardPage
    {

        /// <summary>
        /// Records which ribbon action is in progress. itemModal_FinishOKClicked reads it to choose
        /// between copying into an existing item (Edit) and adding (New), and it is reset to None
        /// after Finish, OK or Cancel.
        /// </summary>
        private enum ItemAction
        {
            New,
            Edit,
            Remove,
            RemoveAll,
            Refresh,
            Design,
            None
        }

        private ManageFormTemplatesPage.ItemAction _selectedAction = ManageFormTemplatesPage.ItemAction.None;
        /// <summary>
        /// Set true in OnInitialized. Until then, event handlers, setListViewSorting,
        /// toggleControls and initializeFormTemplateOpenFileDialog return early, so events raised
        /// while the XAML loads do nothing.
        /// </summary>
        private bool _isInitialized = false;

        #region Private Fields

        /// <summary>
        /// Position in _formTemplates of the item being edited. It is captured before the item is
        /// cloned, because the clone is not in the collection and Finish/OK copies it back by this
        /// index.
        /// </summary>
        private int _selectedItemIndex = -1;
        /// <summary>
        /// The collection being managed. The list view only shows a DataSet built from it in
        /// getFormTemplates.
        /// </summary>
        private FormTemplateCollection _formTemplates;
        /// <summary>
        /// Working item for the current action: a new item on add, a clone on edit, or the
        /// collection's own item on remove, refresh and design. ModalClosed sets it back to null.
        /// </summary>
        private FormTemplateItem _tempFormTemplate;
        private CredentialCache _credentials;
        private DataSet _formTemplatesDs;
        private IWizardPage[] _itemPages;
        /// <summary>
        /// Page size captured in OnInitialized and passed as the size of every add or edit modal
        /// window.
        /// </summary>
        private Drawing.Size _size;
        private K2RibbonItem _addItem;
        private K2RibbonItem _editItem;
        private K2RibbonItem _removeItem;
        private K2RibbonItem _removeAllItem;
        private K2RibbonItem _refreshItem;
        private K2RibbonItem _designItem;
        /// <summary>
        /// Starts as "name", which matches a column binding path and a DataSet column.
        /// _sortDirection starts at the enum default, Ascending.
        /// </summary>
        private string _sortColumnName = "name";
        private ListSortDirection _sortDirection;
        private OpenFileDialog _ofdFormTemplate;
        /// <summary>
        /// Key of the row to reselect after each list rebuild. It is set by the third constructor,
        /// by edit and by Finish/OK, and cleared when the collection becomes empty.
        /// </summary>
        private string _currentSelectedItemKey = string.Empty;
        /// <summary>
        /// Most recent add or edit modal window. Dispose unhooks its NextClicked handler; the other
        /// handlers detach themselves when they fire.
        /// </summary>
        private IModalWindow _itemModal;

        #endregion

        /// <summary>
        /// Gives the "key" column of the selected DataRowView, or an empty string when nothing is
        /// selected, the selection is not a DataRowView, or the key is null. The collection's key
        /// indexer uses it to find the matching FormTemplateItem.
        /// </summary>
        public string CurrentSelectedItemKey
        {
            get
            {
                bool flag = false;
                if (lstFormTemplates.SelectedItem != null)
                {
                    if (lstFormTemplates.SelectedItem is System.Data.DataRowView)
                    {
                        if ((lstFormTemplates.SelectedItem as System.Data.DataRowView).Row["key"] != null)
                        {
                            flag = true;
                        }
                    }
                }
                if (!flag)
                {
                    return string.Empty;
                }
                return (lstFormTemplates.SelectedItem as System.Data.DataRowView).Row["key"].ToString();
            }
        }

        #region Constructor

        /// <summary>
        /// Credentials are required. The selection key stays empty, so the first list row is
        /// selected once data loads.
        /// </summary>
        public ManageFormTemplatesPage(FormTemplateCollection dataObject, CredentialCache credentials)
        {
            #region Validation

            if (credentials == null)
            {
                throw new NullReferenceException("credentials");
            }

            #endregion

            _formTemplates = dataObject;
            _credentials = credentials;

            InitializeComponent();
        }

        /// <summary>
        /// Same as the first constructor, but also attaches the page to the given property wizard,
        /// which the modal and message calls reach through base.Wizard.Host.
        /// </summary>
        public ManageFormTemplatesPage(FormTemplateCollection dataObject, PropertyWizard baseWizard, CredentialCache credentials)
        {
            #region Validation

            if (baseWizard == null)
            {
                throw new ArgumentNullException("baseWizard");
            }

            if (credentials == null)
            {
                throw new NullReferenceException("credentials");
            }

            #endregion

            _formTemplates = dataObject;
            base.Wizard = baseWizard;
            _credentials = credentials;

            InitializeComponent();
        }

        /// <summary>
        /// Takes its credentials from the supplied item and stores that item's key, so the list
        /// opens with that template already selected.
        /// </summary>
        public ManageFormTemplatesPage(FormTemplateCollection dataObject, PropertyWizard baseWizard, FormTemplateItem currentSelectedItem)
        {
            #region Validation

            if (baseWizard == null)
            {
                throw new ArgumentNullException("baseWizard");
            }

            if (currentSelectedItem == null)
            {
                throw new ArgumentNullException("currentSelectedItem");
            }

            if (currentSelectedItem.Credentials == null)
            {
                throw new NullReferenceException("currentSelectedItem.Credentials cannot be null.");
            }

            #endregion

            _formTemplates = dataObject;
            base.Wizard = baseWizard;
            _currentSelectedItemKey = FormTemplateItem.GetKey(currentSelectedItem);
            _credentials = currentSelectedItem.Credentials;

            InitializeComponent();
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Order matters here. _isInitialized is set before setListViewSorting and toggleControls,
        /// which return early while it is false. initializeRibbon must run before loadData and
        /// toggleControls because both use the ribbon buttons. Convert.ToInt16 rounds the double
        /// width and height (600.4 becomes 600) and throws OverflowException above 32767.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            base.Enabled = true;
            base.PageHelpIndex = "02002";
            _isInitialized = true;

            _size = new Drawing.Size((int)Convert.ToInt16(this.ActualWidth), (int)Convert.ToInt16(this.ActualHeight));

            Common.InitializeResources(this);
            setListViewSorting();
            setColumnHeaders();
            initializeRibbon();
            loadData();
            toggleControls();

            // Header clicks are ButtonBase clicks that bubble to the list as Button.ClickEvent.
            // One handler on the list catches clicks on every header, and
            // GridViewColumnHeader_Click filters them by OriginalSource.
            lstFormTemplates.AddHandler(Button.ClickEvent, new RoutedEventHandler(GridViewColumnHeader_Click));
        }

        /// <summary>
        /// Rebuilds the list when the page is shown and puts focus on the Add button. Any error is
        /// shown as a message instead of being thrown.
        /// </summary>
        private void WizardPage_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                updateFormTemplatesListView();
                toggleControls();
                _addItem.Focus();
            }
            catch (Exception loadEx)
            {
                Common.ShowMessage(base.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, loadEx.Message);
            }
        }

        /// <summary>
        /// Returning false on an error keeps the wizard on this page.
        /// </summary>
        protected override bool OnDeactivate()
        {
            try
            {
                saveData();
                return true;
            }
            catch (Exception deactivateEx)
            {
                Common.ShowMessage(base.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, deactivateEx.Message);
                return false;
            }
        }

        /// <summary>
        /// Saves only after validation succeeds. An exception is shown to the user and reported as
        /// a failed validation.
        /// </summary>
        protected override bool OnValidate()
        {
            try
            {
                bool validated = this.validatePage();

                if (validated)
                {
                    this.saveData();
                }

                return validated;
            }
            catch (Exception ex)
            {
                Common.ShowMessage(base.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Detaches NextClicked from the last modal window so it does not keep this page
        /// referenced. The ribbon items are disposed only on an explicit dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_itemModal != null)
            {
                _itemModal.NextClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(itemModal_NextClicked);
            }

            if (disposing)
            {
                if (_addItem != null)
                {
                    _addItem.Dispose();
                }

                if (_designItem != null)
                {
                    _designItem.Dispose();
                }

                if (_editItem != null)
                {
                    _editItem.Dispose();
                }

                if (_refreshItem != null)
                {
                    _refreshItem.Dispose();
                }

                if (_removeAllItem != null)
                {
                    _removeAllItem.Dispose();
                }

                if (_removeItem != null)
                {
                    _removeItem.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Enables or disables the selection-dependent ribbon buttons whenever the selected row
        /// changes.
        /// </summary>
        private void lstFormTemplates_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (!_isInitialized)
                {
                    return;
                }

                toggleControls();
            }
            catch (Exception selectChangeEx)
            {
                Common.ShowMessage(base.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, selectChangeEx.Message);
            }
        }

        private void lstFormTemplatesItems_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!_isInitialized)
                {
                    return;
                }

                // Common.ClickedItem decides from the mouse event whether the double-click landed
                // on an item. Only then does it start an edit.
                bool edit = Common.ClickedItem(e);

                if (edit)
                {
                    editItem();
                }
            }
            catch (Exception dblclickEx)
            {
                Common.ShowMessage(base.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, dblclickEx.Message);
            }
        }

        private void addItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!_isInitialized)
                {
                    return;
                }

                // Clears any validation error left on the list, such as the "no form templates"
                // error, before adding.
                this.hideK2Errors();
                this.addItem();
            }
            catch (Exception addEx)
            {
                Common.ShowMessage(base.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, addEx.Message);
            }
        }

        private void editItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!_isInitialized)
                {
                    return;
                }

                this.editItem();
            }
            catch (Exception editEx)
            {
                Common.ShowMessage(base.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, editEx.Message);
            }
        }

        /// <summary>
        /// Asks for confirmation with Yes, No and Help buttons. Yes and No both go ahead with the
        /// removal; removeItem uses the choice to pick the kind of removal. Help, or any other
        /// result, cancels.
        /// </summary>
        private void removeItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!_isInitialized)
                {
                    return;
                }

                ModalWindowButtonTypes userChoice = Common.ShowMessage(base.Wizard.Host.WindowHandle, ModalWindowIconTypes.Warning, Resource.warningRemoveFormTemplate, new ModalWindowButtonTypes[] { ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No, ModalWindowButtonTypes.Help });

                if (userChoice != ModalWindowButtonTypes.Yes && userChoice != ModalWindowButtonTypes.No)
                {
                    return;
                }

                this.removeItem(userChoice);
            }
            catch (Exception removeEx)
            {
                Common.ShowMessage(base.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, removeEx.Message);
            }
        }

        /// <summary>
        /// Same confirmation flow as single removal, applied to every template by removeAllItems.
        /// </summary>
        private void removeAllItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!_isInitialized)
                {
                    return;
                }

                ModalWindowButtonTypes userChoice = Common.ShowMessage(base.Wizard.Host.WindowHandle, ModalWindowIconTypes.Warning, Resource.warningRemoveAllFormTemplates, new ModalWindowButtonTypes[] { ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No, ModalWindowButtonTypes.Help });

                if (userChoice != ModalWindowButtonTypes.Yes && userChoice != ModalWindowButtonTypes.No)
                {
                    return;
                }

                this.removeAllItems(userChoice);
            }
            catch (Exception removeAllEx)
            {
                Common.ShowMessage(base.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, removeAllEx.Message);
            }
        }

        /// <summary>
        /// Reloads the selected template's XSN through refreshItem. Any failure is shown as an
        /// error message.
        /// </summary>
        private void refreshItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!_isInitialized)
                {
                    return;
                }

                this.refreshItem();
            }
            catch (Exception refreshEx)
            {
                Common.ShowMessage(base.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, refreshEx.Message);
            }
        }

        /// <summary>
        /// Opens the selected template in design mode through designItem. Errors are shown as
        /// messages.
        /// </summary>
        private void designItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!_isInitialized)
                {
                    return;
                }

                this.designItem();
            }
            catch (Exception designEx)
            {
                Common.ShowMessage(base.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, designEx.Message);
            }
        }

        /// <summary>
        /// Lets Common.ToggleFormTemplatePages update the item pages whenever the user moves
        /// forward in the add or edit modal.
        /// </summary>
        private void itemModal_NextClicked(object sender, ModalWindowButtonClickEventArgs e)
        {
            try
            {
                Common.ToggleFormTemplatePages(_itemPages);
            }
            catch (Exception ex)
            {
                Common.ShowMessage(base.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message);
            }
        }

        /// <summary>
        /// One handler serves both OK and Finish, so it detaches itself from both events on the
        /// sending window. MustUpdate is set on the working item. For Edit, the clone's properties
        /// are copied onto the original at _selectedItemIndex; for New, the item is added. The key
        /// is stored so that ModalClosed reselects this row. The finally block resets the action,
        /// even after an error or an early return.
        /// </summary>
        private void itemModal_FinishOKClicked(object sender, ModalWindowButtonClickEventArgs e)
        {
            try
            {
                if (sender is IModalWindow)
                {
                    (sender as IModalWindow).OKClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(itemModal_FinishOKClicked);
                    (sender as IModalWindow).FinishClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(itemModal_FinishOKClicked);
                }

                if (!_isInitialized)
                {
                    return;
                }

                _tempFormTemplate.MustUpdate = true;

                if (_selectedAction == ItemAction.Edit)
                {
                    _tempFormTemplate.CopyPropertiesTo(_formTemplates[_selectedItemIndex]);
                }

                if (_selectedAction == ItemAction.New)
                {
                    _formTemplates.Add(_tempFormTemplate);
                }

                // The XML field is added to the process only when a wizard host exists.
                if (base.Wizard != null && base.Wizard.Host != null) // outside of host, only property wizard supported
                {
                    _tempFormTemplate.AddXmlField(_formTemplates.Parent.Process, true);
                }

                _currentSelectedItemKey = FormTemplateItem.GetKey(_tempFormTemplate);
            }
            catch (Exception ex)
            {
                Common.ShowMessage(base.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message);
            }
            finally
            {
                _selectedAction = ItemAction.None;
            }
        }

        /// <summary>
        /// Detaches itself and drops the pending action. Because edit works on a clone, cancelling
        /// leaves the collection unchanged.
        /// </summary>
        private void itemModal_CancelClicked(object sender, ModalWindowButtonClickEventArgs e)
        {
            if (sender is IModalWindow)
            {
                (sender as IModalWindow).CancelClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(itemModal_CancelClicked);
            }

            _selectedAction = ItemAction.None;
        }

        /// <summary>
        /// Runs after Finish, OK or Cancel. It discards the working item and rebuilds the list,
        /// which reselects the row whose key was stored on Finish/OK.
        /// </summary>
        private void ModalClosed(object sender, EventArgs e)
        {
            try
            {
                _tempFormTemplate = null;

                if (sender is IModalWindow)
                {
                    (sender as IModalWindow).WindowClosed -= new EventHandler(ModalClosed);
                }

                updateFormTemplatesListView();
            }
            catch (Exception modalClosedEx)
            {
                Common.ShowMessage(base.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, modalClosedEx.Message);
            }
        }

        /// <summary>
        /// The column's binding path is used both as the DataSet column name and as the sort
        /// property. Clicking the current sort column flips its direction. Clicking another column
        /// sorts it ascending. For example, starting from name ascending, clicking Name gives
        /// descending, and clicking Location then gives location ascending.
        /// </summary>
        private void GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource == null)
            {
                return;
            }

            // Ignores clicks that did not come from a header, and headers with no column, such as
            // the filler header to the right of the last column.
            if (!(e.OriginalSource is GridViewColumnHeader) || (e.OriginalSource as GridViewColumnHeader).Column == null)
            {
                return;
            }

            if ((e.OriginalSource as GridViewColumnHeader).Column != null)
            {
                string propName = ((e.OriginalSource as GridViewColumnHeader).Column.DisplayMemberBinding as System.Windows.Data.Binding).Path.Path;

                if (propName.Equals(_sortColumnName))
                {
                    if (_sortDirection == ListSortDirection.Descending)
                    {
                        _sortDirection = ListSortDirection.Ascending;
                    }
                    else
                    {
                        _sortDirection = ListSortDirection.Descending;
                    }
                }
                else
                {
                    _sortColumnName = propName;
                    _sortDirection = ListSortDirection.Ascending;
                }

                setListViewSorting();
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Replaces any earlier sort with a single sort description and refreshes the view so the
        /// rows re-sort at once.
        /// </summary>
        private void setListViewSorting()
        {
            if (!_isInitialized)
            {
                return;
            }

            lstFormTemplates.Items.SortDescriptions.Clear();
            lstFormTemplates.Items.SortDescriptions.Add(new SortDescription(_sortColumnName, _sortDirection));
            lstFormTemplates.Items.Refresh();
        }

        /// <summary>
        /// Sets localized header text by matching each column's binding path. Columns with other
        /// paths keep the header given in XAML.
        /// </summary>
        private void setColumnHeaders()
        {
            foreach (GridViewColumn column in (lstFormTemplates.View as GridView).Columns)
            {
                if ((column.DisplayMemberBinding as System.Windows.Data.Binding).Path.Path.Equals("name"))
                {
                    column.Header = Resource.colTemplateName;
                    continue;
                }

                if ((column.DisplayMemberBinding as System.Windows.Data.Binding).Path.Path.Equals("location"))
                {
                    column.Header = Resource.colLocation;
                    continue;
                }

                if ((column.DisplayMemberBinding as System.Windows.Data.Binding).Path.Path.Equals("locationOption"))
                {
                    column.Header = Resource.colLocationOption;
                    continue;
                }
            }
        }

        /// <summary>
        /// Places the ribbon in row 2, column 0 of grdMain. It adds six buttons with tab indexes 0
        /// to 5 in display order, with a separator between each pair. The buttons are kept in
        /// fields so toggleControls and toggleRemoveAll can enable them.
        /// </summary>
        private void initializeRibbon()
        {
            var ribbon = new K2Ribbon();
            Grid.SetRow(ribbon, 2);
            Grid.SetColumn(ribbon, 0);
            grdMain.Children.Add(ribbon);

            _addItem = new K2RibbonItem();
            _addItem.SetContent(Resource.btnAdd, CommonMethods.CreateBitmapFromSource(SPSharedResources.Add, ImageFormat.Png));
            _addItem.Click += new RoutedEventHandler(addItem_Click);
            _addItem.TabIndex = 0;
            ribbon.Items.Add(_addItem);
            ribbon.Items.Add(new K2RibbonSeperator());

            _editItem = new K2RibbonItem();
            _editItem.SetContent(Resource.btnEdit, CommonMethods.CreateBitmapFromSource(SPSharedResources.Edit, ImageFormat.Png));
            _editItem.Click += new RoutedEventHandler(editItem_Click);
            _editItem.TabIndex = 1;
            ribbon.Items.Add(_editItem);
            ribbon.Items.Add(new K2RibbonSeperator());

            _removeItem = new K2RibbonItem();
            _removeItem.SetContent(Resource.btnRemove, CommonMethods.CreateBitmapFromSource(SPSharedResources.Delete, ImageFormat.Png));
            _removeItem.Click += new RoutedEventHandler(removeItem_Click);
            _removeItem.TabIndex = 2;
            ribbon.Items.Add(_removeItem);
            ribbon.Items.Add(new K2RibbonSeperator());

            _removeAllItem = new K2RibbonItem();
            _removeAllItem.SetContent(Resource.btnRemoveAll, CommonMethods.CreateBitmapFromSource(SPSharedResources.DeleteAll, ImageFormat.Png));
            _removeAllItem.Click += new RoutedEventHandler(removeAllItem_Click);
            _removeAllItem.TabIndex = 3;
            ribbon.Items.Add(_removeAllItem);
            ribbon.Items.Add(new K2RibbonSeperator());

            _refreshItem = new K2RibbonItem();
            _refreshItem.SetContent(Resource.btnRefresh, CommonMethods.CreateBitmapFromSource(SPSharedResources.Refresh, ImageFormat.Png));
            _refreshItem.Click += new RoutedEventHandler(refreshItem_Click);
            _refreshItem.TabIndex = 4;
            ribbon.Items.Add(_refreshItem);
            ribbon.Items.Add(new K2RibbonSeperator());

            _designItem = new K2RibbonItem();
            _designItem.SetContent(Resource.btnDesign, CommonMethods.CreateBitmapFromSource(SPSharedResources.Design, ImageFormat.Png));
            _designItem.Click += new RoutedEventHandler(designItem_Click);
            _designItem.TabIndex = 5;
            ribbon.Items.Add(_designItem);

            ribbon.UpdateLayout();
        }

        /// <summary>
        /// Any exception while clearing the error is swallowed, so clearing a stale error never
        /// blocks an action.
        /// </summary>
        private void hideK2Errors()
        {
            try
            {
                base.HideK2Error(lstFormTemplates);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds an "items" table whose column names match the list bindings and the sort column.
        /// Values are written by position: 0 key, 1 name, 2 design-time path, 3 location text.
        /// Templates whose names are empty or only whitespace get no row, so row positions can
        /// differ from collection positions. That is why selection and lookups use keys, not
        /// indexes.
        /// </summary>
        private DataSet getFormTemplates(FormTemplateCollection formTemplates)
        {
            #region Validation

            if (formTemplates == null)
            {
                throw new ArgumentNullException("formTemplates");
            }

            #endregion

            DataSet lstFormTemplatesDs = new DataSet();
            lstFormTemplatesDs.Tables.Add("items");
            lstFormTemplatesDs.Tables["items"].Columns.Add(new System.Data.DataColumn("key"));
            lstFormTemplatesDs.Tables["items"].Columns.Add(new System.Data.DataColumn("name"));
            lstFormTemplatesDs.Tables["items"].Columns.Add(new System.Data.DataColumn("location"));
            lstFormTemplatesDs.Tables["items"].Columns.Add(new System.Data.DataColumn("locationOption"));

            System.Data.DataRow row = null;

            foreach (FormTemplateItem formTemplate in formTemplates)
            {
                if (formTemplate.Name.Trim().Length > 0)
                {
                    row = lstFormTemplatesDs.Tables["items"].NewRow();
                    lstFormTemplatesDs.Tables["items"].Rows.Add(row);

                    row[0] = FormTemplateItem.GetKey(formTemplate);
                    row[1] = formTemplate.Name;
                    row[2] = formTemplate.Path.DesignTimeValue;
                    row[3] = getLocationNameAsString(formTemplate.Location);
                }
            }

            return lstFormTemplatesDs;
        }

        /// <summary>
        /// Turns a location value into its display text. Any value other than the two handled cases
        /// shows the network location text.
        /// </summary>
        private string getLocationNameAsString(FormTemplateLocations value)
        {
            switch (value)
            {
                case FormTemplateLocations.NetworkLocation:
                    return Resource.cbiNetworkLocation;

                case FormTemplateLocations.SPFormLibrary:
                    return Resource.cbiSPFormLibrary;
            }

            return Resource.cbiNetworkLocation;
        }

        /// <summary>
        /// Rebuilds the DataSet, rebinds the list and sets Remove All from the row count. An empty
        /// collection leaves nothing selected. Otherwise Common.GetItemIndex finds the row whose
        /// key matches _currentSelectedItemKey. If it returns -1, for example after the remembered
        /// item was removed, row 0 is selected.
        /// </summary>
        private void updateFormTemplatesListView()
        {
            _formTemplatesDs = getFormTemplates(_formTemplates);

            lstFormTemplates.DataContext = _formTemplatesDs;
            lstFormTemplates.UpdateLayout();
            toggleRemoveAll();

            if (_formTemplates.Count < 1)
            {
                return;
            }

            int index = Common.GetItemIndex(_currentSelectedItemKey, _formTemplatesDs, "items", 0);

            if (index > -1)
            {
                lstFormTemplates.SelectedIndex = index;
            }
            else
            {
                lstFormTemplates.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Starts an add. It creates a blank item tied to the collection's parent settings and
        /// builds the item pages over it, then opens them modally. The location page gets the
        /// window as its parent. The Finish, OK, Cancel and Closed handlers do the commit and
        /// cleanup. Changes to the process run inside an undo transaction opened on the window.
        /// </summary>
        private void addItem()
        {
            _selectedAction = ItemAction.New;

            _tempFormTemplate = new FormTemplateItem(_formTemplates.Parent);
            _tempFormTemplate.Credentials = _credentials;
            _itemPages = Common.GetFormTemplateItemPages(_tempFormTemplate, base.Wizard);

            _itemModal = base.Wizard.Host.ShowModalWindow(_itemPages, _size, false);
            _itemModal.EnableStandardWizardBehaviour();
            _itemModal.ShowButton(ModalWindowButtonTypes.Help);
            Common.IModalWindowHandleBinding(_itemModal, _itemPages);

            FormTemplateLocationPage page = Common.GetPage<FormTemplateLocationPage>(_itemPages);
            page.ParentWindow = _itemModal;

            _itemModal.NextClicked += new EventHandler<ModalWindowButtonClickEventArgs>(itemModal_NextClicked);
            _itemModal.FinishClicked += new EventHandler<ModalWindowButtonClickEventArgs>(itemModal_FinishOKClicked);
            _itemModal.OKClicked += new EventHandler<ModalWindowButtonClickEventArgs>(itemModal_FinishOKClicked);
            _itemModal.CancelClicked += new EventHandler<ModalWindowButtonClickEventArgs>(itemModal_CancelClicked);
            _itemModal.WindowClosed += new EventHandler(ModalClosed);

            _itemModal.SetTitle(Resource.labelAddFormTemplateModalTitle);
            _itemModal.EnabledUndoTransaction(_formTemplates.Parent.Process);
            _itemModal.Show();
        }

        /// <summary>
        /// Starts an edit of the selected template. It loads the XSN first. If that fails because
        /// the file is missing (a FileNotFoundException as the inner exception), the user can
        /// browse to the file and relink it. Any other failure is rethrown to the calling handler.
        /// </summary>
        private void editItem()
        {
            if (lstFormTemplates.SelectedItem == null)
            {
                _selectedAction = ItemAction.None;
                return;
            }

            _selectedAction = ItemAction.Edit;
            _tempFormTemplate = _formTemplates[CurrentSelectedItemKey];

            if (_tempFormTemplate == null)
            {
                Common.ShowMessage(base.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, Resource.errorNoItemSelected);
                return;
            }

            try
            {
                _tempFormTemplate.InitializeXsn(true, false);

                Common.CheckIfFormTemplateHasInvalidConnections(base.Wizard.Host.WindowHandle, _tempFormTemplate);
            }
            catch (Exception ex)
            {
                if (ex.InnerException is FileNotFoundException)
                {
                    openFileBrowser();
                }
                else
                {
                    throw;
                }
            }

            // The index is taken from the original, and the modal works on a clone. The original
            // changes only when Finish/OK copies the clone back. The clone is given the parent
            // settings and page credentials, and its key is stored for reselection.
            _selectedItemIndex = _formTemplates.IndexOf(_tempFormTemplate);
            _tempFormTemplate = _tempFormTemplate.Clone<FormTemplateItem>();
            _tempFormTemplate.InfoPathProcessSettings = _formTemplates.Parent;
            _tempFormTemplate.Credentials = _credentials;
            _currentSelectedItemKey = FormTemplateItem.GetKey(_tempFormTemplate);

            _itemPages = Common.GetFormTemplateItemPages(_tempFormTemplate, base.Wizard);

            // Unlike add, the edit window shows Finish and OK from the start. Both buttons lead to
            // the same commit handler.
            _itemModal = base.Wizard.Host.ShowModalWindow(_itemPages, _size, false);
            _itemModal.EnableStandardWizardBehaviour();
            _itemModal.ShowButton(ModalWindowButtonTypes.Finish);
            _itemModal.ShowButton(ModalWindowButtonTypes.OK);
            _itemModal.ShowButton(ModalWindowButtonTypes.Help);
            Common.IModalWindowHandleBinding(_itemModal, _itemPages);

            _itemModal.NextClicked += new EventHandler<ModalWindowButtonClickEventArgs>(itemModal_NextClicked);
            _itemModal.OKClicked += new EventHandler<ModalWindowButtonClickEventArgs>(itemModal_FinishOKClicked);
            _itemModal.FinishClicked += new EventHandler<ModalWindowButtonClickEventArgs>(itemModal_FinishOKClicked);
            _itemModal.WindowClosed += new EventHandler(ModalClosed);

            _itemModal.SetTitle(Resource.labelEditFormTemplateModalTitle);
            _itemModal.EnabledUndoTransaction(_formTemplates.Parent.Process);
            _itemModal.Show();
        }

        /// <summary>
        /// Refuses to remove a template that other objects own and shows a dependency error.
        /// Otherwise, with a host present, it deletes the template's XML field from the process.
        /// Yes removes the template from both the collection and the project; No removes it only
        /// from the collection. The stored key is cleared when nothing remains. Otherwise the
        /// rebuild falls back to row 0.
        /// </summary>
        private void removeItem(ModalWindowButtonTypes choice)
        {
            if (lstFormTemplates.SelectedItem == null)
            {
                _selectedAction = ItemAction.None;
                return;
            }

            _selectedAction = ItemAction.Remove;
            _tempFormTemplate = _formTemplates[CurrentSelectedItemKey];

            if (_tempFormTemplate == null)
            {
                Common.ShowMessage(base.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, Resource.errorNoItemSelected);
                return;
            }

            List<K2Object> owners = _tempFormTemplate.GetOwners(false);
            bool hasOwners = owners != null && owners.Count > 0;

            if (hasOwners)
            {
                Common.ShowMessage(base.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, Resource.errorFormTemplateDependencies);
                return;
            }

            if (base.Wizard != null && base.Wizard.Host != null) // outside of host, only property wizard supported
            {
                _tempFormTemplate.DeleteXmlField(_formTemplates.Parent.Process);
            }

            if (choice == ModalWindowButtonTypes.Yes)
            {
                _formTemplates.RemoveFromCollectionAndProject(_tempFormTemplate);
            }
            else
            {
                _formTemplates.Remove(_tempFormTemplate);
            }

            if (_formTemplates.Count < 1)
            {
                _currentSelectedItemKey = string.Empty;
            }

            updateFormTemplatesListView();
        }

        private bool userWantsToDeleteFormTemplateFromProject()
        {
            return false;
        }

        /// <summary>
        /// Walks the collection from the last index down, so removing an item never shifts items
        /// not yet visited. Owned templates are skipped and reported once after the loop. For
        /// example, with three templates where index 1 has owners, indexes 2 and 0 are removed,
        /// index 1 stays, and one dependency error is shown.
        /// </summary>
        private void removeAllItems(ModalWindowButtonTypes choice)
        {
            _selectedAction = ItemAction.RemoveAll;

            bool hasOwners = false;

            for (int i = _formTemplates.Count - 1; i > -1; i--)
            {
                FormTemplateItem formTemplate = _formTemplates[i];

                List<K2Object> owners = formTemplate.GetOwners(false);
                bool itemHasOwners = owners != null && owners.Count > 0;

                if (itemHasOwners)
                {
                    hasOwners = true;
                    continue;
                }

                if (base.Wizard != null && base.Wizard.Host != null) // outside of host, only property wizard supported
                {
                    formTemplate.DeleteXmlField(_formTemplates.Parent.Process);
                }

                if (choice == ModalWindowButtonTypes.Yes)
                {
                    _formTemplates.RemoveFromCollectionAndProject(formTemplate);
                }
                else
                {
                    _formTemplates.Remove(formTemplate);
                }
            }

            if (_formTemplates.Count < 1)
            {
                _currentSelectedItemKey = string.Empty;
            }

            if (hasOwners)
            {
                Common.ShowMessage(base.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, Resource.errorFormTemplatesDependencies);
            }

            updateFormTemplatesListView();
        }

        /// <summary>
        /// Reloads the selected template's XSN. It then workflow-enables the template, except when
        /// the wizard is an InfoPathProcessWizard whose status is New. Success is reported with an
        /// information message.
        /// </summary>
        private void refreshItem()
        {
            _selectedAction = ItemAction.Refresh;
            _tempFormTemplate = _formTemplates[CurrentSelectedItemKey];

            if (_tempFormTemplate == null)
            {
                Common.ShowMessage(base.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, Resource.errorNoItemSelected);
                return;
            }

            _tempFormTemplate.InitializeXsn(true);

            if (!(base.Wizard is InfoPathProcessWizard) || ((base.Wizard is InfoPathProcessWizard) && ((base.Wizard as InfoPathProcessWizard).Status != WizardStatus.New)))
            {
                _tempFormTemplate.WorkflowEnableFormTemplate();
            }

            Common.ShowMessage(base.Wizard.Host.WindowHandle, ModalWindowIconTypes.Information, Resource.infoFormTemplateUpdatedSuccessfully);
        }

        /// <summary>
        /// Warns instead of opening when the template is read-only. Otherwise it opens the template
        /// in design mode, passing true when the template's K2Server design-time value is not
        /// empty. Errors are shown with their stack trace appended.
        /// </summary>
        private void designItem()
        {
            _selectedAction = ItemAction.Design;
            _tempFormTemplate = _formTemplates[CurrentSelectedItemKey];

            if (_tempFormTemplate == null)
            {
                Common.ShowMessage(base.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, Resource.errorNoItemSelected);
                return;
            }

            try
            {
                if (_tempFormTemplate.IsReadOnly())
                {
                    Common.ShowMessage(base.Wizard.Host.WindowHandle, ModalWindowIconTypes.Warning, Resource.warningFormTemplateIsReadOnly);
                }
                else
                {
                    _tempFormTemplate.OpenInDesignMode(_tempFormTemplate.K2Server.DesignTimeValue != string.Empty);
                    Common.ShowMessage(base.Wizard.Host.WindowHandle, ModalWindowIconTypes.Information, Resource.infoFormTemplateUpdatedSuccessfully);
                }
            }
            catch (Exception ex)
            {
                Common.ShowMessage(base.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message + ex.StackTrace);
            }
        }

        /// <summary>
        /// Loading the page only needs the list rebuilt from the collection given to the
        /// constructor.
        /// </summary>
        private void loadData()
        {
            updateFormTemplatesListView();
        }

        private void saveData()
        {
        }

        /// <summary>
        /// A hidden page, or any wizard other than InfoPathProcessWizard, passes without checks.
        /// Otherwise old errors are cleared and the template count is checked. needsValidation
        /// actually holds the result of that check.
        /// </summary>
        private bool validatePage()
        {
            if (!base.Visible)
            {
                return true;
            }

            if (!(base.Wizard is InfoPathProcessWizard))
            {
                return true;
            }

            hideK2Errors();

            // **************************************************
            // Validation that needs to take place:
            // 1. There needs to be atleast one form template defined in the process
            // **************************************************

            bool validated = true;
            bool needsValidation = false;

            needsValidation = validateFormTemplates();
            if (needsValidation == false)
            {
                validated = false;
            }
            return validated;
        }

        /// <summary>
        /// Counts list rows, not collection items, so templates with blank names do not count. The
        /// error is shown on the list control.
        /// </summary>
        private bool validateFormTemplates()
        {
            if (lstFormTemplates.Items.Count < 1)
            {
                base.ShowK2Error(lstFormTemplates, Resource.errorProcessNoFormTemplates);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Edit, Remove, Refresh and Design follow the selection: they are enabled only while a row
        /// is selected. Remove All depends on the row count instead and is handled by
        /// toggleRemoveAll.
        /// </summary>
        private void toggleControls()
        {
            if (!_isInitialized || lstFormTemplates == null)
            {
                return;
            }

            if (lstFormTemplates.SelectedItem == null)
            {
                _editItem.IsEnabled = false;
                _removeItem.IsEnabled = false;
                _refreshItem.IsEnabled = false;
                _designItem.IsEnabled = false;
            }
            else
            {
                _editItem.IsEnabled = true;
                _removeItem.IsEnabled = true;
                _refreshItem.IsEnabled = true;
                _designItem.IsEnabled = true;
            }
        }

        /// <summary>
        /// Enables Remove All only while the list shows at least one row.
        /// </summary>
        private void toggleRemoveAll()
        {
            if (lstFormTemplates.Items.Count > 0)
            {
                _removeAllItem.IsEnabled = true;
            }
            else
            {
                _removeAllItem.IsEnabled = false;
            }
        }

        /// <summary>
        /// Used when an edited template's XSN cannot be found. If the user picks a file, the path
        /// is replaced with a single value part holding that file name and the template is relinked
        /// to the project. The wait cursor is reset and the dialog is released whatever happens.
        /// </summary>
        private void openFileBrowser()
        {
            initializeFormTemplateOpenFileDialog();

            try
            {
                base.Wizard.Host.ChangeMouseCursorToWaiting();

                if (_ofdFormTemplate.ShowDialog().Value == true)
                {
                    _tempFormTemplate.Path.Parts.Clear();
                    _tempFormTemplate.Path.Parts.Add(new SourceCode.Workflow.Design.ValueTypePart(_ofdFormTemplate.FileName));
                    _tempFormTemplate.RelinkFormTemplateToProject();
                }
            }
            catch (Exception browseFileEx)
            {
                Common.ShowMessage(base.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, browseFileEx.Message);
            }
            finally
            {
                base.Wizard.Host.ResetMouseCursor();
                _ofdFormTemplate = null;
            }
        }

        /// <summary>
        /// The dialog starts in the project folder with the current template's file name filled in.
        /// Only one .xsn file can be chosen.
        /// </summary>
        private void initializeFormTemplateOpenFileDialog()
        {
            if (!_isInitialized)
            {
                return;
            }

            _ofdFormTemplate = new OpenFileDialog();
            _ofdFormTemplate.Title = Resource.labelOpenFileDialogTitle;
            _ofdFormTemplate.InitialDirectory = _formTemplates.Parent.Process.Project.FolderPath;
            _ofdFormTemplate.FileName = Path.GetFileName(_tempFormTemplate.Path.DesignTimeValue);
            _ofdFormTemplate.Filter = "InfoPath Form Templates (*.xsn)|*.xsn";
            _ofdFormTemplate.Multiselect = false;
            _ofdFormTemplate.RestoreDirectory = true;
        }

        #endregion

    }
}
