/*
 * A wizard page for editing a task group's name and deciding whether the group always applies or
 * applies only under conditions built from context rules. The constructor fills labels from
 * resources and picks the "always" or "condition" choice from the rules it is given. Conditions
 * are kept as NewContextRuleControl entries in OutcomeRulesStack, and each rule with a preceding
 * operator is placed after an OutcomeAndOrStatementControl connector. The choice handlers switch
 * RequiredHeight and RequiresContextBrowser and ask the wizard container to resize, so
 * SetWizardContainer must be called before they take effect. IsComplete validates the page, and
 * UpdateTaskGroup copies the name and rules onto a TaskGroupControl.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Sourcecode.WebDesigner.Designer.CommonButtonIcons;
using Sourcecode.WebDesigner.Designer.DragDrop;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace Sourcecode.WebDesigner.Designer
{
    public partial class TaskGroupEditControl : UserControl, IWizardControl, IDragDrop, IContextMenu, IDisposable
    {
        #region Fields

        /// <summary>
        /// Only stored and returned by IsMinMaxButtonEnabled; nothing else in this class reads it.
        /// </summary>
        private bool _isMinMaxButtonEnabled;
        private WizardContainer _wizardContainer;
        /// <summary>
        /// True only while the condition choice is active; reported through RequiresContextBrowser.
        /// </summary>
        private bool _requiresContextBrowser;
        /// <summary>
        /// Set by SetDragPanel as part of the drag-drop contract.
        /// </summary>
        private Panel _dragDropPanel;
        private bool _isDisposed;
        /// <summary>
        /// Page height reported to the wizard: 90 while the conditions grid is collapsed, 259 while
        /// it is visible. The constructor and both choice handlers keep this in step with
        /// ConditionsGrid.Visibility.
        /// </summary>
        private double _requiredHeight = 90;

        #endregion Fields

        #region Properties

        public bool IsMinMaxButtonEnabled
        {
            get
            {
                return _isMinMaxButtonEnabled;
            }
            set
            {
                _isMinMaxButtonEnabled = value;
            }
        }

        public bool ShowDataFieldsInContextBrowser
        {
            get
            {
                return true;
            }
        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get
            {
                return true;
            }
        }

        #endregion

        /// <summary>
        /// When isOnlyTaskGroup is set, both choices are disabled and a tooltip explains why, so
        /// the group can only be the always-applying kind. A null rules list throws at the first
        /// use of rules.
        /// </summary>
        public TaskGroupEditControl(string name, List<ContextRule> rules, bool isOnlyTaskGroup)
        {
            InitializeComponent();

            AddButton.Content = new IconTextContentControlSmall(new AddIcon14(), Sourcecode.WebDesigner.Designer.Resources.Button_Add);
            RemoveButton.Content = new IconTextContentControlSmall(new DeleteIcon14(), Sourcecode.WebDesigner.Designer.Resources.Button_Remove);
            RemoveAllButton.Content = new IconTextContentControlSmall(new DeleteAllIcon14(), Sourcecode.WebDesigner.Designer.Resources.Button_RemoveAll);

            MainFrame.Text = Sourcecode.WebDesigner.Designer.Resources.TaskGroupEditControl_Text1;
            Text1.Text = Sourcecode.WebDesigner.Designer.Resources.TaskGroupEditControl_Text2;
            TaskGroupAlwaysChoice.Content = Sourcecode.WebDesigner.Designer.Resources.TaskGroupEditControl_Text3;
            TaskGroupConditionChoice.Content = Sourcecode.WebDesigner.Designer.Resources.TaskGroupEditControl_Text4 + "...";

            if (isOnlyTaskGroup)
            {
                TaskGroupAlwaysChoice.IsEnabled = false;
                TaskGroupConditionChoice.IsEnabled = false;
                _requiresContextBrowser = false;
                TaskGroupToolTip.Text = Sourcecode.WebDesigner.Designer.Resources.TaskGroupEditControl_Text5;
                TaskGroupToolTipParent.Visibility = Visibility.Visible;
                // This empties the caller's list as well as the local view. It also forces the
                // count check below into the "always" branch.
                rules.Clear();
            }

            NameText.Text = name;

            if (rules.Count == 0)
            {
                // The Checked handlers guard on _wizardContainer, which is still null during
                // construction, so they do nothing if they fire here. That is why the constructor
                // sets the height, the flag and the grid visibility itself.
                TaskGroupAlwaysChoice.IsChecked = true;
                _requiresContextBrowser = false;
            }
            else
            {
                TaskGroupConditionChoice.IsChecked = true;
                TaskGroupConditionChoice.Content = Sourcecode.WebDesigner.Designer.Resources.TaskGroupEditControl_Text4 + ":";
                _requiredHeight = 259;
                _requiresContextBrowser = true;

                ConditionsGrid.Visibility = Visibility.Visible;

                // Rules are added in list order. AddRule puts a connector in front of any rule
                // whose PreceedingOperator is above zero, so the stack alternates rule, connector,
                // rule.
                foreach (ContextRule rule in rules)
                {
                    AddRule(rule);
                }
            }
        }

        #region Methods

        /// <summary>
        /// Checks run in a fixed order and return false at the first failure: an empty name, then
        /// invalid characters, then (under the condition choice only) no rules or an invalid rule.
        /// Messages are shown only when showMessages is true.
        /// </summary>
        public bool IsComplete(bool showMessages)
        {
            if (string.IsNullOrEmpty(NameText.Text))
            {
                if (showMessages)
                {
                    Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.TaskGroupEdit_SpecifyName, false);
                }
                return false;
            }

            // A non-empty result lists the offending characters, which are passed into the message
            // together with the full set of disallowed characters.
            string invalidCharacters = MVCBaseObject.GetInvalidChars(ValidationTypes.SpecialCharacters, NameText.Text);
            if (!string.IsNullOrEmpty(invalidCharacters))
            {
                if (showMessages)
                {
                    Page.MainPage.ShowMessage(string.Format(Sourcecode.WebDesigner.Designer.Resources.TaskGroupEdit_InvalidChars, invalidCharacters, MVCBaseObject.ExtensiveInvalidCharacters), false);
                }
                return false;
            }

            // IsChecked is a nullable bool, so it is compared with true rather than used directly.
            if (TaskGroupConditionChoice.IsChecked == true)
            {
                if (OutcomeRulesStack.Children.Count == 0)
                {
                    if (showMessages)
                    {
                        Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.TaskGroupEdit_SpecifyRule, false);
                    }
                    return false;
                }

                bool isValid = true;

                foreach (FrameworkElement obj in OutcomeRulesStack.Children)
                {
                    // Connector controls in the stack are skipped. Only the rules behind
                    // NewContextRuleControl entries are checked, and the loop stops at the first
                    // invalid one.
                    if (obj is NewContextRuleControl && !((obj as NewContextRuleControl).Rule as ContextRule).IsValid())
                    {
                        isValid = false;
                        break;
                    }
                }

                if (!isValid)
                {
                    if (showMessages)
                    {
                        Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.OutcomeRulesWizardControl_InvalidContextRule, false);
                    }
                    return false;
                }
            }

            return true;
        }

        public void ApplyToActivity(Activity activity)
        {
        }

        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            _wizardContainer = wizardContainer;
        }

        public void OnActivated()
        {
        }

        public string PageTitle
        {
            get
            {
                return Sourcecode.WebDesigner.Designer.Resources.TaskGroupEdit_Heading;
            }
        }

        /// <summary>
        /// Reads from _wizardContainer, so this throws if it is read before SetWizardContainer has
        /// been called.
        /// </summary>
        public string PageHeading
        {
            get
            {
                return _wizardContainer.GetStepName();
            }
        }

        public string ContextBrowserHeading
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Mirrors the field that the constructor and the choice handlers set. The host reads it
        /// along with RequiredHeight after RefreshCurrentPageSize.
        /// </summary>
        public bool RequiresContextBrowser
        {
            get
            {
                return _requiresContextBrowser;
            }
        }

        public bool RequiresUsersSearch
        {
            get
            {
                return false;
            }
        }

        public double RequiredHeight
        {
            get
            {
                return _requiredHeight;
            }
        }

        public void OnDeactivated()
        {
        }

        public bool TryFinish()
        {
            return true;
        }

        public double RequiredWidth
        {
            get
            {
                return 480;
            }
        }

        public bool BeforeNext()
        {
            return true;
        }

        public bool BeforeBack()
        {
            return true;
        }

        public bool ForceAllowNextButton()
        {
            return false;
        }

        /// <summary>
        /// Always reports the origin, and assignments are ignored.
        /// </summary>
        public Point Location
        {
            get
            {
                return new Point(0, 0);
            }
            set
            {
            }
        }

        public void OnClose()
        {
        }

        public bool RequiresIcon
        {
            get
            {
                return false;
            }
        }

        public bool ForceAllowBackButton()
        {
            return false;
        }

        public bool ContextBrowserUsesSilverlightDragDrop
        {
            get
            {
                return true;
            }
        }

        public string ContextBrowserType
        {
            get
            {
                return "DestinationSet";
            }
        }

        public void SetDragPanel(Panel panel)
        {
            _dragDropPanel = panel;
        }

        public void OnPageSizeRestored()
        {
        }

        public void OnPageSizeMaximized(Size size)
        {
        }

        public void OnContextMenu(ContextMenuEventArgs e)
        {
        }

        public bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }
        }

        /// <summary>
        /// Disposes each rule and connector control, then empties the stack. This is the same work
        /// as ClearTaskRules, plus setting the IsDisposed flag.
        /// </summary>
        public void Dispose()
        {
            _isDisposed = true;

            for (int i = 0; i < OutcomeRulesStack.Children.Count; i++)
            {
                NewContextRuleControl newContextRuleControl = OutcomeRulesStack.Children[i] as NewContextRuleControl;
                OutcomeAndOrStatementControl outcomeAndOrControl = OutcomeRulesStack.Children[i] as OutcomeAndOrStatementControl;

                if (newContextRuleControl != null)
                {
                    newContextRuleControl.Dispose();
                }
                else if (outcomeAndOrControl != null)
                {
                    outcomeAndOrControl.Dispose();
                }
            }

            OutcomeRulesStack.Children.Clear();
        }

        #endregion Methods

        #region Event Handlers

        /// <summary>
        /// Switching to "always" collapses the grid and drops the height to 90 before
        /// RefreshCurrentPageSize, so the wizard resizes to the new value. It then disposes and
        /// removes every rule.
        /// </summary>
        private void TaskGroupAlwaysChoice_Checked(object sender, RoutedEventArgs e)
        {
            if (TaskGroupAlwaysChoice != null && TaskGroupConditionChoice != null && _wizardContainer != null)
            {
                TaskGroupConditionChoice.Content = Sourcecode.WebDesigner.Designer.Resources.TaskGroupEditControl_Text4 + "...";
                _requiredHeight = 90;
                ConditionsGrid.Visibility = Visibility.Collapsed;
                _requiresContextBrowser = false;
                _wizardContainer.RefreshCurrentPageSize();

                ClearTaskRules();
            }
        }

        /// <summary>
        /// Switching to the condition choice shows the grid at height 259 and seeds the stack with
        /// a new rule whose id is 0. Rules were cleared when "always" was chosen, so the seed is
        /// normally the first entry.
        /// </summary>
        private void TaskGroupConditionChoice_Checked(object sender, RoutedEventArgs e)
        {
            if (TaskGroupAlwaysChoice != null && TaskGroupConditionChoice != null && _wizardContainer != null)
            {
                _requiredHeight = 259;
                ConditionsGrid.Visibility = Visibility.Visible;
                TaskGroupConditionChoice.Content = Sourcecode.WebDesigner.Designer.Resources.TaskGroupEditControl_Text4 + ":";
                _requiresContextBrowser = true;
                _wizardContainer.RefreshCurrentPageSize();

                AddRule(new ContextRule(0));
            }
        }

        /// <summary>
        /// Disposes each child according to its type before clearing, so no rule or connector is
        /// removed without being disposed.
        /// </summary>
        private void ClearTaskRules()
        {
            for (int i = 0; i < OutcomeRulesStack.Children.Count; i++)
            {
                if (OutcomeRulesStack.Children[i] is NewContextRuleControl)
                {
                    (OutcomeRulesStack.Children[i] as NewContextRuleControl).Dispose();
                }
                else if (OutcomeRulesStack.Children[i] is OutcomeAndOrStatementControl)
                {
                    (OutcomeRulesStack.Children[i] as OutcomeAndOrStatementControl).Dispose();
                }
            }

            OutcomeRulesStack.Children.Clear();
        }

        /// <summary>
        /// Names longer than 27 characters are cut for the header label. For example, a
        /// 30-character name shows its first 27 characters plus "...". The tooltip and
        /// TaskGroupName always get the full text.
        /// </summary>
        internal void UpdateTaskGroup(TaskGroupControl taskGroup)
        {
            //update name
            if (NameText.Text.Length > 27)
            {
                taskGroup.NameText.Text = NameText.Text.Substring(0, 27) + "...";
            }
            else
            {
                taskGroup.NameText.Text = NameText.Text;
            }

            ToolTipService.SetToolTip(taskGroup.stackPanelHeader, NameText.Text);
            taskGroup.TaskGroupName = NameText.Text;

            //update conditions
            if (TaskGroupAlwaysChoice.IsChecked == true)
            {
                // TaskRules is cleared in both branches. Under "always" it stays empty, and only
                // the rule text marks the group as unconditional.
                taskGroup.TaskRules.Clear();
                taskGroup.RuleText.Text = Sourcecode.WebDesigner.Designer.Resources.TaskGroupAlwaysRule;
            }
            else
            {
                taskGroup.TaskRules.Clear();

                // Only rule controls are copied, in stack order; connectors are skipped. The
                // operators still travel with each rule through its PreceedingOperator.
                for (int i = 0; i < OutcomeRulesStack.Children.Count; i++)
                {
                    NewContextRuleControl contextRuleControl = OutcomeRulesStack.Children[i] as NewContextRuleControl;

                    if (contextRuleControl != null)
                    {
                        taskGroup.TaskRules.Add(contextRuleControl.Rule as ContextRule);
                    }
                }

                taskGroup.RuleText.Text = Sourcecode.WebDesigner.Designer.Resources.TaskGroupConditionsRule;
            }
        }

        #endregion Event Handlers

        #region Rule Logic

        /// <summary>
        /// Keeps at most one rule selected: the given rule is marked and every other rule control
        /// is unmarked. RemoveButton_Click acts on this flag.
        /// </summary>
        public void SelectRule(NewContextRuleControl contextRule)
        {
            contextRule.IsSelected = true;

            foreach (FrameworkElement obj in OutcomeRulesStack.Children)
            {
                if (obj != contextRule && obj is NewContextRuleControl)
                {
                    (obj as NewContextRuleControl).IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Add is always enabled. Both remove buttons are disabled once the stack is empty.
        /// </summary>
        private void CheckButtons()
        {
            AddButton.IsEnabled = true;
            RemoveButton.IsEnabled = true;
            RemoveAllButton.IsEnabled = true;

            if (OutcomeRulesStack.Children.Count == 0)
            {
                RemoveAllButton.IsEnabled = false;
                RemoveButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// The new id is one more than the highest id among the existing rules. For example, with
        /// ids 0 and 1 the loop raises highestId to 1 and then to 2. An empty stack gives id 0.
        /// </summary>
        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            long highestId = 0;

            foreach (FrameworkElement obj in OutcomeRulesStack.Children)
            {
                if (obj is NewContextRuleControl && (obj as NewContextRuleControl).Rule.Id >= highestId)
                {
                    highestId = (obj as NewContextRuleControl).Rule.Id + 1;
                }
            }

            ContextRule contextRule = new ContextRule(highestId);

            // Every rule after the first gets operator 1, so AddRule puts a connector above it. A
            // rule with id 0 is added without a connector.
            if (contextRule.Id > 0)
            {
                contextRule.PreceedingOperator = 1;
            }

            AddRule(contextRule);
            CheckButtons();
        }

        /// <summary>
        /// The connector must go in before its rule so the stack keeps the rule, connector, rule
        /// order that removal depends on.
        /// </summary>
        private void AddRule(ContextRule contextRule)
        {
            if (contextRule.PreceedingOperator > 0)
            {
                OutcomeAndOrStatementControl andOrConnector = new OutcomeAndOrStatementControl(contextRule);
                OutcomeRulesStack.Children.Add(andOrConnector);
            }

            NewContextRuleControl newRuleControl = new NewContextRuleControl(this, contextRule);
            OutcomeRulesStack.Children.Add(newRuleControl);
        }

        /// <summary>
        /// For each selected rule, the control is disposed and then its neighbouring connector is
        /// removed. A later rule loses the connector above it. The first rule takes the connector
        /// below it when more rules follow, and the next rule's operator is reset to 0 because that
        /// rule becomes the first.
        /// </summary>
        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < OutcomeRulesStack.Children.Count; i++)
            {
                if (OutcomeRulesStack.Children[i] is NewContextRuleControl && (OutcomeRulesStack.Children[i] as NewContextRuleControl).IsSelected)
                {
                    NewContextRuleControl controlToRemove = (NewContextRuleControl)OutcomeRulesStack.Children[i];
                    controlToRemove.Dispose();
                    // The index is taken before any removal, so the neighbour positions below
                    // still match the current layout.
                    int indexOfControl = OutcomeRulesStack.Children.IndexOf(controlToRemove);

                    //if it's not the first rule in the group, remove the and/or control above it
                    if (indexOfControl > 0)
                    {
                        (OutcomeRulesStack.Children[indexOfControl - 1] as OutcomeAndOrStatementControl).Dispose();
                        OutcomeRulesStack.Children.RemoveAt(indexOfControl - 1);
                    }
                    else if (OutcomeRulesStack.Children.Count > 2)
                    {
                        // For example, with a stack of [R0, C, R1] and R0 selected, the count is
                        // 3, so C at index 1 is removed. R1 moves to index 1, its operator becomes
                        // 0, and removing R0 leaves [R1].
                        OutcomeRulesStack.Children.RemoveAt(indexOfControl + 1);
                        (OutcomeRulesStack.Children[indexOfControl + 1] as NewContextRuleControl).Rule.PreceedingOperator = 0;
                    }

                    OutcomeRulesStack.Children.Remove(controlToRemove);
                }
            }

            CheckButtons();
        }

        /// <summary>
        /// Removes every rule and connector, then disables the remove buttons because the stack is
        /// now empty.
        /// </summary>
        private void RemoveAllButton_Click(object sender, RoutedEventArgs e)
        {
            ClearTaskRules();
            CheckButtons();
        }

        #endregion Rule Logic

        #region Drag Drop

        /// <summary>
        /// Offers the drag to each child that implements IDragDrop, in stack order. It returns the
        /// first non-null target, or null when no child accepts it.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            IDragDrop dragDrop = null;

            //go through all children and find droppable
            foreach (object child in OutcomeRulesStack.Children)
            {
                if (child is IDragDrop)
                {
                    dragDrop = (child as IDragDrop).OnDragOver(dragData, e);

                    if (dragDrop != null)
                    {
                        return dragDrop;
                    }
                }
            }

            return null;
        }

        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {
        }

        #endregion

        public int HelpId
        {
            get
            {
                return 10152;
            }
        }

        /// <summary>
        /// Returns false, and BeginAsynchronousIsComplete below is empty, so this page offers only
        /// the synchronous IsComplete check.
        /// </summary>
        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {
        }

        /// <summary>
        /// All setup happens in the constructor, so the callback is invoked at once with this page.
        /// </summary>
        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            onInitializationCompleted(this);
        }
    }
}
