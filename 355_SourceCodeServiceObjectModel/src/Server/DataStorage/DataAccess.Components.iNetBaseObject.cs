/*
 * Shared base for code base components and modules, plus the Component and Module types and the
 * collection of a component's modules. iNetBaseObject holds host, destination, name, GUID and
 * binary data, loads the selected Destination lazily, and maps reader rows onto either subtype by
 * its column layout. A Component caches a ModuleCollection that loads modules by the component's
 * Id and creates new ones inheriting its host, destination and GUID; Component and Module each
 * reload by Id and write back with Update.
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
	/// Class iNetBaseObject.
	/// </summary>
	[Serializable()]
	public class iNetBaseObject :  iNetBase
	{
		public System.Data.SqlClient.SqlConnection _internalConn;
		private Destination _selectedDestination;
		public Destination SelectedDestination
		{
			get
			{
				// A destination id of 0 means none, so the cache is cleared and null returned.
				if(_DestinationId == 0)
				{
					_selectedDestination = null;
					return null;
				}
				// Reloads only when DestinationId differs from the cached destination's Id, e.g.
				// cached 3 with DestinationId 8 loads destination 8.
				if(_selectedDestination == null || _selectedDestination.Id != _DestinationId)
				{
					_selectedDestination = new Destination();
					_selectedDestination._internalConn = this._internalConn;
					_selectedDestination.setRelation(_DestinationId);
				}
				return _selectedDestination;
			}
		}
		private byte[] _BinaryData;
		public byte[] BinaryData
		{
			get
			{
				return _BinaryData;
			}
			set
			{
				_BinaryData=value;
			}
		}		
		private int _DestinationId;
		public int DestinationId
		{
			get
			{
				return _DestinationId;
			}
			set
			{
				_DestinationId=value;
			}
		}
		private string _GUID;
		public string GUID
		{
			get
			{
				return this._GUID;
			}
			set
			{
				this._GUID=value;
			}
		}

		private int _HostID;
		public int HostID
		{
			get
			{
				return _HostID;
			}
			set
			{
				_HostID=value;
			}
		}		
		private string _Name;
		public string Name
		{
			get
			{
				return _Name;
			}
			set
			{
				_Name=value;
			}
		}
		/// <summary>
		/// Components and modules share host in column 1 and destination in column 2, but a module
		/// holds its component id in column 3, moving name from 3 to 4, data from 4 to 5 and GUID
		/// from 5 to 6.
		/// </summary>
		public void setBaseObjectInfos(SqlDataReader dr)
		{
			this.setStandardProperties(dr);
			// Component and Module both derive from iNetBaseObject separately, so at most one
			// branch runs; any other subtype receives only the standard properties.
			if(this is Component)
			{
				((Component)this).HostID = (int)dr[1];
				((Component)this).GUID = (string)dr[5];
				((Component)this).Name = (string)dr[3];
				((Component)this).BinaryData = (byte[]) dr[4];
				((Component)this).DestinationId = (int)dr[2];
			
			}
			if(this is Module)
			{
				((Module)this).HostID = (int)dr[1];
				((Module)this).GUID = (string)dr[6];
				((Module)this).Name = (string)dr[4];
				((Module)this).BinaryData = (byte[])dr[5];
				((Module)this).DestinationId = (int)dr[2];
				((Module)this).CodebaseComponentId = (int)dr[3];
			}
		}


	}
	[Serializable()]
	public class Component: iNetBaseObject
	{
		private ModuleCollection _Modules;
		public void Update()
		{
			ChangeDate = System.DateTime.Now;
			// ChangeDate is stamped just before this write so the row records the time of the
			// call; the row is found by Id.
			CodebaseComponentsSql.Update(Id, HostID, DestinationId, Name, BinaryData, GUID, ChangeDate, Description, LastModifiedBy, _internalConn, (SqlTransaction) null);
		}
		public void setRelation(int id)
		{
			// When no row matches, fields keep their values; with several rows the last one wins.
			SqlDataReader drCodeBaseComponent = CodebaseComponentsSql.Select(id,_internalConn, null);
			try
			{
				while(drCodeBaseComponent.Read())
				{							
					this.setBaseObjectInfos(drCodeBaseComponent);
				}
			}
			finally
			{
				drCodeBaseComponent.Close();
			}
		}
		[XmlArray("Modules")]
		[XmlArrayItem("Module", typeof(Module))]

		public  ModuleCollection Modules
		{
			get
			{
				// The first read loads and caches the modules; later reads return the cached
				// collection.
				if(_Modules != null)
					return _Modules;
				return getModules();
			}
		}
		/// <summary>
		/// Queries every time and replaces the cache; this component's Id must already be set,
		/// since modules are selected by it.
		/// </summary>
		public ModuleCollection getModules()
		{
			_Modules = new ModuleCollection();
			_Modules._internalConn = this._internalConn;
			_Modules.setRelation(this);
			return _Modules;
		}
	}

	/// <summary>
	/// Collection of Modules
	/// </summary>
	[Serializable()]
	public class ModuleCollection : CollectionBase
	{
		public System.Data.SqlClient.SqlConnection _internalConn;
		private Component _relationComponent;

		/// <summary>
		/// Matches Name after trimming and lower-casing both sides; returns the first match or
		/// null.
		/// </summary>
		public Module this [string _name]
		{
			get
			{
				foreach(Module _item in this)
					if(_item.Name.Trim().ToLower() == _name.Trim().ToLower())
						return _item;
				return null;
			}
		}
		public void setRelation(Component comp)
		{
			_relationComponent = comp;
			InnerList.Clear();
			// Selects by the parent's Id; each row is mapped with the Module column layout.
			SqlDataReader drCodeBaseComponent = CodebaseModulesSql.SelectByComponentID(_relationComponent.Id, _internalConn, null);
			try
			{
				while(drCodeBaseComponent.Read())
				{							
					Module _newCodeBaseModule = new Module();
					_newCodeBaseModule._internalConn = _internalConn;
					_newCodeBaseModule.setBaseObjectInfos(drCodeBaseComponent);
					InnerList.Add(_newCodeBaseModule);
				}
			}
			finally
			{
				drCodeBaseComponent.Close();
			}
		}
		/// <summary>
		/// The new module takes the parent's Id as its component id and copies its host,
		/// destination and GUID; Name and BinaryData stay for the caller before AddModule.
		/// </summary>
		public Module CreateNewModule(string Description, string ModifiedBy)
		{
			Module newModule = new Module ();
			newModule._internalConn = _internalConn;
			newModule.CodebaseComponentId = this._relationComponent.Id;
			newModule.HostID = this._relationComponent.HostID;
			newModule.DestinationId = this._relationComponent.DestinationId;
			newModule.Description = Description;
			newModule.LastModifiedBy = ModifiedBy;
			newModule.GUID = this._relationComponent.GUID;
			return newModule;	 
		}
		public void AddModule(ref Module m)
		{
			m.ChangeDate = System.DateTime.Now;
			// The key returned by the insert goes into Id, so later Update or DeleteModule hit
			// this row.
			m.Id = CodebaseModulesSql.Insert(m.HostID, m.DestinationId, m.CodebaseComponentId, m.Name, m.BinaryData, m.GUID, m.ChangeDate, m.Description, m.LastModifiedBy, _internalConn, (SqlTransaction) null);
			InnerList.Add(m);
		}
		public void DeleteModule(Module m)
		{
			// The row is deleted by Id before the object leaves the list; Remove does nothing if
			// it is not there.
			CodebaseModulesSql.Delete(m.Id, _internalConn, null);
			InnerList.Remove(m);
		}
	}
	/// <summary>
	/// Class Module.
	/// </summary>
	[Serializable()]
	public class Module: iNetBaseObject
	{
		private int _componentId;
		public int CodebaseComponentId
		{
			get
			{
				return _componentId;
			}
			set
			{
				_componentId=value;
			}
		}
		public void Update()
		{
			ChangeDate = System.DateTime.Now;
			// Unlike Component.Update this also writes CodebaseComponentId, so reassigning it
			// moves the module to another component.
			CodebaseModulesSql.Update(Id, HostID, DestinationId, CodebaseComponentId, Name, BinaryData, GUID, ChangeDate, Description, LastModifiedBy, _internalConn, (SqlTransaction) null);
		}
		public void setRelation(int id)
		{
			// Fills the module through setBaseObjectInfos; with no matching row its fields keep
			// their values.
			SqlDataReader drCodeBaseModule = CodebaseModulesSql.Select(id,_internalConn, null);
			try
			{
				while(drCodeBaseModule.Read())
				{							
					this.setBaseObjectInfos(drCodeBaseModule);
				}
			}
			finally
			{
				drCodeBaseModule.Close();
			}
		}
	}
	
	
}
