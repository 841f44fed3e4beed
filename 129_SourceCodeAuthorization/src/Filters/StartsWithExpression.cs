#region Using Directives

using System;
using System.Globalization;
using SourceCode.HostClientAPI;

#endregion

namespace SourceCode.Authorization.Filters
{
    /// <summary> 
    /// Tests if a <see cref="PropertyExpression" /> starts with a pattern.
    /// This matches the SQL LIKE pattern 'Text%'.
    /// In the <see cref="FilterEvaluationContext" />, 
    /// this comparison can be made case sensitively or insensitively depending
    /// on how the <see cref="FilterEvaluationContext" /> is initialized.
    /// </summary>
    public class StartsWithExpression : LogicalExpression
    {
        #region Constructors

        /// <summary>
        /// Instantiate an empty StartsWithExpression.
        /// </summary>
        public StartsWithExpression()
            : base(OperatorType.StartsWith, OperatorArity.Binary, ExpressionTypes.Text)
        {
        }

        /// <summary>
        /// Instantiate a new StartsWithExpression.
        /// </summary>
        /// <param name="text">The <see cref="ExpressionType.Text" /> expression containing the text to test.</param>
        /// <param name="pattern">The <see cref="ExpressionType.Text" /> expression containing the pattern to test against.</param>
        public StartsWithExpression(Expression text, Expression pattern)
            : base(OperatorType.StartsWith, OperatorArity.Binary, ExpressionTypes.Text, text, pattern)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Get or set the <see cref="Expression" /> to test against.
        /// </summary>
        public Expression Text
        {
            get
            {
                return Operands[0];
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                // Each side is checked against Text on its own rather than against the other side.
                // Both operands must be Text, and a Number value throws even when the other side
                // is empty.
                if (value.ExpressionType != ExpressionType.Text)
                {
                    throw new FilterException(String.Format(CultureInfo.CurrentCulture, Resources.ErrorTextExpressionExpected));
                }

                Operands[0] = value;
            }
        }

        /// <summary>
        /// Get or set the <see cref="Expression" /> containing the pattern to test for.
        /// </summary>
        public Expression Pattern
        {
            get
            {
                return Operands[1];
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                // The pattern must be Text as well, because the prefix comparison is defined only
                // between strings. A failed check leaves the previous pattern in place.
                if (value.ExpressionType != ExpressionType.Text)
                {
                    throw new FilterException(String.Format(CultureInfo.CurrentCulture, Resources.ErrorTextExpressionExpected));
                }

                Operands[1] = value;
            }
        }

        #endregion
    }
}
