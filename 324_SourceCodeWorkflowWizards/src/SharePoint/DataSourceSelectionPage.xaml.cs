/*
 * Maintains one list of data sources for a wizard: process data fields, XML fields and SmartObject
 * method sources, all shown in a single list view and managed through Add, Edit, Remove and Remove
 * All ribbon buttons. The caller supplies the three collections through properties,
 * PopulateListView rebuilds a DataSet table from them after each change, and MenuCleanUp sets the
 * buttons from the list's selection. Data and XML fields are added or edited in a single-text-box
 * modal that RunDataFieldWiz opens; Modal_OKClicked rejects bad input before the window closes,
 * and _modal_WindowClosed writes the result back. SmartObject sources go through a three-page
 * modal mini wizard instead. The select and _type fields carry the entry index and field kind from
 * the click handlers into the modal callbacks, so they must be set before RunDataFieldWiz runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Windows;
using SourceCode.Framework;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Common;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared;
using SourceCode.Workflow.Design.SmartBox.SchemaGeneration;
using System.Windows.Input;
using System.Windows.Controls;
using SourceCode.Workflow.Design.FormsGeneration.Shared;
using SourceCode.Workflow.Design.Interfaces;
using SourceCode.Workflow.WizardFramework.SharePoint;
using System.Data;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.Wizards.SharePoint.FormsGeneration;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Process;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using SourceCode.Workflow.Wizards.SharePoint.Shared.ControlContent;
using SourceCode.Workflow.WizardFramework.Validation;
using System.Globalization;
using System.Resources;
using ProcessResource = SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.Process.Resource;
using FormsResource = SourceCode.Workflow.Wizards.SharePoint.FormsGeneration.Resources.Resource;


namespace SourceCode.Workflow.Wizards.SharePoint
{
    /// <summary>
    /// Interaction logic for DataSourceSelectionPage.xaml
    /// </summary>
    public partial class DataSourceSelectionPage : WizardPage
    {
        #region localisation Resource Manager
        private SourceCode.Workflow.WizardFramework.Localization.ResManager _resMngr;
        /// <summary>
        /// Resource manager for the forms-generation resource set, created on first access and
        /// reused after that; InitializeResources applies it to this page.
        /// </summary>
        public SourceCode.Workflow.WizardFramework.Localization.ResManager ResMngr
        {
            get
            {
                if (_resMngr == null)
                    _resMngr = new SourceCode.Workflow.WizardFramework.Localization.ResManager("SourceCode.Workflow.Wizards.SharePoint.FormsGeneration.Resources.Resource");

                return _resMngr;
            }
        }


        /// <summary>
        /// Reads the current thread's UI culture on every access, so it follows culture changes
        /// made after the page was built.
        /// </summary>
        public CultureInfo CI
        {
            get { return System.Threading.Thread.CurrentThread.CurrentUICulture; }
        }
        #endregion

        #region Local Variables

        /// <summary>
        /// Records which ribbon action started the current operation; each add, remove and
        /// remove-all handler sets it before it acts.
        /// </summary>
        public enum ButtonClicked
        {
            None = -1,
            Add = 0,
            Edit = 1,
            Remove = 2,
            RemoveAll = 3
        }
        /// <summary>
        /// Field kind being edited in the single-text-box modal. RunDataFieldWiz, Modal_OKClicked
        /// and _modal_WindowClosed test only for DataField, so any other value is handled as an XML
        /// field.
        /// </summary>
        public enum DataTypeSelected
        {
            None = -1,
            DataField = 0,
            XmlField = 1,
        }

        private ButtonClicked _buttonClicked = ButtonClicked.None;
        private DataTypeSelected _type = DataTypeSelected.None;
        private IModalWindow _modal;
        /// <summary>
        /// Rebuilt from scratch by each PopulateListView call. Its columns are ColName, ColType and
        /// ColID in that order, and the edit and remove handlers read rows by position (0, 1, 2),
        /// so the column order must not change.
        /// </summary>
        private DataSet DataFieldsDataSet;
        private DataTable DataFieldsTable;
        private K2FieldPart _currentPart = null;
        private SingleTextBox _singleTextBoxPage;
        /// <summary>
        /// Created here so that MenuCleanUp and the handlers can set IsEnabled before
        /// BuildContextMenu runs; BuildContextMenu then replaces all four with the items it puts on
        /// the ribbon.
        /// </summary>
        private K2RibbonItem K2RibbonAddItem = new K2RibbonItem();
        private K2RibbonItem K2RibbonEditItem = new K2RibbonItem();
        private K2RibbonItem K2RibbonRemoveItem = new K2RibbonItem();
        private K2RibbonItem K2RibbonRemoveAllItem = new K2RibbonItem();
        private K2ContextMenu dropMenu;
        private SmartObjectFieldPart _currentSmartObjectPart = null;
        /// <summary>
        /// Field shown in the single-text-box modal. Initialize seeds it, RunDataFieldWiz replaces
        /// it, and both modal handlers read it back from the text box page's ReturnValue.
        /// </summary>
        private K2Field _modalField = null;
        /// <summary>
        /// Cleared each time a modal opens. Cancel sets it, and so does a rejected OK, so the code
        /// that runs after the modal skips its write-back in both cases.
        /// </summary>
        private bool _modalCanceled;

        /// <summary>
        /// Index into DataFields or XmlFields of the entry being edited, or -1 when a new entry is
        /// added. The field kind comes from _type.
        /// </summary>
        private int select = -1;

        private ASPNETSmartObjectCollection _smartObjects;
        private ASPNETFieldCollection _dataFields;
        private ASPNETFieldCollection _xmlFields;
        private Process _currentProcess;
        private string _MenuTitle;
        private bool _UseSmartObjects;

        #endregion

        #region Constructors

        /// <summary>
        /// The Loaded hook builds the ribbon if OnSetPluginContext has not built it already.
        /// </summary>
        public DataSourceSelectionPage(PersistableContainerObject obj)
            : base(obj)
        {
            InitializeComponent();

            pageDataSource.Loaded += new RoutedEventHandler(DataFieldsSelectionPage_Loaded);
        }

        #endregion

        #region Properties
        /// <summary>
        /// Enumerated directly by PopulateListView and the click handlers, so it must be assigned
        /// before the page is activated; the same holds for DataFields and XmlFields.
        /// </summary>
        public ASPNETSmartObjectCollection SmartObjects
        {
            get { return _smartObjects; }
            set { _smartObjects = value; }
        }

        public ASPNETFieldCollection DataFields
        {
            get { return _dataFields; }
            set { _dataFields = value; }
        }

        public ASPNETFieldCollection XmlFields
        {
            get { return _xmlFields; }
            set { _xmlFields = value; }
        }

        public Process CurrentProcess
        {
            get { return _currentProcess; }
            set { _currentProcess = value; }
        }

        /// <summary>
        /// Prefix of the mini wizard's title. When it is empty, the mini wizard title resource is
        /// used, so the window title becomes that resource twice, joined by "&gt;".
        /// </summary>
        public string MenuTitle
        {
            get { return _MenuTitle; }
            set { _MenuTitle = value; }
        }

        /// <summary>
        /// Read when BuildContextMenu runs, to decide whether the SmartObject menu item exists, and
        /// by mnuSmartObject_Click. LoadData removes the item later if this turns false after the
        /// menu was built.
        /// </summary>
        public bool UseSmartObjects
        {
            get { return _UseSmartObjects; }
            set { _UseSmartObjects = value; }
        }
        #endregion

        #region Override Methods

        /// <summary>
        /// Builds the ribbon and its drop menu first, then fills the list through OnActivate, so
        /// the list is loaded both when the plugin context is set and on each later activation.
        /// </summary>
        protected override void OnSetPluginContext()
        {
            BuildContextMenu();
            this.OnActivate();

            base.OnSetPluginContext();
        }

        protected override bool OnActivate()
        {
            LoadData();

            return true;
        }

        protected override bool OnDeactivate()
        {
            return true;
        }

        /// <summary>
        /// SaveData does nothing and returns true, so validation always passes and never stops the
        /// wizard from moving on.
        /// </summary>
        protected override bool OnValidate()
        {
            SaveData();

            return true;
        }

        /// <summary>
        /// Resources come first, then Initialize, which creates _modalField from whatever
        /// CurrentProcess holds at that moment and hooks the list view events.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            InitializeResources();
            Initialize();
        }

        #endregion

        #region Framework Loads

        /// <summary>
        /// Reapplies resources, trims the menu for the current UseSmartObjects value, and rebuilds
        /// the list from the collections.
        /// </summary>
        internal void LoadData()
        {
            InitializeResources();

            // for smartforms
            if (!(UseSmartObjects) && dropMenu != null)
            {
                // Three items means the SmartObject entry that BuildContextMenu adds third is
                // present. Removing index 2 drops it, and the menu is attached to the Add item
                // again.
                if (dropMenu.Items.Count == 3)
                {
                    dropMenu.Items.RemoveAt(2);
                    K2RibbonAddItem.SetContextMenu(dropMenu);
                }
            }

            PopulateListView();
        }

        private bool SaveData()
        {
            return true;
        }

        /// <summary>
        /// Appends one row to DataFieldsTable, so PopulateListView must have created the table
        /// first. Field rows pass an empty ID.
        /// </summary>
        private void AddDataField(string name, string type, string ID)
        {
            System.Data.DataRow r = DataFieldsTable.NewRow();
            r["ColName"] = name;
            r["ColType"] = type;
            r["ColID"] = ID;
            DataFieldsTable.Rows.Add(r);
        }
        #endregion

        #region Events

        private void InitializeResources()
        {
            ResMngr.InitializeResources(this);
        }

        private void Initialize()
        {
            _modalField = new K2Field(CurrentProcess);

            lvwDataFieldSelector.MouseDoubleClick += new MouseButtonEventHandler(lvwDataFieldSelector_MouseDoubleClick);
            lvwDataFieldSelector.SelectionChanged += new SelectionChangedEventHandler(lvwDataFieldSelector_SelectionChanged);
        }

        /// <summary>
        /// Deserializes the dragged object from the clipboard-format MemoryStream. Data and XML
        /// field parts are kept in _currentPart only when their scope is "Process", while
        /// SmartObject parts are always kept. Both fields are cleared first, and any load failure
        /// is swallowed and leaves them null.
        /// </summary>
        private void GetDraggedObject(DragEventArgs e)
        {
            System.IO.MemoryStream ms = (System.IO.MemoryStream)e.Data.GetData(ClipBoardFormats.CF_PersistableObjectFormat, true);
            SerializationInfoProvider infoProvider = new SerializationInfoProvider();

            // See if object is valid before putting it in the collection
            _currentSmartObjectPart = null;
            _currentPart = null;

            try
            {
                Object obj = infoProvider.Load(ms);

                if (obj is DataFieldPart)
                {
                    DataFieldPart dp = (DataFieldPart)obj;

                    if (dp.Scope == "Process")
                        _currentPart = dp;
                }

                if (obj is XmlFieldPart)
                {
                    XmlFieldPart dp = (XmlFieldPart)obj;

                    if (dp.Scope == "Process")
                        _currentPart = dp;
                }

                if (obj is SmartObjectFieldPart)
                {
                    SmartObjectFieldPart sp = (SmartObjectFieldPart)obj;
                    _currentSmartObjectPart = sp;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// With select at -1, a new source bound to the current process is built; otherwise the
        /// existing SmartObjects[select] is edited in place. All three pages get the same source
        /// object, so they share one set of changes.
        /// </summary>
        private void ShowSmartObjectMiniWizard(int select)
        {
            try
            {
                IWizardHostService host = Wizard.Host;
                IWizardPage[] miniWzPages = null;
                var _smartObject = new ASPNETSmartObjectSource((PersistableContainerObject)CurrentProcess);
                if (select >= 0)
                {
                    _smartObject = SmartObjects[select] as ASPNETSmartObjectSource;
                }
                var _objectPage = new SmartObjectSelectionPage(this.Wizard, _smartObject);

                miniWzPages = new IWizardPage[]{
                                _objectPage,
                                new SmartObjectPropertySettingPage(this.Wizard, _smartObject,true), 
                                new SmartObjectPropertySettingPage(this.Wizard, _smartObject,false)
                                };
                _objectPage.WizardPages = miniWzPages;
                // The modal is 560 by 95 and uses the framework's standard next, back and finish
                // paging across the three pages.
                _modal = host.ShowModalWindow(miniWzPages, new System.Drawing.Size(560, 95), false);
                if (MenuTitle == String.Empty)
                    MenuTitle = ProcessResource.mnuSmartObjectMiniWizardTitle;
                _modal.SetTitle(MenuTitle + ">" + ProcessResource.mnuSmartObjectMiniWizardTitle);
                _modal.CancelClicked += new EventHandler<ModalWindowButtonClickEventArgs>(_modal_CancelClicked);
                _modalCanceled = false;
                _modal.ShowButton(ModalWindowButtonTypes.NextButton);
                _modal.ShowButton(ModalWindowButtonTypes.BackButton);
                _modal.ShowButton(ModalWindowButtonTypes.FinishButton);
                _modal.ShowButton(ModalWindowButtonTypes.CancelButton);
                _modal.EnableStandardWizardBehaviour();
                _modal.Show();

                // The code below reads _modalCanceled and then the collection, so it relies on
                // Show returning only after the window has closed. Only new sources are added, and
                // they are added as a clone; an edited source is already the collection's own
                // item.
                if (!_modalCanceled)
                {
                    if (select == -1)
                        SmartObjects.Add(_smartObject.Clone<ASPNETSmartObjectSource>());
                }
                // PopulateListView ends in MenuCleanUp, which sets these buttons again from the
                // list's current selection.
                K2RibbonRemoveItem.IsEnabled = true;
                K2RibbonEditItem.IsEnabled = true;
                K2RibbonRemoveAllItem.IsEnabled = true;

                PopulateListView();
            }
            catch { throw; }
        }

        /// <summary>
        /// Joins the trimmed project name, the process name and Type with underscores, after
        /// turning spaces into underscores and removing both kinds of slash. For example, project
        /// "My Project", process "Leave/Req" and type "Form" give "My_Project_LeaveReq_Form".
        /// </summary>
        private string GetControlName(string Type)
        {
            return CurrentProcess.Project.Name.Trim().Replace(" ", "_").Replace(@"\", "").Replace("/", "").ToString() + "_" + CurrentProcess.Name.Trim().Replace(" ", "_").Replace(@"\", "").Replace("/", "").ToString() + "_" + Type;
        }

        /// <summary>
        /// Rows are added in this order: SmartObjects, then data fields, then XML fields. A field
        /// whose first part is not the expected kind is skipped, so a row index need not match a
        /// collection index, and the edit and remove handlers find entries by name or ID instead.
        /// </summary>
        private void PopulateListView()
        {
            DataFieldsDataSet = new System.Data.DataSet();
            DataFieldsTable = DataFieldsDataSet.Tables.Add("DataFieldsTable");

            DataColumn Column = new DataColumn("ColName");
            DataFieldsTable.Columns.Add(Column);
            Column = new DataColumn("ColType");
            DataFieldsTable.Columns.Add(Column);
            Column = new DataColumn("ColID");
            DataFieldsTable.Columns.Add(Column);

            foreach (ASPNETSmartObjectSource smartObject in SmartObjects)
            {
                // A SmartObject row shows "SmartObjectName.MethodName", for example
                // "Customer.Load", and carries the source's Id, which Edit uses to find it again.
                AddDataField(smartObject.SmartObjectName + "." + smartObject.MethodName, "SmartObject", smartObject.Id);
            }

            foreach (K2Field df in DataFields)
            {
                if (df.Parts.Count > 0 && df.Parts[0] is DataFieldPart)
                {
                    AddDataField((df.Parts[0] as DataFieldPart).DataFieldName, "DataField", "");
                }
            }

            foreach (K2Field df in XmlFields)
            {
                if (df.Parts.Count > 0 && df.Parts[0] is XmlFieldPart)
                {
                    AddDataField((df.Parts[0] as XmlFieldPart).Text, "XmlField", "");
                }
            }


            // The list binds to a new DataSet each time, and MenuCleanUp then sets the buttons for
            // whatever selection remains.
            lvwDataFieldSelector.DataContext = DataFieldsDataSet;
            MenuCleanUp();
        }

        /// <summary>
        /// Builds the ribbon only when none exists yet, since each build adds another ribbon to the
        /// page.
        /// </summary>
        private void DataFieldsSelectionPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (dropMenu == null)
                BuildContextMenu();

            MenuCleanUp();
        }

        /// <summary>
        /// Converts a GDI+ bitmap to a WPF Image by encoding it as PNG.
        /// </summary>
        private Image GetImage(System.Drawing.Bitmap image)
        {
            Image IthImage = new Image();
            IthImage.Source = CommonMethods.CreateBitmapFromSource(image, System.Drawing.Imaging.ImageFormat.Png);
            return IthImage;
        }

        /// <summary>
        /// Clicking Add itself always adds a data field; XML fields and SmartObjects are added
        /// through the drop menu attached to this button.
        /// </summary>
        private void K2RibbonAddItem_Click(object sender, RoutedEventArgs e)
        {
            mnuDataField_Click(null, null);
        }

        /// <summary>
        /// The selected row's type decides which collection is searched. SmartObjects are matched
        /// by ID and fields by name or Text. Counter i rises once per item scanned, so when a match
        /// is found it equals that item's index in the collection. Only one type branch runs per
        /// click, so i starts at -1 each time. Any exception is swallowed after the buttons are
        /// refreshed.
        /// </summary>
        private void K2RibbonEditItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (lvwDataFieldSelector.SelectedIndex == -1)
                    return;

                string Type = ((DataRowView)lvwDataFieldSelector.SelectedItem).Row.ItemArray[1].ToString();
                string Name = ((DataRowView)lvwDataFieldSelector.SelectedItem).Row.ItemArray[0].ToString();
                string ID = ((DataRowView)lvwDataFieldSelector.SelectedItem).Row.ItemArray[2].ToString();
                
                int i = -1;

                if (Type.Equals("SmartObject"))
                    foreach (ASPNETSmartObjectSource _smartObject in SmartObjects)
                    {
                        i++;
                        if (ID == _smartObject.Id)
                        {
                            ShowSmartObjectMiniWizard(i);
                            break;
                        }
                    }

                if (Type.Equals("DataField"))
                    foreach (K2Field df in DataFields)
                    {
                        i++;
                        if (Name == ((DataFieldPart)df.Parts[0]).DataFieldName)
                        {
                            select = i;
                            _type = DataTypeSelected.DataField;
                            RunDataFieldWiz();
                            break;
                        }
                    }

                if (Type.Equals("XmlField"))
                    foreach (K2Field df in XmlFields)
                    {
                        i++;
                        if (Name == ((XmlFieldPart)df.Parts[0]).Text)
                        {
                            select = i;
                            _type = DataTypeSelected.XmlField;
                            RunDataFieldWiz();
                            break;
                        }
                    }

                MenuCleanUp();
            }
            catch
            {
                MenuCleanUp();
            }
        }

        /// <summary>
        /// SmartObjects are matched by their "Name.Method" display text, so if two sources share
        /// it, the first one found is removed. Each loop stops right after its Remove, so it does
        /// not go on over a changed collection.
        /// </summary>
        private void K2RibbonRemoveItem_Click(object sender, RoutedEventArgs e)
        {

            string Name = ((DataRowView)lvwDataFieldSelector.SelectedItem).Row.ItemArray[0].ToString();
            string Type = ((DataRowView)lvwDataFieldSelector.SelectedItem).Row.ItemArray[1].ToString();
            
            _buttonClicked = ButtonClicked.Remove;

            if (Type.Equals("SmartObject"))
                foreach (ASPNETSmartObjectSource _smartObject in SmartObjects)
                    if (Name == _smartObject.SmartObjectName + "." + _smartObject.MethodName)
                    {
                        SmartObjects.Remove(_smartObject);
                        break;
                    }

            if (Type.Equals("DataField"))
                foreach (K2Field df in DataFields)
                {
                    if ((df.Parts[0] is DataFieldPart) && Name == ((DataFieldPart)df.Parts[0]).DataFieldName)
                    {
                        DataFields.Remove(df);
                        break;
                    }
                }

            if (Type.Equals("XmlField"))
                foreach (K2Field df in XmlFields)
                {
                    if ((df.Parts[0] is XmlFieldPart) && Name == ((XmlFieldPart)df.Parts[0]).Text)
                    {
                        XmlFields.Remove(df);
                        break;
                    }
                }

            PopulateListView();

            // After removal, the buttons follow the item count. If nothing is selected, the last
            // row is selected so that repeated removes can continue; MenuCleanUp then sets the
            // final button state from that selection.
            if (lvwDataFieldSelector.Items.Count == 0)
            {
                K2RibbonRemoveItem.IsEnabled = false;
                K2RibbonEditItem.IsEnabled = false;
                K2RibbonRemoveAllItem.IsEnabled = false;
            }
            else
            {
                K2RibbonRemoveItem.IsEnabled = true;
                K2RibbonEditItem.IsEnabled = true;
                K2RibbonRemoveAllItem.IsEnabled = true;
            }
            if (lvwDataFieldSelector.SelectedIndex.Equals(-1))
            {
                if (!lvwDataFieldSelector.Items.Count.Equals(0))
                    lvwDataFieldSelector.SelectedIndex = lvwDataFieldSelector.Items.Count - 1;
            }

            MenuCleanUp();
        }

        /// <summary>
        /// Empties all three collections, rebuilds the now empty list and turns off every button
        /// except Add.
        /// </summary>
        private void K2RibbonRemoveAllItem_Click(object sender, RoutedEventArgs e)
        {
            _buttonClicked = ButtonClicked.RemoveAll;

            SmartObjects.Clear();
            DataFields.Clear();
            XmlFields.Clear();

            PopulateListView();

            K2RibbonRemoveItem.IsEnabled = false;
            K2RibbonEditItem.IsEnabled = false;
            K2RibbonRemoveAllItem.IsEnabled = false;

            MenuCleanUp();
        }


        #endregion

        #region Control Events

        /// <summary>
        /// Does nothing but refresh the buttons when UseSmartObjects is false, even if the menu
        /// item is still present.
        /// </summary>
        private void mnuSmartObject_Click(object sender, RoutedEventArgs e)
        {
            _buttonClicked = ButtonClicked.Add;
            if (UseSmartObjects)
            {
                ShowSmartObjectMiniWizard(-1);
            }

            MenuCleanUp();
        }

        /// <summary>
        /// Resets select to -1 so the modal adds a new data field instead of editing the last
        /// chosen entry.
        /// </summary>
        private void mnuDataField_Click(object sender, RoutedEventArgs e)
        {
            select = -1;
            _type = DataTypeSelected.DataField;
            _buttonClicked = ButtonClicked.Add;
            
            RunDataFieldWiz();
            MenuCleanUp();
        }

        /// <summary>
        /// Same as the data field add, but RunDataFieldWiz switches the valid part type and title
        /// to the XML field versions.
        /// </summary>
        private void mnuXmlField_Click(object sender, RoutedEventArgs e)
        {
            select = -1;
            _type = DataTypeSelected.XmlField;
            _buttonClicked = ButtonClicked.Add;

            RunDataFieldWiz();
            MenuCleanUp();
        }

        #endregion

        #region Modal Events

        /// <summary>
        /// Runs after the single-text-box modal closes and writes the result back unless it was
        /// cancelled or rejected by Modal_OKClicked. An edit overwrites the entry at select with a
        /// clone. An add repeats the duplicate check and appends a clone only when no match is
        /// found.
        /// </summary>
        private void _modal_WindowClosed(object sender, EventArgs e)
        {
            if (_modalCanceled)
            {
                return;
            }

            _modalField = _singleTextBoxPage.ReturnValue;
            bool duplicate = false;

            // A field with no parts changes nothing, but the list is still rebuilt below.
            if (_modalField.Parts.Count > 0)
            {
                if (select >= 0)
                {
                    if (_type == DataTypeSelected.DataField)
                        DataFields[select] = ((K2Field)_modalField).Clone<K2Field>();
                    else
                        XmlFields[select] = ((K2Field)_modalField).Clone<K2Field>();
                }
                else
                {
                    if (_type == DataTypeSelected.DataField)
                    {
                        K2Field newDatafield = ((K2Field)_modalField).Clone<K2Field>();

                        DataFieldPart newPart = (DataFieldPart)newDatafield.Parts[0];

                        foreach (K2Field df in DataFields)
                        {
                            if (df.Parts.Count > 0 && df.Parts[0] is DataFieldPart)
                            {
                                DataFieldPart part = (DataFieldPart)df.Parts[0];

                                // Data field names are compared case-insensitively, so "OrderID"
                                // and "orderid" count as the same field.
                                if (part.DataFieldName.ToLower().Equals(newPart.DataFieldName.ToLower()))
                                {
                                    duplicate = true;
                                    break;
                                }
                            }
                        }
                        if (!duplicate)
                            DataFields.Add(newDatafield);
                    }
                    else
                    {
                        K2Field newDatafield = ((K2Field)_modalField).Clone<K2Field>();
                        XmlFieldPart newPart = (XmlFieldPart)newDatafield.Parts[0];

                        foreach (K2Field df in XmlFields)
                        {
                            if (df.Parts.Count > 0 && df.Parts[0] is XmlFieldPart)
                            {
                                XmlFieldPart part = (XmlFieldPart)df.Parts[0];

                                // An XML field is a duplicate only when the XPath matches ignoring
                                // case and the XML field name matches exactly.
                                if (part.XPath.Equals(newPart.XPath, StringComparison.CurrentCultureIgnoreCase)
                                    && newPart.XmlFieldName == part.XmlFieldName)
                                {
                                    duplicate = true;
                                    break;
                                }
                            }
                        }
                        if (!duplicate)
                            XmlFields.Add(newDatafield);
                    }
                }
            }

            // When a duplicate is found, the list and buttons are left as they were.
            if (!duplicate)
            {
                PopulateListView();

                K2RibbonRemoveItem.IsEnabled = true;
                K2RibbonEditItem.IsEnabled = true;
                K2RibbonRemoveAllItem.IsEnabled = true;
                MenuCleanUp();
            }
        }

        /// <summary>
        /// Marks the modal as cancelled so that later code skips its write-back.
        /// </summary>
        private void _modal_CancelClicked(object sender, ModalWindowButtonClickEventArgs e)
        {
            _modalCanceled = true;
        }

        /// <summary>
        /// Checks the entry before the window closes. Setting e.Cancelled keeps the modal open with
        /// the error shown, and setting _modalCanceled as well makes _modal_WindowClosed ignore the
        /// result. The checks cast Parts[0] to the part kind that RunDataFieldWiz allowed for the
        /// current _type.
        /// </summary>
        private void Modal_OKClicked(object sender, ModalWindowButtonClickEventArgs e)
        {
            _modalField = _singleTextBoxPage.ReturnValue;
            _modalCanceled = false;

            if (_modalField.Parts.Count == 0)
            {
                return;
            }
            if (_type == DataTypeSelected.DataField)
            {
                K2Field _modalFieldNew = ((K2Field)_modalField).Clone<K2Field>();

                DataFieldPart _newPart = (DataFieldPart)_modalFieldNew.Parts[0];

                // The new field is compared with every stored data field, using the same
                // case-insensitive name test that _modal_WindowClosed uses.
                foreach (K2Field df in DataFields)
                {
                    if (df.Parts.Count > 0 && df.Parts[0] is DataFieldPart)
                    {
                        DataFieldPart part = (DataFieldPart)df.Parts[0];

                        if (part.DataFieldName.ToLower().Equals(_newPart.DataFieldName.ToLower()))
                        {
                            ShowK2Error(_singleTextBoxPage.K2TextBox, FormsResource.errorDuplicateDataField);
                            e.Cancelled = _modalCanceled = true;
                            return;
                        }
                    }
                }
            }
            else
            {
                K2Field _modalFieldNew = ((K2Field)_modalField).Clone<K2Field>();
                XmlFieldPart _newPart = (XmlFieldPart)_modalFieldNew.Parts[0];

                foreach (K2Field df in XmlFields)
                {
                    if (df.Parts.Count > 0 && df.Parts[0] is XmlFieldPart)
                    {
                        XmlFieldPart part = (XmlFieldPart)df.Parts[0];

                        if (part.XPath.Equals(_newPart.XPath, StringComparison.CurrentCultureIgnoreCase)
                            && _newPart.XmlFieldName == part.XmlFieldName)
                        {
                            ShowK2Error(_singleTextBoxPage.K2TextBox, FormsResource.errorDuplicateXmlFieldNode);
                            e.Cancelled = _modalCanceled = true;
                            return;
                        }
                    }
                }

                // Beyond the duplicate check, an XPath is tested against the current value of the
                // process XML field it names. It is accepted when that field is absent or empty,
                // when the XPath matches nothing, or when it matches a node without element
                // children.
                if (CurrentProcess != null && _newPart != null)
                    if (CurrentProcess.XmlFields.Contains(_newPart.XmlFieldName))
                    {
                        XmlField xmlField = CurrentProcess.XmlFields[_newPart.XmlFieldName];

                        if (xmlField != null && !string.IsNullOrEmpty(xmlField.Value))
                        {
                            XmlDocument xdoc = new XmlDocument();
                            // With no resolver, LoadXml does not fetch external resources such as
                            // DTDs that the stored XML refers to.
                            xdoc.XmlResolver = null;
                            XmlNode selectedNode;
                            try
                            {
                                xdoc.LoadXml(xmlField.Value);

                                // SelectSingleNode returns null when the XPath matches nothing, and
                                // then the node is accepted. An XPath the parser cannot read throws
                                // XPathException, which is shown as an error.
                                selectedNode = xdoc.SelectSingleNode(_newPart.XPath);
                            }
                            catch (Exception ex) when (ex is XmlException || ex is System.Xml.XPath.XPathException)
                            {
                                ShowK2Error(_singleTextBoxPage.K2TextBox, ex.Message);
                                e.Cancelled = _modalCanceled = true;
                                return;
                            }

                            // Only element children cause rejection; text, attribute values or
                            // comments under the node do not. For example, in
                            // "<Order><Id>1</Id></Order>", the XPath "/Order" is rejected and
                            // "/Order/Id" is accepted.
                            if (selectedNode != null && selectedNode.HasChildNodes && selectedNode.ChildNodes.Count > 0)
                            {
                                foreach (XmlNode childNode in selectedNode.ChildNodes)
                                {
                                    if (childNode.NodeType == XmlNodeType.Element)
                                    {
                                        ShowK2Error(_singleTextBoxPage.K2TextBox, FormsResource.errorXmlNodeHasChildren);

                                        e.Cancelled = _modalCanceled = true;
                                        return;
                                    }
                                }
                            }
                        }
                    }
            }
        }
        #endregion

        #region LVW Events
        /// <summary>
        /// Each selection change resets the button states.
        /// </summary>
        private void lvwDataFieldSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MenuCleanUp();
        }

        /// <summary>
        /// A double-click acts as Edit on the selected row.
        /// </summary>
        private void lvwDataFieldSelector_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            K2RibbonEditItem_Click(null, null);
        }
        #endregion

        #region LVW Functions

        private void ToggleButtonAdd(bool Enabled)
        {
            K2RibbonAddItem.IsEnabled = Enabled;
        }

        private void ToggleButtonEdit(bool Enabled)
        {
            K2RibbonEditItem.IsEnabled = Enabled;
        }

        private void ToggleButtonRemove(bool Enabled)
        {
            K2RibbonRemoveItem.IsEnabled = Enabled;
        }

        private void ToggleButtonRemoveAll(bool Enabled)
        {
            K2RibbonRemoveAllItem.IsEnabled = Enabled;
        }

        /// <summary>
        /// Add is always on. With no selection, Edit and Remove are off and Remove All is on only
        /// if the list has rows. With a row selected, all buttons are on.
        /// </summary>
        private void MenuCleanUp()
        {
            ToggleButtonAdd(true);

            if (lvwDataFieldSelector.SelectedIndex == -1)
            {
                ToggleButtonEdit(false);
                ToggleButtonRemove(false);

                if (lvwDataFieldSelector.Items.Count > 0)
                    ToggleButtonRemoveAll(true);
                else
                    ToggleButtonRemoveAll(false);
            }
            else
            {
                ToggleButtonEdit(true);
                ToggleButtonRemove(true);
                ToggleButtonRemoveAll(true);
            }
        }
        #endregion

        #region Context Menu

        /// <summary>
        /// Each call adds a new ribbon to PageFieldRibbon and replaces the four ribbon item fields,
        /// so Loaded calls this only when no menu was built yet.
        /// </summary>
        private void BuildContextMenu()
        {
            // Menu items are added in a fixed order, data field then XML field and, when
            // UseSmartObjects is true, SmartObject third; LoadData depends on the SmartObject item
            // being at index 2.
            K2Ribbon K2RibbonWizard = new K2Ribbon();

            dropMenu = new K2ContextMenu();

            K2MenuItem DataFieldMenu = new K2MenuItem();
            DataFieldMenu.Header = ProcessResource.mnuDataField;
            DataFieldMenu.Click += new RoutedEventHandler(this.mnuDataField_Click);

            dropMenu.Items.Add(DataFieldMenu);

            K2MenuItem XmlFieldMenu = new K2MenuItem();
            XmlFieldMenu.Header = ProcessResource.mnuXmlField;
            XmlFieldMenu.Click += new RoutedEventHandler(this.mnuXmlField_Click);

            dropMenu.Items.Add(XmlFieldMenu);
            if (UseSmartObjects)
            {
                K2MenuItem SmartObjectMenu = new K2MenuItem();
                SmartObjectMenu.Header = ProcessResource.lblSmartObject;
                SmartObjectMenu.Click += new RoutedEventHandler(this.mnuSmartObject_Click);

                dropMenu.Items.Add(SmartObjectMenu);
            }

            // Each of the four items is built new and wired to its click handler, so the fields
            // now point at the items shown on this ribbon.
            K2RibbonAddItem = new K2RibbonItem();
            K2RibbonAddItem.SetContent(ProcessResource.mnuAdd, GetImage(SPSharedResources.Add));
            K2RibbonAddItem.Click += new RoutedEventHandler(this.K2RibbonAddItem_Click);
            K2RibbonAddItem.SetContextMenu(dropMenu);
            K2RibbonWizard.Items.Add(K2RibbonAddItem);
            K2RibbonWizard.Items.Add(new K2RibbonSeperator());

            K2RibbonEditItem = new K2RibbonItem();
            K2RibbonEditItem.SetContent(ProcessResource.mnuEdit, GetImage(SPSharedResources.Edit));
            K2RibbonEditItem.Click += new RoutedEventHandler(this.K2RibbonEditItem_Click);
            K2RibbonWizard.Items.Add(K2RibbonEditItem);
            K2RibbonWizard.Items.Add(new K2RibbonSeperator());

            K2RibbonRemoveItem = new K2RibbonItem();
            K2RibbonRemoveItem.SetContent(ProcessResource.mnuRemove, GetImage(SPSharedResources.Delete));
            K2RibbonRemoveItem.Click += new RoutedEventHandler(this.K2RibbonRemoveItem_Click);
            K2RibbonWizard.Items.Add(K2RibbonRemoveItem);
            K2RibbonWizard.Items.Add(new K2RibbonSeperator());

            K2RibbonRemoveAllItem = new K2RibbonItem();
            K2RibbonRemoveAllItem.SetContent(ProcessResource.mnuRemoveAll, GetImage(SPSharedResources.DeleteAll));
            K2RibbonRemoveAllItem.Click += new RoutedEventHandler(this.K2RibbonRemoveAllItem_Click);
            K2RibbonWizard.Items.Add(K2RibbonRemoveAllItem);

            // The ribbon is added to the page's ribbon container, and focus moves there.
            PageFieldRibbon.Children.Add(K2RibbonWizard);

            PageFieldRibbon.Focus();
        }

        /// <summary>
        /// Shows a warning box with an OK button only, owned by the wizard host window.
        /// </summary>
        private void ShowMessage(string title, string message)
        {
            SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(
                Wizard.Host.WindowHandle,
                ModalWindowIconTypes.Warning,
                title,
                message,
                SourceCode.Workflow.Wizards.Mail.Resources.Resource.PagesNotAllValid,
                new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OKButton });
        }

        #endregion

        #region Advanced Settings - Float
        /// <summary>
        /// Returns one entry, which maps the SmartObjectField type to the given source's
        /// SmartObjectServer field.
        /// </summary>
        public Dictionary<System.Type, K2Field> GetAdvancedSettings(ASPNETSmartObjectSource ASPNETSmartObjectSource)
        {
            Dictionary<System.Type, K2Field> advancedSettings = new Dictionary<System.Type, K2Field>();
            advancedSettings.Add(typeof(SmartObjectField), ASPNETSmartObjectSource.SmartObjectServer);
            return advancedSettings;
        }
        #endregion

        /// <summary>
        /// Expects _type and select to be set already. The valid part type list has one entry,
        /// swapped to XmlFieldPart for XML fields. When editing, the stored K2Field object itself
        /// is passed to the text box, not a clone.
        /// </summary>
        private void RunDataFieldWiz()
        {
            _modalCanceled = false;
            System.Type[] _validDataTypes = new System.Type[] { typeof(DataFieldPart) };
            if (_type == DataTypeSelected.XmlField)
                _validDataTypes[0] = typeof(XmlFieldPart);

            _modalField = new K2Field();
            if (_type == DataTypeSelected.DataField)
            {
                if (select >= 0)
                    _modalField = (DataFields[select]);
                _singleTextBoxPage = new SingleTextBox(this.Wizard.Host, _modalField, "Specify Data Field", true, false, false, _validDataTypes , "CALRELIO Field");
            }
            else
            {
                if (select >= 0)
                    _modalField = (XmlFields[select]);
                _singleTextBoxPage = new SingleTextBox(this.Wizard.Host, _modalField, "Specify XML Field", true, false, false, _validDataTypes, "");
            }
            // Only process-scope fields are accepted, which matches the "Process" scope check in
            // GetDraggedObject.
            _singleTextBoxPage.ValidFieldScopeType = SourceCode.Workflow.Common.K2FieldScopeTypes.Process;
            _modal = this.Wizard.Host.ShowModalWindow(new SourceCode.Framework.IWizardPage[] { _singleTextBoxPage }, new System.Drawing.Size(350, 70), false);
            // Needs the window object from the modal that ShowModalWindow returns, so it has to
            // come after that call.
            _singleTextBoxPage.ControlParentWindow = (Window)_modal.AvalonWindowObject;
            // The handlers are attached before Show. OK runs validation and can keep the window
            // open, while WindowClosed writes the accepted field back into DataFields or
            // XmlFields.
            _modal.WindowClosed += new EventHandler(_modal_WindowClosed);
            _modal.CancelClicked += new EventHandler<ModalWindowButtonClickEventArgs>(_modal_CancelClicked);
            _modal.OKClicked += new EventHandler<ModalWindowButtonClickEventArgs>(Modal_OKClicked);
            _modal.SetTitle("Add Data Source");
            _modal.ShowButton(ModalWindowButtonTypes.OKButton);
            _modal.ShowButton(ModalWindowButtonTypes.CancelButton);
            _modal.Show();
        }
    }
}
