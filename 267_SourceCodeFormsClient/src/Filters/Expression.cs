using System;
using System.IO;
using System.Text;
using System.Xml;
using SourceCode.Serialization;

namespace SourceCode.Forms.Client.Filters
{
	/// <summary>
	/// The base of filter, sort and rule expressions: values, properties, operators and functions.
	/// Expressions travel in the forms server's archive and XML formats, which the type tags and
	/// element names below define.
	/// </summary>
	public abstract class Expression
	{
		/// <summary>
		/// A bit set of the value kinds that operands may take.
		/// </summary>
		[Flags]
		public enum ExpressionTypes
		{
			None = 0x0,
			Boolean = 0x1,
			Text = 0x2,
			Number = 0x4,
			DateTime = 0x8,
			Guid = 0x10,
			Date = 0x40,
			Time = 0x80,
			Ordinal = Text | Number | DateTime,
			All = Boolean | Text | Number | DateTime | Guid,
		}

		/// <summary>
		/// Written first by each expression's Save and read by Create.
		/// </summary>
		internal const int VALUE_EXPRESSION = 1;
		internal const int PROPERTY_EXPRESSION = 2;
		internal const int OPERATOR_EXPRESSION = 3;
		internal const int FUNCTION_EXPRESSION = 4;

		internal abstract void Load(ArchiveX ax);
		internal abstract void Save(ArchiveX ax);
		internal abstract void Translate(Func<string, string> translate);
		internal abstract void ReadXml(XmlReader reader);
		internal abstract void WriteXml(XmlWriter writer);

		protected Expression()
		{
		}

		protected Expression(ExpressionType type)
		{
			ExpressionType = type;
		}

		public ExpressionType ExpressionType { get; set; }

		/// <summary>
		/// The template a value or property was made from, which translations are looked up by;
		/// empty when there is none.
		/// </summary>
		public Guid SourceTemplateId { get; set; }

		/// <summary>
		/// Creates the expression whose type tag comes next in the archive, and loads it.
		/// </summary>
		internal static Expression Create(ArchiveX ax)
		{
			ThrowHelper.CheckNull("ax", ax);

			Expression expression;
			switch (ax.GetInt32())
			{
				case VALUE_EXPRESSION:
					expression = new ValueExpression();
					break;
				case PROPERTY_EXPRESSION:
					expression = new PropertyExpression();
					break;
				case OPERATOR_EXPRESSION:
					// The operator reads its own kind to choose the class, and loads itself.
					return OperatorExpression.CreateInternal(ax);
				case FUNCTION_EXPRESSION:
					expression = new FunctionExpression();
					break;
				default:
					throw new NotSupportedException();
			}

			expression.Load(ax);
			return expression;
		}

		public static Expression FromXml(string xml)
		{
			using (var stringReader = new StringReader(xml))
			using (var reader = XmlHelper.CreateXmlReader(stringReader))
			{
				return reader.Read() ? FromXml(reader) : null;
			}
		}

		/// <summary>
		/// Reads the expression at the reader's element: "Item" and "Source" are values (with
		/// SourceType="Value") or properties, an operator's class name makes that operator, and any
		/// other element is a function. A node that is not an element is skipped and gives null.
		/// </summary>
		internal static Expression FromXml(XmlReader reader)
		{
			ThrowHelper.CheckNull("reader", reader);
			SkipWhitespace(reader);

			Expression expression = null;
			if (reader.Name == "Item" || reader.Name == "Source")
			{
				string sourceType = reader.GetAttribute("SourceType");
				if (string.Equals(sourceType, "Value", StringComparison.OrdinalIgnoreCase))
					expression = new ValueExpression();
				else
					expression = new PropertyExpression();
			}
			else if (reader.NodeType == XmlNodeType.Element)
			{
				expression = (Expression)OperatorExpression.CreateInternal(reader.Name) ?? new FunctionExpression(reader.Name);
			}

			if (expression != null)
				expression.ReadXml(reader);
			else
				reader.Skip();

			SkipWhitespace(reader);
			return expression;
		}

		private static void SkipWhitespace(XmlReader reader)
		{
			while (reader.NodeType == XmlNodeType.Whitespace || reader.NodeType == XmlNodeType.Comment)
				reader.Skip();
		}

		public string ToXml()
		{
			var builder = new StringBuilder();
			using (XmlWriter writer = XmlHelper.CreateXmlWriter(builder))
			{
				ToXml(writer);
			}
			return builder.ToString();
		}

		/// <summary>
		/// Operators are written under their class name, functions under their name, and values and
		/// properties under their node name.
		/// </summary>
		internal void ToXml(XmlWriter writer)
		{
			string name;
			if (this is FunctionExpression function)
				name = function.Name;
			else if (this is OperatorExpression)
				name = GetType().Name;
			else if (this is PropertyExpression property)
				name = property.NodeName ?? "Item";
			else
				name = ((ValueExpression)this).NodeName ?? "Item";

			writer.WriteStartElement(name);
			WriteXml(writer);
			writer.WriteEndElement();
		}
	}
}
