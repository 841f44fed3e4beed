namespace SourceCode.Workflow.Management.Criteria
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using System.IO;
    using System.Xml;
    using System.Xml.Linq;

    /// <summary>
    /// Class is generic List {...}, WHICH MEANS that all generic list methods are available here...
    /// </summary>
    /// <remarks>
    /// Reference http://msdn2.microsoft.com/en-us/library/6sh2ey19.aspx for List<T> Documentation
    /// </remarks>
    [Serializable()]
    public class ErrorLogCriteriaCollection : List<ErrorLogCriteriaFilter>
    {
        /// <summary>
        /// Held as both a public field and a property over that field, so either can be used to set
        /// the name. XmlSerializer writes only the items of a list, so the name is kept in an
        /// attribute of the root element.
        /// </summary>
        public string userDefinedName = null;
        public string UserDefinedName
        {
            get { return this.userDefinedName; }
            set { this.userDefinedName = value; }
        }

        /// <summary>
        /// Writes the list's filters to an XML string using XmlSerializer.
        /// </summary>
        public string SerializeQueryCollection()
        {
            using (StringWriter stringWriter = new StringWriter())
            {
                XmlSerializer mySerializer;
                try
                {
                    mySerializer = new XmlSerializer(typeof(ErrorLogCriteriaCollection));
                    XDocument document = new XDocument();
                    using (XmlWriter xmlWriter = document.CreateWriter())
                        mySerializer.Serialize(xmlWriter, this);
                    document.Root.SetAttributeValue("UserDefinedName", userDefinedName);
                    document.Save(stringWriter);
                    return stringWriter.ToString();
                }
                finally
                {
                    mySerializer = null;
                }
            }
        }

        /// <summary>
        /// Rebuilds a collection from XML made by SerializeQueryCollection. A null string throws
        /// when the reader is created.
        /// </summary>
        public static ErrorLogCriteriaCollection DeserializeQueryCollection(string QueryXML)
        {
            using (StringReader stringReader = new StringReader(QueryXML))
            {
                XmlSerializer mySerializer;
                try
                {
                    mySerializer = new XmlSerializer(typeof(ErrorLogCriteriaCollection));
                    XmlReaderSettings settings = new XmlReaderSettings();
                    // Any document with a DTD is rejected, and no external resources are resolved,
                    // so the input cannot pull in entities or outside files while being read.
                    settings.DtdProcessing = DtdProcessing.Prohibit;
                    settings.XmlResolver = null;
                    using (XmlReader xmlReader = XmlReader.Create(stringReader, settings))
                    {
                        xmlReader.MoveToContent();
                        string name = xmlReader.GetAttribute("UserDefinedName");
                        ErrorLogCriteriaCollection collection = (ErrorLogCriteriaCollection)mySerializer.Deserialize(xmlReader);
                        collection.UserDefinedName = name;
                        return collection;
                    }
                }
                finally
                {
                    mySerializer = null;
                }
            }
        }
    }

}
