/*
 * Builds an ordered list of identities: the user first, not flagged as a group, then each
 * container FQN flagged as a group, then a final "Everyone" group. The list is exposed in three
 * forms: a DataTable, a structured SqlParameter, or object-array rows through the base class's
 * enumerator. AsTable and GetEnumerator emit the same two values in the same order (FQN, then
 * IsGroup), matching the schema from GetRepresentativeTable.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace SourceCode.SmartObjects.Services.WorkflowReporting.ReportsV2
{
    public class IdentitiesTable : SourceCode.Data.DbArrayValue
    {
        class IdentityItem
        {
            public string FQN { get; set; }
            public bool IsGroup { get; set; }
        }

        internal const string DATA_TABLE_TYPE_NAME = "ServerLog.IdentitiesTable";

        private List<IdentityItem> _values;

        /// <summary>
        /// A null containerFqns yields only the user row and "Everyone". Duplicates are kept. For
        /// example, user "u1" with groups ["g1"] gives three rows: (u1,false), (g1,true),
        /// (Everyone,true).
        /// </summary>
        public IdentitiesTable(string userFqn, IEnumerable<string> containerFqns)
        {
            _values = new List<IdentityItem>();

            _values.Add(new IdentityItem() { FQN = userFqn, IsGroup = false });

            if (containerFqns != null)
            {
                foreach (string containerFqn in containerFqns)
                {
                    _values.Add(new IdentityItem() { FQN = containerFqn, IsGroup = true });
                }
            }

            // Appended last on every construction, even when containerFqns already contains
            // "Everyone".
            _values.Add(new IdentityItem() { FQN = "Everyone", IsGroup = true });
        }

        public DataTable AsTable()
        {
            var table = GetRepresentativeTable();

            foreach (var item in _values)
            {
                var row = table.NewRow();
                row["FQN"] = item.FQN;
                row["IsGroup"] = item.IsGroup;
                table.Rows.Add(row);
            }

            return table;
        }

        public System.Data.SqlClient.SqlParameter AsParameter(string parameterName = "@Identities")
        {
            // The TypeName must match a table type on the SQL Server side. AsTable builds a fresh
            // table on each call.
            return new System.Data.SqlClient.SqlParameter(parameterName, AsTable()) { SqlDbType = System.Data.SqlDbType.Structured, TypeName = DATA_TABLE_TYPE_NAME };
        }

        public override IEnumerator<object[]> GetEnumerator()
        {
            return _values.Select(item => new object[] { item.FQN, item.IsGroup }).GetEnumerator();
        }

        protected override DataTable GetRepresentativeTable()
        {
            // These column names are the ones AsTable writes to, so renaming one here breaks
            // AsTable.
            return new DataTable() { Columns = { { "FQN", typeof(string) }, { "IsGroup", typeof(bool) } } };
        }

        protected override string SubType
        {
            get { return DATA_TABLE_TYPE_NAME; }
        }
    }
}
