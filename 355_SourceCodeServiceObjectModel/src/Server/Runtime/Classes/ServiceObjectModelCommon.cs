/*
 * Carries what a backend needs to reach its destination: the destination parameter list, a login
 * ticket, the calling module name and the inherited remoting connection data.
 * SetRemotingConnection fills these in one step. GetConnectorPath also reads the local server's
 * framework configuration through a coordinator layer and can rewrite the CONNECTORPATH entry.
 * DestinationProxyparam holds a string name, type and value, and ProxyParameterList finds entries
 * by name.
 */
using System;
using System.Collections;
using SourceCode.ServiceObjectModel.Server.Repository.Information;
using SourceCode.ServiceObjectModel.Server.DataStorage;
using Connector = SourceCode.ServiceObjectModel.Server.DataStorage.Connector;

namespace SourceCode.ServiceObjectModel.Server.Runtime.Classes
{
    /// <summary>
    /// Carries the destination settings, the login ticket and the
    /// remoting connection information that are passed to a backend.
    /// </summary>
	[Serializable()] 
    public class BackendConnectionInformation : RemotingConnection
    {
		#region Variabless
		ProxyParameterList _ConnectionSettings;
		string _Loginticket;
		private string _CallingModuleName;
		private string _DestinationName;
		#endregion

		#region Properties
		public string GetModuleName(){
			return _CallingModuleName;
		}
		public string GetDestinationName(){
			return _DestinationName;
		}
		public ProxyParameterList GetConnectionSettings(){
			return _ConnectionSettings;
		}
		public string GetLoginticket(){
			// Returns an empty string instead of null when no ticket was set.
			if(_Loginticket!=null){
				return _Loginticket;
			}else{
				return "";
			}
		}
		public string GetConnectorPath(){
			// Without settings it returns an empty string without touching the database.
			if(_ConnectionSettings==null){
				return "";
			}
			// Each call opens and closes its own coordinator layer connection. Among the local
			// server's connectors, the last one whose file name equals
			// sourcecode.serviceobjectmodel.erp.connect.dll, ignoring case, and whose file exists
			// is chosen. A match overwrites the CONNECTORPATH value inside the shared settings
			// list; otherwise the stored value is kept.
			DestinationProxyparam ConnectionPathParam=_ConnectionSettings["CONNECTORPATH"];
			ServiceObjectModelCoordinatorLayer myLayer=new ServiceObjectModelCoordinatorLayer();
			try{
				myLayer.Open();
				ServiceObjectModelIntegrator myIntegrator=myLayer.GetServiceObjectModelServer(true);
				string newConnectorPath="";
				foreach(Connector aCon in myIntegrator.FrameworkConfig.Connectors){
					if(System.IO.Path.GetFileName(aCon.Path).ToLower()=="sourcecode.serviceobjectmodel.erp.connect.dll" && System.IO.File.Exists(aCon.Path)){
						newConnectorPath=aCon.Path;
					}				
				}
				if(ConnectionPathParam!=null){
					ConnectionPathParam.Value=(newConnectorPath.Length==0)? ConnectionPathParam.Value: newConnectorPath;
				}
			}finally{
				myLayer.Close();
			}
			if(ConnectionPathParam!=null){
				return ConnectionPathParam.Value;
			}else{
				return "";
			}
		}
		#endregion

		#region Constructor
        public BackendConnectionInformation()
        {
        }

		public void SetRemotingConnection(ProxyParameterList DestinationSettings,
										  RemotingConnection _connectionInformation,
										  string Loginticket,
										  string Modulename){
			_CallingModuleName=Modulename;
			DestinationProxyparam DestinationNodeParam=DestinationSettings["DESTINATIONNAME"];
			// The DESTINATIONNAME lookup ignores case and surrounding spaces, and a missing entry
			// gives the name <unknown>. DestinationSettings must not be null, since the indexer is
			// called on it.
			_DestinationName=(DestinationNodeParam==null)? "<unknown>":DestinationNodeParam.Value;
			_ConnectionSettings=DestinationSettings;
			_Loginticket=Loginticket;
			this.CopyFrom(_connectionInformation);
		}
		#endregion
    }

    /// <summary>
    /// This class keeps the name and the datatype of a value
    /// </summary>
    [Serializable()]
	public class DestinationProxyparam 
    {
		private string _name;
		private string _datatype;
		private string _value;

		#region Properties
		public string Name{
			get{
				return _name;
			}
			set{
				_name=value;
			}
		}
		public string Datatype{
			get{
				return _datatype;
			}
			set{
				_datatype=value;
			}
		}
		public string Value{
			get{
				return _value;
			}
			set{
				_value=value;
			}
		}
		#endregion

		#region Constructor
		public DestinationProxyparam(){
		}
		public DestinationProxyparam(string Name, string Datatype, string Value){
			this.Name=Name;
			this.Datatype=Datatype;
			this.Value=Value;
		}
		#endregion
    }

	/// <summary>
	/// This Class represents a List of DestinationProxyparams which can be accessed by Name
	/// </summary>
    [Serializable()]
	public class ProxyParameterList : ArrayList 
    {
		/// <summary>
		/// A linear search comparing trimmed, lower-cased names, so " DestinationName" finds
		/// DESTINATIONNAME. The first match wins, and null means no entry has that name. Every item
		/// must be a DestinationProxyparam with a non-null Name, because the loop casts and trims
		/// each one.
		/// </summary>
		public DestinationProxyparam this[string paramname]{
			get{
				foreach(DestinationProxyparam aProxyParameter in this){
					if(aProxyParameter.Name.Trim().ToLower()==paramname.Trim().ToLower()){
						return aProxyParameter;
					}
				}
				return null;
			}
		}
    }
}
