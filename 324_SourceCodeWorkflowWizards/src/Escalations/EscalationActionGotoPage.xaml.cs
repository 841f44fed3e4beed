/*
 * Lets the user choose which activity of the process an escalation's goto action jumps to. The
 * constructor rejects escalations whose parent is neither an Activity nor a Process, then fills
 * the combo box with every activity of the owning process, preselecting the start activity. Each
 * activation selects the item whose activity matches the action's stored target. Each deactivation
 * writes the selected item's activity back to the action. Validation always passes.
 */
namespace SourceCode.Workflow.Wizards.Escalations
{
    #region using

    using System;
    using System.Windows.Controls;
    using SourceCode.Workflow.Authoring;
    using SourceCode.Workflow.VisualDesigners.WizardHost;
    using SourceCode.Workflow.WizardFramework;
    using SourceCode.Workflow.WizardFramework.Localization;
    using BaseEscalation = Design.Escalations;

    #endregion

    /// <summary>
    /// Interaction logic for EscalationActionGotoPage.xaml
    /// </summary>
    public partial class EscalationActionGotoPage : WizardPage
    {
        public EscalationActionGotoPage(Escalation escalation)
            : base(escalation)
        {
            // Checked before InitializeComponent so no controls are built for an unsupported
            // parent. InitializeComboBox depends on the parent being one of these two types to
            // reach the process.
            if (!(escalation.Parent is Activity
                || escalation.Parent is Authoring.Process))
            {
                throw new ArgumentException("Only an Activity or Process can use the Goto escalation.");
            }
            
            this.InitializeComponent();

            this.InitializeResources();
            this.InitializeComboBox();

            this.PageHelpIndex = "38006";
        }

        protected override bool OnActivate()
        {
            // Runs on every activation, so returning to the page re-applies the stored target over
            // any unsaved combo box choice.
            this.LoadData();
            return true;
        }

        protected override bool OnDeactivate()
        {
            this.SaveAndConfigure();

            return true;
        }

        protected override bool OnValidate()
        {
            return true;
        }

        Escalation EscItem
        {
            get { return this.DataObject as Escalation; }
        }

        /// <summary>
        /// Write-only: it only sets the base Wizard property, which InitializeResources uses for
        /// its error dialog.
        /// </summary>
        public PropertyWizard baseWizard
        {
            set { this.Wizard = value; }
        }

        private void InitializeResources()
        {
            try
            {
                using (var rm = new ResManager("SourceCode.Workflow.Wizards.Escalations.Resources.Resource"))
                {
                    rm.InitializeResources(this);
                }
            }
            catch (Exception ex)
            {
                ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, Framework.ModalWindowIconTypes.Error, Wizards.Resources.MessageBoxTitle_General, ex.Message, Framework.ModalWindowButtonTypes.OK);
            }
        }

        private void LoadData()
        {
            // The action is expected to be a GotoActivityEscalationAction. A null target leaves
            // the start-activity default selected.
            this.ActivityGotoComboBoxSelection(((this.EscItem.Action as BaseEscalation.Action.GotoActivityEscalationAction).GotoActivity));
        }

        /// <summary>
        /// Each ComboBoxItem carries its Activity in Tag, so the selected item's Tag becomes the
        /// goto target. This depends on an item being selected, which InitializeComboBox arranges
        /// when the process has a StartActivity.
        /// </summary>
        private void SaveAndConfigure()
        {
            (this.EscItem.Action as BaseEscalation.Action.GotoActivityEscalationAction).GotoActivity = (Activity)((ComboBoxItem)this.cboGotoActivity.SelectedItem).Tag;
        }

        private void InitializeComboBox()
        {
            Process process = null;

            // For an activity parent, the owning process is reached through the activity's Process
            // property.
            if (this.EscItem.Parent is Process)
            {
                process = this.EscItem.Parent as Process;
            }
            else
            {
                process = (this.EscItem.Parent as Activity).Process;
            }

            // Cleared first so the list holds only the process's current activities.
            this.cboGotoActivity.Items.Clear();
            foreach (Activity activity in process.Activities)
            {
                var comboItem = new ComboBoxItem();
                comboItem.Content = activity.Name;
                comboItem.Tag = activity;

                // The start activity is the default target when the action has none stored.
                if (activity is StartActivity)
                {
                    comboItem.IsSelected = true;
                }

                this.cboGotoActivity.Items.Add(comboItem);
            }
        }

        private void ActivityGotoComboBoxSelection(Activity item)
        {
            if (item != null)
            {
                foreach (ComboBoxItem comboItem in this.cboGotoActivity.Items)
                {
                    // Reference comparison against the Tag, so only the same Activity instance is
                    // selected.
                    if ((comboItem.Tag as Activity) == item)
                    {
                        comboItem.IsSelected = true;
                    }
                }
            }
        }
    }
}
