using System.Collections.Generic;
using System.Xml;

namespace SourceCode.Runtime.Services.SmartObjects
{
    /// <summary>
    /// Collection of AssociatedProperties.
    /// </summary>
    public class AssociatedPropertyCollection : CollectionBaseXmlTextSerializable<AssociatedProperty, AssociationDefinition>, IEnumerable<IAssociatedProperty>
    {
        #region Constructors
        /// <summary>
        /// Creates a new instance of the AssociatedPropertyCollection class with a reference to the owning AssociationDefinition.
        /// </summary>
        /// <param name="associationDefinition">AssociationDefinition that owns the collection of AssociatedProperties.</param>
        internal AssociatedPropertyCollection(AssociationDefinition associationDefinition)
            : base(associationDefinition)
        {
        }

        /// <summary>
        /// Creates a new instance of the AssociatedPropertyCollection class.
        /// </summary>
        private AssociatedPropertyCollection()
            : base(null)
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
            // Reads a properties element that contains property items into this collection.
            XMLHelper.ReadCollectionXml("properties", "property", reader, this, this.GetItemType());
        }
        #endregion

        #region WriteXml
        /// <summary>
        /// Xml writing method
        /// </summary>
        /// <param name="writer">XmlTextWriter</param>
        public override void WriteXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("properties");
            foreach (AssociatedProperty associatedProperty in this)
            {
                associatedProperty.WriteXml(writer);
            }
            writer.WriteEndElement();
        }
        #endregion

        #region GetIndexByMapToName
        /// <summary>
        /// Gets the index of the item that has the mapTo name defined, otherwise -1 is returned if no matching item could be found.
        /// </summary>
        /// <param name="mapToName">MapTo name to search for.</param>
        /// <returns>Index of the item, or -1 if item was not found.</returns>
        internal int GetIndexByMapToName(string mapToName)
        {
            for (int i = 0; i < this.Count; i++)
            {
                // The comparison ignores case, and the first match wins when names repeat.
                if (string.Compare(this[i].MapTo, mapToName, true) == 0)
                {
                    return i;
                }
            }
            return -1;
        }
        #endregion

        /// <summary>
        /// Enumerates the associated properties through their interface.
        /// </summary>
        /// <returns>Enumerator of IAssociatedProperty.</returns>
        public new IEnumerator<IAssociatedProperty> GetEnumerator()
        {
            // Yields the items typed as the interface for callers of
            // IEnumerable<IAssociatedProperty>.
            foreach (var item in this.Items)
            {
                yield return item;
            }
        }

    }
}
