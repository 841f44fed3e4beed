/*
 * Holds the cells of one grid row and moves them to and from the binary archive and a Cells XML
 * element. Save writes the count first. ReadXml empties the list, builds one GridCell per Cell
 * child with the row as owner, skips other children and consumes the Cells end tag.
 */
using System;
using System.Xml;
using System.Collections.ObjectModel;
using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime
{
	internal sealed class GridCellCollection : Collection<GridCell>
	{
		private GridRow _parent;

		internal GridCellCollection(GridRow parent)
		{
			_parent = parent;
		}

		#region Serialization

		internal void Save(ArchiveX ax)
		{
			if (ax == null)
				throw new ArgumentNullException("ax");

			ax.AddInt32(this.Count);
			foreach (GridCell item in this.Items)
			{
				item.Save(ax);
			}
		}

		internal void ReadXml(XmlReader reader)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");

			this.Clear();

			// A self-closing Cells element has no end tag, so the method must return right after
			// ReadStartElement.
			var isEmpty = reader.IsEmptyElement;

			reader.ReadStartElement();

			if (isEmpty)
				return;

			while (reader.NodeType != XmlNodeType.EndElement)
			{
				if (reader.Name.Equals(GridCell.ITEM_NODE_NAME))
				{
					GridCell item = new GridCell(_parent);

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
				throw new ArgumentNullException("writer");

			foreach (GridCell item in this)
			{
				writer.WriteStartElement(GridCell.ITEM_NODE_NAME);
				item.WriteXml(writer);
				writer.WriteEndElement();
			}
		}

		#endregion
	}
}
