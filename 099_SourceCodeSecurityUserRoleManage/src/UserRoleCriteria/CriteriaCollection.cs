using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;

namespace SourceCode.Security.UserRoleManager.Management.UserRoleCriteria
{
    /// <summary>
    /// Gets / Sets a List of  <see cref="CriteriaFilter" />
    /// </summary>
    [Serializable]
    public class CriteriaCollection : List<CriteriaFilter>
    {
        /// <summary>
        /// A public field and the property read and write the same value.
        /// </summary>
        public string userDefinedName;

        public string UserDefinedName
        {
            get { return userDefinedName; }
            set { userDefinedName = value; }
        }
        /// <summary>
        /// Serializes the collection of criteria filters with XmlSerializer.
        /// </summary>
        public string SerializeQueryCollection()
        {
            System.IO.StringWriter stringWriter = new System.IO.StringWriter();
            System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(CriteriaCollection));

            xmlSerializer.Serialize(stringWriter, this);
            return stringWriter.ToString();
        }

        public static CriteriaCollection DeserializeQueryCollection(string QueryXML)
        {

            // Reads XML produced by SerializeQueryCollection back into a collection.
            using (System.Xml.XmlReader reader = SourceCode.Xml.XmlExtensions.CreateXmlReader(QueryXML, false))
            {
                System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(CriteriaCollection));
                return (CriteriaCollection)xmlSerializer.Deserialize(reader);
            }
        }
    }
}
