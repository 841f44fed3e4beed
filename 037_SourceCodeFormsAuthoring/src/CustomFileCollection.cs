/*
 * Holds the CustomFile entries of one StyleProfile and reads and writes them as a sequence of File
 * elements, leaving each element's inside to CustomFile.
 */
using System;
using System.Xml;

namespace SourceCode.Forms.Authoring
{
	public sealed class CustomFileCollection : BaseCollection<StyleProfile, CustomFile>
	{
		#region Construction

		internal CustomFileCollection(StyleProfile parent) : base(parent) { }

		#endregion

		#region Serialization Methods

		internal void ReadXml(XmlReader reader)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");

			// Reading replaces the list: existing entries are cleared first, and an empty element
			// leaves the list empty.
			Clear();

			bool isEmpty = reader.IsEmptyElement;
			reader.ReadStartElement();

			if (isEmpty)
				return;

			// The first end tag met here is the collection's own, because each File is read
			// through its end tag and any other child is skipped whole.
			while (reader.NodeType != XmlNodeType.EndElement)
			{
				if (reader.Name.Equals(CustomFile.ITEM_NODE_NAME))
				{
					var file = new CustomFile();
					file.ReadXml(reader);
					Add(file);
				}
				else
					reader.Skip();
			}

			reader.ReadEndElement();
		}

		internal void WriteXml(XmlWriter writer)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");

			foreach (var file in this)
			{
				// Only the File wrappers are written; the enclosing collection element is left to
				// the caller.
				writer.WriteStartElement(CustomFile.ITEM_NODE_NAME);
				file.WriteXml(writer);
				writer.WriteEndElement();
			}
		}

		#endregion

		#region Overrides.

		protected override int GetItemIndexByName(string name)
		{
			for (int index = 0; index < Count; index++)
			{
				// The Url serves as the item name and is compared ordinally ignoring case, so
				// "Logo.png" finds "logo.PNG"; the first match wins, and -1 means none.
				if (string.Equals(this[index].Url, name, StringComparison.OrdinalIgnoreCase))
					return index;
			}

			return -1;
		}

		#endregion
	}
}
