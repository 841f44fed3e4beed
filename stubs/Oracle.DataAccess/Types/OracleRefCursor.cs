// Stand-in: a cursor a procedure hands back, read as its rows.
namespace Oracle.DataAccess.Types
{
    using System.Data;
    using Oracle.DataAccess.Client;

    public sealed class OracleRefCursor
    {
        readonly DataTable _rows;

        public OracleRefCursor(DataTable rows)
        {
            _rows = rows;
        }

        public OracleDataReader GetDataReader()
        {
            return new OracleDataReader(_rows);
        }
    }
}
