/*
 * Maps string names to resource strings for one culture. It exposes the text through a name
 * indexer and reads or writes the set as ResourceString elements. Every string it creates or reads
 * is given the collection's culture.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Xml;

using SourceCode.Framework;

namespace SourceCode.Forms.Authoring
{
	[Serializable()]
	public sealed class ResourceStringCollection : PersistableObjectDictionary<ResourceString>
	{
		#region Private Fields

		private string _culture;

		#endregion // Private Fields

		#region Constructors

		internal ResourceStringCollection(string culture) : base()
		{
			_culture = CultureInfo.GetCultureInfo(culture).Name;
		}

		internal ResourceStringCollection(BaseObject parent, string culture) : base(parent)
		{
			_culture = CultureInfo.GetCultureInfo(culture).Name;
		}

		#endregion // Constructors

		#region Public Properties

		public string Culture
		{
			get { return _culture; }
		}

		/// <summary>
		/// Gets null for an unknown name. Setting adds a new ResourceString with this culture, or
		/// updates the value of the existing one.
		/// </summary>
		public string this[string name]
		{
			get
			{
				if (!ContainsKey(name))
					return null;
				return base[name].Value;
			}
			set
			{
				if (!ContainsKey(name))
					this.Add(name, new ResourceString(_culture, name, value));
				else
					base[name].Value = value;
			}
		}

		#endregion // Public Properties
		#region Internal Methods

		internal void ReadXml(XmlReader reader)
		{
			if (reader == null)
				throw new ArgumentNullException("reader", SR.GetString("ErrorArgumentNull", "reader"));

			this.Clear();

			#region Skip Element

			bool isEmptyElement = reader.IsEmptyElement;

			reader.ReadStartElement();

			if (isEmptyElement) return;

			while (!(reader.NodeType == XmlNodeType.EndElement))
			{
				if (reader.Name.Equals(ResourceString.ITEM_NODE_NAME))
				{
					// The item is keyed by the Name attribute read from its element.
					ResourceString item = new ResourceString(this.Culture);
					item.ReadXml(reader);
					this.Add(item.Name, item);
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

			// Written on the element the caller opened, before any child element, as XmlWriter
			// requires.
			if (_culture != null)
				writer.WriteAttributeString("Culture", _culture);

			// The enumerator is walked by hand and disposed if it supports disposal; each entry's
			// value is the ResourceString.
			IEnumerator enumerator = GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					ResourceString item = ((PersistableObjectDictionaryEntry)enumerator.Current).Value as ResourceString;
					writer.WriteStartElement(ResourceString.ITEM_NODE_NAME);
					item.WriteXml(writer);
					writer.WriteEndElement();
				}
			}
			finally
			{
				if (enumerator is IDisposable)
					((IDisposable)enumerator).Dispose();
			}
		}

		#endregion // Internal Methods
	}
}
