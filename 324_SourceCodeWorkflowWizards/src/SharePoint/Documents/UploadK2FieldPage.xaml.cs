/*
 * Lets the user choose which workflow field supplies an uploaded document's content, and keeps the
 * wizard definition's current item in step with that choice. The page has two field boxes, one for
 * the upload field and one for a filename node, both created in code and placed into grdMain on
 * every activation. Dropping a part into the upload box calls TogglePageControls, which enables
 * the attachment radios, the repeat checkbox and the filename node to suit that part's type.
 * OnValidate records the result in two flags. OnDeactivate writes the choice back, switching the
 * current item between UploadK2FieldItem and UploadXmlAttItem when the part type needs the other
 * kind, and carries the shared settings across in _tmpItemBase.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

using SourceCode.Framework;
using SourceCode.Workflow.Plugins;
using SourceCode.Workflow.Common;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Design.SharePoint.Documents;

namespace SourceCode.Workflow.Wizards.SharePoint.Documents
{
    /// <summary>
    /// Interaction logic for UploadK2FieldPage.xaml.
    /// </summary>
    public partial class UploadK2FieldPage : WizardFramework.WizardPage
    {
        #region Fields

        /// <summary>
        /// Backing value for PropertyWizard; the getter overwrites it with the base Wizard whenever
        /// that is present.
        /// </summary>
        private WizardFramework.PropertyWizard _propertyWizard = null;
        /// <summary>
        /// Read only by SetK2TextBoxHandles, where a set window takes precedence over the host
        /// window handle.
        /// </summary>
        private Window _controlParentWindow = null;

        private WizardFramework.Localization.ResManager _resMngr = null;
        private Common.WizardData _wizardData = null;

        /// <summary>
        /// These boxes are not declared in the XAML; InitScreenLayout removes them from grdMain and
        /// adds them back on each activation.
        /// </summary>
        private WizardFramework.Controls.K2TextBox _k2txtK2Field = new WizardFramework.Controls.K2TextBox();
        private WizardFramework.Controls.K2TextBox _k2txtFilenameNode = new WizardFramework.Controls.K2TextBox();

        /// <summary>
        /// InitControls makes each button the context browser button of its box, and the enable
        /// toggles switch the filename button together with its box.
        /// </summary>
        private Button _btnCK2Field = new Button();
        private Button _btnCFilenameNode = new Button();

        /// <summary>
        /// Resolved once in the constructor. Its CurrentItem, SelectedItemID and SubActionType are
        /// read and changed by PopulatePage and OnDeactivate.
        /// </summary>
        private DocumentWizardDefinition _documentWizardDefinition = null;
        /// <summary>
        /// Holds the settings common to both item types while OnDeactivate replaces one item type
        /// with the other.
        /// </summary>
        private ItemBase _tmpItemBase = null;
        /// <summary>
        /// Cached cast of CurrentItem, set only when that item is an UploadXmlAttItem.
        /// </summary>
        private UploadXmlAttItem _currentUploadXmlAttItem = null;
        /// <summary>
        /// Both flags start true so IsValidPage passes before the first validation; OnValidate
        /// resets them on every pass.
        /// </summary>
        private bool _validK2Field = true;
        private bool _validFilenameNode = true;

        #endregion

        #region Constructors

        public UploadK2FieldPage(PersistableContainerObject obj, Common.WizardData wizardData) : base(obj)
        {
            // Must run before the handlers below are attached, because chkNodeRepeats, radFileAtt
            // and radPicAtt are elements created by the XAML.
            InitializeComponent();

            // EventItem reads DataObject, so base(obj) must already have set it. If the parent is
            // not a DocumentEvent, the 'as' yields null and reading WizardDefinition throws.
            _documentWizardDefinition = ((Authoring.Event)((Authoring.ExecutableItem)this.EventItem).Parent as DocumentEvent).WizardDefinition as DocumentWizardDefinition;

            this.WizardData = wizardData;

            // The scratch item is created once per page and reused for every type switch.
            _tmpItemBase = new ItemBase(this.EventItem);

            this.PageHelpIndex = "16006";

            this.Loaded += new RoutedEventHandler(UploadK2Field_Loaded);
            // The handler passes back TogglePageControls' result, which is false for part types
            // that method does not handle.
            _k2txtK2Field.AddingFieldPart += new WizardFramework.Controls.AddingPartHandler(k2txtK2Field_AddingFieldPart);
            chkNodeRepeats.Checked += new RoutedEventHandler(chkNodeRepeats_Checked);
            chkNodeRepeats.Unchecked += new RoutedEventHandler(chkNodeRepeats_Unchecked);
            radFileAtt.Checked += new RoutedEventHandler(radFileAtt_Checked);
            radPicAtt.Checked += new RoutedEventHandler(radPicAtt_Checked);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Prefers the base Wizard and caches it. The set value is used only when Wizard is null,
        /// and the getter throws when both are null.
        /// </summary>
        public WizardFramework.PropertyWizard PropertyWizard
        {
            get
            {
                if (_propertyWizard == null && this.Wizard == null)
                {
                    throw new NullReferenceException("PropertyWizard cannot be null.");
                }

                if (this.Wizard != null)
                {
                    _propertyWizard = this.Wizard;
                }

                return _propertyWizard;
            }
            set { _propertyWizard = value; }
        }

        public Window ControlParentWindow
        {
            get { return _controlParentWindow; }
            set { _controlParentWindow = value; }
        }

        public DocumentEvent Event
        {
            get { return this.DataObject as DocumentEvent; }
        }

        /// <summary>
        /// Throws NullReferenceException when DataObject is not a DocumentEvent, since the 'as'
        /// result is dereferenced directly.
        /// </summary>
        public DocumentEventItem EventItem
        {
            get { return (this.DataObject as DocumentEvent).EventItem; }
        }

        /// <summary>
        /// Created on first use and disposed in Dispose.
        /// </summary>
        public WizardFramework.Localization.ResManager ResMngr
        {
            get
            {
                if (_resMngr == null)
                {
                    _resMngr = new WizardFramework.Localization.ResManager("SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource");
                }

                return _resMngr;
            }
        }

        public CultureInfo CI
        {
            get { return CultureInfo.CurrentUICulture; }
        }

        public Common.WizardData WizardData
        {
            get { return _wizardData; }
            set { _wizardData = value; }
        }
        #endregion

        #region OnSetPluginContext

        /// <summary>
        /// InitScreen runs the same two steps again on every activation.
        /// </summary>
        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();

            this.InitializeResources();
            this.SetControlsPluginContext();
        }
        #endregion

        #region OnActivate

        /// <summary>
        /// Rebuilds and repopulates the screen each time, so anything not written back in
        /// OnDeactivate is replaced from CurrentItem. It never refuses activation.
        /// </summary>
        protected override bool OnActivate()
        {
            this.InitScreen();

            return true;
        }
        #endregion

        #region OnValidate

        /// <summary>
        /// Both error markers and flags are cleared first, so an error from an earlier pass does
        /// not survive a corrected entry.
        /// </summary>
        protected override bool OnValidate()
        {
            // Validate k2Field
            this.HideK2Error(_k2txtK2Field);
            _validK2Field = true;

            // Validate filename node
            this.HideK2Error(_k2txtFilenameNode);
            _validFilenameNode = true;

            // Validate CALRELIO Field is filled in
            if (_k2txtK2Field.IsEmpty)
            {
                // Builds the message by putting the label text, with its colons stripped, in place
                // of {0}. For example, a label "Field:" becomes "Field".
                this.ShowK2Error(_k2txtK2Field, SPSharedResources.errorEmptyField.Replace("{0}", Documents.Resources.Resource.lblK2Field.Replace(":", "")));
                _validK2Field = false;
            }
            else if (_validK2Field && _k2txtK2Field.K2Field.Parts[0] is SmartObjectFieldPart)
            {
                SmartObjectFieldPart sop = _k2txtK2Field.K2Field.Parts[0] as SmartObjectFieldPart;

                if (!Validation.StandardValidation.IsValidSmartObjectPropertyType(sop))
                {
                    this.ShowK2Error(_k2txtK2Field, Documents.Resources.Resource.errorInvalidSmartObjectPropertyType);
                    _validK2Field = false;
                }
                else if (!sop.IsList && !Validation.StandardValidation.IsValidSmartObjectItemContent(sop))
                {
                    this.ShowK2Error(_k2txtK2Field, Documents.Resources.Resource.errorInvalidSmartObjectPropertyContent);
                    _validK2Field = false;
                }
            }

            // Validate Filename Node
            if (_k2txtFilenameNode.IsRequired)
            {
                // Filename Node is empty
                if (_k2txtFilenameNode.IsEmpty)
                {
                    this.ShowK2Error(_k2txtFilenameNode, SPSharedResources.errorEmptyField.Replace("{0}", Documents.Resources.Resource.lblFileNameNode.Replace(":", "")));
                    _validFilenameNode = false;

                }
                // XmlFieldPart dropped as Filename /YOu can only use an XML node that appears in the XML Sample
                else if (_k2txtFilenameNode.K2Field.Parts[0].GetType().Equals(typeof(XmlFieldPart)) && (_k2txtFilenameNode.K2Field.Parts[0] as XmlFieldPart).XPath.Length <= 1)
                {
                    this.ShowK2Error(_k2txtFilenameNode, Documents.Resources.Resource.errorUniqueXMLNode);
                    _validFilenameNode = false;
                }
                // FileName Node and File Content Node same field
                else if (_k2txtFilenameNode.K2Field.Parts[0].GetType().Equals(typeof(XmlFieldPart)) &&
                    (_k2txtK2Field.K2Field.Parts[0] as XmlFieldPart).XmlFieldName.Equals((_k2txtFilenameNode.K2Field.Parts[0] as XmlFieldPart).XmlFieldName) &&
                    (_k2txtK2Field.K2Field.Parts[0] as XmlFieldPart).XPath.Equals((_k2txtFilenameNode.K2Field.Parts[0] as XmlFieldPart).XPath)
                    )
                {
                    this.ShowK2Error(_k2txtFilenameNode, Documents.Resources.Resource.errorUniqueXMLNode);
                    _validFilenameNode = false;
                }
            }

            // The result comes from the flags set above, not from the error markers.
            return this.IsValidPage();
        }
        #endregion

        #region OnDeactivate

        /// <summary>
        /// Always returns true. When the upload box is empty, the current item is left untouched.
        /// Otherwise one of four branches, chosen by the part type, writes the choice into
        /// CurrentItem. A branch that needs the other item type saves the shared settings, removes
        /// the old item from its collection at SelectedItemID, and creates and refills a new item.
        /// </summary>
        protected override bool OnDeactivate()
        {
            if (!_k2txtK2Field.IsEmpty)
            {
                // K2Field is not empty so we must be navigating back to this page
                if (_k2txtK2Field.K2Field.Parts[0].GetType().Equals(typeof(DataFieldPart)) ||
                    _k2txtK2Field.K2Field.Parts[0] is SmartObjectFieldPart)
                {
                    if (_documentWizardDefinition.CurrentItem.GetType().Equals(typeof(UploadXmlAttItem)))
                    {
                        // Must run before SubActionType changes, because
                        // SetBaseItemDataFromCurrentItem picks its cast from SubActionType.
                        this.SetBaseItemDataFromCurrentItem();

                        // SelectedItemID indexes the collection of the old item type; after the
                        // removal it is pointed at the last index of the other collection. For
                        // example, with three CALRELIO field items it becomes 2, and with an empty
                        // collection it becomes -1.
                        if (_documentWizardDefinition.SelectedItemID > -1)
                        {
                            this.EventItem.UploadXmlAttColl.Remove(this.EventItem.UploadXmlAttColl[_documentWizardDefinition.SelectedItemID]);
                            _documentWizardDefinition.SelectedItemID = this.EventItem.UploadK2FieldColl.Count - 1;
                        }

                        // SubActionType is set before SetCurrentItemDataFromBaseItem so that
                        // method casts to the new item type.
                        _documentWizardDefinition.SubActionType = SubActionTypes.Document_UploadK2Field;
                        _documentWizardDefinition.CurrentItem = new UploadK2FieldItem(this.EventItem);
                        this.SetCurrentItemDataFromBaseItem();
                    }

                    (_documentWizardDefinition.CurrentItem as UploadK2FieldItem).IsSmartObjectFieldPart = _k2txtK2Field.K2Field.Parts[0] is SmartObjectFieldPart;
                    (_documentWizardDefinition.CurrentItem as UploadK2FieldItem).UploadField = _k2txtK2Field.K2Field;
                }
                else if (Common.Shared.IsInlineFunctionIPSetAttachmentField(_k2txtK2Field.K2Field.Parts[0]))
                {
                    if (_documentWizardDefinition.CurrentItem.GetType().Equals(typeof(UploadK2FieldItem)))
                    {
                        this.SetBaseItemDataFromCurrentItem();

                        if (_documentWizardDefinition.SelectedItemID > -1)
                        {
                            this.EventItem.UploadK2FieldColl.Remove(this.EventItem.UploadK2FieldColl[_documentWizardDefinition.SelectedItemID]);
                            _documentWizardDefinition.SelectedItemID = this.EventItem.UploadXmlAttColl.Count - 1;
                        }

                        _documentWizardDefinition.SubActionType = SubActionTypes.Document_UploadXmlAtt;
                        _documentWizardDefinition.CurrentItem = new UploadXmlAttItem(this.EventItem);
                        this.SetCurrentItemDataFromBaseItem();
                    }

                    _currentUploadXmlAttItem = _documentWizardDefinition.CurrentItem as UploadXmlAttItem;
                    _currentUploadXmlAttItem.IsIPSetAttInlineFuncFieldPart = true;
                    _currentUploadXmlAttItem.UploadAttachmentField = _k2txtK2Field.K2Field.Clone<K2Field>();
                    _currentUploadXmlAttItem.IsXmlNodeIPAttachment = true;
                    _currentUploadXmlAttItem.IsPictureAttachment = false;
                    _currentUploadXmlAttItem.NameListField = new K2Field(this.EventItem);
                }
                    // Validate CALRELIO Field is not XML Sample root node
                else if (Validation.StandardValidation.IsXmlRootNode(_k2txtK2Field.K2Field.Parts[0] as XmlFieldPart))
                {
                    if (_documentWizardDefinition.CurrentItem.GetType().Equals(typeof(UploadXmlAttItem)))
                    {
                        this.SetBaseItemDataFromCurrentItem();

                        if (_documentWizardDefinition.SelectedItemID > -1)
                        {
                            this.EventItem.UploadXmlAttColl.Remove(this.EventItem.UploadXmlAttColl[_documentWizardDefinition.SelectedItemID]);
                            _documentWizardDefinition.SelectedItemID = this.EventItem.UploadK2FieldColl.Count - 1;
                        }

                        _documentWizardDefinition.SubActionType = SubActionTypes.Document_UploadK2Field;
                        _documentWizardDefinition.CurrentItem = new UploadK2FieldItem(this.EventItem);
                        this.SetCurrentItemDataFromBaseItem();
                    }

                    (_documentWizardDefinition.CurrentItem as UploadK2FieldItem).UploadField = _k2txtK2Field.K2Field;
                }
                    // Save in K2FieldCollection - UploadXmlAttItem
                else
                {
                    if (_documentWizardDefinition.CurrentItem.GetType().Equals(typeof(UploadK2FieldItem)))
                    {
                        this.SetBaseItemDataFromCurrentItem();

                        if (_documentWizardDefinition.SelectedItemID > -1)
                        {
                            this.EventItem.UploadK2FieldColl.Remove(this.EventItem.UploadK2FieldColl[_documentWizardDefinition.SelectedItemID]);
                            _documentWizardDefinition.SelectedItemID = this.EventItem.UploadXmlAttColl.Count - 1;
                        }

                        _documentWizardDefinition.SubActionType = SubActionTypes.Document_UploadXmlAtt;
                        _documentWizardDefinition.CurrentItem = new UploadXmlAttItem(this.EventItem);
                        this.SetCurrentItemDataFromBaseItem();
                    }

                    _currentUploadXmlAttItem = _documentWizardDefinition.CurrentItem as UploadXmlAttItem;
                    _currentUploadXmlAttItem.UploadAttachmentField = _k2txtK2Field.K2Field.Clone<K2Field>();
                    // Stores whether the file radio is enabled. TogglePageControls enables it only
                    // when the XML field's schema URI contains the namespace tested there.
                    _currentUploadXmlAttItem.IsXmlNodeIPAttachment = radFileAtt.IsEnabled;
                    // Throws if the picture radio's IsChecked is null; the toggles here only ever
                    // assign true or false.
                    _currentUploadXmlAttItem.IsPictureAttachment = radPicAtt.IsChecked.Value;
                    // An empty filename node yields a field with no parts, which PopulatePage
                    // later reads as the repeat checkbox being off.
                    _currentUploadXmlAttItem.NameListField = _k2txtFilenameNode.K2Field.Clone<K2Field>();
                }
            }

            return true;
        }
        #endregion

        #region Dispose

        /// <summary>
        /// Handlers are detached and owned objects disposed only when disposing. The references are
        /// dropped on both paths.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Removing a freshly created delegate works because delegates compare equal by
                // target and method.
                this.Loaded -= new RoutedEventHandler(UploadK2Field_Loaded);
                if (_k2txtK2Field != null)
                {
                    _k2txtK2Field.AddingFieldPart -= new WizardFramework.Controls.AddingPartHandler(k2txtK2Field_AddingFieldPart);
                }
                if (chkNodeRepeats != null)
                {
                    chkNodeRepeats.Checked -= new RoutedEventHandler(chkNodeRepeats_Checked);
                    chkNodeRepeats.Unchecked -= new RoutedEventHandler(chkNodeRepeats_Unchecked);
                }
                if (radFileAtt != null)
                {
                    radFileAtt.Checked -= new RoutedEventHandler(radFileAtt_Checked);
                }
                if (radPicAtt != null)
                {
                    radPicAtt.Checked -= new RoutedEventHandler(radPicAtt_Checked);
                }

                if (_k2txtFilenameNode != null)
                {
                    _k2txtFilenameNode.Dispose();
                    _k2txtFilenameNode = null;
                }

                if (_k2txtK2Field != null)
                {
                    _k2txtK2Field.Dispose();
                    _k2txtK2Field = null;
                }

                if (_resMngr != null)
                {
                    _resMngr.Dispose();
                }

                if (_tmpItemBase != null)
                {
                    _tmpItemBase.Dispose();
                }
            }

            _resMngr = null;

            _tmpItemBase = null;
            _currentUploadXmlAttItem = null;

            base.Dispose(disposing);
        }
        #endregion

        #region Events

        /// <summary>
        /// The tab order is set here because the two field boxes are added in code after the XAML
        /// loads.
        /// </summary>
        void UploadK2Field_Loaded(object sender, RoutedEventArgs e)
        {
            _k2txtK2Field.Focus();
            _k2txtK2Field.SelectAll();

            _k2txtK2Field.TabIndex = 0;
            chkNodeRepeats.TabIndex = 1;
            radFileAtt.TabIndex = 2;
            radPicAtt.TabIndex = 3;
            _k2txtFilenameNode.TabIndex = 4;
        }

        /// <summary>
        /// Its result is TogglePageControls' result for the dropped part.
        /// </summary>
        bool k2txtK2Field_AddingFieldPart(object sender, Authoring.K2FieldPart part)
        {
            return this.TogglePageControls(part);
        }
        
        void chkNodeRepeats_Checked(object sender, RoutedEventArgs e)
        {
            this.ToggleFilenameNodeControls(true);
        }

        void chkNodeRepeats_Unchecked(object sender, RoutedEventArgs e)
        {
            this.ToggleFilenameNodeControls(false);
        }

        /// <summary>
        /// Checking the file radio also unchecks and locks the repeat checkbox, whose Unchecked
        /// handler would otherwise be the way to switch the filename node off.
        /// </summary>
        void radFileAtt_Checked(object sender, RoutedEventArgs e)
        {
            // Setting file attachment as the file attachment method
            // So disable all the controls releated to the Filename node
            this.ToggleFilenameNodeControls(false);

            chkNodeRepeats.IsChecked = false;
            chkNodeRepeats.IsEnabled = false;
        }

        /// <summary>
        /// Only the checkbox is re-enabled; the filename node stays off until the checkbox is
        /// checked.
        /// </summary>
        void radPicAtt_Checked(object sender, RoutedEventArgs e)
        {
            chkNodeRepeats.IsEnabled = true;
        }
        #endregion

        #region Methods

        #region InitScreen

        /// <summary>
        /// WPF throws when an element that already has a parent is added again, so both boxes and
        /// their buttons are removed before being re-added on each activation.
        /// </summary>
        internal void InitScreenLayout()
        {
            // Remove all the controls on the grid.
            if (grdMain.Children.Contains(_k2txtK2Field))
            {
                grdMain.Children.Remove(_k2txtK2Field);
                grdMain.Children.Remove(_btnCK2Field);
            }
            // Remove all the controls on the grid.
            if (grdMain.Children.Contains(_k2txtFilenameNode))
            {
                grdMain.Children.Remove(_k2txtFilenameNode);
                grdMain.Children.Remove(_btnCFilenameNode);
            }

            // Add row q with all the controls
            Grid.SetColumn(_k2txtK2Field, 1);
            grdMain.Children.Add(_k2txtK2Field);
            // The upload box and its button get no row, so they stay in row 0. The filename node
            // pair goes to row 8.
            Grid.SetColumn(_btnCK2Field, 3);
            grdMain.Children.Add(_btnCK2Field);
            _btnCK2Field.Style = this.FindResource("K2ContextBrowserButtonStyle") as Style;

            // Add row q with all the controls
            Grid.SetColumn(_k2txtFilenameNode, 1);
            Grid.SetRow(_k2txtFilenameNode, 8);
            grdMain.Children.Add(_k2txtFilenameNode);
            Grid.SetColumn(_btnCFilenameNode, 3);
            Grid.SetRow(_btnCFilenameNode, 8);
            grdMain.Children.Add(_btnCFilenameNode);
            _btnCFilenameNode.Style = this.FindResource("K2ContextBrowserButtonStyle") as Style;


            // All options start disabled. PopulatePage or a later drop re-enables what the
            // selected part allows.
            this.DisableControls();
        }

        /// <summary>
        /// Each box gets a fresh empty field bound to the event item, so PopulatePage must run
        /// afterwards to show stored values.
        /// </summary>
        internal void InitControls()
        {
            _k2txtK2Field.ContextBrowserButton = _btnCK2Field;
            _k2txtK2Field.SingleField = true;
            _k2txtK2Field.AllowUserInput = false;
            _k2txtK2Field.K2Field = new K2Field(this.EventItem);

            _k2txtFilenameNode.ContextBrowserButton = _btnCFilenameNode;
            _k2txtFilenameNode.SingleField = true;
            _k2txtFilenameNode.AllowUserInput = false;
            _k2txtFilenameNode.K2Field = new K2Field(this.EventItem);

            Common.Shared.SetK2TextboxProperties(_k2txtK2Field, true);
            // Unlike the upload box, the filename node is configured with a filter limited to
            // smart object and XML field parts.
            Common.Shared.SetK2TextboxProperties(_k2txtFilenameNode, false, Common.FieldFilters.SOAndXMLFieldParts);
        }

        /// <summary>
        /// For an UploadK2FieldItem, only the upload field is restored and the options stay
        /// disabled. For an XML attachment item with a stored field, the option controls are
        /// rebuilt from that field's first part before the stored values are applied.
        /// </summary>
        internal void PopulatePage()
        {
            if (_documentWizardDefinition.CurrentItem.GetType().Equals(typeof(UploadK2FieldItem)))
            {
                _k2txtK2Field.K2Field = (_documentWizardDefinition.CurrentItem as UploadK2FieldItem).UploadField;
            }
            else
            {
                _currentUploadXmlAttItem = _documentWizardDefinition.CurrentItem as UploadXmlAttItem;

                if (_currentUploadXmlAttItem != null && _currentUploadXmlAttItem.UploadAttachmentField.Parts.Count > 0)
                {
                    // Runs before the stored values are applied, because TogglePageControls resets
                    // the radios and the checkbox.
                    this.TogglePageControls(_currentUploadXmlAttItem.UploadAttachmentField.Parts[0]);
                    _k2txtK2Field.K2Field = _currentUploadXmlAttItem.UploadAttachmentField;
                    // The picture choice is restored only when the radios are enabled, which is
                    // the schema-namespace case.
                    if (radFileAtt.IsEnabled)
                    {
                        radPicAtt.IsChecked = _currentUploadXmlAttItem.IsPictureAttachment;
                    }

                    chkNodeRepeats.IsChecked = (_currentUploadXmlAttItem.NameListField.Parts.Count > 0) ? true : false;
                    // The argument always equals the checkbox state. For example, picture checked
                    // with repeats checked gives true, and any case with repeats unchecked gives
                    // false.
                    this.ToggleFilenameNodeControls((radPicAtt.IsChecked.Value && chkNodeRepeats.IsChecked.Value) ? true : chkNodeRepeats.IsChecked.Value);
                    // Assigned after the toggle, because a false toggle clears the parts of
                    // whatever field the box holds at that moment. Here that is still the empty
                    // field from InitControls.
                    _k2txtFilenameNode.K2Field = _currentUploadXmlAttItem.NameListField;
                }
            }
        }
        #endregion

        #region TogglePageControls

        /// <summary>
        /// Dispatches on the exact runtime type, so subclasses of the listed part types fall
        /// through to the inline-function check. Returns true for every type it handles and false
        /// otherwise.
        /// </summary>
        internal bool TogglePageControls(Authoring.K2FieldPart droppedPart)
        {
            if (droppedPart.GetType().Equals(typeof(XmlFieldPart)))
            {
                XmlFieldPart xfp = droppedPart as XmlFieldPart;

                if (Validation.StandardValidation.IsXmlRootNode(xfp))
                {
                    this.DisableControls();
                }
                else
                {
                    Authoring.XmlField xmlfield = null;
                    // Enum.Parse throws ArgumentException when Scope is not a member name. A
                    // Process scope reads the process XML fields; any other scope reads the
                    // activity's fields.
                    K2FieldScopeTypes scope = (K2FieldScopeTypes)Enum.Parse(typeof(K2FieldScopeTypes), xfp.Scope);

                    // Resets every option before enabling the subset that fits this XML field.
                    this.DisableControls();
                    if (scope == K2FieldScopeTypes.Process)
                    {
                        xmlfield = this.EventItem.Event.Activity.Process.XmlFields[xfp.XmlFieldName];
                    }
                    else
                    {
                        xmlfield = this.EventItem.Event.Activity.XmlFields[xfp.XmlFieldName];
                    }

                    #region InfoPath Schema

                    // With the tested namespace in the schema URI, both radios are enabled, the
                    // file radio is checked and the filename node is switched off.
                    if (xmlfield.SchemaURI.Contains("http://schemas.microsoft.com/office/infopath/2003"))
                    {
                        // XmlNodeAttachement - InfoPath Schema
                        this.ToggleRadioButtons(true);
                        this.ToggleFilenameNodeControls(false);
                    }
                    #endregion

                    #region XmlSchema

                    else
                    {
                        // FileAttachment - XmlSchema
                        chkNodeRepeats.IsEnabled = true;
                        this.ToggleRadioButtons(false);
                        this.ToggleFilenameNodeControls((bool)chkNodeRepeats.IsChecked);
                    }
                    #endregion
                }

                return true;
            }
            else if (droppedPart.GetType().Equals(typeof(Design.DataFieldPart)))
            {
                // Data fields take the whole value, so none of the attachment options apply.
                this.DisableControls();

                return true;
            }
            else if (droppedPart.GetType().Equals(typeof(Design.SmartObjectFieldPart)) || droppedPart.GetType().Equals(typeof(Design.ComplexTypeReferenceFieldPart)))
            {
                this.DisableControls();

                return true;
            }
            else
            {
                // DisableControls is not called on this path, so the checkbox keeps whatever
                // enabled state it had before.
                if (Common.Shared.IsInlineFunctionIPSetAttachmentField(droppedPart))
                {
                    this.ToggleRadioButtons(false);
                    this.ToggleFilenameNodeControls(false);

                    return true;
                }
            }

            return false;
        }
        #endregion

        #region ToggleRadioButtons

        internal void ToggleRadioButtons(bool isEnabled)
        {
            radFileAtt.IsEnabled = isEnabled;
            radPicAtt.IsEnabled = isEnabled;
            // The file radio is checked whether or not the radios are enabled. Its Checked handler
            // runs only when the radio was not already checked.
            radFileAtt.IsChecked = true;
        }
        #endregion

        #region ToggleFileNameNodeControls

        /// <summary>
        /// Disabling also clears the node's text and field parts. IsRequired follows the enabled
        /// state, which is what OnValidate checks.
        /// </summary>
        internal void ToggleFilenameNodeControls(bool isEnabled)
        {
            if (!isEnabled)
            {
                _k2txtFilenameNode.Clear();
                _k2txtFilenameNode.K2Field.Parts.Clear();
            }

            _k2txtFilenameNode.IsRequired = isEnabled;

            _k2txtFilenameNode.IsEnabled = isEnabled;
            _btnCFilenameNode.IsEnabled = isEnabled;
        }
        #endregion

        #region DisableControls

        /// <summary>
        /// Resets the options to their defaults and locks them, leaving the upload box unchanged.
        /// Unchecking a checked checkbox raises its Unchecked handler, which switches the filename
        /// node off.
        /// </summary>
        internal void DisableControls()
        {
            chkNodeRepeats.IsChecked = false;
            radFileAtt.IsChecked = true;
            _k2txtFilenameNode.Clear();

            chkNodeRepeats.IsEnabled = false;
            radFileAtt.IsEnabled = false;
            radPicAtt.IsEnabled = false;
            _k2txtFilenameNode.IsEnabled = false;
            _btnCFilenameNode.IsEnabled = false;
        }
        #endregion

        #region SetBaseItemDataFromCurrentItem

        /// <summary>
        /// Stores the current item's data in a temporary Item base object
        /// so that we can quickly transfer the data between different types of items
        /// without losing the basic data.
        /// </summary>
        internal void SetBaseItemDataFromCurrentItem()
        {
            // Branches on SubActionType rather than the runtime type of CurrentItem, so the two
            // must agree. A mismatch makes the cast null and the first property read throw.
            if (_documentWizardDefinition.SubActionType.Equals(SubActionTypes.Document_UploadK2Field))
            {
                UploadK2FieldItem uploadK2FieldItem = _documentWizardDefinition.CurrentItem as UploadK2FieldItem;

                _tmpItemBase.SPSUrl = uploadK2FieldItem.SPSUrl.Clone<K2Field>();
                _tmpItemBase.DocumentLibrary = uploadK2FieldItem.DocumentLibrary.Clone<K2Field>();
                _tmpItemBase.DocLibFolder = uploadK2FieldItem.DocLibFolder.Clone<K2Field>();
                _tmpItemBase.ContentType = uploadK2FieldItem.ContentType.Clone<K2Field>();
                _tmpItemBase.DocumentName = uploadK2FieldItem.DocumentName.Clone<K2Field>();
                // The flags and the name string are assigned directly, while every field-valued
                // setting goes through Clone.
                _tmpItemBase.OverwriteDoc = uploadK2FieldItem.OverwriteDoc;
                _tmpItemBase.PartOfProcess = uploadK2FieldItem.PartOfProcess;
                _tmpItemBase.ProcessField = uploadK2FieldItem.ProcessField.Clone<K2Field>();
                _tmpItemBase.ProcessFieldName = uploadK2FieldItem.ProcessFieldName;
                _tmpItemBase.MetaDataDetail = uploadK2FieldItem.MetaDataDetail.Clone<K2Field>();
            }
            else
            {
                UploadXmlAttItem uploadXmlAttItem = _documentWizardDefinition.CurrentItem as UploadXmlAttItem;

                _tmpItemBase.SPSUrl = uploadXmlAttItem.SPSUrl.Clone<K2Field>();
                _tmpItemBase.DocumentLibrary = uploadXmlAttItem.DocumentLibrary.Clone<K2Field>();
                _tmpItemBase.DocLibFolder = uploadXmlAttItem.DocLibFolder.Clone<K2Field>();
                _tmpItemBase.ContentType = uploadXmlAttItem.ContentType.Clone<K2Field>();
                _tmpItemBase.DocumentName = uploadXmlAttItem.DocumentName.Clone<K2Field>();
                _tmpItemBase.OverwriteDoc = uploadXmlAttItem.OverwriteDoc;
                _tmpItemBase.PartOfProcess = uploadXmlAttItem.PartOfProcess;
                _tmpItemBase.ProcessField = uploadXmlAttItem.ProcessField.Clone<K2Field>();
                _tmpItemBase.ProcessFieldName = uploadXmlAttItem.ProcessFieldName;
                _tmpItemBase.MetaDataDetail = uploadXmlAttItem.MetaDataDetail.Clone<K2Field>();
            }
        }
        #endregion

        #region SetCurrentItemDataFromBaseItem

        /// <summary>
        /// Sets the current item's data from a temporary item base object
        /// after the object has already stored the data of a previous item.
        /// </summary>
        internal void SetCurrentItemDataFromBaseItem()
        {
            // Called after SubActionType and CurrentItem have been switched, so this branch fills
            // the newly created item.
            if (_documentWizardDefinition.SubActionType.Equals(SubActionTypes.Document_UploadK2Field))
            {
                UploadK2FieldItem uploadK2FieldItem = _documentWizardDefinition.CurrentItem as UploadK2FieldItem;

                uploadK2FieldItem.SPSUrl = _tmpItemBase.SPSUrl.Clone<K2Field>();
                uploadK2FieldItem.DocumentLibrary = _tmpItemBase.DocumentLibrary.Clone<K2Field>();
                uploadK2FieldItem.DocLibFolder = _tmpItemBase.DocLibFolder.Clone<K2Field>();
                uploadK2FieldItem.ContentType = _tmpItemBase.ContentType.Clone<K2Field>();
                uploadK2FieldItem.DocumentName = _tmpItemBase.DocumentName.Clone<K2Field>();
                uploadK2FieldItem.OverwriteDoc = _tmpItemBase.OverwriteDoc;
                uploadK2FieldItem.PartOfProcess = _tmpItemBase.PartOfProcess;
                uploadK2FieldItem.ProcessField = _tmpItemBase.ProcessField.Clone<K2Field>();
                uploadK2FieldItem.ProcessFieldName = _tmpItemBase.ProcessFieldName;
                uploadK2FieldItem.MetaDataDetail = _tmpItemBase.MetaDataDetail.Clone<K2Field>();
            }
            else
            {
                UploadXmlAttItem uploadXmlAttItem = _documentWizardDefinition.CurrentItem as UploadXmlAttItem;

                uploadXmlAttItem.SPSUrl = _tmpItemBase.SPSUrl.Clone<K2Field>();
                uploadXmlAttItem.DocumentLibrary = _tmpItemBase.DocumentLibrary.Clone<K2Field>();
                uploadXmlAttItem.DocLibFolder = _tmpItemBase.DocLibFolder.Clone<K2Field>();
                uploadXmlAttItem.ContentType = _tmpItemBase.ContentType.Clone<K2Field>();
                uploadXmlAttItem.DocumentName = _tmpItemBase.DocumentName.Clone<K2Field>();
                uploadXmlAttItem.OverwriteDoc = _tmpItemBase.OverwriteDoc;
                uploadXmlAttItem.PartOfProcess = _tmpItemBase.PartOfProcess;
                uploadXmlAttItem.ProcessField = _tmpItemBase.ProcessField.Clone<K2Field>();
                uploadXmlAttItem.ProcessFieldName = _tmpItemBase.ProcessFieldName;
                uploadXmlAttItem.MetaDataDetail = _tmpItemBase.MetaDataDetail.Clone<K2Field>();
            }
        }
        #endregion

        #region IsValidPage

        internal bool IsValidPage()
        {
            // True only when both the upload field and the filename node passed their last
            // validation.
            return _validK2Field && _validFilenameNode;
        }
        #endregion

        #region InitScreen

        /// <summary>
        /// InitControls must come before PopulatePage, since it resets both boxes to empty fields.
        /// InitScreenLayout's DisableControls also runs before PopulatePage re-enables options.
        /// </summary>
        internal void InitScreen()
        {
            this.InitializeResources();
            this.SetControlsPluginContext();

            this.InitScreenLayout();
            this.InitControls();
            this.PopulatePage();
        }
        #endregion

        #region InitializeResources

        internal void InitializeResources()
        {
            // Fills the page's localized text from the lazily created resource manager.
            this.ResMngr.InitializeResources(this);
        }
        #endregion

        #region SetControlsPluginContext

        void SetControlsPluginContext()
        {
            if (this.PropertyWizard != null)
            {
                // Both field boxes get a context service from the same property wizard.
                Common.Shared.AddContextService(_k2txtK2Field, this.PropertyWizard);
                Common.Shared.AddContextService(_k2txtFilenameNode, this.PropertyWizard);
            }
        }
        #endregion

        #region SetK2TextBoxHandles

        void SetK2TextBoxHandles()
        {
            // A set ControlParentWindow wins. Otherwise the host's window handle is used when a
            // host exists, and nothing is set when neither is available.
            if (this.ControlParentWindow == null)
            {
                if (this.PropertyWizard.Host != null)
                {
                    IntPtr h = this.PropertyWizard.Host.WindowHandle;
                    _k2txtK2Field.ParentWindowHandle = this.PropertyWizard.Host.WindowHandle;
                    _k2txtFilenameNode.ParentWindowHandle = this.PropertyWizard.Host.WindowHandle;
                }
            }
            else
            {
                _k2txtK2Field.ParentWindow = this.ControlParentWindow;
                _k2txtFilenameNode.ParentWindow = this.ControlParentWindow;
            }
        }
        #endregion

        #endregion
    }
}
