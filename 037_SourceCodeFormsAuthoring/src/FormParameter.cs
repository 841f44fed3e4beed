/*
 * Models one form parameter: a name, a data type and a default value kept in fields, plus a
 * display name kept per UI culture in a resource-string dictionary that is created on first use.
 * Data moves in and out along two paths: OnLoad and OnSave for the framework's serialization, and
 * ReadXml and WriteXml for XML, which the parameter collection calls once per Parameter element.
 * Clone deep-copies the per-culture display names, and Dispose releases them.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Xml;

using SourceCode.Framework;
using SourceCode.Framework.Collections;
using SourceCode.Forms.Authoring.Properties;

namespace SourceCode.Forms.Authoring
{
	/// <summary>
	/// Provides form authoring parameter items.
	/// </summary>
	public sealed class FormParameter : BaseObject
	{
		internal const string COLLECTION_NODE_NAME = "Parameters";
		/// <summary>
		/// The collection writes this element around each item and matches it when reading back.
		/// </summary>
		internal const string ITEM_NODE_NAME = "Parameter";

		#region Private Fields

		private string _name;
		private ParameterDataType _dataType;
		private string _defaultValue;
		ResourceStringsCollection _resourceStrings;

		#endregion // Private Fields

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="T:FormParameter"/> class with default values.
		/// </summary>
		public FormParameter() : base() { }

		/// <summary>
		/// Initializes a new instance of the <see cref="T:FormParameter"/> class with basic values.
		/// </summary>
		public FormParameter(string name, ParameterDataType dataType, string defaultValue) : base()
		{
			// Name must be non-null and non-empty; the default value is taken as given, so it may
			// be null.
			if (name == null)
				throw new ArgumentNullException("name");
			if (name.Equals(string.Empty))
				throw new ArgumentException(SR.GetString("ErrorArgumentEmpty", "name"));

			Name = name;
			DataType = dataType;
			DefaultValue = defaultValue;
			// The setters above raise change notification, so the modified flag is cleared
			// afterwards and a new parameter starts unmodified.
			SetModified(false);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="T:FormParameter"/> class with basic values.
		/// </summary>
		public FormParameter(string name, string displayName, ParameterDataType dataType, string defaultValue) : this(name, dataType, defaultValue)
		{
			DisplayName = displayName;
			// The flag is cleared again because setting DisplayName writes into the resource
			// strings after the chained constructor has already reset it.
			SetModified(false);
		}

		#endregion // Constructors

		#region Public Properties

		/// <summary>
		/// Gets or sets the name of the parameter.
		/// </summary>
		public string Name
		{
			get { return _name; }
			set { OnNotifyPropertyChanged<string>("Name", ref _name, value); }
		}

		/// <summary>
		/// Gets or sets the display name of the parameter.
		/// </summary>
		public string DisplayName
		{
			// Reads the DisplayName entry for the current UI culture, for example en-US. It
			// returns null when that culture or that entry has no value, so a name set under one
			// UI culture is not seen under another.
			get { return ResourceStrings[CultureInfo.CurrentUICulture.Name, "DisplayName"]; }
			// On first use this creates the culture's string set and the entry; after that it
			// updates the value in place.
			set { ResourceStrings[CultureInfo.CurrentUICulture.Name, "DisplayName"] = value; }
		}

		/// <summary>
		/// Gets or sets the data type of the parameter.
		/// </summary>
		public ParameterDataType DataType
		{
			get { return _dataType; }
			set { OnNotifyPropertyChanged<ParameterDataType>("DataType", ref _dataType, value); }
		}

		/// <summary>
		/// Gets or sets the default value of the parameter.
		/// </summary>
		public string DefaultValue
		{
			get { return _defaultValue; }
			set { OnNotifyPropertyChanged<string>("DefaultValue", ref _defaultValue, value); }
		}

        /// <summary>
        /// Gets the the resource strings of the parameter.
        /// </summary>
        internal ResourceStringsCollection ResourceStrings
        {
            get
            {
                // Throws after disposal. Otherwise the dictionary is created on first access with
                // this parameter as parent, so a parameter that never had a display name keeps the
                // field null.
                if (IsDisposed)
                    throw new ObjectDisposedException(this.GetType().FullName);

                if (_resourceStrings == null)
                    _resourceStrings = new ResourceStringsCollection(this);

                return _resourceStrings;
            }
        }

		#endregion // Public Properties

		protected override IEnumerable ContainedList
		{
			get
			{
				if (Container != null && Container is Form)
					return (Container as Form).Parameters;
				return null;
			}
		}

		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);

			if (content.HasProperty("Name"))
				Name = content.GetPropertyAsString("Name");

			if (content.HasProperty("DisplayName"))
				DisplayName = content.GetPropertyAsString("DisplayName");

			if (content.HasProperty("DataType"))
				DataType = EnumParser<ParameterDataType>.Parse(content.GetPropertyAsString("DataType"), true);

			if (content.HasProperty("DefaultValue"))
				DefaultValue = content.GetPropertyAsString("DefaultValue");
		}

		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			// An empty name, display name or default value is left out, while DataType is always
			// written.
			if (!string.IsNullOrEmpty(Name))
				content.SetProperty("Name", Name);

			if (!string.IsNullOrEmpty(DisplayName))
				content.SetProperty("DisplayName", DisplayName);

			content.SetProperty("DataType", DataType.ToString());

			if (!string.IsNullOrEmpty(DefaultValue))
				content.SetProperty("DefaultValue", DefaultValue, true);
		}

		#region Internal Methods

		internal void ReadXml(XmlReader reader)
		{
			if (IsDisposed)
				throw new ObjectDisposedException(this.GetType().Name);
			if (reader == null)
				throw new ArgumentNullException("reader");

			if (reader.HasAttributes)
			{
				// Walks every attribute: ID and DataType are handled here and all others go to the
				// base ReadXmlAttribute. MoveToElement puts the reader back on the element so that
				// IsEmptyElement and ReadStartElement act on it.
				reader.MoveToFirstAttribute();
				do
					switch (reader.Name)
					{
						case "ID":
							Guid = new Guid(reader.Value);
							break;
						case "DataType":
							// Assigned to the field, so loading raises no change notification.
							_dataType = EnumParser<ParameterDataType>.Parse(reader.Value, true);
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

			// For an empty element, ReadStartElement consumes the whole node and there is no end
			// tag to read, which is why the method returns early.
			reader.ReadStartElement();

			if (isEmptyElement) return;

			// Reads children until this element's own end tag. Name and DefaultValue go straight
			// to the fields, DisplayName goes through the property and so is stored under the
			// current UI culture, and unknown nodes are skipped.
			while (!(reader.NodeType == XmlNodeType.EndElement && reader.Name == nodeName))
			{
				switch (reader.Name)
				{
					case "Name":
						this._name = reader.ReadElementString();
						break;
					case "DisplayName":
						DisplayName = reader.ReadElementString();
						break;
					case "DefaultValue":
						this._defaultValue = reader.ReadElementString();
						break;
					default:
						reader.Skip();
						break;
				}
			}

			#endregion // Skip Element

			reader.ReadEndElement();
		}

		internal void WriteXml(XmlWriter writer)
		{
			if (IsDisposed)
				throw new ObjectDisposedException(this.GetType().Name);
			if (writer == null)
				throw new ArgumentNullException("writer");

			// The caller has already opened the Parameter element. Attributes must come before any
			// child element, so ID and DataType are written first.
			writer.WriteAttributeString("ID", Guid.ToString());
			writer.WriteAttributeString("DataType", this._dataType.ToString());
			WriteXmlAttributes(writer);

			if (!string.IsNullOrEmpty(this._name))
				writer.WriteElementString("Name", this._name);
			if (!string.IsNullOrEmpty(DisplayName))
				writer.WriteElementString("DisplayName", DisplayName);
			// Unlike Name and DisplayName, an empty default value is still written, so it reads
			// back as an empty string rather than null.
			if (this._defaultValue != null)
				writer.WriteElementString("DefaultValue", this._defaultValue);
		}

		#endregion // Internal Methods

		protected override ValidationErrorCollection Validate()
		{
			if (IsDisposed)
				throw new ObjectDisposedException(this.GetType().FullName);

			ValidationErrorCollection errors = base.Validate();

			// On top of the base class errors, adds one error for an unset Guid and one for a null
			// or empty name.
			if (Guid.Equals(Guid.Empty))
				errors.Add(new ValidationError(Resources.ValidationFormParameterGuidNullOrEmpty, false, this, "ValidationFormParameterGuidNullOrEmpty"));

			if (string.IsNullOrEmpty(Name))
				errors.Add(new ValidationError(Resources.ValidationFormParameterNameNullOrEmpty, false, this, "ValidationFormParameterNameNullOrEmpty"));

			return errors;
		}

		public override T Clone<T>()
		{
			// Copies the fields directly without change notification, then deep-copies each
			// culture's string set so the clone shares no resource strings with the source.
			FormParameter clone = base.Clone<FormParameter>();

			clone._name = _name;
			clone._dataType = _dataType;
			clone._defaultValue = _defaultValue;

			if (_resourceStrings != null)
			{
				// Reading clone.ResourceStrings creates the clone's dictionary. It is cleared
				// before the copies are added under the same culture keys.
				clone.ResourceStrings.Clear();
				foreach (PersistableObjectDictionaryEntry de in _resourceStrings)
				{
					var item = (ResourceStrings)de.Value;
					clone.ResourceStrings.Add(item.Culture, item.Clone<ResourceStrings>());
				}
			}

            return clone as T;
		}


		protected override void Dispose(bool disposing)
		{
			if (!IsDisposed)
			{
				// The resource-string dictionary is disposed only on an explicit dispose, but the
				// references are dropped in both cases.
				if (disposing)
				{
					if (_resourceStrings != null)
						_resourceStrings.Dispose();
				}
				_resourceStrings = null;
				_name = null;
				_defaultValue = null;
			}

			base.Dispose(disposing);
		}
	}
}
