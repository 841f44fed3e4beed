namespace SourceCode.SmartObjects.Authoring
{
    #region Namespaces

    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml;

    #endregion

    /// <summary>
    /// Represents a strong typed read only collection of <see cref="ServiceObjectProperty"/> objects.
    /// </summary>  
    [Serializable]
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
    public class ServiceObjectPropertyCollection : ReadOnlyPersistableObjectCollectionBaseXmlTextSerializable<ServiceObject, ServiceObjectProperty>
    {
        #region Contructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceObjectPropertyCollection"/> class.
        /// </summary>
        /// <param name="serviceObject">The service object.</param>
        internal ServiceObjectPropertyCollection(ServiceObject serviceObject)
            : base(serviceObject)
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
            foreach (ServiceObjectProperty property in InnerList)
            {
                if (property.Name == systemName)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the index of an item in the collection.
        /// </summary>
        /// <param name="systemName">The systemName of the item.</param>
        /// <returns>The index of the item.</returns>
        public int GetIndexByName(string systemName)
        {
            return GetItemIndexByName(systemName);
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// Adds an <see cref="ServiceObjectProperty"/>, the behaviour is the same as a set by index. 
        /// If then property name is all reready in the collection then it replaces the old property with the new one. 
        /// </summary>
        /// <param name="serviceObjectProperty">The object to be added.</param>
        /// <returns>The index at which the value has been added.</returns>
        internal int Add(ServiceObjectProperty serviceObjectProperty)
        {
            // Works as an upsert by name: an existing property with the same name is replaced at
            // the same index, so the order is kept and names stay unique. Returns the index of the
            // new or replaced property.
            int index = GetItemIndexByName(serviceObjectProperty.Name);
            if (index == -1)
                index = base.Add(serviceObjectProperty);
            else
            {
                base.RemoveAt(index);
                base.Insert(index, serviceObjectProperty);
            }
            return index;
        }

        /// <summary>
        /// Removes the first occurrence of a specific object from the collection.
        /// </summary>
        /// <param name="serviceObjectProperty">The object to remove from the collection.</param>
        internal new void Remove(ServiceObjectProperty serviceObjectProperty)
        {
            base.Remove(serviceObjectProperty);
        }

        /// <summary>
        /// Removes the element at the specified index of the collection.
        /// </summary>
        /// <param name="index">The index of the element to remove.</param>
        internal new void RemoveAt(int index)
        {
            base.RemoveAt(index);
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
            if (reader.IsStartElement("properties"))
            {
                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement("properties");

                    // A duplicate name in the XML replaces the earlier entry through Add, so the
                    // later definition wins.
                    while (reader.IsStartElement("property"))
                    {
                        PropertyDefinitionType objDefType = PropertyDefinitionType.Text;
                        if (reader.GetAttribute("sotype") != null)
                            objDefType = (PropertyDefinitionType)Enum.Parse(typeof(PropertyDefinitionType), reader.GetAttribute("sotype"), true);

                        if (objDefType == PropertyDefinitionType.XML)
                        {
                            XmlServiceObjectProperty xmlProperty = new XmlServiceObjectProperty();
                            Add(xmlProperty);
                            xmlProperty.ReadXml(reader);
                        }
                        else
                        {
                            ServiceObjectProperty property = new ServiceObjectProperty();
                            Add(property);
                            property.ReadXml(reader);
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
            writer.WriteStartElement("properties");
            foreach (ServiceObjectProperty prop in InnerList)
                prop.WriteXml(writer);
            writer.WriteEndElement();
        }

        #endregion
    }
}
