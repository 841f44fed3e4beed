using System;
using System.Xml;

namespace SourceCode.SmartObjects.Authoring
{
    /// <summary>
    /// A lightweight record of an existing server object, holding only its name and Guid, read from
    /// a smartobject element.
    /// </summary>
    public class CompareSmartObject
    {
        string _name;
        Guid _guid;

        #region Properties

        public string Name
        {
            get
            {
                return _name;
            }
        }

        public Guid Guid
        {
            get
            {
                return _guid;
            }
        }     

        #endregion

        #region Constructor
        /// <summary>
        /// Private constructor to prevent creation of instances
        /// </summary>
        private CompareSmartObject()
        {
        }          

        #endregion

        #region Public Methods
        /// <summary>
        /// Create instance from xml definition string.
        /// </summary>
        internal static CompareSmartObject Create(string xmlString)
        {
            CompareSmartObject smartObjectDef = new CompareSmartObject();
            smartObjectDef.FromXml(xmlString);
            return smartObjectDef;
        }

        /// <summary>
        /// Create instance from xml reader.
        /// </summary>
        internal static CompareSmartObject Create(XmlReader reader)
        {
            CompareSmartObject smartObjectDef = new CompareSmartObject();
            smartObjectDef.ReadXml(reader);
            return smartObjectDef;
        }

        #endregion

        #region  Internal/Private Methods
        /// <summary>
        /// Initializes the object instance with xml data from reader
        /// </summary>
        internal void ReadXml(XmlReader reader)
        {
            // If the element has no attributes, the name stays null and the Guid stays empty. If a
            // guid attribute is missing while others exist, the Guid constructor throws on null.
            if (reader.IsStartElement("smartobject"))
            {
                if (reader.AttributeCount > 0)
                {
                    _name = reader.GetAttribute("name", string.Empty);
                    _guid = new Guid(reader.GetAttribute("guid", string.Empty));
                }

                // Skip moves past the whole element, children included, so that the collection's
                // loop ends up on the next sibling.
                reader.Skip();
            }
            
        }

        /// <summary>
        /// Initializes the object with the content of the specified xml formatted string
        /// </summary>
        internal void FromXml(string strXml)
        {
            using (XmlReader reader = Xml.XmlExtensions.CreateXmlReader(strXml, true))
            {
                this.ReadXml(reader);
            }
        }

        #endregion
    }
}
