namespace SourceCode.Workflow.Management.Criteria
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using System.IO;
    using System.Xml;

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
        /// the name.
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
                    mySerializer.Serialize(stringWriter, this);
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
                        return (ErrorLogCriteriaCollection)mySerializer.Deserialize(xmlReader);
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
