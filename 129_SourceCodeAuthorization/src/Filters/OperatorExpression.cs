/*
 * Implements the node that applies an operator to child expressions; it is also the shared base
 * for the concrete operator classes. The operator kind chooses the subclass in Create and fixes
 * how many operands are allowed. A set of operand-type flags says which child result types are
 * accepted. Load rebuilds the operands recursively through Expression.Create, then checks their
 * count and types and throws FilterException on a mismatch. Save writes the matching layout. The
 * node owns its operands: replacing them or disposing the node disposes each child.
 */
using System.Collections.Generic;
using System.Globalization;
using SourceCode.Serialization;
using System.Xml;

namespace SourceCode.Authorization.Filters
{
    public class OperatorExpression : Expression
    {
        /// <summary>
        /// Each value is the required operand count, and Variadic (-1) means any count. The
        /// constructor and Load compare operand counts against the value cast to int.
        /// </summary>
        internal enum OperatorArity
        {
            Nullary = 0,
            Unary = 1,
            Binary = 2,
            Triadic = 3,
            Variadic = -1
        }

        /// <summary>
        /// These values are stored as integers in the archive, so their order must stay fixed for
        /// archived filters to load.
        /// </summary>
        internal enum OperatorType
        {
            And,
            Or,
            Not,
            Xor,
            IsTrue,
            IsFalse,
            IsNull,
            IsNotNull,
            IsBlank,
            IsNotBlank,
            Equals,
            NotEquals,
            GreaterThan,
            GreaterThanEquals,
            LessThan,
            LessThanEquals,
            StartsWith,
            EndsWith,
            Contains,
            Plus,
            Minus,
            Multiply,
            Divide,
            Matches
        }

        /// <summary>
        /// Stays null for a variadic operator built with no operands, and after disposal. The
        /// Operands property creates the list on demand.
        /// </summary>
        private List<Expression> _operands;
        private ExpressionTypes _operandTypes;
        private OperatorType _operator;
        private OperatorArity _operatorArity;

        protected OperatorExpression()
        {
        }

        /// <summary>
        /// The operand count is checked only when operands are given and the arity is fixed. A
        /// Binary operator given three operands throws. Given none, it gets a list of two null
        /// slots. A variadic operator given none keeps a null list.
        /// </summary>
        internal OperatorExpression(OperatorType operatorType,
                                    OperatorArity operatorArity,
                                    ExpressionTypes operandTypes,
                                    params Expression[] operands)
        {
            if ((operands != null) && (operands.Length != 0) && (operatorArity != OperatorArity.Variadic) && (operands.Length != (int)operatorArity))
                throw new FilterException(Resources.ErrorWrongNumberOfOperands);
            _operator = operatorType;
            _operatorArity = operatorArity;
            _operandTypes = operandTypes;
            if (operands != null && operands.Length != 0)
                this._operands = new List<Expression>(operands);
            else if (this._operatorArity != OperatorArity.Variadic)
                this._operands = new List<Expression>(new Expression[(int)this._operatorArity]);
        }

        internal OperatorExpression(OperatorType operatorType,
                                    OperatorArity operatorArity,
                                    ExpressionType resultType,
                                    ExpressionTypes operandTypes,
                                    params Expression[] operands)
            : this(operatorType, operatorArity, operandTypes, operands)
        {
            // Assigns the result type after the chained constructor, which leaves it at its
            // default.
            this.ExpressionType = resultType;
        }

        /// <summary>
        /// Disposes each non-null child before dropping the list, because the children belong to
        /// this node.
        /// </summary>
        private void ClearOperands()
        {
            if (_operands != null)
            {
                if (_operands.Count > 0)
                {
                    foreach (Expression item in _operands)
                    {
                        if (item != null) item.Dispose();
                    }
                    _operands.Clear();
                }
                _operands = null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Children are touched only when called from Dispose(). When called from the
            // finalizer, the children may already have been finalized.
            if (disposing && _operands != null)
                ClearOperands();
        }

        /// <summary>
        /// Maps each operator to its operand count. Plus and Multiply are variadic like And and Or,
        /// while Minus and Divide take exactly two. An operator with no case here, such as Xor,
        /// throws NotSupportedException.
        /// </summary>
        private static OperatorArity GetArity(OperatorType operatorType)
        {
            switch (operatorType)
            {
                case OperatorType.Not:
                case OperatorType.IsTrue:
                case OperatorType.IsFalse:
                case OperatorType.IsNull:
                case OperatorType.IsNotNull:
                case OperatorType.IsBlank:
                case OperatorType.IsNotBlank:
                    return OperatorArity.Unary;
                case OperatorType.Equals:
                case OperatorType.NotEquals:
                case OperatorType.GreaterThan:
                case OperatorType.GreaterThanEquals:
                case OperatorType.LessThan:
                case OperatorType.LessThanEquals:
                case OperatorType.StartsWith:
                case OperatorType.EndsWith:
                case OperatorType.Contains:
                case OperatorType.Minus:
                case OperatorType.Divide:
                case OperatorType.Matches:
                    return OperatorArity.Binary;
                case OperatorType.And:
                case OperatorType.Or:
                case OperatorType.Plus:
                case OperatorType.Multiply:
                    return OperatorArity.Variadic;
                default:
                    throw new System.NotSupportedException(operatorType.ToString());
            }
        }

        /// <summary>
        /// Reads the operator integer that follows the OPERATOR_EXPRESSION tag, builds the matching
        /// subclass and lets it load the rest. An operator value with no case here throws
        /// NotSupportedException before any node is built.
        /// </summary>
        internal static OperatorExpression Create(ArchiveX ax)
        {
            if (ax == null)
                throw new System.ArgumentNullException("ax");

            OperatorExpression item = null;
            switch ((OperatorType)ax.GetInt32())
            {
                case OperatorType.And:
                    item = new AndExpression();
                    break;
                case OperatorType.Or:
                    item = new OrExpression();
                    break;
                case OperatorType.Not:
                    item = new NotExpression();
                    break;
                case OperatorType.IsNull:
                    item = new IsNullExpression();
                    break;
                case OperatorType.IsNotNull:
                    item = new IsNotNullExpression();
                    break;
                case OperatorType.IsBlank:
                    item = new IsBlankExpression();
                    break;
                case OperatorType.IsNotBlank:
                    item = new IsNotBlankExpression();
                    break;
                case OperatorType.Equals:
                    item = new EqualsExpression();
                    break;
                case OperatorType.NotEquals:
                    item = new NotEqualsExpression();
                    break;
                case OperatorType.GreaterThan:
                    item = new GreaterThanExpression();
                    break;
                case OperatorType.LessThan:
                    item = new LessThanExpression();
                    break;
                case OperatorType.GreaterThanEquals:
                    item = new GreaterThanEqualsExpression();
                    break;
                case OperatorType.LessThanEquals:
                    item = new LessThanEqualsExpression();
                    break;
                case OperatorType.StartsWith:
                    item = new StartsWithExpression();
                    break;
                case OperatorType.EndsWith:
                    item = new EndsWithExpression();
                    break;
                case OperatorType.Contains:
                    item = new ContainsExpression();
                    break;
                case OperatorType.Plus:
                    item = new PlusExpression();
                    break;
                case OperatorType.Minus:
                    item = new MinusExpression();
                    break;
                case OperatorType.Multiply:
                    item = new MultiplyExpression();
                    break;
                case OperatorType.Divide:
                    item = new DivideExpression();
                    break;
                case OperatorType.Matches:
                    item = new MatchesExpression();
                    break;
                default:
                    throw new System.NotSupportedException();
            }
            item.Load(ax);
            return item;
        }

        internal override void Load(ArchiveX ax)
        {
            if (ax == null)
                throw new System.ArgumentNullException("ax");

            // The layout after the two tags is: result type, allowed operand flags, operand count,
            // then each operand as a full tagged node.
            ExpressionType = (ExpressionType)ax.GetInt32();
            _operandTypes = (ExpressionTypes)ax.GetInt32();
            int count = ax.GetInt32();
            // Any existing operands are disposed before being replaced.
            ClearOperands();
            _operands = new List<Expression>(count);
            while (0 < count--)
            {
                _operands.Add(Expression.Create(ax));
            }
            // The arity is not stored in the archive. It is derived again from the operator held
            // by this instance. An operand count that differs from a fixed arity throws.
            _operatorArity = GetArity(_operator);
            if ((_operatorArity != OperatorArity.Variadic) && (_operands.Count != (int)_operatorArity))
                throw new FilterException(string.Format(CultureInfo.CurrentCulture, Resources.ErrorWrongNumberOfOperands, _operatorArity.ToString(), _operands.Count));
            foreach (Expression item in _operands)
            {
                // Value nodes are exempt from this check. Every other operand must share at least
                // one bit with the allowed flags. With flags Ordinal (0xE), an operand of type 0x1
                // gives 0x1 & 0xE = 0 and throws.
                if ((!(item is ValueExpression)) && (((int)item.ExpressionType & (int)_operandTypes) == 0))
                    throw new FilterException(string.Format(CultureInfo.CurrentCulture, Resources.ErrorWrongExpressionType, item.ExpressionType, _operandTypes.ToString()));
            }
        }

        internal override void Save(ArchiveX ax)
        {
            if (ax == null)
                throw new System.ArgumentNullException("ax");

            ax.AddInt32(OPERATOR_EXPRESSION);
            ax.AddInt32((int)_operator);
            ax.AddInt32((int)ExpressionType);
            ax.AddInt32((int)_operandTypes);
            if (_operands != null && _operands.Count > 0)
            {
                // Only non-null operands are counted, because only those are written. With
                // operands [a, null], the count is 1 and Load reads back exactly one node.
                ax.AddInt32(_operands.FindAll(o => o != null).Count);
                foreach (Expression item in _operands)
                {
                    if (item != null)
                        item.Save(ax);
                }
            }
            else
            {
                // A null or empty operand list is written as a count of zero.
                ax.AddInt32(0);
            }
        }

        /// <summary>
        /// Replaces the operands with the child elements of the current element. IsEmptyElement is
        /// captured before ReadStartElement moves past the start tag.
        /// </summary>
        internal override void ReadXml(XmlReader reader)
        {
            ClearOperands();
            this._operands = new List<Expression>();

            bool empty = reader.IsEmptyElement;

            reader.ReadStartElement();

            if (empty) return;

            // Each pass parses one child element. Unknown or empty wrapper elements come back as
            // null and are skipped.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                Expression item = Expression.FromXml(reader);
                if (item != null) this._operands.Add(item);
            }
            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes only the operands. Expression.ToXml writes the element named after the class
        /// around them.
        /// </summary>
        internal override void WriteXml(XmlWriter writer)
        {
            if (this._operands != null && this._operands.Count > 0)
            {
                foreach (Expression item in this._operands)
                {
                    if (item != null)
                        item.ToXml(writer);
                }
            }
        }

        internal OperatorType Operator
        {
            get { return this._operator; }
        }

        internal IList<Expression> Operands
        {
            get
            {
                // Creates an empty list on demand so callers can add operands to a node built
                // without any.
                if (this._operands == null) this._operands = new List<Expression>();
                return this._operands;
            }
        }
    }
}
