/*
 * Defines the abstract base for filter expression trees and its two round-trip formats. In the
 * binary archive, each node writes an integer kind tag that Create reads back to choose the
 * subclass. In XML, the element name chooses the subclass. Subclasses read and write only their
 * own content, while the base writes the enclosing XML element in ToXml. Operators, functions and
 * ExpressionCollection call these static entry points for each child, so one call on the root
 * writes or reads a whole tree.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using SourceCode.Serialization;
using SourceCode.Forms.Runtime.Filters.Properties;

#pragma warning disable 1591

namespace SourceCode.Forms.Runtime.Filters
{
	/// <summary>
	/// Represents an expression, which consists of most basic elements like values 
	/// and properties.
	/// This is useful for filtering, sorting and grouping the Views that are displayed by Appl.
	/// </summary>
	public abstract class Expression
	{
		/// <summary>
		/// Bit flags that combine with |. Ordinal is Text | Number | DateTime = 0x2 | 0x4 | 0x8 =
		/// 0xE. All is 0x1F, which covers Boolean through Guid but not Date (0x40) or Time (0x80).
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
		/// Each subclass's Save writes one of these kind tags first, and Create reads it first;
		/// changing a value makes archives written with the old value unreadable.
		/// </summary>
		internal const int VALUE_EXPRESSION = 1;
		internal const int PROPERTY_EXPRESSION = 2;
		internal const int OPERATOR_EXPRESSION = 3;
		internal const int FUNCTION_EXPRESSION = 4;

		internal abstract void Load(ArchiveX ax);
		internal abstract void Save(ArchiveX ax);
		internal abstract void Translate(Func<string, string> translate);

		/// <summary>
		/// ReadXml is called with the reader on this node's start element and consumes it through
		/// its end. WriteXml writes only the inner content, because ToXml writes the enclosing
		/// element.
		/// </summary>
		internal abstract void ReadXml(XmlReader reader);

		internal abstract void WriteXml(XmlWriter writer);

		/// <summary>
		/// Default constructor.
		/// </summary>
		protected Expression()
		{
		}

		/// <summary>
		/// Parameterized constructor.
		/// </summary>
		/// <param name="type">The <see cref="ExpressionType"/> of the expression.</param>
		protected Expression(ExpressionType type)
		{
			this.ExpressionType = type;
		}

		/// <summary>
		/// Polymorphic factory method for expression classes.
		///  Create an expression from a serialized archive.
		/// </summary>
		/// <param name="ax">The archive to load.</param>
		/// <returns></returns>
		internal static Expression Create(ArchiveX ax)
		{
			ThrowHelper.CheckNull(nameof(ax), ax);
			Expression expression = null;

			// The kind tag chooses the subclass, which then fills itself from the rest of the
			// archive; for example, tag 2 builds a PropertyExpression. An unknown tag throws
			// NotSupportedException.
			switch (ax.GetInt32())
			{
				case VALUE_EXPRESSION:
					expression = new ValueExpression();
					break;
				case PROPERTY_EXPRESSION:
					expression = new PropertyExpression();
					break;
				case OPERATOR_EXPRESSION:
					// Operator subclasses are chosen by a second integer, so CreateInternal reads
					// that number and loads the instance itself.
					expression = OperatorExpression.CreateInternal(ax);
					return expression; //Does not need further processing, as CreateInternal has already called Load()
				case FUNCTION_EXPRESSION:
					expression = new FunctionExpression();
					break;
				default:
					throw new NotSupportedException();
			}

			// Load continues just after the tag, so nothing may be read between the switch and
			// this call.
			expression.Load(ax);
			return expression;
		}

		/// <summary>
		/// Deserializes an expression from the specified XML.
		/// </summary>
		/// <returns></returns>
		public static Expression FromXml(string xml)
		{
			// Returns null when the string yields no node; otherwise one expression is parsed from
			// the first node read.
			Expression expression = null;
			using (StringReader stringReader = new StringReader(xml))
			{
				using (XmlReader xmlReader = XmlHelper.CreateXmlReader(stringReader))
				{
					if (xmlReader.Read())
					{
						expression = FromXml(xmlReader);
					}
				}
			}

			return expression;
		}

		/// <summary>
		/// Gets an incantation of the expression from the given XML element
		/// </summary>
		/// <param name="reader"></param>
		/// <returns>A reconstituted expression object.</returns>
		internal static Expression FromXml(XmlReader reader)
		{
			ThrowHelper.CheckNull(nameof(reader), reader);

			// Leading whitespace and comments are skipped so the switch sees the next meaningful
			// node.
			while (reader.NodeType == XmlNodeType.Whitespace || reader.NodeType == XmlNodeType.Comment)
			{
				reader.Skip();
			}

			Expression translatedExpression = null;
			switch (reader.Name)
			{
				// SourceType="Value", in any letter case, gives a ValueExpression; a missing or
				// different SourceType gives a PropertyExpression.
				case "Source":
				case "Item":
					string sourceType = reader.GetAttribute("SourceType");
					if (!String.IsNullOrEmpty(sourceType) && sourceType.Equals("Value", StringComparison.OrdinalIgnoreCase))
					{
						translatedExpression = new ValueExpression();
					}
					else
					{
						translatedExpression = new PropertyExpression();
					}
					translatedExpression.ReadXml(reader);
					break;
				// The remaining names match operator class names, which are the names ToXml writes
				// for those classes, so written XML reads back into the same type.
				case "And":
					translatedExpression = new And();
					translatedExpression.ReadXml(reader);
					break;
				case "Or":
					translatedExpression = new Or();
					translatedExpression.ReadXml(reader);
					break;
				case "BitwiseAnd":
					translatedExpression = new BitwiseAnd();
					translatedExpression.ReadXml(reader);
					break;
				case "BitwiseOr":
					translatedExpression = new BitwiseOr();
					translatedExpression.ReadXml(reader);
					break;
				case "BitwiseExclusiveOr":
					translatedExpression = new BitwiseExclusiveOr();
					translatedExpression.ReadXml(reader);
					break;
				case "BitwiseNot":
					translatedExpression = new BitwiseNot();
					translatedExpression.ReadXml(reader);
					break;
				case "Not":
					translatedExpression = new Not();
					translatedExpression.ReadXml(reader);
					break;
				case "IsNull":
					translatedExpression = new IsNull();
					translatedExpression.ReadXml(reader);
					break;
				case "IsNotNull":
					translatedExpression = new IsNotNull();
					translatedExpression.ReadXml(reader);
					break;
				case "IsBlank":
					translatedExpression = new IsBlank();
					translatedExpression.ReadXml(reader);
					break;
				case "IsNotBlank":
					translatedExpression = new IsNotBlank();
					translatedExpression.ReadXml(reader);
					break;
				case "Equals":
					translatedExpression = new Equals();
					translatedExpression.ReadXml(reader);
					break;
				case "NotEquals":
					translatedExpression = new NotEquals();
					translatedExpression.ReadXml(reader);
					break;
				case "LessThan":
					translatedExpression = new LessThan();
					translatedExpression.ReadXml(reader);
					break;
				case "GreaterThan":
					translatedExpression = new GreaterThan();
					translatedExpression.ReadXml(reader);
					break;
				case "LessThanEquals":
					translatedExpression = new LessThanEquals();
					translatedExpression.ReadXml(reader);
					break;
				case "GreaterThanEquals":
					translatedExpression = new GreaterThanEquals();
					translatedExpression.ReadXml(reader);
					break;
				case "StartsWith":
					translatedExpression = new StartsWith();
					translatedExpression.ReadXml(reader);
					break;
				case "EndsWith":
					translatedExpression = new EndsWith();
					translatedExpression.ReadXml(reader);
					break;
				case "Contains":
					translatedExpression = new Contains();
					translatedExpression.ReadXml(reader);
					break;
				case "Plus":
					translatedExpression = new Plus();
					translatedExpression.ReadXml(reader);
					break;
				case "Minus":
					translatedExpression = new Minus();
					translatedExpression.ReadXml(reader);
					break;
				case "Multiply":
					translatedExpression = new Multiply();
					translatedExpression.ReadXml(reader);
					break;
				case "Divide":
					translatedExpression = new Divide();
					translatedExpression.ReadXml(reader);
					break;
				case "Matches":
					translatedExpression = new Matches();
					translatedExpression.ReadXml(reader);
					break;
				default:
					// Any other element is read as a function named after the element; a
					// non-element node is skipped and null is returned, and callers drop the null.
					if (reader.NodeType == XmlNodeType.Element)
					{
						translatedExpression = new FunctionExpression(reader.Name);
						translatedExpression.ReadXml(reader);
					}
					else
					{
						reader.Skip();
					}

					break;
			}

			// Trailing whitespace and comments are skipped so looping callers next find either a
			// sibling element or the parent's end element.
			while (reader.NodeType == XmlNodeType.Whitespace || reader.NodeType == XmlNodeType.Comment)
			{
				reader.Skip();
			}

			return translatedExpression;
		}

		public string ToXml()
		{
			StringBuilder builder = new StringBuilder();
			using (XmlWriter xmlWriter = XmlHelper.CreateXmlWriter(builder))
			{
				this.ToXml(xmlWriter);
			}
			return builder.ToString();
		}

		internal void ToXml(XmlWriter writer)
		{
			// The element name matches what FromXml expects: a function uses its Name, an operator
			// its class name, and a leaf its NodeName or else "Item". An object matching none of
			// these writes nothing.
			if (this is FunctionExpression func)
			{
				writer.WriteStartElement(func.Name);
				func.WriteXml(writer);
				writer.WriteEndElement();
			}
			else if (this is OperatorExpression op)
			{
				writer.WriteStartElement(op.GetType().Name);
				op.WriteXml(writer);
				writer.WriteEndElement();
			}
			else if (this is PropertyExpression property)
			{
				writer.WriteStartElement(property.NodeName ?? "Item");
				property.WriteXml(writer);
				writer.WriteEndElement();
			}
			else if (this is ValueExpression value)
			{
				writer.WriteStartElement(value.NodeName ?? "Item");
				value.WriteXml(writer);
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Gets or sets the <see cref="ExpressionType"/>.
		/// </summary>
		/// <value>The type of the expression.</value>
		public ExpressionType ExpressionType { get; set; }
	}
}

#pragma warning restore 1591
