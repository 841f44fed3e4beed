using System.Xml;

namespace SourceCode.Runtime.Services.SmartObjects
{
    /// <summary>
    /// Collection of Mappings.
    /// </summary>
    public class MappingCollection : CollectionBaseXmlTextSerializable<Mapping, ContainerXmlTextSerializable>
    {
        #region Constructors
        /// <summary>
        /// Creates a new instance of the MappingCollection class with a reference to the owning XmlServiceObjectProperty.
        /// </summary>
        /// <param name="xmlServiceObjectProperty">XmlServiceObjectProperty that owns the collection of Mappings.</param>
        internal MappingCollection(XmlServiceObjectProperty xmlServiceObjectProperty)
            : base(xmlServiceObjectProperty)
        {
        }

        /// <summary>
        /// Creates a new instance of the MappingCollection class with a reference to the owning XmlServiceObjectMethodParameter.
        /// </summary>
        /// <param name="xmlServiceObjectMethodParameter">XmlServiceObjectMethodParameter that owns the collection of Mappings.</param>
        internal MappingCollection(XmlServiceObjectMethodParameter xmlServiceObjectMethodParameter)
            : base(xmlServiceObjectMethodParameter)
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
            // Reads a mappings element of mapping items. Both property and parameter owners share
            // this layout.
            XMLHelper.ReadCollectionXml("mappings", "mapping", reader, this, this.GetItemType());
        }
        #endregion

        #region WriteXml
        /// <summary>
        /// Xml writing method
        /// </summary>
        /// <param name="writer">XmlTextWriter object</param>
        public override void WriteXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("mappings");
            foreach (Mapping mapping in this)
            {
                mapping.WriteXml(writer);
            }
            writer.WriteEndElement();
        }
        #endregion
    }
}
