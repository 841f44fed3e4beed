/*
 * A base control that lets the user pick a rule in cboRule, review its handler items in lvActions,
 * and move or enable and disable them. Choosing a rule calls SelectionChanged, which calls
 * RefreshActions. Each button click changes the selected item and then calls ToggleButtonsState to
 * recompute which buttons are usable. The hooks ItemMoved, RefreshActions, GetConfiguredRule and
 * GetConfiguredActions do nothing or return null here, so derived controls must override them. The
 * Refresh button resets IsConfigured, clears the rule choice and reloads, so LoadData rebuilds
 * everything from the refreshed form.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SourceCode.Workflow.Wizards.Forms.Controls
{
    public partial class RuleActionsControl : BaseControl
    {
        public RuleActionsControl()
        {
            this.InitializeComponent();
            // Runs after InitializeComponent because it fills in buttons that the XAML creates.
            this.InitializeResources();
        }

        protected override void InitializeResources()
        {
            // Each button gets a localized caption and icon, and the base call comes after the
            // four buttons are set.
            this.btnDisable.SetContent(SourceCode.Workflow.Wizards.Forms.Resources.Strings.btnDisable, this.GetImage(SourceCode.Workflow.Wizards.Forms.Resources.Images.Disable));
            this.btnEnable.SetContent(SourceCode.Workflow.Wizards.Forms.Resources.Strings.btnEnable, this.GetImage(SourceCode.Workflow.Wizards.Forms.Resources.Images.Enable));
            this.btnMoveDown.SetContent(SourceCode.Workflow.Wizards.Forms.Resources.Strings.btnMoveDown, this.GetImage(SourceCode.Workflow.Wizards.Forms.Resources.Images.MoveDown));
            this.btnMoveUp.SetContent(SourceCode.Workflow.Wizards.Forms.Resources.Strings.btnMoveUp, this.GetImage(SourceCode.Workflow.Wizards.Forms.Resources.Images.MoveUp));

            base.InitializeResources();
        }

        /// <summary>
        /// Does a linear search of the rule's overrides and returns the first item whose ID
        /// matches, or null when none matches.
        /// </summary>
        protected Design.Forms.EventingItem GetEventingItem(Design.Forms.WorkflowRule rule, Guid id)
        {
            foreach (Design.Forms.EventingItem item in rule.EventingItemOverrides)
                if (item.ID == id)
                    return item;

            return null;
        }

        private void btnMoveUp_Click(object sender, RoutedEventArgs e)
        {
            // At row 0 the target index would be -1, so this depends on ToggleButtonsState keeping
            // Move Up disabled on the first row.
            ItemMoved(lvActions.SelectedIndex, (lvActions.SelectedIndex - 1));
            ToggleButtonsState();
        }

        private void btnMoveDown_Click(object sender, RoutedEventArgs e)
        {
            ItemMoved(lvActions.SelectedIndex, (lvActions.SelectedIndex + 1));
            ToggleButtonsState();
        }

        private void lvActions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ToggleButtonsState();
        }

        private void cboRule_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.SelectionChanged();
        }

        private void btnEnable_Click(object sender, RoutedEventArgs e)
        {
            ((ViewModels.IHandlerItem)lvActions.SelectedValue).IsEnabled = true;
            // Recomputes the buttons so that Disable turns on and Enable turns off for the row
            // just changed.
            ToggleButtonsState();
        }

        private void btnDisable_Click(object sender, RoutedEventArgs e)
        {
            ((ViewModels.IHandlerItem)lvActions.SelectedValue).IsEnabled = false;
            ToggleButtonsState();
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Clearing IsConfigured makes LoadData treat the control as new, so saved choices are
            // not applied again over the refreshed form.
            this.IsConfigured = false;
            this.FormsWizard.RefreshForm();

            // Recreates the wizard's state on the refreshed form when it is missing, except for
            // the name "_base".
            if (!this.FormsWizard.ServerForm.States.Contains(this.FormsWizard.StateName) && this.FormsWizard.StateName != "_base")
                this.FormsWizard.ServerForm.BaseState.CreateSubState(this.FormsWizard.StateName);

            // The -1 makes SelectionChanged skip RefreshActions until LoadData picks a rule again.
            cboRule.SelectedIndex = -1;
            this.LoadData();
        }

        protected virtual void ToggleButtonsState()
        {
            // methodCheck becomes true only when the selected row is the action this wizard owns,
            // and only that row may be moved.
            bool methodCheck = false;
            bool enableMoveUp = false, enableMoveDown = false;
            ViewModels.IHandlerItem item = null;

            if (lvActions.SelectedItem != null)
                item = (ViewModels.IHandlerItem)lvActions.SelectedItem;

            if ((item != null) && (item is ViewModels.ActionModel))
            {
                // The cast assumes that every ActionModel wraps an Eventing.Action.
                string method = ((SourceCode.Forms.Authoring.Eventing.Action)item.InnerItem).Method;

                if (method == "StartProcess")
                {
                    // A StartProcess action counts only for a process wizard, and only when it is
                    // that wizard's Action.
                    if (this.FormsWizard is Interfaces.IFormsProcessWizard)
                    {
                        if (((Interfaces.IFormsProcessWizard)this.FormsWizard).Action.ID == item.ID)
                            methodCheck = true;
                    }
                }
                else
                {
                    if (this.FormsWizard is Interfaces.IFormsClientEventWizard)
                    {
                        Interfaces.IFormsClientEventWizard wiz = (Interfaces.IFormsClientEventWizard)this.FormsWizard;

                        // LoadProcess rows are matched to LoadAction and ActionProcess rows to
                        // SubmitAction; other methods never unlock moving.
                        if (method == "LoadProcess")
                        {
                            if (wiz.LoadAction.ID == item.ID)
                                methodCheck = true;
                        }
                        else if (method == "ActionProcess")
                        {
                            if (wiz.SubmitAction.ID == item.ID)
                                methodCheck = true;
                        }
                    }
                }
            }

            if (item != null && methodCheck)
            {
                // The first row cannot move up.
                if (lvActions.SelectedIndex > 0)
                    enableMoveUp = true;

                // On the last row, Move Down stays on only for an action whose Indent is not
                // "0,0,0,0". For example, the last of 5 rows with Indent "0,0,0,0" gets no Move
                // Down.
                if ((lvActions.SelectedIndex + 1) == lvActions.Items.Count)
                {
                    if ((item.InnerItem is SourceCode.Forms.Authoring.Eventing.Action) && item.Indent != "0,0,0,0")
                        enableMoveDown = true;
                }
                else if ((lvActions.SelectedIndex + 1) < lvActions.Items.Count)
                    enableMoveDown = true;
            }

            btnMoveDown.IsEnabled = enableMoveDown;
            btnMoveUp.IsEnabled = enableMoveUp;
            // Disable is on only when the selected item is currently enabled.
            btnDisable.IsEnabled = (lvActions.SelectedIndex >= 0 && lvActions.SelectedItem != null && (lvActions.SelectedItem as ViewModels.IHandlerItem).IsEnabled);
            // With a row selected, Enable is the opposite of Disable, so exactly one of the two is
            // usable.
            btnEnable.IsEnabled = (lvActions.SelectedIndex >= 0 && btnDisable.IsEnabled == false);
        }

        protected virtual void SelectionChanged()
        {
            // Skips the -1 that a refresh sets, so RefreshActions never runs without a rule.
            if (cboRule.SelectedIndex != -1)
                this.RefreshActions();
        }

        protected virtual void ItemMoved(int oldIndex, int newIndex)
        {
            // Do Nothing, must be implemented by child control.
        }

        protected virtual void RefreshActions()
        {
            // Do Nothing, must be implemented by child control.
        }

        protected virtual Design.Forms.WorkflowRule GetConfiguredRule()
        {
            // Implemented in Each Control
            return null;
        }

        protected virtual ViewModels.HandlerItemCollection GetConfiguredActions()
        {
            // Implemented in Each Control
            return null;
        }

        internal override bool Validate()
        {
            // Both checks run, so a missing rule and an empty action list are flagged together.
            bool result = true;

            // If Not Active, Do Not Validate
            if (this.IsActive)
            {
                if (cboRule.SelectedIndex == -1)
                {
                    this.FormsWizard.Host.ShowK2Error(cboRule, SourceCode.Workflow.Wizards.Forms.Resources.Strings.errPleaseSupplyValue);
                    result = false;
                }

                if (lvActions.Items.Count == 0)
                {
                    this.FormsWizard.Host.ShowK2Error(lvActions, SourceCode.Workflow.Wizards.Forms.Resources.Strings.errPleaseSupplyValue);
                    result = false;
                }
            }
            else
                result = false;

            return result;
        }
    }
}
