/*
 * Turns a smartobjects XML string into a list of name-and-guid entries. Create makes an empty list
 * and calls FromXml, which opens a reader on the string and passes it to ReadXml. ReadXml then
 * hands each smartobject child to CompareSmartObject.Create.
 */
using System.Collections.Generic;
using System.Xml;

namespace SourceCode.SmartObjects.Authoring
{
    public class CompareSmartObjectCollection : List<CompareSmartObject>
    {
        #region Constructors

        /// <summary>
        /// Instances come only from Create.
        /// </summary>
        private CompareSmartObjectCollection()
        {
        }           

        #endregion

        #region Properties

        #endregion

        #region Public Methods
        /// <summary>
        /// Create instance from xml definition string.
        /// </summary>
        public static CompareSmartObjectCollection Create(string xmlString)
        {
            CompareSmartObjectCollection smartObjectDefinitions = new CompareSmartObjectCollection();
            smartObjectDefinitions.FromXml(xmlString);
            return smartObjectDefinitions;
        }
        #endregion  

        #region Internal/Private Methods

        /// <summary>
        /// Initializes the object instance with xml data from reader
        /// </summary>
        private void ReadXml(XmlReader reader)
        {
            if (reader.IsStartElement("smartobjects"))
            {
                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement("smartobjects");

                        // CompareSmartObject.ReadXml ends with Skip, which moves the reader to the
                        // next sibling, so each pass consumes one smartobject element; the first
                        // sibling with another name ends the loop.
                        while (reader.Name == "smartobject")
                        {
                            this.Add(CompareSmartObject.Create(reader));
                        }

                    reader.ReadEndElement();
                }
                else
                {
                    // An empty smartobjects element yields an empty list.
                    reader.Skip();
                }
            }
        }

        /// <summary>
        /// Initializes the object with the content of the specified xml formatted string
        /// </summary>
        private void FromXml(string strXml)
        {
            using (XmlReader reader = Xml.XmlExtensions.CreateXmlReader(strXml, true))
            {
                this.ReadXml(reader);
            }
        }        

        #endregion
    }
}
