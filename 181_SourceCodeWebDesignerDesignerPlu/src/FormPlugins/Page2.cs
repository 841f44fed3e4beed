/*
 * Wizard page that lets the user pick a start rule for a form's user task and choose whether to
 * allocate the work item. On activation it finds Page1 among the wizard pages, reads the
 * RuleSettings element from Page1's FormSettings and seeds the rule control with the saved rule.
 * When Page1 reports a state change, it disables Next and asks the rule control to repopulate. The
 * GetRulesCompleted handler, subscribed in Initialize, then marks the page finishable and restores
 * the buttons.
 */
namespace SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using SourceCode.WebDesigner.Designer.ObjectModel;
    using SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.HelperClasses;
    using static Sourcecode.WebDesigner.Designer.MainApplication;
    using System.Xml.XPath;
    using System.Xml.Linq;
    public partial class Page2 : UserControl, Sourcecode.WebDesigner.Designer.MVC.IExtendedPlugin, IActivityDetails {
        private bool _isActivated = false;
        private XElement startRuleSettingsElement;
        /// <summary>
        /// Set once the saved WorkflowAllocate value has been applied. Later activations and
        /// Initialize calls then keep the checkbox as it is instead of resetting it.
        /// </summary>
        private bool allocateLoaded = false;
        private Sourcecode.WebDesigner.Designer.WizardContainer _wizContainer;
        private object[] _allPages;

        public Page2 () {
            this.InitializeComponent ();
        }

        public void BeginAsynchronousIsComplete (bool showMessages, object onFinishedMethod) {
        }

        /// <summary>
        /// Stays false until ruleControl raises GetRulesCompleted.
        /// </summary>
        public bool CanFinish (bool showMessage) {
            return _isActivated;
        }

        public string ContextBrowserType {
            get {
                return "FormsUserTask";
            }
        }

        public string GetResultDisplayText () {
            return string.Empty;
        }

        public string GetResultReturnType () {
            return string.Empty;
        }

        public string GetResultXml () {
            var retVal = this.ruleControl.GetResultXml();
            // The allocate choice is stored in a WorkflowAllocate child, the same name OnActivate
            // looks for under RuleSettings.
            retVal.Add(new XElement("WorkflowAllocate", this.chkAllocate.IsChecked));
            return retVal.ToString();
        }

        public int HelpId {
            get { return 10306; }
        }

        public void Initialize (string xmlData, string objectData) {
            ruleControl.frameHeader.Text = Resources.StartRule_UserTaskHeader;
            ruleControl.ExecutingContext = General_Controls.RuleContext.Client;
            // Subscribing here lets the handler run when the PopulateRules call in OnActivate
            // finishes. Initialize must therefore run before an activation that repopulates rules.
            ruleControl.GetRulesCompleted += ruleControl_GetRulesCompleted;
            chkAllocate.Content = Resources.WorkflowAllocate;
            if (!allocateLoaded) {
                this.chkAllocate.IsChecked = true;
            }
        }

        public void Initialize (Activity activity) {
        }

        public void SetWizardContainer (Sourcecode.WebDesigner.Designer.WizardContainer wizardContainer) {
        }

        public bool TryFinish () {
            return true;
        }

        public bool IsMinMaxButtonEnabled {
            get { return false; }
        }

        /// <summary>
        /// Reports readiness to the host right away. The argument is expected to be an
        /// OnPluginInitializationCompleted delegate.
        /// </summary>
        public void NotifyHostWhenInitialized (object onInitializationCompleted) {
            (onInitializationCompleted as OnPluginInitializationCompleted).Invoke();
        }

        public void OnActivate (object wizardContainer, object parent, object[] allPages) {
            this._allPages = allPages;
            this._wizContainer = wizardContainer as Sourcecode.WebDesigner.Designer.WizardContainer;

            var page1 = default(Page1);
            // Matches the exact Page1 type only. If several pages match, the last one is used.
            foreach(object o in allPages)
                if(o.GetType() == typeof(Page1)) page1 = o as Page1;

            if(page1 != null) { this.startRuleSettingsElement = page1.FormSettings.XPathSelectElement("RuleSettings"); }

            this.ActivityDetails = ClientEventWizardActivity.GetClientWizardActivity(_allPages, _wizContainer);

            ruleControl.Top = true;

            // An empty or missing RuleSettings element leaves the rule control without saved
            // values. When the element has children, PreviousActionGuid and the SelectedRule/Rule
            // elements SourceID, SourceType, Type, InstanceGuid, SubFormGuid and Name must all
            // exist, because their Value is read without a null check.
            if (this.startRuleSettingsElement != null && this.startRuleSettingsElement.HasElements) {
                ruleControl.SavedSourceID = this.startRuleSettingsElement.XPathSelectElement("SelectedRule/Rule/SourceID").Value;
                ruleControl.SavedSourceType = this.startRuleSettingsElement.XPathSelectElement("SelectedRule/Rule/SourceType").Value;
                ruleControl.SavedType = this.startRuleSettingsElement.XPathSelectElement("SelectedRule/Rule/Type").Value;
                ruleControl.SavedInstanceGuid = this.startRuleSettingsElement.XPathSelectElement("SelectedRule/Rule/InstanceGuid").Value;
                ruleControl.SavedSubFormGuid = this.startRuleSettingsElement.XPathSelectElement("SelectedRule/Rule/SubFormGuid").Value;
                ruleControl.SavedName = this.startRuleSettingsElement.XPathSelectElement("SelectedRule/Rule/Name").Value;
                ruleControl.PreviousActionGuid = this.startRuleSettingsElement.XPathSelectElement("PreviousActionGuid").Value;

                // PreviousHandlerGuid, the definitionGuid attribute and HandlerGuid are optional
                // and are copied only when present.
                var elementPrevHandGuid = this.startRuleSettingsElement.XPathSelectElement("PreviousHandlerGuid");
                if(elementPrevHandGuid != null) ruleControl.PreviousHandlerGuid = elementPrevHandGuid.Value;

                if(this.startRuleSettingsElement.XPathSelectElement("SelectedRule/Rule").Attribute("definitionGuid") != null)
                    ruleControl.SavedRuleDefinitionGuid = this.startRuleSettingsElement.XPathSelectElement("SelectedRule/Rule").Attribute("definitionGuid").Value;

                if(this.startRuleSettingsElement.XPathSelectElement("HandlerGuid") != null)
                    ruleControl.SavedHandlerGuid = this.startRuleSettingsElement.XPathSelectElement("HandlerGuid").Value;

                ruleControl.DisabledHandlers = this.startRuleSettingsElement.XPathSelectElement("DisabledHandlers");
                ruleControl.Disabled = this.startRuleSettingsElement.XPathSelectElement("Disabled");

                if(!this.allocateLoaded) {
                    var reS = this.startRuleSettingsElement.XPathSelectElement("WorkflowAllocate");
                    var reV = false;
                    // Text "False" unchecks the box. A missing element, or unparsable text such as
                    // "no", leaves it checked.
                    if(reS != null && bool.TryParse(reS.Value, out reV))
                        this.chkAllocate.IsChecked = reV;
                    else this.chkAllocate.IsChecked = true;
                    this.allocateLoaded = true;
                }
            }

            // Make sure this condition is last, as we want to use the previously selected values.
            if(page1 != null && page1.StateChanged) {
                // Next stays disabled until GetRulesCompleted calls ResetButtonStates.
                _wizContainer.DisableNext();
                // Clearing the flag means that returning to this page without a new state change
                // keeps the current rules instead of reloading them.
                page1.StateChanged = false;

                ruleControl.SetWizardContainer(_wizContainer);

                ruleControl.NewState = page1.NewState;

                // Populating Rules
                var friendlyName = string.Format(Resources.OpenWorkItem, this.ActivityDetails.DisplayName);
                // Reloads the rules for Page1's form and state. The activity details from
                // GetClientWizardActivity supply the display name and FQN, and completion is
                // reported through GetRulesCompleted.
                ruleControl.PopulateRules(page1.FormId, page1.FormName, page1.StateId, page1.StateName, friendlyName, this.ActivityDetails.FQN, false, this.ActivityDetails.EventName, this.ActivityDetails.DisplayName, page1.ModifiedDate); // Rule Information for SmartObject Service    
            }
        }

        public void OnPageSizeMaximized (Size newSize) {
        }

        public void OnPageSizeRestored () {
        }

        public bool RequiresContextBrowser {
            get { return false; }
        }

        public bool RequiresUsersSearch {
            get { return false; }
        }

        public void SetParentType (string parentType, bool parentExtendedStringDragDrop) {
        }

        public bool ShowDataFieldsInContextBrowser {
            get { return true; }
        }

        public bool ShowReferenceFieldsInContextBrowser {
            get { return true; }
        }

        public bool WaitForAsynchronousIsComplete () {
            return false;
        }

        public bool BeforeBack () {
            return true;
        }

        public bool BeforeNext () {
            return true;
        }

        public void Dispose () {
        }

        /// <summary>
        /// Gets the GetRulesCompleted event of the ruleControl control.
        /// </summary>
        private void ruleControl_GetRulesCompleted (object sender, EventArgs e) {
            // Makes CanFinish return true and lets the container re-evaluate its buttons, undoing
            // the DisableNext call made in OnActivate.
            this._isActivated = true;
            this._wizContainer.ResetButtonStates();
        }

        public ClientEventWizardActivity ActivityDetails {get; private set;}

        public event System.EventHandler<System.Windows.Input.KeyEventArgs> KeyDown;
    }
}
