/*
 * Presents the escalation wizard page where the user picks how the escalation is scheduled, and
 * writes that choice onto the escalation's Rule. The constructor builds a two-item selector whose
 * item order is fixed, and LoadData relies on that order. Each time the page is activated,
 * LoadData selects the item that matches the current Rule. When the page is validated, a missing
 * selection is reported next to the selector. A valid selection is saved through SaveData, which
 * replaces the Rule only when its type differs from the choice.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.Wizards.Escalations;
using wf_resource = SourceCode.Workflow.Wizards;
using wf_escalation = SourceCode.Workflow.Authoring;


namespace SourceCode.Workflow.Wizards.Escalations
{
    public partial class EscalationRulePage : WizardPage
    {
        /// <summary>
        /// Created once by InitializeActionSelector and hosted in gridActionSelector. Index 0 holds
        /// EscalateAfter and index 1 holds EscalateOn. LoadData addresses the items by these
        /// indexes, so adding or reordering items must be matched there. Dispose releases it and
        /// sets the field to null.
        /// </summary>
        public K2ActionSelector actionSelector = null;

        /// <summary>
        /// The value of each selector item's Tag. None is what SelectedType reports when nothing is
        /// selected. Only EscalateAfter and EscalateOn are added to the selector in this page.
        /// </summary>
        public enum EscalationRuleType
        {
            None,
            EscalateOn,
            EscalateAfter,
            EscalateInterval
        }

        public EscalationRulePage(wf_escalation.Escalation escalation)
            : base(escalation)
        {
            // InitializeComponent runs first so that gridActionSelector from the markup exists
            // before InitializeActionSelector adds the selector to it.
            InitializeComponent();
            InitializeResources();
            InitializeActionSelector();
            PageHelpIndex = "38004";
        }

        /// <summary>
        /// Write-only hook that lets the hosting code attach the owning wizard to this page.
        /// </summary>
        public WizardFramework.PropertyWizard baseWizard
        {
            set { Wizard = value; }
        }

        private wf_escalation.Escalation EscItem
        {
            get
            {
                // The as-cast yields null when DataObject is not an Escalation.
                return this.DataObject as wf_escalation.Escalation;
            }
        }

        #region Overrides

        protected override bool OnActivate()
        {
            // The selection is rebuilt from the model on every activation, so edits made to the
            // Rule elsewhere are picked up.
            LoadData();
            return true;
        }

        protected override bool OnDeactivate()
        {
            return true;
        }

        protected override bool OnValidate()
        {
            // Data is saved only after validation passes. Returning false leaves the Rule
            // untouched.
            if (ValidData())
            {
                SaveData();
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && actionSelector != null)
            {
                actionSelector.Dispose();
                actionSelector = null;
            }
            base.Dispose(disposing);
        }

        #region Methods

        private void InitializeResources()
        {
            try
            {
                using (SourceCode.Workflow.WizardFramework.Localization.ResManager rm =
                        new SourceCode.Workflow.WizardFramework.Localization.ResManager("SourceCode.Workflow.Wizards.Escalations.Resources.Resource"))
                {
                    rm.InitializeResources(this);
                }
            }
            catch (Exception ex)
            {
                ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle,
                    Framework.ModalWindowIconTypes.Error,
                    wf_resource.Resources.MessageBoxTitle_General,
                    ex.Message.ToString(),
                    Framework.ModalWindowButtonTypes.Ok);
            }
        }

        private void InitializeActionSelector()
        {
            // The null check keeps the items from being added twice and the selector from being
            // inserted twice into the grid.
            if (actionSelector == null)
            {
                actionSelector = new K2ActionSelector();

                K2ActionItem item = null;

                item = new K2ActionItem();
                item.Text = SourceCode.Workflow.Wizards.Escalations.Resources.Resource.actionitemEscalationRulePage_EscalateAfter;
                item.Tag = EscalationRuleType.EscalateAfter;
                actionSelector.Items.Add(item);

                item = new K2ActionItem();
                item.Text = SourceCode.Workflow.Wizards.Escalations.Resources.Resource.actionitemEscalationRulePage_EscalateOn;
                item.Tag = EscalationRuleType.EscalateOn;
                actionSelector.Items.Add(item);

                gridActionSelector.Children.Add(actionSelector);
            }
        }

        /// <summary>
        /// Both items are cleared first, so at most the matched item ends up selected. For example,
        /// a null Rule or an EscalateAfterRule selects item 0, and an EscalateOnRule selects item
        /// 1. Any other rule type leaves nothing selected, so ValidData fails until the user picks
        /// one.
        /// </summary>
        private void LoadData()
        {
            (actionSelector.Items[0] as K2ActionItem).IsSelected = false;
            (actionSelector.Items[1] as K2ActionItem).IsSelected = false;

            if ((this.DataObject as wf_escalation.Escalation).Rule == null)
            {
                (actionSelector.Items[0] as K2ActionItem).IsSelected = true;
            }
            if ((this.DataObject as wf_escalation.Escalation).Rule is SourceCode.Workflow.Design.Escalations.Rule.EscalateAfterRule)
            {
                (actionSelector.Items[0] as K2ActionItem).IsSelected = true;
            }
            if ((this.DataObject as wf_escalation.Escalation).Rule is SourceCode.Workflow.Design.Escalations.Rule.EscalateOnRule)
            {
                (actionSelector.Items[1] as K2ActionItem).IsSelected = true;
            }
        }

        private bool ValidData()
        {
            bool retVal = true;

            // With no selection, the error is attached to the selector and false blocks the page.
            // Otherwise any earlier error is cleared.
            if (actionSelector.SelectedItem == null)
            {
                retVal = false;
                this.ShowK2Error(actionSelector, SourceCode.Workflow.Wizards.Escalations.Resources.Resource.errEscalationRulePage_NoRuleSelected);
            }
            else
            {
                this.HideK2Error(actionSelector);
            }
            return retVal;
        }

        private void SaveData()
        {
            // The choice is read back from the Tag set in InitializeActionSelector. ValidData has
            // already ensured that an item is selected.
            EscalationRuleType tmpType = (EscalationRuleType)((actionSelector.SelectedItem as K2ActionItem).Tag);

            switch (tmpType)
            {
                // An existing EscalateAfterRule is kept as is, so its settings survive a save.
                // Only a null Rule or a rule of another type is replaced by a new, empty one.
                case EscalationRuleType.EscalateAfter:
                    //if a rule doesn't exist, create one
                    if (!(EscItem.Rule is SourceCode.Workflow.Design.Escalations.Rule.EscalateAfterRule))
                        EscItem.Rule = new SourceCode.Workflow.Design.Escalations.Rule.EscalateAfterRule();
                    break;
                case EscalationRuleType.EscalateOn:
                    //if a rule doesn't exist, create one
                    if (!(EscItem.Rule is SourceCode.Workflow.Design.Escalations.Rule.EscalateOnRule))
                        EscItem.Rule = new SourceCode.Workflow.Design.Escalations.Rule.EscalateOnRule();
                    break;
                // A None or EscalateInterval value leaves the Rule unchanged.
                default:
                    break;
            }
        }

        #endregion

        #region Properties

        public EscalationRuleType SelectedType
        {
            get
            {
                // Returns None instead of failing, so callers can query this property before any
                // selection exists.
                if (actionSelector.SelectedItem != null)
                {
                    return (EscalationRuleType)((actionSelector.SelectedItem as K2ActionItem).Tag);
                }
                else
                {
                    return EscalationRuleType.None;
                }
            }
        }

        #endregion
    }
}
