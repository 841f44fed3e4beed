/*
 * Server-side handlers of an AJAX page that turn posted form fields into HTML grid markup for
 * workflow management lists. GetFilterList reads ListName and picks the matching criteria table.
 * It then adds sort, quick-search and, for the worklist, XML advanced filters to the passed
 * CriteriaFilter, queries one page through the page's API field and returns the grid HTML, calling
 * itself again when the requested page comes back empty. The permission methods build DataTables
 * locally and write the grid straight to Response: process users then groups, server admin
 * permissions, or a posted user list merged with existing security rows. urlDecode turns percent
 * codes back into characters for AddAdminPermissions before the list is split.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using SourceCode.Workflow.Management;

using SourceCode.Security.UserRoleManager.Management;

using SourceCode.WorkSpace.Web.BOL;
using SourceCode.WorkSpace.Web.Filtering;
using System.Xml.Linq;

public partial class Management_Plugins_K2Server_Pages_PageAJAX : System.Web.UI.Page
{
	/// <summary>
	/// Builds the HTML grid for the list named by the posted ListName field and reports the page
	/// count through Totalpages. The caller's filter is extended in place with sort, quick-search
	/// and advanced conditions, so conditions already on it stay and are combined with the new
	/// ones. With no ListName posted it returns an empty string and Totalpages 0.
	/// </summary>
	private string GetFilterList(CriteriaFilter filter, out int Totalpages)
	{

		// Totalpages is an out parameter, so it must be set before the early return below.
		Totalpages = 0;
		if (Request.Form["ListName"] == null)
			return String.Empty;
		string listName = HttpContext.Current.Request.Form["ListName"].ToString();

		CriteriaTable workspaceTable = null;
		// Need to know how to sort it 
		if (listName == WorklistAccess.ListName)
		{
			workspaceTable = WorklistAccess.WorkspaceTable;
		}
		else if (listName == ProcessInstanceAccess.ListName)
		{
			workspaceTable = ProcessInstanceAccess.WorkspaceTable;
		}
		else if (listName == ProcessInstanceAccess.AllListName)
		{
			workspaceTable = ProcessInstanceAccess.WorkspaceTable;
		}
		else if (listName == ProcessRightsAccess.ListName)
		{
			workspaceTable = ProcessRightsAccess.WorkspaceTable;
		}
		else if (listName == SecurityAccess.ListName)
		{
			workspaceTable = SecurityAccess.WorkspaceTable;
		}
		else if (listName == VersionAccess.ListName)
		{
			workspaceTable = VersionAccess.WorkspaceTable;
		}
		else if (listName == ErrorLogAccess.ListName)
		{
			workspaceTable = ErrorLogAccess.WorkspaceTable;
		}

		// Any ListName not matched above leaves the table null and ends the request with an
		// exception before any query runs; AllListName shares the process instance table with
		// ListName.
		if (workspaceTable == null)
			throw new Exception("List name was not recognized or was not initialized.");

		string SortColumn = String.Empty;
		string SortDirection = String.Empty;

		// Sort the table if needed 
		if (HttpContext.Current.Request.Form["SortColumn"] != null)
		{
			// The sort values are also passed to every API Create...CriteriaFilter call below, not
			// only to ORDER_BY; when GetColumn gives null for the name, no ORDER_BY is added.
			SortColumn = HttpContext.Current.Request.Form["SortColumn"].ToString();
			SortDirection = HttpContext.Current.Request.Form["SortDirection"].ToString();
			if (SortColumn != String.Empty)
			{
				CriteriaColumn workspaceColumn = workspaceTable.GetColumn(SortColumn);
				if (workspaceColumn != null)
				{
					filter.ORDER_BY(workspaceColumn, SortDirection);
				}
			}
		}

		DataTable dt                    = new DataTable();
		string    toolbarHTML           = String.Empty;

		// Quick search fields 
		string qsearchtext      = String.Empty;
		// Defaults to "All", so a posted TextBoxField without DropDownQuickField searches every
		// column of the list.
		string qsearchcriteria  = "All";
		// func and funcName keep None and an empty name for lists that never set them, such as
		// process rights and security.
		FunctionColumn func     = FunctionColumn.None;
		string funcName         = String.Empty;

		// The process set id comes from the page's procSetId field when set, otherwise from the
		// posted NewProcSetId; the process instance, process rights and version lists convert it
		// with Convert.ToInt32, which gives 0 for null.
		string wizardID = "";
		if (this.procSetId == null)
		{
			wizardID = Request.Form["NewProcSetId"];
		}
		else
		{
			wizardID = this.procSetId;
		}
		//  Check for quick field search criteria changes 
		if (Request.Form["TextBoxField"] != null)
		{
			qsearchtext = HttpContext.Current.Request.Form["TextBoxField"].ToString();
			if (Request.Form["DropDownQuickField"] != null)
			{
				qsearchcriteria = HttpContext.Current.Request.Form["DropDownQuickField"].ToString();
			}
		}


		if (listName == WorklistAccess.ListName)
		{
			// A search runs only when both text and criteria are non-empty; a single named column
			// adds one AND condition, while "All" adds one OR condition per column of the table.
			if (qsearchcriteria != "" & qsearchtext != "")
			{
				// Worklist status names go to DoQuickSearch; the process lists pass ProcessStatus
				// names instead and the other lists a one-element array holding an empty string.
				string[] WLStatus = System.Enum.GetNames(typeof(WorklistItem.WorklistStatus));
				if (qsearchcriteria != "All")
				{
					CriteriaColumn Searchcolumn = WorklistAccess.WorkspaceTable.GetColumn(qsearchcriteria);

					WorkflowManagement.DoQuickSearch(
						Searchcolumn,
						ref filter,
						qsearchtext,
						listName,
						WLStatus,               // For worklist
						true,               //DateCompare - Only affects  process instance list - "All"
						RegularFilter.FilterCondition.AND,
						WorklistFields.ProcSetID.ToString());

				}
				else
				{
					// OR conditions collect in a separate scratch filter so they can be bracketed
					// as one group and then appended one by one to the main filter with AddWhere.
					CriteriaFilter tempCriteriaFilter = new CriteriaFilter();
					tempCriteriaFilter.SetLists();
					foreach (CriteriaColumn workspaceColumn in WorklistAccess.WorkspaceTable.Columns)
					{
						WorkflowManagement.DoQuickSearch(
							workspaceColumn,
							ref tempCriteriaFilter,
							qsearchtext,
							listName,
							WLStatus,               // For worklist
							false,               //DateCompare - Only affects  process instance list - "All"
							RegularFilter.FilterCondition.OR,
							WorklistFields.ProcSetID.ToString());
					}

					// Add all the OR filter's to the original filter collection
					WrapFiltersInBrackets(tempCriteriaFilter, true);
					foreach (RegularFilter rf in tempCriteriaFilter.RegularFilterCollection)
					{
						filter.AddWhere(rf);
					}
				}
			}

			// Check advanced filters.
			
			var filterCollection = Request.Form["FilterCollectionXML"];
			// The text "undefined" is treated like an empty value, so no advanced filter is
			// applied.
			if (!String.IsNullOrEmpty(filterCollection)
				&& filterCollection != "undefined")
			{
				string[] WLStatus = System.Enum.GetNames(typeof(WorklistItem.WorklistStatus));
				// Each child of the root element names a column in its "name" attribute and
				// carries the search text as its value; every child adds an AND condition, so a
				// root with two children requires both to match. XDocument.Parse throws on
				// malformed XML.
				var xml = XDocument.Parse(filterCollection);
				if(xml != null)
				{
					foreach (var xe in xml.Root.Elements())
					{
						CriteriaColumn column = WorklistAccess.WorkspaceTable.GetColumn(xe.Attribute("name").Value);
						WorkflowManagement.DoQuickSearch(
							  column,
							  ref filter,
							  xe.Value,
							  listName,
							  WLStatus,               // For worklist
							  true,               //DateCompare - Only affects  process instance list - "All"
							  RegularFilter.FilterCondition.AND,
							  WorklistFields.ProcSetID.ToString());

					}
				}
			}
			

			// The worklist query takes no process set id, and it is the only list that gets
			// advanced filters.
			dt = API.GetWorklistDataTable(out Totalpages, API.CreateWorklistCriteriaFilter(filter, SortColumn, SortDirection));
			func = FunctionColumn.Check;
			funcName = WorklistAccess.CheckFunction;
		}
		else if (listName == ErrorLogAccess.ListName)
		{

			// Check for existence of error log ID
			if (Request.Form["ErrLogID"] != null)
			{
				// This list needs ErrLogID; without it an HttpException is thrown and no search
				// runs.
				string[] areReceived = { "" };
				int errLogID;

				if (qsearchcriteria != "" & qsearchtext != "")
				{
					if (qsearchcriteria != "All")
					{
						CriteriaColumn Searchcolumn = ErrorLogAccess.WorkspaceTable.GetColumn(qsearchcriteria);

						WorkflowManagement.DoQuickSearch(
							Searchcolumn,
							ref filter,
							qsearchtext,
							listName,
							areReceived,
							true,
							RegularFilter.FilterCondition.AND,
							"");
					}
					else
					{
						CriteriaFilter tempCriteriaFilter = new CriteriaFilter();
						tempCriteriaFilter.SetLists();
						foreach (CriteriaColumn workspaceColumn in ErrorLogAccess.WorkspaceTable.Columns)
						{
							WorkflowManagement.DoQuickSearch(
								workspaceColumn,
								ref tempCriteriaFilter,
								qsearchtext,
								listName,
								areReceived,
								false,
								RegularFilter.FilterCondition.OR,
								"");
						}

						WrapFiltersInBrackets(tempCriteriaFilter, true);
						foreach (RegularFilter rf in tempCriteriaFilter.RegularFilterCollection)
						{
							filter.AddWhere(rf);
						}
					}
				}

				// ErrLogID must be an integer string, otherwise Convert.ToInt32 throws a
				// FormatException.
				errLogID = Convert.ToInt32(Request.Form["ErrLogID"].ToString());
				dt = API.GetErrorLogDataTable(errLogID, out Totalpages, API.CreateErrorLogCriteriaFilter(filter, SortColumn, SortDirection));
				func = FunctionColumn.Check;
				funcName = ErrorLogAccess.CheckFunction;
			}
			else
			{
				throw new HttpException("No error log ID was found");
			}
		}
		else
		{
			if (listName == ProcessInstanceAccess.AllListName)
			{
				if (qsearchcriteria != "" & qsearchtext != "")
				{
					string[] WLStatus = System.Enum.GetNames(typeof(Process.ProcessStatus));
					if (qsearchcriteria != "All")
					{
						CriteriaColumn Searchcolumn = ProcessInstanceAccess.WorkspaceTable.GetColumn(qsearchcriteria);

						WorkflowManagement.DoQuickSearch(
							Searchcolumn,
							ref filter,
							qsearchtext,
							listName,
							WLStatus,               // For process list
							true,               //DateCompare - Only affects  process instance list - "All"
							RegularFilter.FilterCondition.AND,
							ProcessInstanceFields.StartDate.ToString());
					}
					else
					{
						CriteriaFilter tempCriteriaFilter = new CriteriaFilter();
						tempCriteriaFilter.SetLists();
						foreach (CriteriaColumn workspaceColumn in ProcessInstanceAccess.WorkspaceTable.Columns)
						{
							WorkflowManagement.DoQuickSearch(
								workspaceColumn,
								ref tempCriteriaFilter,
								qsearchtext,
								listName,
								WLStatus,               // For process list
								false,               //DateCompare - Only affects  process instance list - "All"
								RegularFilter.FilterCondition.OR,
								ProcessInstanceFields.StartDate.ToString());
						}

						// Add all the OR filter's to the original filter collection
						WrapFiltersInBrackets(tempCriteriaFilter, true);
						foreach (RegularFilter rf in tempCriteriaFilter.RegularFilterCollection)
						{
							filter.AddWhere(rf);
						}
					}
				}
				// The all-instances query takes no process set id, unlike the per-process instance
				// list below.
				dt = API.GetAllProcessInstanceDataTable(out Totalpages, API.CreateProcessInstanceCriteriaFilter(filter, SortColumn, SortDirection));
				func = FunctionColumn.Check;
				funcName = ProcessInstanceAccess.CheckFunction;
				// The Status/Error pair is handed to the tooltip grid builder as its ignoreStatus
				// argument.
				Dictionary<string, string> ignoreStatus = new Dictionary<string, string>();
				ignoreStatus.Add("Status", "Error");
				// Handle empty datatable on last page
				if (dt.Rows.Count == 0 && Totalpages > 0)
				{
					//Go to last page and requerry 
					int lastpage = (Totalpages - 1) * TopQueryBuilder.GetUserPageSize();
					// An empty result with Totalpages above 0 means the requested page lies past
					// the end, so PageIndex is set to (Totalpages - 1) times the user page size
					// and the method calls itself. Example: 3 pages at 20 rows gives PageIndex 40.
					// The recursive call reads the form again and returns its own HTML and
					// Totalpages.
					filter.PageIndex = lastpage;
					return GetFilterList(filter, out Totalpages);
				}

				// This list returns here with the tooltip grid and never reaches the shared grid
				// code at the end of the method.
				toolbarHTML = FilterToFilterConvertion.BuildDataGridwithToolTips(dt, workspaceTable, qsearchcriteria, qsearchtext, filter, Totalpages, "../../../../", func, funcName, ignoreStatus, true);

				// The rows are cleared and the table disposed only after the HTML string has been
				// built from them.
				dt.Rows.Clear();
				dt.Dispose();
				return toolbarHTML;
			}

			if (listName == ProcessInstanceAccess.ListName)
			{
				// This list, process rights and version call WrapFiltersInBrackets on the caller's
				// filter with false before adding quick-search conditions; the worklist, error
				// log, all-instances and security lists skip this step.
				WrapFiltersInBrackets(filter, false);
				if (qsearchcriteria != "" & qsearchtext != "")
				{
					string[] WLStatus = System.Enum.GetNames(typeof(Process.ProcessStatus));
					if (qsearchcriteria != "All")
					{
						CriteriaColumn Searchcolumn = ProcessInstanceAccess.WorkspaceTable.GetColumn(qsearchcriteria);

						WorkflowManagement.DoQuickSearch(
							Searchcolumn,
							ref filter,
							qsearchtext,
							listName,
							WLStatus,               // For process list
							true,               //DateCompare - Only affects  process instance list - "All"
							RegularFilter.FilterCondition.AND,
							ProcessInstanceFields.StartDate.ToString());
					}
					else
					{
						CriteriaFilter tempCriteriaFilter = new CriteriaFilter();
						tempCriteriaFilter.SetLists();
						foreach (CriteriaColumn workspaceColumn in ProcessInstanceAccess.WorkspaceTable.Columns)
						{
							WorkflowManagement.DoQuickSearch(
								workspaceColumn,
								ref tempCriteriaFilter,
								qsearchtext,
								listName,
								WLStatus,               // For process list
								false,               //DateCompare - Only affects  process instance list - "All"
								RegularFilter.FilterCondition.OR,
								ProcessInstanceFields.StartDate.ToString());
						}

						// Add all the OR filter's to the original filter collection
						WrapFiltersInBrackets(tempCriteriaFilter, true);
						foreach (RegularFilter rf in tempCriteriaFilter.RegularFilterCollection)
						{
							filter.AddWhere(rf);
						}
					}
				}
				dt = API.GetProcessInstanceDataTable(Convert.ToInt32(wizardID), out Totalpages, API.CreateProcessInstanceCriteriaFilter(filter, SortColumn, SortDirection), false);
				func = FunctionColumn.Check;
				funcName = ProcessInstanceAccess.CheckFunction;
				Dictionary<string, string> ignoreStatus = new Dictionary<string, string>();
				ignoreStatus.Add("Status", "Error");
				// Handle empty datatable on last page
				if (dt.Rows.Count == 0 && Totalpages > 0)
				{
					//Go to last page and requerry
					int lastpage = (Totalpages - 1) * TopQueryBuilder.GetUserPageSize();
					filter.PageIndex = lastpage;
					return GetFilterList(filter, out Totalpages);
				}
				toolbarHTML = FilterToFilterConvertion.BuildDataGridwithToolTips(dt, workspaceTable, qsearchcriteria, qsearchtext, filter, Totalpages, "../../../../", func, funcName, ignoreStatus, true);

				dt.Rows.Clear();
				dt.Dispose();
				return toolbarHTML;
			}

			if (listName == ProcessRightsAccess.ListName)
			{
				WrapFiltersInBrackets(filter, false);
				if (qsearchcriteria != "" & qsearchtext != "")
				{
					string[] areReceived = { "" };
					string type = string.Empty;

					if (qsearchcriteria != "All")
					{
						CriteriaColumn Searchcolumn = ProcessRightsAccess.WorkspaceTable.GetColumn(qsearchcriteria);

						// Type values match by substring ignoring case, checked against "User"
						// first: "us" gives User, "gro" gives Group, and "r" gives User because
						// "USER" contains "R". Text matching neither is searched as typed.
						if (Searchcolumn.Actual == "Type")
						{
							if ("User".ToUpper().Contains(qsearchtext.ToUpper()))
							{
								type = "User";
							}
							else if ("Group".ToUpper().Contains(qsearchtext.ToUpper()))
							{
								type = "Group";
							}
							else
							{
								type = qsearchtext;
							}

							if (type != string.Empty)
							{
								// Here the Type condition is added with OR, while other
								// single-column searches use AND.
								WorkflowManagement.DoQuickSearch(
									Searchcolumn,
									ref filter,
									type,
									listName,
									areReceived,
									true,
									RegularFilter.FilterCondition.OR,
									"");
							}
						}
						else
						{
							WorkflowManagement.DoQuickSearch(
								Searchcolumn,
								ref filter,
								qsearchtext,
								listName,
								areReceived,
								true,
								RegularFilter.FilterCondition.AND,
								"");

						}
					}
					else
					{
						CriteriaFilter tempCriteriaFilter = new CriteriaFilter();
						tempCriteriaFilter.SetLists();
						foreach (CriteriaColumn workspaceColumn in ProcessRightsAccess.WorkspaceTable.Columns)
						{
							// Reset for each column so a User or Group match from an earlier Type
							// column is not carried into the next one.
							type = string.Empty;
							if (workspaceColumn.Actual == "Type")
							{
								if ("User".ToUpper().Contains(qsearchtext.ToUpper()))
								{
									type = "User";
								}
								else if ("Group".ToUpper().Contains(qsearchtext.ToUpper()))
								{
									type = "Group";
								}

								// In the "All" search, text matching neither User nor Group adds
								// no Type condition, unlike the single-column path, which searches
								// the text as typed.
								if (type != string.Empty)
								{
									WorkflowManagement.DoQuickSearch(
										workspaceColumn,
										ref tempCriteriaFilter,
										type,
										listName,
										areReceived,
										false,
										RegularFilter.FilterCondition.OR,
										"");
								}
							}
							else
							{
							// Each non-Type column adds an OR condition to the shared scratch
							// filter, which is bracketed once after the loop.

								WorkflowManagement.DoQuickSearch(
									workspaceColumn,
									ref tempCriteriaFilter,
									qsearchtext,
									listName,
									areReceived,
									false,
									RegularFilter.FilterCondition.OR,
									"");

						}
						}

						// Add all the OR filter's to the original filter collection
						WrapFiltersInBrackets(tempCriteriaFilter, true);
						foreach (RegularFilter rf in tempCriteriaFilter.RegularFilterCollection)
						{
							filter.AddWhere(rf);
						}
					}
				}

				// Process rights and security fall through to the shared empty-page check and the
				// plain grid at the end of the method.
				dt = API.GetProcessRightsDataTable(Convert.ToInt32(wizardID), out Totalpages, API.CreateProcessRightsCriteriaFilter(filter, SortColumn, SortDirection));
			}
			else if (listName == SecurityAccess.ListName)
			{
				if (qsearchcriteria != "" & qsearchtext != "")
				{
					string[] areReceived = { "" };
					if (qsearchcriteria != "All")
					{
						CriteriaColumn Searchcolumn = SecurityAccess.WorkspaceTable.GetColumn(qsearchcriteria);

						WorkflowManagement.DoQuickSearch(
							Searchcolumn,
							ref filter,
							qsearchtext,
							listName,
							areReceived,
							true,
							RegularFilter.FilterCondition.AND,
							"");
					}
					else
					{
						CriteriaFilter tempCriteriaFilter = new CriteriaFilter();
						tempCriteriaFilter.SetLists();
						foreach (CriteriaColumn workspaceColumn in SecurityAccess.WorkspaceTable.Columns)
						{
							WorkflowManagement.DoQuickSearch(
								workspaceColumn,
								ref tempCriteriaFilter,
								qsearchtext,
								listName,
								areReceived,
								false,
								RegularFilter.FilterCondition.OR,
								"");
						}

						WrapFiltersInBrackets(tempCriteriaFilter, true);
						foreach (RegularFilter rf in tempCriteriaFilter.RegularFilterCollection)
						{
							filter.AddWhere(rf);
						}
					}
				}

				dt = API.GetSecurityDataTable(out Totalpages, API.CreateSecurityCriteriaFilter(filter, SortColumn, SortDirection));
			}
			else if (listName == VersionAccess.ListName)
			{
				WrapFiltersInBrackets(filter, false);

				if (qsearchcriteria != "" & qsearchtext != "")
				{
					string[] areReceived = { "" };
					if (qsearchcriteria != "All")
					{
						CriteriaColumn Searchcolumn = VersionAccess.WorkspaceTable.GetColumn(qsearchcriteria);

						WorkflowManagement.DoQuickSearch(
							Searchcolumn,
							ref filter,
							qsearchtext,
							listName,
							areReceived,
							true,
							RegularFilter.FilterCondition.AND,
							"");
					}
					else
					{
						CriteriaFilter tempCriteriaFilter = new CriteriaFilter();
						tempCriteriaFilter.SetLists();
						foreach (CriteriaColumn workspaceColumn in VersionAccess.WorkspaceTable.Columns)
						{
							WorkflowManagement.DoQuickSearch(
								workspaceColumn,
								ref tempCriteriaFilter,
								qsearchtext,
								listName,
								areReceived,
								false,
								RegularFilter.FilterCondition.OR,
								"");
						}

						WrapFiltersInBrackets(tempCriteriaFilter, true);
						foreach (RegularFilter rf in tempCriteriaFilter.RegularFilterCollection)
						{
							filter.AddWhere(rf);
						}
					}
				}

				// func is None for versions, yet VersionAccess.CheckFunction is still passed as
				// the function name.
				dt = API.GetVersionDataTable(Convert.ToInt32(wizardID), out Totalpages, API.CreateVersionCriteriaFilter(filter, SortColumn, SortDirection), false);
				func = FunctionColumn.None;
				funcName = VersionAccess.CheckFunction;

				// The server name, port, process folder and process name fields are
				// JavaScript-string encoded before being placed inside quoted arguments; the {0}
				// and {1} placeholders stay unfilled here, and the string goes to
				// BuildDataGridwithLinks under the "source" key.
				string clickString = "javascript:DownloadSource('{0}', '{1}', '" + HttpUtility.JavaScriptStringEncode(hostServerName) + "', '" + HttpUtility.JavaScriptStringEncode(Convert.ToString(hostServerPort)) + "', '" + HttpUtility.JavaScriptStringEncode(processFolder) + "', '" + HttpUtility.JavaScriptStringEncode(processName) + "')";
				Dictionary<string, string> showLinks = new Dictionary<string, string>();
				showLinks.Add("source", clickString);

				// Handle empty datatable on last page
				if (dt.Rows.Count == 0 && Totalpages > 0)
				{
					//Go to last page and requerry 
					int lastpage = (Totalpages - 1) * TopQueryBuilder.GetUserPageSize();
					filter.PageIndex = lastpage;
					return GetFilterList(filter, out Totalpages);
				}

				toolbarHTML = FilterToFilterConvertion.BuildDataGridwithLinks(dt, workspaceTable, qsearchcriteria, qsearchtext, filter, Totalpages, "../../../../", func, funcName, showLinks, true, "VersionsTable", "VersionRowClick()");

				dt.Rows.Clear();
				dt.Dispose();
				return toolbarHTML;
			}
		}

		// Handle empty datatable
		if (dt.Rows.Count == 0 && Totalpages > 0)
		{
			//Go to last page and requerry 
			int lastpage = (Totalpages - 1) * TopQueryBuilder.GetUserPageSize();
			// Same last-page retry as above, here for the worklist, error log, process rights and
			// security lists.
			filter.PageIndex = lastpage;
			return GetFilterList(filter, out Totalpages);
		}
		else
		{
			toolbarHTML = FilterToFilterConvertion.BuildDataGrid(dt, workspaceTable, qsearchcriteria, qsearchtext, filter, Totalpages, "../../../../", func, funcName, true, 0, 0);

			dt.Rows.Clear();
			dt.Dispose();
			return toolbarHTML;
		}
	}

	/// <summary>
	/// Writes the process-rights grid for the posted ProcSetId straight to the response and returns
	/// an empty string on every path that completes. The rows are the process's user permissions
	/// followed by its group permissions, with no filtering, sorting or paging. Nothing is written
	/// when the page's API field is null.
	/// </summary>
	private string GetK2ProcessUsers()
	{
		string processFolder;
		string processName;
		string hostServerName = Request.Form["ServerName"];
		string hostServerPort = Request.Form["ServerPort"];
		string connectionString = Request.Form["ConnString"];

		processFolder = Request.Form["ProcessFolder"];
		processName = Request.Form["ProcessName"];
		// int.Parse throws when ProcSetId is missing or not an integer.
		int procId = int.Parse(Request.Form["ProcSetId"]);

		if (API != null)
		{
			DataTable dt = ProcessRightsAccess.GenerateProcessRightsDataTable();
			GetProcessUsers(ref dt, procId);
			GetProcessGroups(ref dt, procId);

			int Totalpages = 0;
			// A new filter and a Totalpages of 0 are passed only so the shared grid builder can be
			// called; the table is already filled.
			CriteriaFilter filter = new CriteriaFilter(ProcessRightsAccess.WorkspaceTable);

			string toolbarHTML = FilterToFilterConvertion.BuildDataGrid(dt, ProcessRightsAccess.WorkspaceTable, String.Empty, String.Empty, filter, Totalpages, "../../../../", FunctionColumn.None, String.Empty, false, 0, 0);

			Response.Write(toolbarHTML);
		}

		return String.Empty;
	}

	/// <summary>
	/// Appends one row per user permission to the caller's table, copying the Admin, Start, View,
	/// ViewPart and ServerEvent flags and setting Type to the localized user label. The table needs
	/// the columns created by ProcessRightsAccess.GenerateProcessRightsDataTable.
	/// </summary>
	private void GetProcessUsers(ref DataTable dtUsers, int procSetId)
	{
		Permissions permissions = new Permissions();
		permissions = API.GetProcessUserPermissions(procSetId);

		foreach (ProcSetPermissions item in permissions)
		{
			string user = item.UserName;
			bool admin = item.Admin;
			bool startProcess = item.Start;
			bool viewProcess = item.View;
			bool viewPartProcess = item.ViewPart;
			bool serverEvent = item.ServerEvent;

			DataRow dr = dtUsers.NewRow();

			dr["User"] = user;
			dr["Admin"] = admin;
			dr["Start"] = startProcess;
			dr["View"] = viewProcess;
			dr["ViewParticipate"] = viewPartProcess;
			dr["ServerEvent"] = serverEvent;
			dr["Type"] = Resources.Management.typeUser;
			dtUsers.Rows.Add(dr);
		}
	}

	/// <summary>
	/// Works like GetProcessUsers but for groups: the group name goes into the "User" column, so
	/// users and groups share one name column and differ only by the Type value.
	/// </summary>
	private void GetProcessGroups(ref DataTable dtGroups, int procSetId)
	{
		Permissions permissions = new Permissions();
		permissions = API.GetProcessGroupPermissions(procSetId);

		foreach (ProcSetPermissions item in permissions)
		{
			string group = item.GroupName;
			bool admin = item.Admin;
			bool startProcess = item.Start;
			bool viewProcess = item.View;
			bool viewPartProcess = item.ViewPart;
			bool serverEvent = item.ServerEvent;

			DataRow dr = dtGroups.NewRow();

			dr["User"] = group;
			dr["Admin"] = admin;
			dr["Start"] = startProcess;
			dr["View"] = viewProcess;
			dr["ViewParticipate"] = viewPartProcess;
			dr["ServerEvent"] = serverEvent;
			dr["Type"] = Resources.Management.typeGroup;
			dtGroups.Rows.Add(dr);
		}
	}

	/// <summary>
	/// Writes the server admin permission grid to the response, with one row per admin permission
	/// carrying the user name and the Admin, Export and CanImpersonate flags through
	/// AddAdminPermissionsToDataTable.
	/// </summary>
	private void GetServerPermissions()
	{
		try
		{
			AdminPermissions adminPermissions = API.GetAdminPermissions();

			DataTable dtSecurityItems = SecurityAccess.GenerateSecurityItemsDataTable();

			foreach (AdminPermission item in adminPermissions)
			{
				AddAdminPermissionsToDataTable(ref dtSecurityItems, item.UserName, item.Admin, item.Export, item.CanImpersonate);
			}

			int Totalpages = 0;
			CriteriaFilter filter = new CriteriaFilter(SecurityAccess.WorkspaceTable);
			string toolbarHTML = FilterToFilterConvertion.BuildDataGrid(dtSecurityItems, SecurityAccess.WorkspaceTable, String.Empty, String.Empty, filter, Totalpages, "../../../../", FunctionColumn.None, String.Empty, false, 0, 0);

			Response.Write(toolbarHTML);
		}
		catch (Exception ex)
		{
			throw ex;
		}
	}

	/// <summary>
	/// Turns a fixed set of percent codes back into characters, then "&amp;amp;" into "&amp;".
	/// Order matters: "%25" is decoded after the other codes, so "%253C" becomes "%3C" rather than
	/// "&lt;", and "&amp;amp;" is handled last, so "%26amp;" ends as "&amp;". Codes not listed,
	/// such as "%20", stay as they are.
	/// </summary>
	private string urlDecode(string results)
	{
		results = results.Replace("%3C", "<");
		results = results.Replace("%3E", ">");
		results = results.Replace("%23", "#");
		results = results.Replace("%7B", "{");
		results = results.Replace("%7D", "}");
		results = results.Replace("%7C", "|");
		results = results.Replace("%5C", "\\");
		results = results.Replace("%5E", "^");
		results = results.Replace("%7E", "~");
		results = results.Replace("%5B", "[");
		results = results.Replace("%5D", "]");
		results = results.Replace("%60", "`");
		results = results.Replace("%3B", ";");
		results = results.Replace("%2F", "/");
		results = results.Replace("%3F", "?");
		results = results.Replace("%3A", ":");
		results = results.Replace("%40", "@");
		results = results.Replace("%3D", "=");
		results = results.Replace("%26", "&");
		results = results.Replace("%24", "$");
		results = results.Replace("%25", "%");
		results = results.Replace("&amp;", "&");

		return results;
	}
	/// <summary>
	/// Writes a security grid for a posted semicolon-separated UserList. Rows the server already
	/// has for those names are merged in, and each remaining name gets a row with every permission
	/// false. A hidden edit-mode field string is appended to the grid HTML, and when the list holds
	/// no separator an empty string is written instead.
	/// </summary>
	private void AddAdminPermissions()
	{
		try
		{
			bool revEntry;
			string[] UserList;

			revEntry = false;

			string parsedString = urlDecode(Request.Form["UserList"].ToString());

			// The literal word "ampersand" stands for "&" in the posted list and is restored after
			// percent decoding.
			parsedString = parsedString.Replace("ampersand", "&");

			// Both loops below stop at Length - 1, so the piece after the last ';' is never used.
			// Example: "a;b;" splits into "a", "b" and "" and handles a and b, while "a" alone has
			// upper bound 0 and writes nothing.
			UserList = parsedString.Split(";".ToCharArray());

			DataTable dtUsers = SecurityAccess.GenerateSecurityItemsDataTable();

			if (UserList.GetUpperBound(0) >= 1)
			{
				// A single management connection to the page's host server and port serves the
				// lookup and is disposed by the using block before missing names are added.
				using (WorkflowManagement exManagement = new WorkflowManagement(hostServerName, hostServerPort))
				{
					CriteriaFilter userFilter = new CriteriaFilter(SecurityAccess.WorkspaceTable);
					var col = SecurityAccess.WorkspaceTable.GetColumn("User");
					for (int i = 0; i < UserList.Length - 1; i++)
					{
						// Each name becomes an OR condition on the User column, so a row matching
						// any listed name is returned.
						userFilter.OR(col, UserList[i].ToString());
					}
					int userPages = 0;
					userFilter.PageIndex = -1; // get all results in one page.
					dtUsers.Merge(exManagement.GetSecurityDataTable(out userPages, exManagement.CreateSecurityCriteriaFilter(userFilter, "", "")));
				}

				for (int i = 0; i < UserList.Length - 1; i++)
				{
					revEntry = false;
					// Single quotes are doubled so a name containing one stays inside the
					// DataTable filter literal; a name found among the merged rows keeps its
					// server permissions.
					DataRow[] foundRows = dtUsers.Select("User='" + UserList[i].ToString().Replace("'", "''") + "'");

					if (foundRows.Length != 0) revEntry = true;

					if (!revEntry)
					{
						AddAdminPermissionsToDataTable(ref dtUsers, UserList[i].ToString(), false, false, false);
					}
				}

				int Totalpages = 0;
				CriteriaFilter filter = new CriteriaFilter(SecurityAccess.WorkspaceTable);
				string toolbarHTML = FilterToFilterConvertion.BuildDataGrid(dtUsers, SecurityAccess.WorkspaceTable, String.Empty, String.Empty, filter, Totalpages, "../../../../", FunctionColumn.None, String.Empty, false, 0, 0);
				toolbarHTML += "<asp:HiddenField ID='hdnEditMode' runat='server' Value='true' /> ";

				Response.Write(toolbarHTML);
			}
			else
			{
				Response.Write("");
			}
		}
		catch(Exception ex)
		{
			throw new Exception(ex.Message);
		}
	}
}
