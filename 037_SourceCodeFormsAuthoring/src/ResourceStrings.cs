/*
 * Groups the strings of one culture: a culture name and a name-to-string collection created on
 * first use. ReadXml fills the group from one ResourceCulture element, WriteXml writes its
 * attributes and strings into an element the caller opened, and Clone deep-copies the strings.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Xml;

using SourceCode.Framework;

namespace SourceCode.Forms.Authoring
{
	public class ResourceStrings : BaseObject
	{
		internal const string COLLECTION_NODE_NAME = "ResourceCultures";
		internal const string ITEM_NODE_NAME = "ResourceCulture";

		#region Private Fields

		private string _culture;
		private ResourceStringCollection _values;

		#endregion // Private Fields

		#region Constructors

		internal ResourceStrings() : base() { }

		public ResourceStrings(string culture) : base()
		{
			// Normalized through CultureInfo. The parameterless constructor, used when reading,
			// leaves the culture null until the Culture attribute is read.
			_culture = CultureInfo.GetCultureInfo(culture).Name;
		}

		#endregion // Constructors

		#region Public Properties

		public string Culture
		{
			get { return _culture; }
		}

		public ResourceStringCollection Values
		{
			get
			{
				// Created on first access with this object's culture, so the culture must be set
				// before Values is first touched.
				if (_values == null)
					_values = new ResourceStringCollection(this, Culture);
				return _values;
			}
		}

		#endregion // Public Properties

		protected override IEnumerable ContainedList
		{
			get { return null; }
		}

		protected override void Dispose(bool disposing)
		{
			if (!IsDisposed)
			{
				// The culture is dropped on either kind of dispose; the values are disposed only
				// on an explicit dispose.
				_culture = null;
				if (disposing)
				{
					if (_values != null)
						_values.Dispose();
				}
				_values = null;
			}

			base.Dispose(disposing);
		}

		#region Internal Methods

		internal void ReadXml(XmlReader reader)
		{
			if (IsDisposed)
				throw new ObjectDisposedException(this.GetType().Name);
			if (reader == null)
				throw new ArgumentNullException("reader", SR.GetString("ErrorArgumentNull", "reader"));

			if (reader.HasAttributes)
			{
				reader.MoveToFirstAttribute();
				do
					switch (reader.Name)
					{
						case "Culture":
							// Taken as written, without normalization.
							_culture = Convert.ToString(reader.Value);
							break;
						default:
							ReadXmlAttribute(reader);
							break;
					}
				while (reader.MoveToNextAttribute());
				reader.MoveToElement();
			}

			#region Skip Element

			string nodeName = reader.Name;
			bool isEmptyElement = reader.IsEmptyElement;

			reader.ReadStartElement();

			if (isEmptyElement) return;

			// Stops at this element's own end tag; ResourceString.ReadXml consumes each child's
			// end tag itself.
			while (!(reader.NodeType == XmlNodeType.EndElement && reader.Name == nodeName))
			{
				// Each string takes this culture, since the strings carry no Culture attribute of
				// their own; other child elements are skipped.
				if (reader.Name.Equals(ResourceString.ITEM_NODE_NAME))
				{
					ResourceString item = new ResourceString(Culture);
					item.ReadXml(reader);
					Values.Add(item.Name, item);
				}
				else
					reader.Skip();
			}

			#endregion // Skip Element

			reader.ReadEndElement();
		}

		internal void WriteXml(XmlWriter writer)
		{
			if (IsDisposed)
				throw new ObjectDisposedException(this.GetType().Name);
			if (writer == null)
				throw new ArgumentNullException("writer", SR.GetString("ErrorArgumentNull", "writer"));

			WriteXmlAttributes(writer);

			// The Culture attribute is written by the values collection, so it appears only when
			// at least one string exists.
			if (_values != null && _values.Count > 0)
				_values.WriteXml(writer);
		}

		#endregion // Internal Methods

		public override T Clone<T>()
		{
			ResourceStrings clone = base.Clone<ResourceStrings>();

			clone._culture = _culture;

			if (_values != null)
			{
				// Reading clone.Values creates the clone's collection with the copied culture;
				// each string is cloned and keyed by its name.
				clone.Values.Clear();
				foreach (PersistableObjectDictionaryEntry de in _values)
				{
					var item = (ResourceString)de.Value;
					clone.Values.Add(item.Name, item.Clone<ResourceString>());
				}
			}

			return (clone as T);
		}
	}
}
