/*
 * Hosts a SmartObject service whose "FunctionType" setting selects one of three modes: Groups,
 * MetaData or Users. DescribeSchema checks that setting and copies authentication, connection
 * string and timeout into _config. It then lets the Definition classes, or the attribute-based
 * SPUserFunctionsSvcObj, build the schema and name the service. Execute repeats the configuration
 * copy and dispatches on the first method of the first service object. It then narrows the
 * resulting table with the request's SQL filter. Init stores host services in static fields that
 * service objects such as SPUserFunctionsSvcObj read.
 */
using System;
using System.Data;
using System.Security.Principal;
using System.Web.Services.Protocols;

using SourceCode.Logging;
using SourceCode.SharePoint.WebServices;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePointFunctions.Properties;
using SourceCode.SmartObjects.Services.SharePointFunctions.ServiceObjects;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Workflow.Common;
using SourceCode.Workflow.Common.SharePoint;
using SourceCode.Workflow.Common.Authentication;

namespace SourceCode.SmartObjects.Services.SharePointFunctions
{
	public class SharePointFunctionsService : ServiceAssemblyBase, IHostableType
	{
		/// <summary>
		/// These fields are static, so every instance shares the services that the last Init call
		/// stored.
		/// </summary>
		internal static IIdentityService IdentityService;
		internal static ISecurityManager SecurityManager;
		internal static Logger Logger;

		public SharePointFunctionsService()
			: base()
		{
		}

		#region Overrides
		public override string DescribeSchema()
		{
			string functionType = "";
			functionType = (string)Service.ServiceConfiguration["FunctionType"];
			// The comparison is case-sensitive, so a value such as "users" is rejected.
			if (!(functionType == "Groups" || functionType == "MetaData" || functionType.Equals("Users")))
			{
				throw new Exception(
					"The value for FunctionType must be one of the following: Groups, MetaData, Users.");
			}

			if (Service.ServiceConfiguration.ServiceAuthentication.SecurityProvider != null)
			{
				_config.SecurityProvider = Service.ServiceConfiguration.ServiceAuthentication.SecurityProvider;
			}

			// Credentials are copied only when impersonation is off. A null user name or password
			// leaves the earlier value, empty by default, in place.
			_config.Impersonate = Service.ServiceConfiguration.ServiceAuthentication.Impersonate;
			if (!_config.Impersonate)
			{
				if (Service.ServiceConfiguration.ServiceAuthentication.UserName != null)
				{
					_config.UserName = Service.ServiceConfiguration.ServiceAuthentication.UserName;
				}

				if (Service.ServiceConfiguration.ServiceAuthentication.Password != null)
				{
					_config.Password = Service.ServiceConfiguration.ServiceAuthentication.Password;
				}
			}

			if (Service.ServiceConfiguration["ConnectionString"] != null)
			{
				_config.ConnectionString = Service.ServiceConfiguration["ConnectionString"].ToString();
			}

			if (Service.ServiceConfiguration["Timeout"] != null)
			{
				int timeout = 90;
				// The setting is read as seconds and stored as milliseconds, so "30" becomes
				// 30000.
				if (int.TryParse(Service.ServiceConfiguration["Timeout"].ToString(), out timeout))
				{
					_config.Timeout = timeout * 1000;
				}
				else
				{
					_config.Timeout = timeout * 1000;
				}
			}
			else
			{
				// A missing setting falls back to 90 seconds.
				_config.Timeout = 90 * 1000;
			}


			string serviceName = "";
			// The check above guarantees that exactly one case matches.
			switch (functionType)
			{
				case "Groups":
					Definition.Groups grp = new Definition.Groups();
					grp.DescribeSchema(Service);
					serviceName = "SharePointGroupsService";
					break;
				case "MetaData":
					Definition.MetaData md = new Definition.MetaData();
					md.DescribeSchema(Service);
					serviceName = "SharePointMetaDataService";
					break;
				case "Users":
					serviceName = "SharePointUserFunctionsService";
					Service.MetaData.DisplayName = "SharePoint User Functions Service";
					// In Users mode the schema comes from the attributes on SPUserFunctionsSvcObj
					// rather than from a Definition class.
					Service.ServiceObjects.Add(new ServiceObject(typeof(SPUserFunctionsSvcObj)));
					break;
			}

			// The service name is assigned only after the mode is known, because it differs for
			// each of the three modes.
			this.Service.Name = serviceName;
			return base.DescribeSchema();
		}

		public override void Execute()
		{
			string functionType = "";
			// FunctionType is not validated here; it is checked when the schema is described.
			functionType = (string)Service.ServiceConfiguration["FunctionType"];

			if (Service.ServiceConfiguration.ServiceAuthentication.SecurityProvider != null)
			{
				_config.SecurityProvider = Service.ServiceConfiguration.ServiceAuthentication.SecurityProvider;
			}

			_config.Impersonate = Service.ServiceConfiguration.ServiceAuthentication.Impersonate;
			if (!_config.Impersonate)
			{
				if (Service.ServiceConfiguration.ServiceAuthentication.UserName != null)
				{
					_config.UserName = Service.ServiceConfiguration.ServiceAuthentication.UserName;
				}

				if (Service.ServiceConfiguration.ServiceAuthentication.Password != null)
				{
					_config.Password = Service.ServiceConfiguration.ServiceAuthentication.Password;
				}
			}

			// Execute checks that the key exists before reading it, then copies the value only if
			// it is non-null.
			if (Service.ServiceConfiguration.Contains("ConnectionString") && Service.ServiceConfiguration["ConnectionString"] != null)
			{
				_config.ConnectionString = Service.ServiceConfiguration["ConnectionString"].ToString();
			}

			if (Service.ServiceConfiguration["Timeout"] != null)
			{
				int timeout = 90;
				if (int.TryParse(Service.ServiceConfiguration["Timeout"].ToString(), out timeout))
				{
					_config.Timeout = timeout * 1000;
				}
				else
				{
					_config.Timeout = timeout * 1000;
				}
			}
			else
			{
				_config.Timeout = 90 * 1000;
			}

			DataTable dt = null;
			switch (functionType)
			{
				case "Groups":
					// Only the first method of the first service object is dispatched, and its
					// name selects the Execution.Groups call.
					switch (Service.ServiceObjects[0].Methods[0].Name)
					{
						case "GetUsersInGroupWithLabels":
							Execution.Groups grpWith = new Execution.Groups(_config);
							// The Groups executors receive the identity service and security
							// manager from Init, while the MetaData executors get only _config.
							dt = grpWith.ExecuteGetUsersInGroupWithLabel(Service.ServiceObjects[0], IdentityService, SecurityManager);
							break;
						case "GetUsersInGroupsWithLabels":
							Execution.Groups grpsWith = new Execution.Groups(_config);
							dt = grpsWith.ExecuteGetUsersInGroupsWithLabel(Service.ServiceObjects[0], IdentityService, SecurityManager);
							break;
						case "GetUsersInGroup":
							Execution.Groups grp = new Execution.Groups(_config);
							dt = grp.ExecuteGetUsersInGroup(Service.ServiceObjects[0], IdentityService, SecurityManager);
							break;
						case "GetUsersInGroups":
							Execution.Groups grps = new Execution.Groups(_config);
							dt = grps.ExecuteGetUsersInGroups(Service.ServiceObjects[0], IdentityService, SecurityManager);
							break;
						// Any method name not listed here throws, using the service object and
						// method names in the message.
						default:
							throw new Exception(
								String.Format(Resources.error_ServiceObjectMethodNotFound,
											  Service.ServiceObjects[0].Name, Service.ServiceObjects[0].Methods[0].Name)
								);
					}
					break;
				case "MetaData":
					switch (Service.ServiceObjects[0].Methods[0].Name)
					{
						case "LoadListColumnValue":
							Execution.MetaData md = new Execution.MetaData(_config);
							dt = md.ExecuteLoadListColumnValue(Service.ServiceObjects[0]);
							break;
						case "LoadDocumentColumnValue":
							Execution.MetaData md2 = new Execution.MetaData(_config);
							dt = md2.ExecuteLoadDocumentColumnValue(Service.ServiceObjects[0]);
							break;
						default:
							throw new Exception(
								String.Format(Resources.error_ServiceObjectMethodNotFound,
											  Service.ServiceObjects[0].Name, Service.ServiceObjects[0].Methods[0].Name)
								);
					}
					break;
				case "Users":
					// Users mode lets the base class invoke the attribute-bound method and returns
					// early, so no filter is applied and no ResultTable is set here.
					base.Execute();
					ServicePackage.IsSuccessful = true;
					return;
			}

			//Apply SqlFilter
			try
			{
				// ApplyFilter can throw, for instance when DataTable.Select cannot parse the
				// filter expression. The catch below then returns the table unfiltered.
				dt = ApplyFilter(dt, Service.ServiceObjects[0].Methods[0].SqlFilter);
			}
			catch
			{
				//dt remains as it is
			}

			ServicePackage.ResultTable = dt;
			ServicePackage.IsSuccessful = true;
		}

		/// <summary>
		/// Copies the table's name and each column's name and type into a new table, then imports
		/// only the rows that DataTable.Select accepts. A null filter returns the input table
		/// itself.
		/// </summary>
		private DataTable ApplyFilter(DataTable dt, SqlFilter sqlfilter)
		{
			if (sqlfilter == null) return dt;
			string filter = sqlfilter.ToString();
			DataRow[] rows = dt.Select(filter);
			DataTable ndt = new DataTable(dt.TableName);
			foreach (DataColumn dc in dt.Columns)
			{
				ndt.Columns.Add(new DataColumn(dc.ColumnName, dc.DataType));
			}
			// Loading is suspended during the import to avoid per-row notifications and constraint
			// checks.
			ndt.BeginLoadData();
			if (rows != null)
			{
				foreach (DataRow dr in rows)
				{
					ndt.ImportRow(dr);
				}
			}
			ndt.EndLoadData();
			// All imported rows are marked Unchanged, so the result carries no pending edits.
			ndt.AcceptChanges();
			return ndt;
		}

		public override string GetConfigSection()
		{
			// Registers the three settings that DescribeSchema and Execute read. Timeout defaults
			// to "90", which those methods treat as seconds.
			this.Service.ServiceConfiguration.Add(
				"FunctionType",
				false,
				"");

			this.Service.ServiceConfiguration.Add(
				"ConnectionString",
				true,
				"Integrated=True;IsPrimaryLogin=True;Authenticate=True;EncryptedPassword=False;Host=LOCALHOST;Port=5555",
				true);

			this.Service.ServiceConfiguration.Add(
				"Timeout",
				true,
				"90");

			return base.GetConfigSection();
		}

		/// <summary>
		/// Extending the service is not supported, and any call throws.
		/// </summary>
		public override void Extend()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		#endregion

		/// <summary>
		/// One instance per service object is overwritten at the start of each DescribeSchema and
		/// Execute call. Because the string setters ignore null, earlier values can carry over.
		/// </summary>
		private Configuration _config = new Configuration();

		#region IHostableType
		public void Init(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling)
		{
			// The logger is fetched by its type name and cast directly, so a wrong type throws.
			// The identity service uses "as" and becomes null instead.
			Logger = (Logger)serviceMarshalling.GetHostedService(typeof(Logger).ToString());
			IdentityService = serviceMarshalling.GetHostedService(typeof(IIdentityService)) as IIdentityService;
			SecurityManager = serverMarshaling.GetSecurityManagerContext();
		}

		/// <summary>
		/// Only the identity service and security manager are cleared; Logger keeps its last value.
		/// </summary>
		public void Unload()
		{
			IdentityService = null;
			SecurityManager = null;
		}
		#endregion
	}
}
