/*
 * Loads and maintains the component templates of one framework configuration.
 * ComponentTemplateRepository caches a ComponentTemplateCollection; the collection resolves a
 * cluster id for the configuration, loads the templates for it, and creates, inserts and deletes
 * them. ComponentTemplate reloads itself, writes itself back, and sets its lock indicator or
 * resets its per-server remoting and proxy flags through separate calls. The repository's
 * setRelation and _internalConn must both be set before ComponentTemplates is first read, since
 * loading reads the configuration's Id and queries on that connection.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Xml.Serialization;
using SourceCode.ServiceObjectModel.Server.DataStorage.SqlAccess;
using SourceCode.ServiceObjectModel.Core;
using SourceCode.ServiceObjectModel.Core.Configuration;

namespace SourceCode.ServiceObjectModel.Server.DataStorage
{
	/// <summary>
	/// ComponentTemplateRepository
	/// </summary>
	[Serializable()]
	public class ComponentTemplateRepository
	{
		public System.Data.SqlClient.SqlConnection _internalConn;
		private FrameworkConfiguration _relationFrameworkConfiguration;
		private ComponentTemplateCollection _ComponentTemplates;
		public void setRelation(FrameworkConfiguration fw)
		{
			_relationFrameworkConfiguration = fw;
		}

		[XmlArray("ComponentTemplates")]
		[XmlArrayItem("ComponentTemplate", typeof(ComponentTemplate))]

		public ComponentTemplateCollection ComponentTemplates
		{
			get
			{
				// The first read loads and caches the collection; later reads return the cached
				// one without querying.
				if(_ComponentTemplates != null)
					return _ComponentTemplates;
				return getComponentTemplates();
			}
		}
		/// <summary>
		/// Queries every time and replaces the cache, so calling it directly refreshes what
		/// ComponentTemplates returns afterwards.
		/// </summary>
		public ComponentTemplateCollection getComponentTemplates()
		{
			_ComponentTemplates = new ComponentTemplateCollection();
			_ComponentTemplates._internalConn = this._internalConn;
			_ComponentTemplates.setRelation(_relationFrameworkConfiguration);
			return  _ComponentTemplates;
		}
		
	}
	/// <summary>
	/// Collection of ComponentTemplates
	/// </summary>
	[Serializable()]
	public class ComponentTemplateCollection : CollectionBase
	{
		public System.Data.SqlClient.SqlConnection _internalConn;
		private FrameworkConfiguration _relationFrameworkConfiguration;
		/// <summary>
		/// Matches the GUID after trimming and lower-casing both sides; returns the first match or
		/// null.
		/// </summary>
		public ComponentTemplate FindComponentByGuid(string _guid)
		{
			foreach(ComponentTemplate _item in this)
				if(_item.GUID.Trim().ToLower() == _guid.Trim().ToLower())
					return _item;
			return null;
		}

		public ComponentTemplate this [string _filename]
		{
			get
			{
				foreach(ComponentTemplate _item in this)
					if(_item.Filename.Trim().ToLower() == _filename.Trim().ToLower())
						return _item;
				return null;
			}
		}
		/// <summary>
		/// Same first-match-or-null rule keyed on the integer Id; the string indexer matches
		/// Filename instead.
		/// </summary>
		public ComponentTemplate this [int _id]
		{
			get
			{
				foreach(ComponentTemplate _item in this)
					if(_item.Id == _id)
						return _item;
				return null;
			}
		}
		public void setRelation(FrameworkConfiguration fw)
		{
			_relationFrameworkConfiguration = fw;

			// The configuration's Id is the fallback cluster id, used when the cluster server
			// query returns no rows.
			int clusterid = _relationFrameworkConfiguration.Id;
			SqlDataReader drClusterServer = ClusterServersSql.SelectClusterID(_relationFrameworkConfiguration.Id, _internalConn, null); 
			try
			{
				while(drClusterServer.Read())
				{
					// Column 4 of the last row wins: rows holding 2 and then 5 leave clusterid at
					// 5.
					clusterid = (int)drClusterServer[4];
				}
			}
			finally
			{
				drClusterServer.Close();
			}
			// The list is cleared only after the cluster lookup, so if that query throws the
			// previous contents stay.
			InnerList.Clear();
			// Templates are selected by both the resolved cluster id and the configuration's Id.
			SqlDataReader drCodeBaseComponent = ComponentTemplatesSql.SelectModifiedByHostID(clusterid, _relationFrameworkConfiguration.Id, _internalConn, null); 
			try
			{
				while(drCodeBaseComponent.Read())
				{							
					ComponentTemplate _newCodeBaseComponent = new ComponentTemplate();
					_newCodeBaseComponent._internalConn = _internalConn;
					_newCodeBaseComponent.setStandardProperties(drCodeBaseComponent);
					_newCodeBaseComponent.HostID = (int)drCodeBaseComponent[1];
					_newCodeBaseComponent.GUID = (string)drCodeBaseComponent[2];
					_newCodeBaseComponent.Filename = (string)drCodeBaseComponent[3];
					_newCodeBaseComponent.Metadata = (byte[])drCodeBaseComponent[4];
					// Columns 10 and 9 hold the per-server remoting and proxy modified values;
					// only this bulk load reads them, so ComponentTemplate.setRelation leaves them
					// untouched.
					_newCodeBaseComponent.RemotingModified = (int)drCodeBaseComponent[10];
					_newCodeBaseComponent.ProxyModified = (int)drCodeBaseComponent[9];
					object o = drCodeBaseComponent[8];
					// A null lock column becomes 0 instead of failing the cast.
					_newCodeBaseComponent.LockIndicator = (o is System.DBNull)?0:(int)o;
					InnerList.Add(_newCodeBaseComponent);
				}
			}
			finally
			{
				drCodeBaseComponent.Close();
			}		
		}
		public ComponentTemplate CreateNewComponentTemplate(string Description, string ModifiedBy)
		{
			ComponentTemplate newComponentTemplate = new ComponentTemplate ();
			newComponentTemplate._internalConn = _internalConn;

			// Repeats the lookup from setRelation, so a new template's HostID is the cluster id
			// whenever a cluster server row exists, and the configuration's Id otherwise.
			int clusterid = _relationFrameworkConfiguration.Id;
			SqlDataReader drClusterServer = ClusterServersSql.SelectClusterID(_relationFrameworkConfiguration.Id, _internalConn, null); 
			try
			{
				while(drClusterServer.Read())
				{
					clusterid = (int)drClusterServer[4];
				}
			}
			finally
			{
				drClusterServer.Close();
			}
			newComponentTemplate.HostID=clusterid;
			newComponentTemplate.Description=Description;
			newComponentTemplate.LastModifiedBy=ModifiedBy;
			// Returned unsaved; GUID, Filename and Metadata stay for the caller to set before
			// AddComponentTemplate.
			return newComponentTemplate;	 
		}
		public void AddComponentTemplate(ref ComponentTemplate c)
		{
			c.ChangeDate = System.DateTime.Now;
			// The insert writes neither the lock indicator nor the modified flags; the key it
			// returns goes into Id.
			c.Id = ComponentTemplatesSql.Insert(c.HostID, c.GUID, c.Filename, c.Metadata, c.ChangeDate, c.Description, c.LastModifiedBy, _internalConn, (SqlTransaction) null);
			InnerList.Add(c);
		}
		public void DeleteComponentTemplate(ComponentTemplate c)
		{
			ComponentTemplatesSql.Delete(c.Id, _internalConn, null);
			InnerList.Remove(c);
		}

	}
	/// <summary>
	/// ComponentTemplate
	/// </summary>
	[Serializable()]
	public class ComponentTemplate: iNetBase
	{
		public System.Data.SqlClient.SqlConnection _internalConn;
		/// <summary>
		/// Reloads from the row with this Id using the collection's column layout, but reads
		/// neither column 9 nor 10, so ProxyModified and RemotingModified keep their values.
		/// </summary>
		public void setRelation(int id)
		{
			SqlDataReader drCodeBaseComponent = ComponentTemplatesSql.Select(id, _internalConn, null); 
			try
			{
				while(drCodeBaseComponent.Read())
				{							
					this.setStandardProperties(drCodeBaseComponent);
					this.HostID = (int)drCodeBaseComponent[1];
					this.GUID = (string)drCodeBaseComponent[2];
					this.Filename = (string)drCodeBaseComponent[3];
					this.Metadata = (byte[])drCodeBaseComponent[4];
					object o = drCodeBaseComponent[8];
					this.LockIndicator = (o is System.DBNull)?0:(int)o;
				}
			}
			finally
			{
				drCodeBaseComponent.Close();
			}
		}


		private int _hostid;
		public int HostID
		{
			get
			{
				return _hostid;
			}
			set
			{
				_hostid=value;
			}
		}
		private string _guid;
		public string GUID
		{
			get
			{
				return _guid;
			}
			set
			{
				_guid=value;
			}
		}		
		private string _filename;
		public string Filename
		{
			get
			{
				return _filename;
			}
			set
			{
				_filename=value;
			}
		}				

		private byte[] _metadata;
		public byte[] Metadata
		{
			get
			{
				return _metadata;
			}
			set
			{
				_metadata=value;
			}
		}							

		private int _lockIndicator;
		public int LockIndicator
		{
			get
			{
				return _lockIndicator;
			}
			set
			{
				_lockIndicator=value;
			}
		}
		private int _proxyModified;
		public int ProxyModified
		{
			get
			{
				return _proxyModified;
			}
			set
			{
				_proxyModified=value;
			}
		}
		private int _remotingModified;
		public int RemotingModified
		{
			get
			{
				return _remotingModified;
			}
			set
			{
				_remotingModified=value;
			}
		}
		public void Update()
		{
			ChangeDate = System.DateTime.Now;
			// LockIndicator and the modified flags are not part of this write; SetLockIndicator
			// and the Reset calls handle them.
			ComponentTemplatesSql.Update(Id, HostID, GUID, Filename, Metadata, ChangeDate, Description, LastModifiedBy, _internalConn, (SqlTransaction) null);
		}
		public void SetLockIndicator()
		{
			// Sends only Id and the current LockIndicator, so set the property before calling
			// this.
			ComponentTemplatesSql.SetLockIndicator(Id, LockIndicator, _internalConn, null);
		}
		public void ResetRemotingFlag(int serverID)
		{
			// Acts on this template's Id together with the given server id; the proxy variant
			// below takes the same pair.
			ComponentTemplatesSql.ResetRemotingFlag(Id, serverID, _internalConn, null);
		}
		public void ResetProxyFlag(int serverID)
		{
			ComponentTemplatesSql.ResetProxyFlag(Id, serverID, _internalConn, null);
		}

	}
}
