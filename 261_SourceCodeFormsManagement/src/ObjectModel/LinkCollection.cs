namespace SourceCode.Forms.Management.ObjectModel
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.IO;
	using System.Text;
	using System.Xml;
	using SourceCode.Forms.Management.Filters;
	using SourceCode.Serialization;

	/// <summary>
	/// Represents a collection of <see cref="Link"/> object instances.
	/// </summary>
	public sealed class LinkCollection : IEnumerable<Link> {
		/// <summary>
		/// Indexes links by guid and, ignoring case, by name, so lookups by name do not depend on
		/// casing.
		/// </summary>
		private class InnerCollection : DualKeyedCollection<Guid, string, Link>
		{
			public InnerCollection()
				: base(EqualityComparer<Guid>.Default, StringComparer.OrdinalIgnoreCase)
			{
			}

			protected override Guid GetPrimaryKeyForItem(Link item)
			{
				ThrowHelper.CheckNull("item", item);
				return item.Guid;
			}

			protected override string GetSecondaryKeyForItem(Link item)
			{
				ThrowHelper.CheckNull("item", item);
				return item.Name;
			}
		}

		#region Constants

		internal const string COLLECTION_NODE_NAME = "Links";
		internal const string ITEM_NODE_NAME = "Link";

		#endregion

		#region Constructors

		internal LinkCollection()
		{
			Items = new InnerCollection();
		}

		internal LinkCollection(LinkExplorer explorer)
		{
			Explorer = explorer;
			Items = new InnerCollection();
		}

		#endregion

		#region Properties

		internal LinkExplorer Explorer { get; set; }
		private InnerCollection Items { get; set; }
		public int Count { get { return Items.Count; } }
		public Link this[int index] { get { return Items[index]; } }
		public Link this[Guid key] { get { return Items[key]; } }
		public Link this[string key] { get { return Items[key]; } }

		#endregion

		#region Methods

		#region Binary Serialization

		internal void Load(ArchiveX ax)
		{
			ThrowHelper.CheckNull("ax", ax);
			
			// Cleanup the collection.
			Items.Clear();

			// A leading count gives the number of links that follow; i holds the count and j the
			// position.
			for (int i = ax.GetInt32(), j = 0; j < i; j++) {
				Link item = new Link();

				item.Load(ax);
				Items.Add(item);
			}
		}

		internal void Save(ArchiveX ax)
		{
			ThrowHelper.CheckNull("ax", ax);

			// Writes the count first, matching what Load reads before the items.
			ax.AddInt32(this.Count);

			foreach (Link item in Items) {
				item.Save(ax);
			}
		}

		#endregion

		#region Xml Serialization

		/// <summary>
		/// Returns a string representing these links in XML format.
		/// </summary>
		/// <param name="writeCollectionNode">Indicates whether to write the collection node or not.</param>
		/// <returns>A string representing these links in XML format.</returns>
		public string ToXml(bool writeCollectionNode = true) {			
			StringBuilder sb = new StringBuilder();

			using (XmlWriter writer = XmlHelper.CreateXmlWriter(sb)) {
				if (writeCollectionNode) {
					writer.WriteStartElement(COLLECTION_NODE_NAME);
				}

				WriteXml(writer);

				if (writeCollectionNode) {
					writer.WriteEndElement();
				}
			}

			return (sb.ToString());
		}

		/// <summary>
		/// Creates an instance of this type from a string in XML format.
		/// </summary>
		/// <param name="definition">The XML-encoded link definitions.</param>
		/// <returns>A <see cref="LinkCollection"/> instance.</returns>
		internal static LinkCollection FromXml(string definition) {
			// Returns null, not an empty collection, for null or empty input.
			if (string.IsNullOrEmpty(definition)) {
				return null;
			}

			// Create the item collection.
			LinkCollection items = new LinkCollection();
			
			using (StringReader sr = new StringReader(definition)) {
				using (XmlReader reader = XmlHelper.CreateXmlReader(sr)) {
					// Jumps to the first Link element wherever it sits, so any wrapping collection
					// node is passed over.
					if (reader.ReadToFollowing(ITEM_NODE_NAME)) {
						// Stops at the parent's end tag or at end of input; each Link.ReadXml
						// moves past its own element, so the loop advances.
						while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None) {
							if (reader.Name.Equals(ITEM_NODE_NAME)) {
								Link item = new Link();
								item.ReadXml(reader);
								items.Add(item);
							} else {
								reader.Skip();
							}
						}
					}
				}
			}

			return (items);
		}

		/// <summary>
		/// Expects the reader on the collection element and replaces the current contents with its
		/// Link children.
		/// </summary>
		internal void ReadXml(XmlReader reader) {
			if (reader == null) {
				throw new ArgumentNullException("reader", SR.GetString("ErrorArgumentNull", "reader"));
			}

			// Cleanup the collection.
			Items.Clear();

			bool isEmptyElement = reader.IsEmptyElement;
			// Position the reader onto the beginning of the inner text.
			reader.ReadStartElement();

			// A self-closing collection has no end tag to read.
			if (isEmptyElement) {
				return;
			}

			while (reader.NodeType != XmlNodeType.EndElement) {
				if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals(ITEM_NODE_NAME)) {
					Link item = new Link();
					item.ReadXml(reader);
					Add(item);
				} else {
					reader.Skip();
				}
			}

			// Position the reader beyond this element.
			reader.ReadEndElement();
		}

		internal void WriteXml(XmlWriter writer) {
			if (writer == null) {
				throw new ArgumentNullException("writer", SR.GetString("ErrorArgumentNull", "writer"));
			}

			foreach (Link currentItem in this) {
				writer.WriteStartElement(ITEM_NODE_NAME);
				currentItem.WriteXml(writer);
				writer.WriteEndElement();
			}
		}

		#endregion

		internal void Add(Link item)
		{
			ThrowHelper.CheckNull("item", item);
			Items.Add(item);
		}

		internal void AddRange(List<Link> items)
		{
			ThrowHelper.CheckNull("items", items);
			Items.AddRange(items);
		}

		/// <summary>
		/// Determines whether the collection contains a <see cref="Link"/> object with a
		/// matching guid
		/// </summary>
		/// <param name="guid">The GUID for which to look for.</param>
		/// <returns>true if the collection contains an object with the specified key; and false otherwise.</returns>
		public bool Contains(Guid guid)
		{
			return Items.Contains(guid);
		}

		/// <summary>
		/// Determines whether the collection contains a <see cref="Link"/> object with a
		/// matching name
		/// </summary>
		/// <param name="name">The name for which to look for.</param>
		/// <returns>true if the collection contains an object with the specified key; and false otherwise.</returns>
		public bool Contains(string name)
		{
			return Items.Contains(name);
		}

		internal void Remove(Guid guid)
		{
			Items.Remove(guid);
		}

		internal void Remove(string name)
		{
			Items.Remove(name);
		}

		#endregion

		#region IEnumerable<Link> Members

		IEnumerator<Link> IEnumerable<Link>.GetEnumerator() {
			return Items.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator() {
			return Items.GetEnumerator();
		}
		#endregion
	}

}
