/*
 * Turns a list of admin permission filters into an XML string and back, carrying the user-defined
 * name as an attribute on the root element. SerializeQueryCollection serializes the items into an
 * XDocument first and only then adds the attribute. DeserializeQueryCollection reads that
 * attribute before it hands the same reader to XmlSerializer. The attribute name "UserDefinedName"
 * must match in both methods, or the name is lost on the way back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace SourceCode.Workflow.Management.Criteria
{
    /// <summary>
    /// Filter collection that round-trips through XmlSerializer, which writes only the items of a
    /// list, so the user-defined name goes in an attribute of the root element.
    /// </summary>
    [Serializable]
    public class AdminPermissionCriteriaCollection : List<AdminPermissionCriteriaFilter>
    {
        /// <summary>
        /// Written to XML only as the root's UserDefinedName attribute by the two methods below.
        /// </summary>
        public string userDefinedName;

        public string UserDefinedName
        {
            get { return userDefinedName; }
            set { userDefinedName = value; }
        }

        public string SerializeQueryCollection()
        {
            using (StringWriter writer = new StringWriter())
            {
                XmlSerializer serializer = new XmlSerializer(typeof(AdminPermissionCriteriaCollection));
                try
                {
                    XDocument document = new XDocument();
                    using (XmlWriter xmlWriter = document.CreateWriter())
                        serializer.Serialize(xmlWriter, this);
                    // Set after Serialize because the root element exists only from then on; a
                    // null name removes the attribute, so a null name comes back as null.
                    document.Root.SetAttributeValue("UserDefinedName", userDefinedName);
                    document.Save(writer);
                    serializer = null;
                    return writer.ToString();
                }
                finally
                {
                    serializer = null;
                }
            }
        }

        public static AdminPermissionCriteriaCollection DeserializeQueryCollection(String QueryXML)
        {
            using (StringReader reader = new StringReader(QueryXML))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(AdminPermissionCriteriaCollection));
                try
                {
                    XmlReaderSettings settings = new XmlReaderSettings();
                    // Prohibit makes any DOCTYPE in the input fail with an XmlException, and the
                    // null resolver keeps external resources from being fetched.
                    settings.DtdProcessing = DtdProcessing.Prohibit;
                    settings.XmlResolver = null;
                    using (XmlReader xmlReader = XmlReader.Create(reader, settings))
                    {
                        // Positions the reader on the root element so its attribute can be read;
                        // this must happen before Deserialize, which consumes that element.
                        xmlReader.MoveToContent();
                        string name = xmlReader.GetAttribute("UserDefinedName");
                        AdminPermissionCriteriaCollection collection = (AdminPermissionCriteriaCollection)serializer.Deserialize(xmlReader);
                        // Restored by hand because XmlSerializer does not fill it; a missing
                        // attribute gives null here.
                        collection.UserDefinedName = name;
                        return collection;
                    }
                }
                finally
                {
                    serializer = null;
                }
            }
        }
    }
}
