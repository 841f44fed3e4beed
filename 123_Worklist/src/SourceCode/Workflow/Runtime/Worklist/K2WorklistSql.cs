/*
 * Reads workflow worklist data from SQL Server and turns it into client worklist objects. Process,
 * activity and event definitions are cached in static dictionaries: each is loaded on its first
 * lookup by GetProcess, GetActivity or GetEvent, under a lock on its dictionary.
 * LoadWorklistFromReader walks a caller's reader row by row and resolves each row's definitions
 * through those getters. It then copies field definitions onto the loaded data with LoadDataDef
 * and LoadXmlDef, whose Process overloads also search earlier process versions.
 * GetWorklistEventActions merges direct and shared action rights into the event's allowed actions.
 * FillActioners appends T-SQL that builds an @Actioner table and adds share filters to a caller's
 * list; BuildGroupNames produces the group list that FillActioners splices into its IN clause.
 */
using System;
using System.Data;
using System.Data.SqlTypes;
using System.Text;
using System.Data.SqlClient;
using SourceCode.Logging;
using System.Collections;
using SourceCode.Workflow.Client;
using SourceCode.Hosting.Server.Interfaces;
using System.Collections.Generic;

namespace SourceCode.Workflow.Runtime.Worklist
{
    internal partial class K2WorklistSql : K2SqlWorklist
    {
		/// <summary>
		/// Static cache keyed by process id and shared by every caller. Entries are added only when
		/// the id exists in the database, so an unknown id is queried again on each lookup. Reads
		/// go through TryGetCached and writes happen inside lock (m_Processes).
		/// </summary>
		internal static Dictionary<int, Process> m_Processes = new Dictionary<int, Process>();
		/// <summary>
		/// Activity cache keyed by activity id. It follows the same rules as m_Processes and is
		/// filled by GetActivity.
		/// </summary>
		internal static Dictionary<int, Activity> m_Activities = new Dictionary<int, Activity>();
		/// <summary>
		/// Event cache keyed by event id. It follows the same rules as m_Processes and is filled by
		/// GetEvent.
		/// </summary>
		internal static Dictionary<int, Event> m_Events = new Dictionary<int, Event>();

		/// <summary>
		/// Returns the EventAction definitions of event eid that the rights query allows for this
		/// process instance and activity destination. The query is run for the user, their groups
		/// and the sharer. An empty list comes back when nothing is allowed or the event is
		/// unknown. A SqlException is logged and then passed to ThrowLogMessage.
		/// </summary>
		public static ArrayList GetWorklistEventActions(int piid, int aidid, int eid, string user, string groups, string sharer)
		{
			const string procname = "K2WorklistSql::GetWorklistEventActions";

			var actions = new ArrayList();

			int trycount = 0;
			// With maxtry at 1, the first SqlException takes the ThrowLogMessage branch, so
			// WaitRandom is not reached.
			const int maxtry = 1;
			SqlConnection con = null;
			SqlCommand cmd = null;
			SqlDataReader dr = null;

			do
			{
				trycount++;
				try
				{
					// Releases anything held from an earlier pass before opening fresh objects; on
					// the first pass all three are still null.
					CloseConnection(con);
					if (dr != null)
					{
						dr.Close();
						dr.Dispose();
						dr = null;
					}
					if (cmd != null)
					{
						cmd.Dispose();
						cmd = null;
					}
					if (con != null)
					{
						con.Dispose();
						con = null;
					}

					con = OpenConnection();
					cmd = CreateCommand();
					cmd.Connection = con;
					cmd.CommandType = CommandType.StoredProcedure;
					cmd.CommandText = "[Server].[kActionActInstRightsGetAll]";
					cmd.Parameters.AddWithValue("@ProcInstID", piid);
					cmd.Parameters.AddWithValue("@ActInstDestID", aidid);
					cmd.Parameters.AddWithValue("@ActionerName", user);
					cmd.Parameters.AddWithValue("@GroupNames", groups);
					cmd.Parameters.AddWithValue("@SharerName", sharer);

					// The stored procedure returns two result sets: direct rights as (name,
					// allow), then shared-task rights as (name, allow, deny).
					dr = cmd.ExecuteReader();

					// Keys use the default string comparer, so names that differ only in case
					// become separate entries.
					var rights = new SortedList<string, bool>();

					while (dr.Read())
					{
						var name = dr.GetString(0);
						var allow = dr.GetBoolean(1);

						// A deny always wins: rows (Approve,true), (Approve,false), (Approve,true)
						// leave Approve false, because a later true never overwrites an existing
						// value.
						if (rights.ContainsKey(name))
						{
							if (!allow)
							{
								rights[name] = false;
							}
						}
						else
						{
							rights.Add(name, allow);
						}
					}

					// Moves to the shared-task result set. There, a deny flag overrides an
					// existing entry. A new name is added as false on deny or true on allow, and
					// is skipped when both flags are false.
					dr.NextResult();

					while (dr.Read())
					{
						var name = dr.GetString(0);
						var sharedtaskallow = dr.GetBoolean(1);
						var sharedtaskdeny = dr.GetBoolean(2);

						if (rights.ContainsKey(name))
						{
							if (sharedtaskdeny)
							{
								rights[name] = false;
							}
						}
						else
						{
							if (sharedtaskdeny)
							{
								rights.Add(name, false);
							}
							else if (sharedtaskallow)
							{
								rights.Add(name, true);
							}
						}
					}

					// Stops before loading the event definition when no action is allowed at all.
					if (rights.IndexOfValue(true) == -1)
					{
						return actions;
					}

					// Fill in the actions.
					var ev = GetEvent(eid);

					if (ev != null)
					{
						for (int i = 0; i < ev.m_Actions.Count; i++)
						{
							var a = ev.m_Actions[i];

							// Keeps the event's own action order. Rights for names the event does
							// not define are ignored, and names must match the rights keys
							// exactly.
							if (rights.ContainsKey(a.m_Name) && rights[a.m_Name])
							{
								actions.Add(a);
							}
						}
					}

					return actions;
				}
				catch (SqlException e)
				{
#pragma warning disable CS0618
					string[] args = (string[])Array.CreateInstance(typeof(string), 1);
#pragma warning restore CS0618
					args[0] = e.Message.ToString();

					K2WorklistServer.GetLogger().LogExceptionMsg(procname, 0x1L, args, e);

					// Logs first, then raises the error message once the try budget is used up.
					if (trycount >= maxtry)
					{
#pragma warning disable CS0618
						string[] err = (string[])Array.CreateInstance(typeof(string), 1);
#pragma warning restore CS0618
						err[0] = e.Message.ToString();
						K2WorklistServer.GetLogger().ThrowLogMessage(procname, 0x5E41L, err);
						break;
					}

					WaitRandom(trycount);
				}
				finally
				{
					// This finally block also runs after either return above, so the reader,
					// command and connection are released before the list reaches the caller.
					CloseConnection(con);
					if (dr != null)
					{
						dr.Close();
						dr.Dispose();
						dr = null;
					}
					if (cmd != null)
					{
						cmd.Dispose();
						cmd = null;
					}
					if (con != null)
					{
						con.Dispose();
						con = null;
					}
				}
			}
			while (true);
			// Reached only through the break in the catch block.
			return actions;
		}

		/// <summary>
		/// Each reader row carries one event action for a worklist item. Rows sharing a work type
		/// instance id (column 3) and queue (column 4) map to one item: the first such row builds
		/// it, and every row adds or updates one action. *count is incremented for every row that
		/// starts building an item, including rows later skipped because the process or activity is
		/// unknown. Columns 0–26 are fixed. When nodata is false, columns 27–34 hold field data and
		/// the action name and its two flags follow at 35–37.
		/// </summary>
		public static unsafe SourceCode.Workflow.Client.Worklist LoadWorklistFromReader(SqlDataReader dr, string user, string groups, Boolean nodata, int* count, Boolean romClient, IIdentityService identitySvc)
		{
			var worklist = new SourceCode.Workflow.Client.Worklist();

			// Maps work type instance id to a queue-to-item lookup, so later rows for the same id
			// and queue find the item already built.
			var wis = new Dictionary<int, Dictionary<string, WorklistItem>>();

			if (dr.Read())
			{
				do
				{
					WorklistItem wi = null;

					var eventid = dr.GetInt32(0);
					var procinstid = dr.GetInt32(1);
					var actid = dr.GetInt32(2);
					var worktypeinstanceid = dr.GetInt32(3);
					var queue = String.Empty;

					// Get the event.
					var ev = GetEvent(eventid);

					// Inside a do/while, continue jumps to the dr.Read() test, so a skipped row
					// still advances the reader. Rows whose event id is not in the database are
					// dropped.
					if (ev == null)
					{
						continue;
					}

					wi = null;

					if (!wis.ContainsKey(worktypeinstanceid))
					{
						wis.Add(worktypeinstanceid, new Dictionary<string, WorklistItem>());
					}

					// We don't want to kill this query by allowing a NULL reference 
					if (!dr.IsDBNull(4))
					{
						queue = dr.GetString(4);
					}

					// Get the worklist item from the session dictionary.
					if (!wis[worktypeinstanceid].TryGetValue(queue, out wi))
					{
						(*count)++;

						wi = new WorklistItem();

						// Load everyhting from the DR.
						wi.m_Status = (WorklistStatus)dr.GetInt32(5);
						// The allocated user is set only for a non-empty queue; otherwise the item
						// keeps its default.
						if (!string.IsNullOrEmpty(queue))
						{
							wi.m_AllocatedUser = queue;
						}
						wi.m_ID = worktypeinstanceid;
						wi.m_Data = dr.GetString(6);
						// Joins the process instance id and the activity destination id with an
						// underscore; for example, 42 and 7 give "42_7".
						wi.m_SerialNumber = string.Format("{0}_{1}", procinstid, actid);
						wi.m_Platform = dr.GetString(7);
						wi.m_instructionField = dr.GetString(8);
						if (!dr.IsDBNull(9))
						{
							// We must convert the date back to the local time beofre we convert it to Nullable DateTime equivalent. SQL Server stores the 
							// date in ISO format, but without the time zone.
							DateTime date = new DateTime();
							// The raw value is labelled UTC and converted to server local time. It
							// is then relabelled Unspecified, so the stored value carries no
							// time-zone kind.
							date = DateTime.SpecifyKind(dr.GetDateTime(9), DateTimeKind.Utc);
							wi.m_dueDate = DateTime.SpecifyKind(date.ToLocalTime(), DateTimeKind.Unspecified);
						}
						var proc = GetProcess(dr.GetInt32(10));

						// Skips the row when the process id is unknown. For a romClient it also
						// skips items whose process lacks the old-definition marker that
						// GetProcess sets from its second result set.
						if ((proc == null) || (romClient && !proc.m_OldProcDef))
						{
							continue;
						}

						var procinst = wi.m_ProcInst;
						procinst.m_ID = procinstid;
						procinst.m_ProcID = proc.m_ID;
						procinst.m_Name = proc.m_Name;
						procinst.m_FullName = proc.m_FullName;
						procinst.m_Folder = proc.m_Folder;
						procinst.m_Description = proc.m_Descr;
						procinst.m_MetaData = proc.m_MetaData;
						procinst.m_Status = (SourceCode.Workflow.Client.ProcessInstance.Status)dr.GetByte(11);
						var startDate = dr.GetDateTime(12);
						procinst.m_StartDate = startDate;
						procinst.m_Priority = dr.GetInt32(13);
						procinst.m_ExpectedDuration = dr.GetInt32(14);
						procinst.m_Folio = dr.GetString(15);
						procinst.m_Originator = new SourceCode.Workflow.Client.User();

						// load the full qualified originator name
						procinst.m_Originator.m_FQN = dr.GetString(16);

						// load the gui for the process instance
						var guid = dr.GetGuid(17);
						procinst.m_Guid = guid;
						wi.m_ProcInst = procinst;

						// An unknown activity skips the row, and the item is never added to the
						// worklist or the lookup.
						var act = GetActivity(dr.GetInt32(18));
						if (act == null)
						{
							continue;
						}

						var actinst = wi.m_ActInstDest;
						actinst.m_ID = actid;
						actinst.m_ActID = act.m_ID;
						actinst.m_ActInstID = dr.GetInt32(19);
						actinst.m_Name = act.m_Name;
						actinst.m_DisplayName = act.m_DisplayName;
						actinst.m_Description = act.m_Descr;
						actinst.m_MetaData = act.m_MetaData;
						actinst.m_Priority = dr.GetInt32(20);
						actinst.m_ExpectedDuration = dr.GetInt32(21);
						var startdate = dr.GetDateTime(22);
						actinst.m_StartDate = startdate;
						wi.m_ActInstDest = actinst;

						var evinst = wi.m_EventInst;
						evinst.m_ID = dr.GetInt32(23);
						evinst.m_Name = ev.m_Name;
						evinst.m_Description = ev.m_Descr;
						evinst.m_MetaData = ev.m_MetaData;
						evinst.m_Priority = dr.GetInt32(24);
						evinst.m_ExpectedDuration = dr.GetInt32(25);
						var eventStartDate = dr.GetDateTime(26);
						evinst.m_StartDate = eventStartDate;
						wi.m_EventInst = evinst;

						// With nodata set, columns 27–34 are not read, and the action columns
						// below shift down to start at 27.
						if (!nodata)
						{
							// Process-level fields take their definitions from this process,
							// falling back to earlier versions when a name is missing.
							procinst.DataFields.LoadDB(GetImage(dr, 27));
							LoadDataDef(procinst.DataFields, proc);

							procinst.XmlFields.LoadDB(GetImage(dr, 28));
							LoadXmlDef(procinst.XmlFields, proc);

							actinst.DataFields.LoadDB(GetImage(dr, 29));
							actinst.XmlFields.LoadDB(GetImage(dr, 30));

							// Each of these loads reads the first column of its pair unless it is
							// NULL, in which case it reads the second (31 else 32, and 33 else
							// 34).
							actinst.DataFields.LoadDB(dr.IsDBNull(31) ? GetImage(dr, 32) : GetImage(dr, 31));
							// Activity field definitions come only from this activity's own
							// dictionaries; there is no version fallback here.
							LoadDataDef(actinst.DataFields, act.m_DataFields);

							actinst.XmlFields.LoadDB(dr.IsDBNull(33) ? GetImage(dr, 34) : GetImage(dr, 33));
							LoadXmlDef(actinst.XmlFields, act.m_XmlFields);
						}

						// The item is registered in both collections only after every lookup
						// succeeded. Later rows for the same instance and queue therefore reuse it
						// instead of building a duplicate.
						worklist.Add(wi);
						wis[worktypeinstanceid].Add(queue, wi);
					}

					/* Now load the actions. */
					var eventactiondenied = 35;
					if (nodata)
					{
						eventactiondenied = 27;
					}

					var eaname = dr.GetString(eventactiondenied);
					var workername = eventactiondenied + 1;
					var eta = dr.GetBoolean(workername);
					var eth = dr.GetBoolean(workername + 1);
					// The item may already hold this action from an earlier row of the same
					// instance and queue.
					var ewa = wi.m_Actions.GetItem(eaname);

					if (ewa != null)
					{
						// The action stays allowed only when the first flag is true and the second
						// false. For example, (true,false) leaves it allowed, while (true,true) or
						// (false,any) deny it. An existing action can be moved to denied here but
						// never back to allowed.
						if (!(eta && !eth))
						{
							ewa.m_Denied = true;
						}
					}
					else if (wi.m_Status == WorklistStatus.Available || wi.m_Status == WorklistStatus.Open ||
					         wi.m_Status == WorklistStatus.Sleep)
					{
						foreach (EventAction action in ev.m_Actions)
						{
							if (action.m_Name.Equals(eaname, StringComparison.CurrentCultureIgnoreCase))
							{
								var newaction = new Client.Action(action.m_Name, action.m_MetaData, action.m_Batchable);
								newaction.m_Denied = !(eta && !eth);
								wi.m_Actions.Add(newaction);
								break;
							}
						}
					}

				} while (dr.Read());
			}
			return worklist;
		}

		public static void FillActioners(StringBuilder select, string user, string groups, int sharedflags, ArrayList filters)
		{
			var origactlabel = "OrigActioners";

			// First we need to fill the table var with the users groups.
			select.Append("DECLARE @Actioner TABLE ([ID] INT, [OriginalName] NVARCHAR(128), [ActionerName] NVARCHAR(128), [ActionerID] INT, [Shared] BIT); ");

			select.Append("DECLARE @ActionerID INT; ");

			// When no ActionerType 1 row exists for the name, one is inserted and its id taken
			// from SCOPE_IDENTITY, so @ActionerID is set for the rest of the batch.
			select.Append("SELECT TOP 1 @ActionerID = [ID] FROM [Server].[Actioner] WITH (ROWLOCK) WHERE [ActionerType] = 1 AND [ActionerName] = @ActionerName; IF (@ActionerID IS NULL) BEGIN INSERT INTO [Server].[Actioner] WITH (ROWLOCK) ([ActionerName], [ActionerType]) VALUES(@ActionerName, 1); SET @ActionerID = CONVERT(INT, SCOPE_IDENTITY()); END; ");

			// Next we need to setup up all the users worklist filters based on what this user is allowed to see.
			select.Append("WITH [OrigActioners]([ID], [OriginalName], [ActionerName], [ActionerID], [Shared]) AS ( SELECT [ID], [ActionerName], [ActionerName], [ID], 0 FROM [Server].[Actioner] WITH (NOLOCK) WHERE [ActionerType] = 1 AND [ActionerName] = @ActionerName ) ");

			// Bit value 2 turns on shared items; bit value 1, tested further down, chooses between
			// two trailing filter forms.
			var shareitems = sharedflags & 2;

			// If we have been asked to get shared items, we need to share items.
			if (shareitems != 0)
			{
				// WTShare lists work types (Exception 0) and work type exceptions (Exception 1)
				// shared with the user. Because of the LEFT JOIN, a user with no shares still
				// yields a row with a NULL id.
				select.Append(", [WTShare]([ID], [WorkTypeID], [Exception]) AS (SELECT DISTINCT [S].[ID], [WTS].[WorkTypeID], 0 AS [Exception] FROM [OrigActioners] AS [S] LEFT JOIN [Server].[WorkTypeShare] AS [WTS] WITH (NOLOCK) ON [WTS].[ActionerID] = [S].[ID] UNION SELECT DISTINCT [S].[ID], [WES].[WorkTypeExceptionID], 1 FROM [OrigActioners] AS [S] LEFT JOIN [Server].[WorkTypeExceptionShare] AS [WES] WITH (NOLOCK) ON [WES].[ActionerID] = [S].[ID] )");

				// A copy of the batch so far plus a closing SELECT is run now to read share
				// criteria, while select itself continues without that SELECT. The result columns
				// are criteria, owning actioner id, and 1 only for rows from WorkTypeException.
				var newselect = new StringBuilder();

				newselect.Append(select);
				newselect.Append("SELECT [WTI].[Criteria], [WTI].[ActionerID], 0 FROM [WTShare] AS [S] INNER JOIN [Server].[WorkTypeInstance] AS [WTI] WITH (NOLOCK) ON [S].[Exception] = 0 AND [WTI].[ID] = [S].[WorkTypeID] UNION ALL SELECT [WEI].[Criteria], [WEI].[ActionerID], 0 FROM [WTShare] AS [S] INNER JOIN [Server].[WorkTypeExceptionInstance] AS [WEI] WITH (NOLOCK) ON [S].[Exception] = 1 AND [WEI].[ID] = [S].[WorkTypeID] UNION ALL SELECT [WTE].[Criteria], [WEI].[ActionerID], 1 FROM [WTShare] AS [S] INNER JOIN [Server].[WorkTypeException] AS [WTE] WITH (NOLOCK) ON [S].[Exception] = 0 AND [WTE].[WorkTypeID] = [S].[WorkTypeID] INNER JOIN [Server].[WorkTypeExceptionInstance] AS [WEI] WITH (NOLOCK) ON [WEI].[ID] = [WTE].[ID] ");

				SqlDataReader dr1 = null;
				SqlCommand cmd1 = null;
				SqlConnection con1 = null;
				var exceptionshare = false;
				ArchiveX xf = null;

				try
				{
					// Uses its own connection built from m_Con rather than OpenConnection; the
					// finally block below closes it.
					con1 = new SqlConnection(m_Con);
					con1.Open();
					cmd1 = CreateCommand();
					cmd1.Connection = con1;
					cmd1.CommandType = CommandType.Text;
					cmd1.CommandText = newselect.ToString();
					// Only @ActionerName is bound, because the batch declares @ActionerID itself.
					cmd1.Parameters.Add("@ActionerName", SqlDbType.NVarChar, 128).Value = user;

					dr1 = cmd1.ExecuteReader();
					var first = false;

					if (dr1.Read())
					{
						var filterids = new Dictionary<int, ArrayList>();

						do
						{
							// Rows with NULL criteria or a NULL actioner id are ignored.
							if (!dr1.IsDBNull(0) && !dr1.IsDBNull(1))
							{
								// Stops the first pass at the first exception row. The reader
								// stays on that row, so the second pass below processes it first,
								// along with everything after it.
								if (dr1.GetInt32(2) == 1)
								{
									exceptionshare = true; // If its an exception we better break out of here and get the data another way.
									break;
								}

								var id = dr1.GetInt32(1);

								WCFilter f;

								var exists = filterids.ContainsKey(id);

								// A filter is created only for the first row of each actioner id;
								// later rows for that id add their criteria to the same list.
								f = exists ? null : new WCFilter(); // no need to create it, it already exists.

								// The first new id opens a left paren with no logical operator,
								// and each later new id is ORed, giving ( A OR B ... ).
								if (!first)
								{
									first = true;
									filters.Add(new WCFilter(WCLogical.LeftParen));
									if (!exists) // Don't add this, because we will OR it with the previous on.
									{
										f.m_Logical = WCLogical.None;
									}
								}
								else if (!exists) // Don't add this, because we will OR it with the previous on.
								{
									f.m_Logical = WCLogical.Or;
								}

								ArrayList fs = null;
								if (exists)
								{
									fs = filterids[id];
								}
								else
								{
									// A new per-actioner list starts with an Actioner == id filter
									// followed by a None-logic marker. Without criteria it holds
									// exactly these two entries.
									fs = new ArrayList();
									filterids.Add(id, fs);

									f.m_Field = WCField.ItemProperty;
									f.m_SubField = WCWorklistItemOwner.Actioner.ToString();
									f.m_Compare = WCCompare.Equal;
									f.m_Value = id;
									fs.Add(f);

									fs.Add(new WCFilter(WCLogical.None));
								}

								// Kept in the outer variable so the finally block disposes the
								// last ArchiveX read.
								xf = GetArchiveX(dr1, 0);

								if ((xf != null) && (xf.Count > 0))
								{
									var wc = new WorklistCriteria();
									wc.Load(xf);
									AddCriteriaFilters(wc, fs, false); // No extras!
								}
							}
						}
						while (dr1.Read());

						foreach (var wfs in filterids.Values)
						{
							// More than the two starting entries means criteria were added, so the
							// whole list is emitted with its own closing paren. Otherwise only the
							// Actioner filter is emitted. Example: id 5 without criteria gives
							// just Actioner = 5; id 6 with criteria gives Actioner = 6, None, its
							// criteria, ).
							if (wfs.Count > 2)
							{
								filters.AddRange(wfs);
								filters.Add(new WCFilter(WCLogical.RightParen));
							}
							else
							{
								filters.Add(wfs[0]);
							}
						}

						// Closes the outer paren opened by the first entry.
						if (first)
						{
							filters.Add(new WCFilter(WCLogical.RightParen));
						}

						// The second pass uses separate per-id lists and adds criteria with
						// extras. It adds no None marker and no closing paren per id.
						if (exceptionshare)
						{
							var filterids2 = new Dictionary<int, ArrayList>();

							var first2 = false;

							do
							{
								if (!dr1.IsDBNull(0) && !dr1.IsDBNull(1))
								{
									var id = dr1.GetInt32(1);

									WCFilter f;

									var exists = filterids2.ContainsKey(id);

									f = exists ? null : new WCFilter(); // no need to create it, it already exists.

									// If the first pass opened nothing, this pass opens the outer
									// paren. Otherwise it inserts a None-logic filter before its
									// first entry. first2 records that a closing paren is owed.
									if (!first)
									{
										first = true;
										first2 = true;
										filters.Add(new WCFilter(WCLogical.LeftParen));
										if (!exists) // Don't add this, because we will OR it with the previous on.
										{
											f.m_Logical = WCLogical.None;
										}
									}
									else if (!first2)
									{
										first2 = true;
										filters.Add(new WCFilter(WCLogical.None));
										if (!exists) // Don't add this, because we will OR it with the previous on.
										{
											f.m_Logical = WCLogical.None;
										}
									}
									else if (!exists) // Don't add this, because we will OR it with the previous on.
									{
										f.m_Logical = WCLogical.Or;
									}

									ArrayList fs = null;
									if (exists)
									{
										fs = filterids2[id];
									}
									else
									{
										fs = new ArrayList();
										filterids2.Add(id, fs);

										f.m_Field = WCField.ItemProperty;
										f.m_SubField = WCWorklistItemOwner.Actioner.ToString();
										f.m_Compare = WCCompare.Equal;
										f.m_Value = id;
										fs.Add(f);
									}

									// Disposes the previous ArchiveX before reading the next row's
									// criteria.
									if (xf != null)
									{
										((IDisposable)xf).Dispose();
									}
									xf = null;
									xf = GetArchiveX(dr1, 0);

									if ((xf != null) && (xf.Count > 0))
									{
										var wc = new WorklistCriteria();
										wc.Load(xf);
										AddCriteriaFilters(wc, fs, true); // Add the extras!
									}
								}
							}
							while (dr1.Read());

							// Add the filters in from the list of filterids2.
							foreach (var wfs in filterids2.Values)
							{
								filters.AddRange(wfs);
							}

							if (first2)
							{
								filters.Add(new WCFilter(WCLogical.RightParen));
							}
						}
					}
					else
					{
						filters.Add(new WCFilter(WCLogical.LeftParen));
						filters.Add(new WCFilter(WCLogical.RightParen));
					}
				}
				finally
				{
					// There is no catch here, so a failure propagates after the command, reader,
					// connection and last ArchiveX are disposed.
					if (cmd1 != null)
					{
						cmd1.Dispose();
					}
					if (dr1 != null)
					{
						dr1.Close();
						dr1.Dispose();
					}
					if (con1 != null)
					{
						con1.Close();
						con1.Dispose();
					}
					if (xf != null)
					{
						((IDisposable)xf).Dispose();
					}
				}

				// If we are using shares, we need the shared user set.
				shareitems = sharedflags & 2;

				if (shareitems != 0)
				{
					// From here the recursive Actioners CTE starts from WTShareActioners. That CTE
					// adds, with Shared 1, the actioners that own the shared work type instances
					// and exception instances.
					origactlabel = "[WTShareActioners]";
					select.Append(", [WTShareActioners]([ID], [OriginalName], [ActionerName], [ActionerID], [Shared]) AS ( SELECT [ID], [OriginalName], [ActionerName], [ActionerID], [Shared] FROM [OrigActioners] UNION SELECT [A].[ID], [A].[ActionerName], [A].[ActionerName], [A].[ID] AS [ActionerID], 1 FROM [WTShare] AS [S] INNER JOIN [Server].[WorkTypeInstance] AS [WTI] WITH (NOLOCK) ON [S].[Exception] = 0 AND [WTI].[ID] = [S].[WorkTypeID] INNER JOIN [Server].[Actioner] AS [A] WITH (NOLOCK) ON [A].[ID] = [WTI].[ActionerID] UNION SELECT [A].[ID], [A].[ActionerName], [A].[ActionerName], [A].[ID] AS [ActionerID], 1 FROM [WTShare] AS [S] INNER JOIN [Server].[WorkTypeExceptionInstance] AS [WEI] WITH (NOLOCK) ON [S].[Exception] = 1 AND [WEI].[ID] = [S].[WorkTypeID] INNER JOIN [Server].[Actioner] AS [A] WITH (NOLOCK) ON [A].[ID] = [WEI].[ActionerID] ) ");
				}
			}

			// If we are retrieving shared items, we need to filter to return just them.
			if ((sharedflags & 1) != 0 && shareitems != 0) // This returns the base worklist user's shared items.
			{
				var filter = new WCFilter();
				filter.m_Logical = WCLogical.Or; // I know it should be And, but in this case the following are filters are Or'd
				filter.m_Field = WCField.ItemProperty;
				filter.m_SubField = WCWorklistItemOwner.SharedActioner.ToString();
				filter.m_Compare = WCCompare.Equal;
				filter.m_Value = null; // Always filter NULL values
				filters.Add(filter);
				filters.Add(new WCFilter(WCLogical.RightParen));
				filters.Add(new WCFilter(WCLogical.And));
			}
			else if (shareitems != 0) // Return the shared actioname.
			{
				var filter = new WCFilter();
				filter.m_Logical = WCLogical.Xor;
				filter.m_Field = WCField.ItemProperty;
				filter.m_SubField = WCWorklistItemOwner.SharedActioner.ToString();
				filter.m_Compare = WCCompare.NotEqual;
				filter.m_Value = null; // Always filter NULL values
				filters.Add(filter);
				filters.Add(new WCFilter(WCLogical.RightParen));
				filters.Add(new WCFilter(WCLogical.And));
			}

			// Add the users actionername.
			select.Append(", [Actioners]([ID], [OriginalName], [ActionerName], [ActionerID], [Shared]) AS ( SELECT\t[ID], [OriginalName], [ActionerName], [ActionerID], [Shared] FROM " + origactlabel + " UNION ALL SELECT [ACT].[ID], [ACT].[ActionerName], [CTE_ACT].[ActionerName], [CTE_ACT].[ActionerID], [CTE_ACT].[Shared] FROM [Actioners] AS [CTE_ACT] INNER JOIN [Server].[DestQueueUser] AS [DQU] WITH (NOLOCK) ON [DQU].[User] = [CTE_ACT].[OriginalName] INNER JOIN [Server].[DestQueue] AS [DQ] WITH (NOLOCK) ON [DQ].[ID] = [DQU].[QueueID] INNER JOIN [Server].[Actioner] AS [ACT] WITH (NOLOCK) ON [ACT].[ActionerName] = [DQ].[Name] WHERE [ACT].[ActionerType] = 2 ) ");

			// Now grab all the users who have this user as an actioner.
			select.Append(", [Actioner]([ID], [OriginalName], [ActionerName], [ActionerID], [Shared]) AS ( SELECT [ID], [OriginalName], [ActionerName], [ActionerID], [Shared] FROM [Actioners] ");

			// A null or empty groups string leaves out the group union. Matching ActionerType 3
			// rows are mapped to the user's own name and @ActionerID.
			if (!string.IsNullOrEmpty(groups))
			{
				// Add the groups.
				select.Append("UNION ALL SELECT [ID], @ActionerName, @ActionerName, @ActionerID, 0 FROM [Server].[Actioner] WITH (NOLOCK) WHERE [ActionerType] = 3 AND [ActionerName] IN (");
				select.Append(groups);
				select.Append(")");
			}

			// Fill up the actioners list.
			select.Append(")INSERT INTO @Actioner([ID], [OriginalName], [ActionerName], [ActionerID], [Shared]) SELECT [ID], [OriginalName], [ActionerName], [ActionerID], [Shared] FROM [Actioner]; ");
		}

		/// <summary>
		/// Returns the cached process for id, or loads it from the database and caches it. Three
		/// result sets are read: the process row, a marker row meaning the old-definition extender
		/// entry exists, and the field definitions. Null is returned, and nothing cached, when no
		/// process row exists. Only one load attempt is made per call.
		/// </summary>
		internal static Process GetProcess(int id)
		{
			SqlDataReader dr = null;
			SqlCommand cmd = null;
			SqlConnection con = null;
			Process proc;
			XmlField xf;
			DataField df = null;
			int trycount;
			const int maxtry = 1;
			SqlException ex = null;

			proc = null;
			string[] args;
			string procname;

			// Snapshot of the cache size. Inside the lock, a larger count means another thread
			// stored something in the meantime, so the loop re-checks the cache before querying.
			// For example, a snapshot of 10 against a count of 11 triggers one more TryGetCached
			// for this id.
			var procCount = m_Processes.Count;
			while (!TryGetCached(m_Processes, id, out proc))
			{
				lock (m_Processes)
				{
					if (procCount < m_Processes.Count)
					{
						procCount = m_Processes.Count;
						continue;
					}

					proc = new Process();
					trycount = 0;

					procname = "K2WorklistSql::GetProcess";

					do
					{
						trycount++;
						try
						{
							CloseConnection(con);
							if (dr != null)
							{
								dr.Close();
								dr.Dispose();
								dr = null;
							}
							if (cmd != null)
							{
								cmd.Dispose();
								cmd = null;
							}
							if (con != null)
							{
								con.Dispose();
								con = null;
							}

							con = OpenConnection();

							// The third query returns data fields, whose column 5 is the literal
							// text [Schema], joined by UNION ALL to XML fields, which carry a real
							// schema.
							string stmt = "SELECT PS.Name, PS.FullName, PS.Folder, PS.Descr, P.MetaData, P.Ver " +
								" FROM [Server].[Proc] AS P WITH (NOLOCK) " +
								"INNER JOIN [Server].[ProcSet] AS PS WITH (NOLOCK) ON P.ProcSetID = PS.ID " +
								" WHERE P.ID = @ProcID;" +
								"SELECT\tTOP 1 1 " +
								"FROM \t[Server].[Proc] AS P WITH (NOLOCK) " +
								"\tINNER JOIN [Server].[Layer] AS L ON P.[Guid] = L.[ProcGuid] " +
								"\tLEFT JOIN [Server].[LayerEntry] AS E ON L.[ID] = E.[LayerID] " +
								"WHERE\t" +
								"P.[ID] = @ProcID " +
								"AND E.[ExtenderName] = 'K2_2003EXTENDER' ;" +
								"SELECT ProcID, Name, Category, Hidden, MetaData, '[Schema]', '' " +
								" FROM [Server].[ProcData] WITH (NOLOCK) " +
								" WHERE ProcID = @ProcID UNION ALL SELECT ProcID, Name, Category, Hidden, MetaData, [Schema], Xsl " +
								" FROM [Server].[ProcXml] WITH (NOLOCK) " +
								" WHERE ProcID = @ProcID";

							cmd = CreateCommand();
							cmd.Connection = con;
							cmd.CommandType = CommandType.Text;
							cmd.CommandText = stmt;
							cmd.Parameters.AddWithValue("@ProcID", id);

							dr = cmd.ExecuteReader();

							if (dr.Read())
							{
								proc.m_ID = id;
								proc.m_Name = dr.GetString(0);
								proc.m_FullName = dr.GetString(1);
								proc.m_Folder = dr.GetString(2);
								proc.m_Descr = dr.GetString(3);
								proc.m_MetaData = dr.GetString(4);
								proc.m_Version = dr.GetInt32(5);

								dr.NextResult();
								if (dr.Read())
								{
									// Any row in the second set sets m_OldProcDef; when the set is
									// empty the process keeps its default.
									Byte returnRes = (dr.GetInt32(0) == 0 ? (byte)0 : (byte)1);
									proc.m_OldProcDef = (returnRes == 1);
								}

								var doXml = false;

								dr.NextResult();
								while (dr.Read())
								{
									// The first row whose column 5 is not the literal marker ends
									// the data fields; that row and all later rows are read as XML
									// fields.
									if (!dr.GetString(5).Equals("[Schema]"))
									{
										doXml = true;
										break;
									}

									df = new DataField();

									var name = dr.GetString(1);

									df.m_Category = dr.GetString(2);
									df.m_Hidden = dr.GetBoolean(3);
									df.m_MetaData = dr.GetString(4);
									proc.m_DataFields[name] = df;
								}

								if (doXml)
								{
									do
									{
										xf = new XmlField();

										var name = dr.GetString(1);

										xf.m_Category = dr.GetString(2);
										xf.m_Hidden = dr.GetBoolean(3);
										xf.m_MetaData = dr.GetString(4);
										xf.m_Schema = dr.GetString(5);
										xf.m_Xsl = dr.GetString(6);

										proc.m_XmlFields[name] = xf;
									}
									while (dr.Read());
								}

								// The process is cached only once it is fully built, while the
								// lock is still held.
								m_Processes[id] = proc;
							}
							else
							{
								proc = null;
							}
							// Leaves the retry loop after one successful query, whether or not a
							// process was found.
							break;
						}
						catch (SqlException e)
						{
							ex = e;
							args = new string[1] { ex.Message.ToString() };

							K2WorklistServer.GetLogger().LogExceptionMsg(procname, 0x1L, args, e);

							if (trycount >= maxtry)
							{
								args = new string[1] { ex.Message.ToString() };
								K2WorklistServer.GetLogger().ThrowLogMessage(procname, 0x5E41L, args);
								break;
							}

							WaitRandom(trycount);
						}
						finally
						{
							CloseConnection(con);
							if (dr != null)
							{
								dr.Close();
								dr.Dispose();
								dr = null;
							}
							if (cmd != null)
							{
								cmd.Dispose();
								cmd = null;
							}
							if (con != null)
							{
								con.Dispose();
								con = null;
							}
						}
					}
					while (true);
					// Leaves the outer while after one attempt, so an unknown id returns null
					// instead of looping.
					break;
				}
			}

			return proc;
		}

		/// <summary>
		/// Locks the same dictionary object the writers lock, so a read never overlaps a write;
		/// Dictionary does not support concurrent reads and writes on its own.
		/// </summary>
		private static bool TryGetCached<T>(Dictionary<int, T> cache, int id, out T item)
		{
			lock (cache)
			{
				return cache.TryGetValue(id, out item);
			}
		}

		/// <summary>
		/// Same cache-then-load pattern as GetProcess, using the kWorklistGetActivity procedure.
		/// The first result set gives name, description, metadata and display name. The second
		/// gives data and XML field rows, told apart by the [Schema] marker as in GetProcess.
		/// </summary>
		internal static Activity GetActivity(int id)
		{
			SqlDataReader dr = null;
			SqlCommand cmd = null;
			SqlConnection con = null;
			Activity act;
			XmlField xf;
			DataField df = null;
			int trycount;
			const int maxtry = 1;
			SqlException ex = null;

			act = null;
			string[] args;
			string procname;

			var actcount = m_Activities.Count;
			while (!TryGetCached(m_Activities, id, out act))
			{
				lock (m_Activities)
				{
					if (actcount < m_Activities.Count)
					{
						actcount = m_Activities.Count;
						continue;
					}

					act = new Activity();
					trycount = 0;

					procname = "K2WorklistSql::GetActivity";

					do
					{
						trycount++;
						try
						{
							CloseConnection(con);
							if (dr != null)
							{
								dr.Close();
								dr.Dispose();
								dr = null;
							}
							if (cmd != null)
							{
								cmd.Dispose();
								cmd = null;
							}
							if (con != null)
							{
								con.Dispose();
								con = null;
							}

							con = OpenConnection();
							cmd = CreateCommand();
							cmd.Connection = con;
							cmd.CommandType = CommandType.StoredProcedure;
							cmd.CommandText = "[Server].[kWorklistGetActivity]";
							cmd.Parameters.AddWithValue("@ActID", id);

							dr = cmd.ExecuteReader();

							if (dr.Read())
							{
								act.m_ID = id;
								act.m_Name = dr.GetString(0);
								act.m_Descr = dr.GetString(1);
								act.m_MetaData = dr.GetString(2);
								act.m_DisplayName = dr.GetString(3);

								var doXml = false;

								dr.NextResult();
								while (dr.Read())
								{
									if (!dr.GetString(5).Equals("[Schema]"))
									{
										doXml = true;
										break;
									}

									df = new DataField();

									var name = dr.GetString(1);

									df.m_Category = dr.GetString(2);
									df.m_Hidden = dr.GetBoolean(3);
									df.m_MetaData = dr.GetString(4);

									act.m_DataFields[name] = df;
								}

								if (doXml)
								{
									do
									{
										xf = new XmlField();

										var name = dr.GetString(1);

										xf.m_Category = dr.GetString(2);
										xf.m_Hidden = dr.GetBoolean(3);
										xf.m_MetaData = dr.GetString(4);
										xf.m_Schema = dr.GetString(5);
										xf.m_Xsl = dr.GetString(6);

										act.m_XmlFields[name] = xf;
									}
									while (dr.Read());
								}

								// The activity is cached only when found; the return below
								// releases the lock and runs the finally block.
								m_Activities[id] = act;
							}
							else
							{
								act = null;
							}

							return act;
						}
						catch (SqlException e)
						{
							ex = e;
#pragma warning disable CS0618
							args = (string[])Array.CreateInstance(typeof(string), 1);
#pragma warning restore CS0618
							args[0] = ex.Message.ToString();

							K2WorklistServer.GetLogger().LogExceptionMsg(procname, 0x1L, args, ex);

							if (trycount >= maxtry)
							{
#pragma warning disable CS0618
								args = (string[])Array.CreateInstance(typeof(string), 1);
#pragma warning restore CS0618
								args[0] = ex.Message.ToString();
								K2WorklistServer.GetLogger().ThrowLogMessage(procname, 0x5E41L, args);
								break;
							}

							WaitRandom(trycount);
						}
						finally
						{
							CloseConnection(con);
							if (dr != null)
							{
								dr.Close();
								dr.Dispose();
								dr = null;
							}
							if (cmd != null)
							{
								cmd.Dispose();
								cmd = null;
							}
							if (con != null)
							{
								con.Dispose();
								con = null;
							}
						}
					}
					while (true);
					break;
				}
			}

			return act;
		}

		/// <summary>
		/// Same cache-then-load pattern. A single query returns the event row (RowKind 0) sorted
		/// before its action rows (RowKind 1); the first row fills the event and each later row
		/// becomes one EventAction.
		/// </summary>
		internal static Event GetEvent(int id)
		{
			SqlDataReader dr = null;
			SqlCommand cmd = null;
			SqlConnection con = null;
			Event ev;
			EventAction ea;
			int trycount;
			const int maxtry = 1;
			SqlException ex = null;

			ev = null;
			string[] args;
			string sql = null;
			string procname;

			var evtCount = m_Events.Count;
			while (!TryGetCached(m_Events, id, out ev))
			{
				lock (m_Events)
				{
					if (evtCount < m_Events.Count)
					{
						evtCount = m_Events.Count;
						continue;
					}

					ev = new Event();
					trycount = 0;

					procname = "K2WorklistSql::GetEvent";

					do
					{
						trycount++;
						try
						{
							CloseConnection(con);
							if (dr != null)
							{
								dr.Close();
								dr.Dispose();
								dr = null;
							}
							if (cmd != null)
							{
								cmd.Dispose();
								cmd = null;
							}
							if (con != null)
							{
								con.Dispose();
								con = null;
							}

							con = OpenConnection();
							// Both branches filter on the same id, so ordering by RowKind is what
							// puts the event row first.
							sql = "SELECT ID, Name, Descr, MetaData, '', 0 AS RowKind FROM [Server].[Event] WITH (NOLOCK) WHERE ID = @ID UNION ALL SELECT EventID, Name, '', MetaData, Batchable, 1 FROM [Server].[EventAction] WITH (NOLOCK) WHERE EventID = @ID ORDER BY ID, RowKind";
							cmd = CreateCommand();
							cmd.Connection = con;
							cmd.CommandType = CommandType.Text;
							cmd.CommandText = sql;
							cmd.Parameters.AddWithValue("@ID", id);

							dr = cmd.ExecuteReader();

							if (dr.Read())
							{
								ev.m_Name = dr.GetString(1);
								ev.m_Descr = dr.GetString(2);
								ev.m_MetaData = dr.GetString(3);

								while (dr.Read())
								{
									ea = new EventAction();

									ea.m_Name = dr.GetString(1);
									ea.m_MetaData = dr.GetString(3);
									ea.m_Batchable = dr.GetBoolean(4);
									ev.m_Actions.Add(ea);
								}

								// The event is cached only when its row exists, together with all
								// of its actions.
								m_Events[id] = ev;
							}
							else
							{
								ev = null;
							}

							return ev;
						}
						catch (SqlException e)
						{
							ex = e;
#pragma warning disable CS0618
							args = (string[])Array.CreateInstance(typeof(string), 1);
#pragma warning restore CS0618
							args[0] = ex.Message.ToString();

							K2WorklistServer.GetLogger().LogExceptionMsg(procname, 0x1L, args, ex);

							if (trycount >= maxtry)
							{
#pragma warning disable CS0618
								args = (string[])Array.CreateInstance(typeof(string), 1);
#pragma warning restore CS0618
								args[0] = ex.Message.ToString();
								K2WorklistServer.GetLogger().ThrowLogMessage(procname, 0x5E41L, args);
								break;
							}

							WaitRandom(trycount);
						}
						finally
						{
							CloseConnection(con);
							if (dr != null)
							{
								dr.Close();
								dr.Dispose();
								dr = null;
							}
							if (cmd != null)
							{
								cmd.Dispose();
								cmd = null;
							}
							if (con != null)
							{
								con.Dispose();
								con = null;
							}
						}
					}
					while (true);
					break;
				}
			}
			return ev;
		}

		/// <summary>
		/// Copies category, hidden flag and metadata onto each field whose name is in defs. Fields
		/// with no matching name keep their values, and nothing happens when either collection is
		/// null or empty.
		/// </summary>
		internal static void LoadDataDef(SourceCode.Workflow.Client.DataFields dfs, Dictionary<string, DataField> defs)
		{
			DataField df = null;
			if ((dfs != null) && (dfs.Count != 0) && (defs != null) && (defs.Count != 0))
			{
				foreach (SourceCode.Workflow.Client.DataField din in dfs)
				{
					df = null;
					if (defs.TryGetValue(din.Name, out df))
					{
						if (df != null)
						{
							din.m_Category = df.m_Category;
							din.m_Hidden = df.m_Hidden;
							din.m_MetaData = df.m_MetaData;
						}
					}
				}
			}
		}

		/// <summary>
		/// For each field, searches this process's definitions, then those of each earlier version
		/// of the same full name, and stops at the first match. Example: version 3 lacks "Total",
		/// so versions 2 and then 1 are tried. A null proc throws even when dfs is empty.
		/// </summary>
		internal static void LoadDataDef(SourceCode.Workflow.Client.DataFields dfs, Process proc)
		{
			DataField df = null;

			if (proc == null)
			{
				throw new ArgumentNullException("proc");
			}

			if ((dfs != null) && (dfs.Count != 0))
			{
				foreach (SourceCode.Workflow.Client.DataField din in dfs)
				{
					int ver = proc.m_Version;
					var pr = proc;
					var dict = proc.m_DataFields;

					do
					{
						df = null;
						if ((dict != null) && (dict.Count > 0) && dict.TryGetValue(din.Name, out df) && (df != null))
						{
							din.m_Category = df.m_Category;
							din.m_Hidden = df.m_Hidden;
							din.m_MetaData = df.m_MetaData;

							break;
						}

						// The search ends once the version would drop to 0, so version 1 has no
						// older version to try.
						ver--;
						if (ver <= 0)
						{
							break;
						}

						// Older versions load through GetProcess and its cache. A version that
						// cannot be found ends the search for this field.
						pr = GetProcess(GetProcID(proc.m_FullName, ver));
						if (pr == null)
						{
							break;
						}

						dict = pr.m_DataFields;
					}
					while (true);
				}
			}
		}

		/// <summary>
		/// Copies category, hidden flag, metadata, schema and XSL onto each XML field whose name is
		/// in defs. It does nothing when either collection is null or empty.
		/// </summary>
		internal static void LoadXmlDef(SourceCode.Workflow.Client.XmlFields xfs, Dictionary<string, XmlField> defs)
		{
			XmlField xf = null;
			if ((xfs != null) && (xfs.Count != 0) && (defs != null) && (defs.Count != 0))
			{
				foreach (SourceCode.Workflow.Client.XmlField xfn in xfs)
				{
					xf = null;

					if (defs.TryGetValue(xfn.Name, out xf))
					{
						if (xf != null)
						{
							xfn.m_Category = xf.m_Category;
							xfn.m_Hidden = xf.m_Hidden;
							xfn.m_MetaData = xf.m_MetaData;
							xfn.m_Schema = xf.m_Schema;
							xfn.m_Xsl = xf.m_Xsl;
						}
					}
				}
			}
		}

		/// <summary>
		/// Same version fallback as the DataFields overload, applied to XML field definitions and
		/// also copying schema and XSL.
		/// </summary>
		internal static void LoadXmlDef(SourceCode.Workflow.Client.XmlFields xfs, Process proc)
		{
			XmlField xf = null;

			if (proc == null)
			{
				throw new ArgumentNullException("proc");
			}

			if ((xfs != null) && (xfs.Count != 0))
			{
				foreach (SourceCode.Workflow.Client.XmlField xfn in xfs)
				{
					int ver = proc.m_Version;
					var pr = proc;
					var dict = proc.m_XmlFields;

					do
					{
						xf = null;
						if ((dict != null) && (dict.Count > 0) && dict.TryGetValue(xfn.Name, out xf) && (xf != null))
						{
							xfn.m_Category = xf.m_Category;
							xfn.m_Hidden = xf.m_Hidden;
							xfn.m_MetaData = xf.m_MetaData;
							xfn.m_Schema = xf.m_Schema;
							xfn.m_Xsl = xf.m_Xsl;

							break;
						}

						ver--;
						if (ver <= 0)
						{
							break;
						}

						pr = GetProcess(GetProcID(proc.m_FullName, ver));
						if (pr == null)
						{
							break;
						}

						dict = pr.m_XmlFields;
					}
					while (true);
				}
			}
		}
	
		/// <summary>
		/// Builds a comma-separated list of N'...' literals with single quotes doubled, ready for
		/// the IN clause in FillActioners. Example: "Sales" and "Ops'Team" give
		/// N'Sales',N'Ops''Team'. A null or empty list leaves *groupnames untouched.
		/// </summary>
		internal static unsafe void BuildGroupNames(StringBuilder* groupnames, ArrayList groups)
		{
			if ((groups != null) && (groups.Count != 0))
			{
				*groupnames = new StringBuilder();

				for (int i = 0; i < groups.Count; i++)
				{
					var group = (string)groups[i];

					if (!string.IsNullOrEmpty(group))
					{
						if ((*groupnames).Length > 0)
						{
							(*groupnames).Append(',');
						}
						(*groupnames).Append('N');
						(*groupnames).Append('\'');
						(*groupnames).Append(group.Replace("'", "''"));
						(*groupnames).Append('\'');
					}
				}

				// If every name was null or empty, sets the result to null rather than leaving an
				// empty builder.
				if ((*groupnames).Length == 0)
				{
					*groupnames = null;
				}
			}
		}
    }
}
