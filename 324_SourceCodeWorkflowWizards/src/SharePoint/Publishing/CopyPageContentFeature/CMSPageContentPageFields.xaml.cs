/*
 * Lists the fields of a SharePoint publishing page layout in a four-column grid and lets the user
 * map each field to a K2 XML field. On load and on each activation it checks the design-time site,
 * then fetches the layout's fields, web part zones and web parts through PublishingService. It
 * synchronizes those into the event's PublishingPage and rebuilds the DataTable behind the list
 * from the page's fields and stored mappings. Ribbon buttons open a modal CMSModalK2FieldSettings
 * page for the selected row; its OK handler checks the chosen XML field and adds or replaces a
 * mapping, while Remove and Remove All delete mappings. PublishingPage.Mappings is the lasting
 * state: the table is only a view and is rebuilt after every change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Globalization;
using System.Windows.Media;
using SourceCode.SharePoint.WebServices;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SharePoint.Publishing;
using SourceCode.Workflow.SharePoint.Common;
using SourceCode.Workflow.VisualDesigners;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Wizards.SharePoint.Publishing;
using SourceCode.Workflow.Wizards.SharePoint.Publishing.Resources;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Framework;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Data;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Localization;
using System.Xml;

namespace SourceCode.Workflow.Wizards.SharePoint.Publishing.CopyPageContentFeature
{
    /// <summary>
    /// Interaction logic for CMSPageContentPageFields.xaml
    /// </summary>
    public partial class CMSPageContentPageFields : WizardPage
    {
        #region Fields

        /// <summary>
        /// Created on first read by the ResourceManager property, then disposed and cleared in
        /// Dispose.
        /// </summary>
        private ResManager _resourceManager;

        /// <summary>
        /// Set from outside through WizardHost. SharePointValidation stays null until this is set,
        /// and CreateFieldMapping opens its modal window through it.
        /// </summary>
        private IWizardHostService _wizardHostService;

        /// <summary>
        /// Window opened by CreateFieldMapping. Its OK and Cancel events go to MyOK and MyCancel
        /// and are unhooked in Dispose.
        /// </summary>
        private SourceCode.Framework.IModalWindow _modalWindow;

        /// <summary>
        /// The single table inside _publishingSet that backs the list view. LoadData replaces both
        /// on every call, and PopulatePublishingPageFieldListItemCollection refills its rows.
        /// </summary>
        private DataTable _publishingTable;       
        
        private DataSet _publishingSet;

        /// <summary>
        /// Scratch row shared across methods: the row being built while repopulating, or the
        /// selected row when a ribbon, double-click or OK action runs.
        /// </summary>
        private DataRow _publishingRow;

        /// <summary>
        /// Field chosen for the current mapping. CreateFieldMapping sets it by title ignoring case,
        /// and MyOK looks it up again by exact title.
        /// </summary>
        private PublishingPageField _publishingPageField;

        /// <summary>
        /// The mapping already stored for the selected field, or a new one bound to EventItem when
        /// none matches. It is handed to the modal settings page.
        /// </summary>
        private PublishingPageFieldContentMapping _publishingPageFieldMapping;

        /// <summary>
        /// Results of the last PublishingService query; the three arrays are passed together to
        /// PublishingPage.Synchronize.
        /// </summary>
        private K2SPPageField[] _pageFieldCollection;

        private K2SPWebPart[] _pageWebPartCollection;

        private string[] _pageWebPartZoneCollection;

        /// <summary>
        /// XML field part read from the modal page in MyOK; it becomes the only part of the new
        /// mapping's K2Field.
        /// </summary>
        private XmlFieldPart _xmlFieldPart;

        /// <summary>
        /// Modal page built anew on each CreateFieldMapping call; MyOK reads its XmlFieldPart.
        /// </summary>
        private CMSModalK2FieldSettings _CMSModalK2FieldSettings;

        /// <summary>
        /// Ribbon built in the Loaded handler. Item order is Assign, separator, Remove, separator,
        /// Remove All, so index 2 is the Remove button.
        /// </summary>
        K2Ribbon _k2Ribbon;

        /// <summary>
        /// Reassigned for each button made in the Loaded handler; once that handler has run, it
        /// refers to Remove All, the last item created.
        /// </summary>
        K2RibbonItem _k2RibbonItem;

        /// <summary>
        /// Context-menu entry under the Assign button; it runs the same process-scope mapping as
        /// the button.
        /// </summary>
        K2MenuItem k2MenuItem;

        /// <summary>
        /// Backing field for the lazily created SharePointValidation property.
        /// </summary>
        SharePointValidation _sharePointValidation;

        /// <summary>
        /// Sort state for GridViewColumnHeader_Click. A repeat click on the same header flips this;
        /// a click on another header resets it to ascending.
        /// </summary>
        private ListSortDirection _sortDirection = ListSortDirection.Ascending;

        private string _sortColumnName = "name";
 
        #endregion

       #region Constructors

        /// <summary>
        /// Requires a PublishingServerEvent as the data object, since EventItem and
        /// WizardDefinition cast it to that type.
        /// </summary>
        public CMSPageContentPageFields(PersistableContainerObject dataObj) :
            base(dataObj)
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(CMSPageContentPageFields_Loaded);

            // Single selection, because every action reads one SelectedIndex and works on one row.
            LvPublishingPageContentField.SelectionMode = SelectionMode.Single;

            // The Content column holds K2Field objects rather than text. Its cells are drawn by a
            // FieldPartRenderer whose K2Field property binds to the row's Content value, and that
            // template is assigned to the fourth grid column.
            FrameworkElementFactory fieldPartTemplate = new FrameworkElementFactory(typeof(FieldPartRenderer));
            fieldPartTemplate.SetValue(FieldPartRenderer.K2FieldProperty, new Binding("Content"));

            DataTemplate gridViewExampleTemplate = new DataTemplate(typeof(FieldPartRenderer));
            gridViewExampleTemplate.VisualTree = fieldPartTemplate;

            (LvPublishingPageContentField.View as GridView).Columns[3].CellTemplate = gridViewExampleTemplate;
        }

        #endregion

        #region Properties

        /// <summary>
        /// If DataObject is not a PublishingServerEvent, the as-cast yields null and reading
        /// EventItem throws NullReferenceException.
        /// </summary>
        private PublishingServerEventItem EventItem
        {
            get { return (base.DataObject as PublishingServerEvent).EventItem; }
        }

        public IWizardHostService WizardHost
        {
            get { return _wizardHostService; }
            set { _wizardHostService = value; }
        }

        public PublishingServerEventWizardDefinition WizardDefinition
        {
            get
            {
                return (base.DataObject as PublishingServerEvent).WizardDefinition as PublishingServerEventWizardDefinition;
            }
        }

        /// <summary>
        /// Built on first read once WizardHost is set, using the event item's credential cache.
        /// Before the host is set it returns null, and later reads reuse the same instance.
        /// </summary>
        public SharePointValidation SharePointValidation
        {
            get
            {
                if ((WizardHost != null) && (_sharePointValidation == null))
                {
                    _sharePointValidation = new SharePointValidation(WizardHost, this.EventItem, this.EventItem.CredentialCache);
                }
                return _sharePointValidation;
            }
            set
            {
                _sharePointValidation = value;
            }
        }

        /// <summary>
        /// Loads the Publishing resource set once and reuses it for every label and message lookup
        /// on this page.
        /// </summary>
        public ResManager ResourceManager
        {
            get
            {
                if (_resourceManager == null)
                {
                    _resourceManager = new ResManager("SourceCode.Workflow.Wizards.SharePoint.Publishing.Resources.Resources");
                }

                return _resourceManager;
            }
        }

        public System.Globalization.CultureInfo CultureInfo
        {
            get
            {
                return System.Globalization.CultureInfo.CurrentUICulture;
            }
        }

        #endregion 

        #region Methods

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        /// <summary>
        /// Each activation first rebuilds the table and its columns (LoadData), then requeries
        /// SharePoint and fills the rows (QueryPage). QueryPage writes into the columns LoadData
        /// creates, so the order matters.
        /// </summary>
        protected override bool OnActivate()
        {
            LoadData();
            QueryPage();
            return base.OnActivate();
        }

        /// <summary>
        /// Save's return value is not used here; the base implementation's result decides whether
        /// the page can be left.
        /// </summary>
        protected override bool OnDeactivate()
        {
            this.Save();
            return base.OnDeactivate();
        }

        /// <summary>
        /// As on deactivation, the base result alone decides validity.
        /// </summary>
        protected override bool OnValidate()
        {
            this.Save();
            return base.OnValidate();
        }

        protected internal virtual string OnGetInfoTipText()
        {
            return ResourceManager.GetString("TODO_INFOTIP", CultureInfo);
        }

        /// <summary>
        /// Runs once the plugin context is available. It sets the help index, builds the empty
        /// table, applies XAML resources and localizes the column headers.
        /// </summary>
        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();
            InitializePage();
        }        

        /// <summary>
        /// Owned objects are disposed only on the disposing path, but the references are cleared on
        /// both paths before the base class cleans up.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_resourceManager != null) { _resourceManager.Dispose(); }
                if (_sharePointValidation != null) { _sharePointValidation.Dispose(); }
                if (_CMSModalK2FieldSettings != null) { _CMSModalK2FieldSettings.Dispose(); _CMSModalK2FieldSettings = null; }
                if (_k2Ribbon != null) { _k2Ribbon = null; }
                if (_k2RibbonItem != null) { _k2RibbonItem.Dispose(); _k2RibbonItem = null; }
                if (_modalWindow != null)
                {
                    _modalWindow.OKClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(this.MyOK);
                    _modalWindow.CancelClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(this.MyCancel);
                    _modalWindow.Dispose(); _modalWindow = null;
                }
                if (_publishingPageField != null) { _publishingPageField.Dispose(); }
                if (_publishingPageFieldMapping != null) { _publishingPageFieldMapping.Dispose(); }
                if (_publishingSet != null) { _publishingSet.Dispose(); }
                if (_publishingTable != null) { _publishingTable.Dispose(); }
                if (_xmlFieldPart != null) { _xmlFieldPart.Dispose(); }
                Loaded -= new RoutedEventHandler(CMSPageContentPageFields_Loaded);
                if (k2MenuItem != null) { k2MenuItem.Click -= new RoutedEventHandler(this.RunProcessFieldMapping_Click); k2MenuItem.Dispose(); k2MenuItem = null; }
                if (_k2RibbonItem != null) { _k2RibbonItem.Click -= new RoutedEventHandler(this.RemoveFieldMapping_Click); _k2RibbonItem.Click -= new RoutedEventHandler(this.RemoveFieldMappingCollection_Click); _k2RibbonItem.Click -= new RoutedEventHandler(this.RemoveFieldMappingCollection_Click); _k2RibbonItem.Dispose(); _k2RibbonItem = null; }
            }
            // Cleared on both paths, so after disposal the page keeps no hold on the host, the
            // query results or the data objects.
            _wizardHostService = null;
            _resourceManager = null;
            _pageFieldCollection = null;
            _pageWebPartCollection = null;
            _pageWebPartZoneCollection = null;
            _publishingRow = null;
            _publishingSet = null;
            _publishingTable = null;
            _xmlFieldPart = null;
            _sharePointValidation = null;
            _publishingPageField = null;
            _publishingPageFieldMapping = null;
            base.Dispose(disposing);
        }

        #endregion

        #region Eventhandlers

        /// <summary>
        /// Builds the three-button ribbon, then runs the same site check and field load as
        /// QueryPage, so the grid is filled the first time the page appears.
        /// </summary>
        private void CMSPageContentPageFields_Loaded(object sender, RoutedEventArgs e)
        {
            // Create the K2Ribbon and add the Add, Remove and Remove All buttons
            _k2Ribbon = new K2Ribbon();

            Image image = null;

            K2ContextMenu k2contextMenu = new K2ContextMenu();

            image = new Image();
            // Each button image comes from the shared resources and is converted to a PNG bitmap
            // source for the WPF Image.
            image.Source = CommonMethods.CreateBitmapFromSource(SharePoint.Publishing.Resources.SPSharedResources.Add, System.Drawing.Imaging.ImageFormat.Png);
            _k2RibbonItem = new K2RibbonItem();
            _k2RibbonItem.SetContent(ResourceManager.GetString("labelRibbonAssignMapping", CultureInfo), image);
            _k2RibbonItem.Click += new RoutedEventHandler(RunProcessFieldMapping_Click);

            // The drop-down entry calls the same handler as the Assign button, so both open the
            // dialog with "Process" scope.
            k2MenuItem = new K2MenuItem();
            k2MenuItem.Header = ResourceManager.GetString("labelRibbonAssignProcessMapping", CultureInfo);
            k2MenuItem.Click += new RoutedEventHandler(RunProcessFieldMapping_Click);
            k2contextMenu.Items.Add(k2MenuItem);

            _k2RibbonItem.SetContextMenu(k2contextMenu);
            _k2Ribbon.Items.Add(_k2RibbonItem);

            _k2Ribbon.Items.Add(new K2RibbonSeperator());

            image = new Image();
            image.Source = CommonMethods.CreateBitmapFromSource(SharePoint.Publishing.Resources.SPSharedResources.Delete, System.Drawing.Imaging.ImageFormat.Png);
            _k2RibbonItem = new K2RibbonItem();
            _k2RibbonItem.SetContent(ResourceManager.GetString("labelRibbonRemove", CultureInfo), image);
            _k2RibbonItem.Click += new RoutedEventHandler(RemoveFieldMapping_Click);
            _k2Ribbon.Items.Add(_k2RibbonItem);

            _k2Ribbon.Items.Add(new K2RibbonSeperator());

            image = new Image();
            image.Source = CommonMethods.CreateBitmapFromSource(SharePoint.Publishing.Resources.SPSharedResources.DeleteAll, System.Drawing.Imaging.ImageFormat.Png);
            _k2RibbonItem = new K2RibbonItem();
            _k2RibbonItem.SetContent(ResourceManager.GetString("labelRibbonRemoveAll", CultureInfo), image);
            _k2RibbonItem.Click += new RoutedEventHandler(RemoveFieldMappingCollection_Click);

            // After this add, index 2 is the Remove button. It starts disabled until
            // SelectionChanged sees a selected row, while Remove All at index 4 stays enabled.
            _k2Ribbon.Items.Add(_k2RibbonItem);
            (_k2Ribbon.Items[2] as K2RibbonItem).IsEnabled = false;

            //Content is the entire K2Ribbon object
            PageFieldRibbon.Children.Add(_k2Ribbon);

            // sharePointSite is passed by ref, so the check may replace it. Only an OK result
            // marks the site valid and writes it back to WizardDefinition. None or any other
            // button leaves isValid false, shows the validator's error message and stops before
            // any SharePoint query.
            K2Field sharePointSite = WizardDefinition.SharePointSite;
            bool isValid = false;

            switch (SharePointValidation.EvaluateDesignTimeSharePointSite(this.EventItem.PublishingPage.PublishingServer.SharePointSite, ref sharePointSite, true))
            {
                case ModalWindowButtonTypes.None:
                    break;
                case ModalWindowButtonTypes.OK:
                    WizardDefinition.SharePointSite = sharePointSite;
                    isValid = true;
                    break;
                default:
                    break;
            }

            if (!isValid)
            {
                base.ShowK2Error(LvPublishingPageContentField, SharePointValidation.ErrorMessage);
                return;
            }

            //Populates the PublishingPageFields collection with the latest fields from the selected layout
            PopulatePublishingPageFieldCollection(
                this.SharePointValidation.GetSharePointSite(this.EventItem.PublishingPage.PublishingServer.SharePointSite, WizardDefinition.SharePointSite),
                this.EventItem.PublishingPage.PageLayout.PageLayout);

            //Will more than likely need a refresh
            this.PopulatePublishingPageFieldListItemCollection(this.EventItem.PublishingPage);

            // Forces layout so the rebuilt rows render at once.
            LvPublishingPageContentField.UpdateLayout();
        }

        /// <summary>
        /// Acts only when the click landed on a list item and a row is selected.
        /// </summary>
        public void LvPublishingPageContentField_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (Shared.IsListViewItemSelected(e))
            {
                if (LvPublishingPageContentField.SelectedIndex != -1)
                {
                    PublishingPageField publishingPageField = null;
                    //Get the selected row
                    _publishingRow = (LvPublishingPageContentField.Items[LvPublishingPageContentField.SelectedIndex] as DataRowView).Row;
                    //Get the current field from the collection
                    string publishingPageFieldTitle = Convert.ToString(_publishingRow[0]);

                    // Finds the page field whose title matches the row's Title cell, ignoring
                    // case; the first match wins.
                    foreach (PublishingPageField pPageField in this.EventItem.PublishingPage.PublishingPageFields)
                    {
                        if (pPageField.Title.ToUpper() == publishingPageFieldTitle.ToUpper())
                        {
                            publishingPageField = pPageField;
                            break;
                        }
                    }
                    // No matching field means the row is out of step with the page's fields, so an
                    // error keyed "NoFieldFound" is shown and nothing else happens.
                    if (publishingPageField == null)
                    {
                        base.ShowK2Error(LvPublishingPageContentField, "NoFieldFound");
                        return;
                    }
                    if (publishingPageField != null)
                    {
                        // When the field is found, the double click does not edit anything; it
                        // shows a message box with only an OK button, and mappings are changed
                        // through the ribbon instead.
                        VisualDesigners.WizardHost.ModalWindow.ShowMessage(
                            this.WizardHost.WindowHandle,
                            ResourceManager.GetString("labelPublishingPageFieldMappingTitle", CultureInfo),
                            ResourceManager.GetString("errorPublishingPageFieldMappingNonEditable", CultureInfo),
                            new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK });
                    }
                    else
                    {
                        this.RunProcessFieldMapping_Click(this, new RoutedEventArgs());
                    }
                    LvPublishingPageContentField.UpdateLayout();
                }
            }
        }

        /// <summary>
        /// Only the Remove button at ribbon index 2 follows the selection; an index of -1 means no
        /// row is selected.
        /// </summary>
        private void LvPublishingPageContentField_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //Ensures the ribbon remove selected or remove all becomes available only when a content item is selected
            if (LvPublishingPageContentField.SelectedIndex != -1)
            {
                (_k2Ribbon.Items[2] as K2RibbonItem).IsEnabled = true;
            }
            else
            {
                (_k2Ribbon.Items[2] as K2RibbonItem).IsEnabled = false;
            }

        }

        /// <summary>
        /// Every mapping made from this page uses the "Process" scope string.
        /// </summary>
        private void RunProcessFieldMapping_Click(object sender, RoutedEventArgs e)
        {
            this.CreateFieldMapping("Process");
        }
        
        /// <summary>
        /// Removes the stored mapping for the selected row, then rebuilds the grid from Mappings so
        /// that row's Content cell shows empty.
        /// </summary>
        private void RemoveFieldMapping_Click(object sender, RoutedEventArgs e)
        {
            //Only go if we are not on the blank row
            if (LvPublishingPageContentField.SelectedIndex != -1)
            {
                // Get the selected row
                _publishingRow = (LvPublishingPageContentField.Items[LvPublishingPageContentField.SelectedIndex] as DataRowView).Row;
                //Get the current field from the collection
                string field = Convert.ToString(_publishingRow[0]);

                // Matches on Title ignoring case. The break after Remove stops at the first hit,
                // so if two mappings share a title, one click removes only one of them.
                for (int i = 0; i < this.EventItem.PublishingPage.Mappings.Count; i++)
                {
                    PublishingPageFieldContentMapping mapping = this.EventItem.PublishingPage.Mappings[i];
                    if (mapping.Title.ToUpper() == field.ToUpper())
                    {
                        this.EventItem.PublishingPage.Mappings.Remove(mapping);
                        break;
                    }
                }

                // The table is regenerated rather than edited in place, because Mappings is the
                // source of truth for the Content column.
                this.PopulatePublishingPageFieldListItemCollection(this.EventItem.PublishingPage);
                LvPublishingPageContentField.UpdateLayout();
            }
            else
            {
                // Reached when no row is selected; the error is anchored to the list view.
                base.ShowK2Error(LvPublishingPageContentField, SharePoint.Publishing.Resources.Resources.errorPublishingPageFieldSelection);
            }
        }

        /// <summary>
        /// Clears every mapping. The rebuild keeps all fields listed, each with an empty Content
        /// cell.
        /// </summary>
        private void RemoveFieldMappingCollection_Click(object sender, RoutedEventArgs e)
        {
            this.EventItem.PublishingPage.Mappings.Clear();
            this.PopulatePublishingPageFieldListItemCollection(this.EventItem.PublishingPage);
            LvPublishingPageContentField.UpdateLayout();
        }

        /// <summary>
        /// Handles the modal window's OK. It reads the list's current SelectedIndex, so it relies
        /// on the selection CreateFieldMapping used still being in place.
        /// </summary>
        private void MyOK(object sender, ModalWindowButtonClickEventArgs e)
        {
            //Get the selected row
            _publishingRow = (LvPublishingPageContentField.Items[LvPublishingPageContentField.SelectedIndex] as DataRowView).Row;
            // Retrieve the K2Field from the modal form.
            _xmlFieldPart = _CMSModalK2FieldSettings.XmlFieldPart;
            //Get the current field from the collection
            string fieldName = Convert.ToString(_publishingRow[0]);
            // Here the title must match exactly, unlike the case-insensitive lookup in
            // CreateFieldMapping. If nothing matches, _publishingPageField keeps the value
            // CreateFieldMapping set.
            foreach (PublishingPageField pPField in this.EventItem.PublishingPage.PublishingPageFields)
            {
                if (pPField.Title == fieldName)
                {
                    _publishingPageField = pPField;
                    break;
                }
            }
            // With no part chosen in the dialog, nothing is mapped, but the grid is still rebuilt
            // below.
            if (_xmlFieldPart != null)
            {
                int xsdCheck = 0;
                try
                {
                    XmlDocument xmlDoc = new System.Xml.XmlDocument();
                    // When the part carries no XmlField object, its metadata is taken by
                    // XmlFieldName from the process's or the activity's XmlFields, chosen by Scope
                    // ignoring case. Otherwise the part's own XmlField metadata is parsed.
                    if (_xmlFieldPart.XmlField == null)
                    {
                        if (_xmlFieldPart.Scope.ToUpper() == "PROCESS")
                        {
                            xmlDoc.LoadXml(this.EventItem.Event.Activity.Process.XmlFields[_xmlFieldPart.XmlFieldName].MetaData);
                        }
                        else if (_xmlFieldPart.Scope.ToUpper() == "ACTIVITY")
                        {
                            xmlDoc.LoadXml(this.EventItem.Event.Activity.XmlFields[_xmlFieldPart.XmlFieldName].MetaData);
                        }
                    }
                    else
                    {
                        xmlDoc.LoadXml(_xmlFieldPart.XmlField.MetaData);
                    }

                    // Check to see if the Xml is an XSD representation
                    XSDHelper helper = new XSDHelper();
                    // Only a result of 0 from CheckXMLXSD lets the mapping go ahead; any other
                    // value skips it silently.
                    xsdCheck = helper.CheckXMLXSD(xmlDoc);
                }
                catch (Exception ex)
                {
                    // Any failure while loading or parsing the metadata shows its message, and -1
                    // makes sure no mapping is stored.
                    base.ShowK2Error(LvPublishingPageContentField, ex.Message);
                    xsdCheck = -1;
                }

                if (xsdCheck == 0)
                {
                    // The new mapping copies the page field's Name, which keys Mappings, and its
                    // Title, which the Remove button matches on.
                    PublishingPageFieldContentMapping mapping = new PublishingPageFieldContentMapping();
                    //Get the Field and object it out to the _publishingPageField global
                    mapping.Name = _publishingPageField.Name;
                    mapping.Title = _publishingPageField.Title;
                    //Check if it can accept the Xml field part
                    bool fieldCheck = this.EventItem.PublishingPage.ComparePageFieldXmlField(_xmlFieldPart, _publishingPageField);
                    if (fieldCheck)
                    {
                        //Initialize the K2Field object
                        K2Field k2Field = new K2Field();
                        //Add the part to the K2Field parts collection
                        k2Field.Parts.Add(_xmlFieldPart);
                        //Add the object back the mapping
                        mapping.K2Field = k2Field;

                        // Mappings is looked up by field Name: an existing entry is replaced,
                        // otherwise the mapping is added. This path therefore leaves at most one
                        // mapping per field name.
                        if (this.EventItem.PublishingPage.Mappings.Contains(_publishingPageField.Name))
                        {
                            // Replace the mapped field
                            this.EventItem.PublishingPage.Mappings[_publishingPageField.Name] = mapping;
                        }
                        else
                        {
                            //Add the _publishingPageFieldMapping object to the global context
                            this.EventItem.PublishingPage.Mappings.Add(mapping);
                        }

                        //Update the row object with the K2Field object
                        _publishingRow[3] = mapping.K2Field;
                    }
                }
            }           
            // The table is cleared and regenerated from Mappings, so the grid shows the stored
            // state whichever branch ran above.
            this.ClearPublishingPageFieldList();
            this.PopulatePublishingPageFieldListItemCollection(this.EventItem.PublishingPage);
            LvPublishingPageContentField.UpdateLayout();
        }

        /// <summary>
        /// Cancel leaves Mappings and the grid as they were.
        /// </summary>
        private void MyCancel(object sender, ModalWindowButtonClickEventArgs e)
        {
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Called from OnSetPluginContext. It also builds the empty table here, so the list has a
        /// data context before the first activation.
        /// </summary>
        private void InitializePage()
        {
            this.PageHelpIndex = "20009";
            LoadData();
            InitializeResources();
            LocalizeHeaderCollection();
        }

        /// <summary>
        /// Each call creates a new DataSet and table and points the list's DataContext at them,
        /// dropping any rows from an earlier call.
        /// </summary>
        private void LoadData()
        {
            _publishingSet = new DataSet();
            _publishingTable = _publishingSet.Tables.Add("PublishingFieldTable");
            LvPublishingPageContentField.DataContext = _publishingSet;
            LvPublishingPageContentField.Focusable = true;
            LocalizeHeaderCollection();
            /* The column definition order here must match the column order in the xaml file;
             * the FieldPartRenderer cell is bound to the fourth column.
             */
            this.CreateColumn("Title");
            this.CreateColumn("Type");
            this.CreateColumn("Required");
            // Typed as K2Field so the FieldPartRenderer receives the object itself. The other
            // three columns use the string default.
            this.CreateColumn("Content", typeof(K2Field));

            if (LvPublishingPageContentField.Items.Count > 0)
            {
                LvPublishingPageContentField.UpdateLayout();
            }            
        }

        /// <summary>
        /// Same sequence as the Loaded handler: check the design-time site, query and synchronize
        /// the layout's fields, then rebuild the rows from the page's fields and mappings.
        /// </summary>
        private void QueryPage()
        {
            K2Field sharePointSite = WizardDefinition.SharePointSite;
            bool isValid = false;

            // Only an OK result counts as valid and stores the possibly replaced site. Any other
            // result shows the validator's message and skips the SharePoint query.
            switch (SharePointValidation.EvaluateDesignTimeSharePointSite(this.EventItem.PublishingPage.PublishingServer.SharePointSite, ref sharePointSite, true))
            {
                case ModalWindowButtonTypes.None:
                    break;
                case ModalWindowButtonTypes.OK:
                    WizardDefinition.SharePointSite = sharePointSite;
                    isValid = true;
                    break;
                default:
                    break;
            }

            if (!isValid)
            {
                base.ShowK2Error(LvPublishingPageContentField, SharePointValidation.ErrorMessage);
                return;
            }

            //Populates the PublishingPageFields collection with the latest fields from the selected layout
            PopulatePublishingPageFieldCollection(
                this.SharePointValidation.GetSharePointSite(this.EventItem.PublishingPage.PublishingServer.SharePointSite, WizardDefinition.SharePointSite),
                this.EventItem.PublishingPage.PageLayout.PageLayout);

            //Will more than likely need a refresh
            this.PopulatePublishingPageFieldListItemCollection(this.EventItem.PublishingPage);

            LvPublishingPageContentField.UpdateLayout();
        }

        private void InitializeResources()
        {
            ResourceManager.InitializeResources(this);
        }

        /// <summary>
        /// These localized header texts are also what GridViewColumnHeader_Click uses as sort keys.
        /// </summary>
        private void LocalizeHeaderCollection()
        {
            (LvPublishingPageContentField.View as GridView).Columns[0].Header = ResourceManager.GetString("labelPublishingPageFieldsColumnTitle", CultureInfo);
            (LvPublishingPageContentField.View as GridView).Columns[1].Header = ResourceManager.GetString("labelPublishingPageFieldsColumnType", CultureInfo);
            (LvPublishingPageContentField.View as GridView).Columns[2].Header = ResourceManager.GetString("labelPublishingPageFieldsColumnRequired", CultureInfo);
            (LvPublishingPageContentField.View as GridView).Columns[3].Header = ResourceManager.GetString("labelPublishingPageFieldsColumnContent", CultureInfo);
        }

        /// <summary>
        /// Talks to the site's design-time URL with the event item's credentials. It fetches
        /// fields, web part zones and web parts for the named layout, lets
        /// PublishingPage.Synchronize refresh its field list from them, then empties the table so
        /// the caller can rebuild it.
        /// </summary>
        private void PopulatePublishingPageFieldCollection(K2Field sharePointSite, string PublishingPage)
        {
            PublishingService service = new PublishingService(sharePointSite.DesignTimeValue);
            _pageFieldCollection = service.GetPageFields(EventItem.CredentialCache, PublishingPage);
            _pageWebPartZoneCollection = service.GetPageWebPartZones(EventItem.CredentialCache, PublishingPage);
            _pageWebPartCollection = service.GetPageWebParts(EventItem.CredentialCache, PublishingPage);
            //This refreshes the current page collection of publishingpagefields
            EventItem.PublishingPage.Synchronize(_pageFieldCollection, _pageWebPartZoneCollection, _pageWebPartCollection);
            this.ClearPublishingPageFieldList();
        }

        /// <summary>
        /// Rebuilds every row from the page's current fields: one row per field, in collection
        /// order, with Content taken from the mappings.
        /// </summary>
        private void PopulatePublishingPageFieldListItemCollection(PublishingPage PublishingPageContent)
        {
            _publishingTable.Rows.Clear();
            PublishingPageFields pPageFields = PublishingPageContent.PublishingPageFields;
            PublishingPageFieldContentMappings mappings = PublishingPageContent.Mappings;

            for (int i = 0; i < pPageFields.Count; i++)
            {
                PublishingPageField pPageField = pPageFields[i];

                _publishingRow = _publishingTable.NewRow();

                _publishingRow[0] = pPageField.Title;
                _publishingRow[1] = pPageField.TypeAsString;

                // The Required cell reads "True" for required fields and stays blank otherwise,
                // which keeps the column uncluttered.
                if (pPageField.Required)
                {
                    _publishingRow[2] = pPageField.Required.ToString();
                }
                else
                {
                    _publishingRow[2] = String.Empty;
                }

                // Matches mappings by Name, not Title, with no break, so the last matching mapping
                // wins. Example: a field named PageContent with one mapping named PageContent gets
                // that mapping's K2Field; with no match the cell keeps its DBNull default and
                // renders empty.
                for (int j = 0; j < mappings.Count; j++)
                {
                    PublishingPageFieldContentMapping mapping = mappings[j];
                    if (mapping.Name == pPageField.Name)
                    {
                        _publishingRow[3] = mapping.K2Field;
                    }
                }

                // The row is added only after all four cells are set.
                this.CreateColumnCollectionContent(_publishingRow);
            }
        }

        /// <summary>
        /// The DataColumn name-only constructor gives the column the string type.
        /// </summary>
        private void CreateColumn(string ColumnBindingName)
        {
            DataColumn dataColumn = new DataColumn(ColumnBindingName);
            _publishingTable.Columns.Add(dataColumn);
        }

        private void CreateColumn(string ColumnBindingName, Type ColumnType)
        {
            DataColumn dataColumn = new DataColumn(ColumnBindingName, ColumnType);
            _publishingTable.Columns.Add(dataColumn);
        }       

        /// <summary>
        /// Copies values into a new row by position: Content[0] goes to Title, and so on. Passing
        /// more values than the table has columns throws IndexOutOfRangeException.
        /// </summary>
        private void CreateColumnContent(string[] Content)
        {
            DataRow dataRow = _publishingTable.NewRow();

            for (int i = 0; i < Content.Length; i++)
            {
                dataRow[i] = Content[i];
            }

            _publishingTable.Rows.Add(dataRow);
        }

        /// <summary>
        /// Appends a row that must have come from _publishingTable.NewRow.
        /// </summary>
        private void CreateColumnCollectionContent(DataRow Content)
        {
            _publishingTable.Rows.Add(Content);
        }

        /// <summary>
        /// Creates a Field Mapping between the SharePoint PublishingPageField and the K2 Xml Field 
        /// </summary>
        /// <param name="xmlFieldScope">Xml field scope</param>
        private void CreateFieldMapping(string xmlFieldScope)
        {
            // Reset first so a field or mapping left over from an earlier dialog cannot carry into
            // this one.
            _publishingPageField = null;
            _publishingPageFieldMapping = null;
            if (LvPublishingPageContentField.SelectedIndex != -1)
            {
                //Get the selected row
                _publishingRow = (LvPublishingPageContentField.Items[LvPublishingPageContentField.SelectedIndex] as DataRowView).Row;
                //Get the current field from the collection
                string fieldName = Convert.ToString(_publishingRow[0]);
                //Get the publishing page field object from the collection
                foreach (PublishingPageField pPageField in this.EventItem.PublishingPage.PublishingPageFields)
                {
                    //Get the field out ready for the modal form
                    if (pPageField.Title.ToUpper() == fieldName.ToUpper())
                    {
                        _publishingPageField = pPageField;
                        break;
                    }
                }
                // The selected title has no page field, so an error keyed "NoFieldFound" is shown
                // and no dialog opens.
                if (_publishingPageField == null)
                {
                    base.ShowK2Error(LvPublishingPageContentField, "NoFieldFound");
                    return;
                }
                // Reuses the stored mapping whose Name matches the field's, ignoring case, so the
                // dialog opens with the existing choice.
                foreach (PublishingPageFieldContentMapping mapping in this.EventItem.PublishingPage.Mappings)
                {
                    //Assign the Mapping object to the global context
                    if (mapping.Name.ToUpper() == _publishingPageField.Name.ToUpper())
                    {
                        _publishingPageFieldMapping = mapping;
                        break;
                    }
                }
                // A field with no mapping yet gets a new one bound to the event item.
                if (_publishingPageFieldMapping == null)
                {
                    _publishingPageFieldMapping = new PublishingPageFieldContentMapping(EventItem);
                }

                // The dialog page gets the event, the field and its mapping, plus the scope string
                // and host it needs to list XML fields.
                _CMSModalK2FieldSettings = new CMSModalK2FieldSettings(this.DataObject as PublishingServerEvent, _publishingPageField, _publishingPageFieldMapping);
                _CMSModalK2FieldSettings.XmlFieldScope = xmlFieldScope;
                _CMSModalK2FieldSettings.WizardHost = WizardHost;

                _modalWindow = WizardHost.ShowModalWindow(new IWizardPage[] { _CMSModalK2FieldSettings }, new System.Drawing.Size(350, 100), false);
                //Set the parent window for the Ribbon menu
                _CMSModalK2FieldSettings.K2TxTFieldName.ParentWindow = _modalWindow.AvalonWindowObject;
                _modalWindow.SetTitle(ResourceManager.GetString("labelPublishingPageFieldMappingWindowTitle", CultureInfo));
                // OK and Cancel are handled by MyOK and MyCancel; Dispose unhooks both handlers.
                _modalWindow.OKClicked += new EventHandler<ModalWindowButtonClickEventArgs>(this.MyOK);
                _modalWindow.CancelClicked += new EventHandler<ModalWindowButtonClickEventArgs>(this.MyCancel);
                _modalWindow.EnabledUndoTransaction(this.EventItem.Event.Activity.Process);
                _modalWindow.ShowButton(ModalWindowButtonTypes.OK);
                _modalWindow.ShowButton(ModalWindowButtonTypes.Cancel);
                // The outcome is handled in the MyOK or MyCancel handlers wired above, not through
                // a return value.
                _modalWindow.Show();
            }
            else
            {
                base.ShowK2Error(LvPublishingPageContentField, SharePoint.Publishing.Resources.Resources.errorPublishingPageFieldSelection);
            }
        }

        /// <summary>
        /// Deletes the table row at the list's selected index and clears the selection; Mappings is
        /// not touched.
        /// </summary>
        private void RemoveAllContent(int Index)
        {
            _publishingTable.Rows[LvPublishingPageContentField.SelectedIndex].Delete();
            LvPublishingPageContentField.UnselectAll();
        }

        /// <summary>
        /// Empties only the view; the page's fields and mappings stay as they are.
        /// </summary>
        private void ClearPublishingPageFieldList()
        {
            _publishingTable.Rows.Clear();
        }

        /// <summary>
        /// Sorts the list by the clicked header's text. Example: the initial key is "name", so a
        /// first click on Title sorts ascending by Title, a second click on Title sorts descending,
        /// and a third sorts ascending again.
        /// </summary>
        private void GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            // Clicks whose source is not a column header are ignored.
            if (e.OriginalSource == null || !(e.OriginalSource is GridViewColumnHeader))
            {
                return;
            }

            string columnName = (e.OriginalSource as GridViewColumnHeader).Column.Header.ToString();

            if (columnName.Equals(_sortColumnName))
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
                _sortColumnName = columnName;
                _sortDirection = ListSortDirection.Ascending;
            }

            Shared.SetListViewSorting(LvPublishingPageContentField, _sortColumnName, _sortDirection);
        }

        private bool Save()
        {
            bool isValid = true;
            return isValid;
        }
        #endregion
    }
}
