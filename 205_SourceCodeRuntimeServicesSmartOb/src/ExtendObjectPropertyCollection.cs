using System.Xml;

namespace SourceCode.Runtime.Services.SmartObjects
{
    /// <summary>
    /// Collection of Properties.
    /// </summary>
    public class ExtendObjectPropertyCollection : CollectionBaseXmlTextSerializable<ExtendObjectProperty, ExtendObject>
    {
        #region Constructors
        /// <summary>
        /// Creates a new instance of the ExtendObjectPropertyCollection class with a reference to the owning ExtendObject.
        /// </summary>
        /// <param name="extendObject">ExtendObject that owns the collection of ExtendObjectProperties.</param>
        internal ExtendObjectPropertyCollection(ExtendObject extendObject)
            : base(extendObject)
        {
        }
        #endregion

        #region Methods

        #region ReadXml
        /// <summary>
        /// Xml reading method
        /// </summary>
        /// <param name="reader">XmlTextReader object</param>
        public override void ReadXml(XmlTextReader reader)
        {
            // Items are stored as propertydata elements inside a properties element.
            XMLHelper.ReadCollectionXml("properties", "propertydata", reader, this, this.GetItemType());
        }
        #endregion

        #region WriteXml
        /// <summary>
        /// Xml writing method.
        /// </summary>
        /// <param name="writer">XmlTextWriter object</param>
        public override void WriteXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("properties");
            foreach (ExtendObjectProperty Property in this)
            {
                Property.WriteXml(writer);
            }
            writer.WriteEndElement();
        }
        #endregion

        #endregion
    }
}
