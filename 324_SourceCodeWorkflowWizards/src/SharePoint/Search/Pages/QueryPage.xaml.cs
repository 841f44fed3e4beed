using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SharePoint.Search;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Wizards.SharePoint.Search.Common.Resources;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.VisualDesigners;
using SearchResources = SourceCode.Workflow.Wizards.SharePoint.Search.Common.Resources.Resources;

namespace SourceCode.Workflow.Wizards.SharePoint.Search.Pages
{
	/// <summary>
	/// Interaction logic for QueryPage.xaml
	/// </summary>
	public partial class QueryPage : WizardPage
	{
		#region Members

		private ResManager _resMngr;
		
		public SourceCode.Framework.IWizardHostService _IWizardHostService;
	
		private K2RibbonItem _addItem;
		private K2RibbonItem _editItem;
		private K2RibbonItem _removeItem;
        private K2RibbonItem _removeAllItem;
		private K2RibbonItem _addToQuery;

		private K2RibbonItem _insertCondition;
		private ComboBox _cmbFilters;
		private K2RibbonItem _leftBracket;
		private K2RibbonItem _rightBracket;
		private K2RibbonItem _logicAnd;
		private K2RibbonItem _logicOr;
		private K2RibbonItem _Clear;
		private K2RibbonItem _Verify;

		/// <summary>
		/// The page is initialized?
		/// </summary>
		private bool _isInitialized;

		/// <summary>
		/// An array containing the pages for the different Filter config steps
		/// </summary>
		private IWizardPage[] _itemPages;

		/// <summary>
		/// Stores the Filters. This is a datasource for the ListView.
		/// </summary>
		private DataSet _SPFiltersDs;

		/// <summary>
		/// Collection of Sharepoint filters
		/// </summary>
		private SPMetaDataFilterCollection _SPFilters;

		/// <summary>
		/// The current Filter being added or edited temporarily. This variable is used to communicate with the items modal.
		/// </summary>
		private SPMetaDataFilter _tempSpMetaDataFilter;

		/// <summary>
		/// To store whether we're going to add or edit an item in the list
		/// </summary>
        private ItemActions _itemAction = ItemActions.AddItem;

		/// <summary>
		/// Position of the caret within the rules box
		/// </summary>
		private int _cindex = 0;

		/// <summary>
		/// Credential cache for the Sharepoint connection
		/// </summary>
		private CredentialCache _credentials;

		/// <summary>
		/// is open when edit
		/// </summary>
		private SearchEvent _clientEvent;

		private bool lastOperatorIsRightBracket = false;

		/// <summary>
		/// Whether the user has already been warned about an empty query
		/// </summary>
		private bool _warningShown;



		#endregion

		#region Properties

		/// <summary>
		/// Gets the Wizard Definition object
		/// </summary>
		public SearchWizardDefinition WizardDefinition
		{
			// The wizard definition is read from the event passed to the constructor, so it is
			// unavailable once Dispose has cleared _clientEvent.
			get { return ((SourceCode.Workflow.Authoring.Event)_clientEvent).WizardDefinition as SearchWizardDefinition; }
		}

		/// <summary>
		/// Descidendance of the exacutable, SearchListing configuration wizard's resource manager.
		/// </summary>
		public ResManager ResMngr
		{
			get
			{
				// Created on first use and shared by later calls. Dispose releases it.
				if (_resMngr == null)
				{
					// Make sure the given resource file's name is correct
					_resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.Search.Common.Resources.Resources");
				}
				return _resMngr;
			}
		}

		SearchEventItem EventItem
		{
			get
			{
				return this.DataObject as SearchEventItem;
			}
		}
		/// <summary>
		/// Gets or sets the wizard host for this wizard page
		/// </summary>
		public IWizardHostService WizardHost
		{
			get { return _IWizardHostService; }
			set
			{
				_IWizardHostService = value;
			}
		}

		#endregion
		#region Constructor(s)

		/// <summary>
		/// Initializes a new instance of the QueryPage class.
		/// </summary>
		public QueryPage(SearchEventItem searchEventItem, SearchEvent serachEvent,
			System.Net.CredentialCache credentials)
			: base(searchEventItem)
		{
			this._credentials = credentials;
			this._clientEvent = serachEvent;
			// The help topic identifier for this page.
			PageHelpIndex = "19004";
			InitializeComponent();

			#region Listview content template
			//This sets up the content of the ListView widget we can access data straight out of the dataset. No need for converters this way.
			SetupK2FieldPart("Field", 2);
			SetupK2FieldPart("Value", 4);
			#endregion

			#region Create ribbon combo box 
			_cmbFilters = new ComboBox();
			// The combo box is created before InitializeConditionsRibbon, which places it on the
			// ribbon.
			_cmbFilters.Width = 155;
			_cmbFilters.SelectionChanged += new SelectionChangedEventHandler(_cmbFilters_SelectionChanged);
			#endregion

			// Resources load before the ribbons are built. The ribbons read their labels and
			// images from resource classes.
			InitializeResources();
			InitializeRibbon();
			InitializeConditionsRibbon();

			// set rules box options
			this.txtFilterConditions.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;

			#region Fill controls with data - general tab   

			// fill form with data
			this.txtFilterConditions.Text = this.EventItem.FilterConditions.DesignTimeValue;

			//load additional event definition info
			this._SPFilters = this.EventItem.SPMetadataFilters;

			#endregion

		}

		#endregion

		#region Methods

		#region Initialize

		/// <summary>
		/// Local function which handles first time initialization
		/// </summary>
		private void InitializeResources()
		{
			ResMngr.InitializeResources(this);
		}

		/// <summary>
		/// Validating contents of the control when moving from this page to the next one (or more generally add-in to add-in switching)
		/// </summary>
		protected override bool OnValidate()
		{
			// Data is saved only when validation passes, so an invalid expression never reaches
			// the event item from here.
			if (ValidatePage())
			{
				SaveData();
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Handles page initialization.
		/// </summary>
		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
		}

		/// <summary>
		/// On activate we load the editing configuration, showing the current settings, either edit or new mode.
		/// </summary>
		protected override bool OnActivate()
		{
			// Data is reloaded on every activation so the list and dropdown reflect the event item
			// each time the page is shown.
			LoadData();

			// add event handlers for menu items 
			_addItem.Click += new RoutedEventHandler(addItem_Click);
			_editItem.Click += new RoutedEventHandler(editItem_Click);
			_removeItem.Click += new RoutedEventHandler(removeItem_Click);
			this._removeAllItem.Click += new RoutedEventHandler(removeAllItem_Click);
			_addToQuery.Click += new RoutedEventHandler(addToQuery_Click);
			_insertCondition.Click += new RoutedEventHandler(insertField_Click);

			_leftBracket.Click += new RoutedEventHandler(insertLeftBracket_Click);
			_rightBracket.Click += new RoutedEventHandler(insertRightBracket_Click);
			_logicAnd.Click += new RoutedEventHandler(insertOperator_Click);
			_logicOr.Click += new RoutedEventHandler(insertOperator_Click);
			_Clear.Click += new RoutedEventHandler(ClearFilterContidions_Click);
			_Verify.Click += new RoutedEventHandler(VerifyFilterContidions_Click);
			return true;
		}

		/// <summary>
		/// Deactivating the page, when promotingt  to an adjacend add-in.
		/// </summary>
		protected override bool OnDeactivate()
		{
			// remove event handlers for menu items 
			_addItem.Click -= new RoutedEventHandler(addItem_Click);
			_editItem.Click -= new RoutedEventHandler(editItem_Click);
			_removeItem.Click -= new RoutedEventHandler(removeItem_Click);
			this._removeAllItem.Click -= new RoutedEventHandler(removeAllItem_Click);
			_addToQuery.Click -= new RoutedEventHandler(addToQuery_Click);
			_insertCondition.Click -= new RoutedEventHandler(insertField_Click);

			_leftBracket.Click -= new RoutedEventHandler(insertLeftBracket_Click);
			_rightBracket.Click -= new RoutedEventHandler(insertRightBracket_Click);
			_logicAnd.Click -= new RoutedEventHandler(insertOperator_Click);
			_logicOr.Click -= new RoutedEventHandler(insertOperator_Click);
			_Clear.Click -= new RoutedEventHandler(ClearFilterContidions_Click);
			_Verify.Click -= new RoutedEventHandler(VerifyFilterContidions_Click);

			// save data
			SaveData();
			return true;
		}

		/// <summary>
		/// Cleanup unmanaged resources after page close.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_cmbFilters != null)
				{
					_cmbFilters.SelectionChanged -= new SelectionChangedEventHandler(_cmbFilters_SelectionChanged);
					_cmbFilters = null;
				}
				if (_resMngr != null)
				{
					_resMngr.Dispose();
				}
				if (_addItem != null)
				{
					_addItem.Dispose();
					_addItem = null;
				}
				if (_editItem != null)
				{
					_editItem.Dispose();
					_editItem = null;
				}
				if (_removeItem != null)
				{
					_removeItem.Dispose();
					_removeItem = null;
				}
				if (_removeAllItem != null)
				{
					_removeAllItem.Dispose();
					_removeAllItem = null;
				}
				if (_addToQuery != null)
				{
					_addToQuery.Dispose();
					_addToQuery = null;
				}
				if (_insertCondition != null)
				{
					_insertCondition.Dispose();
					_insertCondition = null;
				}
				if (_leftBracket != null)
				{
					_leftBracket.Dispose();
					_leftBracket = null;
				}
				if (_rightBracket != null)
				{
					_rightBracket.Dispose();
					_rightBracket = null;
				}
				if (_logicAnd != null)
				{
					_logicAnd.Dispose();
					_logicAnd = null;
				}
				if (_logicOr != null)
				{
					_logicOr.Dispose();
					_logicOr = null;
				}
				if (_Clear != null)
				{
					_Clear.Dispose();
					_Clear = null;
				}
				if (_Verify != null)
				{
					_Verify.Dispose();
					_Verify = null;
				}
				// Only the first page is disposed because ManageItem always creates a one-element
				// array.
				if (_itemPages != null)
				{
					_itemPages[0].Dispose();
				}
				if (_SPFiltersDs != null)
				{
					_SPFiltersDs.Dispose();
				}
			}

			// These references are dropped on both disposing paths.
			_resMngr = null;
			_IWizardHostService = null;
			if (_itemPages != null)
			{
				_itemPages[0] = null;
			}
			_SPFiltersDs = null;
			_SPFilters = null;
			_tempSpMetaDataFilter = null;
			_credentials = null;
			_clientEvent = null;

			base.Dispose(disposing);
		}

		#endregion

		#region Event Handling

		#region Ribbon Events

		/// <summary>
		/// Handler for Add Filter button of the ribbon
		/// </summary>
		private void addItem_Click(object sender, RoutedEventArgs e)
		{
			_itemAction = ItemActions.AddItem;
			_tempSpMetaDataFilter = new SPMetaDataFilter(EventItem);
			ManageItem(false);
		}

		private void lstFilters_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ToggleFilterRibbonButtons();
		}

		/// <summary>
		/// Handler for Edit Filter button of the ribbon
		/// </summary>
		private void editItem_Click(object sender, RoutedEventArgs e)
		{
			_itemAction = ItemActions.EditItem;

			// setting this required temp filter info to communicate with modal pages' info to use.
			_tempSpMetaDataFilter = _SPFilters[(lstFilters.SelectedItem as DataRowView).Row["key"].ToString()];

			ManageItem(true);
		}

		/// <summary>
		/// Handler for Add to Query button of the ribbon
		/// </summary>
		private void addToQuery_Click(object sender, RoutedEventArgs e)
		{
			if (lstFilters.SelectedIndex != -1)
			{
				// The list row index is 0-based while expression numbers start at 1, so row 0 is
				// inserted as "1".
				InsertOperator((lstFilters.SelectedIndex + 1).ToString());
			}
		}

		/// <summary>
		/// Handler for Remove Filter button of the ribbon
		/// </summary>
		private void removeItem_Click(object sender, RoutedEventArgs e)
		{
			// Each selected row is mapped back to its filter by key and removed from the
			// collection. The list is rebuilt only after the loop, so the selection stays stable
			// while iterating.
			for (int i = lstFilters.SelectedItems.Count - 1; i > -1; i--)
			{
				_tempSpMetaDataFilter = _SPFilters[(lstFilters.SelectedItems[i] as DataRowView).Row["key"].ToString()];
				_SPFilters.Remove(_tempSpMetaDataFilter);
			}
			UpdateSPFiltersListView();
			UpdateFilterDropdown();

			// Once no filters remain, any numbers left in the expression would refer to nothing,
			// so the box is cleared.
			if (lstFilters.Items.Count == 0)
			{
				txtFilterConditions.Clear();
			}
		}

		/// <summary>
		/// Handler for Remove All Filters button of the ribbon
		/// </summary>
		private void removeAllItem_Click(object sender, RoutedEventArgs e)
		{
			_SPFilters.Clear();
			UpdateSPFiltersListView();
			UpdateFilterDropdown();
			txtFilterConditions.Clear();
		}

		#endregion

		#region Rules Events

		/// <summary>
		/// Track the carots index when user clicks outside the text box.
		/// </summary>
		private void txtFilterConditions_LostFocus(object sender, RoutedEventArgs e)
		{
			// The caret is remembered on focus loss because ribbon clicks take focus away from the
			// box. All insert helpers then write at _cindex.
			_cindex = txtFilterConditions.CaretIndex;
		}

		/// <summary>
		/// Handler for Insert Operator buttons of the ribbon
		/// </summary>
		private void insertOperator_Click(object sender, RoutedEventArgs e)
		{
			K2RibbonItem ribbonItem = sender as K2RibbonItem;
			InsertOperator(ribbonItem.Header.ToString());
		}

		/// <summary>
		/// Handler for Insert Left Bracket buttons of the ribbon
		/// </summary>
		private void insertLeftBracket_Click(object sender, RoutedEventArgs e)
		{
			K2RibbonItem ribbonItem = sender as K2RibbonItem;
			InsertLeftBracket(ribbonItem.Header.ToString());
		}

		/// <summary>
		/// Handler for Insert Right Bracket buttons of the ribbon
		/// </summary>
		private void insertRightBracket_Click(object sender, RoutedEventArgs e)
		{
			K2RibbonItem ribbonItem = sender as K2RibbonItem;
			InsertRightBracket(ribbonItem.Header.ToString());
		}

		/// <summary>
		/// Handler for Clear button of the ribbon
		/// </summary>
		private void ClearFilterContidions_Click(object sender, RoutedEventArgs e)
		{
			this.txtFilterConditions.Text = string.Empty;
			this._cindex = 0;
		}

		/// <summary>
		/// Handler for Verify button of the ribbon
		/// </summary>
		private void VerifyFilterContidions_Click(object sender, RoutedEventArgs e)
		{
			ValidateExperssionStringAll();
		}


		/// <summary>
		/// Handler for Insert Field button of the ribbon
		/// </summary>
		private void insertField_Click(object sender, RoutedEventArgs e)
		{
			if (_cmbFilters.Text.Trim() != string.Empty)
			{
				// The inserted number is the FilterItem's number, which is its 1-based position in
				// _SPFilters (see UpdateFilterDropdown), followed by a space.
				txtFilterConditions.Text = txtFilterConditions.Text.Insert(_cindex,
					((FilterItem)_cmbFilters.SelectedItem).FinterNumer.ToString() + " ");
				_cindex += ((FilterItem)_cmbFilters.SelectedItem).FinterNumer.ToString().Length + 1;
			}
		}

		#endregion

		#region Modal Events

		/// <summary>
		/// Event handler when the modal is clicked OK. Used to apply any changes made to the current Filter.
		/// </summary>
		private void itemModal_OKClicked(object sender, ModalWindowButtonClickEventArgs e)
		{
			// The handler unsubscribes itself because each ManageItem call creates a new modal and
			// subscribes again.
			_itemModal.OKClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(itemModal_OKClicked);

			if (_itemAction == ItemActions.AddItem)
			{
				this._SPFilters.Add(_tempSpMetaDataFilter);

				// Adding the very first filter to an empty rules box seeds the expression with "1
				// " and places the caret after the space, at index 2.
				if (txtFilterConditions.Text.Trim() == string.Empty && this._SPFilters.Count == 1)
				{
					this.txtFilterConditions.Text = "1 ";
					this._cindex = 2;
				}
			}
			UpdateSPFiltersListView();
			UpdateFilterDropdown();
		}

		private SourceCode.Framework.IModalWindow _itemModal;
		/// <summary>
		/// Event handler when the modal is clicked Cancel. Used to remove any newly created objects because the modal has been cancelled.
		/// </summary>
		private void itemModal_CancelClicked(object sender, ModalWindowButtonClickEventArgs e)
		{
			// For a cancelled add the temporary filter is never put into _SPFilters, so it is
			// disposed here. A cancelled edit leaves the existing filter alone.
			_itemModal.CancelClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(itemModal_CancelClicked);
			if (_itemAction == ItemActions.AddItem && _tempSpMetaDataFilter != null)
			{
				// Only the add case owns the temporary object; on edit it refers to an entry still
				// held by _SPFilters.
				_tempSpMetaDataFilter.Dispose();
				_tempSpMetaDataFilter = null;
			}
		}

		#endregion

		#region Converters

		/// <summary>
		/// Handler for filter drowdown
		/// </summary>
		void _cmbFilters_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Insert is available only while a filter is chosen in the dropdown.
			_insertCondition.IsEnabled = _cmbFilters.SelectedIndex == -1 ? false : true;
		}

		/// <summary>
		/// When the rules box is changed. Only used to update button availability at this stage.
		/// </summary>
		private void txtFilterConditions_TextChanged(object sender, TextChangedEventArgs e)
		{
			ToggleRuleBoxRibbonButtons();
		}

		#endregion

		/// <summary>
		/// Event handler for double clicking on a Filter in the Filter LisView, this should edit the Filter
		/// </summary>
		private void lstFilters_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// This ignores double-clicks on the header or on empty space.
			if (Shared.IsListViewItemSelected(e))// If the listview is double clicked (not the header) and item is selected
			{
				if (lstFilters.SelectedIndex != -1)// Make sure the list is not empty
				{
					_itemAction = ItemActions.EditItem;

					// setting this required temp filter info to communicate with modal pages' info to use.
					_tempSpMetaDataFilter = _SPFilters[(lstFilters.SelectedItem as DataRowView).Row["key"].ToString()];

					ManageItem(true);
				}
			}
		}
		#endregion 

		#region Private Methods

		#region Ribbon

		/// <summary>
		/// Setup the buttons we want on the ribbon.
		/// </summary>
		private void InitializeRibbon()
		{
			K2Ribbon ribbon = new K2Ribbon();
			Grid.SetColumn(ribbon, 0);
			Grid.SetRow(ribbon, 0);
			grdMain.Children.Add(ribbon);

			_addItem = new K2RibbonItem();
			_addItem.SetContent(SearchResources.btnAddField, CommonMethods.CreateBitmapFromSource(SPSharedResources.Add, ImageFormat.Png));
			_addItem.TabIndex = 0;
			ribbon.Items.Add(_addItem);
			ribbon.Items.Add(new K2RibbonSeperator());

			_editItem = new K2RibbonItem();
			_editItem.SetContent(SearchResources.btnEditField, CommonMethods.CreateBitmapFromSource(SPSharedResources.Edit, ImageFormat.Png));
			_editItem.TabIndex = 0;
			ribbon.Items.Add(_editItem);
			ribbon.Items.Add(new K2RibbonSeperator());

			_removeItem = new K2RibbonItem();
			_removeItem.SetContent(SearchResources.btnRemoveField, CommonMethods.CreateBitmapFromSource(SPSharedResources.Delete, ImageFormat.Png));
			_removeItem.TabIndex = 0;
			ribbon.Items.Add(_removeItem);
            ribbon.Items.Add(new K2RibbonSeperator());

            _removeAllItem = new K2RibbonItem();
            _removeAllItem.SetContent(SearchResources.btnRemoveAllFields, CommonMethods.CreateBitmapFromSource(SPSharedResources.DeleteAll, ImageFormat.Png));
            _removeAllItem.TabIndex = 0;
            ribbon.Items.Add(_removeAllItem);
			ribbon.Items.Add(new K2RibbonSeperator());

			_addToQuery = new K2RibbonItem();
			_addToQuery.SetContent(SearchResources.btnAddToQuery, CommonMethods.CreateBitmapFromSource(SourceCode.Workflow.Wizards.SharePoint.Search.Common.Resources.Resources.AddToQuery, ImageFormat.Png));
			_addToQuery.TabIndex = 0;
			ribbon.Items.Add(_addToQuery);

			// Edit, Remove, Remove All and Add to Query start disabled. Selection changes and list
			// rebuilds enable them later.
			_editItem.IsEnabled = false;
			_removeItem.IsEnabled = false;
            _removeAllItem.IsEnabled = false;
			_addToQuery.IsEnabled = false;

			ribbon.UpdateLayout();
		}

		private void InitializeConditionsRibbon()
		{
			K2Ribbon ribbon = new K2Ribbon();
			Grid.SetColumn(ribbon, 0);
			Grid.SetRow(ribbon, 4);
			grdMain.Children.Add(ribbon);

			_insertCondition = new K2RibbonItem();
			_insertCondition.SetContent(SearchResources.btnInsertFilter, CommonMethods.CreateBitmapFromSource(SPSharedResources.Add, ImageFormat.Png));
			_insertCondition.TabIndex = 0;
			ribbon.Items.Add(_insertCondition);
			ribbon.Items.Add(new K2RibbonSeperator());

			ribbon.Items.Add(_cmbFilters);
			ribbon.Items.Add(new K2RibbonSeperator());

			_leftBracket = new K2RibbonItem();
			_leftBracket.Header = SearchResources.btnInsertLeftBracket;
			_leftBracket.TabIndex = 0;
			ribbon.Items.Add(_leftBracket);

			_rightBracket = new K2RibbonItem();
			_rightBracket.Header = SearchResources.btnInsertRightBracket;
			_rightBracket.TabIndex = 0;
			ribbon.Items.Add(_rightBracket);
			ribbon.Items.Add(new K2RibbonSeperator());

			_logicAnd = new K2RibbonItem();
			_logicAnd.Header = SearchResources.btnInsertLogicAnd;
			_logicAnd.TabIndex = 0;
			ribbon.Items.Add(_logicAnd);
			ribbon.Items.Add(new K2RibbonSeperator());

			_logicOr = new K2RibbonItem();
			_logicOr.Header = SearchResources.btnInsertLogicOr;
			_logicOr.TabIndex = 0;
			ribbon.Items.Add(_logicOr);
			ribbon.Items.Add(new K2RibbonSeperator());

			_Clear = new K2RibbonItem();
			_Clear.Header = SearchResources.btnClearFilterExpression;
			_Clear.TabIndex = 0;
			ribbon.Items.Add(_Clear);
			ribbon.Items.Add(new K2RibbonSeperator());


			_Verify = new K2RibbonItem();
			_Verify.Header = SearchResources.btnVerifyFilterExpression;
			_Verify.TabIndex = 0;
			ribbon.Items.Add(_Verify);

			// Clear and Verify start disabled until the rules box has text.
			_Clear.IsEnabled =
			_Verify.IsEnabled = false;

			ribbon.UpdateLayout();
		}

		#endregion

		#region Item Management

		/// <summary>
		/// Handles Filter object configuration, mda definition and spawning the storage modal.
		/// </summary>
		private void ManageItem(bool editMode)
		{
			// The filter page receives _tempSpMetaDataFilter and _SPFilters by reference. The OK
			// handler then reads whatever filter the modal leaves in _tempSpMetaDataFilter.
			FilterPage spMetaDataFilterPageh = new FilterPage(this.EventItem, ref _tempSpMetaDataFilter, ref _SPFilters, base.Wizard.Host,
				this._credentials, base.Wizard, this.WizardDefinition);
			spMetaDataFilterPageh.IsTitleBarVisible = false;
			spMetaDataFilterPageh.IsInfoBarVisible = false;
			spMetaDataFilterPageh.EditMode = editMode;

			_itemPages = new IWizardPage[] { spMetaDataFilterPageh };
			_itemModal = WizardHost.ShowModalWindow(_itemPages, new System.Drawing.Size(Convert.ToInt32(spMetaDataFilterPageh.Width),
				Convert.ToInt32(spMetaDataFilterPageh.Height)), false);

			//Set parentwindow for new added controls
			spMetaDataFilterPageh.txtField.ParentWindow = (Window)_itemModal.AvalonWindowObject;
			spMetaDataFilterPageh.txtValue.ParentWindow = (Window)_itemModal.AvalonWindowObject;
			spMetaDataFilterPageh.cmbValue.ParentWindow = (Window)_itemModal.AvalonWindowObject;

			_itemModal.OKClicked += new EventHandler<ModalWindowButtonClickEventArgs>(itemModal_OKClicked);
			_itemModal.CancelClicked += new EventHandler<ModalWindowButtonClickEventArgs>(itemModal_CancelClicked);

			if (editMode)
				_itemModal.SetTitle(SearchResources.labelEditFilterModalTitle);
			else
				_itemModal.SetTitle(SearchResources.labelAddFilterModalTitle);

			_itemModal.ShowButton(ModalWindowButtonTypes.OK);
			_itemModal.ShowButton(ModalWindowButtonTypes.Cancel);

			// Show is followed immediately by Dispose. The OK/Cancel handlers must therefore have
			// run, and detached, by the time Show returns.
			_itemModal.Show();
			_itemModal.Dispose();
			_itemModal = null;
		}

		/// <summary>
		/// Used to populate the Filter ListView. This creates columns that we need because the items in this dataset are converted into objects.
		/// </summary>
		private DataSet GetFilters(SPMetaDataFilterCollection spFilters)
		{
			if (spFilters == null)
				throw (new ArgumentNullException("spFilters"));

			DataSet filterDs = new DataSet();
			filterDs.Tables.Add("items");
			filterDs.Tables["items"].Columns.Add(new DataColumn("number"));
			filterDs.Tables["items"].Columns.Add(new DataColumn("key"));
			filterDs.Tables["items"].Columns.Add("Field", typeof(K2Field));
			filterDs.Tables["items"].Columns.Add(new DataColumn("operator"));
			filterDs.Tables["items"].Columns.Add("Value", typeof(K2Field));

			DataRow row = null;
			int iCtr = 1;

			#region populate dataset with data - content table

			//Loop the Filter collection and add Filter data into the dataset.
			foreach (SPMetaDataFilter spFilter in spFilters)
			{
				// Filters with a blank field get no row. Row numbers count only the displayed
				// filters, starting at 1.
				bool isEmpty = spFilter.Field.DesignTimeValue.Trim().Length == 0;
				if (!isEmpty)
				{
					row = filterDs.Tables["items"].NewRow();
					filterDs.Tables["items"].Rows.Add(row);
					row[0] = iCtr++;
					row[1] = spFilter.Guid;
					row[2] = spFilter.Field;
					// The operator text comes from the resource key "labelOperator" + enum name +
					// "Enum".
					row[3] = GetEnumDisplayName(typeof(Operators), spFilter.Operator, ResMngr, "labelOperator");

					if ((spFilter.Value.Parts.Count > 0) && (spFilter.Value.Parts[0] is ValueTypePart))
					{
						if (spFilter.FieldType == "Boolean")
						{//If the SPMetaDataFilter value is a Boolean operator, we just grab its constant value
							K2Field field = new K2Field(this.EventItem);

							// Boolean filters store "1" for true. Any other stored value is shown
							// as No.
							if (spFilter.Value.DesignTimeValue == "1")
							{//If the source value is equal to 1 it's true
								field.Parts.Add(new ValueTypePart(SearchResources.labelValueYes));
								row[4] = field;
							}
							else
							{//Source value is not equal to 1, so it's false
								field.Parts.Add(new ValueTypePart(SearchResources.labelValueNo));
								row[4] = field;
							}
						}
						else if (spFilter.FieldType == "DateTime")
						{
							row[4] = spFilter.Value;
						}
						else
						{
							row[4] = spFilter.Value;
						}
					}
					else
					{
						row[4] = spFilter.Value;
					}
				}
			}

			#endregion

			// Remove All is enabled only when at least one row was produced.
			_removeAllItem.IsEnabled = (filterDs.Tables["items"].Rows.Count != 0);

			return filterDs;
		}

		/// <summary>
		/// Updates Filter List view with the current configuration
		/// </summary>
		private void UpdateSPFiltersListView()
		{
			// The previous DataSet is disposed before a new one is built and bound, so only one is
			// alive at a time.
			if (_SPFiltersDs != null)
			{
				_SPFiltersDs.Dispose();
				_SPFiltersDs = null;
			}
			_SPFiltersDs = GetFilters(_SPFilters);
			lstFilters.DataContext = _SPFiltersDs;
			lstFilters.UpdateLayout();
		}

		/// <summary>
		/// Updates the condition dropdown with the configured Filters within the dropdown as select-able items.
		/// </summary>
		private void UpdateFilterDropdown()
		{
			_cmbFilters.Items.Clear();

			// Dropdown entries are numbered 1..Count in collection order. Each entry's text is the
			// filter's field value.
			for (int iCtr = 1; iCtr <= _SPFilters.Count; iCtr++)
			{
				FilterItem filter = new FilterItem(_SPFilters[(iCtr - 1)].Field.DesignTimeValue, iCtr);
				_cmbFilters.Items.Add(filter);
			}
			// Nothing is selected after the rebuild, so Insert stays disabled until a filter is
			// picked.
			_insertCondition.IsEnabled = _cmbFilters.SelectedIndex == -1 ? false : true;
			ToggleFilterRibbonButtons();
			ToggleRuleBoxRibbonButtons();
		}

		#endregion

		#region Operator Management

		/// <summary>
		/// Gets an enum val for text displayed.
		/// </summary>
		private string GetEnumDisplayName(Type enumType, Enum enumObject, ResManager tempResMngr, string prefix)
		{
			// A missing resource key yields whatever ResManager.GetString returns for unknown
			// names.
			return tempResMngr.GetString(prefix + Enum.GetName(enumType, enumObject) + "Enum");
		}

		/// <summary>
		/// Adds an operator to the rules box
		/// </summary>
		private void InsertOperator(string oper)
		{
			txtFilterConditions.Text = txtFilterConditions.Text.Insert(this._cindex, oper + " ");
			// Every operator insert appends a space and advances _cindex by the label length plus
			// 1. For "AND" at index 2, _cindex becomes 6.
			_cindex = _cindex + oper.Length + 1;
		}

		/// <summary>
		/// Adds a left bracket to the rules box
		/// </summary>
		private void InsertLeftBracket(string leftBracket)
		{
			txtFilterConditions.Text = txtFilterConditions.Text.Insert(this._cindex, leftBracket);
			_cindex = _cindex + leftBracket.Length;
		}

		/// <summary>
		/// Adds a right bracket to the rules box
		/// </summary>
		private void InsertRightBracket(string rightBracket)
		{
			// A space directly before the caret, left by the previous insert, is removed first.
			// That way "1 " plus ")" becomes "1) " rather than "1 ) ".
			if ((_cindex > 0) && (_cindex <= txtFilterConditions.Text.Length) && (txtFilterConditions.Text[_cindex - 1] == ' '))
			{
				txtFilterConditions.Text = txtFilterConditions.Text.Remove(_cindex - 1, 1);
				_cindex--;
			}
			txtFilterConditions.Text = txtFilterConditions.Text.Insert(this._cindex, rightBracket + " ");
			// The caret moves past both the bracket and its trailing space.
			_cindex = _cindex + rightBracket.Length + 1;
		}

		#endregion

		#region ListView Management

		/// <summary>
		/// Used to handle the creation of the Filter List. This handles the visible view into the Filter List.
		/// </summary>
		private void SetupK2FieldPart(string fieldName, int index)
		{
			FrameworkElementFactory elementFactory = new FrameworkElementFactory(typeof(FieldPartRenderer));
			elementFactory.SetValue(FieldPartRenderer.K2FieldProperty, new Binding(fieldName));

			// Field and Value hold K2Field objects, so they are drawn by FieldPartRenderer bound
			// to the column of the same name. Indexes 2 and 4 are the Field and Value columns
			// declared in the XAML.
			DataTemplate template = new DataTemplate(typeof(FieldPartRenderer));
			template.VisualTree = elementFactory;

			((GridView)lstFilters.View).Columns[index].CellTemplate = template;
		}

		/// <summary>
		/// Toggles the ribbon buttons
		/// </summary>
		private void ToggleFilterRibbonButtons()
		{
			if (lstFilters.SelectedIndex != -1)
			{
				_editItem.IsEnabled = true;
				_removeItem.IsEnabled = true;
				_addToQuery.IsEnabled = true;
			}
			else
			{
				_editItem.IsEnabled = false;
				_removeItem.IsEnabled = false;
				_addToQuery.IsEnabled = false;
			}
		}

		/// <summary>
		/// Toggles the ribbon buttons (for rules box ribbon)
		/// </summary>
		private void ToggleRuleBoxRibbonButtons()
		{
			if (txtFilterConditions.Text.Length == 0)
			{
				_Clear.IsEnabled = false;
				_Verify.IsEnabled = false;
			}
			else
			{
				_Clear.IsEnabled = true;
				_Verify.IsEnabled = true;
			}


			// The operator, bracket and dropdown controls are usable only while at least one
			// filter exists.
			if (_cmbFilters.Items.Count == 0)
			{
				_logicAnd.IsEnabled = false;
				_logicOr.IsEnabled = false;
				_leftBracket.IsEnabled = false;
				_rightBracket.IsEnabled = false;
				_cmbFilters.IsEnabled = false;
			}
			else
			{
				_logicAnd.IsEnabled = true;
				_logicOr.IsEnabled = true;
				_leftBracket.IsEnabled = true;
				_rightBracket.IsEnabled = true;
				_cmbFilters.IsEnabled = true;
			}
		}

		#endregion

		#region Page Data Management

		/// <summary>
		/// Loading up all event item config into controls on page
		/// </summary>
		private void LoadData()
		{
			// fill form with data
			this.txtFilterConditions.Text = this.EventItem.FilterConditions.DesignTimeValue;

			//load additional event definition info
			this._SPFilters = this.EventItem.SPMetadataFilters;
			UpdateSPFiltersListView();
			UpdateFilterDropdown();
		}

		/// <summary>
		/// Save configuration on page into relevant objects within EventItem object
		/// </summary>
		private void SaveData()
		{
			// Save Filter Conditions
			this.EventItem.FilterConditions.Parts.Clear();
			// The whole expression is stored as one literal value part, replacing any previous
			// parts.
			this.EventItem.FilterConditions.Parts.Add(new ValueTypePart(this.txtFilterConditions.Text));
		}

		#endregion

		#region Validation Methods

		/// <summary>
		/// Used to validate the rules box, stops the user being able to get out of the page unless the input is valid.
		/// </summary>
		private bool ValidateExperssionStringAll()
		{
			//Check brackets are matching
			if (!CheckMatchingParintheses())
			{
				ShowK2Error(this.txtFilterConditions, SearchResources.errorMismatchedParintheses);
				return false;
			}

			//Check the experssion strings ends with a valid field
			if (!CheckExpressionStringEnd())
			{
				ShowK2Error(this.txtFilterConditions, SearchResources.errorIvalidField);
				return false;
			}

			//Check the expression string for mis-placed opers and brackets
			if (!ValidateExpressionString(this.txtFilterConditions.Text, this._SPFilters))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Checks the field is a valid Filter number
		/// </summary>
		private bool IsValidField(string field)
		{
			int fieldNumber;
			// TryParse fails on an empty or non-numeric string, for example "AND", which is
			// reported as an invalid field.
			bool success = Int32.TryParse(field.ToString().Trim(), out fieldNumber);

			if (success)
			{
				// Accepted numbers run from 0 up to the number of filters in the collection. With
				// 3 filters, "3" passes and "4" fails.
				if ((fieldNumber >= 0) && (fieldNumber <= this._SPFilters.Count))
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Validates the page, stops the user from moving from the page until the configuration is valid.
		/// </summary>
		private bool ValidatePage()
		{
			// check query Experssion syntax
			if (ValidateExperssionStringAll() == false)
			{
				return false;
			}
			// With filters defined, an empty expression is an error rather than a large-query
			// warning.
			if (_SPFilters.Count > 0 && this.txtFilterConditions.Text.Trim() == String.Empty)
			{
				ShowK2Error(this.txtFilterConditions, SearchResources.errorEnterAnExpression);
				return false;
			}

			//Ask user whether to perform the search with large input query
			if (this.txtFilterConditions.Text.Trim() == String.Empty && !_warningShown)
			{
				ModalWindowButtonTypes buttonSelect = SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(WizardHost.WindowHandle, ModalWindowIconTypes.Warning, SearchResources.infoInformationTitle, SearchResources.infoLargeQuery,
					ModalWindowButtonTypes.OK, ModalWindowButtonTypes.Cancel);
				// Set whether the user chooses OK or Cancel, so the question is not asked again.
				_warningShown = true;

				if (buttonSelect == ModalWindowButtonTypes.OK)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Checks the brackets are matching in the rules box
		/// </summary>
		private bool CheckMatchingParintheses()
		{
			int leftBrackets = 0;
			int rightBrackets = 0;
			bool brackectsMatched;

			// The running balance may never go negative. For ")(" the check fails at index 0 even
			// though the totals match at the end.
			for (int i = 0; i < txtFilterConditions.Text.Length; i++)
			{
				if (txtFilterConditions.Text[i] == '(')
				{
					leftBrackets++;
				}

				if (txtFilterConditions.Text[i] == ')')
				{
					rightBrackets++;
				}
				if (leftBrackets - rightBrackets < 0)
				{
					return false;
				}
			}

			// Any leftover unclosed left bracket also fails, for example "(1" ends with a balance
			// of 1.
			brackectsMatched = leftBrackets == rightBrackets ? true : false;

			return brackectsMatched;
		}

		/// <summary>
		/// Checks the end of the rule to make sure it does not end in an operator.
		/// </summary>
		private bool CheckExpressionStringEnd()
		{
			// Trimmed so a trailing space after an inserted AND/OR is still detected. Upper-cased
			// to match the labels regardless of case.
			string expressionString = txtFilterConditions.Text.Trim().ToUpper();

			if (expressionString.EndsWith(SearchResources.btnInsertLogicAnd.ToUpper()) ||
				expressionString.EndsWith(SearchResources.btnInsertLogicOr.ToUpper()))
			{
				return false;
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		/// Checks overall syntax of the experssion string
		/// </summary>
		public bool ValidateExpressionString(string expressionString,
			SPMetaDataFilterCollection spMetaDataFilters)
		{
			// The text is upper-cased first so typed "and"/"or" match the upper-cased AND/OR
			// resource labels. Bracket labels are compared as they stand. The scan alternates
			// between Field mode (a filter number) and Operator mode (AND, OR or a bracket). It
			// returns false on the first error after showing it against the rules box.
			expressionString = expressionString.ToUpper();
			ValidationMode mode = ValidationMode.Field;

			int endOfField = 0;
			int endOfOper = 0;
			string field = string.Empty;

			//Jump over any leading left brackets
			int currPos = 0;
			// Spaces count as left brackets here (see OperatorIsLeftBracket), so both leading
			// spaces and leading left brackets are skipped before the first field.
			while (currPos < expressionString.Length)
			{
				if (OperatorIsLeftBracket(currPos, expressionString))
				{
					currPos++;
				}
				else
				{
					break;
				}
			}

			//scan the string chars
			while (currPos < expressionString.Length)
			{
				if (mode == ValidationMode.Field)
				{
					//Get then validate the field
					this.lastOperatorIsRightBracket = false;
					// The field runs up to the nearest bracket, AND or OR, or to the end of the
					// text. For "2 AND 3" from position 0 the length is 2, giving "2 ";
					// IsValidField trims it before parsing.
					endOfField = EndOfCurrentField(expressionString.Substring(currPos));
					field = expressionString.Substring(currPos, endOfField);

					if (!this.IsValidField(field))
					{
						ShowK2Error(this.txtFilterConditions, SearchResources.errorIvalidField);
						return false;
					}
					else
					{
						currPos = currPos + endOfField;
					}

					//Check the next char
					if (currPos != expressionString.Length)
					{
						// A field followed directly by a left bracket, such as "1(", is rejected
						// because only an operator or a right bracket may follow a field.
						if (OperatorIsLeftBracket(currPos, expressionString))
						{
							ShowK2Error(this.txtFilterConditions, SearchResources.errorLeftBrakcetNotAllowed.Replace("{0}", SearchResources.btnInsertLeftBracket));
							return false;
						}
					}

					mode = ValidationMode.Operator;
				}
				else if (mode == ValidationMode.Operator)
				{
					this.lastOperatorIsRightBracket = false;
					// This may set lastOperatorIsRightBracket when the token is a right bracket.
					// The check after the skip loop below depends on that.
					endOfOper = this.ExtractOperator(currPos, expressionString);

					if (endOfOper != -1)
					{
						currPos = currPos + endOfOper;
					}
					else
					{
						ShowK2Error(this.txtFilterConditions, SearchResources.errorIvalidField);
						return false;
					}

					mode = ValidationMode.Field;

					//Jump over any leading left brackets
					while (currPos < expressionString.Length)
					{
						if (OperatorIsLeftBracket(currPos, expressionString))
						{
							currPos++;
						}
						else
						{
							break;
						}
					}

					// After a right bracket the next token must be another operator or bracket,
					// not a field. So "(1) AND 2" is read as ")" then "AND" without looking for a
					// number in between.
					if (this.lastOperatorIsRightBracket == true)
					{
						mode = ValidationMode.Operator;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Check whether this operator of this string char is left bracket
		/// </summary>
		private bool OperatorIsLeftBracket(int startIndex, string expressionString)
		{
			// A single space is accepted as well as the left-bracket label. That lets the skip
			// loops consume whitespace between tokens.
			if ((expressionString.Substring(startIndex,
				SearchResources.btnInsertLeftBracket.Length) == SearchResources.btnInsertLeftBracket) ||
				expressionString.Substring(startIndex, 1) == " ")
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Check whether this operator of this string char is right bracket
		/// </summary>
		private bool OperatorIsRightBracket(int startIndex, string expressionString)
		{
			// A space counts as a match here too, but only a real bracket sets
			// lastOperatorIsRightBracket.
			if (expressionString.Substring(startIndex, SearchResources.btnInsertRightBracket.Length) ==
				SearchResources.btnInsertRightBracket ||
				expressionString.Substring(startIndex, 1) == " ")
			{
				if (expressionString.Substring(startIndex, 1) != " ")
				{
					this.lastOperatorIsRightBracket = true;
				}

				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Gets the length of the operator at the given position, or -1 if there is none
		/// </summary>
		private int ExtractOperator(int startIndex, string expressionString)
		{
			//Check for AND
			if ((startIndex + SearchResources.btnInsertLogicAnd.Length) <= expressionString.Length)
			{
				// Candidates are tried in the order AND, OR, left bracket, right bracket. The
				// first one whose label matches at startIndex wins, and its label length is
				// returned so the caller can advance past it.
				if (expressionString.Substring(startIndex,
					SearchResources.btnInsertLogicAnd.Length) ==
					SearchResources.btnInsertLogicAnd.ToUpper())
				{
					return SearchResources.btnInsertLogicAnd.Length;
				}
			}

			//Check for OR
			if ((startIndex + SearchResources.btnInsertLogicOr.Length) <= expressionString.Length)
			{
				if (expressionString.Substring(startIndex,
					SearchResources.btnInsertLogicOr.Length) ==
					SearchResources.btnInsertLogicOr.ToUpper())
				{
					return SearchResources.btnInsertLogicOr.Length;
				}
			}

			//Check for Left Bracket
			if ((startIndex + SearchResources.btnInsertLeftBracket.Length) <= expressionString.Length)
			{
				if (expressionString.Substring(startIndex,
					SearchResources.btnInsertLeftBracket.Length) ==
					SearchResources.btnInsertLeftBracket)
				{
					return SearchResources.btnInsertLeftBracket.Length;
				}
			}

			//Check for right Bracket
			if ((startIndex + SearchResources.btnInsertRightBracket.Length) <= expressionString.Length)
			{
				if (expressionString.Substring(startIndex,
					SearchResources.btnInsertRightBracket.Length) ==
					SearchResources.btnInsertRightBracket)
				{
					// Recorded so ValidateExpressionString stays in Operator mode after a closing
					// bracket.
					this.lastOperatorIsRightBracket = true;
					return SearchResources.btnInsertRightBracket.Length;
				}
			}
			// -1 means no operator starts here. The caller reports it as an invalid field.
			return -1;
		}

		/// <summary>
		/// Gets the min number that is a positive number
		/// </summary>
		private int MinPositiveNumer(int val1, int val2)
		{
			// A negative value means "not found" (IndexOf result) and is ignored. Zero is a real
			// position and can win: MinPositiveNumer(-1, 7) is 7, MinPositiveNumer(0, 7) is 0.
			if (val1 < 0)
				return val2;
			if (val2 < 0)
				return val1;
			if (val1 < val2)
				return val1;
			return val2;
		}

		/// <summary>
		/// Gets the position where the current field ends in the given expression.
		/// </summary>
		private int EndOfCurrentField(string experssionString)
		{
			int leftBracketFirst = -1;
			int rightBracketFirst = -1;
			int andFirst = -1;
			int oreFirst = -1;
			int position = -1;


			leftBracketFirst = experssionString.IndexOf(SearchResources.btnInsertLeftBracket);
			rightBracketFirst = experssionString.IndexOf(SearchResources.btnInsertRightBracket);
			andFirst = experssionString.IndexOf(SearchResources.btnInsertLogicAnd.ToUpper());
			oreFirst = experssionString.IndexOf(SearchResources.btnInsertLogicOr.ToUpper());

			// Starting from the full length means a field with no following token extends to the
			// end. For "3" the result is 1.
			position = experssionString.Length;
			position = MinPositiveNumer(leftBracketFirst, position);
			position = MinPositiveNumer(rightBracketFirst, position);
			position = MinPositiveNumer(andFirst, position);
			position = MinPositiveNumer(oreFirst, position);

			if (leftBracketFirst == -1 && rightBracketFirst == -1 && andFirst == -1 && oreFirst == -1)
			{
				position = experssionString.Length;
			}

			return position;
		}
		#endregion

		#endregion

		#endregion

		#region Public Methods
		#endregion

		#region Public Enums

		/// <summary>
		/// For storing whether what we are doing with an item
		/// </summary>
		public enum ItemActions
		{
			AddItem, EditItem
		}

		/// <summary>
		/// Mode for validation the Filter Experssion or Search Criteria
		/// </summary>
		enum ValidationMode
		{
			Field,
			Operator,
			Brackets
		}
		#endregion
	}
}
