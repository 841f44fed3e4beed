using System.Xml;
using System.Collections.ObjectModel;

namespace SourceCode.Runtime.Services.SmartObjects
{
    /// <summary>
    /// Collection of ExtendObjectMethodIndicators.
    /// </summary>
    public class MethodIndicatorCollection : CollectionBaseXmlTextSerializable<MethodIndicator, ExtendObjectMethod>
    {
        #region Constructors
        /// <summary>
        /// Creates a new instance of the MethodIndicatorCollection class with a reference to the owning Method.
        /// </summary>
        /// <param name="extendObjectMethod">ExtendObjectMethod that owns the collection of ExtendObjectMethodIndicators.</param>
        internal MethodIndicatorCollection(ExtendObjectMethod extendObjectMethod)
            : base(extendObjectMethod)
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
            if (!reader.IsEmptyElement)
            {
                // Reads indicators until the reader reaches the end of the enclosing methoddata
                // element. The indicators have no wrapper element of their own.
                while (reader.Name != "methoddata")
                {
                    MethodIndicator methodIndicator = new MethodIndicator();
                    this.Add(methodIndicator);
                    methodIndicator.ReadXml(reader);
                    // IsStartElement moves the reader past whitespace, so the loop condition sees
                    // the next element name.
                    reader.IsStartElement(); //skip white spaces
                }
            }
            else
            {
                reader.Skip();
            }
        }
        #endregion

        #region WriteXml
        /// <summary>
        /// Xml writing method
        /// </summary>
        /// <param name="writer">XmlTextWriter object</param>
        public override void WriteXml(XmlTextWriter writer)
        {
            //Serializing Collectionbase Item does not return a collection i.e. collection name is not displayed
            for (int i = 0; i < this.Count; i++)
            {
                // Items are written with no enclosing element, matching the unwrapped layout the
                // reader expects.
                this[i].WriteXml(writer);
            }
        }
        #endregion
    }
}
