/*
 * Loads, creates and deletes the module and method records that sit under an application instance
 * component, keeping an in-memory list that mirrors each table. A collection is bound to its
 * parent through setRelation, which clears the list and refills it from the database. CreateNew
 * then copies the parent's Id, host and destination into an unsaved, enabled object, and Add
 * inserts it, stores the returned key and appends it. Each collection hands its connection to
 * every item it builds, so the connection must be assigned and open before setRelation runs.
 */
using System;
using System.Data.SqlClient;
using System.Xml.Serialization;
using System.Collections;
using SourceCode.ServiceObjectModel.Server.DataStorage.SqlAccess;

namespace SourceCode.ServiceObjectModel.Server.DataStorage
{
	/// <summary>
	/// ApplicationInstanceModuleCollection
	/// </summary>
	[Serializable()]
	public class ApplicationInstanceModuleCollection : CollectionBase
	{
		/// <summary>
		/// Passed to every SQL helper call and to each item this collection loads or creates, so it
		/// must be open before setRelation, Add or Delete is called.
		/// </summary>
		public System.Data.SqlClient.SqlConnection _internalConn;
		/// <summary>
		/// Set by setRelation; CreateNewApplicationInstanceModule reads its Id, host and
		/// destination, so calling that first fails on a null reference.
		/// </summary>
		private ApplicationInstanceComponent _relationAppComp;

		/// <summary>
		/// Compares trimmed, lower-cased names, so " Orders " finds "orders"; returns the first
		/// match or null, and a null key or item name throws.
		/// </summary>
		public ApplicationInstanceModule this [string _Modulename]
		{
			get
			{
				foreach(ApplicationInstanceModule _item in this)
					if(_item.ModuleName.Trim().ToLower() == _Modulename.Trim().ToLower())
						return _item;
				return null;
			}
		}
		public void setRelation(ApplicationInstanceComponent AppComp)
		{
			_relationAppComp = AppComp;
			// Clearing before the read makes setRelation a full reload: calling it twice leaves
			// one copy of each row, not two.
			InnerList.Clear();
			SqlDataReader drApplicationInstance = ApplicationInstanceModulesSql.SelectByApplicationInstanceComponentID(_relationAppComp.Id, _internalConn, null); 
			try
			{
				while(drApplicationInstance.Read())
				{							
					ApplicationInstanceModule _newModule = new ApplicationInstanceModule();
					_newModule._internalConn = _internalConn;
					// Because the new object is a module, SetBaseObjectInfos fills host,
					// destination, component id, description and access flag; column 3 then
					// supplies the name.
					_newModule.SetBaseObjectInfos(drApplicationInstance);
					_newModule.ModuleName = (string)drApplicationInstance[3];
					InnerList.Add(_newModule);
				}
			}
			finally
			{
				// Closing in finally frees the shared connection for the next command even when a
				// cast inside the loop throws.
				drApplicationInstance.Close();
			}
		}
		/// <summary>
		/// Nothing is written here; ModuleName is left null, so the caller sets it before
		/// AddApplicationInstanceModule inserts the row.
		/// </summary>
		public ApplicationInstanceModule CreateNewApplicationInstanceModule(string Description, string ModifiedBy)
		{
			ApplicationInstanceModule newAIModule = new ApplicationInstanceModule ();
			newAIModule._internalConn = _internalConn;
			newAIModule.ApplicationInstanceComponentId=this._relationAppComp.Id;
			newAIModule.DestinationId = this._relationAppComp.DestinationId;
			newAIModule.HostId=this._relationAppComp.HostId;
			newAIModule.Description=Description;
			newAIModule.LastModifiedBy=ModifiedBy;
			newAIModule.AccessEnabled=true;
			return newAIModule;	 
		}
		public void AddApplicationInstanceModule(ref ApplicationInstanceModule aiobj)
		{
			// Stamped before the insert so the stored row and the object carry the same change
			// date.
			aiobj.ChangeDate = System.DateTime.Now;
			// The insert returns the new key, which is written into Id so later Update or Delete
			// target this row; the access flag goes in as byte 1 or 0.
			aiobj.Id = ApplicationInstanceModulesSql.Insert(aiobj.HostId, aiobj.DestinationId, aiobj.ModuleName, aiobj.ApplicationInstanceComponentId, (byte) (aiobj.AccessEnabled?1:0), aiobj.Description, aiobj.ChangeDate, aiobj.LastModifiedBy, _internalConn, (SqlTransaction) null);
			// Appended only after the insert returns, so an insert that throws leaves the list
			// unchanged.
			InnerList.Add(aiobj);
		}
		public void DeleteApplicationInstanceModule(ApplicationInstanceModule aiobj)
		{
			// The row is deleted by Id first, then the object leaves the list; Remove does nothing
			// if the object is not in it.
			ApplicationInstanceModulesSql.Delete(aiobj.Id, _internalConn, null);
			InnerList.Remove(aiobj);
		}

	}
	/// <summary>
	/// ApplicationInstanceMethod
	/// </summary>
	[Serializable()]
	public class ApplicationInstanceMethod : iNetInstanceBase
	{
		/// <summary>
		/// Reloads by Id; SetBaseObjectInfos fills every field, the name from column 3 included.
		/// With no matching row the fields keep their values, with several the last row wins.
		/// </summary>
		public void setRelation(int id)
		{
			SqlDataReader drApplicationInstance = ApplicationInstanceMethodsSql.Select(id, _internalConn, null); 
			try
			{
				while(drApplicationInstance.Read())
				{							

					SetBaseObjectInfos(drApplicationInstance);
				}
			}
			finally
			{
				drApplicationInstance.Close();
			}
		}
		/// <summary>
		/// Writes every field back to the row with this Id after stamping ChangeDate, so Id must
		/// come from a load or an insert.
		/// </summary>
		public void Update()
		{
			ChangeDate = System.DateTime.Now;
			ApplicationInstanceMethodsSql.Update(Id, HostId, DestinationId, MethodName , ApplicationInstanceModuleId, (byte) (AccessEnabled?1:0), Description, ChangeDate, LastModifiedBy, _internalConn, (SqlTransaction) null);
		}
		/// <summary>
		/// Persisted as a byte column; SetBaseObjectInfos maps 1 to true and any other value to
		/// false.
		/// </summary>
		private bool _AccessEnabled;
		public bool AccessEnabled
		{
			get
			{
				return _AccessEnabled;
			}
			set
			{
				_AccessEnabled=value;
			}
		}
		private string _MethodName;
		public string MethodName
		{
			get
			{
				return _MethodName;
			}
			set
			{
				_MethodName=value;
			}
		}

		private int _ApplicationInstanceModuleId;
		public int ApplicationInstanceModuleId
		{
			get
			{
				return _ApplicationInstanceModuleId;
			}
			set
			{
				_ApplicationInstanceModuleId=value;
			}
		}		
	}
	/// <summary>
	/// ApplicationInstanceMethodCollection
	/// </summary>
	[Serializable()]
	public class ApplicationInstanceMethodCollection : CollectionBase
	{
		public System.Data.SqlClient.SqlConnection _internalConn;
		private ApplicationInstanceModule _relationAppComp;

		/// <summary>
		/// Same trimmed, case-insensitive first-match lookup as the module collection, keyed on
		/// MethodName; null when nothing matches.
		/// </summary>
		public ApplicationInstanceMethod this [string _MethodName]
		{
			get
			{
				foreach(ApplicationInstanceMethod _item in this)
					if(_item.MethodName.Trim().ToLower() == _MethodName.Trim().ToLower())
						return _item;
				return null;
			}
		}
		public void setRelation(ApplicationInstanceModule AppModule)
		{
			_relationAppComp = AppModule;
			InnerList.Clear();
			// Selects by the parent module's Id, so the module must already be loaded or inserted
			// before its methods can be read.
			SqlDataReader drApplicationInstance = ApplicationInstanceMethodsSql.SelectByApplicationInstanceModuleID(_relationAppComp.Id, _internalConn, null); 
			try
			{
				while(drApplicationInstance.Read())
				{							
					ApplicationInstanceMethod _newMethod = new ApplicationInstanceMethod();
					_newMethod._internalConn = _internalConn;
					_newMethod.SetBaseObjectInfos(drApplicationInstance);
					_newMethod.MethodName = (string)drApplicationInstance[3];
					InnerList.Add(_newMethod);
				}
			}
			finally
			{
				drApplicationInstance.Close();
			}
		}
		/// <summary>
		/// The method takes the module's Id as its parent key along with its host and destination;
		/// MethodName stays null until the caller sets it.
		/// </summary>
		public ApplicationInstanceMethod CreateNewApplicationInstanceMethod(string Description, string ModifiedBy)
		{
			ApplicationInstanceMethod newAIMethod = new ApplicationInstanceMethod ();
			newAIMethod._internalConn = _internalConn;
			newAIMethod.ApplicationInstanceModuleId=this._relationAppComp.Id;
			newAIMethod.DestinationId = this._relationAppComp.DestinationId;
			newAIMethod.HostId=this._relationAppComp.HostId;
			newAIMethod.Description=Description;
			newAIMethod.LastModifiedBy=ModifiedBy;
			newAIMethod.AccessEnabled=true;
			return newAIMethod;	 
		}
		public void AddApplicationInstanceMethod(ref ApplicationInstanceMethod aiobj)
		{
			aiobj.ChangeDate = System.DateTime.Now;
			// Stores the key returned by the insert into Id, then appends the object to the list.
			aiobj.Id = ApplicationInstanceMethodsSql.Insert(aiobj.HostId, aiobj.DestinationId, aiobj.MethodName, aiobj.ApplicationInstanceModuleId, (byte) (aiobj.AccessEnabled?1:0), aiobj.Description, aiobj.ChangeDate, aiobj.LastModifiedBy, _internalConn, (SqlTransaction) null);
			InnerList.Add(aiobj);
		}
		public void DeleteApplicationInstanceMethod(ApplicationInstanceMethod aiobj)
		{
			// The row is deleted before the object is removed from the list.
			ApplicationInstanceMethodsSql.Delete(aiobj.Id, _internalConn, null);
			InnerList.Remove(aiobj);
		}
	}
}
