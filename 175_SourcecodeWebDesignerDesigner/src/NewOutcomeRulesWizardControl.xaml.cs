/*
 * Edits an outcome's name and its ordered list of action and context rules as a wizard page. The
 * rules live only as child controls of OutcomeRulesStack, where every rule except the first is
 * preceded by an and/or statement control. New ids, selection, button state, validation and the
 * rule list returned by GetRules are all worked out by walking those children. The constructor
 * rebuilds the stack from the incoming rules through AddRule, the add and remove buttons edit it
 * in place, and IsComplete validates the name and then each rule. SetWizardContainer has to run
 * before OnActivated, PageHeading or DoFocus, which use the container without a null check.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Sourcecode.WebDesigner.Designer.CommonButtonIcons;
using Sourcecode.WebDesigner.Designer.DragDrop;
using Sourcecode.WebDesigner.Designer.MVC;
using Cons = SourceCode.WebDesigner.Designer.ObjectModel;
using System.Windows.Browser;
using System.Collections.Generic;

namespace Sourcecode.WebDesigner.Designer
{
	public partial class NewOutcomeRulesWizardControl : UserControl, IDisposable, IDragDrop, IDropdownParent, IWizardControl
	{
		private Cons.Process _process;
		/// <summary>
		/// Action names handed to every action rule control; null when there are none.
		/// </summary>
		private string[] _actions;
		private Panel _dragDropPanel = null;
		private bool _isStartActivity;
		private bool _isDisposed = false;
		private WizardContainer _wizardContainer = null;
		private bool _isMinMaxButtonEnabled;
		/// <summary>
		/// Reported through RequiresIcon and starts as true until the host sets it.
		/// </summary>
		private bool _requiresIcon = true;

		public NewOutcomeRulesWizardControl(Cons.Process process, string name, string description, Cons.EventedList<Cons.Rule> rules, string[] actions, bool isStartActivity, bool isServer)
		{
			_isStartActivity = isStartActivity;
			_actions = actions;
			_process = process;
			// An array holding one null or empty entry counts as no actions at all, so the field
			// becomes null.
			if (_actions != null && _actions.Length == 1 && string.IsNullOrEmpty(_actions[0]))
				_actions = null;

			this.InitializeComponent();

			Text4.Text = Sourcecode.WebDesigner.Designer.Resources.OutcomeRulesWizardControl_Text4;
			MainFrame.Text = Sourcecode.WebDesigner.Designer.Resources.OutcomeRules_SpecifyDetails;
			AddActionButton.Content = new IconTextContentControlSmall(new AddIcon14(), Sourcecode.WebDesigner.Designer.Resources.OutcomeRulesWizardControl_Text7);
			AddContextButton.Content = new IconTextContentControlSmall(new AddIcon14(), Sourcecode.WebDesigner.Designer.Resources.OutcomeRulesWizardControl_Text8);
			RemoveButton.Content = new IconTextContentControlSmall(new DeleteIcon14(), Sourcecode.WebDesigner.Designer.Resources.OutcomeRulesWizardControl_Text9);
			RemoveAllButton.Content = new IconTextContentControlSmall(new DeleteAllIcon14(), Sourcecode.WebDesigner.Designer.Resources.OutcomeRulesWizardControl_Text10);

			NameText.Text = name;

			// Rules are added in list order, and each one's PreceedingOperator decides whether an
			// and/or control goes above it.
			if (rules != null)
				foreach (Cons.Rule rule in rules)
					AddRule(rule);

			// if evaulating from server, only show add contxt
			if (isServer)
			{
				AddActionButton.Visibility = Visibility.Collapsed;
				AddActionSeparator.Visibility = Visibility.Collapsed;
				AddContextButton.Content = new IconTextContentControlSmall(new AddIcon14(), Sourcecode.WebDesigner.Designer.Resources.OutcomeRulesWizardControl_Text11);
			}

			// AddRule already refreshes the buttons for each rule; this call covers an empty or
			// null rule list.
			CheckButtons();

			//cirumvent Safari bug - 150913
			if (HtmlPage.BrowserInformation.ProductName == "Safari")
				NameText.AddHandler(Control.KeyUpEvent, new System.Windows.Input.KeyEventHandler(SafariBackspaceHandler.Backspace_KeyUp), true);
		}

		public string OutcomeName
		{
			get { return NameText.Text; }
		}

		#region Methods

		internal void SetDragDropPanel(Panel panel)
		{
			this._dragDropPanel = panel;
		}

		public void CancelDropdown()
		{
		}

		/// <summary>
		/// Appends one rule control to the bottom of the stack, first adding an and/or control when
		/// the rule's PreceedingOperator is above zero. Any rule that is not an ActionRule is
		/// treated as a ContextRule.
		/// </summary>
		private void AddRule(Cons.Rule rule)
		{
			if (rule is Cons.ActionRule)
			{
				Cons.ActionRule actionRule = rule as Cons.ActionRule;

				// create the and or control if above it is another rule
				if (actionRule.PreceedingOperator > 0)
				{
					OutcomeAndOrStatementControl andOrStatement = new OutcomeAndOrStatementControl(actionRule);
					OutcomeRulesStack.Children.Add(andOrStatement);
				}
				// The control gets this page and the shared actions list.
				NewActionRuleControl newActionRuleControl = new NewActionRuleControl(this, actionRule, _actions);
				OutcomeRulesStack.Children.Add(newActionRuleControl);
			}
			else
			{
				Cons.ContextRule contextRule = rule as Cons.ContextRule;
				// create the and or control if above it is another rule
				if (contextRule.PreceedingOperator > 0)
				{
					OutcomeAndOrStatementControl andOrStatement = new OutcomeAndOrStatementControl(contextRule);
					OutcomeRulesStack.Children.Add(andOrStatement);
				}

				NewContextRuleControl newActionRuleControl = new NewContextRuleControl(this, contextRule);
				OutcomeRulesStack.Children.Add(newActionRuleControl);
			}
			// The offset goes past the scrollable height measured before the new control is laid
			// out, so the view ends up at the bottom, where the new rule is.
			RulesScroller.ScrollToVerticalOffset(RulesScroller.ScrollableHeight + 100);
			CheckButtons();
		}
		#endregion

		#region IDisposable Members

		public bool IsDisposed
		{
			get { return _isDisposed; }
		}

		/// <summary>
		/// Runs only once because of the flag. It disposes the three known kinds of child control
		/// and then drops the references this page holds.
		/// </summary>
		public void Dispose()
		{
			if (!_isDisposed)
			{
				_isDisposed = true;

				foreach (FrameworkElement child in OutcomeRulesStack.Children)
					if (child is NewActionRuleControl)
						(child as NewActionRuleControl).Dispose();
					else if (child is OutcomeAndOrStatementControl)
						(child as OutcomeAndOrStatementControl).Dispose();
					else if (child is NewContextRuleControl)
						(child as NewContextRuleControl).Dispose();

				_process = null;
				_dragDropPanel = null;
				_actions = null;
				_wizardContainer = null;
			}
		}

		#endregion
	
		private void AddActionButton_Click(object sender, RoutedEventArgs e)
		{
			// Works out one more than the largest existing rule id, or 0 when there are no rules.
			// For ids 0, 3, 1 it goes 0→1, then 3≥1 gives 4, then 1<4 keeps 4.
			long highestId = 0;
			foreach (FrameworkElement child in OutcomeRulesStack.Children)
				if (child is NewActionRuleControl)
				{
					if ((child as NewActionRuleControl).Rule.Id >= highestId)
						highestId = (child as NewActionRuleControl).Rule.Id + 1;
				}
				else if (child is NewContextRuleControl)
				{
					if ((child as NewContextRuleControl).Rule.Id >= highestId)
						highestId = (child as NewContextRuleControl).Rule.Id + 1;
				}
			Cons.ActionRule actionRule = new Cons.ActionRule(highestId);
			// A nonzero id means other rules exist, so the new rule gets operator 1, and AddRule
			// then puts an and/or control above it.
			if (highestId > 0)
				actionRule.PreceedingOperator = 1;

			AddRule(actionRule);
		}

		private void AddContextButton_Click(object sender, RoutedEventArgs e)
		{
			// Same next-id scan as for action rules, so ids stay unique across both kinds of rule.
			long highestId = 0;
			foreach (FrameworkElement child in OutcomeRulesStack.Children)
				if (child is NewActionRuleControl)
				{
					if ((child as NewActionRuleControl).Rule.Id >= highestId)
						highestId = (child as NewActionRuleControl).Rule.Id + 1;
				}
				else if (child is NewContextRuleControl)
				{
					if ((child as NewContextRuleControl).Rule.Id >= highestId)
						highestId = (child as NewContextRuleControl).Rule.Id + 1;
				}
			Cons.ContextRule contextRule = new Cons.ContextRule(highestId);
			// Checks the new rule's Id rather than highestId to decide whether it needs a
			// preceding operator.
			if (contextRule.Id > 0)
				contextRule.PreceedingOperator = 1;
			
			AddRule(contextRule);

			// show the browser if a wizard
			if (_wizardContainer != null)
				_wizardContainer.ShowContextBrowser();
		}

		#region IDragDrop Members

		
		/// <summary>
		/// Passes the drag to the children in stack order and returns the first non-null target, so
		/// an upper rule wins over a lower one.
		/// </summary>
		public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
		{
			IDragDrop dragDrop = null;

			foreach (object obj in OutcomeRulesStack.Children)
			{
				if (obj is IDragDrop)
				{
					dragDrop = (obj as IDragDrop).OnDragOver(dragData, e);
					if (dragDrop != null)
						return dragDrop;
				}
			}

			return null;
		}

		public void OnDrop(object dragData, MouseEventArgs e)
		{
		}

		#endregion

		private void RemoveButton_Click(object sender, RoutedEventArgs e)
		{
			// run through list of rules and see which ones are selected and remove them
			bool removed = true;
			// Changing the children while enumerating them is not allowed, so each removal breaks
			// out of the scan and starts a new pass. The loop ends after a pass that removes
			// nothing.
			while (removed)
			{
				removed = false;
				foreach (FrameworkElement child in OutcomeRulesStack.Children)
				{
					if (child is NewActionRuleControl && (child as NewActionRuleControl).IsSelected)
					{
						(child as NewActionRuleControl).Dispose();
						// Every rule below the first is assumed to have an and/or control directly
						// above it, so that control is cast, disposed and removed with the rule.
						// For example, with [R0, AO, R1, AO, R2], removing R1 at index 2 leaves
						// [R0, AO, R2].
						int indexOf = OutcomeRulesStack.Children.IndexOf(child);
						if (indexOf > 0)
						{
							(OutcomeRulesStack.Children[indexOf - 1] as OutcomeAndOrStatementControl).Dispose();
							OutcomeRulesStack.Children.RemoveAt(indexOf - 1);
						}
						// otherwise if theres an and or control below it, remove the and or statement as well
						else if (OutcomeRulesStack.Children.Count > 2)
						{
							OutcomeRulesStack.Children.RemoveAt(indexOf + 1);
							ClearPreceedingOperator(OutcomeRulesStack.Children[indexOf + 1]);
						}
						OutcomeRulesStack.Children.Remove(child);
						removed = true;
						break;
					}
					else if (child is NewContextRuleControl && (child as NewContextRuleControl).IsSelected)
					{
						(child as NewContextRuleControl).Dispose();
						// Same index handling as for action rules above.
						int indexOf = OutcomeRulesStack.Children.IndexOf(child);
						if (indexOf > 0)
						{
							(OutcomeRulesStack.Children[indexOf - 1] as OutcomeAndOrStatementControl).Dispose();
							OutcomeRulesStack.Children.RemoveAt(indexOf - 1);
						}
						// otherwise if theres an and or control below it, remove the and or statement as well
						else if (OutcomeRulesStack.Children.Count > 2)
						{
							OutcomeRulesStack.Children.RemoveAt(indexOf + 1);
							ClearPreceedingOperator(OutcomeRulesStack.Children[indexOf + 1]);
						}
						OutcomeRulesStack.Children.Remove(child);
						removed = true;
						break;
					}

				}
			}
			CheckButtons();
		}

		/// <summary>
		/// Setting the operator to zero keeps the model in step with the stack: the rule has no
		/// and/or control above it, just as AddRule would build it.
		/// </summary>
		private void ClearPreceedingOperator(UIElement element)
		{
			if (element is NewActionRuleControl)
				(element as NewActionRuleControl).Rule.PreceedingOperator = 0;
			else if (element is NewContextRuleControl)
				(element as NewContextRuleControl).Rule.PreceedingOperator = 0;
		}

		/// <summary>
		/// Selects every rule and reuses the remove logic, so the and/or controls are removed
		/// together with their rules.
		/// </summary>
		private void RemoveAllButton_Click(object sender, RoutedEventArgs e)
		{
			foreach (FrameworkElement child in OutcomeRulesStack.Children)
				if (child is NewActionRuleControl)
					(child as NewActionRuleControl).IsSelected = true;
				else if (child is NewContextRuleControl)
					(child as NewContextRuleControl).IsSelected = true;
			// Null arguments are fine here because the click handler never reads them.
			RemoveButton_Click(null, null);
			CheckButtons();
		}

		public void OnDragLeave(object dragdata, System.Windows.Input.MouseEventArgs e)
		{
			// do nothing
		}

		/// <summary>
		/// Returns the rules in display order and skips the and/or controls, since each rule
		/// carries its own PreceedingOperator.
		/// </summary>
		internal Cons.EventedList<Cons.Rule> GetRules()
		{
			Cons.EventedList<Cons.Rule> list = new Cons.EventedList<Cons.Rule>();
			foreach (FrameworkElement child in OutcomeRulesStack.Children)
			{
				if (child is NewActionRuleControl)
					list.Add((child as NewActionRuleControl).Rule);
				else if (child is NewContextRuleControl)
					list.Add((child as NewContextRuleControl).Rule);
			}
			return list;
		}

		#region IWizardControl Members

		public bool ShowDataFieldsInContextBrowser
		{
			get { return true; }
		}

		public bool ShowReferenceFieldsInContextBrowser
		{
			get { return true; }
		}

		/// <summary>
		/// Checks the name first and returns false before looking at any rule. Then it stops at the
		/// first rule that is invalid, so at most one message is shown. When the name passes and
		/// there are no rules, the result is true.
		/// </summary>
		public bool IsComplete(bool showMessages)
		{			
			String invalidCharString = Cons.MVCBaseObject.GetInvalidChars(Cons.ValidationTypes.Outcome, NameText.Text);
			if (!String.IsNullOrEmpty(invalidCharString))
			{
				if (showMessages)
				{
					MessageBoxControl mc = Page.MainPage.ShowMessage(String.Format(Sourcecode.WebDesigner.Designer.Resources.OutcomeName_InvalidChars, invalidCharString, Cons.MVCBaseObject.ExtensiveInvalidCharacters), false);
					// The delegate is declared before it is assigned so that the handler can refer
					// to itself and unsubscribe when the box closes. Closing the box then puts
					// focus back on the name field and disposes the box.
					EventHandler del = null;
					del = delegate(object a, EventArgs b)
					{
						this.NameText.Focus();
						mc.Closed -= del;
						del = null;
						mc.Dispose();
						mc = null;
					};
					mc.Closed += del;
				}
				return false;
			}

			bool retVal = true;
			foreach (FrameworkElement child in OutcomeRulesStack.Children)
			{
				if (child is NewActionRuleControl)
				{
					// An action rule counts as incomplete until an action has been chosen.
					if (string.IsNullOrEmpty(((child as NewActionRuleControl).Rule as Cons.ActionRule).SelectedAction))
					{
						retVal = false;
						if (showMessages)
							Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.OutcomeRulesWizardControl_InvalidActionRule, false);
						break;
					}
				}
				else if (child is NewContextRuleControl)
				{
					if (!((child as NewContextRuleControl).Rule as Cons.ContextRule).IsValid())
					{
						retVal = false;
						if (showMessages)
							Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.OutcomeRulesWizardControl_InvalidContextRule, false);
						break;
					}
				}
			}

			return retVal;
		}

		public void ApplyToActivity(Cons.Activity activity)
		{
		}

		public void SetWizardContainer(WizardContainer wizardContainer)
		{
			_wizardContainer = wizardContainer;
		}

		/// <summary>
		/// Throws if SetWizardContainer has not been called.
		/// </summary>
		public void OnActivated()
		{
			_wizardContainer.CanInvokeClose();
			_wizardContainer.Focus();
		}

		public void OnDeactivated()
		{
			//do nothing
		}

		public string PageTitle
		{
			get { return Sourcecode.WebDesigner.Designer.Resources.OutcomeRules_PageTitle; }
		}

		public string PageHeading
		{
			// The heading comes from the container's current step, so it also needs the container
			// to be set.
			get { return _wizardContainer.GetStepName(); }
		}

		public double RequiredHeight
		{
			get { return 220; }
		}

		public string ContextBrowserHeading
		{
			get { return string.Empty; }
		}

		public double RequiredWidth
		{
			get { return 534; }
		}

		public bool RequiresContextBrowser
		{
			get { return true; }
		}

		public bool RequiresIcon
		{
			get { return _requiresIcon; }
			set { _requiresIcon = value; }
		}

		public bool RequiresUsersSearch
		{
			get { return false; }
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

		public bool ForceAllowBackButton()
		{
			return false;
		}

		public bool TryFinish()
		{
			// Finishing runs the full validation with messages shown.
			return IsComplete(true);
		}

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
			//do nothing
		}

		public bool ContextBrowserUsesSilverlightDragDrop
		{
			get { return true; }
		}

		public string ContextBrowserType
		{
			get { return "Rules"; }
		}

		public void SetDragPanel(Panel panel)
		{
			// do nothing
		}

		/// <summary>
		/// Single selection: marks the given rule and clears every other rule's flag. The remove
		/// buttons are not refreshed here.
		/// </summary>
		internal void SelectRule(NewActionRuleControl newActionRuleControl)
		{
			newActionRuleControl.IsSelected = true;
			foreach (FrameworkElement child in OutcomeRulesStack.Children)
			{
				if (child != newActionRuleControl)
				{
					if (child is NewActionRuleControl)
						(child as NewActionRuleControl).IsSelected = false;
					else if (child is NewContextRuleControl)
						(child as NewContextRuleControl).IsSelected = false;
				}
			}
		}

		public void SelectRule(NewContextRuleControl newContextRuleControl)
		{
			newContextRuleControl.IsSelected = true;
			foreach (FrameworkElement child in OutcomeRulesStack.Children)
			{
				if (child != newContextRuleControl)
				{
					if (child is NewActionRuleControl)
						(child as NewActionRuleControl).IsSelected = false;
					else if (child is NewContextRuleControl)
						(child as NewContextRuleControl).IsSelected = false;
				}
			}
		}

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

		public void OnPageSizeMaximized(Size newSize)
		{
		}

		public void OnPageSizeRestored()
		{
		}

		public int HelpId
		{
			get { return 10114; }
		}

		#endregion

		/// <summary>
		/// Enter moves the wizard on and Escape cancels it. Keys are ignored when there is no
		/// container or the container is wiped out. All the control KeyDown handlers below route
		/// here.
		/// </summary>
		private void OnKeyPress(Key key)
		{
			if (_wizardContainer != null && !_wizardContainer.IsWipedOut)
			{
				if (key == Key.Enter)
					_wizardContainer.InvokeNext();
				else if (key == Key.Escape)
					_wizardContainer.InvokeCancel();
			}
		}

		private void UserControl_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			OnKeyPress(e.Key);
		}

		private void NameText_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			OnKeyPress(e.Key);
		}

		private void AddActionButton_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			OnKeyPress(e.Key);
		}

		private void AddContextButton_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			OnKeyPress(e.Key);
		}

		private void RemoveButton_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			OnKeyPress(e.Key);
		}

		private void RemoveAllButton_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			OnKeyPress(e.Key);
		}

		#region IWizardControl Members


		public bool WaitForAsynchronousIsComplete()
		{
			return false;
		}

		public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
		{
		}

		/// <summary>
		/// Construction has no asynchronous work, so the host is told at once that the page is
		/// ready.
		/// </summary>
		public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
		{
			onInitializationCompleted(this);
		}

		#endregion

		internal void DoFocus()
		{
			_wizardContainer.Focus();
		}

		/// <summary>
		/// Remove is enabled only when at least one rule is selected. Remove-all is enabled
		/// whenever the stack has any children at all.
		/// </summary>
		internal void CheckButtons()
		{
			RemoveButton.IsEnabled = false;
			RemoveAllButton.IsEnabled = OutcomeRulesStack.Children.Count > 0;

			int selected = 0;
			foreach (FrameworkElement child in OutcomeRulesStack.Children)
			{
				if (child is NewActionRuleControl)
				{
					if ((child as NewActionRuleControl).IsSelected)
						selected++;
				}
				else if (child is NewContextRuleControl)
					if ((child as NewContextRuleControl).IsSelected)
						selected++;
			}
			if (selected > 0)
				RemoveButton.IsEnabled = true;
		}
	}
}
