/*
 * Lists the smart object methods stored on a form template item as a wizard page, and lets the
 * user add, remove or clear them. The list view is fed from a DataSet that is rebuilt from
 * SOMethodCollection.Dictionary after every change, with one row per dictionary entry holding the
 * key, field wrappers for the display names, and the server connection string. Adding opens a
 * modal window holding a method selection page; the OK handler checks for a duplicate and then
 * inserts the method into the dictionary. Which modal API is used depends on the constructor that
 * ran: the wizard host, or a standalone window tied to a handle. OnInitialized must run first,
 * because it sets the _isInitialized flag that gates the handlers and creates the ribbon buttons
 * they enable and disable.
 */
using System;
using System.IO;
using System.Data;
using System.Linq;
using System.Drawing;
using System.Xml.Linq;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Controls;

using SourceCode.Workflow.Design.InfoPath;
using drawing = System.Drawing;
using ComponentModel = System.ComponentModel;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Framework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Management;
using SourceCode.Workflow.Plugins;
using SourceCode.Workflow.Wizards.SharePoint;
using System.Windows;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework.Design;
using DataField = SourceCode.Workflow.Design.DataFieldPart;

namespace SourceCode.Workflow.Wizards.InfoPath
{
    /// <summary>
    /// Interaction logic for FormTemplateSmartObjectsPage.xaml
    /// </summary>
    //////////////////////////////
    //////FormTemplateSmartObjectsPage///
    ////////////////////////////
    public partial class FormTemplateSmartObjectsPage : WizardPage
    {
        /// <summary>
        /// The initialized flag.
        /// </summary>
        bool _isInitialized = false;

        /// <summary>
        /// The smart object method.
        /// </summary>
        InfoPathSOMethod _smartObjectMethod = null;

        /// <summary>
        /// The current selected item.
        /// </summary>
        InfoPathSOMethod _currentSelectedItem = null;

        /// <summary>
        /// The last added item.
        /// </summary>
        InfoPathSOMethod _lastAddedItem = null;

        /// <summary>
        /// The smart oject methods ds.
        /// </summary>
        DataSet _smartOjectMethodsDs = null;

        /// <summary>
        /// The item pages.
        /// </summary>
        IWizardPage[] _itemPages = null;

        /// <summary>
        /// The _size.
        /// </summary>
        drawing.Size _size;

        /// <summary>
        /// The _add item.
        /// </summary>
        K2RibbonItem _addItem;

        /// <summary>
        /// The _remove item.
        /// </summary>
        K2RibbonItem _removeItem;

        /// <summary>
        /// The _remove all item.
        /// </summary>
        K2RibbonItem _removeAllItem;

        /// <summary>
        /// The sort column name.
        /// </summary>
        string _sortColumnName = "smartObject";

        /// <summary>
        /// The _sort direction.
        /// </summary>
        ListSortDirection _sortDirection = ListSortDirection.Ascending;

        /// <summary>
        /// Owner handle for every message box and, in the standalone path, for the add-method modal
        /// window. The first constructor leaves it at its default value; the other two set it from
        /// a parameter or from the wizard host.
        /// </summary>
        IntPtr _winHandle;

        /// <summary>
        /// Chooses how AddItem opens its dialog: true goes through this.Wizard.Host, false through
        /// the standalone ModalWindow with _winHandle. Only the IntPtr constructor sets it to
        /// false.
        /// </summary>
        bool _bWizardHostDependant = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="FormTemplateSmartObjectsPage"/> class.
        /// </summary>
        /// <param name="dataObject">The data object.</param>
        public FormTemplateSmartObjectsPage(FormTemplateItem dataObject)
            : base(dataObject)
        {
            // InitializeComponent must come before SetupGreenBlocks, which reads the GridView
            // columns of lstSmartObjectMethods; those exist only once the XAML has been loaded.
            InitializeComponent();

            // Add the custom smart object view
            SetupGreenBlocks();
        }

        /// <summary>
        /// Standalone constructor with no wizard, so AddItem takes the window-handle branch and
        /// builds its pages with the overload that turns off EnableAddToMainDataSource.
        /// </summary>
        public FormTemplateSmartObjectsPage(FormTemplateItem dataObject, IntPtr winHandle)
            : base(dataObject)
        {
            _winHandle = winHandle;
            _bWizardHostDependant = false;
            InitializeComponent();

            // Add the custom smart object view
            SetupGreenBlocks();
        }

        /// <summary>
        /// Hosted constructor: it stores the wizard and takes the owner handle from its host, and
        /// it rejects a null wizard before touching it.
        /// </summary>
        public FormTemplateSmartObjectsPage(FormTemplateItem dataObject, PropertyWizard baseWizard)
            : base(dataObject)
        {
            if (baseWizard == null)
                throw new ArgumentNullException("baseWizard");

            this.Wizard = baseWizard;

            _winHandle = baseWizard.Host.WindowHandle;

            InitializeComponent();

            // Add the custom smart object view
            SetupGreenBlocks();
        }

        /// <summary>
        /// This page's data object.
        /// </summary>
        public FormTemplateItem FormTemplate
        {
            get
            {
                // Uses a soft cast, so the result is null when DataObject is not a
                // FormTemplateItem.
                return this.DataObject as FormTemplateItem;
            }
        }

        /// <summary>
        /// The smart object method collection.
        /// </summary>
        public InfoPathSOMethodCollection SOMethodCollection
        {
            // Dereferences the cast directly, so it throws when DataObject is not a
            // FormTemplateItem. It returns null when SOMethods has not been created yet, which
            // UpdateSmartObjectMethodsListView and the OK handler check for.
            get { return (this.DataObject as FormTemplateItem).SOMethods; }
        }

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            this.Enabled = true;

            // The flag is set before the setup calls because SetListViewSorting and ToggleControls
            // return early while it is false. InitializeRibbon has to run before LoadData and
            // ToggleControls, since both set IsEnabled on the ribbon buttons.
            _isInitialized = true;
            // This size is reused for the add-method modal window. Convert.ToInt16 throws
            // OverflowException for a dimension above 32767.
            _size = new drawing.Size(Convert.ToInt16(this.ActualWidth), Convert.ToInt16(this.ActualHeight));

            // Initialize the resources for multi-language support
            Common.InitializeResources(this);

            SetListViewSorting();
            SetColumnHeaders();
            InitializeRibbon();
            LoadData();
            ToggleControls();

            // GridViewColumnHeader derives from ButtonBase, so its Click bubbles up to the list
            // and reaches the sort handler. Clicks from other buttons inside the list arrive here
            // too and are filtered out in GridViewColumnHeader_Click.
            lstSmartObjectMethods.AddHandler(Button.ClickEvent, new RoutedEventHandler(GridViewColumnHeader_Click));
        }

        protected override bool OnActivate()
        {
            try
            {
                // Reloads on every activation so that changes made to SOMethods elsewhere in the
                // wizard appear here. Any exception is shown to the user and reported to the
                // wizard as a failed activation.
                LoadData();
                return true;
            }
            catch (Exception ex)
            {
                Common.ShowMessage(_winHandle, ModalWindowIconTypes.Error, ex.Message);
                return false;
            }
        }

        protected override bool OnDeactivate()
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                Common.ShowMessage(_winHandle, ModalWindowIconTypes.Error, ex.Message);
                return false;
            }
        }

        protected override bool OnValidate()
        {
            try
            {
                // Saving happens only after validation succeeds; the validation result is what the
                // wizard receives.
                bool valid = ValidatePage();
                if (valid)
                {
                    SaveData();
                }

                return valid;
            }
            catch (Exception ex)
            {
                Common.ShowMessage(_winHandle, ModalWindowIconTypes.Error, ex.Message);
                return false;
            }
        }

        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();
            this.PageHelpIndex = "02010";
        }

        /// <summary>
        /// Handles the Loaded event of the WizardPage control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void WizardPage_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                ToggleControls();

                // The ribbon buttons already exist at this point, because OnInitialized runs
                // before the Loaded event.
                _addItem.Focus();
            }
            catch (Exception ex)
            {
                Common.ShowMessage(_winHandle, ModalWindowIconTypes.Error, ex.Message);
            }
        }

        #region Smart Object controls' events

        /// <summary>
        /// Handles the SelectionChanged event of the lstSmartObjectMethods control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void lstSmartObjectMethods_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                // Selection can change while the XAML loads, before the ribbon buttons exist; this
                // guard skips the toggle in that window.
                if (_isInitialized != true)
                {
                    return;
                }

                ToggleControls();
            }
            catch (Exception ex)
            {
                Common.ShowMessage(_winHandle, ModalWindowIconTypes.Error, ex.Message);
            }
        }

        /// <summary>
        /// Handles the Click event of the addItem control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void addItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_isInitialized != true)
                {
                    return;
                }

                AddItem();
            }
            catch (Exception ex)
            {
                Common.ShowMessage(_winHandle, ModalWindowIconTypes.Error, ex.Message);
            }
        }

        /// <summary>
        /// Handles the Click event of the removeItem control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void removeItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_isInitialized != true)
                {
                    return;
                }

                // Asks for confirmation first; only Yes removes the item, and any other answer
                // leaves the collection as it was.
                ModalWindowButtonTypes decision = Common.ShowMessage(_winHandle,
                    ModalWindowIconTypes.Question,
                    InfoPath.Resources.Resource.warningRemoveSmartObjectMethod,
                    ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No);
                if (decision == ModalWindowButtonTypes.Yes)
                {
                    RemoveItem();
                }
            }
            catch (Exception ex)
            {
                Common.ShowMessage(_winHandle, ModalWindowIconTypes.Error, ex.Message);
            }
        }

        /// <summary>
        /// Handles the Click event of the removeAllItem control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void removeAllItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_isInitialized != true)
                {
                    return;
                }

                ModalWindowButtonTypes decision = Common.ShowMessage(_winHandle,
                    ModalWindowIconTypes.Question,
                    InfoPath.Resources.Resource.warningRemoveAllSmartObjectMethods,
                    ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No);
                if (decision == ModalWindowButtonTypes.Yes)
                {
                    RemoveAllItems();
                }
            }
            catch (Exception ex)
            {
                Common.ShowMessage(_winHandle, ModalWindowIconTypes.Error, ex.Message);
            }
        }

        /// <summary>
        /// Handles the OKClicked event of the itemModal control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="SourceCode.Framework.ModalWindowButtonClickEventArgs"/> instance containing the event data.</param>
        private void itemModal_OKClicked(object sender, ModalWindowButtonClickEventArgs e)
        {
            try
            {
                // Detaches itself first so handlers do not pile up across repeated OK clicks. On a
                // failed validation it sets Cancelled, which keeps the dialog open, and reattaches
                // itself so the next OK click is handled again.
                if (sender is IModalWindow)
                    (sender as IModalWindow).OKClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(itemModal_OKClicked);

                if (_isInitialized != true)
                {
                    return;
                }

                // Rejects a method whose Name_MethodName key is already in the collection;
                // ValidateItem shows the error message itself.
                bool valid = ValidateItem(_winHandle, SOMethodCollection, _smartObjectMethod);
                if (!valid)
                {
                    e.Cancelled = true;
                    if (sender is IModalWindow)
                        (sender as IModalWindow).OKClicked += new EventHandler<ModalWindowButtonClickEventArgs>(itemModal_OKClicked);
                    return;
                }

                // An empty MethodName means no method was chosen in the dialog, so OK closes it
                // without adding anything.
                if (_smartObjectMethod.MethodName.Length > 0)
                {
                    // The collection is created lazily, on the first add to a template that has
                    // none.
                    if (SOMethodCollection == null)
                    {
                        (DataObject as FormTemplateItem).SOMethods = new InfoPathSOMethodCollection();
                    }

                    // Dictionary.Add throws ArgumentException if the key already exists; the catch
                    // below shows that as a message instead of crashing.
                    SOMethodCollection.Dictionary.Add(_smartObjectMethod.GetKey(), _smartObjectMethod);

                    UpdateSmartObjectMethodsListView();

                    //Added for adding multiple methods
                    _lastAddedItem = _smartObjectMethod.Clone<InfoPathSOMethod>();
                }
            }
            catch (Exception ex)
            {
                Common.ShowMessage(_winHandle, ModalWindowIconTypes.Error, ex.Message);
            }
        }

        /// <summary>
        /// Handles the CancelClicked event of the itemModal control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="SourceCode.Framework.ModalWindowButtonClickEventArgs"/> instance containing the event data.</param>
        private void itemModal_CancelClicked(object sender, ModalWindowButtonClickEventArgs e)
        {
            // Detaches only; cancelling leaves the collection and _lastAddedItem as they were.
            if (sender is IModalWindow)
                (sender as IModalWindow).CancelClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(itemModal_CancelClicked);
        }
        #endregion

        #region Smart Object List Sorting

        /// <summary>
        /// Handles the Click event of the GridViewColumnHeader control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            // Only clicks on a real column header proceed. The header WPF adds to fill space past
            // the last column has a null Column.
            if (e.OriginalSource == null)
                return;

            if (e.OriginalSource is GridViewColumnHeader)
            {
                if ((e.OriginalSource as GridViewColumnHeader).Column == null)
                    return;
            }
            else
            {
                return;
            }


            if ((e.OriginalSource as GridViewColumnHeader).Column != null)
            {
                // The header text becomes the sort property name. Clicking the current column
                // flips the direction (Ascending to Descending, then back); clicking a different
                // column switches to it and starts at Ascending.
                string newSortColumnName = (e.OriginalSource as GridViewColumnHeader).Column.Header.ToString();
                if (newSortColumnName.Equals(_sortColumnName))
                {
                    if (_sortDirection == ListSortDirection.Ascending)
                    {
                        _sortDirection = ListSortDirection.Descending;
                    }
                    else
                    {
                        _sortDirection = ListSortDirection.Ascending;
                    }
                }
                else
                {
                    _sortColumnName = newSortColumnName;
                    _sortDirection = ListSortDirection.Ascending;
                }

                SetListViewSorting();
            }
        }


        /// <summary>
        /// Sets the list view sorting.
        /// </summary>
        private void SetListViewSorting()
        {
            if (_isInitialized != true)
            {
                return;
            }

            // Clearing first keeps exactly one sort key active. Refresh then applies it to the
            // list's current items.
            lstSmartObjectMethods.Items.SortDescriptions.Clear();
            lstSmartObjectMethods.Items.SortDescriptions.Add(new SortDescription(_sortColumnName, _sortDirection));
            lstSmartObjectMethods.Items.Refresh();
        }

        /// <summary>
        /// Sets the column headers.
        /// </summary>
        private void SetColumnHeaders()
        {
            // Replaces the header of the column bound to the "server" path with a localized
            // string. Columns without a DisplayMemberBinding, such as the template-rendered ones,
            // are skipped.
            foreach (GridViewColumn column in(lstSmartObjectMethods.View as GridView).Columns)
            {
                bool check = column.DisplayMemberBinding != null && (column.DisplayMemberBinding as System.Windows.Data.Binding).Path.Path.Equals("server");

                if (check)
                {
                    column.Header = InfoPath.Resources.Resource.colServer;
                }
            }
        }
        #endregion

        #region Initialization and Data Handling Methods

        /// <summary>
        /// Initializes the ribbon.
        /// </summary>
        private void InitializeRibbon()
        {
            // Builds the ribbon in code in row 2, column 0 of grdMain: add, remove and remove-all
            // buttons with separators between them. The fields keep the buttons so ToggleControls
            // and ToggleRemoveAll can enable and disable them.
            K2Ribbon ribbon = new K2Ribbon();
            Grid.SetColumn(ribbon, 0);
            Grid.SetRow(ribbon, 2);
            grdMain.Children.Add(ribbon);

            _addItem = new K2RibbonItem();
            _addItem.SetContent(
                InfoPath.Resources.Resource.btnAddMethod,
                CommonMethods.CreateBitmapFromSource(SPSharedResources.Add, drawing.Imaging.ImageFormat.Png));
            _addItem.Click += new RoutedEventHandler(addItem_Click);
            _addItem.TabIndex = 0;
            ribbon.Items.Add(_addItem);
            ribbon.Items.Add(new K2RibbonSeperator());

            _removeItem = new K2RibbonItem();
            _removeItem.SetContent(
                InfoPath.Resources.Resource.btnRemove,
                CommonMethods.CreateBitmapFromSource(SPSharedResources.Delete, drawing.Imaging.ImageFormat.Png));
            _removeItem.Click += new RoutedEventHandler(removeItem_Click);
            _removeItem.TabIndex = 0;
            ribbon.Items.Add(_removeItem);
            ribbon.Items.Add(new K2RibbonSeperator());

            _removeAllItem = new K2RibbonItem();
            _removeAllItem.SetContent(
                InfoPath.Resources.Resource.btnRemoveAll,
                CommonMethods.CreateBitmapFromSource(SPSharedResources.DeleteAll, drawing.Imaging.ImageFormat.Png));
            _removeAllItem.Click += new RoutedEventHandler(removeAllItem_Click);
            _removeAllItem.TabIndex = 0;
            ribbon.Items.Add(_removeAllItem);

            ribbon.UpdateLayout();
        }

        /// <summary>
        /// Gets the smart object methods.
        /// </summary>
        /// <param name="smartObjectMethods">The smart object methods.</param>
        /// <returns></returns>
        private DataSet GetSmartObjectMethods(InfoPathSOMethodCollection smartObjectMethods)
        {
            // Builds a new DataSet with one table, "items", to act as the list's binding source.
            // Columns are filled by position 0 to 3 below, and GetSmartObjectMethodKey reads
            // position 0, so the column order must stay as declared.
            if (smartObjectMethods == null)
                throw new ArgumentNullException("smartObjectMethods");

            DataSet ds = new DataSet();

            ds.Tables.Add("items");
            ds.Tables["items"].Columns.Add(new DataColumn("key"));
            // These two columns hold field objects rather than text; the cell templates from
            // SetupGreenBlocks bind to them by the names "smartObject" and "method".
            ds.Tables["items"].Columns.Add("smartObject", typeof(K2Field));
            ds.Tables["items"].Columns.Add("method", typeof(K2Field));
            ds.Tables["items"].Columns.Add("server", typeof(object));

            if (smartObjectMethods != null && smartObjectMethods.Dictionary != null && smartObjectMethods.Dictionary.Count > 0)
            {
                foreach (string key in smartObjectMethods.Dictionary.Keys)
                {
                    InfoPathSOMethod smartObjectMethod = smartObjectMethods.Dictionary[key];

                    DataRow dr = ds.Tables["items"].NewRow();
                    // The row is added before its values are set; a DataRow stays editable after
                    // it joins the table, so the result is the same.
                    ds.Tables["items"].Rows.Add(dr);
                    dr[0] = key;
                    // Example: a method with DisplayName "Customer" and MethodDisplayName "Load"
                    // under key k gives the row [k, field "Customer", field "Load", connection
                    // string]. Each name is wrapped in a DataField named "Process".
                    dr[1] = new K2Field(new DataField("Process", smartObjectMethod.DisplayName));
                    dr[2] = new K2Field(new DataField("Process", smartObjectMethod.MethodDisplayName));
                    dr[3] = smartObjectMethod.GetSmartObjectServerConnectionString();
                }
            }

            return ds;
        }

        /// <summary>
        /// Gets the smart object method key.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        private string GetSmartObjectMethodKey(int index)
        {
            // Reads the dictionary key from column 0 of the selected row. It throws if nothing is
            // selected, so RemoveItem checks the selection first.
            return (lstSmartObjectMethods.SelectedItem as DataRowView).Row[0].ToString();
        }

        /// <summary>
        /// Updates the smart object methods list view.
        /// </summary>
        private void UpdateSmartObjectMethodsListView()
        {
            if (SOMethodCollection == null)
            {
                return;
            }

            // Rebuilds the whole DataSet from the collection instead of patching rows, and rebinds
            // through DataContext. ToggleRemoveAll reads this new DataSet, so it has to run after
            // the assignment.
            _smartOjectMethodsDs = GetSmartObjectMethods(SOMethodCollection);
            lstSmartObjectMethods.DataContext = _smartOjectMethodsDs;
            lstSmartObjectMethods.UpdateLayout();
            this.UpdateLayout();

            ToggleRemoveAll();
        }

        /// <summary>
        /// Loads the data.
        /// </summary>
        private void LoadData()
        {
            // Loading only rebuilds the list from the current collection; it is called on
            // initialization and again on each activation.
            UpdateSmartObjectMethodsListView();
        }

        /// <summary>
        /// Saves the data.
        /// </summary>
        private void SaveData()
        {

        }
        #endregion

        #region Page Data Manipulation Methods

        /// <summary>
        /// Adds the item.
        /// </summary>
        private void AddItem()
        {
            // After a successful add, the dialog opens pre-filled with the last added method's
            // values, so several similar methods can be entered in a row. Otherwise it starts from
            // a new empty method.
            if (_lastAddedItem == null)
            {
                _smartObjectMethod = new InfoPathSOMethod();
            }
            else
            {
                _smartObjectMethod = _lastAddedItem;
            }

            IModalWindow itemModal = null;
            // Both branches produce one method selection page bound to _smartObjectMethod, the
            // same object the OK handler later validates and stores.
            if (_bWizardHostDependant)
            {
                _itemPages = GetSOMethodPages(_smartObjectMethod, this.FormTemplate, this.Wizard);
                itemModal = this.Wizard.Host.ShowModalWindow(_itemPages, new drawing.Size(_size.Width, _size.Height), false);
            }
            else
            {
                _itemPages = GetSOMethodPages(_smartObjectMethod, this.FormTemplate, _winHandle);
                itemModal = SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowModalWindow(_winHandle, _itemPages, new System.Windows.Size(_size.Width, _size.Height), false);
            }

            // The OK and Cancel handlers are attached before Show so that they are already in
            // place when the user clicks.
            Common.IModalWindowHandleBinding(itemModal, _itemPages);
            itemModal.OKClicked += new EventHandler<ModalWindowButtonClickEventArgs>(itemModal_OKClicked);
            itemModal.CancelClicked += new EventHandler<ModalWindowButtonClickEventArgs>(itemModal_CancelClicked);
            itemModal.SetTitle(InfoPath.Resources.Resource.labelAddSmartObjectMethodModalTitle);
            itemModal.Show();
        }

        /// <summary>
        /// Removes the item.
        /// </summary>
        private void RemoveItem()
        {
            if (lstSmartObjectMethods.SelectedItem == null)
            {
                return;
            }

            string key = GetSmartObjectMethodKey(lstSmartObjectMethods.SelectedIndex);
            // Removing a key that is not present returns false without throwing; the list is
            // rebuilt either way.
            SOMethodCollection.Dictionary.Remove(key);

            UpdateSmartObjectMethodsListView();
        }

        /// <summary>
        /// Removes all items.
        /// </summary>
        private void RemoveAllItems()
        {
            // Clears the dictionary in place, so the form template keeps the same collection
            // object, now empty.
            SOMethodCollection.Dictionary.Clear();
            UpdateSmartObjectMethodsListView();
        }

        ///<summary>
        /// Validates the item.
        ///</summary>
        ///<param name="parentWindowHandle">Handle of parent window.</param>
        ///<param name="list">The existing methods.</param>
        ///<param name="item">The method to validate.</param>
        ///<returns>Returns valid.</returns>
        public static bool ValidateItem(IntPtr parentWindowHandle, InfoPathSOMethodCollection list, InfoPathSOMethod item)
        {
            // A null or empty collection cannot contain a duplicate, so the item is valid right
            // away.
            bool exisiting = list != null && list.Dictionary != null && list.Dictionary.Count > 0;
            if (!exisiting)
                return true;

            // Duplicates are detected by the key Name + "_" + MethodName. For example, item
            // "Customer" with method "Load" is rejected when "Customer_Load" is already present.
            if (list.Dictionary.ContainsKey(item.Name + "_" + item.MethodName))
            {
                Common.ShowMessage(parentWindowHandle, ModalWindowIconTypes.Error, InfoPath.Resources.Resource.errorSmartObjectExists);
                return false;
            }

            return true;
        }

        #endregion

        #region Common Helper Methods

        /// <summary>
        /// Validates the page.
        /// </summary>
        /// <returns></returns>
        private bool ValidatePage()
        {
            bool valid = true;

            if (!this.Visible)
            {
                return valid;
            }

            return valid;
        }

        /// <summary>
        /// Toggles the controls.
        /// </summary>
        private void ToggleControls()
        {
            // Guards against calls that come before OnInitialized has created the ribbon. Remove
            // is enabled only while a row is selected.
            if (!_isInitialized || lstSmartObjectMethods == null)
                return;


            if (lstSmartObjectMethods.SelectedItem == null)
            {
                _removeItem.IsEnabled = false;
            }
            else
            {
                _removeItem.IsEnabled = true;
            }
        }

        /// <summary>
        /// Toggles the remove all.
        /// </summary>
        private void ToggleRemoveAll()
        {
            // Remove-all is enabled only when the freshly built table has at least one row;
            // otherwise it is disabled.
            if (_smartOjectMethodsDs.Tables[0].Rows.Count > 0)
            {
                _removeAllItem.IsEnabled = true;
            }
            else
            {
                _removeAllItem.IsEnabled = false;
            }
        }
        #endregion

        #region Controls

        /// <summary>
        /// Setups the green blocks.
        /// </summary>
        private void SetupGreenBlocks()
        {
            // Builds two cell templates, each a FieldPartRenderer whose K2FieldProperty is bound
            // to a DataTable column: "smartObject" for column 1 and "method" for columns 2 and 3.
            // The column indexes follow the column order in the XAML GridView.
            DataTemplate smartObjectView = new DataTemplate(typeof(FieldPartRenderer));
            DataTemplate methodView = new DataTemplate(typeof(SourceCode.Workflow.WizardFramework.Controls.FieldPartRenderer));

            FrameworkElementFactory carrierView = new FrameworkElementFactory(typeof(FieldPartRenderer));
            carrierView.SetValue(FieldPartRenderer.K2FieldProperty, new System.Windows.Data.Binding("smartObject"));
            smartObjectView.VisualTree = carrierView;

            carrierView = new FrameworkElementFactory(typeof(FieldPartRenderer));
            carrierView.SetValue(FieldPartRenderer.K2FieldProperty, new System.Windows.Data.Binding("method"));
            methodView.VisualTree = carrierView;

            (lstSmartObjectMethods.View as GridView).Columns[1].CellTemplate = smartObjectView;
            (lstSmartObjectMethods.View as GridView).Columns[2].CellTemplate = methodView;
            (lstSmartObjectMethods.View as GridView).Columns[3].CellTemplate = methodView;
        }
        #endregion // end Controls

        #region Plugins

        /// <summary>
        /// Gets the SO method pages.
        /// </summary>
        /// <param name="method">The method.</param>
        /// <param name="template">The template.</param>
        /// <returns></returns>
        public static IWizardPage[] GetSOMethodPages(InfoPathSOMethod method, FormTemplateItem template, PropertyWizard baseWizard)
        {
            // Hosted variant: a single selection page built with the wizard, with
            // EnableAddToMainDataSource left at its default.
            var pages = new System.Collections.Generic.List<IWizardPage>();
            pages.Add(new SmartObjectMethodSelectionPage(method, template, baseWizard));
            return pages.ToArray();
        }

        public static IWizardPage[] GetSOMethodPages(InfoPathSOMethod method, FormTemplateItem template, IntPtr windowHandle)
        {
            var pages = new System.Collections.Generic.List<IWizardPage>();
            SmartObjectMethodSelectionPage smoPage = new SmartObjectMethodSelectionPage(method, template, windowHandle);
            // Standalone variant: a single selection page tied to the window handle, with adding
            // to the main data source turned off.
            smoPage.EnableAddToMainDataSource = false;
            pages.Add(smoPage);
            return pages.ToArray();
        }

        #endregion
    }
}
