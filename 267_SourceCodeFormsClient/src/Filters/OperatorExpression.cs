/*
 * Models an operator applied to a list of operand expressions and carries it between the forms
 * server's archive format and XML. From the archive, CreateInternal(ArchiveX) reads the operator
 * kind, New builds the matching subclass, and Load reads the result type, operand types and
 * operands, then checks their count against GetArity. Save writes the OPERATOR_EXPRESSION tag and
 * the operator kind, then the same fields in the order Load reads them. From XML,
 * CreateInternal(string) maps an element name to a subclass and ReadXml takes the child elements
 * as operands. The operand list may hold empty slots, which Save, WriteXml and Translate skip.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SourceCode.Serialization;

namespace SourceCode.Forms.Client.Filters
{
	/// <summary>
	/// An operator applied to operand expressions.
	/// </summary>
	public class OperatorExpression : Expression
	{
		/// <summary>
		/// The number of operands an operator takes; Variadic means any number.
		/// </summary>
		protected internal enum OperatorArity
		{
			Nullary = 0,
			Unary = 1,
			Binary = 2,
			Triadic = 3,
			/// <summary>
			/// Never used as a count: every place that casts the arity to int first rules out
			/// Variadic, since -1 would make a negative array size or count.
			/// </summary>
			Variadic = -1,
		}

		/// <summary>
		/// The operators, numbered as the forms server's archive stores them.
		/// </summary>
		public enum OperatorType
		{
			/// <summary>
			/// The members take their numbers from their order, Bracket = 0, And = 1 and so on, so
			/// reordering or inserting one changes how stored archives read.
			/// </summary>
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
			BitwiseNot,
		}

		/// <summary>
		/// Null until a constructor, Load or ReadXml sets it; a Variadic operator built with no
		/// operands keeps it null until Operands is read.
		/// </summary>
		private List<Expression> _operands;
		private ExpressionTypes _operandTypes;
		private OperatorType _operator;
		private OperatorArity _operatorArity;

		protected OperatorExpression()
		{
		}

		protected internal OperatorExpression(OperatorType operatorType, OperatorArity operatorArity, ExpressionTypes operandTypes, params Expression[] operands)
		{
			// A fixed arity takes exactly that many operands, or none, which leaves empty slots.
			if (operands != null && operands.Length != 0 && operatorArity != OperatorArity.Variadic && operands.Length != (int)operatorArity)
				throw new FilterException(SR.GetString(SR.ErrorWrongNumberOfOperands, operatorType, (int)operatorArity, operands.Length));

			_operator = operatorType;
			_operatorArity = operatorArity;
			_operandTypes = operandTypes;

			// For example, EndsWith() passes no operands with Binary arity, so the list gets two
			// null slots that its Text and Pattern setters then fill by index.
			if (operands != null && operands.Length != 0)
				_operands = new List<Expression>(operands);
			else if (operatorArity != OperatorArity.Variadic)
				_operands = new List<Expression>(new Expression[(int)operatorArity]);
		}

		protected internal OperatorExpression(OperatorType operatorType, OperatorArity operatorArity, ExpressionType resultType, ExpressionTypes operandTypes, params Expression[] operands)
			: this(operatorType, operatorArity, operandTypes, operands)
		{
			// Set after the chained constructor, which leaves ExpressionType at its default.
			ExpressionType = resultType;
		}

		protected internal OperatorType Operator
		{
			get { return _operator; }
		}

		protected internal IList<Expression> Operands
		{
			// Creates the list on first read, so callers never see null.
			get
			{
				if (_operands == null)
					_operands = new List<Expression>();
				return _operands;
			}
		}

		/// <summary>
		/// The arity Load checks the loaded operands against. Minus and Divide take two operands,
		/// Plus and Multiply any number.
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
				case OperatorType.And:
				case OperatorType.Or:
				case OperatorType.Plus:
				case OperatorType.Multiply:
				case OperatorType.BitwiseAnd:
				case OperatorType.BitwiseOr:
				case OperatorType.BitwiseExclusiveOr:
				case OperatorType.BitwiseNot:
					return OperatorArity.Variadic;
				// Covers the comparisons, StartsWith, EndsWith, Contains, Minus, Divide and
				// Matches.
				default:
					return OperatorArity.Binary;
			}
		}

		private static OperatorExpression New(OperatorType operatorType)
		{
			switch (operatorType)
			{
				case OperatorType.Bracket: return new Bracket();
				case OperatorType.And: return new And();
				case OperatorType.Or: return new Or();
				case OperatorType.Not: return new Not();
				case OperatorType.IsNull: return new IsNull();
				case OperatorType.IsNotNull: return new IsNotNull();
				case OperatorType.IsBlank: return new IsBlank();
				case OperatorType.IsNotBlank: return new IsNotBlank();
				case OperatorType.Equals: return new Equals();
				case OperatorType.NotEquals: return new NotEquals();
				case OperatorType.GreaterThan: return new GreaterThan();
				case OperatorType.GreaterThanEquals: return new GreaterThanEquals();
				case OperatorType.LessThan: return new LessThan();
				case OperatorType.LessThanEquals: return new LessThanEquals();
				case OperatorType.StartsWith: return new StartsWith();
				case OperatorType.EndsWith: return new EndsWith();
				case OperatorType.Contains: return new Contains();
				case OperatorType.Plus: return new Plus();
				case OperatorType.Minus: return new Minus();
				case OperatorType.Multiply: return new Multiply();
				case OperatorType.Divide: return new Divide();
				case OperatorType.Matches: return new Matches();
				case OperatorType.BitwiseAnd: return new BitwiseAnd();
				case OperatorType.BitwiseOr: return new BitwiseOr();
				case OperatorType.BitwiseExclusiveOr: return new BitwiseExclusiveOr();
				case OperatorType.BitwiseNot: return new BitwiseNot();
				// Kinds with no case here, such as IsTrue and IsFalse, give null.
				default: return null;
			}
		}

		/// <summary>
		/// Reads the operator kind that follows the OPERATOR_EXPRESSION tag, then the operator.
		/// </summary>
		internal static OperatorExpression CreateInternal(ArchiveX ax)
		{
			ThrowHelper.CheckNull("ax", ax);

			// Any integer is cast; a number New has no case for gives null and so
			// NotSupportedException.
			OperatorExpression operatorExpression = New((OperatorType)ax.GetInt32());
			if (operatorExpression == null)
				throw new NotSupportedException();

			operatorExpression.Load(ax);
			return operatorExpression;
		}

		/// <summary>
		/// The operator an XML element name stands for, or null. A bracket is not written in XML, so
		/// its name is not an operator there.
		/// </summary>
		internal static OperatorExpression CreateInternal(string elementName)
		{
			OperatorType operatorType;
			// The parse is case-sensitive, so "endswith" is not an operator here and
			// Expression.FromXml makes it a function instead.
			if (elementName == "Bracket" || !Enum.TryParse(elementName, false, out operatorType))
				return null;
			return New(operatorType);
		}

		internal override void Load(ArchiveX ax)
		{
			ThrowHelper.CheckNull("ax", ax);

			// The tag and the operator kind that Save writes first are read by Create.
			ExpressionType = (ExpressionType)ax.GetInt32();
			_operandTypes = (ExpressionTypes)ax.GetInt32();

			int count = ax.GetInt32();
			_operands = new List<Expression>(count);
			while (count-- > 0)
				_operands.Add(Expression.Create(ax));

			// The arity comes from _operator, which the subclass constructor run by New set, not
			// from the archive. For example, a Minus loaded with three operands throws, while a
			// Plus with three is kept.
			_operatorArity = GetArity(_operator);
			if (_operatorArity != OperatorArity.Variadic && _operands.Count != (int)_operatorArity)
				throw new FilterException(SR.GetString(SR.ErrorWrongNumberOfOperands, _operator, (int)_operatorArity, _operands.Count));
		}

		internal override void Save(ArchiveX ax)
		{
			ThrowHelper.CheckNull("ax", ax);

			ax.AddInt32(OPERATOR_EXPRESSION);
			ax.AddInt32((int)_operator);
			ax.AddInt32((int)ExpressionType);
			ax.AddInt32((int)_operandTypes);

			// Empty slots are not written, and the count says how many are.
			List<Expression> operands = _operands == null ? new List<Expression>() : _operands.FindAll(operand => operand != null);
			// Written after filtering, so a Binary operator with one empty slot saves a count of 1
			// and fails the arity check when loaded again.
			ax.AddInt32(operands.Count);
			foreach (Expression operand in operands)
				operand.Save(ax);
		}

		/// <summary>
		/// The child elements replace the operands.
		/// </summary>
		internal override void ReadXml(XmlReader reader)
		{
			// Replaced even for an empty element, so earlier operands, including empty slots from
			// the constructor, are dropped and no arity check is made.
			_operands = new List<Expression>();

			bool isEmpty = reader.IsEmptyElement;
			reader.ReadStartElement();
			if (isEmpty) return;

			// Expression.FromXml consumes each child whole, so the first end element met is this
			// element's own end tag.
			while (reader.NodeType != XmlNodeType.EndElement)
			{
				Expression operand = Expression.FromXml(reader);
				if (operand != null)
					_operands.Add(operand);
			}

			reader.ReadEndElement();
		}

		internal override void WriteXml(XmlWriter writer)
		{
			// An operator with no list writes nothing, leaving an empty element from ToXml.
			if (_operands == null) return;

			foreach (Expression operand in _operands)
			{
				if (operand != null)
					operand.ToXml(writer);
			}
		}

		internal override void Translate(Func<string, string> translate)
		{
			// Reading Operands creates an empty list when there is none.
			foreach (Expression operand in Operands)
			{
				if (operand != null)
					operand.Translate(translate);
			}
		}
	}
}
