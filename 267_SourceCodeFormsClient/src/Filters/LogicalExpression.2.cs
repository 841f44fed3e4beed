namespace SourceCode.Forms.Client.Filters
{
	using System.Collections.ObjectModel;
	using System.IO;
	using System.Text;
	using System.Xml;
	using SourceCode.Serialization;

	public class LogicalExpressionCollection : Collection<LogicalExpression>
	{
		/// <summary>
		/// The Int32 count read first says how many expressions follow. Each one is created from
		/// the archive and cast, so a non-logical expression throws InvalidCastException.
		/// </summary>
		internal void Load(ArchiveX ax)
		{
			ThrowHelper.CheckNull(nameof(ax), ax);

			Items.Clear();
			int count = ax.GetInt32();
			for (int i = 0; i < count; i++)
			{
				var expression = (LogicalExpression)Expression.Create(ax);
				Items.Add(expression);
			}
		}

		internal void Save(ArchiveX ax)
		{
			ThrowHelper.CheckNull(nameof(ax), ax);
			ax.AddInt32(Count);

			foreach (var express in Items)
			{
				express.Save(ax);
			}
		}

		public static LogicalExpressionCollection FromXml(string xml)
		{
			if (string.IsNullOrEmpty(xml))
				return null;

			var coll = new LogicalExpressionCollection();

			using (var stringReader = new StringReader(xml))
			using (var reader = XmlHelper.CreateXmlReader(stringReader))
			{

				// Reads top-level expressions until FromXml returns null. Empty or null input
				// gives null rather than an empty collection.
				if (reader.Read())
				{
					LogicalExpression logicalExpession;
					do
					{
						logicalExpession = (LogicalExpression)Expression.FromXml(reader);
						if (logicalExpession != null)
							coll.Add(logicalExpession);
					}
					while (logicalExpession != null);
				}
			}

			return coll;
		}

		public string ToXml()
		{
			var builder = new StringBuilder();
			using (XmlWriter writer = XmlHelper.CreateXmlWriter(builder))
			{
				WriteXml(writer);
			}
			return builder.ToString();
		}

		internal void ReadXml(XmlReader reader)
		{
			Clear();

			string nodeName = reader.Name;
			bool isEmpty = reader.IsEmptyElement;

			reader.ReadStartElement();
			if (isEmpty) return;

			// Loops until this collection's own end tag. Each child must be a LogicalExpression,
			// or the cast throws.
			while (reader.NodeType != XmlNodeType.EndElement || reader.Name != nodeName)
			{
				var expression = (LogicalExpression)Expression.FromXml(reader);
				if (expression != null)
					Add(expression);
			}

			reader.ReadEndElement();
		}

		internal void WriteXml(XmlWriter writer)
		{
			if (Count > 0)
			{
				var express = this as LogicalExpressionCollection;
				foreach (var item in express)
				{
					item?.ToXml(writer);
				}
			}
		}
	}

	public abstract class LogicalExpression : OperatorExpression
	{
		protected LogicalExpression() { }

		protected LogicalExpression(OperatorType logicalOperator, OperatorArity operatorArity, ExpressionTypes operandTypes, params Expression[] operands)
			: base(logicalOperator, operatorArity, ExpressionType.Boolean, operandTypes, operands) { }
	}

    /// <summary>
    /// Groups exactly one operand of any type. InnerExpression assumes that operand exists at index
    /// 0.
    /// </summary>
    public class Bracket : OperatorExpression
    {
        public Bracket()
            : base(OperatorType.Bracket, OperatorArity.Unary, ExpressionTypes.All) { }

        public Bracket(params Expression[] items)
            : base(OperatorType.Bracket, OperatorArity.Unary, ExpressionTypes.All, items) { }

        public Expression InnerExpression
        {
            get => Operands[0];
            set => Operands[0] = value;
        }
    }
	
    /// <summary>
    /// The And class models the logical and operator.
    /// </summary>
    public class And : LogicalExpression
	{
		/// <summary>
		/// Initializes a new instance of the And class with no predicates
		/// </summary>
		public And()
			: base(OperatorType.And, OperatorArity.Variadic, ExpressionTypes.Boolean) { }

		/// <summary>
		/// Initializes a new instance of the And class, which joins the specified predicates.
		/// </summary>
		/// <param name="predicates">The array of predicate expressions to join.</param>
		public And(params Expression[] predicates)
			: base(OperatorType.And, OperatorArity.Variadic, ExpressionTypes.Boolean, predicates) { }

		/// <summary>
		/// Gets the predicates to use for the and operation
		/// </summary>
		public System.Collections.Generic.IList<Expression> Predicates => this.Operands;
	}

	/// <summary>
	/// The BitwiseAnd class models the logical and binary operator.
	/// </summary>
	public class BitwiseAnd : LogicalExpression
	{
		/// <summary>
		/// Initializes a new instance of the BitwiseAnd class with no predicates
		/// </summary>
		public BitwiseAnd()
			: base(OperatorType.BitwiseAnd, OperatorArity.Variadic, ExpressionTypes.Number) { }

		/// <summary>
		/// Initializes a new instance of the BitwiseAnd class, which joins the specified predicates.
		/// </summary>
		/// <param name="predicates">The array of predicate expressions to join.</param>
		public BitwiseAnd(params Expression[] predicates)
			: base(OperatorType.BitwiseAnd, OperatorArity.Variadic, ExpressionTypes.Number, predicates) { }

		/// <summary>
		/// Gets the predicates to use for the and operation
		/// </summary>
		public System.Collections.Generic.IList<Expression> Predicates => this.Operands;
	}

	/// <summary>
	/// The Contains class models the text search operator.
	/// </summary>
	public class Contains : LogicalExpression
	{
		/// <summary>
		/// Initializes a new instance of the Contains class with no text or pattern expressions.
		/// </summary>
		public Contains()
			: base(OperatorType.Contains, OperatorArity.Binary, ExpressionTypes.Text) { }

		/// <summary>
		/// Initializes a new instance of the Contains class with the specified text and pattern expressions.
		/// </summary>
		public Contains(Expression text, Expression pattern)
			: base(OperatorType.Contains, OperatorArity.Binary, ExpressionTypes.Text, text, pattern) { }

		/// <summary>
		/// Gets or sets the text expression to search within.
		/// </summary>
		public Expression Text
		{
			get => this.Operands[0];
            set
			{
                // Only the setter checks the type; the constructor passes operands to the base as
                // given.
                ThrowHelper.CheckNull(nameof(value), value);
                if (value.ExpressionType != ExpressionType.Text)
                    throw new FilterException(SR.GetString("ErrorTextExpressionExpected"));

				this.Operands[0] = value;
			}
		}

		/// <summary>
		/// Gets or sets the pattern expression to search for.
		/// </summary>
		public Expression Pattern
		{
			get => this.Operands[1];
            set
			{
                ThrowHelper.CheckNull(nameof(value), value);
                // The pattern must be Text; null throws before the type check.
                if (value.ExpressionType != ExpressionType.Text)
                    throw new FilterException(SR.GetString("ErrorTextExpressionExpected"));

				this.Operands[1] = value;
			}
		}
	}

	/// <summary>
	/// The Matches class models the regular expression match operator.
	/// </summary>
	public class Matches : LogicalExpression
	{
		/// <summary>
		/// Initializes a new instance of the Matches class with no text or pattern expressions.
		/// </summary>
		public Matches()
			: base(OperatorType.Matches, OperatorArity.Binary, ExpressionTypes.Text) { }

		/// <summary>
		/// Initializes a new instance of the Matches class with the specified text and pattern expressions.
		/// </summary>
		public Matches(Expression text, Expression pattern)
			: base(OperatorType.Matches, OperatorArity.Binary, ExpressionTypes.Text, text, pattern) { }

		/// <summary>
		/// Gets or sets the text expression to apply the regular expression to.
		/// </summary>
		public Expression Text
		{
			get => this.Operands[0];
            set
			{
                ThrowHelper.CheckNull(nameof(value), value);
                if (value.ExpressionType != ExpressionType.Text)
                    throw new FilterException(SR.GetString("ErrorTextExpressionExpected"));

				this.Operands[0] = value;
			}
		}
		/// <summary>
		/// Gets or sets the regular expression pattern to use.
		/// </summary>
		public Expression Pattern
		{
			get => this.Operands[1];
            set
			{
                ThrowHelper.CheckNull(nameof(value), value);
                // The type is checked, but whether the pattern is a valid regular expression is
                // not.
                if (value.ExpressionType != ExpressionType.Text)
                    throw new FilterException(SR.GetString("ErrorTextExpressionExpected"));

				this.Operands[1] = value;
			}
		}
	}
}
