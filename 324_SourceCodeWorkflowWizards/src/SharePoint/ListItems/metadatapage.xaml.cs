/*
 * Shows the SharePoint list fields for the current list item action (create, update or load
 * metadata) and writes the values the user enters back into the definition's current item. Each
 * time the page is activated, InitScreen replaces the SharePointMetaDataView in the grid and calls
 * BuildDataSet. BuildDataSet resolves the design-time site URL, list and content type, fetches the
 * matching fields and shows them with any existing metadata. On deactivation, the title and
 * metadata are cloned from the view into the current item. The design-time link opens a dialog
 * whose site, list and content type values are stored in the definition. For a Delete update with
 * process field parts, the values can also be requested automatically, and cancelling returns the
 * user to the previous page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SourceCode.Framework;
using SourceCode.SharePoint.WebServices;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Common;
using SourceCode.Workflow.Common.SharePoint;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SharePoint.ListItems;
using SourceCode.Workflow.SharePoint.Common;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Wizards.SharePoint.Browser;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Wizards.SharePoint.Controls;

namespace SourceCode.Workflow.Wizards.SharePoint.ListItems
{
    /// <summary>
    /// Interaction logic for MetaDataPage.xaml
    /// </summary>
    public partial class MetaDataPage : WizardPage 
    {
        #region Instance Variables
        /// <summary>
        /// Used only while the page's own Wizard is null; once Wizard is set, the getter overwrites
        /// this field with it.
        /// </summary>
        private PropertyWizard _propertyWizard;
        /// <summary>
        /// Resource Manager for this plugin.
        /// </summary>
        private ResManager _resMngr;
        private WizardData _wizardData;
        private SharePointValidation _sharePointValidation;
        private ListItemWizardDefinition _listItemWizardDefinition;
	    private SharePointMetaDataView _metaDataListView = null;
		private bool _showDesignTimeValues = false;
        private K2Field _tmpDesignSiteURL;
        private K2Field _tmpDesignDocLib;
        private K2Field _tmpDesignCType;
        private CreateItem _currentCreateItem;
        private UpdateItem _currentUpdateItem;
        private LoadMetaDataItem _currentLoadMetaDataItem;
        private ManagePage _hostPage;

        #endregion

        #region Public Methods

        /// <summary>
        /// The plugin's property wizard instance
        /// </summary>
        public PropertyWizard PropertyWizard
        {
            get
            {
                // Throws when neither an explicit value nor the page's Wizard is available.
                if (_propertyWizard == null && Wizard == null)
                {
                    throw new NullReferenceException("PropertyWizard cannot be null.");
                }
                if (Wizard != null)
                {
                    _propertyWizard = Wizard;
                }
                return _propertyWizard;
            }
            set 
            {
                _propertyWizard = value; 
            }
        }

        public ListItemEvent Event
        {
            // Null when DataObject is not a ListItemEvent; EventItem then throws
            // NullReferenceException because it casts without a check.
            get { return DataObject as ListItemEvent; }
        }

        public ListItemEventItem EventItem
        {
            get { return (DataObject as ListItemEvent).EventItem; }
        }

        /// <summary>
        /// The plugin's resource manager
        /// </summary>
        public ResManager ResMngr
        {
            get
            {
                if (_resMngr == null)
                {
                    _resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.ListItems.Resources.Resource");
                }

                return _resMngr;
            }
        }

        public System.Globalization.CultureInfo CI
        {
            get { return System.Globalization.CultureInfo.CurrentUICulture; }
        }

        public WizardData WizardData
        {
            get { return _wizardData; }
            set { _wizardData = value; }
        }

        public SharePointValidation SharePointValidation
        {
            get
            {
                // _isSPValidationHostNull starts true, so the first access always creates an
                // instance. An instance built while the host was null is rebuilt on each access
                // until a host exists, after which the cached one is reused.
                if (_sharePointValidation == null || _isSPValidationHostNull)
                {
                    _isSPValidationHostNull = PropertyWizard.Host == null;
                    _sharePointValidation = new SharePointValidation(PropertyWizard.Host, this.DataObject, _wizardData.GlobalCredentialCache);
                }
                return _sharePointValidation;
            }
            set
            {
                _sharePointValidation = value;
            }
        }
        /// <summary>
        /// Records whether the host was null when the validation object was last created.
        /// </summary>
        private bool _isSPValidationHostNull = true;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="MetaDataPage"/> class.
        /// </summary>
        public MetaDataPage(PersistableContainerObject obj, WizardData wizardData, ManagePage hostPage) : base(obj)
        {
            InitializeComponent();
            _wizardData = wizardData;
			// Reached through the event item's parent event, so construction requires DataObject
			// to be a ListItemEvent whose event item has a ListItemEvent parent.
			_listItemWizardDefinition = (((EventItem.Parent as ListItemEvent)).WizardDefinition as ListItemWizardDefinition);
            _hostPage = hostPage;
            // The help index depends on the action, and an Update with the Delete sub-action gets
            // its own index. Any other action leaves PageHelpIndex unchanged.
            switch (_listItemWizardDefinition.SelectedAction)
            {
                case ListItem.ActionTypes.Create:
                    PageHelpIndex = "15004";
					break;
                case ListItem.ActionTypes.Update:
                    if (_listItemWizardDefinition.SubActionType.Equals(SubActionTypes.Delete))
					{
						PageHelpIndex = "15008";
					}
					else
					{
						PageHelpIndex = "15006";
					}
                    break;
                case ListItem.ActionTypes.GetMetaData:
                    PageHelpIndex = "15014";
    				break;
            }
			// Unsubscribed again in Dispose.
			lblSetupDesignTimeValues.MouseDown += new MouseButtonEventHandler(lblSetupDesignTimeValues_MouseDown);
        }

		protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();

            InitializeResources();
        }

        protected override bool OnActivate()
        {
            // Runs on every activation, so the view is recreated and its fields reloaded each time
            // the page is shown.
            InitializePageContent();
            return true;
        }
        protected override bool OnDeactivate()
        {
			try
			{
                // Values are cloned so the current item does not share field instances with the
                // view, which is replaced on the next activation. Only Create also stores the item
                // title.
                switch (_listItemWizardDefinition.SelectedAction)
			    {
					case ListItem.ActionTypes.Create:
                        _currentCreateItem = _listItemWizardDefinition.CurrentItem as CreateItem;
				        _currentCreateItem.ItemTitle = _metaDataListView.ItemTitle.Clone<K2Field>();
                        _currentCreateItem.MetaDataDetail = _metaDataListView.ResultSet.Clone<K2Field>();
                        break;
					case ListItem.ActionTypes.Update:
                        _currentUpdateItem = _listItemWizardDefinition.CurrentItem as UpdateItem;
				        _currentUpdateItem.MetaDataDetail = _metaDataListView.ResultSet.Clone<K2Field>();
				        break;
					case ListItem.ActionTypes.GetMetaData:
                        _currentLoadMetaDataItem = _listItemWizardDefinition.CurrentItem as LoadMetaDataItem;
                        _currentLoadMetaDataItem.MetaDataDetail = _metaDataListView.ResultSet.Clone<K2Field>();
				        break;
			    }
				_metaDataListView.OnDeactivate();
				return true;
			}
			catch(Exception ex)
			{
				// Any failure is rethrown as a plain Exception that carries only the original
				// message.
				throw new Exception(ex.Message);
			}
		}
        protected override bool OnValidate()
        {
            // If the view has not yet shown data, it is loaded now, so ControlValid reflects the
            // fetched fields.
            if (!_metaDataListView.HasExecuted) { BuildDataSet(); }
            return _metaDataListView.ControlValid;
        }

        /// <summary>
        /// Cleans up resources
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (lblSetupDesignTimeValues != null)
                {
                    lblSetupDesignTimeValues.MouseDown -= new MouseButtonEventHandler(lblSetupDesignTimeValues_MouseDown);
                }
                // The temporary fields may be the definition's own fields, which stay in use.
                if (_tmpDesignSiteURL != null && !object.ReferenceEquals(_tmpDesignSiteURL, _listItemWizardDefinition.DesignTimeSiteURL))
                {
                    _tmpDesignSiteURL.Dispose();
                    _tmpDesignSiteURL = null;
                }
                if (_tmpDesignDocLib != null && !object.ReferenceEquals(_tmpDesignDocLib, _listItemWizardDefinition.DesignTimeListName))
                {
                    _tmpDesignDocLib.Dispose();
                    _tmpDesignDocLib = null;
                }
                if (_metaDataListView != null)
                {
                    _metaDataListView.Dispose();
                    _metaDataListView = null;
                }
                if (_tmpDesignCType != null && !object.ReferenceEquals(_tmpDesignCType, _listItemWizardDefinition.DesignTimeContentType))
                {
                    _tmpDesignCType.Dispose();
                    _tmpDesignCType = null;
                }
                if (_sharePointValidation != null)
                {
                    _sharePointValidation.Dispose();
                }
                if(_resMngr != null)
                {
                    _resMngr.Dispose();
                }
            }
            // Cleared even when disposing is false.
            _sharePointValidation = null;
            _resMngr = null;
            _currentCreateItem = null;
            _currentUpdateItem = null;
            _currentLoadMetaDataItem = null;
            _hostPage = null;
            base.Dispose(disposing);
        }

        #region Methods
        private void lblSetupDesignTimeValues_MouseDown(object sender, MouseButtonEventArgs e)
		{
            // The temporary fields start as the definition's own instances and are passed by ref,
            // so the dialog may replace them. The resulting references are written back to the
            // definition whichever button was pressed.
            _tmpDesignSiteURL = _listItemWizardDefinition.DesignTimeSiteURL;
            _tmpDesignDocLib = _listItemWizardDefinition.DesignTimeListName;
            _tmpDesignCType = _listItemWizardDefinition.DesignTimeContentType;

            ModalWindowButtonTypes buttonOk = new ModalWindowButtonTypes();
            
            //popup NEW UI form
            buttonOk = SharePointValidation.QuerySharePointContentType(PropertyWizard.Host, EventItem, ref _tmpDesignSiteURL, false, ref _tmpDesignDocLib, false, ref _tmpDesignCType, false, false, BrowserType.Lists, _wizardData.GlobalCredentialCache);
            _listItemWizardDefinition.DesignTimeSiteURL = _tmpDesignSiteURL;
            _listItemWizardDefinition.DesignTimeListName = _tmpDesignDocLib;
            _listItemWizardDefinition.DesignTimeContentType = _tmpDesignCType;

		
			// Ok reloads the fields from the chosen design-time values, and Reset clears the view.
			// Any other result leaves the view as it was.
			if (buttonOk == ModalWindowButtonTypes.Ok)
			{
				BuildDataSet();
			}
            else if (buttonOk == ModalWindowButtonTypes.Reset)
            {
                _metaDataListView.ClearItems();
            }
		}

        private void InitializePageContent()
        {
            InitializeResources();
            InitScreen();
        }

        private void InitializeResources()
        {
            ResMngr.InitializeResources(this);
            lblSetupDesignTimeValues.Cursor = Cursors.Hand;
            lblSetupDesignTimeValues.TextDecorations = TextDecorations.Underline;
            lblSetupDesignTimeValues.Text = SPSharedResources.labelSetupDesignTimeValues;
        }

        private void BuildDataSet()
        {
            // If no action case matches, designSPSUrl stays empty and the loading block below is
            // skipped.
            string designSPList = "";
            K2Field designContentType = null;
            string designSPContentType = "";
            // Empty fallback detail, used when neither the current item nor a selected event item
            // supplies one.
            K2Field designMetaDataDetail = new K2Field(this.EventItem);
		    string designSPSUrl = "";
			try
			{
				switch (_listItemWizardDefinition.SelectedAction)
				{
                    case ListItem.ActionTypes.Create:
                        _currentCreateItem = _listItemWizardDefinition.CurrentItem as CreateItem;
                        designSPSUrl = SharePointValidation.GetSharePointSite(_currentCreateItem.SPSUrl, _listItemWizardDefinition.DesignTimeSiteURL).DesignTimeValue;
                        designSPList = SharePointValidation.GetSharePointList(_currentCreateItem.ListName, _listItemWizardDefinition.DesignTimeListName).DesignTimeValue;
                        // Keeps only the part before the first slash, for example "Tasks/Folder"
                        // becomes "Tasks".
                        designSPList = designSPList.Contains("/") ? designSPList.Split('/')[0] : designSPList;
                        designContentType = _currentCreateItem.ContentType;
                        designSPContentType = SharePointValidation.GetSharePointContentType(_currentCreateItem.ContentType, _listItemWizardDefinition.DesignTimeContentType).DesignTimeValue;
						// The current item's detail is used when its design-time value is
						// non-empty. Otherwise, when SelectedItemID is -1 the empty fallback is
						// used, and for any other ID the detail comes from the event's CreateColl
						// entry at that index.
						designMetaDataDetail = ((_currentCreateItem.MetaDataDetail).DesignTimeValue.Equals("")) ?
                                                    (_listItemWizardDefinition.SelectedItemID.Equals(-1)) ? //if no item is selected use the default value
						                            designMetaDataDetail :
                                                    EventItem.CreateColl[_listItemWizardDefinition.SelectedItemID].MetaDataDetail //get selected item from the event itsself
						                            : _currentCreateItem.MetaDataDetail;
						break;
                    case ListItem.ActionTypes.Update:
                        _currentUpdateItem = _listItemWizardDefinition.CurrentItem as UpdateItem;
						if(_listItemWizardDefinition.SubActionType.Equals(SubActionTypes.Delete))
						{
                            // For Delete, a process field with at least one part shows the
                            // design-time link. If the design-time site URL or list name is empty,
                            // it also asks for the values.
                            if (!_currentUpdateItem.ProcessField.Parts.Count.Equals(0))
							{
								_showDesignTimeValues = true;
                                lblSetupDesignTimeValues.Visibility = Visibility.Visible;
                                if (_listItemWizardDefinition.DesignTimeSiteURL.DesignTimeValue.Equals("") ||
                                    _listItemWizardDefinition.DesignTimeListName.DesignTimeValue.Equals(""))
                                {
                                    GetDesignTimeValues(_currentUpdateItem);
                                }
							}
						}
                        // The item's field and the definition's design-time field are combined by
                        // the validation helper, and only the resulting DesignTimeValue is used
                        // below.
                        designSPSUrl = SharePointValidation.GetSharePointSite(_currentUpdateItem.SPSUrl, _listItemWizardDefinition.DesignTimeSiteURL).DesignTimeValue;
                        designSPList = SharePointValidation.GetSharePointList(_currentUpdateItem.ListName, _listItemWizardDefinition.DesignTimeListName).DesignTimeValue;
                        designContentType = _currentUpdateItem.ContentType;
                        designSPContentType = SharePointValidation.GetSharePointContentType(_currentUpdateItem.ContentType, _listItemWizardDefinition.DesignTimeContentType).DesignTimeValue;
						// Same choice as for Create, but the fallback comes from UpdateColl.
						designMetaDataDetail = ((_currentUpdateItem.MetaDataDetail).DesignTimeValue.Equals("")) ?
						                            (_listItemWizardDefinition.SelectedItemID.Equals(-1)) ? //if no item is selected use the default value
						                            designMetaDataDetail :
                                                    EventItem.UpdateColl[_listItemWizardDefinition.SelectedItemID].MetaDataDetail //get selected item from the event itsself
                        : _currentUpdateItem.MetaDataDetail;
						break;
                    case ListItem.ActionTypes.GetMetaData:
                        _currentLoadMetaDataItem = _listItemWizardDefinition.CurrentItem as LoadMetaDataItem;
                        designSPSUrl = SharePointValidation.GetSharePointSite(_currentLoadMetaDataItem.SPSUrl, _listItemWizardDefinition.DesignTimeSiteURL).DesignTimeValue;
                        designSPList = SharePointValidation.GetSharePointList(_currentLoadMetaDataItem.ListName, _listItemWizardDefinition.DesignTimeListName).DesignTimeValue;
                        designContentType = _currentLoadMetaDataItem.ContentType;
                        designSPContentType = SharePointValidation.GetSharePointContentType(_currentLoadMetaDataItem.ContentType, _listItemWizardDefinition.DesignTimeContentType).DesignTimeValue;
                        // Same choice as for Create, but the fallback comes from LoadMetaDataColl.
                        designMetaDataDetail = ((_currentLoadMetaDataItem.MetaDataDetail).DesignTimeValue.Equals("")) ?
                                                    (_listItemWizardDefinition.SelectedItemID.Equals(-1)) ? //if no item is selected use the default value
                                                    designMetaDataDetail :
                                                    EventItem.LoadMetaDataColl[_listItemWizardDefinition.SelectedItemID].MetaDataDetail //get selected item from the event itsself
                                                    : _currentLoadMetaDataItem.MetaDataDetail;
						break;
				}

                // Without a site URL nothing is fetched and the view keeps its current content.
                if (!designSPSUrl.Equals(""))
                {
                    using (SourceCode.Workflow.SharePoint.Common.Sites sites = new SourceCode.Workflow.SharePoint.Common.Sites(designSPSUrl))
                    {
                        // Fields are loaded only when the site validates with the cached
                        // credentials; otherwise the view is not changed.
                        if (sites.IsValid(_wizardData.GlobalCredentialCache,false))
                        {
                            K2SPField[] fields = null;
                            // When the value names a content type of the list, only that content
                            // type's fields are fetched; otherwise all list fields are fetched.
                            if(SharePointValidation.IsContentType(designSPSUrl, designSPList, designSPContentType))
                            {
                                using (Lists lists = new Lists(designSPSUrl))
                                {
                                    fields = lists.GetListFieldsByContentType(designSPList, designSPContentType, true, _wizardData.GlobalCredentialCache);
                                }
                            }
                            else
                            {
                                using (Lists lists = new Lists(designSPSUrl))
                                {
                                    fields = lists.GetListFields(designSPList, true, false, _wizardData.GlobalCredentialCache);
                                }
                            }
                            // Create hides read-only fields, shows defaults and validates required
                            // fields. Update hides read-only fields and marks the view as an
                            // update. GetMetaData shows read-only fields and marks it as a load.
                            switch (_listItemWizardDefinition.SelectedAction)
                            {
                                case ListItem.ActionTypes.Create:
                                    _metaDataListView.ShowReadOnlyFields = false;
                                    _metaDataListView.ShowDefaultValues = true;
                                    _metaDataListView.ValidateRequiredFields = true;
                                    break;
                                case ListItem.ActionTypes.Update:
                                    _metaDataListView.ShowReadOnlyFields = false;
                                    _metaDataListView.IsUpdateAction = true;
                                    break;
                                case ListItem.ActionTypes.GetMetaData:
                                    _metaDataListView.IsLoadAction = true;
                                    _metaDataListView.ShowReadOnlyFields = true;
                                    break;
                            }
                            // A clone is given, so the view does not share the item's content type
                            // field.
                            _metaDataListView.SelectedContentType = designContentType.Clone<K2Field>();
                            _metaDataListView.Show(fields, designMetaDataDetail);
                        }
                    }
                }

            }
			catch( Exception ex )
			{
				// Any failure while resolving or fetching is shown inside the view instead of
				// propagating to the wizard.
				_metaDataListView.ShowError(ex.Message);
			}
        }

        private void GetDesignTimeValues(UpdateItem currentItem)
        {
            // Appends a part built from a fixed identifier to each temporary field before the
            // evaluation dialog; InitScreen must already have created these fields.
            _tmpDesignSiteURL.Parts.Add(new ValueTypePart("{F80D552A-515D-40de-87EE-3A3BC7087BF0}"));
            _tmpDesignDocLib.Parts.Add(new ValueTypePart("{12C29B8E-ABCD-4043-B7F7-7044DCD93B25}"));
            _tmpDesignCType.Parts.Add(new ValueTypePart("{CCED894C-0F17-4f35-AD56-F42EBFB3DA69}"));

            if (SharePointValidation.EvaluateDesignTimeSharePointContentType(
                    (currentItem).SPSUrl, 
                    ref _tmpDesignSiteURL, 
                    (currentItem).ListName, 
                    ref _tmpDesignDocLib, 
                    (currentItem).ContentType, 
                    ref _tmpDesignCType,
                    true, 
                    false, 
                    BrowserType.Lists
                ) == ModalWindowButtonTypes.Ok)
            {

                // On Ok, clones are stored, so later clearing of the temporary fields does not
                // touch the definition.
                _listItemWizardDefinition.DesignTimeSiteURL = _tmpDesignSiteURL.Clone<K2Field>();
                _listItemWizardDefinition.DesignTimeListName = _tmpDesignDocLib.Clone<K2Field>();
                _listItemWizardDefinition.DesignTimeContentType = _tmpDesignCType.Clone<K2Field>();
            }
            else
            {
                // On any other result the added parts are removed again and the user is sent back
                // one page. In advanced mode this goes through the host page's mini wizard,
                // otherwise through the property wizard host.
                _tmpDesignSiteURL.Parts.Clear();
                _tmpDesignDocLib.Parts.Clear();
                _tmpDesignCType.Parts.Clear();
                if (_listItemWizardDefinition.RunAdvancedMode)
                {
                    IModalWindow host = _hostPage.MiniWizardHost;
                    host.GoPreviousPage();
                }
                else
                {
                    PropertyWizard.Host.ShowPreviousPage();
                }
            }

        }
        #endregion

        #region Control Logic
		public void InitScreen()
		{
            // Hidden until BuildDataSet shows it for the Delete case.
            lblSetupDesignTimeValues.Visibility = Visibility.Collapsed;
            // Fresh temporary fields for each activation; Dispose frees them only when they are
            // not the definition's own instances.
            _tmpDesignSiteURL = new K2Field(this.EventItem);
            _tmpDesignDocLib = new K2Field(this.EventItem);
            _tmpDesignCType = new K2Field(this.EventItem);
            // Without a host nothing is built, and any earlier view stays in place.
            if (PropertyWizard.Host != null)
            {
                if (_metaDataListView != null)
                {
                    // The previous view is taken out of the grid and disposed before its
                    // replacement is added.
                    grdMain.Children.Remove(_metaDataListView);
                    _metaDataListView.Dispose();
                }
                _metaDataListView = new SharePointMetaDataView(this.EventItem, PropertyWizard.Host, this, _wizardData.CurrentActivity);
                if(grdMain.Children.Contains(_metaDataListView)) {grdMain.Children.Remove(_metaDataListView);}
                grdMain.Children.Add(_metaDataListView);
                // Loads the fields as soon as the new view is in the grid.
                BuildDataSet();
            }
        }
        #endregion
     }
}
