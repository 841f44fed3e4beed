/*
 * Abstract base of the filter expression tree. Each node carries an ExpressionType, finds the list
 * it sits in through its container, and round-trips through XML. FromXml picks the subclass from
 * the element name and lets that subclass's ReadXml fill it, while ToXml wraps each subclass's
 * WriteXml in an element whose name FromXml recognises. OnSave stores the node as one XML string
 * under ExpressionXml, and OnLoad parses it back through ReadXml.
 */
namespace SourceCode.Forms.Authoring.Filters
{
	using System;
	using System.IO;
	using System.Text;
	using System.Xml;
	using System.Xml.XPath;
	using System.Collections;
	using SourceCode.Framework;
	using SourceCode.Forms.Authoring.Eventing;
	using View = SourceCode.Forms.Authoring.View;

	public abstract class Expression : BaseObject
	{
		#region Expression types

		internal const int VALUE_EXPRESSION     = 1;
		internal const int PROPERTY_EXPRESSION  = 2;
		internal const int OPERATOR_EXPRESSION  = 3;
		internal const int FUNCTION_EXPRESSION  = 4;

		/// <summary>
		/// Flags for the operand types an operator accepts; Ordinal joins Text, Number and
		/// DateTime, and All joins Boolean, Text, Number, DateTime and Guid but not Date or Time.
		/// </summary>
		[Flags]
		protected enum ExpressionTypes
		{
			None     = 0x0000,
			Boolean  = 0x0001,
			Text     = 0x0002,
			Number   = 0x0004,
			DateTime = 0x0008,
			Guid     = 0x0010,
			Date     = 0x0040,
			Time     = 0x0080,
			Ordinal  = ExpressionTypes.Text | ExpressionTypes.Number | ExpressionTypes.DateTime,
			All      = ExpressionTypes.Boolean | ExpressionTypes.Text | ExpressionTypes.Number | ExpressionTypes.DateTime | ExpressionTypes.Guid,
		}
		#endregion

		#region Member variables
		ExpressionType _expressionType;

		#endregion

		/// <summary>
		/// Reads an Expression from the specified <see cref="XmlReader"/>.
		/// </summary>
		/// <param name="reader">The XmlReader to read the Expression from.</param>
		internal abstract void ReadXml(XmlReader reader);

		/// <summary>
		/// Writes an Expression to the specified <see cref="XmlWriter"/>.
		/// </summary>
		/// <param name="writer">The XmlWriter to write the Expression to.</param>
		internal abstract void WriteXml(XmlWriter writer);

		/// <summary>
		/// Visitor entry point; each concrete subclass decides how the visitor walks it.
		/// </summary>
		internal abstract void Traverse(IExpressionVisitor visitor);

		/// <summary>
		/// Initializes a new instance of the <see cref="Expression"/> class.
		/// </summary>
		public Expression()
		{ }

		/// <summary>
		/// Creates a new expression with the specified type.
		/// </summary>
		/// <param name="type"><see cref="ExpressionType"/> of the expression.</param>
		public Expression(ExpressionType type)
		{
			// Set straight into the field, so construction raises no property-change notification.
			_expressionType = type;
		}

		/// <summary>
		/// Gets or sets the ExpressionType of this Expression.
		/// </summary>
		public ExpressionType ExpressionType
		{
			get {return _expressionType;}
			// Passes the field by ref so the base helper can assign it along with the change
			// notification.
			set{ OnNotifyPropertyChanged<ExpressionType>("ExpressionType", ref _expressionType, value); }
		}

		protected override IEnumerable ContainedList
		{
			get
			{
				// Picks the list this expression belongs to from its container's type, testing
				// FunctionExpression before OperatorExpression; with no container, or one of any
				// other type, the result is null.
				if (this.Container != null)
				{
					FunctionExpression funcExp = this.Container as FunctionExpression;
					if (funcExp != null)
					{
						return funcExp.Parameters;
					}

					OperatorExpression opExp = this.Container as OperatorExpression;
					if (opExp != null)
					{
						return opExp.Operands;
					}

					View view = this.Container as View;
					if (view != null)
					{
						return view.Expressions;
					}

					Form form = this.Container as Form;
					if (form != null)
					{
						return form.Expressions;
					}

					Condition condition = this.Container as Condition;
					if (condition != null)
					{
						return condition.Expressions;
					}
				}

				return null;
			}
		}

		protected override void OnLoad(SourceCode.Framework.ISerializationInfo content)
		{
			base.OnLoad(content);

			// Without an ExpressionXml property only the base state is loaded; the using blocks
			// still dispose both readers on the early return.
			if (content.HasProperty("ExpressionXml"))
			{
				using (StringReader stringReader = new StringReader(content.GetPropertyAsString("ExpressionXml")))
				{
					using (XmlReader xmlReader = XmlHelper.CreateXmlReader(stringReader))
					{
						this.ReadXml(xmlReader);

						return;
					}
				}
			}
		}

		protected override void OnSave(SourceCode.Framework.ISerializationInfo content)
		{
			base.OnSave(content);

			// Stored as one XML string, which OnLoad reads back through ReadXml.
			content.SetProperty("ExpressionXml", ToXml());
		}

		internal void SetContainer(PersistableContainerObject container)
		{
			// Attaching a parent here is what ContainedList later inspects to find the owning
			// list.
			base.Container = container;
		}

		protected override void Dispose(bool disposing)
		{
			if (!this.IsDisposed)
			{
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Returns an Expression from the specified xml string.
		/// </summary>
		/// <param name="xml">Xml content.</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="xml"/> is <c>Nothing</c>.</exception>
		public static Expression FromXml(string xml)
		{
			// Stays null for input with no node, or when the first node is not an element, because
			// FromXml(XmlReader) skips it and returns null; a null string makes StringReader throw
			// ArgumentNullException.
			Expression result = null;

			using (StringReader stringReader = new StringReader(xml))
			{
				using (XmlReader reader = XmlHelper.CreateXmlReader(stringReader))
				{
					if (reader.Read())
					{
						result = Expression.FromXml(reader);
					} 
				}
			}

			return result;
		}

		internal static Expression FromXml(XmlReader reader)
		{
			if (reader == null) throw new ArgumentNullException("reader");

			Expression result = null;

			// Leading whitespace and comments are skipped so the switch sees the real node.
			while (reader.NodeType == XmlNodeType.Whitespace || reader.NodeType == XmlNodeType.Comment)
			{
				reader.Skip();
			}

			string nodeName = reader.Name;
			// Matching is on the exact, case-sensitive element name, e.g. <LessThanEquals> builds
			// a LessThanEquals node.
			switch (nodeName)
			{
				case "Source":
				case "Item":
					// SourceType "Value" in any case, e.g. "value", gives a ValueExpression; a
					// missing or other SourceType gives a PropertyExpression.
					string sourceType = reader.GetAttribute("SourceType");
					if (!string.IsNullOrEmpty(sourceType) && sourceType.Equals("Value", StringComparison.OrdinalIgnoreCase))
						result = new ValueExpression();
					else
						result = new PropertyExpression();

					result.ReadXml(reader);
					break;

				case "And":
					result = new And();
					result.ReadXml(reader);
					break;

				case "Or":
					result = new Or();
					result.ReadXml(reader);
					break;

				case "Not":
					result = new Not();
					result.ReadXml(reader);
					break;

				case "IsNull":
					result = new IsNull();
					result.ReadXml(reader);
					break;

					case "IsNotNull":
					result = new IsNotNull();
					result.ReadXml(reader);
					break;

				case "IsBlank":
					result = new IsBlank();
					result.ReadXml(reader);
					break;

				case "IsNotBlank":
					result = new IsNotBlank();
					result.ReadXml(reader);
					break;

				case "Equals":
					result = new Equals();
					result.ReadXml(reader);
					break;

				case "NotEquals":
					result = new NotEquals();
					result.ReadXml(reader);
					break;

				case "LessThan":
					result = new LessThan();
					result.ReadXml(reader);
					break;

				case "GreaterThan":
					result = new GreaterThan();
					result.ReadXml(reader);
					break;

				case "LessThanEquals":
					result = new LessThanEquals();
					result.ReadXml(reader);
					break;

				case "GreaterThanEquals":
					result = new GreaterThanEquals();
					result.ReadXml(reader);
					break;

				case "StartsWith":
					result = new StartsWith();
					result.ReadXml(reader);
					break;

				case "EndsWith":
					result = new EndsWith();
					result.ReadXml(reader);
					break;

				case "Contains":
					result = new Contains();
					result.ReadXml(reader);
					break;

				case "Plus":
					result = new Plus();
					result.ReadXml(reader);
					break;

				case "Minus":
					result = new Minus();
					result.ReadXml(reader);
					break;

				case "Multiply":
					result = new Multiply();
					result.ReadXml(reader);
					break;

				case "Divide":
					result = new Divide();
					result.ReadXml(reader);
					break;

				case "Matches":
					result = new Matches();
					result.ReadXml(reader);
					break;

				default:
					// Any other element becomes a function call named after it, e.g. <Upper> gives
					// FunctionExpression("Upper"). A non-element node is skipped and null
					// returned, which ends the while loop in ExpressionCollection.FromXml.
					if (reader.NodeType == XmlNodeType.Element)
					{
						result = new FunctionExpression(reader.Name);
						result.ReadXml(reader);
					}
					else
					{
						reader.Skip();
					}
					break;
			}

			// Trailing whitespace and comments are skipped too, so a caller reading siblings in a
			// loop starts each call on the next significant node.
			while (reader.NodeType == XmlNodeType.Whitespace || reader.NodeType == XmlNodeType.Comment)
			{
				reader.Skip();
			}

			return result;
		}

		/// <summary>
		/// Returns a Xml representation of this Expression.
		/// </summary>
		/// <returns>A <see cref="System.String"/> that contains the XML representation of this Expression.</returns>
		public string ToXml()
		{
			StringBuilder xml = new StringBuilder();

			using (XmlWriter writer = XmlHelper.CreateXmlWriter(xml))
			{
				this.ToXml(writer);
			}

			return xml.ToString();
		}

		internal void ToXml(XmlWriter writer)
		{
			// Checks run from FunctionExpression to ValueExpression and the first match wins; an
			// expression of none of these types writes nothing.
			FunctionExpression f = this as FunctionExpression;
			if (f != null)
			{
				writer.WriteStartElement(f.Name);
				f.WriteXml(writer);
				writer.WriteEndElement();

				return;
			}

			OperatorExpression o = this as OperatorExpression;
			if (o != null)
			{
				// The element name is the runtime class name, matching FromXml's case labels, e.g.
				// a GreaterThan node writes <GreaterThan>.
				writer.WriteStartElement(o.GetType().Name);
				o.WriteXml(writer);
				writer.WriteEndElement();

				return;
			}

			PropertyExpression p = this as PropertyExpression;
			if (p != null)
			{
				// A missing NodeName falls back to Item, one of the two names FromXml reads as a
				// property or value.
				writer.WriteStartElement(p.NodeName ?? "Item");
				p.WriteXml(writer);
				writer.WriteEndElement();

				return;
			}

			ValueExpression v = this as ValueExpression;
			if (v != null)
			{
				writer.WriteStartElement(v.NodeName ?? "Item");
				v.WriteXml(writer);
				writer.WriteEndElement();

				return;
			}
		}

		public override T Clone<T>()
		{
			Expression clone = base.Clone<Expression>();

			// The type is copied into the field directly, without change notification; the final
			// as cast yields null when the clone is not a T.
			clone._expressionType = _expressionType;

			return clone as T;
		}
	}
}
