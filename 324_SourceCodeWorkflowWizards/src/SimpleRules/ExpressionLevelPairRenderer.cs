using System;
using System.Windows.Controls;
using SourceCode.Workflow.Design.SimpleRules;
using SourceCode.Workflow.WizardFramework.Controls;

namespace SourceCode.Workflow.Wizards.SimpleRules
{
    /// <summary>
    ///  A control for rendering a rule expression (in a user friendly way) to the UI
    /// </summary>
    public class ExpressionLevelPairRenderer : ContentControl
    {
        /// <summary>
        /// Backing expression pair store
        /// </summary>
        ExpressionLevelPair _expressionLevelPair;

        /// <summary>
        /// Empty constructor
        /// </summary>
        public ExpressionLevelPairRenderer()
            : base()
        {
        }

        /// <summary>
        /// Parameterized constructor
        /// </summary>
        /// <param name="expressionLevelPair">The expression level pair to be rendered</param>
        public ExpressionLevelPairRenderer(ExpressionLevelPair expressionLevelPair)
            : this()
        {
            ExpressionLevelPair = expressionLevelPair;
        }

        /// <summary>
        /// The expression level pair to display in the control
        /// </summary>
        public ExpressionLevelPair ExpressionLevelPair
        {
            get { return _expressionLevelPair; }
            set
            {
                if (_expressionLevelPair != value)
                {
                    _expressionLevelPair = value;
                    Redraw();
                }
            }
        }

        /// <summary>
        /// Redraw's the content in the control.
        /// </summary>
        private void Redraw()
        {
            // A null pair clears the content instead of rendering an empty panel.
            if (ExpressionLevelPair == null)
            {
                Content = null;
                return;
            }

            TextBlock indent;

            // Operators are indented by Level*4 spaces and operands by one extra level. For
            // example, at Level 1 an operator gets 4 spaces and a comparison gets 8.
            if (ExpressionLevelPair.Exp is Operator)
            {
                indent = new TextBlock() { Text = String.Format("{0}", new String(' ', ExpressionLevelPair.Level * 4)) };
            }
            else
            {
                indent = new TextBlock() { Text = String.Format("{0}", new String(' ', (ExpressionLevelPair.Level + 1) * 4)) };
            }

            StackPanel panel = new StackPanel() { Orientation = System.Windows.Controls.Orientation.Horizontal };
            panel.Children.Add(indent);
            panel.Children.Add(new ExpressionRenderer((object)ExpressionLevelPair.Exp));

            Content = panel;
        }
    }
}
