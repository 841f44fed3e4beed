namespace SourceCode.WebDesigner.Management.Filters
{
	using System;
	using System.IO;
	using System.Text;
	using System.Xml;
	using SourceCode.Serialization;

	/// <summary>
	/// Represents an expression base class.
	/// Everything, that can be used for filtering, should be expressed with this expression.
	/// </summary>
	public abstract class Expression : IDisposable
	{
		/// <summary>
		/// These type codes are written before each expression in the archive and read back by
		/// Create; changing them breaks archives that were already saved.
		/// </summary>
		internal const int VALUE_EXPRESSION = 1;
		internal const int PROPERTY_EXPRESSION = 2;
		internal const int OPERATOR_EXPRESSION = 3;
		internal const int FUNCTION_EXPRESSION = 4;
		private ExpressionType _expressionType;

		/// <summary>
		/// Expression types.
		/// </summary>
		[Flags()]
		public enum ExpressionTypes : int
		{
			/// <summary>
			/// No types.
			/// </summary>
			None = 0,

			/// <summary>
			/// Boolean expression.
			/// </summary>
			Boolean = 1,

			/// <summary>
			/// Text expression.
			/// </summary>
			Text = 2,

			/// <summary>
			/// Number expression.
			/// </summary>
			Number = 4,

			/// <summary>
			/// DateTime expression.
			/// </summary>
			DateTime = 8,

			/// <summary>
			/// Unique identifier expression.
			/// </summary>
			Guid = 16,

			/// <summary>
			/// Ordinal expression includes text, number and date expressions.
			/// </summary>
			Ordinal = Text | Number | DateTime,

			/// <summary>
			/// Wildcard that includes all types.
			/// </summary>
			All = Boolean | Text | Number | DateTime | Guid,
		}

		/// <summary>
		/// Disposes the expression object.
		/// </summary>
		protected abstract void Dispose(bool disposing);

		/// <summary>
		/// Loads the expression from archive.
		/// </summary>
		/// <param name="ax">Binary archive.</param>
		internal abstract void Load(ArchiveX ax);

		/// <summary>
		/// Saves the expression data to an archive.
		/// </summary>
		/// <param name="ax">Binary archive.</param>
		internal abstract void Save(ArchiveX ax);

		/// <summary>
		/// Reads the expression as xml.
		/// </summary>
		/// <param name="reader">Xml reader.</param>
		internal abstract void ReadXml(XmlReader reader);

		/// <summary>
		/// Writes expression to xml.
		/// </summary>
		/// <param name="writer">Xml writer.</param>
		internal abstract void WriteXml(XmlWriter writer);

		/// <summary>
		/// Default ctor.
		/// </summary>
		protected Expression()
		{
		}

		/// <summary>
		/// Creates new instance of expression with specified type.
		/// </summary>
		/// <param name="type">Expression type.</param>
		protected Expression(ExpressionType type)
		{
			this._expressionType = type;
		}

		/// <summary>
		/// Destructor.
		/// </summary>
		~Expression()
		{
			// The finalizer passes false, so overrides must not touch managed objects on that
			// path.
			this.Dispose(false);
		}

		/// <summary>
		/// Disposes the expression object.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		internal static Expression Create(ArchiveX ax)
		{
			if (ax == null)
				throw new ArgumentNullException("ax");

			Expression expression = null;
			switch (ax.GetInt32())
			{
				case VALUE_EXPRESSION:
					expression = new ValueExpression();
					expression.Load(ax);
					break;
				case PROPERTY_EXPRESSION:
					expression = new PropertyExpression();
					expression.Load(ax);
					break;
				case OPERATOR_EXPRESSION:
					// Operator expressions choose their own concrete subtype in CreateInternal.
					expression = OperatorExpression.CreateInternal(ax);
					break;
				case FUNCTION_EXPRESSION:
					expression = new FunctionExpression();
					expression.Load(ax);
					break;
				default:
					// An unknown type code throws, because the rest of the archive cannot be read
					// reliably.
					throw new NotSupportedException();
			}
			return expression;
		}

		/// <summary>
		/// Creates an expression from xml.
		/// </summary>
		/// <param name="xml">XML expression.</param>
		/// <returns>Expression object.</returns>
		public static Expression FromXml(string xml)
		{
			Expression expression = null;

			// DTD processing is prohibited and no resolver is set, so external entities are never
			// fetched. A null xml string throws from the StringReader constructor.
			using (StringReader xmlReader = new StringReader(xml))
			using (XmlReader reader = new XmlTextReader(xmlReader) { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null })
			{
				// Empty input returns null.
				if (reader.Read())
				{
					expression = Expression.FromXml(reader);
				}
			}

			return expression;
		}

		internal static Expression FromXml(XmlReader reader)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");

			// Leading whitespace and comments are skipped so that the element name is read from
			// the actual node.
			while (reader.NodeType == XmlNodeType.Whitespace || reader.NodeType == XmlNodeType.Comment)
				reader.Skip();

			Expression expression = null;

			string name = reader.Name;
			switch (name)
			{
				case "Bracket":
					expression = new Bracket();
					expression.ReadXml(reader);
					break;
				case "Item":
					string sourceType = reader.GetAttribute("SourceType");
					// An Item is a value only when SourceType is "Value" in any case; a missing or
					// different SourceType means a property.
					if (!String.IsNullOrEmpty(sourceType) && sourceType.Equals("Value", StringComparison.OrdinalIgnoreCase))
						expression = new ValueExpression();
					else
						expression = new PropertyExpression();
					expression.ReadXml(reader);
					break;
				case "And":
					expression = new And();
					expression.ReadXml(reader);
					break;
				case "Or":
					expression = new Or();
					expression.ReadXml(reader);
					break;
				case "Not":
					expression = new Not();
					expression.ReadXml(reader);
					break;
				case "IsNull":
					expression = new IsNull();
					expression.ReadXml(reader);
					break;
				case "IsNotNull":
					expression = new IsNotNull();
					expression.ReadXml(reader);
					break;
				case "IsBlank":
					expression = new IsBlank();
					expression.ReadXml(reader);
					break;
				case "IsNotBlank":
					expression = new IsNotBlank();
					expression.ReadXml(reader);
					break;
				case "Equals":
					expression = new Equals();
					expression.ReadXml(reader);
					break;
				case "NotEquals":
					expression = new NotEquals();
					expression.ReadXml(reader);
					break;
				case "LessThan":
					expression = new LessThan();
					expression.ReadXml(reader);
					break;
				case "GreaterThan":
					expression = new GreaterThan();
					expression.ReadXml(reader);
					break;
				case "LessThanEquals":
					expression = new LessThanEquals();
					expression.ReadXml(reader);
					break;
				case "GreaterThanEquals":
					expression = new GreaterThanEquals();
					expression.ReadXml(reader);
					break;
				case "StartsWith":
					expression = new StartsWith();
					expression.ReadXml(reader);
					break;
				case "EndsWith":
					expression = new EndsWith();
					expression.ReadXml(reader);
					break;
				case "Contains":
					expression = new Contains();
					expression.ReadXml(reader);
					break;
				case "Plus":
					expression = new Plus();
					expression.ReadXml(reader);
					break;
				case "Minus":
					expression = new Minus();
					expression.ReadXml(reader);
					break;
				case "Multiply":
					expression = new Multiply();
					expression.ReadXml(reader);
					break;
				case "Divide":
					expression = new Divide();
					expression.ReadXml(reader);
					break;
				case "Matches":
					expression = new Matches();
					expression.ReadXml(reader);
					break;
				default:
					// Any other element name is treated as a function named after the element. A
					// non-element node is skipped and yields null.
					if (reader.NodeType == XmlNodeType.Element)
					{
						// Default to function expression.
						expression = new FunctionExpression(reader.Name);
						expression.ReadXml(reader);

					}
					else
					{
						reader.Skip();
					}
					break;
			}

			// Trailing whitespace is consumed so that the caller's reader sits on the next
			// meaningful sibling.
			while (reader.NodeType == XmlNodeType.Whitespace || reader.NodeType == XmlNodeType.Comment)
				reader.Skip();

			return expression;
		}

		/// <summary>
		/// Serializes the expression to XML.
		/// </summary>
		/// <returns>XML serialzed expression.</returns>
		public string ToXml()
		{
			StringBuilder builder = new StringBuilder();
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.OmitXmlDeclaration = true;
			// Line breaks are entitized so that they survive the XML round trip.
			settings.NewLineHandling = NewLineHandling.Entitize;

			// Setting OmitXmlDeclaration and NewLineHandling keeps line breaks when the expression text contains them
			using (XmlWriter writer = XmlWriter.Create(builder, settings))
			{
				this.ToXml(writer);
			}
			return builder.ToString();
		}

		internal void ToXml(XmlWriter writer)
		{
			// The order of the type checks matters only if these types overlap; an expression of
			// none of these types writes nothing.
			FunctionExpression f = this as FunctionExpression;
			if (f != null)
			{
				writer.WriteStartElement(f.Name);
				f.WriteXml(writer);
				writer.WriteEndElement();
				return;
			}
			OperatorExpression op = this as OperatorExpression;
			if (op != null)
			{
				// The element name is the operator's class name, and it must match a case in
				// FromXml to load again.
				writer.WriteStartElement(op.GetType().Name);
				op.WriteXml(writer);
				writer.WriteEndElement();
				return;
			}
			PropertyExpression propExp = this as PropertyExpression;
			if (propExp != null)
			{
				writer.WriteStartElement("Item");
				propExp.WriteXml(writer);
				writer.WriteEndElement();
				return;
			}
			ValueExpression valueExp = this as ValueExpression;
			if (valueExp != null)
			{
				writer.WriteStartElement("Item");
				// This attribute is what makes FromXml create a ValueExpression; without it the
				// Item loads as a property.
				writer.WriteAttributeString("SourceType", "Value");
				valueExp.WriteXml(writer);
				writer.WriteEndElement();
				return;
			}
		}

		/// <summary>
		/// Expression type.
		/// </summary>
		public ExpressionType ExpressionType
		{
			get { return this._expressionType; }
			set { this._expressionType = value; }
		}
	}
}
