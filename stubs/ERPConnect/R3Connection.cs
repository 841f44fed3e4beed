// Stand-in for ERPConnect's SAP connection. No SAP system can be reached from here, so Open and OpenSSO always fail
// with an ERPException naming the connection string's host; the calls that need an open connection fail the same way.
using ERPConnect.Queries;

namespace ERPConnect
{
    public class R3Connection
    {
        public R3Connection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string ConnectionString { get; set; }
        public ClientProtocol Protocol { get; set; }
        public bool MultithreadingEnvironment { get; set; }
        public bool CacheMetadata { get; set; }
        public bool Logging { get; set; }
        public string LogDir { get; set; }
        public bool IsOpen { get; private set; }

        public void Open()
        {
            throw NotReachable();
        }

        public void OpenSSO(string ticket)
        {
            throw NotReachable();
        }

        public void Close()
        {
            IsOpen = false;
        }

        public void SetAbapDebug(bool debug)
        {
        }

        public string GetSSOTicket()
        {
            throw NotReachable();
        }

        public RFCFunction CreateFunction(string name)
        {
            throw NotReachable();
        }

        public Query CreateQuery(WorkSpace workSpace, string userGroup, string queryName)
        {
            throw NotReachable();
        }

        internal CommunicationException NotReachable()
        {
            return new CommunicationException("No SAP system can be reached for the connection [" + ConnectionString + "].");
        }
    }
}
