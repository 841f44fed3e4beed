/*
 * Provides the shared body of the operator nodes in a filter expression tree: an operator code, an
 * arity, the allowed operand types and a list of operand expressions. Subclasses pass their
 * operator code and arity to the constructor, which checks the number of operands. In the binary
 * form, Expression.Create reads the operator tag, CreateInternal reads the operator code and
 * builds the matching subclass, and Load then reads the result type, the operand types and the
 * operands. Load recomputes the arity from the operator code to check the operand count. XML
 * reading and writing treat the operands as child elements, handled through Expression.FromXml and
 * Expression.ToXml.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SourceCode.Serialization;

namespace SourceCode.Forms.Management.Filters
{
    public class OperatorExpression : Expression
    {
        /// <summary>
        /// Each value equals the expected number of operands, except Variadic (-1), which allows
        /// any number.
        /// </summary>
        protected internal enum OperatorArity
        {
            Nullary = 0,
            Unary = 1,
            Binary = 2,
            Triadic = 3,
            Variadic = -1
        }

        /// <summary>
        /// The underlying integer of each member is what Save writes and CreateInternal reads back.
        /// Inserting or reordering members therefore changes the meaning of codes already stored in
        /// archives.
        /// </summary>
        public enum OperatorType
        {
            Bracket,
            And,
            Or,
            Not,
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
            Matches,
            BitwiseAnd,
            BitwiseOr,
            BitwiseExclusiveOr,
            BitwiseNot
        }

        private List<Expression> _operands;
        private ExpressionTypes _operandTypes;
        private OperatorType _operator;
        private OperatorArity _operatorArity;

        #region Constructor

        protected OperatorExpression() { }

        /// <summary>
        /// Operands that are passed in must match a fixed arity exactly; passing none is always
        /// accepted. With no operands, a fixed-arity operator gets a list of that many null slots;
        /// for example, Binary gives two nulls to fill later. A variadic operator keeps a null
        /// list, which the Operands getter creates on first use.
        /// </summary>
        protected internal OperatorExpression(OperatorType operatorType, OperatorArity operatorArity, ExpressionTypes operandTypes, params Expression[] operands)
        {
            // If set check for variadic when 0 operands define number of operands allowed of function!
            if (operands != null && operands.Length > 0 && operatorArity != OperatorArity.Variadic && operands.Length != (int)operatorArity)
              throw new FilterException(SR.GetString("ErrorWrongNumberOfOperands"));

            _operator = operatorType;
            _operatorArity = operatorArity;
            _operandTypes = operandTypes;

            if (operands != null && operands.Length > 0)
            {
                // The list is copied from the array, so later changes to the array do not reach
                // the operands.
                _operands = new List<Expression>(operands);
            }
            else
            {
                if (_operatorArity != OperatorArity.Variadic)
                {
                    _operands = new List<Expression>(new Expression[(int)_operatorArity]);
                }
            }
        }

        /// <summary>
        /// Also sets the ExpressionType the operator yields, after the other constructor has done
        /// its checks.
        /// </summary>
        protected internal OperatorExpression(OperatorType operatorType, OperatorArity operatorArity, ExpressionType resultType, ExpressionTypes operandTypes, params Expression[] operands) : this(operatorType, operatorArity, operandTypes, operands)
        {
            this.ExpressionType = resultType;
        }

        #endregion Constructor

        #region Private Methods

        /// <summary>
        /// Leaves _operands null; callers that need a list assign a new one right after calling
        /// this.
        /// </summary>
        private void ClearOperands()
        {
            if (_operands != null)
            {
                if (_operands.Count > 0)
                {
                    _operands.Clear();
                }

                _operands = null;
            }
        }

        /// <summary>
        /// Derives the expected operand count from the operator code alone, since the binary form
        /// stores no arity. Every enum member has a case here, so the default catches only integers
        /// outside the enum.
        /// </summary>
        private static OperatorArity GetArity(OperatorType operatorType)
        {
            switch (operatorType)
            {
                case OperatorType.Bracket:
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
                case OperatorType.BitwiseAnd:
                case OperatorType.BitwiseOr:
                case OperatorType.BitwiseExclusiveOr:
                case OperatorType.BitwiseNot:

                    return OperatorArity.Variadic;

                default:
                    throw new NotSupportedException(operatorType.ToString());
            }
        }

        #endregion Private Methods

        #region Internal Methods

        /// <summary>
        /// Called after Expression.Create has consumed the OPERATOR_EXPRESSION tag, so the next
        /// integer is the operator code. A code with no case below, including any value outside the
        /// enum, throws NotSupportedException before Load runs.
        /// </summary>
        internal static OperatorExpression CreateInternal(ArchiveX ax)
        {
            ThrowHelper.CheckNull<ArchiveX>("ax", ax);

            OperatorExpression expression = null;

            switch ((OperatorType)ax.GetInt32())
            {
                case Filters.OperatorExpression.OperatorType.Bracket:
                    expression = new Bracket();
                    break;

                case Filters.OperatorExpression.OperatorType.And:
                    expression = new And();
                    break;

                case Filters.OperatorExpression.OperatorType.BitwiseAnd:
                    expression = new BitwiseAnd();
                    break;

                case Filters.OperatorExpression.OperatorType.Or:
                    expression = new Or();
                    break;

                case Filters.OperatorExpression.OperatorType.BitwiseOr:
                    expression = new BitwiseOr();
                    break;

                case Filters.OperatorExpression.OperatorType.BitwiseExclusiveOr:
                    expression = new BitwiseExclusiveOr();
                    break;

                case Filters.OperatorExpression.OperatorType.Not:
                    expression = new Not();
                    break;

                case Filters.OperatorExpression.OperatorType.BitwiseNot:
                    expression = new BitwiseNot();
                    break;

                case Filters.OperatorExpression.OperatorType.IsNull:
                    expression = new IsNull();
                    break;

                case Filters.OperatorExpression.OperatorType.IsNotNull:
                    expression = new IsNotNull();
                    break;

                case Filters.OperatorExpression.OperatorType.IsBlank:
                    expression = new IsBlank();
                    break;

                case Filters.OperatorExpression.OperatorType.IsNotBlank:
                    expression = new IsNotBlank();
                    break;

                case Filters.OperatorExpression.OperatorType.Equals:
                    expression = new Equals();
                    break;

                case Filters.OperatorExpression.OperatorType.NotEquals:
                    expression = new NotEquals();
                    break;

                case Filters.OperatorExpression.OperatorType.GreaterThan:
                    expression = new GreaterThan();
                    break;

                case Filters.OperatorExpression.OperatorType.GreaterThanEquals:
                    expression = new GreaterThanEquals();
                    break;
                case Filters.OperatorExpression.OperatorType.LessThan:
                    expression = new LessThan();
                    break;

                case Filters.OperatorExpression.OperatorType.LessThanEquals:
                    expression = new LessThanEquals();
                    break;

                case Filters.OperatorExpression.OperatorType.StartsWith:
                    expression = new StartsWith();
                    break;

                case Filters.OperatorExpression.OperatorType.EndsWith:
                    expression = new EndsWith();
                    break;

                case Filters.OperatorExpression.OperatorType.Contains:
                    expression = new Contains();
                    break;

                case Filters.OperatorExpression.OperatorType.Plus:
                    expression = new Plus();
                    break;

                case Filters.OperatorExpression.OperatorType.Minus:
                    expression = new Minus();
                    break;

                case Filters.OperatorExpression.OperatorType.Multiply:
                    expression = new Multiply();
                    break;

                case Filters.OperatorExpression.OperatorType.Divide:
                    expression = new Divide();
                    break;

                case Filters.OperatorExpression.OperatorType.Matches:
                    expression = new Matches();
                    break;

                default:
                    throw new NotSupportedException();
            }

            // Load reads the rest of the record into the new subclass instance.
            expression.Load(ax);

            return expression;
        }

        /// <summary>
        /// Reads in the order that Save writes after the operator code: result type, operand types,
        /// count, then each operand through Expression.Create.
        /// </summary>
        internal override void Load(ArchiveX ax)
        {
            ThrowHelper.CheckNull<ArchiveX>("ax", ax);

            this.ExpressionType = (ExpressionType)ax.GetInt32();
            _operandTypes = (ExpressionTypes)ax.GetInt32();

            var count = ax.GetInt32();

            this.ClearOperands();
            _operands = new List<Expression>(count);

            while (count-- > 0)
            {
                this._operands.Add(Expression.Create(ax));
            }

            // _operator is not read from the stream; the arity comes from the value it already
            // holds. Example: if _operator is Equals, GetArity gives Binary, so a stored count of
            // 3 throws FilterException, while for And any count passes.
            _operatorArity = GetArity(_operator);

            // If we support variadic then we need to check if we got what we expected.
            if (_operatorArity != OperatorArity.Variadic && _operands.Count != (int)this._operatorArity)
            {
                throw new FilterException(SR.GetString("ErrorWrongNumberOfOperands", new object[] { this._operatorArity.ToString(), this._operands.Count }));
            }
        }

        internal override void Save(ArchiveX ax)
        {
            ThrowHelper.CheckNull<ArchiveX>("ax", ax);

            // Write ExpressionType
            ax.AddInt32(OPERATOR_EXPRESSION);
            // The operator code sits right after the tag so that CreateInternal can pick the
            // subclass before Load runs.
            ax.AddInt32((int)_operator);
            ax.AddInt32((int)this.ExpressionType);
            ax.AddInt32((int)_operandTypes);

            // Write Value
            if (_operands != null && _operands.Count > 0)
            {
                // Only non-null operands are counted and written, so the count matches the
                // operands Load reads.
                ax.AddInt32(_operands.FindAll(o => o != null).Count);

                foreach (var op in _operands)
                {
                    if (op != null)
                    {
                        op.Save(ax);
                    }
                }
            }
            else
            {
                // A null list or an empty one is stored as a count of zero.
                ax.AddInt32(0);
            }
        }

        internal override void ReadXml(XmlReader reader)
        {
            // Any earlier operands are dropped and replaced by what the element contains.
            this.ClearOperands();
            _operands = new List<Expression>();

            bool beginAtEndElement = reader.IsEmptyElement;

            // Start Tag
            reader.ReadStartElement();

            // Element is empty
            if (beginAtEndElement) return;

            // Read Expressions
            while (!(reader.NodeType == XmlNodeType.EndElement))
            {
                // The loop stops at the first end tag it meets. That end tag is this operator's
                // own only as long as each child read consumes the child's own end tag, as the
                // ReadXml methods here and in ExpressionCollection do.
                var exp = Expression.FromXml(reader);

                if (exp != null)
                {
                    this._operands.Add(exp);
                }
            }

            // End Tag
            reader.ReadEndElement();
        }

        /// <summary>
        /// Only the operands are written here; Expression.ToXml wraps them in the element named
        /// after the operator class. Null operand slots, such as unfilled ones left by the
        /// constructor, are left out, so reading the XML back yields fewer operands.
        /// </summary>
        internal override void WriteXml(XmlWriter writer)
        {
            // Write Custom properties
            if (_operands != null && _operands.Count > 0)
            {
                foreach (Expression operand in _operands)
                {
                    if (operand != null)
                    {
                        operand.ToXml(writer);
                    }
                }
            }
        }

        /// <summary>
        /// Passes the translate function down to every operand so the whole subtree is translated.
        /// </summary>
        internal override void Translate(Func<string,string>translate)
        {
            foreach(var op in _operands)
            {
                op.Translate(translate);
            }
        }

        #endregion Internal Methods

        #region Protected Properties

        protected internal OperatorType Operator
        {
            get { return _operator; }
        }

        /// <summary>
        /// Created on first read, so a variadic operator built without operands still returns a
        /// list to add to.
        /// </summary>
        protected internal IList<Expression> Operands
        {
            get
            {
                if (_operands == null)
                {
                    _operands = new List<Expression>();
                }

                return _operands;
            }
        }

        #endregion Protected Properties
    }
}
