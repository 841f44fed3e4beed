/*
 * Builds a wizard page where the user picks the form state an activity will use, either a new
 * state name or an existing state, and fills in values for the form's parameters. The constructor
 * copies a ConstructorInfo into fields and calls Init. Init sets up the labels and radio buttons
 * and, when a form name is known, starts two asynchronous web-service lookups. Their completion
 * handlers fill the parameter list and the states combo, and match the loaded states against the
 * previously selected state name or id and the saved parameter XML. GetParameters turns the
 * entered values back into XML, and TryFinish checks a new state name against the loaded state
 * names in FormStates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Sourcecode.WebDesigner.Designer.DragDrop;
using Sourcecode.WebDesigner.Designer.MVC;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer;
using SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.HelperClasses;
using SourceCode.WebDesigner.Designer.ObjectModel;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using static Sourcecode.WebDesigner.Designer.Page;
using SourceCode.WebDesigner.DesignerPlugin.Forms.Helpers;
using SourceCode.WebDesigner.DesignerPlugin.General.Controls;
using System.Xml.XPath;

namespace SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins
{
    public partial class FormStatesAndParametersSettings : UserControl, IWizardControl, IDragDrop, IDisposable
    {
        #region ConstructorInfo

        /// <summary>
        /// Carries the constructor's inputs; each value is copied into a field once, so changing
        /// this object after construction has no effect on the page.
        /// </summary>
        public class ConstructorInfo
        {
            public string FormId { get; set; }
            public string FormName { get; set; }
            public string SmoConnection { get; set; }
            public WizardContainer PopupWizardContainer { get; set; }
            public string ModifiedDate { get; set; }
            public string SelectedStateName { get; set; }
            public string SelectedStateId { get; set; }
            public bool NewState { get; set; }
            public bool FirstRun { get; set; }
            public bool FormStatesAndParametersSettingsChanged { get; set; }
            public FrameworkElement Container { get; set; }
            public XElement ConfiguredParameters { get; set; }
            public object UserState { get; set; }
        }
        #endregion ConstructorInfo

        #region Fields

        /// <summary>
        /// _newState follows whichever radio button was last checked, _stateChanged is set by every
        /// state-related action, and _formStatesAndParametersSettingsChanged becomes true once
        /// parameters load successfully.
        /// </summary>
        bool _firstRun, _stateChanged, _formStatesAndParametersSettingsChanged, _newState, _selfConfigured;
        /// <summary>
        /// _existingState holds the Id of the state matched by the states handler; it starts empty,
        /// so Init's selection branch only applies once a match has been recorded. _modifiedDate is
        /// compared with other activities' ModifiedDate and is restamped by TryFinish.
        /// </summary>
        string _existingState = string.Empty, _formId = string.Empty, _formName = string.Empty, _formModifiedDate, _modifiedDate, _selectedStateName, _selectedStateId, _smoConnection;
        WizardContainer _popupWizardContainer;
        FormCurrentStates _formCurrentStates;
        /// <summary>
        /// The stored handler delegates let the Populate methods subscribe to each client's event
        /// only once, even when they are called repeatedly.
        /// </summary>
        FormCurrentStates.StatesCompleteHandler _statesCompleteHandler;
        FormParameters _formParameters;
        FormParameters.ParametersCompleteHandler _parameterCompleteHandler;
        FrameworkElement _container;
        XElement _configuredParameters;
        WizardContainer _wizContainer;
        object _userState;

        #endregion Fields

        public FormStatesAndParametersSettings(ConstructorInfo constructorInfo, bool selfConfigured = false)
        {
            // Must run before anything else because Init and the handlers use the named XAML
            // controls.
            InitializeComponent();
            _formId = constructorInfo.FormId;
            _formName = constructorInfo.FormName;
            _modifiedDate = constructorInfo.ModifiedDate;
            _smoConnection = constructorInfo.SmoConnection;
            _popupWizardContainer = constructorInfo.PopupWizardContainer;
            _selectedStateName = constructorInfo.SelectedStateName;
            _selectedStateId = constructorInfo.SelectedStateId;
            _newState = constructorInfo.NewState;
            _firstRun = constructorInfo.FirstRun;
            _container = constructorInfo.Container;
            _configuredParameters = constructorInfo.ConfiguredParameters;
            _formStatesAndParametersSettingsChanged = constructorInfo.FormStatesAndParametersSettingsChanged;
            _userState = constructorInfo.UserState;

            // The list is created before Init because Init can reach PersistConfiguredStates,
            // which calls FormStates.Contains; _selfConfigured is likewise set before Init reads
            // it.
            FormStates = new List<String>();
            _selfConfigured = selfConfigured;

            Init();
        }

        #region Properties

        public XElement ConfiguredParameters
        {
            get { return _configuredParameters; }
            set { _configuredParameters = value; }
        }

        public FrameworkElement Container
        {
            get { return _container; }
            set { _container = value; }
        }

        public bool NewState
        {
            get
            {
                // Reads the radio button rather than the field, so the getter reflects the current
                // UI and overwrites whatever the setter stored.
                _newState = Boolean.Parse(rdbNewState.IsChecked.ToString());
                return _newState;
            }
            set { _newState = value; }
        }

        public string FormId
        {
            get { return _formId; }
            set { _formId = value; }
        }

        public string ModifiedDate
        {
            get { return _modifiedDate; }
            set { _modifiedDate = value; }
        }

        public string FormModifiedDate
        {
            get { return _formModifiedDate; }
            set { _formModifiedDate = value; }
        }

        public List<string> FormStates { get; private set; }

        public string FormName
        {
            get { return _formName; }
            set { _formName = value; }
        }

        public string SmoConnection
        {
            get { return _smoConnection; }
            set { _smoConnection = value; }
        }

        public bool StateChanged
        {
            get { return _stateChanged; }
            set { _stateChanged = value; }
        }

        /// <summary>
        /// The text box value when creating a new state, otherwise the display text of the combo's
        /// selected item.
        /// </summary>
        public string StateName
        {
            get
            {
                if (NewState)
                {
                    return txtNewState.GetText();
                }
                else
                {
                    return cboStates.SelectedItemText;
                }
            }
        }

        /// <summary>
        /// A new state has no id yet, so this returns empty. For an existing state the item data is
        /// the state Id added by the states handler. The WorkflowTask entry is added with empty
        /// data, so it also yields an empty string.
        /// </summary>
        public string StateId
        {
            get
            {
                if (NewState)
                {
                    return string.Empty;
                }
                else
                {
                    if (cboStates.SelectedItemData != null)
                    {
                        return cboStates.SelectedItemData.ToString();
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// True after a successful parameter load, or if the caller passed true in ConstructorInfo.
        /// </summary>
        public bool PropertiesChanged
        {
            get { return _formStatesAndParametersSettingsChanged; }
        }

        public WizardContainer PopupWizardContainer
        {
            get { return _popupWizardContainer; }
            set { _popupWizardContainer = value; }
        }

        public string SelectedStateName
        {
            get { return _selectedStateName; }
            set { _selectedStateName = value; }
        }

        public string SelectedStateId
        {
            get { return _selectedStateId; }
            set { _selectedStateId = value; }
        }

        /// <summary>
        /// Rebuilt from the list on every read, so it always reflects the values currently entered.
        /// </summary>
        public XElement Parameters
        {
            get { return GetParameters(); }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Applies text resources, sets the radio buttons from _newState, starts the lookups, and
        /// finally applies the self-configured lock so that lock overrides the earlier enabling.
        /// </summary>
        public void Init()
        {
            lstParams.Column1Header = Resources.FormParameter;
            lstParams.Column2Header = Resources.Value;
            lstParams.ShowNoItems = true;
            lstParams.ShowNoItemsMessasge = Resources.NoParameters;

            //Headings
            frameParametersHeader.Text = Resources.SpecifyFormParameters + ":";
            rdbNewState.Content = Resources.FormsProcessSettingsDetails_CreateState;
            rdbUseExistingState.Content = Resources.FormsProcessSettingsDetails_UseState;
            frameHeader.Text = Resources.FormProcessSettingsDetails_StatesHeading;

            txtNewState.TypeOnly();

            // Without a form name the state choice is disabled and no lookups are started below.
            if (String.IsNullOrEmpty(_formName))
            {
                txtNewState.IsEnabled = false;
                rdbNewState.IsEnabled = false;
                rdbUseExistingState.IsEnabled = false;
            }

            rdbNewState.IsChecked = _newState;
            rdbUseExistingState.IsChecked = !_newState;

            // In new-state mode the combo is disabled, the required marker is fully opaque, and
            // the text box may be prefilled. FormStates is still empty here, so any previous name
            // other than WorkflowTask is accepted.
            if (_newState)
            {
                cboStates.IsEnabled = false;
                reqNewState.Opacity = 1;
                PersistConfiguredStates();
            }
            else
            {
                cboStates.IsEnabled = true;
                reqNewState.Opacity = 0.5;
            }

            // Both calls return before their results arrive; the list and combo are filled later
            // in the completion handlers.
            if (!String.IsNullOrEmpty(_formName))
            {
                PopulateFormParameters();
                PopulateFormStates();
            }

            if (!String.IsNullOrEmpty(_existingState))
            {
                rdbUseExistingState.IsChecked = true;
                cboStates.SelectedItemData = _existingState;
                cboStates.Select();
            }

            // Locks the new-state radio, the text box and the combo, leaving only the use-existing
            // radio enabled.
            if (_selfConfigured)
            {
                rdbNewState.IsEnabled = false;
                txtNewState.IsEnabled = false;
                cboStates.IsEnabled = false;
            }
        }

        
        /// <summary>
        /// Produces ParametersSettings/Parameters/Parameter elements, each with a Name and a Value,
        /// which is the same shape PersistConfiguredParameters reads back. Items with an empty
        /// value are skipped. For example, A="1" and B="" yield a single Parameter for A.
        /// </summary>
        public XElement GetParameters()
        {
            var node = new XElement("ParametersSettings");
            var paramNode = new XElement("Parameters");

            node.Add(paramNode);

            for (int i = 0; i < lstParams.List.Children.Count(); i++)
            {
                // The list children are the ListItemControl items added by the parameters handler,
                // with Text as the parameter name and Value as the entered value.
                var item = lstParams.List.Children[i] as ListItemControl;

                if (!string.IsNullOrEmpty(item.Value))
                {
                    var param = new XElement("Parameter");

                    var name = new XElement("Name", item.Text);
                    var value = new XElement("Value", item.Value);

                    param.Add(name);
                    param.Add(value);

                    paramNode.Add(param);
                }
            }

            return node;
        }

        //Populate form parameters
        protected void PopulateFormParameters()
        {
            // The loader stays visible until the parameters handler hides it after a successful
            // load.
            lstParams.ShowLoader = true;

            // The service client is created once against the application's forms web service and
            // reused on later calls.
            if (_formParameters == null)
            {
                String rootURL = MainApplicationControl.RootURL + "EventWeb/FormsWebService.asmx";

                _formParameters = new FormParameters(FormId, FormName, SmoConnection, rootURL);
            }

            if (_parameterCompleteHandler == null)
            {
                _parameterCompleteHandler = PopulateFormParametersCompleted_Handler;
                _formParameters.paramsEvent += _parameterCompleteHandler;
            }

            // _userState is handed to the service call unchanged.
            _formParameters.GetParametersFromWebService(_userState);
        }

        //Populate Form States
        public void PopulateFormStates()
        {
            // On reuse the client's FormId and FormName are refreshed, so a changed form is
            // queried rather than the one given at creation.
            if (_formCurrentStates == null)
            {
                String rootURL = MainApplicationControl.RootURL + "EventWeb/FormsWebService.asmx";

                _formCurrentStates = new FormCurrentStates(FormId, FormName, SmoConnection, rootURL);
            }
            else
            {
                _formCurrentStates.FormId = FormId;
                _formCurrentStates.FormName = FormName;
            }

            if (_statesCompleteHandler == null)
            {
                _statesCompleteHandler = PopulateFormStatesCompleted_Handler;
                _formCurrentStates.statesEvent += _statesCompleteHandler;
            }

            // The combo is emptied before the request so no stale states remain while the lookup
            // is pending.
            _stateChanged = true;

            cboStates.SelectedItemData = null;
            cboStates.ClearItems();

            _formCurrentStates.GetStatesFromWebService(_userState);
        }

        /// <summary>
        /// Returns true when any process activity has FormSettings/State with createNew="true", a
        /// Name equal to WorkflowTask (ignoring case), and a ModifiedDate different from this
        /// page's _modifiedDate. For example, another activity stamped X with ours stamped Y gives
        /// true, while an equal stamp gives false, so settings carrying this page's own stamp are
        /// not counted.
        /// </summary>
        bool CheckIfWorkflowTaskIsCreatedButNotDeployed()
        {

            foreach (Activity actv in MainApplicationControl.Process.Activities)
            {
                string s = actv.FormPluginData;

                if (!string.IsNullOrEmpty(s))
                {
                    // Wrapped in a root element so the data can be parsed even when it holds
                    // several top-level elements.
                    XElement xml = XElement.Parse("<FormPluginData>" + s + "</FormPluginData>");

                    XElement stateNameElem = xml.XPathSelectElement("FormSettings/State/Name");
                    // A missing ModifiedDate is treated as an empty string, which differs from any
                    // non-empty _modifiedDate.
                    string modifiedDate = xml.XPathSelectElement("FormSettings/ModifiedDate") == null ? string.Empty : xml.XPathSelectElement("FormSettings/ModifiedDate").Value;

                    // The createNew attribute sits on the State element, the parent of Name, and
                    // must be present and parse to true.
                    if (stateNameElem != null && stateNameElem.Parent.Attribute("createNew") != null && Boolean.Parse(stateNameElem.Parent.Attribute("createNew").Value))
                    {
                        if (string.Equals(stateNameElem.Value, Resources.WorkflowTask, StringComparison.OrdinalIgnoreCase) && !string.Equals(_modifiedDate, modifiedDate, StringComparison.OrdinalIgnoreCase))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
                
        }

        /// <summary>
        /// Finds the saved parameter whose Name matches the given parameter, ignoring case, and
        /// copies its Value into the list item. Only the first match is used. A match without a
        /// Value element leaves the item's current value, such as its default, in place.
        /// </summary>
        void PersistConfiguredParameters(ParameterSettingsClass.Parameter parameter, ListItemControl lstItemParam)
        {
            if (_configuredParameters != null && _configuredParameters.HasElements)
            {
                var Parameters = _configuredParameters.Element("Parameters");

                if (Parameters != null)
                {
                    foreach (XElement param in Parameters.Elements())
                    {
                        if (param.Element("Name") != null)
                        {
                            if (param.Element("Name").Value.Equals(parameter.Name, StringComparison.InvariantCultureIgnoreCase))
                            {
                                if (param.Element("Value") != null)
                                {
                                    lstItemParam.Value = param.Element("Value").Value;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Prefills the new-state text box with the previously selected name when in new-state
        /// mode, when that name is not exactly WorkflowTask (case-sensitive), and when it is not
        /// already a loaded state. The return value tells the states handler whether to fall back
        /// to suggesting WorkflowTask.
        /// </summary>
        bool PersistConfiguredStates()
        {
            var created = false;

            if (_newState && !string.IsNullOrEmpty(SelectedStateName) && !string.Equals(SelectedStateName, Resources.WorkflowTask) && !FormStates.Contains(SelectedStateName))
            {
                txtNewState.SetValue(SelectedStateName);
                created = true;
            }

            return created;
        }

        void cboStates_Selected(object sender, EventArgs e)
        {
            _stateChanged = true;
        }

        /// <summary>
        /// The null checks guard against the handler running before the named controls exist.
        /// </summary>
        void rdbNewState_Checked(object sender, RoutedEventArgs e)
        {
            if (txtNewState != null)
            {
                // Suggests WorkflowTask as the new name only when the box is empty, the page has a
                // container, and no loaded state already uses that name.
                if (string.IsNullOrEmpty(txtNewState.GetText()) && _container != null && !FormStates.Contains(Resources.WorkflowTask))
                {
                    txtNewState.SetValue(Resources.WorkflowTask);
                }
            }
            _stateChanged = true;
            if (cboStates != null)
            {
                cboStates.IsEnabled = false;
                txtNewState.IsEnabled = true;
                reqNewState.Opacity = 1;
            }
            _newState = true;
        }

        void rdbUseExistingState_Checked(object sender, RoutedEventArgs e)
        {
            // Clearing the text box matters because TryFinish validates its contents and the
            // states handler compares it with state names.
            txtNewState.SetValue(string.Empty);
            _stateChanged = true;
            if (cboStates != null)
            {
                cboStates.IsEnabled = true;
                txtNewState.IsEnabled = false;
                reqNewState.Opacity = .5;
            }
            _newState = false;
        }

        //Populate form parameters completed.
        void PopulateFormParametersCompleted_Handler(CallBackArgs e)
        {
            if (_formParameters != null && e.Success)
            {
                List<ParameterSettingsClass.Parameter> defaultParameters = new List<ParameterSettingsClass.Parameter>();
                if (_formParameters.ParameterSettings != null && _formParameters.ParameterSettings.Parameters != null)
                {
                    defaultParameters = _formParameters.ParameterSettings.Parameters;
                }

                lstParams.List.Children.Clear();
                foreach (var parameter in defaultParameters)
                {
                    ListItemControl lstItemParam = new ListItemControl();
                    lstItemParam.Text = parameter.Name;

                    // Serial-number parameters get a generated value and are locked, so saved
                    // values are never applied to them.
                    if (parameter.IsSerialNumber.HasValue && parameter.IsSerialNumber.Value)
                    {
                        lstItemParam.Value = Helpers.General.SerialNumberField(parameter.Name).ToString();
                        lstItemParam.IsEnabled = false;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(parameter.DefaultValue))
                        {
                            lstItemParam.Value = parameter.DefaultValue;
                        }

                        // Runs after the default is set, so a previously saved value takes
                        // precedence over the default.
                        PersistConfiguredParameters(parameter, lstItemParam);
                    }

                    lstParams.AddItem(lstItemParam);
                }

                lstParams.ShowLoader = false;
                // Marks the settings as changed for PropertiesChanged once the list is filled.
                _formStatesAndParametersSettingsChanged = true;
            }

        }

        //Populate form states completed.
        void PopulateFormStatesCompleted_Handler(CallBackArgs e)
        {
            if (e.Success)
            {
                cboStates.ClearItems();
                FormStates.Clear();
                bool isSelected = false;

                // Kept so callers can read the form's modified date as reported by the service.
                _formModifiedDate = _formCurrentStates.FormModifiedDate;


                //Condition used to display WorkflowTask state only if there is no State selected by default and there is no State selected by user, and the WorkflowTask state with no views, rules are created but not deployed.
                if (CheckIfWorkflowTaskIsCreatedButNotDeployed() && (!_formCurrentStates.WorkflowTaskStateExists))
                {
                    // Adds a WorkflowTask entry with empty data when another activity has a
                    // pending creation of that state, the service reports none exists, and no
                    // other state name was requested.
                    if (string.IsNullOrEmpty(SelectedStateName) || string.Equals(Resources.WorkflowTask, SelectedStateName, StringComparison.OrdinalIgnoreCase))
                    {
                        rdbUseExistingState.IsChecked = true;
                        cboStates.AddItem(Resources.WorkflowTask, string.Empty);
                        isSelected = true;
                        cboStates.SelectFirst();
                        txtNewState.SetValue(string.Empty);
                        FormStates.Add(Resources.WorkflowTask);
                    }                    
                }

                foreach (StateClass state in _formCurrentStates.States)
                {
                    cboStates.AddItem(state.Name, state.Id);
                    FormStates.Add(state.Name);

                    //Condition used to display a state selected by user from form, designer will only pass the statename to this page.
                    if ((!string.IsNullOrEmpty(SelectedStateName) && SelectedStateName.Equals(state.Name)) || (string.Equals(SelectedStateId, state.Id, StringComparison.OrdinalIgnoreCase)) || string.Equals(txtNewState.GetText(),state.Name,StringComparison.OrdinalIgnoreCase) || (string.IsNullOrEmpty(SelectedStateId) && string.Equals(SelectedStateName, Resources.WorkflowTask)  && string.Equals(state.Name, Resources.WorkflowTask) || (string.IsNullOrEmpty(SelectedStateId) && string.IsNullOrEmpty(SelectedStateName) && string.Equals(state.Name, Resources.WorkflowTask))))
                    {
                        _existingState = state.Id;
                        rdbUseExistingState.IsChecked = true;
                        cboStates.SelectedItemData = _existingState;
                        cboStates.Select();
                        isSelected = true;
                        // The text box is cleared after a match, so later states can no longer
                        // match on its text.
                        txtNewState.SetValue(string.Empty);
                    }
                }

                // Fallback when states exist but none matched: a self-configured page uses the
                // first state and stays locked. Otherwise it switches to new-state mode, selecting
                // the first state in the combo and prefilling the text box with the earlier name
                // or else WorkflowTask.
                if (cboStates.ItemCount > 0 && !isSelected)
                {
                    if (_selfConfigured)
                    {
                        rdbUseExistingState.IsChecked = true;
                        cboStates.SelectFirst();
                        cboStates.IsEnabled = false;
                        return;
                    }

                    rdbNewState.IsChecked = true;
                    cboStates.SelectFirst();

                    if (!PersistConfiguredStates())
                    {
                        txtNewState.SetValue(Resources.WorkflowTask);
                    }
                }
            }

        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return true; }
        }

        #region IWizardControl Members

        public void ApplyToActivity(Activity activity)
        {

        }

        public bool BeforeBack()
        {
            return true;
        }

        public bool BeforeNext()
        {
            return true;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {

        }

        public string ContextBrowserHeading
        {
            get { return string.Empty; }
        }

        public string ContextBrowserType
        {
            get { return "FormsUserTask"; }
        }

        public bool ContextBrowserUsesSilverlightDragDrop
        {
            get { return true; }
        }

        public bool ForceAllowBackButton()
        {
            return false;
        }

        public bool ForceAllowNextButton()
        {
            return false;
        }

        public int HelpId
        {
            get { return -1; }
        }

        /// <summary>
        /// Always reports complete; the real checks happen in TryFinish.
        /// </summary>
        public bool IsComplete(bool showMessages)
        {
            return true;
        }

        public bool IsMinMaxButtonEnabled
        {
            get { return false; }
            set { value = false; }
        }

        public Point Location
        {
            get
            {
                return new Point();
            }
            set
            {

            }
        }

        /// <summary>
        /// Reports initialization at once, without waiting for the asynchronous state and parameter
        /// lookups.
        /// </summary>
        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            onInitializationCompleted(this);
        }

        public void OnActivated()
        {

        }

        public void OnClose()
        {

        }

        public void OnDeactivated()
        {

        }

        public void OnPageSizeMaximized(Size newSize)
        {

        }

        public void OnPageSizeRestored()
        {

        }

        public string PageHeading
        {
            get { return Resources.ProcessSettings; }
        }

        public string PageTitle
        {
            get { return Resources.FormsProcessSettingsDetails_Parameters_Heading; }
        }

        public double RequiredHeight
        {
            // Adds a 5-unit margin to the control's own height; RequiredWidth does the same for
            // width.
            get { return Height + 5; }
        }

        public double RequiredWidth
        {
            get { return Width + 5; }
        }

        public bool RequiresContextBrowser
        {
            get { return true; }
        }

        public bool RequiresIcon
        {
            get { return true; }
        }

        public bool RequiresUsersSearch
        {
            get { return false; }
        }

        public void SetDragPanel(System.Windows.Controls.Panel panel)
        {

        }

        /// <summary>
        /// Stores the host container passed in by the wizard.
        /// </summary>
        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            _wizContainer = wizardContainer;
        }

        public bool ShowDataFieldsInContextBrowser
        {
            get { return true; }
        }

        /// <summary>
        /// Blocks finishing when new-state mode has an empty name, a name equal to any loaded state
        /// ignoring case under current culture rules (for example "draft" when "Draft" exists), or
        /// the name "_base" in any case. Each failed rule shows its own message, and a duplicate
        /// message appears once per matching loaded state.
        /// </summary>
        public bool TryFinish()
        {
            bool canFinish = true;

            if (txtNewState.IsEmpty())
            {
                if (NewState)
                {
                    MainPage.ShowMessage(Resources.StateRequired, false);
                    canFinish = false;
                }
            }
            else
            {
                if (NewState)
                {
                    foreach (string stateName in FormStates)
                    {
                        if (String.Compare(stateName, txtNewState.GetText(true), StringComparison.CurrentCultureIgnoreCase) == 0)
                        {
                            string ErrorMsg = string.Format(Resources.StateAlreadyExists, stateName);
                            MainPage.ShowMessage(ErrorMsg, false);
                            canFinish = false;
                        }
                    }
                }
            }

            if (txtNewState.GetText().Equals("_base", StringComparison.InvariantCultureIgnoreCase) && NewState)
            {
                MainPage.ShowMessage(Resources.StateNameInvalid, false);
                canFinish = false;
            }

            // Stamped with the current time in round-trip "o" format even when validation fails;
            // this stamp is what CheckIfWorkflowTaskIsCreatedButNotDeployed compares against other
            // activities.
            _modifiedDate = DateTimeOffset.Now.ToString("o");
            return canFinish;
        }

        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        #endregion IWizardControl Members

        #endregion Methods

        #region IDragDrop Members

        public bool IsDisposed
        {
            get { return true; }
        }

        public void OnDragLeave(object dragdata, System.Windows.Input.MouseEventArgs e)
        {
        }

        /// <summary>
        /// The pointer position is taken relative to lstParams and compared with this page's actual
        /// size. Only a ContextRuleTemplate inside those bounds is forwarded to the list; otherwise
        /// null is returned and no drop target is offered.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, System.Windows.Input.MouseEventArgs e)
        {
            IDragDrop iomDrop = null;

            var lstParamsPoint = e.GetPosition(lstParams);
            if (lstParamsPoint.X > 0 && lstParamsPoint.X < this.ActualWidth && lstParamsPoint.Y > 0 && lstParamsPoint.Y <= this.ActualHeight)
            {
                if (dragData is ContextRuleTemplate)
                {
                    return iomDrop = lstParams.OnDragOver(dragData, e);
                }
            }

            return iomDrop;
        }

        public void OnDrop(object dragData, System.Windows.Input.MouseEventArgs e)
        {
        }

        #endregion IDragDrop Members

        #region IDisposable Members

        /// <summary>
        /// Drops the references to both web-service clients, so the next Populate call would create
        /// new ones.
        /// </summary>
        public void Dispose()
        {
            if (this._formParameters != null)
            {
                this._formParameters = null;
            }

            if (_formCurrentStates != null)
            {
                _formCurrentStates = null;
            }
        }

        #endregion
    }
}
