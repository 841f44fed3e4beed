/*
 * Serializable holder for the details of one IPC error: server, port, process name, connection
 * string and id, as plain get/set properties. ErrorLog.LoadIPCErrorDetails receives an instance
 * from a remote call keyed by the log's ObjectID.
 */
using System;

namespace SourceCode.Workflow.Management
{
	[Serializable]
	public class IPCErrorDetails
	{
		private string _connectionString;
		private int _id;
		/// <summary>
		/// Port is a plain int with no range check.
		/// </summary>
		private int _port;
		private string _process;
		private string _server;

        public string Server
        {
            get { return _server; }
            set { _server = value; }
        }
	

        public string Process
        {
            get { return _process; }
            set { _process = value; }
        }
	

        public int Port
        {
            get { return _port; }
            set { _port = value; }
        }
	

        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }
	

        public string ConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value; }
        }
	public IPCErrorDetails()
	{
	}
	}
}
