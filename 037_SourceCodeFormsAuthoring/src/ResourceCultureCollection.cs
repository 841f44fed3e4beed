/*
 * Keeps a list of resource cultures and reads or writes it as ResourceCulture elements. Reading
 * replaces the list, and on writing the enclosing element is left to the caller.
 */
using System;
using System.Xml;

using SourceCode.Framework;

namespace SourceCode.Forms.Authoring
{
	public sealed class ResourceCultureCollection : PersistableObjectList<ResourceCulture>
	{
		internal ResourceCultureCollection()
			: base()
		{ }

		internal ResourceCultureCollection(BaseObject parent)
			: base(parent)
		{ }

		internal void ReadXml(XmlReader reader)
		{
			if (reader == null)
				throw new ArgumentNullException("reader", SR.GetString("ErrorArgumentNull", "reader"));

			this.Clear();

			#region Skip Element

			bool isEmptyElement = reader.IsEmptyElement;

			reader.ReadStartElement();

			if (isEmptyElement) return;

			// Each item consumes its own end tag, so the first end element met here closes the
			// collection; other elements are skipped.
			while (!(reader.NodeType == XmlNodeType.EndElement))
			{
				if (reader.Name.Equals(ResourceCulture.ITEM_NODE_NAME))
				{
					ResourceCulture item = new ResourceCulture();
					item.ReadXml(reader);
					Add(item);
				}
				else
					reader.Skip();
			}

			#endregion // Skip Element

			reader.ReadEndElement();
		}

		internal void WriteXml(XmlWriter writer)
		{
			if (writer == null)
				throw new ArgumentNullException("writer", SR.GetString("ErrorArgumentNull", "writer"));

			foreach (var resourceCulture in this)
			{
				writer.WriteStartElement(ResourceCulture.ITEM_NODE_NAME);
				resourceCulture.WriteXml(writer);
				writer.WriteEndElement();
			}
		}
	}
}
