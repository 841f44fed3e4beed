using System;
using System.Collections;

using System.Data;
using System.Data.SqlClient;

using SourceCode.ServiceObjectModel.Server.DataStorage.SqlAccess;


namespace SourceCode.ServiceObjectModel.Server.DataStorage
{
	#region general classes

	#region ConnectorMetaData
	/// <summary>
	/// ConnectorMetaDataCollection can be used to load MetaData collection of a specific connect instance
	/// or append a MetaData to another MetaData collection
	/// </summary>
	[Serializable()]
	public class ConnectorMetaDataCollection : CollectionBase 
	{
		#region member attributes

		/// <summary>
		/// This connection is handed to every child created or loaded here. It must be assigned
		/// before setRelation or any Add or Delete call.
		/// </summary>
		public SqlConnection _internalConn;
		private Connector _relationConnector;

		#endregion member attributes


		#region general methods

		/// <summary>
		/// Returns a ConnectorMetaData from the collection by its ID
		/// </summary>
		/// <param name="Id">the ConnectorMetaData id</param>
		/// <returns>a child ConnectorMetaData instance; otherwise null</returns>
		public ConnectorMetaData GetById(int Id)
		{
			// Linear scan; the first element with the id is returned.
			foreach (ConnectorMetaData cmd in this)
			{
				if (cmd.Id == Id)
				{
					return cmd;
				}
			}

			return null;
		}

		/// <summary>
		/// Gets a ConnectorMetaData from the collection by its keyname
		/// </summary>
		/// <param name="_name">Name to identify the ConnectorMetaData</param>
		/// <returns>a child ConnectorMetaData instance; otherwise null</returns>
		public ConnectorMetaData this[string _name]
		{
			get
			{
				foreach (ConnectorMetaData cmd in this)
				{
					// Trims and ignores case. A null _name, or an element with a null Keyname,
					// throws.
					if (cmd.Keyname.Trim().ToLower() == _name.Trim().ToLower())
						return cmd;
				}

				//otherwise
				return null;
			}
		}
		
		#endregion general methods

		#region specific methods

		/// <summary>
		/// Sets the relation to a Connector
		/// </summary>
		/// <param name="connector">The relation connector</param>
		public void setRelation(Connector connector)
		{
			//set connection to
			_relationConnector = connector;

			//clear list
			this.InnerList.Clear();

			SqlDataReader dr;
			// The connector must already have been persisted, because its Id selects the rows.
			dr = ConnectorsMetaDataSql.SelectByConnectorID(_relationConnector.Id, _internalConn, null);

			try
			{
				while(dr.Read())
				{
					ConnectorMetaData cm = new ConnectorMetaData();

					cm._internalConn = _internalConn;

					// Base fields are filled first. The columns below come from fixed positions in
					// the result set, so they must follow the column order of the select.
					cm.setStandardProperties(dr);
					
					cm.HostId = (int) dr[1];
					cm.Keyname = (string) dr[3];
					cm.Keytype = (string) dr[4];
					cm.ConnectorId = (int) dr[2];

					this.InnerList.Add(cm);
				}
			}
			finally
			{
				// Closing in finally releases the reader even if a cast fails midway. An open
				// reader would block further commands on the shared connection.
				dr.Close ();
			}

		}

		/// <summary>
		/// Creats a new MetaData with values from this collection
		/// </summary>
		/// <param name="Description">The MetaData description</param>
		/// <param name="ModifiedBy">The last modified by value</param>
		/// <returns>a valid ConnectorMetaData instance</returns>
		public ConnectorMetaData CreateNewMetaData(string Description, string ModifiedBy)
		{
			// This only builds the object and does not write it. setRelation must have run first,
			// otherwise _relationConnector is null. Keyname and Keytype still have to be set
			// before AddMetaData.
			ConnectorMetaData cmd = new ConnectorMetaData();

			cmd._internalConn	= _internalConn;
			cmd.ConnectorId		= _relationConnector.Id;
			cmd.HostId			= _relationConnector.HostId;
			cmd.Description		= Description;
			cmd.LastModifiedBy	= ModifiedBy;
			
			return cmd;
		}

		/// <summary>
		/// Adds a ConnectorMetaData instance to the database and to the collection
		/// </summary>
		/// <param name="cmd">The ConnectorMetaData instance to be added. The instance will be updated to the new ID.</param>
		public void AddMetaData(ref ConnectorMetaData cmd)
		{
			// The same timestamp is stored in the row and kept on the object.
			cmd.ChangeDate = DateTime.Now;
			// The id returned by the insert replaces the object's Id.
			cmd.Id = ConnectorsMetaDataSql.Insert(cmd.HostId, cmd.ConnectorId
				, cmd.Keyname, cmd.Keytype, cmd.ChangeDate, cmd.LastModifiedBy
				, cmd.Description, _internalConn, null);

			// The object is added to the list only after the insert returns. A failed insert
			// leaves the list unchanged.
			this.InnerList.Add(cmd);
		}

		/// <summary>
		/// Deletes a ConnectorMetaData instance from the database and the collection
		/// </summary>
		/// <param name="cmd">A valid ConnectorMetaData instance to be deleted</param>
		public void DeleteMetaData(ConnectorMetaData cmd)
		{
			// The row is deleted first. The list is changed only if the delete did not throw, and
			// removing an object not in the list does nothing.
			ConnectorsMetaDataSql.Delete(cmd.Id,_internalConn, null);
			this.InnerList.Remove(cmd);
		}

		#endregion specific methods
	}
		
	/// <summary>
	/// ConnectorMetaData instance. This class is used to load a single MetaData instance and/or store a meta data value
	/// </summary>
	[Serializable]
	public class ConnectorMetaData : iNetBase 
	{
		#region member attributes

		public SqlConnection _internalConn;

		private int _hostid = 0;
		private int _connectorId = 0;

		private string _keyname;
		private string _keytype;
		#endregion member attributes


		#region general methods

		/// <summary>
		/// Updates a connector meta data instance
		/// </summary>
		public void Update()
		{
			// ChangeDate is refreshed on every update, so the stored value reflects the last
			// write.
			this.ChangeDate = DateTime.Now;
			ConnectorsMetaDataSql.Update(Id, HostId
				, ConnectorId, Keyname, Keytype, ChangeDate
				, LastModifiedBy, Description, _internalConn, null);
		}
		#endregion general methods

		#region User Datamembers
		public int HostId
		{
			get{return _hostid;}
			set{_hostid = value;}
		}

		public int ConnectorId
		{
			get{return _connectorId;}
			set{_connectorId = value;}
		}

		public string Keyname
		{
			get{return _keyname;}
			set{_keyname = value;}
		}

		public string Keytype
		{
			get{return _keytype;}
			set{_keytype = value;}
		}
		#endregion
	}

	#endregion ConnectorMetaData

	#region Destinations
	/// <summary>
	/// DestinationClassesCollection can be used to load DestinationClasses collection of a specific connector instance
	/// or append a DestinationClass to another DestinationClasses collection
	/// </summary>
	[Serializable()]
	public class DestinationClassesCollection : CollectionBase 
	{
		#region member attributes

		public SqlConnection _internalConn;
		private Connector  _relationConnector;

		#endregion member attributes

		#region specific methods

		/// <summary>
		/// Sets the relation to a Connector
		/// </summary>
		/// <param name="connector">The relation connector</param>
		public void setRelation(Connector connector)
		{
			//set connection to
			_relationConnector = connector;
	
			//clear list
			this.InnerList.Clear();

			SqlDataReader dr;
			dr = DestinationClassesSql.SelectByConnectorID(_relationConnector.Id, _internalConn, null);

			try
			{
				while(dr.Read())
				{
					DestinationClass dc = new DestinationClass();

					dc._internalConn = _internalConn;

					dc.setStandardProperties(dr);
					
					// The connector id is in column 3 here but in column 2 for metadata. The
					// positions follow each table's select.
					dc.ConnectorId = (int) dr[3];
					dc.HostId = (int) dr[1];
					dc.Name = (string) dr[2];

					this.InnerList.Add(dc);
				}
			}
			finally
			{
				dr.Close ();
			}
		}
		#endregion specific methods

		#region general methods

		/// <summary>
		/// Gets a DestinationClass from the collection by its name
		/// </summary>
		/// <param name="_name">Name to identify the DestinationClass</param>
		/// <returns>a child DestinationClass instance; otherwise null</returns>
		public DestinationClass this[string _name]
		{
			get
			{
				foreach (DestinationClass dc in this)
				{
					// Trims and ignores case. The first match wins, and a null name throws.
					if (dc.Name.Trim().ToLower() == _name.Trim().ToLower().ToLower())
						return dc;
				}

				//otherwise
				return null;
			}
		}
		
		#endregion general methods

		#region Child methods
		/// <summary>
		/// Creats a new DestinationClass with values from this collection
		/// </summary>
		/// <param name="Description">The DestinationClass description</param>
		/// <param name="ModifiedBy">The last modified by value</param>
		/// <returns>a valid DestinationClass instance</returns>
		public DestinationClass CreateNewDestinationClass(string Description, string ModifiedBy)
		{
			// This is not persisted. setRelation must have been called first, and Name must be set
			// before AddDestinationClass.
			DestinationClass dc = new DestinationClass();

			dc._internalConn	= _internalConn;
			dc.HostId			= _relationConnector.HostId;
			dc.ConnectorId		= _relationConnector.Id;
			dc.Description		= Description;
			dc.LastModifiedBy	= ModifiedBy;

			return dc;
		}

		/// <summary>
		/// Adds a DestinationClass instance to the database and to the collection
		/// </summary>
		/// <param name="dc">The DestinationClass instance to be added. The instance will be updated to the new ID.</param>
		public void AddDestinationClass(ref DestinationClass dc)
		{
			dc.ChangeDate = DateTime.Now;
			// The insert's returned id becomes the object's Id. The object enters the list only
			// after a successful insert.
			dc.Id = DestinationClassesSql.Insert(dc.HostId, dc.Name, 
				dc.ConnectorId, dc.Description, dc.ChangeDate, dc.LastModifiedBy, _internalConn, null);

			this.InnerList.Add(dc);
		}

		/// <summary>
		/// Deletes an DestinationClass instance from the database and the collection
		/// </summary>
		/// <param name="dc">A valid DestinationClass instance to be deleted</param>
		public void DeleteDestinationClass(DestinationClass dc)
		{
			// The database delete comes first, so a failed delete leaves the list intact.
			DestinationClassesSql.Delete(dc.Id, _internalConn, null);
			this.InnerList.Remove(dc);
		}
		#endregion
	}
		
	/// <summary>
	/// DestinationClass instance. This class is used to load a single DestinationClass instance and/or store a meta data value
	/// </summary>
	[Serializable]
	public class DestinationClass : iNetBase 
	{
		#region member attributes

		public SqlConnection _internalConn;
		private Connector _selectedConnector = null;

		private int _hostid = 0;
		private int _connectorid = 0;

		private string _name;

		private DestinationCollection _destinations;

		#endregion member attributes

		#region general methods

		/// <summary>
		/// Updates a DestinationClasses instance
		/// </summary>
		public void Update()
		{
			ChangeDate = DateTime.Now;
			DestinationClassesSql.Update(this.Id, this.HostId
				, this.Name, this.ConnectorId
				, this.Description, this.ChangeDate, this.LastModifiedBy, _internalConn, null);
		}
		#endregion general methods

		#region User Datamembers

		public Connector SelectedConnector
		{
			get{
                // Id 0 means no related connector. The cache is dropped so a stale connector is
                // never returned.
                if (this.ConnectorId == 0)
                {
                    _selectedConnector = null;
                    return null;
                }
				
				// One time lookup:
				if (_selectedConnector == null || _selectedConnector.Id != _connectorid)
				{
					//Override 
					_selectedConnector = new Connector();
					_selectedConnector._internalConn = _internalConn;
					_selectedConnector.setRelation(_connectorid);
				}

				return _selectedConnector;
			}
		}

		public int HostId
		{
			get{return _hostid;}
			set{_hostid = value;}
		}

		public int ConnectorId
		{
			get{return _connectorid;}
			set{_connectorid = value;}
		}

		public string Name
		{
			get{return _name;}
			set{_name = value;}
		}
		#endregion

		//non persistance
		/// <summary>
		/// Sets the relation
		/// </summary>
		/// <param name="Id">The ID value</param>
		public void setRelation(int Id)
		{
			SqlDataReader dr;
			dr = DestinationClassesSql.Select(Id, _internalConn, null);

			try
			{
				// If no row matches, this object keeps its previous values. If several rows match,
				// the last row's values remain.
				while (dr.Read())
				{
					setStandardProperties(dr);
					
					this.HostId = (int) dr[1];
					this.Name = (string) dr[2];
					this.ConnectorId = (int) dr[3];
				}
			}
			finally
			{
				dr.Close();
			}
		}

		/// <summary>
		/// Destinations to be used for an DestinationClasses entry
		/// </summary>
		public DestinationCollection Destinations
		{
			get
			{
				// Loaded once and then cached. Call getDestinations to reload the list from the
				// database.
				if (_destinations != null)
					return _destinations;
				else 
					return getDestinations();
			}
		}

		/// <summary>
		/// Loads the Destinations
		/// </summary>
		/// <returns>a valid Destinations collection</returns>
		public DestinationCollection getDestinations()
		{
			// A new collection replaces the cached one, so earlier references keep their old
			// contents.
			_destinations = new DestinationCollection();
			_destinations._internalConn = _internalConn;
			_destinations.setRelation(this);
			return _destinations;
		}

    }
	#endregion Destinations

	#region ExtendedDestinationInformation
	[Serializable]
	public class DestinationCollection : CollectionBase 
	{
		#region member attributes

		public SqlConnection _internalConn;
		private DestinationClass _relationDestinationClass;

		#endregion member attributes

		#region general methods

		/// <summary>
		/// Gets a Destination from the collection by its name
		/// </summary>
		/// <param name="_name">Name to identify the DestinationClass</param>
		/// <returns>a child Destination instance; otherwise null</returns>
		public Destination this[string _name]
		{
			get
			{
				foreach (Destination d in this)
				{
					if (d.Name.Trim().ToLower() == _name.Trim().ToLower().ToLower())
						return d;
				}

				//otherwise
				return null;
			}
		}
		
		#endregion general methods

		#region specific methods

		/// <summary>
		/// Sets the relation to a DestinationClass
		/// </summary>
		/// <param name="destinationClass">The relation destinationClass</param>
		public void setRelation(DestinationClass destinationClass)
		{
			//set connection to
			_relationDestinationClass = destinationClass;
			
			//clear list
			this.InnerList.Clear();

			SqlDataReader dr;
			// The destination class must have a persisted Id.
			dr = DestinationsSql.SelectByDestinationClassID(_relationDestinationClass.Id, _internalConn, null);

			try
			{
				while(dr.Read())
				{
					Destination d = new Destination();

					d._internalConn = _internalConn;

					d.setStandardProperties(dr);

					d.Name = (string) dr[3];
					d.HostId = (int) dr[1];
					d.DestinationClassId = (int) dr[2];
					object shareWithOthers = dr[7];
					// A NULL column reads as false. Only the int value 1 counts as shared, so 0, 2
					// or any other value also reads as false.
					d.ShareWithOthers = !(shareWithOthers is DBNull) && (int)shareWithOthers == 1 ? true : false;

					this.InnerList.Add(d);
				}
			}
			finally
			{
				dr.Close ();
			}
		}
		#endregion specific methods
		#region child methods

		/// <summary>
		/// Creats a new Destination with values from this collection
		/// </summary>
		/// <param name="Description">The Destination description</param>
		/// <param name="ModifiedBy">The last modified by value</param>
		/// <returns>a valid Destination instance</returns>
		public Destination CreateNewDestination(string Description, string ModifiedBy)
		{
			// setRelation must have run first. Name and ShareWithOthers must be set before
			// AddDestination.
			Destination dest = new Destination();

			dest._internalConn          = _internalConn;
			dest.HostId             = _relationDestinationClass.HostId;
			dest.DestinationClassId = _relationDestinationClass.Id;
			dest.Description        = Description;
			dest.LastModifiedBy     = ModifiedBy;

			return dest;
		}

		/// <summary>
		/// Adds a Destination instance to the database and to the collection
		/// </summary>
		/// <param name="dest">The DestinationClass instance to be added. The instance will be updated to the new ID.</param>
		public void AddDestination(ref Destination dest)
		{
			dest.ChangeDate = DateTime.Now;
			// The flag is stored as 1 or 0, matching the read rule in setRelation.
			dest.Id = DestinationsSql.Insert(dest.HostId, dest.DestinationClassId,
				dest.Name, dest.Description, dest.ChangeDate, dest.LastModifiedBy, dest.ShareWithOthers ? 1 : 0, _internalConn, null);

			this.InnerList.Add(dest);
		}

		/// <summary>
		/// Deletes an DestinationClass instance from the database and the collection
		/// </summary>
		/// <param name="dest">A valid Destination instance to be deleted</param>
		public void DeleteDestination(Destination dest)
		{
			DestinationsSql.Delete(dest.Id, _internalConn, null);
			this.InnerList.Remove(dest);
		}
		#endregion
	}
		
	[Serializable]
	public class Destination : iNetBase 
	{
		#region member attributes

		public SqlConnection _internalConn;
		private DestinationClass _selectedDestinationClass;

		private int _hostid;
		private int _destinationclassid;

		private string _name;
		private bool _shareWithOthers;

		private DestinationSettingsCollection _DestinationSettings;

		#endregion member attributes

		#region general methods

		/// <summary>
		/// Updates a Destinations instance
		/// </summary>
		public void Update()
		{
			ChangeDate = DateTime.Now;
			DestinationsSql.Update(this.Id, this.HostId, this.DestinationClassId
				, this.Name, this.Description, this.ChangeDate, this.LastModifiedBy
				, ShareWithOthers ? 1 : 0, _internalConn, null);
		}
		#endregion general methods

		#region User Datamembers

		public DestinationClass SelectedDestinationClass
		{
			get
			{
                // Id 0 means no related destination class. The cache is dropped so a stale object
                // is not returned.
                if (this.DestinationClassId == 0)
                {
                    _selectedDestinationClass = null;
                    return null;
                }

				//One time lookup:
				if (_selectedDestinationClass == null || _selectedDestinationClass.Id != DestinationClassId)
				{
					_selectedDestinationClass = new DestinationClass();
					_selectedDestinationClass._internalConn = _internalConn;
					_selectedDestinationClass.setRelation(_destinationclassid);
				}

				return _selectedDestinationClass;
			}
		}

		public int HostId
		{
			get{return _hostid;}
			set{_hostid = value;}
		}

		public int DestinationClassId
		{
			get{return _destinationclassid;}
			set{_destinationclassid = value;}
		}

		public string Name
		{
			get{return _name;}
			set{_name = value;}
		}

		public bool ShareWithOthers
		{
			get{return _shareWithOthers;}
			set{_shareWithOthers = value;}
		}
		#endregion

		/// <summary>
		/// Sets the relation
		/// </summary>
		/// <param name="Id">The ID value</param>
		public void setRelation(int Id)
		{
			SqlDataReader dr;
			dr = DestinationsSql.Select(Id, _internalConn, null);

			try
			{
				// If no row matches, the fields are left unchanged. If several rows match, the
				// last one wins.
				while (dr.Read())
				{
					setStandardProperties(dr);

					this.HostId = (int) dr[1];
					this.DestinationClassId = (int) dr[2];
					this.Name = (string) dr[3];
					object shareWithOthers = dr[7];
					// Uses the same rule as the collection loader: NULL or any value other than 1
					// gives false.
					ShareWithOthers = !(shareWithOthers is DBNull) && (int)shareWithOthers == 1 ? true : false;

				}
			}
			finally
			{
				dr.Close ();
			}
		}

		/// <summary>
		/// DestinationSettings to be used for an Destinations entry
		/// </summary>
		public DestinationSettingsCollection DestinationSettings
		{
			get
			{
				// Cached after the first load. getDestinationSettings reloads it.
				if (_DestinationSettings != null)
					return _DestinationSettings;
				else 
					return getDestinationSettings();
			}
		}

		/// <summary>
		/// Loads the DestinationSettings
		/// </summary>
		/// <returns>a valid DestinationSettings collection</returns>
		public DestinationSettingsCollection getDestinationSettings()
		{
			// Replaces the cached collection with freshly loaded settings.
			_DestinationSettings = new DestinationSettingsCollection();
            _DestinationSettings._internalConn = _internalConn;
			_DestinationSettings.setRelation(this);
			return _DestinationSettings;
		}
	}

	[Serializable]
	public class DestinationSettingsCollection : CollectionBase 
	{
		#region member attributes
		
		public SqlConnection _internalConn;
		private Destination _relationDestination;

		#endregion member attributes

		#region general methods

		/// <summary>
		/// Gets a DestinationSetting from the collection by its key name
		/// </summary>
		/// <param name="_Keyname">Key name to identify the DestinationSetting</param>
		/// <returns>a child DestinationSetting instance; otherwise null</returns>
		public DestinationSetting this[string _Keyname]
		{
			get
			{
				foreach (DestinationSetting ds in this)
				{
					// Each setting's key name is loaded lazily from its metadata row, so the first
					// search can run one metadata query per setting. Matching trims both sides and
					// ignores case, and the first match wins. A null _Keyname throws.
					if (ds.KeyNameCloneOfMetadata.Trim().ToLower() == _Keyname.Trim().ToLower())
						return ds;
				}

				//otherwise
				return null;
			}
		}
		
		#endregion general methods

		#region specific methods

		/// <summary>
		/// Sets the relation to a Destination
		/// </summary>
		/// <param name="destination">The relation destination</param>
		public void setRelation(Destination destination)
		{
			//set connection to
			_relationDestination = destination;

			//clear list
			this.InnerList.Clear();

			SqlDataReader dr;
			dr = DestinationSettingsSql.SelectByDestinationID(_relationDestination.Id, _internalConn, null);

			try
			{
				while(dr.Read())
				{
					DestinationSetting ds = new DestinationSetting();
					
					ds._internalConn = _internalConn;

					ds.setStandardProperties(dr);

					// The destination id is in column 6 and the metadata id in column 2, which
					// follows the settings table's select.
					ds.DestinationId = (int) dr[6];
					ds.HostId = (int) dr[1];
					ds.MetaDataId = (int) dr[2];
					ds.KeyValue = (string) dr[3];

					this.InnerList.Add(ds);
				}
			}
			finally
			{
				dr.Close ();
			}
		}


		#endregion specific methods
		#region child methods

		/// <summary>
		/// Creats a new DestinationSetting with values from this collection
		/// </summary>
		/// <param name="Description">The DestinationSetting description</param>
		/// <param name="ModifiedBy">The last modified by value</param>
		/// <returns>a valid DestinationSetting instance</returns>
		public DestinationSetting CreateNewDestinationSetting(string Description, string ModifiedBy)
		{
			// setRelation must have run first. MetaDataId and KeyValue must be set before
			// AddDestinationSetting.
			DestinationSetting ds = new DestinationSetting();

			ds._internalConn       = _internalConn;
			ds.HostId          = _relationDestination.HostId;
			ds.DestinationId   = _relationDestination.Id;
			ds.Description     = Description;
			ds.LastModifiedBy  = ModifiedBy;
			
			return ds;
		}

		/// <summary>
		/// Adds a DestinationSetting instance to the database and to the collection
		/// </summary>
		/// <param name="ds">The DestinationClass instance to be added. The instance will be updated to the new ID.</param>
		public void AddDestinationSetting(ref DestinationSetting ds)
		{
			ds.ChangeDate = DateTime.Now;
			// The returned id becomes the object's Id. The list is updated only after the insert
			// succeeds.
			ds.Id = DestinationSettingsSql.Insert(ds.HostId
				, ds.MetaDataId, ds.KeyValue
				, ds.ChangeDate , ds.LastModifiedBy
				, ds.DestinationId, ds.Description, _internalConn, null);

			this.InnerList.Add(ds);
		}

		/// <summary>
		/// Deletes an DestinationClass instance from the database and the collection
		/// </summary>
		/// <param name="ds">A valid DestinationSetting instance to be deleted</param>
		public void DeleteDestinationSetting(DestinationSetting ds)
		{
			// The database delete comes first; the list is changed only if it succeeds.
			DestinationSettingsSql.Delete(ds.Id, _internalConn, null);
			this.InnerList.Remove(ds);
		}
		#endregion
	}
		
	[Serializable]
	public class DestinationSetting : iNetBase 
	{
		#region member attributes
		public SqlConnection _internalConn;

		private int _hostid = 0;
		private int _destinationid = 0;
		private int _metadataid = 0;

		private string _keynamecloneofmetadata = null;
		private string _keytypecloneofmetadata = null;
		private string _keyvalue;

		#endregion member attributes

		#region general methods

		/// <summary>
		/// Updates a DestinationSettings instance
		/// </summary>
		public void Update()
		{
			ChangeDate = DateTime.Now;
			DestinationSettingsSql.Update(this.Id, this.HostId, this.MetaDataId
				, this.KeyValue, this.ChangeDate , this.LastModifiedBy
				, this.DestinationId, this.Description, _internalConn, null);
		}
		#endregion general methods

		#region lazy loading methods
		/// <summary>
		/// Loads meta data information for this instance
		/// </summary>
		private void loadMetadataInfo()
		{
			SqlDataReader dr;
			dr = ConnectorsMetaDataSql.Select(MetaDataId, _internalConn, null);

			try
			{
				// If the id matches no row, both clone fields keep their current values. If
				// several rows come back, the last one wins.
				while(dr.Read())
				{

					this.KeyNameCloneOfMetadata = (string) dr[3];
					this.KeyTypeCloneOfMetaData = (string) dr[4];
				}
			}
			finally
			{
				dr.Close();
			}
		}
		#endregion lazy loading methods

		#region User Datamembers
		public int HostId
		{
			get{return _hostid;}
			set{_hostid = value;}
		}

		public int DestinationId
		{
			get{return _destinationid;}
			set{_destinationid = value;}
		}

		public int MetaDataId
		{
			get{return _metadataid;}
			set{_metadataid = value;}
		}

		public string KeyNameCloneOfMetadata
		{
			get
			{
                // Loads only while the value is null. If no metadata row exists, the value stays
                // null and every get queries again. One load fills the key name and the key type
                // together.
                if (_keynamecloneofmetadata == null)
                {
                    loadMetadataInfo();
                }

				return _keynamecloneofmetadata;
			}
			set{_keynamecloneofmetadata = value;}
		}

		public string KeyTypeCloneOfMetaData
		{
			get
			{
				// Shares the load with KeyNameCloneOfMetadata. Reading either property fills both.
				if (_keytypecloneofmetadata == null)
				{
					loadMetadataInfo();
				}

				return _keytypecloneofmetadata;
			}
			set{_keytypecloneofmetadata = value;}
		}

		public string KeyValue
		{
			get{return _keyvalue;}
			set{_keyvalue = value;}
		}
		#endregion

	}
	#endregion ExtendedDestinationInformation

	#region Applications
	/// <summary>
	/// ApplicationServerCollection can be used to load ApplicationServers collection of a specific framework host instance
	/// or append an AApplicationServer to another ApplicationServers collection
	/// </summary>
	[Serializable()]
	public class ApplicationServerCollection : CollectionBase 
	{
		#region member attributes

		public SqlConnection _internalConn;
		private FrameworkConfiguration _relationFrameworkConfiguration;

		#endregion member attributes

		#region specific methods

		/// <summary>
		/// Sets the relation to an FrameworkConfiguration
		/// </summary>
		/// <param name="fw">The relatione FrameworkConfiguration</param>
		public void setRelation(FrameworkConfiguration fw)
		{
			//set connection to
			_relationFrameworkConfiguration = fw;
			
			//clear list
			this.InnerList.Clear();

			SqlDataReader dr;
			// Servers are selected by the framework configuration's Id, which becomes each
			// server's HostId.
			dr = ApplicationServersSql.SelectByHostID(_relationFrameworkConfiguration.Id, _internalConn, null);

			try
			{
				while(dr.Read())
				{
					ApplicationServer asrv = new ApplicationServer();

					asrv._internalConn = _internalConn;

					asrv.setStandardProperties(dr);

					asrv.HostId = (int) dr[1];
					asrv.Name = (string) dr[2];
					// The column is read as a byte, so only 1 means enabled. A NULL value would
					// make this cast throw.
					asrv.AccessEnabled = (byte) dr[4] == 1 ? true : false;

					this.InnerList.Add(asrv);
				}
			}
			finally
			{
				dr.Close ();
			}
		}
		#endregion specific methods

		#region general methods
		/// <summary>
		/// Gets an ApplicationServer from the collection by its name
		/// </summary>
		/// <param name="_name">Name to identify the ApplicationServer</param>
		/// <returns>a child ApplicationServer instance; otherwise null</returns>
		public ApplicationServer this[string _name]
		{
			get
			{
				foreach (ApplicationServer asrv in this)
				{
					// Trims and ignores case. The first match wins, and a null name throws.
					if (asrv.Name.Trim().ToLower() == _name.Trim().ToLower().ToLower())
						return asrv;
				}

				//otherwise
				return null;
			}
		}
		#endregion general methods

		#region child methods
		/// <summary>
		/// Creats a new ApplicationServer with values from this collection
		/// </summary>
		/// <param name="Description">The ApplicationServer description</param>
		/// <param name="ModifiedBy">The last modified by value</param>
		/// <returns>a valid ApplicationServer instance</returns>
		public ApplicationServer CreateNewApplicationServer(string Description, string ModifiedBy)
		{
			ApplicationServer asrv = new ApplicationServer();

			asrv._internalConn     = _internalConn;
			asrv.HostId        = _relationFrameworkConfiguration.Id;
			asrv.Description   = Description;
			asrv.LastModifiedBy= ModifiedBy;
			// New servers start with access enabled unless the caller changes it.
			asrv.AccessEnabled = true;

			return asrv;
		}

		/// <summary>
		/// Adds an ApplicationServer instance to the database and to the collection
		/// </summary>
		/// <param name="asrv">The ApplicationServer instance to be added. The instance will be updated to the new ID.</param>
		public void AddApplicationServer(ref ApplicationServer asrv)
		{
			asrv.ChangeDate = DateTime.Now;
			// AccessEnabled is written as byte 1 or 0 to match the byte read on load.
			asrv.Id = ApplicationServersSql.Insert(asrv.HostId, asrv.Name, asrv.Description, 
				asrv.AccessEnabled ? (byte) 1 : (byte) 0 ,asrv.ChangeDate, asrv.LastModifiedBy, _internalConn, null);

			this.InnerList.Add(asrv);
		}

		/// <summary>
		/// Deletes an ApplicationServer instance from the database and the collection
		/// </summary>
		/// <param name="asrv">A valid ApplicationServer instance to be deleted</param>
		public void DeleteApplicationServer(ApplicationServer asrv)
		{
			// The row is deleted before the object leaves the list.
			ApplicationServersSql.Delete(asrv.Id, _internalConn, null);
			this.InnerList.Remove(asrv);
		}
		#endregion child methods
	}
		
	/// <summary>
	/// ApplicationServers instance. This class is used to load a single ApplicationServers instance and/or store an ApplicationServer entry
	/// </summary>
	[Serializable]
	public class ApplicationServer : iNetBase 
	{
		#region member attributes
		public SqlConnection _internalConn;
		private int _hostid = 0;

		private string _name;
		private bool _accessEnabled;

		private ApplicationInstanceCollection _ApplicationInstances;
		#endregion member attributes

		#region general methods

		/// <summary>
		/// Updates a ApplicationServers instance
		/// </summary>
		public void Update()
		{
			ChangeDate = DateTime.Now;
			ApplicationServersSql.Update(Id, HostId, Name, Description
				, AccessEnabled ? (byte) 1 : (byte) 0, ChangeDate
				, LastModifiedBy, _internalConn, null);
		}
		#endregion general methods

		#region User Datamembers
		public int HostId
		{
			get{return _hostid;}
			set{_hostid = value;}
		}

		public string Name
		{
			get{return _name;}
			set{_name = value;}
		}

		public bool AccessEnabled
		{
			get{return _accessEnabled;}
			set{_accessEnabled = value;}
		}

        #endregion

		/// <summary>
		/// ApplicationInstances to be used for an Applications entry
		/// </summary>
		public ApplicationInstanceCollection ApplicationInstances
		{
			get
			{
				// Cached after the first load. getApplicationInstances reloads it.
				if (_ApplicationInstances != null)
					return _ApplicationInstances;
				else 
					return getApplicationInstances();
			}
		}

		/// <summary>
		/// Loads the ApplicationInstances
		/// </summary>
		/// <returns>a valid ApplicationInstances collection</returns>
		public ApplicationInstanceCollection getApplicationInstances()
		{
			_ApplicationInstances = new ApplicationInstanceCollection();
			_ApplicationInstances._internalConn = _internalConn;
			_ApplicationInstances.setRelation(this);
			return _ApplicationInstances;
		}
    }
	#endregion Applications

	#region ApplicationInstances
	/// <summary>
	/// ApplicationInstanceCollection can be used to load ApplicationInstances collection of a specific ApplicationServer instance
	/// or append an AApplicationInstance to another ApplicationServers collection
	/// </summary>
	[Serializable()]
	public class ApplicationInstanceCollection : CollectionBase 
	{
		#region member attributes
		
		public SqlConnection _internalConn;
		private ApplicationServer _relationApplicationServer;


		#endregion member attributes

		#region general methods
		/// <summary>
		/// Gets an ApplicationInstance from the collection by its name
		/// </summary>
		/// <param name="_name">Name to identify the ApplicationInstance</param>
		/// <returns>a child ApplicationInstance instance; otherwise null</returns>
		public ApplicationInstance this[string _name]
		{
			get
			{
				foreach (ApplicationInstance ai in this)
				{
					// Trims and ignores case. The first match wins, and a null name throws.
					if (ai.Name.Trim().ToLower() == _name.Trim().ToLower().ToLower())
						return ai;
				}

				//otherwise
				return null;
			}
		}
		#endregion general methods

		#region specific methods
		/// <summary>
		/// Sets the relation to an ApplicationServer
		/// </summary>
		/// <param name="applicationServer">The relation ApplicationServer</param>
		public void setRelation(ApplicationServer applicationServer)
		{
			//set relation
			_relationApplicationServer = applicationServer;
			//clear list
			this.InnerList.Clear();

			SqlDataReader dr;
			dr = ApplicationInstancesSql.SelectByApplicationServerID(_relationApplicationServer.Id, _internalConn, null);

			try
			{
				while(dr.Read())
				{
					ApplicationInstance ai = new ApplicationInstance();

					ai._internalConn = _internalConn;

					ai.setStandardProperties(dr);

					ai.HostId = (int) dr[1];
					ai.ApplicationServerId = (int) dr[2];
					// The name is in column 4 and the enabled flag in column 5, which follows the
					// instance table's select.
					ai.Name = (string) dr[4];
					// The column is read as a byte, and only 1 means enabled. A NULL value makes
					// the cast throw.
					ai.AccessEnabled = (byte) dr[5] == 1 ? true : false;

					this.InnerList.Add(ai);
				}
			}
			finally
			{
				dr.Close ();
			}


		}
		#endregion specific methods

		#region child methods

		/// <summary>
		/// Creats a new ApplicationInstance with values from this collection
		/// </summary>
		/// <param name="Description">The ApplicationInstance description</param>
		/// <param name="ModifiedBy">The last modified by value</param>
		/// <returns>a valid ApplicationInstance instance</returns>
		public ApplicationInstance CreateNewApplicationInstance(string Description, string ModifiedBy)
		{
			ApplicationInstance ai = new ApplicationInstance();

			ai._internalConn         = _internalConn;
			ai.ApplicationServerId = _relationApplicationServer.Id;
			ai.HostId              = _relationApplicationServer.HostId;
			ai.Description         = Description;
			ai.LastModifiedBy      = ModifiedBy;
			// New instances start with access enabled.
			ai.AccessEnabled       = true;
			
			return ai;
		}

		/// <summary>
		/// Adds an ApplicationInstance instance to the database and to the collection
		/// </summary>
		/// <param name="ai">The ApplicationInstance instance to be added. The instance will be updated to the new ID.</param>
		public void AddApplicationInstance(ref ApplicationInstance ai)
		{
			ai.ChangeDate = DateTime.Now;
			// The flag is stored as byte 1 or 0. The returned id becomes the object's Id.
			ai.Id = ApplicationInstancesSql.Insert(ai.HostId, ai.ApplicationServerId,
				ai.Description, ai.Name, ai.AccessEnabled ? (byte) 1 : (byte) 0 , ai.ChangeDate, 
				ai.LastModifiedBy, _internalConn, null);

			this.InnerList.Add(ai);
		}

		/// <summary>
		/// Deletes an ApplicationInstance instance from the database and the collection
		/// </summary>
		/// <param name="ai">A valid ApplicationInstance instance to be deleted</param>
		public void DeleteApplicationInstance(ApplicationInstance ai)
		{
			// The row is deleted first; the list changes only if the delete succeeds.
			ApplicationInstancesSql.Delete(ai.Id, _internalConn, null);
			this.InnerList.Remove(ai);
		}
		#endregion child methods
	}
		
	/// <summary>
	/// ApplicationInstances instance. This class is used to load a single ApplicationInstances instance and/or store an ApplicationInstances entry
	/// </summary>
	[Serializable]
	public class ApplicationInstance : iNetBase 
	{
		#region member attributes
		public SqlConnection _internalConn;

		private int _hostid = 0;
		private int _ApplicationServerId = 0;

		private string _name;
		private bool _accessenabled = false;

		private ApplicationInstanceComponentCollection _InstanceComponents;
		#endregion member attributes

		#region general methods

		/// <summary>
		/// Updates a ApplicationInstances instance
		/// </summary>
		public void Update()
		{
			ChangeDate = DateTime.Now;
			ApplicationInstancesSql.Update(this.Id, this.HostId
				, this.ApplicationServerId, this.Description, this.Name
				, AccessEnabled ? (byte) 1 : (byte) 0, this.ChangeDate
				, this.LastModifiedBy, _internalConn, null);
		}

		#endregion general methods

		#region User Datamembers
		public int HostId
		{
			get{return _hostid;}
			set{_hostid = value;}
		}

		public int ApplicationServerId
		{
			get{return _ApplicationServerId;}
			set{_ApplicationServerId = value;}
		}

		public string Name
		{
			get{return _name;}
			set{_name = value;}
		}

		public bool AccessEnabled
		{
			get{return _accessenabled;}
			set{_accessenabled = value;}
		}

        #endregion User Datamembers

		/// <summary>
		/// InstanceComponents to be used for an ApplicationInstances entry
		/// </summary>
		public ApplicationInstanceComponentCollection InstanceComponents
		{
			get
			{
				// Cached after the first load. getInstanceComponents reloads it.
				if (_InstanceComponents != null)
					return _InstanceComponents;
				else 
					return getInstanceComponents();
			}
		}

		/// <summary>
		/// Loads the InstanceComponents
		/// </summary>
		/// <returns>a valid InstanceComponents collection</returns>
		public ApplicationInstanceComponentCollection getInstanceComponents()
		{
			_InstanceComponents = new ApplicationInstanceComponentCollection();
			_InstanceComponents._internalConn = _internalConn;
            _InstanceComponents.setRelation(this);
			return _InstanceComponents;
		}
    }

	#region ApplicationInstanceComponentCollection
	/// <summary>
	/// ApplicationInstanceComponentCollection can be used to load ApplicationInstanceComponents collection of a specific ApplicationInstance instance
	/// or append an AApplicationInstanceComponent to another ApplicationInstanceComponents collection
	/// </summary>
	[Serializable()]
	public class ApplicationInstanceComponentCollection : CollectionBase 
	{
		#region member attributes

		public SqlConnection _internalConn;
		private ApplicationInstance _relationApplicationInstance;

		#endregion member attributes
		#region general methods
		/// <summary>
		/// Gets an ApplicationInstanceComponentCollection from the collection by its Guid
		/// </summary>
		/// <param name="_Guid">Guid to identify the ApplicationInstanceComponent</param>
		/// <returns>a child ApplicationInstanceComponent instance; otherwise null</returns>
		public ApplicationInstanceComponent this[string _Guid]
		{
			get
			{
				foreach (ApplicationInstanceComponent aic in this)
				{
					// Unlike the name indexers, this comparison is exact and case-sensitive. Each
					// element resolves its codebase component here, which can query the database
					// once per component the first time.
					if(aic.getCodebaseComponentInfo().GUID == _Guid)
						return aic;
				}

				//otherwise
				return null;
			}
		}

		/// <summary>
		/// Locates a codebaseId in ApplicationInstace context
		/// </summary>
		/// <param name="componentId">The codebase componentId</param>
		/// <returns>a valid ai or null</returns>
		public ApplicationInstanceComponent FindByCodebaseComponentId(int componentId)
		{
			foreach (ApplicationInstanceComponent ai in this)
			{
				// Returns the first component whose CodebaseId matches, or null.
				if (ai.CodebaseId == componentId) return ai;
			}

			return null;
		}
		#endregion general methods

		#region specific methods
		/// <summary>
		/// Sets the relation to an ApplicationInstance
		/// </summary>
		/// <param name="applicationInstance">The relation ApplicationInstance</param>
		public void setRelation(ApplicationInstance applicationInstance)
		{
			//set relation
			_relationApplicationInstance = applicationInstance;
			//clear list
			this.InnerList.Clear();

			SqlDataReader dr;
			dr = ApplicationInstanceComponentsSql.SelectByApplicationInstanceID(_relationApplicationInstance.Id, _internalConn, null);

			try
			{
				while(dr.Read())
				{
					ApplicationInstanceComponent aic = new ApplicationInstanceComponent();

					aic._internalConn = this._internalConn;

					aic.SetBaseObjectInfos(dr);

					// The codebase id is read from column 4 after the base fields are set.
					aic.CodebaseId = (int) dr[4];

					this.InnerList.Add(aic);
				}
			}
			finally
			{
				dr.Close ();
			}
		}
		#endregion specific methods
		#region child methods

		/// <summary>
		/// Creats a new ApplicationInstanceComponent with values from this collection
		/// </summary>
		/// <param name="Description">The ApplicationInstanceComponent description</param>
		/// <param name="ModifiedBy">The last modified by value</param>
		/// <returns>a valid ApplicationInstanceComponent instance</returns>
		public ApplicationInstanceComponent CreateNewApplicationInstanceComponent(string Description, string ModifiedBy)
		{
			// Not persisted yet. DestinationId and CodebaseId must be set before
			// AddApplicationInstanceComponent.
			ApplicationInstanceComponent aic = new ApplicationInstanceComponent();

			aic._internalConn          = _internalConn;
			aic.ApplicationInstanceId  = _relationApplicationInstance.Id;
			aic.HostId                 = _relationApplicationInstance.HostId;
			aic.Description            = Description;
			aic.LastModifiedBy         = ModifiedBy;
			
			return aic;
		}

		/// <summary>
		/// Adds an ApplicationInstanceComponent instance to the database and to the collection
		/// </summary>
		/// <param name="aiobj">The ApplicationInstanceComponent instance to be added. The instance will be updated to the new ID.</param>
		public void AddApplicationInstanceComponent(ref ApplicationInstanceComponent aiobj)
		{
			aiobj.ChangeDate = DateTime.Now;
			// The returned id becomes the object's Id, and the object is listed only after the
			// insert.
			aiobj.Id = ApplicationInstanceComponentsSql.Insert(aiobj.HostId, 
				aiobj.ApplicationInstanceId, aiobj.DestinationId, aiobj.CodebaseId, 
				aiobj.Description, aiobj.ChangeDate, aiobj.LastModifiedBy, _internalConn, null);

			this.InnerList.Add(aiobj);
		}

		/// <summary>
		/// Deletes an ApplicationInstanceComponent instance from the database and the collection
		/// </summary>
		/// <param name="aiobj">A valid ApplicationInstanceComponent instance to be deleted</param>
		public void DeleteApplicationInstanceComponent(ApplicationInstanceComponent aiobj)
		{
			ApplicationInstanceComponentsSql.Delete(aiobj.Id, _internalConn, null);
			this.InnerList.Remove(aiobj);
		}
		#endregion
	}
	#endregion ApplicationInstanceComponentCollection
		
	/// <summary>
	/// ApplicationInstanceComponent instance. This class is used to load a single ApplicationInstanceComponent instance 
	/// and/or store an ApplicationInstanceComponent entry
	/// </summary>
	[Serializable]
	public class ApplicationInstanceComponent : iNetInstanceBase 
	{
		#region member attributes
		#region Variablendeklaration
		private int _ApplicationInstanceId = 0;

		private int _CodebaseId = 0;
		private ComponentTemplate _internalCodebaseComponent;

		private ApplicationInstanceModuleCollection _ApplicationInstanceModules;
		#endregion Variablendeklaration
		#endregion member attributes

		#region general methods

		/// <summary>
		/// Sets the relation property
		/// </summary>
		/// <param name="id">The primary key value</param>
		public void setRelation(int id)
		{
			SqlDataReader dr;
			dr = ApplicationInstanceComponentsSql.Select(id, _internalConn, null);

			try
			{
				// If no row matches, the fields are left unchanged. If several rows match, the
				// last one wins.
				while (dr.Read())
				{
					SetBaseObjectInfos(dr);

					CodebaseId = (int) dr[4];
				}
			}
			finally
			{
				dr.Close();
			}
		}

        /// <summary>
        /// Updates an ApplicationInstanceComponent instance
        /// </summary>
        public void Update()
        {
            ChangeDate = DateTime.Now;
            // ChangeDate is refreshed before the write so the row and the object agree.
            ApplicationInstanceComponentsSql.Update(this.Id, this.HostId, this.ApplicationInstanceId, this.DestinationId, this.CodebaseId, this.Description, this.ChangeDate, this.LastModifiedBy, _internalConn, null);
        }

        /// <summary>
        /// Deletes an ApplicationInstanceComponent instance.
        /// </summary>
        public void Delete()
        {
            // Only the row is removed. Any collection holding this object keeps it until reloaded.
            ApplicationInstanceComponentsSql.Delete(Id, _internalConn, null);
        }

        #endregion general methods

        #region User Datamembers
        public int ApplicationInstanceId
		{
			get{return _ApplicationInstanceId;}
			set{_ApplicationInstanceId = value;}
		}

		public int CodebaseId
		{
			get{return _CodebaseId;}
			set{_CodebaseId = value;}
		}

		/// <summary>
		/// Codebase component information
		/// </summary>
		public ComponentTemplate getCodebaseComponentInfo()
		{
			// The cached template is reused only while it still matches CodebaseId. Changing
			// CodebaseId makes the next call load the template again.
			if (_internalCodebaseComponent == null || _internalCodebaseComponent.Id != CodebaseId)
			{
				_internalCodebaseComponent = new ComponentTemplate();
                _internalCodebaseComponent._internalConn = this._internalConn;
	            _internalCodebaseComponent.setRelation(CodebaseId);
			}

			return _internalCodebaseComponent;
		}


        #endregion User Datamembers

		/// <summary>
		/// ApplicationInstanceModules to be used for an ApplicationInstanceComponents entry
		/// </summary>
		public ApplicationInstanceModuleCollection ApplicationInstanceModules
		{
			get
			{
				if (_ApplicationInstanceModules != null)
					return _ApplicationInstanceModules;
				else 
					return getApplicationInstanceModules();
			}
		}

		/// <summary>
		/// Loads the ApplicationInstanceModules
		/// </summary>
		/// <returns>a valid ApplicationInstanceModules collection</returns>
		public ApplicationInstanceModuleCollection getApplicationInstanceModules()
		{
			// The result is not stored in _ApplicationInstanceModules, so each read of
			// ApplicationInstanceModules builds and loads a new collection.
			ApplicationInstanceModuleCollection aim;
			aim = new ApplicationInstanceModuleCollection();
			aim._internalConn = this._internalConn;
			aim.setRelation(this);
			return aim;
		}
    }
	#endregion ApplicationInstances

	#endregion general classes
}
