/*
 * Top-level per-culture store that a form parameter uses for its display name. It maps culture
 * names to ResourceStrings, offers indexers for a culture's collection or for a single string, and
 * reads and writes each culture as a ResourceCulture element.
 */
using System;
using System.Collections;
using System.Xml;

using SourceCode.Framework;

namespace SourceCode.Forms.Authoring
{
	public sealed class ResourceStringsCollection : PersistableObjectDictionary<ResourceStrings>
	{
		public ResourceStringsCollection(BaseObject parent) : base(parent) { }

		public ResourceStringCollection this[string culture]
		{
			get
			{
				if (!ContainsKey(culture))
					return null;
				return base[culture].Values;
			}
		}

		/// <summary>
		/// Getting returns null when the culture or the name is missing; setting creates the
		/// culture's set first. The key is the culture as passed, while the set's own Culture is
		/// the normalized name.
		/// </summary>
		public string this[string culture, string name]
		{
			get
			{
				if (!ContainsKey(culture))
					return null;
				return base[culture].Values[name];
			}
			set
			{
				if (!ContainsKey(culture))
					Add(culture, new ResourceStrings(culture));
				base[culture].Values[name] = value;
			}
		}

		internal void ReadXml(XmlReader reader)
		{
			if (reader == null)
				throw new ArgumentNullException("reader", SR.GetString("ErrorArgumentNull", "reader"));

			Clear();

			#region Skip Element

			bool isEmptyElement = reader.IsEmptyElement;

			reader.ReadStartElement();

			if (isEmptyElement) return;

			while (!(reader.NodeType == XmlNodeType.EndElement))
			{
				if (reader.Name.Equals(ResourceStrings.ITEM_NODE_NAME))
				{
					ResourceStrings item = new ResourceStrings();
					item.ReadXml(reader);
					// The set is keyed by the Culture attribute read from its element.
					Add(item.Culture, item);
				}
				else
					reader.Skip();
			}

			#endregion // Skip Element

			reader.ReadEndElement();
		}

		internal void WriteXml(XmlWriter writer)
		{
			if (writer == null)
				throw new ArgumentNullException("writer", SR.GetString("ErrorArgumentNull", "writer"));

			IEnumerator enumerator = GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					// Each set writes its attributes and strings inside the ResourceCulture
					// element opened here.
					writer.WriteStartElement(ResourceStrings.ITEM_NODE_NAME);
					(((PersistableObjectDictionaryEntry)enumerator.Current).Value as ResourceStrings).WriteXml(writer);
					writer.WriteEndElement();
				}
			}
			finally
			{
				if (enumerator is IDisposable)
					((IDisposable)enumerator).Dispose();
			}
		}
	}
}
