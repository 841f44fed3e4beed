/*
 * Holds one property entry of an extend definition and reads it from and writes it to XML by hand
 * through IXmlSerializable. The entry has a name, an ExtendType, an SoType and optional metadata.
 * Parent points to the owning ExtendProperties collection, supplied by assignment or by the clone
 * constructor. Identity is the Name, and DeepClone gives the copy its own metadata.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SourceCode.SmartObjects.Services.ServiceSDK.Resources;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects.Extend
{
	[XmlRoot("propertydata")]
	public class ExtendProperty : IXmlSerializable
	{
		private ExtendProperties _parent;
		private string _name;
		/// <summary>
		/// No constructor sets it, so it starts at the enum's default value until ReadXml or the
		/// ExtendType setter changes it.
		/// </summary>
		private ExtendType _type;
		private SoType _sotype;
		private MetaData _metadata;

		#region Constructors

		public ExtendProperty()
			: this(string.Empty)
		{
		}

		public ExtendProperty(string name)
			: this(name, SoType.Text, new MetaData())
		{
		}

		/// <summary>
		/// Null metadata is replaced with a new instance, so a constructed property always has
		/// metadata.
		/// </summary>
		public ExtendProperty(string name, SoType sotype, MetaData metadata)
		{
			Name = name;
			SoType = sotype;
			MetaData = metadata ?? new MetaData();
		}

		/// <summary>
		/// Deep clone
		/// </summary>		
		protected ExtendProperty(ExtendProperty progenitor, ExtendProperties parent)
		{
			// Fields are copied directly; the parent is the argument, and null metadata stays
			// null.
			if (progenitor == null)
				throw new ArgumentNullException("progenitor");
			_parent = parent;

			_name = progenitor._name;
			_type = progenitor._type;
			_sotype = progenitor._sotype;
			if (progenitor._metadata != null)
				_metadata = progenitor._metadata.DeepClone();
		}
		#endregion

		#region Properties

		public ExtendProperties Parent
		{
			get { return _parent; }
			set { _parent = value; }
		}

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public ExtendType ExtendType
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
		#endregion

		/// <summary>
		/// Equal by Name alone, also against a plain string holding the same name.
		/// </summary>
		public override int GetHashCode()
		{
			return Name.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if (obj is ExtendProperty)
			{
				return Name.Equals(((ExtendProperty)obj).Name);
			}
			else
				return Name.Equals(obj);
		}

		internal virtual ExtendProperty DeepClone(ExtendProperties parent)
		{
			return new ExtendProperty(this, parent);
		}

		#region IXmlSerializable Members

		public XmlSchema GetSchema() {
			throw new Exception("The method or operation is not implemented.");
		}

		public void ReadXml(XmlReader reader)
		{
			// Attributes are read before the empty check, so an empty element still sets the name
			// and both types.
			if (reader.IsStartElement(ServiceLookupResource.ExtendProperty))
			{
				Name = reader.GetAttribute(ServiceLookupResource.Name);
				string extendtype = reader.GetAttribute(ServiceLookupResource.ExtendType);
				// Only a missing attribute keeps the current value. Any present value is parsed
				// without regard to case and must name an enum member, or Enum.Parse throws.
				if (extendtype != null)
					_type = (ExtendType)Enum.Parse(typeof(ExtendType), extendtype, true);
				string sotype = reader.GetAttribute(ServiceLookupResource.SOType);
				if (sotype != null)
					SoType = (SoType)Enum.Parse(typeof(SoType), sotype, true);
				if (!reader.IsEmptyElement)
				{
					reader.ReadStartElement(ServiceLookupResource.ExtendProperty);

					// MetaData is cleared when no metadata child is present, and also for an empty
					// element, so a property written without metadata reads back with null.
					if (reader.IsStartElement(ServiceLookupResource.MetaData))
					{
						XmlSerializer serializer = SerializerCache.Instance.GetSerializer<MetaData>();
						MetaData = (MetaData)serializer.Deserialize(reader);
					}
					else
						MetaData = null;
					reader.ReadEndElement();
				}
				else
				{
					MetaData = null;
					reader.Skip();
				}
			}
		}

		/// <summary>
		/// The enclosing element is written by the serializer, and a derived class adds its
		/// assembly-qualified name in the class attribute. Both enums are written lower-case, so
		/// SoType.Text becomes "text", which ReadXml parses back.
		/// </summary>
		public void WriteXml(XmlWriter writer)
		{
			Type type = GetType();
			if (type != typeof (ExtendProperty))
				writer.WriteAttributeString(ServiceLookupResource.Class, type.AssemblyQualifiedName);
			writer.WriteAttributeString(ServiceLookupResource.Name, Name);
			writer.WriteAttributeString(ServiceLookupResource.ExtendType, Enum.GetName(typeof(ExtendType), ExtendType).ToLowerInvariant());
			writer.WriteAttributeString(ServiceLookupResource.SOType, Enum.GetName(typeof(SoType), SoType).ToLowerInvariant());
			if (MetaData != null)
			{
				XmlSerializer se = SerializerCache.Instance.GetSerializer<MetaData>();
				se.Serialize(writer, MetaData);
			}
		}
		#endregion
	}
}
