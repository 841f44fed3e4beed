using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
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
        /// list order.
        /// </summary>
        public string SerializeQueryCollection()
        {
            using (StringWriter writer = new StringWriter())
            {
                XmlSerializer serial = new XmlSerializer(typeof(ProcSetPermissionsCriteriaCollection));
                try
                {
                    serial.Serialize(writer, this);
                    return writer.ToString();
                }
                finally
                {
                    serial = null;
                }
            }
        }
        /// <summary>
        /// A null string throws ArgumentNullException from StringReader. XML that does not match
        /// this type throws InvalidOperationException from Deserialize.
        /// </summary>
        public static ProcSetPermissionsCriteriaCollection DeserializeQueryCollection(string QueryXML)
        {
            using (StringReader reader = new StringReader(QueryXML))
            {
                XmlSerializer serial = new XmlSerializer(typeof(ProcSetPermissionsCriteriaCollection));
                try
                {
                    return (ProcSetPermissionsCriteriaCollection)serial.Deserialize(reader);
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
