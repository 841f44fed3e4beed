/*
 * Renders a rule expression as a horizontal row of text blocks and field renderers. Setting
 * Expression rebuilds the content through Redraw: null clears it, an Operator shows its operator
 * name, and anything else is read as a ComparisonExpression. SetFieldPartRenderer turns its left
 * and right sides into FieldPartRenderer controls, and a mathematical side also adds its operation
 * as bold text. Comparison list expressions add a list operator, an optional count and " of "
 * before the comparison; plain comparisons may add an "All of" prefix for destination list fields.
 * The two Friendly methods turn operator enums into display text.
 */
using System;
using System.Windows.Controls;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Design.SimpleRules;
using SourceCode.Workflow.Design;
using System.Windows;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Wizards.SimpleRules
{
    using Expression = SourceCode.Workflow.Design.SimpleRules.Expression;
    /// <summary>
    ///  A user control for rendering a rule expression (in a user friendly way) to the UI
    /// </summary>
    public class ExpressionRenderer : ContentControl
    {
        /// <summary>
        /// Backing expression store
        /// </summary>
        object _expression;

        /// <summary>
        /// Empty constructor
        /// </summary>
        public ExpressionRenderer()
            : base()
        {
        }

        /// <summary>
        /// Parameterized constructor
        /// </summary>
        /// <param name="op">The logical operator to be displayed</param>
        public ExpressionRenderer(SourceCode.Workflow.Design.SimpleRules.LogicalOperator op)
            : this()
        {
            // Wraps the logical operator in an Operator so Redraw shows it as text.
            Expression = new Operator(op);
        }

        /// <summary>
        /// Parameterized constructor
        /// </summary>
        /// <param name="expression">The expression to be displayed</param>
        public ExpressionRenderer(Expression expression)
            : this()
        {
            Expression = expression;
        }

        /// <summary>
        /// Parameterized constructor
        /// </summary>
        /// <param name="expression">The expression to be displayed</param>
        public ExpressionRenderer(object expression)
            : this()
        {
            // Accepts any object; Redraw handles null, Operator and comparison expression values.
            Expression = expression;
        }

        /// <summary>
        /// The expression to display in the control
        /// </summary>
        public object Expression
        {
            get
            {
                return _expression;
            }
            set
            {
                // This is a reference comparison, so assigning the same instance again does not
                // redraw, and changes made inside an expression already set are not shown until a
                // different object is assigned.
                if (_expression != value)
                {
                    _expression = value;
                    Redraw();
                }
            }
        }

        /// <summary>
        /// Sets the renderer to display the correct type of expression value
        /// </summary>
        /// <param name="exp"></param>
        /// <param name="renderer"></param>
        private bool SetFieldPartRenderer(Expression exp, FieldPartRenderer renderer, TextBlock txt)
        {
            // Returns true only for a MathimaticalExpression, which tells Redraw to place the
            // operation text in front of the field renderer; a ValueExpression only sets the
            // field, and any other expression leaves the renderer empty and returns false.
            if (exp is ValueExpression)
            {
                renderer.K2Field = (exp as ValueExpression).Value;
                return false;
            }
            else if (exp is MathimaticalExpression)
            {
                MathimaticalExpression me = exp as MathimaticalExpression;
                if (txt != null)
                {
                    txt.VerticalAlignment = VerticalAlignment.Center;
                    // Appends the operation name and a space instead of replacing the text; for
                    // the list count Redraw passes the list operator block, so the operation name
                    // follows the operator text in that same block.
                    txt.Text += me.Operation.ToString() + " ";
                    txt.FontWeight = FontWeights.Bold;
                }
                // The math expression's List must be a ValueExpression; its field is what the
                // renderer shows.
                renderer.K2Field = (me.List as ValueExpression).Value;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Redraw's the content in the control.
        /// </summary>
        private void Redraw()
        {
            if (Expression == null)
            {
                Content = null;
                return;
            }
            else if (Expression is Operator)
            {
                TextBlock textblock = new TextBlock() { Text = (Expression as Operator).Op.ToString() };
                Content = textblock;
                return;
            }

            // Children are added in display order, from left to right.
            StackPanel content = new StackPanel() { Orientation = System.Windows.Controls.Orientation.Horizontal };
            // Everything below reads Left, Right and Operator from this cast.
            ComparisonExpression exp = Expression as ComparisonExpression;

            #region Left 
            FieldPartRenderer leftRenderer = new FieldPartRenderer();
            TextBlock leftTxt = new TextBlock();
            // leftTxt only receives text for a math expression, and Redraw adds it only when this
            // returns true.
            bool leftRendererMath = SetFieldPartRenderer(exp.Left, leftRenderer, leftTxt);

            #region ForEach All... hack
            //HACK HACK HACK!!!
            TextBlock forEachList = null;
            // Only a math expression over a single field part qualifies for the "All of" prefix.
            if (exp.Left is MathimaticalExpression && (exp.Left as MathimaticalExpression).List is ValueExpression && ((exp.Left as MathimaticalExpression).List as ValueExpression).Value.Parts.Count == 1)
            {
                if (((exp.Left as MathimaticalExpression).List as ValueExpression).Value.Parts[0] is DataFieldPart || ((exp.Left as MathimaticalExpression).List as ValueExpression).Value.Parts[0] is XmlFieldPart)
                {
                    DataFieldPart dfp = ((exp.Left as MathimaticalExpression).List as ValueExpression).Value.Parts[0] as DataFieldPart;
                    if (dfp != null)
                    {
                        string opts = null;
                        // Only destination-scoped fields get a prefix: ListOption All gives "All
                        // of ", Slots gives "All Slots of ", and any other option leaves the text
                        // null, so an empty block is shown.
                        if (dfp.Scope.Equals("destination", StringComparison.CurrentCultureIgnoreCase))
                        {
                            forEachList = new TextBlock();
                            switch (dfp.ListOption)
                            {
                                case FieldListOption.All:
                                    opts = "All of ";
                                    break;
                                case FieldListOption.Slots:
                                    opts = "All Slots of ";
                                    break;
                            }
                            forEachList.Text = opts;
                        }
                    }

                    // Repeats the same mapping for XML fields; for a single part, at most one of
                    // the two casts can succeed.
                    XmlFieldPart xfp = ((exp.Left as MathimaticalExpression).List as ValueExpression).Value.Parts[0] as XmlFieldPart;
                    if (xfp != null)
                    {
                        string opts = null;
                        if (xfp.Scope.Equals("destination", StringComparison.CurrentCultureIgnoreCase))
                        {
                            forEachList = new TextBlock();
                            switch (xfp.ListOption)
                            {
                                case FieldListOption.All:
                                    opts = "All of ";
                                    break;
                                case FieldListOption.Slots:
                                    opts = "All Slots of ";
                                    break;
                            }
                            forEachList.Text = opts;
                        }
                    }
                }
            }
            #endregion

            #endregion

            #region Right
            FrameworkElement rightRenderer = null;
            bool rightRendererMath = false;
            TextBlock rightTxt = new TextBlock();
            // A right-hand value with no field parts is shown as the literal "[Empty Value]"
            // instead of a field renderer.
            if (exp.Right is ValueExpression && (exp.Right as ValueExpression).Value.Parts.Count == 0)
            {
                TextBlock tb = new TextBlock();
                tb.VerticalAlignment = VerticalAlignment.Center;
                tb.Text = "[Empty Value]";
                rightRenderer = tb;
            }
            else
            {
                FieldPartRenderer right = new FieldPartRenderer();
                rightRendererMath = SetFieldPartRenderer(exp.Right, right, rightTxt);
                rightRenderer = right;
            }
            #endregion

            #region Comparison
            // The list case is tested first, so a ComparisonListExpression takes this branch; the
            // forEachList prefix is not used here.
            if (Expression is ComparisonListExpression)
            {
                #region List Operator
                ComparisonListExpression listExp = Expression as ComparisonListExpression;

                TextBlock listOperatorTxt = new TextBlock();
                listOperatorTxt.VerticalAlignment = VerticalAlignment.Center;
                listOperatorTxt.Text = String.Format("{0}", GetFriendlyListOperatorString(listExp.ListOperator));
                content.Children.Add(listOperatorTxt);

                // Only AtLeast and AtMost show a count, rendered from listExp.Count after a
                // separating space.
                if (listExp.ListOperator == Design.SimpleRules.ListOperator.AtLeast || listExp.ListOperator == Design.SimpleRules.ListOperator.AtMost)
                {
                    listOperatorTxt.Text += " ";
                    FieldPartRenderer listCountRight = new FieldPartRenderer();
                    SetFieldPartRenderer(listExp.Count, listCountRight, listOperatorTxt);
                    content.Children.Add(listCountRight);
                }

                // A single left field part whose ListOption is Slots adds " Slots" after the
                // operator, so All reads "All Slots of ".
                if (leftRenderer.K2Field.Parts.Count == 1)
                {
                    string extra = string.Empty;
                    if (leftRenderer.K2Field.Parts[0] is DataFieldPart)
                    {
                        if ((leftRenderer.K2Field.Parts[0] as DataFieldPart).ListOption == FieldListOption.Slots)
                        {
                            extra = " Slots";
                        }
                    }
                    else if (leftRenderer.K2Field.Parts[0] is XmlFieldPart && (leftRenderer.K2Field.Parts[0] as XmlFieldPart).ListOption == FieldListOption.Slots)
                    {
                        extra = " Slots";
                    }

                    if (!String.IsNullOrEmpty(extra))
                    {
                        TextBlock extraTxt = new TextBlock();
                        extraTxt.VerticalAlignment = VerticalAlignment.Center;
                        extraTxt.Text = extra;
                        content.Children.Add(extraTxt);
                    }
                }
                #endregion
                #region Stack Panel
                // Layout for a list comparison: operator, optional count, optional Slots, " of ",
                // left side, comparison symbol, right side; for example AtLeast with a count field
                // showing 2 reads "At Least 2 of field > value".
                TextBlock textblock = new TextBlock();
                textblock.VerticalAlignment = VerticalAlignment.Center;
                textblock.Text = " of ";
                content.Children.Add(textblock);

                if (leftRendererMath)
                    content.Children.Add(leftTxt);

                content.Children.Add(leftRenderer);

                TextBlock comparison = new TextBlock();
                comparison.VerticalAlignment = VerticalAlignment.Center;
                comparison.Text = String.Format(" {0} ", GetFriendlyComparisonString(exp.Operator));
                content.Children.Add(comparison);  
                
                if (rightRendererMath)
                    content.Children.Add(rightTxt);

                content.Children.Add(rightRenderer);
                #endregion
            }
            else if (Expression is ComparisonExpression)
            {
                #region Stack Panel
                // Layout for a plain comparison: optional math operation, optional "All of"
                // prefix, left side, comparison symbol, right side.
                if (leftRendererMath)
                    content.Children.Add(leftTxt);

                if (forEachList != null)
                {
                    forEachList.VerticalAlignment = VerticalAlignment.Center;
                    content.Children.Add(forEachList);
                }

                content.Children.Add(leftRenderer);

                TextBlock comparison = new TextBlock();
                comparison.VerticalAlignment = VerticalAlignment.Center;
                comparison.Text = String.Format(" {0} ", GetFriendlyComparisonString(exp.Operator));
                content.Children.Add(comparison);

                if (rightRendererMath)
                    content.Children.Add(rightTxt);

                content.Children.Add(rightRenderer); 
                #endregion
            }
            #endregion

            Content = content;
        }

        /// <summary>
        /// Convert the list operator into a more user friendly string.
        /// </summary>
        /// <param name="listOp"></param>
        /// <returns></returns>
        public string GetFriendlyListOperatorString(Design.SimpleRules.ListOperator listOp)
        {
            // Any value not listed falls back to "All".
            switch (listOp)
            {
                case Design.SimpleRules.ListOperator.All:
                    return "All";
                case Design.SimpleRules.ListOperator.AtLeast:
                    return "At Least";
                case Design.SimpleRules.ListOperator.AtMost:
                    return "At Most";
                case Design.SimpleRules.ListOperator.None:
                    return "None";
            }
            return "All";
        }

        /// <summary>
        /// Convert the comparison operator into a more user friendly string.
        /// </summary>
        /// <param name="compOp"></param>
        /// <returns></returns>
        public string GetFriendlyComparisonString(Design.SimpleRules.ComparisonOperator compOp)
        {
            // Maps each operator to its symbol, with NotEqual shown as "<>"; any other value falls
            // back to "=".
            switch (compOp)
            {
                case Design.SimpleRules.ComparisonOperator.Equal:
                    return "=";
                case Design.SimpleRules.ComparisonOperator.GreaterThan:
                    return ">";
                case Design.SimpleRules.ComparisonOperator.GreaterThanOrEqual:
                    return ">=";
                case Design.SimpleRules.ComparisonOperator.LessThan:
                    return "<";
                case Design.SimpleRules.ComparisonOperator.LessThanOrEqual:
                    return "<=";
                case Design.SimpleRules.ComparisonOperator.NotEqual:
                    return "<>";
            }
            return "=";
        }
    }
}
