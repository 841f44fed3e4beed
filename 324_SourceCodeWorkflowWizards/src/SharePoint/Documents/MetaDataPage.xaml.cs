/*
 * A wizard page where the user maps SharePoint field metadata for the document action chosen
 * earlier in the wizard. The constructor takes the DocumentWizardDefinition from the event item's
 * parent. SelectedAction and SubActionType in that definition then pick which current item every
 * method reads and writes. Each activation builds a new SharePointMetaDataView. BuildDataSet then
 * resolves the site, library and content type design-time values, fetches the matching SharePoint
 * fields and shows them with any metadata already stored. OnValidate checks the grid and, for
 * LoadMetaData, rejects duplicate mappings; OnDeactivate writes the grid's result set and mapped
 * field back into the current item. Clicking the design-time label opens a SharePointValidation
 * dialog and, on OK, rebuilds the grid.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.SharePoint.Documents;
using SourceCode.Workflow.Wizards.SharePoint.Base;
using SourceCode.Workflow.Wizards.SharePoint.Browser;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Common.SharePoint.Document;
using SourceCode.Workflow.Common;

namespace SourceCode.Workflow.Wizards.SharePoint.Documents
{
    /// <summary>
    /// Interaction logic for MetaDataPage.xaml
    /// </summary>
    public partial class MetaDataPage : WizardPage
    {
        #region Globals

        /// <summary>
        /// Cached wizard. The PropertyWizard getter replaces it with the base Wizard whenever that
        /// is non-null, so a value assigned through the setter is only returned while Wizard is
        /// null.
        /// </summary>
        PropertyWizard _propertyWizard;
        /// <summary>
        /// Created on first read of ResMngr and disposed in Dispose.
        /// </summary>
        ResManager _resMngr;
        Wizards.SharePoint.Common.WizardData _wizardData;
        Wizards.SharePoint.Common.SharePointValidation _sharePointValidation;
        /// <summary>
        /// Read from the parent DocumentEvent in the constructor. Its SelectedAction and
        /// SubActionType choose the branch in every switch below, and it holds the design-time
        /// site, library and content type fields the dialogs edit.
        /// </summary>
        Design.SharePoint.Documents.DocumentWizardDefinition _documentWizardDefinition;
        /// <summary>
        /// The metadata grid. InitScreen and ResetListViewResults each build a new instance, so
        /// code must read this field again after either runs rather than keep an earlier reference.
        /// </summary>
        Wizards.SharePoint.Controls.SharePointMetaDataView _metaDataListView;
        /// <summary>
        /// Set to true in BuildDataSet at the same points where lblSetupDesignTimeValues is made
        /// visible.
        /// </summary>
        bool _showDesignTimeValues;
        /// <summary>
        /// Working copies passed by ref to the SharePointValidation dialogs. InitControls creates
        /// them empty, and the label handler points them at the definition's own fields, which is
        /// why Dispose checks reference equality before disposing them.
        /// </summary>
        K2Field _tmpDesignSiteURL;
        K2Field _tmpDesignDocLib;
        K2Field _tmpDesignCType;
        ManagePage _hostPage;
        /// <summary>
        /// Typed caches of the definition's CurrentItem, one per action, filled by BuildDataSet and
        /// OnDeactivate. The label handler and IsValidDocSetContentType read
        /// _currentCreateDocSetItem, so for CreateDocumentSet BuildDataSet must have run first.
        /// </summary>
        UploadFileSystemItem _currentUploadFileSystemItem;
        UploadK2FieldItem _currentUploadFieldItem;
        UploadXmlAttItem _currentUploadXmlAttachmentItem;
        CreateDocSetItem _currentCreateDocSetItem;
        UpdateMetaDataItem _currentUpdateMetaDataItem;
        LoadMetaDataItem _currentLoadMetaDataItem;

        #endregion

        /// <summary>
        /// Resolves the wizard, preferring the base Wizard and falling back to the value last
        /// cached or set.
        /// </summary>
        public PropertyWizard PropertyWizard
        {
            get
            {
                // Throws only when neither a cached wizard nor the base Wizard is available.
                if (_propertyWizard == null && Wizard == null)
                    throw new NullReferenceException("PropertyWizard cannot be null."); 
                
                if (Wizard != null)
                    _propertyWizard = Wizard;

                return _propertyWizard;
            }
            set { _propertyWizard = value; }
        }

        /// <summary>
        /// Null when DataObject is not a DocumentEvent.
        /// </summary>
        public DocumentEvent Event
        {
            get { return DataObject as DocumentEvent; }
        }

        /// <summary>
        /// Unlike Event, this dereferences the cast result directly, so DataObject must be a
        /// DocumentEvent before any code reads EventItem.
        /// </summary>
        public DocumentEventItem EventItem
        {
            get { return (DataObject as DocumentEvent).EventItem; }
        }

        /// <summary>
        /// Built on first access from the embedded resource base name and reused until Dispose.
        /// </summary>
        public ResManager ResMngr
        {
            get
            {
                if (_resMngr == null)
                    _resMngr = new ResManager(@"SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource");
                return _resMngr;
            }
        }

        public System.Globalization.CultureInfo CI
        {
            get { return System.Globalization.CultureInfo.CurrentUICulture; }
        }

        public Common.WizardData WizardData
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

        /// <summary>
        /// Starts true so that the first read of SharePointValidation always builds an instance.
        /// </summary>
        bool _isSPValidationHostNull = true;

        /// <summary>
        /// Rebuilds the validator on every read while the wizard host was null at the last build.
        /// Once an instance is built with a non-null host, it is reused. The getter reads
        /// _wizardData.GlobalCredentialCache, so WizardData must be set before first use, which the
        /// constructor does.
        /// </summary>
        public Common.SharePointValidation SharePointValidation
        {
            get
            {
                if (_sharePointValidation == null || _isSPValidationHostNull)
                {
                   _isSPValidationHostNull = (PropertyWizard.Host == null) ? true : false;
                   // Each new instance receives the current host, this page's DataObject and the
                   // shared credential cache used by every SharePoint call on this page.
                   _sharePointValidation = new Common.SharePointValidation(PropertyWizard.Host, DataObject, _wizardData.GlobalCredentialCache);
                }
                return _sharePointValidation;
            }
            set { _sharePointValidation = value; }
        }

        #region Public Constructor

        /// <summary>
        /// The caller supplies the persisted event object, the shared wizard data and the
        /// ManagePage whose MiniWizardHost is used for back navigation in advanced mode.
        /// </summary>
        public MetaDataPage(PersistableContainerObject obj, Wizards.SharePoint.Common.WizardData wizardData, ManagePage hostPage)
            : base(obj)
        {
            InitializeComponent();

            // EventItem.Parent must be a DocumentEvent whose WizardDefinition is a
            // DocumentWizardDefinition. Otherwise the field is null and the switch below throws.
            _documentWizardDefinition = (EventItem.Parent as DocumentEvent).WizardDefinition as DocumentWizardDefinition;
            WizardData = wizardData;
            _hostPage = hostPage;

            // Picks the page help index from the action. Combinations not listed, such as Upload
            // with UploadXmlAtt, leave whatever PageHelpIndex the base class holds.
            switch (_documentWizardDefinition.SelectedAction)
            {
                case ActionTypes.Upload:

                    switch (_documentWizardDefinition.SubActionType)
                    {
                        case SubActionTypes.UploadFileSystem:
                            PageHelpIndex = "16005";
                            break;
                        case SubActionTypes.UploadK2Field:
                            PageHelpIndex = "16008";
                            break;
                    }
                    break;

                case ActionTypes.UpdateMetaData:
                    PageHelpIndex = "16025";
                    break;

                case ActionTypes.LoadMetaData:
                    PageHelpIndex = "16029";
                    break;

                case ActionTypes.CreateDocumentSet:
                    PageHelpIndex = "16047";
                    break;
            }

            // Setup design-time event handler
            lblSetupDesignTimeValues.MouseDown += new MouseButtonEventHandler(lblSetupDesignTimeValues_MouseDown);
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Loads localized resources once the plugin context is available. InitScreen loads them
        /// again on every activation.
        /// </summary>
        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();
            InitializeResources();
        }

        /// <summary>
        /// Rebuilds the whole screen on every activation. Returning to this page therefore discards
        /// the previous grid and reloads the fields from SharePoint.
        /// </summary>
        protected override bool OnActivate()
        {
            InitScreen();
            return true;
        }

        /// <summary>
        /// Copies the grid's ResultSet.Clone result and MappedK2Field into the current item for the
        /// selected action. An Upload sub-action not listed stores nothing, but the selection index
        /// is still recorded.
        /// </summary>
        protected override bool OnDeactivate()
        {
            try
            {
                switch (_documentWizardDefinition.SelectedAction)
                {
                    case ActionTypes.Upload:

                        switch (_documentWizardDefinition.SubActionType)
                        {
                            case SubActionTypes.UploadFileSystem:
                                _currentUploadFileSystemItem = (_documentWizardDefinition.CurrentItem as UploadFileSystemItem);
                                _currentUploadFileSystemItem.MetaDataDetail = _metaDataListView.ResultSet.Clone<K2Field>();
                                _currentUploadFileSystemItem.MetaDataXmlField = _metaDataListView.MappedK2Field;
                                break;

                            case SubActionTypes.UploadK2Field:
                                _currentUploadFieldItem = (_documentWizardDefinition.CurrentItem as UploadK2FieldItem);
                                _currentUploadFieldItem.MetaDataDetail = _metaDataListView.ResultSet.Clone<K2Field>();
                                _currentUploadFieldItem.MetaDataXmlField = _metaDataListView.MappedK2Field;
                                break;

                            case SubActionTypes.UploadXmlAtt:
                                _currentUploadXmlAttachmentItem = (_documentWizardDefinition.CurrentItem as UploadXmlAttItem);
                                _currentUploadXmlAttachmentItem.MetaDataDetail = _metaDataListView.ResultSet.Clone<K2Field>();
                                _currentUploadXmlAttachmentItem.MetaDataXmlField = _metaDataListView.MappedK2Field;
                                break;
                        }

                        break;

                    case ActionTypes.CreateDocumentSet:
                        _currentCreateDocSetItem = (_documentWizardDefinition.CurrentItem as CreateDocSetItem);
                        _currentCreateDocSetItem.MetaDataDetail = _metaDataListView.ResultSet.Clone<K2Field>();
                        _currentCreateDocSetItem.MetaDataXmlField = _metaDataListView.MappedK2Field;
                        break;

                    case ActionTypes.UpdateMetaData:
                        _currentUpdateMetaDataItem = (_documentWizardDefinition.CurrentItem as UpdateMetaDataItem);
                        _currentUpdateMetaDataItem.MetaDataDetail = _metaDataListView.ResultSet.Clone<K2Field>();
                        _currentUpdateMetaDataItem.MetaDataXmlField = _metaDataListView.MappedK2Field;
                        break;

                    case ActionTypes.LoadMetaData:
                        _currentLoadMetaDataItem = (_documentWizardDefinition.CurrentItem as LoadMetaDataItem);
                        _currentLoadMetaDataItem.MetaDataDetail = _metaDataListView.ResultSet.Clone<K2Field>();
                        _currentLoadMetaDataItem.MetaDataXmlField = _metaDataListView.MappedK2Field;
                        break;
                }

                // BuildDataSet feeds this index back into the grid on the next build; OnValidate
                // resets it to -1 in advanced mode.
                _documentWizardDefinition.SelectedMetaDataItem = _metaDataListView.SelectedItemIndex;

                return true;
            }
            catch (Exception ex)
            {
                // Any failure, including a null current item when the cast does not match the
                // action, surfaces as a plain Exception carrying only the original message.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Returns false when the grid reports itself invalid or when a LoadMetaData mapping
        /// duplicates another item's; otherwise returns true.
        /// </summary>
        protected override bool OnValidate()
        {
            // Clears any earlier message so only errors from this pass are shown.
            _metaDataListView.HideError();

            if (!_metaDataListView.ControlValid)
                return false;

            if (_documentWizardDefinition.SelectedAction.Equals(ActionTypes.LoadMetaData))
            {
                // ctr tracks the position in LoadMetaDataColl so the item being edited is not
                // compared with itself. For example, with SelectedItemID 1 and three items, items
                // 0 and 2 are compared and item 1 is skipped.
                int ctr = 0;
                if (EventItem.LoadMetaDataColl.Count > 0)
                {
                    foreach (LoadMetaDataItem item in EventItem.LoadMetaDataColl)
                    {
                        if (_documentWizardDefinition.SelectedItemID.Equals(ctr))
                        {
                            ctr++;
                            continue;
                        }

                        // A duplicate is another item whose first mapping part has the same
                        // XmlFieldName. An empty current mapping never counts as a duplicate, and
                        // each other item's first part is cast to XmlFieldPart.
                        if (!_metaDataListView.MappedK2Field.Parts.Count.Equals(0) && 
                            (_metaDataListView.MappedK2Field.Parts[0] as XmlFieldPart).XmlFieldName.Equals((item.MetaDataXmlField.Parts[0] as XmlFieldPart).XmlFieldName))
                        {
                            _metaDataListView.ShowError(SPSharedResources.errorDuplicateItem);
                            return false;
                        }
                        
                        ctr++;
                    }
                }
            }

            // Runs only after all checks pass, so a failed validation keeps the selection that
            // OnDeactivate stored.
            if (_documentWizardDefinition.RunAdvancedMode)
            {
                // Reset selected ID to -1
                _documentWizardDefinition.SelectedMetaDataItem = -1;
            }

            return true;
        }
       

        /// <summary>
        /// Releases the grid, the validator, the resource manager and the temporary design-time
        /// fields. The references are cleared whether or not disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // A new delegate for the same target and method compares equal, so this removes
                // the handler added in the constructor.
                if (lblSetupDesignTimeValues != null)
                    lblSetupDesignTimeValues.MouseDown -= new MouseButtonEventHandler(lblSetupDesignTimeValues_MouseDown);

                if (_metaDataListView != null)
                {
                    _metaDataListView.Dispose();
                    _metaDataListView = null;
                }

                // The label handler copies the definition's design-time fields into these temps,
                // so disposing a temp that is the same object would dispose the definition's field
                // too. Only distinct instances are disposed.
                if (_tmpDesignSiteURL != null && !object.ReferenceEquals(_tmpDesignSiteURL, _documentWizardDefinition.DesignTimeSiteURL))
                    _tmpDesignSiteURL.Dispose();

                if (_tmpDesignDocLib != null && !object.ReferenceEquals(_tmpDesignDocLib, _documentWizardDefinition.DesignTimeDocLib))
                    _tmpDesignDocLib.Dispose();

                if (_tmpDesignCType != null && !object.ReferenceEquals(_tmpDesignCType, _documentWizardDefinition.DesignTimeContentType))
                    _tmpDesignCType.Dispose();

                if (_sharePointValidation != null)
                    _sharePointValidation.Dispose();

                if (_resMngr != null)
                    _resMngr.Dispose();

                _hostPage = null;
            }

            _resMngr = null;
            _tmpDesignSiteURL = null;
            _tmpDesignDocLib = null;
            _tmpDesignCType = null;
            _sharePointValidation = null;
            _currentUploadFileSystemItem = null;
            _currentUploadFieldItem = null;
            _currentUploadXmlAttachmentItem = null;
            _currentUpdateMetaDataItem = null;
            _currentLoadMetaDataItem = null;

            base.Dispose(disposing);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Opens a dialog for the user to pick the design-time site, library and content type, then
        /// stores the picks in the definition and refreshes the grid on OK.
        /// </summary>
        void lblSetupDesignTimeValues_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Starting from the definition's current values opens the dialog with the existing
            // selection.
            _tmpDesignSiteURL = _documentWizardDefinition.DesignTimeSiteURL;
            _tmpDesignDocLib = _documentWizardDefinition.DesignTimeDocLib;
            _tmpDesignCType = _documentWizardDefinition.DesignTimeContentType;

            ModalWindowButtonTypes diagResult;

            // Document sets use the edit dialog with the document set browser and read
            // _currentCreateDocSetItem, so BuildDataSet must already have run for this action.
            if (_documentWizardDefinition.SelectedAction == ActionTypes.CreateDocumentSet)
            {
                diagResult = SharePointValidation.EditSharePointContentType(_currentCreateDocSetItem.SPSUrl, ref _tmpDesignSiteURL,
                    _currentCreateDocSetItem.DocumentLibrary, ref _tmpDesignDocLib, _currentCreateDocSetItem.DocSetContentType,
                    ref _tmpDesignCType, true, BrowserType.DocumentLibraries, BrowserType.DocumentSets);
            }
            else
            {
                // All other actions use the query dialog against the event and the shared
                // credential cache.
                diagResult = SharePointValidation.QuerySharePointContentType(PropertyWizard.Host, Event, ref _tmpDesignSiteURL,
                    false, ref _tmpDesignDocLib, false, ref _tmpDesignCType, false, false, BrowserType.DocumentLibraries,
                    WizardData.GlobalCredentialCache);
            }

            // Written back whatever the dialog returned, so values the dialog left in the ref
            // fields are kept even when the result is neither OK nor Select.
            _documentWizardDefinition.DesignTimeSiteURL = _tmpDesignSiteURL;
            _documentWizardDefinition.DesignTimeDocLib = _tmpDesignDocLib;
            _documentWizardDefinition.DesignTimeContentType = _tmpDesignCType;

            // OK rebuilds the grid against the new design-time values; the return skips the Select
            // check.
            if (diagResult.Equals(ModalWindowButtonTypes.OK))
            {
                ResetListViewResults();
                return;
            }

            // Select empties the grid without reloading; any other result leaves the grid as it
            // is.
            if (diagResult.Equals(ModalWindowButtonTypes.Select))
                // Remove any items in listview
                _metaDataListView.ClearItems();
        }

        #endregion

        #region Local Methods

        /// <summary>
        /// Resolves the current item's site, library and content type to design-time strings and
        /// configures the grid for the action. When both site and library resolve, it fetches the
        /// SharePoint fields and shows them with the stored metadata. Errors go to the grid instead
        /// of propagating.
        /// </summary>
        internal void BuildDataSet()
        {
            // Empty strings mean unresolved; the SharePoint lookup below runs only when both the
            // site and the library strings are non-empty.
            string strSPDocLibDesignURL = "";
            K2Field docSetContentType = null;
            string strSPDesignCType = "";

            // Fallback metadata: an empty K2Field bound to EventItem, kept only when neither the
            // current item nor a stored collection item has metadata.
            K2Field currentMetaDataField = new K2Field(EventItem);
            string sharePointSiteURL = "";

            try
            {
                switch (_documentWizardDefinition.SelectedAction)
                {
                    case ActionTypes.Upload:

                        switch (_documentWizardDefinition.SubActionType)
                        {
                            case SubActionTypes.UploadFileSystem:
                                _currentUploadFileSystemItem = (_documentWizardDefinition.CurrentItem as UploadFileSystemItem);
                                // Each GetSharePoint call pairs the item's configured field with
                                // the definition's design-time field, and only its DesignTimeValue
                                // string is used for the lookups.
                                sharePointSiteURL = SharePointValidation.GetSharePointSite(_currentUploadFileSystemItem.SPSUrl, _documentWizardDefinition.DesignTimeSiteURL).DesignTimeValue;
                                strSPDocLibDesignURL = SharePointValidation.GetSharePointList(_currentUploadFileSystemItem.DocumentLibrary, _documentWizardDefinition.DesignTimeDocLib).DesignTimeValue;
                                docSetContentType = _currentUploadFileSystemItem.ContentType;
                                strSPDesignCType = SharePointValidation.GetSharePointContentType(_currentUploadFileSystemItem.ContentType, _documentWizardDefinition.DesignTimeContentType).DesignTimeValue;
                                _metaDataListView.MappedK2Field = _currentUploadFileSystemItem.MetaDataXmlField;
                                // If the current item's metadata has an empty DesignTimeValue and
                                // SelectedItemID is -1, the empty fallback is kept. If
                                // SelectedItemID is an index, the stored item's metadata at that
                                // index is used. Otherwise the current item's own metadata wins.
                                // For example, editing item 2 with empty current metadata loads
                                // UploadFileSystemColl[2].MetaDataDetail.
                                currentMetaDataField = _currentUploadFileSystemItem.MetaDataDetail.DesignTimeValue.Equals("") ?
                                (_documentWizardDefinition.SelectedItemID.Equals(-1)) ? currentMetaDataField : EventItem.UploadFileSystemColl[_documentWizardDefinition.SelectedItemID].MetaDataDetail : _currentUploadFileSystemItem.MetaDataDetail;
                                break;

                            case SubActionTypes.UploadK2Field:
                                _currentUploadFieldItem = (_documentWizardDefinition.CurrentItem as UploadK2FieldItem);
                                sharePointSiteURL = SharePointValidation.GetSharePointSite(_currentUploadFieldItem.SPSUrl, _documentWizardDefinition.DesignTimeSiteURL).DesignTimeValue;
                                strSPDocLibDesignURL = SharePointValidation.GetSharePointList(_currentUploadFieldItem.DocumentLibrary, _documentWizardDefinition.DesignTimeDocLib).DesignTimeValue;
                                docSetContentType = _currentUploadFieldItem.ContentType;
                                strSPDesignCType = SharePointValidation.GetSharePointContentType(_currentUploadFieldItem.ContentType, _documentWizardDefinition.DesignTimeContentType).DesignTimeValue;
                                _metaDataListView.MappedK2Field = _currentUploadFieldItem.MetaDataXmlField;
                                currentMetaDataField = _currentUploadFieldItem.MetaDataDetail.DesignTimeValue.Equals("") ?
                                (_documentWizardDefinition.SelectedItemID.Equals(-1)) ? currentMetaDataField : EventItem.UploadK2FieldColl[_documentWizardDefinition.SelectedItemID].MetaDataDetail : _currentUploadFieldItem.MetaDataDetail;
                                break;

                            case SubActionTypes.UploadXmlAtt:
                                _currentUploadXmlAttachmentItem = (_documentWizardDefinition.CurrentItem as UploadXmlAttItem);
                                sharePointSiteURL = SharePointValidation.GetSharePointSite(_currentUploadXmlAttachmentItem.SPSUrl, _documentWizardDefinition.DesignTimeSiteURL).DesignTimeValue;
                                strSPDocLibDesignURL = SharePointValidation.GetSharePointList(_currentUploadXmlAttachmentItem.DocumentLibrary, _documentWizardDefinition.DesignTimeDocLib).DesignTimeValue;
                                docSetContentType = _currentUploadXmlAttachmentItem.ContentType;
                                strSPDesignCType = SharePointValidation.GetSharePointContentType(_currentUploadXmlAttachmentItem.ContentType, _documentWizardDefinition.DesignTimeContentType).DesignTimeValue;
                                _metaDataListView.MappedK2Field = _currentUploadXmlAttachmentItem.MetaDataXmlField;
                                currentMetaDataField = _currentUploadXmlAttachmentItem.MetaDataDetail.DesignTimeValue.Equals("") ?
                                (_documentWizardDefinition.SelectedItemID.Equals(-1)) ? currentMetaDataField : EventItem.UploadXmlAttColl[_documentWizardDefinition.SelectedItemID].MetaDataDetail : _currentUploadXmlAttachmentItem.MetaDataDetail;
                                break;
                        }
                        break;

                    case ActionTypes.CreateDocumentSet:
                        _currentCreateDocSetItem = (_documentWizardDefinition.CurrentItem as CreateDocSetItem);

                        // Content type validation and the design-time label apply only when the
                        // item has a site URL configured.
                        if (!_currentCreateDocSetItem.SPSUrl.Parts.Count.Equals(0))
                        {
                            // Check if contenttype is valid
                            if (!IsValidDocSetContentType(true))
                            {
                                // Execution continues after the navigation request, so the rest of
                                // this case still resolves values and may show the grid.
                                if (_documentWizardDefinition.RunAdvancedMode)
                                {
                                    // In advanced mode the page sits in the host page's mini
                                    // wizard, so navigation goes through that window instead of
                                    // the property wizard host.
                                    IModalWindow managePage = _hostPage.MiniWizardHost;
                                    managePage.GoPreviousPage();
                                }
                                else
                                {
                                    PropertyWizard.Host.ShowPreviousPage();
                                }
                                
                            }

                            // The label is offered once any one of the three design-time values is
                            // non-empty.
                            if (!_documentWizardDefinition.DesignTimeSiteURL.DesignTimeValue.Equals("") ||
                                !_documentWizardDefinition.DesignTimeDocLib.DesignTimeValue.Equals("") ||
                                !_documentWizardDefinition.DesignTimeContentType.DesignTimeValue.Equals(""))
                            {
                                _showDesignTimeValues = true;
                                lblSetupDesignTimeValues.Visibility = System.Windows.Visibility.Visible;
                            }
                        }

                        sharePointSiteURL = SharePointValidation.GetSharePointSite(_currentCreateDocSetItem.SPSUrl, _documentWizardDefinition.DesignTimeSiteURL).DesignTimeValue;
                        strSPDocLibDesignURL = SharePointValidation.GetSharePointList(_currentCreateDocSetItem.DocumentLibrary, _documentWizardDefinition.DesignTimeDocLib).DesignTimeValue;
                        docSetContentType = _currentCreateDocSetItem.DocSetContentType;
                        strSPDesignCType = SharePointValidation.GetSharePointContentType(_currentCreateDocSetItem.DocSetContentType, _documentWizardDefinition.DesignTimeContentType).DesignTimeValue;
                        _metaDataListView.MappedK2Field = _currentCreateDocSetItem.MetaDataXmlField;
                        currentMetaDataField = _currentCreateDocSetItem.MetaDataDetail.DesignTimeValue.Equals("") ?
                         (_documentWizardDefinition.SelectedItemID.Equals(-1)) ? currentMetaDataField : EventItem.CreateDocSetColl[_documentWizardDefinition.SelectedItemID].MetaDataDetail : _currentCreateDocSetItem.MetaDataDetail;
                        break;

                    case ActionTypes.UpdateMetaData:
                        _currentUpdateMetaDataItem = (_documentWizardDefinition.CurrentItem as UpdateMetaDataItem);

                        // For UpdateSharePoint with a process field, the label is always shown. If
                        // the site or library design-time value is still empty,
                        // GetDesignTimeValues prompts for them before the lookup below.
                        if (_documentWizardDefinition.SubActionType.Equals(SubActionTypes.UpdateSharePoint))
                        {
                            if (!_currentUpdateMetaDataItem.ProcessField.Parts.Count.Equals(0))
                            {
                                _showDesignTimeValues = true;
                                lblSetupDesignTimeValues.Visibility = System.Windows.Visibility.Visible;

                                if (_documentWizardDefinition.DesignTimeSiteURL.DesignTimeValue.Equals("") ||
                                    _documentWizardDefinition.DesignTimeDocLib.DesignTimeValue.Equals(""))
                                    GetDesignTimeValues(_currentUpdateMetaDataItem);
                            }
                        }

                        sharePointSiteURL = SharePointValidation.GetSharePointSite(_currentUpdateMetaDataItem.SPSUrl, _documentWizardDefinition.DesignTimeSiteURL).DesignTimeValue;
                        strSPDocLibDesignURL = SharePointValidation.GetSharePointList(_currentUpdateMetaDataItem.DocumentLibrary, _documentWizardDefinition.DesignTimeDocLib).DesignTimeValue;
                        docSetContentType = _currentUpdateMetaDataItem.ContentType;
                        strSPDesignCType = SharePointValidation.GetSharePointContentType(_currentUpdateMetaDataItem.ContentType, _documentWizardDefinition.DesignTimeContentType).DesignTimeValue;
                        _metaDataListView.MappedK2Field = _currentUpdateMetaDataItem.MetaDataXmlField;
                        currentMetaDataField = _currentUpdateMetaDataItem.MetaDataDetail.DesignTimeValue.Equals("") ?
                         (_documentWizardDefinition.SelectedItemID.Equals(-1)) ? currentMetaDataField : EventItem.UpdateMetaDataColl[_documentWizardDefinition.SelectedItemID].MetaDataDetail : _currentUpdateMetaDataItem.MetaDataDetail;
                        break;

                    case ActionTypes.LoadMetaData:
                        _currentLoadMetaDataItem = (_documentWizardDefinition.CurrentItem as LoadMetaDataItem);
                        sharePointSiteURL = SharePointValidation.GetSharePointSite(_currentLoadMetaDataItem.SPSUrl, _documentWizardDefinition.DesignTimeSiteURL).DesignTimeValue;
                        strSPDocLibDesignURL = SharePointValidation.GetSharePointList(_currentLoadMetaDataItem.DocumentLibrary, _documentWizardDefinition.DesignTimeDocLib).DesignTimeValue;
                        docSetContentType = _currentLoadMetaDataItem.ContentType;
                        strSPDesignCType = SharePointValidation.GetSharePointContentType(_currentLoadMetaDataItem.ContentType, _documentWizardDefinition.DesignTimeContentType).DesignTimeValue;
                        _metaDataListView.MappedK2Field = _currentLoadMetaDataItem.MetaDataXmlField;
                        currentMetaDataField = _currentLoadMetaDataItem.MetaDataDetail.DesignTimeValue.Equals("") ?
                         (_documentWizardDefinition.SelectedItemID.Equals(-1)) ? currentMetaDataField : EventItem.LoadMetaDataColl[_documentWizardDefinition.SelectedItemID].MetaDataDetail : _currentLoadMetaDataItem.MetaDataDetail;
                        break;
                }

                // Check for valid url and doc lib
                if (!sharePointSiteURL.Equals("") && !strSPDocLibDesignURL.Equals(""))
                {
                    // The Sites object is disposed on leaving the block; fields load only when
                    // IsValid succeeds with the shared credential cache.
                    using (SourceCode.Workflow.SharePoint.Common.Sites sites = new SourceCode.Workflow.SharePoint.Common.Sites(sharePointSiteURL))
                    {
                        if (sites.IsValid(WizardData.GlobalCredentialCache, false))
                        {
                            // Get properties
                            SourceCode.SharePoint.WebServices.K2SPField[] sharePointFields = null;

                            // A real content type limits the fields to that content type;
                            // otherwise every field of the library is fetched.
                            if (SharePointValidation.IsContentType(sharePointSiteURL, strSPDocLibDesignURL, strSPDesignCType))
                            {
                                // Get specific content type
                                using (SourceCode.Workflow.SharePoint.Common.Lists lists = new SourceCode.Workflow.SharePoint.Common.Lists(sharePointSiteURL))
                                {
                                    sharePointFields = lists.GetListFieldsByContentType(strSPDocLibDesignURL, strSPDesignCType, true, WizardData.GlobalCredentialCache);
                                }
                            }
                            else
                            {
                                using (SourceCode.Workflow.SharePoint.Common.Lists lists = new SourceCode.Workflow.SharePoint.Common.Lists(sharePointSiteURL))
                                {
                                    sharePointFields = lists.GetListFields(strSPDocLibDesignURL, true, true, WizardData.GlobalCredentialCache);
                                }
                            }

                            // Set the list view options for the selected action
                            switch (_documentWizardDefinition.SelectedAction)
                            {
                                case ActionTypes.Upload:
                                    _metaDataListView.ShowReadOnlyFields = false;
                                    _metaDataListView.ShowDefaultValues = true;
                                    _metaDataListView.ValidateRequiredFields = true;
                                    break;

                                case ActionTypes.CreateDocumentSet:
                                    _metaDataListView.ShowReadOnlyFields = false;
                                    _metaDataListView.HideDocSetDescription = true;
                                    _metaDataListView.CustomEmptyMessage = Resources.Resource.labelNoDocSetResults;
                                    break;

                                case ActionTypes.UpdateMetaData:
                                    _metaDataListView.ShowReadOnlyFields = false;
                                    _metaDataListView.IsUpdateAction = true;
                                    break;

                                case ActionTypes.LoadMetaData:
                                    _metaDataListView.IsLoadAction = true;
                                    _metaDataListView.ShowReadOnlyFields = true;
                                    break;
                            }

                            // These settings must be applied before Show, which renders using
                            // them.
                            _metaDataListView.SelectedItemIndex = _documentWizardDefinition.SelectedMetaDataItem;
                            // An unmatched action or sub-action leaves docSetContentType null, but
                            // it also leaves both URL strings empty, so this line is not reached
                            // in that case.
                            _metaDataListView.SelectedContentType = docSetContentType.Clone<K2Field>();
                            _metaDataListView.Show(sharePointFields, currentMetaDataField);
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                // Errors are reported inside the grid, so OnActivate still returns true and the
                // page stays open.
                _metaDataListView.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Prompts for the design-time site, library and content type of an update item. On OK it
        /// stores clones in the definition and rebuilds the grid; otherwise it clears the temps and
        /// navigates back.
        /// </summary>
        internal void GetDesignTimeValues(Design.SharePoint.Documents.UpdateMetaDataItem currentItem)
        {
            string spUrl = "";
            string spDocLibUrl = "";

            // Seeds each temporary field with a ValueTypePart built from a fixed identifier before
            // evaluation; the temps must already exist, which InitControls ensures.
            _tmpDesignSiteURL.Parts.Add(new ValueTypePart("{F80D552A-515D-40de-87EE-3A3BC7087BF0}"));
            _tmpDesignDocLib.Parts.Add(new ValueTypePart("{12C29B8E-ABCD-4043-B7F7-7044DCD93B25}"));
            _tmpDesignCType.Parts.Add(new ValueTypePart("{CCED894C-0F17-4f35-AD56-F42EBFB3DA69}"));

            ModalWindowButtonTypes diagResult = SharePointValidation.EvaluateDesignTimeSharePointContentType(currentItem.SPSUrl, ref _tmpDesignSiteURL,
                currentItem.DocumentLibrary, ref _tmpDesignDocLib, currentItem.ContentType, ref _tmpDesignCType,
                true, false, BrowserType.DocumentLibraries);

            if (diagResult.Equals(ModalWindowButtonTypes.OK))
            {
                // Clones are stored, so the definition does not share the temps that the else
                // branch or later calls clear.
                _documentWizardDefinition.DesignTimeSiteURL = _tmpDesignSiteURL.Clone<K2Field>();
                _documentWizardDefinition.DesignTimeDocLib = _tmpDesignDocLib.Clone<K2Field>();
                _documentWizardDefinition.DesignTimeContentType = _tmpDesignCType.Clone<K2Field>();

                // This runs BuildDataSet again, which re-enters this method only if the stored
                // site or library design-time value is still empty.
                ResetListViewResults();
            }
            else
            {
                // Removes the seeded parts so the temps are empty again before leaving the page.
                _tmpDesignSiteURL.Parts.Clear();
                _tmpDesignDocLib.Parts.Clear();
                _tmpDesignCType.Parts.Clear();

                if (_documentWizardDefinition.RunAdvancedMode)
                {
                    IModalWindow managePage = _hostPage.MiniWizardHost;
                    managePage.GoPreviousPage();
                }
                else
                {
                    PropertyWizard.Host.ShowPreviousPage();
                }
            }
        }

        /// <summary>
        /// Runs the evaluation dialog on local copies of the definition's design-time fields and
        /// writes them back only on OK. It returns true exactly when the result is OK, and passes
        /// required straight to the dialog.
        /// </summary>
        internal bool IsValidDocSetContentType(bool required)
        {
            K2Field designTimeSiteURL = _documentWizardDefinition.DesignTimeSiteURL;
            K2Field designTimeDocLib = _documentWizardDefinition.DesignTimeDocLib;
            K2Field designTimeContentType = _documentWizardDefinition.DesignTimeContentType;

            ModalWindowButtonTypes diagResult = SharePointValidation.EvaluateDesignTimeSharePointContentType(_currentCreateDocSetItem.SPSUrl, ref designTimeSiteURL,
                _currentCreateDocSetItem.DocumentLibrary, ref designTimeDocLib, _currentCreateDocSetItem.DocSetContentType,
                ref designTimeContentType, required, true, BrowserType.DocumentLibraries, BrowserType.DocumentSets);

            if (diagResult.Equals(ModalWindowButtonTypes.OK))
            {
                _documentWizardDefinition.DesignTimeSiteURL = designTimeSiteURL;
                _documentWizardDefinition.DesignTimeDocLib = designTimeDocLib;
                _documentWizardDefinition.DesignTimeContentType = designTimeContentType;
                return true;
            }

            return false;
        } 

        #endregion

        #region Initializations

        /// <summary>
        /// Removing before adding keeps the same view instance from being added to grdMain twice.
        /// </summary>
        void InitScreenLayout()
        {
            if (grdMain.Children.Contains(_metaDataListView))
                grdMain.Children.Remove(_metaDataListView);
            grdMain.Children.Add(_metaDataListView);
        }

        /// <summary>
        /// Styles the design-time label as a link, replaces the temps with empty K2Fields and hides
        /// the label. BuildDataSet runs after this and may show the label again.
        /// </summary>
        void InitControls()
        {
            // Info
            lblSetupDesignTimeValues.Cursor = Cursors.Hand;
            lblSetupDesignTimeValues.TextDecorations = TextDecorations.Underline;
            lblSetupDesignTimeValues.Text = SPSharedResources.labelSetupDesignTimeValues;

            _tmpDesignSiteURL = new K2Field(EventItem);
            _tmpDesignDocLib = new K2Field(EventItem);
            _tmpDesignCType = new K2Field(EventItem);
            lblSetupDesignTimeValues.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Order matters: the grid must exist before layout and BuildDataSet, and InitControls must
        /// create the temps before BuildDataSet, which can reach GetDesignTimeValues.
        /// </summary>
        internal void InitScreen()
        {
            _metaDataListView = new Wizards.SharePoint.Controls.SharePointMetaDataView(Event.EventItem,
                PropertyWizard.Host, this, WizardData.CurrentActivity);

            InitializeResources();
            InitializeInfoAndTitlebar();
            InitScreenLayout();
            InitControls();
            BuildDataSet();
        }

        /// <summary>
        /// Replaces the grid with a fresh instance and reloads it. Unlike InitScreen, it keeps the
        /// temps, the label state and the resources as they are.
        /// </summary>
        void ResetListViewResults()
        {
            if (grdMain.Children.Contains(_metaDataListView))
                grdMain.Children.Remove(_metaDataListView);

            _metaDataListView = new Wizards.SharePoint.Controls.SharePointMetaDataView(Event.EventItem,
                PropertyWizard.Host, this, WizardData.CurrentActivity);
            grdMain.Children.Add(_metaDataListView);

            BuildDataSet();
        }

        /// <summary>
        /// Only CreateDocumentSet overrides the title and info bar; other actions keep the values
        /// set from resources.
        /// </summary>
        void InitializeInfoAndTitlebar()
        {
            if (_documentWizardDefinition.SelectedAction == ActionTypes.CreateDocumentSet)
            {
                base.TitleBarContent = Resources.Resource.TitleBar_Metadata_CreateDocSet;
                base.InfoBarContent = Resources.Resource.InfoBarDesc_Metadata_CreateDocSet;
            }
        }

        /// <summary>
        /// Applies localized strings to this page's controls; called from OnSetPluginContext and
        /// from each InitScreen.
        /// </summary>
        internal void InitializeResources()
        {
            ResMngr.InitializeResources(this);
        }

        #endregion
    }
}
