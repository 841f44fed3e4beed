/*
 * Shared base for application instance records that holds the host and destination ids and the
 * connection, and maps a data reader row onto whichever subtype the object is. Column positions
 * differ between the component, module and method tables, so SetBaseObjectInfos picks its branch
 * by runtime type instead of reading one common layout.
 */
using System;
using System.Data.SqlClient;
using System.Xml.Serialization;
using SourceCode.ServiceObjectModel.Server.DataStorage.SqlAccess;

namespace SourceCode.ServiceObjectModel.Server.DataStorage
{
	[Serializable()]
	public class iNetInstanceBase : iNetBase
	{
		public System.Data.SqlClient.SqlConnection _internalConn;
		private Destination _selectedDestination;
		public Destination SelectedDestination
		{
			get
			{
				// A destination id of 0 means none: the cached destination is dropped and null is
				// returned.
				if(_DestinationId == 0)
				{
					_selectedDestination = null;
					return null;
				}
				// Loads lazily and reloads only when DestinationId no longer matches the cached
				// one: a cached Id of 4 with DestinationId now 7 triggers setRelation(7).
				if(_selectedDestination == null || _selectedDestination.Id != _DestinationId)
				{
					_selectedDestination = new Destination();
					_selectedDestination._internalConn = this._internalConn;
					_selectedDestination.setRelation(_DestinationId);
				}
				return _selectedDestination;
			}
		}

		/// <summary>
		/// Each cast expects a non-null value of the shown type; a DBNull or another type in that
		/// column throws InvalidCastException.
		/// </summary>
		public void SetBaseObjectInfos(SqlDataReader dr)
		{
			this.setStandardProperties(dr);
			// Component rows hold the instance id in column 2 and the destination in column 3,
			// whereas module and method rows hold the destination in column 2.
			if(this is ApplicationInstanceComponent)
			{
				((ApplicationInstanceComponent)this).setStandardProperties(dr);
				((ApplicationInstanceComponent)this).HostId = (int)dr[1];
				((ApplicationInstanceComponent)this).DestinationId = (int)dr[3];
				((ApplicationInstanceComponent)this).Description = (string)dr[5];
				((ApplicationInstanceComponent)this).ApplicationInstanceId = (int)dr[2];

			}
			// Module and method rows share a layout: host 1, destination 2, parent id 4, access
			// flag 5, description 6; methods also take their name from column 3.
			if(this is ApplicationInstanceModule)
			{
				((ApplicationInstanceModule)this).setStandardProperties(dr);
				((ApplicationInstanceModule)this).HostId = (int)dr[1];
				((ApplicationInstanceModule)this).DestinationId = (int)dr[2];
				((ApplicationInstanceModule)this).ApplicationInstanceComponentId = (int)dr[4];
				((ApplicationInstanceModule)this).Description = (string)dr[6];
				((ApplicationInstanceModule)this).AccessEnabled = (byte)dr[5] == 1 ? true : false;
			}
			if(this is ApplicationInstanceMethod)
			{
				((ApplicationInstanceMethod)this).setStandardProperties(dr);
				((ApplicationInstanceMethod)this).HostId = (int)dr[1];
				((ApplicationInstanceMethod)this).DestinationId = (int)dr[2];
				((ApplicationInstanceMethod)this).ApplicationInstanceModuleId = (int)dr[4];
				((ApplicationInstanceMethod)this).Description = (string)dr[6];
				((ApplicationInstanceMethod)this).AccessEnabled = (byte)dr[5] == 1 ? true : false;
				((ApplicationInstanceMethod)this).MethodName = (string)dr[3];

			}
		}
		private int _hostid;
		public int HostId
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
	}
}
