/*
 * Runs a role operation for the method named in the operation context and turns the result into a
 * table. ExecuteObject picks a dispatcher by method type, and that dispatcher picks a handler by
 * method name. Each handler runs the context's execution plan through a TransientPlanExecutor. The
 * read, create, update and list handlers cast the plan's value to RoleDefinition objects and write
 * one row per role, with columns shaped by the executing method's return properties. The shared
 * context is disposed at the end of every ExecuteObject call, whether it returns or throws.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.SharePoint.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPRole
{
    using Common = SourceCode.SmartObjects.Services.SharePoint15.Common;
	///<inheritdoc cref="IExecutableObject"/>
	public class RoleExecutableObject : IExecutableObject
	{
		///<inheritdoc cref="IExecutableObject.OperationContext"/>
		public IOperationContext OperationContext { get; set; }
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="roleExecutionContextInfo">Role Execution Context Info</param>
		public RoleExecutableObject(IOperationContext roleExecutionContextInfo)
		{
			// Stores the context as given; a null value is only rejected later, when ExecuteObject
			// runs.
			OperationContext = roleExecutionContextInfo;
		}
		///<inheritdoc cref="IExecutableObject.ExecuteObject"/>
		public DataTable ExecuteObject()
		{
			// The null check sits before the try block, so the finally clause, which dereferences
			// the context, never runs on a missing context.
			if (OperationContext == null)
			{
				throw new ArgumentException(Resources.error_ExecutionContextNotInstantiated);
			}
			try
			{
				DataTable dt = null; ;
				// Method types not listed here leave dt null, and Delete and Execute also return
				// null because their handlers produce no table.
				switch (OperationContext.Method.Type)
				{
					case MethodType.Create:
						dt = CallCreateMethod();
						break;
					case MethodType.List:
						dt = CallGetListMethod();
						break;
					case MethodType.Delete:
						CallDeleteMethod();
						break;
					case MethodType.Read:
						dt = CallGetRoleMethod();
						break;
					case MethodType.Update:
						dt = CallUpdateMethod();
						break;
					case MethodType.Execute:
						CallExecuteMethod();
						break;
				}
				return dt;
			}
			catch (Exception e)
			{
				// Tags the exception with the broker method name under the key "Broker Method",
				// then rethrows with a bare throw so the original stack trace is kept.
				var methodName = OperationContext.Method.Name;
				e.Data.Add("Broker Method", methodName);
				throw;
			}
			finally
			{
                // Runs after success and failure alike, so callers get the context back already
                // disposed.
                OperationContext.Context.Dispose();
			}
		}

		/// <summary>
		/// Names other than CreateRole fall to the default branch and yield null, which
		/// ExecuteObject returns unchanged.
		/// </summary>
		private DataTable CallCreateMethod()
		{
			var methodName = OperationContext.Method.Name;
			switch (methodName)
			{
				case "CreateRole":
					return CreateRole();
				default:
					return null;
			}
		}

		/// <summary>
		/// Each of the four names runs its plan and discards the value; any other name does nothing
		/// and raises no error.
		/// </summary>
		private void CallExecuteMethod()
		{
			var methodName = OperationContext.Method.Name;
			switch (methodName)
			{
				case "AddUserToRole":
					AddUserToRole();
					break;
				case "AddGroupToRole":
					AddGroupToRole();
					break;
				case "RemoveUserFromRole":
					RemoveUserFromRole();
					break;
				case "RemoveGroupFromRole":
					RemoveGroupFromRole();
					break;
			}
		}

		private void CallDeleteMethod()
		{
			var methodName = OperationContext.Method.Name;
			switch (methodName)
			{
				case "DeleteRole":
					DeleteRole();
					break;
				case "DeleteRolePermission":
					DeleteRolePermission();
					break;
			}
		}

		/// <summary>
		/// Calls the operation type Get on list of operations
		/// </summary>
		/// <returns><see cref="DataTable"/> with the information from the broker.</returns>
		public virtual DataTable CallGetListMethod()
		{
			// Unlike the Read and Update dispatchers, an unmatched name here yields an empty table
			// named ResultsTable rather than null.
			var dt = new DataTable("ResultsTable");
			var methodName = OperationContext.Method.Name;
			switch (methodName)
			{
				case "GetRoles":
					dt = GetRoles();
					break;
			}
			return dt;
		}

		/// <summary>
		/// Calls the operation type Get
		/// </summary>
		/// <returns><see cref="DataTable"/> with the information from the broker.</returns>
		public DataTable CallGetRoleMethod()
		{
			var methodName = OperationContext.Method.Name;
			switch (methodName)
			{
				case "GetRole":
					return GetRole();
				default:
					return null;
			}
		}

		///<returns><see cref="DataTable"/> with the information from the broker.</returns>
		///<summary>
		///Calls the update method.
		///</summary>
		public DataTable CallUpdateMethod()
		{
			var methodName = OperationContext.Method.Name;
			switch (methodName)
			{
				case "UpdateRole":
					return UpdateRole();
				default:
					return null;
			}
		}

		private DataTable CreateRole()
		{
			// The plan supplies the created role; if its value is not a RoleDefinition, the cast
			// gives null and building the row throws a NullReferenceException on role.Name.
			var executor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
			var role = executor.ExecutePlan().Value as RoleDefinition;
			return BuildRoleTable(role, OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
		}

		private void DeleteRole()
		{
			var executionPlan = new TransientPlanExecutor(OperationContext.ExecutionPlan);
			executionPlan.ExecutePlan();
		}

		private void DeleteRolePermission()
		{
			var executionPlan = new TransientPlanExecutor(OperationContext.ExecutionPlan);
			executionPlan.ExecutePlan();
		}

		private DataTable GetRoles()
		{
			var executor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
			// A value that is not an IEnumerable<RoleDefinition> becomes null, and BuildRolesTable
			// then throws at the foreach.
			var roles = executor.ExecutePlan().Value as IEnumerable<RoleDefinition>;
			return BuildRolesTable(roles, OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
		}

		private DataTable GetRole()
		{
			var executor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
			var role = executor.ExecutePlan().Value as RoleDefinition;
			return BuildRoleTable(role, OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
		}

		private void AddUserToRole()
		{
			var executionPlan = new TransientPlanExecutor(OperationContext.ExecutionPlan);
			executionPlan.ExecutePlan();
		}

		private void AddGroupToRole()
		{
			var executionPlan = new TransientPlanExecutor(OperationContext.ExecutionPlan);
			executionPlan.ExecutePlan();
		}

		private void RemoveUserFromRole()
		{
			var executionPlan = new TransientPlanExecutor(OperationContext.ExecutionPlan);
			executionPlan.ExecutePlan();
		}

		private void RemoveGroupFromRole()
		{
			var executionPlan = new TransientPlanExecutor(OperationContext.ExecutionPlan);
			executionPlan.ExecutePlan();
		}

		private DataTable UpdateRole()
		{
			var executor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
			var role = executor.ExecutePlan().Value as RoleDefinition;
			return BuildRoleTable(role, OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
		}

		private DataTable BuildRolesTable(IEnumerable<RoleDefinition> roleColl, IList<Property> returns)
		{
			// Columns come from the return properties, so if one of the four column names written
			// below is missing from them, the DataRow indexer throws for that name.
			var dt = RuntimeHelper.InstantiateResultTable(returns);
			// An empty collection yields a table with columns but no rows.
			foreach (var role in roleColl)
			{
				CreateTableRowForFields(dt, role);
			}
			return dt;
		}

		private DataTable BuildRoleTable(RoleDefinition role, IList<Property> returns)
		{
			var dt = RuntimeHelper.InstantiateResultTable(returns);
			CreateTableRowForFields(dt, role);
			return dt;
		}

		private void CreateTableRowForFields(DataTable dt, RoleDefinition role)
		{
			var dataRow = dt.NewRow();
			// A null Name or Description is skipped, so that column keeps the value a new row
			// starts with.
			if (role.Name != null)
			{
				dataRow[Common.Models.Definitions.Properties.PropertyDefinitions.Name.Name] = role.Name;
			}
			if (role.Description != null)
			{
				dataRow[Common.Models.Definitions.Properties.PropertyDefinitions.Description.Name] = role.Description;
			}
			// Base permissions and Order are always written, with Order taken from the role as it
			// is.
			dataRow[Common.Models.Definitions.Properties.PropertyDefinitions.Basepermission.Name] = GetBasePermissions(role);
			dataRow[Common.Models.Definitions.Properties.PropertyDefinitions.Order.Name] = role.Order;
			dt.Rows.Add(dataRow);
		}

		private static string GetBasePermissions(RoleDefinition role)
		{
			var permissionList = new List<string>();
			// Walks every PermissionKind value in the order Enum.GetValues returns them, sorted by
			// underlying value, and keeps each one the role's BasePermissions report through Has.
			// If Has is false for all of them, the result is an empty string.
			foreach (PermissionKind enumVal in System.Enum.GetValues(typeof(PermissionKind)))
			{
				if (role.BasePermissions.Has(enumVal)) permissionList.Add(enumVal.ToString());
			}

			// Returns a string like "ApproveItems;CancelCheckout;CreateGroups;CreateSSCSite;EmptyMask;FullMask"
			return string.Join(";", permissionList);
		}
	}

}
