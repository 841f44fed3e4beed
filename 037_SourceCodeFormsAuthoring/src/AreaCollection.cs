using System;
using System.Xml;
using SourceCode.Forms.Authoring.Properties;

namespace SourceCode.Forms.Authoring
{
	/// <summary>
	/// Represents a collection of <see cref="Area"/> objects.
	/// </summary>
	public sealed class AreaCollection : BaseCollection<Panel, Area>
	{
		#region -- Constructors --

		/// <summary>
		/// Initializes a new instance of the <see cref="AreaCollection"/> class.
		/// </summary>
		/// <param name="parent">The parent panel.</param>
		internal AreaCollection(Panel parent) : base(parent)
		{
		}

		#endregion

		#region -- Methods --

		/// <summary>
		/// Adds a <see cref="Area"/> to the collection.
		/// </summary>
		/// <returns>The <see cref="Area"/> added to the collection.</returns>
		public new Area Add()
		{
			Area area = new Area();
			base.Add(area);
			return area;
		}

		/// <summary>
		/// Adds a new <see cref="Area"/> to the collection.
		/// </summary>
		/// <param name="size">The size of the area as a fraction on the total size of the panel.</param>
		/// <returns>The <see cref="Area"/> added to the collection.</returns>
		public Area Add(int size)
		{
			Area area = new Area(size);
			base.Add(area);
			return area;
		}

		/// <summary>
		/// Reads the collection from XML.
		/// </summary>
		/// <param name="reader">The XML reader to use.</param>
		internal void ReadXml(XmlReader reader)
		{
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}

			// Existing areas are removed before reading, so loading replaces the collection rather
			// than merging into it.
			Clear();

			bool isEmptyElement = reader.IsEmptyElement;

			reader.ReadStartElement();
			if (isEmptyElement)
			{
				return;
			}

			// read child nodes
			while (reader.NodeType != XmlNodeType.EndElement)
			{
				if (reader.Name.Equals(Area.ITEM_NODE_NAME))
				{
					Area item = new Area();
					// The area is added before its XML is read, so it already has its panel as
					// Container while loading.
					Add(item);
					item.ReadXml(reader);
				}
				else
				{
					// discard unrecognized node
					reader.Skip();
				}
			}

			reader.ReadEndElement(); // discard end element
		}

		/// <summary>
		/// Writes the collection to XML.
		/// </summary>
		/// <param name="writer">The XML writer to use.</param>
		internal void WriteXml(XmlWriter writer)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}

			// write values
			foreach (Area item in this)
			{
				writer.WriteStartElement(Area.ITEM_NODE_NAME);
				item.WriteXml(writer);
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Gets the index of an item in the collection, by its name.
		/// </summary>
		/// <param name="name">The name of the object to return.</param>
		/// <returns>The index of the object from the collection with the given name; otherwise, -1 if no match was found.</returns>
		protected override int GetItemIndexByName(string name)
		{
			for (int i = 0; i < Count; i++)
			{
				// Areas are looked up by Guid text, compared without regard to case, not by a
				// display name.
				if (this[i].Guid.ToString().Equals(name, StringComparison.OrdinalIgnoreCase))
				{
					return i;
				}
			}

			return -1;
		}

		#endregion
	}
}
