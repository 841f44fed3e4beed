using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Xml.Serialization;

using SourceCode.ServiceObjectModel.Core.Configuration;
namespace SourceCode.ServiceObjectModel.Server.Repository.Information
{
	#region ### ClientRemotingConfiguration: Class ###
	
	/// <summary>
	///  Class to encapsulate the ClientRemotingConfiguration.xml File
	/// </summary>
	[Serializable]
	[XmlRoot("ClientRemotingConfiguration")]
	public class ClientRemotingConfiguration
	{
		/// <summary>
		/// ArrayList that keeps all Remoting Informations
		/// </summary>
		private RemotingClientCollection	_RemotingClients = new RemotingClientCollection();
	
		#region Accessor methods
	
		/// <summary>
		/// Accessor to the RemotingClients-Variable
		/// </summary>
		[XmlArray("RemotingClients")]
		[XmlArrayItem("RemotingClient",typeof(RemotingConnection))]  
		public RemotingClientCollection RemotingClients
		{
			get { return _RemotingClients; }
			set { _RemotingClients	= value; }
		}
	
		#endregion
	
		#region Static Functions to retrieve that Information
		
		/// <summary>
		/// Returns the RemotingConnection registered for the given codebase url
		/// </summary>
		/// <returns></returns>
		public static RemotingConnection GetClientRemotingConnection(string _codebaseUrl)
		{
		    return ClientRemotingConfiguration.GetClientRemotingCataloque().RemotingClients.GetRemotingConnectionByIdentifier(_codebaseUrl);
		}
	
		/// <summary>
		/// Creates and Returns a ClientRemotingConfiguration Object to work with
		/// </summary>
		/// <returns></returns>
		public static ClientRemotingConfiguration GetClientRemotingCataloque()
		{
			// A missing file yields an empty catalogue, not an error. A file that exists but is
			// malformed throws from Deserialize.
			string fn = Path.Combine(Registry.XmlConfiguration(), "iNetClient.xml");
			
			if (!File.Exists(fn))
				return new ClientRemotingConfiguration();

			FileStream fs = new FileStream(fn, FileMode.Open, FileAccess.Read);
			XmlTextReader xr = new XmlTextReader(fs);
			// With no resolver, the reader never fetches external DTDs or entities named in the
			// file.
			xr.XmlResolver = null;

			XmlSerializer xs = new XmlSerializer(typeof(ClientRemotingConfiguration));

			// The stream is closed on success and on failure, so the file stays free for the next
			// save.
			try
			{
				return (ClientRemotingConfiguration)xs.Deserialize(xr);
			}
			finally
			{
				fs.Close();
			}
		}
		
		/// <summary>
		/// Sets a ClientRemotingConfiguration
		/// </summary>
		/// <returns></returns>
		public void SetClientRemotingCataloque()
		{
			// Overwrites the whole file with this instance. Entries not in RemotingClients are
			// lost.
			string fn = Registry.XmlConfiguration()+"\\iNetClient.xml";
			
			XmlSerializer xs = new XmlSerializer(typeof(ClientRemotingConfiguration));
			StreamWriter sw = new StreamWriter(fn);
			try
			{
				xs.Serialize(sw, this);
			}
			finally
			{
				sw.Flush();
				sw.Close();
			}
		}
		
		#endregion
	}

	/// <summary>
	/// An ArrayList that only holds RemotingConnections gist...
	/// </summary>
	[Serializable]
	public class RemotingClientCollection:ArrayList
	{
		/// <summary>
		/// Standard Constructor
		/// </summary>
		public RemotingClientCollection():base()
		{
		}

		/// <summary>
		/// removes a RemotingConnection from the collection
		/// </summary>
		/// <param name="appInstanceId"></param>
		/// <param name="componentGuid"></param>
		public void RemoveApplicationInstanceComponent(int appInstanceId, string componentGuid)
		{
			// Only the first connection that matches both the instance id and the Guid is removed,
			// then the method returns. Duplicates remain.
			for (int i = 0; i < this.Count; i++)
			{
				RemotingConnection rc = (RemotingConnection)this[i];
				if ((rc.ApplicationInstanceID == appInstanceId) && (rc.Guid == componentGuid))
				{
					this.Remove(rc);
					return;
				}
			}
		}
		
		/// <summary>
		/// remove those conenctions that belongs to this application instance
		/// from the collection
		/// </summary>
		/// <param name="appInstanceId"></param>
		public void RemoveApplicationInstance(int appInstanceId)
		{
			// All connections of the instance are removed.
			for (int i = 0; i < this.Count; i++)
			{
				RemotingConnection rc = (RemotingConnection)this[i];
				if (rc.ApplicationInstanceID == appInstanceId)
				{
					this.Remove(rc);
					// Stepping back one keeps the element that slid into slot i from being skipped
					// after the removal.
					i--;
				}
			}
		}
		
		/// <summary>
		/// Changes parameters about the application to the ones supplied. Changes application instance Id as well, 
		/// depending on whether the component exists in the supplied instance
		/// </summary>
		/// <param name="OldApplicationInstanceId"></param>
		/// <param name="RemoteHost"></param>
		/// <param name="RemotePort"></param>
		/// <param name="appInstance"></param>
		public void ChangeApplicationInstance(int OldApplicationInstanceId, string RemoteHost, int RemotePort, ApplicationInstance appInstance)
		{
			// Only properties change here and the list itself is not modified, so foreach is
			// allowed. A connection whose Guid is absent from the new instance keeps the old
			// instance id, host and port.
			foreach (RemotingConnection rc in this)
			{
				if (rc.ApplicationInstanceID == OldApplicationInstanceId)
				{
					ComponentTemplate ct = appInstance.FindByComponentGuid(rc.Guid);
					if (ct != null)
					{
						rc.ApplicationInstanceID = appInstance.Id;
						rc.ApplicationInstanceComponentID = ct.SqlId;
						rc.RemoteHost = RemoteHost;
						rc.Port= RemotePort;
					}
				}
			}
		}

		/// <summary>
		/// Adds an Application instance
		/// </summary>
		/// <param name="CodebaseDir"></param>
		/// <param name="RemoteHost"></param>
		/// <param name="Port"></param>
		/// <param name="appInstance"></param>
		public void AddApplicationInstance(string CodebaseDir, string RemoteHost, int Port, ApplicationInstance appInstance)
		{
			// Each template becomes a connection keyed by CodebaseDir plus the template name with
			// .dll, for example "Orders.svd" under "C:\\cb" gives "C:\\cb\\Orders.dll".
			foreach (ComponentTemplate ct in appInstance.Components)
			{
				string fn = System.IO.Path.Combine(CodebaseDir, 
					System.IO.Path.GetFileNameWithoutExtension(ct.Filename)+".dll"); 
				// An existing entry for the same path is replaced, so the list holds one entry per
				// codebase path. ApplicationServerName is not filled in here.
				RemotingConnection rcOld = this.GetRemotingConnectionByIdentifier(fn);
				if (rcOld!=null)
				{
					this.Remove(rcOld);						
				}
				RemotingConnection rc = new RemotingConnection();
				rc.CodebasePath = fn;
				rc.Guid = ct.Guid;
				rc.Port = Port;
				rc.RemoteHost = RemoteHost;
				rc.ApplicationInstanceID = appInstance.Id;
				rc.ApplicationInstanceName = appInstance.Name;
				rc.ApplicationInstanceComponentID = ct.SqlId;
				this.Add(rc);
			}
		}
		
		/// <summary>
		/// Enumerates trough the list of RemotingConnections and
		/// returns that specific Connection properties from List 
		/// via the codebase url
		/// </summary>
		/// <param name="_codebaseUrl"></param>
		/// <returns></returns>
		public RemotingConnection GetRemotingConnectionByIdentifier(string _codebaseUrl)
		{
			// Returns the first entry whose path matches according to Check.EqualPaths.
			foreach(RemotingConnection rc in this)
			{
				if (Check.EqualPaths(rc.CodebasePath, _codebaseUrl))
					return rc;
			}
			return null;
		}
	}

	#endregion
	
	#region ### RemotingConnection: Class ###
	
	/// <summary>
	/// Class to hold the Informations about RemotingConnections
	/// </summary>
	[Serializable]
	[XmlRoot("Connection")]
	public class RemotingConnection
	{
		
		/// <summary>
		/// Path to the .net Assembly where to proxy instance can get the .net Proxy-Types
		/// </summary>
		private string _strCodebasePath;
		
		/// <summary>
		/// GUID that represents a Definition File (Package) that includes the ServiceObjectModel Objects
		/// </summary>
		private string _strGuid;
		
		/// <summary>
		/// Tcp-Hostname/IP of the Remoting Service that serves a ServiceObjectModel Package
		/// </summary>
		private string _strRemoteHost;

		/// <summary>
		/// TCP-Port for the remoting service to connect to
		/// </summary>
		private int _strTcpServiceport;

		/// <summary>
		/// Name of the Server that serves the Component package
		/// </summary>
		private string _strApplicationServerName;
		
		/// <summary>
		/// Name of the Instance of the Component package served by the remote Serice Object Model Server
		/// </summary>
		private string _strApplicationInstanceName;
		
		/// <summary>
		/// Nr. of the Instance of the Component package served by the remote Serice Object Model Server
		/// </summary>
		private int _intApplicationInstanceID;
		
		/// <summary>
		/// Nr. of the Instance of the Component package served by the remote Serice Object Model Server
		/// </summary>
		private int _intApplicationInstanceComponentID;
		
		/// <summary>
		/// Tells, if the ProxyObject shall create the instance locally or remote
		/// </summary>
		public bool isLocalRunning;
		

		/// <summary>
		/// if we search for a functiom without a destination-id specified, we must
		/// store the found destination-id temporary
		/// </summary>
		public int tmpDestinationId;
		
		#region Accessor methods
		
		/// <summary>
		/// Accessor: Codebasepath
		/// </summary>
		[XmlElement("Codebasepath")] 
		public string CodebasePath
		{
			get { return _strCodebasePath; }
			set { _strCodebasePath = value; }
		}
		
		/// <summary>
		/// Accessor: GUID
		/// </summary>
		[XmlElement("Guid")] 
		public string Guid
		{
			get { return _strGuid; }
			set { _strGuid = value; }
		}
		
		/// <summary>
		/// Accessor: RemoteHost
		/// </summary>
		[XmlElement("Remotehost")] 
		public string RemoteHost
		{
			get { return _strRemoteHost; }
			set { _strRemoteHost = value; }
		}
		
		/// <summary>
		/// Accessor: TCP Servicport
		/// </summary>
		[XmlElement("Port")] 
		public int Port
		{
			get { return _strTcpServiceport; }
			set { _strTcpServiceport = value; }
		}
		
		/// <summary>
		/// Accessor: Application (Server) name (Logical path info)
		/// </summary>
		[XmlElement("ApplicationServerName")] 
		public string ApplicationServerName
		{
			get { return _strApplicationServerName; }
			set { _strApplicationServerName = value; }
		}
	
		/// <summary>
		/// Accessor: Application instance name (Logical path info)
		/// </summary>
		[XmlElement("ApplicationInstanceName")] 
		public string ApplicationInstanceName
		{
			get { return _strApplicationInstanceName; }
			set { _strApplicationInstanceName = value; }
		}
	
		/// <summary>
		/// Accessor: Application instance ID
		/// </summary>
		[XmlElement("ApplicationInstanceId")] 
		public int ApplicationInstanceID
		{
			get { return _intApplicationInstanceID; }
			set { _intApplicationInstanceID = value; }
		}
	
		/// <summary>
		/// Accessor: Application instance component ID
		/// </summary>
		[XmlElement("ApplicationInstanceComponentId")] 
		public int ApplicationInstanceComponentID
		{
			get { return _intApplicationInstanceComponentID; }
			set { _intApplicationInstanceComponentID = value; }
		}	
	
		#endregion
		
		#region Method to copy Connections
		
		/// <summary>
		/// Fills own Properties from a RemotingConnection objects
		/// </summary>
		/// <param name="rcSource"></param>
		public void CopyFrom(RemotingConnection rcSource)
		{
			this.CodebasePath =	rcSource.CodebasePath;
			this.Guid = rcSource.Guid;
			this.Port = rcSource.Port;
			this.RemoteHost  = rcSource.RemoteHost;
			this.ApplicationServerName = rcSource.ApplicationServerName;
			this.ApplicationInstanceName = rcSource.ApplicationInstanceName;
			this.ApplicationInstanceID = rcSource.ApplicationInstanceID;
			this.ApplicationInstanceComponentID = rcSource.ApplicationInstanceComponentID;
			this.isLocalRunning = rcSource.isLocalRunning;
			this.tmpDestinationId = rcSource.tmpDestinationId;
		}
		#endregion
	}
	#endregion

    public class WebServiceService
	{
		private bool enabled;
		private string name;
		private string connectionString;
		public bool Enabled { get { return enabled; } set { enabled = value; } }
		public string Name { get { return name; } set { name = value; } }
		public string ConnectionString { get { return connectionString; } set { connectionString = value; } }

		/// <summary>
		/// New services start enabled, with a placeholder connection string.
		/// </summary>
		public WebServiceService()
		{
			enabled = true;
			connectionString = "USER=? PASSWD=?";
		}
	}


	public class WebServiceServices : System.Collections.CollectionBase
	{
		private bool bGenerateConnectionStringOverrides;
		public bool GenerateConnectionStringOverrides { get { return bGenerateConnectionStringOverrides; } set { bGenerateConnectionStringOverrides = value; } }
		/// <summary>
		/// Linear lookup by exact name. It returns the first match, or null when nothing matches.
		/// Duplicate names are not rejected by Add.
		/// </summary>
		public WebServiceService this[string Name]
		{
			get 
			{
				foreach (WebServiceService ws in this)
				{
					if (ws.Name == Name) return ws;
				}
				return null; 
			}
		}

		public int Add(WebServiceService ws)
		{
			return InnerList.Add(ws);
		}

		public WebServiceServices()
		{}
	}
}
