/*
 * Holds an ordered list of expressions and streams it in the same binary archive and XML formats
 * that single nodes use, passing each item to Expression.Create, Save, FromXml or ToXml.
 */
using System.Collections.ObjectModel;
using System.Text;
using System.Xml;
using SourceCode.Serialization;
using System;

#pragma warning disable 1591

namespace SourceCode.Forms.Runtime.Filters
{
	public class ExpressionCollection : Collection<Expression>
	{
		internal void Load(ArchiveX ax)
		{
			ThrowHelper.CheckNull(nameof(ax), ax);

			// Clearing first makes Load replace the items rather than append to them; the count
			// that Save wrote tells how many nodes follow.
			this.Items.Clear();
			int count = ax.GetInt32();

			for (int i = 0; i < count; i++)
			{
				Expression e = Expression.Create(ax);
				this.Items.Add(e);
			}
		}

		internal void Save(ArchiveX ax)
		{
			ThrowHelper.CheckNull(nameof(ax), ax);

			ax.AddInt32(this.Count);
			foreach (Expression e in this.Items)
			{
				e.Save(ax);
			}
		}

		public static ExpressionCollection FromXml(string xml)
		{
			if (string.IsNullOrEmpty(xml))
				return null;

			ExpressionCollection properties = new ExpressionCollection();

			using (System.IO.StringReader stringReader = new System.IO.StringReader(xml))
			{
				using (XmlReader xmlReader = XmlHelper.CreateXmlReader(stringReader))
				{
					if (xmlReader.Read())
					{
						// Expression.FromXml moves past each element it reads, and non-element
						// nodes are stepped over here, so every pass of the loop advances the
						// reader.
						while (!xmlReader.EOF)
						{
							if (xmlReader.NodeType != XmlNodeType.Element)
							{
								xmlReader.Read();
								continue;
							}

							Expression expression = Expression.FromXml(xmlReader);
							if (expression != null)
							{
								properties.Add(expression);
							}
						}
					}
				}
			}

			return properties;
		}

		public string ToXml()
		{
			StringBuilder builder = new StringBuilder();
			using (XmlWriter xmlWriter = XmlHelper.CreateXmlWriter(builder))
			{
				this.WriteXml(xmlWriter);
			}
			return builder.ToString();
		}

		internal void ReadXml(XmlReader reader)
		{
			this.Clear();

			// The wrapper's name is kept so the loop stops at the wrapper's own end element; an
			// empty wrapper leaves the collection empty.
			string name = reader.Name;
			bool isEmpty = reader.IsEmptyElement;

			reader.ReadStartElement();
			if (isEmpty) return;

			while (reader.NodeType != XmlNodeType.EndElement || reader.Name != name)
			{
				Expression propertyExpression = Expression.FromXml(reader);
				if (propertyExpression != null)
				{
					this.Add(propertyExpression);
				}
			}

			reader.ReadEndElement();
		}

		internal void WriteXml(XmlWriter writer)
		{
			// Only the items are written, and null entries are left out; the caller writes any
			// wrapper element.
			if (this.Count > 0)
			{
				foreach (Expression property in this)
				{
					if (property == null)
						continue;

					property.ToXml(writer);
				}
			}
		}
	}
}

#pragma warning restore 1591
