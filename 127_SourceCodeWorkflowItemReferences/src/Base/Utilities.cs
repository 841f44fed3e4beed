using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace SourceCode.Workflow.ItemReferences.Base
{
	/// <summary>
	/// Reads and edits an item references document:
	/// &lt;itemReferences&gt;&lt;itemReference name="" displayName="" type="" primary=""&gt;
	/// &lt;settings/&gt;&lt;items&gt;&lt;item id=""&gt;...&lt;/item&gt;&lt;/items&gt;&lt;definition/&gt;
	/// &lt;/itemReference&gt;&lt;/itemReferences&gt;. Each edit takes the document as text and returns
	/// the changed text; an empty text is an empty document.
	/// </summary>
	public static class Utilities
	{
		internal const string RootNode = "itemReferences";
		internal const string ItemReferenceNode = "itemReference";

		public static string CreateItemReference(string itemReferencesXml, string name, string displayName, string type, string settings, string definition)
		{
			return CreateItemReference(itemReferencesXml, name, displayName, type, false, settings, definition);
		}

		/// <summary>
		/// Adds a reference; names are unique in a document, so an existing name throws.
		/// </summary>
		public static string CreateItemReference(string itemReferencesXml, string name, string displayName, string type, bool primary, string settings, string definition)
		{
			if (string.IsNullOrEmpty(name))
				throw new ArgumentNullException("name");

			XDocument document = Load(itemReferencesXml);
			if (Find(document, name) != null)
				throw new ArgumentException(string.Format("An item reference named '{0}' already exists.", name), "name");

			XElement element = new XElement(ItemReferenceNode,
				new XAttribute(ItemReference.NameAttribute, name),
				new XAttribute(ItemReference.DisplayNameAttribute, displayName ?? string.Empty),
				new XAttribute(ItemReference.TypeAttribute, type ?? string.Empty),
				new XAttribute(ItemReference.PrimaryAttribute, primary),
				ParseSettings(settings),
				new XElement(ItemReference.ItemsNode));
			if (!string.IsNullOrEmpty(definition))
				element.Add(new XElement(ItemReference.DefinitionNode, definition));
			document.Root.Add(element);
			return document.ToString();
		}

		public static ItemReference[] GetItemReferences(string itemReferencesXml, string type)
		{
			return GetAllItemReferences(itemReferencesXml).Where(reference => reference.Type == type).ToArray();
		}

		public static ItemReference[] GetAllItemReferences(string itemReferencesXml)
		{
			return Load(itemReferencesXml).Root.Elements(ItemReferenceNode).Select(element => new ItemReference(element)).ToArray();
		}

		/// <summary>
		/// Returns null when no reference has the name.
		/// </summary>
		public static ItemReference GetItemReference(string itemReferencesXml, string name)
		{
			XElement element = Find(Load(itemReferencesXml), name);
			return element == null ? null : new ItemReference(element);
		}

		public static bool ItemReferenceExists(string itemReferencesXml, string name)
		{
			return Find(Load(itemReferencesXml), name) != null;
		}

		/// <summary>
		/// Replaces the reference of the same name with the given one.
		/// </summary>
		public static string UpdateItemReference(string itemReferencesXml, ItemReference itemReference)
		{
			XDocument document = Load(itemReferencesXml);
			Get(document, itemReference.Name).ReplaceWith(new XElement(itemReference.Element));
			return document.ToString();
		}

		/// <summary>
		/// Replaces the settings; the text may hold several elements one after another.
		/// </summary>
		public static string UpdateSettings(string itemReferencesXml, string name, string settings)
		{
			XDocument document = Load(itemReferencesXml);
			XElement element = Get(document, name);
			element.Elements(ItemReference.SettingsNode).Remove();
			element.AddFirst(ParseSettings(settings));
			return document.ToString();
		}

		/// <summary>
		/// Replaces the items of the named reference in the document the given reference was read
		/// from, and returns that document.
		/// </summary>
		public static string UpdateItems(ItemReference itemReference, string name, List<ItemReferenceItem> items)
		{
			XDocument document = itemReference.Element.Document;
			XElement itemsElement = Items(Get(document, name));
			itemsElement.RemoveNodes();
			foreach (ItemReferenceItem item in items)
				AddItem(itemsElement, item.ID, item.Elements);
			return document.ToString();
		}

		public static string ClearItems(string itemReferencesXml, string name)
		{
			XDocument document = Load(itemReferencesXml);
			Items(Get(document, name)).RemoveNodes();
			return document.ToString();
		}

		/// <summary>
		/// Adds an item with the next free id.
		/// </summary>
		public static string AddItem(string itemReferencesXml, string name, XElement[] elements)
		{
			XDocument document = Load(itemReferencesXml);
			AddItem(Items(Get(document, name)), 0, elements);
			return document.ToString();
		}

		public static int GetItemCount(string itemReferencesXml, string name)
		{
			XElement element = Find(Load(itemReferencesXml), name);
			return element == null ? 0 : Items(element).Elements(ItemReference.ItemNode).Count();
		}

		public static string DeleteItemReference(string itemReferencesXml, string name)
		{
			XDocument document = Load(itemReferencesXml);
			XElement element = Find(document, name);
			if (element != null)
				element.Remove();
			return document.ToString();
		}

		public static string SetDefinition(string itemReferencesXml, string name, string definition)
		{
			XDocument document = Load(itemReferencesXml);
			XElement element = Get(document, name);
			element.SetElementValue(ItemReference.DefinitionNode, definition);
			return document.ToString();
		}

		public static string GetDefinition(ItemReference itemReference, string name)
		{
			return itemReference == null ? null : itemReference.Definition;
		}

		/// <summary>
		/// Copies the items of each source reference to the target reference it maps to, for a sub
		/// process started with this process's items. Returns the target document; a mapping whose
		/// source or target reference does not exist is skipped.
		/// </summary>
		public static string MapItemReferences(string sourceItemReferencesXml, string targetItemReferencesXml, Dictionary<string, string> mappings)
		{
			XDocument source = Load(sourceItemReferencesXml);
			XDocument target = Load(targetItemReferencesXml);
			foreach (KeyValuePair<string, string> mapping in mappings)
			{
				XElement from = Find(source, mapping.Key);
				XElement to = Find(target, mapping.Value);
				if (from == null || to == null)
					continue;

				XElement items = Items(to);
				items.RemoveNodes();
				items.Add(Items(from).Elements());
			}
			return target.ToString();
		}

		private static XDocument Load(string itemReferencesXml)
		{
			if (string.IsNullOrWhiteSpace(itemReferencesXml))
				return new XDocument(new XElement(RootNode));
			return XDocument.Parse(itemReferencesXml);
		}

		private static XElement Find(XDocument document, string name)
		{
			return document.Root.Elements(ItemReferenceNode).FirstOrDefault(element => (string)element.Attribute(ItemReference.NameAttribute) == name);
		}

		private static XElement Get(XDocument document, string name)
		{
			XElement element = Find(document, name);
			if (element == null)
				throw new ArgumentException(string.Format("No item reference is named '{0}'.", name), "name");
			return element;
		}

		private static XElement Items(XElement itemReference)
		{
			XElement items = itemReference.Element(ItemReference.ItemsNode);
			if (items == null)
			{
				items = new XElement(ItemReference.ItemsNode);
				itemReference.Add(items);
			}
			return items;
		}

		private static void AddItem(XElement items, int id, XElement[] elements)
		{
			if (id == 0)
				id = items.Elements(ItemReference.ItemNode).Select(item => (int?)item.Attribute(ItemReference.IdAttribute) ?? 0).DefaultIfEmpty(0).Max() + 1;
			items.Add(new XElement(ItemReference.ItemNode, new XAttribute(ItemReference.IdAttribute, id), elements));
		}

		private static XElement ParseSettings(string settings)
		{
			return XElement.Parse("<" + ItemReference.SettingsNode + ">" + settings + "</" + ItemReference.SettingsNode + ">");
		}
	}
}
