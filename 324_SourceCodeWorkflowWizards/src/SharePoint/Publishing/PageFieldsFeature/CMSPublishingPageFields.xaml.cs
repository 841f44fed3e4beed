/*
 * Lets a workflow designer assign content to the fields, web part zones and web parts of a
 * SharePoint publishing page layout. On load and on activation it checks the design-time site,
 * fetches the layout's fields, zones and web parts from a publishing service, and synchronizes
 * them into the event's PublishingPage object. It then rebuilds a four-column DataTable (Title,
 * Type, Required, Content) that the list view is bound to. Ribbon buttons, a context menu and
 * double-click open type-specific modal dialogs, and their OK or Finish handlers rebuild the table
 * from the PublishingPage. The shared fields _publishingRow, _publishingPageField and _modalWindow
 * carry the current row, field and dialog between these steps.
 */
#region Using

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SharePoint.Publishing;
using SourceCode.Workflow.Wizards.Controls;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Wizards.SharePoint.Common.CreateListFeature;
using SourceCode.Workflow.Wizards.SharePoint.Common.FilterFeature;
using SourceCode.Workflow.Wizards.SharePoint.Publishing.CopyPageContentFeature;
using SourceCode.Workflow.Wizards.SharePoint.Publishing.CreateReusableContentFeature;
using SourceCode.Workflow.WizardFramework.Breadcrumb;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;
using IWizardPage = SourceCode.Framework.IWizardPage;
using ListView_Shared = SourceCode.Workflow.Wizards.SharePoint.Common.Shared;
using SourceCode.Workflow.Wizards.SharePoint.Shared.ControlContent;
using System.Web.Services.Protocols;
using System.Xml;
using SourceCode.Workflow.Management;
using System.Linq;

#endregion

namespace SourceCode.Workflow.Wizards.SharePoint.Publishing.PageFieldsFeature
{
    /// <summary>
    /// Configures the Microsoft CMS Page SharePoint Fields.
    /// </summary>
    public partial class CMSPublishingPageFields
    {
        #region Members

        /// <summary>
        /// Created on first use by the ResourceManager property; Dispose disposes it and then
        /// clears the reference.
        /// </summary>
        private ResManager _resourceManager;
        private IWizardHostService _wizardHostService;
        private IModalWindow _modalWindow;

        /// <summary>
        /// The only table in _publishingSet. LoadData replaces both and adds columns in the order
        /// Title, Type, Required, Content, so indexes 0 to 3 mean those columns everywhere in this
        /// class.
        /// </summary>
        private DataTable _publishingTable;
        private DataSet _publishingSet;
        /// <summary>
        /// Shared scratch row. Population writes each new row through it, and the click and dialog
        /// handlers overwrite it with the row behind the current selection, so it only means
        /// something right after the method that set it.
        /// </summary>
        private DataRow _publishingRow;

        /// <summary>
        /// The design-time field found by title in the current PublishingPage. The Run methods set
        /// it, and the RunPageField OK path writes the dialog's result back into it.
        /// </summary>
        SourceCode.Workflow.Design.SharePoint.Publishing.PublishingPageField _publishingPageField;
        SourceCode.Workflow.Design.SharePoint.Publishing.PublishingPageFieldContentMapping _publishingPageFieldMapping;
        SourceCode.Workflow.Design.SharePoint.Publishing.PublishingPageWebPartZone _publishingPageWebPartZone;
        SourceCode.Workflow.Design.SharePoint.Publishing.PublishingPageWebPart _publishingPageWebPart;

        /// <summary>
        /// The two pages of the reusable content wizard opened by RunReusableContent. They are kept
        /// here so Dispose can release them.
        /// </summary>
        CreateReusableContentFeature.SharePointReusableContentConnection _sharePointReusableContentConnection;
        SharePointReusablePart _sharePointReusablePart;

        /// <summary>
        /// Results of the last publishing service query for the page layout. They are passed
        /// together to Synchronize and not read anywhere else in this class.
        /// </summary>
        private SourceCode.SharePoint.WebServices.K2SPPageField[] _pageFieldCollection;
        private SourceCode.SharePoint.WebServices.K2SPWebPart[] _pageWebPartCollection;
        private String[] _pageWebPartZoneCollection;

        /// <summary>
        /// Generic property dialog that RunPageField uses for any type without a dedicated editor.
        /// </summary>
        private CMSPublishingPageField _CMSPublishingPageField;
        private XmlFieldPart _xmlFieldPart;

        private K2Ribbon _k2Ribbon;
        private K2RibbonItem _k2RibbonItem;
        /// <summary>
        /// Mapping dialog opened by RunMapPageField. MyMappingOK reads its XmlFieldPart after OK.
        /// </summary>
        private CMSModalK2FieldSettings _CMSModalK2FieldSettings;
        private K2ContextMenu _k2ContextMenu;
        private K2MenuItem _pageFieldMappingMenuItem;
        private K2MenuItem _pageFieldMenuItem;
        private K2MenuItem _webPartMenuItem;
        private K2MenuItem _webPartZoneMenuItem;
        private K2MenuItem _reuseMenuItem;

        /// <summary>
        /// Created lazily by the SharePointValidation property and reused for every site check on
        /// this page.
        /// </summary>
        private SharePointValidation _sharePointValidation;

        private string _sharePointSite = String.Empty;

        /// <summary>
        /// Reset to false before a RunPageField dialog opens and set only by MyOK or MyCancel. The
        /// dialog's result is applied only when MyOK was the last of the two to run.
        /// </summary>
        private bool _bWindowOK;

        /// <summary>
        /// Column last sorted by GridViewColumnHeader_Click. Clicking the same header again flips
        /// _sortDirection instead of restarting at ascending.
        /// </summary>
        private string _sortColumnName = "name";
        private SourceCode.Workflow.Wizards.SharePoint.Shared.ControlContent.Choice _ChoicePage;
        private SourceCode.Workflow.Wizards.SharePoint.Shared.ControlContent.DateSelector _DateSelectorPage;
        private SourceCode.Workflow.Wizards.SharePoint.Shared.ControlContent.HyperLink _HyperLinkPage;
        private SourceCode.Workflow.Wizards.SharePoint.Shared.ControlContent.SingleTextBox _SingleTextBoxPage;
        private SourceCode.Workflow.Wizards.SharePoint.Shared.ControlContent.MultiLineTextBox _MultiLineTextBoxPage;

        /// <summary>
        /// Starts as Ascending, the default value of ListSortDirection, until a header click or
        /// sort event changes it.
        /// </summary>
        private ListSortDirection _sortDirection;
        /// <summary>
        /// Toggles between empty and "True". Because the Required column holds "True" or an empty
        /// string, this text selects either required rows only or every row.
        /// </summary>
        private string _requiredText = string.Empty;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CMSPublishingPageFields"/> class.
        /// </summary>
        /// <param name="dataObj">The design-time object representation of the wizard.</param>
        public CMSPublishingPageFields(PersistableContainerObject dataObj)
            : base(dataObj)
        {
            // The list view and ribbon host come from the XAML, so InitializeComponent must run
            // before anything below touches them.
            InitializeComponent();

            // The Loaded handler builds the ribbon and performs the first fetch from SharePoint.
            // OnActivate repeats the fetch each time the page is shown.
            Loaded += CMSPublishingPageFields_Loaded;
            // Every handler reads one row through SelectedIndex, so only a single selection is
            // allowed.
            LvPublishingPageField.SelectionMode = SelectionMode.Single;

        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the event design-time item.
        /// </summary>
        private PublishingServerEventItem EventItem
        {
            // Casts DataObject to PublishingServerEvent. The whole page depends on the wizard
            // being built on that type, and any other type makes the cast throw
            // InvalidCastException.
            get { return (((PublishingServerEvent)(base.DataObject))).EventItem; }
        }
        /// <summary>
        /// Gets the wizard host.
        /// </summary>
        /// <value>The wizard host.</value>
        public IWizardHostService WizardHost
        {
            get
            {
                return _wizardHostService;
            }
            set
            {
                _wizardHostService = value;
            }
        }
        /// <summary>
        /// Gets the wizard definition.
        /// </summary>
        /// <value>The wizard definition.</value>
        public PublishingServerEventWizardDefinition WizardDefinition
        {
            get
            {
                // Same cast as EventItem. Its SharePointSite is both read and replaced by the site
                // checks in this class.
                return (PublishingServerEventWizardDefinition)(((PublishingServerEvent)(base.DataObject)).WizardDefinition);
            }
        }
        /// <summary>
        /// Gets or sets the shared point validation.
        /// </summary>
        /// <value>The shared point validation.</value>
        public SourceCode.Workflow.Wizards.SharePoint.Common.SharePointValidation SharePointValidation
        {
            get
            {
                // Created on first access, but only once WizardHost is set. Before that the
                // property returns null, so the Loaded handler and QueryPage need the host
                // assigned before they call into it.
                if (WizardHost != null && _sharePointValidation == null)
                {
                    _sharePointValidation = new SourceCode.Workflow.Wizards.SharePoint.Common.SharePointValidation(WizardHost, EventItem, EventItem.CredentialCache);
                }
                return _sharePointValidation;
            }
            set
            {
                _sharePointValidation = value;
            }
        }
        /// <summary>
        /// Gets the resource manager.
        /// </summary>
        /// <value>The resource manager.</value>
        public ResManager ResourceManager
        {
            get
            {
                if (_resourceManager == null)
                {
                    // Built once from the embedded resource set named here and cached for every
                    // later string lookup.
                    _resourceManager = new ResManager("SourceCode.Workflow.Wizards.SharePoint.Publishing.Resources.Resources");
                }

                return _resourceManager;
            }
        }
        /// <summary>
        /// Gets the culture info.
        /// </summary>
        /// <value>The culture info.</value>
        public CultureInfo CultureInfo
        {
            get
            {
                return CultureInfo.CurrentUICulture;
            }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Called when [initialized].
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        protected override bool OnActivate()
        {
            // LoadData replaces the DataSet and columns before QueryPage refills the rows, so each
            // activation starts from an empty table and fetches the layout again.
            LoadData();
            QueryPage();

            return base.OnActivate();
        }

        protected override bool OnDeactivate()
        {
            // Save only returns true and its result is ignored. The dialogs write straight into
            // the PublishingPage object, so leaving the page needs no further step here.
            Save();

            return base.OnDeactivate();
        }

        protected override bool OnValidate()
        {
            // As in OnDeactivate, Save returns true, so whether the page validates is left to the
            // base class.
            Save();

            return base.OnValidate();
        }

        protected internal virtual string OnGetInfoTipText()
        {
            return ResourceManager.GetString("TODO_INFOTIP", CultureInfo);
        }

        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();
            // Runs after the base sets the plugin context. It builds the table, loads localized
            // resources and sets the column headers.
            InitializePage();
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><see langword="true"/> to release both managed and unmanaged resources; <see langword="false"/> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // In the disposing path, event handlers are detached from the modal window and menu
            // items first. The dialogs, menu items, design-time objects and data objects are
            // disposed after that.
            if (disposing)
            {
                //detach
                Loaded -= new RoutedEventHandler(CMSPublishingPageFields_Loaded);
                if (_modalWindow != null)
                {
                    _modalWindow.OKClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(MyOK);
                    _modalWindow.CancelClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(MyCancel);
                    _modalWindow.OKClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(MyWebPartZoneOK);
                    _modalWindow.CancelClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(MyWebPartZoneCancel);
                    _modalWindow.OKClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(MyWebPartZoneOK);
                    _modalWindow.CancelClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(MyWebPartZoneCancel);
                    _modalWindow.CancelClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(MyContentReuseCancel);
                    _modalWindow.FinishClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(MyContentReuseOK);
                    _modalWindow.OKClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(MyMappingOK);
                    _modalWindow.CancelClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(MyMappingCancel);
                }
                if (_k2RibbonItem != null)
                {
                    _k2RibbonItem.Click -= new RoutedEventHandler(RunPageField_Click);
                    _k2RibbonItem.Click -= new RoutedEventHandler(ClearPageField_Click);
                    _k2RibbonItem.Click -= new RoutedEventHandler(ClearAllPageFields_Click);
                }
                if (_pageFieldMenuItem != null)
                {
                    _pageFieldMenuItem.Click -= new RoutedEventHandler(RunPageField_Click);
                }
                if (_pageFieldMappingMenuItem != null)
                {
                    _pageFieldMappingMenuItem.Click -= new RoutedEventHandler(RunMapPageField_Click);
                }
                if (_webPartZoneMenuItem != null)
                {
                    _webPartZoneMenuItem.Click -= new RoutedEventHandler(RunPageWebPartZone_Click);
                }
                if (_webPartMenuItem != null)
                {
                    _webPartMenuItem.Click -= new RoutedEventHandler(RunPageWebPart_Click);
                }
                if (_reuseMenuItem != null)
                {
                    _reuseMenuItem.Click -= new RoutedEventHandler(RunReusableContent_Click);
                }

                if (_resourceManager != null)
                {
                    _resourceManager.Dispose();
                }
                if (_sharePointValidation != null)
                {
                    _sharePointValidation.Dispose();
                }
                if (_ChoicePage != null)
                {
                    _ChoicePage.Dispose();
                    _ChoicePage = null;
                }
                if (_CMSModalK2FieldSettings != null)
                {
                    _CMSModalK2FieldSettings.Dispose();
                    _CMSModalK2FieldSettings = null;
                }
                if (_CMSPublishingPageField != null)
                {
                    _CMSPublishingPageField.Dispose();
                    _CMSPublishingPageField = null;
                }
                if (_DateSelectorPage != null)
                {
                    _DateSelectorPage.Dispose();
                    _DateSelectorPage = null;
                }
                if (_HyperLinkPage != null)
                {
                    _HyperLinkPage.Dispose();
                    _HyperLinkPage = null;
                }
                if (_k2ContextMenu != null)
                {
                    _k2ContextMenu = null;
                }
                if (_k2Ribbon != null)
                {
                    _k2Ribbon = null;
                }
                if (_k2RibbonItem != null)
                {
                    _k2RibbonItem.Dispose();
                    _k2RibbonItem = null;
                }
                if (_modalWindow != null)
                {
                    _modalWindow.Dispose();
                    _modalWindow = null;
                }
                if (_MultiLineTextBoxPage != null)
                {
                    _MultiLineTextBoxPage.Dispose();
                    _MultiLineTextBoxPage = null;
                }
                if (_pageFieldMappingMenuItem != null)
                {
                    _pageFieldMappingMenuItem.Dispose();
                    _pageFieldMappingMenuItem = null;
                }
                if (_pageFieldMenuItem != null)
                {
                    _pageFieldMenuItem.Dispose();
                    _pageFieldMenuItem = null;
                }
                if (_publishingPageField != null)
                {
                    _publishingPageField.Dispose();
                }
                if (_publishingPageFieldMapping != null)
                {
                    _publishingPageFieldMapping.Dispose();
                }
                if (_publishingPageWebPart != null)
                {
                    _publishingPageWebPart.Dispose();
                }
                if (_publishingPageWebPartZone != null)
                {
                    _publishingPageWebPartZone.Dispose();
                }
                if (_publishingSet != null)
                {
                    _publishingSet.Dispose();
                }
                if (_publishingTable != null)
                {
                    _publishingTable.Dispose();
                }
                if (_reuseMenuItem != null)
                {
                    _reuseMenuItem.Dispose();
                    _reuseMenuItem = null;
                }
                if (_sharePointReusableContentConnection != null)
                {
                    _sharePointReusableContentConnection.Dispose();
                }
                if (_sharePointReusablePart != null)
                {
                    _sharePointReusablePart.Dispose();
                }
                if (_SingleTextBoxPage != null)
                {
                    _SingleTextBoxPage.Dispose();
                    _SingleTextBoxPage = null;
                }
                if (_webPartMenuItem != null)
                {
                    _webPartMenuItem.Dispose();
                    _webPartMenuItem = null;
                }
                if (_webPartZoneMenuItem != null)
                {
                    _webPartZoneMenuItem.Dispose();
                    _webPartZoneMenuItem = null;
                }
                if (_xmlFieldPart != null)
                {
                    _xmlFieldPart.Dispose();
                }
            }

            // These references are cleared whether or not disposing is true; only the Dispose
            // calls above are limited to the disposing path.
            _wizardHostService = null;
            _resourceManager = null;
            _pageWebPartCollection = null;
            _publishingRow = null;
            _publishingSet = null;
            _publishingTable = null;
            _sharePointValidation = null;

            this._publishingPageField = null;
            this._publishingPageFieldMapping = null;
            this._publishingPageWebPart = null;
            this._publishingPageWebPartZone = null;
            this._sharePointReusableContentConnection = null;
            this._sharePointReusablePart = null;
            this._xmlFieldPart = null;

            base.Dispose(disposing);
        }

        #endregion
        private void topHeaderLoad(object sender, RoutedEventArgs args)
        {
            // Gives each K2ColumnHeader that loads its own new "Show required fields only" action.
            K2ColumnHeader header = (K2ColumnHeader)sender;
            header.CustomActions = GetRequiredAction();
        }
        /// <summary>
        /// Builds one checkable menu item whose CheckedChanged runs required_CheckedChanged. A new
        /// item and a new subscription are created on every header load.
        /// </summary>
        private List<K2MenuItem> GetRequiredAction()
        {

            List<K2MenuItem> items = new List<K2MenuItem>();

            K2MenuItem item = new K2MenuItem();
            item.Header = "Show required fields only";
            item.SetAsCheckable();
            item.CheckedChanged += new RoutedEventHandler(required_CheckedChanged);

            items.Add(item);
            return items;

        }
        private void CMSPublishingPageFields_Loaded(object sender, RoutedEventArgs e)
        {
            // Builds the ribbon: an Assign button with a five-entry context menu, a Remove button
            // and a Remove All button, with separators between them. It then checks the site and
            // fills the list.
            _k2Ribbon = new K2Ribbon();
            _k2ContextMenu = new K2ContextMenu();
            System.Windows.Controls.Image image = null;

            #region K2 Ribbon
            image = new System.Windows.Controls.Image();
            image.Source = CommonMethods.CreateBitmapFromSource(SPSharedResources.Add, ImageFormat.Png);

            _k2RibbonItem = new K2RibbonItem();
            _k2RibbonItem.SetContent(ResourceManager.GetString("labelRibbonAssign", CultureInfo), image);
            // Clicking the Assign button itself runs RunPageField_Click; the attached context menu
            // offers the specific kinds of assignment.
            _k2RibbonItem.Click += new RoutedEventHandler(RunPageField_Click);

            #region Create context menu's

            _pageFieldMenuItem = new K2MenuItem();
            _pageFieldMenuItem.Header = ResourceManager.GetString("lblRibbonAssignNormal", CultureInfo);
            _pageFieldMenuItem.Click += new RoutedEventHandler(RunPageField_Click);
            _k2ContextMenu.Items.Add(_pageFieldMenuItem);

            _pageFieldMappingMenuItem = new K2MenuItem();
            _pageFieldMappingMenuItem.Header = ResourceManager.GetString("labelRibbonAssignMapping", CultureInfo);
            _pageFieldMappingMenuItem.Click += new RoutedEventHandler(RunMapPageField_Click);
            _k2ContextMenu.Items.Add(_pageFieldMappingMenuItem);

            _webPartZoneMenuItem = new K2MenuItem();
            _webPartZoneMenuItem.Header = ResourceManager.GetString("labelRibbonAssignWebPartZone", CultureInfo);
            _webPartZoneMenuItem.Click += new RoutedEventHandler(RunPageWebPartZone_Click);
            _k2ContextMenu.Items.Add(_webPartZoneMenuItem);
            // The zone and reusable content entries start disabled.
            // LvPublishingPageField_SelectionChanged re-enables the entries that fit the selected
            // row's type.
            _webPartZoneMenuItem.IsEnabled = false;

            _webPartMenuItem = new K2MenuItem();
            _webPartMenuItem.Header = ResourceManager.GetString("labelRibbonAssignWebPart", CultureInfo);
            _webPartMenuItem.Click += new RoutedEventHandler(RunPageWebPart_Click);
            _k2ContextMenu.Items.Add(_webPartMenuItem);

            _reuseMenuItem = new K2MenuItem();
            _reuseMenuItem.Header = ResourceManager.GetString("labelRibbonReusableContent", CultureInfo);
            _reuseMenuItem.Click += new RoutedEventHandler(RunReusableContent_Click);
            _k2ContextMenu.Items.Add(_reuseMenuItem);
            _reuseMenuItem.IsEnabled = false;
            #endregion

            _k2RibbonItem.SetContextMenu(_k2ContextMenu);

            _k2Ribbon.Items.Add(_k2RibbonItem);
            _k2Ribbon.Items.Add(new K2RibbonSeperator());

            image = new System.Windows.Controls.Image();
            image.Source = CommonMethods.CreateBitmapFromSource(SPSharedResources.Delete, ImageFormat.Png);

            // _k2RibbonItem is reused for each new button, so when this method ends it refers to
            // the Remove All button.
            _k2RibbonItem = new K2RibbonItem();
            _k2RibbonItem.SetContent(ResourceManager.GetString("labelRibbonRemove", CultureInfo), image);
            _k2RibbonItem.Click += new RoutedEventHandler(ClearPageField_Click);
            _k2Ribbon.Items.Add(_k2RibbonItem);
            _k2Ribbon.Items.Add(new K2RibbonSeperator());

            image = new System.Windows.Controls.Image();
            image.Source = CommonMethods.CreateBitmapFromSource(SPSharedResources.DeleteAll, ImageFormat.Png);

            _k2RibbonItem = new K2RibbonItem();
            _k2RibbonItem.SetContent(ResourceManager.GetString("labelRibbonRemoveAll", CultureInfo), image);
            _k2RibbonItem.Click += new RoutedEventHandler(ClearAllPageFields_Click);
            // Ribbon items by index are: 0 Assign, 1 separator, 2 Remove, 3 separator, 4 Remove
            // All. Index 2 is disabled right after this and is toggled by selection changes.
            _k2Ribbon.Items.Add(_k2RibbonItem);

            ((K2RibbonItem)_k2Ribbon.Items[2]).IsEnabled = false;

            PageFieldRibbon.Children.Add(_k2Ribbon);
            #endregion

            // EvaluateDesignTimeSharePointSite can replace iSite through ref. Only a Yes result
            // stores the evaluated site on the wizard definition and allows the fetch.
            K2Field iSite = WizardDefinition.SharePointSite;

            bool bValid = false;
            if (SharePointValidation.EvaluateDesignTimeSharePointSite(EventItem.PublishingPage.PublishingServer.SharePointSite, ref iSite, true) == ModalWindowButtonTypes.Yes)
            {
                WizardDefinition.SharePointSite = iSite;
                bValid = true;
            }

            if (!bValid)
            {
                // On a failed site check the error is shown next to the list and nothing is
                // fetched, so the list stays empty.
                ShowK2Error(LvPublishingPageField, SharePointValidation.ErrorMessage);
                return;
            }

            // Resolves the site to query from the publishing server's site and the wizard's site.
            // The fetch uses the page layout named by the publishing page.
            PopulatePublishingPageFieldCollection(SharePointValidation.GetSharePointSite(EventItem.PublishingPage.PublishingServer.SharePointSite, WizardDefinition.SharePointSite), ((PublishingPageContentBase)(((PublishingServerEvent)(base.DataObject)).EventItem.PublishingPage)).PageLayout.PageLayout);

            // PopulatePublishingPageFieldCollection leaves the table empty, so this refill must
            // follow it.
            PopulatePublishingPageFieldListItemCollection(this.EventItem.PublishingPage);

            LvPublishingPageField.UpdateLayout();

        }
        #region ListView_Events
        /// <summary>
        /// Opens the editor that fits the double-clicked row. An existing content mapping wins
        /// first. A value-type field flagged for reuse opens the reusable content wizard, and other
        /// fields open RunPageField. Zone and web part rows open their own dialogs.
        /// </summary>
        public void LvPublishingPageField_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (ListView_Shared.IsListViewItemSelected(e))
            {
                if (LvPublishingPageField.SelectedIndex != -1)
                {
                    _publishingRow = (LvPublishingPageField.Items[LvPublishingPageField.SelectedIndex] as DataRowView).Row;

                    string pageFieldName = Convert.ToString(_publishingRow[0]);
                    string pageFieldType = Convert.ToString(_publishingRow[1]);

                    _publishingPageField = null;
                    _publishingPageFieldMapping = null;

                    // The title match here is case-sensitive, unlike the upper-cased comparisons
                    // in the Run methods.
                    foreach (PublishingPageField pageField in ((PublishingPageContentBase)(((PublishingServerEvent)(base.DataObject)).EventItem.PublishingPage)).PublishingPageFields)
                    {
                        if (pageField.Title == pageFieldName)
                        {
                            _publishingPageField = pageField;
                            break;
                        }
                    }

                    // Mappings are matched on the field's Name, but the row carries only the
                    // Title, so the field lookup above has to run first.
                    foreach (PublishingPageFieldContentMapping pfm in ((PublishingPageContentBase)(((PublishingServerEvent)(base.DataObject)).EventItem.PublishingPage)).Mappings)
                    {
                        if (_publishingPageField != null && pfm.Name == _publishingPageField.Name)
                        {
                            _publishingPageFieldMapping = pfm;
                            break;
                        }
                    }

                    if (_publishingPageFieldMapping != null)
                    {
                        this.RunMapPageField(pageFieldName);
                        return;
                    }

                    // The type text is upper-cased before comparing, so the "WebPartZone" and
                    // "WebPart" strings written during population match here.
                    if (pageFieldType.ToUpper() != "WEBPARTZONE" && pageFieldType.ToUpper() != "WEBPART")
                    {
                        if (_publishingPageField.IsValueType)
                        {
                            if (!_publishingPageField.ReuseInSharePoint)
                            {
                                this.RunPageField(pageFieldName);
                                return;
                            }

                            if (_publishingPageField.ReuseInSharePoint)
                            {
                                this.RunReusableContent(pageFieldName);
                                return;
                            }
                        }
                        else
                        {
                            this.RunPageField(pageFieldName);
                            return;
                        }
                    }
                    else
                    {
                        if (pageFieldType.ToUpper() == "WEBPARTZONE")
                        {
                            // Names are upper-cased before the call. The zone and web part lookups
                            // upper-case both sides, so the change does not affect matching.
                            RunPageWebPartZone(pageFieldName.ToUpper());
                            return;
                        }

                        if (pageFieldType.ToUpper() == "WEBPART")
                        {
                            RunPageWebPart(pageFieldName.ToUpper());
                            return;
                        }
                    }
                }
            }
        }

        private void LvPublishingPageField_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            #region Set the ribbon delete state

            // Remove, at ribbon index 2, is enabled only while a row is selected.
            if (LvPublishingPageField.SelectedIndex != -1)
            {
                ((K2RibbonItem)_k2Ribbon.Items[2]).IsEnabled = true;
            }
            else
            {
                ((K2RibbonItem)_k2Ribbon.Items[2]).IsEnabled = false;
            }
            #endregion

            if (LvPublishingPageField.SelectedIndex != -1)
            {
                _publishingRow = (LvPublishingPageField.Items[LvPublishingPageField.SelectedIndex] as DataRowView).Row;

                // All five menu entries are disabled first and only those that fit the row's type
                // are re-enabled, so nothing carries over from the previous selection.
                _pageFieldMappingMenuItem.IsEnabled = false;
                _pageFieldMenuItem.IsEnabled = false;
                _webPartMenuItem.IsEnabled = false;
                _webPartZoneMenuItem.IsEnabled = false;
                _reuseMenuItem.IsEnabled = false;

                // Example: a "Note" row upper-cases to NOTE and enables reuse, assign and mapping.
                // A "DateTime" row falls to default and enables only assign and mapping. Zone and
                // web part rows enable just their own entry.
                switch (_publishingRow[1].ToString().ToUpper())
                {
                    case "HTML":
                    case "TEXT":
                    case "NOTE":
                        _reuseMenuItem.IsEnabled = true;
                        _pageFieldMenuItem.IsEnabled = true;
                        _pageFieldMappingMenuItem.IsEnabled = true;
                        break;
                    case "WEBPARTZONE":
                        _webPartZoneMenuItem.IsEnabled = true;
                        break;
                    case "WEBPART":
                        _webPartMenuItem.IsEnabled = true;
                        break;
                    default:
                        _pageFieldMenuItem.IsEnabled = true;
                        _pageFieldMappingMenuItem.IsEnabled = true;
                        break;
                }
            }
        }
        #endregion

        #region ModalWindow_Events
        public void MyOK(object sender, ModalWindowButtonClickEventArgs e)
        {
            _bWindowOK = true;
        }
        public void MyCancel(object sender, ModalWindowButtonClickEventArgs e)
        {
            _bWindowOK = false;
        }
        /// <summary>
        /// Routes like a double-click but without the mapping and reuse branches. A value-type
        /// field already flagged for SharePoint reuse opens no dialog from this button.
        /// </summary>
        public void RunPageField_Click(object sender, RoutedEventArgs e)
        {
            if (LvPublishingPageField.SelectedIndex != -1)
            {
                _publishingRow = (LvPublishingPageField.Items[LvPublishingPageField.SelectedIndex] as DataRowView).Row;

                string pageFieldName = Convert.ToString(_publishingRow[0]);
                string pageFieldType = Convert.ToString(_publishingRow[1]);

                PublishingPageFields pageFields = ((PublishingPageContentBase)(((PublishingServerEvent)(base.DataObject)).EventItem.PublishingPage)).PublishingPageFields;

                foreach (PublishingPageField pageField in pageFields)
                {
                    // Titles are compared upper-cased, so "Page Content" matches a row reading
                    // "PAGE CONTENT".
                    if (pageField.Title.ToUpper() == pageFieldName.ToUpper())
                    {
                        _publishingPageField = pageField;
                        break;
                    }
                }

                if (pageFieldType.ToUpper() != "WEBPARTZONE" && pageFieldType.ToUpper() != "WEBPART")
                {
                    if (_publishingPageField.IsValueType)
                    {
                        if (!_publishingPageField.ReuseInSharePoint)
                        {
                            this.RunPageField(pageFieldName);
                            return;
                        }
                    }
                    else
                    {
                        this.RunPageField(pageFieldName);
                        return;
                    }
                }
                else
                {
                    if (pageFieldType.ToUpper() == "WEBPARTZONE")
                    {
                        RunPageWebPartZone(pageFieldName.ToUpper());
                        return;
                    }

                    if (pageFieldType.ToUpper() == "WEBPART")
                    {
                        RunPageWebPart(pageFieldName.ToUpper());
                        return;
                    }
                }
            }
            else
            {
                // With no row selected, the error is shown and no dialog opens.
                ShowK2Error(LvPublishingPageField, ResourceManager.GetString("errorPublishingPageFieldSelection", CultureInfo));
            }
        }
        void RunMapPageField_Click(object sender, RoutedEventArgs e)
        {
            if (LvPublishingPageField.SelectedIndex != -1)
            {
                _publishingRow = (LvPublishingPageField.Items[LvPublishingPageField.SelectedIndex] as DataRowView).Row;
                // Passes the title upper-cased; RunMapPageField upper-cases both sides when
                // comparing.
                RunMapPageField(_publishingRow[0].ToString().ToUpper());
            }
            else
            {
                ShowK2Error(LvPublishingPageField, Resources.Resources.errorPublishingPageFieldSelection);
            }
        }
        private void RunPageWebPartZone_Click(object sender, RoutedEventArgs e)
        {
            if (LvPublishingPageField.SelectedIndex != -1)
            {
                _publishingRow = (LvPublishingPageField.Items[LvPublishingPageField.SelectedIndex] as DataRowView).Row;
                RunPageWebPartZone(_publishingRow[0].ToString().ToUpper());
            }
            else
            {
                ShowK2Error(LvPublishingPageField, ResourceManager.GetString("errorPublishingPageFieldSelection", CultureInfo));
            }
        }
        private void RunPageWebPart_Click(object sender, RoutedEventArgs e)
        {
            if (LvPublishingPageField.SelectedIndex != -1)
            {
                _publishingRow = (LvPublishingPageField.Items[LvPublishingPageField.SelectedIndex] as DataRowView).Row;
                RunPageWebPart(_publishingRow[0].ToString().ToUpper());
            }
            else
            {
                ShowK2Error(LvPublishingPageField, ResourceManager.GetString("errorPublishingPageFieldSelection", CultureInfo));
            }
        }
        private void RunReusableContent_Click(object sender, RoutedEventArgs e)
        {
            if (LvPublishingPageField.SelectedIndex != -1)
            {
                _publishingRow = (LvPublishingPageField.Items[LvPublishingPageField.SelectedIndex] as DataRowView).Row;
                string pageFieldName = Convert.ToString(_publishingRow[0]);
                // Passes the title unchanged; RunReusableContent upper-cases both sides when
                // comparing.
                RunReusableContent(pageFieldName);
            }
            else
            {
                ShowK2Error(LvPublishingPageField, Resources.Resources.errorPublishingPageFieldSelection);
            }
        }
        public void ClearPageField_Click(object sender, RoutedEventArgs e)
        {
            if (LvPublishingPageField.SelectedIndex != -1)
            {
                _publishingRow = (LvPublishingPageField.Items[LvPublishingPageField.SelectedIndex] as DataRowView).Row;
                // ClearPageField matches this name against field titles, mapping titles, zone
                // names and web part titles, all case-insensitively.
                this.ClearPageField(_publishingRow[0].ToString());
            }
            else
            {
                ShowK2Error(LvPublishingPageField, ResourceManager.GetString("errorPublishingPageFieldSelection", CultureInfo));
            }
        }
        /// <summary>
        /// Empties the page's fields, mappings, web parts and zones. It then repeats the site
        /// check, fetch and refill that QueryPage performs, so the list is rebuilt from what the
        /// site returns.
        /// </summary>
        public void ClearAllPageFields_Click(object sender, RoutedEventArgs e)
        {
            ((PublishingPageContentBase)(((PublishingServerEvent)(base.DataObject)).EventItem.PublishingPage)).PublishingPageFields.Clear();
            ((PublishingPageContentBase)(((PublishingServerEvent)(base.DataObject)).EventItem.PublishingPage)).Mappings.Clear();
            ((PublishingPageContentBase)(((PublishingServerEvent)(base.DataObject)).EventItem.PublishingPage)).PublishingPageWebParts.Clear();
            ((PublishingPageContentBase)(((PublishingServerEvent)(base.DataObject)).EventItem.PublishingPage)).PublishingPageWebPartZones.Clear();

            K2Field iSite = WizardDefinition.SharePointSite;

            bool bValid = false;
            if (SharePointValidation.EvaluateDesignTimeSharePointSite(EventItem.PublishingPage.PublishingServer.SharePointSite, ref iSite, true) == ModalWindowButtonTypes.Yes)
            {
                WizardDefinition.SharePointSite = iSite;
                bValid = true;
            }

            if (!bValid)
            {
                // A failed check here comes after the four collections were already emptied; only
                // the error is shown.
                ShowK2Error(LvPublishingPageField, SharePointValidation.ErrorMessage);
                return;
            }

            PopulatePublishingPageFieldCollection(SharePointValidation.GetSharePointSite(EventItem.PublishingPage.PublishingServer.SharePointSite, WizardDefinition.SharePointSite), ((PublishingPageContentBase)(((PublishingServerEvent)(base.DataObject)).EventItem.PublishingPage)).PageLayout.PageLayout);

            PopulatePublishingPageFieldListItemCollection(this.EventItem.PublishingPage);

            LvPublishingPageField.UpdateLayout();
        }
        /// <summary>
        /// Runs when the mapping dialog's OK is clicked. It reads the selected row again, so a row
        /// must still be selected. A mapping is stored only if the chosen XML field passes the
        /// schema check and matches the page field, but the list is rebuilt in every case.
        /// </summary>
        private void MyMappingOK(object sender, ModalWindowButtonClickEventArgs e)
        {
            _publishingRow = (LvPublishingPageField.Items[LvPublishingPageField.SelectedIndex] as DataRowView).Row;

            // If the dialog returns no XmlFieldPart, no mapping is stored and the code goes
            // straight to rebuilding the list.
            _xmlFieldPart = _CMSModalK2FieldSettings.XmlFieldPart;
            String publishingRowName = Convert.ToString(_publishingRow[0]);
            // Find the running Page Field Value
            foreach (PublishingPageField pageField in ((PublishingPageContentBase)(((PublishingServerEvent)(base.DataObject)).EventItem.PublishingPage)).PublishingPageFields)
            {
                if (pageField.Title == publishingRowName)
                {
                    _publishingPageField = pageField;
                    break;
                }
            }

            // -1 means not checked or failed. Only 0 from CheckXMLXSD counts as an acceptable
            // schema.
            Int32 returnVal = -1;
            // check the xml field contents are valid for mapping
          
            if (_xmlFieldPart != null)
            {
                
                // Check if it is a valid xsd mapping
                try
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    // The scope picks where the XML field is defined: PROCESS reads the
                    // process-level field and ACTIVITY the activity-level one. Any other scope
                    // passes an empty document to the check.
                    if (_xmlFieldPart.Scope.ToUpper() == "PROCESS")
                    {
                        xmlDoc.LoadXml(EventItem.Event.Activity.Process.XmlFields[_xmlFieldPart.XmlFieldName].MetaData);
                    }
                    else if (_xmlFieldPart.Scope.ToUpper() == "ACTIVITY")
                    {
                        xmlDoc.LoadXml(EventItem.Event.Activity.XmlFields[_xmlFieldPart.XmlFieldName].MetaData);
                    }
                    XSDHelper htmlHelper = new XSDHelper();
                    returnVal = htmlHelper.CheckXMLXSD(xmlDoc);
                }
                catch (Exception)
                {
                    // A missing field, unreadable metadata or a throwing check all end here, so no
                    // mapping is stored.
                    returnVal = -1;
                }

                if (returnVal == 0)
                {
                    PublishingPageFieldContentMapping mapping = new PublishingPageFieldContentMapping();
                    mapping.Name = _publishingPageField.Name;
                    mapping.Title = _publishingPageField.Title;

                    // ComparePageFieldXmlField is a second gate after the schema check; a false
                    // result leaves the existing mappings untouched.
                    Boolean Result = ((PublishingPageContentBase)(((PublishingServerEvent)(base.DataObject)).EventItem.PublishingPage)).ComparePageFieldXmlField(_xmlFieldPart, _publishingPageField);
                    if (Result)
                    {
                        // The new mapping's field holds exactly one part, the chosen XML field.
                        mapping.K2Field.Parts.Clear();
                        mapping.K2Field.Parts.Add(_xmlFieldPart);

                        // Mappings are keyed by the page field's Name. An existing entry is
                        // replaced and otherwise the mapping is added, so this path keeps at most
                        // one mapping per field name.
                        if (((PublishingPageContentBase)(((PublishingServerEvent)(base.DataObject)).EventItem.PublishingPage)).Mappings.Contains(_publishingPageField.Name))
                        {
                            ((PublishingPageContentBase)(((PublishingServerEvent)(base.DataObject)).EventItem.PublishingPage)).Mappings[_publishingPageField.Name] = mapping;
                        }
                        else
                        {
                            ((PublishingPageContentBase)(((PublishingServerEvent)(base.DataObject)).EventItem.PublishingPage)).Mappings.Add(mapping);
                        }

                        _publishingRow[3] = mapping.K2Field;
                    }
                }
            }

            // Rebuilding lets PopulatePublishingPageFieldListItemCollection put the mapping's
            // field into the Content column of the mapped row.
            ClearPublishingPageFieldList();

            PopulatePublishingPageFieldListItemCollection(this.EventItem.PublishingPage);

            LvPublishingPageField.UpdateLayout();
        }

        private void MyMappingCancel(object sender, ModalWindowButtonClickEventArgs e)
        {

        }

        /// <summary>
        /// Shared OK handler for the web part zone and web part dialogs. Only the list is rebuilt
        /// here; nothing is copied back from the dialog.
        /// </summary>
        public void MyWebPartZoneOK(object sender, EventArgs e)
        {
            ClearPublishingPageFieldList();

            PopulatePublishingPageFieldListItemCollection(this.EventItem.PublishingPage);

            LvPublishingPageField.UpdateLayout();
        }
        public void MyWebPartZoneCancel(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Finish handler of the reusable content wizard. The rebuilt list shows the reusable
        /// item's ID for a value-type field that has no parts.
        /// </summary>
        public void MyContentReuseOK(object sender, ModalWindowButtonClickEventArgs e)
        {
            ClearPublishingPageFieldList();

            PopulatePublishingPageFieldListItemCollection(this.EventItem.PublishingPage);

            LvPublishingPageField.UpdateLayout();
        }
        public void MyContentReuseCancel(object sender, EventArgs e)
        {

        }
        #endregion

        #region Methods
        /// <summary>
        /// LoadData runs here and again on each OnActivate, and every call builds a new DataSet and
        /// table.
        /// </summary>
        private void InitializePage()
        {
            PageHelpIndex = "20029";
            LoadData();
            InitializeResources();
            LocalizeHeaderCollection();
        }
        /// <summary>
        /// Replaces the DataSet and table and binds the list to the new set. The columns must exist
        /// before any code writes rows by index.
        /// </summary>
        private void LoadData()
        {
            _publishingSet = new DataSet();
            _publishingTable = _publishingSet.Tables.Add("PublishingFieldTable");

            //set listview source
            LvPublishingPageField.DataContext = _publishingSet;
            LvPublishingPageField.Focusable = true;

            LocalizeHeaderCollection();

            // Title, Type and Required use the default string column type. Content is typed
            // K2Field so rows can hold the field objects the list displays.
            CreateColumn("Title");
            CreateColumn("Type");
            CreateColumn("Required");
            CreateColumn("Content", typeof(K2Field));

            if (LvPublishingPageField.Items.Count > 0)
            {
                LvPublishingPageField.UpdateLayout();
            }
        }
        /// <summary>
        /// Same site check, fetch and refill as the Loaded handler. A failed check shows the error
        /// and leaves the table LoadData just created empty.
        /// </summary>
        private void QueryPage()
        {
            K2Field iSite = WizardDefinition.SharePointSite;

            bool bValid = false;
            if (SharePointValidation.EvaluateDesignTimeSharePointSite(EventItem.PublishingPage.PublishingServer.SharePointSite, ref iSite, true) == ModalWindowButtonTypes.Yes)
            {
                WizardDefinition.SharePointSite = iSite;
                bValid = true;
            }

            if (!bValid)
            {
                ShowK2Error(LvPublishingPageField, SharePointValidation.ErrorMessage);
                return;
            }

            PopulatePublishingPageFieldCollection(SharePointValidation.GetSharePointSite(EventItem.PublishingPage.PublishingServer.SharePointSite, WizardDefinition.SharePointSite), ((PublishingPageContentBase)(((PublishingServerEvent)(base.DataObject)).EventItem.PublishingPage)).PageLayout.PageLayout);

            PopulatePublishingPageFieldListItemCollection(this.EventItem.PublishingPage);

            LvPublishingPageField.UpdateLayout();
        }
        private void InitializeResources()
        {
            ResourceManager.InitializeResources(this);
        }
        /// <summary>
        /// Sets the four GridView headers by position, so the view must be a GridView with at least
        /// four columns in Title, Type, Required, Content order.
        /// </summary>
        private void LocalizeHeaderCollection()
        {
            (((GridView)LvPublishingPageField.View).Columns[0]).Header = ResourceManager.GetString("labelPublishingPageFieldsColumnTitle", CultureInfo);
            (((GridView)LvPublishingPageField.View).Columns[1]).Header = ResourceManager.GetString("labelPublishingPageFieldsColumnType", CultureInfo);
            (((GridView)LvPublishingPageField.View).Columns[2]).Header = ResourceManager.GetString("labelPublishingPageFieldsColumnRequired", CultureInfo);
            (((GridView)LvPublishingPageField.View).Columns[3]).Header = ResourceManager.GetString("labelPublishingPageFieldsColumnContent", CultureInfo);
        }
        /// <summary>
        /// Queries the publishing service at the site's design-time value for the layout's fields,
        /// zones and web parts, each call using the event's credential cache.
        /// </summary>
        private void PopulatePublishingPageFieldCollection(K2Field sharePointSite, string PublishingPage)
        {
            SourceCode.Workflow.SharePoint.Common.PublishingService publishingService = new SourceCode.Workflow.SharePoint.Common.PublishingService(sharePointSite.DesignTimeValue);
            _pageFieldCollection = publishingService.GetPageFields(EventItem.CredentialCache, PublishingPage);
            _pageWebPartZoneCollection = publishingService.GetPageWebPartZones(EventItem.CredentialCache, PublishingPage);
            _pageWebPartCollection = publishingService.GetPageWebParts(EventItem.CredentialCache, PublishingPage);


            ((PublishingPageContentBase)(((PublishingServerEvent)(base.DataObject)).EventItem.PublishingPage)).Synchronize(_pageFieldCollection, _pageWebPartZoneCollection, _pageWebPartCollection);

            // Empties the table rows; every caller refills them with
            // PopulatePublishingPageFieldListItemCollection.
            ClearPublishingPageFieldList();
        }
        /// <summary>
        /// Rebuilds all rows from the PublishingPage: fields first, then web part zones, then web
        /// parts. Column 2 holds "True" for required fields and an empty string otherwise, which
        /// the Required filter depends on. Column 3 stays null when nothing is assigned.
        /// </summary>
        private void PopulatePublishingPageFieldListItemCollection(PublishingPage PublishingPage)
        {
            K2Field iField = null;
            _publishingTable.Rows.Clear();

            PublishingPageFields tempPublishingPageFields = ((PublishingPageContentBase)PublishingPage).PublishingPageFields;
            PublishingPageFieldContentMappings tempPublishingMappings = ((PublishingPageContentBase)PublishingPage).Mappings;

            for (int i = 0; i < tempPublishingPageFields.Count; i++)
            {
                SourceCode.Workflow.Design.SharePoint.Publishing.PublishingPageField tempPublishingPageField = tempPublishingPageFields[i];

                _publishingRow = _publishingTable.NewRow();

                _publishingRow[0] = tempPublishingPageField.Title;
                _publishingRow[1] = tempPublishingPageField.TypeAsString;

                if (tempPublishingPageField.Required)
                {
                    _publishingRow[2] = tempPublishingPageField.Required.ToString();
                }
                else
                {
                    _publishingRow[2] = String.Empty;
                }

                // A value-type field with parts shows its field, except HTML, which shows a
                // placeholder part. A field with no parts but flagged for reuse shows the reusable
                // content's item ID.
                if (tempPublishingPageField.IsValueType)
                {
                    if (tempPublishingPageField.K2Field.Parts.Count != 0)
                    {
                        // The type is upper-cased here, so "Html" and "HTML" both get the
                        // placeholder instead of their content.
                        if (tempPublishingPageField.TypeAsString.ToUpper() == "HTML")
                        {
                            iField = new K2Field(EventItem);
                            iField.Parts.Add(new ValueTypePart("[K2Field Content]"));
                            _publishingRow[3] = iField;
                        }
                        else
                        {
                            _publishingRow[3] = tempPublishingPageField.K2Field;
                        }
                    }
                    else if (tempPublishingPageField.ReuseInSharePoint)
                    {
                        _publishingRow[3] = tempPublishingPageField.SharePointReusableContent.ItemID;
                    }
                }
                else //non value type
                {
                    // A non-value field shows the placeholder as soon as any one of its properties
                    // has a part; fields whose properties are all empty leave Content null.
                    Boolean Result = false;
                    foreach (SourceCode.Workflow.Design.SharePoint.Publishing.PublishingPageFieldProperty property in tempPublishingPageField.PublishingPageFieldProperties)
                    {
                        if (property.K2Field.Parts.Count != 0)
                        {
                            Result = true;
                            break;
                        }
                    }
                    if (Result)
                    {
                        iField = new K2Field(EventItem);
                        iField.Parts.Add(new ValueTypePart("[K2Field Content]"));
                        _publishingRow[3] = iField;
                    }
                }

                // A mapping with the same field Name overrides whatever was put in the Content
                // column above. If several mappings share the name, the last one in the collection
                // wins.
                for (int n = 0; n < tempPublishingMappings.Count; n++)
                {
                    SourceCode.Workflow.Design.SharePoint.Publishing.PublishingPageFieldContentMapping tempMapping = tempPublishingMappings[n];

                    if (tempMapping.Name == tempPublishingPageField.Name)
                    {
                        _publishingRow[3] = tempMapping.K2Field;
                    }
                }

                CreateColumnCollectionContent(_publishingRow);
            }

            // webpart zones
            PublishingPageWebPartZones tempPublishingPageWebPartZones = ((PublishingPageContentBase)PublishingPage).PublishingPageWebPartZones;

            foreach (PublishingPageWebPartZone publishingPageWebPartZone in tempPublishingPageWebPartZones)
            {
                _publishingRow = _publishingTable.NewRow();

                _publishingRow[0] = publishingPageWebPartZone.Zone;
                // These literal type strings are what the selection and routing code compare
                // against after upper-casing.
                _publishingRow[1] = "WebPartZone";
                _publishingRow[2] = String.Empty;

                // A zone shows the placeholder only while it has at least one web part assigned.
                if (publishingPageWebPartZone.PublishingPageWebParts.Count != 0)
                {
                    iField = new K2Field(EventItem);
                    iField.Parts.Add(new ValueTypePart("[K2Field Content]"));
                    _publishingRow[3] = iField;
                }

                CreateColumnCollectionContent(_publishingRow);
            }

            // webparts
            PublishingPageWebParts tempPublishingPageWebParts = ((PublishingPageContentBase)PublishingPage).PublishingPageWebParts;

            foreach (PublishingPageWebPart publishingPageWebPart in tempPublishingPageWebParts)
            {
                _publishingRow = _publishingTable.NewRow();

                _publishingRow[0] = publishingPageWebPart.Title.DesignTimeValue;
                _publishingRow[1] = "WebPart";
                _publishingRow[2] = String.Empty;

                // Same rule as non-value fields: one property with a part is enough for the
                // placeholder.
                Boolean Result = false;
                foreach (SourceCode.Workflow.Design.SharePoint.Publishing.PublishingPageWebPartProperty property in publishingPageWebPart.PublishingPageWebPartProperties)
                {
                    if (property.K2Field.Parts.Count != 0)
                    {
                        Result = true;
                        break;
                    }
                }

                if (Result)
                {
                    iField = new K2Field(EventItem);
                    iField.Parts.Add(new ValueTypePart("[K2Field Content]"));
                    _publishingRow[3] = iField;
                }

                CreateColumnCollectionContent(_publishingRow);
            }
        }
        /// <summary>
        /// Opens the editor for one page field and, on OK, writes the result into the field and
        /// rebuilds the list. Choice, date, hyperlink or URL, note and text types get dedicated
        /// editors, and every other type gets the generic property dialog.
        /// </summary>
        private void RunPageField(string PageFieldName)
        {
            bool bHTMLPage = true;
            _bWindowOK = false;
            _publishingPageField = new SourceCode.Workflow.Design.SharePoint.Publishing.PublishingPageField(EventItem);
            PublishingPageFields pageFields = null;

            pageFields = ((PublishingPageContentBase)(((PublishingServerEvent)(base.DataObject)).EventItem.PublishingPage)).PublishingPageFields;

            foreach (PublishingPageField pageField in pageFields)
            {
                if (pageField.Title.ToUpper() == PageFieldName.ToUpper())
                {
                    _publishingPageField = pageField;
                    break;
                }
            }

            if (_publishingPageField == null)
            {
                ShowK2Error(LvPublishingPageField, "NoFieldFound");
                return;
            }

            #region Determine rendering type

            // The cases are upper-case literals compared without case conversion. Unmatched types,
            // HTML among them, keep bHTMLPage true and use the generic dialog below.
            switch (_publishingPageField.TypeAsString)
            {
                case "CHOICE":

                    // Each dedicated editor receives the field's current K2Field and title and is
                    // parented to the new modal window so its own pop-ups stay in front.
                    _ChoicePage = new SourceCode.Workflow.Wizards.SharePoint.Shared.ControlContent.Choice(WizardHost, _publishingPageField.K2Field, _publishingPageField.Title, null);
                    _modalWindow = WizardHost.ShowModalWindow(new IWizardPage[] { _ChoicePage }, new System.Drawing.Size(350, 140), false);
                    _ChoicePage.ControlParentWindow = (Window)_modalWindow.AvalonWindowObject;

                    bHTMLPage = false;
                    break;
                case "DATETIME":

                    _DateSelectorPage = new SourceCode.Workflow.Wizards.SharePoint.Shared.ControlContent.DateSelector(WizardHost, _publishingPageField.K2Field, _publishingPageField.Title);
                    _modalWindow = WizardHost.ShowModalWindow(new IWizardPage[] { _DateSelectorPage }, new System.Drawing.Size(350, 100), false);
                    _DateSelectorPage.ControlParentWindow = (Window)_modalWindow.AvalonWindowObject;

                    bHTMLPage = false;
                    break;
                case "HYPERLINK":
                case "URL":

                    // Property 0 and property 1 are shown as one field: property 0's parts, a ", "
                    // part, then property 1's parts. Property 1 is added only when property 0 has
                    // parts. Example: [u] and [d] become [u, ", ", d].
                    K2Field _K2Field = new K2Field(_publishingPageField);

                    // Both property 0 and property 1 are indexed, so a hyperlink or URL field
                    // needs at least two properties.
                    if (_publishingPageField.PublishingPageFieldProperties[0].K2Field.Parts.Count != 0)
                    {
                        _K2Field.Parts.AddRange(_publishingPageField.PublishingPageFieldProperties[0].K2Field.Parts.ToArray<SourceCode.Workflow.Authoring.K2FieldPart>());

                        if (_publishingPageField.PublishingPageFieldProperties[1].K2Field.Parts.Count != 0)
                        {
                            _K2Field.Parts.Add(new ValueTypePart(", "));
                            _K2Field.Parts.AddRange(_publishingPageField.PublishingPageFieldProperties[1].K2Field.Parts.ToArray<SourceCode.Workflow.Authoring.K2FieldPart>());
                        }
                    }

                    _HyperLinkPage = new SourceCode.Workflow.Wizards.SharePoint.Shared.ControlContent.HyperLink(WizardHost, _K2Field, _publishingPageField.Title);
                    _HyperLinkPage.PageHelpIndex = "20029";
                    _modalWindow = WizardHost.ShowModalWindow(new IWizardPage[] { _HyperLinkPage }, new System.Drawing.Size(350, 130), false);
                    _HyperLinkPage.ControlParentWindow = (Window)_modalWindow.AvalonWindowObject;

                    bHTMLPage = false;
                    break;
                case "NOTE":
                    // NOTE and TEXT use the same editor and arguments; only the window height
                    // differs (130 against 70).
                    _SingleTextBoxPage = new SourceCode.Workflow.Wizards.SharePoint.Shared.ControlContent.SingleTextBox(WizardHost, _publishingPageField.K2Field, _publishingPageField.Title, true, true, true, new Type[] { }, _publishingPageField.TypeAsString);
                    _modalWindow = WizardHost.ShowModalWindow(new IWizardPage[] { _SingleTextBoxPage }, new System.Drawing.Size(350, 130), false);
                    _SingleTextBoxPage.ControlParentWindow = (Window)_modalWindow.AvalonWindowObject;

                    bHTMLPage = false;


                    break;
                case "TEXT":

                    _SingleTextBoxPage = new SourceCode.Workflow.Wizards.SharePoint.Shared.ControlContent.SingleTextBox(WizardHost, _publishingPageField.K2Field, _publishingPageField.Title, true, true, true, new Type[] { }, _publishingPageField.TypeAsString);
                    _modalWindow = WizardHost.ShowModalWindow(new IWizardPage[] { _SingleTextBoxPage }, new System.Drawing.Size(350, 70), false);
                    _SingleTextBoxPage.ControlParentWindow = (Window)_modalWindow.AvalonWindowObject;

                    bHTMLPage = false;
                    break;
                default:
                    break;
            }
            #endregion


            try
            {
                // The generic dialog gets the resolved site's design-time value and the field, and
                // its height grows with the content.
                if (bHTMLPage)
                {
                    _CMSPublishingPageField = new CMSPublishingPageField(((PublishingServerEvent)(this.DataObject)), SharePointValidation.GetSharePointSite(EventItem.PublishingPage.PublishingServer.SharePointSite, WizardDefinition.SharePointSite).DesignTimeValue);
                    _CMSPublishingPageField.WizardHost = this.WizardHost;
                    _CMSPublishingPageField.PublishingPageField = _publishingPageField;

                    int growWizardY;
                    // Value-type fields grow by 140 for HTML and 60 otherwise. Non-value fields
                    // grow by 210 for up to five properties and 280 for six or more.
                    if (_publishingPageField.IsValueType)
                    {
                        if (_publishingPageField.TypeAsString.ToUpper() == "HTML")
                        {
                            growWizardY = 140; //wizard height size
                        }
                        else
                        {
                            growWizardY = 60;
                        }
                    }
                    else
                    {
                        int count = _publishingPageField.PublishingPageFieldProperties.Count;
                        if (count <= 5)
                            growWizardY = 210;
                        else if (count <= 10)
                            growWizardY = 280;
                        else
                            growWizardY = 280;
                    }
                    // Adds the current height plus growWizardY + 5 to the height. A page 100 high
                    // with growWizardY 210 becomes 100 + 100 + 215 = 415.
                    _CMSPublishingPageField.Height += _CMSPublishingPageField.Height + (growWizardY + 5);
                    // The grown height goes through its string form to become an integer for the
                    // window size.
                    int growModalY = Int32.Parse(_CMSPublishingPageField.Height.ToString());
                    _CMSPublishingPageField.PageFieldGrid.Height = growWizardY + 20;
                    _modalWindow = WizardHost.ShowModalWindow(new IWizardPage[] { _CMSPublishingPageField }, new System.Drawing.Size(350, growModalY), false);
                    _CMSPublishingPageField.AvalonWindow = (Window)_modalWindow.AvalonWindowObject;
                }

                // Common to both paths: the title, the OK and Cancel handlers that set _bWindowOK,
                // and an undo transaction on the process.
                _modalWindow.SetTitle(ResourceManager.GetString("labelPublishingPageFieldPropertiesBrowserTitle", CultureInfo));
                _modalWindow.OKClicked += new EventHandler<ModalWindowButtonClickEventArgs>(MyOK);
                _modalWindow.CancelClicked += new EventHandler<ModalWindowButtonClickEventArgs>(MyCancel);

                _modalWindow.EnabledUndoTransaction(((PublishingServerEvent)(this.DataObject)).EventItem.Event.Activity.Process);
                _modalWindow.ShowButton(ModalWindowButtonTypes.OK);
                _modalWindow.ShowButton(ModalWindowButtonTypes.Cancel);


                _modalWindow.Show();

                // Dedicated editors hand back a new K2Field that replaces the field's own. The
                // generic dialog was given the field object itself, so only the list refresh is
                // needed for it.
                if (_bWindowOK)
                {
                    if (!bHTMLPage)
                    {
                        switch (_publishingPageField.TypeAsString)
                        {
                            case "CHOICE":
                                _publishingPageField.K2Field = _ChoicePage.ReturnValue;
                                break;
                            case "DATETIME":
                                _publishingPageField.K2Field = _DateSelectorPage.ReturnValue;
                                break;
                            case "HYPERLINK":
                            case "URL":
                                _publishingPageField.PublishingPageFieldProperties[0].K2Field.Parts.Clear();
                                _publishingPageField.PublishingPageFieldProperties[1].K2Field.Parts.Clear();

                                Boolean enteredHyperLabel = false;
                                // Parts before the first ", " or "," value part go to property 0;
                                // that separator and everything after it go to property 1.
                                // Example: [u, ", ", d] gives property 0 [u] and property 1 [", ",
                                // d].
                                foreach (K2FieldPart part in _HyperLinkPage.ReturnValue.Parts)
                                {
                                    if (part is ValueTypePart)
                                    {
                                        if (part.DesignTimeValue == ", " || part.DesignTimeValue == ",")
                                            enteredHyperLabel = true;

                                        if (!enteredHyperLabel)
                                            _publishingPageField.PublishingPageFieldProperties[0].K2Field.Parts.Add(part);
                                        else if (enteredHyperLabel)
                                            _publishingPageField.PublishingPageFieldProperties[1].K2Field.Parts.Add(part);
                                    }
                                    else
                                    {
                                        if (!enteredHyperLabel)
                                            _publishingPageField.PublishingPageFieldProperties[0].K2Field.Parts.Add(part);
                                        else if (enteredHyperLabel)
                                            _publishingPageField.PublishingPageFieldProperties[1].K2Field.Parts.Add(part);
                                    }

                                }

                                break;
                            case "NOTE":
                                _publishingPageField.K2Field = _SingleTextBoxPage.ReturnValue;
                                break;
                            case "TEXT":
                                _publishingPageField.K2Field = _SingleTextBoxPage.ReturnValue;
                                break;
                            default:
                                break;
                        }
                    }

                    // Rebuilds from the PublishingPage so the Content column reflects the new
                    // value.
                    ClearPublishingPageFieldList();

                    PopulatePublishingPageFieldListItemCollection(this.EventItem.PublishingPage);

                    LvPublishingPageField.UpdateLayout();
                }
            }
            catch
            { }
        }
        /// <summary>
        /// Finds the field by title, case-insensitively, and its mapping by Name. It then opens the
        /// mapping dialog, and MyMappingOK decides whether anything is stored.
        /// </summary>
        private void RunMapPageField(string PageFieldName)
        {
            _publishingPageField = null;
            _publishingPageFieldMapping = null;

            foreach (PublishingPageField pageField in ((PublishingPageContentBase)(((PublishingServerEvent)(base.DataObject)).EventItem.PublishingPage)).PublishingPageFields)
            {
                if (pageField.Title.ToUpper() == PageFieldName.ToUpper())
                {
                    _publishingPageField = pageField;
                    break;
                }
            }

            if (_publishingPageField == null)
            {
                ShowK2Error(LvPublishingPageField, "NoFieldFound");
                return; ;
            }

            foreach (PublishingPageFieldContentMapping pfm in ((PublishingPageContentBase)(((PublishingServerEvent)(base.DataObject)).EventItem.PublishingPage)).Mappings)
            {
                if (pfm.Name.ToUpper() == _publishingPageField.Name.ToUpper())
                {
                    _publishingPageFieldMapping = pfm;
                    break;
                }
            }

            // A field without a mapping gets a fresh one. It is only added to Mappings by
            // MyMappingOK, so cancelling adds nothing.
            if (_publishingPageFieldMapping == null)
            {
                _publishingPageFieldMapping = new PublishingPageFieldContentMapping(EventItem);
            }

            // The dialog receives the event, the field and the existing or new mapping;
            // MyMappingOK later reads its XmlFieldPart.
            _CMSModalK2FieldSettings = new CopyPageContentFeature.CMSModalK2FieldSettings(this.DataObject as PublishingServerEvent, _publishingPageField, _publishingPageFieldMapping);
            _CMSModalK2FieldSettings.WizardHost = this._wizardHostService;

            _modalWindow = WizardHost.ShowModalWindow(new IWizardPage[] { _CMSModalK2FieldSettings }, new System.Drawing.Size(450, 80), false);
            _CMSModalK2FieldSettings.K2TxTFieldName.ParentWindow = (System.Windows.Window)_modalWindow.AvalonWindowObject;

            _modalWindow.SetTitle(ResourceManager.GetString("labelPublishingPageFieldMappingWindowTitle", CultureInfo));
            _modalWindow.OKClicked += new EventHandler<ModalWindowButtonClickEventArgs>(MyMappingOK);
            _modalWindow.CancelClicked += new EventHandler<ModalWindowButtonClickEventArgs>(MyMappingCancel);
            _modalWindow.EnabledUndoTransaction(((PublishingServerEvent)(this.DataObject)).EventItem.Event.Activity.Process);
            _modalWindow.ShowButton(ModalWindowButtonTypes.OK);
            _modalWindow.ShowButton(ModalWindowButtonTypes.Cancel);


            _modalWindow.Show();
        }
        /// <summary>
        /// Opens a two-page wizard bound to the field's SharePointReusableContent object. Finish
        /// rebuilds the list through MyContentReuseOK.
        /// </summary>
        private void RunReusableContent(string PageFieldName)
        {
            foreach (PublishingPageField pageField in ((PublishingPageContentBase)(((PublishingServerEvent)(base.DataObject)).EventItem.PublishingPage)).PublishingPageFields)
            {
                if (pageField.Title.ToUpper() == PageFieldName.ToUpper())
                {
                    _publishingPageField = pageField;
                    break;
                }
            }

            if (_publishingPageField == null)
            {
                ShowK2Error(LvPublishingPageField, "NoFieldFound");
                return;
            }

            // Set before the wizard opens. MyContentReuseCancel does not reset it; ClearPageField
            // is what sets it back to false.
            _publishingPageField.ReuseInSharePoint = true;

            _sharePointReusableContentConnection = new CreateReusableContentFeature.SharePointReusableContentConnection(this.DataObject as PublishingServerEvent);
            _sharePointReusableContentConnection.WizardHost = this._wizardHostService;
            _sharePointReusableContentConnection.SharePointReusableContent = _publishingPageField.SharePointReusableContent;

            _sharePointReusablePart = new SharePointReusablePart(this.DataObject as PublishingServerEvent);
            _sharePointReusablePart.WizardHost = this._wizardHostService;

            _sharePointReusablePart.SharePointReusableContent = _publishingPageField.SharePointReusableContent;

            // Both pages are shown in one window with Next, Done, Previous and Cancel. Each text
            // box is parented to that window so its own pop-ups stay in front.
            _modalWindow = WizardHost.ShowModalWindow(new IWizardPage[] { _sharePointReusableContentConnection, _sharePointReusablePart }, new System.Drawing.Size(450, 80), false);
            _sharePointReusableContentConnection.K2TxTSharePointSite.ParentWindow = (System.Windows.Window)_modalWindow.AvalonWindowObject;
            _sharePointReusableContentConnection.K2TxTSharePointList.ParentWindow = (System.Windows.Window)_modalWindow.AvalonWindowObject;
            _sharePointReusableContentConnection.K2TxTSharePointFolder.ParentWindow = (System.Windows.Window)_modalWindow.AvalonWindowObject;
            _sharePointReusableContentConnection.K2TxTSharePointContentType.ParentWindow = (System.Windows.Window)_modalWindow.AvalonWindowObject;
            _sharePointReusableContentConnection.K2TxTSharePointContentReuseItemID.ParentWindow = (System.Windows.Window)_modalWindow.AvalonWindowObject;
            _sharePointReusablePart.K2TxTSharePointContentReuseItemID.ParentWindow = (System.Windows.Window)_modalWindow.AvalonWindowObject;
            _modalWindow.SetTitle(ResourceManager.GetString("labelPublishingReusableContentBrowserTitle", CultureInfo));
            _modalWindow.CancelClicked += new EventHandler<ModalWindowButtonClickEventArgs>(MyContentReuseCancel);
            _modalWindow.FinishClicked += new EventHandler<ModalWindowButtonClickEventArgs>(MyContentReuseOK);
            _modalWindow.EnabledUndoTransaction(((PublishingServerEvent)(this.DataObject)).EventItem.Event.Activity.Process);
            _modalWindow.ShowButton(ModalWindowButtonTypes.Next);
            _modalWindow.ShowButton(ModalWindowButtonTypes.Done);
            _modalWindow.ShowButton(ModalWindowButtonTypes.Previous);
            _modalWindow.ShowButton(ModalWindowButtonTypes.Cancel);

            _modalWindow.Show();
        }
        /// <summary>
        /// Finds the zone by name, case-insensitively, and opens the zone dialog on that object. OK
        /// only rebuilds the list.
        /// </summary>
        private void RunPageWebPartZone(string Zone)
        {
            _publishingPageWebPartZone = new SourceCode.Workflow.Design.SharePoint.Publishing.PublishingPageWebPartZone(EventItem);

            CMSPublishingPageWebPartZone _CMSPublishingPageWebPartZone = new CMSPublishingPageWebPartZone(this.DataObject as PublishingServerEvent);
            _CMSPublishingPageWebPartZone.WizardHost = this._wizardHostService;

            foreach (PublishingPageWebPartZone webPartZone in ((PublishingPageContentBase)(((PublishingServerEvent)(base.DataObject)).EventItem.PublishingPage)).PublishingPageWebPartZones)
            {
                if (webPartZone.Zone.ToUpper() == Zone.ToUpper())
                {
                    _publishingPageWebPartZone = webPartZone;
                    break;
                }
            }

            if (_publishingPageWebPartZone == null)
            {
                ShowK2Error(LvPublishingPageField, "NoFieldFound");
                return; ;
            }

            _CMSPublishingPageWebPartZone.PublishingPageWebPartZone = _publishingPageWebPartZone;

            _modalWindow = WizardHost.ShowModalWindow(new IWizardPage[] { _CMSPublishingPageWebPartZone }, new System.Drawing.Size(560, 380), false);

            _modalWindow.SetTitle(ResourceManager.GetString("labelPublishingWebPartZoneBrowserTitle", CultureInfo));
            _modalWindow.OKClicked += new EventHandler<ModalWindowButtonClickEventArgs>(MyWebPartZoneOK);
            _modalWindow.CancelClicked += new EventHandler<ModalWindowButtonClickEventArgs>(MyWebPartZoneCancel);
            _modalWindow.EnabledUndoTransaction(((PublishingServerEvent)(this.DataObject)).EventItem.Event.Activity.Process);
            _modalWindow.ShowButton(ModalWindowButtonTypes.OK);
            _modalWindow.ShowButton(ModalWindowButtonTypes.Cancel);

            _modalWindow.Show();
        }
        /// <summary>
        /// Finds the web part by its title's design-time value. A web part with no properties is
        /// refused with an error instead of opening an empty dialog.
        /// </summary>
        private void RunPageWebPart(string WebPart)
        {
            _publishingPageWebPart = new SourceCode.Workflow.Design.SharePoint.Publishing.PublishingPageWebPart(EventItem);

            SharePointWebPartProperties _SharePointWebPartProperties = new SharePointWebPartProperties(this.DataObject as PublishingServerEvent);
            _SharePointWebPartProperties.WizardHost = this._wizardHostService;

            foreach (PublishingPageWebPart webPart in ((PublishingPageContentBase)(((PublishingServerEvent)(base.DataObject)).EventItem.PublishingPage)).PublishingPageWebParts)
            {

                if (webPart.Title.DesignTimeValue.ToUpper() == WebPart.ToUpper())
                {
                    _publishingPageWebPart = webPart;
                    break;
                }
            }

            if (_publishingPageWebPart == null)
            {
                ShowK2Error(LvPublishingPageField, "NoFieldFound");
                return; ;
            }

            if (_publishingPageWebPart.PublishingPageWebPartProperties.Count == 0)
            {
                ShowK2Error(LvPublishingPageField, ResourceManager.GetString("errorPublishingPageWebPartNonEditable", CultureInfo));
                return;
            }

            _SharePointWebPartProperties.PublishingPageWebPart = _publishingPageWebPart;
            _SharePointWebPartProperties.PageHelpIndex = "20029";

            // Same sizing rule as the non-value branch of RunPageField: 60 for a value type,
            // otherwise 210 for up to five properties and 280 beyond.
            int growWizardY = 0; ;
            if (_publishingPageWebPart.IsValueType)
            {
                growWizardY = 60;
            }
            else
            {
                int count = _publishingPageWebPart.PublishingPageWebPartProperties.Count;
                if (count <= 5)
                    growWizardY = 210;
                else if (count <= 10)
                    growWizardY = 280;
                else
                    growWizardY = 280;
            }

            // Example: a page 120 high with growWizardY 210 grows to 120 + 120 + 215 = 455, and
            // the property grid is set to 230.
            _SharePointWebPartProperties.Height += _SharePointWebPartProperties.Height + (growWizardY + 5);
            int growModalY = Int32.Parse(_SharePointWebPartProperties.Height.ToString());
            _SharePointWebPartProperties.gridSharePointWebPartProperties.Height = growWizardY + 20;

            _modalWindow = WizardHost.ShowModalWindow(new IWizardPage[] { _SharePointWebPartProperties }, new System.Drawing.Size(350, growModalY), false);
            _SharePointWebPartProperties.AvalonWindow = (Window)_modalWindow.AvalonWindowObject;


            _modalWindow.SetTitle(ResourceManager.GetString("labelPublishingWebPartBrowserTitle", CultureInfo));
            // The web part dialog reuses the zone handlers, so OK here also just rebuilds the
            // list.
            _modalWindow.OKClicked += new EventHandler<ModalWindowButtonClickEventArgs>(MyWebPartZoneOK);
            _modalWindow.CancelClicked += new EventHandler<ModalWindowButtonClickEventArgs>(MyWebPartZoneCancel);
            _modalWindow.EnabledUndoTransaction(((PublishingServerEvent)(this.DataObject)).EventItem.Event.Activity.Process);
            _modalWindow.ShowButton(ModalWindowButtonTypes.OK);
            _modalWindow.ShowButton(ModalWindowButtonTypes.Cancel);

            _modalWindow.Show();
        }
        /// <summary>
        /// Clears everything assigned under one name. It empties the parts of a value field and
        /// resets its reuse settings, or empties every property of a non-value field. It also
        /// removes the mapping with that title, empties matching zones and clears matching web
        /// parts' properties. Every comparison is case-insensitive.
        /// </summary>
        private void ClearPageField(string PageFieldName)
        {
            PublishingPageFields _PageFields = null;
            PublishingPageFieldContentMappings _Mappings = null;

            _PageFields = ((PublishingPageContentBase)(((PublishingServerEvent)(base.DataObject)).EventItem.PublishingPage)).PublishingPageFields;
            _Mappings = ((PublishingPageContentBase)(((PublishingServerEvent)(base.DataObject)).EventItem.PublishingPage)).Mappings;

            foreach (PublishingPageField pageField in _PageFields)
            {

                if (pageField.Title.ToUpper() == PageFieldName.ToUpper())
                {
                    if (pageField.IsValueType)
                    {
                        pageField.K2Field.Parts.Clear();

                        pageField.ReuseInSharePoint = false;
                        // A new SharePointReusableContent replaces the old one, so a later reuse
                        // assignment starts from empty settings.
                        pageField.SharePointReusableContent = new SharePointReusableContent(pageField);

                    }
                    else if (!pageField.IsValueType)
                    {
                        foreach (SourceCode.Workflow.Design.SharePoint.Publishing.PublishingPageFieldProperty property in pageField.PublishingPageFieldProperties)
                        {
                            property.K2Field.Parts.Clear();
                        }
                    }
                }
            }

            // Mappings are matched by Title here, and only the first match is removed before the
            // loop stops.
            for (int n = 0; n < _Mappings.Count; n++)
            {
                SourceCode.Workflow.Design.SharePoint.Publishing.PublishingPageFieldContentMapping _Mapping = _Mappings[n];

                if (_Mapping.Title.ToUpper() == PageFieldName.ToUpper())
                {
                    _Mappings.Remove(_Mapping);
                    break;
                }
            }

            // A zone or web part whose name equals the field title is cleared too, since the same
            // name is checked against all three collections.
            foreach (PublishingPageWebPartZone webPartZone in ((PublishingPageContentBase)(((PublishingServerEvent)(base.DataObject)).EventItem.PublishingPage)).PublishingPageWebPartZones)
            {
                if (webPartZone.Zone.ToUpper() == PageFieldName.ToUpper())
                {
                    webPartZone.PublishingPageWebParts.Clear();
                }
            }

            foreach (PublishingPageWebPart webPart in ((PublishingPageContentBase)(((PublishingServerEvent)(base.DataObject)).EventItem.PublishingPage)).PublishingPageWebParts)
            {

                if (webPart.Title.DesignTimeValue.ToUpper() == PageFieldName.ToUpper())
                {
                    webPart.PublishingPageWebPartProperties.Clear();
                }
            }

            // The refill clears the table rows itself, so no separate clear is needed first.
            PopulatePublishingPageFieldListItemCollection(this.EventItem.PublishingPage);

            LvPublishingPageField.UpdateLayout();
        }
        /// <summary>
        /// A DataColumn built from a name alone holds strings.
        /// </summary>
        private void CreateColumn(String ColumnBindingName)
        {
            DataColumn column = new DataColumn(ColumnBindingName);

            _publishingTable.Columns.Add(column);
        }
        private void CreateColumn(String ColumnBindingName, Type ColumnType)
        {
            DataColumn column = new DataColumn(ColumnBindingName, ColumnType);

            _publishingTable.Columns.Add(column);
        }
        /// <summary>
        /// Copies the strings into a new row by position, so Content must not have more entries
        /// than the table has columns.
        /// </summary>
        private void CreateColumnContent(string[] Content)
        {
            DataRow row = _publishingTable.NewRow();

            for (int i = 0; i < Content.Length; i++)
            {
                row[i] = Content[i];
            }

            _publishingTable.Rows.Add(row);
        }
        /// <summary>
        /// The row must come from NewRow on this table; a DataRow can only be added to one table
        /// once.
        /// </summary>
        private void CreateColumnCollectionContent(DataRow Content)
        {
            _publishingTable.Rows.Add(Content);
        }
        /// <summary>
        /// Marks the table row at the list's selected position as deleted and then clears the list
        /// selection.
        /// </summary>
        private void RemoveAllContent(Int32 Index)
        {
            _publishingTable.Rows[LvPublishingPageField.SelectedIndex].Delete();

            //unselect all the rows
            LvPublishingPageField.UnselectAll();
        }
        private void ClearPublishingPageFieldList()
        {
            _publishingTable.Rows.Clear();
        }
        /// <summary>
        /// Sorts by the clicked header. Clicking the same header again toggles the direction, and a
        /// different header starts ascending. Example: Title, Title, Type gives ascending, then
        /// descending, then ascending on Type.
        /// </summary>
        private void GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource == null || !(e.OriginalSource is GridViewColumnHeader))
            {
                return;
            }

            // The header text is used as the sort name, and LocalizeHeaderCollection sets that
            // text from resources.
            string column = (e.OriginalSource as GridViewColumnHeader).Column.Header.ToString();

            //Sort Column and Direction
            if (column.Equals(_sortColumnName))
            {
                if (_sortDirection == ListSortDirection.Descending)
                    _sortDirection = ListSortDirection.Ascending;
                else
                    _sortDirection = ListSortDirection.Descending;
            }
            else
            {
                _sortColumnName = column;
                _sortDirection = ListSortDirection.Ascending;
            }

            //Sort the list view
            ListView_Shared.SetListViewSorting(LvPublishingPageField, _sortColumnName, _sortDirection);
        }
        /// <summary>
        /// Always returns true; the dialogs have already written their changes to the data object.
        /// </summary>
        private bool Save()
        {
            return true;
        }
        #region Search Handling

        /// <summary>
        /// Toggles on every CheckedChanged, without reading IsChecked. The first change gives
        /// "True", which keeps required rows. The next change gives an empty string, which matches
        /// every row because the column is never null.
        /// </summary>
        private void required_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (_requiredText == string.Empty)
            {
                _requiredText = Boolean.TrueString;
            }
            else
            {
                _requiredText = string.Empty;
            }
            DoSearch(new SourceCode.Workflow.WizardFramework.Controls.SearchEventArgs("Required", _requiredText), false);
        }
        /// <summary>
        /// Builds a row filter from every K2GridViewColumn and applies it to the view over the
        /// table. When a non-empty value is searched with highlighting on, the matching text is
        /// highlighted after the view has rendered.
        /// </summary>
        private void DoSearch(SearchEventArgs args, bool doHighlight)
        {
            try
            {
                BindingListCollectionView blcw = (BindingListCollectionView)CollectionViewSource.GetDefaultView(LvPublishingPageField.ItemsSource);

                StringBuilder sb = new StringBuilder();

                int totalCount = 0;

                // Only K2GridViewColumn columns take part; each one can add a clause for the
                // searched field or keep its earlier filter.
                foreach (var item in (LvPublishingPageField.View as GridView).Columns)
                {
                    if (item is K2GridViewColumn)
                    {
                        K2GridViewColumn column = item as K2GridViewColumn;
                        DoStringSearch(column, sb, args, ref totalCount);
                    }

                }

                // For a view over a DataView, CustomFilter is a row filter expression such as
                // "Title LIKE '%page%' AND Required LIKE '%True%'".
                blcw.CustomFilter = sb.ToString();

                if (args.SearchValue != null && doHighlight && args.SearchValue.ToString() != string.Empty)
                {
                    // Deferred to ContextIdle so the filtered rows are laid out before the visual
                    // tree is searched.
                    this.Dispatcher.BeginInvoke(new Action(
                        delegate
                        {
                            FindGridViewRowPresenter(this, args.SearchValue.ToString());
                        }), System.Windows.Threading.DispatcherPriority.ContextIdle);
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Adds one clause for this column to the combined filter and counts it. The searched
        /// column gets a new clause, and other columns re-add the filter they already hold, so
        /// searches on several columns combine with AND.
        /// </summary>
        private void DoStringSearch(K2GridViewColumn column, StringBuilder builder, SearchEventArgs args, ref int counter)
        {
            if (string.IsNullOrEmpty(column.DataField) == false)
            {
                if (column.DataField == args.DataField)
                {
                    if (counter > 0 && builder.ToString() != string.Empty)
                    {
                        builder.Append(" AND ");
                    }

                    string before = string.Empty;
                    string after = string.Empty;
                    // Single quotes are doubled so the value stays inside the quoted LIKE pattern.
                    // Example: O'Neil becomes 'O''Neil'.
                    string searchValue = args.SearchValue.ToString().Replace("'", "''");

                    FilterType type = FilterType.ContainsAny;

                    // A one-character search matches from the start and longer text matches
                    // anywhere. Example: "a" on Title gives "Title LIKE 'a%'", and "page" gives
                    // "Title LIKE '%page%'".
                    if (args.SearchValue.ToString().Length == 1)
                    {
                        type = FilterType.StartsWith;
                    }

                    switch (type)
                    {
                        case FilterType.ContainsAny:
                            before = " LIKE '%";
                            after = "%'";
                            break;
                        case FilterType.EndIn:
                            before = " LIKE '%";
                            after = "'";
                            break;
                        case FilterType.StartsWith:
                            before = " LIKE '";
                            after = "%'";
                            break;
                    }
                    column.FilterString = args.DataField + before + searchValue + after;
                    builder.Append(column.FilterString);

                    counter++;
                }
                else
                {
                    // A column that was searched earlier keeps its stored FilterString, so its
                    // earlier filter stays in force when another column is searched.
                    if (string.IsNullOrEmpty(column.FilterString) == false)
                    {
                        if (counter > 0 && builder.ToString() != string.Empty)
                        {
                            builder.Append(" AND ");
                        }

                        builder.Append(column.FilterString);
                        counter++;
                    }
                }
            }
        }
        /// <summary>
        /// Header search box events filter with highlighting; the required toggle filters without
        /// it.
        /// </summary>
        private void K2ColumnHeader_OnSearching(object sender, SearchEventArgs args)
        {
            DoSearch(args, true);
        }
        /// <summary>
        /// Walks the visual tree depth-first from obj and highlights the search text within the
        /// GridViewRowPresenter elements it passes on the way down.
        /// </summary>
        private void FindGridViewRowPresenter(DependencyObject obj, string searchText)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                GridViewRowPresenter row = obj as GridViewRowPresenter;

                if (row != null)
                {
                    K2FilterGridView.HighlightText(row, searchText);
                }

                FindGridViewRowPresenter(VisualTreeHelper.GetChild(obj, i), searchText);
            }

        }

        #endregion
        #region Sorting Handling
        /// <summary>
        /// Flips the shared direction and asks the clicked header to sort, which raises the sorting
        /// event handled below.
        /// </summary>
        private void header_Click(object sender, RoutedEventArgs args)
        {
            if (_sortDirection == ListSortDirection.Descending)
            {
                _sortDirection = ListSortDirection.Ascending;

            }
            else
            {
                _sortDirection = ListSortDirection.Descending;
            }

            K2ColumnHeader column = (K2ColumnHeader)sender;
            column.Sort(_sortDirection);
        }
        /// <summary>
        /// Replaces any earlier sort with one on the event's data field. Only a single column is
        /// ever sorted at a time, and the view is refreshed so the new order shows at once.
        /// </summary>
        private void K2ColumnHeader_OnSorting(object sender, SortEventArgs args)
        {
            BindingListCollectionView blcw = (BindingListCollectionView)CollectionViewSource.GetDefaultView(LvPublishingPageField.ItemsSource);
            _sortDirection = args.SortDirection;
            SortDescription sd = new SortDescription(args.DataField, _sortDirection);
            blcw.SortDescriptions.Clear();
            blcw.SortDescriptions.Add(sd);
            blcw.Refresh();
        }
        #endregion
        #endregion
    }
}
