/*
 * Logical disjunction over any number of predicates, stored as the variadic Boolean operands of
 * its base.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

using SourceCode.Framework;

namespace SourceCode.Forms.Authoring.Filters
{
    [Serializable]
    public class Or : LogicalExpression
    {
        #region Constructors

        public Or()
            : base(OperatorType.Or, OperatorArity.Variadic, ExpressionTypes.Boolean)
        {
        }

        /// <summary>
        /// A call with no arguments picks the parameterless overload instead. Both overloads
        /// produce a variadic operator.
        /// </summary>
        public Or(params LogicalExpression[] predicates)
            : base(OperatorType.Or, OperatorArity.Variadic, ExpressionTypes.Boolean, predicates)
        {
        }

        #endregion

        #region Properties

        public ExpressionCollection Predicates
        {
            get
            {
                return this.Operands;
            }
        }

        /// <summary>
        /// Null when there is no container or the container is not a LogicalExpression.
        /// </summary>
        public LogicalExpression LogicalExpression
        {
            get
            {
                return this.Container as LogicalExpression;
            }
        }

        /// <summary>
        /// The predicates are exposed as the contained list only while this Or sits inside an
        /// operator. At the top level the list is null.
        /// </summary>
        protected override IEnumerable ContainedList
        {
            get
            {
                // Only return a collection if we're contained by an operator (this is used for deserialization issues)
                if (this.Container != null && this.Container is OperatorExpression)
                {
                    return this.Operands;
                }

                return null;
            }
        }

        #endregion

        #region Methods
        #region Protected Methods

        protected override void Dispose(bool disposing)
        {
            if (!base.IsDisposed)
            {
            }

            base.Dispose(disposing);
        }

        #endregion
        #endregion
    }
}
