/*
 * Runs a wizard page that lets the user pick and configure the rule that starts a process for a
 * form and state, and tracks the user's edits as Change entries. Initialize reads any saved form
 * name and id and subscribes to the rule control's events. OnActivate takes the state and form
 * from the wizard's Page1, loads saved rule settings into the rule control, and populates the
 * rules only on the first activation. Rule and action events add or remove fixed Change instances
 * and then call ChangeDetection, which removes the Page4 summary page while nothing has changed
 * and adds it back once something has. SetWizardContainer must run before OnActivate and before
 * any event, because both use the stored container.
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
using System.Xml.Linq;
using SourceCode.WebDesigner.DesignerPlugin.Forms.General_Controls;
using SourceCode.WebDesigner.Designer.ObjectModel;
using System.Windows.Controls.Primitives;
using System.Xml.XPath;
using SourceCode.WebDesigner.Designer;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.DesignerPlugin.Forms.Helpers;
using Sourcecode.WebDesigner.Designer;
using Config = Sourcecode.WebDesigner.Designer.MainApplication;
using SourceCode.WebDesigner.DesignerPlugin.Forms.Service;


namespace SourceCode.WebDesigner.DesignerPlugin.Forms.SettingsPlugins
{
    using General = SourceCode.WebDesigner.DesignerPlugin.Forms.Helpers.General;
    public partial class Page3 : UserControl, IPluginHideOnFirstRun, IExtendedPlugin, IPlugin, IDisposable, IChanges
    {
        #region Fields

        /// <summary>
        /// Filled in OnActivate, from saved values or from Page1, and passed to PopulateRules on
        /// the first activation; they stay empty if no Page1 is found.
        /// </summary>
        private string formId;
        private string formName;
        private string stateId;
        private string stateName;
        /// <summary>
        /// Receives the saved rule's definitionGuid attribute in OnActivate when that attribute is
        /// present.
        /// </summary>
        private string orignalRuleGuid;
        /// <summary>
        /// Parsed in Initialize from the saved form settings; OnActivate uses them in place of
        /// Page1's form values unless it clears them.
        /// </summary>
        private string _savedFormId;
        private string _savedFormName;
        /// <summary>
        /// Makes PopulateRules run once; later activations only refresh the existing rules and
        /// button states.
        /// </summary>
        bool _rulesPopulated;

        /// <summary>
        /// Exposed through Changes. Every add is guarded by Contains, so each of the five Change
        /// instances appears at most once.
        /// </summary>
        private List<Change> changes;

        /// <summary>
        /// Stored by OnActivate so that ChangeDetection can check the same page set when the rule
        /// control raises events.
        /// </summary>
        object[] _allPages;

        /// <summary>
        /// Holds the summary page between its removal and its re-adding in ChangeDetection.
        /// </summary>
        IWizardControl summaryPageTemp;        
        private WizardContainer _wizardContainer;
        /// <summary>
        /// The same instances are added and removed every time, so Contains and Remove in the event
        /// handlers find the entry added earlier.
        /// </summary>
        private Change _changeActionsEnabledDisabled;
        private Change _changeStartActionDisabled;
        private Change _changeStartRulePosition;
        private Change _changeRuleChange;
        private Change _changeRuleDisabled;
        /// <summary>
        /// Becomes true only when the rule control reports that rules have loaded; CanFinish
        /// returns it.
        /// </summary>
        private bool _isActivated;
        #endregion

        #region Constructor

        public Page3()
        {
            InitializeComponent();
            formId = String.Empty;
            formName = String.Empty;
            stateId = String.Empty;
            stateName = String.Empty;
            orignalRuleGuid = String.Empty;
            changes = new List<Change>();
            // Each Change starts with null extra data; only the actions change later gets the list
            // of changed items.
            _changeActionsEnabledDisabled = new Change(ChangeType.ActionsEnabledDisabled, null);
            _changeRuleChange = new Change(ChangeType.StartRuleChanged, null);
            _changeStartRulePosition = new Change(ChangeType.StartActionPositionChanged, null);
            _changeRuleDisabled = new Change(ChangeType.StartActionRuleDisabled, null);
            _changeStartActionDisabled = new Change(ChangeType.StartActionDisabled, null);
        }
        #endregion

        #region IPluginControl Members

        public void BeginAsynchronousIsComplete(bool showMessages, object onFinishedMethod)
        {
            
        }

        public bool CanFinish(bool showMessage)
        {
            // Finishing is blocked until rule loading completes, whatever showMessage is.
            return _isActivated;
        }

        public string ContextBrowserType
        {
            get { return "UserForm"; }
        }

        public string GetResultDisplayText()
        {
            return String.Empty;
        }

        public string GetResultReturnType()
        {
            return String.Empty;
        }

        public string GetResultXml()
        {
            // An empty result yields an empty string. Non-empty text is parsed and serialised
            // again, so text that is not well-formed XML throws here.
            string resultXMLTemp = ruleControl.GetResultXml().ToString();
            XElement resultXML = null;

            if (!String.IsNullOrEmpty(resultXMLTemp))
            {
                resultXML = XElement.Parse(resultXMLTemp);
            }

            return resultXML != null ? resultXML.ToString() : String.Empty;
        }

        public int HelpId
        {
            get { return 10300; }
        }

        public void Initialize(string xmlData, string objectData)
        {
            // Wrapping objectData in a Root element lets several top-level fragments parse as one
            // document. The form is looked for first under FormSettings/Form and then as a direct
            // Form child.
            XElement data = XElement.Parse("<Root>" + objectData + "</Root>");

            XElement formSettingsElement = data.XPathSelectElement("FormSettings/Form");

            if (formSettingsElement == null)
            {
                formSettingsElement = data.Element("Form");
            }

            if (formSettingsElement != null && !String.IsNullOrEmpty(formSettingsElement.Value))
            {
                // The found element's text is itself XML, so it is parsed a second time.
                XElement formElement = XElement.Parse(formSettingsElement.Value);
                if (formElement != null)
                {
                    ExpressionField settings = new ExpressionField(formElement.XPathSelectElement("ExpressionField"));
                    // ExtraData is split on '|'; field 0 becomes the name and field 2 the id, so
                    // "A|x|B" gives name "A" and id "B". Text with fewer than three fields throws.
                    _savedFormName = settings.Template.ExtraData.Split('|')[0];
                    _savedFormId = settings.Template.ExtraData.Split('|')[2];
                }
            }
            
            // Change tracking starts only after these subscriptions, so events raised before
            // Initialize are not recorded.
            ruleControl.GetRulesCompleted += new EventHandler<GetRuleHandlersActivityNameXmlCompletedEventArgs>(ruleControl_GetRulesCompleted);
            ruleControl.RuleChanged += new EventHandler<StateChangedArgs>(ruleControl_RuleChanged);
            ruleControl.ActionChanged += new EventHandler<StateChangedArgs>(ruleControl_ActionChanged);
        }

        /// <summary>
        /// The type of e.Value depends on e.Type: a RuleItemControl, a bool or a list of
        /// RuleItemControl. Other change types leave the list alone, but ChangeDetection still
        /// runs.
        /// </summary>
        void ruleControl_ActionChanged(object sender, StateChangedArgs e)
        {
            List <RuleItemControl> changedItems = null;
            switch (e.Type)
            {
                case ChangeType.StartActionDisabled:
                    // Disabling the start action records the change, and enabling it again removes
                    // the record.
                    if (!((RuleItemControl)e.Value).Enable)
                    {
                        if (!changes.Contains(_changeStartActionDisabled))
                        {
                            changes.Add(_changeStartActionDisabled);
                        }
                    }
                    else 
                    {
                        changes.Remove(_changeStartActionDisabled);
                    }
                    break;
                case ChangeType.StartActionPositionChanged:
                    if ((bool)e.Value)
                    {
                        if (!changes.Contains(_changeStartRulePosition))
                        {
                            changes.Add(_changeStartRulePosition);
                        }
                    }
                    else 
                    {
                        if (changes.Contains(_changeStartRulePosition))
                        {
                            changes.Remove(_changeStartRulePosition);
                        }
                    }
                    break;
                case ChangeType.ActionsEnabledDisabled:
                    // A non-empty list means some actions differ in enabled state; an empty list
                    // clears the change.
                    changedItems = (List<RuleItemControl>)e.Value;
                    if (changedItems.Count > 0)
                    {
                        if (!changes.Contains(_changeActionsEnabledDisabled))
                        {
                            changes.Add(_changeActionsEnabledDisabled);
                        }
                    }
                    else 
                    {
                        changes.Remove(_changeActionsEnabledDisabled);
                    }
                    // The list is stored even when it is empty, so ExtraData always holds the
                    // latest list.
                    _changeActionsEnabledDisabled.ExtraData = changedItems;
                    break;
            }
 
            ChangeDetection();
        }
 
        void ruleControl_GetRulesCompleted(object sender, EventArgs e)
        {
            // OnActivate held the buttons at (true, false, false, true) during loading; resetting
            // them here releases that hold.
            _isActivated = true;
            this._wizardContainer.ResetButtonStates();
            // An action that is new after loading counts as a start rule change.
            if (ruleControl.HasNewAction() && !changes.Contains(_changeRuleChange))
            {
                changes.Add(_changeRuleChange);
            }
            ruleControl.DetectDisabledRuleOrAction();
            ChangeDetection();
            // Set last, after disabled items have been detected and changes evaluated.
            ruleControl.CanRefreshRules = true;
        }

        public bool IsMinMaxButtonEnabled
        {
            get { return false; }
        }

        public event EventHandler<KeyEventArgs> KeyDown;

        /// <summary>
        /// The object is cast to the host's delegate type and invoked at once, so any other type
        /// throws InvalidCastException.
        /// </summary>
        public void NotifyHostWhenInitialized(object onInitializationCompleted)
        {
            ((Config.OnPluginInitializationCompleted)onInitializationCompleted).Invoke(); 
        }

        public void OnActivate(object wizardContainer, object parent, object[] allPages)
        {
            _allPages = allPages;

            // With more than four pages the saved form values are cleared, so formId and formName
            // come from Page1's current values.
            if (allPages.Length > 4)
            {
                _savedFormId = null;
                _savedFormName = null;
            }

            // Remains DateTime.MinValue and is passed to PopulateRules as such.
            DateTime _runTime = DateTime.MinValue;
            XElement _Settings = null;
            bool isNewState = false;
            // Only the first Page1 in the list is read.
            foreach (object page in allPages)
            {
                if (page is Page1)
                {
                    Page1 firstPage = (Page1)page;
                    stateId = firstPage.cboStates.SelectedItemData.ToString();
                    stateName = firstPage.cboStates.SelectedItemText.ToString();
                    formId = _savedFormId != null ? _savedFormId : firstPage.FormId;
                    formName = _savedFormName != null ? _savedFormName : firstPage.FormName;
                    _Settings = firstPage.Settings;
                    // IsChecked is a nullable bool, so Value throws if the radio button's state is
                    // indeterminate.
                    isNewState = firstPage.rdbNewState.IsChecked.Value;
                    break;
                }
            }

            ruleControl.ExecutingContext = RuleContext.Process;
            
            XElement ruleXML = null;
            if (_Settings != null)
            {
                // RuleSettings comes from Page1's Settings, which are read only when a Page1 was
                // found.
                ruleXML = _Settings.XPathSelectElement("RuleSettings");
            }
            ruleControl.Top = false;
            // If RuleSettings exists it must contain SelectedRule, because Element("SelectedRule")
            // is used without a null check. Saved values are restored only when SelectedRule has
            // children.
            if (ruleXML != null && ruleXML.Element("SelectedRule").Elements().Count() > 0)
            {
                // These six rule paths and PreviousActionGuid are read without checks, so each
                // must exist; the later guids are optional and checked first.
                ruleControl.SavedSourceID = ruleXML.XPathSelectElement("SelectedRule/Rule/SourceID").Value;
                ruleControl.SavedSourceType = ruleXML.XPathSelectElement("SelectedRule/Rule/SourceType").Value;
                ruleControl.SavedType = ruleXML.XPathSelectElement("SelectedRule/Rule/Type").Value;
                ruleControl.SavedInstanceGuid = ruleXML.XPathSelectElement("SelectedRule/Rule/InstanceGuid").Value;
                ruleControl.SavedSubFormGuid = ruleXML.XPathSelectElement("SelectedRule/Rule/SubFormGuid").Value;
                ruleControl.SavedName = ruleXML.XPathSelectElement("SelectedRule/Rule/Name").Value;
                ruleControl.PreviousActionGuid = ruleXML.XPathSelectElement("PreviousActionGuid").Value;
                if (ruleXML.XPathSelectElement("PreviousHandlerGuid") != null)
                {
                    ruleControl.PreviousHandlerGuid = ruleXML.XPathSelectElement("PreviousHandlerGuid").Value;
                }
                if (ruleXML.XPathSelectElement("HandlerGuid") != null)
                {
                    ruleControl.HandlerGuid = ruleXML.XPathSelectElement("HandlerGuid").Value;
                }
                if (ruleXML.XPathSelectElement("SelectedRule/Rule").Attribute("definitionGuid") != null)
                {
                    ruleControl.SavedRuleDefinitionGuid = ruleXML.XPathSelectElement("SelectedRule/Rule").Attribute("definitionGuid").Value;
                    orignalRuleGuid = ruleControl.SavedRuleDefinitionGuid;
                }
                // The same HandlerGuid value is also copied to SavedHandlerGuid.
                if (ruleXML.XPathSelectElement("HandlerGuid") != null)
                {
                    ruleControl.SavedHandlerGuid = ruleXML.XPathSelectElement("HandlerGuid").Value;
                }
                // The elements are passed as they are, and either may be null when absent.
                ruleControl.Disabled = ruleXML.XPathSelectElement("Disabled");
                ruleControl.DisabledHandlers = ruleXML.XPathSelectElement("DisabledHandlers");
                ruleControl.NewState = isNewState;
            }

            // On the first activation the button override stays in place until GetRulesCompleted
            // resets it. The early return skips SetChangeOnDeployedIcons on this pass.
            if (!_rulesPopulated)
            {
                _rulesPopulated = true;
                _wizardContainer.OverrideButtonStates(true, false, false, true);
                ruleControl.PopulateRules(
                    formId, 
                    formName, 
                    stateId, 
                    stateName, 
                    string.Format(Resources.StartProcessRule, Config.MainApplicationControl.Process.Name),
                    General.GetProcessFQN(),
                    true,
                    _runTime,
                    false);
                return;
            }
            else 
            {
                ruleControl.DetectDisabledRuleOrAction();

                // On later activations a changed wizard gives (true, true, false, true), full
                // wizard mode gives all true, and any other case gives (true, false, true, true).
                if (General.WizardHasChanged(_wizardContainer.Pages))
                {
                    _wizardContainer.OverrideButtonStates(true, true, false, true);
                }
                else if (General.IsFullWizardMode(_wizardContainer))
                {
                    _wizardContainer.OverrideButtonStates(true, true, true, true);
                }
                else 
                {
                    _wizardContainer.OverrideButtonStates(true, false, true, true);
                }
            }
            // Reached only on re-activation, after the rules already exist.
            ruleControl.SetChangeOnDeployedIcons();
        }

        void ruleControl_RuleChanged(object sender, StateChangedArgs e)
        {
            switch (e.Type)
            {
                case ChangeType.StartRuleChanged:
                    // True records a start rule change and false clears it.
                    if ((bool)e.Value)
                    {
                        if (!changes.Contains(_changeRuleChange))
                        {
                            changes.Add(_changeRuleChange);
                        }
                    }
                    else 
                    {
                        if (changes.Contains(_changeRuleChange))
                        {
                            changes.Remove(_changeRuleChange);
                        }
                    }                    
                    break;
                case ChangeType.StartActionRuleDisabled:
                    // The sense is reversed here: true removes the disabled-rule change and false
                    // adds it.
                    if ((bool)e.Value)
                    {
                        changes.Remove(_changeRuleDisabled);
                    }
                    else 
                    {
                        if (!changes.Contains(_changeRuleDisabled))
                        {
                            changes.Add(_changeRuleDisabled);
                        }
                    }
                    break;
            }

            ChangeDetection();
        }

        public void OnPageSizeMaximized(Size newSize)
        {
        }

        public void OnPageSizeRestored()
        {
        }

        public bool RequiresContextBrowser
        {
            get { return false; }
        }

        public bool RequiresUsersSearch
        {
            get { return false; }
        }

        public void SetParentType(string parentType, bool parentExtendedStringDragDrop)
        {
        }

        public bool ShowDataFieldsInContextBrowser
        {
            get { return true; }
        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return true; }
        }

        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }
        #endregion

        #region IDisposable Members
        public void Dispose()
        {
        }
        #endregion

        #region IDesignerPluginControl Members

        public bool BeforeBack()
        {
            // Going back is always allowed from this page.
            return true;
        }

        public bool BeforeNext()
        {
            // Whether the wizard may move forward is decided entirely by the rule control.
            return ruleControl.BeforeNext();
        }

        #endregion

        /// <summary>
        /// When SettingsPage is set and the wizard reports no change, the first PluginContainer
        /// whose TopPlugin is Page4 is held and removed, then the button states are set. In every
        /// other case a held summary page is added back.
        /// </summary>
        private void ChangeDetection()
        {            
            // Checks the pages stored at the last activation, not the container's current Pages.
            bool hasChanged = General.WizardHasChanged(_allPages);
            if (SettingsPage != null && !hasChanged)
            {
                for (int i = 0; i < _wizardContainer.Pages.Count; i++)
                {
                    if (_wizardContainer.Pages[i] is PluginContainer)
                    {
                        if ((_wizardContainer.Pages[i] as PluginContainer).TopPlugin is Page4)
                        {
                            summaryPageTemp = _wizardContainer.Pages[i];
                            _wizardContainer.RemovePage(_wizardContainer.Pages[i]);
                            _wizardContainer.ResetButtonStates();
                            break;
                        }
                    }
                }
                //update the buttons states
                if (General.IsFullWizardMode(_wizardContainer))
                {
                    // For example, five pages with the summary removed leave four, which gives
                    // (true, false, true, true); any other count in full mode gives all true.
                    if (_wizardContainer.Pages.Count == 4)
                    {
                        _wizardContainer.OverrideButtonStates(true, false, true, true);
                    }
                    else 
                    {
                        _wizardContainer.OverrideButtonStates(true, true, true, true);
                    }
                }
                else
                {                    
                    _wizardContainer.OverrideButtonStates(true, false, true, true);
                }
            }
            else 
            {
                // The held summary page is added back whenever changes exist. summaryPageTemp is
                // cleared once added, so later calls that find changes do not add it again.
                if (summaryPageTemp != null)
                {
                    _wizardContainer.AddPage(summaryPageTemp);
                    summaryPageTemp = null;
                    _wizardContainer.ResetButtonStates();
                    // The states are reset and then overridden, so the override decides the final
                    // button states after the summary returns.
                    _wizardContainer.OverrideButtonStates(true, true, false, true);
                }
            }

        }

        #region IPlugin Members


        public void Initialize(Designer.ObjectModel.Activity activity)
        {

        }

        public void SetWizardContainer(Sourcecode.WebDesigner.Designer.WizardContainer wizardContainer)
        {
            // The same container is shared with the rule control so that both work on one wizard.
            _wizardContainer = wizardContainer;
            ruleControl.SetWizardContainer(wizardContainer);
        }

        public bool TryFinish()
        {
            return true;
        }

        #endregion

        #region IPluginHideOnFirstRun Members

        public bool HidePageOnFirstLoad
        {
            get { return false; }
        }

        #endregion

        #region IChanges Members
        public List<Change> Changes
        {
            // The field itself is returned, so callers see later additions and removals.
            get { return changes; }
        }

        #endregion
    }
}
