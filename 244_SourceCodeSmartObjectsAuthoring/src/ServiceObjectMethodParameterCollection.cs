namespace SourceCode.SmartObjects.Authoring
{
    #region Namespaces

    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml;

    #endregion

    /// <summary>
    /// Represents a strong typed read only collection of <see cref="ServiceObjectMethodParameter"/> objects.
    /// </summary> 
    [Serializable]
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
    public class ServiceObjectMethodParameterCollection : ReadOnlyPersistableObjectCollectionBaseXmlTextSerializable<ServiceObjectMethod, ServiceObjectMethodParameter>
    {
        #region Contructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceObjectMethodParameterCollection"/> class.
        /// </summary>
        /// <param name="serviceObjectMethod">The service object method.</param>
        internal ServiceObjectMethodParameterCollection(ServiceObjectMethod serviceObjectMethod)
            : base(serviceObjectMethod)
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the number of elements contained in the collection.
        /// </summary>
        public new int Count
        {
            get { return InnerList.Count; }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Determines whether a value is in the collection.
        /// </summary>
        /// <param name="systemName">The systemName of the value to locate in the collection.</param>
        /// <returns>true if value is found in the collection; otherwise, false.</returns>
        public bool Contains(string systemName)
        {
            foreach (ServiceObjectMethodParameter parameter in InnerList)
            {
                if (parameter.Name == systemName)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the index of an item in the collection.
        /// </summary>
        /// <param name="paramName">The systemName of the item.</param>
        /// <returns>The index of the item.</returns>
        public int GetIndexByName(string paramName)
        {
            return GetItemIndexByName(paramName);
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// Adds an object to the end of the collection.
        /// </summary>
        /// <param name="serviceObjectMethodParameter">The object to be added to the end of the collection.</param>
        /// <returns>The index at which the value has been added.</returns>
        internal int Add(ServiceObjectMethodParameter serviceObjectMethodParameter)
        {
            return base.Add(serviceObjectMethodParameter);
        }

        /// <summary>
        /// Removes the element at the specified index of the collection.
        /// </summary>
        /// <param name="index">The index of the element to remove.</param>
        internal new void RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        /// <summary>
        /// Remove member property from the collection based on the param Name
        /// </summary>
        /// <param name="paramName">Name of parameter to be removed.</param>
        internal void Remove(string paramName)
        {
            int index = GetItemIndexByName(paramName);
            if (index != -1)
                RemoveAt(index);
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Used to load the object from an XmlReader.
        /// </summary>
        /// <param name="reader">The XmlTextReader with correct element position to load the data from.</param>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        public override void ReadXml(XmlTextReader reader)
        {
            // The sotype attribute is read before the element is consumed, so the right parameter
            // class is created: XML gives XmlServiceObjectMethodParameter, anything else the plain
            // class.
            if (reader.IsStartElement("parameters"))
            {
                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement("parameters");

                    while (reader.IsStartElement("parameter"))
                    {
                        PropertyDefinitionType objDefType = PropertyDefinitionType.Text;
                        if (reader.GetAttribute("sotype") != null)
                            objDefType = (PropertyDefinitionType)Enum.Parse(typeof(PropertyDefinitionType), reader.GetAttribute("sotype"), true);

                        if (objDefType == PropertyDefinitionType.XML)
                        {
                            XmlServiceObjectMethodParameter xmlProperty = new XmlServiceObjectMethodParameter();
                            // Added before ReadXml so the parameter already has its container
                            // while it loads.
                            Add(xmlProperty);
                            xmlProperty.ReadXml(reader);
                        }
                        else
                        {
                            ServiceObjectMethodParameter parameter = new ServiceObjectMethodParameter();
                            Add(parameter);
                            parameter.ReadXml(reader);
                        }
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
            writer.WriteStartElement("parameters");
            foreach (ServiceObjectMethodParameter param in InnerList)
                param.WriteXml(writer);
            writer.WriteEndElement();
        }

        #endregion
    }
}
