/*
 * Describes one parameter of an extend method: a name, a free-text type string, an SoType and
 * optional metadata, with hand-written XML reading and writing through IXmlSerializable. The
 * owning ExtendMethodParameters collection is held in Parent and is set by assignment or by the
 * clone constructor. Equality and hashing go by Name, and DeepClone gives the copy its own
 * metadata.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SourceCode.SmartObjects.Services.ServiceSDK.Resources;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects.Extend
{
	[XmlRoot("parameter")]
	public class ExtendMethodParameter : IXmlSerializable
	{
		private ExtendMethodParameters _parent;
		private string _name;
		private string _type;
		private SoType _sotype;
		private MetaData _metadata;

		#region Constructors

		public ExtendMethodParameter()
			: this(string.Empty)
		{
		}

		/// <summary>
		/// Defaults to an empty type string, SoType.Text and fresh metadata; the full constructor
		/// also replaces null metadata with a new instance.
		/// </summary>
		public ExtendMethodParameter(string name)
			: this(name, string.Empty, SoType.Text, new MetaData())
		{
		}

		public ExtendMethodParameter(string name, string type, SoType sotype, MetaData metadata)
		{
			Name = name;
			Type = type;
			SoType = sotype;
			MetaData = metadata ?? new MetaData();
		}

		/// <summary>
		/// Deep clone
		/// </summary>		
		protected ExtendMethodParameter(ExtendMethodParameter progenitor, ExtendMethodParameters parent)
		{
			// Copies fields directly; the parent is the given collection, and null metadata stays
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

		public ExtendMethodParameters Parent
		{
			get { return _parent; }
			set { _parent = value; }
		}
	
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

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

		#endregion

		/// <summary>
		/// Name-only identity: a parameter equals another with the same name, or the name string
		/// itself.
		/// </summary>
		public override int GetHashCode()
		{
			return Name.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if (obj is ExtendMethodParameter)
			{
				return Name.Equals(((ExtendMethodParameter)obj).Name);
			}
			else
				return Name.Equals(obj);
		}

		internal virtual ExtendMethodParameter DeepClone(ExtendMethodParameters parent)
		{
			return new ExtendMethodParameter(this, parent);
		}

		#region IXmlSerializable Members

		public XmlSchema GetSchema()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public void ReadXml(XmlReader reader)
		{
			// Acts only on a parameter element. An empty element keeps its attributes and is then
			// skipped.
			if (reader.IsStartElement(ServiceLookupResource.ExtendParameter))
			{
				Name = reader.GetAttribute(ServiceLookupResource.Name);
				Type = reader.GetAttribute(ServiceLookupResource.Type);
				string sotype = reader.GetAttribute(ServiceLookupResource.SOType);
				// Case is ignored, so the lower-case name WriteXml writes parses back. A missing
				// or empty attribute keeps the current SoType, which a new instance sets to Text.
				if (!String.IsNullOrEmpty(sotype))
					SoType = (SoType)Enum.Parse(typeof(SoType), sotype, true);
				if (!reader.IsEmptyElement)
				{
					reader.ReadStartElement(ServiceLookupResource.ExtendParameter);

					// Without a metadata child the existing MetaData is kept, which on a newly
					// constructed parameter is an empty instance.
					if (reader.IsStartElement(ServiceLookupResource.MetaData))
					{
						XmlSerializer serializer = SerializerCache.Instance.GetSerializer<MetaData>();
						MetaData = (MetaData)serializer.Deserialize(reader);
					}

					// Consumes the closing parameter element, and any other child still in front
					// of it makes this call throw.
					reader.ReadEndElement();
				}
				else
					reader.Skip();
			}
		}

		/// <summary>
		/// Only attributes and the metadata child are written, since the serializer writes the
		/// enclosing element. A derived class adds its assembly-qualified name in the class
		/// attribute.
		/// </summary>
		public void WriteXml(XmlWriter writer)
		{
			System.Type type = GetType();
			if (type != typeof (ExtendMethodParameter))
				writer.WriteAttributeString(ServiceLookupResource.Class, type.AssemblyQualifiedName);
			writer.WriteAttributeString(ServiceLookupResource.Name, Name);
			writer.WriteAttributeString(ServiceLookupResource.Type, Type);
			// SoType.Text, for instance, is written as "text".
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
