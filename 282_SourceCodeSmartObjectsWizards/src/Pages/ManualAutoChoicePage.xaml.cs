/*
 * Wizard step where the user picks whether an association is mapped automatically or manually. On
 * activation it reads the associated SmartObject definition from the hosting
 * AssociationDefaultWizard and preselects a radio button from the shared AssociationItem. On
 * leaving, it writes the choice back to that item and shows or hides the later named wizard pages
 * that belong to each mode.
 */
using System;
using SourceCode.Framework;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Management;
using SourceCode.Workflow.WizardFramework;

namespace SourceCode.SmartObjects.Wizards.Pages
{
    /// <summary>
    /// Interaction logic for ManualAutoChoicePage.xaml
    /// </summary>
    public partial class ManualAutoChoicePage : WizardPage
    {

        #region Class Members

        /// <summary>
        /// Taken from the wizard on the first activation that finds it set, then kept for later
        /// activations.
        /// </summary>
        private SmartObjectDefinition _associatedDef;
        /// <summary>
        /// The association being edited; its IsManualAssociation flag is read on activation and
        /// written by the radio handlers and on deactivation.
        /// </summary>
        AssociationItem _assocItem;

        #endregion

        #region Constructors

        /// <summary>
        /// The item must be assigned before activation, because OnActivate and the check handlers
        /// dereference it without a null test.
        /// </summary>
        public ManualAutoChoicePage(AssociationItem assocItem)
        {
            _assocItem = assocItem;
            InitializeComponent();

            PageHelpIndex = "24003";
            TitleBarContent = Associations.Resources.Resource.AssociationTypeTitleBarContetn;
            InfoBarContent = Associations.Resources.Resource.ManualAutoChoiceInfoBarContent;
            AssociationDetails.Text = Associations.Resources.Resource.AssociationDetails;

            AutomaticChoice.Content = Associations.Resources.Resource.AutomaticChoice;
            ManualChoice.Content = Associations.Resources.Resource.ManualChoice;
            NoKeyProperties.Text = Associations.Resources.Resource.ManualAutoChoicePage_Text;
        }

        #endregion

        #region Overrides

        protected override bool OnActivate()
        {
            if (_associatedDef == null)
            {
                _associatedDef = ((AssociationDefaultWizard)Wizard).AssocDef;
            }

            // No associated definition yet: the page hands control to Wizard.Pages[1] and returns
            // true so the wizard moves on.
            if (_associatedDef == null)
            {
                Wizard.CurrentPage = Wizard.Pages[1];
                return true;
            }

            //see if this is an existing assoc, and select the existing association type.
            if (_assocItem.IsManualAssociation)
                ManualChoice.IsChecked = true;
            else
                AutomaticChoice.IsChecked = true;

            // If either object key is missing, only a manual mapping is possible. Manual is
            // forced, both radios are locked and the NoKeyProperties text explains why. Otherwise
            // both radios are unlocked and the text is hidden.
            if (String.IsNullOrEmpty(_assocItem.AssociatedObjectKey) || String.IsNullOrEmpty(_assocItem.CurrentObjectKey))
            {
                ManualChoice.IsChecked = true;
                ManualChoice.IsEnabled = false;
                AutomaticChoice.IsEnabled = false;
                NoKeyProperties.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                ManualChoice.IsEnabled = true;
                AutomaticChoice.IsEnabled = true;
                NoKeyProperties.Visibility = System.Windows.Visibility.Collapsed;
            }

            return true;
        }

        /// <summary>
        /// This runs on every page change, so page visibility always follows whichever radio is
        /// checked when the user leaves.
        /// </summary>
        protected override bool OnDeactivate()
        {
            //unhide and hide anything dependent on automatic/manual choice here

            if (AutomaticChoice.IsChecked == true)
            {
                // Automatic mode skips the manual mapping page and shows MapMethods and
                // AutoSettings instead.
                _assocItem.IsManualAssociation = false;
                Wizard.Pages["ManualMapping"].Visible = false;
                Wizard.Pages["ManualFinish"].Visible = true;
                Wizard.Pages["AdvancedFinish"].Visible = false;
                Wizard.Pages["MapMethods"].Visible = true;

                Wizard.Pages["AutoSettings"].Visible = true;
            }
            else
            {
                // Manual mode is the reverse: ManualMapping is shown and MapMethods and
                // AutoSettings are hidden. Both branches leave ManualFinish shown and
                // AdvancedFinish hidden.
                _assocItem.IsManualAssociation = true;
                Wizard.Pages["ManualMapping"].Visible = true;
                Wizard.Pages["ManualFinish"].Visible = true;
                Wizard.Pages["AdvancedFinish"].Visible = false;
                Wizard.Pages["MapMethods"].Visible = false;
                Wizard.Pages["AutoSettings"].Visible = false;
            }

            return true;
        }

        protected override bool OnValidate()
        {
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            _associatedDef = null;
            _assocItem = null;

            base.Dispose(disposing);
        }

        #endregion

        #region Events

        /// <summary>
        /// Updates the flag and page visibility as soon as the radio is checked, not only when the
        /// page is left.
        /// </summary>
        void Manual_Checked(object sender, EventArgs e)
        {
            _assocItem.IsManualAssociation = true;
            Wizard.Pages["ManualMapping"].Visible = true;
        }

        void Automatic_Checked(object sender, EventArgs e)
        {
            _assocItem.IsManualAssociation = false;
            // When Wizard is null only the flag is set and page visibility is left alone.
            if (Wizard != null)
                Wizard.Pages["ManualMapping"].Visible = false;
        }

        #endregion

    }
}
