using System;
using System.Collections.Generic;
using System.IO;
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
        /// Writes the list's items to an XML string with a new XmlSerializer on each call.
        /// </summary>
        public string SerializeQueryCollection()
        {
			using(StringWriter writer = new StringWriter())
			{
				XmlSerializer serializer = new XmlSerializer(typeof(WorklistCriteriaCollection));
				try
				{
					serializer.Serialize(writer, this);
					return writer.ToString();
				}
				finally
				{
                    serializer = null;
				}
			}
        }
        /// <summary>
        /// Reads a collection back from XML produced by SerializeQueryCollection. XmlSerializer
        /// throws InvalidOperationException on XML it cannot read, and a null string throws in the
        /// StringReader constructor.
        /// </summary>
        public static WorklistCriteriaCollection DeserializeQueryCollection(string QueryXML)
        {
			using(StringReader reader = new StringReader(QueryXML))
			{
				XmlSerializer serializer = new XmlSerializer(typeof(WorklistCriteriaCollection));
				try
				{
                    return (WorklistCriteriaCollection)serializer.Deserialize(reader);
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
