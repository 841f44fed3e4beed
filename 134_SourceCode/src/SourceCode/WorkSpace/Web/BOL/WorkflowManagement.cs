/*
 * Opens a workflow management server connection as the current web user and turns grid filters
 * into paged query results held in DataTables. The constructor connects at once: forms mode uses
 * credentials kept in the user's profile, and any other mode impersonates the request's Windows
 * identity. The Create...CriteriaFilter methods copy a page-level CriteriaFilter into the typed
 * filter each base query method takes. The Get...DataTable methods pass those filters to the base
 * class queries, report TotalPages through an out parameter and return an empty DataTable when the
 * filter or result is null. DoQuickSearch separately adds one where clause for quick-search text
 * to a page-level filter, and Dispose closes and deletes the connection.
 */
#region Using directives
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlTypes;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml.Serialization;
using System.DirectoryServices;
using SmartObjectsAPI = SourceCode.SmartObjects.Management;
using SourceCode.WorkSpace.Web.Filtering;

using SourceCode.WorkSpace.Web.Resources;
using SourceCode.WorkSpace.Web.Utilities;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.Management.Criteria;
using System.Security.Principal;
using System.Security;
using Utility = SourceCode.WorkSpace.Web.Utilities.Utility;
using CriteriaUtility = SourceCode.Workflow.Management.Criteria.Utility;
using RegularFilter = SourceCode.Workflow.Management.Criteria.RegularFilter;
using Comparison = SourceCode.WorkSpace.Web.Filtering.Comparison;
using CriteriaComparison = SourceCode.Workflow.Management.Criteria.Comparison;
using ProcessInstance = SourceCode.Workflow.Client.ProcessInstance;
#endregion

namespace SourceCode.WorkSpace.Web.BOL
{
	/// <summary>
	/// Summary description for WorkflowManagement.
	/// </summary>
	public sealed class WorkflowManagement : WorkflowManagementServer, IDisposable
	{

		#region Public
		#region Instance Variables/Constructors/Finalizers
		/// <summary>
		/// Host name and port, kept as strings; OpenWorkflowServer connects only when both are
		/// non-empty, so an empty value leaves the object unconnected without any error.
		/// </summary>
		private string hostServerName = string.Empty;
		private string hostServerPort = string.Empty;

		/// <summary>
		/// Connecting happens inside the constructor, so construction itself can throw, for example
		/// when HostServerPort does not parse as an unsigned integer.
		/// </summary>
		public WorkflowManagement(string HostServerName,string HostServerPort)
        {
			hostServerPort = HostServerPort;
			hostServerName = HostServerName;
			OpenWorkflowServer();
		}

		/// <summary>
		/// Explicit implementation, so it runs only through an IDisposable reference or a using
		/// block; when no connection exists it does nothing.
		/// </summary>
		void IDisposable.Dispose() 
		{
			if(this != null )
			{
				if(this.Connection != null )
				{
					// Closes, disposes and then deletes the connection, in that order.
					this.Connection.Close();
					this.Connection.Dispose();
					this.DeleteConnection();
				}

			}
		}
		#endregion
		//*	CreateErrorLogCriteriaFilter	physically build the filter query	*//
		public ErrorLogCriteriaFilter CreateErrorLogCriteriaFilter(CriteriaFilter qry, string SortColumn , string SortDirection)
		{
			// Built before the try block so that a null qry still returns a usable filter with
			// default paging and no clauses.
			ErrorLogCriteriaFilter itemFilter =  new ErrorLogCriteriaFilter();
			
			try
			{
				if(qry == null) return itemFilter;
				itemFilter.PageIndex = qry.PageIndex;
				itemFilter.PageSize = qry.PageSize;
				itemFilter.QueryName =  qry.QueryName;
				itemFilter.DefaultFilter = qry.DefaultFilter;
				
				// Each page-level clause becomes one clause on the server filter, with its
				// condition enum passed by name as a string.
				foreach (Filtering.RegularFilter rf in qry.RegularFilterCollection)
				{
					itemFilter.BuildRegularQuery(rf.ColumnName,rf.Condition.ToString(),rf.Comparison,rf.ParameterValue);
				}
				// Only an exactly empty string skips ordering; a null column name is not equal to
				// string.Empty, so it still reaches BuildOrderByQuery.
				if (SortColumn != string.Empty)
                {
					itemFilter.BuildOrderByQuery(SortColumn,SortDirection);
				}

			}
			catch(Exception ex)
			{
				// Any failure is rethrown as a plain Exception that carries only the inner
				// message, so callers cannot catch the original exception type.
				throw new Exception("Could not Build Versions Query Object: " + ex.Message);
			}
			return itemFilter;
		}
		//*	CreateProcessRightsCriteriaFilter	physically build the filter query	*//
		public ProcSetPermissionsCriteriaFilter CreateProcessRightsCriteriaFilter(CriteriaFilter qry , string SortColumn , string SortDirection)
		{
			// Same mapping as CreateErrorLogCriteriaFilter, producing a process-set permissions
			// filter for GetProcessRightsDataTable.
			ProcSetPermissionsCriteriaFilter itemFilter =  new ProcSetPermissionsCriteriaFilter();
			
			try
			{
				if(qry == null) return itemFilter;
				itemFilter.PageIndex = qry.PageIndex;
				itemFilter.PageSize = qry.PageSize;
				itemFilter.QueryName =  qry.QueryName;
				itemFilter.DefaultFilter = qry.DefaultFilter;
				
				foreach (Filtering.RegularFilter rf in qry.RegularFilterCollection)
				{
					itemFilter.BuildRegularQuery(rf.ColumnName,rf.Condition.ToString(),rf.Comparison,rf.ParameterValue);
				}
				if (SortColumn != string.Empty)
                {
					itemFilter.BuildOrderByQuery(SortColumn,SortDirection);
				}

			}
			catch(Exception ex)
			{
				throw new Exception("Could not Build Versions Query Object: " + ex.Message);
			}
			return itemFilter;
		}
		//*	CreateSecurityCriteriaFilter	physically build the filter query	*//
		public AdminPermissionCriteriaFilter CreateSecurityCriteriaFilter(CriteriaFilter qry , string SortColumn , string SortDirection)
		{
			// Same mapping, producing the admin permission filter used by GetSecurityItems and
			// GetSecurityDataTable.
			AdminPermissionCriteriaFilter itemFilter =  new AdminPermissionCriteriaFilter();
			
			try
			{
				if(qry == null) return itemFilter;
				itemFilter.PageIndex = qry.PageIndex;
				itemFilter.PageSize = qry.PageSize;
				itemFilter.QueryName =  qry.QueryName;
				itemFilter.DefaultFilter = qry.DefaultFilter;
				
				foreach (Filtering.RegularFilter rf in qry.RegularFilterCollection)
				{
					itemFilter.BuildRegularQuery(rf.ColumnName,rf.Condition.ToString(),rf.Comparison,rf.ParameterValue);
				}
				if (SortColumn != string.Empty)
                {
					itemFilter.BuildOrderByQuery(SortColumn,SortDirection);
				}

			}
			catch(Exception ex)
			{
				throw new Exception("Could not Build Versions Query Object: " + ex.Message);
			}
			return itemFilter;
		}
		//*	CreateVersionCriteriaFilter	physically build the filter query	*//
		public ProcessCriteriaFilter CreateVersionCriteriaFilter(CriteriaFilter qry , string SortColumn , string SortDirection)
		{
			// Same mapping, producing the process (version) filter that wGetVersions later narrows
			// to one process set.
			ProcessCriteriaFilter itemFilter =  new ProcessCriteriaFilter();
			
			try
			{
				if(qry == null) return itemFilter;
				itemFilter.PageIndex = qry.PageIndex;
				itemFilter.PageSize = qry.PageSize;
				itemFilter.QueryName =  qry.QueryName;
				itemFilter.DefaultFilter = qry.DefaultFilter;
				
				foreach (Filtering.RegularFilter rf in qry.RegularFilterCollection)
				{
					itemFilter.BuildRegularQuery(rf.ColumnName,rf.Condition.ToString(),rf.Comparison,rf.ParameterValue);
				}
				if (SortColumn != string.Empty)
                {
					itemFilter.BuildOrderByQuery(SortColumn,SortDirection);
				}

			}
			catch(Exception ex)
			{
				throw new Exception("Could not Build Process Rights Query Object: " + ex.Message);
			}
			return itemFilter;
		}

		//*	CreateProcessInstanceCriteriaFilter	physically build the filter query	*//
		public ProcessInstanceCriteriaFilter CreateProcessInstanceCriteriaFilter(CriteriaFilter qry , string SortColumn , string SortDirection)
		{
			// Same mapping, producing the process instance filter used by both the all-instances
			// and per-process instance tables.
			ProcessInstanceCriteriaFilter itemFilter =  new ProcessInstanceCriteriaFilter();
			
			try
			{
				if(qry == null) return itemFilter;
				itemFilter.PageIndex = qry.PageIndex;
				itemFilter.PageSize = qry.PageSize;
				itemFilter.QueryName =  qry.QueryName;
				itemFilter.DefaultFilter = qry.DefaultFilter;
				
				foreach (Filtering.RegularFilter rf in qry.RegularFilterCollection)
				{
					itemFilter.BuildRegularQuery(rf.ColumnName,rf.Condition.ToString(),rf.Comparison,rf.ParameterValue);
				}
				if (SortColumn != string.Empty)
                {
					itemFilter.BuildOrderByQuery(SortColumn,SortDirection);
				}
			}
			catch(Exception ex)
			{
				throw new Exception("Could not Build Worklist Query Object: " + ex.Message);
			}
			return itemFilter;
		}

		//*	CreateWorklistCriteriaFilter	physically build the filter query	*//
		public WorklistCriteriaFilter CreateWorklistCriteriaFilter(CriteriaFilter qry , string SortColumn , string SortDirection)
		{
			// Same mapping, producing the worklist filter; GetWorklistDataTable later forces
			// ResolveMembership off on it.
			WorklistCriteriaFilter itemFilter =  new WorklistCriteriaFilter();
			
			try
			{
				if(qry == null) return itemFilter;
				itemFilter.PageIndex = qry.PageIndex;
				itemFilter.PageSize = qry.PageSize;
				itemFilter.QueryName =  qry.QueryName;
				itemFilter.DefaultFilter = qry.DefaultFilter;
				
				foreach (Filtering.RegularFilter rf in qry.RegularFilterCollection)
				{
					itemFilter.BuildRegularQuery(rf.ColumnName,rf.Condition.ToString(),rf.Comparison,rf.ParameterValue);
				}
				if (SortColumn != string.Empty)
                {
                    itemFilter.BuildOrderByQuery(SortColumn, SortDirection);
                }

                // Returns from inside the try, unlike the sibling builders; the result is the
                // same.
                return itemFilter;

			}
			catch(Exception ex)
			{
				throw new Exception("Could not Build Worklist Query Object: " + ex.Message);
			}
		}
		#region Private
		/// <summary>
		/// A null filter gives null, which GetAllProcessInstanceDataTable turns into an empty
		/// table.
		/// </summary>
		private ProcessInstances GetAllProcessInstances( ProcessInstanceCriteriaFilter PIFilter)
		{
			if(PIFilter != null)
				return GetProcessInstancesAll(PIFilter);
			else return null;
		}

		/// <summary>
		/// Changes the caller's filter in place and then queries with it. When mustWrap is set and
		/// there is more than one clause, the first and last conditions are rewritten so the
		/// existing clauses form a bracketed group ahead of the appended ID clause. For example,
		/// three clauses [None, None, None] become [Start_Brackets, None, End_Brackets_OR]. Calling
		/// this twice on the same filter appends the ID clause twice.
		/// </summary>
		private ProcessInstances wGetProcessInstances( ProcessInstanceCriteriaFilter PIFilter, int ProcSetID, bool mustWrap)
		{           
			if(PIFilter != null)
			{
				// Counted before the ID clause is appended, so the last index refers to the
				// caller's own last clause.
				int queryFilterCount = PIFilter.FilterCollection.Count;
				if(mustWrap)
				{					
					if(queryFilterCount > 1)
					{
						// A first clause that already ends a bracket becomes Start_Brackets_AND,
						// and a plain first clause becomes Start_Brackets; other conditions are
						// left as they are.
						if(PIFilter.FilterCollection[0].Condition == RegularFilter.FilterCondition.End_Brackets)
						{
							PIFilter.FilterCollection[0].Condition = RegularFilter.FilterCondition.Start_Brackets_AND;
						}
						else if (PIFilter.FilterCollection[0].Condition == RegularFilter.FilterCondition.None)
						{
							PIFilter.FilterCollection[0].Condition = RegularFilter.FilterCondition.Start_Brackets;
						}
						// A plain last clause becomes End_Brackets_OR, and one that already closes
						// a bracket gets a second closing bracket.
						if(PIFilter.FilterCollection[queryFilterCount-1].Condition == RegularFilter.FilterCondition.None)
							PIFilter.FilterCollection[queryFilterCount-1].Condition = RegularFilter.FilterCondition.End_Brackets_OR;
						else if(PIFilter.FilterCollection[queryFilterCount-1].Condition == RegularFilter.FilterCondition.End_Brackets)
							PIFilter.FilterCollection[queryFilterCount-1].Condition = RegularFilter.FilterCondition.End_Brackets_End_Brackets;
					}
				}
				// Appended whether or not wrapping happened; it matches the ProcID field against
				// the ProcSetID argument.
				PIFilter.AddRegularFilter(ProcessInstanceFields.ProcID, CriteriaComparison.Equals, ProcSetID, RegularFilter.FilterCondition.None);
				return GetProcessInstancesAll(PIFilter);
			}
			else
				return null;
				
		}
		/// <summary>
		/// Fetches user permissions for the process set, appends every entry to the caller's
		/// collection and returns the fetched set's TotalPages; userPerm must already be non-null.
		/// </summary>
		public int GetProcessRightsItems(int procSetId,ref Permissions userPerm)
		{
			int totalCount = 0;
			Permissions perms = GetProcessUserPermissions(procSetId);
			totalCount = perms.TotalPages;
			foreach(ProcSetPermissions pr in perms)
			{
				userPerm.Add(pr);
			}
			return totalCount;
		}
		/// <summary>
		/// Group-permission counterpart of GetProcessRightsItems, with the same
		/// append-and-return-TotalPages behaviour.
		/// </summary>
		public int GetProcessGroupRightsItems(int procSetId,ref Permissions userPerm)
		{
			int totalCount = 0;
			Permissions perms = GetProcessGroupPermissions(procSetId);
			totalCount = perms.TotalPages;
			foreach(ProcSetPermissions pr in perms)
			{
				userPerm.Add(pr);
			}
			return totalCount;
		}
		/// <summary>
		/// Turns the text value of each [UserType] clause into a boolean before querying: Users or
		/// User become true, and Groups or Group become false. Any other value makes the method
		/// return null without querying, which GetProcessRightsDataTable shows as an empty table.
		/// The clauses are changed in place on the caller's filter.
		/// </summary>
		public  Permissions wGetProcessUserandGroupPermission(int procSetId , ProcSetPermissionsCriteriaFilter PSPFilter)
		{
			if(PSPFilter != null)
			{
				foreach (RegularFilter filter in PSPFilter.FilterCollection)
				{
					if(filter.ColumnName == "[UserType]")
					{
						if(CriteriaUtility.IsMatch(filter.ParameterValue.ToString(), "Users") || CriteriaUtility.IsMatch(filter.ParameterValue.ToString(), "User"))
							filter.ParameterValue = true;
						else if(CriteriaUtility.IsMatch(filter.ParameterValue.ToString(), "Groups") || CriteriaUtility.IsMatch(filter.ParameterValue.ToString(), "Group"))
							filter.ParameterValue = false;
						else
							return null;
					}
				}
				// Reached only after every [UserType] clause has been converted.
				return GetProcessUserandGroupPermissions(procSetId, PSPFilter);
			}
			else
				return null;
				
		}

		/// <summary>
		/// Version-list counterpart of wGetProcessInstances: it applies the same bracket rewriting
		/// and then appends a ProcSetID equality clause to the caller's filter.
		/// </summary>
		private Processes wGetVersions(int procSetId, ProcessCriteriaFilter PFilter ,bool mustWrap)
		{           
			if(PFilter != null)
			{
				int queryFilterCount = PFilter.FilterCollection.Count;
				if(mustWrap)
				{					
					if(queryFilterCount > 1)
					{
						if(PFilter.FilterCollection[0].Condition == RegularFilter.FilterCondition.End_Brackets)
						{
							PFilter.FilterCollection[0].Condition = RegularFilter.FilterCondition.Start_Brackets_AND;
						}
						else if (PFilter.FilterCollection[0].Condition == RegularFilter.FilterCondition.None)
						{
							PFilter.FilterCollection[0].Condition = RegularFilter.FilterCondition.Start_Brackets;
						}
						if(PFilter.FilterCollection[queryFilterCount-1].Condition == RegularFilter.FilterCondition.None)
							PFilter.FilterCollection[queryFilterCount-1].Condition = RegularFilter.FilterCondition.End_Brackets_OR;
						else if(PFilter.FilterCollection[queryFilterCount-1].Condition == RegularFilter.FilterCondition.End_Brackets)
							PFilter.FilterCollection[queryFilterCount-1].Condition = RegularFilter.FilterCondition.End_Brackets_End_Brackets;
					}
				}
				PFilter.AddRegularFilter(ProcessFields.ProcSetID, CriteriaComparison.Equals, procSetId , RegularFilter.FilterCondition.None);
				return GetProcesses(PFilter);
			}
			else
				return null;
				
		}
		/// <summary>
		/// A null filter gives null, which GetSecurityDataTable turns into an empty table.
		/// </summary>
		public AdminPermissions GetSecurityItems(AdminPermissionCriteriaFilter FilterItem)
		{
			if(FilterItem != null)
				return GetAdminPermissions(FilterItem);
			else return null;
		}
		#endregion
		#region Data Methods
		//************** Process Instances ***********************
		public DataTable GetAllProcessInstanceDataTable(out int TotalPages, ProcessInstanceCriteriaFilter PIFilter)
		{
			DataTable ProcessInstanceTable = null;
			// TotalPages stays 0 whenever the query yields no result object.
			TotalPages = 0;
			try
			{
				// Unlike GetProcessInstanceDataTable, no process restriction is added here; the
				// filter is sent as built.
				ProcessInstances ProcessInstanceItem = GetAllProcessInstances(PIFilter);
				if(ProcessInstanceItem!=null)
				{
					TotalPages = ProcessInstanceItem.TotalPages;
					ProcessInstanceTable = ProcessInstanceAccess.GetDataTable(ProcessInstanceItem, this, true);
				}
				else ProcessInstanceTable = new DataTable();
				return ProcessInstanceTable;
			}
			catch(Exception ex)
			{
				throw new Exception("Failed to return Process Instance Data Table: " + ex.Message);
			}
		}
		public DataTable GetErrorLogDataTable(int ErrorLogProfile, out int TotalPages, ErrorLogCriteriaFilter filter)
		{
			DataTable ErrorLogTable = null;
			TotalPages = 0;
			try
			{
				// ErrorLogProfile is passed straight through to the base query together with the
				// filter.
				ErrorLogs ErrorLogItem = GetErrorLogs(ErrorLogProfile , filter);
				if(ErrorLogItem != null)
				{
					TotalPages = ErrorLogItem.TotalPages;
					ErrorLogTable = ErrorLogAccess.GetDataTable(ErrorLogItem);
				}
				else ErrorLogTable = new DataTable();
			}
			catch(Exception ex)
			{
				throw new Exception("Failed to return Error Logs Data Table: " + ex.Message);
			}
			return ErrorLogTable;
		}
		public DataTable GetWorklistDataTable(out int TotalPages , WorklistCriteriaFilter WLFilter)
		{
			DataTable WorklistTable = null;
			TotalPages=0;
			try
			{
                // Set on the caller's filter before the query runs; a null WLFilter throws here
                // and is rethrown wrapped by the catch below.
                WLFilter.ResolveMembership = false;
					WorklistItems WorklistItem = GetWorklistItems(WLFilter);
					if(WorklistItem != null)
					{
						TotalPages = WorklistItem.TotalPages;
						// The filter is passed to the converter along with the items.
						WorklistTable = WorklistAccess.GetDataTable(WorklistItem, WLFilter);
					}
					else WorklistTable = new DataTable();
			}          
			catch(Exception ex)
			{
				throw new Exception("Failed to return Worklist Data Table: " + ex.Message);
			}
			return WorklistTable;
		}
		public DataTable GetSecurityDataTable(out int TotalPages , AdminPermissionCriteriaFilter filter)
		{
			DataTable SecurityTable = null;
			TotalPages = 0;
			try
			{
				AdminPermissions SecurityItems = GetSecurityItems(filter);
				if(SecurityItems != null)
				{
					TotalPages = SecurityItems.TotalPages;
					SecurityTable = SecurityAccess.GetDataTable(SecurityItems);
				}
				else SecurityTable = new DataTable();
			}
			catch(Exception ex)
			{
				throw new Exception("Failed to return Security Data Table: " + ex.Message);
			}
			return SecurityTable;
		}
		//*	GetProcessInstanceDataTable	*//
		public DataTable GetProcessInstanceDataTable(int ProcSetID  , out int TotalPages , ProcessInstanceCriteriaFilter PIFilter , bool warpQuery)
		{
			DataTable ProcessInstanceTable = null;
			TotalPages = 0;
			try
			{
				// warpQuery decides whether the caller's existing clauses are bracketed before the
				// ProcID clause is appended.
				ProcessInstances ProcessInstanceItem = wGetProcessInstances(PIFilter , ProcSetID , warpQuery);
				if(ProcessInstanceItem != null)
				{
					TotalPages = ProcessInstanceItem.TotalPages;
					ProcessInstanceTable = ProcessInstanceAccess.GetDataTable(ProcessInstanceItem , this , false);
					//check if the process version carries the web export label
					string versionLabel = "";
					foreach(DataRow dr in ProcessInstanceTable.Rows)
					{
						string procID = dr["ProcID"].ToString();
						bool webExportProject = false;
						if(versionLabel == "")
							versionLabel = GetProcess(Convert.ToInt32(procID)).VersionLabel.ToString();

						// Compares against the resource label, ignoring case, with
						// invariant-culture rules.
						if(String.Equals(versionLabel,  Resources.Management.lblWebExportLabel, StringComparison.InvariantCultureIgnoreCase))
						{
							webExportProject = true;
						}
						// Stored as the string "True" or "False" and not as a boolean.
						dr["webExport"] = webExportProject.ToString();

						string statusID = dr["StatusID"].ToString();
						// Enum.Parse accepts either a status name or its numeric text; a value it
						// cannot parse throws and is rethrown by the outer catch.
						ProcessInstance.Status stat = (ProcessInstance.Status)Enum.Parse(typeof(ProcessInstance.Status), statusID);
						if(stat == ProcessInstance.Status.Error)
						{
							string prociID = dr["ProcInstID"].ToString();
							// Only rows in Error status cost an extra server call, one per row.
							// The error text has its HTML stripped and is then XML-escaped, which
							// replaces <, >, &, quote and apostrophe characters.
							string tempVal = GetError(Convert.ToInt32(procID), Convert.ToInt32(prociID));
							dr["Error"] = SecurityElement.Escape(Utility.StripHTML(tempVal));
						}
					}
				}
				else ProcessInstanceTable = new DataTable();
			}
			catch(Exception ex)
			{
				throw new Exception("Failed to return Process Instance Data Table: " + ex.Message);
			}
			return ProcessInstanceTable;
		}
		//*	GetVersionDataTable	*//
		public DataTable GetVersionDataTable(int ProcSetID ,  out int TotalPages , ProcessCriteriaFilter PFilter , bool wrapQuery)
		{
			DataTable VersionsTable = null;
			TotalPages = 0;
			try
			{
				// wrapQuery plays the same bracketing role as in GetProcessInstanceDataTable.
				Processes ProceessItem = wGetVersions(ProcSetID, PFilter , wrapQuery);
				if(ProceessItem != null)
				{
					TotalPages = ProceessItem.TotalPages;
                    VersionsTable = VersionAccess.GetDataTable(ProceessItem, "");
				}
				else VersionsTable = new DataTable();
			}
			catch(Exception ex)
			{
				throw new Exception("Failed to return Process Versions Data Table: " + ex.Message);
			}
			return VersionsTable;
		}
		//*	GetProcessRightsDataTable	*//
		public DataTable GetProcessRightsDataTable(int procSetId  ,  out int TotalPages , ProcSetPermissionsCriteriaFilter PSPFilter)
		{
			DataTable ProcessRightsTable = null;
			TotalPages = 0;
			try
			{
				// Gives null when a [UserType] value is not recognised, which produces an empty
				// table below.
				Permissions ProceessRightsItem = wGetProcessUserandGroupPermission(procSetId, PSPFilter);
				if(ProceessRightsItem != null)
				{
					TotalPages = ProceessRightsItem.TotalPages;
					ProcessRightsTable = ProcessRightsAccess.GetDataTable(ProceessRightsItem);
				}
				else ProcessRightsTable = new DataTable();
			}
			catch(Exception ex)
			{
				throw new Exception("Failed to return Process Rights Data Table: " + ex.Message);
			}
			return ProcessRightsTable;
		}
		#endregion

		#region Private
		//Connect to Host_Server
		private WindowsImpersonationContext Impersonate()
		{
			// Impersonate the connection to open with the windows domain username and passowrd	
			IIdentity id = HttpContext.Current.User.Identity;
			// The cast throws InvalidCastException when the request's identity is not a Windows
			// identity, for example under forms authentication. The returned context must be
			// undone by the caller.
			WindowsIdentity wId = (WindowsIdentity)id;
			return wId.Impersonate();			
		}
		//*	OpenWorkflowServer	open the connection to workflow server	
		//*		by connecting to the SourceCode.HostServerAPI server	*//	
		private void OpenWorkflowServer()
		{
            // Nothing happens when either value is empty, so later queries run without an open
            // connection.
            if (hostServerName != string.Empty && hostServerPort != string.Empty)
            {
				WindowsImpersonationContext impersonate = null;
                string user = Utility.GetCurretnUser();
                string securityLabel = "";
                // Only the exact app setting value "Forms" selects the credential branch; any
                // other value or a missing setting uses Windows integrated login.
                if (ConfigurationManager.AppSettings["authenticationMode"] == "Forms")
                {
                    try
                    {
                        // These profile properties must be set; a missing value throws a
                        // NullReferenceException on ToString.
                        user = HttpContext.Current.Profile["CurrentUser"].ToString();
                        string pwd = HttpContext.Current.Profile["Access"].ToString();
                        securityLabel = HttpContext.Current.Profile["SecurityLabel"].ToString();


                        SCConnectionStringBuilder connection = new SCConnectionStringBuilder();
                        connection.Host = hostServerName;
                        // Throws for an empty, negative or non-numeric port before any connection
                        // attempt.
                        connection.Port = uint.Parse(hostServerPort);
                        connection.SecurityLabelName = securityLabel;
                        connection.Integrated = false;
                        connection.UserID = user;
                        connection.Password = pwd;
                        connection.IsPrimaryLogin = true;
                        // Open comes from the base server class and uses the connection string
                        // built above.
                        Open(connection.ConnectionString);
                    }
                    catch
					{
						throw;
					}
                }
                else
                {
                    try
                    {
						// Impersonation covers only the Open call; the finally block restores the
						// thread's identity even when Open throws.
						impersonate = Impersonate();
                        SCConnectionStringBuilder connection = new SCConnectionStringBuilder();
                        connection.Host = hostServerName;
                        connection.Port = uint.Parse(hostServerPort);
                        connection.Integrated = true;
                        connection.IsPrimaryLogin = true;
                        Open(connection.ConnectionString);
					}
					catch
					{
						throw;
					}
					finally
					{
						if(impersonate != null)
							impersonate.Undo();
					}
				}
			}	
		}

		//*	DoQuickSearch	
		//*	internal funtion to break up a string into date components which are then given to the fitler class	*//	
		public static void DoQuickSearch( CriteriaColumn zebba , ref CriteriaFilter filter , string QuickSearchText, string ListName, string[] StrongNameStrings, bool CheckDate, Filtering.RegularFilter.FilterCondition Condition, string lookUpName)
		{
			
			// Columns that are hidden, not filterable or excluded from quick search leave the
			// filter untouched.
			if (zebba.IsVisible && zebba.CanFilter && zebba.CanQuickSearch )
			{
				// qsDate stays at DateTime.MinValue when parsing fails, so each check below treats
				// "greater than MinValue" as "parsed".
				DateTime qsDate = DateTime.MinValue;
				int qsInt = -1;
				string str ="";
				if (zebba.IsDateTime)
				{
					DateTime.TryParse(QuickSearchText, out qsDate);
					// The text is split on slashes. Three parts that parse as a date give a Like
					// clause on that date. Two parts with a non-empty second part give a
					// whole-month range. Every other slash form gives a whole-year range,
					// including a trailing slash, four or more parts, or three parts that did not
					// parse.
					if(QuickSearchText.Contains("/"))
					{
						string [] Dátum = QuickSearchText.Split('/');
						if(Dátum.GetUpperBound(0)==2 && qsDate > DateTime.MinValue)
						{
							filter.AddWhere( ListName, zebba, Comparison.Like, qsDate , Condition);
						}
						else if(Dátum.GetUpperBound(0)==1 && Dátum[1]!=string.Empty)
						{
 
							string sdate = string.Empty;
							if(qsDate > DateTime.MinValue)
							{
								// For "2008/3", a parsed value gives sdate "2008/3/01" built from
								// its year and month. Otherwise both parts must be numeric, and
								// they are joined the same way.
								sdate = qsDate.Year +"/"+ qsDate.Month +"/01";
							}
							else if(Utility.IsStringNumeric(Dátum[0]) && Utility.IsStringNumeric(Dátum[1]))
							{
								sdate = Dátum[0] +"/"+ Dátum[1] +"/01";
							}
							else
							{
								if(CheckDate)
									throw new Exception("Plese use a valid date format.");
							}
							if(sdate != string.Empty)
							{
								DateTime sDateTime = DateTime.MinValue;
								if(DateTime.TryParse(sdate, out sDateTime))
								{
									//no. of days in month
									DateTime eDateTime = sDateTime.AddMonths(1);
									DateTime eDateTime2 = eDateTime.AddDays(-1); 
									if(IsDateWithinValidSQLDateRanges(sDateTime) && IsDateWithinValidSQLDateRanges(eDateTime2))
									{
										// Both ends go as one Between operand, joined by "^".
										filter.AddWhere( ListName, zebba, Comparison.Between, Utility.FormatDate(sDateTime, false).Trim() + "^" + Utility.FormatDate(eDateTime2, false).Trim() , Condition);
									}
								}
								else
								{
									if(CheckDate)
										throw new Exception("Plese use a valid date format.");
								}
							}
						}
						else
						{
							string sdate = string.Empty;
							if(qsDate > DateTime.MinValue)
							{
								// A fully parsed date contributes only its year, so the range
								// below covers that whole year.
								sdate = qsDate.Year +"/01/01";
							}
							else if((Dátum[0].Length == 4 || Dátum[0].Length == 2) && Utility.IsStringNumeric(Dátum[0]))
							{
								sdate = Dátum[0] +"/01/01";
							}
							else
							{
								if(CheckDate)
									throw new Exception("Plese use a valid date format.");
							}
							if(sdate != string.Empty)
							{
								DateTime sDateTime = DateTime.MinValue;
								if(DateTime.TryParse(sdate, out sDateTime))
								{
									// 2009/01/01 plus 12 months minus one day gives 2009-12-31,
									// the last day of that year.
									DateTime eDateTime = sDateTime.AddMonths(12);
									DateTime eDateTime2 = eDateTime.AddDays(-1); 
									if(IsDateWithinValidSQLDateRanges(sDateTime) && IsDateWithinValidSQLDateRanges(eDateTime2))
									{
										filter.AddWhere( ListName, zebba, Comparison.Between, Utility.FormatDate(sDateTime, false).Trim() + "^" + Utility.FormatDate(eDateTime2, false).Trim() , Condition);
									}
								}
								else
								{
									if(CheckDate)
										throw new Exception("Plese use a valid date format.");
								}
							}
						}
					}
					else if(QuickSearchText.Contains(" "))
					{
						// Text with a space, such as a date followed by a time, adds a clause only
						// when it parses and lies within the SQL range.
						if(qsDate > DateTime.MinValue)
						{
							if(IsDateWithinValidSQLDateRanges(qsDate))
							{
								filter.AddWhere( ListName, zebba, Comparison.Like, qsDate , Condition);
							}
						}
						else
						{
							if(CheckDate)
								throw new Exception("Plese use a valid date format.");
						}	
					}
					else
					{
						if(qsDate > DateTime.MinValue)
						{
							if(IsDateWithinValidSQLDateRanges(qsDate))
							{
								filter.AddWhere( ListName, zebba, Comparison.Like, qsDate , Condition);
							}
						}
						else if((QuickSearchText.Length == 4 || QuickSearchText.Length == 2) && Utility.IsStringNumeric(QuickSearchText))
						{
							string sdate = QuickSearchText +"/01/01";
							DateTime sDateTime = DateTime.MinValue;
							if(DateTime.TryParse(sdate, out sDateTime))
							{
								DateTime eDateTime = sDateTime.AddMonths(12);
								DateTime eDateTime2 = eDateTime.AddDays(-1); 
								if(IsDateWithinValidSQLDateRanges(sDateTime) && IsDateWithinValidSQLDateRanges(eDateTime2))
								{
									filter.AddWhere( ListName, zebba, Comparison.Between, Utility.FormatDate(sDateTime, false).Trim() + "^" + Utility.FormatDate(eDateTime2, false).Trim() , Condition); 
								}
							}
							else
							{
								if(CheckDate)
									throw new Exception("Plese use a valid date format.");
							}
							
						}
						else
						{
							// With CheckDate false, unusable text is ignored silently and no
							// clause is added.
							if(CheckDate)
								throw new Exception("Plese use a valid date format.");
						}
					}
				}
				else if(zebba.IsNumeric)
				{
					// For the lookup column, the first entry in StrongNameStrings that contains
					// the search text, compared in upper case, is converted through the column's
					// resolver types. When no entry matches, str ends up as an empty string.
					if(zebba.Actual == lookUpName)
					{
						object resultValue = string.Empty;
						foreach (string s in StrongNameStrings)
						{
							if(s.ToUpper().Contains(QuickSearchText.ToUpper()))
							{
								resultValue = Utility.ChangeType(s, Type.GetType(zebba.LookUpValueResolver), Type.GetType(zebba.ResolverType));
								break;
							}
						}
						str = resultValue.ToString();
					}
					else 
						str = QuickSearchText;
					// If str passes the numeric check but does not fit in an int, TryParse sets
					// qsInt to 0, and 0 is the value filtered on.
					if(Utility.IsStringNumeric(str))
					{
						int.TryParse(str,out qsInt);
					
						filter.AddWhere( ListName, zebba, Comparison.Like, qsInt , Condition);
					}
						
				}
				else if(zebba.IsString)
				{
					// String columns take the raw text unchanged in a Like clause.
					filter.AddWhere( ListName, zebba, Comparison.Like, QuickSearchText , Condition);
				}
			}
		}
		#endregion
		/// <summary>
		/// Check if a date Time is with in the valid SQL DateRange:
		/// The SQLDate range is: <c>SqlDateTime.MinValue</c> and <c>SqlDateTime.MaxValue</c> respectively
		/// </summary>
		/// <seealso cref="SqlDateTime.MaxValue" />
		/// <seealso cref="SqlDateTime.MinValue" />
		/// <param name="dateTime"></param>
		/// <returns>bool</returns>
        private static bool IsDateWithinValidSQLDateRanges(DateTime dateTime)
        {
            // The SQL datetime range runs from 1753-01-01 to 9999-12-31 23:59:59.997. A parse
            // failure value of DateTime.MinValue (year 1) fails this check, so no clause is built
            // from it.
            DateTime minimumDate = (DateTime)SqlDateTime.MinValue;
            DateTime maximumDate = (DateTime)SqlDateTime.MaxValue;
            if (dateTime < minimumDate || dateTime > maximumDate) return false;
            else return true;
        }
	}
    #endregion
}
