/*
 * Keeps one service object's connection state across remoting: the backend connection information,
 * a communication interface resolved from its connector path, an optional independent login
 * ticket, and a per-instance id. SetClientRemotingConnection asks the component repository for
 * destination settings, keyed by the class name and an optional method name, then updates the
 * connection information. It only resolves a new communication interface when none exists yet or
 * the connector path has changed. Commit, rollback, debug, XML and SSO calls go to the server
 * instance obtained from that interface, and return false or null or do nothing until a connection
 * has been set.
 */
namespace SourceCode.ServiceObjectModel.Core.Remoting.Interfaces
{
	#region using ...

	using System;
	using System.Reflection;
	using System.Runtime.Remoting.Lifetime;

	using SourceCode.ServiceObjectModel.Core;
	using SourceCode.ServiceObjectModel.Client.Runtime;
	using SourceCode.ServiceObjectModel.Server.Runtime.Backend;
	using SourceCode.ServiceObjectModel.Server.Runtime.Classes;

  using SourceCode.ServiceObjectModel.Server.Repository;
  using SourceCode.ServiceObjectModel.Server.Repository.Information;

  using SourceCode.ServiceObjectModel.Core.Configuration;

	#endregion using ...

	/// <summary>
	/// Base class for items returned by the GetServiceItem method.
	/// </summary>
	[Serializable()]
	public class ServiceItem : MarshalByRefObject, IServiceItem
	{
    #region private variables

    /// <summary>
    /// Null until SetClientRemotingConnection succeeds; every delegating method checks it, except
    /// ServiceObjectModelAsyncInvoke.
    /// </summary>
    private ICommunicationInterface _communicationInterface = null;
		private	BackendConnectionInformation _communicationInformation = new BackendConnectionInformation();  
    /// <summary>
    /// When set through SetLoginticket, this replaces the ticket passed to
    /// SetClientRemotingConnection. ReleaseLoginticket clears it.
    /// </summary>
    private string _independentLoginticket;

    /// <summary>
    /// Generated once when the instance is created, so each instance, including those from
    /// CreateNewInstance, gets its own id.
    /// </summary>
    private string _uniqueId = Guid.NewGuid().ToString();
		/// <summary>
		/// Chooses the lease behavior in InitializeLifetimeService.
		/// </summary>
		private	bool _isServerInstance = false;

	  private string[] _excludedParameters;
    #endregion private variables

    #region constructors and destructors

    public ServiceItem(){}
		public ServiceItem(bool isServerInstance)
		{
			_isServerInstance = isServerInstance;
		}

		~ServiceItem() { }
		#endregion constructors and destructors
		#region Interface IServiceItem

		/// <summary>
		/// Returns the object that will be used by the 
		/// ComponentDesigners for communication through the 
		/// Backend layer.
		/// This method will most likely be of no use to 
		/// developers creating new ComponentDesigners.
		/// </summary>
		public ICommunicationInterface GetCommunicationInterface()
		{
			return _communicationInterface;
		}

		public BackendConnectionInformation GetCommunicationInformation()
		{
			return _communicationInformation;
		}
		/// <summary>
		/// Create a new copy of this Serviceobject.
		/// </summary>
		/// <returns>The new instance</returns>
		public IServiceItem CreateNewInstance()
		{
			// Uses the parameterless constructor of the runtime type, so the copy is a client
			// instance with no connection, ticket or excluded parameters.
			return (IServiceItem)Activator.CreateInstance(this.GetType());
		}

    public RemotingConnection GetClientRemotingConnection()
    {
      // Returns the same object as GetCommunicationInformation.
      return _communicationInformation;
    }

    public void SetClientRemotingConnection(RemotingConnection rc, string Loginticket)
    {
      SetClientRemotingConnection(rc, Loginticket, null);
    }
    public void SetClientRemotingConnection(string Methodname)
    {
      // Reconnects with the current connection and ticket, passing a method name so the repository
      // can return settings for that method.
      SetClientRemotingConnection(_communicationInformation, _communicationInformation.GetLoginticket(), Methodname);
    }
    private void SetClientRemotingConnection(RemotingConnection rc, string Loginticket, string MethodName)
    {
      ServiceObjectModelComponentRepository CompR = new ServiceObjectModelComponentRepository();
      string Classname = this.GetType().ToString();
      if (Classname.IndexOf("Remote") > -1)
      {
        // Keeps only the text after the last "Remote" in the full type name; for example,
        // "Sample.RemoteCustomer" becomes "Customer". A name without "Remote" is used in full,
        // namespace included.
        Classname = Classname.Substring(Classname.LastIndexOf("Remote") + 6);
      }
      SourceCode.ServiceObjectModel.Server.Runtime.Classes.ProxyParameterList pl = CompR.GetDestinationSettings(Classname, MethodName, rc);
      if (pl != null)
      {
        string oldCP = _communicationInformation.GetConnectorPath();
        // The independent ticket, when present, wins over the ticket given by the caller.
        _communicationInformation.SetRemotingConnection(pl, rc, (_independentLoginticket == null) ? Loginticket : _independentLoginticket, Classname);
        string newCP = _communicationInformation.GetConnectorPath();
        // EqualPaths compares the absolute paths without case and returns false for unparsable
        // paths, so an unparsable path always fetches a new interface.
        if ((_communicationInterface == null) || (!Check.EqualPaths(oldCP, newCP)))
          _communicationInterface = ProxyAssemblies.GetCommunicationInterface(newCP);
      }
      else
        throw new Exception("The Destination Settings could not be established from the ServiceObjectModel Coordinator at " + rc.RemoteHost);
    }

    #endregion


    public string GetUniqueIdentifier()
		{
      return _uniqueId;
    }

    public void SetLoginticket(string Loginticket)
    {
      _independentLoginticket = Loginticket;
    }
    public void ReleaseLoginticket()
    {
      _independentLoginticket = null;
    }

		public override object InitializeLifetimeService()
		{
			// A null lease keeps a server instance alive for as long as its application domain
			// lives.
			if (_isServerInstance)
			{
				return null;
			}
			else
			{
				ILease lease = (ILease)base.InitializeLifetimeService();
				// Lease times can only be changed while the lease is in its Initial state, so a
				// client instance's lease is set to 10 seconds only on the first call.
				if (lease.CurrentState == LeaseState.Initial) 
				{
					lease.InitialLeaseTime = TimeSpan.FromSeconds(10.0);
					lease.SponsorshipTimeout = TimeSpan.FromSeconds(10.0);
					lease.RenewOnCallTime = TimeSpan.FromSeconds(10.0);
				}

				return lease;
			}
		}
    /// <summary>
    /// Gets the last XML string that went between the ServiceObjectModel Server and the Host-Server.
    /// This is usefull for debugging purposes.
    /// </summary>
    public string GetLastXmlResponse()
    {
      if (_communicationInterface != null)
      {
        ServiceObjectModelServer SrvObjMdl = _communicationInterface.GetServiceObjectModelServerInstance();
        if (SrvObjMdl != null)
          return SrvObjMdl.GetLastXMLString(_communicationInformation);
      }
      return null;
    }
    public void SetBackendDebug(bool bSwitchOn)
    {
      if (_communicationInterface != null)
      {
        ServiceObjectModelServer SrvObjMdl = _communicationInterface.GetServiceObjectModelServerInstance();
        if (SrvObjMdl != null)
          SrvObjMdl.SetBackendDebug(bSwitchOn);
      }
    }
    /// <summary>
    /// The CommitWork function will commit the transaction made in one or more ServiceInstances.
    /// </summary>
    public bool CommitWork()
    {
      if (_communicationInterface != null)
      {
        ServiceObjectModelServer SrvObjMdl = _communicationInterface.GetServiceObjectModelServerInstance();
        if (SrvObjMdl != null)
          return SrvObjMdl.CommitWork(_communicationInformation);
      }	
      return false;
    }
    /// <summary>
    /// The Rollback function will perform a rollback on the transaction made in one or more ServiceInstances, 
    /// provided that it has not yet been committed.
    /// </summary>
    public bool Rollback()
    {
      if (_communicationInterface != null)
      {
        ServiceObjectModelServer SrvObjMdl = _communicationInterface.GetServiceObjectModelServerInstance();
        if (SrvObjMdl != null)
          return SrvObjMdl.Rollback(_communicationInformation);
      }
      return false;
    }
    public void HoldConnection()
    {
      if (_communicationInterface != null)
      {
        ServiceObjectModelServer SrvObjMdl = _communicationInterface.GetServiceObjectModelServerInstance();
        if (SrvObjMdl != null)
        {
          SrvObjMdl.HoldConnection();
        }
      }
    }
    public void ReleaseConnection()
    {
      if (_communicationInterface != null)
      {
        ServiceObjectModelServer SrvObjMdl = _communicationInterface.GetServiceObjectModelServerInstance();
        if (SrvObjMdl != null)
        {
          SrvObjMdl.ReleaseConnection();
        }
      }
    }

    /// <summary>
    /// Has no null checks, so calling it before a connection is set throws.
    /// </summary>
    public System.Object[] ServiceObjectModelAsyncInvoke(Object classname, string method, BackendConnectionInformation _ci, Object[] parameter)
    {
      return 
        GetCommunicationInterface().GetServiceObjectModelServerInstance().ServiceObjectModelInvoke(classname, method, _ci, parameter);
    }

    public void SetExcludedParams(string[] Excludes)
    {
      _excludedParameters = Excludes;
    }

    public string[] GetExcludedParams()
    {
      return _excludedParameters;
    }

    public void InvokeMethod(string MethodName, ref object[] Parameters)
    {
      // InvokeMember writes any ref or out results back into Parameters, which is how callers get
      // them.
      GetType().InvokeMember(MethodName, BindingFlags.InvokeMethod, null, this, Parameters);
    }

    public object GetSSOTicket()
    {
       object ssoticket = null;

      if (_communicationInterface != null)
      {
        ServiceObjectModelServer svcObjMdlSvr = _communicationInterface.GetServiceObjectModelServerInstance();
        if (svcObjMdlSvr != null)
          ssoticket = svcObjMdlSvr.GetSSOTicket(_communicationInformation);
      }

      return ssoticket;
    }

    

    /// <summary>
    /// Returns false when there is no interface or no server instance, and otherwise the server's
    /// result.
    /// </summary>
    public bool SetSSOTicket(object SSOTicket)
    {
      bool ok = false;
      if (_communicationInterface != null)
      {
        ServiceObjectModelServer svcObjMdlSvr = _communicationInterface.GetServiceObjectModelServerInstance();
        if (svcObjMdlSvr != null)
          ok = svcObjMdlSvr.SetSSOTicket(SSOTicket);
      }
      return ok;
    }
  }
}
