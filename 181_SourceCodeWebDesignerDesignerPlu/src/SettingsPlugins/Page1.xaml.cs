using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.MVC;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using static Sourcecode.WebDesigner.Designer.Page;
using SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.HelperClasses;

namespace SourceCode.WebDesigner.DesignerPlugin.Forms.SettingsPlugins
{
    using General = SourceCode.WebDesigner.DesignerPlugin.Forms.Helpers.General;
    using Strings = SourceCode.WebDesigner.DesignerPlugin.Forms.Resources;

    /// <summary>
    /// The first page of the process settings: the state of the start form (chosen on the main
    /// screen) that the process starts from, a new one or one the form has, and whether it becomes
    /// the form's default. Its result is the FormSettings element that the rule page, the summary
    /// and the deploy validation read.
    /// </summary>
    public partial class Page1 : UserControl, IExtendedPlugin, IPlugin, IDisposable, IChanges
    {
        private WizardContainer _wizardContainer;
        private FormCurrentStates _formStates;
        private FormSettingsClass _savedFormSettings;
        private string _formXml = string.Empty;
        private readonly Change _changeCreateState = new Change(ChangeType.CreateState);
        private readonly Change _changeMakeStateDefault = new Change(ChangeType.MakeStateDefault);
        private readonly List<string> _stateNames = new List<string>();

        public event EventHandler<KeyEventArgs> KeyDown;

        public Page1()
        {
            InitializeComponent();
            frameHeader.Text = Strings.FormsProcessSettingsDetails_Header;
            lblForm.Text = Strings.FormsProcessSettingsDetails_Form;
            rdbNewState.Content = Strings.FormsProcessSettingsDetails_CreateState;
            rdbUseExistingState.Content = Strings.FormsProcessSettingsDetails_UseState;
            chkMakeStateDefault.Content = Strings.FormsProcessSettingsDetails_DefaultState;
            txtNewState.TypeOnly();
            cboStates.IsEnabled = false;
        }

        /// <summary>
        /// False until the page has read the form and asked for its states; the main screen sets it
        /// back to false when another form is chosen, so the next activation reads them again.
        /// </summary>
        public bool IsActivated { get; set; }

        /// <summary>
        /// The saved settings of the process settings pages (FormSettings, RuleSettings and the
        /// rest), under one Settings root.
        /// </summary>
        public XElement Settings { get; private set; }

        public string FormId
        {
            get { return string.IsNullOrEmpty(_formXml) ? string.Empty : General.GetFormId(XElement.Parse(_formXml)); }
        }

        public string FormName
        {
            get { return string.IsNullOrEmpty(_formXml) ? string.Empty : General.GetFormName(XElement.Parse(_formXml)); }
        }

        /// <summary>
        /// The form of the saved settings, whose state and item reference apply only to it.
        /// </summary>
        private string SavedFormId
        {
            get { return _savedFormSettings == null || string.IsNullOrEmpty(_savedFormSettings.Form) ? string.Empty : General.GetFormId(XElement.Parse(_savedFormSettings.Form)); }
        }

        public bool NewState
        {
            get { return rdbNewState.IsChecked == true; }
        }

        public string StateName
        {
            get { return NewState ? txtNewState.GetText() : cboStates.SelectedItemText; }
        }

        #region IPlugin Members

        public void Initialize(string xmlData, string objectData)
        {
            Settings = XElement.Parse("<Settings>" + objectData + "</Settings>");
            XElement formSettings = Settings.Element("FormSettings");
            _savedFormSettings = formSettings != null ? FormSettingsClass.GetFormSettingsFromXML(formSettings) : null;
        }

        /// <summary>
        /// The form comes from the main screen when it has one, else from the saved settings; its
        /// states are then asked for once.
        /// </summary>
        public void OnActivate(object wizardContainer, object parent, object[] allPages)
        {
            if (IsActivated)
            {
                return;
            }
            IsActivated = true;

            MainScreenSettingsPluginControl mainScreen = General.GetPage<MainScreenSettingsPluginControl>(allPages);
            if (mainScreen != null && !string.IsNullOrEmpty(mainScreen.FormId))
            {
                _formXml = mainScreen.FormValue;
            }
            else if (_savedFormSettings != null && !string.IsNullOrEmpty(_savedFormSettings.Form))
            {
                _formXml = _savedFormSettings.Form;
            }
            txbForm.Text = FormName;

            cboStates.SelectedItemData = null;
            cboStates.ClearItems();
            _stateNames.Clear();
            if (string.IsNullOrEmpty(FormId))
            {
                return;
            }

            if (_formStates == null)
            {
                _formStates = new FormCurrentStates(FormId, FormName, new InputDataClass(MainApplicationControl.InputData).SmoConnection, MainApplicationControl.RootURL + "EventWeb/FormsWebService.asmx");
                _formStates.statesEvent += FormStatesCompleted;
            }
            else
            {
                _formStates.FormId = FormId;
                _formStates.FormName = FormName;
            }
            _formStates.GetStatesFromWebService();
        }

        /// <summary>
        /// Selects the saved state when the form still has it; otherwise a new state is proposed,
        /// under its saved name or the process name.
        /// </summary>
        private void FormStatesCompleted(CallBackArgs e)
        {
            if (!e.Success)
            {
                return;
            }

            // A saved new state that publishing has since created is found by its name.
            StateClass saved = FormId == SavedFormId ? _savedFormSettings.State : null;
            StateClass selected = null;
            foreach (StateClass state in _formStates.States)
            {
                cboStates.AddItem(state.Name, state.Id);
                _stateNames.Add(state.Name);
                if (saved != null && ((!string.IsNullOrEmpty(saved.Id) && string.Equals(saved.Id, state.Id, StringComparison.OrdinalIgnoreCase))
                    || string.Equals(saved.Name, state.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    selected = state;
                }
            }

            rdbUseExistingState.IsEnabled = cboStates.ItemCount > 0;
            if (selected != null)
            {
                rdbUseExistingState.IsChecked = true;
                cboStates.SelectedItemData = selected.Id;
                cboStates.Select();
            }
            else
            {
                rdbNewState.IsChecked = true;
                if (cboStates.ItemCount > 0)
                {
                    cboStates.SelectFirst();
                }
                txtNewState.SetValue(saved != null && saved.CreateNew == true ? saved.Name : MainApplicationControl.Process.Name);
            }
            chkMakeStateDefault.IsChecked = saved != null && saved.MakeDefault == true;
            _wizardContainer.ResetButtonStates();
        }

        private void rdbNewState_Checked(object sender, RoutedEventArgs e)
        {
            cboStates.IsEnabled = false;
            txtNewState.IsEnabled = true;
            reqNewState.Opacity = 1;
        }

        private void rdbUseExistingState_Checked(object sender, RoutedEventArgs e)
        {
            cboStates.IsEnabled = true;
            txtNewState.IsEnabled = false;
            reqNewState.Opacity = .5;
        }

        /// <summary>
        /// A new state needs a name that the form does not have and that is not its base state.
        /// </summary>
        private bool IsStateValid(bool showMessage)
        {
            string message = null;
            if (NewState)
            {
                string name = txtNewState.GetText(true);
                if (string.IsNullOrEmpty(name))
                {
                    message = Strings.StateRequired;
                }
                else if (name.Equals("_base", StringComparison.InvariantCultureIgnoreCase))
                {
                    message = Strings.StateNameInvalid;
                }
                else if (_stateNames.Any(x => string.Compare(x, name, StringComparison.CurrentCultureIgnoreCase) == 0))
                {
                    message = string.Format(Strings.StateAlreadyExists, name);
                }
            }
            else if (cboStates.SelectedItemData == null)
            {
                message = Strings.StateRequired;
            }

            if (message != null && showMessage)
            {
                MainPage.ShowMessage(message, false);
            }
            return message == null;
        }

        public bool CanFinish(bool showMessage)
        {
            return IsActivated && (string.IsNullOrEmpty(FormId) || IsStateValid(showMessage));
        }

        /// <summary>
        /// The FormSettings element, as the forms sub-settings write it for a start form: the
        /// form, the state (createNew, makeDefault, its id when it exists, and its name) and the
        /// form's modified date; the saved item reference is kept for the same form.
        /// </summary>
        public string GetResultXml()
        {
            if (string.IsNullOrEmpty(FormId))
            {
                return string.Empty;
            }

            XElement formSettings = new XElement("FormSettings", new XElement("Form", _formXml));
            XElement savedFormSettings = Settings != null ? Settings.Element("FormSettings") : null;
            if (savedFormSettings != null && savedFormSettings.Element("ItemReference") != null && FormId == SavedFormId)
            {
                formSettings.Add(savedFormSettings.Element("ItemReference"));
            }

            XElement state = new XElement("State", new XAttribute("createNew", NewState), new XAttribute("makeDefault", chkMakeStateDefault.IsChecked == true));
            if (!NewState)
            {
                state.Add(new XAttribute("id", Convert.ToString(cboStates.SelectedItemData)));
            }
            state.Add(new XElement("Name", StateName));
            formSettings.Add(state);
            formSettings.Add(new XElement("ModifiedDate", _formStates != null && _formStates.FormModifiedDate != null ? _formStates.FormModifiedDate : (_savedFormSettings != null ? _savedFormSettings.ModifiedDate : string.Empty)));
            return formSettings.ToString();
        }

        public string GetResultDisplayText()
        {
            return StateName;
        }

        public string GetResultReturnType()
        {
            return string.Empty;
        }

        public int HelpId
        {
            get { return -1; }
        }

        public string ContextBrowserType
        {
            get { return string.Empty; }
        }

        public bool RequiresContextBrowser
        {
            get { return false; }
        }

        public bool IsMinMaxButtonEnabled
        {
            get { return false; }
        }

        public void OnPageSizeMaximized(Size newSize)
        {
        }

        public void OnPageSizeRestored()
        {
        }

        public bool ShowDataFieldsInContextBrowser
        {
            get { return false; }
        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return false; }
        }

        public bool RequiresUsersSearch
        {
            get { return false; }
        }

        public void NotifyHostWhenInitialized(object onInitializationCompleted)
        {
            ((OnPluginInitializationCompleted)onInitializationCompleted).Invoke();
        }

        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, object onFinishedMethod)
        {
        }

        public void SetParentType(string parentType, bool parentExtendedStringDragDrop)
        {
        }

        #endregion

        #region IExtendedPlugin Members

        public bool BeforeNext()
        {
            return string.IsNullOrEmpty(FormId) || IsStateValid(true);
        }

        public bool BeforeBack()
        {
            return true;
        }

        public bool TryFinish()
        {
            return CanFinish(true);
        }

        public void Initialize(SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {
        }

        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            _wizardContainer = wizardContainer;
        }

        #endregion

        #region IChanges Members

        /// <summary>
        /// A new state is created on publishing, and a state made default that the saved settings
        /// did not make default changes the form; each carries the state's name.
        /// </summary>
        public List<Change> Changes
        {
            get
            {
                List<Change> changes = new List<Change>();
                if (string.IsNullOrEmpty(FormId))
                {
                    return changes;
                }
                StateClass saved = FormId == SavedFormId ? _savedFormSettings.State : null;
                if (NewState)
                {
                    _changeCreateState.ExtraData = StateName;
                    changes.Add(_changeCreateState);
                }
                if (chkMakeStateDefault.IsChecked == true && (saved == null || saved.MakeDefault != true || !string.Equals(saved.Name, StateName, StringComparison.OrdinalIgnoreCase)))
                {
                    _changeMakeStateDefault.ExtraData = StateName;
                    changes.Add(_changeMakeStateDefault);
                }
                return changes;
            }
        }

        #endregion

        public void Dispose()
        {
            if (_formStates != null)
            {
                _formStates.statesEvent -= FormStatesCompleted;
                _formStates.Dispose();
                _formStates = null;
            }
        }
    }
}
