/*
 * A wizard page that lists the web parts of one publishing page web part zone in a
 * single-selection grid and lets the user add, edit, change properties of, remove or clear them.
 * The grid is backed by a one-table DataSet with the columns Zone, ZoneIndex, Title and URL. Each
 * activation validates the design-time SharePoint site and then rebuilds the rows from the zone's
 * PublishingPageWebParts collection. Ribbon buttons created in the Loaded handler change that
 * collection or open a modal dialog, and the dialog's OK handlers call LoadData again to refresh
 * the grid. The click handlers pass the chosen web part and the new-part flag to the dialog
 * callbacks through shared fields, and the zone must be assigned before the page is activated.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Data;
using System.ComponentModel;
using System.Globalization;

using System.Threading;

using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SharePoint.Publishing;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Wizards.SharePoint.Common;

namespace SourceCode.Workflow.Wizards.SharePoint.Publishing.PageFieldsFeature
{
    /// <summary>
    /// CMSPublishingPageWebPartZone.xaml
    /// </summary>
    public partial class CMSPublishingPageWebPartZone : WizardPage
    {    
        #region Instance Variables

        /// <summary>
        /// Created on first use by the ResourceManager getter and disposed in Dispose.
        /// </summary>
        private ResManager _resourceManager = null;
        private IWizardHostService _wizardHostService = null;
        /// <summary>
        /// Holds the most recently opened dialog; each Run method overwrites it and attaches its
        /// own OK and Cancel handlers.
        /// </summary>
        private IModalWindow _modalWindow = null;

        /// <summary>
        /// The only table inside the set below; rows are rebuilt from the zone on every LoadData.
        /// </summary>
        private DataTable _publishingPageWebPartZoneTable = null;
        private DataSet _publishingPageWebPartZoneSet = null;
        /// <summary>
        /// Scratch row shared by the population loop and the click handlers, which read the
        /// selected row's Title from index 2.
        /// </summary>
        private DataRow _publishingPageWebPartZoneRow = null;
        /// <summary>
        /// Zone being edited, supplied through the public property; its PublishingPageWebParts
        /// collection is both the source of the grid rows and what the ribbon actions change.
        /// </summary>
        private PublishingPageWebPartZone _publishingPageWebPartZone = null;
        /// <summary>
        /// Web part handed to the open dialog; set by the create and edit handlers and read again
        /// by MyCancel and RunWebPartProperties.
        /// </summary>
        private PublishingPageWebPart _publishingPageWebPart = null;
        private K2Ribbon _k2Ribbon = null;
        /// <summary>
        /// Reassigned for each of the five ribbon buttons in the Loaded handler, so it ends up
        /// referring to the last one created.
        /// </summary>
        private K2RibbonItem _k2RibbonItem = null;

        private SharePointValidation _sharePointValidation = null;

        private string _sharePointSite = string.Empty;
        /// <summary>
        /// Compared with the clicked header's text; a click on a header whose text differs starts a
        /// new ascending sort on that column.
        /// </summary>
        private string _sortColumnName = "name";
        private ListSortDirection _sortDirection = ListSortDirection.Ascending;
        /// <summary>
        /// True only from the create click until the web part dialog is closed with OK or Cancel.
        /// </summary>
        private bool _isNewWebPart = false;
        #endregion

        #region Constructors

        /// <summary>
        /// The DataObject passed here must be a PublishingServerEvent, because EventItem and
        /// WizardDefinition cast it to that type.
        /// </summary>
        public CMSPublishingPageWebPartZone(PersistableContainerObject dataObj)
            : base(dataObj)
        {
            InitializeComponent();

            // The ribbon is built in the Loaded handler, not in the constructor.
            this.Loaded += new RoutedEventHandler(CMSPublishingPageWebPartZone_Loaded);

            // Allow for single row selection
            LvPublishingPageWebPartZone.SelectionMode = SelectionMode.Single;

            //Create datatemplate for ZoneIndex
            FrameworkElementFactory textBlockFactory = new FrameworkElementFactory(typeof(FieldPartRenderer));
            // Cells of the second column render ZoneIndex through a FieldPartRenderer bound to its
            // K2Field property; LoadData types that column as K2Field, so the binding receives the
            // field object rather than text.
            textBlockFactory.SetValue(FieldPartRenderer.K2FieldProperty, new System.Windows.Data.Binding("ZoneIndex"));
            DataTemplate CellTemplate = new DataTemplate(typeof(FieldPartRenderer));
            CellTemplate.VisualTree = textBlockFactory;
            (LvPublishingPageWebPartZone.View as GridView).Columns[1].CellTemplate = CellTemplate;
        }
        #endregion

        #region Private Properties

        private PublishingServerEventItem EventItem
        {
            // If DataObject is not a PublishingServerEvent, the as cast yields null and this
            // getter throws a NullReferenceException.
            get { return (DataObject as PublishingServerEvent).EventItem; }
        }

        /// <summary>
        /// Gets or sets the WizardHost to work through to gain access to the Modal Dialog
        /// </summary>
        /// <value>The WizardHost.</value>
        public IWizardHostService WizardHost
        {
            get { return _wizardHostService; }
            set { _wizardHostService = value; }
        }

        /// <summary>
        /// Gets the WizardDefinition.
        /// </summary>
        /// <value>The Wizard Definition</value>
        public PublishingServerEventWizardDefinition WizardDefinition
        {
            // Returns null when the event's wizard definition is of another type.
            get { return ((DataObject as PublishingServerEvent).WizardDefinition) as PublishingServerEventWizardDefinition; }
        }

        /// <summary>
        /// Gets the Publishing Page WebPart Zone.
        /// </summary>
        /// <value>The Publishing Page WebPart Zone</value>
        public PublishingPageWebPartZone PublishingPageWebPartZone
        {
            get { return _publishingPageWebPartZone; }
            set { _publishingPageWebPartZone = value; }
        }
        
        /// <summary>
        /// Gets or sets the SharePointValidation.
        /// </summary>
        /// <value>The SharePointValidation</value>
        public SharePointValidation SharePointValidation
        {
            get
            {
                // Created lazily and only once WizardHost has been set; until then the getter
                // returns null, so LoadData needs the host assigned before the first activation.
                if (WizardHost != null && _sharePointValidation == null)
                {
                    // The validator works with the event item's credential cache when it checks
                    // the site.
                    _sharePointValidation = new SharePointValidation(WizardHost, EventItem, EventItem.CredentialCache);
                }

                return _sharePointValidation;
            }

            set { _sharePointValidation = value; }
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
                    // Base name of the embedded resource set that supplies every label and error
                    // string on this page.
                    _resourceManager = new ResManager("SourceCode.Workflow.Wizards.SharePoint.Publishing.Resources.Resources");
                }

                return _resourceManager;
            }
        }

        /// <summary>
        /// Gets the CultureInfo.
        /// </summary>
        /// <value>The CultureInfo.</value>
        public CultureInfo CultureInfo
        {
            // Read from the current thread on each call, so a change of UI culture affects the
            // next lookup.
            get { return System.Threading.Thread.CurrentThread.CurrentUICulture; }
        }
        #endregion

        #region Overridden Methods
        /// <summary>
        /// Adds nothing to the base behaviour.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        protected override bool OnActivate()
        {
            // Data is reloaded on every activation, so changes made to the zone elsewhere in the
            // wizard show up when the page is shown again.
            InitializePage();
            return base.OnActivate();
        }

        protected override bool OnDeactivate()
        {
            // Save does no work and returns true, so deactivation always continues to the base
            // implementation.
            Save();
            return base.OnDeactivate();
        }

        protected override bool OnValidate()
        {
            bool bOk = true;

            // A zone with no web parts blocks the wizard; the error is attached to the list
            // itself.
            if (LvPublishingPageWebPartZone.Items.Count == 0)
            {
                ShowK2Error(
                    LvPublishingPageWebPartZone,
                    (this.ResourceManager.GetString("errorInvalidPublishingPageWebPartZone", this.CultureInfo)));
                bOk = false;
            }
            else
            {
                HideK2Error(LvPublishingPageWebPartZone);
            }

            if (bOk)
            {
                // Save runs only when the check passed; a failed check returns false without
                // calling the base validation.
                Save();
                return base.OnValidate();
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Called when [get info tip text].
        /// </summary>
        /// <returns></returns>
        protected internal virtual string OnGetInfoTipText()
        {
            // The info tip comes from the resource set in the current UI culture.
            return this.ResourceManager.GetString("TODO_INFOTIP", this.CultureInfo);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Detaches event handlers, disposes owned objects when disposing is true, and then clears
        /// the references in every case before handing over to the base class.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Loaded -= new RoutedEventHandler(CMSPublishingPageWebPartZone_Loaded);

                if (_modalWindow != null)
                {
                    // Both handler pairs are removed because either Run method may have attached
                    // its own pair; removing a handler that was never attached does nothing.
                    _modalWindow.OKClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(MyOK);
                    _modalWindow.CancelClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(MyCancel);
                    _modalWindow.OKClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(MyWebPartZoneOK);
                    _modalWindow.CancelClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(MyWebPartZoneCancel);
                }

                if (_k2RibbonItem != null)
                {
                    // Removing all five handlers covers whichever one the item in the field
                    // carries; the ones it lacks are ignored.
                    _k2RibbonItem.Click -= new RoutedEventHandler(CreatePageWebPartZoneItem_Click);
                    _k2RibbonItem.Click -= new RoutedEventHandler(EditPageWebPartZoneItem_Click);
                    _k2RibbonItem.Click -= new RoutedEventHandler(EditWebPartProperties_Click);
                    _k2RibbonItem.Click -= new RoutedEventHandler(ClearPageWebPartZoneItem_Click);
                    _k2RibbonItem.Click -= new RoutedEventHandler(ClearAllPageWebPartZoneItems_Click);
                }

                if (_resourceManager != null)
                    _resourceManager.Dispose();

                // The page disposes the zone it was given through PublishingPageWebPartZone, so
                // the caller must not use that zone after the page is disposed.
                if (_publishingPageWebPartZone != null)
                    _publishingPageWebPartZone.Dispose();

                if (_sharePointValidation != null)
                    _sharePointValidation.Dispose();

                if (_k2Ribbon != null)
                    _k2Ribbon = null;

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

                if (_publishingPageWebPart != null)
                    _publishingPageWebPart.Dispose();

                if (_publishingPageWebPartZoneSet != null)
                    _publishingPageWebPartZoneSet.Dispose();

                if (_publishingPageWebPartZoneTable != null)
                    _publishingPageWebPartZoneTable.Dispose();
            }

            // These references are cleared whether or not disposing is true.
            _wizardHostService = null;
            _resourceManager = null;

            _publishingPageWebPartZoneRow = null;
            _publishingPageWebPartZoneSet = null;
            _publishingPageWebPartZoneTable = null;

            _sharePointValidation = null;

            _publishingPageWebPartZone = null;
            _publishingPageWebPart = null;

            // The base class handles its own cleanup last, after this page's objects are released.
            base.Dispose(disposing);
        }

        private void InitializePage()
        {
            // Help index for this page; it is set again on each activation.
            PageHelpIndex = "20029";

            // LoadData runs first, and the headers are localized again on every activation, not
            // only when the table is first created.
            this.LoadData();
            this.InitializeResources();
            this.LocalizeHeaderCollection();
        }

        private void LoadData()
        {
            // On a later activation the existing set is reused: Clear removes its rows but keeps
            // its columns, so the column setup below runs only once.
            if (_publishingPageWebPartZoneSet != null)
            {
                _publishingPageWebPartZoneSet.Clear();
            }

            if (_publishingPageWebPartZoneSet == null)
            {
                _publishingPageWebPartZoneSet = new DataSet();
                // The table is created inside the set, so binding the list to the set also exposes
                // this table.
                _publishingPageWebPartZoneTable = _publishingPageWebPartZoneSet.Tables.Add("PublishingPageWebPartZoneTable");

                // Column Headers
                LocalizeHeaderCollection();
                // Column order must stay Zone, ZoneIndex, Title, URL, because
                // PopulatePublishingPageWebPartCollection and the click handlers address cells by
                // index 0 to 3.
                CreateColumn("Zone");
                // Typed as K2Field so the ZoneIndex cell template receives the field object.
                CreateColumn("ZoneIndex", typeof(K2Field));
                CreateColumn("Title");
                CreateColumn("URL");
            }

            // The list is bound to the whole set; its item bindings pick the table from there.
            LvPublishingPageWebPartZone.DataContext = _publishingPageWebPartZoneSet;
            LvPublishingPageWebPartZone.Focusable = true;

            // Connect to SP
            K2Field sharePointSite = WizardDefinition.SharePointSite;
            // EvaluateDesignTimeSharePointSite checks the site against the publishing server's
            // site and may change sharePointSite through the ref argument; the result is written
            // back to the wizard definition only on OK.
            bool bOk = false;

            if (this.SharePointValidation.EvaluateDesignTimeSharePointSite(
                EventItem.PublishingPage.PublishingServer.SharePointSite,
                ref sharePointSite, true) == ModalWindowButtonTypes.OK)
            {
                WizardDefinition.SharePointSite = sharePointSite;
                bOk = true;
            }

            // On failure the error is shown and the method returns before repopulating, so the
            // table stays empty and OnValidate then refuses the page.
            if (!bOk)
            {
                ShowK2Error(LvPublishingPageWebPartZone, this.SharePointValidation.ErrorMessage);
                return;
            }

            // Every row gets the same zone name in its Zone column.
            PopulatePublishingPageWebPartCollection(PublishingPageWebPartZone, PublishingPageWebPartZone.Zone);

            // Forces a layout pass so the list reflects the rebuilt rows straight away.
            LvPublishingPageWebPartZone.UpdateLayout();
        }

        private void InitializeResources()
        {
            this.ResourceManager.InitializeResources(this);
        }

        private void LocalizeHeaderCollection()
        {
            (LvPublishingPageWebPartZone.View as GridView).Columns[0].Header = this.ResourceManager.GetString("labelPublishingPageWebPartColumnZone", this.CultureInfo);
            (LvPublishingPageWebPartZone.View as GridView).Columns[1].Header = this.ResourceManager.GetString("labelPublishingPageWebPartColumnZoneIndex", this.CultureInfo);
            (LvPublishingPageWebPartZone.View as GridView).Columns[2].Header = this.ResourceManager.GetString("labelPublishingPageWebPartColumnTitle", this.CultureInfo);
            (LvPublishingPageWebPartZone.View as GridView).Columns[3].Header = this.ResourceManager.GetString("labelPublishingPageWebPartColumnUrl", this.CultureInfo);
        }

        /// <summary>
        /// The parameter names shadow the property and field of the same name; the rows are built
        /// from the argument, one per web part in collection order.
        /// </summary>
        private void PopulatePublishingPageWebPartCollection(PublishingPageWebPartZone PublishingPageWebPartZone, string WebPartZone)
        {
            // Existing rows are removed first, so the table always mirrors the collection exactly.
            _publishingPageWebPartZoneTable.Rows.Clear();

            foreach (PublishingPageWebPart PublishingPageWebPartZoneIndex in PublishingPageWebPartZone.PublishingPageWebParts)
            {
                // NewRow gives a row with this table's schema that stays detached until
                // CreateColumnContent adds it.
                _publishingPageWebPartZoneRow = _publishingPageWebPartZoneTable.NewRow();
                _publishingPageWebPartZoneRow[0] = WebPartZone;
                _publishingPageWebPartZoneRow[1] = PublishingPageWebPartZoneIndex.ZoneIndex;
                // The Title cell holds the design-time value; the edit and remove handlers look
                // the web part up again by this text, so when two parts share a title the first
                // one in the collection is the one found.
                _publishingPageWebPartZoneRow[2] = PublishingPageWebPartZoneIndex.Title.DesignTimeValue;
                _publishingPageWebPartZoneRow[3] = PublishingPageWebPartZoneIndex.Url;
                CreateColumnContent(_publishingPageWebPartZoneRow);
            }

            LvPublishingPageWebPartZone.UpdateLayout();
        }

        #region Launch Dialogs

        /// <summary>
        /// The ref parameter is read to configure the dialog but is never reassigned here.
        /// </summary>
        private void RunPageWebPart(
            PublishingPageWebPartZone publishingPageWebPartZone, ref PublishingPageWebPart publishingPageWebPart)
        {
            try
            {
                CMSPublishingWebPart cmsPublishingWebPart = new CMSPublishingWebPart(
                    this.DataObject as PublishingServerEvent);
                cmsPublishingWebPart.WizardHost = this.WizardHost;
                cmsPublishingWebPart.Zone = publishingPageWebPartZone.Zone;
                cmsPublishingWebPart.PublishingPageWebPart = publishingPageWebPart;

                // The dialog is 560 by 380; its outcome arrives later through MyOK or MyCancel
                // rather than as a return value.
                _modalWindow = this.WizardHost.ShowModalWindow(new IWizardPage[] { cmsPublishingWebPart },
                    new System.Drawing.Size(560, 380), false);

                // The three text controls get the dialog's WPF window as their ParentWindow, cast
                // through object from AvalonWindowObject.
                cmsPublishingWebPart.K2TxTWebPart.ParentWindow = (System.Windows.Window)(object)_modalWindow.AvalonWindowObject;
                cmsPublishingWebPart.K2TxTWebPartZone.ParentWindow = (System.Windows.Window)(object)_modalWindow.AvalonWindowObject;
                cmsPublishingWebPart.K2TxTWebPartZoneIndex.ParentWindow = (System.Windows.Window)(object)_modalWindow.AvalonWindowObject;

                _modalWindow.SetTitle(this.ResourceManager.GetString("labelPublishingWebPartBrowserTitle", this.CultureInfo));
                // These handlers are attached to the new window object; the handlers on earlier
                // dialogs are not removed here.
                _modalWindow.OKClicked += new EventHandler<ModalWindowButtonClickEventArgs>(MyOK);
                _modalWindow.CancelClicked += new EventHandler<ModalWindowButtonClickEventArgs>(MyCancel);
                // The undo transaction is scoped to the process that owns the event's activity.
                _modalWindow.EnabledUndoTransaction(this.EventItem.Event.Activity.Process);
                _modalWindow.ShowButton(ModalWindowButtonTypes.OK);
                _modalWindow.ShowButton(ModalWindowButtonTypes.Cancel);
                _modalWindow.Show();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// The body works on the _publishingPageWebPart field rather than the parameter; the only
        /// caller passes that field by ref, so both refer to the same web part.
        /// </summary>
        private void RunWebPartProperties(ref PublishingPageWebPart publishingPageWebPart)
        {
            try
            {
                SharePointWebPartProperties cmsPublishingWebPartProperties = new SharePointWebPartProperties((PersistableContainerObject)(this.DataObject as PublishingServerEvent));
                cmsPublishingWebPartProperties.WizardHost = this.WizardHost;
                cmsPublishingWebPartProperties.PublishingPageWebPart = _publishingPageWebPart;

                // Extra height depends on the web part: 60 for a value type, otherwise 210 for up
                // to five properties and 280 for more than five.
                int iHeightAdd = 0;
                if (_publishingPageWebPart.IsValueType)
                {
                    iHeightAdd = 60;
                }
                else
                {
                    int iCount = _publishingPageWebPart.PublishingPageWebPartProperties.Count;
                    if (iCount <= 5)
                    {
                        iHeightAdd = 210;
                    }
                    else if (iCount <= 10)
                    {
                        iHeightAdd = 280;
                    }
                    else
                    {
                        iHeightAdd = 280;
                    }
                }

                // Worked example: a starting Height of 100 and three properties gives 100 + 100 +
                // (210 + 5) = 415, which then becomes the dialog height.
                cmsPublishingWebPartProperties.Height += cmsPublishingWebPartProperties.Height + (iHeightAdd + 5);
                // The dialog size needs an int, so the double Height is parsed back from its
                // string form.
                int iHeight = int.Parse(cmsPublishingWebPartProperties.Height.ToString());
                // The inner grid is 20 taller than the extra height, for example 230 when there
                // are five or fewer properties.
                cmsPublishingWebPartProperties.gridSharePointWebPartProperties.Height = iHeightAdd + 20;

                // Fixed width of 350 with the height computed above.
                _modalWindow = this.WizardHost.ShowModalWindow(new IWizardPage[] { cmsPublishingWebPartProperties },
                    new System.Drawing.Size(350, iHeight), false);

                cmsPublishingWebPartProperties.AvalonWindow = (System.Windows.Window)(object)_modalWindow.AvalonWindowObject;

                _modalWindow.SetTitle(this.ResourceManager.GetString("labelPublishingWebPartBrowserTitle", this.CultureInfo));
                // The properties dialog uses its own pair of handlers: OK reloads the list, and
                // Cancel does nothing.
                _modalWindow.OKClicked += new EventHandler<ModalWindowButtonClickEventArgs>(MyWebPartZoneOK);
                _modalWindow.CancelClicked += new EventHandler<ModalWindowButtonClickEventArgs>(MyWebPartZoneCancel);
                _modalWindow.EnabledUndoTransaction(this.EventItem.Event.Activity.Process);
                _modalWindow.ShowButton(ModalWindowButtonTypes.OK);
                _modalWindow.ShowButton(ModalWindowButtonTypes.Cancel);
                _modalWindow.Show();
            }
            catch (Exception ex)
            {

            }
        }
        #endregion

        #region DataTable Operations

        /// <summary>
        /// Without a type, the column defaults to string.
        /// </summary>
        private void CreateColumn(string ColumnBindingName)
        {
            DataColumn column = new DataColumn(ColumnBindingName);
            _publishingPageWebPartZoneTable.Columns.Add(column);
        }

        private void CreateColumn(string ColumnBindingName, System.Type ColumnType)
        {
            DataColumn column = new DataColumn(ColumnBindingName, ColumnType);
            _publishingPageWebPartZoneTable.Columns.Add(column);
        }

        /// <summary>
        /// Adds a new row with only the named column filled; the other cells stay DBNull.
        /// </summary>
        private void CreateColumnContent(string Column, string Content)
        {
            DataRow row = _publishingPageWebPartZoneTable.NewRow();
            row[Column] = Content;
            _publishingPageWebPartZoneTable.Rows.Add(row);
        }

        /// <summary>
        /// The row must come from this table's NewRow and must not already be in the table, or
        /// Rows.Add throws.
        /// </summary>
        private void CreateColumnContent(DataRow Content)
        {
            _publishingPageWebPartZoneTable.Rows.Add(Content);
        }

        /// <summary>
        /// Only the rows are removed; the columns stay in place.
        /// </summary>
        private void ClearListItemCollection()
        {
            _publishingPageWebPartZoneTable.Rows.Clear();
        }
        #endregion

        #region Events

        /// <summary>
        /// Clicking the current sort header flips its direction, and clicking a different header
        /// starts an ascending sort on that header.
        /// </summary>
        private void GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            // Clicks raised by anything other than a column header, such as padding, are ignored.
            if (e.OriginalSource == null || !(e.OriginalSource is GridViewColumnHeader))
            {
                return;
            }

            // The sort key is the header's displayed text, so it follows the localized labels set
            // in LocalizeHeaderCollection.
            var columnName = ((GridViewColumnHeader)e.OriginalSource).Column.Header.ToString();

            // Example: two clicks on the same header give Ascending, then Descending, then
            // Ascending on a third click.
            if (columnName.Equals(_sortColumnName))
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
                _sortColumnName = columnName;
                _sortDirection = ListSortDirection.Ascending;
            }

            // The shared helper applies the chosen column and direction to the list view.
            Shared.SetListViewSorting(LvPublishingPageWebPartZone, _sortColumnName, _sortDirection);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Always reports success; OnDeactivate and OnValidate call it before handing over to the
        /// base class.
        /// </summary>
        private bool Save()
        {
            return true;
        }
        #endregion

        #endregion

        #region Ribbon Events

        //Adding code in the Loaded event to add a Command toolbar to the top of the list
        void CMSPublishingPageWebPartZone_Loaded(object sender, RoutedEventArgs e)
        {
            // Builds five buttons in the order add, edit, edit properties, remove and remove all,
            // with a separator after each button except the last.
            _k2Ribbon = new K2Ribbon();

            //Ribbon Items [START]
            //add item
            Image image = null;
            image = new Image();
            image.Source = CommonMethods.CreateBitmapFromSource(SPSharedResources.Add, System.Drawing.Imaging.ImageFormat.Png);
            _k2RibbonItem = new K2RibbonItem();
            // Each button's label comes from the resource set in the current UI culture, paired
            // with its image.
            _k2RibbonItem.SetContent(this.ResourceManager.GetString("labelRibbonAssign", this.CultureInfo), image);
            _k2RibbonItem.Click += new RoutedEventHandler(CreatePageWebPartZoneItem_Click);
            _k2Ribbon.Items.Add(_k2RibbonItem);
            _k2Ribbon.Items.Add(new K2RibbonSeperator());

            //edit item
            image = new Image();
            image.Source = CommonMethods.CreateBitmapFromSource(SPSharedResources.Edit, System.Drawing.Imaging.ImageFormat.Png);
            _k2RibbonItem = new K2RibbonItem();
            _k2RibbonItem.SetContent(this.ResourceManager.GetString("labelRibbonEdit", this.CultureInfo), image);
            _k2RibbonItem.Click += new RoutedEventHandler(EditPageWebPartZoneItem_Click);
            _k2Ribbon.Items.Add(_k2RibbonItem);
            _k2Ribbon.Items.Add(new K2RibbonSeperator());

            //edit item properties
            image = new Image();
            image.Source = CommonMethods.CreateBitmapFromSource(SPSharedResources.Edit, System.Drawing.Imaging.ImageFormat.Png);
            _k2RibbonItem = new K2RibbonItem();
            _k2RibbonItem.SetContent(this.ResourceManager.GetString("labelRibbonEditProperties", this.CultureInfo), image);
            _k2RibbonItem.Click += new RoutedEventHandler(EditWebPartProperties_Click);
            _k2Ribbon.Items.Add(_k2RibbonItem);
            _k2Ribbon.Items.Add(new K2RibbonSeperator());

            // delete item
            image = new Image();
            image.Source = CommonMethods.CreateBitmapFromSource(SPSharedResources.Delete, System.Drawing.Imaging.ImageFormat.Png);
            _k2RibbonItem = new K2RibbonItem();
            _k2RibbonItem.SetContent(this.ResourceManager.GetString("labelRibbonZoneRemove", this.CultureInfo), image);
            _k2RibbonItem.Click += new RoutedEventHandler(ClearPageWebPartZoneItem_Click);
            _k2Ribbon.Items.Add(_k2RibbonItem);
            _k2Ribbon.Items.Add(new K2RibbonSeperator());

            // delete all items
            image = new Image();
            image.Source = CommonMethods.CreateBitmapFromSource(SPSharedResources.DeleteAll, System.Drawing.Imaging.ImageFormat.Png);
            _k2RibbonItem = new K2RibbonItem();
            _k2RibbonItem.SetContent(this.ResourceManager.GetString("labelRibbonZoneRemoveAll", this.CultureInfo), image);
            _k2RibbonItem.Click += new RoutedEventHandler(ClearAllPageWebPartZoneItems_Click);
            _k2Ribbon.Items.Add(_k2RibbonItem);

            // The finished ribbon is placed in the panel above the list.
            this.PageWebPartZoneRibbon.Children.Add(_k2Ribbon);
            //Ribbon Items [END]
        }

        /// <summary>
        /// Double-clicking a row currently does nothing.
        /// </summary>
        public void LvPublishingPageWebPartZone_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Clearing the flag first keeps a web part added through OK from being removed by a later
        /// cancel.
        /// </summary>
        public void MyOK(object sender, ModalWindowButtonClickEventArgs e)
        {
            _isNewWebPart = false;
            // Load the data into the data collections and the Listview
            this.LoadData();
        }

        public void MyCancel(object sender, ModalWindowButtonClickEventArgs e)
        {
            // Only a part added by the create click is removed; cancelling an edit leaves the
            // collection unchanged.
            if (_isNewWebPart)
            {
                PublishingPageWebPartZone.PublishingPageWebParts.Remove(_publishingPageWebPart);
                _isNewWebPart = false;
            }
        }

        /// <summary>
        /// Reloading revalidates the site and rebuilds the rows, so property changes show up in the
        /// grid.
        /// </summary>
        public void MyWebPartZoneOK(object sender, EventArgs e)
        {
            // Load the data into the data collections and the Listview
            this.LoadData();
        }

        /// <summary>
        /// Cancelling the properties dialog needs no cleanup.
        /// </summary>
        public void MyWebPartZoneCancel(object sender, EventArgs e)
        {
        }

        public void CreatePageWebPartZoneItem_Click(object sender, RoutedEventArgs e)
        {
            // The new web part joins the zone's collection before the dialog opens; MyCancel
            // removes it again when the dialog is cancelled.
            _publishingPageWebPart = new PublishingPageWebPart((PersistableContainerObject)PublishingPageWebPartZone);
            PublishingPageWebPartZone.PublishingPageWebParts.Add((PersistableContainerObject)_publishingPageWebPart);
            _isNewWebPart = true;
            // The field itself is passed by ref, so the dialog receives the part just added.
            this.RunPageWebPart(PublishingPageWebPartZone, ref _publishingPageWebPart);
        }

        public void EditPageWebPartZoneItem_Click(object sender, RoutedEventArgs e)
        {
            // SelectedIndex is -1 when no row is selected.
            if (LvPublishingPageWebPartZone.SelectedIndex != -1)
            {
                // Each list item is a DataRowView over the bound table; the Title cell at index 2
                // identifies the web part.
                _publishingPageWebPartZoneRow = (LvPublishingPageWebPartZone.Items[LvPublishingPageWebPartZone.SelectedIndex] as DataRowView).Row;
                _isNewWebPart = false;

                string WebPartZoneIndexName = Convert.ToString(_publishingPageWebPartZoneRow[2]);

                foreach (PublishingPageWebPart item in PublishingPageWebPartZone.PublishingPageWebParts)
                {
                    // If no title matches, _publishingPageWebPart keeps whatever value it held
                    // before and that part is opened.
                    if (item.Title.DesignTimeValue == WebPartZoneIndexName)
                    {
                        _publishingPageWebPart = item;
                        break;
                    }
                }

                this.RunPageWebPart(PublishingPageWebPartZone, ref _publishingPageWebPart);
            }
            else
            {
                // This lookup passes no culture, unlike most other strings on the page.
                ShowK2Error(LvPublishingPageWebPartZone, this.ResourceManager.GetString("errorPageWebPartZoneWebPartEdit"));
            }
        }

        /// <summary>
        /// Finds the web part by title in the same way as the edit handler, then opens the
        /// properties dialog instead.
        /// </summary>
        public void EditWebPartProperties_Click(object sender, RoutedEventArgs e)
        {
            if (LvPublishingPageWebPartZone.SelectedIndex != -1)
            {
                _publishingPageWebPartZoneRow = (LvPublishingPageWebPartZone.Items[LvPublishingPageWebPartZone.SelectedIndex] as DataRowView).Row;

                string WebPartZoneIndexName = Convert.ToString(_publishingPageWebPartZoneRow[2]);

                foreach (PublishingPageWebPart item in PublishingPageWebPartZone.PublishingPageWebParts)
                {
                    if (item.Title.DesignTimeValue == WebPartZoneIndexName)
                    {
                        _publishingPageWebPart = item;
                        break;
                    }
                }

                // No new-part flag is set here, so cancelling this dialog never removes anything.
                this.RunWebPartProperties(ref _publishingPageWebPart);
            }
            else
            {
                ShowK2Error(LvPublishingPageWebPartZone, this.ResourceManager.GetString("errorPageWebPartZoneWebPartPropertiesEdit"));
            }
        }

        public void ClearPageWebPartZoneItem_Click(object sender, RoutedEventArgs e)
        {
            if (LvPublishingPageWebPartZone.SelectedIndex != -1)
            {
                _publishingPageWebPartZoneRow = (LvPublishingPageWebPartZone.Items[LvPublishingPageWebPartZone.SelectedIndex] as DataRowView).Row;

                string PublishingPageWebPartName = Convert.ToString(_publishingPageWebPartZoneRow[2]);

                // The break after Remove is needed because changing the collection invalidates the
                // running foreach enumerator.
                foreach (PublishingPageWebPart item in PublishingPageWebPartZone.PublishingPageWebParts)
                {
                    if (item.Title.DesignTimeValue == PublishingPageWebPartName)
                    {
                        PublishingPageWebPartZone.PublishingPageWebParts.Remove(item);
                        break;
                    }
                }
            }
            else
            {
                ShowK2Error(LvPublishingPageWebPartZone, this.ResourceManager.GetString("errorPageWebPartZoneWebPartRemove"));
            }

            // The list is reloaded even when nothing was selected and only the error was shown.
            this.LoadData();
        }

        public void ClearAllPageWebPartZoneItems_Click(object sender, RoutedEventArgs e)
        {
            // After every part is removed the grid is empty, so OnValidate refuses the page until
            // a web part is added again.
            PublishingPageWebPartZone.PublishingPageWebParts.Clear();
            this.LoadData();
        }
        #endregion
    }
}
