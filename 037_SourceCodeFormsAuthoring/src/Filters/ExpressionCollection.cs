namespace SourceCode.Forms.Authoring.Filters
{
	using System;
	using System.IO;
	using System.Text;
	using System.Xml;
	using System.Xml.XPath;
	using SourceCode.Framework;

	/// <summary>
	/// Represents a collection of <see cref="Expression"/>s.
	/// </summary>
	public sealed class ExpressionCollection : BaseList<Expression>
	{
		internal ExpressionCollection(BaseObject parent)
			: base(parent)
		{}

		internal ExpressionCollection(BaseObject parent, Expression[] items)
			: base(parent)
		{
			foreach (Expression item in items)
			{
				Add(item);
			}
		}

		/// <summary>
		/// Returns an ExpressionList from the specified xml string.
		/// </summary>
		/// <param name="xml">Xml content.</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="xml"/> is <c>Nothing</c>.</exception>
		public static ExpressionCollection FromXml(string xml)
		{
			// The result collection has no parent.
			ExpressionCollection result = new ExpressionCollection(null);

			using (StringReader stringReader = new StringReader(xml))
			{
				using (XmlReader reader = XmlHelper.CreateXmlReader(stringReader))
				{
					if (reader.Read())
					{
						Expression expression = Expression.FromXml(reader);
						// Reading stops at the first null, which happens at end of input or at a
						// skipped non-element node.
						while (expression != null)
						{
							result.Add(expression);
							expression = Expression.FromXml(reader);
						}
					} 
				}
			}

			return result;
		}

		public string ToXml()
		{
			StringBuilder xml = new StringBuilder();

			using (XmlWriter writer = XmlHelper.CreateXmlWriter(xml))
			{
				this.WriteXml(writer);
			}

			return xml.ToString();
		}

		/// <summary>
		/// Reads an ExpressionList from the specified <see cref="XmlReader"/>.
		/// </summary>
		/// <param name="reader">The XmlReader to read the ExpressionList from.</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="reader"/> is <c>Nothing</c>.</exception>
		internal void ReadXml(XmlReader reader)
		{
			if (reader == null) throw new ArgumentNullException("reader");

			base.Clear();

			// Must be read before ReadStartElement, because the reader moves off the element.
			bool isEmpty = reader.IsEmptyElement;
			reader.ReadStartElement();

			// An empty element has no end tag, so ReadEndElement must not be called.
			if (isEmpty) return;

			// Child expressions are read until the closing tag.
			while (reader.NodeType != XmlNodeType.EndElement)
			{
				Expression expression = Expression.FromXml(reader);
				if (expression != null) Add(expression);
			}

			reader.ReadEndElement();
		}

		/// <summary>
		/// Writes an ExpressionList to the specified <see cref="XmlWriter"/>.
		/// </summary>
		/// <param name="writer">The XmlWriter to write the ExpressionList to.</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="writer"/> is <c>Nothing</c>.</exception>
		internal void WriteXml(XmlWriter writer)
		{
			if (writer == null) throw new ArgumentNullException("writer");

			// Items are written one after another with no wrapping element.
			foreach (Expression item in this)
			{
				item.ToXml(writer);
			}
		}
	}
}
