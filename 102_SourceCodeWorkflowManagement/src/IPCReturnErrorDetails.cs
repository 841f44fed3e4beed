/*
 * Serializable holder for an IPC return error's id, server and port.
 * ErrorLog.LoadIPCReturnErrorDetails fills it from a remote call.
 */
using System;

namespace SourceCode.Workflow.Management
{
	[Serializable]
	public class IPCReturnErrorDetails
	{
		private int _id;
		private string _server;
		private int _port;

        public int Port
        {
            get { return _port; }
            set { _port = value; }
        }
	

        public string Server
        {
            get { return _server; }
            set { _server = value; }
        }
	

        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }
	
        /// <summary>
        /// DebuggerNonUserCode makes the debugger step over this empty constructor.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        public IPCReturnErrorDetails(){}
    }
}
