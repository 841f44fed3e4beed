/*
 * Loads and maintains the code base components of one framework configuration and reads or writes
 * component metadata. ComponentRepository caches a ComponentCollection bound to the configuration;
 * the collection loads components by host id, creates unsaved ones that default to the
 * configuration's destination, and inserts or deletes rows. MetadataInfo reads and writes the
 * metadata of a component by its id on whatever connection is assigned to it.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Xml.Serialization;
using SourceCode.ServiceObjectModel.Server.DataStorage.SqlAccess;

namespace SourceCode.ServiceObjectModel.Server.DataStorage
{
	#region "ComponentRepository"
	/// <summary>
	/// ComponentRepository
	/// </summary>
	[Serializable()]
	public class ComponentRepository
	{
		public System.Data.SqlClient.SqlConnection _internalConn;
		private FrameworkConfiguration _relationFrameworkConfiguration;
		private ComponentCollection _Components;

		public void setRelation(FrameworkConfiguration fw)
		{
			_relationFrameworkConfiguration = fw;
		}
		[XmlArray("Components")]
		[XmlArrayItem("Component", typeof(Component))]
		public ComponentCollection Components
		{
			get
			{
				// The first read loads and caches the collection; later reads return it without
				// querying.
				if(_Components != null)
					return _Components;
				return getComponents();
			}
		}
		/// <summary>
		/// Queries every time and replaces the cache; setRelation and _internalConn must be set
		/// beforehand.
		/// </summary>
		public ComponentCollection getComponents()
		{
			_Components = new ComponentCollection();
			_Components._internalConn = this._internalConn;
			_Components.setRelation(_relationFrameworkConfiguration);
			return  _Components;
		}
	}
	/// <summary>
	/// Collection of Components
	/// </summary>
	[Serializable()]
	public class ComponentCollection : CollectionBase
	{
		public System.Data.SqlClient.SqlConnection _internalConn;
		private FrameworkConfiguration _relationFrameworkConfiguration;

		public Component FindComponentByGuid(string _guid)
		{
			foreach(Component _item in this)
				if(_item.GUID.Trim().ToLower() == _guid.Trim().ToLower())
					return _item;
			return null;
		}

		/// <summary>
		/// Matches Name after trimming and lower-casing both sides; first match or null, and
		/// FindComponentByGuid does the same on GUID.
		/// </summary>
		public Component this [string _name]
		{
			get
			{
				foreach(Component _item in this)
					if(_item.Name.Trim().ToLower() == _name.Trim().ToLower())
						return _item;
				return null;
			}
		}
		public void setRelation(FrameworkConfiguration fw)
		{
			_relationFrameworkConfiguration = fw;
			InnerList.Clear();
			// The configuration's Id is used as the host id; each row is mapped with the Component
			// column layout in setBaseObjectInfos.
			SqlDataReader drCodeBaseComponent = CodebaseComponentsSql.SelectByHostID(_relationFrameworkConfiguration.Id, _internalConn, null);
			try
			{
				while(drCodeBaseComponent.Read())
				{							
					Component _newCodeBaseComponent = new Component();
					_newCodeBaseComponent._internalConn = _internalConn;
					_newCodeBaseComponent.setBaseObjectInfos(drCodeBaseComponent);
					InnerList.Add(_newCodeBaseComponent);
				}
			}
			finally
			{
				drCodeBaseComponent.Close();
			}
		}
		/// <summary>
		/// HostID comes from the configuration's Id and the destination from its default; Name,
		/// GUID and BinaryData stay for the caller before AddComponent.
		/// </summary>
		public Component CreateNewComponent(string Description, string ModifiedBy)
		{
			Component newComponent = new Component ();
			newComponent._internalConn = _internalConn;
			newComponent.HostID=this._relationFrameworkConfiguration.Id;
			newComponent.DestinationId = _relationFrameworkConfiguration.DefaultDestination;
			newComponent.Description=Description;
			newComponent.LastModifiedBy=ModifiedBy;
			return newComponent;	 
		}
		public void AddComponent(ref Component c)
		{
			c.ChangeDate = System.DateTime.Now;
			// The key returned by the insert goes into Id before the object is appended, so Update
			// and the module collection can address it.
			c.Id = CodebaseComponentsSql.Insert(c.HostID, c.DestinationId, c.Name, c.BinaryData, c.GUID, c.ChangeDate, c.Description, c.LastModifiedBy, _internalConn, (SqlTransaction) null);
			InnerList.Add(c);
		}
		public void DeleteComponent(Component c)
		{
			CodebaseComponentsSql.Delete(c.Id, _internalConn, null);
			InnerList.Remove(c);
		}
	}
	#endregion

	#region "MetadataInfo"
	[Serializable()]
	public class MetadataInfo
	{
		public System.Data.SqlClient.SqlConnection _internalConn;

		/// <summary>
		/// Writes the metadata for the given component id directly, without loading a Component.
		/// </summary>
		public void Set(int ComponentId, byte[] Metadata)
		{
			CodebaseComponentsSql.SetMetadata(ComponentId, Metadata, _internalConn, null);
		}
		public byte[] Get(int ComponentId)
		{
			byte[] b = null;
			SqlDataReader dr = CodebaseComponentsSql.GetMetadata(ComponentId, _internalConn, null);
			try
			{
				// Column 0 of the last row is returned, or null when no row matches.
				while(dr.Read())
				{
					b = (byte[]) dr[0];
				}
			}
			finally
			{
				dr.Close();
			}
			return b;
		}
	}
	#endregion

}
