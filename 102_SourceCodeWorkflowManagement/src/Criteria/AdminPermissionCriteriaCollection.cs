using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace SourceCode.Workflow.Management.Criteria
{
    /// <summary>
    /// Filter collection that round-trips through XmlSerializer, which writes public fields and
    /// properties.
    /// </summary>
    [Serializable]
    public class AdminPermissionCriteriaCollection : List<AdminPermissionCriteriaFilter>
    {
        /// <summary>
        /// Both the public field and the property are public, so XmlSerializer may write this value
        /// twice.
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
                    serializer.Serialize(writer, this);
                    serializer = null;
                    return writer.ToString();
                }
                finally
                {
                    serializer = null;
                }
            }
        }

        /// <summary>
        /// DTD processing is prohibited and no resolver is set, so the XML cannot pull in external
        /// entities or expand DTD-declared entities.
        /// </summary>
        public static AdminPermissionCriteriaCollection DeserializeQueryCollection(String QueryXML)
        {
            using (StringReader reader = new StringReader(QueryXML))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(AdminPermissionCriteriaCollection));
                try
                {
                    XmlReaderSettings settings = new XmlReaderSettings();
                    settings.DtdProcessing = DtdProcessing.Prohibit;
                    settings.XmlResolver = null;
                    using (XmlReader xmlReader = XmlReader.Create(reader, settings))
                    {
                        return (AdminPermissionCriteriaCollection)serializer.Deserialize(xmlReader);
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
