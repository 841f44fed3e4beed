/*
 * Models one service instance: its name, guid, metadata, and child collections for service
 * objects, folders, extension data and configuration, plus a raw metadata XML string and metadata
 * schemas. An instance comes from explicit parts, from the first ServiceAssemblyAttribute on an
 * assembly, from a deep clone, or from ReadXml. Setters, and getters when the link is missing,
 * point each child collection's Parent back at this instance. Parent in turn points at the owning
 * ServiceAssemblyBase, which Type reads. ReadXml and WriteXml exchange the children in one fixed
 * order, and a static cache holds instances by string key.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Microsoft.Win32;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.Xml;
using SourceCode.SmartObjects.Services.ServiceSDK.Resources;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects.Extend;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects
{
	[XmlRoot("serviceinstance")]
	public sealed class ServiceInstance: MarshalByRefObject, IXmlSerializable
	{
		/// <summary>
		/// Chains with an empty name and fresh empty parts, so no child collection is null
		/// afterwards. Guid stays Guid.Empty until ReadXml or a clone sets it.
		/// </summary>
		public ServiceInstance(): this(String.Empty, new MetaData(), new ServiceObjects(), new ServiceFolders(), new ServiceAuthentication(), new ServiceConfiguration()) {}
		public ServiceInstance(string name, MetaData metadata, ServiceObjects serviceobjects, ServiceFolders servicefolders, ServiceAuthentication authentication, ServiceConfiguration serviceconfig): this(name, metadata, serviceobjects, servicefolders, new ServiceExtend(), authentication, serviceconfig) { }
		/// <summary>
		/// Null arguments are swapped for new empty objects, and assigning through the properties
		/// sets each child's Parent to this instance.
		/// </summary>
		public ServiceInstance(string name, MetaData metadata, ServiceObjects serviceobjects, ServiceFolders servicefolders, ServiceExtend serviceextend, ServiceAuthentication authentication, ServiceConfiguration serviceconfig)
		{
			Name = name;
			MetaData = (metadata != null) ? metadata : new MetaData();
			ServiceObjects = (serviceobjects != null) ? serviceobjects : new ServiceObjects();
			ServiceFolders = (servicefolders != null) ? servicefolders : new ServiceFolders();
			ServiceExtend = (serviceextend != null) ? serviceextend : new ServiceExtend();
			ServiceConfiguration = (serviceconfig != null) ? serviceconfig : new ServiceConfiguration();
		}
		public ServiceInstance(Assembly assembly): this(assembly, false) { }
		/// <summary>
		/// Only the first ServiceAssemblyAttribute found is used. If there is none, every field
		/// keeps its default, so Name, MetaData, ServiceObjects and ServiceConfiguration are all
		/// null. ServiceFolders and ServiceExtend stay null on both paths.
		/// </summary>
		public ServiceInstance(Assembly assembly, bool inhert)
		{
			object[] attribs = assembly.GetCustomAttributes(typeof(ServiceAssemblyAttribute), inhert);

			if (attribs != null && attribs.Length > 0)
			{
				ServiceAssemblyAttribute attrib = attribs[0] as ServiceAssemblyAttribute;

				Name = attrib.Name;
				MetaData = new MetaData(attrib.DisplayName, attrib.Description);
				MetaData.ServiceProperties.Add("assembly", assembly.FullName);
				// Service object descriptions come from reflecting over the same assembly with the
				// same inherit flag.
				ServiceObjects = new ServiceObjects(assembly, inhert);
				ServiceConfiguration = new ServiceConfiguration();
			}
		}

		#region Deep Clone Ctor
		/// <summary>
		/// Fields are set directly rather than through the setters. Each child collection is cloned
		/// with this instance passed as its new owner, so the copy does not link back into the
		/// progenitor's tree. Parent comes from the argument, not from the progenitor, and null
		/// children stay null.
		/// </summary>
		internal ServiceInstance(ServiceInstance progenitor, ServiceAssemblyBase parent)
		{
			if (null == progenitor)
			{
				throw new ArgumentNullException("progenitor");
			}

			this._parent = parent;
			this._guid = progenitor._guid;
			this._name = progenitor._name;
			this._serviceMetadataXml = progenitor._serviceMetadataXml;

			if (progenitor._metadata != null)
			{
				this._metadata = progenitor._metadata.DeepClone();
			}

			if (progenitor._serviceconfiguration != null)
			{
				this._serviceconfiguration = progenitor._serviceconfiguration.DeepClone(this);
			}

			if (progenitor._serviceobjects != null)
			{
				this._serviceobjects = progenitor._serviceobjects.DeepClone(this);
			}

			if (progenitor._servicefolders != null)
			{
				this._servicefolders = progenitor._servicefolders.DeepClone(this);
			}

			if (progenitor._serviceextend != null)
			{
				this._serviceextend = progenitor._serviceextend.DeepClone(this);
			}

			if (progenitor._metadataSchemas != null)
			{
				this._metadataSchemas = progenitor._metadataSchemas.DeepClone();
			}
		}
		#endregion

		private ServiceAssemblyBase _parent;
		public ServiceAssemblyBase Parent
		{
			get { return _parent; }
			set { _parent = value; }
		}

		/// <summary>
		/// Has no setter: only ReadXml and the clone constructor assign it.
		/// </summary>
		private Guid _guid;
		public Guid Guid
		{
			get { return _guid; }
		}

		private string _name;
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		/// <summary>
		/// Returns the runtime type name of the owning ServiceAssemblyBase, so Parent must be set
		/// before this is read, including from WriteXml.
		/// </summary>
		public string Type
		{
			get { return this.Parent.GetType().FullName; }
		}

		private MetaData _metadata;
		public MetaData MetaData
		{
			get { return _metadata; }
			set { _metadata = value; }
		}

		private ServiceObjects _serviceobjects;
		public ServiceObjects ServiceObjects
		{
			get {
				// On read, restores a missing Parent link for a child stored straight into the
				// field; a Parent that already points elsewhere is left alone. The other child
				// properties follow the same pattern.
				if (_serviceobjects != null && _serviceobjects.Parent == null) {
					_serviceobjects.Parent = this;
				}
				return _serviceobjects; }
			set
			{
				if (value != null) { value.Parent = this; }
				_serviceobjects = value;
			}
		}

		private ServiceFolders _servicefolders;
		public ServiceFolders ServiceFolders
		{
			get {
				if (_servicefolders != null && _servicefolders.Parent == null)
				{
					_servicefolders.Parent = this;
				}
				return _servicefolders; }
			set
			{
				if (value != null) { value.Parent = this; }
				_servicefolders = value;
			}
		}

		private ServiceExtend _serviceextend;
		public ServiceExtend ServiceExtend
		{
			get {
				if (_serviceextend != null && _serviceextend.Parent == null) {
					_serviceextend.Parent = this;
				}
				return _serviceextend; }
			set
			{
				if (value != null) { value.Parent = this; }
				_serviceextend = value;
			}
		}

		private ServiceConfiguration _serviceconfiguration;
		public ServiceConfiguration ServiceConfiguration
		{
			get {
				if (_serviceconfiguration != null && _serviceconfiguration.Parent == null) {
					_serviceconfiguration.Parent = this;
				}
				return _serviceconfiguration; }
			set
			{
				if (value != null) { value.Parent = this; }
				_serviceconfiguration = value;
			}
		}

		private string _serviceMetadataXml;
		public string ServiceMetadataXML
		{
			get { return _serviceMetadataXml; }
			set { _serviceMetadataXml = value; }
		}

		private MetadataSchemas _metadataSchemas;
		public MetadataSchemas MetadataSchemas
		{
			// Never returns null: a null field, including one set to null by ReadXml, is replaced
			// by a new empty MetadataSchemas on the next read.
			get { if (null == _metadataSchemas) _metadataSchemas = new MetadataSchemas();
				return _metadataSchemas; }
			set { _metadataSchemas = value; }
		}

		public void Initialize() {}

		public ServiceInstance DeepClone(ServiceAssemblyBase parent)
		{
			// Clone.  Don't need Initialize, since all the properties we care about are being performed in the deep-clone process.
			return new ServiceInstance(this, parent);
		}

		internal static Cache<string, ServiceInstance> Cache
		{
			get { return _cache; }
		}
		/// <summary>
		/// One cache shared by all instances in the process. Keys compare ordinally, so they are
		/// case-sensitive.
		/// </summary>
		private static Cache<string, ServiceInstance> _cache = new Cache<string, ServiceInstance>(100, 150, StringComparer.Ordinal);

		#region IXmlSerializable Members

		public XmlSchema GetSchema()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public void ReadXml(XmlReader reader)
		{
			// Does nothing unless the reader is on the service instance start element. The name
			// and guid attributes must be read before ReadStartElement moves past the start tag.
			if (reader.IsStartElement(ServiceLookupResource.ServiceInstance))
			{
				Name = reader.GetAttribute(ServiceLookupResource.Name);
				string guidString = reader.GetAttribute(ServiceLookupResource.Guid);

				if (!string.IsNullOrEmpty(guidString))
				{
					// new Guid throws FormatException for text that is not a valid guid. A missing
					// or empty attribute leaves the current value.
					_guid = new Guid(guidString);
				}

				reader.ReadStartElement(ServiceLookupResource.ServiceInstance);

				// Children are probed in the order WriteXml emits them, and a child out of order
				// fails its IsStartElement test and counts as absent. A missing MetaData keeps the
				// current value, while each later missing child is set to null.
				if (reader.IsStartElement(ServiceLookupResource.MetaData))
				{
					XmlSerializer serializer = SerializerCache.Instance.GetSerializer<MetaData>();
					MetaData = (MetaData)serializer.Deserialize(reader);
				}

				if (reader.IsStartElement(ServiceLookupResource.ServiceObject))
				{
					// Service objects sit inside an extra wrapper element, written by WriteXml.
					// The wrapper is stripped here before and after the inner serializer reads its
					// own element.
					reader.ReadStartElement(ServiceLookupResource.ServiceObject);
					XmlSerializer serializer = SerializerCache.Instance.GetSerializer<ServiceObjects>();
					ServiceObjects = (ServiceObjects)serializer.Deserialize(reader);
					reader.ReadEndElement();
				}
				else
				{
					ServiceObjects = null;
				}

				if (reader.IsStartElement(ServiceLookupResource.ServiceFolder))
				{
					// An empty folders wrapper is skipped and leaves ServiceFolders as it was
					// instead of setting it to null, so an instance from the default constructor
					// keeps its empty collection.
					if (!reader.IsEmptyElement)
					{
						reader.ReadStartElement(ServiceLookupResource.ServiceFolder);
						XmlSerializer serializer = SerializerCache.Instance.GetSerializer<ServiceFolders>();
						ServiceFolders = (ServiceFolders)serializer.Deserialize(reader);
						reader.ReadEndElement();
					}
					else
					{
						reader.Skip();
					}
				}
				else
				{
					ServiceFolders = null;
				}

				if (reader.IsStartElement(ServiceLookupResource.ServiceExtend))
				{
					// Unlike folders, the extension element has no wrapper: the serializer
					// consumes the element itself.
					if (!reader.IsEmptyElement)
					{
						XmlSerializer serializer = SerializerCache.Instance.GetSerializer<ServiceExtend>();
						ServiceExtend = (ServiceExtend)serializer.Deserialize(reader);
					}
					else
					{
						reader.Skip();
					}
				}
				else
				{
					ServiceExtend = null;
				}

				if (reader.IsStartElement(ServiceLookupResource.ServiceConfig))
				{
					XmlSerializer serializer = SerializerCache.Instance.GetSerializer<ServiceConfiguration>();
					ServiceConfiguration = (ServiceConfiguration)serializer.Deserialize(reader);
				}
				else
				{
					ServiceConfiguration = null;
				}

				if (reader.IsStartElement(ServiceLookupResource.ServiceMetadataXML))
				{
					reader.ReadStartElement(ServiceLookupResource.ServiceMetadataXML);
					// The metadata XML is stored as serialized string content inside its own
					// wrapper, so both layers are read back here.
					XmlSerializer serializer = SerializerCache.Instance.GetSerializer<string>();
					ServiceMetadataXML = (string)serializer.Deserialize(reader);
					reader.ReadEndElement();
				}
				else
				{
					ServiceMetadataXML = null;
				}

				if (reader.IsStartElement(ServiceLookupResource.WebSeriveMetadataStream))
				{
					reader.ReadStartElement(ServiceLookupResource.WebSeriveMetadataStream);
					XmlSerializer serializer = SerializerCache.Instance.GetSerializer<MetadataSchemas>();
					MetadataSchemas = (MetadataSchemas)serializer.Deserialize(reader);
					reader.ReadEndElement();
				}
				else
				{
					// Setting null here only clears the field, because the MetadataSchemas getter
					// returns a new empty object on the next read.
					MetadataSchemas = null;
				}

				// Consumes the closing service instance tag, leaving the caller's reader after
				// this element.
				reader.ReadEndElement();
			}
		}

		public void WriteXml(XmlWriter writer)
		{
			// Attributes come first because the serializer has already opened the root element
			// when it calls WriteXml.
			Type serviceInstanceType = GetType();
			if (serviceInstanceType != typeof(ServiceInstance))
			{
				writer.WriteAttributeString(ServiceLookupResource.Class, serviceInstanceType.AssemblyQualifiedName);
			}

			// The guid attribute is omitted when empty, matching ReadXml, which leaves the guid
			// unchanged when the attribute is missing.
			if (Guid != Guid.Empty) writer.WriteAttributeString(ServiceLookupResource.Guid, Guid.ToString());
			writer.WriteAttributeString(ServiceLookupResource.Name, Name);
			// Reading Type needs Parent, so an instance without an owning assembly base cannot be
			// written.
			writer.WriteAttributeString(ServiceLookupResource.Type, Type);

			if (MetaData != null)
			{
				XmlSerializer serializer = SerializerCache.Instance.GetSerializer<MetaData >();
				serializer.Serialize(writer, MetaData);
			}

			// Reading these properties also repairs missing Parent links before the children are
			// written.
			if (ServiceObjects != null)
			{
				writer.WriteStartElement(ServiceLookupResource.ServiceObject);
				XmlSerializer serializer = SerializerCache.Instance.GetSerializer<ServiceObjects>();
				serializer.Serialize(writer, ServiceObjects);
				writer.WriteEndElement();
			}

			if (ServiceFolders != null)
			{
				// The folders are wrapped in the same element that ReadXml looks for.
				writer.WriteStartElement(ServiceLookupResource.ServiceFolder);
				XmlSerializer serializer = SerializerCache.Instance.GetSerializer<ServiceFolders>();
				serializer.Serialize(writer, ServiceFolders);
				writer.WriteEndElement();
			}

			if (ServiceExtend != null)
			{
				XmlSerializer serializer = SerializerCache.Instance.GetSerializer<ServiceExtend>();
				serializer.Serialize(writer, ServiceExtend);
			}

			if (ServiceConfiguration != null)
			{
				XmlSerializer serializer = SerializerCache.Instance.GetSerializer<ServiceConfiguration>();
				serializer.Serialize(writer, ServiceConfiguration);
			}

			if (ServiceMetadataXML != null)
			{
				writer.WriteStartElement(ServiceLookupResource.ServiceMetadataXML);
				XmlSerializer serializer = SerializerCache.Instance.GetSerializer<string>();
				serializer.Serialize(writer, ServiceMetadataXML);
				writer.WriteEndElement();
			}

			// Because the getter creates an empty MetadataSchemas when none exists, the schemas
			// are written only when WsdlBase64 holds a value. MetadataSchemas writes its own
			// markup.
			if (MetadataSchemas != null && MetadataSchemas.WsdlBase64 != null)
			{
				if(MetadataSchemas != null)
				{
					MetadataSchemas.WriteXml(writer);
				}
			}
		}
		#endregion
	}
}
