/*
 * Holds the items of one flow layout, each written as an element named after its FlowItemType, and
 * rebuilds them from XML with that layout as their parent. Save writes the count and then each
 * item.
 */
using System;
using System.Xml;
using System.Collections.ObjectModel;
using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime
{
	internal sealed class FlowItemCollection
		: Collection<FlowItem>
	{
		private FlowLayout _parent;

		internal FlowItemCollection(FlowLayout parent)
		{
			_parent = parent;
		}

		#region Serialization

		internal void Save(ArchiveX ax)
		{
			if (ax == null)
				throw new ArgumentNullException("ax");

			ax.AddInt32(this.Count);
			foreach (FlowItem item in this.Items)
			{
				item.Save(ax);
			}
		}

		internal void ReadXml(XmlReader reader)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");

			this.Clear();

			// Does not read its own start or end tag: it begins on the first child and stops at
			// the first end tag, leaving that tag for the caller.
			while (reader.NodeType != XmlNodeType.EndElement)
			{
				// IsDefined matches names exactly, so an element whose name differs only in case
				// is skipped, even though Parse would accept it.
				if (Enum.IsDefined(typeof(FlowItemType), reader.Name))
				{
					FlowItemType itemType = (FlowItemType)Enum.Parse(typeof(FlowItemType), reader.Name, true);

					FlowItem item = new FlowItem(_parent, itemType);

					item.ReadXml(reader);
					this.Add(item);
				}
				else
				{
					reader.Skip();
				}
			}
		}

		internal void WriteXml(XmlWriter writer)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");

			foreach (FlowItem item in this)
			{
				writer.WriteStartElement(item.ItemType.ToString());
				item.WriteXml(writer);
				writer.WriteEndElement();
			}
		}

		#endregion
	}
}
