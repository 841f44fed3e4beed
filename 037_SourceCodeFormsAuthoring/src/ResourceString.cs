/*
 * Represents one localized string: a culture, a name and the text. In XML it is one ResourceString
 * element with a Name attribute and the text as CDATA content. The culture normally comes from the
 * enclosing set, which passes it to the constructor before reading.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Xml;

using SourceCode.Framework;

namespace SourceCode.Forms.Authoring
{
	/// <summary>Provides a resource string item</summary>
	[Serializable()]
	public sealed class ResourceString : PersistableObject
	{
		internal const string COLLECTION_NODE_NAME = "ResourceStrings";
		internal const string ITEM_NODE_NAME = "ResourceString";

		#region Private Fields

		private string _culture;
		private string _name;
		private string _value;

		#endregion // Private Fields

		#region Constructors

		internal ResourceString() : base() { }

		internal ResourceString(string culture) : base()
		{
			// The culture name is normalized through CultureInfo, so en-us is stored as en-US; an
			// unknown name throws.
			_culture = CultureInfo.GetCultureInfo(culture).Name;
		}

		public ResourceString(string culture, string name, string value) : base()
		{
			_culture = CultureInfo.GetCultureInfo(culture).Name;
			_name = name;
			_value = value;
		}

		#endregion // Constructors

		#region Public Properties

		public string Culture
		{
			get { return _culture; }
			set { OnNotifyPropertyChanged<string>("Culture", ref _culture, value); }
		}

		public string Name
		{
			get { return _name; }
			set { OnNotifyPropertyChanged<string>("Name", ref _name, value); }
		}

		public string Value
		{
			get { return _value; }
			set { OnNotifyPropertyChanged<string>("Value", ref _value, value); }
		}

		#endregion // Public Properties

		protected override void Dispose(bool disposing)
		{
			if (!IsDisposed)
			{
				if (disposing)
				{
					this._culture = null;
					this._name = null;
					this._value = null;
				}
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
						// A Culture attribute, when present, overrides the culture set by the
						// constructor.
						case "Culture":
							this._culture = Convert.ToString(reader.Value);
							break;
						case "Name":
							this._name = Convert.ToString(reader.Value);
							break;
						default:
							break;
					}
				while (reader.MoveToNextAttribute());
				reader.MoveToElement();
			}

			// ReadElementString returns the text or CDATA content and also consumes the end tag,
			// so no separate end read is needed.
			this._value = reader.ReadElementString();
		}

		internal void WriteXml(XmlWriter writer)
		{
			if (IsDisposed)
				throw new ObjectDisposedException(this.GetType().Name);
			if (writer == null)
				throw new ArgumentNullException("writer", SR.GetString("ErrorArgumentNull", "writer"));

			if (_name != null)
				writer.WriteAttributeString("Name", this._name);

			// Culture is not written. A null value writes no content and so reads back as an empty
			// string.
			if (_value != null)
				writer.WriteCData(_value);
		}

		#endregion // Internal Methods

		protected override IEnumerable ContainedList
		{
			get
			{
				// The sibling strings are the values of the owning ResourceStrings set.
				if (Container != null && Container is ResourceStrings)
					return (Container as ResourceStrings).Values;
				return null;
			}
		}

		public override T Clone<T>()
		{
			ResourceString clone = base.Clone<ResourceString>();

			// Strings are immutable, so copying the references gives an independent clone.
			clone._culture = _culture;
			clone._name = _name;
			clone._value = _value;

            return clone as T;
		}
	}
}
