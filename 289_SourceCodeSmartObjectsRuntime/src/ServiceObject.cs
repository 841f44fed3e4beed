/*
 * Models a service object: its name, version, type, metadata, properties, methods and optional
 * associations. ReadXml reads these from an object element in that fixed order, passing each part
 * to its own collection. GetServiceObjectXMLforRefresh works in the other direction for a subset,
 * writing name, type, display name, description and service keys as an objects fragment.
 */
using System;
using System.Text;
using System.Xml;

namespace SourceCode.SmartObjects.Runtime
{
    public class ServiceObject : ContainerXmlTextSerializable, IMetadata
    {
        private ServiceObjectPropertyCollection _properties;
        private ServiceObjectMethodCollection _methods;
        private string _version = string.Empty;
        private MetaDataDefinition _metadata = new MetaDataDefinition();
        private AssociationDefinitionCollection _associations;
        private string _serviceObjectType = string.Empty;

        internal ServiceObject()
        {
            // Both collections are created with this object passed as their owner.
            _properties = new ServiceObjectPropertyCollection(this);
            _methods = new ServiceObjectMethodCollection(this);
        }

        public string Version
        {
            get { return _version; }
            internal set { _version = value; }
        }

        public MetaDataDefinition Metadata
        {
            get { return _metadata; }
            internal set { _metadata = value; }
        }

        public ServiceObjectPropertyCollection Properties
        {
            get { return _properties; }
            protected set { _properties = value; }
        }

        public ServiceObjectMethodCollection Methods
        {
            get { return _methods; }
            protected set { _methods = value; }
        }

        /// <summary>
        /// Created on first access, so this getter never returns null.
        /// </summary>
        public AssociationDefinitionCollection Associations
        {
            get
            {
                if (_associations == null)
                {
                    _associations = new AssociationDefinitionCollection(this);
                }
                return _associations;
            }
        }

        public string ServiceObjectType
        {
            get { return _serviceObjectType; }
            internal set { _serviceObjectType = value; }
        }

        /// <summary>
        /// Null unless the container is a ServiceInstance. ServiceJoin follows this link to find
        /// the owning execution block.
        /// </summary>
        public ServiceInstance ServiceInstance
        {
            get
            {
                if (this.Container is ServiceInstance)
                {

                    return (ServiceInstance)this.Container;
                }
                else
                {
                    return null;
                }
            }
        }

        #region Service Retrieve Refresh
        public string GetServiceObjectXMLforRefresh()
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            // No XML declaration is written, so the result can be inserted into other XML.
            settings.OmitXmlDeclaration = true;

            StringBuilder sb = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(sb, settings))
            {
                writer.WriteStartElement("objects");
                writer.WriteStartElement("object");
                writer.WriteAttributeString("name", Name);
                writer.WriteAttributeString("type", this.ServiceObjectType);
                writer.WriteStartElement("metadata");
                writer.WriteStartElement("display");
                writer.WriteStartElement("displayname");
                writer.WriteString(this.Metadata.DisplayName);
                writer.WriteEndElement();
                writer.WriteStartElement("description");
                writer.WriteString(this.Metadata.Description);
                writer.WriteEndElement();
                writer.WriteEndElement();//"display"
                writer.WriteStartElement("service");
                // Values are written as escaped text even when they hold an XML fragment.
                // ServiceElementDefinition.WriteXml would copy such a value as nodes instead.
                foreach (ServiceElementDefinition ele in this.Metadata.ServiceElements)
                {
                    writer.WriteStartElement("key");
                    writer.WriteAttributeString("name", ele.Name);
                    writer.WriteString(ele.Value);
                    writer.WriteEndElement();//"key"
                }
                writer.WriteEndElement();//"service"
                writer.WriteEndElement();//"metadata"
                writer.WriteEndElement();//"object"
                writer.WriteEndElement();//"objects"
                // Flushed before the StringBuilder is read, because the result is taken inside the
                // using block, before the writer is disposed.
                writer.Flush();

                return sb.ToString();
            }
        }
        #endregion Service Retrieve Refresh

        public override void ReadXml(XmlTextReader reader)
        {
            if (reader.IsStartElement("object"))
            {
                // Attributes are read even for an empty object element, which is then skipped. A
                // missing attribute becomes null.
                Name = reader.GetAttribute("name");
                Version = reader.GetAttribute("version");
                ServiceObjectType = reader.GetAttribute("type");

                if (reader.IsEmptyElement == false)
                {
                    reader.ReadStartElement("object"); // Takes you to the next element after object tag
                    // The parts must appear in this order: metadata, properties, methods, then the
                    // optional associations. Each reader continues from where the previous one
                    // stopped.
                    Metadata.ReadXml(reader);
                    Properties.ReadXml(reader);
                    Methods.ReadXml(reader);
                    if (reader.IsStartElement("associations"))
                    {
                        Associations.ReadXml(reader);
                    }
                    reader.ReadEndElement(); // reader skip the end element of object
                }
                else
                {
                    reader.Skip();
                }
            }
        }
    }
}
