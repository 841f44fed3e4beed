/*
 * Loads, caches and writes a tree of configuration records through the SqlAccess helper classes.
 * The tree is a collection of integrator hosts; each host has one framework configuration, which
 * owns a developer configuration and collections of RFC filters, connectors, application servers,
 * component repositories, foreign coordinators and protocol entries. Each parent hands its
 * _internalConn to every child it creates or loads. Every load runs a Sql select, reads columns by
 * position and closes the reader in a finally block. Child data is loaded lazily by property
 * getters and cached, while the matching get methods always reload. New records go through
 * CreateNew, which fills an unsaved object, then Add, which stamps ChangeDate, inserts the record
 * and stores the returned Id.
 */
namespace SourceCode.ServiceObjectModel.Server.DataStorage
{
	using System;
	using System.Collections;
	using System.Net;
	using SourceCode.ServiceObjectModel.Server.DataStorage.SqlAccess;

	#region iNetIntegratorCollection

	/// <summary>
	/// Collection of all ServiceObjectModelIntegrators.
	/// </summary>
	[Serializable()]
	public class ServiceObjectModelIntegratorCollection : CollectionBase
	{
		#region Internal Variables
		/// <summary>
		/// Connection that must be set before any load or add; it is passed on to every integrator
		/// this collection creates or loads, and to the integrator returned by a hostname match in
		/// the first pass.
		/// </summary>
		public System.Data.SqlClient.SqlConnection _internalConn;

		#endregion

		#region public ServiceObjectModelIntegrator this[int index]
		/// <summary>
		/// Returns a (single) Integrator by index
		/// </summary>
		public ServiceObjectModelIntegrator this[int index]
		{
			get
			{
				// Positional access with no bounds check of its own; an index outside 0..Count-1
				// throws from the inner ArrayList.
				return ((ServiceObjectModelIntegrator)InnerList[index]);
			}
		}
		#endregion

		#region public ServiceObjectModelIntegrator this[string hostname]
		/// <summary>
		/// Returns a (single) Integrator by its Hostname
		/// </summary>
		public ServiceObjectModelIntegrator this[string hostname]
		{
			// Two-pass lookup: first by name, then by comparing DNS addresses. Returns null when
			// neither pass matches, including on an empty collection. A null hostname throws on
			// Trim.
			get
			{
				bool found;
				string localhostId;

				found = false;

				foreach(ServiceObjectModelIntegrator ii in this)
				{
					// Both sides are trimmed and compared ignoring case, so " Server1 " matches
					// "server1". The first match in list order wins.
					if (String.Compare(ii.HostName.Trim(), hostname.Trim().ToLower(), StringComparison.OrdinalIgnoreCase) == 0)
					{
						// Re-attaches the collection's connection to the matched entry before it
						// is returned.
						ii._internalConn = _internalConn;
						found = true;
						return ii;
					}
				}

				// Entries whose HostName equals this fixed identifier are skipped by the DNS pass,
				// because they cannot be resolved like a real host name.
				localhostId = "D0B0B12F-1FCA-414a-A3F6-227839EBAE74";

				if (!found)
				{
					foreach(ServiceObjectModelIntegrator ii in this)
					{
						if (!ii.HostName.Equals(localhostId, StringComparison.InvariantCultureIgnoreCase))
						{
							try
							{
								//didn't find the hostname in the configed repo
								//let's check if it is an ip address of one of our interfaces
								//and so we need to return the corrisponding host object anyway
								IPHostEntry hentryHostname = Dns.GetHostEntry(hostname);

								// Both names are resolved again for each entry, so a name that
								// cannot be resolved throws inside the try for each entry that is
								// checked.
								IPHostEntry hEntryHiiEntry = Dns.GetHostEntry(ii.HostName);

								foreach(IPAddress ipe2 in hentryHostname.AddressList)
								{
									foreach(IPAddress ipe1 in hEntryHiiEntry.AddressList)
									{
										// A single shared address between the two lookups is
										// enough to count the entry as the same host.
										if (ipe1.Equals(ipe2))
										{
											found = true;
											break;
										}
									}

									// Leaves the outer address loop as soon as the inner loop has
									// found a match.
									if (found)
									{
										break;
									}
								}
							}
							catch(Exception)
							{
								//swallow the exception
								//the user might have placed the folsed hostname/ip of
								//a non existing host
							}

							// Since found starts false for this pass and is set only on an address
							// match, a DNS failure leaves it false and the loop moves on to the
							// next entry.
							if (found)
							{
								return ii;
							}
						}
					}
				}

                //host was not found
                return null;
            }
        }
        #endregion

		#region public ServiceObjectModelIntegrator CreateNewiNetIntegrator(string Hostname, string Description, string ModifiedBy)
		/// <summary>
		/// Creates a new Integratoe instance and fills it with all required data, the object will not be stored til "AddiNetIntegrator" is called
		/// </summary>
		public ServiceObjectModelIntegrator CreateNewiNetIntegrator(string Hostname, string Description, string ModifiedBy)
		{
			// Only in-memory work here; no database call is made and the object is not in
			// InnerList until AddiNetIntegrator runs.
			ServiceObjectModelIntegrator Integrator = new ServiceObjectModelIntegrator();

			Integrator._internalConn = _internalConn;
			Integrator.HostName = Hostname;
			Integrator.Description = Description;
			Integrator.LastModifiedBy = ModifiedBy;

			return Integrator;
		}
		#endregion

		#region public void AddiNetIntegrator(ref ServiceObjectModelIntegrator ii)
		/// <summary>
		/// Adds the new Integrator to the DB and to the collection and sets its id and timestamp
		/// </summary>
		public void AddiNetIntegrator(ref ServiceObjectModelIntegrator ii)
		{
			// The timestamp is set before the insert so that the stored row and the in-memory
			// object carry the same ChangeDate.
			ii.ChangeDate = DateTime.Now;

			/* INSERT EXISTING ENTRY */
			ii.Id = ServersSql.Insert(ii.HostName, ii.ChangeDate, ii.LastModifiedBy, 
				ii.Description, _internalConn);

			/* ADD ENTRY TO COLLECTION */
			InnerList.Add(ii);

		}
		#endregion

		#region public void DeleteiNetIntegrator(ServiceObjectModelIntegrator ii)
		/// <summary>
		/// Deletes the specified Integrator from the DB and from the collection
		/// </summary>
		public void DeleteiNetIntegrator(ServiceObjectModelIntegrator ii)
		{
			// The database delete runs first. If it throws, the object stays in the collection.
			// ArrayList.Remove does nothing when the object is not in the list.
			ServersSql.Delete(ii.Id, _internalConn);

			/*Remove from Collection*/
			InnerList.Remove(ii);
		}
		#endregion

		#region public void setRelation()
		/// <summary>
		/// Loads all iNet Integrators as a collection
		/// </summary>
		public void setRelation()
		{
			System.Data.SqlClient.SqlDataReader sqlResult;
			ServiceObjectModelIntegrator ii;

			// Clearing first makes each call replace the contents rather than append, so the
			// collection can be reloaded in place.
			InnerList.Clear();
			sqlResult = ServersSql.SelectAll(_internalConn);
			try
			{
				while(sqlResult.Read())
				{
					ii = new ServiceObjectModelIntegrator();

					ii._internalConn = _internalConn;
					ii.setStandardProperties(sqlResult);
					// Column 1 of the result holds the host name. The shared columns are read by
					// setStandardProperties.
					ii.HostName = (string)sqlResult[1];

					InnerList.Add(ii);
				}

			}
			finally
			{
				// Closing in finally frees the reader even when a cast on a row throws, for
				// example on a NULL column.
				sqlResult.Close();
			}

		}
		#endregion

		#region public void getClusterServers()
		/// <summary>
		/// Same load pattern as setRelation, but fills the collection only with the rows that
		/// ServersSql.SelectAllAssigned returns.
		/// </summary>
		public void getClusterServers()
		{
			System.Data.SqlClient.SqlDataReader sqlResult;
			ServiceObjectModelIntegrator ii;

			InnerList.Clear();
			// The filtered query is the only difference from setRelation; the row mapping is
			// identical.
			sqlResult = ServersSql.SelectAllAssigned(_internalConn);
			try
			{
				while(sqlResult.Read())
				{
					ii = new ServiceObjectModelIntegrator();

					ii._internalConn = _internalConn;
					ii.setStandardProperties(sqlResult);
					ii.HostName = (string)sqlResult[1];

					InnerList.Add(ii);
				}

			}
			finally
			{
				sqlResult.Close();
			}

		}
		#endregion

		#region public void getUnassignedServers()
		/// <summary>
		/// Same load pattern again, filled from ServersSql.SelectAllAvailable instead.
		/// </summary>
		public void getUnassignedServers()
		{
			System.Data.SqlClient.SqlDataReader sqlResult;
			ServiceObjectModelIntegrator ii;

			InnerList.Clear();
			// After this call the collection holds only these rows, because InnerList was cleared
			// above.
			sqlResult = ServersSql.SelectAllAvailable(_internalConn);
			try
			{
				while(sqlResult.Read())
				{
					ii = new ServiceObjectModelIntegrator();

					ii._internalConn = _internalConn;
					ii.setStandardProperties(sqlResult);
					ii.HostName = (string)sqlResult[1];

					InnerList.Add(ii);
				}

			}
			finally
			{
				sqlResult.Close();
			}

		}
		#endregion

	}
	#endregion

	#region iNetIntegrator
	/// <summary>
	/// Description of ServiceObjectModelIntegrator.
	/// </summary>
	[Serializable()]		
	public class ServiceObjectModelIntegrator : iNetBase
	{
		#region Member Variables
		/// <summary>
		/// Connection used by Update and handed to the framework configuration this integrator
		/// loads.
		/// </summary>
		public System.Data.SqlClient.SqlConnection _internalConn;
		private string _HostName;
		/// <summary>
		/// Cache behind FrameworkConfig. It stays null until first read, then holds the last
		/// instance built by getFrameworkConfig.
		/// </summary>
		private FrameworkConfiguration _FrameworkConfig;
		#endregion

		#region Public Functions
		/// <summary>
		/// Writes the current fields back under the existing Id. ChangeDate is refreshed to now
		/// before the write.
		/// </summary>
		public void Update()
		{
			ChangeDate = DateTime.Now;

			ServersSql.Update(Id, HostName, ChangeDate, LastModifiedBy, Description,
				_internalConn);

		}
		#endregion

		#region Class Properties

		public string HostName
		{
			set { _HostName = value; }
			get { return _HostName; }
		}

		/// <summary>
		/// Fills the cached framework configuration for a first insert. Its HostId becomes this
		/// integrator's Id, which is the key setRelation later selects by.
		/// </summary>
		public FrameworkConfiguration CreateNewFrameworkConfiguration(string Description, string ModifiedBy)
		{
			// Reading the property loads the configuration from the database if it is not cached
			// yet, so the Id test below reflects what is stored.
			FrameworkConfiguration fc = this.FrameworkConfig;
			
			// Only one is allowed
			if (fc.Id == 0)
			{
				// This branch relies on Id still being 0 when setRelation read no row. Any loaded
				// row makes the method throw instead.
				fc._internalConn = _internalConn;
				fc.HostId = this.Id;
				fc.Description = Description;
				fc.LastModifiedBy = ModifiedBy;
			
				return fc;
			}
			else throw new Exception("There is only one Framework Configuration allowed for iNet.Integrator.");
		}

		/// <summary>
		/// Must follow CreateNewFrameworkConfiguration. It inserts the cached instance, so any
		/// fields the caller set on the returned object are what gets stored.
		/// </summary>
		public void AddFrameworkConfiguration()
		{
			FrameworkConfiguration fc = this.FrameworkConfig;

			fc.ChangeDate = DateTime.Now;

			// ProtocollingEnabled is stored as a byte, 1 for true and 0 for false, matching how
			// setRelation reads it back.
			fc.Id = FrameworkConfigurationSql.Insert(fc.HostId, fc.TcpPort, 
				fc.DefaultLanguage, (byte)(fc.ProtocollingEnabled ? 1 : 0), 
				fc.DefaultDestination, fc.Description, fc.ChangeDate, 
				fc.LastModifiedBy, _internalConn);
		}

		/// <summary>
		/// Lazy getter: the first read triggers a database load and later reads return the cached
		/// object. Call getFrameworkConfig to force a reload.
		/// </summary>
		public FrameworkConfiguration FrameworkConfig
		{
			get
			{
				if (_FrameworkConfig == null)
					return this.getFrameworkConfig();
				else return _FrameworkConfig;
			}
		}

		public FrameworkConfiguration getFrameworkConfig()
		{
			// A fresh instance on each call replaces the cached one, so earlier references held by
			// callers stop tracking the cache.
			_FrameworkConfig = new FrameworkConfiguration();
			_FrameworkConfig._internalConn = _internalConn;
			_FrameworkConfig.setRelation(this);
			return _FrameworkConfig;
		}
		#endregion
	}
	#endregion

	#region iNetFrameworkConfiguration
	/// <summary>
	/// Description of iNetFrameworkConfiguration.
	/// </summary>
	[Serializable()]
	public class FrameworkConfiguration : iNetBase
	{
		#region Member Variables
		/// <summary>
		/// Connection shared with every child collection and with the developer configuration
		/// loaded through this object.
		/// </summary>
		public System.Data.SqlClient.SqlConnection _internalConn;
		private int _hostid;
		private long _TcpPort;
		private string _defaultLanguage;
		private bool _protocollingEnabled;
		private int _defaultDestination;

		private DeveloperConfiguration _DeveloperConfig;
		private RfcFilterCollection _Functionfilter;
		private ConnectorCollection _Connectors;
		private ApplicationServerCollection _ApplicationServers;
		private ComponentTemplateRepository _ComponentTemplateRepository;
		private ComponentRepository _ComponentRepository;
		private ForeigniNetCoordinatorCollection _ForeigniNetCoordinators;
		private ProtocolCollection _ProtocolCollection;
		#endregion

		#region Functions
		public void SetCurrentVersion(string Version)
		{
			// The version is keyed by HostId, the owning integrator's Id, not by this record's own
			// Id.
			FrameworkConfigurationSql.SetCurrentVersion(HostId,Version, _internalConn);
		}

		public string GetCurrentVersion()
		{
			// Reads rows until the first one whose column 0 is not DBNull and returns it as a
			// string. If there are no rows or only null values, the reader is closed and the
			// fallback version below is returned.
			System.Data.SqlClient.SqlDataReader dr = FrameworkConfigurationSql.GetCurrentVersion(HostId, _internalConn);

			try
			{
				while(dr.Read())
				{
					object result = dr[0];
					if (!(result is System.DBNull))
						return result as string;
				}
			}
			finally
			{
				dr.Close();
			}

			return "2.1.0.0";
		}

		public void Update()
		{
			// Stamps ChangeDate before writing, so the object and the row agree on the
			// modification time.
			ChangeDate = DateTime.Now;

			FrameworkConfigurationSql.Update(Id, HostId, TcpPort, DefaultLanguage,
				(byte)(ProtocollingEnabled ? 1 : 0), DefaultDestination,
				Description, ChangeDate, LastModifiedBy,
				_internalConn);
		}

		/// <summary>
		/// Fills this object from the row for the given integrator. When no row exists, the fields
		/// keep their defaults. When several rows come back, the last one read wins.
		/// </summary>
		public void setRelation(ServiceObjectModelIntegrator ii)
		{
			System.Data.SqlClient.SqlDataReader sqlResult;

			sqlResult = FrameworkConfigurationSql.SelectByServerID(ii.Id, _internalConn);

			try
			{
				while (sqlResult.Read())
				{
					setStandardProperties(sqlResult);
					// Columns are read by position: 1 host id, 2 port, 3 language, 4 protocolling
					// flag, 5 default destination. A NULL in any of them makes its cast throw.
					_defaultDestination = (int)sqlResult[5];
					_defaultLanguage = (string)sqlResult[3];
					// Only a stored byte of 1 gives true; 0 or any other value gives false.
					_protocollingEnabled = ((byte)sqlResult[4] == 1) ? true : false;
					_hostid = (int)sqlResult[1];
					_TcpPort = (long)sqlResult[2];
				}
			}
			finally
			{
				sqlResult.Close();
			}

		}
		#endregion
		#region Class Properties

		public int HostId
		{
			set { _hostid = value; }
			get { return _hostid; }
		}

		public long TcpPort
		{
			set { _TcpPort = value; }
			// A stored 0 reads back as 8085, so the port is never reported as 0. A stored 9000
			// reads back as 9000.
			get { return (_TcpPort == 0 ? 8085 : _TcpPort); }
		}

		public string DefaultLanguage
		{
			set { _defaultLanguage = value; }
			// A null language reads back as "EN", so callers always get a value even before
			// anything is loaded.
			get { return (_defaultLanguage == null ? "EN" : _defaultLanguage); }
		}

		public bool ProtocollingEnabled
		{
			set { _protocollingEnabled = value; }
			get { return _protocollingEnabled; }
		}
		
		public int DefaultDestination
		{
			set { _defaultDestination = value; }
			get { return _defaultDestination; }
		}

		#region DeveloperConfig
		/// <summary>
		/// Same guard as the framework configuration: it only fills the object when no developer
		/// configuration row was loaded (Id still 0). The object's HostId becomes this framework
		/// configuration's Id.
		/// </summary>
		public DeveloperConfiguration CreateNewDeveloperConfiguration(string Description, string ModifiedBy)
		{
			DeveloperConfiguration dc = this.DeveloperConfig;
			
			// Only one is allowed
			if (dc.Id == 0)
			{
				dc._internalConn = _internalConn;
				dc.HostId = this.Id;
				dc.Description = Description;
				dc.LastModifiedBy = ModifiedBy;
			
				return dc;
			}
			else throw new Exception("There is only one Developer Configuration allowed for iNet.Integrator.");
		}
		
		/// <summary>
		/// Must follow CreateNewDeveloperConfiguration, because it inserts whatever the cached
		/// DeveloperConfig currently holds and stores the returned Id on it.
		/// </summary>
		public void AddDeveloperConfiguration()
		{
			DeveloperConfiguration dc = this.DeveloperConfig;

			dc.ChangeDate = DateTime.Now;

			// BeautifyNames is written as a byte, 1 or 0. DefaultNamespace goes through its
			// getter, so a null namespace is stored as "custom".
			dc.Id = DeveloperConfigurationSql.Insert(dc.HostId, 0, dc.DefaultNamespace,
				dc.DefaultProjectType, (byte)(dc.BeautifyNames ? 1 : 0), 
				dc.Description, dc.LastModifiedBy, dc.ChangeDate,_internalConn);
		}

		// function gets the developer configuration and returns it, if necessairy gets it from DB
		public DeveloperConfiguration DeveloperConfig
		{
			// Returns the cached object, or builds it on first read. getDeveloperConfig always
			// reloads.
			get
			{
				if (_DeveloperConfig == null)
					return this.getDeveloperConfig();
				else return _DeveloperConfig;
			}
		}

		public DeveloperConfiguration getDeveloperConfig()
		{
			// Replaces the cache with a newly loaded instance that shares this object's
			// connection.
			_DeveloperConfig = new DeveloperConfiguration();
			_DeveloperConfig._internalConn = _internalConn;
			_DeveloperConfig.setRelation(this);
			return _DeveloperConfig;
		}
		#endregion

		#region FunctionFilter
		public RfcFilterCollection Functionfilter
		{
			get
			{
				{
					// Lazy load of the filter list. The collection's Parent is set by setRelation,
					// and CreateNewRfcFilter needs it.
					if (_Functionfilter == null)
						return this.getFunctionFilter();
					else return _Functionfilter;
				}
			}
		}

		public RfcFilterCollection getFunctionFilter()
		{
			// Always builds and loads a new collection, discarding any cached one together with
			// unsaved changes held in it.
			_Functionfilter = new RfcFilterCollection();
			_Functionfilter._internalConn = _internalConn;
			_Functionfilter.setRelation(this);
			return _Functionfilter;
		}
		#endregion

		#region Connectors
		// function gets connectors and returns, if necessairy gets them from DB
		public ConnectorCollection Connectors
		{
			get
			{
				{
					// Same lazy pattern: the database is queried only while the cache is null.
					if (_Connectors == null)
						return this.getConnectors();
					else return _Connectors;
				}
			}
		}
		public ConnectorCollection getConnectors()
		{
			// Loading through setRelation also sets the collection's Parent, which
			// CreateNewConnector reads.
			_Connectors = new ConnectorCollection();
			_Connectors._internalConn = _internalConn;
			_Connectors.setRelation(this);
			return _Connectors;
		}
		#endregion

		#region Services
		// function gets application servers and returns, if necessairy gets them from DB
		public ApplicationServerCollection ApplicationServers
		{
			get
			{
				{
					// Loaded on first read and cached afterwards, like the other child
					// collections.
					if (_ApplicationServers == null)
						return this.getApplicationServers();
					else return _ApplicationServers;
				}
			}
		}
		public ApplicationServerCollection getApplicationServers()
		{
			// Rebuilds the application server list from the database and replaces the cache.
			_ApplicationServers = new ApplicationServerCollection();
			_ApplicationServers._internalConn = _internalConn;
			_ApplicationServers.setRelation(this);
			return _ApplicationServers;
		}
		#endregion


		#region ComponentTemplateRepository
		// function gets component templates and returns, if necessairy gets them from DB
		public ComponentTemplateRepository ComponentTemplateRepository
		{
			get
			{
				{
					// Cached after the first load; call getComponentTemplateRepository for fresh
					// data.
					if (_ComponentTemplateRepository == null)
						return this.getComponentTemplateRepository();
					else return _ComponentTemplateRepository;
				}
			}
		}
		public ComponentTemplateRepository getComponentTemplateRepository()
		{
			// Creates, attaches the connection and loads the repository for this framework
			// configuration.
			_ComponentTemplateRepository = new ComponentTemplateRepository();
			_ComponentTemplateRepository._internalConn = _internalConn;
			_ComponentTemplateRepository.setRelation(this);
			return _ComponentTemplateRepository;
		}
		#endregion

		#region ComponentRepository
		// function gets components and returns, if necessairy gets them from DB
		public ComponentRepository ComponentRepository
		{
			get
			{
				{
					// Cached after the first load; call getComponentRepository for fresh data.
					if (_ComponentRepository == null)
						return this.getComponentRepository();
					else return _ComponentRepository;
				}
			}
		}
		public ComponentRepository getComponentRepository()
		{
			// Creates, attaches the connection and loads the repository for this framework
			// configuration.
			_ComponentRepository = new ComponentRepository();
			_ComponentRepository._internalConn = _internalConn;
			_ComponentRepository.setRelation(this);
			return _ComponentRepository;
		}
		#endregion

		#region INet.Coordinators
		// function gets coordinators and returns, if necessairy gets them from DB
		public ForeigniNetCoordinatorCollection ForeigniNetCoordinators
		{
			get
			{
				{
					// Lazy load of the coordinator list. Its Parent is set during setRelation.
					if (_ForeigniNetCoordinators == null)
						return this.getForeigniNetCoordinators();
					else return _ForeigniNetCoordinators;
				}
			}
		}
		public ForeigniNetCoordinatorCollection getForeigniNetCoordinators()
		{
			// Always reloads the coordinator list and replaces the cache.
			_ForeigniNetCoordinators = new ForeigniNetCoordinatorCollection();
			_ForeigniNetCoordinators._internalConn = _internalConn;
			_ForeigniNetCoordinators.setRelation(this);
			return _ForeigniNetCoordinators;
		}
		#endregion

		#region ProtocolCollection
		// function gets protocol entries and returns, if necessairy gets them from DB
		public ProtocolCollection ProtocolCollection
		{
			get
			{
				{
					// Lazy load of the protocol entries, which also sets the Parent that DeleteAll
					// checks.
					if (_ProtocolCollection == null)
						return this.getProtocolCollection();
					else return _ProtocolCollection;
				}
			}
		}
		public ProtocolCollection getProtocolCollection()
		{
			// Always reloads the protocol entries and replaces the cache.
			_ProtocolCollection = new ProtocolCollection();
			_ProtocolCollection._internalConn = _internalConn;
			_ProtocolCollection.setRelation(this);
			return _ProtocolCollection;
		}
		#endregion
		#endregion
	}
	#endregion

	#region iNetDeveloperConfiguration
	/// <summary>
	/// Description of iNetDeveloperConfiguration.
	/// </summary>
	[Serializable()]
	public class DeveloperConfiguration : iNetBase
	{
		#region Member Variables
		/// <summary>
		/// Connection used by Update; it is set by the framework configuration before setRelation
		/// runs.
		/// </summary>
		public System.Data.SqlClient.SqlConnection _internalConn;
		/// <summary>
		/// Holds the owning framework configuration's Id, which is what setRelation selects by.
		/// </summary>
		private int _hostid;
		private int _defaultprojectType;
		private string _defaultNamespace;
		private bool _beautifyNames;
		#endregion

		#region Public Functions
		public void Update()
		{
			// ChangeDate is refreshed first, so the write carries the time of this update.
			ChangeDate = DateTime.Now;

			DeveloperConfigurationSql.Update(Id, HostId, 0, DefaultNamespace,
				DefaultProjectType, (byte)(BeautifyNames ? 1 : 0), 
				Description, LastModifiedBy, ChangeDate, 
				_internalConn);

		}


		// sets data of child objects using the id provided
		public void setRelation(FrameworkConfiguration fw)
		{
			System.Data.SqlClient.SqlDataReader sqlResult;
			// The key is the framework configuration's Id, not the integrator's, matching the
			// HostId that CreateNewDeveloperConfiguration assigns.
			sqlResult = DeveloperConfigurationSql.SelectByHostID(fw.Id, _internalConn);
			try
			{
				while(sqlResult.Read())
				{
					setStandardProperties(sqlResult);
					_hostid = (int)sqlResult[1];
					// Columns by position: 1 host id, 3 namespace, 4 project type, 5 beautify
					// flag. A byte of 1 gives true and anything else gives false.
					_defaultprojectType = (int)sqlResult[4];
					_defaultNamespace = (string)sqlResult[3];
					_beautifyNames = ((byte)sqlResult[5] == 1) ? true : false;

				}
			}
			finally
			{
				sqlResult.Close();
			}
		}

		#endregion

		#region Class Properties

		public int HostId
		{
			set { _hostid = value; }
			get { return _hostid; }
		}

		public int DefaultProjectType
		{
			set { _defaultprojectType = value; }
			get { return _defaultprojectType; }
		}

		public string DefaultNamespace
		{
			set { _defaultNamespace = value; }
			// A null namespace reads back as "custom", and that is also the value that gets
			// inserted or updated.
			get { return (_defaultNamespace == null ? "custom" : _defaultNamespace); }
		}

		public bool BeautifyNames
		{
			set { _beautifyNames = value; }
			get { return _beautifyNames; }
		}
		#endregion
	}
	#endregion

	#region iNetRfcFilter
	/// <summary>
	/// Description of INetRFCFilter.
	/// </summary>
	[Serializable()]		
	public class RfcFilter :iNetBase
	{
		#region Member Variables
		/// <summary>
		/// Connection used by Update. It comes from the owning collection on create or load.
		/// </summary>
		public System.Data.SqlClient.SqlConnection _internalConn;
		private int _hostid;
		private int _filtertype;
		private string _filtername;
		private string _function;
		private string _group;
		private string _workspace;
		private string _variant;		
		#endregion

		#region Public Functions

		public void Update()
		{
			// Writes all fields under the existing Id. ChangeDate is passed as it currently stands
			// and is not refreshed here.
			SqlAccess.DeveloperFunctionFilterSql.Update(Id, HostId, Filtertype, Filtername, Functionname, Groupname, Workspace, Variant, Description, LastModifiedBy, ChangeDate, _internalConn);
		}

		#endregion

		#region Class Properties
		
		public int HostId
		{
			set{_hostid = value;}
			get { return _hostid; }
		}

		public int Filtertype
		{
			set { _filtertype = value; }
			get { return _filtertype; }
		}

		public string Filtername
		{
			set { _filtername = value; }
			get { return _filtername; }
		}

		public string Functionname
		{
			set { _function = value; }
			get { return _function; }
		}
		
		public string Groupname
		{
			set { _group = value; }
			get { return _group; }
		}
		
		public string Workspace
		{
			set { _workspace = value; }
			get { return _workspace; }
		}
		
		public string Variant
		{
			set { _variant = value; }
			get { return _variant; }
		}
		#endregion
	}
	#endregion

	#region iNetRfcFilterCollection
	/// <summary>
	/// Includes all RFC filters
	/// </summary>
	[Serializable()]
	public class RfcFilterCollection : CollectionBase
	{
		#region Member Variables

		/// <summary>
		/// Connection passed to every filter this collection creates or loads.
		/// </summary>
		public System.Data.SqlClient.SqlConnection _internalConn;
		/// <summary>
		/// The framework configuration last passed to setRelation. Until then it is null, and
		/// CreateNewRfcFilter would throw.
		/// </summary>
		FrameworkConfiguration Parent;


		#endregion

		#region Class Properties

			#region public RfcFilter this[int Id]
		public RfcFilter this[int Id]
		{
			get
			{
				// Linear search by record Id. Returns the first filter with that Id, or null if
				// there is none.
				foreach(RfcFilter c in this)
				{
					if (c.Id == Id)
						return c;
				}
				return null;
			}
		}
			#endregion

		#endregion

		#region public RfcFilter CreateNewRfcFilter() ...
		/// <summary>
		/// Creates a new RfcFilter instance and fills it with all required data, the object will not be stored til "AddRfcFilter" is called
		/// </summary>
		public RfcFilter CreateNewRfcFilter(int Filtertype, string Description, string ModifiedBy)
		{
			RfcFilter c = new RfcFilter();
			c._internalConn = _internalConn;
			c.Filtertype = Filtertype;
			// The owner key comes from Parent, so setRelation must have run on this collection
			// first.
			c.HostId = Parent.Id;
			c.Description = Description;
			c.LastModifiedBy = ModifiedBy;
			return c;
		}
		#endregion

		#region public void AddRfcFilter(ref RfcFilter c)
		/// <summary>
		/// Adds the new RfcFilter to the DB and to the collection and sets its id and timestamp
		/// </summary>
		public void AddRfcFilter(ref RfcFilter c)
		{
			// The timestamp is set before the insert so that the stored and in-memory values
			// match. The Id returned by the insert is written back through the ref parameter
			// before the object is listed.
			c.ChangeDate = DateTime.Now;
			c.Id = SqlAccess.DeveloperFunctionFilterSql.Insert(c.HostId, c.Filtertype, c.Filtername, c.Functionname, c.Groupname, c.Workspace, c.Variant, c.Description, c.LastModifiedBy, c.ChangeDate, _internalConn);
			this.InnerList.Add(c);
		}
		#endregion

		#region public void DeleteRfcFilter(RfcFilter c)
		/// <summary>
		/// Deletes the transmitted RfcFilter from the DB
		/// </summary>
		public void DeleteRfcFilter(RfcFilter c)
		{
			// Deletes the row by Id using the collection's connection.
			SqlAccess.DeveloperFunctionFilterSql.Delete(c.Id, _internalConn);
		}
		#endregion

		#region public void setRelation()
		/// <summary>
		/// Loads all RFC filters for the specified host
		/// </summary>
		public void setRelation(FrameworkConfiguration dc)
		{
			// Stores the parent first, so that later CreateNewRfcFilter calls use the same host Id
			// that this load selects by.
			this.Parent = dc;
			System.Data.SqlClient.SqlDataReader sqlResult;
			RfcFilter c;
			this.InnerList.Clear();

			sqlResult = DeveloperFunctionFilterSql.SelectByHostID(dc.Id, _internalConn);

			try
			{
				while(sqlResult.Read())
				{
					c = new RfcFilter();
					c._internalConn = _internalConn;
					c.setStandardProperties(sqlResult);

					// Columns 1 to 7 map to host id, filter type, name, function, group, workspace
					// and variant. A NULL string column makes its cast throw before the row is
					// added.
					c.HostId = (int)sqlResult[1];
					c.Filtertype = (int)sqlResult[2];
					c.Filtername = (string)sqlResult[3];
					c.Functionname = (string)sqlResult[4];
					c.Groupname = (string)sqlResult[5];
					c.Workspace = (string)sqlResult[6];
					c.Variant = (string)sqlResult[7];

					this.InnerList.Add(c);
				}

			}
			finally
			{
				sqlResult.Close();
			}

		}
		#endregion
	}
	#endregion

	#region iNetCoordinatorCollection
	/// <summary>
	/// Includes all foreign coordinators
	/// </summary>
	[Serializable()]
	public class ForeigniNetCoordinatorCollection : CollectionBase
	{
		#region Member Variables

		/// <summary>
		/// Connection passed to every coordinator created or loaded here.
		/// </summary>
		public System.Data.SqlClient.SqlConnection _internalConn;
		/// <summary>
		/// Set by setRelation. CreateNewiNetCoordinator reads it, so it must not be null at that
		/// point.
		/// </summary>
		FrameworkConfiguration Parent;

		#endregion

		#region public ForeigniNetCoordinator CreateNewiNetCoordinator...
		/// <summary>
		/// Creates a new coordinator instance and fills it with all required data, the object will not be stored til "AddiNetCoordinator" is called
		/// </summary>
		public ForeigniNetCoordinator CreateNewiNetCoordinator(string Description, string ModifiedBy)
		{
			ForeigniNetCoordinator c = new ForeigniNetCoordinator();
			c._internalConn = _internalConn;
			// The new coordinator belongs to the loaded framework configuration through its Id.
			c.HostId = Parent.Id;
			c.Description = Description;
			c.LastModifiedBy = ModifiedBy;

			return c;
		}
		#endregion

		#region Special Functions
		public ForeigniNetCoordinator this[string _name]
		{
			get
			{
				foreach(ForeigniNetCoordinator c in this)
				{
					// The comparison trims and lowercases both names, so " Alpha" matches "alpha".
					// The first match wins, and a null Name on any entry or a null argument
					// throws.
					if (c.Name.Trim().ToLower() == _name.Trim().ToLower())
						return c;
				}
				return null;
			}
		}
		#endregion

		#region public void AddiNetCoordinator(ref ForeigniNetCoordinator c)
		/// <summary>
		/// Adds the new coordinator to the DB and to the collection and sets its id and timestamp
		/// </summary>
		public void AddiNetCoordinator(ref ForeigniNetCoordinator c)
		{
			// Stamps ChangeDate, inserts the row, stores the new Id in the caller's variable, and
			// only then adds the object to the list.
			c.ChangeDate = DateTime.Now;
			c.Id = INetCoordinatorsSql.Insert(c.HostId, c.Name, c.Port, c.Description, c.LastModifiedBy, c.ChangeDate, _internalConn);
			this.InnerList.Add(c);
		}
		#endregion

		#region public void UpdateiNetCoordinator(ref ForeigniNetCoordinator c)
		/// <summary>
		/// Updates the coordinator in the DB and replaces it in the collection
		/// </summary>
		public void UpdateiNetCoordinator(ref ForeigniNetCoordinator c)
		{
			c.ChangeDate = DateTime.Now;
			// The database is updated even when no list entry has this Id; in that case the loop
			// below changes nothing.
			INetCoordinatorsSql.Update(c.Id, c.HostId, c.Name, c.Port, c.Description, c.LastModifiedBy, c.ChangeDate, _internalConn);
			for(int x = 0; x < InnerList.Count; x++)
			{
				// Every list slot holding the same Id is replaced by the passed object, so later
				// lookups return the updated instance.
				if (((ForeigniNetCoordinator)InnerList[x]).Id == c.Id)
					InnerList[x] = c;
			}
		}
		#endregion

		#region public void DeleteiNetCoordinator(ForeigniNetCoordinator c)
		/// <summary>
		/// Deletes the transmitted coordinator
		/// </summary>
		public void DeleteiNetCoordinator(ForeigniNetCoordinator c)
		{
			// The row is removed first. If the delete throws, the list is left unchanged.
			INetCoordinatorsSql.Delete(c.Id, _internalConn);
			this.InnerList.Remove(c);
		}
		#endregion
		#region public void setRelation()
		/// <summary>
		/// Loads all coordinators for the specified host
		/// </summary>
		public void setRelation(FrameworkConfiguration fw)
		{
			// Remembers the owner, then clears and refills the list from rows keyed by this
			// framework configuration's Id.
			this.Parent = fw;
			System.Data.SqlClient.SqlDataReader sqlResult;
			ForeigniNetCoordinator c;
			this.InnerList.Clear();

			sqlResult = INetCoordinatorsSql.SelectByHostID(fw.Id, _internalConn);

			try
			{
				while(sqlResult.Read())
				{
					c = new ForeigniNetCoordinator();
					c._internalConn = _internalConn;
					c.setStandardProperties(sqlResult);

					// Columns by position: 1 host id, 2 name, 3 port.
					c.HostId = (int)sqlResult[1];
					c.Name = (string)sqlResult[2];
					c.Port = (int)sqlResult[3];

					this.InnerList.Add(c);
				}

			}
			finally
			{
				sqlResult.Close();
			}

		}
		#endregion
	}
	#endregion

	#region iNetCoordinator
	/// <summary>
	/// Description of ForeigniNetCoordinator.
	/// </summary>
	[Serializable()]
	public class ForeigniNetCoordinator : iNetBase
	{
		#region Member Variables

		/// <summary>
		/// Connection used by Update. It is set by the collection when the object is created or
		/// loaded.
		/// </summary>
		public System.Data.SqlClient.SqlConnection _internalConn;
		private int _hostid;
		private string _name;
		private int _port;
		#endregion

		#region Public Functions
		public void Update()
		{
			// Refreshes ChangeDate and writes every field under the existing Id.
			ChangeDate = DateTime.Now;

			INetCoordinatorsSql.Update(Id, HostId, Name, Port, Description, LastModifiedBy, ChangeDate, _internalConn);

		}


		#endregion

		#region Class Properties

		public int HostId
		{
			set { _hostid = value; }
			get { return _hostid; }
		}

		public string Name
		{
			set { _name = value; }
			get { return _name; }
		}

		public int Port
		{
			set { _port = value; }
			get { return _port; }
		}
		#endregion
	}
	#endregion

	#region iNetProtocollCollection
	/// <summary>
	/// Includes all protocol entries
	/// </summary>
	[Serializable()]		
	public class ProtocolCollection : CollectionBase
	{
		#region Member Variables
		/// <summary>
		/// Connection used for counting, deleting and loading protocol entries.
		/// </summary>
		public System.Data.SqlClient.SqlConnection _internalConn;
		/// <summary>
		/// Stays null until setRelation runs; DeleteAll then does nothing.
		/// </summary>
		FrameworkConfiguration Parent;
		#endregion

		#region Special Function
		public int CountAll()
		{
			// Only the connection is passed, so this count is not narrowed to Parent's host.
			return FrameworkProtocolSql.RecordCount(_internalConn);
		}

		public void DeleteAll()
		{
			// Deletes rows only when an owner with a non-zero Id is known. Entries already in the
			// list stay there until setRelation reloads.
			if (Parent != null)
			{
				if (Parent.Id != 0)
					FrameworkProtocolSql.DeleteByHostID(Parent.Id, _internalConn);
			}
		}
		#endregion

		#region public void setRelation()
		/// <summary>
		/// Loads all protocol entries for the specified host
		/// </summary>
		public void setRelation(FrameworkConfiguration fw)
		{
			// Sets the owner used by DeleteAll and reloads all protocol entries for that framework
			// configuration's Id.
			this.Parent = fw;
			System.Data.SqlClient.SqlDataReader sqlResult;
			ProtocolEntry pe;
			this.InnerList.Clear();
			
			sqlResult = FrameworkProtocolSql.SelectByHostID(fw.Id, _internalConn);

			try
			{
				while(sqlResult.Read())
				{
					pe = new ProtocolEntry();

					pe._internalConn = _internalConn;
					pe.setStandardProperties(sqlResult);

					pe.HostId = (int)sqlResult[1];
					// Column 4 holds the binary content and column 3 the header text. The columns
					// are read out of order, but each one goes to its own property.
					pe.Binary = (byte[])sqlResult[4];
					pe.Header = (string)sqlResult[3];
					pe.Type = (int)sqlResult[2];

					this.InnerList.Add(pe);
				}

			}
			finally
			{
				sqlResult.Close();
			}
		}		
		#endregion
	}
	#endregion

	#region ProtocolEntry
	/// <summary>
	/// Description of ProtocolEntry.
	/// </summary>
	[Serializable()]		
	public class ProtocolEntry : iNetBase
	{
		#region Member Variables
		/// <summary>
		/// Connection used by AddEntry and Update. It must be set before either is called.
		/// </summary>
		public System.Data.SqlClient.SqlConnection _internalConn;
		private int _hostid;
		private byte [] _Binary;
		private string _Header;
		private int _Type;
		#endregion

		#region Public Function
		/// <summary>
		/// Fills every field from the arguments, with an empty description and the current time,
		/// then inserts the row and returns the Id that Insert gives back to the caller.
		/// </summary>
		public int AddEntry(int HostId, string HeaderText, int ProtocolType, byte[] Content, string Username)
		{
			this._Binary = Content;
			// Writes the inherited fields directly rather than through their properties.
			this._changedate = DateTime.Now;
			this._description = "";
			this._Header = HeaderText;
			this._hostid = HostId;
			this._lastModifiedBy = Username;
			this._Type = ProtocolType;
			return FrameworkProtocolSql.Insert(this.HostId, this.Type, this.Header, this.Binary, this.ChangeDate, this.LastModifiedBy, Description, _internalConn);

		}

		public void Update()
		{
			// Refreshes the timestamp, then writes all fields under the existing Id.
			ChangeDate = DateTime.Now;

			FrameworkProtocolSql.Update(Id, HostId, Type, Header, Binary, ChangeDate, LastModifiedBy, Description, _internalConn);

		}
		#endregion
		#region Class Properties

		public int HostId
		{
			set { _hostid = value; }
			get { return _hostid; }
		}

		public byte[] Binary
		{
			set { _Binary = value; }
			get { return _Binary; }
		}

		public string Header
		{
			set { _Header = value; }
			get { return _Header; }
		}

		public int Type
		{
			set { _Type = value; }
			get { return _Type; }
		}		
		#endregion
	}
	#endregion

	#region iNetConnectorCollection
	/// <summary>
	/// Includes all Connectors
	/// </summary>
	[Serializable()]
	public class ConnectorCollection : CollectionBase
	{
		#region Member Variables

		/// <summary>
		/// Connection passed to every connector this collection creates or loads.
		/// </summary>
		public System.Data.SqlClient.SqlConnection _internalConn;
		/// <summary>
		/// The owner set by setRelation, whose Id becomes the HostId of new connectors.
		/// </summary>
		FrameworkConfiguration Parent;

		#endregion

		#region public Connector CreateNewConnector...
		/// <summary>
		/// Creates a new Connector instance and fills it with all required data, the object will not be stored til "AddConnector" is called
		/// </summary>
		public Connector CreateNewConnector(string Description, string ModifiedBy)
		{
			Connector c = new Connector();
			c._internalConn = _internalConn;
			// Throws if setRelation has not run yet, because Parent is still null then.
			c.HostId = Parent.Id;
			c.Description = Description;
			c.LastModifiedBy = ModifiedBy;

			return c;
		}
		#endregion

		#region Special Functions
		public Connector this[string _name]
		{
			get
			{
				foreach(Connector c in this)
				{
					// The match is case-insensitive and ignores surrounding spaces. A null name on
					// either side throws.
					if (c.Name.Trim().ToLower() == _name.Trim().ToLower())
						return c;
				}
				return null;
			}
		}
		#endregion

		#region public void AddConnector(ref Connector c)
		/// <summary>
		/// Adds the new Connector to the DB and to the collection and sets its id and timestamp
		/// </summary>
		public void AddConnector(ref Connector c)
		{
			// The timestamp is set before the insert, the returned Id is stored through the ref
			// parameter, and the connector is listed only after a successful insert.
			c.ChangeDate = DateTime.Now;
			c.Id = ConnectorsSql.Insert(c.HostId, c.Name, c.Path, c.CompanyInformation, c.Description, c.ChangeDate, c.LastModifiedBy, _internalConn);
			this.InnerList.Add(c);
		}
		#endregion

		#region public void DeleteConnector(Connector c)
		/// <summary>
		/// Deletes the transmitted Connector
		/// </summary>
		public void DeleteConnector(Connector c)
		{
			// Deletes in the database first, then removes the object from the in-memory list.
			ConnectorsSql.Delete(c.Id, _internalConn);
			this.InnerList.Remove(c);
		}
		#endregion

		#region public void setRelation()
		/// <summary>
		/// Loads all Connectors for the specified host
		/// </summary>
		public void setRelation(FrameworkConfiguration fw)
		{
			// Records the owner, clears the list, and loads every connector row for the framework
			// configuration's Id.
			this.Parent = fw;
			System.Data.SqlClient.SqlDataReader sqlResult;
			Connector c;
			this.InnerList.Clear();

			sqlResult = ConnectorsSql.SelectByHostID(fw.Id, _internalConn);

			try
			{
				while(sqlResult.Read())
				{
					c = new Connector();
					c._internalConn = _internalConn;
					c.setStandardProperties(sqlResult);

					// Columns by position: 1 host id, 2 name, 3 path, 4 company information.
					c.HostId = (int)sqlResult[1];
					c.Name = (string)sqlResult[2];
					c.Path = (string)sqlResult[3];
					c.CompanyInformation = (string)sqlResult[4];

					this.InnerList.Add(c);
				}

			}
			finally
			{
				sqlResult.Close();
			}

		}
		#endregion
    }
    #endregion

    #region iNetConnector
    /// <summary>
    /// Description of Connector.
    /// </summary>
    [Serializable()]
    public class Connector : iNetBase
    {
        #region Class Variables
        public System.Data.SqlClient.SqlConnection _internalConn;
        private int _hostid;
        private string _name;
        private string _path;
        private string _companyInformation;
        /// <summary>
        /// Lazily loaded cache behind Metadatas.
        /// </summary>
        private ConnectorMetaDataCollection _metadatas;
        /// <summary>
        /// Lazily loaded cache behind DestinationClasses.
        /// </summary>
        private DestinationClassesCollection _DestinationClasses;
        #endregion

        #region Functions
        public void Update()
        {
            // Refreshes ChangeDate and writes all fields under the current Id.
            ChangeDate = DateTime.Now;

            ConnectorsSql.Update(Id, HostId, Name, Path, CompanyInformation, Description, ChangeDate, LastModifiedBy, _internalConn);

        }

        /// <summary>
        /// Loads this connector's own fields by record Id. The parameter name hides the inherited
        /// Id property inside the method, and if no row is found, the fields stay as they were.
        /// </summary>
        public void setRelation(int Id)
        {
            System.Data.SqlClient.SqlDataReader sqlResult;
            // Uses the same column layout as ConnectorCollection.setRelation, so the two loaders
            // fill a connector identically.
            sqlResult = ConnectorsSql.Select(Id, _internalConn);
            try
            {
                while (sqlResult.Read())
                {
                    this.setStandardProperties(sqlResult);
                    this.HostId = (int)sqlResult[1];
                    this.Name = (string)sqlResult[2];
                    this.Path = (string)sqlResult[3];
                    this.CompanyInformation = (string)sqlResult[4];

                }
            }
            finally
            {
                sqlResult.Close();
            }

        }
        #endregion

        #region Class Properties

        public int HostId
        {
            set { _hostid = value; }
            get { return _hostid; }
        }

        public string Name
        {
            set { _name = value; }
            get { return _name; }
        }

        public string Path
        {
            set { _path = value; }
            get { return _path; }
        }

        public string CompanyInformation
        {
            set { _companyInformation = value; }
            get { return _companyInformation; }
        }

        // function gets metadata and returns, if necessairy gets them from DB
        public ConnectorMetaDataCollection Metadatas
        {
            get
            {
                {
                    // Loaded on first read, then served from the cache.
                    if (_metadatas == null)
                        return this.getMetaDatas();
                    else return _metadatas;
                }
            }
        }
        public ConnectorMetaDataCollection getMetaDatas()
        {
            // Always builds a new collection from the database and replaces the cache with it.
            _metadatas = new ConnectorMetaDataCollection();
            _metadatas._internalConn = _internalConn;
            _metadatas.setRelation(this);
            return _metadatas;
        }

        // function gets destination classes and returns, if necessairy gets them from DB
        public DestinationClassesCollection DestinationClasses
        {
            get
            {
                {
                    // Loaded on first read, then served from the cache.
                    if (_DestinationClasses == null)
                        return this.getDestinationClasses();
                    else return _DestinationClasses;
                }
            }
        }
        public DestinationClassesCollection getDestinationClasses()
        {
            // Always builds a new collection from the database and replaces the cache with it.
            _DestinationClasses = new DestinationClassesCollection();
            _DestinationClasses._internalConn = _internalConn;
            _DestinationClasses.setRelation(this);
            return _DestinationClasses;
        }
        #endregion
    }
    #endregion
}
