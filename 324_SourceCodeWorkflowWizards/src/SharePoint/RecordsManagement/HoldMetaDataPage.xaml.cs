/*
 * Lets the user set the metadata values applied to a records hold. Each time the page is shown, it
 * resolves the SharePoint site, fetches the fields of the chosen list and rebuilds a
 * SharePointMetaDataView, seeded with the hold's stored metadata. When the page is left, it writes
 * the view's result and the record's site URL back to OfficialHold and has the wizard toggle its
 * pages. The page can run under either of two wizard types reached through DataObject, and the
 * m-prefixed helpers forward to whichever one is present. LoadData sets a failure flag that
 * OnValidate reads, so a page whose load threw an exception is never accepted.
 */
#region Using Directives

using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Events.SmartObject;
using SourceCode.Workflow.Design.SharePoint.RecordsManagement;
using SourceCode.Workflow.Events.SharePoint.Design;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Wizards.SharePoint.Controls;
using SourceCode.Workflow.Wizards.SharePoint.DocumentLibrary.Common;
using SourceCode.Workflow.Wizards.SharePoint.HelperControls;
using SourceCode.Workflow.Wizards.SharePoint.RecordsManagement.Common;
using SourceCode.Workflow.Wizards.SharePoint.RecordsManagement.Resources;
using SourceCode.Workflow.Wizards.SharePoint.RecordsManagement.Validation;
using SourceCode.Framework;
using SourceCode.SharePoint.WebServices;
using SourceCode.Workflow.Design.SharePoint.DocumentLibrary;
using SourceCode.Workflow.SharePoint.Common;
using Lists = SourceCode.Workflow.SharePoint.Common.Lists;

#endregion

namespace SourceCode.Workflow.Wizards.SharePoint.RecordsManagement
{
    /// <summary>
    /// Interaction logic for HoldMetaDataPage.xaml
    /// </summary>
    public partial class HoldMetaDataPage
    {
        #region Private Members

        /// <summary>
        /// Localizes this page's own UI from the wizard's resource path; it is separate from
        /// _resMngr, which loads a fixed resource set on first use.
        /// </summary>
        private ResManager _resourceManager;
        private SPOfficialFiles _OfficialFile;
        private SPRecordHold _OfficialHold;
        /// <summary>
        /// Fields of the selected list, filled by LoadData; null when the lookup in
        /// GetSPObjectFields failed, and an empty array when no list is chosen.
        /// </summary>
        private K2SPField[] _k2SPFields;

        /// <summary>
        /// Rebuilt on every LoadData and hosted in ContentGrid; the previous instance is removed
        /// and disposed first.
        /// </summary>
        private SharePointMetaDataView _metaDataListView;
        /// <summary>
        /// Container passed to the view to seed it: either a fresh K2Field or the hold's stored
        /// metadata.
        /// </summary>
        private K2Field _tempMetaDataContainer;
        /// <summary>
        /// Site URL resolved in LoadData, which GetSPObjectFields resolves again to get the site
        /// address string.
        /// </summary>
        private K2Field _siteURL;
        private PropertyWizard _propertyWizard;
        private ResManager _resMngr;
        private System.Net.CredentialCache _credCache;
        private Process _currentProcess;
        private K2Field _designTimeSiteURL;
        private K2Field _list;
        private bool _getFieldsForList;
        /// <summary>
        /// Set when LoadData throws and cleared at the start of each load; while it is set,
        /// OnValidate rejects the page.
        /// </summary>
        private bool _loadFailed;

        #endregion

        #region Public properties

        /// <summary>
        /// A reference to the current wizard.
        /// </summary>
        private RecordsManagementWizard RecordsManagementWizard
        {
            get
            {
                // The "as" cast yields null when DataObject is not of this type; the helpers below
                // test this wizard first and then the property wizard.
                return DataObject as RecordsManagementWizard;
            }
        }

        /// <summary>
        /// A reference to the current wizard.
        /// </summary>
        private RecordsManagementPropertyWizard RecordsManagementPropertyWizard
        {
            get
            {
                // Null unless DataObject is a RecordsManagementPropertyWizard.
                return DataObject as RecordsManagementPropertyWizard;
            }
        }

        /// <summary>
        /// Property accessor for `OfficialFile`.
        /// </summary>
        public SPOfficialFiles OfficialFile
        {
            get { return _OfficialFile; }
            set { _OfficialFile = value; }
        }

        /// <summary>
        /// Property accessor for `OfficialHold`.
        /// </summary>
        public SPRecordHold OfficialHold
        {
            get { return _OfficialHold; }
            set { _OfficialHold = value; }
        }

        /// <summary>
        /// Property accessor for `PropertyWizard`.
        /// </summary>
        public PropertyWizard PropertyWizard
        {
            get { return _propertyWizard; }
            set { _propertyWizard = value; }
        }

        /// <summary>
        /// Property accessor for `ResMngr`.
        /// Initializes a new ResManager object if required.
        /// </summary>
        public ResManager ResMngr
        {
            get
            {
                // Created on first access and disposed in Dispose.
                if (_resMngr == null)
                {
                    _resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.Events.EventsResources");
                }
                return _resMngr;
            }
        }

        /// <summary>
        /// Property accessor for `CI`.
        /// </summary>
        public CultureInfo CI
        {
            // Read fresh on every call, so it follows any change to the UI culture.
            get { return CultureInfo.CurrentUICulture; }
        }

        /// <summary>
        /// Property accessor for `CredCache`.
        /// </summary>
        public System.Net.CredentialCache CredCache
        {
            get { return _credCache; }
            set { _credCache = value; }
        }

        /// <summary>
        /// Property accessor for `CurrentProcess`.
        /// </summary>
        public Process CurrentProcess
        {
            get { return _currentProcess; }
            set { _currentProcess = value; }
        }

        /// <summary>
        /// Property accessor for `DesignTimeSiteURL`.
        /// </summary>
        public K2Field DesignTimeSiteURL
        {
            get { return _designTimeSiteURL; }
            set { _designTimeSiteURL = value; }
        }

        /// <summary>
        /// Property accessor for `List`.
        /// </summary>
        public K2Field List
        {
            get { return _list; }
            set { _list = value; }
        }

        /// <summary>
        /// Given instances at construction so they are never null before LoadData replaces them;
        /// Dispose sets them to null.
        /// </summary>
        private K2Field _designTimeRecordsURL = new K2Field();
        private K2Field _designTimeRecordsList = new K2Field();

        /// <summary>
        /// Property accessor for `GetFieldsForLists`.
        /// </summary>
        public bool GetFieldsForLists
        {
            get { return _getFieldsForList; }
            set { _getFieldsForList = value; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="HoldMetaDataPage"/> class.
        /// </summary>
        /// <param name="obj">The object.</param>
        public HoldMetaDataPage(PersistableContainerObject obj)
            : base(obj)
        {
            InitializeComponent();
            // Help topic index used by the wizard framework for this page.
            PageHelpIndex = "17015";
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Called when initializes.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            // Resources are loaded once, after base initialization, and are not reloaded on each
            // activation.
            InitializeResources();            
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Called when activate.
        /// </summary>
        /// <returns></returns>
        protected override bool OnActivate()
        {
            // Reloads on every activation, so the view reflects the current OfficialFile,
            // OfficialHold and List. It returns true even when loading failed; the failure
            // surfaces at validation instead.
            LoadData();            
            return true;
        }

        /// <summary>
        /// Called when deactivate.
        /// </summary>
        /// <returns></returns>
        protected override bool OnDeactivate()
        {
            // Saves every time the page is left and never blocks the move.
            SaveData();
            return true;
        }

        /// <summary>
        /// called when validating
        /// </summary>
        protected override bool OnValidate()
        {
            // A failed load leaves nothing valid to save. The error was already shown by LoadData,
            // so no further message is given here.
            if (_loadFailed)
            {
                return false;
            }
            // If LoadData never ran, neither check runs and the page is accepted.
            if (_metaDataListView != null && !_metaDataListView.ControlValid)
            {
                // ControlValid is the view's own check; LoadData turns on ValidateRequiredFields
                // before adding the view.
                ShowK2Error(_metaDataListView, Resource.errorNoFieldValueSupplied);
                return false;
            }
            // An empty design-time value in the result set means no field values were mapped at
            // all.
            if (_metaDataListView != null && _metaDataListView.ResultSet.DesignTimeValue == string.Empty)
            {
                ShowK2Error(_metaDataListView, Resource.errorNoFieldValueSupplied);
                return false;
            }
            return true;
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Disposes the specified disposing.
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> [disposing].</param>
        protected override void Dispose(bool disposing)
        {
            // Managed members are disposed only on an explicit dispose; the references below are
            // cleared in both cases.
            if (disposing)
            {
                if (_resMngr != null)
                    _resMngr.Dispose();

                if (_resourceManager != null)
                    _resourceManager.Dispose();
                if (_metaDataListView != null)
                    _metaDataListView.Dispose();
                if (_tempMetaDataContainer != null)
                    _tempMetaDataContainer.Dispose();
            }
            // Clearing the references lets the page drop these objects even when disposing is
            // false.
            _designTimeRecordsList = null;
            _designTimeRecordsURL = null;
            _tempMetaDataContainer = null;
            _metaDataListView = null;
            _resMngr = null;
            _resourceManager = null;
            base.Dispose(disposing);
        }

        #endregion        

        #region Private methods

        /// <summary>
        /// Loads the data.
        /// </summary>
        private void LoadData()
        {
            try
            {
                // Reset first, so a successful reload clears a failure from an earlier activation.
                _loadFailed = false;
                if (_metaDataListView != null)
                {
                    // Removed from the grid before disposal, so the grid never holds a disposed
                    // control and the new view can take the same cell.
                    ContentGrid.Children.Remove(_metaDataListView);
                    _metaDataListView.Dispose();
                    _metaDataListView = null;
                }
                if (RecordsManagementWizard != null)
                {                    
                    // Under the creation wizard, the records URL is taken from the wizard
                    // definition when one exists; otherwise it stays an empty field bound to the
                    // wizard.
                    _designTimeRecordsURL = new K2Field(RecordsManagementWizard);
                    _designTimeRecordsList = new K2Field(RecordsManagementWizard);
                    if (RecordsManagementWizardDefinition != null)
                    {
                        _designTimeRecordsURL = RecordsManagementWizardDefinition.DesignTimeRecordsURL;
                    }
                }
                if (RecordsManagementPropertyWizard != null)
                {
                    // Under the property wizard, both records fields start empty and bound to that
                    // wizard.
                    _designTimeRecordsURL = new K2Field(RecordsManagementPropertyWizard);
                    _designTimeRecordsList = new K2Field(RecordsManagementPropertyWizard);                    
                }
                // A failure anywhere in this method is caught below. The user is told, and
                // OnValidate rejects the page.
                K2Field _tempSiteURL = null;

                // Resolves the site from the official file's record SiteURL together with the
                // design-time records URL, using the wizard's host, event item and credential
                // cache. The result is cloned before the validation object is disposed.
                using (SharePointValidation sharePointValidation = new SharePointValidation(mHost, mRecordsManagementEvent.EventItem, mCredentialCache))
                {
                    _tempSiteURL = sharePointValidation.GetSharePointSite(OfficialFile.Record.SiteURL, _designTimeRecordsURL).Clone<K2Field>();
                }

                // Must be assigned before GetSPObjectFields, which reads _siteURL to work out the
                // site address.
                _siteURL = _tempSiteURL.Clone<K2Field>();

                // false asks for the fields of a list rather than a document library. A null
                // result means the lookup failed.
                _k2SPFields = GetSPObjectFields(false);                
                
                if (RecordsManagementWizard != null)
                {
                    // The view is built for whichever wizard is present. If neither is present,
                    // _metaDataListView stays null, the accesses below throw, and the catch marks
                    // the load as failed.
                    _metaDataListView = new SharePointMetaDataView(RecordsManagementWizard.RecordsManagementEvent.EventItem, mHost, this, mCurrentActivity());
                    _tempMetaDataContainer = new K2Field(RecordsManagementWizard);
                }
                if (RecordsManagementPropertyWizard != null)
                {
                    _metaDataListView = new SharePointMetaDataView(RecordsManagementPropertyWizard.RecordsManagementEvent.EventItem, mHost, this, mCurrentActivity());
                    _tempMetaDataContainer = new K2Field(RecordsManagementPropertyWizard);
                }
                // Stored metadata with a non-empty design value replaces the fresh container, so
                // the view reopens with the earlier mapping; an empty value keeps the fresh
                // container.
                if (!OfficialHold.MetaData.DesignTimeValue.Equals(string.Empty))
                {
                    _tempMetaDataContainer = OfficialHold.MetaData;
                }
                // When the field lookup failed (null), the view is still added to the grid but is
                // not populated.
                if (_k2SPFields != null)
                {
                    _metaDataListView.Show(_k2SPFields, _tempMetaDataContainer);
                }
                _metaDataListView.ValidateRequiredFields = true;

                // The view fills row 0 across four columns of ContentGrid.
                Grid.SetColumn(_metaDataListView, 0);
                Grid.SetColumnSpan(_metaDataListView, 4);
                Grid.SetRow(_metaDataListView, 0);
                ContentGrid.Children.Add(_metaDataListView);
            }
            catch (System.Exception ex)
            {
                // Any exception raised while loading lands here. Only its message is shown, and
                // the flag makes OnValidate return false.
                _loadFailed = true;
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Saves the data.
        /// </summary>
        private void SaveData()
        {
            // With no view (no load yet, or a load that failed before the view was built), the
            // hold keeps its existing metadata.
            if (_metaDataListView != null)
            {
                OfficialHold.MetaData = _metaDataListView.ResultSet.Clone<K2Field>();
            }
            // The hold's site URL is taken from the official file record, not from the resolved
            // _siteURL.
            OfficialHold.SiteURL = OfficialFile.Record.SiteURL.Clone<K2Field>();
            // Pages are toggled only after the hold has been updated, so the wizard decides from
            // the saved values.
            mTogglePages();
        }        
        

        /// <summary>
        /// Configures the page view.
        /// </summary>
        public void ConfigurePageView()
        {
            // Public entry point for reloading the page outside activation; it does the same work
            // as OnActivate.
            LoadData();
        }

        /// <summary>
        /// Initializes the resources.
        /// </summary>
        private void InitializeResources()
        {
            // Reads ResourcePath from the creation wizard; this runs once, from OnInitialized.
            _resourceManager = new ResManager(RecordsManagementWizard.ResourcePath);
            _resourceManager.InitializeResources(this);
        }

        /// <summary>
        /// Gets the SP object fields.
        /// </summary>
        /// <param name="isDocumentLibrary">if set to <c>true</c> [is document library].</param>
        /// <returns></returns>
        private K2SPField[] GetSPObjectFields(bool isDocumentLibrary)
        {
            // Stays null until the lookup succeeds; the method returns null only when an exception
            // is caught.
            K2SPField[] k2SPField = null;            
            try
            {
                string siteUrl = "";
                // The site is resolved again from _siteURL with the wizard's credential cache, and
                // only its design-time string is kept.
                using (SharePointValidation sharePointValidation = new SharePointValidation(mHost, mRecordsManagementEvent.EventItem, mCredentialCache))
                {
                    siteUrl = sharePointValidation.GetSharePointSite(_siteURL, _designTimeRecordsURL).DesignTimeValue;
                }                
                
                // With no list chosen (List null or an empty design value), no lookup is made and
                // the method returns an empty array.
                if (List != null && List.DesignTimeValue != string.Empty)
                {
                    using (Lists getLists = new Lists(siteUrl))
                    {
                        // The lookup uses the page's CredCache property, while site resolution
                        // above uses the wizard's credential cache.
                        k2SPField = getLists.GetListFields(List.DesignTimeValue, false, isDocumentLibrary, CredCache);
                    }
                }
                
                // A lookup that returns null becomes an array of length 0, so callers can tell "no
                // fields" (empty) apart from "failed" (null).
                if (k2SPField == null)
                {
                    k2SPField = new K2SPField[0];
                }
            }
            catch
            {
                // Every exception is absorbed here; LoadData then skips Show but still adds the
                // view.
                return null;
            }
            return k2SPField;
        }
        #endregion

        #region Wizard helpers

        /// <summary>
        /// The definition of the current records management wizard.
        /// </summary>
        public RecordsManagementWizardDefinition RecordsManagementWizardDefinition
        {
            get
            {
                // Direct cast of the creation wizard's Definition; LoadData reads it only after
                // checking that RecordsManagementWizard is not null.
                return (RecordsManagementWizardDefinition)RecordsManagementWizard.Definition;
            }
        }

        /// <summary>
        /// Gets the current process.
        /// </summary>
        /// <returns></returns>
        private Process mCurrentProcess()
        {
            // Same order as every helper below: the creation wizard first, then the property
            // wizard, and null when neither is present.
            if (RecordsManagementWizard != null)
            {
                return RecordsManagementWizard.CurrentProcess;
            }
            if (RecordsManagementPropertyWizard != null)
            {
                return RecordsManagementPropertyWizard.CurrentProcess;
            }
            return null;
        }

        /// <summary>
        /// Gets the current activity.
        /// </summary>
        /// <returns></returns>
        private Activity mCurrentActivity()
        {
            // Passed to each new SharePointMetaDataView that LoadData builds.
            if (RecordsManagementWizard != null)
            {
                return RecordsManagementWizard.CurrentActivity;
            }
            if (RecordsManagementPropertyWizard != null)
            {
                return RecordsManagementPropertyWizard.CurrentActivity;
            }
            return null;
        }

        /// <summary>
        /// The event properties of the current wizard.
        /// </summary>
        public PropertyBag mEventProperties
        {
            get
            {
                // Null when DataObject is neither wizard type.
                if (RecordsManagementWizard != null)
                {
                    return RecordsManagementWizard.EventProperties;
                }
                if (RecordsManagementPropertyWizard != null)
                {
                    return RecordsManagementPropertyWizard.EventProperties;
                }
                return null;
            }
            set
            {
                // The setter writes to every wizard that is present and does nothing when neither
                // is.
                if (RecordsManagementWizard != null)
                {
                    RecordsManagementWizard.EventProperties = value;
                }
                if (RecordsManagementPropertyWizard != null)
                {
                    RecordsManagementPropertyWizard.EventProperties = value;
                }
            }
        }

        /// <summary>
        /// The credential cache of the current wizard.
        /// </summary>
        public System.Net.CredentialCache mCredentialCache
        {
            get
            {
                // Used with mHost and the event item to build each SharePointValidation on this
                // page.
                if (RecordsManagementWizard != null)
                {
                    return RecordsManagementWizard.CredentialCache;
                }
                if (RecordsManagementPropertyWizard != null)
                {
                    return RecordsManagementPropertyWizard.CredentialCache;
                }
                return null;
            }
        }

        /// <summary>
        /// The current wizard.
        /// </summary>
        public PropertyWizard mPropertyWizard
        {
            get
            {
                // Returns the wizard as its PropertyWizard base; this is separate from the
                // PropertyWizard property, which is set from outside.
                if (RecordsManagementWizard != null)
                {
                    return RecordsManagementWizard;
                }
                if (RecordsManagementPropertyWizard != null)
                {
                    return RecordsManagementPropertyWizard;
                }
                return null;
            }
        }

        /// <summary>
        /// The records management event of the current wizard.
        /// </summary>
        public RecordsManagementEvent mRecordsManagementEvent
        {
            get
            {
                // Its EventItem is passed to SharePointValidation in LoadData and
                // GetSPObjectFields.
                if (RecordsManagementWizard != null)
                {
                    return RecordsManagementWizard.RecordsManagementEvent;
                }
                if (RecordsManagementPropertyWizard != null)
                {
                    return RecordsManagementPropertyWizard.RecordsManagementEvent;
                }
                return null;
            }
            set
            {
                // Assigns the event to whichever wizard is present.
                if (RecordsManagementWizard != null)
                {
                    RecordsManagementWizard.RecordsManagementEvent = value;
                }
                if (RecordsManagementPropertyWizard != null)
                {
                    RecordsManagementPropertyWizard.RecordsManagementEvent = value;
                }
            }
        }

        /// <summary>
        /// The mode of the current wizard.
        /// </summary>
        public WizardModes mMode
        {
            get
            {
                // The cast reads WizardMode through the PropertyWizard base type.
                if (RecordsManagementWizard != null)
                {
                    return ((PropertyWizard)RecordsManagementWizard).WizardMode;
                }
                if (RecordsManagementPropertyWizard != null)
                {
                    return RecordsManagementPropertyWizard.WizardMode;
                }
                // With no wizard, this returns the enum's zero value.
                return default(WizardModes);
            }
        }

        /// <summary>
        /// Whether the current wizard works on a process field.
        /// </summary>
        public bool mIsprocess
        {
            get
            {
                // False when neither wizard is present.
                if (RecordsManagementWizard != null)
                {
                    return RecordsManagementWizard.IsProcessField;
                }
                return RecordsManagementPropertyWizard != null && RecordsManagementPropertyWizard.IsProcessField;
            }
            set
            {
                // Writes the flag to whichever wizard is present.
                if (RecordsManagementWizard != null)
                {
                    RecordsManagementWizard.IsProcessField = value;
                }
                if (RecordsManagementPropertyWizard != null)
                {
                    RecordsManagementPropertyWizard.IsProcessField = value;
                }
            }
        }

        /// <summary>
        /// The host service of the current wizard.
        /// </summary>
        public IWizardHostService mHost
        {
            get
            {
                if (RecordsManagementWizard != null)
                {
                    // The host is read through the PropertyWizard base type; it is passed to
                    // SharePointValidation and to the metadata view.
                    return ((PropertyWizard)RecordsManagementWizard).Host;
                }
                if (RecordsManagementPropertyWizard != null)
                {
                    return RecordsManagementPropertyWizard.Host;
                }
                return null;
            }
        }

        /// <summary>
        /// Toggles the pages of the current wizard.
        /// </summary>
        private void mTogglePages()
        {
            // Called by SaveData after the hold is updated; it does nothing when neither wizard is
            // present.
            if (RecordsManagementWizard != null)
            {
                RecordsManagementWizard.ToggleCorrectPages();
            }
            if (RecordsManagementPropertyWizard != null)
            {
                RecordsManagementPropertyWizard.ToggleCorrectPages();
            }
        }

        #endregion
    }
}
