// Stand-in for an ERPConnect SAP query: it runs on the SAP system only, so Execute fails like the connection does.
using System.Data;

namespace ERPConnect.Queries
{
    public class Query
    {
        private readonly R3Connection _connection;
        private readonly QuerySelectionParameterCollection _selectionParameters = new QuerySelectionParameterCollection();

        internal Query(R3Connection connection)
        {
            _connection = connection;
        }

        public string Variant { get; set; }
        public int MaxRows { get; set; }
        public QuerySelectionParameterCollection SelectionParameters { get { return _selectionParameters; } }
        public DataTable Result { get; private set; }

        public void Execute()
        {
            throw _connection.NotReachable();
        }
    }
}
