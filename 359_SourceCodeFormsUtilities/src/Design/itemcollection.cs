namespace SourceCode.Forms.Utilities.Design
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Text;
	using System.Xml;

	/// <summary>
	/// Represents a custom collection class for a ReferenceCollection.
	/// </summary>
	public sealed class ItemCollection : Collection<Item>
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the ReferenceCollection class.
		/// </summary>
		public ItemCollection() : this(null)
		{
		}

		/// <summary>
		/// With a null parent, items are stored without being linked back. Only a collection with a
		/// parent sets Item.Collection.
		/// </summary>
		internal ItemCollection(Item parent) => Parent = parent;

		#endregion Constructors

		#region Internal Properties

		internal Item Parent
		{
			get;
			private set;
		}

		#endregion Internal Properties

		#region Public Methods

		/// <summary>
		/// Adds an object of type ReferenceBase to the list of all objects represented here.
		/// </summary>
		public void Add(Item item)
		{
			// This hides Collection<Item>.Add rather than overriding it. Null items are skipped
			// only when called through ItemCollection, so Count can be lower than the number of
			// items passed.
			if (item != null)
			{
				base.Add(item);
			}
		}

		/// <summary>
		/// Adds objects to the end of the collection of all items represented here.
		/// </summary>
		public void AddRange(IEnumerable<Item> items)
		{
			if (items != null)
			{
				foreach (Item item in items)
				{
					Add(item);
				}
			}
		}

		#endregion Public Methods

		#region Protected Methods

		/// <summary>
		/// Removes all objects from the Collection.
		/// </summary>
		protected override void ClearItems()
		{
			// Every item is unlinked before the base clears the list, so no removed item still
			// points at this collection.
			if (Parent != null)
			{
				foreach (Item item in this)
				{
					item.Collection = null;
				}
			}

			base.ClearItems();
		}

		/// <summary>
		/// Inserts an element into the Collection at the specified index.
		/// </summary>
		protected override void InsertItem(int index,
										   Item item)
		{
			if (Parent != null)
			{
				item.Collection = this;
			}

			base.InsertItem(index,
							item);
		}

		/// <summary>
		/// Removes the element at the specified index of the collection.
		/// </summary>
		protected override void RemoveItem(int index)
		{
			if (Parent != null)
			{
				// The item is unlinked before base removal, while index still refers to it.
				this[index].Collection = null;
			}

			base.RemoveItem(index);
		}

		/// <summary>
		/// Replaces the element at the specified index.
		/// </summary>
		protected override void SetItem(int index,
										Item item)
		{
			if (Parent != null)
			{
				// The incoming item is linked to this collection before it takes the slot.
				item.Collection = this;
			}

			base.SetItem(index,
						 item);
		}

		#endregion Protected Methods

		#region Internal Methods

		internal void WriteXml(XmlWriter writer)
		{
			if (writer == null)
			{
				throw new ArgumentNullException(nameof(writer));
			}

			// Writes no root element; the caller supplies it. Each child gets its own Item element
			// and writes its own content inside.
			foreach (Item child in this)
			{
				// Start child item
				writer.WriteStartElement("Item");

				// Add data
				child.WriteXml(writer);

				// End child item
				writer.WriteEndElement();
			}
		}

		#endregion Internal Methods

		#region Public Methods

		/// <summary>
		/// Converts the <see cref="ItemCollection"/> into a metadata XML document string.
		/// </summary>
		/// <returns></returns>
		public string ToXml()
		{
			StringBuilder builder = new StringBuilder();
			// Wraps the children in an Items root. An empty collection gives an empty Items
			// element.
			using (XmlWriter writer = XmlHelper.CreateXmlWriter(builder))
			{
				writer.WriteStartElement("Items");
				WriteXml(writer);
				writer.WriteEndElement();
			}

			return builder.ToString();
		}

		#endregion Public Methods
	}
}
