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
	/// Represents a field object.
	/// </summary>
	public sealed class Field
		: BaseObject, IPropertyContainer
	{
		/// <summary>
		/// The "Field" collection XML node name
		/// </summary>
		internal const string COLLECTION_NODE_NAME = "Fields";

		/// <summary>
		/// The "Field" item XML node name
		/// </summary>
		internal const string ITEM_NODE_NAME = "Field";

		private string _name;
		private FieldType _type;
		private DataType _dataType;
		private string _fieldName;
		private PropertyCollection _properties;
		private PropertyCollection _designProperties;
		private ResourceStringsCollection _resourceStrings;

		/// <summary>
		/// Construct a new instance of the <see cref="Field"/> class.
		/// </summary>
		public Field()
		{ }

		/// <summary>
		/// The Guid is preset, which is used when identity has to be kept, for example by a caller
		/// that restores a known field.
		/// </summary>
		internal Field(Guid guid)
		{
			Guid = guid;
		}

		/// <summary>
		/// Construct a new instance of the <see cref="Field"/> class.
		/// </summary>
		/// <param name="fieldType">The <see cref="FieldType"/> to set this field as.</param>
		/// <param name="fieldName">The datadescription fieldname of this field.</param>
		/// <param name="dataType">The <see cref="DataType"/> of this field.</param>
		public Field(FieldType fieldType, string fieldName, DataType dataType) : this(fieldName, fieldType, fieldName, dataType) { }

		/// <summary>
		/// Construct a new instance of the <see cref="Field"/> class.
		/// </summary>
		/// <param name="name">The Identifier name of the field.</param>
		/// <param name="fieldType">The <see cref="FieldType"/> to set this field as.</param>
		/// <param name="fieldName">The datadescription fieldname of this field.</param>
		/// <param name="dataType">The <see cref="DataType"/> of this field.</param>
		public Field(string name, FieldType fieldType, string fieldName, DataType dataType) : this(name, fieldType, fieldName, (string)null, dataType) { }

		/// <summary>
		/// Construct a new instance of the <see cref="Field"/> class.
		/// </summary>
		/// <param name="fieldType">The <see cref="FieldType"/> to set this field as.</param>
		/// <param name="fieldName">The datadescription fieldname of this field.</param>
		/// <param name="fieldDisplayName">The FieldDisplayName of the field.</param>
		/// <param name="dataType">The <see cref="DataType"/> of this field.</param>
		public Field(FieldType fieldType, string fieldName, string fieldDisplayName, DataType dataType) : this(fieldName, fieldType, fieldName, fieldDisplayName, dataType) { }

		/// <summary>
		/// Construct a new instance of the <see cref="Field"/> class.
		/// </summary>
		/// <param name="name">The string containing the name of the field.</param>
		/// <param name="fieldType">The <see cref="FieldType"/> to set this field as.</param>
		/// <param name="fieldName">The string containing the datadescription fieldname of the field.</param>
		/// <param name="fieldDisplayName">The FieldDisplayName of the field.</param>
		/// <param name="dataType">The <see cref="DataType"/> of this field.</param>
		public Field(string name, FieldType fieldType, string fieldName, string fieldDisplayName, DataType dataType)
		{
			// Both name and fieldName must be non-empty. fieldDisplayName may be null.
			if (name == null)
				throw new ArgumentNullException("name", SourceCode.Forms.Authoring.SR.GetString("ErrorArgumentNull", "name"));

			if (name.Length == 0)
				throw new ArgumentException(SourceCode.Forms.Authoring.SR.GetString("ErrorArgumentEmpty", "name"));

			if (fieldName == null)
				throw new ArgumentNullException("fieldName", SourceCode.Forms.Authoring.SR.GetString("ErrorArgumentNull", "fieldName"));

			if (fieldName.Length == 0)
				throw new ArgumentException(SourceCode.Forms.Authoring.SR.GetString("ErrorArgumentEmpty", "fieldName"));

			// Name goes through NameHelper.ProcessName, so the stored value can differ from the
			// argument.
			this.Name = name;
			this.Type = fieldType;
			this.FieldName = fieldName;
			// FieldDisplayName is stored in ResourceStrings under the current UI culture, not in a
			// field of this class.
			this.FieldDisplayName = fieldDisplayName;
			this.DataType = dataType;
			// A freshly constructed field starts out unmodified, even though the setters above
			// raised change notifications.
			SetModified(false);
		}

		/// <summary>
		/// The human readable name for the field.
		/// </summary>
		public string Name
		{
			get { return _name; }
			set { OnNotifyPropertyChanged("Name", ref _name, NameHelper.ProcessName(value)); }
		}

		/// <summary>
		/// The <see cref="FieldType"/> that this field represents.
		/// </summary>
		public FieldType Type
		{
			get { return _type; }
			set { OnNotifyPropertyChanged("Type", ref _type, value); }
		}

		/// <summary>
		/// The <see cref="SourceCode.Framework.DataType"/> that this field represents.
		/// </summary>
		public DataType DataType
		{
			get { return _dataType; }
			set { OnNotifyPropertyChanged("DataType", ref _dataType, value); }
		}

		/// <summary>
		/// The datadescription field name that this field represents.
		/// </summary> 
		public string FieldName
		{
			get { return _fieldName; }
			set { OnNotifyPropertyChanged("FieldName", ref _fieldName, value); }
		}

		/// <summary>
		/// The Field Display Name that this field represents.
		/// </summary>
		public string FieldDisplayName
		{
			// Reading this creates the ResourceStrings collection on first access and throws
			// ObjectDisposedException once the field is disposed. The value is per culture, so it
			// changes when CurrentUICulture changes.
			get { return ResourceStrings[CultureInfo.CurrentUICulture.Name, "FieldDisplayName"]; }
			set { ResourceStrings[CultureInfo.CurrentUICulture.Name, "FieldDisplayName"] = NameHelper.ProcessDisplayName(value); }
		}

		/// <summary>
		/// Properties for the display control of the field.
		/// </summary>
		public PropertyCollection Properties
		{
			get
			{
				if (IsDisposed)
					throw new ObjectDisposedException(GetType().FullName);

				// Created lazily. Save and write check the backing field so that an empty
				// collection is never created or emitted.
				if (_properties == null)
					_properties = new PropertyCollection(this);
				return _properties;
			}
		}

		/// <summary>
		/// Form Designer specific properties for the display control of the field.
		/// </summary>
		public PropertyCollection DesignProperties
		{
			get
			{
				if (IsDisposed)
					throw new ObjectDisposedException(GetType().FullName);

				if (_designProperties == null)
					_designProperties = new PropertyCollection(this);
				return _designProperties;
			}
		}

		/// <summary>
		/// A reference to the <see cref="Source"/> that owns this field.
		/// </summary>
		public Source Source
		{
			get
			{
				return Container as Source;
			}
		}

		/// <summary>
		/// Resource strings collection related to this control.
		/// </summary>
		internal ResourceStringsCollection ResourceStrings
		{
			get
			{
				if (IsDisposed)
					throw new ObjectDisposedException(GetType().FullName);

				if (_resourceStrings == null)
					_resourceStrings = new ResourceStringsCollection(this);

				return _resourceStrings;
			}
		}

		/// <summary>
		/// Returns the <see cref="Source"/>'s <see cref="FieldCollection"/>.
		/// Returns null if the <see cref="Field"/> is not contained in a collection.
		/// </summary>
		protected override IEnumerable ContainedList
		{
			get
			{
				// ContainedList is null unless the container is a Source. A field inside any other
				// container takes part in no list-based lookup.
				if (Container != null && Container is Source)
					return (Container as Source).Fields;
				else
					return null;
			}
		}

		/// <summary>
		/// Reads the <see cref="Field"/> object and its properties.
		/// </summary>
		/// <param name="content"></param>
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);

			// Only properties that are present overwrite the current values. Missing ones keep
			// their defaults or existing values.
			if (content.HasProperty("FieldType"))
				this.Type = EnumParser<FieldType>.Parse(content.GetPropertyAsString("FieldType"), true);

			if (content.HasProperty("Name"))
				this.Name = content.GetPropertyAsString("Name");

			if (content.HasProperty("FieldName"))
				this.FieldName = content.GetPropertyAsString("FieldName");

			if (content.HasProperty("FieldDisplayName"))
				this.FieldDisplayName = content.GetPropertyAsString("FieldDisplayName");

			if (content.HasProperty("DataType"))
				this.DataType = EnumParser<DataType>.Parse(content.GetPropertyAsString("DataType"), true);

			if (content.HasProperty("Properties"))
				content.GetListProperty("Properties", this.Properties);

			if (content.HasProperty("DesignProperties"))
				content.GetListProperty("DesignProperties", this.DesignProperties);
		}

		/// <summary>
		/// When overridden fills the <paramref name="content"/> object with any object information.
		/// </summary>
		/// <param name="content">The <see cref="ISerializationInfo"/> to write the object state to.</param>
		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			content.SetProperty("FieldType", Type.ToString());

			// Name is omitted when it is empty, so loading such content keeps Name at its default
			// of null.
			if (!String.IsNullOrEmpty(Name))
				content.SetProperty("Name", Name);

			if (!String.IsNullOrEmpty("FieldName"))
				content.SetProperty("FieldName", FieldName, true);

			if (!String.IsNullOrEmpty("FieldDisplayName"))
				content.SetProperty("FieldDisplayName", FieldDisplayName, true);

			content.SetProperty("DataType", this.DataType.ToString());

			if (_properties != null && _properties.Count > 0)
				content.SetListProperty("Properties", this.Properties);

			if (_designProperties != null && _designProperties.Count > 0)
				content.SetListProperty("DesignProperties", this.DesignProperties);
		}

		/// <summary>
		/// Reads the XML string back into the current field.
		/// </summary>
		/// <param name="reader">The <see cref="XmlReader"/> to read from.</param>
		/// <exception cref="ObjectDisposedException">Occurs if field has been disposed.</exception>
		/// <exception cref="ArgumentNullException">Occurs if <paramref name="reader"/> is null.</exception>
		internal void ReadXml(XmlReader reader)
		{
			if (IsDisposed)
				throw new ObjectDisposedException(GetType().Name);
			if (reader == null)
				throw new ArgumentNullException("reader", SourceCode.Forms.Authoring.SR.GetString("ErrorArgumentNull", "reader"));

			// Read node properties
			if (reader.HasAttributes)
			{
				reader.MoveToFirstAttribute();
				do
				{
					// Type and DataType are assigned to the backing fields directly, without
					// raising property change notifications. Name uses its setter, so ProcessName
					// still applies.
					switch (reader.Name)
					{
						case "ID":
							// new Guid throws FormatException when the ID text is not a valid
							// Guid.
							base.Guid = new Guid(reader.Value);
							break;
						case "Name":
							this.Name = reader.Value;
							break;
						case "Type":
							this._type = EnumParser<FieldType>.Parse(reader.Value, true);
							break;
						case "DataType":
							this._dataType = EnumParser<DataType>.Parse(reader.Value, true);
							break;
						default:
							// Unknown attributes are passed to BaseObject so that shared
							// attributes are still read.
							base.ReadXmlAttribute(reader);
							break;
					}
				} while (reader.MoveToNextAttribute());

				reader.MoveToElement();
			}

			//end of the parent node element
			string endNodeName = reader.Name;

			// The empty-element flag is captured before ReadStartElement consumes the start tag. A
			// self-closing Field element has no child content to read.
			bool isEmptyElement = reader.IsEmptyElement;
			reader.ReadStartElement();

			if (isEmptyElement)
				return;

			while (reader.NodeType != XmlNodeType.EndElement || !reader.Name.Equals(endNodeName))
			{
				switch (reader.Name)
				{
					case "Name":
						this.Name = reader.ReadElementString();
						break;
					case "FieldName":
						this.FieldName = reader.ReadElementString();
						break;
					case "FieldDisplayName":
						this.FieldDisplayName = reader.ReadElementString();
						break;
					case "Properties":
						// A fresh collection replaces any existing one rather than merging into
						// it. The old collection is not disposed.
						this._properties = new PropertyCollection(this);
						this._properties.ReadXml(reader);
						break;
					case "DesignProperties":
						this._designProperties = new PropertyCollection(this);
						this._designProperties.ReadXml(reader);
						break;
					default:
						reader.Skip();
						break;
				}
			}

			reader.ReadEndElement();
		}

		/// <summary>
		/// Writes the current field as an XML string.
		/// </summary>
		/// <param name="writer">The <see cref="XmlWriter"/> to write the XML from.</param>
		/// <exception cref="ObjectDisposedException">Occurs if field has been disposed.</exception>
		/// <exception cref="ArgumentNullException">Occurs if <paramref name="writer"/> is null.</exception>
		internal void WriteXml(XmlWriter writer)
		{
			if (IsDisposed)
				throw new ObjectDisposedException(GetType().Name);
			if (writer == null)
				throw new ArgumentNullException("writer", SourceCode.Forms.Authoring.SR.GetString("ErrorArgumentNull", "writer"));

			// Write out the attributes from BaseObject
			writer.WriteAttributeString("ID", base.Guid.ToString());
			// Attributes have to be written before any child element, because XmlWriter cannot add
			// attributes once content has started.
			writer.WriteAttributeString("Type", _type.ToString());
			writer.WriteAttributeString("DataType", _dataType.ToString());
			base.WriteXmlAttributes(writer);

			//Write Name
			if (Name != null)
				writer.WriteElementString("Name", Name);

			//Write FieldName
			if (FieldName != null)
				writer.WriteElementString("FieldName", FieldName);

			//Write FieldDisplayName
			if (FieldDisplayName != null)
				writer.WriteElementString("FieldDisplayName", FieldDisplayName);

			// Empty property collections are not written. On reading, a missing element leaves the
			// collection unset.
			if (_properties != null && _properties.Count > 0)
			{
				//Write start element
				writer.WriteStartElement("Properties");

				//Write properties
				_properties.WriteXml(writer);

				//Write end element
				writer.WriteEndElement();
			}

			if (_designProperties != null && _designProperties.Count > 0)
			{
				//Write start element
				writer.WriteStartElement("DesignProperties");

				//Write properties
				_designProperties.WriteXml(writer);

				//Write end element
				writer.WriteEndElement();
			}
		}

		#region Overrides

		/// <summary />
		protected override void Dispose(bool disposing)
		{
			if (!IsDisposed)
			{
				// Strings are cleared on every path. Owned collections are disposed only when
				// disposing is true.
				_name = null;
				_fieldName = null;

				// clean up any resources that need to be "manually" cleaned up after the instance is disposed
				if (disposing)
				{
					// Dispose of any reference types or collections
					if (_properties != null)
						_properties.Dispose();

					if (_designProperties != null)
						_designProperties.Dispose();

					if (_resourceStrings != null)
						_resourceStrings.Dispose();
				}

				_resourceStrings = null;
				_designProperties = null;
				_properties = null;
			}

			base.Dispose(disposing);
		}

		/// <summary />
		protected override ValidationErrorCollection Validate()
		{
			if (IsDisposed)
				throw new ObjectDisposedException(GetType().FullName);

			// Getting the baseError messages
			var baseErrors = base.Validate();

			// Because a Guid is a value type, it will never be null therefore we only need to test for it being empty
			if (this.Guid.Equals(Guid.Empty))
				baseErrors.Add(new ValidationError(Resources.ValidationFieldGuidNullOrEmpty, false, this, "ValidationFieldGuidNullOrEmpty"));

			// Checking if name is null or empty.
			if (String.IsNullOrEmpty(Name))
				baseErrors.Add(new ValidationError(Resources.ValidationFieldNameNullOrEmpty, false, this, "ValidationFieldNameNullOrEmpty"));

			// Checking if FieldName is null or empty
			if (String.IsNullOrEmpty(FieldName))
				baseErrors.Add(new ValidationError(Resources.ValidationFieldFieldNameNullOrEmpty, false, this, "ValidationFieldFieldNameNullOrEmpty"));

			return baseErrors;
		}

		/// <summary>
		/// Iterates through its list members that are of type <see cref="UniqueObject"/>
		/// and calls <see cref="UniqueObject.UpdateClonedGuids()"/> on each.
		/// </summary>
		internal override void UpdateClonedGuids()
		{
			if (_properties != null)
				foreach (Property property in _properties)
					property.UpdateClonedGuids();

			if (_designProperties != null)
				foreach (Property designProperty in this.DesignProperties)
					designProperty.UpdateClonedGuids();
		}

		/// <summary>
		/// Creates a copy of this object.
		/// </summary>
		/// <returns>A copy of this object.</returns>
		public override T Clone<T>()
		{
			Field result = base.Clone<Field>();

			// Backing fields are copied directly, so ProcessName is not applied again and no
			// change notifications are raised on the copy.
			result._name = _name;
			result._type = _type;
			result._dataType = _dataType;
			result._fieldName = _fieldName;

			if (_properties != null)
			{
				// Each Property is deep-cloned so that the copy and the source never share child
				// objects. Clear empties anything base.Clone may already have copied.
				result.Properties.Clear();
				foreach (Property prop in _properties)
					result.Properties.Add(prop.Clone<Property>());
			}

			if (_designProperties != null)
			{
				result.DesignProperties.Clear();
				foreach (Property prop in _designProperties)
					result.DesignProperties.Add(prop.Clone<Property>());
			}

			if(_resourceStrings != null)
			{
				result.ResourceStrings.Clear();
				// Resource strings are copied for every culture, not only the current one, and
				// each culture's entry is cloned separately.
				foreach(PersistableObjectDictionaryEntry pode in _resourceStrings)
				{
					ResourceStrings resourceStrings = (ResourceStrings)pode.Value;
					result.ResourceStrings.Add(resourceStrings.Culture, resourceStrings.Clone<ResourceStrings>());
				}
			}

			return result as T;
		}

		#endregion Overrides
	}
}
