/*
 * Describes a single method parameter: its name, the assembly-qualified name of its CLR type, its
 * SoType, metadata, required flag, current value and an optional mapping. Instances come from
 * plain constructors, from a ParameterInfo carrying a ParameterAttribute, from a deep clone, or
 * from XML, and WriteXml and ReadXml round-trip the same attributes and child elements. WriteData
 * and ReadData carry only the name, clear flag and value through a binary stream. ReadData
 * requires the name it reads to match, so both sides must process parameters in the same order.
 * Setting Value keeps IsClear in step with the value's text.
 */
using System;
using System.IO;
using System.Data;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;

using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.ServiceSDK.Resources;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects
{
	/// <summary>
	/// Defines what methods parameters can recieve.
	/// </summary>
	[Serializable, XmlRoot("parameter")]
	public class MethodParameter : MarshalByRefObject, IXmlSerializable
	{
		#region Constructor and Factory Method

		private MethodParameters _parent;
		private string _name;
		private string _type;
		private SoType _sotype;
		private MetaData _metadata;
		/// <summary>
		/// Defaults to true, so a parameter is required unless told otherwise; WriteXml writes the
		/// attribute only when it is false.
		/// </summary>
		private bool _isRequired = true;
		private object _value;
		/// <summary>
		/// True when the last non-null value's text was "scnull" in any letter case; only the Value
		/// setter, the deep clone and ReadData change it.
		/// </summary>
		private bool _isClear;
		/// <summary>
		/// Internal and without a public property here; it is serialized as its own child element
		/// and merged or cloned separately.
		/// </summary>
		internal Mapping _mapping;

		/// <summary>
		/// Initializes a new instance of the <see cref="MethodParameter"/> class.
		/// </summary>
		public MethodParameter() : this(String.Empty)
		{
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="MethodParameter"/> class.
		/// </summary>
		/// <param name="name">The name.</param>
		public MethodParameter(string name) : this(name, String.Empty, SoType.Text, new MetaData())
		{
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="MethodParameter"/> class.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="type">The type.</param>
		/// <param name="sotype">The sotype.</param>
		/// <param name="metadata">The metadata.</param>
		public MethodParameter(string name, string type, SoType sotype, MetaData metadata)
		{
			// Null metadata is replaced with an empty instance, and IsRequired keeps its default
			// of true.
			Name = name;
			Type = type;
			SoType = sotype;
			MetaData = metadata ?? new MetaData();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MethodParameter"/> class.
		/// </summary>
		/// <param name="parameter">The parameter.</param>
		public MethodParameter(ParameterInfo parameter)
			: this(parameter, false)
		{ }

        /// <summary>
		/// Initializes a new instance of the <see cref="MethodParameter"/> class.
		/// </summary>
		/// <param name="parameter">The parameter.</param>
		/// <param name="inhert">if set to <c>true</c> then inhert 
		/// <see cref="SourceCode.SmartObjects.Services.ServiceSDK.Attributes.ParameterAttribute" />
		/// if not found on <paramref name="parameter"/>.</param>
		public MethodParameter(ParameterInfo parameter, bool inhert)
		{
			// Only the first ParameterAttribute found is used; inhert is passed through to the
			// attribute search.
			object[] attrs = parameter.GetCustomAttributes(typeof(SourceCode.SmartObjects.Services.ServiceSDK.Attributes.ParameterAttribute), inhert);
			if (attrs != null && attrs.Length > 0)
			{
				SourceCode.SmartObjects.Services.ServiceSDK.Attributes.ParameterAttribute pAttr = attrs[0] as SourceCode.SmartObjects.Services.ServiceSDK.Attributes.ParameterAttribute;
				Name = pAttr.Name;
				// The CLR type comes from the reflected parameter itself, not from the attribute.
				// "paramname" keeps the CLR parameter name, while Name takes the attribute's name.
				// Example: a parameter int id marked with Name "ItemId" gets Name "ItemId" and
				// paramname "id".
				Type = parameter.ParameterType.AssemblyQualifiedName;
				SoType = pAttr.SOType;

				MetaData = new MetaData(pAttr.DisplayName, pAttr.Description);
				IsRequired = pAttr.IsRequired;
				MetaData.ServiceProperties.Add("paramname", parameter.Name);
			}
			else
			{
				// Without the attribute, the name, type and metadata are null, SoType keeps its
				// default value and IsRequired stays true.
				Name = null;
				Type = null;
				MetaData = null;
			}
		}


		#region DeepClone Helpers

		/// <summary>
		/// Initializes a new instance of the <see cref="MethodParameter"/> class.
		/// </summary>
		/// <param name="progenitor">The progenitor to deep clone.</param>
		/// <param name="parent">The parent.</param>
		protected MethodParameter(MethodParameter progenitor, MethodParameters parent)
		{
			// A null progenitor is rejected before any field is assigned.
			if (progenitor == null) { throw new ArgumentNullException("progenitor"); }
			_parent = parent;

			_name = progenitor._name;
			_type = progenitor._type;
			_sotype = progenitor._sotype;
			// The value object is shared with the progenitor, not cloned; metadata and mapping are
			// deep-copied.
			_value = progenitor._value;
			_isRequired = progenitor._isRequired;
			_isClear = progenitor._isClear;
			if (progenitor._metadata != null) { _metadata = progenitor._metadata.DeepClone(); }
			if (progenitor._mapping != null) { _mapping = progenitor._mapping.DeepClone(); }
		}
		#endregion
		#endregion Constructors and Factory Methods

		#region Properties
		/// <summary>
		/// The root methods
		/// </summary>
		public MethodParameters Parent
		{
			get { return _parent; }
			set { _parent = value; }
		}
		/// <summary>
		/// The property name
		/// </summary>
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

        /// <summary>
        /// The type that this parameter is
        /// </summary>
        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public SoType SoType
        {
			get { return _sotype; }
			set { _sotype = value; }
		}

		public MetaData MetaData
		{
			get { return _metadata; }
			set { _metadata = value; }
		}

		public object Value
		{
			get { return _value; }
			set
			{
				// The clear flag is recomputed only for non-null values, so assigning null keeps
				// the previous flag. Example: "SCNULL" or "scnull" sets IsClear true, and "abc"
				// sets it false.
				if (value != null) { _isClear = value.ToString().ToLower() == "scnull"; }
				_value = value;
			}
		}
		/// <summary>
		/// if this method parameter is required 
		/// </summary>
		public bool IsRequired
		{
			get { return _isRequired; }
			set { _isRequired = value; }
		}

		public bool IsClear
		{
			get { return _isClear; }
		}
		#endregion Properties

		#region Internal methods
		internal string Class
		{
			get
			{
				Type t = GetType();
				// Returns null for a plain MethodParameter, so WriteXml omits the class attribute;
				// a subclass reports its assembly-qualified name.
				return t == typeof(MethodParameter) ? null : t.AssemblyQualifiedName;
			}
		}

		internal void Merge(MethodParameter source)
		{
			// Name, type and value are overwritten only when the source has them, while SoType and
			// IsRequired always take the source's value. Metadata and mapping are merged into the
			// existing instances, which are created empty when absent. The clear flag is not
			// touched.
			if (source == null) { return; }

			if (source._name != null) { _name = source._name; }
			if (source._type != null) { _type = source._type; }
			_sotype = source._sotype;
			if (source._metadata != null)
			{
				if (_metadata == null) { _metadata = new MetaData(); }
				MetaData.Merge(source.MetaData);
			}
			if (source._value != null) { _value = source._value; }
			_isRequired = source._isRequired;
			if (source._mapping != null)
			{
				if (_mapping == null) { _mapping = new Mapping(); }
				_mapping.Merge(source._mapping);
			}
		}
		#endregion Internal methods

		#region object overrides
		/// <summary>
		/// Serves as a hash function for a particular type. 
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="T:System.Object"/>.
		/// </returns>
		public override int GetHashCode()
		{
			// Identity is the name alone, so two parameters with the same name hash and compare
			// equal.
			return Name.GetHashCode();
		}

		/// <summary>
		/// Determines whether the specified <see cref="T:System.Object"/> 
		/// is equal to the current <see cref="T:System.Object"/>.
		/// </summary>
		/// <param name="obj">The <see cref="T:System.Object"/>
		/// to compare with the current <see cref="T:System.Object"/>.</param>
		/// <returns>
		/// true if the specified <see cref="T:System.Object"/> is 
		/// equal to the current <see cref="T:System.Object"/>; 
		/// otherwise, false.
		/// </returns>
		public override bool Equals(object obj)
		{
			// Against a non-parameter, the name is compared with that object directly, so a
			// parameter named "id" equals the string "id".
			return (obj is MethodParameter) ? Name.Equals(((MethodParameter) obj).Name) : Name.Equals(obj);
		}

		#endregion object overrides

		#region binding methods

		internal void BindProperty(DataTable sourceTbl)
		{
		}
		#endregion binding methods

		#region internal methods

		internal virtual MethodParameter DeepClone(MethodParameters parent)
		{
			// The clone gets the given parent, and the protected constructor copies every field.
			return new MethodParameter(this, parent);
		}
		#endregion internal methods

		#region IXmlSerializable Members

		public XmlSchema GetSchema()
		{
			throw new Exception("The method or operation is not implemented.");
		}

        /// <summary>
        /// Reads the XML.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public virtual void ReadXml(XmlReader reader)
		{
			// Reads only a parameter element; an empty one is skipped whole and leaves this
			// instance unchanged.
			if (reader.IsStartElement(ServiceLookupResource.Parameter))
			{
				if (!reader.IsEmptyElement)
				{
					Name = reader.GetAttribute(ServiceLookupResource.Name);
					Type = reader.GetAttribute(ServiceLookupResource.Type);
					// SoType is parsed ignoring case, which accepts the lower-case form WriteXml
					// writes; a missing attribute keeps the current SoType.
					string soType = reader.GetAttribute(ServiceLookupResource.SOType);
					if (!String.IsNullOrEmpty(soType))
					{
						SoType = (SoType) Enum.Parse(typeof(SoType), soType, true);
					}

					bool writeable;
					// A missing or unparsable isRequired attribute keeps the current value, so the
					// true default stands unless "false" is present.
					if (Boolean.TryParse(reader.GetAttribute(ServiceLookupResource.IsRequired), out writeable)) { IsRequired = writeable; }

					reader.ReadStartElement(ServiceLookupResource.Parameter);
					// Children are read in the fixed order metadata, mapping, value; a missing
					// metadata or mapping element leaves that field unchanged.
					if (reader.IsStartElement(ServiceLookupResource.MetaData))
					{
						System.Xml.Serialization.XmlSerializer meta = SerializerCache.Instance.GetSerializer<MetaData>();
						MetaData = (MetaData) meta.Deserialize(reader);
					}
					if (reader.IsStartElement(ServiceLookupResource.Mapping))
					{
						XmlSerializer mapping = SerializerCache.Instance.GetSerializer<Mapping>();
						_mapping = (Mapping) mapping.Deserialize(reader);
					}
					if (reader.IsStartElement(ServiceLookupResource.Value))
					{
						if (!reader.IsEmptyElement)
						{
							// The value's target type comes from the type attribute; if the
							// attribute is empty or the type cannot be loaded, the text is
							// converted as a string.
							Type valType = null;
							if (!String.IsNullOrEmpty(Type)) { valType = System.Type.GetType(Type, false); }
							valType = valType ?? typeof(string);

							reader.ReadStartElement(ServiceLookupResource.Value);
							// A nested element is kept as its full markup; otherwise the element's
							// text is read.
							var val = reader.IsStartElement() ? reader.ReadOuterXml() : reader.ReadString();
							Value = GetValueAsObject(valType, val);
							reader.ReadEndElement();
						}
						else
						{
							// An empty or missing value element sets Value to null, which leaves
							// IsClear as it was.
							Value = null;
							reader.Skip();
						}
					}
					else { Value = null; }
					// Consumes the closing parameter tag.
					reader.ReadEndElement();
				}
				else { reader.Skip(); }
			}
		}

		internal object GetValueAsObject(Type objType, string value)
		{
			return Property.GetValueAsObject(objType, value);
		}

		/// <summary>
		/// Writes the XML.
		/// </summary>
		/// <param name="writer">The writer.</param>
		public virtual void WriteXml(XmlWriter writer)
		{
			string cls = Class;
			if (cls != null)
			{
				writer.WriteAttributeString(ServiceLookupResource.Class, cls);
			}

			writer.WriteAttributeString(ServiceLookupResource.Name, Name);
			// IsRequired is written only when false, relying on the true default when the
			// parameter is read back.
			if (!IsRequired)
			{
				writer.WriteAttributeString(ServiceLookupResource.IsRequired, "false");
			}

			writer.WriteAttributeString(ServiceLookupResource.Type, Type);

			writer.WriteAttributeString(ServiceLookupResource.SOType,
				Enum.GetName(typeof(SoType), SoType).ToLowerInvariant());

			if (MetaData != null)
			{
				System.Xml.Serialization.XmlSerializer meta = SerializerCache.Instance.GetSerializer<MetaData>();
				meta.Serialize(writer, MetaData);
			}

			if (_mapping != null)
			{
				XmlSerializer mapping = SerializerCache.Instance.GetSerializer<Mapping>();
				mapping.Serialize(writer, _mapping);
			}

			if (Value != null)
			{
				// The value is written as its ToString text, and ReadXml converts it back using
				// the type attribute.
				writer.WriteElementString(ServiceLookupResource.Value, Value.ToString());
			}
		}
		#endregion IXmlSerializable Members

		/// <summary>
		/// Writes the contents of the stub into 
		/// a BinaryWriter object
		/// </summary>
		/// <param name="writer">The BinaryWriter object</param>
		internal void WriteData(BinaryWriter writer)
		{
			// The layout is the name string, the clear flag, a has-value flag, and then, when
			// there is a value, an Int32 length followed by that many bytes; ReadData reads the
			// same fields in the same order.
			writer.Write(_name);
			writer.Write(_isClear);

			bool hasVal = true;
			if (_value == null)
			{
				hasVal = false;
			}
			writer.Write(hasVal);
			if(hasVal)
			{
				FormatObjectValue(writer);
			}
		}

		/// <summary>
		/// Sets the contents of the stub by reading
		/// the data written in the BinaryWriter object
		/// </summary>
		/// <param name="reader">The BinaryReader object</param>
		internal void ReadData(BinaryReader reader)
		{
			// The name read must equal this parameter's name by ordinal comparison, which catches
			// a stream read in a different parameter order than it was written.
			if(string.CompareOrdinal(reader.ReadString(), this.Name) != 0)
			{
				throw new Exception("ArchiveX Buffer was not built up correctly");
			}

			this._isClear = reader.ReadBoolean();

			bool hasVal = reader.ReadBoolean();
			if(hasVal)
			{
				int length = reader.ReadInt32();
				byte[] inBytes = reader.ReadBytes(length);

				// Assigning through the Value setter recomputes IsClear from the value's text,
				// replacing the flag just read. Without a stored value, Value keeps whatever it
				// held before.
				Value = this.GetObjectValue(inBytes);
			}
		}

        /// <summary>
        /// Formats the object value.
        /// </summary>
        /// <param name="writer">The writer.</param>
        private void FormatObjectValue(BinaryWriter writer)
        {
            // The value is serialized with BinaryFormatter into memory, then written as a length
            // prefix followed by the bytes of the stream's buffer.
            using (var ms = new System.IO.MemoryStream())
            {
                var format = new BinaryFormatter();
                format.Serialize(ms, _value);
                byte[] buff = ms.GetBuffer();
                writer.Write(buff.Length);
                writer.Write(buff);
            }
        }
        private object GetObjectValue(byte[] binArray)
        {
            object obj;
            // Reverses FormatObjectValue: the byte block that ReadData read is deserialized with
            // BinaryFormatter.
            using (var ms = new System.IO.MemoryStream(binArray))
            {
                var format = new BinaryFormatter();
                obj = format.Deserialize(ms);
            }
            return obj;
        }
	}
}
