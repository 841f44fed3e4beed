/*
 * Describes one culture entry by a culture name, an integer code and a localized name, all held as
 * XML attributes. ReadXml and WriteXml handle a single ResourceCulture element whose start tag and
 * end tag the collection manages. The item has no sibling list of its own.
 */
using System;
using System.Collections;
using System.Xml;

using SourceCode.Framework;

namespace SourceCode.Forms.Authoring
{
	/// <summary>Provide a resource culture item.</summary>
	public sealed class ResourceCulture : PersistableObject
	{
		internal const string COLLECTION_NODE_NAME = "ResourceCultures";
		internal const string ITEM_NODE_NAME = "ResourceCulture";
		#region Private Fields

		private string _culture;
		private int _code;
		private string _localizedName;

        #endregion // Private Fields

        #region Constructors

		public ResourceCulture()
			: base()
		{

		}

		#endregion // Constructors

		#region Public Properties

		public string Culture
		{
			get { return _culture; }
			set { OnNotifyPropertyChanged<string>("Culture", ref _culture, value); }
		}

		public int Code
		{
			get { return _code; }
			set { OnNotifyPropertyChanged<Int32>("Code", ref _code, value); }
		}

		public string LocalizedName
		{
			get { return _localizedName; }
			set { OnNotifyPropertyChanged<string>("LocalizedName", ref _localizedName, value); }
		}

		#endregion // Public Properties

		protected override IEnumerable ContainedList
		{
			get { return null; }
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
				// ID, Culture, Code and LocalizedName are read into the fields without change
				// notification. Other attributes are ignored rather than passed to the base class.
				reader.MoveToFirstAttribute();
				do
					switch (reader.Name)
					{
						case "ID":
							Guid = new Guid(reader.Value);
							break;
						case "Culture":
							_culture = Convert.ToString(reader.Value);
							break;
						case "Code":
							// Convert.ToInt32 throws on text that is not a valid integer, which
							// stops the load.
							_code = Convert.ToInt32(reader.Value);
							break;
						case "LocalizedName":
							_localizedName = Convert.ToString(reader.Value);
							break;
						default:
							break;
					}
				while (reader.MoveToNextAttribute());
				reader.MoveToElement();
			}

			#region Skip Element

			bool isEmptyElement = reader.IsEmptyElement;

			reader.ReadStartElement();

			if (isEmptyElement) return;

			// Child content is skipped, because the data lives only in attributes.
			while (!(reader.NodeType == XmlNodeType.EndElement))
			{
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

			writer.WriteAttributeString("ID", Guid.ToString());
			if (_culture != null)
				writer.WriteAttributeString("Culture", this._culture);
			// Code is always written, even when it is zero. Null strings are left out and so read
			// back as null.
			writer.WriteAttributeString("Code", this._code.ToString());
			if (_localizedName != null)
				writer.WriteAttributeString("LocalizedName", this._localizedName);
		}

		#endregion // Internal Methods

		protected override void Dispose(bool disposing)
		{
			if (!IsDisposed)
			{
				// The strings are cleared only on an explicit dispose.
				if (disposing)
				{
					this._culture = null;
					this._localizedName = null;
				}
			}

			base.Dispose(disposing);
		}
	}
}
