/*
 * Models one method entry of an extend definition and moves it to and from XML by hand through
 * IXmlSerializable. The entry holds a name, a method type, a defined flag, and five optional child
 * sections: metadata, validation, method parameters, input properties and return properties. The
 * child sections point back to this method through their Parent. That link is made when a child is
 * assigned or, for a child whose Parent is still null, when it is first read. DeepClone copies the
 * whole tree and rebinds each cloned child to the new copy, and equality and hashing use Name
 * alone.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SourceCode.SmartObjects.Services.ServiceSDK.Resources;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects.Extend
{
	[XmlRoot("methoddata")]
	public class ExtendMethod : IXmlSerializable
	{
		/// <summary>
		/// Written as the isdefined attribute; the convenience constructors default it to true.
		/// </summary>
		private bool _isdefined;
		/// <summary>
		/// Owning collection; it is set through Parent or by the clone constructor, and the other
		/// constructors leave it null.
		/// </summary>
		private ExtendMethods _parent;
		private string _name;
		private MethodType _type;
		private MetaData _metadata;
		private ExtendValidation _validation;
		private ExtendMethodParameters _parameters;
		private ExtendInputProperties _input;
		private ExtendReturnProperties _return;

		#region Constructors

		public ExtendMethod()
			: this(string.Empty)
		{
		}

		public ExtendMethod(string name)
			: this(name, true)
		{
		}

		/// <summary>
		/// Defaults to MethodType.Read with fresh, empty child sections, so ExtendMethod() yields
		/// an empty name, IsDefined true and no null children.
		/// </summary>
		public ExtendMethod(string name, bool isdefined)
			: this(name, isdefined, MethodType.Read, new MetaData(), new ExtendValidation(), new ExtendMethodParameters(), new ExtendInputProperties(), new ExtendReturnProperties())
		{
		}

		/// <summary>
		/// Any null child argument is replaced by a new instance, so a constructed method starts
		/// with all five sections present; only ReadXml or a setter can later make them null.
		/// Assignment goes through the setters, which link the validation, parameters and input
		/// sections back to this method.
		/// </summary>
		public ExtendMethod(string name, bool isdefined, MethodType type, MetaData metadata, ExtendValidation validation, ExtendMethodParameters parameters, ExtendInputProperties inputs, ExtendReturnProperties returns)
		{
			IsDefined = isdefined;
			Name = name;
			Type = type;
			MetaData = metadata ?? new MetaData();
			ExtendValidation = validation ?? new ExtendValidation();
			ExtendMethodParameters = parameters ?? new ExtendMethodParameters();
			ExtendInputProperties = inputs ?? new ExtendInputProperties();
			ExtendReturnProperties = returns ?? new ExtendReturnProperties();
		}

		/// <summary>
		/// Deep clone
		/// </summary>		
		protected ExtendMethod(ExtendMethod progenitor, ExtendMethods parent)
		{
			// Fields are copied directly, bypassing the setters, and each child is cloned with
			// this new instance as its parent. A null child in the progenitor stays null, and the
			// parent comes from the argument, not from the progenitor.
			if (progenitor == null)
				throw new ArgumentNullException("progenitor");
			_parent = parent;

			_isdefined = progenitor._isdefined;
			_name = progenitor._name;
			_type = progenitor._type;
			if (progenitor._metadata != null)
				_metadata = progenitor._metadata.DeepClone();
			if (progenitor._parameters != null)
				_parameters = progenitor._parameters.DeepClone(this);
			if (progenitor._input != null)
				_input = progenitor._input.DeepClone(this);
			if (progenitor._return != null)
				_return = progenitor._return.DeepClone(this);
			if (progenitor._validation != null)
				_validation = progenitor._validation.DeepClone(this);
		}
		#endregion

		#region Properties

		public bool IsDefined
		{
			get { return _isdefined; }
			set { _isdefined = value; }
		}

		public ExtendMethods Parent
		{
			get { return _parent; }
			set { _parent = value; }
		}

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public MethodType Type
		{
			get { return _type; }
			set { _type = value; }
		}

		public MetaData MetaData
		{
			get { return _metadata; }
			set { _metadata = value; }
		}

		/// <summary>
		/// The getter links a section whose Parent is still null to this method, and the setter
		/// links any non-null value on assignment.
		/// </summary>
		public ExtendValidation ExtendValidation
		{
			get
			{
				if (_validation != null && _validation.Parent == null)
					_validation.Parent = this;
				return _validation;
			}
			set
			{
				if (value != null)
					value.Parent = this;
				_validation = value;
			}
		}

		public ExtendMethodParameters ExtendMethodParameters
		{
			get
			{
				if (_parameters != null && _parameters.Parent == null)
					_parameters.Parent = this;
				return _parameters;
			}
			set
			{
				if (value != null)
					value.Parent = this;
				_parameters = value;
			}
		}

		public ExtendInputProperties ExtendInputProperties
		{
			get
			{
				if (_input != null && _input.Parent == null)
					_input.Parent = this;
				return _input;
			}
			set
			{
				if (value != null)
					value.Parent = this;
				_input = value;
			}
		}

		/// <summary>
		/// Only the getter links the return section: an assigned value keeps the Parent it had
		/// until it is read while that Parent is null.
		/// </summary>
		public ExtendReturnProperties ExtendReturnProperties
		{
			get
			{
				if (_return != null && _return.Parent == null)
					_return.Parent = this;
				return _return;
			}
			set
			{
				_return = value;
			}
		}
		#endregion

		/// <summary>
		/// Hash and equality use Name only, so two methods with the same name are equal. Equals
		/// also accepts a plain string, so a method named "GetList" equals the string "GetList".
		/// Both need Name to be set.
		/// </summary>
		public override int GetHashCode()
		{
			return Name.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if (obj is ExtendMethod)
			{
				return Name.Equals(((ExtendMethod) obj).Name);
			}
			else
				return Name.Equals(obj);
		}

		/// <summary>
		/// Virtual so derived method types can clone themselves; the given collection becomes the
		/// clone's owner.
		/// </summary>
		internal virtual ExtendMethod DeepClone(ExtendMethods parent)
		{
			return new ExtendMethod(this, parent);
		}

		#region IXmlSerializable Members

		public XmlSchema GetSchema()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// Only a start element with the method element name is handled, and anything else leaves
		/// the reader untouched. An empty element is skipped before any attribute is read, so it
		/// changes nothing.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			if (reader.IsStartElement(ServiceLookupResource.ExtendMethod))
			{
				if (!reader.IsEmptyElement)
				{
					// Attributes must be read here, before ReadStartElement moves the reader past
					// the start tag.
					Name = reader.GetAttribute(ServiceLookupResource.Name);
					string methodType = reader.GetAttribute(ServiceLookupResource.Type);
					if (!String.IsNullOrEmpty(methodType))
						Type = (MethodType) Enum.Parse(typeof (MethodType), methodType, true);
					string isdefined = reader.GetAttribute(ServiceLookupResource.IsDefined);
					// Only the exact text "true" sets the flag; any other non-empty text,
					// including "True", clears it. WriteXml writes "true" or "false", so a round
					// trip holds.
					if (!String.IsNullOrEmpty(isdefined))
						IsDefined = isdefined == "true";

					reader.ReadStartElement(ServiceLookupResource.ExtendMethod);

					// Child sections are matched in a fixed order: metadata, validation,
					// parameters, input, return. A section out of that order is not consumed, and
					// ReadEndElement then throws on it. A missing metadata, validation or
					// parameters section sets that property to null.
					if (reader.IsStartElement(ServiceLookupResource.MetaData))
					{
						XmlSerializer serializer = SerializerCache.Instance.GetSerializer<MetaData>();
						MetaData = (MetaData) serializer.Deserialize(reader);
					}
					else
						MetaData = null;

					if (reader.IsStartElement(ServiceLookupResource.ExtendValidation))
					{
						XmlSerializer serializer = SerializerCache.Instance.GetSerializer<ExtendValidation>();
						ExtendValidation = (ExtendValidation) serializer.Deserialize(reader);
					}
					else
						ExtendValidation = null;

					if (reader.IsStartElement(ServiceLookupResource.ExtendParameters))
					{
						// The parameters element may name a derived class in its class attribute.
						// That type is used only if it resolves and is assignable to
						// ExtendMethodParameters; otherwise the base type's serializer reads the
						// section.
						System.Type serializertype = null;
						string serializertypestring = reader.GetAttribute(ServiceLookupResource.Class);
						if (serializertypestring != null)
							serializertype = System.Type.GetType(serializertypestring, false);
						if (serializertype != null && !typeof (ExtendMethodParameters).IsAssignableFrom(serializertype))
							serializertype = null;
						XmlSerializer serializer = SerializerCache.Instance.GetSerializer(serializertype == null ? (typeof (ExtendMethodParameters)).TypeHandle : serializertype.TypeHandle);
						ExtendMethodParameters = (ExtendMethodParameters) serializer.Deserialize(reader);
					}
					else
						ExtendMethodParameters = null;

					// A missing input or return section leaves the current value in place rather
					// than clearing it.
					if (reader.IsStartElement(ServiceLookupResource.ExtendInput))
					{
						XmlSerializer serializer = SerializerCache.Instance.GetSerializer<ExtendInputProperties>();
						ExtendInputProperties = (ExtendInputProperties) serializer.Deserialize(reader);
					}

					if (reader.IsStartElement(ServiceLookupResource.ExtendReturn))
					{
						XmlSerializer serializer = SerializerCache.Instance.GetSerializer<ExtendReturnProperties>();
						ExtendReturnProperties = (ExtendReturnProperties) serializer.Deserialize(reader);
					}

					// Consumes the closing method element so the reader ends up after this entry.
					reader.ReadEndElement();
				}
				else
					reader.Skip();
			}
		}

		/// <summary>
		/// XmlSerializer writes the enclosing element itself, so only attributes and child sections
		/// are emitted here. A subclass records its assembly-qualified name in the class attribute,
		/// and the base type writes none.
		/// </summary>
		public void WriteXml(XmlWriter writer)
		{
			System.Type type = GetType();
			if (type != typeof (ExtendMethod))
				writer.WriteAttributeString(ServiceLookupResource.Class, type.AssemblyQualifiedName);
			writer.WriteAttributeString(ServiceLookupResource.Name, Name);
			// Enum and boolean values are lower-cased, so MethodType.Read gives "read" and true
			// gives "true", which is the form ReadXml expects for the flag.
			writer.WriteAttributeString(ServiceLookupResource.Type, Enum.GetName(typeof (MethodType), Type).ToLowerInvariant());
			writer.WriteAttributeString(ServiceLookupResource.IsDefined, IsDefined.ToString().ToLowerInvariant());

			// Null sections are omitted. On reading, a missing metadata, validation or parameters
			// section becomes null again. A missing input or return section instead keeps the
			// instance the default constructor made, so null reads back as empty.
			if (MetaData != null)
			{
				XmlSerializer se = SerializerCache.Instance.GetSerializer<MetaData>();
				se.Serialize(writer, MetaData);
			}
				
			if (ExtendValidation != null)
			{
				XmlSerializer se = SerializerCache.Instance.GetSerializer<ExtendValidation>();
				se.Serialize(writer, ExtendValidation);
			}

			if (ExtendMethodParameters != null)
			{
				// The serializer is requested for the base ExtendMethodParameters type whatever
				// the runtime type of the value.
				XmlSerializer se = SerializerCache.Instance.GetSerializer<ExtendMethodParameters>();
				se.Serialize(writer, ExtendMethodParameters);
			}
		
			if (ExtendInputProperties != null)
			{
				XmlSerializer se = SerializerCache.Instance.GetSerializer<ExtendInputProperties>();
				se.Serialize(writer, ExtendInputProperties);
			}
	
			if (ExtendReturnProperties != null)
			{
				XmlSerializer se = SerializerCache.Instance.GetSerializer<ExtendReturnProperties>();
				se.Serialize(writer, ExtendReturnProperties);
			}
		}
		#endregion
	}
}
