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
        /// A public field and the property read and write the same value. XmlSerializer writes only
        /// the items of a list, so the name is kept in an attribute of the root element.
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

            System.Xml.Linq.XDocument document = new System.Xml.Linq.XDocument();
            using (System.Xml.XmlWriter xmlWriter = document.CreateWriter())
                xmlSerializer.Serialize(xmlWriter, this);
            document.Root.SetAttributeValue("UserDefinedName", userDefinedName);
            document.Save(stringWriter);
            return stringWriter.ToString();
        }

        public static CriteriaCollection DeserializeQueryCollection(string QueryXML)
        {

            // Reads XML produced by SerializeQueryCollection back into a collection.
            using (System.Xml.XmlReader reader = SourceCode.Xml.XmlExtensions.CreateXmlReader(QueryXML, false))
            {
                System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(CriteriaCollection));
                reader.MoveToContent();
                string name = reader.GetAttribute("UserDefinedName");
                CriteriaCollection collection = (CriteriaCollection)xmlSerializer.Deserialize(reader);
                collection.UserDefinedName = name;
                return collection;
            }
        }
    }
}
