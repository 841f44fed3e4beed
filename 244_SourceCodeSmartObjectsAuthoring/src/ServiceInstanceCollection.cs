/*
 * A read-only list of the ServiceInstance objects owned by a Service. Items can be found by
 * position, by system name or by Guid, and only internal code can add to it. ReadXml reads a
 * serviceinstances element, creating and adding a new instance for each serviceinstance child
 * before that instance reads itself. WriteXml writes each item inside serviceinstances, and each
 * item chooses its own layout from its owner.
 */
using System;
using System.Collections.Generic;
using SourceCode.Framework;
using System.Xml;

namespace SourceCode.SmartObjects.Authoring
{
    /// <summary>
    /// The service instance collection represents a read-only collection of ServiceInstance objects.
    /// </summary>
    /// <seealso cref="SourceCode.SmartObjects.Authoring.ServiceInstance"/>
    [Serializable]
    public class ServiceInstanceCollection : ReadOnlyPersistableObjectCollectionBaseXmlTextSerializable<Service, ServiceInstance>
    {
        #region Public Constructors

        internal ServiceInstanceCollection(Service service) : base(service) {}

        #endregion

        #region Default Constructor (Internal)/Protected
        /// <summary>
        /// Creates a list with no owning Service.
        /// </summary>
        private ServiceInstanceCollection() : base(null) { }
        #endregion

        #region Public Properties

        /// <summary>
        /// The index value of the ServiceInstance to retrieve.
        /// </summary>
        /// <value></value>
        public override ServiceInstance this[int index]
        {
            get { return base[index]; }
        }

        /// <summary>
        /// Gets the <see cref="SourceCode.SmartObjects.Authoring.ServiceInstance"/> with the specified name.
        /// </summary>
        /// <value></value>
        public override ServiceInstance this[string systemName]
        {
            get { return base[systemName]; }
        }

        public ServiceInstance this[Guid guid]
        {
            get
            {
                // Unlike a lookup that returns null, a missing guid throws KeyNotFoundException
                // with the guid in the message.
                int index = GetItemIndexByGuid(guid);
                if (index != -1)
                {
                    return base[index];
                }
                throw new KeyNotFoundException(string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.ErrorItemNotFoundInCollection, guid.ToString())); 
            }
        }
        #endregion

        #region Internal Methods

        internal int Add(ServiceInstance serviceInstance)
        {
            return base.Add(serviceInstance);
        }

        #endregion

        #region Protected Methods

        protected int GetItemIndexByGuid(Guid guid)
        {
            for (int i = 0; i < InnerList.Count; i++)
            {
                // Compares the string forms of the two guids, ignoring case, so equal guid values
                // always match. The first match wins when several items share a guid.
                if (string.Compare(((ServiceInstance)InnerList[i]).Guid.ToString(), guid.ToString(), StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    return i;
                }
            }
            return -1;
        }

        #endregion

        #region XML Serialization methods

        public override void ReadXml(XmlTextReader reader)
        {
            ReadCollection("serviceinstances", "serviceinstance", reader);
        }

        private void ReadCollection(string colName, string itemName, XmlTextReader reader) 
        {
            if (reader.IsStartElement(colName)) 
            {
                if (!reader.IsEmptyElement) 
                {
                    reader.ReadStartElement();

                    // After the opening tag, items are read only if the current node is not an
                    // empty element or has attributes; otherwise that node is skipped.
                    if (!reader.IsEmptyElement || reader.AttributeCount > 0)
                    {
                        while (reader.IsStartElement(itemName))
                        {
                            int linePos = reader.LinePosition;
                            int lineNum = reader.LineNumber;

                            ServiceInstance item = new ServiceInstance();
                            // The item is added before it reads itself, so if ReadXml throws, the
                            // partly read instance stays in the list.
                            Add(item); 
                            item.ReadXml(reader); 

                            // If the reader has not moved past the item's start position, reading
                            // has stalled, and the method throws instead of looping forever.
                            if (linePos == reader.LinePosition && lineNum == reader.LineNumber)
                                throw new Exception(string.Format("Error intenal loop: {0}", GetItemType().ToString()));
                        }
                    }
                    else
                        reader.Skip();

                    reader.ReadEndElement();
                }
                else
                    reader.Skip();
            }
        }

        public override void WriteXml(XmlTextWriter writer) 
        {
            writer.WriteStartElement("serviceinstances"); 
            foreach (ServiceInstance item in InnerList) 
            {
                item.WriteXml(writer);
            }
            writer.WriteEndElement();
        }

        #endregion
    }
}
