/*
 * Models a service object: its name, type, version, metadata, properties and methods, with reading
 * and writing of an "object" element. Its container may be a Folder, a ServiceInstance or a
 * ServiceJoinDetails, and each matching accessor returns null in the other cases. When the object
 * is not inside a service instance it keeps its own instance GUID and name; otherwise these come
 * from the container. ReadXml loads metadata, then properties, then methods, so that method
 * property references can be resolved by name against the loaded properties, and Create builds an
 * object from an XML string in one call.
 */
using System;
using System.Text;
using System.Xml;
using SourceCode.ComponentModel.Composition.Core;

namespace SourceCode.Runtime.Services.SmartObjects
{
	public class ServiceObject : ContainerXmlTextSerializable, IMetadata, IServiceObject
	{
		private String _name = String.Empty;
		private String _version = String.Empty;
		private ServiceObjectPropertyCollection _properties;
		private MetaDataDefinition _metadata = new MetaDataDefinition();
		private ServiceObjectMethodCollection _methods;
		private String _serviceObjectType = String.Empty;
		private Guid _serviceInstanceGuid;
		private string _serviceInstanceName = string.Empty;

		public ServiceObject()
		{
			_properties = new ServiceObjectPropertyCollection(this);
			_methods = new ServiceObjectMethodCollection(this);
		}

		public Folder Folder
		{
			get
			{
				if (Container is Folder)
				{
					return (Folder)Container;
				}
				return null;
			}
		}

		public MetaDataDefinition Metadata
		{
			get { return _metadata; }
			internal set { _metadata = value; }
		}

		/// <summary>
		/// Explicit interface implementation exposes the same metadata instance through the
		/// interface type.
		/// </summary>
		IMetaDataDefinition IServiceObject.Metadata
		{
			get { return _metadata; }
		}

		public ServiceObjectMethodCollection Methods
		{
			get { return _methods; }
			protected set { _methods = value; }
		}

		public ServiceObjectPropertyCollection Properties
		{
			get { return _properties; }
			protected set { _properties = value; }
		}

		public ServiceInstance ServiceInstance
		{
			get
			{
				if (Container is ServiceInstance)
				{
					return Container as ServiceInstance;
				}
				return null;
			}
		}

		/// <summary>
		/// If we do not live in a service instance we should store the Guid this service instance should have
		/// </summary>
		public Guid ServiceInstanceGuid
		{
			get
			{
				// While detached, the locally stored GUID is used; once inside a ServiceInstance,
				// that instance's Guid is returned instead.
				if (ServiceInstance == null)
					return _serviceInstanceGuid;

				return ServiceInstance.Guid;
			}
			set
			{
				// Assignments made while attached are discarded and do not change the instance's
				// GUID.
				if (ServiceInstance == null)
					_serviceInstanceGuid = value;
			}
		}

		/// <summary>
		/// If we do not live in a service instance we should store the Name this service instance should have
		/// </summary>
		public string ServiceInstanceName
		{
			get
			{
				if (this.ServiceInstance == null)
					return _serviceInstanceName;

				return this.ServiceInstance.Name;

			}
			set
			{
				// The name is stored even when attached and is also pushed to the container
				// instance, so the two stay equal.
				_serviceInstanceName = value;
				if (this.ServiceInstance != null)
					this.ServiceInstance.Name = _serviceInstanceName;
			}
		}

		public ServiceJoinDetails ServiceJoinDetails
		{
			get
			{
				if (Container is ServiceJoinDetails)
				{
					return Container as ServiceJoinDetails;
				}
				return null;
			}
		}

		public String ServiceObjectType
		{
			get { return _serviceObjectType; }
			internal set { _serviceObjectType = value; }
		}


		public String Version
		{
			get { return _version; }
			set { _version = value; }
		}

		public static ServiceObject Create(String strXml)
		{
			ServiceObject so = new ServiceObject();
			// FromXml of the base class loads the string into the new object.
			so.FromXml(strXml);
			return so;
		}

		public static ServiceObject Create(string xmlServiceObject, System.Guid serviceInstanceGuid)
		{
			ServiceObject result = ServiceObject.Create(xmlServiceObject);
			if (result != null)
				result.ServiceInstanceGuid = serviceInstanceGuid;

			return result;
		}

		public String GetServiceObjectXMLforRefresh()
		{
			// Builds a standalone fragment with no XML declaration holding only the name, type,
			// display name, description and service element keys; properties and methods are left
			// out.
			System.Xml.XmlWriterSettings xws = new System.Xml.XmlWriterSettings();
			xws.OmitXmlDeclaration = true;
			StringBuilder sb = new StringBuilder();

			using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(sb, xws))
			{
				writer.WriteStartElement("objects");
				writer.WriteStartElement("object");
				writer.WriteAttributeString("name", this.Name);
				writer.WriteAttributeString("type", this.ServiceObjectType);
				writer.WriteStartElement("metadata");
				writer.WriteStartElement("display");
				writer.WriteStartElement("displayname");
				writer.WriteString(this.Metadata.DisplayName);
				writer.WriteEndElement();//displayname
				writer.WriteStartElement("description");
				writer.WriteString(this.Metadata.Description);
				writer.WriteEndElement(); //description
				writer.WriteEndElement(); //display
				writer.WriteStartElement("service");

				// Each service element becomes a "key" element with its name as an attribute and
				// its value as text.
				foreach (ServiceElementDefinition ServiceElement in this.Metadata.ServiceElements)
				{
					writer.WriteStartElement("key");
					writer.WriteAttributeString("name", ServiceElement.Name);
					writer.WriteString(ServiceElement.Value);
					writer.WriteEndElement();//key
				}
				writer.WriteEndElement(); //service
				writer.WriteEndElement(); //metadata
				writer.WriteEndElement();//object
				writer.WriteEndElement(); //objects
				// Flush pushes buffered output into the StringBuilder before it is read, and the
				// return inside using is evaluated before the writer is disposed.
				writer.Flush();
				return sb.ToString();
			}
		}

		public override void ReadXml(System.Xml.XmlTextReader reader)
		{
			if (reader.IsStartElement("object"))
			{
				Name = reader.GetAttribute("name");
				Version = reader.GetAttribute("version");
				// A missing version attribute becomes an empty string.
				if (Version == null)
					Version = String.Format("");
				ServiceObjectType = reader.GetAttribute("type");
				if (!reader.IsEmptyElement)
				{
					reader.ReadStartElement("object");
					// Metadata, properties and methods are read in this fixed order. Methods come
					// last because their input, return and required property lists are resolved by
					// name against Properties.
					Metadata.ReadXml(reader);
					Properties.ReadXml(reader);
					Methods.ReadXml(reader);
					// Skips any further child elements until the reader reaches the closing tag of
					// the object.
					while (!reader.LocalName.Equals("object", StringComparison.OrdinalIgnoreCase) &&
							(reader.NodeType != XmlNodeType.EndElement))
					{
						reader.Skip();
					}
					reader.ReadEndElement();
				}
				else
				{
					// Skip consumes an empty object element whole.
					reader.Skip();
				}
			}
		}

		public override void WriteXml(System.Xml.XmlTextWriter writer)
		{
			writer.WriteStartElement("object");
			writer.WriteAttributeString("name", Name);
			writer.WriteAttributeString("type", ServiceObjectType);
			// A null version is written as an empty attribute, so the attribute is always present.
			if (Version == null)
			{
				writer.WriteAttributeString("version", "");
			}
			else
			{
				writer.WriteAttributeString("version", Version);
			}
			Metadata.WriteXml(writer);
			Properties.WriteXml(writer);
			// The methods block is left out when there are no methods.
			if (Methods.Count > 0)
				Methods.WriteXml(writer);
			writer.WriteEndElement();
		}
	}
}
