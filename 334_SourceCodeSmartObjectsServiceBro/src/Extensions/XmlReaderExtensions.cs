/*
 * Reads lists and objects from an XmlReader that is positioned on an element. ReadNameCollection
 * collects the name attribute of each matching child through ReadNameValue. ReadCollection and
 * ReadObject create IBaseXmlSerializable items and let each item's ReadXml consume its own
 * element. The collection readers leave the reader just past the wrapper element, so callers can
 * go on reading its siblings.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using SourceCode.SmartObjects.ServiceBrokerStore.Extensions;

#endregion

namespace SourceCode.SmartObjects.ServiceBrokerStore.Extensions
{
	internal static class XmlReaderExtensions
	{
		public static IList<string> ReadNameCollection(this XmlReader reader, string itemName)
		{
			ValidationExtensions.ThrowIfNull(reader, nameof(reader));

			var localName = reader.Name;
			// This must be captured before ReadStartElement, because afterwards the reader has
			// already moved off the wrapper element.
			var isEmptyCollection = reader.IsEmptyElement;
			reader.ReadStartElement();

			List<string> collection = new List<string>();

			if (isEmptyCollection)
				return collection;

			// Children with other names are skipped whole, so unknown elements do not stop the
			// loop.
			while (reader.NodeType != XmlNodeType.EndElement)
			{
				if (reader.Name.Equals(itemName))
				{
					var value = reader.ReadNameValue();
					// Items that have no name attribute, or an empty one, are dropped.
					if (!string.IsNullOrEmpty(value))
						collection.Add(value);
				}
				else
					reader.Skip();
			}
			reader.ReadEndElement();

			return collection.AsReadOnly();
		}

		/// <summary>
		/// Returns null when the element has no name attribute.
		/// </summary>
		public static string ReadNameValue(this XmlReader reader)
		{
			ValidationExtensions.ThrowIfNull(reader, nameof(reader));

			string name = null;

			if (reader.HasAttributes)
			{
				reader.MoveToFirstAttribute();
				do
				{
					switch (reader.Name)
					{
					case "name":
						name = reader.Value;
						break;
					}
				}
				while (reader.MoveToNextAttribute());
				// Moves back from the attributes to the element, so that Skip consumes the whole
				// element and its children.
				reader.MoveToElement();
			}

			reader.Skip();

			return name;
		}

		public static List<T> ReadCollection<T>(this XmlReader reader, string itemName) where T : IBaseXmlSerializable, new()
		{
			ValidationExtensions.ThrowIfNull(reader, nameof(reader));

			reader.MoveToContent();
			var collection = ReadCollectionIEnumerable<T>(reader, itemName, reader.Name);
			// ToList forces the lazy iterator to run now, so the reader actually advances before
			// this method returns.
			return collection.ToList();
		}

		public static T ReadObject<T>(this XmlReader reader) where T : IBaseXmlSerializable, new()
		{
			if (reader == null)
				return default(T);

			var retval = new T();
			reader.MoveToContent();
			retval.ReadXml(reader);

			return retval;
		}

		/// <summary>
		/// Each name in localNames must match the next start element in order, or ReadStartElement
		/// throws. The loop only advances if each item's ReadXml consumes its whole element.
		/// </summary>
		private static IEnumerable<T> ReadCollectionIEnumerable<T>(XmlReader reader, string itemName, params string[] localNames) where T : IBaseXmlSerializable, new()
		{
			ValidationExtensions.ThrowIfNull(reader, nameof(reader));
			ValidationExtensions.ThrowIfNullOrWhiteSpace(itemName, nameof(itemName));
			reader.MoveToContent();
			if (reader.NodeType == XmlNodeType.EndElement)
				yield break;

			if (reader.IsEmptyElement)
			{
				reader.Skip();
				yield break;
			}

			int count = 0;
			for (int i = 0; localNames != null && i < localNames.Length; i++)
			{
				reader.ReadStartElement(localNames[i]);
				count++;
				reader.MoveToContent();
			}

			while (reader.NodeType != XmlNodeType.EndElement)
			{
				if (reader.Name.Equals(itemName))
				{
					var item = new T();
					item.ReadXml(reader);
					yield return item;
				}
				else
					reader.Skip();
			}

			// Closes exactly as many wrapper elements as were opened, tracked by count.
			for (int i = 0; i < count; i++)
			{
				reader.ReadEndElement();
			}
		}

		internal static void ReadXml(this XmlReader xmlReader, Action<XmlReader> action)
		{
			if (xmlReader == null || action == null)
				return;

			// The reader is disposed after the action runs, so callers must not use it again.
			using (xmlReader)
			{
				if (xmlReader != null)
					xmlReader.MoveToContent();

				action(xmlReader);
			}
		}
	}
}
