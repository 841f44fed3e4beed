using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using spResources = SourceCode.Workflow.Wizards.SharePoint.SPSharedResources;
using resResources = SourceCode.Workflow.Wizards.SharePoint.Controls.Resources;
using SourceCode.Workflow.Wizards.Validation;
using SourceCode.Workflow.Common;

namespace SourceCode.Workflow.Wizards.SharePoint.Shared.ControlContent
{
    /// <summary>
    /// Interaction logic for SingleTextBox.xaml
    /// </summary>
    public partial class SingleTextBox
    {
        #region Private Variables

        private IWizardHostService _wizardHost;
        /// <summary>
        /// The textbox and the button are built in code rather than in XAML. They are placed into
        /// grdMain in OnInitialized and in the Loaded handler.
        /// </summary>
        private K2TextBox _k2txtSingleValue = new K2TextBox();
        private Button _btnSingleValue = new Button();
        private string _spType = "";
        private bool _allowXMLFields;
        private bool _allowWorkflowContextFields = true;
        private bool _allowBlankValue;
        private bool _showContextButton = true;
        /// <summary>
        /// Any disables the scope check in OnValidate.
        /// </summary>
        private SourceCode.Workflow.Common.K2FieldScopeTypes _validFieldScopeType = SourceCode.Workflow.Common.K2FieldScopeTypes.Any;
        private Process _currentProcessForProcessFieldNameValidation;
        private Activity _currentActivityForActivityFieldNameValidation;
        private Window _controlParentWindow;
        #endregion

        #region Public Properties
        public K2TextBox K2TextBox
        {
            get { return _k2txtSingleValue; }
        }
        public K2Field ReturnValue
        {
            // This is the textbox's working clone, not the field passed to the constructor.
            get { return _k2txtSingleValue.K2Field; }
        }
        /// <summary>
        /// Shows the K2 context button
        /// </summary>
        public bool ShowContextButton
        {
            get { return _showContextButton; }
            // Only the Loaded handler reads this to add the button, so the setter has to run
            // before the page loads.
            set { _showContextButton = value; }
        }
        /// <summary>
        /// The valid scope to allow when AllowWorkflowContextFields is false of the user chosen field
        /// </summary>
        public SourceCode.Workflow.Common.K2FieldScopeTypes ValidFieldScopeType
        {
            get { return _validFieldScopeType; }
            // Any value other than Any requires the first part's scope to match exactly.
            set { _validFieldScopeType = value; }
        }
        /// <summary>
        /// Allow the usage of the Workflow Context Fields when selecting user fields
        /// </summary>
        public bool AllowWorkflowContextFields
        {
            get { return _allowWorkflowContextFields; }
            set { _allowWorkflowContextFields = value; }
        }
        /// <summary>
        /// To validate that the process Data fields do not duplicated an already chosen field'
        /// </summary>
        public Process CurrentProcessForProcessFieldNameValidation
        {
            get { return _currentProcessForProcessFieldNameValidation; }
            set { _currentProcessForProcessFieldNameValidation = value; }
        }
        /// <summary>
        /// To validate that the activity Data fields do not duplicated an already chosen field'
        /// </summary>
        public Activity CurrentActivityForActivityFieldNameValidation
        {
            get { return _currentActivityForActivityFieldNameValidation; }
            set { _currentActivityForActivityFieldNameValidation = value; }
        }
        /// <summary>
        /// The window being used to display the control.  This is required to support both Windows and WPF base OutlookK2 plugin
        /// </summary>
        public System.Windows.Window ControlParentWindow
        {
            get { return _controlParentWindow; }
            set { _controlParentWindow = value; }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Create a wizard page to be used where a single textbox is used to set a path to a SharePoint field e.g. Read unread status in a list item
        /// </summary>
        /// <param name="wizardHost">The wizard hosting service</param>
        /// <param name="singleValue">The single field to populate</param>
        /// <param name="spType">The relevant SharePoint field type that this control is to retrieve</param>
        public SingleTextBox(IWizardHostService wizardHost, K2Field singleValue, string textBoxHeading, bool singleField, bool allowUserInput, bool allowXMLFields, Type[] fieldPartFilter, string spType)
        {
            //Store WizardHost
            _wizardHost = wizardHost;

            //store spType
            _spType = spType;

            //Set AllowXMLFields
            _allowXMLFields = allowXMLFields;
            
            //Get the relevant help context for wizard page
            if (_wizardHost.CurrentWizard is SharePoint.ListItems.ListItemWizard || wizardHost.CurrentWizard is SharePoint.ListItems.ListItemPropertyWizard)
            {
                // Each wizard shares one help topic with its property wizard. Any wizard not
                // listed falls back to the final else branch. PageHelpIndex is set before
                // InitializeComponent, so it is already in place when the page is built.
                PageHelpIndex = "15020";
            }
            else if (_wizardHost.CurrentWizard is SharePoint.Documents.DocumentWizard || wizardHost.CurrentWizard is SharePoint.Documents.DocumentPropertyWizard)
            {
                PageHelpIndex = "16042";
            }
            else if (_wizardHost.CurrentWizard is SharePoint.ListsAndLibraries.ListAndLibraryWizard || wizardHost.CurrentWizard is SharePoint.ListsAndLibraries.ListAndLibraryPropertyWizard)
            {
                PageHelpIndex = "14006";
            }
            else if (_wizardHost.CurrentWizard is SharePoint.Search.SearchWizard || wizardHost.CurrentWizard is SharePoint.Search.SearchPropertyWizard)
            {
                PageHelpIndex = "19006";
            }
            else if (_wizardHost.CurrentWizard is SharePoint.SitesAndWorkspaces.SitesWizard || wizardHost.CurrentWizard is SharePoint.SitesAndWorkspaces.SitesPropertyWizard)
            {
                PageHelpIndex = "13009";
            }
            else if (_wizardHost.CurrentWizard is SharePoint.WorkflowIntegration.Process.WorkflowIntegrationWizard || wizardHost.CurrentWizard is SharePoint.WorkflowIntegration.Process.WorkflowIntegrationPropertyWizard)
            {
                PageHelpIndex = "18010";
            }
            else if (_wizardHost.CurrentWizard is SharePoint.RecordsManagement.RecordsManagementWizard || wizardHost.CurrentWizard is SharePoint.RecordsManagement.RecordsManagementPropertyWizard)
            {
                PageHelpIndex = "17020";
            }
            else if (_wizardHost.CurrentWizard is SharePoint.PeopleAndGroups.UserManagementWizard || wizardHost.CurrentWizard is SharePoint.PeopleAndGroups.UserManagementPropertyWizard)
            {
                PageHelpIndex = "21034";
            }
            else if (_wizardHost.CurrentWizard is SharePoint.Publishing.PublishingServerEventWizard || wizardHost.CurrentWizard is SharePoint.Publishing.PublishingServerEventItemPropertyWizard)
            {
                PageHelpIndex = "20031";
            }
            else
            {
                PageHelpIndex = "58001";
            }

            // InitializeComponent creates txbHeading and grdMain. The heading text below, and the
            // grid work in OnInitialized, depend on it having run first.
            InitializeComponent();

            txbHeading.Text = textBoxHeading;

            //Set properties of control
            _k2txtSingleValue.SingleField = singleField;

            _k2txtSingleValue.AddingFieldPart += new AddingPartHandler(Textbox_AddingFieldPart);
            // No setter can run before the constructor returns, so ShowContextButton still holds
            // its initial true here and the part filter is always applied.
            if (ShowContextButton)
            {
                _k2txtSingleValue.FieldPartFilter = fieldPartFilter;
            }
            _k2txtSingleValue.AllowUserInput = allowUserInput;

            //populate contextbrowser
            _k2txtSingleValue.K2Field = singleValue.Clone<K2Field>();
        }
        //overloaded constructor to allow you to supply whether allowing blank/empty strings or not
        public SingleTextBox(IWizardHostService wizardHost, K2Field singleValue, string textBoxHeading, bool singleField, bool allowUserInput, bool allowXMLFields, Type[] fieldPartFilter, string spType, bool allowBlankValue)
            : this(wizardHost, singleValue, textBoxHeading, singleField, allowUserInput, allowXMLFields, fieldPartFilter, spType)
        {
            // This is set after the chained constructor has run. Nothing in that constructor reads
            // _allowBlankValue, so the order is harmless.
            _allowBlankValue = allowBlankValue;
        }
        #endregion

        #region Methods

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Row 2 is the Auto row under the heading, and row 1 is a fixed 5 pixel gap. The
            // context button goes into column 2 of the same row, after the 5 pixel gap column.
            Grid.SetRow(_k2txtSingleValue, 2);
            grdMain.Children.Add(_k2txtSingleValue);

            // Anything that needs the wizard host's service provider or the parent window waits
            // for Loaded.
            Loaded += new System.Windows.RoutedEventHandler(SingleTextBox_Loaded);
        }

        protected override bool OnValidate()
        {
            // A field with no parts returns from the block below. Every check after it can
            // therefore read Parts[0].
            int parts = _k2txtSingleValue.K2Field.Parts.Count;

            //Check for valid part count
            //Check whether blank is a valid option
            if (parts.Equals(0))
            {
                // Only an empty field is accepted here, and it skips all later checks, including
                // HideK2Error.
                if (_allowBlankValue)
                {
                    return true;
                }
                else
                {
                    ShowK2Error(_k2txtSingleValue, resResources.Resource.errorInvalidValue);
                    return false;
                }
            }

            // A first part that is a plain value with an empty design time value is rejected even
            // when _allowBlankValue is true. Only a field with no parts at all counts as blank.
            if (_k2txtSingleValue.K2Field.Parts[0].IsValueTypePart() && ((K2FieldPart)_k2txtSingleValue.K2Field).DesignTimeValue.Equals(""))
            {
                ShowK2Error(_k2txtSingleValue, resResources.Resource.errorInvalidValue);
                return false;
            }

            // Both branches look only at the first part. With XML fields allowed, an XmlFieldPart
            // is rejected when its XPath is longer than one character. With them disallowed, it is
            // rejected when its XPath is one character or less. Other part types pass this check
            // either way.
            if (_allowXMLFields)
            {
                //Check for valid xml field part
                if (_k2txtSingleValue.K2Field.Parts[0].GetType().Equals(typeof(XmlFieldPart)) && (_k2txtSingleValue.K2Field.Parts[0] as XmlFieldPart).XPath.Length > 1)
                {
                    ShowK2Error(_k2txtSingleValue, resResources.Resource.errorXmlFieldNode);
                    return false;
                }
            }
            else
            {
                //Check for valid xml field part - When not allowed not allow any xmlfields at all
                if (_k2txtSingleValue.K2Field.Parts[0].GetType().Equals(typeof(XmlFieldPart)) && (_k2txtSingleValue.K2Field.Parts[0] as XmlFieldPart).XPath.Length <= 1)
                {
                    ShowK2Error(_k2txtSingleValue, resResources.Resource.errorXmlField);
                    return false;
                }
            }

            //Check type specifics for fields
            switch (_spType.ToUpper())
            {
                case "NUMBER":
                    //Ensure a single sp type is supplied for any smartobject parts OR Ensure the data field values are of valid number types
                    foreach (K2FieldPart part in _k2txtSingleValue.K2Field.Parts)
                    {
                        //Steps for a SmartObject Field
                        if (part.GetType().Equals(typeof(SmartObjectFieldPart)))
                        {
                            //It MUST return 1 field
                            List<Return> sOProperties = (part as SmartObjectFieldPart).GetSelectedReturn;
                            // More than one selected return is rejected, because the SharePoint
                            // field can take only one value.
                            if (sOProperties.Count > 1)
                            {
                                ShowK2Error(_k2txtSingleValue, spResources.errorInvalidSOPropCount);
                                return false;
                            }
                            //the property type has to be a number type
                            if (!sOProperties[0].Type.ToUpper().Equals("NUMBER") && !sOProperties[0].Type.ToUpper().Equals("AUTONUMBER"))
                            {
                                ShowK2Error(_k2txtSingleValue, spResources.errorInvalidSOPropNumericType);
                                return false;
                            }
                            //the type of number cannot be guaranteed at runtime so look only for Number and Auto Number return types, and pass if true
                            //This is also required due to the type mapping list having numbers mapped to areas where they work for fields in SharePoint
                        }
                        else //Steps for data field, check the valuetype property and the value of the designtimevalue
                        {
                            bool valid = true;
                            // A part typed as object or string, or with no type, cannot be judged
                            // by its type. It is judged by its design time value instead.
                            if (part.ValueType != null && part.ValueType != typeof(object) && part.ValueType != typeof(string))
                            {
                                // The full type name is matched as a string. For example,
                                // System.Int32 passes and System.Boolean falls to default and
                                // fails.
                                switch (part.ValueType.ToString())
                                {
                                    case "System.Byte":
                                        valid = true;
                                        break;
                                    case "System.Decimal":
                                        valid = true;
                                        break;
                                    case "System.Double":
                                        valid = true;
                                        break;
                                    case "System.Int16":
                                        valid = true;
                                        break;
                                    case "System.Int32":
                                        valid = true;
                                        break;
                                    case "System.Int64":
                                        valid = true;
                                        break;
                                    case "System.SByte":
                                        valid = true;
                                        break;
                                    case "System.Single":
                                        valid = true;
                                        break;
                                    case "System.UInt16":
                                        valid = true;
                                        break;
                                    case "System.UInt32":
                                        valid = true;
                                        break;
                                    case "System.UInt64":
                                        valid = true;
                                        break;
                                    default:
                                        valid = false;
                                        break;
                                }
                            }
                            else if (!part.DesignTimeValue.Equals("") && !StandardValidation.IsNumber(part.DesignTimeValue))  //An empty string must pass because of non specified fields in wizards
                            {
                                valid = false;
                            }

                            if (!valid)
                            {
                                ShowK2Error(_k2txtSingleValue, spResources.errorSupplyNumericValue);
                                return false;
                            }
                        }
                    }
                    break;

                // CURRENCY follows the same steps as NUMBER. It also accepts a DECIMAL SmartObject
                // property. For data fields it does not list System.Byte or System.Single, so
                // those fall to default and fail.
                case "CURRENCY":
                    //Ensure a single sp type is supplied for any smartobject parts OR Ensure the data field values are of valid number types
                    foreach (K2FieldPart part in _k2txtSingleValue.K2Field.Parts)
                    {
                        //Steps for a SmartObject Field
                        if (part.GetType().Equals(typeof(SmartObjectFieldPart)))
                        {
                            //It MUST return 1 field
                            List<Return> sOProperties = (part as SmartObjectFieldPart).GetSelectedReturn;
                            if (sOProperties.Count > 1)
                            {
                                ShowK2Error(_k2txtSingleValue, spResources.errorInvalidSOPropCount);
                                return false;
                            }
                            //the property type has to be a number type
                            if (!sOProperties[0].Type.ToUpper().Equals("NUMBER") && !sOProperties[0].Type.ToUpper().Equals("AUTONUMBER") && !sOProperties[0].Type.ToUpper().Equals("DECIMAL"))
                            {
                                ShowK2Error(_k2txtSingleValue, spResources.errorInvalidSOPropCurrencyType);
                                return false;
                            }
                            //the type of number cannot be guaranteed at runtime so look only for Number and Auto Number return types, and pass if true
                            //This is also required due to the type mapping list having numbers mapped to areas where they work for fields in SharePoint
                        }
                        else //Steps for data field, check the valuetype property and the value of the designtimevalue
                        {
                            bool valid = true;
                            if (part.ValueType != null && part.ValueType != typeof(object) && part.ValueType != typeof(string))
                            {
                                // For example, System.Decimal passes, while System.Byte reaches
                                // default and fails here although it passes under NUMBER.
                                switch (part.ValueType.ToString())
                                {
                                    case "System.Decimal":
                                        valid = true;
                                        break;
                                    case "System.Double":
                                        valid = true;
                                        break;
                                    case "System.Int16":
                                        valid = true;
                                        break;
                                    case "System.Int32":
                                        valid = true;
                                        break;
                                    case "System.Int64":
                                        valid = true;
                                        break;
                                    case "System.SByte":
                                        valid = true;
                                        break;
                                    case "System.UInt16":
                                        valid = true;
                                        break;
                                    case "System.UInt32":
                                        valid = true;
                                        break;
                                    case "System.UInt64":
                                        valid = true;
                                        break;
                                    default:
                                        valid = false;
                                        break;
                                }
                            }
                            else if (!part.DesignTimeValue.Equals("") && !StandardValidation.IsNumber(part.DesignTimeValue))  //An empty string must pass because of non specified fields in wizards
                            {
                                valid = false;
                            }

                            if (!valid)
                            {
                                ShowK2Error(_k2txtSingleValue, spResources.errorSupplyNumericValue);
                                return false;
                            }
                        }
                    }
                    break;
            }

            //Check Scope
            if (!ValidFieldScopeType.Equals(SourceCode.Workflow.Common.K2FieldScopeTypes.Any))
            {
                if (_k2txtSingleValue.K2Field.Parts[0].GetType().Equals(typeof(DataFieldPart)))
                {
                    if (!((SourceCode.Workflow.Common.K2FieldScopeTypes)Enum.Parse(typeof(SourceCode.Workflow.Common.K2FieldScopeTypes), (_k2txtSingleValue.K2Field.Parts[0] as DataFieldPart).Scope)).Equals(ValidFieldScopeType))
                    {
                        ShowK2Error(_k2txtSingleValue, resResources.Resource.errorInvalidScope);
                        return false;
                    }
                }
                else if (_k2txtSingleValue.K2Field.Parts[0].GetType().Equals(typeof(XmlFieldPart)))
                {
                    if (!((SourceCode.Workflow.Common.K2FieldScopeTypes)Enum.Parse(typeof(SourceCode.Workflow.Common.K2FieldScopeTypes), (_k2txtSingleValue.K2Field.Parts[0] as XmlFieldPart).Scope)).Equals(ValidFieldScopeType))
                    {
                        ShowK2Error(_k2txtSingleValue, resResources.Resource.errorInvalidScope);
                        return false;
                    }
                }
            }

            //Last validation - Duplicate Field Name's
            if (CurrentProcessForProcessFieldNameValidation != null)
            {
                // The duplicate-name checks compare the textbox's whole design time value, not a
                // single part, against the existing XML field names. The process check runs before
                // the activity check, and both show the same message.
                if (CurrentProcessForProcessFieldNameValidation.XmlFields.Contains(_k2txtSingleValue.DesignTimeValue))
                {
                    ShowK2Error(_k2txtSingleValue, resResources.Resource.errorExistingProcessField);
                    return false;
                }
            }

            //Last validation - Duplicate Field Name's
            if (CurrentActivityForActivityFieldNameValidation != null)
            {
                if (CurrentActivityForActivityFieldNameValidation.XmlFields.Contains(_k2txtSingleValue.DesignTimeValue))
                {
                    ShowK2Error(_k2txtSingleValue, resResources.Resource.errorExistingProcessField);
                    return false;
                }
            }

            //All Good
            HideK2Error(_k2txtSingleValue);

            return true;
        }

        protected override void Dispose(bool disposing)
        {
            // The host reference is dropped whether or not disposing is true.
            _wizardHost = null;

            if (disposing)
            {
                // A new delegate built from the same target and method is equal to the one added
                // earlier, so this removal detaches the original handler.
                Loaded -= new RoutedEventHandler(SingleTextBox_Loaded);
                if (_k2txtSingleValue != null)
                {
                    // The handler is detached before the textbox is disposed and set to null. The
                    // null check keeps a second Dispose call from failing.
                    _k2txtSingleValue.AddingFieldPart -= new AddingPartHandler(Textbox_AddingFieldPart);
                    _k2txtSingleValue.Dispose();
                    _k2txtSingleValue = null;
                }
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Event Handlers
        private bool Textbox_AddingFieldPart(object sender, K2FieldPart part)
        {
            //Keep track of the AddingFieldPart so on field picking, can check for valid string & filter on WorkflowContextPart class
            //Filter here
            if (!_allowWorkflowContextFields && part is WorkflowContextFieldPart)
            {
                return false;
            }

            return true;
        }

        private void SingleTextBox_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Without a host service provider, the textbox gets no plugin context, and the context
            // button is never added to the grid.
            if (_wizardHost != null && _wizardHost.ServiceProvider != null)
            {
                _k2txtSingleValue.PluginContext = _wizardHost.ServiceProvider;
                // IsRequired is set only on this path, together with the plugin context.
                _k2txtSingleValue.IsRequired = true;

                if (ShowContextButton)
                {
                    Grid.SetColumn(_btnSingleValue, 2);
                    Grid.SetRow(_btnSingleValue, 2);
                    if (!grdMain.Children.Contains(_btnSingleValue))
                    {
                        grdMain.Children.Add(_btnSingleValue);
                    }

                    // FindResource throws if K2ContextBrowserButtonStyle cannot be found in the
                    // resource lookup chain when the page loads.
                    _btnSingleValue.Style = (Style)FindResource("K2ContextBrowserButtonStyle");
                    _k2txtSingleValue.ContextBrowserButton = _btnSingleValue;
                }
            }

            // An explicitly supplied ControlParentWindow takes priority. The host's window handle
            // is used only when no window was supplied. If both are null, ParentWindow is simply
            // set to null.
            if (_controlParentWindow == null && _wizardHost != null)
            {
                _k2txtSingleValue.ParentWindowHandle = _wizardHost.WindowHandle;
            }
            else
            {
                _k2txtSingleValue.ParentWindow = _controlParentWindow;
            }

            // Focus is set last, after the plugin context and parent window are in place.
            _k2txtSingleValue.Focus();
        }

        #endregion
    }
}
