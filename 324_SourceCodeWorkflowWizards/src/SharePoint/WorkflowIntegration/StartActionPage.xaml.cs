/*
 * Drives a wizard page where the user chooses which SharePoint fields and process data fields
 * appear when a workflow starts or a client event runs, and edits a folio expression. When the
 * plugin context is set, resources, the page and the data are loaded in that order. LoadData fills
 * a working list of RuntimeField mappings, either from the existing RuntimeFields or by parsing
 * XML held in a process data field. PopulateListView mirrors that list into a DataTable shown in
 * the list view, and the ribbon handlers reorder or remove entries in both, or add entries through
 * a modal pop-up. When the page is left, SaveData writes the rows back into RuntimeFields and
 * stores the folio.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Xml;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Client;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Process;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.Process;

using System.Drawing;
using System.Drawing.Imaging;

namespace SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration
{
    public partial class StartActionPage : WizardPage
    {


        protected void Page_Loaded(object sender, RoutedEventArgs e)
        {
        }

        #region "Internal Fields"

        internal ProcessCommon ProcessCommon
        {
            get
            {
                return _processCommon;
            }
            set
            {
                _processCommon = value;
            }
        }

        private WFIntegrationWizardDefinition WizardDefinition
        {
            get
            {
                return this.Wizard.Definition as WFIntegrationWizardDefinition;
            }
        }

        /// <summary>
        /// Non-null when the page edits process-level settings; LoadData, SaveData and the three
        /// location properties branch on this versus SharePointEvent, which is non-null when the
        /// page edits a client event.
        /// </summary>
        private WFIntegrationPropertyWizardDefinition PropertyWizardDefinition
        {
            get
            {
                return this.DataObject as WFIntegrationPropertyWizardDefinition;
            }
        }

        /// <summary>
        /// Returns the first WFIntegrationPropertyWizardDefinition among the current process's
        /// property wizard definitions, or null when there is no current process or none matches.
        /// LoadData uses it to seed an event that has no runtime fields yet.
        /// </summary>
        private WFIntegrationPropertyWizardDefinition PropertyWizardDefinitionDerived
        {
            get
            {
                if (CurrentProcess != null)
                {
                    foreach (PropertyWizardDefinition pwd in CurrentProcess.WizardDefinition.PropertyWizardDefinitions)
                    {
                        if (pwd is WFIntegrationPropertyWizardDefinition)
                        {
                            return pwd as WFIntegrationPropertyWizardDefinition;
                        }
                    }
                }
                return null;
            }
        }
        private SharePointEvent SharePointEvent
        {
            get
            {
                return this.DataObject as SharePointEvent;
            }
        }

        /// <summary>
        /// Created on first use and reused after that; the resource base name is fixed.
        /// </summary>
        public ResManager ResMngr
        {
            get
            {
                if (_resMngr == null)
                {
                    _resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.Process.Resource");
                }

                return _resMngr;
            }
        }

        public CultureInfo CI
        {
            get
            {
                return CultureInfo.CurrentUICulture;
            }
        }

        public SourceCode.Workflow.Authoring.Process CurrentProcess
        {
            get
            {
                return _currentProcess;
            }
            set
            {
                _currentProcess = value;
            }
        }

        public RuntimeFieldCollection RuntimeFields
        {
            get
            {
                return _runtimeFields;
            }
            set
            {
                _runtimeFields = value;
            }
        }

        public Activity CurrentActivity
        {
            get
            {
                return _currentActivity;
            }
            set
            {
                _currentActivity = value;
            }
        }

        public WizardStatus WizardStatus
        {
            get
            {
                return _wizardStatus;
            }
            set
            {
                _wizardStatus = value;
            }
        }

        public DataField FieldsDataField
        {
            get
            {
                return this.fieldsDataField;
            }
            set
            {
                this.fieldsDataField = value;
            }
        }

        public List<RuntimeField> Fields
        {
            get
            {
                return _fields;
            }
            set
            {
                _fields = value;
            }
        }

        /// <summary>
        /// Walks every property wizard definition without stopping, so when several match, the last
        /// one wins; PropertyWizardDefinitionDerived returns the first instead. CurrentProcess is
        /// read without a null check, so LoadData is expected to have set it.
        /// </summary>
        public WFIntegrationPropertyWizardDefinition ProcessIntegrationPropertyWizardDefinition
        {
            get
            {
                WFIntegrationPropertyWizardDefinition processPd = null;
                foreach (PropertyWizardDefinition pd in CurrentProcess.WizardDefinition.PropertyWizardDefinitions)
                {
                    if (pd is WFIntegrationPropertyWizardDefinition)
                    {
                        processPd = pd as WFIntegrationPropertyWizardDefinition;
                    }
                }
                return processPd;
            }
        }
        /// <summary>
        /// Resolves the associated list title in three steps: from this page's process-level
        /// definition, else, for a client event, from the process's
        /// WFIntegrationPropertyWizardDefinition, else an empty string. ShowPopUp passes this
        /// value, ContentType and WebUrl to the pop-up.
        /// </summary>
        public string DocumentLibrary
        {
            get
            {
                if (this.PropertyWizardDefinition != null)
                {
                    return this.PropertyWizardDefinition.AssociatedList.Title.DesignTimeValue.ToString();
                }
                else if (this.SharePointEvent != null)
                {
                    WFIntegrationPropertyWizardDefinition localWizardDefinition = this.ProcessIntegrationPropertyWizardDefinition;
                    if (localWizardDefinition != null)
                    {
                        return localWizardDefinition.AssociatedList.Title.DesignTimeValue.ToString();
                    }
                    else
                    {
                        return "";
                    }
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Same lookup order as DocumentLibrary, returning the design-time name of the associated
        /// content type.
        /// </summary>
        public string ContentType
        {
            get
            {
                if (this.PropertyWizardDefinition != null)
                {
                    return this.PropertyWizardDefinition.AssociatedContentType.Name.DesignTimeValue.ToString();
                }
                else if (this.SharePointEvent != null)
                {
                    WFIntegrationPropertyWizardDefinition localWizardDefinition = this.ProcessIntegrationPropertyWizardDefinition;
                    if (localWizardDefinition != null)
                    {
                        return localWizardDefinition.AssociatedContentType.Name.DesignTimeValue.ToString();
                    }
                    else
                    {
                        return "";
                    }
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Same lookup order as DocumentLibrary, returning the design-time site URL.
        /// </summary>
        public string WebUrl
        {
            get
            {
                if (this.PropertyWizardDefinition != null)
                {
                    return this.PropertyWizardDefinition.SiteURL.DesignTimeValue.ToString();
                }
                else if (this.SharePointEvent != null)
                {
                    WFIntegrationPropertyWizardDefinition localWizardDefinition = this.ProcessIntegrationPropertyWizardDefinition;
                    if (localWizardDefinition != null)
                    {
                        return localWizardDefinition.SiteURL.DesignTimeValue.ToString();
                    }
                    else
                    {
                        return "";
                    }
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Backed directly by the txtFolio text box, so reading or writing this property reads or
        /// writes the control's K2Field.
        /// </summary>
        public K2Field Folio
        {
            get
            {
                return this.txtFolio.K2Field;
            }
            set
            {
                this.txtFolio.K2Field = value;
            }
        }

        #endregion

        #region "Local Variables"

        /// <summary>
        /// Working list of mappings in display order. The rows of _mappingTable are rebuilt from
        /// it, and GetMapping matches rows back to it by Name.
        /// </summary>
        private List<RuntimeField> _fieldsMappingCollection = new List<RuntimeField>();
        /// <summary>
        /// Field type the pop-up opens with. It starts as SharePointField and only the two context
        /// menu items change it, so the assign button reuses the last choice.
        /// </summary>
        private RuntimeFieldType _lastClickedFieldType = RuntimeFieldType.SharePointField;
        private List<RuntimeField> _fields = new List<RuntimeField>();


        #endregion

        /// <summary>
        /// Binds the five grid view columns by position to the columns that PopulateListView
        /// creates. Positions 2 and 3 get check boxes bound through IsChecked, and the others get
        /// FieldPartRenderer controls. The column names here must match those in PopulateListView.
        /// </summary>
        public StartActionPage(PersistableContainerObject obj)
            : base(obj)
        {
            this.InitializeComponent();
            InitializeLvFactory(StartActionMappingsListView, "COLUMNTitle", 0, typeof(FieldPartRenderer), FieldPartRenderer.K2FieldProperty);
            InitializeLvFactory(StartActionMappingsListView, "COLUMNType", 1, typeof(FieldPartRenderer), FieldPartRenderer.K2FieldProperty);
            InitializeLvFactory(StartActionMappingsListView, "COLUMNRequired", 2, typeof(CheckBox), CheckBox.IsCheckedProperty);
            InitializeLvFactory(StartActionMappingsListView, "COLUMNReadOnly", 3, typeof(ReadOnlyCheckBox), CheckBox.IsCheckedProperty);
            InitializeLvFactory(StartActionMappingsListView, "COLUMNName", 4, typeof(FieldPartRenderer), FieldPartRenderer.K2FieldProperty);
            this.PageHelpIndex = "04017";
        }

        #region "Plugin Methods"

        /// <summary>
        /// Runs the three setup steps after the base call, in this order: labels and images, then
        /// the menu and the folio box, then loading the mappings and filling the list view.
        /// </summary>
        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();
            this.InitializeResources();
            this.InitializePage();
            this.LoadData();
        }

        /// <summary>
        /// Ribbon labels come from resources keyed by each item's Name (see SetRibbonItemContent);
        /// column headers use explicit keys.
        /// </summary>
        private void InitializeResources()
        {
            ResMngr.InitializeResources(this);
            SetRibbonItemContent(StartAction_assignRibbonItem, SPSharedResources.Add, ImageFormat.Png);
            SetRibbonItemContent(StartAction_moveUpRibbonItem, SPSharedResources.MoveUp, ImageFormat.Png);
            SetRibbonItemContent(StartAction_removeAllRibbonItem, SPSharedResources.Delete, ImageFormat.Png);
            SetRibbonItemContent(StartAction_removeRibbonItem, SPSharedResources.DeleteAll, ImageFormat.Png);
            SetRibbonItemContent(StartAction_moveDownRibbonItem, SPSharedResources.MoveDown, ImageFormat.Png);
            StartAction_fieldColumn.Header = ResMngr.GetString("txtStartAction_fieldColumn");
            StartAction_typeColumn.Header = ResMngr.GetString("txtStartAction_typeColumn");
            StartAction_requiredColumn.Header = ResMngr.GetString("txtStartAction_requiredColumn");
            StartAction_readOnlyColumn.Header = ResMngr.GetString("txtStartAction_readOnlyColumn");
        }
        #endregion
        /// <summary>
        /// Sizes the columns from the list view's current width each time the page is activated.
        /// </summary>
        protected override bool OnActivate()
        {
            this.UpdateListView(null, null);
            return true;
        }

        /// <summary>
        /// Saves the mappings and the folio whenever the page is deactivated.
        /// </summary>
        protected override bool OnDeactivate()
        {
            this.SaveData();
            return true;
        }

        protected override bool OnValidate()
        {
            return true;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        #region "Internal Methods"

        /// <summary>
        /// Clears the three cached references first, so values from an earlier load do not carry
        /// over. It then fills them from whichever data object the page holds. The process branch
        /// reads the WDRuntimeStartFields data field, and the event branch uses a per-activity data
        /// field, creating it when missing.
        /// </summary>
        internal void LoadData()
        {
            this.FieldsDataField = null;
            this.CurrentProcess = null;
            this.CurrentActivity = null;
            if (this.PropertyWizardDefinition != null)
            {
                this.pageStartAction.TitleBarContent = ResMngr.GetString("txtStartAction_ProcessTitle");
                this.RuntimeFields = this.PropertyWizardDefinition.RuntimeFields;

                if (this.PropertyWizardDefinition.Process != null)
                {
                    this.CurrentProcess = this.PropertyWizardDefinition.Process;

                    // Contains decides; the Count check only skips the lookup on an empty
                    // collection.
                    if (this.PropertyWizardDefinition.Process.DataFields.Count > 0 &&
                        this.PropertyWizardDefinition.Process.DataFields.Contains("WDRuntimeStartFields"))
                    {
                        this.FieldsDataField = this.PropertyWizardDefinition.Process.DataFields["WDRuntimeStartFields"];
                    }
                }
            }
            if (this.SharePointEvent != null)
            {
                this.pageStartAction.TitleBarContent = ResMngr.GetString("txtStartAction_ClientEventTitle");
                this.RuntimeFields = this.SharePointEvent.EventItem.RuntimeFields;
                if (this.SharePointEvent.Activity != null)
                {
                    this.CurrentActivity = this.SharePointEvent.Activity;
                    if (this.SharePointEvent.Activity.Process != null)
                    {
                        this.CurrentProcess = this.SharePointEvent.Activity.Process;
                        // An event with no runtime fields yet is given the Clone of each runtime
                        // field from the process-level definition.
                        if (this.RuntimeFields.Count == 0)
                        {
                            foreach (RuntimeField Field in PropertyWizardDefinitionDerived.RuntimeFields)
                            {
                                this.RuntimeFields.Add(Field.Clone<RuntimeField>());
                            }
                        }
                        if (this.SharePointEvent.Activity.Process.DataFields.Count > 0)
                        {
                            // For an activity named Review the key becomes
                            // Review_WDRuntimeTaskFields.
                            string currentActivityDataField = this.SharePointEvent.Activity.Name + "_WDRuntimeTaskFields";
                            // Hides the rowMetaData grid row for client events by setting its
                            // height to zero.
                            this.rowMetaData.Height = new GridLength(0);

                            // Prefers the activity's own data field. Otherwise, when the process
                            // start data field holds a string, its Clone is added to the process
                            // under the activity key, so a later load finds it directly.
                            if (this.SharePointEvent.Activity.Process.DataFields.Contains(currentActivityDataField))
                            {
                                this.FieldsDataField = this.SharePointEvent.Activity.Process.DataFields[currentActivityDataField];
                            }
                            else if (this.CurrentProcess.DataFields.Contains("WDRuntimeStartFields"))
                            {
                                DataField StartFields = this.CurrentProcess.DataFields["WDRuntimeStartFields"];
                                if (StartFields != null && StartFields.Value != null && StartFields.Value is string)
                                {
                                    DataField datafield = StartFields.Clone<DataField>();
                                    datafield.Name = currentActivityDataField;
                                    this.CurrentProcess.DataFields.Add(datafield);
                                    this.FieldsDataField = this.SharePointEvent.Activity.Process.DataFields[currentActivityDataField];
                                }
                            }
                        }
                    }
                }
            }

            // The working list is built only when a process is known. Existing runtime fields take
            // priority, and the XML in the data field is parsed only when there are none.
            if (CurrentProcess != null)
            {
                this._fieldsMappingCollection = new List<RuntimeField>();

                if (this.RuntimeFields != null && this.RuntimeFields.Count > 0)
                {
                    foreach (RuntimeField mapping in this.RuntimeFields)
                    {
                        // Adds the same RuntimeField objects, so GetMapping's writes to Required
                        // and ReadOnly also reach the entries in RuntimeFields until SaveData
                        // clears and refills it.
                        this._fieldsMappingCollection.Add(mapping);
                    }
                }
                else
                {
                    // Expected XML shape: a RuntimeFields root whose child elements each become
                    // one mapping. A child named DataField carries Name, ValueType and optional
                    // Required and ReadOnly elements; any other child carries Name, Title, Type,
                    // Required and ReadOnly.
                    if (this.FieldsDataField != null && this.FieldsDataField.Value is string)
                    {
                        string columnsxmlValue = this.FieldsDataField.Value.ToString().Trim();
                        if (columnsxmlValue != string.Empty)
                        {
                            XmlDocument columnsxmlDocument = new XmlDocument();
                            try
                            {
                                // Malformed XML is rethrown as a general Exception whose message
                                // includes the parser's error text.
                                columnsxmlDocument.LoadXml(columnsxmlValue);
                            }
                            catch (Exception ex)
                            {
                                throw new Exception("There was an error reading the xml value for Workflow Integration SP Fields DataField : " + ex.ToString());
                            }
                            // SelectNodes with a relative path from the document node matches only
                            // the root element, and only when it is named RuntimeFields. Any other
                            // root yields an empty list and no mappings.
                            XmlNodeList columnxmlNodeList = columnsxmlDocument.SelectNodes(@"RuntimeFields");
                            if (columnxmlNodeList.Count > 0)
                            {
                                XmlNodeList columnsxmlNodeList = columnxmlNodeList[0].ChildNodes;
                                if (columnxmlNodeList.Count > 0)
                                {
                                    foreach (XmlNode columnxmlNode in columnsxmlNodeList)
                                    {
                                        RuntimeField mapping = new RuntimeField();

                                        // A data field entry is filled in only if a field with
                                        // that name exists in the current process. Otherwise the
                                        // mapping is still added, but with a null Name, and
                                        // CleanupCollection drops it later. For example, Name
                                        // Amount with no process field Amount gives an entry that
                                        // never appears in the list.
                                        if (columnxmlNode.Name.ToString().Equals("DataField"))
                                        {
                                            mapping.RuntimeFieldType = RuntimeFieldType.DataField;
                                            K2Field val = this.GetDataField(columnxmlNode.SelectSingleNode("Name").InnerText);
                                            if (val != null)
                                            {
                                                mapping.Name = GenK2Field(columnxmlNode.SelectSingleNode("Name").InnerText);
                                                mapping.Title = val;
                                                // Type and SPType both take the ValueType text, so
                                                // the Type column shows the data field's value type.
                                                mapping.Type = GenK2Field(columnxmlNode.SelectSingleNode("ValueType").InnerText);
                                                mapping.SPType = GenK2Field(columnxmlNode.SelectSingleNode("ValueType").InnerText);
                                                XmlNodeList columnxmlNode1 = columnxmlNode.SelectNodes("Required");
                                                XmlNodeList columnxmlNode2 = columnxmlNode.SelectNodes("ReadOnly");
                                                // A missing Required or ReadOnly element leaves the
                                                // RuntimeField default. A present one must read True
                                                // or False in any casing, or bool.Parse throws
                                                // FormatException.
                                                if (columnxmlNode1.Count > 0)
                                                {
                                                    mapping.Required = bool.Parse(columnxmlNode1[0].InnerText);
                                                }
                                                if (columnxmlNode2.Count > 0)
                                                {
                                                    mapping.ReadOnly = bool.Parse(columnxmlNode2[0].InnerText);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // SharePoint entries need all five child elements. A
                                            // missing one makes SelectSingleNode return null, and
                                            // reading its InnerText then throws.
                                            mapping.RuntimeFieldType = RuntimeFieldType.SharePointField;
                                            mapping.Name = GenK2Field(columnxmlNode.SelectSingleNode("Name").InnerText);
                                            mapping.Title = GenK2Field(columnxmlNode.SelectSingleNode("Title").InnerText);
                                            mapping.Type = GenK2Field(columnxmlNode.SelectSingleNode("Type").InnerText);
                                            mapping.SPType = GenK2Field(columnxmlNode.SelectSingleNode("Type").InnerText);
                                            mapping.Required = bool.Parse(columnxmlNode.SelectSingleNode("Required").InnerText);
                                            mapping.ReadOnly = bool.Parse(columnxmlNode.SelectSingleNode("ReadOnly").InnerText);
                                        }
                                        this._fieldsMappingCollection.Add(mapping);
                                    }
                                }
                            }
                        }
                    }
                }

                this.PopulateListView();
            }
            this.txtFolio.K2Field = this.Folio;
        }
        /// <summary>
        /// Returns a K2Field holding one DataFieldPart for the first process data field whose name
        /// equals the argument exactly, or null when there is no process, no fields or no match.
        /// </summary>
        private K2Field GetDataField(string Datafield)
        {
            K2Field var = null;
            if (CurrentProcess != null && CurrentProcess.DataFields != null && CurrentProcess.DataFields.Count > 0)
            {
                foreach (DataField dataField in this.CurrentProcess.DataFields)
                {

                    if (Datafield.Equals(dataField.Name))
                    {
                        var = new K2Field(new K2FieldPart[] { new DataFieldPart(dataField) });
                        break;
                    }
                }
            }

            return var;
        }
        #endregion

        #region "Internal Methods - UI"

        /// <summary>
        /// Attaches a two-item context menu to the assign button; each item records a field type
        /// and opens the pop-up.
        /// </summary>
        private void InitializePage()
        {
            K2ContextMenu cm = new K2ContextMenu();

            K2MenuItem mi = new K2MenuItem();
            mi.Header = "DataField";
            mi.Click += new RoutedEventHandler(this.mnuDataField_Click);
            cm.Items.Add(mi);

            mi = new K2MenuItem();
            mi.Header = "SharePoint Field";
            mi.Click += new RoutedEventHandler(this.mnuSPField_Click);
            cm.Items.Add(mi);

            StartAction_assignRibbonItem.SetContextMenu(cm);

            // Part types allowed in the folio box: literal values, XML fields and data fields.
            Type[] controlTypes = new Type[3];

            controlTypes[0] = typeof(ValueTypePart);
            controlTypes[1] = typeof(XmlFieldPart);
            controlTypes[2] = typeof(DataFieldPart);

            // The context service is added only when a wizard host exists; the text box properties
            // are set either way.
            if (this.Wizard != null)
            {
                if (this.Wizard.Host != null)
                {
                    Shared.AddContextService(this.txtFolio, this.Wizard.Host);
                }
            }
            Shared.SetK2TextboxProperties(this.txtFolio, false, controlTypes);

            // Links the browse button to the folio box.
            this.txtFolio.ContextBrowserButton = this.btnFolio;
        }

        /// <summary>
        /// Rebuilds RuntimeFields from the list view rows in their displayed order, so reordering
        /// and removals are stored here. GetMapping also copies each row's Required and ReadOnly
        /// check box values onto its mapping, and rows with no matching mapping are dropped.
        /// </summary>
        private void SaveData()
        {
            if (this.CurrentProcess != null)
            {
                this.RuntimeFields.Clear();
                //Map the Field Objects with list objects
                foreach (DataRowView row in StartActionMappingsListView.Items)
                {
                    RuntimeField mp = this.GetMapping(row);
                    if (mp != null)
                    {
                        this.RuntimeFields.Add(mp);
                    }
                }
            }

            // Folio is backed by txtFolio, so this stores the result of Clone on the text box
            // itself. For the process-level page, the same field is also set on the property
            // wizard definition.
            this.Folio = this.txtFolio.K2Field.Clone<K2Field>();
            if (this.PropertyWizardDefinition != null)
                this.PropertyWizardDefinition.Folio = this.Folio;

        }

        #endregion

        #region "Event Handlers"

        /// <summary>
        /// Both context menu handlers set the field type the pop-up will use, then open it.
        /// </summary>
        internal void mnuDataField_Click(object sender, RoutedEventArgs e)
        {
            this._lastClickedFieldType = RuntimeFieldType.DataField;
            this.ShowPopUp();
        }

        internal void mnuSPField_Click(object sender, RoutedEventArgs e)
        {
            this._lastClickedFieldType = RuntimeFieldType.SharePointField;
            this.ShowPopUp();
        }

        private void Wizard_WizardModeChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Opens the pop-up with the field type chosen last, which is SharePointField if the menu
        /// was never used.
        /// </summary>
        private void StartAction_assignRibbonItem_Click(object sender, RoutedEventArgs e)
        {
            this.ShowPopUp();
        }

        private void StartActionMappingsListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Only the items added by this event are considered. Remove needs at least one. Move up
        /// needs exactly one that is not at index 0, and move down exactly one that is not last.
        /// With five rows, selecting index 0 enables only move down, index 4 only move up, and
        /// index 2 both.
        /// </summary>
        private void StartActionMappingsListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.StartAction_removeRibbonItem.IsEnabled = (e.AddedItems.Count == 0 ? false : true);
            // Remove all is enabled after any selection change, even one that clears the
            // selection.
            this.StartAction_removeAllRibbonItem.IsEnabled = true;
            int startselectIndex = (e.AddedItems.Count == 0 ? -1 : StartActionMappingsListView.Items.IndexOf(e.AddedItems[0]));

            this.StartAction_moveUpRibbonItem.IsEnabled = !(e.AddedItems.Count != 1 || startselectIndex < 1);
            this.StartAction_moveDownRibbonItem.IsEnabled = (e.AddedItems.Count != 1 || startselectIndex >= StartActionMappingsListView.Items.Count - 1 ? false : true);
        }

        /// <summary>
        /// Moves the selected mapping one place up in both the working list and the DataTable, so
        /// their orders stay aligned while every entry has a row. With rows A, B, C and B selected,
        /// both become B, A, C and the selection moves to index 0.
        /// </summary>
        private void StartAction_moveUpRibbonItem_Click(object sender, RoutedEventArgs e)
        {
            if (this.StartActionMappingsListView.SelectedItems.Count == 0)
            {
                return;
            }

            DataRowView rowView = this.StartActionMappingsListView.SelectedItem as DataRowView;
            RuntimeField mapping = this.GetMapping(rowView);
            if (mapping == null)
            {
                return;
            }

            // index < 1 stops at the top, and also when the mapping was not found (-1).
            int index = this._fieldsMappingCollection.IndexOf(mapping);
            if (!(this.StartActionMappingsListView.ItemsSource is IList) || index < 1)
            {
                return;
            }

            this._fieldsMappingCollection.Remove(mapping);
            this._fieldsMappingCollection.Insert(index - 1, mapping);

            // The row's values go into a new row from NewRow, the original is removed, and the new
            // row is inserted one position higher.
            DataRow row = this._mappingTable.NewRow();
            row.ItemArray = rowView.Row.ItemArray;
            int rowIndex = this._mappingTable.Rows.IndexOf(rowView.Row);
            this._mappingTable.Rows.Remove(rowView.Row);
            this._mappingTable.Rows.InsertAt(row, rowIndex - 1);
            this.StartActionMappingsListView.SelectedIndex = rowIndex - 1;
        }

        /// <summary>
        /// Mirror of move up. With rows A, B, C and A selected, both become B, A, C and the
        /// selection moves to index 1.
        /// </summary>
        private void StartAction_moveDownRibbonItem_Click(object sender, RoutedEventArgs e)
        {
            if (this.StartActionMappingsListView.SelectedItems.Count == 0)
            {
                return;
            }

            DataRowView rowView = this.StartActionMappingsListView.SelectedItem as DataRowView;
            RuntimeField mapping = this.GetMapping(rowView);
            if (mapping == null)
            {
                return;
            }

            // Stops when the selection is already last: with four mappings and index 3 selected, 3
            // + 1 >= 4.
            if (this.StartActionMappingsListView.SelectedIndex + 1 >= this._fieldsMappingCollection.Count)
            {
                return;
            }

            int index = this._fieldsMappingCollection.IndexOf(mapping);
            if (!(this.StartActionMappingsListView.ItemsSource is IList) || index > this._mappingTable.Rows.Count - 1)
            {
                return;
            }

            this._fieldsMappingCollection.Remove(mapping);
            this._fieldsMappingCollection.Insert(index + 1, mapping);

            DataRow row = this._mappingTable.NewRow();
            row.ItemArray = rowView.Row.ItemArray;
            int rowIndex = this._mappingTable.Rows.IndexOf(rowView.Row);
            this._mappingTable.Rows.Remove(rowView.Row);
            this._mappingTable.Rows.InsertAt(row, rowIndex + 1);
            this.StartActionMappingsListView.SelectedIndex = rowIndex + 1;
        }

        /// <summary>
        /// Removes the mapping behind each selected row from the working list, then rebuilds the
        /// whole table from it. Rows with no matching mapping remove nothing.
        /// </summary>
        private void StartAction_removeRibbonItem_Click(object sender, RoutedEventArgs e)
        {
            if (StartActionMappingsListView.SelectedItems.Count == 0)
            {
                return;
            }
            DataRowView dataRow = this.StartActionMappingsListView.SelectedItem as DataRowView;
            IList items = this.StartActionMappingsListView.SelectedItems;
            foreach (object item in items)
            {
                dataRow = item as DataRowView;
                RuntimeField mapping = this.GetMapping(dataRow);
                if (mapping != null)
                {
                    this._fieldsMappingCollection.Remove(mapping);
                }
            }
            PopulateListView();
        }

        /// <summary>
        /// Empties the working list and rebuilds, leaving the table with its columns but no rows.
        /// </summary>
        private void StartAction_removeAllRibbonItem_Click(object sender, RoutedEventArgs e)
        {
            this._fieldsMappingCollection.Clear();

            this.PopulateListView();
        }

        #endregion

        #region "Private methods"

        /// <summary>
        /// Converts the bitmap to an image source and reads the label from resources, using the
        /// item's Name as the key, so each ribbon item's Name needs a matching resource string.
        /// </summary>
        private void SetRibbonItemContent(K2RibbonItem item, Bitmap image, ImageFormat format)
        {
            System.Windows.Controls.Image imgCnt = new System.Windows.Controls.Image();
            imgCnt.Source = CommonMethods.CreateBitmapFromSource(image, format);
            item.SetContent(ResMngr.GetString(item.Name), imgCnt);
        }

        /// <summary>
        /// Builds a cell template whose visual tree is a single element of the given type, with the
        /// given property bound to the named row column. For example, index 2 gets a CheckBox whose
        /// IsChecked is bound to COLUMNRequired. View is cast to GridView, so the list view must
        /// use a GridView with a column at that index.
        /// </summary>
        private void InitializeLvFactory(ListView listView, string columnID, int index, Type type, DependencyProperty property)
        {
            FrameworkElementFactory rendererHost = new FrameworkElementFactory(type);
            rendererHost.SetValue(property, new Binding(columnID));
            DataTemplate template = new DataTemplate(type);
            template.VisualTree = rendererHost;
            GridView gridView = listView.View as GridView;
            gridView.Columns[index].CellTemplate = template;
        }

        /// <summary>
        /// Creates the DataSet and its five-column table once and sets the DataSet as the list
        /// view's DataContext. Later calls only Clear it, which drops the rows but keeps the
        /// columns. Rows are then rebuilt in list order, after entries with a null Name are
        /// removed.
        /// </summary>
        private void PopulateListView()
        {
            if (this._mappingContext != null)
            {
                this._mappingContext.Clear();
            }
            else
            {
                DataColumn col;
                this._mappingContext = new DataSet();
                this._mappingTable = this._mappingContext.Tables.Add("MappingTable");
                // Column order must match the positions used by AddMappingRow and GetMapping: 0
                // title, 1 type, 2 required, 3 read-only, 4 name.
                col = new DataColumn("COLUMNTitle", typeof(K2Field));
                this._mappingTable.Columns.Add(col);
                col = new DataColumn("COLUMNType", typeof(K2Field));
                this._mappingTable.Columns.Add(col);
                col = new DataColumn("COLUMNRequired", typeof(bool));
                this._mappingTable.Columns.Add(col);
                col = new DataColumn("COLUMNReadOnly", typeof(bool));
                this._mappingTable.Columns.Add(col);
                col = new DataColumn("COLUMNName", typeof(K2Field));
                this._mappingTable.Columns.Add(col);
                this.StartActionMappingsListView.DataContext = this._mappingContext;
            }
            this.CleanupCollection();
            foreach (RuntimeField mapping in this._fieldsMappingCollection)
            {
                if (mapping.Name != null)
                {
                    this.AddMappingRow(mapping, RuntimeFieldType.SharePointField);
                }
            }
            this.StartActionMappingsListView.UpdateLayout();
        }

        /// <summary>
        /// Collects the entries first and removes them afterwards, because removing from a List
        /// inside its own foreach throws InvalidOperationException.
        /// </summary>
        private void CleanupCollection()
        {
            List<RuntimeField> removals = new List<RuntimeField>();
            foreach (RuntimeField mapping in this._fieldsMappingCollection)
            {
                if (mapping.Name == null)
                {
                    removals.Add(mapping);
                }
            }
            foreach (RuntimeField mapping in removals)
            {
                this._fieldsMappingCollection.Remove(mapping);
            }
        }

        /// <summary>
        /// Fills cells by position. Column 0 gets the Title for both field types, so fieldType does
        /// not change the row, and column 1 shows SPType rather than Type.
        /// </summary>
        private void AddMappingRow(RuntimeField mapping, RuntimeFieldType fieldType)
        {
            DataRow row = this._mappingTable.NewRow();
            if (fieldType == RuntimeFieldType.SharePointField)
            {
                row[0] = mapping.Title;
            }
            if (fieldType == RuntimeFieldType.DataField)
            {
                row[0] = mapping.Title;
            }
            row[1] = mapping.SPType;
            row[2] = mapping.Required;
            row[3] = mapping.ReadOnly;
            row[4] = mapping.Name;

            this._mappingTable.Rows.Add(row);
        }

        /// <summary>
        /// Splits the current width into 42% for the field column, 20% for type and 15% each for
        /// the two check box columns, 92% in total, leaving the name column as it is. For a 500
        /// pixel list this gives 210, 100, 75 and 75. OnActivate calls it with null arguments,
        /// which are not read.
        /// </summary>
        private void UpdateListView(object sender, SizeChangedEventArgs e)
        {
            double fieldWidth = 0.42 * this.StartActionMappingsListView.ActualWidth;
            double typeWidth = 0.20 * this.StartActionMappingsListView.ActualWidth;
            double markWidth = 0.15 * this.StartActionMappingsListView.ActualWidth;
            this.StartAction_fieldColumn.Width = fieldWidth;
            this.StartAction_typeColumn.Width = typeWidth;
            this.StartAction_requiredColumn.Width = markWidth;
            this.StartAction_readOnlyColumn.Width = markWidth;
        }

        /// <summary>
        /// Wraps a plain string in a K2Field with one ValueTypePart; used for the names, titles and
        /// types read from XML.
        /// </summary>
        private static K2Field GenK2Field(string value)
        {
            K2Field result = new K2Field();
            result.Parts.Add(new ValueTypePart(value));
            return result;
        }

        /// <summary>
        /// Finds the first mapping whose Name design-time value equals, by ==, that of the row's
        /// COLUMNName cell at position 4. As a side effect it writes the row's Required and
        /// ReadOnly check box values onto that mapping, so SaveData and the move handlers also keep
        /// check box edits. Returns null when nothing matches.
        /// </summary>
        private RuntimeField GetMapping(DataRowView dataRow)
        {
            foreach (RuntimeField mapping in this._fieldsMappingCollection)
            {
                if (mapping.Name.DesignTimeValue == ((K2Field)dataRow[4]).DesignTimeValue)
                {
                    RuntimeField newMapping = mapping;
                    newMapping.Required = (bool)dataRow[2];
                    newMapping.ReadOnly = (bool)dataRow[3];
                    return mapping;
                }
            }
            return null;
        }

        /// <summary>
        /// Credentials handed on to the pop-up.
        /// </summary>
        public System.Net.CredentialCache GlobalCredentialCache;
        /// <summary>
        /// Pop-up from the latest ShowPopUp call; modalWindow_DoneClicked reads its Items and
        /// RuntimeFieldType.
        /// </summary>
        private StartActionPopUp _popup;
        private ProcessCommon _processCommon;
        private DataSet _mappingContext;
        private DataTable _mappingTable;
        private ResManager _resMngr;
        private SourceCode.Workflow.Authoring.Process _currentProcess;
        private RuntimeFieldCollection _runtimeFields;
        private Activity _currentActivity;
        private WizardStatus _wizardStatus;
        private DataField fieldsDataField;

        /// <summary>
        /// Opens a modal window holding a StartActionPopUp built from the current process, the
        /// chosen field type, the resolved site, list and content type, and the working list. New
        /// mappings are added in modalWindow_DoneClicked.
        /// </summary>
        private void ShowPopUp()
        {
            IWizardHostService winHostService = this.Wizard.Host;

            StartActionPopUp popUp = new StartActionPopUp(this.PropertyWizardDefinition, this.CurrentProcess, this._lastClickedFieldType,
                this.WebUrl, this.DocumentLibrary, this.ContentType, this._fieldsMappingCollection, this.GlobalCredentialCache);

            _popup = popUp;

            IModalWindow win = winHostService.ShowModalWindow(new IWizardPage[] { popUp }, new System.Drawing.Size(560, 95), false);

            win.SetTitle("Fields");

            win.DoneClicked += new EventHandler<ModalWindowButtonClickEventArgs>(modalWindow_DoneClicked);

            win.ShowButton(ModalWindowButtonTypes.Cancel);
            win.ShowButton(ModalWindowButtonTypes.Done);

            win.Show();

        }

        /// <summary>
        /// Turns each selected pop-up row into a new RuntimeField of the pop-up's field type, then
        /// rebuilds the table. The cells are cast directly, so a DBNull in a bool column throws
        /// InvalidCastException.
        /// </summary>
        void modalWindow_DoneClicked(object sender, ModalWindowButtonClickEventArgs e)
        {

            // Captured once before any inserts; it is -1 when nothing is selected.
            int lastSelectedIndex = StartActionMappingsListView.SelectedIndex;

            IList items = this._popup.Items;
            if (this._popup.RuntimeFieldType == RuntimeFieldType.SharePointField)
            {
                foreach (object item in items)
                {
                    DataRowView dataRow = item as DataRowView;

                    bool isSelected = (bool)dataRow["COLUMNSelected"];
                    K2Field displayValue = (K2Field)dataRow["COLUMNTitle"];
                    K2Field type = (K2Field)dataRow["COLUMNType"];
                    K2Field value = (K2Field)dataRow["COLUMNValueType"];
                    bool required = (bool)dataRow["COLUMNRequired"];
                    bool readOnly = (bool)dataRow["COLUMNReadOnly"];
                    K2Field left = (K2Field)dataRow["BindingInternalName"];

                    if (isSelected)
                    {
                        RuntimeField newMapping = new RuntimeField();

                        newMapping.RuntimeFieldType = RuntimeFieldType.SharePointField;
                        newMapping.Name = left;
                        newMapping.Title = displayValue;
                        // SharePoint fields take COLUMNValueType as Type and COLUMNType as SPType;
                        // data fields below use COLUMNType for both.
                        newMapping.Type = value;
                        newMapping.SPType = type;
                        newMapping.Required = required;
                        newMapping.ReadOnly = readOnly;

                        // With a selection below the top row, each new mapping is inserted at that
                        // same index, so several picks end up in reverse order. Selected index 2
                        // with picks A then B puts B at 2 and A at 3. Selecting index 0 or nothing
                        // appends instead.
                        if (lastSelectedIndex > 0)
                        {
                            this._fieldsMappingCollection.Insert(lastSelectedIndex, newMapping);
                        }
                        else
                        {
                            this._fieldsMappingCollection.Add(newMapping);
                        }
                    }
                }
            }
            if (this._popup.RuntimeFieldType == RuntimeFieldType.DataField)
            {

                foreach (object item in items)
                {
                    DataRowView dataRow = item as DataRowView;

                    bool isSelected = (bool)dataRow["COLUMNSelected"];
                    K2Field displayValue = (K2Field)dataRow["COLUMNTitle"];
                    K2Field type = (K2Field)dataRow["COLUMNType"];
                    bool required = (bool)dataRow["COLUMNRequired"];
                    bool readOnly = (bool)dataRow["COLUMNReadOnly"];
                    K2Field left = (K2Field)dataRow["BindingInternalName"];

                    if (isSelected)
                    {
                        RuntimeField newMapping = new RuntimeField();

                        newMapping.RuntimeFieldType = RuntimeFieldType.DataField;
                        newMapping.Name = left;
                        newMapping.Title = displayValue;
                        newMapping.Type = type;
                        newMapping.SPType = type;
                        newMapping.Required = required;
                        newMapping.ReadOnly = readOnly;
                        // The index is reduced by the list size minus one before each insert, and
                        // the result carries over to the next pick. With index 3 selected and four
                        // mappings, 3 - 3 = 0, so the mapping is appended. The next pick then gets
                        // 0 - 4 = -4 and is appended too.
                        lastSelectedIndex = lastSelectedIndex - (this._fieldsMappingCollection.Count - 1);

                        if (lastSelectedIndex > 0 && this._fieldsMappingCollection.Count > lastSelectedIndex)
                        {
                            this._fieldsMappingCollection.Insert(lastSelectedIndex, newMapping);
                        }
                        else
                        {
                            this._fieldsMappingCollection.Add(newMapping);
                        }
                    }
                }
            }
            // Rebuilds the table so it shows the new entries in list order; CleanupCollection
            // drops any with a null Name.
            this.PopulateListView();
        }



        #endregion


    }
}
