using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace SourceCode.Workflow.Management.Criteria
{
    /// <summary>
    /// The searchable columns of one filter kind, read from its filter XML (a serialized list of
    /// <see cref="CriteriaColumn"/>).
    /// </summary>
    [Serializable]
    public class CriteriaTable
    {
        private string tableName;
        private List<CriteriaColumn> columns;

        public CriteriaTable(string tableName, string filterXml)
        {
            this.tableName = tableName;
            using (StringReader reader = new StringReader(filterXml))
            {
                columns = (List<CriteriaColumn>)new XmlSerializer(typeof(List<CriteriaColumn>)).Deserialize(reader);
            }
        }

        public string TableName
        {
            get { return tableName; }
        }

        public List<CriteriaColumn> Columns
        {
            get { return columns; }
        }

        /// <summary>
        /// The column whose EnumValue is the number of a fields enum member, or null.
        /// </summary>
        public CriteriaColumn this[int enumValue]
        {
            get { return columns.Find(column => column.EnumValue == enumValue); }
        }

        /// <summary>
        /// The first column whose display Name or Actual name matches, ignoring case and
        /// surrounding spaces, or null.
        /// </summary>
        public CriteriaColumn this[string columnName]
        {
            get
            {
                string name = columnName.Trim();
                return columns.Find(column => string.Equals(column.Name.Trim(), name, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(column.Actual.Trim(), name, StringComparison.OrdinalIgnoreCase));
            }
        }
    }
}
