using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace SourceCode.Workflow.ItemReferences.Base
{
	/// <summary>
	/// One itemReference element of an item references document, read and written in place: the
	/// element stays in its document, so <see cref="Utilities"/> can hand the changed document back.
	/// </summary>
	public class ItemReference
	{
		internal const string NameAttribute = "name";
		internal const string DisplayNameAttribute = "displayName";
		internal const string TypeAttribute = "type";
		internal const string PrimaryAttribute = "primary";
		internal const string SettingsNode = "settings";
		internal const string ItemsNode = "items";
		internal const string ItemNode = "item";
		internal const string IdAttribute = "id";
		internal const string DefinitionNode = "definition";

		public ItemReference(XElement element)
		{
			Element = element;
		}

		internal XElement Element { get; private set; }

		public string Name
		{
			get { return (string)Element.Attribute(NameAttribute); }
		}

		public string DisplayName
		{
			get { return (string)Element.Attribute(DisplayNameAttribute); }
			set { Element.SetAttributeValue(DisplayNameAttribute, value); }
		}

		public string Type
		{
			get { return (string)Element.Attribute(TypeAttribute); }
			set { Element.SetAttributeValue(TypeAttribute, value); }
		}

		/// <summary>
		/// Null when the reference has no settings element.
		/// </summary>
		public Settings Settings
		{
			get
			{
				XElement settings = Element.Element(SettingsNode);
				return settings == null ? null : new Settings(settings);
			}
		}

		public IEnumerable<ItemReferenceItem> Items
		{
			get
			{
				XElement items = Element.Element(ItemsNode);
				if (items == null)
					return Enumerable.Empty<ItemReferenceItem>();
				return items.Elements(ItemNode).Select(item => new ItemReferenceItem(item.Elements().ToArray(), this) { ID = (int?)item.Attribute(IdAttribute) ?? 0 }).ToList();
			}
		}

		/// <summary>
		/// The definition text kept with the reference; empty when none was set.
		/// </summary>
		public string Definition
		{
			get
			{
				XElement definition = Element.Element(DefinitionNode);
				return definition == null ? string.Empty : definition.Value;
			}
		}
	}
}
