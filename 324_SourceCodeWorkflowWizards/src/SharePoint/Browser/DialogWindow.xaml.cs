/*
 * Lets a wizard user pick one SharePoint object of the kind Type names from a list, and writes the
 * choice into ResultField. The caller sets WizardHost, SiteURL, Type, ResultField and filters,
 * then calls ShowDialog, which builds the title, breadcrumb and ribbon before calling
 * RefreshBrowser. RefreshBrowser dispatches to a Show method that fetches through the shared
 * Browser, caching each kind in its own array. It then calls a Build method that refills the one
 * DataTable bound to lvwItems. On OK, the selected row's hidden colSPObjectType tag picks the
 * GetSelected method that sets the return values before OKClicked fires.
 */
using SourceCode.SharePoint.WebServices;

namespace SourceCode.Workflow.Wizards.SharePoint.Browser
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Diagnostics;
    using System.Globalization;
    using System.Net;
    using System.Text;
    using System.Web;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using SourceCode.Framework;
    using SourceCode.Workflow.Authoring;
    using SourceCode.Workflow.Common;
    using SourceCode.Workflow.Common.Validation;
    using SourceCode.Workflow.Design;
    using SourceCode.Workflow.SharePoint.Common;
    using SourceCode.Workflow.Wizards.Controls;
    using SourceCode.Workflow.Wizards.SharePoint.Common;
    using SourceCode.Workflow.WizardFramework.Localization;
    using SourceCode.Workflow.WizardFramework;
    using SourceCode.Workflow.WizardFramework.Controls;
    using Process = System.Diagnostics.Process;

    /// <summary>
    /// Interaction logic for Dialog.xaml
    /// </summary>
    public partial class DialogWindow : WizardPage, IDisposable
    {

        #region Members

        /// <summary>
        /// Holds the templates that passed the base-type and enum filter in
        /// BuildListTemplatesDataSet; it is cleared and refilled on every build.
        /// </summary>
        private List<K2SPListTemplate> _filteredListTemplates = new List<K2SPListTemplate>();
        /// <summary>
        /// Design-time value of the last SiteURL assigned. The SiteURL setter compares against it
        /// to set _newSiteURLGiven, and the FoldersExcludingDocumentSets view asks this URL for the
        /// SharePoint version.
        /// </summary>
        private string _currenSiteURL = "";
        /// <summary>
        /// SortListView sorts only while this is true and then clears it, so one sort happens per
        /// arming. refreshItem_Click sets it back to true.
        /// </summary>
        private bool _sort = true;
        /// <summary>
        /// Direction that header_Click toggles on each header click. It is kept apart from
        /// _sortDirection, which drives SortListView.
        /// </summary>
        private ListSortDirection sortDirection;
        /// <summary>
        /// Reset to Descending before each programmatic sort. SortListView flips it before applying
        /// it, so the net result is an ascending sort.
        /// </summary>
        private ListSortDirection _sortDirection = ListSortDirection.Descending;
        /// <summary>
        /// Content types fetched for the site or for the ParentValue list. It is null until the
        /// first fetch; the content type lookups search it by ID.
        /// </summary>
        private K2SPContentType[] _contentTypes = null;
        private K2SPContentType _selectedContentType = null;
        /// <summary>
        /// Filled only when ReturnSelectedObject is set and the selection mode is Multiple or
        /// Extended, with one entry per selected row.
        /// </summary>
        private K2SPContentType[] _selectedContentTypes = null;
        private K2SPDocTemplate _selectedDocTemplate = null;
        private K2SPDocTemplate[] _docTemplates = null;
        private K2SPDocumentConverter _selectedDocumentConverter = null;
        private K2SPDocumentConverter[] _docConverters = null;
        private K2SPDocumentLibrary _selectedDocumentLibrary = null;
        private K2SPDocumentLibrary[] _selectedDocumentLibraries = null;
        /// <summary>
        /// Document libraries for the current ListTemplateTypes filter; GetReturnDocLib searches it
        /// by title.
        /// </summary>
        private K2SPDocumentLibrary[] _docLibs = null;
        private K2SPFormTemplate[] _formTemplates = null;
        private K2SPListItem[] _holds = null;
        /// <summary>
        /// Lists from the last AllLists or Lists fetch. When ExcludeExternalLists is set, external
        /// lists are filtered out of this array in place.
        /// </summary>
        private K2SPList[] _lists = null;
        private K2SPListTemplate[] _listTemplates = null;
        /// <summary>
        /// Subfolders of the level listed last. It is refetched on each folder listing, so folder
        /// lookups search only the level currently shown.
        /// </summary>
        private K2SPFolder[] _folders = null;
        private K2SPFolder _selectedFolder = null;
        private K2SPFolder[] _selectedFolders = null;
        private K2SPFormTemplate _selectedFormTemplate = null;
        private K2SPFormTemplate[] _selectedFormTemplates = null;
        private K2SPListItem _selectedHold = null;
        private K2SPListItem[] _selectedHolds = null;
        private K2SPList _selectedList = null;
        private K2SPList[] _selectedLists = null;
        private K2SPListTemplate _selectedListTemplate = null;
        private K2SPPageLayout _selectedPageLayout = null;
        private K2SPPageLayout[] _selectedPageLayouts = null;
        private K2SPPageLayout[] _pageLayouts = null;
        private K2SPPrincipal _selectedPrincipal = null;
        private K2SPPrincipal[] _selectedPrincipals = null;
        /// <summary>
        /// Principals or groups as last fetched, with the built-in pseudo users put first when
        /// ShowK2BuiltInUsers is set.
        /// </summary>
        private K2SPPrincipal[] _usersGroups = null;
        private K2SPListItem[] _webParts = null;
        private K2SPListItem _selectedWebPart = null;
        private K2SPWebTemplate[] _webTemplates = null;
        private K2SPWebTemplate _selectedWebTemplate = null;
        /// <summary>
        /// Data column used both by SortListView and for matching _currenSelectedItem in
        /// SetSelectedItem. UpdateSelectedItem(true) replaces the initial value with the type's
        /// first data column.
        /// </summary>
        private string _sortColumnName = "name";
        /// <summary>
        /// Folder path below the list root that is being shown, or empty at the root. It drives
        /// ShowFolders, the folder-up button and the RootFolder part of the URL built by
        /// GetFolderArgument.
        /// </summary>
        private string _backFolder = "";
        /// <summary>
        /// Title of the list or library row selected last, or the parent list of the selected
        /// folder. List-scoped content type deletion and GetReturnDocLib read it.
        /// </summary>
        private string _selectedListTitle = "";
        /// <summary>
        /// Content type group being shown; it is empty while the group level is shown.
        /// </summary>
        private string _selectedCTGroup = "";
        /// <summary>
        /// Value to reselect after each reload. ShowDialog seeds it from ResultField; navigation
        /// and list creation update it.
        /// </summary>
        private string _currenSelectedItem = "";
        private K2RibbonItem _createItem;
        private K2RibbonItem _deleteItem;
        private K2RibbonItem _refreshItem;
        /// <summary>
        /// Created only for Folders, FoldersExcludingDocumentSets and ContentTypes. Every other
        /// type leaves it null, so most uses check for null first.
        /// </summary>
        private K2RibbonItem _folderUpItem;
        private ResManager _resMngr;
        private IWizardHostService _wizardHost;
        private K2Field _siteURL;
        private BrowserType _type;
        private string _parentValue = "";
        private K2TextBox _resultField;
        private string _primaryReturnValue;
        private string _secondaryReturnValue = "";
        private K2SPListTemplateType[] _excludeListTemplateTypes;
        /// <summary>
        /// Unused means no base-type filter when list templates are listed. RefreshBrowser
        /// overwrites it for AllLists, Lists and DocumentLibraries.
        /// </summary>
        private K2SPBaseType _listBaseType = K2SPBaseType.Unused;
        private K2SPListTemplateType[] _listTemplateTypes;
        /// <summary>
        /// Last array assigned to ListTemplateTypes; the setter compares against it by reference.
        /// </summary>
        private K2SPListTemplateType[] _currentTypes;
        private bool _viewHidden = false;
        private bool _returnSelectedObject = false;
        private bool _showK2BuiltInUsers = false;
        private K2SPPrincipalType _principalFilter;
        private bool _includeCollections = false;
        private bool _includeObjects = false;
        private bool _includeLongOperations = false;
        private bool _includeRootWebContentTypes = false;
        private bool _includeHoldsPendingRelease = false;
        /// <summary>
        /// Set by the SiteURL setter when the URL changes. While it is true, InitializeBrowser
        /// builds a new Browser and every cached Get method refetches.
        /// </summary>
        private bool _newSiteURLGiven = false;
        /// <summary>
        /// Makes the Get methods refetch instead of using their cached arrays; RefreshBrowser
        /// clears it at its end.
        /// </summary>
        private bool _isRefresh = false;
        /// <summary>
        /// Set by ShowDialog so the first folder listing opens at the parent folder of the incoming
        /// value; it is cleared once used.
        /// </summary>
        private bool _fromWizard = false;
        private SelectionMode _selectionMode = SelectionMode.Single;
        private CredentialCache _credentialCache = null;
        private bool _showBreadCrumb = false;
        private string _browserTitle = null;
        private string _siteCollectionURL = null;
        private bool _excludeExternalLists = false;
        /// <summary>
        /// Client that every fetch and most delete calls go through. Each Get method copies the
        /// visibility and inclusion flags onto it before querying.
        /// </summary>
        private Browser _browser;
        private IModalWindow _modalWindow;
        /// <summary>
        /// One DataSet with one table, reused for every view. Each Build method rewrites the
        /// table's columns and rows, so the table's shape is always that of the last view built.
        /// </summary>
        private DataSet _browserDS = null;
        private DataTable _browserDT = null;
        /// <summary>
        /// Row behind the current selection. It can be detached after the table is rebuilt;
        /// CheckItemSelected and the double-click handler test for that.
        /// </summary>
        private DataRow _selectedRow = null;
        /// <summary>
        /// Create-list page kept after its dialog closes, so that createPageModalHost_OKClicked can
        /// read the title, template type and options entered.
        /// </summary>
        private CreateNewList _page;

        #endregion

        #region Functions

        private void InitializeResources()
        {
            ResMngr.InitializeResources(this);
        }

        private void InitializeBrowser()
        {
            // A new Browser is built only when none exists or the site URL changed, so refreshes
            // of the same site keep the same client. The credential cache is copied onto it only
            // at that point.
            if (_browser == null || _newSiteURLGiven)
            {
                _browser = new Browser(SiteURL.DesignTimeValue);
                _browser.CredCache = this.CredentialCache;
            }

            // The first call creates the DataSet and its single table. Later calls keep the table
            // and drop only the rows, leaving the column rebuild to the Build methods.
            if (_browserDS == null)
            {
                _browserDS = new DataSet("BrowserDataSet");
                _browserDT = _browserDS.Tables.Add("spObjectsDT");
            }
            else
            {
                _browserDS.Tables[0].Rows.Clear();
            }

            // SortListView flips the direction before sorting, so starting from Descending gives
            // an ascending sort after each reset.
            _sortDirection = ListSortDirection.Descending;
        }

        private K2GridViewColumn AddGridColumn(string title, string dataField, double width, bool addHeader)
        {
            // Delegates to the full overload with a TextBlock cell whose Text is bound to
            // dataField, a searchable header template and the Text display type.
            return AddGridColumn(title, dataField, true, width, typeof(TextBlock), TextBlock.TextProperty, ControlType.Text);
        }

        private K2GridViewColumn AddGridColumn(string title, string dataField, bool addHeader, double width, Type type, DependencyProperty property, ControlType controlType)
        {
            K2GridViewColumn column = new K2GridViewColumn();
            // The cell template is a TextBlock built through FrameworkElementFactory, with Text
            // bound by name to dataField, so each DataRowView item shows that table column.
            FrameworkElementFactory element = new FrameworkElementFactory(type);
            element.SetValue(property, new Binding(dataField));
            DataTemplate template = new DataTemplate(type);
            template.VisualTree = element;
            column.CellTemplate = template;
            // The header template carries dataField, so the header's search and sort events can
            // name the column they act on.
            if (addHeader)
                column.HeaderTemplate = HeaderTemplate(title, dataField);
            column.DisplayType = controlType;
            column.Width = width;
            column.Header = title;
            // DataDield is what DoStringSearch compares with SearchEventArgs.DataField, and the
            // column also keeps its stored FilterString.
            column.DataField = dataField;
            return column;
        }

        private DataTemplate HeaderTemplate(string title, string dataField)
        {
            DataTemplate template = new DataTemplate();
            // Each header is a K2ColumnHeader whose DataFieldProperty holds the bound column. Its
            // Loaded event wires search, sort and click handling once the header exists in the
            // visual tree.
            FrameworkElementFactory element = new FrameworkElementFactory(typeof(K2ColumnHeader));
            element.SetValue(K2ColumnHeader.DataFieldProperty, dataField);
            element.AddHandler(K2ColumnHeader.LoadedEvent, new RoutedEventHandler(Header_Loaded));
            template.VisualTree = element;
            return template;
        }

        void Header_Loaded(object sender, RoutedEventArgs e)
        {
            K2ColumnHeader header = sender as K2ColumnHeader;
            // Handlers are attached per loaded header because the template creates the header
            // objects, so they cannot be wired in advance.
            header.OnSearching += new SearchEventHandler(header_OnSearching);
            header.OnSorting += new SortEventHandler(header_OnSorting);
            header.Click += new RoutedEventHandler(header_Click);
        }

        void header_SetDefaults(object sender, RoutedEventArgs e)
        {
            // Returns a header to its starting state: the search text is cleared and the column is
            // sorted in the header's default direction.
            K2ColumnHeader header = sender as K2ColumnHeader;
            header.ClearSearch();
            header.Sort(header.DefaultSortDirection);
        }

        void header_Click(object sender, RoutedEventArgs e)
        {
            K2ColumnHeader header = sender as K2ColumnHeader;
            // The ItemsSource is a DataView, so its default view is a BindingListCollectionView.
            // That view supports both SortDescriptions and the CustomFilter used by searching.
            BindingListCollectionView view = CollectionViewSource.GetDefaultView(lvwItems.ItemsSource) as BindingListCollectionView;

            // sortDirection is one field shared by all headers, so each click alternates the
            // direction whichever column is clicked. For example, a click on Name gives Ascending,
            // then a click on Description gives Descending.
            if (sortDirection == ListSortDirection.Ascending)
                sortDirection = ListSortDirection.Descending;
            else
                sortDirection = ListSortDirection.Ascending;
            SortDescription sortDescription = new SortDescription(header.DataField, sortDirection);
            // Clearing first keeps a single sort key; the refresh then reorders the rows.
            view.SortDescriptions.Clear();
            view.SortDescriptions.Add(sortDescription);
            view.Refresh();
        }

        void header_OnSorting(object sender, SortEventArgs args)
        {
            BindingListCollectionView view = CollectionViewSource.GetDefaultView(lvwItems.ItemsSource) as BindingListCollectionView;
            // Unlike a plain click, the direction here comes from the header's own sort request.
            SortDescription sortDescription = new SortDescription(args.DataField, args.SortDirection);
            view.SortDescriptions.Clear();
            view.SortDescriptions.Add(sortDescription);
            view.Refresh();
        }

        void header_OnSearching(object sender, SearchEventArgs args)
        {
            try
            {
                // Rebuilds the view's row filter from all K2GridViewColumns. The searched column
                // gets a new term, every other column keeps its last stored FilterString, and all
                // terms are joined with AND.
                BindingListCollectionView view = CollectionViewSource.GetDefaultView(lvwItems.ItemsSource) as BindingListCollectionView;
                StringBuilder builder = new StringBuilder();
                int counter = 0;
                foreach (var obj in (lvwItems.View as GridView).Columns)
                {
                    if (obj is K2GridViewColumn)
                    {
                        K2GridViewColumn column = obj as K2GridViewColumn;
                        this.DoStringSearch(column, builder, args, ref counter);
                    }
                }
                // CustomFilter takes a DataView RowFilter expression, such as colTitle LIKE
                // '%rep%' AND colDescription LIKE 'a%'.
                view.CustomFilter = builder.ToString();

                // Highlighting is queued at ContextIdle so that it runs after the filtered rows
                // are laid out and their row presenters exist.
                if (args.SearchValue != null && args.SearchValue.ToString() != String.Empty)
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        FindGridViewRowPresenter(this, args.SearchValue.ToString());
                    }), System.Windows.Threading.DispatcherPriority.ContextIdle, new object[] { });
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Adds this column's part of the filter. For the searched column, a one-character value
        /// becomes a starts-with term and a longer value a contains term: "a" on colTitle gives
        /// colTitle LIKE 'a%', and "rep" gives colTitle LIKE '%rep%'.
        /// </summary>
        void DoStringSearch(K2GridViewColumn column, StringBuilder builder, SearchEventArgs args, ref int counter)
        {
            if (!String.IsNullOrEmpty(column.DataField))
            {
                if (column.DataField == args.DataField)
                {
                    // A separator is written only after an earlier term, so the expression never
                    // starts with AND.
                    if (counter > 0 && builder.ToString() != String.Empty)
                    {
                        builder.Append(" AND ");
                    }
                    string filterPrepend = string.Empty;
                    string filterPostpend = string.Empty;
                    FilterType filterType = FilterType.ContainsAny;
                    if (args.SearchValue.ToString().Length == 1)
                    {
                        filterType = FilterType.StartsWith;
                    }
                    switch (filterType)
                    {
                        case FilterType.ContainsAny:
                            filterPrepend = " LIKE '%";
                            filterPostpend = "%'";
                            break;
                        case FilterType.EndIn:
                            filterPrepend = " LIKE '%";
                            filterPostpend = "'";
                            break;
                        case FilterType.StartsWith:
                            filterPrepend = " LIKE '";
                            filterPostpend = "%'";
                            break;
                    }

                    // Single quotes are doubled, so O'Brien becomes O''Brien inside the LIKE
                    // literal. An empty search value gives LIKE '%%', which matches every non-null
                    // value. The term is stored on the column so that searches on other columns
                    // keep it.
                    column.FilterString = args.DataField + filterPrepend + args.SearchValue.ToString().Replace("'", "''") + filterPostpend;
                    builder.Append(column.FilterString);
                    counter++;
                }
                else
                {
                    // A column that is not being searched adds the filter it kept from an earlier
                    // search. Terms from several columns therefore add up until each column is
                    // searched again.
                    if (!String.IsNullOrEmpty(column.FilterString))
                    {
                        if (counter > 0 && builder.ToString() != String.Empty)
                        {
                            builder.Append(" AND ");
                        }
                        builder.Append(column.FilterString);
                        counter++;
                    }
                }
            }
        }

        private void FindGridViewRowPresenter(DependencyObject obj, string searchText)
        {
            // Walks the visual tree below obj depth-first and passes GridViewRowPresenter elements
            // with the search text to K2FilterGridView.HighlightText.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                GridViewRowPresenter row = obj as GridViewRowPresenter;
                if (row != null)
                    K2FilterGridView.HighlightText(row, searchText);
                FindGridViewRowPresenter(VisualTreeHelper.GetChild(obj, i), searchText);
            }
        }

        /// <summary>
        /// Resets the shared table for a view with one visible column, 500 wide and bound to
        /// dataCol1. The other data columns stay hidden but hold the return values and the
        /// object-type tag.
        /// </summary>
        private void InitializeGridAndDataSet(GridView gView, string gridCol1, string dataCol1, string dataCol2, string dataCol3, string dataCol4, string dataCol5)
        {
            // Rows are cleared before the columns are rebuilt; General.ClearColumns receives both
            // the table and the grid.
            _browserDT.Clear();
            General.ClearColumns(_browserDT, gView);
            gView.Columns.Add(AddGridColumn(gridCol1, dataCol1, 500.0, true));

            // Build methods fill rows by index, so the order of these columns is the row layout.
            // Every caller passes colSPObjectType fifth, at index 4.
            General.AddDataTableColumn(_browserDT, dataCol1);
            General.AddDataTableColumn(_browserDT, dataCol2);
            General.AddDataTableColumn(_browserDT, dataCol3);
            General.AddDataTableColumn(_browserDT, dataCol4);
            General.AddDataTableColumn(_browserDT, dataCol5);
        }

        /// <summary>
        /// Same as the one-column form, but with two visible columns 200 and 310 wide, bound to
        /// dataCol1 and dataCol2.
        /// </summary>
        private void InitializeGridAndDataSet(GridView gView, string gridCol1, string gridCol2, string dataCol1, string dataCol2, string dataCol3, string dataCol4, string dataCol5)
        {
            _browserDT.Clear();
            General.ClearColumns(_browserDT, gView);
            gView.Columns.Add(AddGridColumn(gridCol1, dataCol1, 200.0, true));
            gView.Columns.Add(AddGridColumn(gridCol2, dataCol2, 310.0, true));

            General.AddDataTableColumn(_browserDT, dataCol1);
            General.AddDataTableColumn(_browserDT, dataCol2);
            General.AddDataTableColumn(_browserDT, dataCol3);
            General.AddDataTableColumn(_browserDT, dataCol4);
            General.AddDataTableColumn(_browserDT, dataCol5);
        }

        /// <summary>
        /// Two visible columns 200 and 300 wide, plus a sixth hidden data column. Form templates
        /// use it for colURN and list templates for colType.
        /// </summary>
        private void InitializeGridAndDataSet(GridView gView, string gridCol1, string gridCol2, string dataCol1, string dataCol2, string dataCol3, string dataCol4, string dataCol5, string dataCol6)
        {
            _browserDT.Clear();
            General.ClearColumns(_browserDT, gView);
            gView.Columns.Add(AddGridColumn(gridCol1, dataCol1, 200.0, true));
            gView.Columns.Add(AddGridColumn(gridCol2, dataCol2, 300.0, true));

            General.AddDataTableColumn(_browserDT, dataCol1);
            General.AddDataTableColumn(_browserDT, dataCol2);
            General.AddDataTableColumn(_browserDT, dataCol3);
            General.AddDataTableColumn(_browserDT, dataCol4);
            General.AddDataTableColumn(_browserDT, dataCol5);
            General.AddDataTableColumn(_browserDT, dataCol6);
        }

        /// <summary>
        /// Placeholder row for an empty result. Index 4 is colSPObjectType in every table this
        /// class builds, and its tag "empty" makes the selection and double-click handlers ignore
        /// the row. The row is created but not added; callers add it.
        /// </summary>
        private DataRow AddNoResultsRow()
        {
            DataRow row = _browserDT.NewRow();
            row[0] = SPSharedResources.labelNoResults;
            row[1] = "";
            row[2] = "";
            row[3] = "";
            row[4] = "empty";
            return row;
        }

        /// <summary>
        /// Same shape as AddNoResultsRow but with the document-set wording; used when a
        /// DocumentSets view is empty.
        /// </summary>
        private DataRow AddNoDocumentSetsRow()
        {
            DataRow row = _browserDT.NewRow();
            row[0] = SPSharedResources.labelNoDocSets;
            row[1] = "";
            row[2] = "";
            row[3] = "";
            row[4] = "empty";
            return row;
        }

        /// <summary>
        /// Builds the ribbon with every button disabled. InitializeRibbonItems and
        /// UpdateRibbonItems enable the buttons per view.
        /// </summary>
        private void SetupRibbon()
        {
            K2Ribbon ribbon = new K2Ribbon();
            K2RibbonSeperator seperator = null;

            _createItem = new K2RibbonItem();
            _createItem.TabIndex = 0;
            // GetCreateOrUpdateLabel also stores a tooltip word in _createItem.Tag, so _createItem
            // must exist before this call. SetTooltips reads that Tag later.
            _createItem.SetContent(GetCreateOrUpdateLabel(), Shared.GetIcon(SPSharedResources.Add));
            _createItem.IsEnabled = false;
            _createItem.Click += new RoutedEventHandler(createItem_Click);
            ribbon.Items.Add(_createItem);

            seperator = new K2RibbonSeperator();
            ribbon.Items.Add(seperator);

            _deleteItem = new K2RibbonItem();
            _deleteItem.TabIndex = 1;
            _deleteItem.SetContent(BrowserResources.labelDelete, Shared.GetIcon(SPSharedResources.Delete));
            _deleteItem.IsEnabled = false;
            _deleteItem.Click += new RoutedEventHandler(deleteItem_Click);
            ribbon.Items.Add(_deleteItem);

            seperator = new K2RibbonSeperator();
            ribbon.Items.Add(seperator);

            _refreshItem = new K2RibbonItem();
            _refreshItem.TabIndex = 2;
            _refreshItem.SetContent(BrowserResources.labelRefresh, Shared.GetIcon(SPSharedResources.Refresh));
            _refreshItem.IsEnabled = false;
            _refreshItem.Click += new RoutedEventHandler(refreshItem_Click);
            ribbon.Items.Add(_refreshItem);

            // The up-one-level button exists only for the views that move between levels: folders
            // and content type groups.
            if (Type == BrowserType.Folders || Type == BrowserType.ContentTypes || Type == BrowserType.FoldersExcludingDocumentSets)
            {
                seperator = new K2RibbonSeperator();
                ribbon.Items.Add(seperator);

                _folderUpItem = new K2RibbonItem();
                _folderUpItem.TabIndex = 3;
                _folderUpItem.SetContent(BrowserResources.labelUpOneLevel, Shared.GetIcon(SPSharedResources.LevelUp));
                _folderUpItem.IsEnabled = false;
                _folderUpItem.Click += new RoutedEventHandler(folderUpItem_Click);
                ribbon.Items.Add(_folderUpItem);
            }

            // The ribbon goes into row 2, column 0 of grdMain.
            Grid.SetRow(ribbon, 2);
            Grid.SetColumn(ribbon, 0);
            grdMain.Children.Add(ribbon);
        }

        private void InitializeRibbonItems()
        {
            // Baseline state before the current type's Show method adjusts it; delete stays off
            // until a row is selected.
            _createItem.IsEnabled = true;
            _deleteItem.IsEnabled = false;
            _refreshItem.IsEnabled = true;
            AddRibbonItemsTooltip();
        }

        /// <summary>
        /// Sets the create label and button states for a view. Delete is enabled only when a row is
        /// selected: with no selection it is forced off whatever enableDelete says.
        /// </summary>
        private void UpdateRibbonItems(string createLabel, bool enableCreate, bool enableDelete, bool enableRefresh)
        {
            _createItem.SetContent(createLabel, Shared.GetIcon(SPSharedResources.Add));
            _createItem.IsEnabled = enableCreate;
            _deleteItem.IsEnabled = enableDelete;
            _refreshItem.IsEnabled = enableRefresh;
            if (lvwItems.SelectedIndex > -1)
                _deleteItem.IsEnabled = enableDelete;
            else
                _deleteItem.IsEnabled = false;

            // The up button is switched on when the view is inside a subfolder. It is never
            // switched off here, so callers disable it when they return to a root.
            if (_folderUpItem != null && !_backFolder.Equals(string.Empty))
                _folderUpItem.IsEnabled = true;
        }

        /// <summary>
        /// Chooses the create button's label and stores its tooltip word in _createItem.Tag.
        /// Template and gallery kinds get the upload wording, principal kinds an empty label, and
        /// all others the create wording.
        /// </summary>
        private string GetCreateOrUpdateLabel()
        {
            string buttonText = BrowserResources.labelCreate;
            _createItem.Tag = BrowserResources.labelTooltipCreate;
            switch (Type)
            {
                case BrowserType.DocumentTemplates:
                    _createItem.Tag = BrowserResources.labelTooltipUpload;
                    buttonText = BrowserResources.labelUpload;
                    break;
                case BrowserType.DocumentConverters:
                    _createItem.Tag = BrowserResources.labelTooltipUpload;
                    buttonText = BrowserResources.labelUpload;
                    break;
                case BrowserType.FormTemplates:
                    _createItem.Tag = BrowserResources.labelTooltipUpload;
                    buttonText = BrowserResources.labelUpload;
                    break;
                case BrowserType.ListTemplates:
                    _createItem.Tag = BrowserResources.labelTooltipAdd;
                    buttonText = BrowserResources.labelUpload;
                    break;
                case BrowserType.UsersGroups:
                    buttonText = "";
                    break;
                case BrowserType.SPGroups:
                    buttonText = "";
                    break;
                case BrowserType.WebParts:
                    _createItem.Tag = BrowserResources.labelTooltipUpload;
                    buttonText = BrowserResources.labelUpload;
                    break;
                case BrowserType.WebTemplates:
                    _createItem.Tag = BrowserResources.labelTooltipUpload;
                    buttonText = BrowserResources.labelUpload;
                    break;
            }
            return buttonText;
        }

        /// <summary>
        /// Passes each type's object name to SetTooltips. Kinds given an empty name get only the
        /// refresh and up tooltips; types with no case, such as DocumentSets, get no tooltips.
        /// </summary>
        private void AddRibbonItemsTooltip()
        {
            switch (Type)
            {
                case BrowserType.AllLists:
                    SetTooltips("list");
                    break;
                case BrowserType.ContentTypes:
                    SetTooltips("content type");
                    break;
                case BrowserType.DocumentTemplates:
                    SetTooltips("");
                    break;
                case BrowserType.DocumentConverters:
                    SetTooltips("");
                    break;
                case BrowserType.DocumentLibraries:
                    SetTooltips("document library");
                    break;
                case BrowserType.Folders:
                case BrowserType.FoldersExcludingDocumentSets:
                    SetTooltips("folder");
                    break;
                case BrowserType.FormTemplates:
                    SetTooltips("form template");
                    break;
                case BrowserType.Holds:
                    SetTooltips("hold");
                    break;
                case BrowserType.Lists:
                    SetTooltips("list");
                    break;
                case BrowserType.ListTemplates:
                    SetTooltips("list template");
                    break;
                case BrowserType.PageLayouts:
                    SetTooltips("page layout");
                    break;
                case BrowserType.UsersGroups:
                    SetTooltips("");
                    break;
                case BrowserType.SPGroups:
                    SetTooltips("");
                    break;
                case BrowserType.WebParts:
                    SetTooltips("web part");
                    break;
                case BrowserType.WebTemplates:
                    SetTooltips("web template");
                    break;
            }
        }

        private void SetTooltips(string spSourceObj)
        {
            // In the create tooltip template, {0} is replaced by the Tag word set in
            // GetCreateOrUpdateLabel and {1} by the object name. In the delete template, {0} is
            // replaced by the object name.
            if (spSourceObj != string.Empty)
            {
                _createItem.ToolTip = BrowserResources.tooltipCreate.Replace("{0}", _createItem.Tag.ToString());
                _createItem.ToolTip = _createItem.ToolTip.ToString().Replace("{1}", spSourceObj);
                _deleteItem.ToolTip = BrowserResources.tooltipDelete.Replace("{0}", spSourceObj);
            }
            _refreshItem.ToolTip = BrowserResources.tooltipRefresh;
            if (_folderUpItem != null)
                _folderUpItem.ToolTip = BrowserResources.tooltipFolderUp;
        }

        private void SetTitle()
        {
            // The heading resource holds a {0} placeholder. BrowserTitle fills it when non-empty;
            // otherwise a name chosen by type fills it.
            txbHeading.Text = BrowserResources.lblHeading;
            string containername = _browserTitle;
            if (_browserTitle == null || _browserTitle == string.Empty)
            {
                switch (Type)
                {
                    case BrowserType.AllLists:
                        containername = BrowserResources.lblHeading_AllLists;
                        break;
                    case BrowserType.ContentTypes:
                        containername = BrowserResources.lblHeading_ContentTypes;
                        break;
                    case BrowserType.DocumentSets:
                        containername = BrowserResources.lblHeading_DocumentSets;
                        break;
                    case BrowserType.DocumentConverters:
                        containername = BrowserResources.lblHeading_DocumentCoverters;
                        break;
                    case BrowserType.DocumentLibraries:
                        // The heading names form libraries only when exactly one template type is
                        // requested and it is FormLibrary. Any other filter, or none, gets the
                        // document-library heading.
                        if (_listTemplateTypes != null && _listTemplateTypes.Length == 1 && _listTemplateTypes[0] == K2SPListTemplateType.FormLibrary)
                            containername = BrowserResources.lblHeading_FormLibrary;
                        else
                            containername = BrowserResources.lblHeading_Documents;
                        break;
                    case BrowserType.DocumentTemplates:
                        containername = BrowserResources.lblHeading_DocTemplates;
                        break;
                    case BrowserType.Folders:
                    case BrowserType.FoldersExcludingDocumentSets:
                        containername = BrowserResources.lblHeading_Folders;
                        break;
                    case BrowserType.FormTemplates:
                        containername = BrowserResources.lblHeading_FormTemplate;
                        break;
                    case BrowserType.Holds:
                        containername = BrowserResources.lblHeading_Holds;
                        break;
                    case BrowserType.Lists:
                        containername = BrowserResources.lblHeading_Lists;
                        break;
                    case BrowserType.ListTemplates:
                        containername = BrowserResources.lblHeading_ListTemplates;
                        break;
                    case BrowserType.PageLayouts:
                        containername = BrowserResources.lblHeading_PageLayouts;
                        break;
                    case BrowserType.SPGroups:
                        containername = BrowserResources.lblHeading_SPGroups;
                        break;
                    case BrowserType.UsersGroups:
                        containername = BrowserResources.lblHeading_UsersGroups;
                        break;
                    case BrowserType.WebParts:
                        containername = BrowserResources.lblHeading_WebParts;
                        break;
                    case BrowserType.WebTemplates:
                        containername = BrowserResources.lblHeading_WebTemplates;
                        break;
                }
            }
            // For a type with no case, containername keeps BrowserTitle's null or empty value, and
            // Replace then removes the placeholder.
            txbHeading.Text = txbHeading.Text.Replace("{0}", containername);
        }

        private void SetRootBreadCrumb()
        {
            // Rebuilds the breadcrumb from the parts of SiteURL. ValueTypePart parts are added as
            // their design-time text; any other part is added as a FieldPartVisual showing the
            // part's Text.
            txbBreadCrumbs.Inlines.Clear();
            foreach (K2FieldPart p in this.SiteURL.Parts)
            {
                if (p is ValueTypePart)
                    txbBreadCrumbs.Inlines.Add(p.DesignTimeValue);
                else
                {
                    FieldPartVisual v = new FieldPartVisual();
                    v.Text = p.Text;
                    txbBreadCrumbs.Inlines.Add(v);
                }
            }
        }

        private void AddBreadCrumbItem(string item)
        {
            // Adding a string to Inlines creates a Run, so a Run whose text is " > " plus the item
            // means the crumb is already there. This stops repeated refreshes of the same folder
            // or group from repeating the crumb.
            bool exists = false;
            foreach (Inline i in txbBreadCrumbs.Inlines)
            {
                if (i is Run && (i as Run).Text == " > " + item)
                {
                    exists = true;
                    break;
                }
            }
            if (!exists)
                txbBreadCrumbs.Inlines.Add(" > " + item);
        }

        private void RemoveLastBreadCrumbItem()
        {
            // Drops the last inline, which is the crumb added most recently by AddBreadCrumbItem
            // or CheckItemSelected.
            txbBreadCrumbs.Inlines.Remove(txbBreadCrumbs.Inlines.LastInline);
        }

        private static Label GetBreadCrumbItemLabel(string text, bool addTooltip)
        {
            // Text longer than 25 characters is cut to its first 23 characters plus "...", so a
            // 30-character name becomes 26 characters. The full text goes into the tooltip when
            // addTooltip is set.
            string value = text;
            Label lblBreadCrumb = new Label();
            if (value.Length > 25)
                value = value.Substring(0, 23) + "...";
            if (addTooltip)
                lblBreadCrumb.ToolTip = text;
            lblBreadCrumb.Content = value;
            lblBreadCrumb.Margin = new Thickness(0, 0, 0, 0);
            lblBreadCrumb.Padding = new Thickness(1, 1, 1, 1);
            return lblBreadCrumb;
        }

        private void ShowCreateWindow(IWizardPage createPage)
        {
            // The create page is shown in its own modal host, 500 by 180. Its OK button runs
            // createPageModalHost_OKClicked, which does the creation.
            IModalWindow createSPListModalWindow = WizardHost.ShowModalWindow(new IWizardPage[] { createPage }, new System.Drawing.Size(500, 180), false);
            createSPListModalWindow.OKClicked += new EventHandler<ModalWindowButtonClickEventArgs>(createPageModalHost_OKClicked);
            // The title names the template through the resource key "label" plus the template type
            // name. With no template types set, the key is "labelUnknown".
            createSPListModalWindow.SetTitle(BrowserResources.lblHeading_CreateNewList.Replace("{0}", ResMngr.GetString("label" + GetListTemplateType().ToString())));
            createSPListModalWindow.ShowButton(ModalWindowButtonTypes.OK);
            createSPListModalWindow.ShowButton(ModalWindowButtonTypes.Cancel);
            createSPListModalWindow.Show();
            // The handler is removed and the host disposed once Show returns, so each create
            // dialog uses a fresh host.
            createSPListModalWindow.OKClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(createPageModalHost_OKClicked);
            createSPListModalWindow.Dispose();
            createSPListModalWindow = null;
        }

        private static K2SPPrincipal AddK2SPUser(string k2User)
        {
            // Builds a placeholder user principal whose name and login name are both the given
            // token, such as "[Originator]", with the built-in account description and no email.
            K2SPPrincipal builtInUser = new K2SPPrincipal();
            builtInUser.Description = BrowserResources.labelK2BuiltInAccount;
            builtInUser.Email = "";
            builtInUser.LoginName = k2User;
            builtInUser.Name = k2User;
            builtInUser.Type = K2SPPrincipalType.User;
            return builtInUser;
        }

        private string GetFolderReturnValue(string relativeURL)
        {
            // Returns the path below the list root. The leading slash is dropped and the list
            // segment is skipped: "/Lists/Tasks/Sub/Inner" starts at index 2 and gives
            // "Sub/Inner", and "Docs/Sub" starts at index 1 and gives "Sub". A path that names
            // only the list gives an empty string.
            if (relativeURL.StartsWith("/"))
                relativeURL = relativeURL.Substring(1, relativeURL.Length - 1);

            string[] parts = relativeURL.Split('/');
            string folderReturn = "";
            int counter = 1;
            // The check for a leading "lists" segment ignores case.
            if (parts.GetValue(0).ToString().ToLower().Equals("lists"))
            {
                counter = 2;
            }
            for (int i = counter; i < parts.Length; i++)
                folderReturn += parts.GetValue(i).ToString() + "/";
            if (folderReturn.EndsWith("/"))
                return folderReturn.Substring(0, folderReturn.Length - 1);
            return folderReturn;
        }

        private string GetFolderValue(string relativeURL)
        {
            // Returns the path without its last segment, keeping the list name.
            // "/Lists/Tasks/Sub/Inner" skips "Lists" and gives "Tasks/Sub", "Docs/Sub/Inner" gives
            // "Docs/Sub", and a single segment gives an empty string.
            if (relativeURL.StartsWith("/"))
                relativeURL = relativeURL.Substring(1, relativeURL.Length - 1);

            string[] parts = relativeURL.Split('/');
            string returnValue = "";
            int counter = 0;
            if (parts.GetValue(0).ToString().ToLower().Equals("lists"))
                counter = 1;
            for (int i = counter; i < parts.Length - 1; i++)
                returnValue += parts.GetValue(i).ToString() + "/";
            if (returnValue.EndsWith("/"))
                return returnValue.Substring(0, returnValue.Length - 1);
            return returnValue;
        }

        private void SetSelectedItem(string column, string selectedValue)
        {
            // Only the last path segment is matched, ignoring case, against the given column:
            // "Docs/Sub/Inner" selects the first row whose column reads "inner" in any case. The
            // full value becomes the primary return value. If nothing matches, the selection and
            // the return value stay as they were.
            string value = selectedValue;
            if (value.IndexOf('/') > -1)
            {
                string[] parts = value.Split('/');
                value = parts.GetValue(parts.Length - 1).ToString();
            }
            foreach (DataRowView row in lvwItems.Items)
            {
                // The column must exist in the current table, because indexing a DataRow by a
                // missing column name throws.
                if (row.Row[column].ToString().ToLower().Equals(value.ToLower()))
                {
                    lvwItems.SelectedItem = row;
                    _primaryReturnValue = selectedValue;
                    _selectedRow = row.Row;
                    return;
                }
            }
        }

        private string GetParentFromURL(string folderURL)
        {
            // A trailing slash is dropped first, so "A/B/C/" and "A/B/C" both give "A/B".
            if (folderURL.EndsWith("/"))
                folderURL = folderURL.Substring(0, folderURL.Length - 1);
            string[] parts = folderURL.Split('/');
            string parentURL = "";

            //If no parent folder exists, return empty string.
            if (parts.Length == 1)
                return "";

            for (int i = 0; i < parts.Length - 1; i++)
            {
                parentURL += parts.GetValue(i).ToString() + "/";
            }
            return parentURL.Substring(0, parentURL.Length - 1);
        }

        private K2SPListTemplateType GetListTemplateType()
        {
            // Uses only the first requested template type; with no filter the result is Unknown.
            if (ListTemplateTypes == null || ListTemplateTypes.Length == 0)
                return K2SPListTemplateType.Unknown;
            return ((K2SPListTemplateType)ListTemplateTypes.GetValue(0));
        }

        public void OpenIEBrowser(string siteURL, string arguments)
        {
            // Starts iexplore.exe from the Program Files folder with the joined URL as its only
            // argument, and does not wait for it to exit.
            Process browser = new Process();
            string url = siteURL;
            string toolPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles);
            toolPath += @"\\Internet Explorer\iexplore.exe";
            // The site URL and the relative page are joined with exactly one slash. "site" with
            // "/page.aspx" gives "site/page.aspx", and "site/" with "page.aspx" gives the same.
            if (!siteURL.EndsWith("/"))
                url += "/";
            if (arguments.StartsWith("/"))
                arguments = arguments.Substring(1, arguments.Length - 1);
            browser.StartInfo.FileName = toolPath;
            browser.StartInfo.Arguments = url + arguments;
            browser.Start();
        }

        private void OpenCreateNewListPage()
        {
            // The page receives the site URL, credentials and base type. Lists forces the
            // generic-list base type and DocumentLibraries the document-library base type; other
            // types keep ListBaseType.
            _page = new CreateNewList(WizardHost);
            _page.SiteURL = _siteURL.DesignTimeValue;
            _page.CredCache = _credentialCache;
            _page.ListBaseType = _listBaseType;
            if (Type == BrowserType.Lists)
                _page.ListBaseType = K2SPBaseType.GenericList;
            else if (Type == BrowserType.DocumentLibraries)
                _page.ListBaseType = K2SPBaseType.DocumentLibrary;
            _page.ListTemplateType = this.GetListTemplateType();
            ShowCreateWindow(_page);
        }

        private K2SPList GetList(string listNameOrTitle)
        {
            // The Lists client is disposed as soon as the single lookup returns.
            using (Lists lists = new Lists(SiteURL.DesignTimeValue))
            {
                return lists.GetList(listNameOrTitle, false, false, false, _credentialCache);
            }
        }

        private K2SPList GetList(string siteURL, string listNameOrTitle)
        {
            using (Lists lists = new Lists(siteURL))
            {
                return lists.GetList(listNameOrTitle, false, false, false, _credentialCache);
            }
        }

        private K2SPList GetSiteTemplatesList()
        {
            using (Lists lists = new Lists(SiteURL.DesignTimeValue))
            {
                return lists.GetCatalog(K2SPListTemplateType.WebTemplateCatalog, false, false, false, _credentialCache);
            }
        }

        /// <summary>
        /// Finds the site's list template catalog by asking for document libraries whose template
        /// is ListTemplateCatalog and taking the first result. An empty result array makes
        /// GetValue(0) throw.
        /// </summary>
        private K2SPList GetListTemplateCatalog(string siteURL)
        {
            using (Lists lists = new Lists(siteURL))
            {
                K2SPBaseType[] baseTypes = new K2SPBaseType[1] { K2SPBaseType.DocumentLibrary };
                K2SPListTemplateType[] listTemplateTypes = new K2SPListTemplateType[1] { K2SPListTemplateType.ListTemplateCatalog };
                return lists.GetListsOfTypes(baseTypes, true, false, false, listTemplateTypes, CredentialCache).GetValue(0) as K2SPList;
            }
        }

        private void OpenCreateNewSPObjectPage()
        {
            // List-creating types open the in-app create page. Every other type builds a page path
            // relative to the site and opens it in the external browser; a type whose path stays
            // empty opens nothing.
            string argument = "";
            K2SPList spList = null;
            K2Uri siteURL = new K2Uri(_siteURL.DesignTimeValue);
            string absoluteURL = siteURL.AbsoluteUri;
            switch (Type)
            {
                case BrowserType.AllLists:
                    OpenCreateNewListPage();
                    break;
                case BrowserType.ContentTypes:
                    // Without a parent list, the site-level content type page is opened. With one,
                    // the page that adds a content type to that list is opened, with the list
                    // named by its ID.
                    if (ParentValue == null || ParentValue == string.Empty)
                        argument = "/_layouts/ctypenew.aspx";
                    else
                        argument = "/_layouts/AddContentTypeToList.aspx?List=" + GetList(ParentValue).ID;
                    break;
                case BrowserType.DocumentLibraries:
                    OpenCreateNewListPage();
                    break;
                case BrowserType.Folders:
                case BrowserType.FoldersExcludingDocumentSets:
                    spList = GetList(ParentValue);
                    argument = GetFolderArgument(spList, siteURL);
                    break;
                case BrowserType.Holds:
                    // The placeholders in braces are replaced next with the list's parent web URL,
                    // its root folder URL and the formatted site URL.
                    argument = @"{RootFolderURL}/NewForm.aspx?RootFolder={ParentWebURL}/{RootFolderURL}&Source={WebTemplatesRootFolderURL}{RootFolderURL}%2FAllItems%2Easpx";
                    spList = GetList(ParentValue);
                    argument = argument.Replace("{ParentWebURL}", spList.ParentWebUrl).Replace("{RootFolderURL}", spList.RootFolderURL).Replace("{WebTemplatesRootFolderURL}", siteURL.FormatURI(true));
                    break;
                case BrowserType.Lists:
                    OpenCreateNewListPage();
                    break;
                case BrowserType.ListTemplates:
                    siteURL = new K2Uri(SiteURL.DesignTimeValue);
                    // A site at the server root has AbsolutePath "/" and keeps its full URI.
                    // Otherwise the path is removed, leaving only scheme and host, and the list
                    // template catalog is looked up at that root.
                    if (siteURL.AbsolutePath == "/")
                        absoluteURL = siteURL.AbsoluteUri;
                    else
                        absoluteURL = siteURL.AbsoluteUri.Replace(siteURL.AbsolutePath, "");
                    argument = @"/_layouts/Upload.aspx?List={ListTemplateListId}&RootFolder=%2F%5Fcatalogs%2Flt&Source={WebURL}%2FForms%2FAllItems%2Easpx";
                    spList = GetListTemplateCatalog(absoluteURL);
                    argument = argument.Replace("{ListTemplateListId}", spList.ID.ToString()).Replace("{WebURL}", absoluteURL + "/" + spList.RootFolderURL);
                    break;
                case BrowserType.PageLayouts:
                    argument = "/_layouts/NewPageLayout.aspx";
                    break;
                case BrowserType.UsersGroups:
                    argument = "/_layouts/people.aspx?MembershipGroupId=0&FilterField1=ContentType&FilterValue1=Person";
                    break;
                case BrowserType.WebParts:
                    argument = "_layouts/Upload.aspx?List={WebPartGalleryListId}&RootFolder=%2F%5Fcatalogs%2Fwp&Source={WebPartGalleryRootFolderURL}%2FForms%2FAllItems%2Easpx";
                    // Web parts are looked up and opened against SiteCollectionURL, not the site
                    // URL, with ParentValue naming the gallery list.
                    spList = GetList(SiteCollectionURL, ParentValue);
                    argument = argument.Replace("{WebPartGalleryListId}", spList.ID.ToString()).Replace("{WebPartGalleryRootFolderURL}", siteURL.FormatURI(true));
                    break;
                case BrowserType.WebTemplates:
                    // Only major versions 12 and 14 get a page. Any other version leaves the
                    // argument empty, so nothing is opened.
                    int counter = GetSPVersion().Major;
                    if (counter.Equals(12))
                    {
                        argument = "_layouts/Upload.aspx?List={WebTempatesListId}&RootFolder=%2F%5Fcatalogs%2Fwt&Source={WebTemplatesRootFolderURL}%2FForms%2FCommon%2Easpx";
                        spList = GetSiteTemplatesList();
                        argument = argument.Replace("{WebTempatesListId}", spList.ID.ToString()).Replace("{WebTemplatesRootFolderURL}", siteURL.FormatURI(true));
                    }
                    else if (counter.Equals(14))
                    {
                        argument = "_catalogs/solutions/Forms/AllItems.aspx";
                    }
                    break;
            }
            // WebParts pages open under SiteCollectionURL. All others open under absoluteURL,
            // which for ListTemplates is the server root computed above.
            if (argument != "")
            {
                switch (Type)
                {
                    case BrowserType.WebParts:
                        this.OpenIEBrowser(SiteCollectionURL, argument);
                        break;
                    default:
                        this.OpenIEBrowser(absoluteURL, argument);
                        break;
                }
            }
        }

        private Version GetSPVersion()
        {
            using (Sites site = new Sites(_siteURL.DesignTimeValue))
            {
                return site.GetSPVersion(_credentialCache);
            }
        }

        private string GetFolderArgument(K2SPList spList, K2Uri siteURL)
        {
            // Builds the URL for creating an item at the current folder level. RootFolder is the
            // server-relative path: parent web "/sites/a", root folder "Docs" and _backFolder
            // "Sub" give "/sites/a/Docs/Sub", which is then URL-encoded.
            string relativeURL = spList.ParentWebUrl;
            string arguementURL = "";
            // An empty parent web URL gets no slash, so the root folder URL stands alone.
            if (relativeURL.Length > 0)
                if (!relativeURL.EndsWith("/")) relativeURL += "/";
            relativeURL += spList.RootFolderURL;
            if (!string.IsNullOrEmpty(_backFolder))
                relativeURL += "/" + _backFolder;
            // Document libraries use the Forms/Upload.aspx page and other lists NewForm.aspx; both
            // return to the list's AllItems page.
            if (spList.BaseType == K2SPBaseType.DocumentLibrary)
                arguementURL = spList.RootFolderURL + "/Forms/Upload.aspx?RootFolder={ListURL}&Type=1&Source={FullListURL}/Forms/AllItems.aspx";
            else
                arguementURL = spList.RootFolderURL + "/NewForm.aspx?RootFolder={ListURL}&Type=1&Source={FullListURL}/AllItems.aspx";
            arguementURL = arguementURL.Replace("{ListURL}", HttpUtility.UrlEncode(relativeURL)).Replace("{FullListURL}", HttpUtility.UrlEncode(siteURL.FormatURI(true) + spList.RootFolderURL));
            return arguementURL;
        }

        private void CreateNewSPList()
        {
            // External lists are created from the chosen external content type. Every other
            // template type is mapped by name onto SPListTemplateType; Enum.Parse throws when the
            // name has no counterpart.
            using (Lists spList = new Lists(SiteURL.DesignTimeValue))
            {
                // A title that already exists shows an error, and nothing is created.
                if (spList.Exists(_page.ListTitle, CredentialCache))
                {
                    SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(
                        ModalWindowIconTypes.Error, BrowserResources.errorTitle, BrowserResources.errorListAlreadyExists,
                        ModalWindowButtonTypes.OK);
                }
                else if (_page.ListTemplateType == K2SPListTemplateType.ExternalCatalog)
                    spList.CreateExternalList(_page.ListTitle, _page.Description.Trim(), _page.ExternalContentType,
                    _page.AddToNavigation, _page.IsHidden, CredentialCache);
                else
                    spList.CreateList(_page.ListTitle, _page.Description.Trim(),
                    (SPListTemplateType)Enum.Parse(typeof(SPListTemplateType), _page.ListTemplateType.ToString()),
                    _page.AddToNavigation, _page.IsHidden, CredentialCache);
            }
            // Set even when the title already existed, so the refresh that follows selects the
            // list with that title.
            _currenSelectedItem = _page.ListTitle;
        }

        private void EnableObjectDeletion()
        {
            // Delete is offered by object-type tag for lists, libraries, form templates, folders,
            // page layouts and principals. Tags with no case, such as "contenttypegroup", leave
            // the button as it was.
            switch (_selectedRow["colSPObjectType"].ToString().ToLower())
            {
                case "list":
                    _deleteItem.IsEnabled = true;
                    break;
                case "documentlibrary":
                    _deleteItem.IsEnabled = true;
                    break;
                case "contenttype":
                    _deleteItem.IsEnabled = false;
                    break;
                case "formtemplate":
                    _deleteItem.IsEnabled = true;
                    break;
                case "webtemplate":
                    _deleteItem.IsEnabled = false;
                    break;
                case "doctemplate":
                    _deleteItem.IsEnabled = false;
                    break;
                case "documentconverter":
                    _deleteItem.IsEnabled = false;
                    break;
                case "folder":
                    _deleteItem.IsEnabled = true;
                    break;
                case "hold":
                    _deleteItem.IsEnabled = false;
                    break;
                case "listtemplate":
                    _deleteItem.IsEnabled = false;
                    break;
                case "pagelayout":
                    _deleteItem.IsEnabled = true;
                    break;
                case "principal":
                    _deleteItem.IsEnabled = true;
                    break;
                case "webpart":
                    _deleteItem.IsEnabled = false;
                    break;
            }
        }

        private void DeleteSPObject()
        {
            // Dispatches on the selected row's tag. The delete methods show and swallow their own
            // errors, and tags with an empty case do nothing.
            switch (_selectedRow["colSPObjectType"].ToString().ToLower())
            {
                case "list":
                    DeleteList(lvwItems.SelectedIndex);
                    break;
                case "documentlibrary":
                    DeleteList(lvwItems.SelectedIndex);
                    break;
                case "contenttype":
                    DeleteContentType(lvwItems.SelectedIndex);
                    break;
                case "formtemplate":
                    DeleteFormTemplate(lvwItems.SelectedIndex);
                    break;
                case "webtemplate":
                    break;
                case "doctemplate":
                    break;
                case "documentconverter":
                    break;
                case "folder":
                    DeleteFolder(lvwItems.SelectedIndex);
                    break;
                case "hold":
                    DeleteHold(lvwItems.SelectedIndex);
                    break;
                case "listtemplate":
                    break;
                case "pagelayout":
                    DeletePageLayout(lvwItems.SelectedIndex);
                    break;
                case "principal":
                    DeletePrincipal(lvwItems.SelectedIndex);
                    break;
                case "webpart":
                    break;
            }
        }

        private void UpdateSelectedItem(bool overrideSortColumnName)
        {
            // Clears the selection, then picks the type's first visible data column. With
            // overrideSortColumnName set, that column becomes _sortColumnName, which both sorts
            // the list and is matched against _currenSelectedItem. For Folders it is colTitle, so
            // reselection compares folder titles with the last segment of the stored path.
            lvwItems.SelectedIndex = -1;
            string sortField = "";
            switch (Type)
            {
                case BrowserType.AllLists:
                    sortField = "colTitle";
                    break;
                case BrowserType.ContentTypes:
                    sortField = "colName";
                    break;
                case BrowserType.DocumentTemplates:
                    sortField = "colName";
                    break;
                case BrowserType.DocumentConverters:
                    sortField = "colName";
                    break;
                case BrowserType.DocumentLibraries:
                    sortField = "colTitle";
                    break;
                case BrowserType.Folders:
                case BrowserType.FoldersExcludingDocumentSets:
                    sortField = "colTitle";
                    break;
                case BrowserType.FormTemplates:
                    sortField = "colName";
                    break;
                case BrowserType.Holds:
                    sortField = "colTitle";
                    break;
                case BrowserType.Lists:
                    sortField = "colTitle";
                    break;
                case BrowserType.ListTemplates:
                    sortField = "colName";
                    break;
                case BrowserType.PageLayouts:
                    sortField = "colTitle";
                    break;
                case BrowserType.UsersGroups:
                    sortField = "colName";
                    break;
                case BrowserType.SPGroups:
                    sortField = "colName";
                    break;
                case BrowserType.WebParts:
                    sortField = "colTitle";
                    break;
                case BrowserType.WebTemplates:
                    sortField = "colName";
                    break;
                case BrowserType.DocumentSets:
                    sortField = "colName";
                    break;
            }
            if (overrideSortColumnName)
                _sortColumnName = sortField;
            SortListView();
            SetSelectedItem(_sortColumnName, _currenSelectedItem);
        }

        private void SortListView()
        {
            // Sorts only while _sort is set and a column name is known. Each call flips
            // _sortDirection before applying it, so the resets to Descending elsewhere give an
            // ascending sort.
            if (_sort && _sortColumnName != string.Empty)
            {
                if (_sortDirection == ListSortDirection.Ascending)
                    _sortDirection = ListSortDirection.Descending;
                else
                    _sortDirection = ListSortDirection.Ascending;
                Shared.SetListViewSorting(lvwItems, _sortColumnName, _sortDirection);
            }
            _sort = false;
        }

        private void AcceptSelection(string spObject, object sender, ModalWindowButtonClickEventArgs e)
        {
            // The return values are computed and written to ResultField before the window closes
            // and OKClicked fires, so subscribers read the final values.
            this.SetTypeReturnValue(spObject);
            _modalWindow.Close();
            if (OKClicked != null)
                OKClicked.Invoke(sender, e);
        }

        #region Content Types

        public K2SPContentType SelectedContentType
        {
            get { return _selectedContentType; }
        }

        public K2SPContentType[] SelectedContentTypes
        {
            get { return _selectedContentTypes; }
        }

        private void ShowContentTypes()
        {
            // Flat list of every fetched content type. Create stays off here; it is enabled only
            // inside a group.
            GetContentTypes(_isRefresh);
            UpdateRibbonItems(BrowserResources.labelAdd, false, false, true);
            if (_contentTypes != null)
            {
                BuildContentTypeDataSet(lvwItems, _contentTypes);
            }
        }

        private void ShowContentTypes(string contentTypeGroup)
        {
            #region nullCheck

            // Fetches only when no group is named and nothing is cached; a named group relies on
            // the cached array.
            if (contentTypeGroup == string.Empty && _contentTypes == null)
            {
                GetContentTypes(true);  
            }

            #endregion

            #region FindContentTypeFromName

            // If _currenSelectedItem names a content type, that type's group replaces the
            // argument. Reopening the dialog on an existing value therefore shows the group that
            // contains it.
            foreach (K2SPContentType ct in _contentTypes)
            {
                if (ct.Name == _currenSelectedItem)
                {
                    contentTypeGroup = ct.Group;
                    break;
                }

            }
            List<K2SPContentType> contentTypes = new List<K2SPContentType>();

            #endregion

            _browserDT.Clear();
            UpdateRibbonItems(BrowserResources.labelCreate, true, false, true);
            // The group is added to the breadcrumb once; AddBreadCrumbItem skips it when it is
            // already there.
            AddBreadCrumbItem(contentTypeGroup);

            // Group names must match exactly, including case.
            foreach (K2SPContentType ct in _contentTypes)
            {
                if (ct.Group == contentTypeGroup)
                    contentTypes.Add(ct);
            }
            
            BuildContentTypeDataSet(lvwItems, contentTypes.ToArray());
            // The up button leads back to the group list. _folderUpItem exists here because
            // SetupRibbon builds it for ContentTypes.
            _folderUpItem.IsEnabled = true;
        }

        private void ShowContentTypeGroups()
        {
            // Top level of the content type view, with one row per distinct group. The up button
            // is off because there is no level above.
            GetContentTypes(_isRefresh);
            UpdateRibbonItems(BrowserResources.labelCreate, false, false, true);
            _folderUpItem.IsEnabled = false;
            if (_contentTypes != null)
            {
                BuildContentTypeGroupDataSet(lvwItems, _contentTypes);
            }
        }

        private void GetContentTypes(bool isRefresh)
        {
            // The flags are copied onto the Browser before every query, so the current ViewHidden
            // and inclusion settings apply.
            _browser.ShowCredentialPrompt = true;
            _browser.ShowHidden = ViewHidden;
            _browser.IncludeObjects = _includeObjects;
            _browser.IncludeCollections = _includeCollections;
            _browser.IncludeRootWebContentTypes = _includeRootWebContentTypes;
            // Refetches when nothing or an empty array is cached, on refresh, or after a site
            // change. The non-short-circuit | evaluates every operand but gives the same result as
            // ||.
            if ((_contentTypes == null || _contentTypes.Length == 0) | isRefresh | _newSiteURLGiven)
            {
                // With neither a parent list nor a group, the site's content types are fetched;
                // with a parent, that list's content types are fetched. With a group but no
                // parent, the cached array is kept.
                if (ParentValue == string.Empty && _selectedCTGroup == string.Empty)
                    _contentTypes = _browser.GetContentTypes();
                else if (ParentValue != string.Empty)
                    _contentTypes = _browser.GetContentTypes(ParentValue);
            }
        }

        private string[] GetContentTypeGroups(K2SPContentType[] contentTypes)
        {
            // Collects each distinct group once and sorts the names with the default culture-aware
            // comparer, so groups B, A, B give A, B.
            System.Collections.ArrayList groups = new System.Collections.ArrayList();
            foreach (K2SPContentType ct in contentTypes)
            {
                if (!groups.Contains(ct.Group))
                    groups.Add(ct.Group);
            }
            string[] groupsArray = new string[groups.Count];
            groups.Sort();
            groups.CopyTo(groupsArray);
            return groupsArray;
        }

        public void BuildContentTypeDataSet(ListView listView, K2SPContentType[] contentTypes)
        {
            BuildContentTypeDataSet(listView, contentTypes, BrowserType.ContentTypes);
        }

        public void BuildContentTypeDataSet(ListView listView, K2SPContentType[] contentTypes, BrowserType contentTypeBrowserType)
        {
            // Content type rows have no colSubFolderCount column, so CheckItemSelected accepts a
            // double-clicked content type instead of drilling down.
            _browserDT.Clear();
            GridView gridView = listView.View as GridView;
            General.ClearColumns(_browserDT, gridView);
            General.AddGridColumn(gridView, "Name", "colName", 200);
            General.AddGridColumn(gridView, "Parent", "colParent", 150);
            General.AddGridColumn(gridView, "Source", "colSourcce", 150);
            General.AddDataTableColumn(_browserDT, "colName");
            General.AddDataTableColumn(_browserDT, "colParent");
            General.AddDataTableColumn(_browserDT, "colSourcce");
            General.AddDataTableColumn(_browserDT, "colID");
            General.AddDataTableColumn(_browserDT, "colSPObjectType");
            if (contentTypes.Length == 0)
            {
                // An empty result shows one placeholder row, with document-set wording when this
                // view lists document sets.
                if (contentTypeBrowserType == BrowserType.DocumentSets)
                {
                    _browserDT.Rows.Add(AddNoDocumentSetsRow());
                }
                else
                {
                    _browserDT.Rows.Add(AddNoResultsRow());
                }
            }
            else
            {
                foreach (K2SPContentType da in contentTypes)
                {
                    DataRow row = _browserDT.NewRow();
                    row[0] = da.Name;
                    row[1] = da.ParentName;
                    row[2] = da.ParentWebTitle;
                    row[3] = da.ID;
                    row[4] = "contenttype";
                    _browserDT.Rows.Add(row);
                }
            }
        }

        public DataSet BuildContentTypeGroupDataSet(ListView listView, K2SPContentType[] contentTypes)
        {
            // Group rows reuse the generic column set; only the name is shown.
            GridView gridView = listView.View as GridView;
            InitializeGridAndDataSet(gridView, "Name", "colName", "colDescription", "colWorkflowEnabled", "colSubFolderCount", "colSPObjectType");
            string[] groups = GetContentTypeGroups(contentTypes);
            foreach (string ct in groups)
            {
                DataRow row = _browserDT.NewRow();
                row[0] = ct;
                row[1] = "";
                row[2] = "";
                // colSubFolderCount "1" makes CheckItemSelected treat a double-click as opening
                // the group. The "contenttypegroup" tag keeps OK disabled in the selection
                // handler.
                row[3] = "1";
                row[4] = "contenttypegroup";
                _browserDT.Rows.Add(row);
            }
            // Returns the shared DataSet that lvwItems is bound to, not a copy.
            return _browserDS;
        }

        private void GetSelectedContentType(int index)
        {
            // The primary value is the content type name and the secondary value its parent's
            // name.
            PrimaryReturnValue = _selectedRow["colName"].ToString();
            SecondaryReturnValue = _selectedRow["colParent"].ToString();
            if (ReturnSelectedObject)
            {
                // The object is looked up in _contentTypes by the row's colID. In Multiple or
                // Extended mode, every selected row is looked up by its column 3, which is colID.
                _selectedContentType = GetContentType(_selectedRow["colID"].ToString());
                if (SelectionMode == SelectionMode.Multiple || SelectionMode == SelectionMode.Extended)
                {
                    List<K2SPContentType> contentTypes = new List<K2SPContentType>(lvwItems.SelectedItems.Count);
                    foreach (DataRowView view in lvwItems.SelectedItems)
                    {
                        DataRow row = view.Row;
                        contentTypes.Add(GetContentType(row[3].ToString()));
                    }
                    _selectedContentTypes = contentTypes.ToArray();
                }
            }
        }

        private K2SPContentType GetContentType(string cTypeId)
        {
            // Linear search by exact ID; it returns null when no cached content type has that ID.
            foreach (K2SPContentType ct in _contentTypes)
            {
                if (cTypeId == ct.ID)
                    return ct;
            }
            return null;
        }

        /// <summary>
        /// The content type is found by the ID of the selected row. Failures are shown and
        /// swallowed, so the caller still refreshes.
        /// </summary>
        private void DeleteContentType(int index)
        {
            try
            {
                // If a list title was recorded by an earlier list selection, the content type is
                // removed from that list; otherwise it is removed from the site.
                _selectedContentType = GetContentType(_selectedRow["colID"].ToString());
                if (_selectedListTitle.Equals(string.Empty))
                    _browser.DeleteContentType(_selectedContentType.Name);
                else
                    _browser.DeleteContentType(_selectedListTitle, _selectedContentType.Name);
            }
            catch (Exception exp)
            {
                SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(WizardHost.WindowHandle,
                    ModalWindowIconTypes.Error, BrowserResources.errorTitle,
                    BrowserResources.errorDeletingObject, exp.Message, ModalWindowButtonTypes.OK);
            }
            finally
            {
                _selectedContentType = null;
            }
        }

        #endregion

        #region DocumentSets

        private void ShowDocumentSetContentTypes()
        {
            // Document set content types are fetched for ParentValue on every call, whatever the
            // refresh flag. The document-set placeholder is shown when there are none.
            GetDocumentSetContentTypes(_isRefresh);
            UpdateRibbonItems(BrowserResources.labelAdd, false, false, true);
            if (_contentTypes != null)
            {
                BuildContentTypeDataSet(lvwItems, _contentTypes, BrowserType.DocumentSets);
            }
        }

        private void GetDocumentSetContentTypes(bool isRefresh)
        {
            _browser.ShowCredentialPrompt = true;
            _browser.ShowHidden = ViewHidden;
            _browser.IncludeObjects = _includeObjects;
            _browser.IncludeCollections = _includeCollections;
            _contentTypes = _browser.GetDocumentSetContentTypes(ParentValue);
        }

        #endregion

        #region DocTemplates
        public K2SPDocTemplate SelectedDocTemplate
        {
            get { return _selectedDocTemplate; }
        }

        public void ShowDocTemplates()
        {
            // Document templates are read-only here: create shows the upload label but stays off,
            // and EnableObjectDeletion keeps delete off.
            GetDocTemplates(_isRefresh);
            UpdateRibbonItems(BrowserResources.labelUpload, false, false, true);
            if (_docTemplates != null)
            {
                BuildDocTemplatesDataSet(lvwItems, _docTemplates);
            }
        }

        private void GetDocTemplates(bool isRefresh)
        {
            _browser.ShowCredentialPrompt = true;
            _browser.ShowHidden = ViewHidden;
            _browser.IncludeObjects = _includeObjects;
            _browser.IncludeCollections = _includeCollections;
            // Cached after the first fetch, and refetched on refresh or after a site change.
            if (_docTemplates == null | isRefresh | _newSiteURLGiven)
                _docTemplates = _browser.GetDocTemplates(false);
        }

        public void BuildDocTemplatesDataSet(ListView listView, K2SPDocTemplate[] docTemplates)
        {
            GridView gridView = listView.View as GridView;
            InitializeGridAndDataSet(gridView, "Name", "Description", "colName", "colDescription", "colType", "colDefaultTemplate", "colSPObjectType");
            // An empty array leaves the table with no rows; this view adds no placeholder.
            foreach (K2SPDocTemplate da in docTemplates)
            {
                DataRow row = _browserDT.NewRow();
                row[0] = da.Name;
                row[1] = da.Description;
                row[2] = da.Type;
                row[3] = da.DefaultTemplate.ToString();
                row[4] = "doctemplate";
                _browserDT.Rows.Add(row);
            }
        }

        private void GetSelectedDocumentTemplate(int index)
        {
            PrimaryReturnValue = _selectedRow["colName"].ToString();
            SecondaryReturnValue = _selectedRow["colType"].ToString();
            if (ReturnSelectedObject)
            {
                // The first template with a matching name wins.
                foreach (K2SPDocTemplate template in _docTemplates)
                {
                    if (template.Name == PrimaryReturnValue)
                    {
                        _selectedDocTemplate = template;
                        break;
                    }
                }
            }
        }

        #endregion

        #region DocConverters
        public K2SPDocumentConverter SelectedDocumentConverter
        {
            get { return _selectedDocumentConverter; }
        }

        private void ShowDocumentConverters()
        {
            GetDocumentConverters(_isRefresh);
            // Create and delete start enabled here. Selecting a converter row then turns delete
            // off through EnableObjectDeletion.
            UpdateRibbonItems(BrowserResources.labelUpload, true, true, true);
            if (_docConverters != null)
            {
                BuildDocConvertersDataSet(lvwItems, _docConverters);
            }
        }

        private void GetDocumentConverters(bool isRefresh)
        {
            _browser.ShowCredentialPrompt = true;
            _browser.ShowHidden = ViewHidden;
            _browser.IncludeObjects = _includeObjects;
            _browser.IncludeCollections = _includeCollections;
            if (_docConverters == null | isRefresh | _newSiteURLGiven)
                _docConverters = _browser.GetDocumentConverters();
        }

        public void BuildDocConvertersDataSet(ListView listView, K2SPDocumentConverter[] docConverters)
        {
            GridView gridView = listView.View as GridView;
            // The display name is shown. The internal name is kept in the hidden colName column
            // and identifies the converter on selection.
            InitializeGridAndDataSet(gridView, "Name", "Type", "colDisplayName", "colType", "colName", "colEmpty", "colSPObjectType");
            if (docConverters.Length == 0)
            {
                _browserDT.Rows.Add(AddNoResultsRow());
            }
            else
            {
                foreach (K2SPDocumentConverter da in docConverters)
                {
                    DataRow row = _browserDT.NewRow();
                    row[0] = da.DisplayName;
                    row[1] = da.TypeName;
                    row[2] = da.Name;
                    row[3] = "";
                    row[4] = "documentconverter";
                    _browserDT.Rows.Add(row);
                }
            }
        }

        private void GetSelectedDocumentConverter(int index)
        {
            PrimaryReturnValue = _selectedRow["colDisplayName"].ToString();
            SecondaryReturnValue = _selectedRow["colName"].ToString();
            if (ReturnSelectedObject)
            {
                foreach (K2SPDocumentConverter dconverter in _docConverters)
                {
                    // Converters are matched by internal name, not display name, so two converters
                    // with the same display name stay distinct.
                    if (dconverter.Name == SecondaryReturnValue)
                    {
                        _selectedDocumentConverter = dconverter;
                        break;
                    }
                }
            }
        }

        #endregion

        #region DocumentLibraries
        public K2SPDocumentLibrary SelectedDocumentLibrary
        {
            get { return _selectedDocumentLibrary; }
        }

        public K2SPDocumentLibrary[] SelectedDocumentLibraries
        {
            get { return _selectedDocumentLibraries; }
        }

        private void ShowDocumentLibraries()
        {
            GetDocumentLibraries(_isRefresh);
            if (ListTemplateTypes != null)
            {
                // A filter of exactly the Pages template disables create; any other filter, or
                // none, allows it.
                if (ListTemplateTypes.Length.Equals(1) && ListTemplateTypes[0].Equals(K2SPListTemplateType.Pages))
                {
                    UpdateRibbonItems(BrowserResources.labelCreate, false, true, true);
                }
                else
                {
                    UpdateRibbonItems(BrowserResources.labelCreate, true, true, true);
                }
            }
            else
            {
                UpdateRibbonItems(BrowserResources.labelCreate, true, true, true);
            }

            if (_docLibs != null)
            {
                BuildDocLibDataSet(lvwItems, _docLibs);

            }
        }

        private void GetDocumentLibraries(bool isRefresh)
        {
            _browser.ShowCredentialPrompt = true;
            _browser.ShowHidden = ViewHidden;
            _browser.IncludeObjects = _includeObjects;
            _browser.IncludeCollections = _includeCollections;
            _browser.IncludeLongOperations = _includeLongOperations;
            // A changed template filter reaches this cache only through _isRefresh, which the
            // ListTemplateTypes setter raises when a different array is assigned.
            if (_docLibs == null || isRefresh || _newSiteURLGiven)
                _docLibs = _browser.GetDocumentLibraries(ListTemplateTypes);
        }

        public void BuildDocLibDataSet(ListView listView, K2SPDocumentLibrary[] docLibs)
        {
            GridView gridView = listView.View as GridView;
            InitializeGridAndDataSet(gridView, "Title", "Description", "colTitle", "colDescription", "colRootFolderURL", "colSubFolderCount", "colSPObjectType");
            if (docLibs.Length == 0)
            {
                _browserDT.Rows.Add(AddNoResultsRow());
            }
            else
            {
                foreach (K2SPList da in docLibs)
                {
                    DataRow row = _browserDT.NewRow();
                    row[0] = da.Title;
                    row[1] = da.Description;
                    row[2] = da.RootFolderURL;
                    row[3] = da.SubFolderCount.ToString();
                    row[4] = "documentlibrary";
                    _browserDT.Rows.Add(row);
                }
            }
        }

        private void GetSelectedDocumentLibraries(int index)
        {
            PrimaryReturnValue = _selectedRow["colTitle"].ToString();
            SecondaryReturnValue = _selectedRow["colRootFolderURL"].ToString();
            if (ReturnSelectedObject)
            {
                // The object is looked up by _selectedListTitle, which the selection handler sets
                // from the row's colTitle.
                _selectedDocumentLibrary = GetReturnDocLib();
            }
        }

        private K2SPDocumentLibrary GetReturnDocLib()
        {
            foreach (K2SPDocumentLibrary list in _docLibs)
            {
                // Matched by exact title; it returns null when no cached library has that title.
                if (list.Title == _selectedListTitle)
                    return list;
            }
            return null;
        }

        #endregion

        #region Folders
        public K2SPFolder SelectedFolder
        {
            get { return _selectedFolder; }
        }

        public K2SPFolder[] SelectedFolders
        {
            get { return _selectedFolders; }
        }

        private void ShowFolders(string relativeFolderURL)
        {
            // Unlike the cached kinds, folder listings are fetched on every call. The returned
            // count is not used here.
            int count = GetFolders(relativeFolderURL);
            UpdateRibbonItems(BrowserResources.labelCreate, true, true, true);
            BuildFolderDataSet(lvwItems, _folders);
        }

        private void ShowFoldersExcludingDocumentSets(string relativeFolderURL)
        {
            // Same as ShowFolders, but asks the Browser to leave document sets out of the listing.
            int count = GetFolders(relativeFolderURL, false);
            UpdateRibbonItems(BrowserResources.labelCreate, true, true, true);
            BuildFolderDataSet(lvwItems, _folders);
        }

        private int GetFolders(string relativeFolderURL)
        {
            _browser.ShowCredentialPrompt = true;
            _browser.ShowHidden = ViewHidden;
            _browser.IncludeObjects = _includeObjects;
            _browser.IncludeCollections = _includeCollections;
            _browser.IncludeLongOperations = _includeLongOperations;
            // Rows are cleared here rather than in BuildFolderDataSet, which only rebuilds the
            // columns.
            _browserDS.Tables[0].Rows.Clear();
            // Fetches the subfolders of relativeFolderURL inside the ParentValue list; an empty
            // path lists the list root.
            _folders = _browser.GetSubFolders(ParentValue, relativeFolderURL);
            return _folders.Length;
        }

        private int GetFolders(string relativeFolderURL, bool includeDocumentsSets)
        {
            _browser.ShowCredentialPrompt = true;
            _browser.ShowHidden = ViewHidden;
            _browser.IncludeObjects = _includeObjects;
            _browser.IncludeCollections = _includeCollections;
            _browserDS.Tables[0].Rows.Clear();
            _folders = _browser.GetSubFolders(ParentValue, relativeFolderURL, includeDocumentsSets);
            return _folders.Length;
        }

        public void BuildFolderDataSet(ListView listView, K2SPFolder[] folders)
        {
            GridView gridView = listView.View as GridView;
            General.ClearColumns(_browserDT, gridView);
            General.AddGridColumn(gridView, "Title", "colTitle", 200);
            General.AddGridColumn(gridView, "Relative URL", "colRelativeURL", 300);
            General.AddDataTableColumn(_browserDT, "colTitle");
            General.AddDataTableColumn(_browserDT, "colRelativeURL");
            General.AddDataTableColumn(_browserDT, "colRootFolderURL");
            General.AddDataTableColumn(_browserDT, "colSubFolderCount");
            General.AddDataTableColumn(_browserDT, "colSPObjectType");
            General.AddDataTableColumn(_browserDT, "colParentListTitle");
            if (folders.Length == 0)
            {
                _browserDT.Rows.Add(AddNoResultsRow());
            }
            else
            {
                foreach (K2SPFolder da in folders)
                {
                    DataRow row = _browserDT.NewRow();
                    row[0] = da.Name;
                    // colRelativeURL is the path below the list root, as GetFolderReturnValue
                    // computes it; the dialog returns it and navigates with it. colRootFolderURL
                    // keeps the full URL that identifies the folder object.
                    row[1] = GetFolderReturnValue(da.Url);
                    row[2] = da.Url;
                    // CheckItemSelected uses colSubFolderCount to decide whether a double-click
                    // opens the folder or accepts it.
                    row[3] = da.SubFolderCount.ToString();
                    row[4] = "folder";
                    row[5] = da.ParentListTitle;
                    _browserDT.Rows.Add(row);
                }
            }
            // The rebuilt list starts with no selection.
            listView.SelectedIndex = -1;
        }

        private void GetSelectedFolder(int index)
        {
            // The folder's parent list title is recorded so later list-scoped operations know
            // which list the folder belongs to.
            _selectedListTitle = _selectedRow["colParentListTitle"].ToString();
            PrimaryReturnValue = _selectedRow["colRelativeURL"].ToString();
            SecondaryReturnValue = _selectedRow["colRootFolderURL"].ToString();
            if (ReturnSelectedObject)
                _selectedFolder = GetFolder(_selectedRow["colRootFolderURL"].ToString());
        }

        private void DeleteFolder(int index)
        {
            try
            {
                // The folder object is found by its full URL among the current listing. A missing
                // match raises an exception, which the catch shows as a delete error.
                _selectedFolder = GetFolder(_selectedRow["colRootFolderURL"].ToString());
                _browser.DeleteListFolder(_selectedFolder.Url);
            }
            catch (Exception exp)
            {
                SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(WizardHost.WindowHandle,
                    ModalWindowIconTypes.Error, BrowserResources.errorTitle,
                    BrowserResources.errorDeletingObject, exp.Message, ModalWindowButtonTypes.OK);
            }
            finally
            {
                _selectedFolder = null;
            }
        }

        /// <summary>
        /// The folder with this URL, or null when none has it.
        /// </summary>
        private K2SPFolder GetFolder(string url)
        {
            return Array.Find(_folders, f => f.Url == url);
        }

        private K2SPFolder GetFolder()
        {
            foreach (K2SPFolder folder in _folders)
            {
                // Matches by substring, returning the first folder whose URL contains
                // _currenSelectedItem. An empty value matches the first folder.
                if (folder.Url.IndexOf(_currenSelectedItem) > -1)
                    return folder;
            }
            return null;
        }

        #endregion

        #region FormTemplates
        public K2SPFormTemplate SelectedFormTemplate
        {
            get { return _selectedFormTemplate; }
        }

        public K2SPFormTemplate[] SelectedFormTemplates
        {
            get { return _selectedFormTemplates; }
        }

        private void ShowFormTemplates()
        {
            // Form templates can be uploaded, and deleted once selected.
            GetFormTemplates(_isRefresh);
            UpdateRibbonItems(BrowserResources.labelUpload, true, true, true);
            if (_formTemplates != null)
            {
                BuildFormTemplatesDataSet(lvwItems, _formTemplates);
            }
        }

        private void GetFormTemplates(bool isRefresh)
        {
            _browser.ShowCredentialPrompt = true;
            _browser.ShowHidden = ViewHidden;
            _browser.IncludeObjects = _includeObjects;
            _browser.IncludeCollections = _includeCollections;
            if (_formTemplates == null | isRefresh | _newSiteURLGiven)
                _formTemplates = _browser.GetFormTemplates();
        }

        public void BuildFormTemplatesDataSet(ListView listView, K2SPFormTemplate[] formTemplates)
        {
            GridView gridView = listView.View as GridView;
            // A sixth column, colURN, holds the form ID that identifies the template.
            InitializeGridAndDataSet(gridView, "Name", "Description", "colName", "colDescription", "colWorkflowEnabled", "colSubFolderCount", "colSPObjectType", "colURN");
            if (formTemplates.Length == 0)
            {
                _browserDT.Rows.Add(AddNoResultsRow());
            }
            else
            {
                foreach (K2SPFormTemplate da in formTemplates)
                {
                    DataRow row = _browserDT.NewRow();
                    row[0] = da.DisplayName;
                    row[1] = da.Description;
                    row[2] = da.WorkflowEnabled;
                    row[3] = "0";
                    row[4] = "formtemplate";
                    row[5] = da.FormId;
                    _browserDT.Rows.Add(row);
                }
            }
        }

        private void GetSelectedFormTemplates(int index)
        {
            PrimaryReturnValue = _selectedRow["colName"].ToString();
            // The secondary value is the form ID from colURN, which GetFormTempalte also uses for
            // its lookup.
            SecondaryReturnValue = _selectedRow["colURN"].ToString();
            if (ReturnSelectedObject)
                _selectedFormTemplate = GetFormTempalte();
        }

        public void DeleteFormTemplate(int index)
        {
            try
            {
                _selectedFormTemplate = GetFormTempalte();
                // Deletion goes by the template's Name, found through the form ID of the selected
                // row.
                _browser.DeleteFormTemplate(_selectedFormTemplate.Name);
            }
            catch (Exception exp)
            {
                SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(WizardHost.WindowHandle,
                    ModalWindowIconTypes.Error, BrowserResources.errorTitle,
                    BrowserResources.errorDeletingObject, exp.Message, ModalWindowButtonTypes.OK);
            }
            finally
            {
                _selectedFormTemplate = null;
            }
        }

        private K2SPFormTemplate GetFormTempalte()
        {
            foreach (K2SPFormTemplate ftemplate in _formTemplates)
            {
                // Converts the form ID to text and compares it with the text in the selected row's
                // colURN cell; returns null when none matches.
                if (Convert.ToString(ftemplate.FormId) == _selectedRow["colURN"].ToString())
                    return ftemplate;
            }
            return null;
        }

        #endregion

        #region Holds
        public K2SPListItem SelectedHold
        {
            get { return _selectedHold; }
        }

        public K2SPListItem[] SelectedHolds
        {
            get { return _selectedHolds; }
        }

        private void ShowHolds()
        {
            GetHolds(_isRefresh);
            UpdateRibbonItems(BrowserResources.labelCreate, true, false, true);
            if (_holds != null)
            {
                BuildHoldsDataSet(lvwItems, _holds);
            }
        }

        private void GetHolds(bool isRefresh)
        {
            _browser.ShowCredentialPrompt = true;
            _browser.ShowHidden = ViewHidden;
            _browser.IncludeObjects = _includeObjects;
            _browser.IncludeCollections = _includeCollections;
            // GetRecordHolds receives the IncludeHoldsPendingRelease setting.
            if (_holds == null | isRefresh | _newSiteURLGiven)
                _holds = _browser.GetRecordHolds(_includeHoldsPendingRelease);
        }

        public void BuildHoldsDataSet(ListView listView, K2SPListItem[] holds)
        {
            GridView gridView = listView.View as GridView;
            General.ClearColumns(_browserDT, gridView);
            General.AddGridColumn(gridView, "Title", "colTitle", 200);
            General.AddGridColumn(gridView, "Item Id", "colItemId", 150);
            General.AddGridColumn(gridView, "Description", "colDescription", 200);
            General.AddDataTableColumn(_browserDT, "colTitle");
            General.AddDataTableColumn(_browserDT, "colItemId");
            General.AddDataTableColumn(_browserDT, "colDescription");
            General.AddDataTableColumn(_browserDT, "colEmpty");
            General.AddDataTableColumn(_browserDT, "colSPObjectType");
            if (holds.Length == 0)
            {
                _browserDT.Rows.Add(AddNoResultsRow());
            }
            else
            {
                foreach (K2SPListItem da in holds)
                {
                    DataRow row = _browserDT.NewRow();
                    row[0] = da.Title;
                    // The item ID is shown and returned as text, and GetHold compares against that
                    // same text.
                    row[1] = da.ID.ToString();
                    row[2] = da.Description;
                    row[3] = "";
                    row[4] = "hold";
                    _browserDT.Rows.Add(row);
                }
            }
        }

        private void GetSelectedHolds(int index)
        {
            // The primary value is the hold's item ID and the secondary value its title.
            PrimaryReturnValue = _selectedRow["colItemId"].ToString();
            SecondaryReturnValue = _selectedRow["colTitle"].ToString();
            if (ReturnSelectedObject)
                _selectedHold = GetHold();
        }

        private void DeleteHold(int index)
        {
            try
            {
                string holdsListname = _browser.GetHoldsList().Title;
                _selectedHold = GetHold();
            }
            catch (Exception exp)
            {
                SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(WizardHost.WindowHandle,
                    ModalWindowIconTypes.Error, BrowserResources.errorTitle,
                    BrowserResources.errorDeletingObject, exp.Message, ModalWindowButtonTypes.OK);
            }
            finally
            {
                _selectedHold = null;
            }
        }

        private K2SPListItem GetHold()
        {
            foreach (K2SPListItem hold in _holds)
            {
                // Relies on PrimaryReturnValue already holding the selected item ID, which
                // GetSelectedHolds sets first.
                if (hold.ID.ToString() == PrimaryReturnValue)
                    return hold;
            }
            return null;
        }

        #endregion

        #region Lists
        public K2SPList SelectedList
        {
            get { return _selectedList; }
        }

        public K2SPList[] SelectedLists
        {
            get { return _selectedLists; }
        }

        private void ShowLists()
        {
            GetLists();
            UpdateRibbonItems(BrowserResources.labelCreate, true, true, true);

            //Filter out external lists if required
            if (_excludeExternalLists)
            {
                List<K2SPList> filteredLists = new List<K2SPList>();
                // External lists are removed from the cached array itself, so later views built
                // from the same cache stay filtered.
                foreach (K2SPList list in _lists)
                {
                    if (list.BaseTemplate != K2SPListTemplateType.ExternalCatalog)
                        filteredLists.Add(list);
                }
                _lists = filteredLists.ToArray();
            }

            // The table is built when lists are cached or the site changed.
            if (_lists != null || _newSiteURLGiven)
            {
                BuildListDataSet(lvwItems, _lists);
            }
        }

        private void GetLists()
        {
            _browser.ShowCredentialPrompt = true;
            _browser.ShowHidden = ViewHidden;
            _browser.IncludeObjects = _includeObjects;
            _browser.IncludeCollections = _includeCollections;
            _browser.IncludeLongOperations = _includeLongOperations;
            if (_lists == null || _isRefresh || _newSiteURLGiven)
            {
                // AllLists fetches every list, and Lists fetches the base types chosen in
                // GetListsOfTypes. Any other type leaves _lists untouched.
                if (Type == BrowserType.AllLists)
                    _lists = GetAllLists();
                if (Type == BrowserType.Lists)
                    _lists = GetListsOfTypes();
            }
        }

        private K2SPList[] GetAllLists()
        {
            return _browser.GetAllLists();
        }

        private K2SPList[] GetListsOfTypes()
        {
            // Generic lists, discussion boards, surveys and issue lists; document libraries are
            // not among them.
            K2SPBaseType[] baseTypes = new K2SPBaseType[]{K2SPBaseType.GenericList, K2SPBaseType.DiscussionBoard, 
                                                            K2SPBaseType.Survey, K2SPBaseType.Issue};
            // A missing or empty template filter is passed as null, not as an empty array.
            if (ListTemplateTypes == null || ListTemplateTypes.Length == 0)
            {
                return _browser.GetLists(baseTypes, null);
            }
            else
            {
                return _browser.GetLists(baseTypes, ListTemplateTypes);
            }
        }

        public void BuildListDataSet(ListView listView, K2SPList[] lists)
        {
            GridView gridView = listView.View as GridView;
            InitializeGridAndDataSet(gridView, "Title", "Description", "colTitle", "colDescription", "colRootFolderURL", "colSubFolderCount", "colSPObjectType");
            if (lists.Length == 0)
            {
                _browserDT.Rows.Add(AddNoResultsRow());
            }
            else
            {
                foreach (K2SPList da in lists)
                {
                    DataRow row = _browserDT.NewRow();
                    row[0] = da.Title;
                    row[1] = da.Description;
                    row[2] = da.RootFolderURL;
                    row[3] = da.SubFolderCount.ToString();
                    // Rows are tagged "list" for AllLists too, so any library shown there is
                    // handled as a list.
                    row[4] = "list";
                    _browserDT.Rows.Add(row);
                }
            }
        }

        private void GetSelectedLists(int index)
        {
            PrimaryReturnValue = _selectedRow["colTitle"].ToString();
            SecondaryReturnValue = _selectedRow["colRootFolderURL"].ToString();
            if (ReturnSelectedObject)
            {
                // For DocumentLibraries, the object comes from the library cache by
                // _selectedListTitle; otherwise it comes from _lists by the returned title.
                if (Type == BrowserType.DocumentLibraries)
                    _selectedList = this.GetReturnDocLib();
                else
                    _selectedList = this.GetReturnList();
            }
        }

        public void DeleteList(int index)
        {
            try
            {
                // The selection getter runs first and fills PrimaryReturnValue with the row's
                // title, which DeleteList then receives. This overwrites the return values with
                // those of the row being deleted.
                if (Type == BrowserType.DocumentLibraries)
                    GetSelectedDocumentLibraries(index);
                else
                    GetSelectedLists(index);
                _browser.DeleteList(PrimaryReturnValue);
            }
            catch (Exception exp)
            {
                SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(WizardHost.WindowHandle,
                    ModalWindowIconTypes.Error, BrowserResources.errorTitle,
                    BrowserResources.errorDeletingObject, exp.Message, ModalWindowButtonTypes.OK);
            }
            finally
            {
                _selectedList = null;
            }
        }

        private K2SPList GetReturnList()
        {
            foreach (K2SPList list in _lists)
            {
                // Returns the first list whose title equals the returned title, or null when none
                // does.
                if (list.Title == PrimaryReturnValue)
                    return list;
            }
            return null;
        }

        #endregion

        #region ListTemplates

        public K2SPListTemplate SelectedListTemplate
        {
            get { return _selectedListTemplate; }
        }

        public void ShowListTemplates()
        {
            GetListTemplates(_isRefresh);
            // Templates can be uploaded but not deleted.
            UpdateRibbonItems(BrowserResources.labelUpload, true, false, true);
            if (_listTemplates != null)
            {
                BuildListTemplatesDataSet(lvwItems, _listTemplates);
            }
        }

        private void GetListTemplates(bool isRefresh)
        {
            _browser.ShowCredentialPrompt = true;
            _browser.ShowHidden = ViewHidden;
            _browser.IncludeObjects = _includeObjects;
            _browser.IncludeCollections = _includeCollections;
            if (_listTemplates == null | isRefresh | _newSiteURLGiven)
                _listTemplates = _browser.GetListtemplates(false);
        }

        public void BuildListTemplatesDataSet(ListView listView, K2SPListTemplate[] listTemplates)
        {
            GridView gridView = listView.View as GridView;
            InitializeGridAndDataSet(gridView, "Name", "Description", "colName", "colDescription", "colInternalName", "colIsCustomTemplate", "colSPObjectType", "colType");
            // Only templates whose type name also exists in SPListTemplateType are kept. With
            // ListBaseType Unused, any type except Unknown passes; otherwise the template's base
            // type must equal ListBaseType, so DocumentLibrary keeps only library templates.
            _filteredListTemplates.Clear();
            foreach (K2SPListTemplate da in listTemplates)
            {
                K2SPBaseType bType = da.BaseType;
                if (Enum.IsDefined(typeof(SPListTemplateType), da.Type.ToString()))
                {
                    if (ListBaseType == K2SPBaseType.Unused && da.Type != K2SPListTemplateType.Unknown)
                    {
                        _filteredListTemplates.Add(da);
                        continue;
                    }
                    if (da.BaseType == ListBaseType)
                        _filteredListTemplates.Add(da);
                }
            }
            foreach (K2SPListTemplate da in _filteredListTemplates)
            {
                DataRow row = _browserDT.NewRow();
                row[0] = da.Name;
                row[1] = da.Description;
                row[2] = da.InternalName;
                row[3] = da.IsCustomTemplate.ToString();
                row[4] = "listtemplate";
                // colType keeps the template type, which is returned as the secondary value.
                row[5] = da.Type;
                _browserDT.Rows.Add(row);
            }
        }

        private void GetSelectedListTemplates(int index)
        {
            PrimaryReturnValue = _selectedRow["colName"].ToString();
            SecondaryReturnValue = _selectedRow["colType"].ToString();
            if (ReturnSelectedObject)
            {
                // The first template with a matching name wins.
                foreach (K2SPListTemplate template in _listTemplates)
                {
                    if (template.Name == PrimaryReturnValue)
                    {
                        _selectedListTemplate = template;
                        break;
                    }
                }
            }
        }

        #endregion

        #region PageLayouts
        public K2SPPageLayout SelectedPageLayout
        {
            get { return _selectedPageLayout; }
        }

        public K2SPPageLayout[] SelectedPageLayouts
        {
            get { return _selectedPageLayouts; }
        }

        private void ShowPageLayouts()
        {
            GetPageLayouts(_isRefresh);
            UpdateRibbonItems(BrowserResources.labelCreate, true, true, true);
            if (_pageLayouts != null || _newSiteURLGiven)
            {
                BuildPageLayoutsDataSet(lvwItems, _pageLayouts);
            }
        }

        private void GetPageLayouts(bool isRefresh)
        {
            _browser.ShowCredentialPrompt = true;
            _browser.ShowHidden = ViewHidden;
            _browser.IncludeObjects = _includeObjects;
            _browser.IncludeCollections = _includeCollections;
            // Cached after the first fetch, and refetched on refresh or after a site change.
            if (_pageLayouts == null | isRefresh | _newSiteURLGiven)
                _pageLayouts = _browser.GetPageLayouts();
        }

        public void BuildPageLayoutsDataSet(ListView listView, K2SPPageLayout[] pageLayouts)
        {
            GridView gridView = listView.View as GridView;
            // colName keeps the layout's internal name, which is returned as the secondary value.
            InitializeGridAndDataSet(gridView, "Title", "Description", "colTitle", "colDescription", "colName", "colEmpty", "colSPObjectType");
            foreach (K2SPPageLayout da in pageLayouts)
            {
                DataRow row = _browserDT.NewRow();
                row[0] = da.Title;
                row[1] = da.Description;
                row[2] = da.Name;
                row[3] = "";
                // The tag is written in mixed case. Every reader lowercases it, so it is handled
                // as "pagelayout".
                row[4] = "PageLayout";
                _browserDT.Rows.Add(row);
            }
        }

        private void GetSelectedPageLayouts(int index)
        {
            PrimaryReturnValue = _selectedRow["colTitle"].ToString();
            SecondaryReturnValue = _selectedRow["colName"].ToString();
            if (ReturnSelectedObject)
            {
                _selectedPageLayout = GetPageLayout();
            }
        }

        public void DeletePageLayout(int index)
        {
            try
            {
                _selectedPageLayout = GetPageLayout();
            }
            catch (Exception exp)
            {
                SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(WizardHost.WindowHandle,
                    BrowserResources.errorTitle, BrowserResources.errorDeletingObject,
                    exp.Message, ModalWindowButtonTypes.OK);
            }
            finally
            {
                _selectedPageLayout = null;
            }
        }

        private K2SPPageLayout GetPageLayout()
        {
            foreach (K2SPPageLayout player in _pageLayouts)
            {
                // Returns the first page layout whose title matches the primary return value, or
                // null when none does.
                if (player.Title == PrimaryReturnValue)
                    return player;
            }
            return null;
        }

        #endregion

        #region Users and Roles

        public K2SPPrincipal SelectedPrincipal
        {
            get { return _selectedPrincipal; }
        }

        public K2SPPrincipal[] SelectedPrincipals
        {
            get { return _selectedPrincipals; }
        }

        private void ShowUsersAndGroups()
        {
            GetUsersAndGroups(_isRefresh);
            // Principals cannot be created from here, but delete is offered.
            UpdateRibbonItems(BrowserResources.labelCreate, false, true, true);
            if (_usersGroups != null)
            {
                BuildUsersGroupsDataSet(lvwItems, _usersGroups);
            }
        }

        private void GetUsersAndGroups(bool isRefresh)
        {
            _browser.ShowCredentialPrompt = true;
            _browser.ShowHidden = ViewHidden;
            _browser.IncludeObjects = _includeObjects;
            _browser.IncludeCollections = _includeCollections;
            if (_usersGroups == null | isRefresh | _newSiteURLGiven)
            {
                // UsersGroups without a parent fetches principals filtered by PrincipalFilter, and
                // with a parent fetches those of ParentValue. SPGroups fetches SharePoint groups.
                if (Type == BrowserType.UsersGroups)
                {
                    if (ParentValue == string.Empty)
                        _usersGroups = _browser.GetPrincipals(_principalFilter);
                    else
                        _usersGroups = _browser.GetPrincipals(ParentValue);
                }
                else
                {
                    _usersGroups = _browser.GetSPGroups();
                }
                // The two built-in tokens go ahead of the fetched principals, so 5 fetched
                // principals become 7, with [Originator] first. This runs only inside a fetch, so
                // the tokens are never added twice to a cached array.
                if (ShowK2BuiltInUsers)
                {
                    List<K2SPPrincipal> finalPrincipals = new List<K2SPPrincipal>(_usersGroups.Length + 3);
                    finalPrincipals.Add(AddK2SPUser("[Originator]"));
                    finalPrincipals.Add(AddK2SPUser("[Destination Users]"));
                    finalPrincipals.AddRange(_usersGroups);
                    _usersGroups = finalPrincipals.ToArray();
                }
            }
        }

        public DataSet BuildUsersGroupsDataSet(ListView listView, K2SPPrincipal[] usersGroups)
        {
            GridView gridView = listView.View as GridView;
            // colLoginName identifies the principal on selection and deletion; colType holds the
            // principal type as text.
            InitializeGridAndDataSet(gridView, "Name", "Description", "colName", "colDescription", "colLoginName", "colType", "colSPObjectType");
            foreach (K2SPPrincipal Group in usersGroups)
            {
                DataRow row = _browserDT.NewRow();
                row[0] = Group.Name;
                row[1] = Group.Description;
                row[2] = Group.LoginName;
                row[3] = Group.Type.ToString();
                row[4] = "principal";
                _browserDT.Rows.Add(row);
            }
            return _browserDS;
        }

        private void GetSelectedPrincipals(int index)
        {
            PrimaryReturnValue = _selectedRow["colName"].ToString();
            // The primary value is the display name and the secondary value the login name.
            SecondaryReturnValue = _selectedRow["colLoginName"].ToString();
            if (ReturnSelectedObject)
            {
                // Lookups go by login name. In Multiple or Extended mode, each selected row is
                // looked up by its column 2, which is colLoginName.
                _selectedPrincipal = GetPrinicpal(_selectedRow["colLoginName"].ToString());
                if (SelectionMode == SelectionMode.Multiple || SelectionMode == SelectionMode.Extended)
                {
                    List<K2SPPrincipal> principals = new List<K2SPPrincipal>(lvwItems.SelectedItems.Count);
                    foreach (DataRowView view in lvwItems.SelectedItems)
                    {
                        DataRow row = view.Row;
                        principals.Add(GetPrinicpal(row[2].ToString()));
                    }
                    _selectedPrincipals = principals.ToArray();
                }
            }
        }

        private K2SPPrincipal GetPrinicpal(string userFQN)
        {
            foreach (K2SPPrincipal user in _usersGroups)
            {
                // Returns the first principal with an exactly equal login name, or null when none
                // has it.
                if (userFQN == user.LoginName)
                    return user;
            }
            return null;
        }

        /// <summary>
        /// The principal is looked up in _usersGroups by the login name of the selected row.
        /// </summary>
        public void DeletePrincipal(int index)
        {
            try
            {
                // Deletion goes through a UsersGroups client for the site, which is disposed after
                // the call, using the login name of the principal found.
                using (UsersGroups ug = new UsersGroups(SiteURL.DesignTimeValue))
                {
                    _selectedPrincipal = GetPrinicpal(_selectedRow["colLoginName"].ToString());
                    ug.DeletePrincipal(_selectedPrincipal.LoginName, CredentialCache);
                }
            }
            catch (Exception exp)
            {
                SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(WizardHost.WindowHandle,
                    ModalWindowIconTypes.Error, BrowserResources.errorTitle,
                    BrowserResources.errorDeletingObject, exp.Message, ModalWindowButtonTypes.OK);
            }
            finally
            {
                _selectedPrincipal = null;
            }
        }

        #endregion

        #region WebParts
        public K2SPListItem SelectedWebPart
        {
            get { return _selectedWebPart; }
        }

        public void ShowWebParts()
        {
            GetWebParts(_isRefresh);
            UpdateRibbonItems(BrowserResources.labelCreate, true, true, true);
            if (_webParts != null)
            {
                BuildWebPartssDataSet(lvwItems, _webParts);
            }
        }

        private void GetWebParts(bool isRefresh)
        {
            _browser.ShowCredentialPrompt = true;
            _browser.ShowHidden = ViewHidden;
            _browser.IncludeObjects = _includeObjects;
            _browser.IncludeCollections = _includeCollections;
            if (_webParts == null | isRefresh | _newSiteURLGiven)
                _webParts = _browser.GetWebParts();
        }

        public void BuildWebPartssDataSet(ListView listView, K2SPListItem[] webParts)
        {
            GridView gridView = listView.View as GridView;
            // The item URL is visible and is also copied into hidden column 3.
            InitializeGridAndDataSet(gridView, "Title", "Item URL", "colTitle", "colURL", "colName", "", "colSPObjectType");
            foreach (K2SPListItem da in webParts)
            {
                DataRow row = _browserDT.NewRow();
                row[0] = da.Title;
                row[1] = da.Url;
                row[2] = da.Name;
                row[3] = da.Url;
                row[4] = "webpart";
                _browserDT.Rows.Add(row);
            }
        }

        private void GetSelectedWebParts(int index)
        {
            PrimaryReturnValue = _selectedRow["colTitle"].ToString();
            // The primary value is the title and the secondary value the item URL; the object is
            // found by title.
            SecondaryReturnValue = _selectedRow["colURL"].ToString();
            if (ReturnSelectedObject)
            {
                foreach (K2SPListItem item in _webParts)
                {
                    if (item.Title == PrimaryReturnValue)
                    {
                        _selectedWebPart = item;
                        break;
                    }
                }
            }
        }

        #endregion

        #region WebTemplates

        public K2SPWebTemplate SelectedWebtemplate
        {
            get { return _selectedWebTemplate; }
        }

        public void ShowWebTemplates()
        {
            GetWebTemplates(_isRefresh);
            UpdateRibbonItems(BrowserResources.labelUpload, true, false, true);
            if (_webTemplates != null)
            {
                BuildWebTemplatesDataSet(lvwItems, _webTemplates);
            }
        }

        private void GetWebTemplates(bool isRefresh)
        {
            _browser.ShowCredentialPrompt = true;
            _browser.ShowHidden = ViewHidden;
            _browser.IncludeObjects = _includeObjects;
            _browser.IncludeCollections = _includeCollections;
            if (_webTemplates == null | isRefresh | _newSiteURLGiven)
                _webTemplates = _browser.GetWebTemplates();
        }

        public void BuildWebTemplatesDataSet(ListView listView, K2SPWebTemplate[] webTemplates)
        {
            GridView gridView = listView.View as GridView;
            // The title is shown under Name. The internal name is kept in colName and returned as
            // the secondary value.
            InitializeGridAndDataSet(gridView, "Name", "Description", "colTitle", "colDescription", "colName", "colIsCustomTemplate", "colSPObjectType");
            foreach (K2SPWebTemplate da in webTemplates)
            {
                DataRow row = _browserDT.NewRow();
                row[0] = da.Title;
                row[1] = da.Description;
                row[2] = da.Name;
                row[3] = da.IsCustomTemplate.ToString();
                row[4] = "webtemplate";
                _browserDT.Rows.Add(row);
            }
        }

        private void GetSelectedWebTemplates(int index)
        {
            PrimaryReturnValue = _selectedRow["colTitle"].ToString();
            SecondaryReturnValue = _selectedRow["colName"].ToString();
            if (ReturnSelectedObject)
            {
                foreach (K2SPWebTemplate webtemplate in _webTemplates)
                {
                    // The first web template whose title matches wins.
                    if (webtemplate.Title == PrimaryReturnValue)
                    {
                        _selectedWebTemplate = webtemplate;
                        break;
                    }
                }
            }
        }

        #endregion

        #endregion

        #region Events
        /// <summary>
        /// Raised before the window closes.
        /// </summary>
        public event EventHandler CancelClicked;
        /// <summary>
        /// Raised from AcceptSelection after the return values and ResultField are set.
        /// </summary>
        public event EventHandler OKClicked;
        #endregion

        #region Properties

        public ResManager ResMngr
        {
            get
            {
                // Created on first use for the browser's resource set, and disposed in Dispose.
                if (_resMngr == null)
                {
                    _resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.Browser.BrowserResources");
                }
                return _resMngr;
            }
        }

        private CultureInfo CI
        {
            get { return CultureInfo.CurrentUICulture; }
        }

        public IWizardHostService WizardHost
        {
            get { return _wizardHost; }
            set { _wizardHost = value; }
        }

        public K2Field SiteURL
        {
            get
            {
                // The first read creates an empty field tied to the current wizard's definition.
                if (_siteURL == null)
                {
                    _siteURL = new K2Field(WizardHost.CurrentWizard.Definition);
                }
                return _siteURL;
            }
            set
            {
                // Assigning a URL that differs from the last one flags a site change, and
                // assigning the same value clears the flag. The first assignment of any non-empty
                // URL counts as a change, because _currenSiteURL starts empty.
                if (_currenSiteURL != value.DesignTimeValue)
                {
                    _newSiteURLGiven = true;
                }
                else
                {
                    _newSiteURLGiven = false;
                }
                _currenSiteURL = value.DesignTimeValue;
                _siteURL = value;
            }
        }

        public BrowserType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public string ParentValue
        {
            get { return _parentValue; }
            set { _parentValue = value; }
        }

        public K2TextBox ResultField
        {
            get { return _resultField; }
            set { _resultField = value; }
        }

        public string PrimaryReturnValue
        {
            get { return _primaryReturnValue; }
            set { _primaryReturnValue = value; }
        }

        public string SecondaryReturnValue
        {
            get { return _secondaryReturnValue; }
            set { _secondaryReturnValue = value; }
        }

        public K2SPListTemplateType[] ExcludeListTemplateTypes
        {
            get { return _excludeListTemplateTypes; }
            set { _excludeListTemplateTypes = value; }
        }

        public K2SPBaseType ListBaseType
        {
            get { return _listBaseType; }
            set { _listBaseType = value; }
        }

        public K2SPListTemplateType[] ListTemplateTypes
        {
            get { return _listTemplateTypes; }
            set
            {
                // Array Equals compares references, so assigning a new array with the same
                // contents still forces a refresh. The first assignment never does, because
                // _currentTypes starts null.
                if (_currentTypes != null)
                {
                    if (!_currentTypes.Equals(value))
                        this._isRefresh = true;
                }
                this._currentTypes = value;
                _listTemplateTypes = value;
            }
        }

        public bool ViewHidden
        {
            get { return _viewHidden; }
            set { _viewHidden = value; }
        }

        public bool ReturnSelectedObject
        {
            get { return _returnSelectedObject; }
            set { _returnSelectedObject = value; }
        }

        public bool ShowK2BuiltInUsers
        {
            get { return _showK2BuiltInUsers; }
            set { _showK2BuiltInUsers = value; }
        }

        public K2SPPrincipalType PrincipalFilter
        {
            get { return _principalFilter; }
            set { _principalFilter = value; }
        }

        public bool IncludeCollections
        {
            get { return _includeCollections; }
            set { _includeCollections = value; }
        }

        public bool IncludeObjects
        {
            get { return _includeObjects; }
            set { _includeObjects = value; }
        }

        public bool IncludeLongOperations
        {
            get { return _includeLongOperations; }
            set { _includeLongOperations = value; }
        }

        public bool IncludeRootWebContentTypes
        {
            get { return _includeRootWebContentTypes; }
            set { _includeRootWebContentTypes = value; }
        }

        /// <summary>
        /// Write-only; GetHolds is the only reader of the value.
        /// </summary>
        public bool IncludeHoldsPendingRelease
        {
            set { _includeHoldsPendingRelease = value; }
        }

        public SelectionMode SelectionMode
        {
            get { return _selectionMode; }
            set { _selectionMode = value; }
        }

        /// <summary>
        /// InitializeBrowser copies it into a new Browser, and it is passed directly to the list,
        /// site and principal clients.
        /// </summary>
        public CredentialCache CredentialCache
        {
            get { return _credentialCache; }
            set { _credentialCache = value; }
        }

        public bool ShowBreadcrumb
        {
            get { return _showBreadCrumb; }
            set { _showBreadCrumb = value; }
        }

        public string BrowserTitle
        {
            get { return _browserTitle; }
            set { _browserTitle = value; }
        }

        public string SiteCollectionURL
        {
            get { return _siteCollectionURL; }
            set { _siteCollectionURL = value; }
        }

        public bool ExcludeExternalLists
        {
            get { return _excludeExternalLists; }
            set { _excludeExternalLists = value; }
        }
        #endregion

        #region DialogWindow
        public DialogWindow(IWizardHostService wizardHost)
        {
            // The lvwItems event handlers are wired once here and removed in Dispose.
            InitializeComponent();
            this.WizardHost = wizardHost;
            lvwItems.Loaded += new RoutedEventHandler(lvwItems_Loaded);
            lvwItems.SelectionChanged += new SelectionChangedEventHandler(lvwItems_SelectionChanged);
            lvwItems.KeyUp += new KeyEventHandler(lvwItems_KeyUp);
            lvwItems.MouseDoubleClick += new MouseButtonEventHandler(lvwItems_MouseDoubleClick);
            // GridViewColumnHeader derives from ButtonBase, so header clicks bubbling through
            // lvwItems reach GridViewColumnHeader_Click.
            lvwItems.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(GridViewColumnHeader_Click));
            lvwItems.TabIndex = 4;
            this.PageHelpIndex = "39006";
        }

        private void lvwItems_KeyUp(object sender, KeyEventArgs e)
        {
            string searchString = string.Empty;
            string key = e.Key.ToString();

            // Selects the first row whose column 0 starts with the key's name, compared
            // case-sensitively. Only keys whose name is one character, such as letters, can match:
            // pressing A finds a title starting with "A" but not one starting with "a".
            foreach (DataRowView row in lvwItems.Items)
            {
                if (row.Row[0] != null)
                {
                    string value = row.Row[0].ToString().Substring(0, 1);

                    if (value.Contains(key))
                    {
                        lvwItems.SelectedItem = row;
                        break;
                    }
                }
            }
        }

        protected override bool OnActivate()
        {
            // The page never blocks activation, deactivation or validation in the wizard host.
            return true;
        }

        protected override bool OnDeactivate()
        {
            return true;
        }

        protected override bool OnValidate()
        {
            return true;
        }
        #endregion

        #region public
        public void ShowDialog()
        {
            // The wait cursor covers setup and the whole modal session, and the finally block
            // resets it.
            WizardHost.ChangeMouseCursorToWaiting();
            try
            {
                // The result field's current value seeds reselection, and _fromWizard makes the
                // first folder listing start at that value's parent folder.
                _currenSelectedItem = _resultField.DesignTimeValue;
                _fromWizard = true;
                // Order matters: SetupRibbon must run before RefreshBrowser, which enables and
                // labels the buttons SetupRibbon creates.
                SetTitle();
                SetRootBreadCrumb();
                SetupRibbon();
                RefreshBrowser();
                // The modal host shows this page at 500 by 300. OK stays disabled until a
                // selectable row is chosen.
                _modalWindow = WizardHost.ShowModalWindow(new IWizardPage[] { this }, new System.Drawing.Size(500, 300), false);
                _modalWindow.ShowButton(ModalWindowButtonTypes.OK);
                _modalWindow.ShowButton(ModalWindowButtonTypes.Cancel);
                _modalWindow.SetTitle(BrowserResources.labelBrowserTitle);
                _modalWindow.OKClicked += new EventHandler<ModalWindowButtonClickEventArgs>(modalHost_OKClicked);
                _modalWindow.CancelClicked += new EventHandler<ModalWindowButtonClickEventArgs>(modalHost_CancelClicked);
                _modalWindow.DisableButton(ModalWindowButtonTypes.OK);
                // Show returns when the modal session ends; the finally block then closes and
                // disposes the host.
                _modalWindow.Show();
            }
            catch (WebException webExc)
            {
                string message = webExc.Message;
                throw webExc;
            }
            catch (Exception exc)
            {
                string message = exc.Message;
                throw exc;
            }
            finally
            {
                WizardHost.ResetMouseCursor();
                if (_modalWindow != null)
                {
                    _modalWindow.Close();
                    _modalWindow.Dispose();
                }
            }
        }

        private void RefreshBrowser()
        {
            // InitializeBrowser clears the rows and resets sorting, and InitializeRibbonItems sets
            // the baseline buttons. The type's Show method then fetches and builds.
            InitializeBrowser();
            InitializeRibbonItems();
            switch (Type)
            {
                case BrowserType.AllLists:
                    ListBaseType = K2SPBaseType.Unused;
                    ShowLists();
                    break;
                case BrowserType.ContentTypes:
                    #region If clauses for Content Type retrieval
                    // Three cases. With no parent, group or current value, the group list is
                    // shown. With no group and no current value, or with any parent list, all
                    // content types are shown flat. Otherwise the stored group, or the group of
                    // the current value, is opened.
                    if (ParentValue == string.Empty && _selectedCTGroup == string.Empty && _currenSelectedItem == string.Empty)
                        ShowContentTypeGroups();

                    else if ((_selectedCTGroup == string.Empty && _currenSelectedItem == string.Empty) || ParentValue != string.Empty)
                        ShowContentTypes();

                    else
                        ShowContentTypes(_selectedCTGroup);
                    break;
                    #endregion
                case BrowserType.DocumentTemplates:
                    ShowDocTemplates();
                    break;
                case BrowserType.DocumentConverters:
                    ShowDocumentConverters();
                    break;
                case BrowserType.DocumentLibraries:
                    ListBaseType = K2SPBaseType.DocumentLibrary;
                    ShowDocumentLibraries();
                    break;
                case BrowserType.Folders:
                    AddBreadCrumbItem(ParentValue);
                    // To open at a stored path, _backFolder takes the current value when empty. On
                    // the first call from ShowDialog it becomes that value's parent instead, so
                    // "Docs/Sub/Inner" lists "Docs/Sub".
                    if (_backFolder == string.Empty && _currenSelectedItem != string.Empty)
                        _backFolder = _currenSelectedItem;
                    if (_fromWizard)
                    {
                        _backFolder = GetFolderValue(_currenSelectedItem);
                        _fromWizard = false;
                    }
                    ShowFolders(_backFolder);
                    break;
                case BrowserType.FormTemplates:
                    ShowFormTemplates();
                    break;
                case BrowserType.Holds:
                    ShowHolds();
                    break;
                case BrowserType.Lists:
                    ListBaseType = K2SPBaseType.GenericList;
                    ShowLists();
                    break;
                case BrowserType.ListTemplates:
                    ShowListTemplates();
                    break;
                case BrowserType.PageLayouts:
                    ShowPageLayouts();
                    break;
                case BrowserType.UsersGroups:
                    ShowUsersAndGroups();
                    break;
                case BrowserType.SPGroups:
                    ShowUsersAndGroups();
                    break;
                case BrowserType.WebParts:
                    ShowWebParts();
                    break;
                case BrowserType.WebTemplates:
                    ShowWebTemplates();
                    break;
                case BrowserType.DocumentSets:
                    ShowDocumentSetContentTypes();
                    break;
                case BrowserType.FoldersExcludingDocumentSets:
                    AddBreadCrumbItem(ParentValue);
                    if (_backFolder == string.Empty && _currenSelectedItem != string.Empty)
                        _backFolder = _currenSelectedItem;
                    if (_fromWizard)
                    {
                        _backFolder = GetFolderValue(_currenSelectedItem);
                        _fromWizard = false;
                    }
                    Sites site = new Sites(_currenSiteURL);
                    var spVersion = site.GetSPVersion(_credentialCache);
                    // Major version 12 or lower lists folders including document sets; version 14
                    // or higher lists them without document sets.
                    if (spVersion.Major <= 12)
                        ShowFolders(_backFolder);
                    if (spVersion.Major >= 14)
                        ShowFoldersExcludingDocumentSets(_backFolder);
                    break;
            }
            // Clearing the refresh flag lets later navigation use the cached arrays. Rebinding
            // DataContext shows the rebuilt DataSet.
            _isRefresh = false;
            lvwItems.DataContext = _browserDS;
        }

        private void SetResultFieldValuePart(string value)
        {
            // Replaces the result field's content with a new field whose only part is the value.
            K2Field r = new K2Field();
            r.Parts.Add(value);
            _resultField.K2Field = r;
        }

        private void RefreshSubFolders(string url)
        {
            WizardHost.ChangeMouseCursorToWaiting();
            try
            {
                // Moves into the folder and lists it. OK is disabled because the new listing has
                // no selection.
                _backFolder = url;
                ShowFolders(_backFolder);
                lvwItems.DataContext = _browserDS;
                _modalWindow.DisableButton(ModalWindowButtonTypes.OK);
            }
            finally
            {
                WizardHost.ResetMouseCursor();
            }
        }

        private void SetTypeReturnValue(string spObjType)
        {
            int index = lvwItems.SelectedIndex;

            // With no explicit tag, the selected row's colSPObjectType decides which getter runs.
            // A detached row keeps the empty tag, so no getter runs and the previous
            // PrimaryReturnValue is written.
            if (_selectedRow.RowState != DataRowState.Detached && spObjType == string.Empty)
                spObjType = _selectedRow["colSPObjectType"].ToString();

            switch (spObjType.ToLower())
            {
                case "contenttype":
                    GetSelectedContentType(index);
                    break;
                case "doctemplate":
                    GetSelectedDocumentTemplate(index);
                    break;
                case "documentconverter":
                    GetSelectedDocumentConverter(index);
                    break;
                case "documentlibrary":
                    GetSelectedDocumentLibraries(index);
                    break;
                case "folder":
                    GetSelectedFolder(index);
                    break;
                case "formtemplate":
                    GetSelectedFormTemplates(index);
                    break;
                case "hold":
                    GetSelectedHolds(index);
                    break;
                case "list":
                    GetSelectedLists(index);
                    break;
                case "listtemplate":
                    GetSelectedListTemplates(index);
                    break;
                case "pagelayout":
                    GetSelectedPageLayouts(index);
                    break;
                case "principal":
                    GetSelectedPrincipals(index);
                    break;
                case "webpart":
                    GetSelectedWebParts(index);
                    break;
                case "webtemplate":
                    GetSelectedWebTemplates(index);
                    break;
            }
            // The primary value is written to ResultField for every tag, including tags with no
            // getter.
            SetResultFieldValuePart(PrimaryReturnValue);
        }

        private void CheckSelectionModeForType()
        {
            // Forces single selection for template and gallery kinds; other types keep the
            // caller's mode.
            switch (Type)
            {
                case BrowserType.DocumentTemplates:
                    SelectionMode = SelectionMode.Single;
                    break;
                case BrowserType.DocumentConverters:
                    SelectionMode = SelectionMode.Single;
                    break;
                case BrowserType.ListTemplates:
                    SelectionMode = SelectionMode.Single;
                    break;
                case BrowserType.WebParts:
                    SelectionMode = SelectionMode.Single;
                    break;
                case BrowserType.WebTemplates:
                    SelectionMode = SelectionMode.Single;
                    break;
            }
        }

        private void CheckItemSelected()
        {
            // A row detached by a rebuilt table is replaced by the row at the current index.
            if (_selectedRow.RowState == DataRowState.Detached)
            {
                _selectedRow = _browserDT.Rows[lvwItems.SelectedIndex];
            }
            bool ok = true;
            // Only folder and content type views can drill down, and only when the table has
            // colSubFolderCount. Folder rows and group rows have it; content type rows do not.
            if (Type == BrowserType.ContentTypes || Type == BrowserType.Folders || Type == BrowserType.FoldersExcludingDocumentSets)
            {
                if (_browserDT.Columns.Contains("colSubFolderCount"))
                {
                    // A positive count opens the level instead of accepting. A folder with 3
                    // subfolders becomes _backFolder and is listed, and a group row with "1" opens
                    // that group.
                    int cnt = int.Parse(_selectedRow["colSubFolderCount"].ToString());
                    if (cnt > 0)
                    {
                        lvwItems.SelectedIndex = -1;
                        _folderUpItem.IsEnabled = true;
                        ok = false;
                        if (Type == BrowserType.Folders || Type == BrowserType.FoldersExcludingDocumentSets)
                        {
                            _backFolder = _selectedRow["colRelativeURL"].ToString();
                            this._currenSelectedItem = _backFolder;
                            RefreshSubFolders(_backFolder);
                        }
                        else if (Type == BrowserType.ContentTypes)
                        {
                            _selectedCTGroup = _selectedRow["colName"].ToString();
                            txbBreadCrumbs.Inlines.Add(" > " + _selectedCTGroup);
                            ShowContentTypes(_selectedCTGroup);
                        }
                        // After navigating, the type's first column becomes the sort and match
                        // column and _currenSelectedItem is reselected. The direction is reset so
                        // the next sort starts ascending.
                        _sortDirection = ListSortDirection.Descending;
                        UpdateSelectedItem(true);
                    }
                }
            }
            if (ok)
            {
                if (_folderUpItem != null)
                    _folderUpItem.IsEnabled = false;
                // Accepting goes straight through the OK handler, which writes the result, closes
                // the window and raises OKClicked.
                modalHost_OKClicked(this, new ModalWindowButtonClickEventArgs());
            }
        }

        private string SetExistingBreadCrumb(string relativeURL)
        {
            // Otherwise _backFolder moves to its parent, and the folders below it are fetched
            // level by level from the second segment: for "A/B/C" the parent "A/B" gives one fetch
            // of "B/".
            _folderUpItem.IsEnabled = true;
            relativeURL = _backFolder;   //We are refreshing... a folder was not selected and we must go back.
            if (!_isRefresh)
            {
                relativeURL = GetParentFromURL(_backFolder);
                string[] parts = relativeURL.Split('/');
                string buildFolder = "";
                this._backFolder = relativeURL;
                for (int i = 1; i < parts.Length; i++)
                {
                    buildFolder += parts[i] + "/";
                    int count = GetFolders(buildFolder);
                }
            }
            return relativeURL;
        }
        #endregion

        #region Browser events
        private void lvwItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A selection stores its row. The "empty" placeholder enables neither delete nor OK.
            if (lvwItems.SelectedIndex > -1)
            {
                _selectedRow = (lvwItems.SelectedItem as DataRowView).Row;
                if (_selectedRow["colSPObjectType"].ToString() != "empty")
                {
                    EnableObjectDeletion();
                    // Group rows are not a valid result, so OK stays disabled for them.
                    if (!_selectedRow["colSPObjectType"].ToString().ToLower().Equals("contenttypegroup"))
                        _modalWindow.EnableButton(ModalWindowButtonTypes.OK);
                    // List and library titles are kept for library lookups and for list-scoped
                    // content type deletion.
                    if (_selectedRow["colSPObjectType"].ToString().ToLower().Equals("list") ||
                        _selectedRow["colSPObjectType"].ToString().ToLower().Equals("documentlibrary"))
                    {
                        _selectedListTitle = _selectedRow["colTitle"].ToString();
                    }
                }
            }
            else
            {
                // With nothing selected, delete is turned off.
                if (_deleteItem != null)
                    if (_deleteItem.IsEnabled)
                        _deleteItem.IsEnabled = false;
            }
        }

        private void lvwItems_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only double-clicks that Shared.IsK2GridViewItemSelected accepts are handled.
            if (Shared.IsK2GridViewItemSelected(e))
            {
                // A row detached by a rebuilt table is replaced by the current selection before
                // its tag is read.
                if (_selectedRow.RowState == DataRowState.Detached)
                    _selectedRow = (lvwItems.SelectedItem as DataRowView).Row;

                if (_selectedRow["colSPObjectType"].ToString() != "empty")
                {
                    _sortDirection = ListSortDirection.Descending;
                    CheckItemSelected();
                }
            }
        }

        private void modalHost_OKClicked(object sender, ModalWindowButtonClickEventArgs e)
        {
            // An empty tag makes SetTypeReturnValue read the tag from the selected row.
            AcceptSelection("", sender, e);
        }

        private void modalHost_CancelClicked(object sender, ModalWindowButtonClickEventArgs e)
        {
            // Subscribers are told before the window closes.
            if (CancelClicked != null)
                CancelClicked.Invoke(sender, e);
            _modalWindow.Close();
        }

        #region Ribbon events

        private void createItem_Click(object sender, RoutedEventArgs e)
        {
            // The refresh flag makes RefreshBrowser refetch so that the created object can appear.
            // Types created in the external browser are refreshed as soon as the process starts,
            // because it is not awaited.
            _isRefresh = true;
            OpenCreateNewSPObjectPage();
            RefreshBrowser();
        }

        private void deleteItem_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens without a selection; otherwise the user must confirm first.
            if (lvwItems.SelectedIndex == -1)
                return;
            ModalWindowButtonTypes response = SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(WizardHost.WindowHandle,
                ModalWindowIconTypes.Hint, BrowserResources.confirmationTitle,
                BrowserResources.confirmationDelete, ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No);
            if (response == ModalWindowButtonTypes.Yes)
            {
                WizardHost.ChangeMouseCursorToWaiting();
                try
                {
                    // After deletion the view is refetched, the selection cleared and OK disabled.
                    // The delete methods show their own errors, so this catch reports failures
                    // from the refresh.
                    _isRefresh = true;
                    DeleteSPObject();
                    RefreshBrowser();
                    lvwItems.SelectedIndex = -1;
                    _modalWindow.DisableButton(ModalWindowButtonTypes.OK);
                }
                catch (Exception exp)
                {
                    SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle,
                        ModalWindowIconTypes.Error, BrowserResources.errorTitle,
                        exp.Message, ModalWindowButtonTypes.OK);
                }
                finally
                {
                    WizardHost.ResetMouseCursor();
                }
            }
        }

        private void refreshItem_Click(object sender, RoutedEventArgs e)
        {
            WizardHost.ChangeMouseCursorToWaiting();
            try
            {
                // Sorting is re-armed and reset to Descending, so UpdateSelectedItem sorts the
                // refetched rows ascending by the current sort column and reselects
                // _currenSelectedItem.
                _sort = true;
                _sortDirection = ListSortDirection.Descending;
                _isRefresh = true;
                RefreshBrowser();
                UpdateSelectedItem(false);
                // OK is disabled only when reselection found nothing.
                if (lvwItems.SelectedItems.Count == 0)
                    _modalWindow.DisableButton(ModalWindowButtonTypes.OK);
            }
            catch (Exception exp)
            {
                SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(WizardHost.WindowHandle,
                    ModalWindowIconTypes.Error, "", exp.Message, ModalWindowButtonTypes.OK);
            }
            finally
            {
                WizardHost.ResetMouseCursor();
            }
        }

        private void folderUpItem_Click(object sender, RoutedEventArgs e)
        {
            // Going up clears the selection and the remembered item.
            lvwItems.SelectedIndex = -1;
            this._currenSelectedItem = "";
            // In the content type view, up always returns to the group list and removes the
            // group's crumb.
            if (Type == BrowserType.ContentTypes)
            {
                RemoveLastBreadCrumbItem();
                UpdateRibbonItems(BrowserResources.labelUpload, false, false, true);
                _modalWindow.DisableButton(ModalWindowButtonTypes.OK);
                _selectedCTGroup = "";
                ShowContentTypeGroups();
                return;
            }
            // The parent is computed from a lowercased copy: "Lists/Tasks/Sub" gives the parts
            // tasks and sub and the parent "lists/tasks", which is listed and kept as _backFolder.
            // A single-segment path such as "Sub" returns to the list root through a full refresh
            // and disables the up button.
            if (_backFolder.EndsWith("/"))
                _backFolder = _backFolder.Substring(0, _backFolder.Length - 1);
            string spFolderName = _backFolder.ToLower().Replace("lists/", "");
            string[] parts = spFolderName.Split('/');
            string parentItem = _backFolder.ToLower().Replace("/" + parts.GetValue(parts.Length - 1).ToString(), "");
            if (parts.Length > 1)
            {
                // The folder being left is kept as the current item so it can be reselected in the
                // parent listing.
                this._currenSelectedItem = _backFolder;
                _backFolder = parentItem;
                ShowFolders(parentItem);
            }
            else
            {
                _backFolder = "";
                RefreshBrowser();
                _folderUpItem.IsEnabled = false;
                this._currenSelectedItem = "";
            }
        }
        #endregion

        protected void lvwItems_Loaded(object sender, RoutedEventArgs e)
        {
            // Once the list has rendered, the type's first column becomes the sort and match
            // column and the incoming value is reselected.
            UpdateSelectedItem(true);
        }

        private void createPageModalHost_OKClicked(object sender, ModalWindowButtonClickEventArgs e)
        {
            WizardHost.ChangeMouseCursorToWaiting();
            // Creates the list, refreshes and selects the new list, whose title CreateNewSPList
            // stored as the current item. The refresh refetches because createItem_Click set the
            // refresh flag.
            try
            {
                CreateNewSPList();
                RefreshBrowser();
                UpdateSelectedItem(true);
            }
            catch (Exception exp)
            {
                SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(WizardHost.WindowHandle,
                    "", exp.Message, ModalWindowButtonTypes.OK);
            }
            finally
            {
                WizardHost.ResetMouseCursor();
            }
        }

        private void GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            // Handles only clicks whose source is a column header bound through
            // DisplayMemberBinding. The binding's path becomes the sort and match column.
            if (e.OriginalSource == null)
                return;
            if (!(e.OriginalSource is GridViewColumnHeader))
                return;

            if ((e.OriginalSource as GridViewColumnHeader).Column != null && (e.OriginalSource as GridViewColumnHeader).Column.DisplayMemberBinding != null)
            {
                _sortColumnName = ((e.OriginalSource as GridViewColumnHeader).Column.DisplayMemberBinding as Binding).Path.Path;
                // SortListView sorts again only while _sort is set, so the main effect here is
                // reselecting _currenSelectedItem by the new column.
                UpdateSelectedItem(false);
            }
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            // Managed cleanup runs only when disposing. Ribbon and list handlers are detached
            // first, then owned objects are disposed and released, and the base class is disposed
            // last.
            if (disposing)
            {
                if (_createItem != null)
                    _createItem.Click -= new RoutedEventHandler(createItem_Click);

                if (_deleteItem != null)
                    _deleteItem.Click -= new RoutedEventHandler(deleteItem_Click);

                if (_refreshItem != null)
                    _refreshItem.Click -= new RoutedEventHandler(refreshItem_Click);

                if (_folderUpItem != null)
                    _folderUpItem.Click -= new RoutedEventHandler(folderUpItem_Click);

                if (_modalWindow != null)
                {
                    _modalWindow.OKClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(createPageModalHost_OKClicked);
                    _modalWindow.CancelClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(modalHost_CancelClicked);
                }

                if (lvwItems != null)
                {
                    lvwItems.Loaded -= new RoutedEventHandler(lvwItems_Loaded);
                    lvwItems.SelectionChanged -= new SelectionChangedEventHandler(lvwItems_SelectionChanged);
                    lvwItems.MouseDoubleClick -= new MouseButtonEventHandler(lvwItems_MouseDoubleClick);
                }

                if (_resMngr != null)
                {
                    _resMngr.Dispose();
                    _resMngr = null;
                }

                if (_createItem != null)
                {
                    _createItem.Dispose();
                    _createItem = null;
                }

                if (_deleteItem != null)
                {
                    _deleteItem.Dispose();
                    _deleteItem = null;
                }

                if (_refreshItem != null)
                {
                    _refreshItem.Dispose();
                    _refreshItem = null;
                }

                if (_folderUpItem != null)
                {
                    _folderUpItem.Dispose();
                    _folderUpItem = null;
                }

                // The shared DataSet is disposed with the page; InitializeBrowser would create a
                // new one if the browser were refreshed again.
                if (_browserDS != null)
                {
                    _browserDS.Dispose();
                    _browserDS = null;
                }
                if (_page != null)
                {
                    _page.Dispose();
                    _page = null;
                }
                if (_siteURL != null)
                {
                    _siteURL = null;
                }
            }
            base.Dispose(disposing);
        }
    }
}
