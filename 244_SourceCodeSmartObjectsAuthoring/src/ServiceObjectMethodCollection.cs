namespace SourceCode.SmartObjects.Authoring
{
    #region Namespaces

    using System;
    using System.Xml;

    #endregion

    /// <summary>
    /// Represents a strong typed read only collection of <see cref="ServiceObjectMethod"/> objects.
    /// </summary>  
    [Serializable]
    public class ServiceObjectMethodCollection : ReadOnlyPersistableObjectCollectionBaseXmlTextSerializable<ServiceObject, ServiceObjectMethod>
    {
        #region Contructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceObjectMethodCollection"/> class.
        /// </summary>
        /// <param name="serviceObject">The service object.</param>
        internal ServiceObjectMethodCollection(ServiceObject serviceObject)
            : base(serviceObject)
        {
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the number of elements contained in the collection.
        /// </summary>
        /// <value><see cref="System.Int32"/></value>
        public new int Count
        {
            get { return InnerList.Count; }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the index of an item in the collection.
        /// </summary>
        /// <param name="systemName">The systemName of the item.</param>
        /// <returns>The index of the item.</returns>
        public int GetIndexByName(string systemName)
        {
            return GetItemIndexByName(systemName);
        }

        /// <summary>
        /// Removes the ServiceObjectProperty specified from other methods 
        /// if they are configured to use this property.
        /// </summary>
        /// <param name="serviceObject">The ServiceObjectProperty object to remove.</param>
        public void RemoveServiceObjectProperty(ServiceObjectProperty serviceObject)
        {
            // Removes the property from every reference list of every method, so that no method is
            // left pointing at a deleted property.
            foreach (ServiceObjectMethod method in this)
            {
                if (method.InputProperties.Contains(serviceObject))
                    method.InputProperties.Remove(serviceObject);

                if (method.ReturnProperties.Contains(serviceObject))
                    method.ReturnProperties.Remove(serviceObject);

                if (method.Validation.RequiredProperties.Contains(serviceObject))
                    method.Validation.RequiredProperties.Remove(serviceObject);
            }
        }


        /// <summary>
        /// Adds an object to the end of the collection.
        /// </summary>
        /// <param name="serviceObjectMethod">The object to be added to the end of the collection.</param>
        /// <returns>The index at which the value has been added.</returns>
        internal int Add(ServiceObjectMethod serviceObjectMethod)
        {
            return base.Add(serviceObjectMethod);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Used to load the object from an XmlReader.
        /// </summary>
        /// <param name="reader">The XmlTextReader with correct element position to load the data from.</param>
        public override void ReadXml(XmlTextReader reader)
        {
            ReadCollection("methods", "method", reader);
        }

        #region Private Methods

        private void ReadCollection(string colName, string itemName, XmlTextReader reader)
        {
            if (reader.IsStartElement(colName))
            {
                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement();

                    // Goes on when the first child is not empty, or when it is empty but has
                    // attributes. An empty element with no attributes, such as <method/>, is
                    // skipped.
                    if (!reader.IsEmptyElement || (reader.IsEmptyElement && reader.AttributeCount > 0))
                    {
                        while (reader.IsStartElement(itemName))
                        {
                            // The method is added before it is read, so during ReadXml its
                            // Container is set and the ServiceObject lookup works when resolving
                            // property references.
                            int startingPosition = reader.LinePosition, startingLineNumber = reader.LineNumber;
                            ServiceObjectMethod method = new ServiceObjectMethod();
                            Add(method);
                            method.ReadXml(reader);

                            // An item that leaves the reader where it was would loop forever, so
                            // it throws instead.
                            if (startingPosition == reader.LinePosition && startingLineNumber == reader.LineNumber)
                            {
                                throw new Exception(string.Format("Error intenal loop: {0}", GetItemType().ToString()));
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
        /// Used to save the object as an xml.
        /// </summary>
        public override void WriteXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("methods");
            foreach (ServiceObjectMethod serviceObjectMethod in InnerList)
                serviceObjectMethod.WriteXml(writer);
            writer.WriteEndElement();
        }
        #endregion


        #endregion
    }
}
