/*
 * Edits the folio and the SharePoint field values of one item, reading field definitions from a
 * site's content type or list and writing results to whichever of two definition types DataObject
 * is. Public K2Field and flag properties are the inputs: site, list and content type pairs choose
 * where fields come from, while Folio and MetaData hold the edited values. Each activation
 * reapplies resources, configures the folio textbox, applies the hide flags, then fetches fields
 * and rebuilds the metadata view. SaveData copies the textbox and the view's result set back;
 * deactivation, validation and SaveOnMoveBack all call it.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Controls;
using SourceCode.Framework;
using SourceCode.SpecialGUID;
using SourceCode.Workflow.VisualDesigners.CustomControls;
using SourceCode.Workflow.VisualDesigners;
using SourceCode.Workflow.Design.SharePoint;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Wizards.SharePoint.Controls;
using SourceCode.Workflow.Design.SharePoint.Events;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.SharePoint.WebServices;
using SourceCode.Workflow.Common.SharePoint.Events;
using SourceCode.Workflow.SharePoint.Common;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Process;

namespace SourceCode.Workflow.Wizards.SharePoint.Events.MiniWizardPages
{
    /// <summary>
    /// Interaction logic for MetaDataSettingsPage.xaml
    /// </summary>
    public partial class MetaDataSettingsPage : WizardPage
    {
        #region Private members
        private PropertyWizard _propertyWizard;
        private WizardData _wizardData;
        private ResManager _resMngr;
        private bool _hideMetaData;
        private bool _hideFolio;
        private K2Field _siteURL;
        private K2Field _designTimeSiteURL;
        private K2Field _contentType;
        private K2Field _designTimeContentType;
        private K2Field _list;
        private K2Field _designTimeList;
        private K2Field _folio;
        private K2Field _metaData;
        private bool _getFieldsForList;
        private bool _isDocumentLibrary;
        /// <summary>
        /// Fields from the most recent LoadData fetch; null when that fetch threw.
        /// </summary>
        K2SPField[] _k2SPFields;
        /// <summary>
        /// The view currently placed in ContentGrid; InitializeMetaDataControl disposes and
        /// replaces it on every call.
        /// </summary>
        private SharePointMetaDataView _metaDataListView;
        #endregion

        #region Public properties
        /// <summary>
        /// A non-null Wizard is cast and cached on every read, the setter's value is used only when
        /// Wizard is null, and having neither throws.
        /// </summary>
        public PropertyWizard PropertyWizard
        {
            get
            {
                if (this._propertyWizard == null && this.Wizard == null)
                {
                    throw new NullReferenceException("PropertyWizard cannot be null.");
                }

                if (this.Wizard != null)
                {
                    this._propertyWizard = (PropertyWizard)this.Wizard;
                }
                return this._propertyWizard;
            }
            set
            {
                this._propertyWizard = value;
            }
        }
        public WizardData WizardData
        {
            get { return this._wizardData; }
            set { this._wizardData = value; }
        }
        public ResManager ResMngr
        {
            get
            {
                if (this._resMngr == null)
                {
                    this._resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.Events.EventsResources");
                }
                return this._resMngr;
            }
        }
        public CultureInfo CI
        {
            get
            {
                return System.Threading.Thread.CurrentThread.CurrentUICulture;
            }
        }
        private EventsPropertyWizardDefinition PropertyWizardDefinition
        {
            get
            {
                return this.DataObject as EventsPropertyWizardDefinition;
            }
        }

        /// <summary>
        /// Each of these two casts is null unless DataObject has that type; SaveData and
        /// GetSPObjectFields test both and act on whichever is non-null.
        /// </summary>
        private WFIntegrationPropertyWizardDefinition PropertyWizardDefinitionWFI
        {
            get
            {
                return this.DataObject as WFIntegrationPropertyWizardDefinition;
            }
        }

        /// <summary>
        /// Read by ToggleControls and SaveData; HideFolio also stops SaveData from overwriting
        /// Folio with the textbox content.
        /// </summary>
        public bool HideMetaData
        {
            get { return this._hideMetaData; }
            set { this._hideMetaData = value; }
        }
        public bool HideFolio
        {
            get { return this._hideFolio; }
            set { this._hideFolio = value; }
        }

        /// <summary>
        /// SiteURL, ContentType and List each pair with a design-time counterpart;
        /// GetSPObjectFields passes each pair to SharePointValidation and uses the resulting
        /// DesignTimeValue.
        /// </summary>
        public K2Field SiteURL
        {
            get { return this._siteURL; }
            set { this._siteURL = value; }
        }

        public K2Field DesignTimeSiteURL
        {
            get { return this._designTimeSiteURL; }
            set { this._designTimeSiteURL = value; }
        }

        public K2Field ContentType
        {
            get { return this._contentType; }
            set { this._contentType = value; }
        }

        public K2Field DesignTimeContentType
        {
            get { return this._designTimeContentType; }
            set { this._designTimeContentType = value; }
        }

        public K2Field List
        {
            get { return this._list; }
            set { this._list = value; }
        }

        public K2Field DesignTimeList
        {
            get { return this._designTimeList; }
            set { this._designTimeList = value; }
        }

        public K2Field Folio
        {
            get { return this._folio; }
            set { this._folio = value; }
        }

        public K2Field MetaData
        {
            get { return this._metaData; }
            set { this._metaData = value; }
        }

        public bool GetFieldsForLists
        {
            get { return this._getFieldsForList; }
            set { this._getFieldsForList = value; }
        }

        /// <summary>
        /// LoadData passes this to GetSPObjectFields, which forwards it only to the list-field
        /// lookup; the content-type lookup does not receive it.
        /// </summary>
        public bool IsDocumentLibrary
        {
            get
            {
                return this._isDocumentLibrary;
            }
            set
            {
                this._isDocumentLibrary = value;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Leaves WizardData null, so it must be assigned before any content initialisation, since
        /// InitializeMetaDataControl reads its CurrentProcess.
        /// </summary>
        public MetaDataSettingsPage()
        {
            this.InitializeComponent();
            this.PageHelpIndex = "03009";            
        }

        public MetaDataSettingsPage(PersistableContainerObject obj, WizardData wizardData)
            : base(obj)
        {
            this.InitializeComponent();
            this.PageHelpIndex = "03009";
            this._wizardData = wizardData;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Runs the whole initialisation again, including a new SharePoint fetch and a new metadata
        /// view, so edits not yet saved from the current view are discarded.
        /// </summary>
        public void RefreshPage()
        {
            InitializePageContent();
        }

        #endregion

        #region Protected methods

        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();
            this.InitializePageContent();
        }

        protected override bool OnActivate()
        {
            this.InitializePageContent();
            return true;
        }
        /// <summary>
        /// Saves unconditionally, so leaving the page keeps edits even when OnValidate would reject
        /// the folio.
        /// </summary>
        protected override bool OnDeactivate()
        {
            this.SaveData();
            return true;
        }
        /// <summary>
        /// The folio check comes before saving, so a rejected folio leaves the properties and
        /// definitions untouched by this call.
        /// </summary>
        protected override bool OnValidate()
        {
            if (this.CheckForComplexNodes())
            {
                this.ShowK2Error(this.txtFolio, EventsResources.errorInvalidFolioFieldPart);
                return false;
            }

            this.SaveData();
            return true;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// The wait cursor is always reset by the finally block. The view receives a clone of
        /// MetaData, so edits stay in its ResultSet until SaveData copies them back; read-only
        /// fields are switched on here although InitializeMetaDataControl turns them off. A null
        /// field array, which GetSPObjectFields returns when its own work throws, skips Show; other
        /// exceptions appear in a modal message box with their text.
        /// </summary>
        private void LoadData()
        {
            PropertyWizard.Host.ChangeMouseCursorToWaiting();
            try
            {
                if (IsDocumentLibrary)
                {
                    this._k2SPFields = this.GetSPObjectFields(true);
                }
                else
                {
                    this._k2SPFields = this.GetSPObjectFields(false);
                }

                // This replaces the metadata view that InitializeResources added; the earlier
                // view is removed from ContentGrid and disposed, and only the newest is
                // referenced.
                InitializeMetaDataControl();

                if (this._k2SPFields != null)
                {
                    _metaDataListView.ShowReadOnlyFields = true;
                    _metaDataListView.Show(_k2SPFields, this.MetaData.Clone<K2Field>());
                }
                this.txtFolio.K2Field = this.Folio;
                this.txtFolio.AddingFieldPart += new AddingPartHandler(Textbox_AddingFieldPart);
            }
            catch (Exception e)
            {
                SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(PropertyWizard.Host.WindowHandle, EventsResources.errorWindowTitle, e.Message, ModalWindowButtonTypes.OK);
            }
            finally
            {
                PropertyWizard.Host.ResetMouseCursor();
            }
        }

        /// <summary>
        /// Folio and MetaData are refreshed first, then those same objects are assigned to each
        /// definition DataObject matches. Without a view the earlier MetaData is kept; with
        /// HideFolio set, neither the property nor any definition's folio is touched.
        /// </summary>
        private void SaveData()
        {
            if (!this.HideFolio)
            {
                this.Folio = this.txtFolio.K2Field.Clone<K2Field>();
            }

            if (this._metaDataListView != null)
            {
                this.MetaData = this._metaDataListView.ResultSet.Clone<K2Field>();
            }

            if (this.PropertyWizardDefinition != null)
            {
                this.PropertyWizardDefinition.CurrentItem.MetaData = this.MetaData;

                if (!this.HideFolio)
                {
                    this.PropertyWizardDefinition.CurrentItem.Folio = this.Folio;
                }
            }

            if (this.PropertyWizardDefinitionWFI != null)
            {
                this.PropertyWizardDefinitionWFI.MetaData = this.MetaData;

                if (!this.HideFolio)
                {
                    this.PropertyWizardDefinitionWFI.Folio = this.Folio;
                }
            }
        }

        /// <summary>
        /// Public route to SaveData that skips the folio validation.
        /// </summary>
        public void SaveOnMoveBack()
        {
            this.SaveData();
        }

        /// <summary>
        /// Answers false for WorkflowContextFieldPart parts on the folio and true for every other
        /// kind, in line with the metadata view, which also has workflow context fields turned off.
        /// </summary>
        bool Textbox_AddingFieldPart(object sender, K2FieldPart part)
        {
            if (part is WorkflowContextFieldPart)
                return false;

            return true;
        }

        #region Initialize Content

        /// <summary>
        /// Order matters: ToggleControls acts on the view created by InitializeResources, and
        /// LoadData then binds the folio textbox configured just before.
        /// </summary>
        private void InitializePageContent()
        {
            this.InitializeResources();
            this.InitializeK2Controls();
            this.ToggleControls();
            this.LoadData();
        }
        private void InitializeResources()
        {
            this.ResMngr.InitializeResources(this);
            // Creates a metadata view before ToggleControls needs one; LoadData later replaces it.
            InitializeMetaDataControl();
        }
        private void InitializeK2Controls()
        {
            // Only value, XML field and data field parts may be added to the folio textbox.
            Type[] allowedPartTypes = new Type[] { typeof(ValueTypePart), typeof(XmlFieldPart), typeof(DataFieldPart) };
            Shared.AddContextService(txtFolio, PropertyWizard);
            Shared.SetK2TextboxProperties(txtFolio, false, allowedPartTypes);
            txtFolio.ContextBrowserButton = this.btnFolio;
        }

        void InitializeMetaDataControl()
        {
            // Removing and disposing the previous view keeps only one view in ContentGrid.
            if (_metaDataListView != null)
            {
                this.ContentGrid.Children.Remove(_metaDataListView);
                _metaDataListView.Dispose();
            }
            // Needs PropertyWizard, its Host and WizardData.CurrentProcess, so all must be
            // available before this runs.
            _metaDataListView = new SharePointMetaDataView(this.PropertyWizard, this.PropertyWizard.Host, this, WizardData.CurrentProcess);
            _metaDataListView.IsLoadAction = true;
            _metaDataListView.ShowDefaultValues = true;
            _metaDataListView.ValidateRequiredFields = true;
            _metaDataListView.IsUpdateAction = true;
            _metaDataListView.IsLoadAction = true;
            _metaDataListView.ShowReadOnlyFields = false;
            _metaDataListView.HideUpdateColumn = true;
            _metaDataListView.AllowWorkflowContextFields = false;

            // Placed in row 2, spanning columns 0 to 3 of ContentGrid.
            Grid.SetColumn(_metaDataListView, 0);
            Grid.SetColumnSpan(_metaDataListView, 4);
            Grid.SetRow(_metaDataListView, 2);
            this.ContentGrid.Children.Add(_metaDataListView);
        }
        #endregion

        /// <summary>
        /// Returns true when any folio part is exactly XmlFieldPart, not a subclass, and its XPath
        /// is a single character; OnValidate then shows errorInvalidFolioFieldPart. Any exception
        /// while inspecting the parts yields false, which lets validation pass.
        /// </summary>
        private bool CheckForComplexNodes()
        {
            try
            {
                foreach (K2FieldPart oPart in this.txtFolio.K2Field.Parts)
                {
                    if (oPart is XmlFieldPart && oPart.GetType().Equals(typeof(XmlFieldPart)) &&
                         (oPart as XmlFieldPart).XPath.Length == 1)
                    {
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }

            return false;
        }
        private void ToggleControls()
        {
            // Hiding collapses the view and zeroes its row and spacer; showing restores a
            // star-sized row and an 8-unit spacer.
            if (this.HideMetaData)
            {
                _metaDataListView.Visibility = System.Windows.Visibility.Collapsed;
                this.rowMetaData.Height = new System.Windows.GridLength(0);
                this.rowSpacer1.Height = new System.Windows.GridLength(0);
            }
            else
            {
                _metaDataListView.Visibility = System.Windows.Visibility.Visible;
                this.rowMetaData.Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
                this.rowSpacer1.Height = new System.Windows.GridLength(8);
            }

            // txbFolio ends up Hidden rather than Collapsed because the later assignment wins; the
            // zero row height removes the folio area either way.
            if (this.HideFolio)
            {
                this.txbFolio.Visibility = System.Windows.Visibility.Collapsed;
                this.txtFolio.Visibility = System.Windows.Visibility.Collapsed;
                this.txbFolio.Visibility = System.Windows.Visibility.Hidden;
                this.rowFolio.Height = new System.Windows.GridLength(0);
            }
            else
            {
                this.txbFolio.Visibility = System.Windows.Visibility.Visible;
                this.txtFolio.Visibility = System.Windows.Visibility.Visible;
            }
        }
        /// <summary>
        /// Resolves site, list and content type from each value and design-time pair, then fetches
        /// fields. Because &amp;&amp; binds tighter than ||, the first block runs for an events
        /// definition creating an item or a WFI definition starting a process by content type and
        /// fetches content-type fields, while the second runs for the opposite cases and fetches
        /// list fields. For example, an events definition with ActionType CreateItem and an empty
        /// content type fetches nothing and gets an empty array. Any exception returns null.
        /// </summary>
        private K2SPField[] GetSPObjectFields(Boolean isDocumentLibrary)
        {
            try
            {
                K2SPField[] spFields = null;
                String siteURL = "";
                String list = "";
                String contentType = "";
                using (SharePointValidation validation = new SharePointValidation(this.WizardData.GlobalCredentialCache))
                {
                    siteURL = validation.GetSharePointSite(this.SiteURL, this.DesignTimeSiteURL).DesignTimeValue;
                    list = validation.GetSharePointList(this.List, this.DesignTimeList).DesignTimeValue;
                    contentType = validation.GetSharePointContentType(this.ContentType, this.DesignTimeContentType).DesignTimeValue;
                }

                if (this.PropertyWizardDefinition != null &&
                    this.PropertyWizardDefinition.ActionType == ActionTypes.CreateItem ||
                    this.PropertyWizardDefinitionWFI != null && this.PropertyWizardDefinitionWFI.SelectedAction == WFIntegrationPropertyWizardDefinition.WFIntegrationAction.StartProcessByContentType)
                {


                    if (!String.IsNullOrEmpty(contentType))
                    {
                        using (ContentTypes contentTypes = new ContentTypes(siteURL))
                        {
                            spFields = contentTypes.GetContentTypeFields(contentType, false, false, this.WizardData.GlobalCredentialCache);
                        }
                    }
                }

                if (this.PropertyWizardDefinition != null &&
                    this.PropertyWizardDefinition.ActionType != ActionTypes.CreateItem ||
                    this.PropertyWizardDefinitionWFI != null && this.PropertyWizardDefinitionWFI.SelectedAction != WFIntegrationPropertyWizardDefinition.WFIntegrationAction.StartProcessByContentType)
                {
                    if (!String.IsNullOrEmpty(list))
                    {
                        using (SourceCode.Workflow.SharePoint.Common.Lists lists = new SourceCode.Workflow.SharePoint.Common.Lists(siteURL))
                        {
                            spFields = lists.GetListFields(list, true, isDocumentLibrary, this.WizardData.GlobalCredentialCache);
                        }
                    }
                }

                // An empty array means no fields were found, keeping null for failure only.
                if (spFields == null)
                {
                    spFields = new K2SPField[0];
                }
                return spFields;
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion

        #region IDispose
        /// <summary>
        /// Disposes the metadata view and resource manager only when disposing; the field nulling
        /// after that block runs on either path before the base dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_metaDataListView != null)
                {
                    _metaDataListView.Dispose();
                    _metaDataListView = null;
                }
                if (this._resMngr != null)
                {
                    this._resMngr.Dispose();
                }
                this.ContentGrid = null;
                this.MetaDataRibbon = null;
                this.btnFolio = null;
                this.grdFolio = null;
                this.rowMetaData = null;
                this.rowSpacer1 = null;
                this.txtFolio = null;
                this.pageMetaDataSettings = null;

            }
            this._contentType = null;
            this._designTimeContentType = null;
            this._designTimeList = null;
            this._designTimeSiteURL = null;
            this._folio = null;
            this._list = null;
            this._metaData = null;
            this._metaDataListView = null;
            this._siteURL = null;
            this._resMngr = null;
            this._propertyWizard = null;
            this._wizardData = null;
            this._k2SPFields = null;

            base.Dispose(disposing);
        }
        #endregion        
    }
}
