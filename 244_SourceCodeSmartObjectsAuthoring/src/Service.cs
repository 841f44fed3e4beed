/*
 * Models a service type within a ServiceExplorer: its metadata and its service instances, both
 * created on first access. OnSave/OnLoad persist them through ISerializationInfo. ReadXml/WriteXml
 * use a servicetype element whose children are the metadata, optional authentication and config
 * elements, then the instances. ServiceCollection holds the services of one explorer, finds them
 * by Guid and reads them from a servicetypes or services wrapper.
 */
#pragma warning disable 1591 // Disables missing XML comment warnings, remove to enable.

#region Namespaces

using System;
using System.Collections;
using System.Collections.Generic;

using SourceCode.Framework;

#endregion

namespace SourceCode.SmartObjects.Authoring
{
    public class Service : PersistableContainerObjectXmlTextSerializable, IMetadata
    {
        private MetaDataDefinition _metadata;
        private ServiceInstanceCollection _serviceInstances;

        #region Construction

        internal Service()
        {
        }

        /// <summary>
        /// Repeated calls return at once. The owned metadata and instance collection are disposed
        /// only when disposing is true, and both fields are nulled either way.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
            {
                return;
            }

            if (disposing)
            {
                if (_metadata != null)
                {
                    _metadata.Dispose();
                }
                if (_serviceInstances != null)
                {
                    _serviceInstances.Dispose();
                }
            }

            _metadata = null;
            _serviceInstances = null;

            base.Dispose(disposing);
        }

        #endregion

        #region PersistableContainerObjectServiceType Members

        /// <summary>
        /// Created on first access with this service as its owner, so it is never null.
        /// </summary>
        public MetaDataDefinition Metadata
        {
            get
            {
                if (_metadata == null)
                {
                    _metadata = new MetaDataDefinition(this);
                }

                return _metadata;
            }
        }

        public ServiceInstanceCollection ServiceInstances
        {
            get
            {
                if (_serviceInstances == null)
                {
                    _serviceInstances = new ServiceInstanceCollection(this);
                }
                return _serviceInstances;
            }
        }

        public ServiceExplorer ServiceExplorer
        {
            get { return Container as ServiceExplorer; }
        }

        #endregion

        #region IPersistableObject Members


        protected override IEnumerable ContainedList
        {
            get
            {
                if (ServiceExplorer != null)
                {
                    return ServiceExplorer.Services;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Reading Metadata here creates it if it does not yet exist.
        /// </summary>
        public override string ToString()
        {
            return Metadata.DisplayName;
        }

        /// <summary>
        /// Metadata is saved only if it was already created, and instances only if there is at
        /// least one. SetModified(false) then marks the service unchanged.
        /// </summary>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            if (_metadata != null)
            {
                content.SetProperty("Metadata", _metadata);
            }

            if (_serviceInstances != null && _serviceInstances.Count > 0)
            {
                content.SetListProperty("ServiceInstances", ServiceInstances);
            }

            SetModified(false);
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("Metadata"))
            {
                // Fills the existing Metadata object in place rather than replacing it.
                content.GetPropertyAsPersistableObject("Metadata", Metadata);
            }
            if (content.HasProperty("ServiceInstances"))
            {
                content.GetListProperty("ServiceInstances", ServiceInstances);
            }

            SetModified(false);
        }

        /// <summary>
        /// Supplies a ServiceInstance when the name "ServiceInstance" is requested; other names go
        /// to the base.
        /// </summary>
        protected override PersistableObject CreateNonPublicInstance(string name)
        {
            if (name == "ServiceInstance")
            {
                return new ServiceInstance();
            }
            return base.CreateNonPublicInstance(name);
        }

        /// <summary>
        /// Name and guid are read from the attributes before ReadStartElement moves past the
        /// element, and new Guid throws if the guid attribute is missing or malformed. An empty
        /// servicetype is skipped with Name and Guid unchanged.
        /// </summary>
        public override void ReadXml(System.Xml.XmlTextReader reader)
        {
            if (reader.IsStartElement("servicetype"))
            {
                if (!reader.IsEmptyElement)
                {
                    Name = reader.GetAttribute("name");
                    Guid = new Guid(reader.GetAttribute("guid"));

                    ReadXmlAttributes(reader);

                    reader.ReadStartElement("servicetype");

                    Metadata.ReadXml(reader);
                    // authentication and config are consumed and not kept, so WriteXml emits
                    // neither.
                    if (reader.IsStartElement("authentication"))
                    {
                        reader.Skip();
                    }
                    if (reader.IsStartElement("config"))
                    {
                        reader.Skip();
                    }

                    ServiceInstances.ReadXml(reader);

                    reader.ReadEndElement();
                }
                else
                {
                    reader.Skip();
                }
            }
        }

        public override void WriteXml(System.Xml.XmlTextWriter writer)
        {
            writer.WriteStartElement("servicetype");
            writer.WriteAttributeString("name", Name);
            writer.WriteAttributeString("guid", Guid.ToString());

            WriteXmlAttributes(writer);

            Metadata.WriteXml(writer);

            // The instance list is written only when it has items.
            if (ServiceInstances.Count > 0)
            {
                ServiceInstances.WriteXml(writer);
            }

            writer.WriteEndElement();
        }
        #endregion
    }

    public class ServiceCollection : ReadOnlyPersistableObjectCollectionBaseXmlTextSerializable<ServiceExplorer, Service>
    {
        #region IPersistableObjectCollection Members

        internal ServiceCollection(ServiceExplorer serviceExplorer)
            : base(serviceExplorer)
        {
        }

        private ServiceCollection()
            : base(null)
        {
        }

        /// <summary>
        /// Throws KeyNotFoundException, rather than returning null, when no service has the Guid.
        /// </summary>
        public Service this[Guid guid]
        {
            get
            {
                int idx = GetItemIndexByGuid(guid);
                if (idx != -1)
                {
                    return base[idx];
                }
                else
                {
                    throw new KeyNotFoundException(string.Format(Properties.Resources.ErrorItemNotFoundInCollection, guid.ToString()));
                }
            }
        }

        internal int Add(Service service)
        {
            return base.Add(service);
        }
        /// <summary>
        /// Scans in order and returns the first match, or -1. Equal Guids give the same ToString
        /// text, so the case-insensitive compare matches exactly the equal Guids.
        /// </summary>
        protected int GetItemIndexByGuid(Guid guid)
        {
            for (int i = 0; i < this.InnerList.Count; i++)
            {
                if (string.Compare(((Service)this.InnerList[i]).Guid.ToString(), guid.ToString(), StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Accepts a servicetypes wrapper, a services wrapper, or one after the other; a missing
        /// wrapper is a no-op.
        /// </summary>
        public override void ReadXml(System.Xml.XmlTextReader reader)
        {
            ReadCollection("servicetypes", "servicetype", reader);
            ReadCollection("services", "servicetype", reader);
        }

        private void ReadCollection(string colName, string itemName, System.Xml.XmlTextReader reader)
        {
            if (reader.IsStartElement(colName))
            {
                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement();

                    // After the wrapper's start tag, a first child that is an empty element with
                    // no attributes is skipped instead of looped over.
                    if (!reader.IsEmptyElement || reader.AttributeCount > 0)
                    {
                        while (reader.IsStartElement(itemName))
                        {
                            // Records the reader's position before each item. If service.ReadXml
                            // leaves the reader at the same line and position it made no progress,
                            // and the loop would never end, so it throws.
                            int piStartLineNumber = reader.LinePosition;
                            int lStartLineNumber = reader.LineNumber;

                            Service service = new Service();
                            Add(service);
                            service.ReadXml(reader);
                            if (piStartLineNumber == reader.LinePosition && lStartLineNumber == reader.LineNumber)
                            {
                                throw new Exception(String.Format("Error intenal loop: {0}", GetItemType().ToString()));
                            }
                        }
                    }
                    else
                    {
                        reader.Skip();
                    }

                    reader.ReadEndElement();
                }
                else
                {
                    reader.Skip();
                }
            }
        }

        /// <summary>
        /// Always writes the servicetypes wrapper, so content read from a services wrapper is
        /// written back as servicetypes.
        /// </summary>
        public override void WriteXml(System.Xml.XmlTextWriter writer)
        {
            writer.WriteStartElement("servicetypes");

            foreach (Service service in InnerList)
            {
                service.WriteXml(writer);
            }

            writer.WriteEndElement();
        }

        #endregion
    }
}
