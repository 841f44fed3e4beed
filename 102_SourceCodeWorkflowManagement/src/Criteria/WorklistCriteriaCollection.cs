/*
 * Holds a named list of worklist criteria filters and round-trips it through XML. The name travels
 * as a UserDefinedName attribute on the root element, because XmlSerializer writes a List-derived
 * type as its items only. SerializeQueryCollection writes that attribute, and
 * DeserializeQueryCollection reads it back before deserializing the items.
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
    /// Serializable List of AbstractFilter objects
    /// </summary>
    [Serializable]
    public class WorklistCriteriaCollection : List<WorklistCriteriaFilter>
    {
        #region private variables
        /// <summary>
        /// XmlSerializer does not write this field for a List-derived type, so it is carried as the
        /// root attribute instead.
        /// </summary>
        public string userDefinedName;
        #endregion

        #region Public Properties
        public string UserDefinedName
        {
            get { return this.userDefinedName; }
            set { this.userDefinedName = value; } 
        }
        #endregion

        #region Serialization Methods

        /// <summary>
        /// Writes the list's items to an XML string with a new XmlSerializer on each call. The
        /// serializer writes only the items, so the user-defined name goes in a root attribute.
        /// </summary>
        public string SerializeQueryCollection()
        {
			using(StringWriter writer = new StringWriter())
			{
				XmlSerializer serializer = new XmlSerializer(typeof(WorklistCriteriaCollection));
				try
				{
					XDocument document = new XDocument();
					using (XmlWriter xmlWriter = document.CreateWriter())
						serializer.Serialize(xmlWriter, this);
					// Root exists at this point because Serialize has written the list element.
					document.Root.SetAttributeValue("UserDefinedName", userDefinedName);
					document.Save(writer);
					return writer.ToString();
				}
				finally
				{
                    serializer = null;
				}
			}
        }
        /// <summary>
        /// Reads the root's UserDefinedName attribute before Deserialize consumes the element; when
        /// the attribute is missing, the name is left null.
        /// </summary>
        public static WorklistCriteriaCollection DeserializeQueryCollection(string QueryXML)
        {
			using(StringReader reader = new StringReader(QueryXML))
			{
				XmlSerializer serializer = new XmlSerializer(typeof(WorklistCriteriaCollection));
				try
				{
                    using (XmlReader xmlReader = XmlReader.Create(reader))
                    {
                        // MoveToContent skips the XML declaration so that GetAttribute reads from
                        // the root element.
                        xmlReader.MoveToContent();
                        string name = xmlReader.GetAttribute("UserDefinedName");
                        WorklistCriteriaCollection collection = (WorklistCriteriaCollection)serializer.Deserialize(xmlReader);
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

        #endregion
    }
}
