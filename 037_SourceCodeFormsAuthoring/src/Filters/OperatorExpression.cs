/*
 * Holds an operator kind, its arity, the operand types it accepts and an owned collection of child
 * expressions, and gives Plus and similar operators their shared behaviour. Constructors check the
 * operand count against the arity. ReadXml rebuilds the operand list from child elements, and
 * WriteXml emits the base attributes followed by each operand. Cloning deep-copies the operands,
 * and UpdateClonedGuids and Traverse both recurse into them, so a whole tree is handled from its
 * root.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Xml;

using SourceCode.Framework;

namespace SourceCode.Forms.Authoring.Filters
{
    [Serializable]
    public class OperatorExpression : Expression
    {
        #region Fields

        /// <summary>
        /// Owned child expressions. This stays null for a variadic operator built without operands
        /// until the Operands getter, ReadXml or Clone creates it.
        /// </summary>
        private ExpressionCollection _operands;
        /// <summary>
        /// Bit flags of the expression types the operator accepts, for example Number | DateTime
        /// for Plus. They are stored and cloned here but never checked in this class.
        /// </summary>
        private Expression.ExpressionTypes _operandTypes;
        private OperatorType _operator;
        private OperatorArity _operatorArity;

        #endregion

        #region Constructors

        protected OperatorExpression()
        {
        }

        protected OperatorExpression(OperatorType operatorType, OperatorArity operatorArity,
            Expression.ExpressionTypes operandTypes, params Expression[] operands)
            : this()
        {
            // A null or empty operand list is always accepted. Otherwise, unless the arity is
            // Variadic, the arity's integer value must equal the operand count.
            if (operands != null && operands.Length > 0 && operatorArity != OperatorArity.Variadic && operands.Length != (int)operatorArity)
            {
                throw new FilterException(SR.GetString("ErrorWrongNumberOfOperands"));
            }

            _operator = operatorType;
            _operatorArity = operatorArity;
            _operandTypes = operandTypes;

            // Fixed-arity operators get an empty collection up front, while a variadic one with no
            // operands leaves it to the lazy Operands getter.
            if (operands != null && operands.Length > 0)
            {
                _operands = new ExpressionCollection(this, operands);
            }
            else if (_operatorArity != OperatorArity.Variadic)
            {
                _operands = new ExpressionCollection(this);
            }
        }

        protected OperatorExpression(OperatorType operatorType, OperatorArity operatorArity, ExpressionType resultType,
            Expression.ExpressionTypes operandTypes, params Expression[] operands)
            : this(operatorType, operatorArity, operandTypes, operands)
        {
            // Runs after the chained constructor, so the explicit result type replaces whatever
            // ExpressionType the base set.
            this.ExpressionType = resultType;
        }

        #endregion

        #region Properties

        protected OperatorArity Arity
        {
            get
            {
                return _operatorArity;
            }
            set
            {
                _operatorArity = value;
            }
        }

        public OperatorType Operator
        {
            get
            {
                return _operator;
            }
        }

        /// <summary>
        /// Creating the collection on first read means callers never get null, even for a variadic
        /// operator built empty.
        /// </summary>
        public ExpressionCollection Operands
        {
            get
            {
                if (_operands == null)
                {
                    _operands = new ExpressionCollection(this);
                }

                return _operands;
            }
        }

        #endregion

        #region Methods

        #region Protected Methods

        /// <summary>
        /// The IsDisposed guard stops a second run. Operands are disposed only on an explicit
        /// dispose, but the reference is dropped either way.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!base.IsDisposed)
            {
                if (disposing && _operands != null)
                {
                    _operands.Dispose();
                }

                _operands = null;
            }

            base.Dispose(disposing);
        }

        #endregion

        /// <summary>
        /// Replaces any existing operands rather than appending, so reading into a used instance
        /// leaves exactly the operands found in the XML.
        /// </summary>
        internal override void ReadXml(XmlReader reader)
        {
            if (_operands != null)
            {
                _operands.Dispose();
            }

            _operands = new ExpressionCollection(this);

            // Every attribute goes to the base reader. MoveToElement then returns the cursor to
            // the element so that IsEmptyElement and ReadStartElement act on it.
            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();
                do
                {
                    base.ReadXmlAttribute(reader);
                    
                } while (reader.MoveToNextAttribute());

                reader.MoveToElement();
            }

            // Captured before ReadStartElement because a self-closing element has no end tag to
            // consume.
            bool skip = reader.IsEmptyElement;

            reader.ReadStartElement();

            if (skip)
            {
                return;
            }

            // The loop relies on Expression.FromXml moving the reader past each child, and it
            // stops at this element's end tag.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                Expression operand = Expression.FromXml(reader);
                if (operand != null)
                {
                    _operands.Add(operand);
                }
            }

            reader.ReadEndElement();
        }

        /// <summary>
        /// Opens no element of its own: it writes the base attributes, then each non-null operand
        /// through its ToXml.
        /// </summary>
        internal override void WriteXml(XmlWriter writer)
        {
            base.WriteXmlAttributes(writer);

            if (_operands != null && _operands.Count > 0)
            {
                foreach (Expression operand in _operands)
                {
                    if (operand == null)
                    {
                        continue;
                    }

                    operand.ToXml(writer);
                }
            }
        }

        /// <summary>
        /// Passes the remap down so that the leaf expressions below can swap references to original
        /// objects for their clones.
        /// </summary>
        internal override void UpdateClonedGuids()
        {
            if (_operands != null)
            {
                foreach (Expression operand in _operands)
                {
                    operand.UpdateClonedGuids();
                }
            }
        }

        #region ICloneable Members
        
        /// <summary>
        /// Each operand is cloned and added to the clone's own collection, so the copy shares no
        /// children. The final "as T" yields null when T is not compatible.
        /// </summary>
        public override T Clone<T>()
        {
            OperatorExpression clone = base.Clone<OperatorExpression>();

            clone._operandTypes = _operandTypes;
            clone._operator = _operator;
            clone._operatorArity = _operatorArity;

            if (_operands != null)
            {
                // Uses the lazy getter, then empties the collection so that only fresh copies end
                // up in it.
                clone.Operands.Clear();

                foreach (Expression item in _operands)
                {
                    clone.Operands.Add(item.Clone<Expression>());
                }
            }

            return clone as T;
        }

        #endregion

        /// <summary>
        /// Pre-order walk: the visitor sees the operator before its operands, and the result of
        /// Visit does not stop the descent.
        /// </summary>
        internal override void Traverse(IExpressionVisitor visitor)
        {
            visitor.Visit(this);
            if (_operands != null)
            {
                foreach (Expression e in _operands)
                {
                    e.Traverse(visitor);
                }
            }
        }

        #endregion
    }
}
