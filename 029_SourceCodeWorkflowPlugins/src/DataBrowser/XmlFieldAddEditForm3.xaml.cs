/*
 * Hosts a form inside a modal wizard window that creates or edits one XmlField, choosing its mode
 * by constructor: an activity or process owner means a new field that is added to that owner on
 * OK, while an existing XmlField means an update in place. When the canvas loads, it hooks the
 * host window's OK and Cancel buttons, fills the category list and copies the field's values into
 * the controls. The schema tab keeps each schema as a display line in lstAvailableSchemas and, at
 * the same index, as serialized text in schemaList. On OK the name is validated, the control
 * values are written back to the field, and a new field gets its schemas and is added to its
 * owner; a failure keeps the window open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Configuration;
using SourceCode.Design;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using ComboBox = System.Windows.Controls.ComboBox;
using Image = System.Windows.Controls.Image;
using Label = System.Windows.Controls.Label;
using ListBox = System.Windows.Controls.ListBox;
using TextBox = System.Windows.Controls.TextBox;
using System.Drawing.Imaging;
using System.Xml;
using System.Xml.Schema;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Common.Xml;
using SourceCode.Workflow.Authoring.Exceptions;

namespace SourceCode.Workflow.Plugins.DataBrowser
{
    /// <summary>
    /// Interaction logic for XmlFieldAddEditForm3.xaml
    /// </summary>
    public partial class XmlFieldAddEditForm3 : Canvas
    {
        #region Private variables

        /// <summary>
        /// Owner set only by the activity constructor; when present, a new field is added to its
        /// XmlFields on OK and the scope check box stays visible.
        /// </summary>
        private Activity _activity;
        /// <summary>
        /// Owner set only by the process constructor; used on OK only when _activity is null.
        /// </summary>
        private Process _process;
        /// <summary>
        /// The field being edited: a fresh instance for the owner constructors, or the passed field
        /// for an update. Controls are filled from it on load and written back to it on OK.
        /// </summary>
        private XmlField _xmlField;
        /// <summary>
        /// True only from the XmlField constructor; on OK it skips attaching schemas and adding to
        /// an owner.
        /// </summary>
        private bool _isUpdate = false;
        /// <summary>
        /// Set by the host; message boxes and ShowK2Error calls in this class go through it, so it
        /// must be assigned before validation or any error path runs.
        /// </summary>
        private IModalWindow _thisWindow;
        private bool _isK22003Schema = false;
        private bool _renameSuccessfull = false;
        /// <summary>
        /// Serialized schema text, one entry per line of lstAvailableSchemas and in the same order;
        /// both are cleared and refilled together so the indices stay paired.
        /// </summary>
        private List<string> schemaList = new List<string>();

        #endregion

        #region Public Properties

        public IModalWindow ThisWindow
        {
            get { return _thisWindow; }
            set { _thisWindow = value; }
        }

        public bool IsUpdate
        {
            get
            {
                return _isUpdate;
            }
        }

        public bool RenameSuccessFull
        {
            get { return _renameSuccessfull; }
            set { _renameSuccessfull = value; }
        }

        /// <summary>
        /// Reads the name from _xmlField, so after a successful OK it returns the value taken from
        /// k2txtName.
        /// </summary>
        public string XmlFieldName
        {
            get { return _xmlField.Name; }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// InitializeComponent must run first because InitializeResources writes to the named
        /// controls it creates; every other constructor chains here.
        /// </summary>
        public XmlFieldAddEditForm3()
        {
            this.InitializeComponent();

            this.Loaded += XmlFieldAddEditForm3_Load;
            InitializeResources();
        }

        /// <summary>
        /// The resource manager pass runs first, and the explicit assignments that follow run after
        /// it, so for these controls the strings from Properties.Resources are the ones left in
        /// place.
        /// </summary>
        void InitializeResources()
        {
            WizardFramework.Localization.ResManager resManager = new WizardFramework.Localization.ResManager("SourceCode.Workflow.Plugins.Resources.Resource");
            resManager.InitializeResources(this);

            this.lblXmlText.Content = SourceCode.Workflow.Plugins.Properties.Resources.lblXmlText;
            this.lblXmlCategory.Content = SourceCode.Workflow.Plugins.Properties.Resources.lblXmlCategory;
            this.lblXmlDescription.Content = SourceCode.Workflow.Plugins.Properties.Resources.lblXmlDescription;
            this.chkXmlHidden.Content = SourceCode.Workflow.Plugins.Properties.Resources.chkXmlHidden;
            this.chkXmlKeepAudit.Content = SourceCode.Workflow.Plugins.Properties.Resources.chkXmlKeepAudit;
            this.chkXmlKeepLog.Content = SourceCode.Workflow.Plugins.Properties.Resources.chkXmlKeepLog;
            this.chkXmlOnDemand.Content = SourceCode.Workflow.Plugins.Properties.Resources.chkXmlOnDemand;
            this.chkXmlScope.Content = SourceCode.Workflow.Plugins.Properties.Resources.chkXmlScope;
            this.cmdAddSchema.Content = SourceCode.Workflow.Plugins.Properties.Resources.cmdAddSchema;
            this.cmdBrowseInitialValue.Content = SourceCode.Workflow.Plugins.Properties.Resources.cmdBrowseInitialValue;
            this.cmdGenerateSampleXml.Content = SourceCode.Workflow.Plugins.Properties.Resources.cmdGenerateSampleXml;
            this.cmdSaveSampleXml.Content = SourceCode.Workflow.Plugins.Properties.Resources.cmdSaveSampleXml;
            this.grpAvailableSchemas.Header = SourceCode.Workflow.Plugins.Properties.Resources.grpAvailableSchemas;
            this.tabItemGeneral.Header = SourceCode.Workflow.Plugins.Properties.Resources.tabItemGeneral;
            this.tabItemInitialValue.Header = SourceCode.Workflow.Plugins.Properties.Resources.tabItemInitialValue;
            this.tabItemMetaData.Header = SourceCode.Workflow.Plugins.Properties.Resources.tabItemMetaData;
            this.tabItemXmlSchema.Header = SourceCode.Workflow.Plugins.Properties.Resources.tabItemXmlSchema;
        }

        /// <summary>
        /// The scope check box stays visible, so the user can choose activity scope for the new
        /// field.
        /// </summary>
        public XmlFieldAddEditForm3(Activity activity)
            : this()
        {
            _activity = activity;
            _xmlField = new XmlField();
        }

        /// <summary>
        /// The scope check box is hidden because OK always gives process scope when there is no
        /// activity owner.
        /// </summary>
        public XmlFieldAddEditForm3(Process process)
            : this()
        {
            _process = process;
            _xmlField = new XmlField();
            chkXmlScope.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// No owner is stored, so on load and on OK the scope choice depends on whether
        /// _xmlField.Parent is an Activity.
        /// </summary>
        public XmlFieldAddEditForm3(XmlField xmlField)
            : this()
        {
            _xmlField = xmlField;
            _isUpdate = true;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Runs at Loaded and not in the constructor because SetControlEventHandlers walks
        /// Parent.Parent, which is only set once the canvas sits in the window.
        /// </summary>
        private void XmlFieldAddEditForm3_Load(object sender, RoutedEventArgs e)
        {
            SetControlEventHandlers();

            foreach (FieldCategoryElement category in ConfigurationManager.FieldCategories)
            {
                cboCategory.Items.Add(category.Name);
            }

            // The first category is the default; an existing field's own category replaces it
            // below.
            cboCategory.SelectedIndex = 0;

            // The else branch runs only when no field was given, which can happen only through the
            // parameterless constructor; every owner constructor supplies a new XmlField and takes
            // this branch.
            if (_xmlField != null)
            {
                string xmlString = string.Empty;
                if (_xmlField.Value != null)
                    xmlString = _xmlField.Value.ToString();
                txtInitVal.Text = xmlString;
                txtXmlMetaData.Text = _xmlField.MetaData;
                this.k2txtName.K2Field = new K2Field(new ValueTypePart(_xmlField.Name));
                this.k2txtDesc.K2Field = new K2Field(new ValueTypePart(_xmlField.Description));
                this.chkXmlKeepAudit.IsChecked = _xmlField.Audit;
                this.chkXmlHidden.IsChecked = _xmlField.Hidden;
                this.chkXmlKeepLog.IsChecked = _xmlField.Log;
                this.chkXmlOnDemand.IsChecked = _xmlField.OnDemand;
                // The check box means activity scope: for example, a field whose Parent is a
                // Process, edited with no _activity, gets the box collapsed instead.
                if (_activity != null || _xmlField.Parent is Activity)
                    this.chkXmlScope.IsChecked = (_xmlField.Scope == FieldScope.Activity);
                else
                    this.chkXmlScope.Visibility = Visibility.Collapsed;

                if (_xmlField.Category != null && _xmlField.Category.ToString() != string.Empty)
                {
                    this.cboCategory.SelectedItem = _xmlField.Category.ToString();
                }
                else
                {
                    this.cboCategory.SelectedIndex = 0;
                }

                // Each schema adds one display line and one serialized string. schemaList is not
                // cleared here because this handler runs once, with the list still empty.
                XmlSchemaSet schemas = DataBrowserPlugin.GetSchemas(_xmlField, out _isK22003Schema);
                lstAvailableSchemas.Items.Clear();
                if (schemas.Count >= 1)
                {
                    //populate availableschemas

                    foreach (XmlSchema schema in schemas.Schemas())
                    {
                        string targetNameSpace = schema.TargetNamespace;
                        // For example, a namespace of "urn:orders" shows as "TargetNamespace:
                        // urn:orders", and a null or empty one shows as "TargetNamespace:
                        // [empty]".
                        if (string.IsNullOrEmpty(targetNameSpace))
                        {
                            targetNameSpace = "TargetNamespace: [empty]";
                        }
                        else
                        {
                            targetNameSpace = "TargetNamespace: " + schema.TargetNamespace;
                        }
                        lstAvailableSchemas.Items.Add(targetNameSpace);
                        schemaList.Add(DataBrowserPlugin.GetSchemaString(schema));
                    }
                }
            }
            else //default init of a new xml field 
            {
                // Defaults for a field with no stored values: logging and on-demand on, audit and
                // hidden off.
                this.chkXmlKeepAudit.IsChecked = false;
                this.chkXmlHidden.IsChecked = false;
                this.chkXmlKeepLog.IsChecked = true;
                this.chkXmlOnDemand.IsChecked = true;
            }
            k2txtName.Focus();

            // Detaching the handler stops a later Loaded event from subscribing to OK and Cancel a
            // second time or resetting the controls.
            this.Loaded -= new RoutedEventHandler(XmlFieldAddEditForm3_Load);
        }

        /// <summary>
        /// Only replaces the initial value text; nothing reaches the field until OK copies
        /// txtInitVal.
        /// </summary>
        private void OnBrowseInitialValueClick(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDlg = new Microsoft.Win32.OpenFileDialog();
            openFileDlg.Filter = "*.xml|*.xml";
            openFileDlg.Multiselect = false;
            openFileDlg.CheckFileExists = true;
            openFileDlg.CheckPathExists = true;
            openFileDlg.DefaultExt = "*.xml";

            bool? result = openFileDlg.ShowDialog();
            // The extension is compared ignoring case, so "Data.XML" is accepted; a file with any
            // other extension is ignored.
            if ((result.HasValue && result.Value) && string.Compare(Path.GetExtension(openFileDlg.FileName), ".xml", true) == 0)
            {
                FileStream fileStream = new FileStream(openFileDlg.FileName, FileMode.Open, FileAccess.Read);
                StreamReader streamReader = new StreamReader(fileStream);
                txtInitVal.Text = streamReader.ReadToEnd();
                streamReader.Close();
                fileStream.Close();
            }
        }

        /// <summary>
        /// A .xsd file replaces the field's schema with the file's text, while a .xml file has its
        /// schema inferred from the document. Both paths rebuild the list and schemaList, and both
        /// write to _xmlField at once rather than waiting for OK.
        /// </summary>
        private void OnAddExistingSchemaClick(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDlg = new Microsoft.Win32.OpenFileDialog();
            openFileDlg.Filter = "All Supported Files (*.xml;*.xsd)|*.xml;*.xsd|XML Document (*.xml)|*.xml|XML Schema File (*.xsd)|*.xsd";
            openFileDlg.Multiselect = false;
            openFileDlg.CheckFileExists = true;
            openFileDlg.CheckPathExists = true;

            bool? result = openFileDlg.ShowDialog();
            if (result.HasValue && result.Value)
            {
                string ext = Path.GetExtension(openFileDlg.FileName);
                //if schema exists as a file
                if (string.Compare(ext, ".xsd", true) == 0)
                {
                    // SchemaURI receives the full schema text read from the file, not the file
                    // path; the list is then rebuilt by parsing it back through GetSchemas.
                    _xmlField.ImportedSchema = true;
                    FileStream fileStream = new FileStream(openFileDlg.FileName, FileMode.Open, FileAccess.Read);
                    StreamReader streamReader = new StreamReader(fileStream);
                    _xmlField.SchemaURI = streamReader.ReadToEnd();

                    XmlSchemaSet schemas = DataBrowserPlugin.GetSchemas(_xmlField, out _isK22003Schema);
                    lstAvailableSchemas.Items.Clear();
                    // Cleared together with the list box so that both are rebuilt with paired
                    // indices.
                    schemaList.Clear();
                    if (schemas.Count >= 1)
                    {
                        //populate availableschemas

                        foreach (XmlSchema schema in schemas.Schemas())
                        {
                            string targetNameSpace = schema.TargetNamespace;
                            if (string.IsNullOrEmpty(targetNameSpace))
                            {
                                targetNameSpace = "TargetNamespace: [empty]";
                            }
                            else
                            {
                                targetNameSpace = "TargetNamespace: " + schema.TargetNamespace;
                            }
                            lstAvailableSchemas.Items.Add(targetNameSpace);
                            schemaList.Add(DataBrowserPlugin.GetSchemaString(schema));
                        }
                    }
                    streamReader.Close();
                    fileStream.Close();
                }
                //if its an xml file
                else if (string.Compare(ext, ".xml", true) == 0)
                {
                    try
                    {
                        _xmlField.ImportedSchema = false;
                        // XmlSchemaInference builds one schema per target namespace found in the
                        // document, so a document that uses two namespaces yields two schemas.
                        XmlReader reader = XmlReader.Create(new StreamReader(openFileDlg.FileName));
                        XmlSchemaInference schemaInf = new XmlSchemaInference();
                        XmlSchemaSet schemaSet = new XmlSchemaSet();

                        schemaInf.InferSchema(reader, schemaSet);
                        schemaSet.Compile();
                        lstAvailableSchemas.Items.Clear();
                        // Clearing comes after inference and compilation, so if either throws, the
                        // previous list, schemaList and field schemas are left as they were.
                        schemaList.Clear();

                        if (schemaSet.Count >= 1)
                        {
                            //populate availableschemas
                            foreach (XmlSchema schema in schemaSet.Schemas())
                            {
                                string targetNameSpace = schema.TargetNamespace;
                                if (string.IsNullOrEmpty(targetNameSpace))
                                {
                                    targetNameSpace = "TargetNamespace: [empty]";
                                }
                                else
                                {
                                    targetNameSpace = "TargetNamespace: " + schema.TargetNamespace;
                                }
                                lstAvailableSchemas.Items.Add(targetNameSpace);
                                schemaList.Add(DataBrowserPlugin.GetSchemaString(schema));                                    
                            }
                        }

                        // A single inferred schema is stored as SchemaURI; two or more go through
                        // AddSchemas.
                        if (schemaList.Count == 1)
                        {
                            _xmlField.SchemaURI = schemaList[0];
                        }
                        else
                        {
                            _xmlField.AddSchemas(schemaList.ToArray());
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// With no schema on the field, the user is asked whether to import one; "No" returns with
        /// the text unchanged. "Yes" shows the schema tab and runs the import dialog, and
        /// generation then runs whether or not a file was picked.
        /// </summary>
        private void OnGenerateSampleXmlClick(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(_xmlField.SchemaURI))
            {
                if (ModalWindowButtonTypes.Yes == SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(ThisWindow.WindowHandle, ModalWindowIconTypes.Warning, SourceCode.Workflow.Plugins.Properties.Resources.MessageBoxTitle_General, SourceCode.Workflow.Plugins.Properties.Resources.ExceptionMessage_NoSchema, new ModalWindowButtonTypes[] { ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No }))
                {
                    tabOptions.SelectedItem = tabItemXmlSchema;

                    OnAddExistingSchemaClick(sender, e);
                }
                else
                {
                    return;
                }
            }

            // GenerateSampleXml returns an empty string after reporting an error, so a failed
            // generation empties the initial value box.
            this.txtInitVal.Text = GenerateSampleXml(_xmlField);
        }

        /// <summary>
        /// Compiles the field's schemas and passes them to XmlSampleGenerator with an empty
        /// qualified name as the root. Any exception is shown to the user through ThisWindow, and
        /// the method then returns an empty string.
        /// </summary>
        private string GenerateSampleXml(XmlField xmlField)
        {
            try
            {
                XmlSchemaSet schemas = DataBrowserPlugin.GetSchemas(xmlField, out _isK22003Schema);

                schemas.Compile();
                XmlQualifiedName rootElement = XmlQualifiedName.Empty;

                XmlSampleGenerator xmlSampleGenerator = new XmlSampleGenerator(schemas, rootElement);

                MemoryStream ms = new MemoryStream();
                // A null encoding makes XmlTextWriter write UTF-8, which the StreamReader below
                // detects when it reads the stream back.
                XmlTextWriter xmlWriter = new XmlTextWriter(ms, null);
                xmlWriter.Formatting = Formatting.Indented;

                xmlSampleGenerator.WriteXml(xmlWriter);

                // The generator leaves the stream position at the end, so without rewinding
                // ReadToEnd would return nothing.
                ms.Position = 0;
                return new StreamReader(ms).ReadToEnd();
            }
            catch (Exception ex)
            {
                SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(ThisWindow.WindowHandle, ModalWindowIconTypes.Error, SourceCode.Workflow.Plugins.Properties.Resources.MessageBoxTitle_General, ex.Message, new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK });
            }

            return string.Empty;
        }

        //saves to an xml file
        private void OnSaveToXmlClick(object sender, RoutedEventArgs e)
        {
            // Writes the current initial value text, not anything stored on the field;
            // FileMode.Create truncates an existing file after the overwrite prompt.
            Microsoft.Win32.SaveFileDialog saveFileDlg = new Microsoft.Win32.SaveFileDialog();
            saveFileDlg.Filter = "XML Document (*.xml)|*.xml|All Files |*.*";
            saveFileDlg.CheckPathExists = true;
            saveFileDlg.OverwritePrompt = true;
            saveFileDlg.DefaultExt = "*.xml";

            bool? result = saveFileDlg.ShowDialog();
            if (result.HasValue && result.Value)
            {
                try
                {
                    FileStream fileStream = new FileStream(saveFileDlg.FileName, FileMode.Create, FileAccess.Write, FileShare.Write);
                    StreamWriter streamWriter = new StreamWriter(fileStream);

                    streamWriter.Write(txtInitVal.Text);
                    streamWriter.Flush();
                    streamWriter.Close();
                    fileStream.Close();
                }
                catch (Exception ex)
                {
                    SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(ThisWindow.WindowHandle, ModalWindowIconTypes.Error, SourceCode.Workflow.Plugins.Properties.Resources.MessageBoxTitle_General, ex.Message, new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK });
                }
            }
        }

        /// <summary>
        /// Limits the name and description editors to ValueTypePart parts and clears their info
        /// messages. It then hooks OK and Cancel on the window reached through Parent.Parent as
        /// IModalWindowCanvas, so this canvas must sit inside a Canvas whose parent implements that
        /// interface.
        /// </summary>
        private void SetControlEventHandlers()
        {
            this.k2txtName.FieldPartFilter = new System.Type[] { typeof(ValueTypePart) };
            this.k2txtName.OverrideInfoMessage = true;
            this.k2txtName.InfoMessage = "";

            this.k2txtDesc.FieldPartFilter = new System.Type[] { typeof(ValueTypePart) };
            this.k2txtDesc.OverrideInfoMessage = true;
            this.k2txtDesc.InfoMessage = "";
            (((Canvas)this.Parent).Parent as IModalWindowCanvas).ModalWindow.OKClicked += new EventHandler<ModalWindowButtonClickEventArgs>(ModalWindow_OKClicked);
            (((Canvas)this.Parent).Parent as IModalWindowCanvas).ModalWindow.CancelClicked += new EventHandler<ModalWindowButtonClickEventArgs>(ModalWindow_CancelClicked);
        }

        /// <summary>
        /// Removing through new delegate instances works because delegates compare equal by target
        /// and method.
        /// </summary>
        private void UnsubscribeButtonEvents()
        {
            if ((((Canvas)this.Parent).Parent as IModalWindowCanvas).ModalWindow != null)
            {
                (((Canvas)this.Parent).Parent as IModalWindowCanvas).ModalWindow.OKClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(ModalWindow_OKClicked);
                (((Canvas)this.Parent).Parent as IModalWindowCanvas).ModalWindow.CancelClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(ModalWindow_CancelClicked);
            }
        }

        /// <summary>
        /// Closes without writing control values to the field; schema changes already written by
        /// the import handler stay on _xmlField.
        /// </summary>
        void ModalWindow_CancelClicked(object sender, ModalWindowButtonClickEventArgs e)
        {
            (((Canvas)this.Parent).Parent as IModalWindowCanvas).ModalWindow.Close();
            UnsubscribeButtonEvents();
        }

        /// <summary>
        /// Sets e.Cancelled to keep the window open whenever validation or adding the field fails.
        /// </summary>
        void ModalWindow_OKClicked(object sender, ModalWindowButtonClickEventArgs e)
        {
            try
            {
                if (ValidateForm())
                {
                    _xmlField.Name = k2txtName.DesignTimeValue;
                    _xmlField.Value = txtInitVal.Text;
                    _xmlField.MetaData = txtXmlMetaData.Text;
                    _xmlField.Hidden = chkXmlHidden.IsChecked.Value;
                    _xmlField.Log = chkXmlKeepLog.IsChecked.Value;
                    // Audit is kept only when logging is on; for example, with Keep Log cleared
                    // and Keep Audit checked, Audit is stored as false.
                    _xmlField.Audit = _xmlField.Log ? chkXmlKeepAudit.IsChecked.Value : false;
                    _xmlField.OnDemand = chkXmlOnDemand.IsChecked.Value;
                    _xmlField.Description = k2txtDesc.DesignTimeValue;
                    _xmlField.Category = this.cboCategory.SelectedItem.ToString();

                    // Activity scope is possible only for a field with an activity owner, either
                    // given to the constructor or as the existing field's Parent; all others get
                    // process scope.
                    if (_activity != null || _xmlField.Parent is Activity)
                    {
                        if (chkXmlScope.IsChecked == true)
                            _xmlField.Scope = FieldScope.Activity;
                        else
                            _xmlField.Scope = FieldScope.Process;
                    }
                    else
                    {
                        _xmlField.Scope = FieldScope.Process;
                    }

                    //only happens if the field is added
                    if (!IsUpdate)
                    {
                        if (this.schemaList.Count == 1)
                        {
                            _xmlField.SchemaURI = schemaList[0];
                        }
                        else if (this.schemaList.Count > 1)
                        {
                            _xmlField.AddSchemas(schemaList.ToArray());
                        }
                        else
                        {
                            _xmlField.SchemaURI = DataBrowserPlugin.GetSchemaString(DataBrowserPlugin.CreateBlankSchema("XmlDocument"));
                        }

                        // An exception from Add is reported as a duplicate name: the error is
                        // shown on the name box, the General tab is selected and the close is
                        // cancelled. The activity owner takes precedence, and with neither owner
                        // the field is not added anywhere.
                        if (this._activity != null)
                        {
                            try
                            {
                                this._activity.XmlFields.Add(_xmlField);
                            }
                            catch (Exception)
                            {
                                this.ThisWindow.ShowK2Error(k2txtName, SourceCode.Workflow.Plugins.Properties.Resources.ExceptionMessage_XmlFieldDuplicateName);
                                tabOptions.SelectedItem = tabItemGeneral;
                                e.Cancelled = true;
                                return;
                            } 
                        }
                        else if (this._process != null)
                        {
                            try
                            {
                                this._process.XmlFields.Add(_xmlField);
                            }
                            catch (Exception)
                            {
                                this.ThisWindow.ShowK2Error(k2txtName, SourceCode.Workflow.Plugins.Properties.Resources.ExceptionMessage_XmlFieldDuplicateName);
                                tabOptions.SelectedItem = tabItemGeneral;
                                e.Cancelled = true;
                                return;
                            } 
                        }
                    }

                    // Runs on every successful OK, for updates as well as new fields.
                    _xmlField.XslDocument = "";

                    // Handlers are removed before Close so the window's buttons no longer reach
                    // this form.
                    UnsubscribeButtonEvents();
                    (((Canvas)this.Parent).Parent as IModalWindowCanvas).ModalWindow.Close();
                }
                else
                {
                    e.Cancelled = true;
                }
            }
            catch (Exception ex)
            {
                // Any other exception cancels the close and is rethrown to whoever raised
                // OKClicked.
                e.Cancelled = true;
                throw ex;
            }
        }

        /// <summary>
        /// Stops at the first failed check and shows it on the name box: empty name, then more than
        /// 128 characters (128 passes, 129 fails), then any character from
        /// Path.GetInvalidFileNameChars. For example, "Order/Data" is rejected because it contains
        /// '/'.
        /// </summary>
        private bool ValidateForm()
        {
            //validate the name
            if (K2Field.IsNullOrEmpty(k2txtName.K2Field))
            {
                ThisWindow.ShowK2Error(k2txtName, SourceCode.Workflow.Plugins.Properties.Resources.ExceptionMessage_XmlFieldEmptyName);
                return false;
            }
            else if (k2txtName.DesignTimeValue.Length > 128)
            {
                ThisWindow.ShowK2Error(k2txtName, string.Format(SourceCode.Workflow.Plugins.Properties.Resources.ExceptionMessage_MaximumCharactersReached, 128));
                return false;
            }
            else if (k2txtName.DesignTimeValue.IndexOfAny(Path.GetInvalidFileNameChars()) > -1)
            {
                ThisWindow.ShowK2Error(k2txtName, SourceCode.Workflow.Plugins.Properties.Resources.ExceptionMessage_InvalidChars);
                return false;
            }
            
            return true;
        }

        #endregion
    }
}
