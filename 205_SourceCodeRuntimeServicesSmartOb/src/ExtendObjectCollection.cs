using System.Xml;

namespace SourceCode.Runtime.Services.SmartObjects
{
    /// <summary>
    /// Collection of ExtendObjects.
    /// </summary>
    public class ExtendObjectCollection : CollectionBaseXmlTextSerializable<ExtendObject, ServiceExtender>
    {
        #region Constructors
        /// <summary>
        /// Creates a new instance of the ExtendObjectCollection class with a reference to the owning ServiceExtender.
        /// </summary>
        /// <param name="serviceExtender">ServiceExtender that owns the collection of ExtendObjects.</param>
        internal ExtendObjectCollection(ServiceExtender serviceExtender)
            : base(serviceExtender)
        {
        }
        #endregion

        #region ReadXml
        /// <summary>
        /// Xml reading method
        /// </summary>
        /// <param name="reader">XmlTextReader object</param>
        public override void ReadXml(XmlTextReader reader)
        {
            // Items are stored as objectdata elements inside an objects element.
            XMLHelper.ReadCollectionXml("objects", "objectdata", reader, this, this.GetItemType());
        }
        #endregion

        #region WriteXml
        /// <summary>
        /// Xml writing method.
        /// </summary>
        /// <param name="writer">XmlTextWriter object</param>
        public override void WriteXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("objects");
            foreach (ExtendObject extendObject in this)
            {
                extendObject.WriteXml(writer);
            }
            writer.WriteEndElement();
        }
        #endregion
    }
}
