/*
 * Runs the welcome page of the simple destination rule wizard, where a checkbox chooses between
 * normal and advanced wizard mode. UpdateUI syncs the checkbox with the wizard's current mode and
 * reapplies that mode on construction, on initialization and on each activation. It returns early
 * when there is no wizard or the activity has no simple destination rule. Validation copies the
 * checkbox state into the wizard definition's RunAdvanceMode.
 */
using SourceCode.Workflow.WizardFramework;
using SourceCode.Framework;
using SourceCode.Workflow.WizardFramework.Localization;
using System.Windows.Controls;
using System.Windows;
using SourceCode.Framework.Wizard;
using SourceCode.Workflow.Design.SimpleRules;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Wizards.SimpleRules
{
    /// <summary>
    /// Interaction logic for DestRuleWelcomePage.xaml
    /// </summary>
    public partial class DestRuleWelcomePage : WizardPage
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public DestRuleWelcomePage(Activity activity)
            : base(activity)
        {
            // InitializeResources below replaces this with the value from the resources.
            PageHelpIndex = "0";

            InitializeComponent();
            InitializeResources();

            // If the page is built before a wizard is attached, Wizard is null and this call
            // returns without changes; OnInitialize and OnActivate repeat it.
            UpdateUI();
        }

        protected override void OnInitialize()
        {
            UpdateUI();
            base.OnInitialize();
        }

        /// <summary>
        /// Refreshes the checkbox on every activation and always allows the page to activate.
        /// </summary>
        protected override bool OnActivate()
        {
            UpdateUI();
            return true;
        }

        /// <summary>
        /// Always passes; it records the mode only when the wizard's definition is a
        /// SimpleDestinationRulePropertyWizardDefinition.
        /// </summary>
        protected override bool OnValidate()
        {
            if (Wizard != null)
            {
                //Store the run mode in the wizard definition.
                SimpleDestinationRulePropertyWizardDefinition definition = Wizard.Definition as SimpleDestinationRulePropertyWizardDefinition;
                // IsChecked is a nullable bool, so Value throws if the box is in the indeterminate
                // state.
                if (definition != null)
                    definition.RunAdvanceMode = chkWelcomePageAdvancedMode.IsChecked.Value;
            }

            return true;
        }

        /// <summary>
        /// Drops the references to the named controls before the base class disposes the page.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                lblWelcomePageWelcomeText = null;
                chkWelcomePageAdvancedMode = null;
            }

            base.Dispose(disposing);
        }

        private void InitializeResources()
        {
            PageHelpIndex = SourceCode.Workflow.Wizards.SimpleRules.DestinationRule.Resources.DestRuleWelcomePage_HelpIndex;

            // The resource manager is disposed as soon as it has filled in this page's localized
            // resources.
            using (ResManager resourceManager = new ResManager("SourceCode.Workflow.Wizards.SimpleRules.DestinationRule.Resources"))
            {
                resourceManager.InitializeResources(this);
            }
        }

        /// <summary>
        /// Maps the checkbox to the wizard mode: checked gives Advanced and unchecked gives Normal;
        /// without a wizard nothing happens.
        /// </summary>
        void SetWizardMode()
        {
            if (Wizard != null)
            {
                if(chkWelcomePageAdvancedMode.IsChecked.Value)
                    Wizard.SetWizardMode(WizardModes.Advanced);
                else
                    Wizard.SetWizardMode(WizardModes.Normal);
            }
        }

        private void UpdateUI()
        {
            if (Wizard == null)
                return;

            if (DestRule == null)
                return;

            // With two or more destination sets the checkbox is checked and disabled, so the mode
            // cannot be switched here; with fewer sets it stays editable.
            if (DestRule.DestinationSets.Count >= 2)
            {
                chkWelcomePageAdvancedMode.IsChecked = true;
                chkWelcomePageAdvancedMode.IsEnabled = false;
            }
            else
            { 
                chkWelcomePageAdvancedMode.IsEnabled = true;
            }

            // The checked state is then taken from the wizard's current mode and applied back
            // through SetWizardMode.
            chkWelcomePageAdvancedMode.IsChecked = (Wizard.WizardMode == WizardModes.Advanced);
            SetWizardMode();
        }

        /// <summary>
        /// Resolves the rule from DataObject: only an Activity whose DestinationRule is a
        /// SimpleDestinationRule yields it, and every other case gives null.
        /// </summary>
        SimpleDestinationRule DestRule
        {
            get
            {
                if (DataObject == null)
                    return null;

                if (!(DataObject is Activity))
                    return null;

                if ((DataObject as Activity).DestinationRule == null)
                    return null;

                if ((DataObject as Activity).DestinationRule is SimpleDestinationRule)
                    return (DataObject as Activity).DestinationRule as SimpleDestinationRule;

                return null;
            }
        }

        /// <summary>
        /// Reapplies the wizard mode from the checkbox whenever this handler fires.
        /// </summary>
        private void chkWelcomePage_AdvancedMode_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            SetWizardMode();
        }
    }
}
