using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Xml;

namespace SourceCode.Forms.Utilities.Design
{
	/// <summary>
	/// Defines the members for an object that contains the reference items of a reference.
	/// </summary>
	public sealed class ReferenceItemCollection : Collection<ReferenceItem>
	{
		/// <summary>
		/// The owning reference is stored as given and cannot be replaced afterwards.
		/// </summary>
		public ReferenceItemCollection(Reference reference)
		{
			this.Reference = reference;
		}

		public Reference Reference { get; private set; }

		/// <summary>
		/// Any accessor or callback not supplied is passed on as null.
		/// </summary>
		public void Add(ReferenceAsBase referenceAs, Item item, Accessor<Guid> guidReference = null, Accessor<string> nameReference = null, Accessor<string> displayNameReference = null, Accessor<object> subTypeReference = null, Action<Reference> rebind = null, Action unbind = null)
		{
			this.Add(new ReferenceItem(referenceAs, item, guidReference, nameReference, displayNameReference, subTypeReference, rebind, unbind));
		}

		/// <summary>
		/// Adds the elements of the specified collection to the end of this collection.
		/// </summary>
		/// <param name="items">The collection whose elements should be added to the end of this collection.
		/// The collection itself cannot be null, but it can contain elements that are null.</param>
		public void AddRange(IEnumerable<ReferenceItem> items)
		{
			// Items are added one by one through Add, so any insert handling in Collection<T> runs
			// for each of them.
			foreach (var item in items)
				this.Add(item);
		}

		#region serialization support

		internal void WriteXml(XmlWriter writer)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");

			foreach (var item in this)
			{
				// Each item is wrapped in its own "Item" element; ReferenceItem.WriteXml writes
				// only the element's content, so start and end must surround it here. An empty
				// collection writes nothing.
				writer.WriteStartElement("Item");
				item.WriteXml(writer);
				writer.WriteEndElement();
			}
		}

		#endregion
	}
}
