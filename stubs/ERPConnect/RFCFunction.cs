// Stand-in for an ERPConnect RFC function: its import, export and table parameters by name.
namespace ERPConnect
{
    public class RFCFunction
    {
        private readonly R3Connection _connection;

        internal RFCFunction(R3Connection connection)
        {
            _connection = connection;
            Exports = new RFCParameterList();
            Imports = new RFCParameterList();
            Tables = new RFCTableList();
        }

        public RFCParameterList Exports { get; private set; }
        public RFCParameterList Imports { get; private set; }
        public RFCTableList Tables { get; private set; }

        public void Execute()
        {
            throw _connection.NotReachable();
        }
    }
}
