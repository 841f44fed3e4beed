using System.Xml;

namespace SourceCode.Runtime.Services.SmartObjects
{
    /// <summary>
    /// Collection of Services.
    /// </summary>
    public class ServiceCollection : CollectionBaseXmlTextSerializable<Service, ServiceExplorer>
    {
        #region Constructors
        /// <summary>
        /// Creates a new instance of the ServiceCollection class with a reference to the owning ServiceExplorer.
        /// </summary>
        /// <param name="serviceExplorer">ServiceExplorer that owns the collection of Services.</param>
        internal ServiceCollection(ServiceExplorer serviceExplorer)
            : base(serviceExplorer)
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
            // Both wrapper names are tried in turn, and items from either are added to the same
            // collection.
            XMLHelper.ReadCollectionXml("servicetypes", "servicetype", reader, this, this.GetItemType());
            XMLHelper.ReadCollectionXml("services", "servicetype", reader, this, this.GetItemType()); //both tags are acceptable
        }
        #endregion

        #region WriteXml
        /// <summary>
        /// Xml writing method.
        /// </summary>
        /// <param name="writer">XmlTextWriter object</param>
        public override void WriteXml(XmlTextWriter writer)
        {
            // Always writes servicetypes, even if the source used the services wrapper.
            writer.WriteStartElement("servicetypes"); //must be servicetypes (at runtime at least
            foreach (Service service in this)
            {
                service.WriteXml(writer);
            }
            writer.WriteEndElement();
        }
        #endregion
    }
}
