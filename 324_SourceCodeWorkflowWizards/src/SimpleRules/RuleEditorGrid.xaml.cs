/*
 * Editor panel for a simple rule. The rule is shown as one list of expression items alternating
 * with boolean operator items (expression, operator, expression, ...), and each item carries a
 * grouping level. Initialize stores the host window handle, plugin context and source rule, then
 * fills the list from the rule's pairs. Ribbon buttons add, edit or remove expressions through a
 * modal add/edit dialog, or raise and lower the level of a selected operator and its two operands.
 * ToggleRibbonButtons resets the button states after each change or selection change. GetRule
 * reads the list back into a new rule made of cloned pairs.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Workflow.Authoring;
using System.Windows.Interop;
using SourceCode.Workflow.Design.SimpleRules;
using DSD = SourceCode.Workflow.Design.SimpleRules;
using SourceCode.Workflow.Design;
using SourceCode.Framework;
using SourceCode.Workflow.VisualDesigners;
using System.Drawing.Imaging;
using SourceCode.Workflow.WizardFramework.Controls;

namespace SourceCode.Workflow.Wizards.SimpleRules
{
	/// <summary>
	/// Interaction logic for RuleEditorGrid.xaml
	/// </summary>
	public partial class RuleEditorGrid : Grid	
	{
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="RuleEditorGrid"/> class.
        /// </summary>
        public RuleEditorGrid()
        {
            // InitializeComponent must run first, because the ribbon setup and the
            // SelectionChanged hook below use controls it creates.
            InitializeComponent();
            InitializeK2Ribbon();
            this.ruleList.SelectionChanged += this.ruleList_SelectionChanged;
        }

        /// <summary>
        /// Gives each ribbon action its resource text and an icon. The left and right arrows stand
        /// for lowering and raising a selected operator's level.
        /// </summary>
        private void InitializeK2Ribbon()
        {
            this.addAction.SetContent(SimpleRules.Resources.AddDestSetUsersPage_ActionAdd, this.GetImage(Outcome.Resources.Resource.AddImage));
            this.editAction.SetContent(SimpleRules.Resources.AddDestSetUsersPage_ActionEdit, this.GetImage(Outcome.Resources.Resource.EditImage));
            this.removeAction.SetContent(SimpleRules.Resources.AddDestSetUsersPage_ActionRemove, this.GetImage(Outcome.Resources.Resource.RemoveImage));
            this.removeAllAction.SetContent(SimpleRules.Resources.AddDestSetUsersPage_ActionRemoveAll, this.GetImage(Outcome.Resources.Resource.RemoveAllImage));
            this.moveLeftAction.SetContent(SimpleRules.Resources.AddDestSetUsersPage_ActionLeft, this.GetImage(SimpleRules.Resources.LeftArrow));
            this.moveRightAction.SetContent(SimpleRules.Resources.AddDestSetUsersPage_ActionRight, this.GetImage(SimpleRules.Resources.RightArrow));
        }

        private void AddAction_Click(object sender, RoutedEventArgs e)
        {
            this.AddExpression();
        }

        private void EditAction_Click(object sender, RoutedEventArgs e)
        {
            this.BeginExpressionEdit();
        }

        private void RemoveAction_Click(object sender, RoutedEventArgs e)
        {
            this.RemoveExpression();
        }

        /// <summary>
        /// An empty list returns before any question is shown. Otherwise every item is cleared, but
        /// only after the user answers Yes.
        /// </summary>
        private void RemoveAllAction_Click(object sender, RoutedEventArgs e)
        {
            if (this.ruleList.Items.Count == 0)
            {
                return;
            }

            var messageBoxResult = VisualDesigners.WizardHost.ModalWindow.ShowMessage(ModalWindowIconTypes.Question, Wizards.Resources.MessageBoxTitle_General, 
                DestinationRule.Resources.confirmRemoveAllRules, new ModalWindowButtonTypes[] { ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No });
            if (messageBoxResult == ModalWindowButtonTypes.Yes)
            {
                this.ruleList.Items.Clear();
            }
        }

        private void MoveLeftAction_Click(object sender, RoutedEventArgs e)
        {
            this.DecreasePrecedence();
        }

        private void MoveRightAction_Click(object sender, RoutedEventArgs e)
        {
            this.IncreasePrecedence();
        }

        private void ruleList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.ToggleRibbonButtons();
        }

        /// <summary>
        /// Wraps a bitmap resource in a WPF Image by converting it as PNG, so it can serve as
        /// ribbon button content.
        /// </summary>
        private Image GetImage(System.Drawing.Bitmap image)
        {
            Image imageRemoveAll = new Image();
            imageRemoveAll.Source = CommonMethods.CreateBitmapFromSource(image, ImageFormat.Png);
            return imageRemoveAll;
        }

        /// <summary>
        /// Only a double-click made with the left button held opens the editor. Operator items are
        /// then turned away inside BeginExpressionEdit.
        /// </summary>
        private void RuleList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.BeginExpressionEdit();
            }
        }


		#endregion
		#region Public Methods
		public void Initialize (IntPtr windowHandle, object pluginContext, SimpleRule rule)
		{
			Initialize (windowHandle, pluginContext, null, rule);
		}

		/// <summary>
		/// Must run before the add and edit dialogs are used, since they take the window handle and
		/// plugin context stored here.
		/// </summary>
		public void Initialize (IntPtr windowHandle, object pluginContext, object ruleContext, SimpleRule rule)
		{
			_windowHandle = windowHandle;
			_pluginContext = pluginContext;
			_rule = rule;

			RefreshFromModel();

            this.ToggleRibbonButtons();
		}

        /// <summary>
        /// Remove and Edit apply only to a selected expression, never to an operator, because an
        /// operator is removed together with its expression. Move right is enabled for any selected
        /// operator, with no upper level limit. Move left is enabled only while the level is above
        /// 0, matching the floor in DecreasePrecedence.
        /// </summary>
        private void ToggleRibbonButtons()
        {
            this.removeAction.IsEnabled = this.ruleList.SelectedItem != null && !((this.ruleList.SelectedItem as ExpressionListBoxItem).ExpressionLevelPair.Exp is Operator);
            this.removeAllAction.IsEnabled = Common.GetRemoveAllEnabledState(this.ruleList.Items);
            this.editAction.IsEnabled = this.removeAction.IsEnabled;
            var moveLeftFlag = false;
            var moveRightFlag = false;
            if (this.ruleList.SelectedItem != null)
            {
                var expr = this.ruleList.SelectedItem as ExpressionListBoxItem;
                if (expr != null && expr.ExpressionLevelPair.Exp is Operator)
                {
                    moveLeftFlag = expr.ExpressionLevelPair.Level > 0;
                    moveRightFlag = true;
                }
            }
            this.moveRightAction.IsEnabled = moveRightFlag;
            this.moveLeftAction.IsEnabled = moveLeftFlag;
        }

		/// <summary>
		/// Appends one list item per expression, in the rule's order, and does not clear the list
		/// first. Each item holds the same pair object the rule holds, so level changes made by
		/// SetItemLevel also alter the source rule's pairs.
		/// </summary>
		private void RefreshFromModel ()
		{
			if (_rule == null)
			{
				return;
			}

			// This should be fine, because the class is only created once the user gets to this step in the wizard.            
			foreach (var item in _rule.Expressions)
			{
				this.ruleList.Items.Add(new ExpressionListBoxItem(item));
			}
		}
        
		/// <summary>
		/// Builds a fresh rule from the list in its displayed order. Each pair is cloned, so the
		/// result shares no pair objects with the list items. An empty list yields a rule with no
		/// expressions.
		/// </summary>
		public SimpleRule GetRule ()
		{
			var rule = new SimpleRule();
			
			// loop through all the entries in the expression listbox and clone the exp-level pairs into the rule
			foreach (ExpressionListBoxItem expListItem in this.ruleList.Items)
			{
				rule.Expressions.Add(expListItem.ExpressionLevelPair.Clone<ExpressionLevelPair>());
			}

			return rule;
		}
        
		#endregion
            
		#region Private Methods
        /// <summary>
        /// Raises the selected operator's level by one and spreads the new level to its operands
        /// through SetLevel. A selection that is not an operator is ignored.
        /// </summary>
        private void IncreasePrecedence()
        {
            if (this.ruleList.SelectedItem == null)
            {
                return;
            }

            var item = this.ruleList.SelectedItem as ExpressionListBoxItem;
            if (item == null)
            {
                return;
            }

            // Operators only....
            if (!(item.ExpressionLevelPair.Exp is Operator))
            {
                return;
            }

            var index = this.ruleList.Items.IndexOf(item);
            var level = item.ExpressionLevelPair.Level + 1;

            this.SetLevel(index, level);
            this.ToggleRibbonButtons();
        }

        /// <summary>
        /// Lowers the selected operator's level by one. An operator already at level 0 is left as
        /// it is, so levels never go negative.
        /// </summary>
        private void DecreasePrecedence()
        {
            if (this.ruleList.SelectedItem == null)
            {
                return;
            }

            var item = this.ruleList.SelectedItem as ExpressionListBoxItem;
            if (item == null)
            {
                return;
            }

            // Operators only....
            if (!(item.ExpressionLevelPair.Exp is Operator))
            {
                return;
            }

            var index = this.ruleList.Items.IndexOf(item);
            var level = item.ExpressionLevelPair.Level - 1;
            if (level < 0)
            {
                return;
            }

            this.SetLevel(index, level);
            this.ToggleRibbonButtons();
        }

        /// <summary>
        /// Sets the operator at index and its two operands to level. Operators sit at odd indexes,
        /// so index - 2 is the previous operator and index + 2 the next one. A shared operand is
        /// changed only when that neighbouring operator's level is not above the new level, so a
        /// higher-level neighbour keeps its operand. Example: with A0 AND0 B0 OR0 C0, raising OR
        /// (index 3) to 1 works like this: AND at index 1 has level 0, so B becomes 1; index 5 is
        /// past the end, so C becomes 1. The result is A AND (B OR C).
        /// </summary>
        private void SetLevel(int index, int level)
        {
            // Set the item to the left, if any
            if (index - 2 > 0)
            {
                var priorItem = this.ruleList.Items[index - 2] as ExpressionListBoxItem;
                if (priorItem != null && priorItem.ExpressionLevelPair.Level <= level)
                {
                    this.SetItemLevel(index - 1, level);
                }
            }
            else
            {
                this.SetItemLevel(index - 1, level);
            }

            // Set the item itself, if any
            this.SetItemLevel(index, level);

            // Set the item on the right, if any
            if (index + 2 < this.ruleList.Items.Count)
            {
                var nextItem = this.ruleList.Items[index + 2] as ExpressionListBoxItem;
                if (nextItem != null && nextItem.ExpressionLevelPair.Level <= level)
                {
                    this.SetItemLevel(index + 1, level);
                }
            }
            else
            {
                this.SetItemLevel(index + 1, level);
            }
        }

        /// <summary>
        /// Changes the pair in place, then calls Refresh so the item rebuilds its displayed content
        /// from the new level. Entries that are not ExpressionListBoxItem are skipped.
        /// </summary>
        private void SetItemLevel(int itemIndex, int level)
        {
            var item = this.ruleList.Items[itemIndex] as ExpressionListBoxItem;
            if (item == null)
            {
                return;
            }
            
            item.ExpressionLevelPair.Level = level;
            item.Refresh();
        }


        /// <summary>
        /// Removes the selected expression together with one adjacent operator, so the list keeps
        /// alternating. Example: in A AND B OR C, removing B (index 2) takes out B and then AND at
        /// index 1, leaving A OR C. Removing A (index 0) shifts AND to index 0; items remain after
        /// it, so AND is removed too, leaving B OR C. Removing the only item removes nothing else.
        /// </summary>
        private void RemoveExpression()
        {
            if (this.ruleList.SelectedItem == null)
            {
                return;
            }

            var expressionLevelPair = (this.ruleList.SelectedItem as ExpressionListBoxItem).ExpressionLevelPair;

            if (expressionLevelPair == null)
            {
                return;
            }

            if (expressionLevelPair.Exp is Operator)
            {
                return;
            }
                                    
            // The index is captured before RemoveAt, because removing the selected item changes
            // the selection.
            var index = this.ruleList.SelectedIndex;

            this.ruleList.Items.RemoveAt(this.ruleList.SelectedIndex);
            if (index > 0)
            {
                this.ruleList.Items.RemoveAt(index - 1);
            }
            else if (this.ruleList.Items.Count - 1 > index)
            {
                // remove the operator after the item
                this.ruleList.Items.RemoveAt(index);
            }

            this.ToggleRibbonButtons();
        }

        /// <summary>
        /// Opens the add/edit dialog filled with the selected expression. For any expression after
        /// the first, the dialog also shows the operator that precedes it. On OK, both items are
        /// replaced with new list items that keep their old levels, so the grouping survives the
        /// edit. Cancel leaves the list unchanged.
        /// </summary>
        private void BeginExpressionEdit()
        {
			if (this.ruleList.SelectedItem == null)
			{
				return;
			}

            var expressionLevelPair = (this.ruleList.SelectedItem as ExpressionListBoxItem).ExpressionLevelPair;

            if (expressionLevelPair == null)
            {
                return;
            }

            if (expressionLevelPair.Exp is Operator)
            {
                return;
            }
            
            AddEditRule addEditRuleWindow = null;
            try
            {
                addEditRuleWindow = new AddEditRule();

                // The first expression has no preceding operator, so the operator choice is
                // offered only for later expressions.
                if (this.ruleList.SelectedIndex > 0)
                {
                    addEditRuleWindow.IsBooleanOperatorEnabled = true;
                    addEditRuleWindow.IsBooleanOperatorVisible = true;

                    var item = this.ruleList.Items[this.ruleList.SelectedIndex - 1] as ExpressionListBoxItem;
                    if (item != null && item.ExpressionLevelPair != null)
                    {
                        var op = item.ExpressionLevelPair.Exp as Operator;
                        if (op != null)
                        {
                            addEditRuleWindow.SelectedBooleanOperator = op.Op;
                        }
                    }
                }

                addEditRuleWindow.IsLogicalDataVisible = true;
                addEditRuleWindow.IsLogicalFunctionVisible = true;
                addEditRuleWindow.PluginContext = this._pluginContext;
                addEditRuleWindow.Expression = expressionLevelPair.Exp as DSD.Expression;

                // The 300 by 350 dialog is disposed by the using block. DialogResult is read right
                // after Show returns.
                using (var requestionModalWindow =
                    VisualDesigners.WizardHost.ModalWindow.ShowModalWindow(_windowHandle, addEditRuleWindow, new Size(300, 350), false))
                {
                    //initialize the control
                    addEditRuleWindow.Initialize(requestionModalWindow);
    
                    requestionModalWindow.SetTitle(SimpleRules.Resources.AddEditRuleFormTitle);
                    requestionModalWindow.IsDefaultButtonBehaviourEnabled = true;
                    requestionModalWindow.CreateButtonArea(true);
                    requestionModalWindow.ShowButton(ModalWindowButtonTypes.OK);
                    requestionModalWindow.ShowButton(ModalWindowButtonTypes.Cancel);
                    requestionModalWindow.Show();
    
                    if (requestionModalWindow.DialogResult != null &&
                        (System.Windows.Forms.DialogResult)requestionModalWindow.DialogResult == System.Windows.Forms.DialogResult.OK)
                    {
                        if (addEditRuleWindow.IsBooleanOperatorEnabled)
                        {
                            // The operator item is replaced rather than edited: a new pair is
                            // built from the chosen operator and given the old operator's level.
                            var boolOperatorPair = new DSD.ExpressionLevelPair(addEditRuleWindow.SelectedBooleanOperator);
                            var boolOperatorIndex = this.ruleList.SelectedIndex - 1;
                            if (boolOperatorIndex > 0)
                            {
                                var boolOperatorPriorLevel = ((ExpressionListBoxItem)this.ruleList.Items[boolOperatorIndex]).ExpressionLevelPair.Level;
                                boolOperatorPair.Level = boolOperatorPriorLevel;
                                this.ruleList.Items.RemoveAt(boolOperatorIndex);
                                this.ruleList.Items.Insert(boolOperatorIndex, new ExpressionListBoxItem(boolOperatorPair));
                            }
                        }
    
                    
    
                        // The expression item is likewise swapped for a new one at the same index,
                        // carrying the old item's level.
                        var index = this.ruleList.SelectedIndex;
                        var newExpressionLevelPair = new DSD.ExpressionLevelPair(addEditRuleWindow.Expression);
                        var priorLevel = ((ExpressionListBoxItem)this.ruleList.Items[index]).ExpressionLevelPair.Level;
                        newExpressionLevelPair.Level = priorLevel;
    
                        this.ruleList.Items.RemoveAt(index);
                        this.ruleList.Items.Insert(index, new ExpressionListBoxItem(newExpressionLevelPair));
                        this.ToggleRibbonButtons();
                    }
                }
            }
            finally
            {
                addEditRuleWindow = null;
            }
        }

        /// <summary>
        /// Appends a new expression taken from the dialog. When the list already has items, the
        /// dialog also asks for an operator. That operator is appended first, so the list keeps
        /// alternating expression, operator, expression. New items keep whatever level the pair
        /// constructor gives them.
        /// </summary>
        private void AddExpression()
        {
            AddEditRule addEditRuleWindow = null;
            try
            {
                addEditRuleWindow = new AddEditRule();

                if (this.ruleList.Items.Count > 0)
                {
                    addEditRuleWindow.IsBooleanOperatorEnabled = true;
                    addEditRuleWindow.IsBooleanOperatorVisible = true;
                }

                addEditRuleWindow.IsLogicalDataVisible = true;
                addEditRuleWindow.IsLogicalFunctionVisible = true;
                addEditRuleWindow.PluginContext = this._pluginContext;

                using (var requestionModalWindow =
                    VisualDesigners.WizardHost.ModalWindow.ShowModalWindow(_windowHandle, addEditRuleWindow, new Size(300, 350), false))
                {
                    //initialize the control
                    addEditRuleWindow.Initialize(requestionModalWindow);
    
                    requestionModalWindow.SetTitle(SimpleRules.Resources.AddEditRuleFormTitle);
                    requestionModalWindow.IsDefaultButtonBehaviourEnabled = true;
                    requestionModalWindow.CreateButtonArea(true);
                    requestionModalWindow.ShowButton(ModalWindowButtonTypes.OK);
                    requestionModalWindow.ShowButton(ModalWindowButtonTypes.Cancel);
                    requestionModalWindow.Show();
    
                    if (requestionModalWindow.DialogResult != null &&
                        (System.Windows.Forms.DialogResult)requestionModalWindow.DialogResult == System.Windows.Forms.DialogResult.OK)
                    {
                        if (addEditRuleWindow.IsBooleanOperatorEnabled)
                        {
                            var boolOperatorPair = new DSD.ExpressionLevelPair(addEditRuleWindow.SelectedBooleanOperator);
                            this.ruleList.Items.Add(new ExpressionListBoxItem(boolOperatorPair));
                        }
    
                        var expressionLevelPair = new DSD.ExpressionLevelPair(addEditRuleWindow.Expression);
                        this.ruleList.Items.Add(new ExpressionListBoxItem(expressionLevelPair));
                        this.ToggleRibbonButtons();
                    }
                }
            }
            finally
            {
                addEditRuleWindow = null;
            }
        }
		#endregion

		#region Member Variables
		/// <summary>
		/// Parent window for the modal dialogs; it stays zero until Initialize runs.
		/// </summary>
		private IntPtr _windowHandle = IntPtr.Zero;
		/// <summary>
		/// Handed to each add/edit dialog as its plugin context.
		/// </summary>
		private object _pluginContext = null;
		/// <summary>
		/// Read only by RefreshFromModel. GetRule reads the list, not this field.
		/// </summary>
		private SimpleRule _rule = null;
		private object _ruleContext = null;
		#endregion
	}
}
