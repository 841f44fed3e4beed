using System;
using System.Xml;

namespace SourceCode.Forms.Utilities.Design
{
	/// <summary>
	/// One part of a definition, or of something a reference resolved to, in the tree the analyzer
	/// builds: the form, its views, controls, rules and so on down.
	/// </summary>
	public sealed class Item
	{
		private ItemCollection _children;
		private ItemPropertyCollection _properties;

		public Item()
		{
		}

		public Item(ReferenceTypeBase @as, Guid guid, string name, string displayName = null, object target = null, object dataType = null)
		{
			ReferenceType = @as;
			Guid = guid;
			Name = name;
			DisplayName = displayName;
			Target = target;
			SubType = dataType;
		}

		public ReferenceTypeBase ReferenceType { get; set; }

		public Guid Guid { get; set; }

		public string Name { get; set; }

		public string DisplayName { get; set; }

		public object SubType { get; set; }

		/// <summary>
		/// The definition object this item stands for, when the item was built from a definition.
		/// </summary>
		public object Target { get; set; }

		/// <summary>
		/// The reference built for this item, when references are being collected.
		/// </summary>
		public Reference Reference { get; set; }

		/// <summary>
		/// What the analysis read out of the target's value (a mapping collection, a control's
		/// definition), written back into it by the resolver's SetItemContent.
		/// </summary>
		public ItemContent Content { get; set; }

		internal ItemCollection Collection { get; set; }

		public Item Parent
		{
			get { return Collection?.Parent; }
		}

		public Item Root
		{
			get
			{
				Item root = this;
				while (root.Parent != null)
					root = root.Parent;
				return root;
			}
		}

		public ItemCollection Children
		{
			get { return _children ?? (_children = new ItemCollection(this)); }
		}

		public ItemPropertyCollection Properties
		{
			get { return _properties ?? (_properties = new ItemPropertyCollection()); }
		}

		public override string ToString()
		{
			return string.Format("{0} {1} ({2})", (string)ReferenceType, Name, Guid);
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

			_properties?.WriteXml(writer);

			if (_children != null && _children.Count > 0)
			{
				writer.WriteStartElement("Items");
				_children.WriteXml(writer);
				writer.WriteEndElement();
			}
		}
	}
}
