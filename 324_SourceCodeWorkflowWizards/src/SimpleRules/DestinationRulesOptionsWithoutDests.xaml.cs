/*
 * Lets the user say how many destination slots the activity's simple destination rule gets when it
 * has no destinations: either a fixed number of slots with optional initial data, or dynamic slots
 * taken from a list field. The constructor links each field box to its context browser button,
 * loads localized text and fills the controls from the rule. When the wizard validates the page,
 * the inputs are checked and written back to the rule only if they pass. The key and field-part
 * handlers keep the slot-count box holding either typed digits or a single dragged field, not
 * both.
 */
using System.Collections.Generic;
using System.Windows;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.SimpleRules;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Localization;
using System.CodeDom.Compiler;
using System;

namespace SourceCode.Workflow.Wizards.SimpleRules
{
    /// <summary>
    /// Interaction logic for DestinationRulesOptionsWithoutDests.xaml
    /// </summary>
    public partial class DestinationRulesOptionsWithoutDests : WizardPage
    {
        #region Constructors

        public DestinationRulesOptionsWithoutDests(Activity activity)
            :base(activity)
        {
            // The named controls must exist before InitializeControls and UpdateUI touch them, so
            // this call comes first.
            InitializeComponent();

            InitializeControls();
            InitializeResources();

            // Runs last so the controls are already set up when values from the rule are loaded
            // into them.
            UpdateUI();
        }

        #endregion

        #region Methods

        /// <summary>
        /// A failed check leaves the destination rule unchanged, because UpdateModel runs only
        /// after Validate returns true.
        /// </summary>
        protected override bool OnValidate()
        {
            bool valid = Validate();
            if (valid) UpdateModel();
            
            return valid;
        }

        /// <summary>
        /// Disposes only the three field text boxes that exist, then drops the references to all
        /// named controls before the base class cleans up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // This object supports IDispose patten.

            if (disposing)
            {
                // Dispose of Managed objects here...

                // Trap for the scripted case.
                if (txtSlots != null)
                    txtSlots.Dispose();

                // Trap for the scripted case.
                if (txtSlotsInitData != null)
                    txtSlotsInitData.Dispose();

                // Trap for the scripted case.
                if (txtSlotList != null)
                    txtSlotList.Dispose();

                // Null out our UI variables.
                lblNoDestsInfo = null;
                radSpecifyNumberOfSlots = null;
                lblSlots = null;
                txtSlots = null;
                cmdContextButtonSlots = null;
                lblSlotsInitData = null;
                txtSlotsInitData = null;
                cmdContextButtonInitData = null;
                radSpecifyDynamicSlots = null;
                txtSlotList = null;
                cmdContextButtonField = null;
            }

            base.Dispose (disposing);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the activity to whom this wizard applies as an Activity-conbtainer.
        /// </summary>
        public Activity Activity => DataObject as Activity;
        
        /// <summary>
        /// Gets the destination rule to whom this wizard applies.
        /// </summary>
        public SimpleDestinationRule DestRule
        {
            // Returns null when there is no activity or no rule, and also when the rule is not a
            // SimpleDestinationRule.
            get
            {
                if (Activity == null) return null;
                if (Activity.DestinationRule == null) return null;

                return Activity.DestinationRule as SimpleDestinationRule;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Initializes controls.
        /// </summary>
        private void InitializeControls()
        {
            // Pairs each field box with its own browser button and passes the page's data object
            // as the browsing context.
            txtSlotList.ContextBrowserButton = cmdContextButtonField;
            txtSlotList.PluginContext = DataObject;

            txtSlots.ContextBrowserButton = cmdContextButtonSlots;
            txtSlots.PluginContext = DataObject;

            txtSlotsInitData.ContextBrowserButton = cmdContextButtonInitData;
            txtSlotsInitData.PluginContext = DataObject;
        }


        /// <summary>
        /// Populate resources
        /// </summary>
        private void InitializeResources()
        {
            // set the 'Page Help Index' property
            PageHelpIndex = DestinationRule.Resources.DestinationRulesOptionsWithoutDests_HelpIndex;
            // The resource manager lives only as long as it takes to apply localized text to this
            // page's controls.
            using (ResManager resManager = new ResManager("SourceCode.Workflow.Wizards.SimpleRules.DestinationRule.Resources"))
            {
                resManager.InitializeResources(this);
            }
        }

        /// <summary>
        /// Validates the UI
        /// </summary>
        /// <returns>True if the the required fields are populate, false otherwise.</returns>
        private bool Validate()
        {
            // The flag records that an error was found and is negated on return, so true means the
            // page passes. For example, with "number of slots" checked and txtSlots empty, the
            // flag becomes true and Validate returns false.
            bool valid = false;
            if (radSpecifyNumberOfSlots.IsChecked.Value)
            {
                // Validate Number of Slots
                if (txtSlots.IsEmpty)
                {
                    valid = true;

                    ShowK2Error(txtSlots, DestinationRule.Resources.errorSelectNumberOfSlots);
                }
            }
            else if (radSpecifyDynamicSlots.IsChecked.Value)
            {
                // Validate List Field.
                if (txtSlotList.K2Field.Parts.Count == 0)
                {
                    valid = true;

                    ShowK2Error(txtSlotList, DestinationRule.Resources.errorSelectListField);
                }
            }
            else
            {
                // Neither option is chosen, so the error is shown on the info label because there
                // is no input box to point at.
                valid = true;
                // The wizard should have made this option.
                ShowK2Error(lblNoDestsInfo, DestinationRule.Resources.errorSelectSlotOption);
            }

            return !valid;
        }

        /// <summary>
        /// Updates UI
        /// </summary>
        private void UpdateUI()
        {
            if (DestRule == null)
                return;

            // The rule's SlotInstanceData is used by both modes. It goes to the list box in
            // dynamic mode and to the initial data box in fixed mode.
            if (DestRule.DynamicSlots)
            {
                radSpecifyDynamicSlots.IsChecked = true;

                txtSlotList.K2Field = DestRule.SlotInstanceData;
            }
            else
            {
                // Populate what we got in the data model.
                txtSlots.K2Field = DestRule.Slots;

                radSpecifyNumberOfSlots.IsChecked = true;
                txtSlotsInitData.K2Field = DestRule.SlotInstanceData;
            }
        }

        /// <summary>
        /// Updates DestinationRule to hold correct info.
        /// </summary>
        private void UpdateModel()
        {
            // If neither option is checked, the rule is left as it was.
            if (radSpecifyNumberOfSlots.IsChecked.Value)
            {
                DestRule.DynamicSlots = false;

                DestRule.Slots = txtSlots.K2Field;

                K2Field field = txtSlotsInitData.K2Field;
                // Whatever field the user picked, the slot instance data is stored as a list of
                // strings.
                field.IsList = true;
                field.ValueType = typeof(string);
                DestRule.SlotInstanceData = field;
            }
            else if (radSpecifyDynamicSlots.IsChecked.Value)
            {
                DestRule.DynamicSlots = true;

                K2Field field = txtSlotList.K2Field;
                // Dynamic mode stores the chosen list field with the same list-of-strings setting
                // that fixed mode gives its initial data.
                field.IsList = true;
                field.ValueType = typeof(string);
                DestRule.SlotInstanceData = field;
            }
        }

        #endregion

        #region Event Handlers
        #region Destination Slot List

        /// <summary>
        /// Delete, Clear, Back, Home, End and the arrow keys always pass. The digit keys D0 to D9
        /// are also accepted. Every other key is swallowed, including the numeric keypad, whose key
        /// codes lie outside the D0 to D9 range.
        /// </summary>
        private void txtSlots_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Allow any other key.
            if (e.Key == System.Windows.Input.Key.Delete
                || e.Key == System.Windows.Input.Key.Clear
                || e.Key == System.Windows.Input.Key.Back
                || e.Key == System.Windows.Input.Key.Home
                || e.Key == System.Windows.Input.Key.End
                || e.Key == System.Windows.Input.Key.Left
                || e.Key == System.Windows.Input.Key.Right)
            {

                // Make sure we are not longer hosting a valueref.
                if (txtSlots.IsEmpty)
                {
                    // The box was emptied by an editing key, so dropping a field and typing are
                    // both allowed again.
                    txtSlots.AllowDrop = true;
                    txtSlots.AllowUserInput = true;
                }

                return;
            }
            else if (e.Key < System.Windows.Input.Key.D0 || e.Key > System.Windows.Input.Key.D9)
            {

                //Ignore if non-digit keys
                e.Handled = true;
                return;
            }

            // If we have list valueref, we dont want an Number of Destinations.
            txtSlots.AllowDrop = false;
        }

        /// <summary>
        /// Once a field part has been dropped in, typing is turned off so a number cannot be mixed
        /// with it.
        /// </summary>
        private void txtSlots_FieldPartAdded(object sender, K2FieldPart part)
        {
            txtSlots.AllowUserInput = false;
        }
        
        /// <summary>
        /// When the last field part is gone, both ways of entering a value come back.
        /// </summary>
        private void txtSlots_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (txtSlots.FieldPartCount == 0)
            {
                txtSlots.AllowDrop = true;
                txtSlots.AllowUserInput = true;
            }
        }

        /// <summary>
        /// A field part may be added only while the box is empty.
        /// </summary>
        private bool txtSlots_AddingFieldPart(object sender, K2FieldPart part)
        {
            return txtSlots.IsEmpty;
        }

        #endregion
        #endregion
    }
}
