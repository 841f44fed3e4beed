/*
 * A WPF user control that edits one ActionRule through two combos: a participant count and an
 * outcome chosen from the supplied action names. The constructor fills both combos, shows the
 * rule's current values, and attaches Selected handlers that write each new choice straight back
 * into the same rule object. A check box toggles IsSelected, which shows or hides a highlight
 * rectangle and decides whether the hover animations run. Checking or unchecking also asks a
 * parent NewOutcomeRulesWizardControl, if that is the parent, to re-run CheckButtons. Dispose
 * detaches the two focus handlers and drops the rule reference.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace Sourcecode.WebDesigner.Designer
{
    public partial class NewActionRuleControl : UserControl, IDisposable
    {
        /// <summary>
        /// The rule is edited in place by the combo handlers; after Dispose it is null, so Rule
        /// then returns null.
        /// </summary>
        private ActionRule _actionRule;
        /// <summary>
        /// Only used when it is a NewOutcomeRulesWizardControl; any other parent object is ignored.
        /// </summary>
        private readonly object _parent;
        private bool _isSelected;

        public NewActionRuleControl(object parent, ActionRule actionRule, string[] actions)
        {
            _parent = parent;
            _actionRule = actionRule;
            InitializeComponent();

            Text1.Text = Sourcecode.WebDesigner.Designer.Resources.ActionRuleControl_Text1;
            Text2.Text = Sourcecode.WebDesigner.Designer.Resources.ActionRuleControl_Text2;

            ParticipantCombo.EnableNumeric();
            ParticipantCombo.SelectionText.GotFocus += SelectionText_GotFocus;

            // Items are added before the Selected handler is attached; the displayed text then
            // comes from the rule, e.g. a ParticipantCount of -1 shows the all-participants text.
            PopulateParticpantCombo();
            ParticipantCombo.Selected += ParticipantCombo_Selected;
            ParticipantCombo.SelectedItemText = SetParticipantComboText();

            if (actions != null)
            {
                // Tracks whether the rule's action appears in the supplied list, compared
                // case-insensitively.
                bool found = false;
                foreach (string action in actions)
                {
                    // A rule with no action takes the first supplied action as its default; from
                    // then on the condition is false.
                    if (string.IsNullOrEmpty(actionRule.SelectedAction))
                        actionRule.SelectedAction = action;
                    OutcomeCombo.AddItem(action, action);
                    // With actions {"Approve","Decline"} and a selected action of "approve", the
                    // second test matches the first item and found becomes true.
                    if (!string.IsNullOrEmpty(actionRule.SelectedAction) && string.Compare(action, actionRule.SelectedAction, StringComparison.CurrentCultureIgnoreCase) == 0)
                        found = true;
                }
                // An action not in the list, e.g. "Rework", is appended so the combo can still
                // show the rule's current value.
                if (!found)
                    OutcomeCombo.AddItem(actionRule.SelectedAction, actionRule.SelectedAction);
            }

            OutcomeCombo.Selected += OutcomeCombo_Selected;
            OutcomeCombo.SelectedItemText = actionRule.SelectedAction;
            OutcomeCombo.SelectionText.GotFocus += SelectionText_GotFocus;
        }

        private void SelectionText_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void OutcomeCombo_Selected(object sender, EventArgs e)
        {
            // Item data for this combo are the action strings themselves, so the cast takes the
            // chosen name.
            _actionRule.SelectedAction = (string)OutcomeCombo.SelectedItemData;
        }

        private void ParticipantCombo_Selected(object sender, EventArgs e)
        {
            // Items added by PopulateParticpantCombo carry int data (-1, 0 or 1 to 20); string
            // data is parsed as a long, e.g. "35" gives 35.
            if (ParticipantCombo.SelectedItemData is int)
                _actionRule.ParticipantCount = (int)ParticipantCombo.SelectedItemData;
            else if (ParticipantCombo.SelectedItemData is string)
            {
                long l = 0;
                if (long.TryParse(ParticipantCombo.SelectedItemData as string, out l))
                    _actionRule.ParticipantCount = l;
                else
                    throw new Exception();
            }
        }

        /// <summary>
        /// Fills the combo with -1 for all participants, 0 for none, then 1 to 20 as number words,
        /// registering each text through AddNumericSkip.
        /// </summary>
        private void PopulateParticpantCombo()
        {
            ParticipantCombo.AddItem(Sourcecode.WebDesigner.Designer.Resources.ActionRuleAllParticipants, -1);
            ParticipantCombo.AddNumericSkip(Sourcecode.WebDesigner.Designer.Resources.ActionRuleAllParticipants);
            ParticipantCombo.AddItem(Sourcecode.WebDesigner.Designer.Resources.ActionRuleNoParticipants, 0);
            ParticipantCombo.AddNumericSkip(Sourcecode.WebDesigner.Designer.Resources.ActionRuleNoParticipants);
            for (int i = 1; i <= 20; i++)
            {
                string numberName = GetNumberName(i);
                ParticipantCombo.AddItem(numberName, i);
                ParticipantCombo.AddNumericSkip(numberName);
            }
        }

        private string SetParticipantComboText()
        {
            // The count is cast to int; values outside -1 to 20 reach GetNumberName's default and
            // show as digits, e.g. 35 shows "35".
            switch ((int)_actionRule.ParticipantCount)
            {
                case -1:
                    return Sourcecode.WebDesigner.Designer.Resources.ActionRuleAllParticipants;
                case 0:
                    return Sourcecode.WebDesigner.Designer.Resources.ActionRuleNoParticipants;
                default:
                    return GetNumberName((int)_actionRule.ParticipantCount);
            }
        }

        /// <summary>
        /// Returns the localized word for 1 to 20; any other number, including negatives, is
        /// returned as its digit string, e.g. 21 gives "21".
        /// </summary>
        private string GetNumberName(int number)
        {
            switch (number)
            {
                case 1:
                    return Sourcecode.WebDesigner.Designer.Resources.NumberWord_1;
                case 2:
                    return Sourcecode.WebDesigner.Designer.Resources.NumberWord_2;
                case 3:
                    return Sourcecode.WebDesigner.Designer.Resources.NumberWord_3;
                case 4:
                    return Sourcecode.WebDesigner.Designer.Resources.NumberWord_4;
                case 5:
                    return Sourcecode.WebDesigner.Designer.Resources.NumberWord_5;
                case 6:
                    return Sourcecode.WebDesigner.Designer.Resources.NumberWord_6;
                case 7:
                    return Sourcecode.WebDesigner.Designer.Resources.NumberWord_7;
                case 8:
                    return Sourcecode.WebDesigner.Designer.Resources.NumberWord_8;
                case 9:
                    return Sourcecode.WebDesigner.Designer.Resources.NumberWord_9;
                case 10:
                    return Sourcecode.WebDesigner.Designer.Resources.NumberWord_10;
                case 11:
                    return Sourcecode.WebDesigner.Designer.Resources.NumberWord_11;
                case 12:
                    return Sourcecode.WebDesigner.Designer.Resources.NumberWord_12;
                case 13:
                    return Sourcecode.WebDesigner.Designer.Resources.NumberWord_13;
                case 14:
                    return Sourcecode.WebDesigner.Designer.Resources.NumberWord_14;
                case 15:
                    return Sourcecode.WebDesigner.Designer.Resources.NumberWord_15;
                case 16:
                    return Sourcecode.WebDesigner.Designer.Resources.NumberWord_16;
                case 17:
                    return Sourcecode.WebDesigner.Designer.Resources.NumberWord_17;
                case 18:
                    return Sourcecode.WebDesigner.Designer.Resources.NumberWord_18;
                case 19:
                    return Sourcecode.WebDesigner.Designer.Resources.NumberWord_19;
                case 20:
                    return Sourcecode.WebDesigner.Designer.Resources.NumberWord_20;
                default:
                    return number.ToString();
            }
        }

        /// <summary>
        /// Exposes the edited ActionRule as its base Rule type.
        /// </summary>
        public Rule Rule
        {
            get
            {
                return _actionRule;
            }
        }

        public void Dispose()
        {
            OutcomeCombo.SelectionText.GotFocus -= SelectionText_GotFocus;
            ParticipantCombo.SelectionText.GotFocus -= SelectionText_GotFocus;
            // The Selected handlers stay attached; only the rule reference is released.
            _actionRule = null;
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // Only a real change updates the highlight, so setting the same value again does
                // nothing.
                if (value != _isSelected)
                {
                    _isSelected = value;
                    SelectionRectangle.Opacity = _isSelected ? 1 : 0;
                    // On deselection the leave animation runs to reset the hover look, because the
                    // hover animations were skipped while selected.
                    if (!_isSelected)
                        MouseLeaveAnimation.Begin();
                }
            }
        }

        /// <summary>
        /// While selected, hover animations are skipped so they do not change the selected look.
        /// </summary>
        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!_isSelected)
                MouseEnterAnimation.Begin();
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!_isSelected)
                MouseLeaveAnimation.Begin();
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void OutcomeCombo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void ParticipantCombo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// The check box is the route by which selection changes; the wizard parent then
        /// re-evaluates its buttons.
        /// </summary>
        private void SelectedCheck_Checked(object sender, RoutedEventArgs e)
        {
            IsSelected = true;
            if (_parent is NewOutcomeRulesWizardControl)
                (_parent as NewOutcomeRulesWizardControl).CheckButtons();
        }

        private void SelectedCheck_Unchecked(object sender, RoutedEventArgs e)
        {
            IsSelected = false;
            if (_parent is NewOutcomeRulesWizardControl)
                (_parent as NewOutcomeRulesWizardControl).CheckButtons();
        }
    }
}
