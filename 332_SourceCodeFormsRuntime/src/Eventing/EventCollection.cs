using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Xml;

using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime.Eventing
{
	/// <summary>
	/// Internal collection of Events.  This collection is keyed based on the <see cref="Event.Guid"/>.
	/// </summary>
	internal sealed class EventCollection : KeyedCollection<Guid, Event>
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		internal EventCollection(){}

		/// <summary>
		/// Used as to get the key for items of type Event.
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		protected override Guid GetKeyForItem(Event item)
		{
			return item.Guid;
		}

		#region Archive Methods

		/// <summary>
		/// Serializes this collection to an ArchiveX object.
		/// </summary>
		internal void Save(ArchiveX ax)
		{
			if (ax == null)
				throw new ArgumentNullException("ax");

			// The count is written first so a reader knows how many events follow.
			ax.AddInt32(Count);
			foreach (Event item in Items)
				item.Save(ax);
		}

		#endregion

		#region Loader Methods

		/// <summary>
		/// Reads an XML reader and populatest his collection.
		/// </summary>
		/// <param name="reader"></param>
		/// <param name="parent"></param>
		internal void ReadXml(XmlReader reader, State parent)
		{
			if (reader == null)
				throw new ArgumentNullException("reader", SR.GetString("ErrorArgumentNull", "reader"));

			// Any existing events are cleared first, so reading replaces the contents rather than
			// adding to them.
			Clear();

			Boolean isEmpty = reader.IsEmptyElement;
			reader.ReadStartElement();
			if (isEmpty)
				return;

			while (reader.NodeType != XmlNodeType.EndElement)
			{
				if (reader.Name.Equals(Event.ITEM_NODE_NAME))
				{
					// Each new event gets the given state as its parent.
					Event item = new Event(parent);
					item.ReadXml(reader);
					Add(item);
				}
				else
				{
					reader.Skip();
				}
			}

			// Read off the end element.
			reader.ReadEndElement();
		}

		#endregion

		#region Writer Methods

		/// <summary>
		/// Writes the content of this object to an xml writer.
		/// </summary>
		internal void WriteXml(XmlWriter writer)
		{
			if (writer == null)
				throw new ArgumentNullException("writer", SR.GetString("ErrorArgumentNull", "writer"));

			foreach (Event item in this)
			{
				writer.WriteStartElement(Event.ITEM_NODE_NAME);
				item.WriteXml(writer);
				writer.WriteEndElement();
			}
		}

		#endregion
	}
}
