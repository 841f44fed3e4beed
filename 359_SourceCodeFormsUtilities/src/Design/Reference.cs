using System;
using System.Xml;

namespace SourceCode.Forms.Utilities.Design
{
	/// <summary>
	/// One dependency found in a definition: what it points at (type, guid, name), the items that
	/// point at it, whether the analyzer found it, and the references below it.
	/// </summary>
	public sealed class Reference : IDisposable
	{
		internal ReferenceCollection _children;
		private ReferenceItemCollection _items;
		private ItemPropertyCollection _properties;

		public Reference()
		{
			ReferenceStatus = ReferenceStatus.Unresolved;
		}

		/// <summary>
		/// A reference to the item itself, with the item's identity.
		/// </summary>
		public Reference(Item item) : this()
		{
			if (item == null)
				throw new ArgumentNullException(nameof(item));

			ReferenceType = item.ReferenceType;
			Guid = item.Guid;
			Name = item.Name;
			DisplayName = item.DisplayName;
			SubType = item.SubType;
		}

		public ReferenceTypeBase ReferenceType { get; set; }

		public Guid Guid { get; set; }

		public string Name { get; set; }

		public string DisplayName { get; set; }

		public object SubType { get; set; }

		public ReferenceStatus ReferenceStatus { get; set; }

		/// <summary>
		/// The form or view whose definition this reference is read in, when it is not its parent.
		/// </summary>
		public Reference ContextDefinition { get; set; }

		internal ReferenceCollection Collection { get; set; }

		public Reference Parent
		{
			get { return Collection?.Parent; }
		}

		public Reference Root
		{
			get
			{
				Reference root = this;
				while (root.Parent != null)
					root = root.Parent;
				return root;
			}
		}

		public ReferenceCollection Children
		{
			get { return _children ?? (_children = new ReferenceCollection(this)); }
		}

		/// <summary>
		/// The items of the analyzed definitions that point at this reference.
		/// </summary>
		public ReferenceItemCollection Items
		{
			get { return _items ?? (_items = new ReferenceItemCollection(this)); }
		}

		public ItemPropertyCollection Properties
		{
			get { return _properties ?? (_properties = new ItemPropertyCollection()); }
		}

		internal static bool IsNotResolved(Reference reference)
		{
			return reference != null && reference.ReferenceStatus != ReferenceStatus.Resolved;
		}

		public override string ToString()
		{
			return string.Format("{0} {1} ({2}) {3}", (string)ReferenceType, Name, Guid, ReferenceStatus);
		}

		internal void WriteXml(XmlWriter writer)
		{
			if (writer == null)
				throw new ArgumentNullException(nameof(writer));

			writer.WriteAttributeString("Type", ReferenceType?.ToString() ?? string.Empty);
			writer.WriteAttributeString("Guid", Guid.ToString());
			if (Name != null)
				writer.WriteAttributeString("Name", Name);
			if (DisplayName != null)
				writer.WriteAttributeString("DisplayName", DisplayName);
			if (SubType != null)
				writer.WriteAttributeString("SubType", SubType.ToString());
			writer.WriteAttributeString("Status", ReferenceStatus.ToString());

			_properties?.WriteXml(writer);

			if (_items != null && _items.Count > 0)
			{
				writer.WriteStartElement("Items");
				_items.WriteXml(writer);
				writer.WriteEndElement();
			}

			if (_children != null && _children.Count > 0)
			{
				writer.WriteStartElement("References");
				_children.WriteXml(writer);
				writer.WriteEndElement();
			}
		}

		public void Dispose()
		{
			_children?.Dispose();
			_items?.Clear();
		}
	}
}
