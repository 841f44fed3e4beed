/*
 * Shared base for operators. It keeps the operator kind, the required operand count, the accepted
 * operand kinds and the operand list, and serializes them. CreateInternal builds the concrete
 * class from an integer read out of the archive, and Expression.FromXml builds it from the element
 * name. Each instance then fills its operands through Load or ReadXml, calling Expression.Create
 * or FromXml for every operand. Load checks the operand count against the arity derived from the
 * operator kind, but ReadXml accepts whatever children are present.
 */
using System;
using System.Collections.Generic;
using SourceCode.Serialization;
using SourceCode.Forms.Runtime.Filters.Properties;

#pragma warning disable 1591

namespace SourceCode.Forms.Runtime.Filters
{
	/// <summary>
	/// Represents an operation between expressions.
	/// </summary>
	public class OperatorExpression : Expression
	{
		/// <summary>
		/// Each value equals the number of operands required, which the constructor and Load
		/// compare against; Variadic (-1) allows any number.
		/// </summary>
		protected internal enum OperatorArity
		{
			Nullary = 0,
			Unary = 1,
			Binary = 2,
			Triadic = 3,
			Variadic = -1,
		}

		/// <summary>
		/// An enumeration of all possible operators.
		/// </summary>
		public enum OperatorType
		{
			/// <summary>
			/// Brackets
			/// </summary>
			Bracket,

			/* BOOLEAN */

			And,
			/// <summary>
			/// Members are numbered by position (Bracket 0, And 1, Or 2, and so on). Save writes
			/// these numbers and CreateInternal reads them, so inserting or reordering members
			/// changes the meaning of saved archives.
			/// </summary>
			Or,
			Not,
			IsTrue,
			IsFalse,

			IsNull,
			IsNotNull,
			IsBlank,
			IsNotBlank,

			/* ORDINAL */

			Equals,
			NotEquals,
			GreaterThan,
			GreaterThanEquals,
			LessThan,
			LessThanEquals,

			/* STRING */

			StartsWith,
			EndsWith,
			Contains,

			/* NUMERIC */

			Plus,
			Minus,
			Multiply,
			Divide,

			/* OTHER */

			Matches,

			BitwiseAnd,

			BitwiseOr,

			BitwiseExclusiveOr,

			BitwiseNot,
		}

		/// <summary>
		/// _operands can stay null until ReadXml, Load or the Operands getter creates it;
		/// _operandTypes is stored and serialized but not checked in this class.
		/// </summary>
		private List<Expression> _operands;
		private Expression.ExpressionTypes _operandTypes;
		private OperatorType _operator;
		private OperatorArity _operatorArity;

		protected OperatorExpression()
		{
		}

		protected internal OperatorExpression(OperatorType operatorType, OperatorArity operatorArity, ExpressionTypes operandTypes, params Expression[] operands)
		{
			// Supplied operands must match a fixed arity; for example, passing three operands to a
			// Binary operator throws FilterException.
			if (operands != null && operands.Length != 0 && operatorArity != OperatorArity.Variadic && operands.Length != (int)operatorArity)
			{
				throw new FilterException(SR.GetString("ErrorWrongNumberOfOperands"));
			}

			_operator = operatorType;
			_operatorArity = operatorArity;
			_operandTypes = operandTypes;

			if (operands != null && operands.Length != 0)
			{
				_operands = new List<Expression>(operands);
			}
			else if (_operatorArity != OperatorArity.Variadic)
			{
				// With no operands, a fixed-arity operator gets that many null slots (Binary gives
				// [null, null]) so operands can be set by index later; a variadic operator leaves
				// the list null.
				_operands = new List<Expression>(new Expression[(int)_operatorArity]);
			}
		}

		protected internal OperatorExpression(OperatorType operatorType, OperatorArity operatorArity, ExpressionType resultType, ExpressionTypes operandTypes, params Expression[] operands)
			: this(operatorType, operatorArity, operandTypes, operands)
		{
			this.ExpressionType = resultType;
		}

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
		/// Maps each operator kind to its arity: Plus and Multiply take any number of operands,
		/// while Minus and Divide take exactly two. Any unlisted kind throws NotSupportedException.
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

		// Generic operator creator
		internal static OperatorExpression CreateInternal(ArchiveX ax)
		{
			ThrowHelper.CheckNull(nameof(ax), ax);

			OperatorExpression operatorExpression = null;
			// The operator number comes right after the OPERATOR_EXPRESSION tag, which
			// Expression.Create has already read; it chooses the subclass, and Load reads
			// everything after it.
			switch ((OperatorType)ax.GetInt32())
			{
				case OperatorType.Bracket:
					operatorExpression = new Bracket();
					break;
				case OperatorType.And:
					operatorExpression = new And();
					break;
				case OperatorType.BitwiseAnd:
					operatorExpression = new BitwiseAnd();
					break;
				case OperatorType.Or:
					operatorExpression = new Or();
					break;
				case OperatorType.BitwiseOr:
					operatorExpression = new BitwiseOr();
					break;
				case OperatorType.BitwiseExclusiveOr:
					operatorExpression = new BitwiseExclusiveOr();
					break;
				case OperatorType.Not:
					operatorExpression = new Not();
					break;
				case OperatorType.BitwiseNot:
					operatorExpression = new BitwiseNot();
					break;
				case OperatorType.IsNull:
					operatorExpression = new IsNull();
					break;
				case OperatorType.IsNotNull:
					operatorExpression = new IsNotNull();
					break;
				case OperatorType.IsBlank:
					operatorExpression = new IsBlank();
					break;
				case OperatorType.IsNotBlank:
					operatorExpression = new IsNotBlank();
					break;
				case OperatorType.Equals:
					operatorExpression = new Equals();
					break;
				case OperatorType.NotEquals:
					operatorExpression = new NotEquals();
					break;
				case OperatorType.GreaterThan:
					operatorExpression = new GreaterThan();
					break;
				case OperatorType.GreaterThanEquals:
					operatorExpression = new GreaterThanEquals();
					break;
				case OperatorType.LessThan:
					operatorExpression = new LessThan();
					break;
				case OperatorType.LessThanEquals:
					operatorExpression = new LessThanEquals();
					break;
				case OperatorType.StartsWith:
					operatorExpression = new StartsWith();
					break;
				case OperatorType.EndsWith:
					operatorExpression = new EndsWith();
					break;
				case OperatorType.Contains:
					operatorExpression = new Contains();
					break;
				case OperatorType.Plus:
					operatorExpression = new Plus();
					break;
				case OperatorType.Minus:
					operatorExpression = new Minus();
					break;
				case OperatorType.Multiply:
					operatorExpression = new Multiply();
					break;
				case OperatorType.Divide:
					operatorExpression = new Divide();
					break;
				case OperatorType.Matches:
					operatorExpression = new Matches();
					break;
				default:
					throw new NotSupportedException();
			}

			operatorExpression.Load(ax);
			return operatorExpression;
		}

		/// <summary>
		///  Load object contents from an archive.
		/// </summary>
		/// <param name="ax">The archive to load from.</param>
		internal override void Load(ArchiveX ax)
		{
			ThrowHelper.CheckNull(nameof(ax), ax);

			// Reads in Save's order after the tag and operator number: result type, operand kinds,
			// operand count, then each operand.
			this.ExpressionType = (ExpressionType)ax.GetInt32();
			this._operandTypes = (ExpressionTypes)ax.GetInt32();

			// Seed new operand list
			int count = ax.GetInt32();
			ClearOperands();
			_operands = new List<Expression>(count);

			// Load operands
			while (count-- > 0)
			{
				_operands.Add(Expression.Create(ax));
			}

			// Determine operands count
			_operatorArity = GetArity(_operator);
			if (_operatorArity != OperatorArity.Variadic && _operands.Count != (int)_operatorArity)
			{
				throw new FilterException(SR.GetString("ErrorWrongNumberOfOperands", _operatorArity.ToString(), _operands.Count));
			}
		}

		/// <summary>
		/// Save object contents to archive.
		/// </summary>
		/// <param name="ax">The archive to save to.</param>
		internal override void Save(ArchiveX ax)
		{
			ThrowHelper.CheckNull(nameof(ax), ax);

			ax.AddInt32(OPERATOR_EXPRESSION);
			ax.AddInt32((int)_operator);
			ax.AddInt32((int)this.ExpressionType);
			ax.AddInt32((int)_operandTypes);

			if (_operands != null && _operands.Count > 0)
			{
				// Only non-null operands are counted and written, so the stored count matches what
				// Load reads back.
				ax.AddInt32(_operands.FindAll(o => o != null).Count);
				foreach (Expression operand in _operands)
				{
					if (operand == null)
						continue;

					operand.Save(ax);
				}
			}
			else
			{
				ax.AddInt32(0);
			}
		}


		internal override void ReadXml(System.Xml.XmlReader reader)
		{
			ClearOperands();
			_operands = new List<Expression>();

			string name = reader.Name;
			bool isEmpty = reader.IsEmptyElement;

			reader.ReadStartElement();
			if (isEmpty) return;

			// Each FromXml call consumes a whole child element, so the next end element reached is
			// this operator's own.
			while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
			{
				Expression e = Expression.FromXml(reader);
				if (e != null)
				{
					_operands.Add(e);
				}
			}

			reader.ReadEndElement();
		}

		internal override void WriteXml(System.Xml.XmlWriter writer)
		{
			// Only the operand elements are written; Expression.ToXml supplies the enclosing
			// element named after the class.
			if (_operands != null && _operands.Count > 0)
			{
				foreach (Expression operand in _operands)
				{
					if (operand == null)
						continue;

					operand.ToXml(writer);
				}
			}
		}

		internal override void Translate(Func<string, string> translate)
		{
			// Passes the translation function to every operand so the whole subtree is translated.
			foreach (Expression e in _operands)
			{
				e.Translate(translate);
			}
		}

		protected internal OperatorType Operator
		{
			get { return _operator; }
		}

		/// <summary>
		/// The list is created empty on first access so callers can add operands to a variadic
		/// operator built without any.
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
	}
}

#pragma warning restore 1591
