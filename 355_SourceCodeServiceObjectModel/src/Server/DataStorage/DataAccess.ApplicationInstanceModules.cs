/*
 * Represents one application instance module row and builds the collection of methods that belong
 * to it. setRelation fills the object from the row with a given Id, Update writes it back, and
 * getApplicationInstanceMethods builds a method collection bound to this module's Id, host and
 * destination.
 */
using System;
using System.Data.SqlClient;
using System.Xml.Serialization;
using SourceCode.ServiceObjectModel.Server.DataStorage.SqlAccess;

namespace SourceCode.ServiceObjectModel.Server.DataStorage
{
	/// <summary>
	/// ApplicationInstanceModule
	/// </summary>
	[Serializable()]
	public class ApplicationInstanceModule: iNetInstanceBase
	{
		private ApplicationInstanceMethodCollection _ApplicationInstanceMethods;
		public void setRelation(int id)
		{
			SqlDataReader drApplicationInstance = ApplicationInstanceModulesSql.Select(id, _internalConn, null); 
			try
			{
				while(drApplicationInstance.Read())
				{							
					SetBaseObjectInfos(drApplicationInstance);
					// Column 3 holds the module name; every other field comes from
					// SetBaseObjectInfos. When no row matches, the object keeps its current
					// values.
					ModuleName = (string)drApplicationInstance[3];
				}
			}
			finally
			{
				drApplicationInstance.Close();
			}
		}
		public void Update()
		{
			// ChangeDate is stamped first so the stored row carries the time of this call.
			ChangeDate = System.DateTime.Now;
			ApplicationInstanceModulesSql.Update(Id, HostId, DestinationId, ModuleName,  ApplicationInstanceComponentId , (byte) (AccessEnabled?1:0), Description, ChangeDate, LastModifiedBy, _internalConn, (SqlTransaction) null);
		}
		public ApplicationInstanceMethodCollection ApplicationInstanceMethods
		{
			get
			{
				if(_ApplicationInstanceMethods != null)
					return _ApplicationInstanceMethods;
				return getApplicationInstanceMethods();
			}
		}
		/// <summary>
		/// Queries on each call, sharing this module's connection; Id must already be set, because
		/// the methods are selected by it.
		/// </summary>
		public ApplicationInstanceMethodCollection getApplicationInstanceMethods()
		{
			ApplicationInstanceMethodCollection methods = new ApplicationInstanceMethodCollection();
			methods._internalConn=this._internalConn;
			methods.setRelation(this);
			return  methods;
		}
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
		private string _ModuleName;
		public string ModuleName
		{
			get
			{
				return _ModuleName;
			}
			set
			{
				_ModuleName=value;
			}
		}

		private int _ApplicationInstanceComponentId;
		public int ApplicationInstanceComponentId
		{
			get
			{
				return _ApplicationInstanceComponentId;
			}
			set
			{
				_ApplicationInstanceComponentId=value;
			}
		}		
	}
}
