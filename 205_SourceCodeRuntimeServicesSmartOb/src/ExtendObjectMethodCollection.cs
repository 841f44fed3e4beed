using System;
using System.Xml;

namespace SourceCode.Runtime.Services.SmartObjects
{
    /// <summary>
    /// Collection of Methods.
    /// </summary>
    public class ExtendObjectMethodCollection : CollectionBaseXmlTextSerializable<ExtendObjectMethod, ExtendObject>
    {
        #region Constructors
        /// <summary>
        /// Creates a new instance of the ExtendObjectMethodCollection class with a reference to the owning ServiceObject.
        /// </summary>
        /// <param name="extendObject">ExtendObject that owns the collection of ExtedObjectMethods.</param>
        internal ExtendObjectMethodCollection(ExtendObject extendObject)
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
            // Methods are stored as methoddata elements, so they do not clash with other method
            // tags.
            XMLHelper.ReadCollectionXml("methods", "methoddata", reader, this, this.GetItemType());
        }
        #endregion

        #region WriteXml
        /// <summary>
        /// Xml writing method.
        /// </summary>
        /// <param name="writer">XmlTextWriter object</param>
        public override void WriteXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("methods");
            foreach (ExtendObjectMethod method in this)
            {
                method.WriteXml(writer);
            }
            writer.WriteEndElement();
        }
        #endregion

        #region GetMethodByType
        /// <summary>
        /// Gets the method based on the type passed in.
        /// </summary>
        /// <param name="methodType">MethodDefinitionType to find method on.</param>
        /// <returns>Method with the matching name. Null if no method is found.</returns>
        internal ExtendObjectMethod GetMethodByType(MethodDefinitionType methodType)
        {
            for (int i = 0; i < this.Count; i++)
            {
                // The first method of the given type is returned. Null means that none has that
                // type.
                if (this[i].Type == methodType)
                    return this[i];
            }

            return null;
        }
        #endregion

        #endregion
    }
}
