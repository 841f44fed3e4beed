using System;
using System.Collections.Generic;
using System.Web;
using SourceCode.Workflow.Client;
using System.Data;
using System.Security.Principal;
using SourceCode.Workflow.TaskList.Configuration;
using SourceCode.Workflow.TaskList.K2Factory.Serializable;
using SourceCode.Workflow.TaskList.Tables.Columns;

namespace SourceCode.Workflow.TaskList.K2Factory
{
	/// <summary>
	/// A set of static helpers with no fields, so each call builds and tears down its own
	/// connections. Calls share nothing except the configuration object the caller passes in.
	/// </summary>
	public class K2ROMWrapper
	{
		#region Constructor
		/// <summary>
		/// Empty; nothing in the class needs an instance, because all working members are static.
		/// </summary>
		public K2ROMWrapper()
		{
		}
		#endregion

		#region Get Managed Users

		/// <summary>
		/// Returns the names of users managed by the connecting identity, gathered from each server
		/// in the semicolon-separated K2Server list, in server order. Names are appended as found,
		/// so a user managed on two servers appears twice. Any exception is swallowed: the result
		/// then holds only what was gathered before the failing server, and later servers are not
		/// visited. An empty list can therefore mean either no managed users or an early failure.
		/// </summary>
		public static List<string>GetManagedUsers( TaskListConfigurationProperties pConfiguration)
		{
			List<string>ReturnValue = new List<string>();
			// Declared outside the loop so the finally block can undo an impersonation that a
			// failure left active.
			WindowsImpersonationContext K2Impersonated = null;
			Connection K2Connection = null;
			try 
			{
				// Example: "srvA;srvB" gives two passes, each with its own connection. Split keeps
				// empty entries, so an empty K2Server string still yields one pass with an empty
				// server name.
				foreach (string K2Server in pConfiguration.K2Server.Split(';'))
				{
					K2Connection = new Connection();
					// An empty connection string means connect as the web user, so impersonation
					// has to start before Open for the connection to be made under that identity.
					// With a connection string there is no impersonation and K2Impersonated stays
					// null.
					if (pConfiguration.ConnectionString.Equals(string.Empty))
					{
                        K2Impersonated = Impersonate();
						K2Connection.Open(K2Server);					
					}
					else
					{
						K2Connection.Open(K2Server, pConfiguration.ConnectionString);
					}
					// The names are read while the connection is still open and copied into the
					// result before Close.
					foreach (string ManagedUser in K2Connection.User.ManagedUsers)
					{
						ReturnValue.Add(ManagedUser);
					}
					// Each server's connection is closed and released before the next one is
					// created. The local is set to null so the finally block does not close it a
					// second time.
					K2Connection.Close();
					K2Connection.Dispose();
					K2Connection = null;
					// Undone per server and reset to null, so the next pass starts from the
					// process identity again and the finally block skips it.
					if (K2Impersonated != null)
					{
						K2Impersonated.Undo();
						K2Impersonated = null;
					}
				}
			}
			catch 
			{
			}
			finally 
			{
				// Only a connection left open by a failure in the loop is closed here.
				if (K2Connection != null)
				{
					// This will clear the allocated items in the worklist, if original dest is used.
					K2Connection.Close();
					K2Connection.Dispose();
				}
				// Only reached with a live context if a failure came between impersonating and the
				// normal undo inside the loop.
				if (K2Impersonated != null)
				{
					K2Impersonated.Undo();
				}
			}
			// Returned even after a swallowed failure, so it may be partial or empty.
			return ReturnValue;
		}

		#endregion

		#region Impersonate Methods

		/// <summary>
		/// Impersonate current user
		/// </summary>
        private static WindowsImpersonationContext Impersonate()
        {
            // Impersonation applies only under Windows authentication; otherwise null is returned
            // and callers skip Undo. The cast needs the current request's identity to be a
            // WindowsIdentity, so this path can only run inside an HTTP request.
            if (Utils.IsWindowsAuthentication())
            {
                // The returned context stays active until Undo is called on it, which the callers
                // do when their server work ends.
                return ((WindowsIdentity)HttpContext.Current.User.Identity).Impersonate();
            }

            return null;
        }

		#endregion

		#region Get the Worklist DataTable

		/// <summary>
		/// Gets the a K2 worklist datatable.
		/// </summary>
		/// <param name="pConfiguration">The task list configuration.</param>
		/// <returns></returns>
		public static DataTable GetWorklistDataTable(TaskListConfigurationProperties pConfiguration)
		{
			// Set the columns of the datatable
			DataTable ReturnValue = new DataTable();
			// The ID column always comes first and is always filled from the item ID, whether or
			// not the configuration lists it. The remaining columns follow the configured order
			// and include visible ones only.
			ReturnValue.Columns.Add("ID");
			foreach (ColumnInformation CI in pConfiguration.Columns)
			{
				if (CI.Visible)
				{
					ReturnValue.Columns.Add(CI.Name);
				}
			}
			// When LoadWorkList is set to false, the table is returned with its columns but no
			// rows; a missing or empty setting means load. bool.Parse accepts only true or false
			// in any letter case and throws FormatException on anything else.
			if (!string.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["LoadWorkList"]) && !bool.Parse(System.Configuration.ConfigurationManager.AppSettings["LoadWorkList"]))
			{
				return ReturnValue;
			}
			// Item data is left out of the worklist query unless LoadWorkListData is explicitly
			// true.
			bool addData = false;
			if (!string.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["LoadWorkListData"]))
			{
				addData = bool.Parse(System.Configuration.ConfigurationManager.AppSettings["LoadWorkListData"]);
			}
			// Writes into the caller's criteria object, so the NoData choice stays on that
			// configuration after this call returns.
			pConfiguration.Criteria.NoData = !addData;
			WindowsImpersonationContext K2Impersonated = null;
			// Empty entries are kept, so a trailing semicolon adds a pass with an empty server
			// name; any failure on that pass is swallowed below.
			string[] K2Servers = pConfiguration.K2Server.Split(';');
			// Counted across all servers, so MaximumItems and ItemsPerPage cap the combined table
			// rather than each server's share.
			int Counter = 0;
			// Example: servers "A;B", paging on with ItemsPerPage 10, MaximumItems 50. If A yields
			// 7 items and B yields 6, the table gets all 7 from A and the first 3 from B.
			foreach (string K2Server in K2Servers)
			{
				// A fresh connection per server, created before the try so the finally block can
				// close it.
				Connection K2Connection = new Connection();
				try
                {
				// Same connect rule as GetManagedUsers: impersonate and open with the server name
				// alone only when the connection string is empty.
				if (pConfiguration.ConnectionString.Equals(string.Empty))
				{
                    K2Impersonated = Impersonate();
					K2Connection.Open(K2Server);					
				}
				else
				{
					K2Connection.Open(K2Server, pConfiguration.ConnectionString);
				}
					// The worklist is opened with the shared Criteria, including the NoData flag
					// set above.
					foreach (WorklistItem WI in K2Connection.OpenWorklist(pConfiguration.Criteria))
					{
						// Both limits are checked against the running count. Items past them are
						// still enumerated, just not added.
						if (Counter < pConfiguration.MaximumItems)
						{
							// With paging off, only MaximumItems applies; with paging on,
							// whichever of MaximumItems and ItemsPerPage is smaller decides.
							if (!pConfiguration.EnablePaging || Counter < pConfiguration.ItemsPerPage)
							{
                                DataRow RowToAdd = ReturnValue.NewRow();
                                RowToAdd["ID"] = WI.ID;
                                // Each optional field is copied only when the configured columns
                                // include it, because writing to a column the table lacks would
                                // throw ArgumentException. Checkbox starts unchecked, and Overdue
                                // and OriginalDestination start as empty strings; none of the
                                // three is read from the item.
                                if (ReturnValue.Columns["Checkbox"] != null)
                                {
                                    RowToAdd["Checkbox"] = false;
                                }
                                if (ReturnValue.Columns["ActivityInstance.Overdue"] != null)
                                {
                                    RowToAdd["ActivityInstance.Overdue"] = "";
                                }
                                if (ReturnValue.Columns["ActivityInstance.Name"] != null)
                                {
                                    // The ActivityInstance.* columns read from the item's activity
                                    // instance destination.
                                    RowToAdd["ActivityInstance.Name"] = WI.ActivityInstanceDestination.Name;
                                }
                                if (ReturnValue.Columns["ActivityInstance.DisplayName"] != null)
                                {
                                    RowToAdd["ActivityInstance.DisplayName"] = WI.ActivityInstanceDestination.DisplayName;
                                }
                                if (ReturnValue.Columns["ActivityInstance.Description"] != null)
                                {
                                    RowToAdd["ActivityInstance.Description"] = WI.ActivityInstanceDestination.Description;
                                }
                                if (ReturnValue.Columns["ActivityInstance.StartDate"] != null)
                                {
                                    RowToAdd["ActivityInstance.StartDate"] = WI.ActivityInstanceDestination.StartDate;
                                }
                                if (ReturnValue.Columns["ActivityInstance.ExpectedDuration"] != null)
                                {
                                    RowToAdd["ActivityInstance.ExpectedDuration"] = WI.ActivityInstanceDestination.ExpectedDuration;
                                }
                                if (ReturnValue.Columns["ActivityInstance.MetaData"] != null)
                                {
                                    RowToAdd["ActivityInstance.MetaData"] = WI.ActivityInstanceDestination.MetaData;
                                }
                                if (ReturnValue.Columns["ActivityInstance.Priority"] != null)
                                {
                                    RowToAdd["ActivityInstance.Priority"] = WI.ActivityInstanceDestination.Priority;
                                }
                                // The EventInstance.* and ProcessInstance.* columns map one-to-one
                                // onto the same-named properties of the item's event and process
                                // instances, except for status, handled below.
                                if (ReturnValue.Columns["EventInstance.Priority"] != null)
                                {
                                    RowToAdd["EventInstance.Priority"] = WI.EventInstance.Priority;
                                }
                                if (ReturnValue.Columns["ProcessInstance.Priority"] != null)
                                {
                                    RowToAdd["ProcessInstance.Priority"] = WI.ProcessInstance.Priority;
                                }
                                if (ReturnValue.Columns["ProcessInstance.Folio"] != null)
                                {
                                    RowToAdd["ProcessInstance.Folio"] = WI.ProcessInstance.Folio;
                                }
                                if (ReturnValue.Columns["Data"] != null)
                                {
                                    RowToAdd["Data"] = WI.Data;
                                }
                                if (ReturnValue.Columns["SerialNumber"] != null)
                                {
                                    RowToAdd["SerialNumber"] = WI.SerialNumber;
                                }
                                if (ReturnValue.Columns["EventInstance.Name"] != null)
                                {
                                    RowToAdd["EventInstance.Name"] = WI.EventInstance.Name;
                                }
                                if (ReturnValue.Columns["EventInstance.Description"] != null)
                                {
                                    RowToAdd["EventInstance.Description"] = WI.EventInstance.Description;
                                }
                                if (ReturnValue.Columns["EventInstance.StartDate"] != null)
                                {
                                    RowToAdd["EventInstance.StartDate"] = WI.EventInstance.StartDate;
                                }
                                if (ReturnValue.Columns["EventInstance.ExpectedDuration"] != null)
                                {
                                    RowToAdd["EventInstance.ExpectedDuration"] = WI.EventInstance.ExpectedDuration;
                                }
                                if (ReturnValue.Columns["EventInstance.MetaData"] != null)
                                {
                                    RowToAdd["EventInstance.MetaData"] = WI.EventInstance.MetaData;
                                }
                                if (ReturnValue.Columns["ProcessInstance.Folder"] != null)
                                {
                                    RowToAdd["ProcessInstance.Folder"] = WI.ProcessInstance.Folder;
                                }
                                if (ReturnValue.Columns["ProcessInstance.Name"] != null)
                                {
                                    RowToAdd["ProcessInstance.Name"] = WI.ProcessInstance.Name;
                                }
                                if (ReturnValue.Columns["ProcessInstance.FullName"] != null)
                                {
                                    RowToAdd["ProcessInstance.FullName"] = WI.ProcessInstance.FullName;
                                }
                                if (ReturnValue.Columns["ProcessInstance.Description"] != null)
                                {
                                    RowToAdd["ProcessInstance.Description"] = WI.ProcessInstance.Description;
                                }
                                if (ReturnValue.Columns["ProcessInstance.StartDate"] != null)
                                {
                                    RowToAdd["ProcessInstance.StartDate"] = WI.ProcessInstance.StartDate;
                                }
                                if (ReturnValue.Columns["ProcessInstance.ExpectedDuration"] != null)
                                {
                                    RowToAdd["ProcessInstance.ExpectedDuration"] = WI.ProcessInstance.ExpectedDuration;
                                }
                                if (ReturnValue.Columns["ProcessInstance.Guid"] != null)
                                {
                                    RowToAdd["ProcessInstance.Guid"] = WI.ProcessInstance.Guid;
                                }
                                if (ReturnValue.Columns["ProcessInstance.MetaData"] != null)
                                {
                                    RowToAdd["ProcessInstance.MetaData"] = WI.ProcessInstance.MetaData;
                                }
                                if (ReturnValue.Columns["ProcessInstance.Status"] != null)
                                {
                                    // The ProcessInstance.Status column takes the Status1
                                    // property.
                                    RowToAdd["ProcessInstance.Status"] = WI.ProcessInstance.Status1;
                                }
                                if (ReturnValue.Columns["Status"] != null)
                                {
                                    // This is the worklist item's own status, separate from the
                                    // process status above.
                                    RowToAdd["Status"] = WI.Status;
                                }
                                if (ReturnValue.Columns["OriginalDestination"] != null)
                                {
                                    RowToAdd["OriginalDestination"] = "";
                                }
                                // Rows are added in enumeration order, with servers taken in list
                                // order.
                                ReturnValue.Rows.Add(RowToAdd);
							}
						}
						// Incremented for every enumerated item, including skipped ones. Once a
						// limit is reached, the rest of this server and all later servers add
						// nothing.
						Counter++;
                    }
                }
                catch
                {
                    // This control is meant to be called by the Worklist (ascx) presentation control,
                    // we want to return a worklist if one of our k2 servers workshist calls fails.
                }
				finally
				{
                    if (K2Connection != null)
					{
						// This will clear the allocated item in the worklist, when original dest is used.
						K2Connection.Close();
					}
					// Undoing the impersonation here, per server, returns the thread to its own
					// identity before the next server's pass.
					if (K2Impersonated != null)
					{
						K2Impersonated.Undo();
					}
				}
			}			
			// A server whose worklist call failed contributes no rows, or only the rows added
			// before the failure, so the table can be partial.
			return ReturnValue;
		}

		#endregion

		#region Get the Worklist DataContainer

		/// <summary>
		/// Gets the a K2 worklist datacontainer.
		/// </summary>
		/// <param name="pConfiguration">The task list configuration.</param>
		/// <returns></returns>
		public static SerializableWorkList GetWorkListItems(TaskListConfigurationProperties pConfiguration)
		{
			// Builds a serializable worklist across the configured servers, with the same setting
			// checks, NoData write and shared Counter limits as the DataTable reader. Errors are
			// not caught here: a failure on any server propagates after that server's cleanup, and
			// the remaining servers are not queried.
			SerializableWorkList ReturnValue = new SerializableWorkList();
			// When LoadWorkList is false, an empty list is returned with its default TotalCount
			// and LastRow.
			if (!string.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["LoadWorkList"]) && !bool.Parse(System.Configuration.ConfigurationManager.AppSettings["LoadWorkList"]))
			{
				return ReturnValue;
			}
			bool addData = false;
			if (!string.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["LoadWorkListData"]))
			{
				addData = bool.Parse(System.Configuration.ConfigurationManager.AppSettings["LoadWorkListData"]);
			}
			pConfiguration.Criteria.NoData = !addData;
			WindowsImpersonationContext K2Impersonated = null;
			string[] K2Servers = pConfiguration.K2Server.Split(';');
			int Counter = 0;
			foreach (string K2Server in K2Servers)
			{
				Connection K2Connection = new Connection();
				if (pConfiguration.ConnectionString.Equals(string.Empty))
				{
                    K2Impersonated = Impersonate();
					K2Connection.Open(K2Server);					
				}
				else
				{
					K2Connection.Open(K2Server, pConfiguration.ConnectionString);
				}
				// Declared outside the try so that Clear in the finally can reach the worklist.
				Worklist CurrentWL = null;
				try
                {
					CurrentWL = K2Connection.OpenWorklist(pConfiguration.Criteria);
					// TotalCount is summed over servers, independently of how many items the
					// limits let into WorkList.
					ReturnValue.TotalCount += CurrentWL.TotalCount;
					foreach (WorklistItem WLI in CurrentWL)
					{
						if (Counter < pConfiguration.MaximumItems)
						{
							if (!pConfiguration.EnablePaging || Counter < pConfiguration.ItemsPerPage)
							{
								// The list view carries no data or XML fields, so these lists stay
								// empty; GetWorkListItem fills them for a single item.
								List<SerializableDataField> ProcInstDF = new List<SerializableDataField>();
								List<SerializableDataField> ProcInstXF = new List<SerializableDataField>();
								List<SerializableDataField> ActInstDF = new List<SerializableDataField>();
								List<SerializableDataField> ActInstXF = new List<SerializableDataField>();
								// Each item records the server it came from, so later operations
								// on it can be sent to that server. The activity part includes
								// DisplayName here.
								SerializableWorkListItem CurrentWLI= new SerializableWorkListItem(
									WLI.SerialNumber, 
									WLI.Data, 
									K2Server, 
									WLI.Status,
									WLI.Actions,
									new SerializableProcessInstance(
										WLI.ProcessInstance.MetaData, 
										WLI.ProcessInstance.Guid,
										WLI.ProcessInstance.ExpectedDuration,
										WLI.ProcessInstance.Folder,
										WLI.ProcessInstance.Name,
										WLI.ProcessInstance.Folio,
										WLI.ProcessInstance.FullName,
										WLI.ProcessInstance.Description,
										WLI.ProcessInstance.Priority,
										WLI.ProcessInstance.StartDate,
										WLI.ProcessInstance.Status1,
										WLI.ProcessInstance.ID,
										ProcInstDF,
										ProcInstXF),
									new SerializableActivityInstance(
										WLI.ActivityInstanceDestination.Description,
										WLI.ActivityInstanceDestination.MetaData,
										WLI.ActivityInstanceDestination.Name,
										WLI.ActivityInstanceDestination.Priority,
										WLI.ActivityInstanceDestination.ExpectedDuration,
										WLI.ActivityInstanceDestination.StartDate,
										ActInstDF,
										ActInstXF,
										WLI.ActivityInstanceDestination.ActID,
										WLI.ActivityInstanceDestination.ActInstID,
										WLI.ActivityInstanceDestination.ProcInstID,
                                        WLI.ActivityInstanceDestination.DisplayName),
									new SerializableEventInstance(
										WLI.EventInstance.Name,
										WLI.EventInstance.ExpectedDuration,
										WLI.EventInstance.Description,
										WLI.EventInstance.MetaData,
										WLI.EventInstance.Priority,
										WLI.EventInstance.StartDate,
										WLI.EventInstance.ID), WLI.AllocatedUser);
								// Only items inside the limits are added, while TotalCount above
								// already includes this server's whole list.
								ReturnValue.WorkList.Add(CurrentWLI);
							}
						}
						Counter++;
                    }
					// LastRow is recomputed for each server, so with several servers the last
					// server's result stands. With Count at -1, TotalCount is compared against one
					// page; otherwise it must exceed StartIndex + ItemsPerPage. Example with
					// TotalCount 25, ItemsPerPage 10 and Count 10: StartIndex 10 gives 25 > 20, so
					// LastRow is false; StartIndex 20 gives 25 > 30, which fails, so LastRow is
					// true.
					if (CurrentWL.TotalCount > pConfiguration.ItemsPerPage && pConfiguration.Criteria.Count == -1)
					{
						ReturnValue.LastRow = false;
					}
	                else if (CurrentWL.TotalCount > pConfiguration.Criteria.StartIndex + pConfiguration.ItemsPerPage && pConfiguration.Criteria.Count > -1)
	                {
						ReturnValue.LastRow = false;
	                }
	                else
	                {
						// Also reached when Count is below -1, which neither test above covers.
						ReturnValue.LastRow = true;
					}
                }
				finally
				{
                    // The worklist is cleared before the connection is closed.
                    if (CurrentWL != null)
					{
						CurrentWL.Clear();
						CurrentWL = null;
					}
					if (K2Connection != null)
					{
						// This will clear the allocated item in the worklist, when original dest is used.
						K2Connection.Close();
						K2Connection.Dispose();
					}
					if (K2Impersonated != null)
					{
						K2Impersonated.Undo();
					}
				}
			}
			return ReturnValue;
		}
		
		#endregion

		#region Get one WorkListItem

		/// <summary>
		/// Gets the a K2 worklistitem.
		/// </summary>
		/// <param name="pSerialNumber">The P serial number.</param>
		/// <param name="pK2Server">The P K2 server.</param>
		/// <returns>Hmm a SerializableWorkList isn't the item we're supposed to return, but it has the serializable worklist item
		/// It consists of a SerializableWorkList that has a WorkList List object that has the SerializableWorkListItem</returns>
		public static SerializableWorkListItem GetWorkListItems(string pSerialNumber, string pK2Server, TaskListConfigurationProperties pConfiguration)
		{
			// Looks up one item by serial number on a single server by scanning the worklist query
			// result. The SerializableWorkList only holds the match; its first entry, or null, is
			// returned.
			SerializableWorkList ReturnValue = new SerializableWorkList();
			// Returns null, not an empty result, when LoadWorkList is false.
			if (!string.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["LoadWorkList"]) && !bool.Parse(System.Configuration.ConfigurationManager.AppSettings["LoadWorkList"]))
			{
				return null;
			}
			bool addData = false;
			if (!string.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["LoadWorkListData"]))
			{
				addData = bool.Parse(System.Configuration.ConfigurationManager.AppSettings["LoadWorkListData"]);
			}
			// Writes NoData onto the caller's criteria, as the list readers do.
			pConfiguration.Criteria.NoData = !addData;
			Connection K2Connection = new Connection();
			WindowsImpersonationContext K2Impersonated = null;
			if (pConfiguration.ConnectionString.Equals(string.Empty))
			{
                K2Impersonated = Impersonate();
				K2Connection.Open(pK2Server);					
			}
			else
			{
				K2Connection.Open(pK2Server, pConfiguration.ConnectionString);
			}
			try
            {
                Worklist CurrentWL = K2Connection.OpenWorklist(pConfiguration.Criteria);
                int Counter = 0;
                // Takes the first item whose serial number equals pSerialNumber exactly (ordinal,
                // case-sensitive) and stops the scan there.
                foreach (WorklistItem WLI in CurrentWL)
				{
					if (WLI.SerialNumber == pSerialNumber)
					{
						// Counter is always 0 at the single match. These limits therefore exclude
						// it only when MaximumItems is 0 or less, or when paging is on and
						// ItemsPerPage is 0 or less.
						if (Counter < pConfiguration.MaximumItems)
						{
							if (!pConfiguration.EnablePaging || Counter < pConfiguration.ItemsPerPage)
							{
								List<SerializableDataField> ProcInstDF = new List<SerializableDataField>();
								List<SerializableDataField> ProcInstXF = new List<SerializableDataField>();
								List<SerializableDataField> ActInstDF = new List<SerializableDataField>();
								List<SerializableDataField> ActInstXF = new List<SerializableDataField>();
								// The server name is left empty here and the activity instance is
								// built without DisplayName; the field lists are empty, as in the
								// list reader.
								SerializableWorkListItem CurrentWLI= new SerializableWorkListItem(
									WLI.SerialNumber, 
									WLI.Data, 
									"", 
									WLI.Status,
									WLI.Actions,
									new SerializableProcessInstance(
										WLI.ProcessInstance.MetaData, 
										WLI.ProcessInstance.Guid,
										WLI.ProcessInstance.ExpectedDuration,
										WLI.ProcessInstance.Folder,
										WLI.ProcessInstance.Name,
										WLI.ProcessInstance.Folio,
										WLI.ProcessInstance.FullName,
										WLI.ProcessInstance.Description,
										WLI.ProcessInstance.Priority,
										WLI.ProcessInstance.StartDate,
										WLI.ProcessInstance.Status1,
										WLI.ProcessInstance.ID,
										ProcInstDF,
										ProcInstXF),
									new SerializableActivityInstance(
										WLI.ActivityInstanceDestination.Description,
										WLI.ActivityInstanceDestination.MetaData,
										WLI.ActivityInstanceDestination.Name,
										WLI.ActivityInstanceDestination.Priority,
										WLI.ActivityInstanceDestination.ExpectedDuration,
										WLI.ActivityInstanceDestination.StartDate,
										ActInstDF,
										ActInstXF,
										WLI.ActivityInstanceDestination.ActID,
										WLI.ActivityInstanceDestination.ActInstID,
										WLI.ActivityInstanceDestination.ProcInstID),
									new SerializableEventInstance(
										WLI.EventInstance.Name,
										WLI.EventInstance.ExpectedDuration,
										WLI.EventInstance.Description,
										WLI.EventInstance.MetaData,
										WLI.EventInstance.Priority,
										WLI.EventInstance.StartDate,
										WLI.EventInstance.ID), WLI.AllocatedUser);
								ReturnValue.WorkList.Add(CurrentWLI);
							}
						}
						Counter++;
						break;
					}
				}
				if (CurrentWL.TotalCount > pConfiguration.ItemsPerPage)
				{
					ReturnValue.LastRow = false;
				}
                else
                {
					ReturnValue.LastRow = true;
				}
            }
            finally
            {
                if (K2Connection != null)
                {
                    K2Connection.Close();
                    K2Connection.Dispose();
                }
				if (K2Impersonated != null)
				{
					K2Impersonated.Undo();
				}
			}
			// Null when no item matched, when the limits excluded the match, or when loading is
			// switched off.
			return ReturnValue.WorkList.Count > 0 ? ReturnValue.WorkList[0] : null;
		}
		#endregion

		#region Test the worklist Items for Opening

		/// <summary>
		/// Tests the worklist items.
		/// </summary>
		/// <param name="pSerialNumber">The P serial number.</param>
		/// <param name="pK2Server">The P K2 server.</param>
		public static void TestWorklistItems(string pSerialNumber, string pK2Server, string pPlatform, TaskListConfigurationProperties pConfiguration, string pOriginalDestinations)
		{
			// The three semicolon-separated lists are read in parallel by position: serial x is
			// opened on server x for original destination x. The server and destination lists need
			// at least as many entries as the serial list, or indexing throws
			// IndexOutOfRangeException. Example: serials "s1;s2", servers "A;B" and destinations
			// "u1;u2" open s1 on A for u1, then s2 on B for u2.
			string[] K2Servers = pK2Server.Split(';');
			string[] SerialNumbers = pSerialNumber.Split(';');
			string[] OriginalDestinationsArray = pOriginalDestinations.Split(';');
			WindowsImpersonationContext K2Impersonated = null;
			// Each item is only opened, not acted on: the open itself is the test. Any exception
			// from it propagates after cleanup and skips the remaining serials.
			for (int x = 0; x < SerialNumbers.Length; x++)
			{
				// A separate connection per serial, because each serial may live on a different
				// server.
				Connection K2Connection = new Connection();
				string workingOnBehalf = "";
				if (pConfiguration.ConnectionString.Equals(string.Empty))
				{
                    K2Impersonated = Impersonate();
					K2Connection.Open(K2Servers[x]);
					// The item is opened on behalf of its original destination when the viewer is
					// not that destination. With a managed user set, that means the managed user
					// differs from it; without one, the current user differs from it. Both
					// comparisons ignore case through ToUpper. Example: no managed user, current
					// user user1 and destination USER2 give workingOnBehalf USER2. This is worked
					// out only on the impersonated path; with a connection string it stays empty.
					if ( pConfiguration.Criteria.ManagedUser != null && pConfiguration.Criteria.ManagedUser != "" && pConfiguration.Criteria.ManagedUser.ToUpper() != 
						OriginalDestinationsArray[x].ToUpper() || 
					     (pConfiguration.Criteria.ManagedUser == null || pConfiguration.Criteria.ManagedUser == "") &&
						Utils.GetCurrentUser(pConfiguration).ToUpper() != OriginalDestinationsArray[x].ToUpper())
					{
						workingOnBehalf = OriginalDestinationsArray[x];
					}
				}
				else
				{
					K2Connection.Open(K2Servers[x], pConfiguration.ConnectionString);
				}
				WorklistItem CurrentWLI = null;
				try
                {
					// There are four ways to open: shared on behalf of the destination, passing
					// either the managed user or an empty string; managed for the managed user; or
					// as the caller's own item. ManagedUser counts as unset when it is null or
					// empty.
					if (workingOnBehalf != "")
					{
						if (pConfiguration.Criteria.ManagedUser != null && pConfiguration.Criteria.ManagedUser != "")
						{
							CurrentWLI = K2Connection.OpenSharedWorklistItem(workingOnBehalf, pConfiguration.Criteria.ManagedUser, SerialNumbers[x], pPlatform);
						}
						else
						{
							CurrentWLI = K2Connection.OpenSharedWorklistItem(workingOnBehalf, "", SerialNumbers[x], pPlatform);
						}
					}
					else
					{
						if (pConfiguration.Criteria.ManagedUser != null && pConfiguration.Criteria.ManagedUser != "")
						{
							CurrentWLI = K2Connection.OpenManagedWorklistItem(pConfiguration.Criteria.ManagedUser, SerialNumbers[x], pPlatform);
						}
						else
						{
							CurrentWLI = K2Connection.OpenWorklistItem(SerialNumbers[x], pPlatform);
						}
					}
				}
				finally
                {
                    if (K2Connection != null)
                    {
                        K2Connection.Close();
                        K2Connection.Dispose();
                    }
					// Only drops the local reference; nothing else is released for the item
					// itself.
					if (CurrentWLI != null)
					{
						CurrentWLI = null;
					}
					if (K2Impersonated != null)
					{
						K2Impersonated.Undo();
					}
				}
			}
		}

		#endregion

		#region Apply Action to WorkList Item

		/// <summary>
		/// this will apply an action(eg. Approval)  to the iWL Item; 
		/// it can support also more then one item per serial number, but action name should be the same for all located at more then on server.
		/// </summary>
		/// <param name="pSerialNumber">Serial Number of the iWL item; can be more then one</param>
		/// <param name="pAction">Action to be applied.</param>
		/// <param name="pAdditionalData">theoretically here is to be passed the list of the user roots, if the destination is a group/role, but this is not supported yet...</param>
		/// <param name="pK2Server">name of the server where the worklist item resides.</param>
		/// <param name="pPlatform">current platform i.e. ASP.NET or Windows.Forms</param>
		public static void ApplyActions(string pAction, string pSerialNumber, string pAdditionalData, string pK2Server, string pPlatform, TaskListConfigurationProperties pConfiguration, string pOriginalDestinations)
		{
			// Uses the same positional pairing of serials, servers and original destinations as
			// TestWorklistItems, with one connection per serial. The same action name is looked up
			// on every item.
			string[] K2Servers = pK2Server.Split(';');
			string[] SerialNumbers = pSerialNumber.Split(';');
			string[] OriginalDestinationsArray = pOriginalDestinations.Split(';');
			WindowsImpersonationContext K2Impersonated = null;
			for (int x = 0; x < SerialNumbers.Length; x++)
			{
				Connection K2Connection = new Connection();
				string workingOnBehalf = "";
				if (pConfiguration.ConnectionString.Equals(string.Empty))
				{
                    // Impersonation starts before Open, so the connection and the on-behalf check
                    // that follows use the web user's identity.
                    K2Impersonated = Impersonate();
					K2Connection.Open(K2Servers[x]);  
					if ( pConfiguration.Criteria.ManagedUser != null && pConfiguration.Criteria.ManagedUser != "" && pConfiguration.Criteria.ManagedUser.ToUpper() != 
						OriginalDestinationsArray[x].ToUpper() || 
						(pConfiguration.Criteria.ManagedUser == null || pConfiguration.Criteria.ManagedUser == "") &&
						Utils.GetCurrentUser(pConfiguration).ToUpper() != OriginalDestinationsArray[x].ToUpper())
					{
						workingOnBehalf = OriginalDestinationsArray[x];
					}
				}
				else
				{
					K2Connection.Open(K2Servers[x], pConfiguration.ConnectionString); 
				}
				WorklistItem CurrentWLI = null;
				try
                {
					if (workingOnBehalf != "")
					{
						if (pConfiguration.Criteria.ManagedUser != null && pConfiguration.Criteria.ManagedUser != "")
						{
							CurrentWLI = K2Connection.OpenSharedWorklistItem(workingOnBehalf, pConfiguration.Criteria.ManagedUser, SerialNumbers[x], pPlatform);
						}
						else
						{
							CurrentWLI = K2Connection.OpenSharedWorklistItem(workingOnBehalf, "", SerialNumbers[x], pPlatform);
						}
					}
					else
					{
						if (pConfiguration.Criteria.ManagedUser != null && pConfiguration.Criteria.ManagedUser != "")
						{
							CurrentWLI = K2Connection.OpenManagedWorklistItem(pConfiguration.Criteria.ManagedUser, SerialNumbers[x], pPlatform);
						}
						else
						{
							CurrentWLI = K2Connection.OpenWorklistItem(SerialNumbers[x], pPlatform);
						}
					}
					// The action is looked up by name on the opened item, and a null result throws
					// an exception naming the serial number. Nothing is caught, so that or any
					// other failure stops the loop: earlier items keep their executed actions and
					// later ones are not touched.
					if (CurrentWLI.Actions[pAction] != null)
					{
						CurrentWLI.Actions[pAction].Execute();
					}
					else
					{
						throw new Exception("This action does not exist in the worklist item '" + SerialNumbers[x] + "'.");
					}
				}		
				finally
                {
                    if (K2Connection != null)
                    {
                        K2Connection.Close();
                        K2Connection.Dispose();
                    }
                    if (CurrentWLI != null)
					{
						CurrentWLI = null;
					}
					// Impersonation is undone per serial; the next pass impersonates again before
					// opening its connection.
					if (K2Impersonated != null)
					{
						K2Impersonated.Undo();
					}
				}
			}
		}

		#endregion

		#region Sleep Worklist Items

		/// <summary>
		/// Sleeps the WorklistItem.
		/// </summary>
		/// <param name="pSerialNumber">The P serial number.</param>
        /// <param name="pDuration">The amount of time in minutes for which the worklist item should be set to sleep.</param>
		/// <param name="pK2Server">The P K2 server.</param>
		public static void SleepItems(string pSerialNumber, int pDuration, string pK2Server, string pPlatform, TaskListConfigurationProperties pConfiguration, string pOriginalDestinations)
		{
			// Sleeps every serial in the semicolon-separated list over one connection to
			// pK2Server. Unlike the action path, the server and the original destination are
			// single values shared by all serials.
			Connection K2Connection = new Connection();
			WindowsImpersonationContext K2Impersonated = null;
			string workingOnBehalf = "";
			if (pConfiguration.ConnectionString.Equals(string.Empty))
			{
                K2Impersonated = Impersonate();
				K2Connection.Open(pK2Server);
				// Applies the same on-behalf rule as TestWorklistItems, once, against the whole
				// pOriginalDestinations string, so all serials get the same open mode.
				if ( pConfiguration.Criteria.ManagedUser != null && pConfiguration.Criteria.ManagedUser != "" && pConfiguration.Criteria.ManagedUser.ToUpper() != 
					pOriginalDestinations.ToUpper() ||
					(pConfiguration.Criteria.ManagedUser == null || pConfiguration.Criteria.ManagedUser == "") &&
					Utils.GetCurrentUser(pConfiguration).ToUpper() != pOriginalDestinations.ToUpper())
				{
					workingOnBehalf = pOriginalDestinations;
				}
			}
			else
			{
				K2Connection.Open(pK2Server, pConfiguration.ConnectionString);
			}
			try
			{
				string[] SerialNumbers = pSerialNumber.Split(';');
				for (int x = 0; x < SerialNumbers.Length; x++)
				{
					WorklistItem CurrentWLI = null;
					try
					{
						if (workingOnBehalf != "")
						{
							if (pConfiguration.Criteria.ManagedUser != null && pConfiguration.Criteria.ManagedUser != "")
							{
								CurrentWLI = K2Connection.OpenSharedWorklistItem(workingOnBehalf, pConfiguration.Criteria.ManagedUser, SerialNumbers[x], pPlatform);
							}
							else
							{
								CurrentWLI = K2Connection.OpenSharedWorklistItem(workingOnBehalf, "", SerialNumbers[x], pPlatform);
							}
						}
						else
						{
							if (pConfiguration.Criteria.ManagedUser != null && pConfiguration.Criteria.ManagedUser != "")
							{
								CurrentWLI = K2Connection.OpenManagedWorklistItem(pConfiguration.Criteria.ManagedUser, SerialNumbers[x], pPlatform);
							}
							else
							{
								CurrentWLI = K2Connection.OpenWorklistItem(SerialNumbers[x], pPlatform);
							}
						}
						// Passes true together with pDuration. A failure on one serial stops the
						// loop, leaving earlier items asleep.
						CurrentWLI.Sleep(true, pDuration);
					}
					finally
					{
						if (CurrentWLI != null)
						{
							CurrentWLI = null;
						}
					}
				}
            }
            finally
            {
                // Closed once after all serials, whether the loop finished or failed.
                if (K2Connection != null)
                {
                    K2Connection.Close();
                    K2Connection.Dispose();
                }
				if (K2Impersonated != null)
				{
					K2Impersonated.Undo();
				}
			}
		}
		
		#endregion

		#region Redirect Worklist Items

		/// <summary>
		/// Redirects the items.
		/// </summary>
		/// <param name="pSerialNumber">The P serial number.</param>
		/// <param name="pNewDestination">The P new destination.</param>
		/// <param name="pK2Server">The P K2 server.</param>
		/// <param name="pPlatform">The P platform.</param>
		public static void RedirectItems(string pSerialNumber, string pNewDestination, string pK2Server, 
			string pPlatform, TaskListConfigurationProperties pConfiguration, string pOriginalDestinations)
		{
			// Redirects each semicolon-separated serial on one server to the same new destination,
			// using one connection and one open mode for all of them.
			Connection K2Connection = new Connection();
			WindowsImpersonationContext K2Impersonated = null;
			string workingOnBehalf = "";
			if (pConfiguration.ConnectionString.Equals(string.Empty))
			{
                K2Impersonated = Impersonate();
				K2Connection.Open(pK2Server);
				if ( pConfiguration.Criteria.ManagedUser != null && pConfiguration.Criteria.ManagedUser != "" && pConfiguration.Criteria.ManagedUser.ToUpper() != 
					pOriginalDestinations.ToUpper() ||
					(pConfiguration.Criteria.ManagedUser == null || pConfiguration.Criteria.ManagedUser == "") &&
					Utils.GetCurrentUser(pConfiguration).ToUpper() != pOriginalDestinations.ToUpper())
				{
					workingOnBehalf = pOriginalDestinations;
				}
			}
			else
			{
				K2Connection.Open(pK2Server, pConfiguration.ConnectionString);
			}
			try
			{
				string[] SerialNumbers = pSerialNumber.Split(';');
				for (int x = 0; x < SerialNumbers.Length; x++)
				{
					WorklistItem CurrentWLI = null;
					try
					{
						if (workingOnBehalf != "")
						{
							if (pConfiguration.Criteria.ManagedUser != null && pConfiguration.Criteria.ManagedUser != "")
							{
								// The redirect path opens items through the overloads with a
								// trailing false argument, as the delegate paths do; the sleep,
								// release, action and test paths use the shorter overloads.
								CurrentWLI = K2Connection.OpenSharedWorklistItem(workingOnBehalf, pConfiguration.Criteria.ManagedUser, SerialNumbers[x], pPlatform, false);
							}
							else
							{
								CurrentWLI = K2Connection.OpenSharedWorklistItem(workingOnBehalf, "", SerialNumbers[x], pPlatform, false);
							}
						}
						else
						{
							if (pConfiguration.Criteria.ManagedUser != null && pConfiguration.Criteria.ManagedUser != "")
							{
								CurrentWLI = K2Connection.OpenManagedWorklistItem(pConfiguration.Criteria.ManagedUser, SerialNumbers[x], pPlatform, false);
							}
							else
							{
								CurrentWLI = K2Connection.OpenWorklistItem(SerialNumbers[x], pPlatform, false);
							}
						}
						// A failure here or in the open stops the loop; serials already redirected
						// stay redirected.
						CurrentWLI.Redirect(pNewDestination);
					}
					finally
					{
						if (CurrentWLI != null)
						{
							CurrentWLI = null;
						}
					}
				}
            }
            finally
            {
                if (K2Connection != null)
                {
                    K2Connection.Close();
                    K2Connection.Dispose();
                }
				if (K2Impersonated != null)
				{
					K2Impersonated.Undo();
				}
			}
		}
		
		#endregion

		#region Delegate Worklist Item

		/// <summary>
		/// Delegates the items.
		/// </summary>
		/// <param name="pSerialNumber">The P serial number.</param>
		/// <param name="pNewDestinations">The P new destinations.</param>
		public static void DelegateItems(string pSerialNumber, Destinations pNewDestinations, TaskListConfigurationProperties pConfiguration, string pOriginalDestinations)
		{
			// Delegates a single serial number to the given destinations. The server is taken
			// directly from pConfiguration.K2Server, not from a parameter, and is not split on
			// semicolons; the platform comes from the criteria.
			Connection K2Connection = new Connection();
			WindowsImpersonationContext K2Impersonated = null;
			string workingOnBehalf = "";
			if (pConfiguration.ConnectionString.Equals(string.Empty))
			{
                K2Impersonated = Impersonate();
				K2Connection.Open(pConfiguration.K2Server);
				// Same on-behalf rule, compared against the single original destination.
				if ( pConfiguration.Criteria.ManagedUser != null && pConfiguration.Criteria.ManagedUser != "" && pConfiguration.Criteria.ManagedUser.ToUpper() != 
					pOriginalDestinations.ToUpper() || 
					(pConfiguration.Criteria.ManagedUser == null || pConfiguration.Criteria.ManagedUser == "") &&
					Utils.GetCurrentUser(pConfiguration).ToUpper() != pOriginalDestinations.ToUpper())
				{
					workingOnBehalf = pOriginalDestinations;
				}
			}
			else
			{
				K2Connection.Open(pConfiguration.K2Server, pConfiguration.ConnectionString);
			}
			try
			{
				WorklistItem CurrentWLI = null;
				try
				{
					if (workingOnBehalf != "")
					{
						if (pConfiguration.Criteria.ManagedUser != null && pConfiguration.Criteria.ManagedUser != "")
						{
							CurrentWLI = K2Connection.OpenSharedWorklistItem(workingOnBehalf, pConfiguration.Criteria.ManagedUser, pSerialNumber, pConfiguration.Criteria.Platform, false);
						}
						else
						{
							CurrentWLI = K2Connection.OpenSharedWorklistItem(workingOnBehalf, "", pSerialNumber, pConfiguration.Criteria.Platform, false);
						}
					}
					else
					{
						if (pConfiguration.Criteria.ManagedUser != null && pConfiguration.Criteria.ManagedUser != "")
						{
							CurrentWLI = K2Connection.OpenManagedWorklistItem(pConfiguration.Criteria.ManagedUser, pSerialNumber, pConfiguration.Criteria.Platform, false);
						}
						else
						{
							CurrentWLI = K2Connection.OpenWorklistItem(pSerialNumber, pConfiguration.Criteria.Platform, false);
						}
					}
					// The Destinations object is passed unchanged to the item's Delegate call.
					CurrentWLI.Delegate(pNewDestinations);
				}
				finally
				{
					if (CurrentWLI != null)
					{
						CurrentWLI = null;
					}
				}
            }
            finally
            {
                if (K2Connection != null)
                {
                    K2Connection.Close();
                    K2Connection.Dispose();
                }
				if (K2Impersonated != null)
				{
					K2Impersonated.Undo();
				}
			}
		}
		#endregion

        #region Get Delegated users

		/// <summary>
		/// Returns the delegated users of one item, opened with the same server, platform and
		/// on-behalf rules as DelegateItems.
		/// </summary>
		public static Destinations GetDelegateUsers(string pSerialNumber, TaskListConfigurationProperties pConfiguration, string pOriginalDestinations)
		{
			Connection K2Connection = new Connection();
			WindowsImpersonationContext K2Impersonated = null;
			string workingOnBehalf = "";
			if (pConfiguration.ConnectionString.Equals(string.Empty))
			{
                K2Impersonated = Impersonate();
				K2Connection.Open(pConfiguration.K2Server);
				if ( pConfiguration.Criteria.ManagedUser != null && pConfiguration.Criteria.ManagedUser != "" && pConfiguration.Criteria.ManagedUser.ToUpper() != 
					pOriginalDestinations.ToUpper() || 
					(pConfiguration.Criteria.ManagedUser == null || pConfiguration.Criteria.ManagedUser == "") &&
					Utils.GetCurrentUser(pConfiguration).ToUpper() != pOriginalDestinations.ToUpper())
				{
					workingOnBehalf = pOriginalDestinations;
				}
			}
			else
			{
				K2Connection.Open(pConfiguration.K2Server, pConfiguration.ConnectionString);
			}
			try
			{
				WorklistItem CurrentWLI = null;
				try
				{
					if (workingOnBehalf != "")
					{
						if (pConfiguration.Criteria.ManagedUser != null && pConfiguration.Criteria.ManagedUser != "")
						{
							CurrentWLI = K2Connection.OpenSharedWorklistItem(workingOnBehalf, pConfiguration.Criteria.ManagedUser, pSerialNumber, pConfiguration.Criteria.Platform, false);
						}
						else
						{
							CurrentWLI = K2Connection.OpenSharedWorklistItem(workingOnBehalf, "", pSerialNumber, pConfiguration.Criteria.Platform, false);
						}
					}
					else
					{
						if (pConfiguration.Criteria.ManagedUser != null && pConfiguration.Criteria.ManagedUser != "")
						{
							CurrentWLI = K2Connection.OpenManagedWorklistItem(pConfiguration.Criteria.ManagedUser, pSerialNumber, pConfiguration.Criteria.Platform, false);
						}
						else
						{
							CurrentWLI = K2Connection.OpenWorklistItem(pSerialNumber, pConfiguration.Criteria.Platform, false);
						}
					}
					// The value is read while the connection is still open. Both finally blocks
					// then run, closing the connection and undoing the impersonation after the
					// return value is fixed.
					return CurrentWLI.DelegatedUsers;
				}
				finally
				{
					if (CurrentWLI != null)
					{
						CurrentWLI = null;
					}
				}
            }
            finally
            {
                if (K2Connection != null)
                {
                    K2Connection.Close();
                    K2Connection.Dispose();
                }
				if (K2Impersonated != null)
				{
					K2Impersonated.Undo();
				}
			}
        }

        #endregion

		#region Release Items

		/// <summary>
		/// Releases the items.
		/// </summary>
		/// <param name="pSerialNumber">The P serial number.</param>
		/// <param name="pK2Server">The P K2 server.</param>
		/// <param name="pPlatform">The P platform.</param>
		public static void ReleaseItems(string pSerialNumber, string pK2Server, string pPlatform, TaskListConfigurationProperties pConfiguration, string pOriginalDestinations)
		{
			// Releases each semicolon-separated serial on one server over a single connection,
			// with the open mode fixed once from the whole original destination string.
			Connection K2Connection = new Connection();
			WindowsImpersonationContext K2Impersonated = null;
			string workingOnBehalf = "";
			if (pConfiguration.ConnectionString.Equals(string.Empty))
			{
                K2Impersonated = Impersonate();
				K2Connection.Open(pK2Server);
				if ( pConfiguration.Criteria.ManagedUser != null && pConfiguration.Criteria.ManagedUser != "" && pConfiguration.Criteria.ManagedUser.ToUpper() != 
					pOriginalDestinations.ToUpper() ||
					(pConfiguration.Criteria.ManagedUser == null || pConfiguration.Criteria.ManagedUser == "") &&
					Utils.GetCurrentUser(pConfiguration).ToUpper() != pOriginalDestinations.ToUpper())
				{
					workingOnBehalf = pOriginalDestinations;
				}
			}
			else
			{
				K2Connection.Open(pK2Server, pConfiguration.ConnectionString);
			}
			try
			{
				string[] SerialNumbers = pSerialNumber.Split(';');
				for (int x = 0; x < SerialNumbers.Length; x++)
				{
					WorklistItem CurrentWLI = null;
					try
					{
						if (workingOnBehalf != "")
						{
							if (pConfiguration.Criteria.ManagedUser != null && pConfiguration.Criteria.ManagedUser != "")
							{
								CurrentWLI = K2Connection.OpenSharedWorklistItem(workingOnBehalf, pConfiguration.Criteria.ManagedUser, SerialNumbers[x], pPlatform);
							}
							else
							{
								CurrentWLI = K2Connection.OpenSharedWorklistItem(workingOnBehalf, "", SerialNumbers[x], pPlatform);
							}
						}
						else
						{
							if (pConfiguration.Criteria.ManagedUser != null && pConfiguration.Criteria.ManagedUser != "")
							{
								CurrentWLI = K2Connection.OpenManagedWorklistItem(pConfiguration.Criteria.ManagedUser, SerialNumbers[x], pPlatform);
							}
							else
							{
								CurrentWLI = K2Connection.OpenWorklistItem(SerialNumbers[x], pPlatform);
							}
						}
						// A failing open or release ends the loop; items released before it stay
						// released.
						CurrentWLI.Release();
					}
					finally
					{
						if (CurrentWLI != null)
						{
							CurrentWLI = null;
						}
					}
				}
            }
            finally
            {
                if (K2Connection != null)
                {
                    K2Connection.Close();
                    K2Connection.Dispose();
                }
				if (K2Impersonated != null)
				{
					K2Impersonated.Undo();
				}
			}
		}
		
		#endregion

		#region Get one WorkListItem

		/// <summary>
		/// Gets the a K2 worklistitem.
		/// </summary>
		/// <param name="pSerialNumber">The P serial number.</param>
		/// <param name="pK2Server">The P K2 server.</param>
		/// <returns>Hmm a SerializableWorkList isn't the item we're supposed to return, but it has the serializable worklist item
		/// It consists of a SerializableWorkList that has a WorkList List object that has the SerializableWorkListItem</returns>
		public static SerializableWorkListItem GetWorkListItem(string pSerialNumber, string pK2Server, TaskListConfigurationProperties pConfiguration, string pOriginalDestinations)
		{
			// Opens one item by serial number and builds a full serializable copy including its
			// visible data and XML fields, which the list readers leave empty. Impersonation and
			// Open sit inside the try, so the finally cleanup also runs when they fail. The server
			// name on the result is left empty.
			Connection K2Connection = new Connection();
			WindowsImpersonationContext K2Impersonated = null;
			WorklistItem CurrentWLI = null;
			try
            {
				string workingOnBehalf = "";
				// The open mode comes from the same on-behalf rule as the item operations; the
				// platform comes from the criteria.
				if (pConfiguration.ConnectionString.Equals(string.Empty))
				{
                    K2Impersonated = Impersonate();
					K2Connection.Open(pK2Server);					
					if ( pConfiguration.Criteria.ManagedUser != null && pConfiguration.Criteria.ManagedUser != "" && pConfiguration.Criteria.ManagedUser.ToUpper() != 
						pOriginalDestinations.ToUpper() || 
						(pConfiguration.Criteria.ManagedUser == null || pConfiguration.Criteria.ManagedUser == "") &&
						Utils.GetCurrentUser(pConfiguration).ToUpper() != pOriginalDestinations.ToUpper())
					{
						workingOnBehalf = pOriginalDestinations;
					}
				}
				else
				{
					K2Connection.Open(pK2Server, pConfiguration.ConnectionString);
				}
				if (workingOnBehalf != "")
				{
					if (pConfiguration.Criteria.ManagedUser != null && pConfiguration.Criteria.ManagedUser != "")
					{
						CurrentWLI = K2Connection.OpenSharedWorklistItem(workingOnBehalf, pConfiguration.Criteria.ManagedUser, pSerialNumber, pConfiguration.Criteria.Platform);
					}
					else
					{
						CurrentWLI = K2Connection.OpenSharedWorklistItem(workingOnBehalf, "", pSerialNumber, pConfiguration.Criteria.Platform); 
					}
				}
				else
				{
					if (pConfiguration.Criteria.ManagedUser != null && pConfiguration.Criteria.ManagedUser != "")
					{
						CurrentWLI = K2Connection.OpenManagedWorklistItem(pConfiguration.Criteria.ManagedUser, pSerialNumber, pConfiguration.Criteria.Platform);
					}
					else
					{
						CurrentWLI = K2Connection.OpenWorklistItem(pSerialNumber, pConfiguration.Criteria.Platform);
					}
				}
				List<SerializableDataField> ProcInstDF = new List<SerializableDataField>();
				// Only fields not marked Hidden are copied, keeping their name, value and
				// metadata.
				foreach (DataField DF in CurrentWLI.ProcessInstance.DataFields)
				{
					if (!DF.Hidden)
					{
						ProcInstDF.Add(new SerializableDataField(DF.Name, DF.Value, DF.MetaData));
					}
				}
				List<SerializableDataField> ProcInstXF = new List<SerializableDataField>();
				// XML fields also carry their XSL, which GetSpecificXMLDatafield hands back
				// together with the XML.
				foreach (XmlField XF in CurrentWLI.ProcessInstance.XmlFields)
				{
					if (!XF.Hidden)
					{
						ProcInstXF.Add(new SerializableDataField(XF.Name, XF.Value, XF.MetaData, XF.Xsl));
					}
				}
				List<SerializableDataField> ActInstDF = new List<SerializableDataField>();
				// The activity-level lists come from the item's activity instance destination.
				foreach (DataField DF in CurrentWLI.ActivityInstanceDestination.DataFields)
				{
					if (!DF.Hidden)
					{
						ActInstDF.Add(new SerializableDataField(DF.Name, DF.Value, DF.MetaData));
					}
				}
				List<SerializableDataField> ActInstXF = new List<SerializableDataField>();
				foreach (XmlField XF in CurrentWLI.ActivityInstanceDestination.XmlFields)
				{
					if (!XF.Hidden)
					{
						ActInstXF.Add(new SerializableDataField(XF.Name, XF.Value, XF.MetaData, XF.Xsl));
					}
				}
				// Built while the connection is open; the finally block runs after this object has
				// been constructed.
				return new SerializableWorkListItem(
					CurrentWLI.SerialNumber, 
					CurrentWLI.Data, 
					"", 
					CurrentWLI.Status,
					CurrentWLI.Actions,
					new SerializableProcessInstance(
                        CurrentWLI.ProcessInstance.MetaData,
						CurrentWLI.ProcessInstance.Guid,
						CurrentWLI.ProcessInstance.ExpectedDuration,
						CurrentWLI.ProcessInstance.Folder,
						CurrentWLI.ProcessInstance.Name,
						CurrentWLI.ProcessInstance.Folio,
						CurrentWLI.ProcessInstance.FullName,
						CurrentWLI.ProcessInstance.Description,
						CurrentWLI.ProcessInstance.Priority,
						CurrentWLI.ProcessInstance.StartDate,
						CurrentWLI.ProcessInstance.Status1,
						CurrentWLI.ProcessInstance.ID,
						ProcInstDF,
						ProcInstXF),
					new SerializableActivityInstance(
						CurrentWLI.ActivityInstanceDestination.Description,
						CurrentWLI.ActivityInstanceDestination.MetaData,
						CurrentWLI.ActivityInstanceDestination.Name,
						CurrentWLI.ActivityInstanceDestination.Priority,
						CurrentWLI.ActivityInstanceDestination.ExpectedDuration,
						CurrentWLI.ActivityInstanceDestination.StartDate,
						ActInstDF,
						ActInstXF,
						CurrentWLI.ActivityInstanceDestination.ActID,
						CurrentWLI.ActivityInstanceDestination.ActInstID,
						CurrentWLI.ActivityInstanceDestination.ProcInstID),
					new SerializableEventInstance(
						CurrentWLI.EventInstance.Name,
						CurrentWLI.EventInstance.ExpectedDuration,
						CurrentWLI.EventInstance.Description,
						CurrentWLI.EventInstance.MetaData,
						CurrentWLI.EventInstance.Priority,
						CurrentWLI.EventInstance.StartDate,
						CurrentWLI.EventInstance.ID), CurrentWLI.AllocatedUser);
			}
			catch (Exception Exc)
			{
				// Failures are passed on to the caller, and the finally block still runs.
				throw Exc;
			}
			finally
            {
				// The impersonation is undone before the connection is touched.
				if (K2Impersonated != null)
				{
					K2Impersonated.Undo();
				}
				// RevertUser is called on the connection before it is closed.
				K2Connection.RevertUser();
				K2Connection.Close();
				K2Connection.Dispose();
				if (CurrentWLI != null)
				{
					CurrentWLI = null;
				}
			}
		}

        /// <summary>
        /// Uses the Workflow API's to get a specified XML DataField back to a 'show Source' style view in a popup
        /// </summary>
        /// <param name="pSerialNumber"></param>
        /// <param name="pK2Server"></param>
        /// <param name="pDataFieldName"></param>
        public static void GetSpecificXMLDatafield(string pSerialNumber,
                                                   string pK2Server,
                                                   TaskListConfigurationProperties pConfiguration,
                                                   string pDataFieldName,
                                                   bool pProcessField,
                                                   ref string pReturnXML,
                                                   ref string pReturnXSLT,
                                                   string pOriginalDestinations)
        {
            // Fetches the full item, then copies the XML value and XSL text of the XML field named
            // pDataFieldName into the two ref strings. If no field matches, the ref strings keep
            // whatever the caller passed in. A failure in GetWorkListItem propagates from here.
            SerializableWorkListItem TheWorkListItem = GetWorkListItem(pSerialNumber, pK2Server, pConfiguration, pOriginalDestinations);
            // True searches the process instance's XML fields; false searches the activity
            // instance's.
            if (pProcessField)
            {
                foreach (SerializableDataField SDF in TheWorkListItem.ProcessInstance.XMLDataFields)
                {
                    // Names match exactly and case-sensitively. The loop has no break, so a later
                    // field with the same name overwrites an earlier match.
                    if (SDF.Name == pDataFieldName)
                    {
                        pReturnXML = SDF.Value.ToString();
                        pReturnXSLT = SDF.XSLT.ToString();
                    }
                }
            }
            else
            {
                // Searches the activity-level XML fields, which GetWorkListItem filled from the
                // activity instance destination.
                foreach (SerializableDataField SDF in TheWorkListItem.ActivityInstance.XMLDataFields)
                {
                    if (SDF.Name == pDataFieldName)
                    {
                        pReturnXML = SDF.Value.ToString();
                        pReturnXSLT = SDF.XSLT.ToString();
                    }
                }
            }
        }
		#endregion
	}
}
