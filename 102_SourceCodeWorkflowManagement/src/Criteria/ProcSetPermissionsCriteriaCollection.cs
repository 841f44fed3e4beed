/*
 * Holds a named list of permission criteria filters and round-trips it through XML. XmlSerializer
 * writes and reads only the list items, so the user-defined name travels separately as a
 * UserDefinedName attribute on the root element. SerializeQueryCollection adds that attribute
 * after serializing. DeserializeQueryCollection reads it from the root before handing the same
 * reader to the serializer, so text produced by one method is the input the other expects.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.IO;


namespace SourceCode.Workflow.Management.Criteria
{
    #region ProcSetPermissionsCriteriaCollection
    [System.Serializable]
    public class ProcSetPermissionsCriteriaCollection : List<ProcSetPermissionsCriteriaFilter>
    {
        #region Name

        public string userDefinedName;
        public string UserDefinedName
        {
            get { return userDefinedName; }
            set { userDefinedName = value; }
        }

        /// <summary>
        /// A new XmlSerializer is built on each call. The result is the XML text of the filters in
        /// list order, with the user-defined name as an attribute of the root element, since
        /// XmlSerializer writes only the items of a list.
        /// </summary>
        public string SerializeQueryCollection()
        {
            using (StringWriter writer = new StringWriter())
            {
                XmlSerializer serial = new XmlSerializer(typeof(ProcSetPermissionsCriteriaCollection));
                try
                {
                    XDocument document = new XDocument();
                    using (XmlWriter xmlWriter = document.CreateWriter())
                        serial.Serialize(xmlWriter, this);
                    // SetAttributeValue with a null value removes the attribute, so an unnamed
                    // collection is written with no UserDefinedName attribute and reads back with
                    // a null name.
                    document.Root.SetAttributeValue("UserDefinedName", userDefinedName);
                    document.Save(writer);
                    return writer.ToString();
                }
                finally
                {
                    serial = null;
                }
            }
        }
        public static ProcSetPermissionsCriteriaCollection DeserializeQueryCollection(string QueryXML)
        {
            using (StringReader reader = new StringReader(QueryXML))
            {
                XmlSerializer serial = new XmlSerializer(typeof(ProcSetPermissionsCriteriaCollection));
                try
                {
                    using (XmlReader xmlReader = XmlReader.Create(reader))
                    {
                        // MoveToContent skips the XML declaration and whitespace and stops on the
                        // root element, where GetAttribute finds the name; GetAttribute returns
                        // null if the attribute is absent.
                        xmlReader.MoveToContent();
                        string name = xmlReader.GetAttribute("UserDefinedName");
                        // The reader is still positioned on the root, which is where Deserialize
                        // expects to start.
                        ProcSetPermissionsCriteriaCollection collection = (ProcSetPermissionsCriteriaCollection)serial.Deserialize(xmlReader);
                        collection.UserDefinedName = name;
                        return collection;
                    }
                }
                finally
                {
                    serial = null;
                }
            }
        }

        #endregion
    }

    #endregion
}
