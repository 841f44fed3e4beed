using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace SourceCode.WorkSpace.Web.Filtering
{
    /// <summary>
    /// The columns of one list grid, read from the filter XML (a serialized list of
    /// <see cref="CriteriaColumn"/>) that the server's client library ships as the resource named
    /// by its assembly name.
    /// </summary>
    [Serializable]
    public class CriteriaTable
    {
        private static readonly XmlSerializer serializer =
            new XmlSerializer(typeof(List<CriteriaColumn>), new XmlRootAttribute("ArrayOfCriteriaColumn"));

        public CriteriaTable(string tableName, string resourceName, string filterXml)
            : this(tableName, resourceName, new StringReader(filterXml))
        {
        }

        public CriteriaTable(string tableName, string resourceName, Stream filterXml)
            : this(tableName, resourceName, new StreamReader(filterXml))
        {
        }

        private CriteriaTable(string tableName, string resourceName, TextReader reader)
        {
            TableName = tableName;
            using (reader)
            {
                Columns = (List<CriteriaColumn>)serializer.Deserialize(reader);
            }
        }

        public string TableName { get; private set; }

        public List<CriteriaColumn> Columns { get; private set; }
    }
}
