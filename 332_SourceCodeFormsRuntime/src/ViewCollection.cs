/*
 * Keeps a form's views keyed by their Guid and serializes the whole set. Save writes a count and
 * each view's binary record, ToXml and WriteXml put each view in a View element inside Views under
 * a SourceCode.Forms envelope, and FromXml and ReadXml rebuild the set from that XML, replacing
 * earlier contents. Lookups use the default Guid comparer and switch to an internal dictionary
 * once more than seven views are held. The collection also exposes views by Guid or index to code
 * that sees them only as state or settings containers.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Xml;
using SourceCode.Forms.Runtime.Eventing;

namespace SourceCode.Forms.Runtime
{
	/// <summary>
	/// Represents a collection of Views in a Form
	/// </summary>
	internal sealed class ViewCollection : KeyedCollection<Guid, View>, IStateContainerCollection, ISettingsContainerCollection
	{
		/// <summary>
		/// Initializes a new instance of the ViewCollection class
		/// </summary>
		internal ViewCollection()
			: base(null, 7)
		{ }

		/// <summary>
		/// Gets the key (ID) for the specified item
		/// </summary>
		/// <param name="item">The item to retrieve the key for</param>
		/// <returns>
		/// The ID of the specified item
		/// </returns>
		protected override Guid GetKeyForItem(View item) => item.Guid;

		#region Internal Methods

		/// <summary>
		/// Saves the collection to the buffer
		/// </summary>
		/// <param name="ax">The buffer to save to</param>
		internal void Save(SourceCode.Serialization.ArchiveX ax)
		{
			if (ax is null)
				throw new ArgumentNullException(nameof(ax));

			// The count prefix tells a reader how many view records follow. Each view is saved
			// with no state name, which throws ArgumentException for a view whose default or base
			// state cannot be found.
			ax.AddInt32(Count);

			foreach (View view in Items)
				view.Save(ax);
		}

		/// <summary>
		/// Loads the <see cref="ViewCollection"/> from the specified <paramref name="xml"/> string
		/// </summary>
		/// <param name="xml">The <see cref="View"/> collection definition in XML format to load</param>
		public void FromXml(string xml)
		{
			using StringReader sr = new StringReader(xml);
			using XmlReader xr = XmlHelper.CreateXmlReader(sr);
			// Looks for the first Views element, so the SourceCode.Forms envelope is optional.
			// When there is none, the collection is left unchanged.
			if (xr.ReadToFollowing(View.COLLECTION_NODE_NAME))
				ReadXml(xr);
		}

		/// <summary>
		/// Gets the collection of Views in XML format
		/// </summary>
		/// <returns>An XML representation of the View collection</returns>
		public string ToXml()
		{
			StringBuilder sb = new StringBuilder();
			using XmlWriter xw = XmlHelper.CreateXmlWriter(sb);
			// Same envelope as View.ToXml, but with every view inside one Views element; FromXml
			// here reads it back.
			xw.WriteStartElement("SourceCode.Forms");
			xw.WriteAttributeString("Version", Global.VERSION.ToString("0.#"));

			xw.WriteStartElement(View.COLLECTION_NODE_NAME);
			WriteXml(xw);
			xw.WriteEndElement();

			xw.WriteEndElement();
			xw.Flush();

			return sb.ToString();
		}

		/// <summary>
		/// Reads the collection of Views from the specified <paramref name="reader"/>
		/// </summary>
		/// <param name="reader">The <see cref="XmlReader"/> to read the View collection from</param>
		internal void ReadXml(XmlReader reader)
		{
			if (reader is null)
				throw new ArgumentNullException(nameof(reader));

			// Clearing makes a repeated read replace the views. The reader must be positioned on
			// the Views element.
			Clear();

			bool emptyElement = reader.IsEmptyElement;
			reader.ReadStartElement();

			// Empty element (e.g. '<element/>')?
			if (emptyElement)
				return;

			// Stops at the first end tag reached, which is the Views end tag because each
			// View.ReadXml consumes its whole element and Skip passes over anything else.
			while (reader.NodeType != XmlNodeType.EndElement)
			{
				if (reader.Name.Equals(View.ITEM_NODE_NAME))
				{
					View view = new View();
					view.ReadXml(reader);
					// The view is added only after ReadXml has set its ID, because the key is
					// taken from Guid at Add time. A second view with the same ID makes Add throw
					// ArgumentException, and a view without an ID attribute is keyed as
					// Guid.Empty.
					Add(view);
				}
				else
				{
					reader.Skip();
				}
			}

			reader.ReadEndElement();
		}

		/// <summary>
		/// Gets the XML representation of the <see cref="ViewCollection"/>
		/// </summary>
		/// <param name="writer">The <see cref="XmlWriter"/> to write the collection of Views to</param>
		internal void WriteXml(XmlWriter writer)
		{
			if (writer is null)
				throw new ArgumentNullException(nameof(writer));

			foreach (View view in this)
			{
				writer.WriteStartElement(View.ITEM_NODE_NAME);
				view.WriteXml(writer);
				writer.WriteEndElement();
			}
		}

		#endregion

		#region Interface: IStateContainerCollection

		/// <summary>
		/// Gets a specific <see cref="IStateContainer"/>
		/// </summary>
		/// <param name="guid">The <see cref="Guid"/> to retrieve</param>
		IStateContainer IStateContainerCollection.this[Guid guid] => this[guid];

		#endregion

		#region Interface: ISettingsContainerCollection

		int ISettingsContainerCollection.Count => Count;

		ISettingsContainer ISettingsContainerCollection.this[int index] => this[index];

		/// <summary>
		/// The Guid indexer throws KeyNotFoundException for a Guid not in the collection, while the
		/// int indexer above returns the view at that position in the list.
		/// </summary>
		ISettingsContainer ISettingsContainerCollection.this[Guid guid] => this[guid];

		#endregion
	}
}
