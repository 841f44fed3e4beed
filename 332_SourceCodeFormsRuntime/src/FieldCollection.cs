/*
 * Holds the fields of one source and moves them to and from the binary archive and a Fields XML
 * element. Save writes the count before the fields so a reader knows how many follow. ReadXml
 * empties the list first, then creates one Field per Field child, tied to the given parent, and
 * skips any other child.
 */
using System;
using System.Xml;
using System.Collections.ObjectModel;
using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime
{
	internal sealed class FieldCollection
		: Collection<Field>
	{
		internal FieldCollection()
		{
		}

		#region Serialization

		internal void Save(ArchiveX ax)
		{
			if (ax == null)
				throw new ArgumentNullException("ax");

			ax.AddInt32(this.Count);
			foreach (Field item in this.Items)
			{
				item.Save(ax);
			}
		}

		internal void ReadXml(XmlReader reader, Source parent)
		{
			if (reader == null)
				throw new ArgumentNullException("reader", SR.GetString("ErrorArgumentNull", "reader"));

			this.Clear();

			bool isEmpty = reader.IsEmptyElement;

			reader.ReadStartElement();

			if (isEmpty)
				return;

			// Stops at the first end tag at this level, which is the Fields end tag, because
			// Field.ReadXml and Skip each consume a whole child element.
			while (reader.NodeType != XmlNodeType.EndElement)
			{
				if (reader.Name.Equals(Field.ITEM_NODE_NAME))
				{
					Field item = new Field(parent);

					item.ReadXml(reader);
					this.Add(item);
				}
				else
				{
					reader.Skip();
				}
			}

			reader.ReadEndElement();
		}

		internal void WriteXml(XmlWriter writer)
		{
			if (writer == null)
				throw new ArgumentNullException("writer", SR.GetString("ErrorArgumentNull", "writer"));

			foreach (Field item in this)
			{
				writer.WriteStartElement(Field.ITEM_NODE_NAME);
				item.WriteXml(writer);
				writer.WriteEndElement();
			}
		}
		#endregion
	}
}
