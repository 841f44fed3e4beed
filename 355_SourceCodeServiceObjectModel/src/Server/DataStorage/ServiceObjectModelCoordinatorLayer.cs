/*
 * Loads server records from SQL Server and hands them out as integrator collections. iNetBase
 * fills the shared ID, change date, modifier and description fields from one data reader row.
 * ServiceObjectModelCoordinatorLayer owns one SqlConnection, opened by Open with the registry
 * connection string. Each integrator collection is built on demand, given that same connection,
 * and then has its own loading method called. So Open has to run before any collection is first
 * read, and Close afterwards.
 */
using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using SourceCode.ServiceObjectModel.Core.Configuration;

namespace SourceCode.ServiceObjectModel.Server.DataStorage
{
	#region iNetBase
	/// <summary>
	/// Common baseclass for all Net objects.
	/// </summary>
	[Serializable()] 
	public class iNetBase{
		protected int _id;
		protected string _description;
		protected DateTime _changedate;
		protected string _lastModifiedBy;		
		/// <summary>
		/// Expects the reader to be positioned on a row. ID, ChangeDate and LastModifiedBy are cast
		/// directly, so those columns must hold non-null int, DateTime and string values. Only
		/// Description falls back to an empty string when it is null or DBNull.
		/// </summary>
		public void setStandardProperties(SqlDataReader dr){
			this.Id=(int)dr["ID"];
			this.ChangeDate=(DateTime)dr["ChangeDate"];
			this.LastModifiedBy=(string)(dr["LastModifiedBy"]);
			this.Description=(dr["Description"]==null || dr["Description"] is DBNull)?"":(string)(dr["Description"]);
		}
		#region Properties
		public int Id{
			get{
				return(this._id);
			}
			set{
				this._id=value;
			}
		}
		public string Description{
			get{
				return(this._description);
			}
			set{
				this._description=value;
			}
		}
		public System.DateTime ChangeDate{
			get{
				return(this._changedate);
			}
			set{
				this._changedate=value;
			}
		}
		public string LastModifiedBy{
			get{
				return(this._lastModifiedBy);
			}
			set{
				this._lastModifiedBy=value;
			}
		}
		#endregion
	}
	#endregion

	#region ServiceObjectModel Controller classes
	[Serializable()] 
	public class ServiceObjectModelCoordinatorLayer
	{
		/// <summary>
		/// Shared by every collection this layer builds; it is null until Open runs.
		/// </summary>
		private SqlConnection _internalConn;
        private ServiceObjectModelIntegratorCollection _iNetIntegrators;
        private ServiceObjectModelIntegratorCollection _ClusteredIntegrators;
        private ServiceObjectModelIntegratorCollection _UnclusteredIntegrators;
		#region Public Methods
        public ServiceObjectModelIntegrator GetServiceObjectModelServer(string Hostname){
			return this.iNetIntegrators[Hostname];
		}
		public ServiceObjectModelIntegrator GetServiceObjectModelServer(bool isLocalServer){
			// True takes the name from GetLocalHostName and false takes it from GetHostIpAndName.
			// Either way the lookup goes through the hostname indexer of iNetIntegrators, which
			// builds that collection on first use.
			string hname=(isLocalServer)? SourceCode.ServiceObjectModel.Core.Platform.Win32Api.GetLocalHostName().HostName: SourceCode.ServiceObjectModel.Core.Platform.Win32Api.GetHostIpAndName().HostName;
			return this.GetServiceObjectModelServer(hname);
		}
        public ServiceObjectModelIntegratorCollection GetClusterServiceObjectModelServers() {
			return this.ClusteredIntegrators;
		}
        public ServiceObjectModelIntegratorCollection GetUnclusterServiceObjectModelServers()
        {
			return this.UnclusteredIntegrators;
		}
		public void Open(){
			_internalConn=new SqlConnection(Registry.GetSqlConnectionString());
			_internalConn.Open();
		}
		public void Close(){
			// Casting State to int and comparing it with zero tests for ConnectionState.Closed, so
			// Close does nothing before Open or after an earlier Close.
			if(_internalConn!=null && (int)(this._internalConn.State)!=0){
				this._internalConn.Close();
			}
		}
		#endregion

		#region Accessors
        /// <summary>
        /// The three properties cache their collection. The first read fills the backing field
        /// through the matching get method, and later reads reuse it until that method is called
        /// again.
        /// </summary>
        public ServiceObjectModelIntegratorCollection iNetIntegrators {
			get{
				if(this._iNetIntegrators!=null){
					return this._iNetIntegrators;
				}else{
					return getiNetIntegrators();
				}
			}
		}
        public ServiceObjectModelIntegratorCollection ClusteredIntegrators{
			get{
				if(this._ClusteredIntegrators!=null){
					return this._ClusteredIntegrators;
				}else{
					return this.getClusterIntegrators();
				}
			}
		}
		public ServiceObjectModelIntegratorCollection UnclusteredIntegrators{
			get{
				if(this._UnclusteredIntegrators!=null){
					return this._UnclusteredIntegrators;
				}else{
					return this.getUnclusteredIntegrators();
				}
			}
		}
		/// <summary>
		/// Each of these methods builds a fresh collection and replaces the cached one. It passes
		/// the layer's current connection, which is null unless Open has run.
		/// </summary>
		public ServiceObjectModelIntegratorCollection getiNetIntegrators()
		{
            this._iNetIntegrators = new ServiceObjectModelIntegratorCollection();
			this._iNetIntegrators._internalConn=this._internalConn;
			this._iNetIntegrators.setRelation();
			return this._iNetIntegrators;
		}
		public ServiceObjectModelIntegratorCollection getClusterIntegrators()
		{
			this._ClusteredIntegrators=new ServiceObjectModelIntegratorCollection();
			this._ClusteredIntegrators._internalConn=this._internalConn;
			this._ClusteredIntegrators.getClusterServers();
			return this._ClusteredIntegrators;
		}
		public ServiceObjectModelIntegratorCollection getUnclusteredIntegrators()
		{
			this._UnclusteredIntegrators=new ServiceObjectModelIntegratorCollection();
			this._UnclusteredIntegrators._internalConn=this._internalConn;
			this._UnclusteredIntegrators.getUnassignedServers();		
			return this._UnclusteredIntegrators;
		}
		#endregion
	}
	#endregion
}
