using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using SourceCode.Serialization;

namespace SourceCode.Authorization.Filters
{
	/// <summary>
	/// Provides the base class from which all boolean expressions are derived.
	/// </summary>
	public abstract class LogicalExpression : OperatorExpression
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="LogicalExpression"/> class.
		/// </summary>
		protected LogicalExpression() { }

		/// <summary>
		/// The result type is always Boolean. Only the operand types vary by operator.
		/// </summary>
		internal LogicalExpression(OperatorType logicalOperator, OperatorArity operatorArity, ExpressionTypes operandTypes, params Expression[] operands)
			: base(logicalOperator, operatorArity, ExpressionType.Boolean, operandTypes, operands) { }
	}

	/// <summary>
	/// Represents a collection of logical expressions.
	/// </summary>
	public class LogicalExpressionCollection : Collection<LogicalExpression>
	{
		/// <summary>
		/// Replaces the current contents. Expressions added before a failure remain in the
		/// collection.
		/// </summary>
		internal void Load(ArchiveX ax)
		{
			if(ax is null)
			{
				throw new ArgumentNullException(nameof(ax));
			}
			Items.Clear();
			int count = ax.GetInt32();
			for(int i = 0; i < count; i++)
			{
				LogicalExpression exp = null;
				try
				{
					// The cast requires each record in the archive to be a logical expression.
					exp = (LogicalExpression)Expression.Create(ax);
					Items.Add(exp);
				}
				catch
				{
					// The partly loaded expression is disposed before the exception is rethrown.
					exp?.Dispose();
					throw;
				}
			}
		}

		internal void Save(ArchiveX ax)
		{
			if(ax is null)
			{
				throw new ArgumentNullException(nameof(ax));
			}
			// The count is written first so that Load knows how many records follow.
			ax.AddInt32(Count);
			foreach(var exp in Items)
			{
				exp.Save(ax);
			}
		}

		/// <summary>
		/// Creates a <see cref="LogicalExpressionCollection"/> instance from xml.
		/// </summary>
		public static LogicalExpressionCollection FromXml(string xml)
		{
			// An empty string makes Read return false and yields an empty collection. A null
			// string makes StringReader throw.
			var es = new LogicalExpressionCollection();
			using(var sr = new StringReader(xml))
			using(var reader = new XmlTextReader(sr) { XmlResolver = null })
			{
				// The first Read positions the reader on the wrapper element, whose children are
				// the expressions.
				if(reader.Read())
				{
					es.ReadXml(reader);
				}
			}
			return es;
		}

		public string ToXml()
		{
			var builder = new StringBuilder();
			// Without a declaration, the output can be embedded in other XML. Entitizing newlines
			// keeps them intact when the XML is read back.
			var settings = new XmlWriterSettings
			{
				OmitXmlDeclaration = true,
				NewLineHandling = NewLineHandling.Entitize
			};
			using(var xw = XmlWriter.Create(builder, settings))
			{
				xw.WriteStartElement(nameof(LogicalExpressionCollection));
				WriteXml(xw);
				xw.WriteEndElement();
			}
			return builder.ToString();
		}

		/// <summary>
		/// The current element is treated as a wrapper. Its children are read one by one, and null
		/// results are dropped.
		/// </summary>
		internal void ReadXml(XmlReader reader)
		{
			Clear();
			// Must be captured before ReadStartElement moves past the start tag.
			string name = reader.Name;
			bool empty = reader.IsEmptyElement;
			reader.ReadStartElement();
			if(empty)
			{
				return;
			}

			while((reader.NodeType is not XmlNodeType.EndElement) && (reader.Name != name))
			{
				var expression = (LogicalExpression)Expression.FromXml(reader);
				if(expression is not null)
				{
					Add(expression);
				}
			}

			reader.ReadEndElement();
		}

		internal void WriteXml(XmlWriter writer)
		{
			// Writes only the child expressions and no wrapper element.
			if(Count > 0)
			{
				foreach(var exp in this)
				{
					exp?.ToXml(writer);
				}
			}
		}
	}

	/// <summary>
	/// Boolean AND expression.
	/// </summary>
	public class AndExpression : LogicalExpression
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="AndExpression"/> class.
		/// </summary>
		public AndExpression()
			: base(OperatorType.And, OperatorArity.Variadic, ExpressionTypes.Boolean) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="AndExpression"/> class.
		/// </summary>
		/// <param name="predicates">The boolean predicates of the <see cref="AndExpression"/>.</param>
		public AndExpression(params Expression[] predicates)
			: base(OperatorType.And, OperatorArity.Variadic, ExpressionTypes.Boolean, predicates) { }

		/// <summary>
		/// Gets or sets the boolean predicates of the <see cref="AndExpression"/>.
		/// </summary>
		public IList<Expression> Predicates => Operands;
	}

	/// <summary>
	/// Boolean NOT expression.
	/// </summary>
	public class NotExpression : LogicalExpression
	{
		/// <summary>
		/// Starts without a predicate so that deserialization can supply it.
		/// </summary>
		internal NotExpression()
			: base(OperatorType.Not, OperatorArity.Unary, ExpressionTypes.Boolean, null) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="NotExpression"/> class.
		/// </summary>
		/// <param name="predicate">The boolean predicate of the <see cref="NotExpression"/>.</param>
		public NotExpression(Expression predicate)
			: base(OperatorType.Not, OperatorArity.Unary, ExpressionTypes.Boolean, predicate)
		{
			// This check runs only after the base constructor has already received the predicate.
			if(predicate is null)
			{
				throw new ArgumentNullException(nameof(predicate));
			}

			// The negated operand must itself be boolean, for example another comparison.
			if(predicate.ExpressionType is not ExpressionType.Boolean)
			{
				throw new FilterException(string.Format(CultureInfo.CurrentCulture, Resources.ErrorBooleanExpressionExpected));
			}
		}

		/// <summary>
		/// Gets or sets the boolean predicates of the <see cref="NotExpression"/>.
		/// </summary>
		public Expression Predicate
		{
			// Throws if no predicate has been assigned yet.
			get => Operands[0];
			set
			{
				if(value is null)
				{
					throw new ArgumentNullException(nameof(value));
				}

				if(value.ExpressionType is not ExpressionType.Boolean)
				{
					throw new FilterException(string.Format(CultureInfo.CurrentCulture, Resources.ErrorBooleanExpressionExpected));
				}

				Operands[0] = value;
			}
		}
	}

	/// <summary>
	/// Boolean OR expression.
	/// </summary>
	public class OrExpression : LogicalExpression
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="OrExpression"/> class.
		/// </summary>
		public OrExpression()
			: base(OperatorType.Or, OperatorArity.Variadic, ExpressionTypes.Boolean) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="OrExpression"/> class.
		/// </summary>
		/// <param name="predicates">The boolean predicates of the <see cref="OrExpression"/>.</param>
		public OrExpression(params LogicalExpression[] predicates)
			: base(OperatorType.Or, OperatorArity.Variadic, ExpressionTypes.Boolean, predicates) { }

		/// <summary>
		/// Gets or sets the boolean predicates of the <see cref="OrExpression"/>.
		/// </summary>
		public IList<Expression> Predicates => Operands;
	}

	/// <summary>
	/// Boolean XOR expression.
	/// </summary>
	public class XorExpression : LogicalExpression
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="XorExpression"/> class.
		/// </summary>
		public XorExpression()
			: base(OperatorType.Xor, OperatorArity.Variadic, ExpressionTypes.Boolean) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="XorExpression"/> class.
		/// </summary>
		/// <param name="predicates">The boolean predicates of the <see cref="XorExpression"/>.</param>
		public XorExpression(params LogicalExpression[] predicates)
			: base(OperatorType.Xor, OperatorArity.Variadic, ExpressionTypes.Boolean, predicates) { }

		/// <summary>
		/// Gets or sets the boolean predicates of the <see cref="XorExpression"/>.
		/// </summary>
		public IList<Expression> Predicates => Operands;
	}

	/// <summary>
	/// String contains expression.
	/// </summary>
	public class ContainsExpression : LogicalExpression
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ContainsExpression"/> class.
		/// </summary>
		public ContainsExpression()
			: base(OperatorType.Contains, OperatorArity.Binary, ExpressionTypes.Text) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ContainsExpression"/> class.
		/// </summary>
		/// <param name="text">The text <see cref="Expression"/> of the <see cref="ContainsExpression"/>.</param>
		/// <param name="pattern">The pattern <see cref="Expression"/> of the <see cref="ContainsExpression"/>.</param>
		public ContainsExpression(Expression text, Expression pattern)
			: base(OperatorType.Contains, OperatorArity.Binary, ExpressionTypes.Text, text, pattern) { }

		/// <summary>
		/// Gets or sets the text of the <see cref="ContainsExpression"/>.
		/// </summary>
		public Expression Text
		{
			get => Operands[0];
			// The setter accepts only Text expressions, and null is rejected.
			set
			{
				if(value is null)
				{
					throw new ArgumentNullException(nameof(value));
				}

				if(value.ExpressionType is not ExpressionType.Text)
				{
					throw new FilterException(string.Format(CultureInfo.CurrentCulture, Resources.ErrorTextExpressionExpected));
				}

				Operands[0] = value;
			}
		}

		/// <summary>
		/// Gets or sets the pattern of the <see cref="ContainsExpression"/>.
		/// </summary>
		public Expression Pattern
		{
			get => Operands[1];
			set
			{
				if(value is null)
				{
					throw new ArgumentNullException(nameof(value));
				}

				if(value.ExpressionType is not ExpressionType.Text)
				{
					throw new FilterException(string.Format(CultureInfo.CurrentCulture, Resources.ErrorTextExpressionExpected));
				}

				Operands[1] = value;
			}
		}
	}

	/// <summary>
	/// String matches expression.
	/// </summary>
	public class MatchesExpression : LogicalExpression
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MatchesExpression"/> class.
		/// </summary>
		public MatchesExpression()
			: base(OperatorType.Matches, OperatorArity.Binary, ExpressionTypes.Text) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="MatchesExpression"/> class.
		/// </summary>
		/// <param name="text">The string <see cref="Expression"/> of the <see cref="MatchesExpression"/>.</param>
		/// <param name="pattern">The pattern <see cref="Expression"/> of the <see cref="MatchesExpression"/>.</param>
		public MatchesExpression(Expression text, Expression pattern)
			: base(OperatorType.Matches, OperatorArity.Binary, ExpressionTypes.Text, text, pattern) { }

		/// <summary>
		/// Gets or sets the string of the <see cref="MatchesExpression"/>.
		/// </summary>
		public Expression Text
		{
			get => Operands[0];
			set
			{
				if(value is null)
				{
					throw new ArgumentNullException(nameof(value));
				}

				if(value.ExpressionType is not ExpressionType.Text)
				{
					throw new FilterException(string.Format(CultureInfo.CurrentCulture, Resources.ErrorTextExpressionExpected));
				}

				Operands[0] = value;
			}
		}

		/// <summary>
		/// Gets or sets the pattern of the <see cref="MatchesExpression"/>.
		/// </summary>
		public Expression Pattern
		{
			get => Operands[1];
			set
			{
				if(value is null)
				{
					throw new ArgumentNullException(nameof(value));
				}

				if(value.ExpressionType is not ExpressionType.Text)
				{
					throw new FilterException(string.Format(CultureInfo.CurrentCulture, Resources.ErrorTextExpressionExpected));
				}

				Operands[1] = value;
			}
		}
	}

	/// <summary>
	/// String ENDS WITH expression.
	/// </summary>
	public class EndsWithExpression : LogicalExpression
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="EndsWithExpression"/> class.
		/// </summary>
		public EndsWithExpression()
			: base(OperatorType.EndsWith, OperatorArity.Binary, ExpressionTypes.Text) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="EndsWithExpression"/> class.
		/// </summary>
		/// <param name="text">The text <see cref="Expression"/> of the <see cref="EndsWithExpression"/>.</param>
		/// <param name="pattern">The pattern <see cref="Expression"/> of the <see cref="EndsWithExpression"/>.</param>
		public EndsWithExpression(Expression text, Expression pattern)
			: base(OperatorType.EndsWith, OperatorArity.Binary, ExpressionTypes.Text, text, pattern) { }

		/// <summary>
		/// Gets or sets the text of the <see cref="EndsWithExpression"/>.
		/// </summary>
		public Expression Text
		{
			get => Operands[0];
			set
			{
				if(value is null)
				{
					throw new ArgumentNullException(nameof(value));
				}

				if(value.ExpressionType is not ExpressionType.Text)
				{
					throw new FilterException(string.Format(CultureInfo.CurrentCulture, Resources.ErrorTextExpressionExpected));
				}

				Operands[0] = value;
			}
		}

		/// <summary>
		/// Gets or sets the pattern of the <see cref="EndsWithExpression"/>.
		/// </summary>
		public Expression Pattern
		{
			get => Operands[1];
			set
			{
				if(value is null)
				{
					throw new ArgumentNullException(nameof(value));
				}

				if(value.ExpressionType is not ExpressionType.Text)
				{
					throw new FilterException(string.Format(CultureInfo.CurrentCulture, Resources.ErrorTextExpressionExpected));
				}

				Operands[1] = value;
			}
		}
	}

	/// <summary>
	/// Expression equals expression.
	/// </summary>
	public class EqualsExpression : LogicalExpression
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="EqualsExpression"/> class.
		/// </summary>
		public EqualsExpression()
			: base(OperatorType.Equals, OperatorArity.Binary, ExpressionTypes.All) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="EqualsExpression"/> class.
		/// </summary>
		/// <param name="left">The left <see cref="Expression"/> of the <see cref="EqualsExpression"/>.</param>
		/// <param name="right">The right <see cref="Expression"/> of the <see cref="EqualsExpression"/>.</param>
		public EqualsExpression(Expression left, Expression right)
			: base(OperatorType.Equals, OperatorArity.Binary, ExpressionTypes.All, left, right) { }

		/// <summary>
		/// Gets or sets the left expression of the <see cref="EqualsExpression"/>.
		/// </summary>
		public Expression Left
		{
			get => Operands[0];
			set
			{
				if(value is null)
				{
					throw new ArgumentNullException(nameof(value));
				}

				// The types of the two sides must match only when the other side is already set,
				// so the first operand assigned fixes the type. For example, a Guid property
				// cannot take a Number value.
				if(Operands[1] is not null && (value.ExpressionType != Operands[1].ExpressionType))
				{
					throw new FilterException(string.Format(CultureInfo.CurrentCulture, Resources.ErrorSameExpressionTypeExpected));
				}

				Operands[0] = value;
			}
		}

		/// <summary>
		/// Gets or sets the right expression of the <see cref="EqualsExpression"/>.
		/// </summary>
		public Expression Right
		{
			get => Operands[1];
			set
			{
				if(value is null)
				{
					throw new ArgumentNullException(nameof(value));
				}

				// Mirrors the check in Left, so the order of assignment decides which side fixes
				// the type.
				if(Operands[0] is not null && value.ExpressionType != Operands[0].ExpressionType)
				{
					throw new FilterException(string.Format(CultureInfo.CurrentCulture, Resources.ErrorSameExpressionTypeExpected));
				}

				Operands[1] = value;
			}
		}
	}

	/// <summary>
	/// Expression greater than or equals expression.
	/// </summary>
	public class GreaterThanEqualsExpression : LogicalExpression
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="GreaterThanEqualsExpression"/> class.
		/// </summary>
		public GreaterThanEqualsExpression()
			: base(OperatorType.GreaterThanEquals, OperatorArity.Binary, ExpressionTypes.All) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="GreaterThanEqualsExpression"/> class.
		/// </summary>
		/// <param name="left">The left <see cref="Expression"/> of the <see cref="GreaterThanEqualsExpression"/>.</param>
		/// <param name="right">The right <see cref="Expression"/> of the <see cref="GreaterThanEqualsExpression"/>.</param>
		public GreaterThanEqualsExpression(Expression left, Expression right)
			: base(OperatorType.GreaterThanEquals, OperatorArity.Binary, ExpressionTypes.All, left, right) { }

		/// <summary>
		/// Gets or sets the left expression of the <see cref="GreaterThanEqualsExpression"/>.
		/// </summary>
		public Expression Left
		{
			get => Operands[0];
			set
			{
				if(value is null)
				{
					throw new ArgumentNullException(nameof(value));
				}

				if(Operands[1] is not null && (value.ExpressionType != Operands[1].ExpressionType))
				{
					throw new FilterException(string.Format(CultureInfo.CurrentCulture, Resources.ErrorSameExpressionTypeExpected));
				}

				Operands[0] = value;
			}
		}

		/// <summary>
		/// Gets or sets the right expression of the <see cref="GreaterThanEqualsExpression"/>.
		/// </summary>
		public Expression Right
		{
			get => Operands[1];
			set
			{
				if(value is null)
				{
					throw new ArgumentNullException(nameof(value));
				}

				if(Operands[0] is not null && value.ExpressionType != Operands[0].ExpressionType)
				{
					throw new FilterException(string.Format(CultureInfo.CurrentCulture, Resources.ErrorSameExpressionTypeExpected));
				}

				Operands[1] = value;
			}
		}
	}

	/// <summary>
	/// Expression less than or equals expression.
	/// </summary>
	public class LessThanEqualsExpression : LogicalExpression
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="LessThanEqualsExpression"/> class.
		/// </summary>
		public LessThanEqualsExpression()
			: base(OperatorType.LessThanEquals, OperatorArity.Binary, ExpressionTypes.All) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="LessThanEqualsExpression"/> class.
		/// </summary>
		/// <param name="left">The left <see cref="Expression"/> of the <see cref="LessThanEqualsExpression"/>.</param>
		/// <param name="right">The right <see cref="Expression"/> of the <see cref="LessThanEqualsExpression"/>.</param>
		public LessThanEqualsExpression(Expression left, Expression right)
			: base(OperatorType.LessThanEquals, OperatorArity.Binary, ExpressionTypes.All, left, right) { }

		/// <summary>
		/// Gets or sets the left expression of the <see cref="LessThanEqualsExpression"/>.
		/// </summary>
		public Expression Left
		{
			get => Operands[0];
			set
			{
				if(value is null)
				{
					throw new ArgumentNullException(nameof(value));
				}

				if(Operands[1] is not null && (value.ExpressionType != Operands[1].ExpressionType))
				{
					throw new FilterException(string.Format(CultureInfo.CurrentCulture, Resources.ErrorSameExpressionTypeExpected));
				}

				Operands[0] = value;
			}
		}

		/// <summary>
		/// Gets or sets the right expression of the <see cref="LessThanEqualsExpression"/>.
		/// </summary>
		public Expression Right
		{
			get => Operands[1];
			set
			{
				if(value is null)
				{
					throw new ArgumentNullException(nameof(value));
				}

				if(Operands[0] is not null && value.ExpressionType != Operands[0].ExpressionType)
				{
					throw new FilterException(string.Format(CultureInfo.CurrentCulture, Resources.ErrorSameExpressionTypeExpected));
				}

				Operands[1] = value;
			}
		}
	}

	/// <summary>
	/// Expression greater than expression.
	/// </summary>
	public class GreaterThanExpression : LogicalExpression
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="GreaterThanExpression"/> class.
		/// </summary>
		public GreaterThanExpression()
			: base(OperatorType.GreaterThan, OperatorArity.Binary, ExpressionTypes.All) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="GreaterThanExpression"/> class.
		/// </summary>
		/// <param name="left">The left <see cref="Expression"/> of the <see cref="GreaterThanExpression"/>.</param>
		/// <param name="right">The right <see cref="Expression"/> of the <see cref="GreaterThanExpression"/>.</param>
		public GreaterThanExpression(Expression left, Expression right)
			: base(OperatorType.GreaterThan, OperatorArity.Binary, ExpressionTypes.All, left, right) { }

		/// <summary>
		/// Gets or sets the left expression of the <see cref="GreaterThanExpression"/>.
		/// </summary>
		public Expression Left
		{
			get => Operands[0];
			set
			{
				if(value is null)
				{
					throw new ArgumentNullException(nameof(value));
				}

				if(Operands[1] is not null && (value.ExpressionType != Operands[1].ExpressionType))
				{
					throw new FilterException(string.Format(CultureInfo.CurrentCulture, Resources.ErrorSameExpressionTypeExpected));
				}

				Operands[0] = value;
			}
		}

		/// <summary>
		/// Gets or sets the right expression of the <see cref="GreaterThanExpression"/>.
		/// </summary>
		public Expression Right
		{
			get => Operands[1];
			set
			{
				if(value is null)
				{
					throw new ArgumentNullException(nameof(value));
				}

				if(Operands[0] is not null && value.ExpressionType != Operands[0].ExpressionType)
				{
					throw new FilterException(string.Format(CultureInfo.CurrentCulture, Resources.ErrorSameExpressionTypeExpected));
				}

				Operands[1] = value;
			}
		}
	}
}
