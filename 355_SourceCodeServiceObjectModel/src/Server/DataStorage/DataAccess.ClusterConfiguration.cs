/*
 * Reads and rewrites the cluster configuration on a connection of its own. ClusterLayer opens a
 * connection from the registry connection string, then reads the cluster name or the cluster
 * record, adds cluster server rows, or deletes them; ClusterServer carries the name and id read
 * back. Open must run before any other ClusterLayer method, because the private connection field
 * is only assigned there.
 */
using System;
using System.Data.SqlClient;
using System.Xml.Serialization;
using SourceCode.ServiceObjectModel.Server.DataStorage.SqlAccess;
using SourceCode.ServiceObjectModel.Core.Configuration;
using System.Data;
namespace SourceCode.ServiceObjectModel.Server.DataStorage
{
	/// <summary>
	/// Class ClusterLayer.
	/// </summary>
	[Serializable()]
	public class ClusterLayer
    {
        private System.Data.SqlClient.SqlConnection _internalConn;
		public string GetClusterName()
		{
			string ClusterName = "";
			SqlDataReader dr = ClusterServersSql.Select(_internalConn, null);
			try
			{
				// Each row overwrites the result, so column 0 of the last row wins; with no rows
				// the empty string is returned.
				while(dr.Read())
				{
					ClusterName = (string)dr[0];
				}
			}
			finally
			{
				dr.Close();
			}
			return ClusterName;
		}

        public ClusterServer GetCluster()
        {
            // Returned even when the query yields no rows, leaving ClusterName null and ClusterID
            // 0; otherwise columns 1 and 5 of the last row fill it.
            ClusterServer c = new ClusterServer();

			SqlDataReader dr = ClusterSql.SelectAll(_internalConn, null);
            try
            {
                while (dr.Read())
                {
                    c.ClusterName = (string)dr[1];
                    c.ClusterID = (int)dr[5];
                }
            }
            finally
            {
                dr.Close();
            }
            return c;
        }

		public void Open()
		{
			// A new connection replaces any earlier one without closing it, so pair every Open
			// with a Close.
			this._internalConn = new System.Data.SqlClient.SqlConnection(Registry.GetSqlConnectionString());
			this._internalConn.Open();
		}

		public void Close()
		{
			// Skipped when Open never ran or the connection is already closed, so calling Close
			// more than once does no harm.
			if(this._internalConn!=null && this._internalConn.State != System.Data.ConnectionState.Closed)
			{
				this._internalConn.Close();
			}
		}

		public void AddClusterServer(string ClusterName, int ServerId, string LastModifiedBy, int ClusterID)
		{
			// The change date is the local time of the call, not a value the caller supplies.
			ClusterServersSql.Insert(ClusterName, ServerId, System.DateTime.Now, LastModifiedBy, ClusterID, _internalConn, null);
		}

		public void DeleteClusterServers()
		{
			// Takes no key; which rows go is decided entirely by ClusterServersSql.Delete.
			ClusterServersSql.Delete(_internalConn, null);
		}

	}

	/// <summary>
	/// Class ClusterServer.
	/// </summary>
	[Serializable()]
	public class ClusterServer : iNetBase
    {
        public System.Data.SqlClient.SqlConnection _internalConn;

        private string _ClusterName;
        public string ClusterName
        {
            get
            {
                return _ClusterName;
            }
            set
            {
                _ClusterName = value;
            }
        }

        private int _ClusterID;
        public int ClusterID
        {
            get
            {
                return _ClusterID;
            }
            set
            {
                _ClusterID = value;
            }
        }


    }
}
