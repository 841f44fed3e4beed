using System;
using SourceCode.WebDesigner.Designer.ObjectModel;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media;
using System.Windows.Browser;
using Sourcecode.WebDesigner.Designer.OutcomeIcons;

using Sourcecode.WebDesigner.Designer;
namespace Sourcecode.WebDesigner.Designer
{
    /// <summary>
    /// Represents a 'Outcome' line. This includes:
    /// 1. The name of the outcome
    /// 2. Outcome Action rules
    /// 3. A 'Link To' that shows it's continuation
    /// </summary>
    public partial class NewOutcomeWizardLineControl : UserControl
    {
        /// <summary>
        /// Rows here are built and disposed by the wizard; Dispose clears these references, so
        /// nothing may use them afterwards.
        /// </summary>
        private Process _process;
        private NewOutcomesWizardControl _parentControl;
        
        private string _description;

        // These local variables reference the parent line
        private EventedList<Rule> _rules;
        private Line _linkedLine;

        // Control variables
        private int _level;
        /// <summary>
        /// When true, the outcome name drives every ActionRule's SelectedAction and an empty rule
        /// list is flagged as an error.
        /// </summary>
        private bool _allowActionUpdate;
        private string _currentActivityGuid;
        /// <summary>
        /// Holds the last destination the user accepted. It can lag behind LinkDropDown's selection
        /// while a loop prompt is still open, and the No path uses it to restore the old choice.
        /// </summary>
        private object _selectedLinkObject = null;
        private bool _isSelected = false;
        private bool _dontDelete = false;

        /// <summary>
        /// Creates a new instance of the NewOutcomewWizardLineControl class
        /// </summary>
        /// <param name="allowActionUpdate">True if action rules should be updated when the text changes.</param>
        /// <param name="linkedLine">The parent Line object. null if it is a new outcome.</param>
        /// <param name="rules">A reference to an EventedList Rule object. This is generally the Rules from the parent line that's references.</param>
        public NewOutcomeWizardLineControl(string currentActivityGuid, 
            NewOutcomesWizardControl parentControl, 
            Process process, 
            int level, 
            string name, 
            string description, 
            EventedList<Rule> rules, 
            Activity linkedActivity, 
            Line linkedLine, 
            bool allowActionUpdate)
        {
            _currentActivityGuid = currentActivityGuid;
            _allowActionUpdate = allowActionUpdate;
            _level = level;
            _linkedLine = linkedLine;
            _rules = rules;
            _parentControl = parentControl;
            _process = process;
            _description = description;

            // Named parts such as LinkDropDown and OutcomeName only exist after
            // InitializeComponent, so no field-only setup may move below a use of them.
            this.InitializeComponent();

            LinkDropDown.ResetIconBackground();

            OutcomeName.Text = name;

            // The "new step" entry carries null data and must go in first. SelectFirst,
            // ClearLinkedObject and the ItemCount check all rely on it sitting at index zero.
            LinkDropDown.AddItem(Sourcecode.WebDesigner.Designer.Resources.AddOutcomeNewStep, null, new LevelForwardIcon(), new LevelForwardIcon(), true);

            LinkDropDown.SelectFirst();

            // Each activity is offered as a destination, followed by its dangling lines (no
            // LinkedLine and no To). Those lines are shown in brackets, one level below their
            // source activity.
            foreach (Activity loopedActivity in process.Activities)
            {
                // An activity without a display name falls back to its first incoming line's name.
                // When FromLines is empty, the activity's own display name is used as it is.
                AddSelectableDestination(string.IsNullOrEmpty(loopedActivity.DisplayName) && loopedActivity.FromLines.Count > 0 ? loopedActivity.FromLines[0].DisplayName : loopedActivity.DisplayName, level, (int)loopedActivity.Level, loopedActivity, linkedActivity);

                foreach (Line childLine in loopedActivity.Lines)
                {
                    if (childLine.LinkedLine == null && childLine.To == null)
                    {
                        AddSelectableDestination("(" + childLine.DisplayName + ")", level, (int)childLine.From.Level + 1, childLine, linkedLine);
                    }
                }
            }

            // One item means only the "new step" entry exists, so the dropdown has nothing else to
            // offer.
            if (LinkDropDown.ItemCount <= 1)
            {
                LinkDropDown.Disable();
            }

            // The handler is attached only after population, so the selections made while building
            // the list never trigger the loop prompt.
            LinkDropDown.Selected += new EventHandler(LinkDropDown_Selected);

            CheckRules();

            // This is a workaround for a safari bug where textboxex is multi line
            if (HtmlPage.BrowserInformation.ProductName == "Safari")
            {
                OutcomeName.AddHandler(TextBox.KeyUpEvent, new KeyEventHandler(SafariBackspaceHandler.Backspace_KeyUp), true);
            }
        }

        /// <summary>
        /// Shows or hides the red error frames. The tooltip is set but never cleared here, so it
        /// stays after the error goes away.
        /// </summary>
        public void CheckRules()
        {
            // Outcome Action Rules - If this is not null and any rules have been deleted, show the error
            if (_rules != null && (Rules.Count == 0))
            {
                ToolTipService.SetToolTip(this, Sourcecode.WebDesigner.Designer.Resources.OutcomeRulesWizardControl_OutcomeActionRulesDeleted);
                ErrorRect1.Visibility = Visibility.Visible;
                ErrorRect2.Visibility = Visibility.Visible;

                return;
            }

            // Don't show outcome actin rules for links (if this was a new outcome)
            if (_rules == null || _rules.Count == 0)
            {
                // With no rules at all, this is an error only for rows that keep action rules in
                // step with their name.
                if (_allowActionUpdate)
                {
                    ToolTipService.SetToolTip(this, Sourcecode.WebDesigner.Designer.Resources.OutcomeRulesWizardControl_OutcomeActionRulesDeleted);
                    ErrorRect1.Visibility = Visibility.Visible;
                    ErrorRect2.Visibility = Visibility.Visible;
                    return;
                }
            }

            ErrorRect1.Visibility = Visibility.Collapsed;
            ErrorRect2.Visibility = Visibility.Collapsed;
        }

        internal bool AllowActionUpdate
        {
            get { return _allowActionUpdate; }
        }

        public Line LinkedLine
        {
            get { return _linkedLine; }
        }

        /// <summary>
        /// Populates the drop down control with destination objects
        /// </summary>
        /// <param name="text">The display name of the Activity/Line</param>
        /// <param name="level">The level attribute of the activity/line FromLines that the outcome resides in.</param>
        /// <param name="dataLevel">The level attribute of the Activity/Line</param>
        /// <param name="data">The Activity/Line object to add</param>
        /// <param name="selectedData">The Activity/Line that is already selected.</param>
        private void AddSelectableDestination(string text, int level, int dataLevel, object data, object selectedData)
        {
            // Any exception while adding one destination is swallowed. That destination is
            // silently left out, and the rest of the list still builds.
            try
            {
                if (data != null)
                {
                    // Earlier levels get a back icon, but only for activities that have incoming
                    // lines. Lines at earlier levels are never listed.
                    if (dataLevel > 0 && dataLevel < level)
                    {
                        if (data is Activity && (data as Activity).FromLines.Count > 0)
                            LinkDropDown.AddItem(text, data, new LevelBackIcon(), new LevelBackIcon(), true);
                    }

                    // An item at the row's own level is added only when the parent knows its Y
                    // position, and its icon shows whether it sits above or below. An item at
                    // exactly the same Y, or the current activity itself, is left out.
                    if (dataLevel > level)
                    {
                        LinkDropDown.AddItem(text, data, new LevelForwardIcon(), new LevelForwardIcon(), true);
                    }
                    else if (dataLevel == level && !double.IsNaN(_parentControl.ActivityControlYPos))
                    {
                        // If the control has not been added to the canvas then the 
                        // arror up / down will be null/Max value  which we don't want.
                        ActivityControl activityControl = data is Activity ? MainApplication.MainApplicationControl.Designer.GetActivityControl(data as Activity) : MainApplication.MainApplicationControl.Designer.GetLineControl(data as Line).DropBox;
                        MatrixTransform transform = (MatrixTransform)activityControl.TransformToVisual(MainApplication.MainApplicationControl.Designer.RenderRoot);
                        // The current activity is compared by its GUID in "B" format, for example
                        // {xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx}.
                        if (activityControl.Activity == null || _currentActivityGuid != activityControl.Activity.Guid.ToString("B"))
                        {
                            if (transform.Matrix.OffsetY < _parentControl.ActivityControlYPos)
                            {
                                LinkDropDown.AddItem(text, data, new LevelUpIcon(), new LevelUpIcon(), true);
                            }
                            else if (transform.Matrix.OffsetY > _parentControl.ActivityControlYPos)
                            {
                                LinkDropDown.AddItem(text, data, new LevelDownIcon(), new LevelDownIcon(), true);
                            }
                        }
                    }

                    // Selection is restored even when the item was not added, for example a
                    // back-level line. The dropdown can then show a destination that is not in its
                    // list.
                    if (data == selectedData)
                    {
                        LinkDropDown.SelectedItemData = data;
                        LinkDropDown.SelectedItemText = text;
                        LinkDropDown.CheckIcon();
                        _selectedLinkObject = data;
                    }
                    else
                    {
                        // A selected line that was previously linked to another line preselects
                        // that target.
                        if (selectedData is Line)
                        {
                            if (((Line)selectedData).LinkedLine == data)
                            {
                                LinkDropDown.SelectedItemData = data;
                                LinkDropDown.SelectedItemText = text;
                                LinkDropDown.CheckIcon();
                                _selectedLinkObject = data;
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        #region Properties

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public EventedList<Rule> Rules
        {
            get { return _rules; }
            set { _rules = value; }
        }

        #endregion

        /// <summary>
        /// For server wizards we need to check that the selected item 
        /// isn't an existing activity/line with an outcome at 
        /// the same level.  We also need to allow the creation
        /// of an event loop. If an event loop has been created we 
        /// position back that activity wihthout showing an error message
        /// </summary>
        void LinkDropDown_Selected(object sender, EventArgs e)
        {
            // Choosing an earlier-level destination in a server wizard asks for confirmation. No
            // restores the previous choice, and Yes accepts the new one.
            if (_parentControl.IsServerWizard && IsServerEventLoop())
            {
                MessageBoxControl mc = Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_LoopCheck, true);

                // Each handler unhooks itself from Closed, but it was attached to NoClicked or
                // YesClicked. The other button's handler also stays attached.
                EventHandler del = null;
                del = ((object a, EventArgs b) =>
                {
                    if (_selectedLinkObject == null)
                    {
                        LinkDropDown.SelectedItemData = null;
                        LinkDropDown.SelectionText.Text = Sourcecode.WebDesigner.Designer.Resources.AddOutcomeNewStep;
                        LinkDropDown.SetIcon(new LevelForwardIcon(), false);
                    }
                    else
                    {
                        LinkDropDown.SelectedItemData = _selectedLinkObject;
                        LinkDropDown.SelectionText.Text = GetItemName(_selectedLinkObject);
                        LinkDropDown.CheckIcon();
                    }

                    mc.Closed -= del;
                    del = null;
                    mc.Dispose();
                    mc = null;
                });

                mc.NoClicked += del;

                EventHandler del2 = null;
                del2 = ((object a, EventArgs b) =>
                {
                    _selectedLinkObject = LinkDropDown.SelectedItemData;
                    mc.Closed -= del2;
                    del2 = null;
                    mc.Dispose();
                    mc = null;
                });

                mc.YesClicked += del2;
            }
            else
            {
                _selectedLinkObject = LinkDropDown.SelectedItemData;
            }
        }

        /// <summary>
        /// A loop means the selected activity, or a line's source activity, has a level above 0 and
        /// below this row's level. For example, level 2 selected from a row at level 4.
        /// </summary>
        private bool IsServerEventLoop()
        {
            if (LinkDropDown.SelectedItemData is Activity)
            {
                var activity = LinkDropDown.SelectedItemData as Activity;
                if (activity != null && activity.Level > 0 && activity.Level < _level)
                {
                    return true;
                }
            }

            if (LinkDropDown.SelectedItemData is Line)
            {
                var line = LinkDropDown.SelectedItemData as Line;
                if (line != null && line.From.Level > 0 && line.From.Level < _level)
                {
                    return true;
                }
            }
            return false;
        }

        private string GetItemName(object item)
        {
            if (item is Activity)
            {
                return (item as Activity).DisplayName;
            }
            else if (item is Line)
            {
                var line = item as Line;
                return "(" + line.DisplayName + ")";
            }
            return string.Empty;
        }

        public object LinkedObject
        {
            get { return _selectedLinkObject; }
        }

        internal void Dispose()
        {
            // Removing with a new delegate still works because delegate equality compares target
            // and method.
            LinkDropDown.Selected -= new EventHandler(LinkDropDown_Selected);

            _process = null;
            _parentControl = null;
            _linkedLine = null;
            _rules = null;
            _selectedLinkObject = null;
        }


        #region Outcome Control Events

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!_isSelected)
            {
                MouseEnterAnimation.Begin();
            }
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!_isSelected)
            {
                MouseLeaveAnimation.Begin();
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;

                    SelectionRectangle.Visibility = _isSelected ? Visibility.Visible : Visibility.Collapsed;

                    if (!_isSelected)
                    {
                        MouseLeaveAnimation.Begin();
                    }
                }
            }
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        #endregion

        /// <summary>
        /// Creates the rule list if needed and appends an ActionRule with ID 0 for the given
        /// action.
        /// </summary>
        internal void AddDefaultRule(string action)
        {
            if (_rules == null)
                _rules = new EventedList<Rule>();
            ActionRule actionRule = new ActionRule(0);
            actionRule.SelectedAction = action;
            _rules.Add(actionRule);
        }

        public bool DontDelete
        {
            get { return _dontDelete; }
            set { _dontDelete = value; }
        }

        /// <summary>
        /// Renaming an outcome renames the action of each of its ActionRules, so the rules follow
        /// the name.
        /// </summary>
        private void OutcomeName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_allowActionUpdate)
            {
                if (_rules != null)
                {
                    foreach (Rule rule in _rules)
                    {
                        if (rule is ActionRule)
                        {
                            (rule as ActionRule).SelectedAction = OutcomeName.Text;
                        }
                    }
                }
            }
        }

        private void OutcomeName_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void OutcomeName_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Returns false for a blank name or one with invalid name characters. When showMessage is
        /// true, it also shows a message that puts focus back in the name box once closed.
        /// </summary>
        internal bool CheckOutcomeName(bool showMessage)
        {
            if (string.IsNullOrEmpty(OutcomeName.Text.Trim()))
            {
                if (showMessage)
                {
                    MessageBoxControl mc = Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.OutcomeName_Empty, false);
                    
                    EventHandler del = null;
                    del = ((object a, EventArgs b) =>
                        {
                            OutcomeName.Focus();
                            mc.Closed -= del;
                            del = null;
                            mc.Dispose();
                            mc = null;
                        });

                    mc.Closed += del;

                }
                return false;
            }

            var s = MVCBaseObject.GetInvalidChars(ValidationTypes.NameOnly, OutcomeName.Text);
            if(!string.IsNullOrEmpty(s))
            {
                if (showMessage)
                {
                    MessageBoxControl mc = Page.MainPage.ShowMessage(string.Format(Sourcecode.WebDesigner.Designer.Resources.OutcomeName_InvalidChars, s, MVCBaseObject.ExtensiveInvalidCharacters), false);
                    
                    EventHandler del = null;
                    del = ((object a, EventArgs b) =>
                    {
                        OutcomeName.Focus();
                        mc.Closed -= del;
                        del = null;
                        mc.Dispose();
                        mc = null;
                    });

                    mc.Closed += del;
                }
                return false;
            }
            return true;
        }

        internal void PointBack(Activity activity)
        {
            try
            {
                // Any failure, such as a null activity, is swallowed and leaves the selection
                // partly updated.
                LinkDropDown.SelectedItemData = activity;
                LinkDropDown.SelectedItemText = activity.DisplayName;
                LinkDropDown.CheckIcon();
                _selectedLinkObject = activity;
            }
            catch
            {
            }
        }

        private void SelectedCheck_Checked(object sender, RoutedEventArgs e)
        {
            IsSelected = true;
            _parentControl.CheckButtons();
        }

        private void SelectedCheck_Unchecked(object sender, RoutedEventArgs e)
        {
            IsSelected = false;
            _parentControl.CheckButtons();
        }

        /// <summary>
        /// This is called if the user opted to convert a destination activity to a Iterator 
        /// and then chose to cancel 
        /// </summary>
        internal void ClearLinkedObject()
        {
            // Resets the selection to the "new step" entry, whose data is null.
            LinkDropDown.SelectFirst();
            _selectedLinkObject = LinkDropDown.SelectedItemData;
        }

        /// <summary>
        /// This is called when an activity has been changed from an Iterator activity 
        /// and then the Iterator destination has been changed to an activity deleted 
        /// the Iterator activity. Current decides to stick with the new Iterator destination 
        /// and not the original destination selected.
        /// </summary>
        /// <param name="newLinkedObject"></param>
        internal void SetLinkedObject(object newLinkedObject)
        {
            // Only the stored link changes; the dropdown display is left as it was.
            _selectedLinkObject = newLinkedObject;
        }
    }
}
