/*
 * Runs one background worker that drains a queue of IPC work items held through K2Sql and carries
 * each item through its current stage with a remote or in-process server. The loop in IPCThread
 * asks GetNext for the next due item, reloads its record by type, checks its status and hands it
 * to SendAsync, ReturnAsync, FetchAsync, FetchUpgrade, FetchExpire, RemoveAsync or
 * ExecuteTerminateOptionAsync; a status that does not fit is rescheduled, and a record that cannot
 * be loaded is deleted. On success several handlers call Check, which wakes an idle worker so the
 * queue is polled again before the interval ends. Failures go to HandleIPCError or
 * HandleIPCReturnError, which either reschedule with a higher retry count or write an error row.
 * Init must run first, since it creates the event and caches the server identity the handlers use.
 */
using System;
using System.Collections;
using System.Threading;
using SourceCode.KO;
using SourceCode.KO.Eventing;
using SourceCode.Logging;
using SourceCode.Threading;
using SourceCode.Workflow.Client;
using SourceCode.Workflow.Runtime;
using User = SourceCode.KO.User;
using ProcessInstance = SourceCode.KO.ProcessInstance;
using EventInstance = SourceCode.KO.EventInstance;

/// <summary>
/// All members are static, so the fields below are shared between the worker thread started by Init
/// and any thread that calls Check, such as the pool thread running FetchUpgrade.
/// </summary>
class K2IPC
{
	/// <summary>
	/// Item the worker is handling, or null while idle. GetNext passes it to K2Sql.GetNextIPCItem
	/// as the previous item, and Check compares its m_Date with a new due time. It is cleared after
	/// dispatch; if the dispatch throws, it keeps the item into the next pass.
	/// </summary>
	public static K2IPCItem m_Item = null;
	/// <summary>
	/// Auto-reset, so one Set releases a single WaitOne and the event returns to unsignalled; a Set
	/// with no waiter stays latched until the next wait.
	/// </summary>
	public static AutoResetEvent m_Event = null;
	public static Thread m_Thread = null;
	/// <summary>
	/// Loop condition of IPCThread, taken from K2Server.m_IPCAsyncEnabled in Init; when that
	/// setting is false the thread starts and exits at once. Clearing it ends the loop only after
	/// the current pass, including any wait, is over.
	/// </summary>
	public static bool m_Running = false;
	/// <summary>
	/// True only while the worker is blocked in WaitOne. Check signals only in that window; while
	/// an item is being handled a Check call has no effect, and the loop polls GetNext again as
	/// soon as the handler returns.
	/// </summary>
	public static bool m_Waiting = false;
	/// <summary>
	/// Set by Check when the held item is due later than a new date, and by the wait ending because
	/// the event was signalled; while true, m_Item is not dispatched in this pass.
	/// </summary>
	public static bool m_Skip = false;

	/// <summary>
	/// FQN of the account the server itself runs as, resolved once in Init. SendAsync starts from
	/// it as the destination user and swaps in the admin FQN if it is still the chosen user.
	/// </summary>
	public static string m_ServerUserFQN = null;

	#region Init
	/// <summary>
	/// The event is created before Start so the first WaitOne has an object, and m_ServerUserFQN is
	/// filled before any SendAsync can read it.
	/// </summary>
	public static void Init()
	{
		// Runs before the thread exists, so whatever K2Sql sets up here is done before GetNext is
		// first called.
		K2Sql.InitK2IPC();
		m_ServerUserFQN = K2Server.m_SecurityManager.GetFullyQualifiedName(K2Server.m_Principal).FQN;
		m_Thread = new Thread(IPCThread);
		m_Event = new AutoResetEvent(false);
		m_Item = null;
		// Set before Start, since the thread tests it on its first pass; a false value makes the
		// thread end straight away.
		m_Running = K2Server.m_IPCAsyncEnabled;
		m_Waiting = false;
		m_Thread.Name = "K2IPC";
		m_Thread.Start();
	}
	#endregion Init

	#region Check
	/// <summary>
	/// Wakes the worker only when it is idle in WaitOne, so a record a handler just advanced or
	/// rescheduled is picked up now rather than after the poll interval. HandleIPCError passes now
	/// plus the retry interval; the send and fetch handlers pass DateTime.Now.
	/// </summary>
	public static void Check(DateTime date)
	{
		if ((m_Waiting == true) && (m_Event != null))
		{
			// The held item is skipped when it is due after the given date, since an item due
			// sooner may now be queued. Example: m_Item due five minutes from now and a date one
			// minute from now gives true; a date ten minutes from now gives false.
			m_Skip = ((m_Item != null) && (m_Item.m_Date > date));
			m_Event.Set();
		}
	}
	#endregion Check

	#region IPCThread
	/// <summary>
	/// Worker loop. Each pass takes one due item, or waits up to m_IPCThreadInterval seconds for
	/// Check when there is none, then dispatches by item type. Every handler except FetchUpgrade
	/// runs on this thread, so the next item is fetched only after the handler returns;
	/// FetchUpgrade is queued on m_IPCThreadPool.
	/// </summary>
	public static void IPCThread()
	{
		IPC ipc;
		IPC remove;
		IPC fetch = null;
		IPCReturn ret = null;
		DateTime retry;

		ipc = null;
		remove = null;

		while (m_Running)
		{
			try
			{
				// Built on each pass, so a change to m_IPCThreadInterval applies to the next wait;
				// a value of 30 gives a 30-second wait.
				TimeSpan sleep = new TimeSpan(0, 0, K2Server.m_IPCThreadInterval);

				// Cleared before GetNext so a skip from the previous pass does not block the new
				// item.
				m_Skip = false;
				m_Item = GetNext();

				if (m_Item == null)
				{
					m_Waiting = true;
					// WaitOne returns true when Check signals and false on timeout; either way
					// m_Item is still null, so nothing is dispatched and the next pass calls
					// GetNext again. The OR keeps a skip that Check set just before the wait
					// ended.
					m_Skip = m_Event.WaitOne(sleep) || (m_Skip == true);
					m_Waiting = false;
				}

				if ((m_Skip == false) && (m_Item != null))
				{
					switch (m_Item.m_Type)
					{
						case IPCType.IPCSend:
							// The queue item carries only an id, so the full record is reloaded
							// and its current status decides the action.
							fetch = K2Sql.GetIPCSend(m_Item.m_ItemID);

							if (K2Server.m_IPCAudit == true)
							{
								K2Sql.CreateIPCAudit((fetch == null ? 0 : fetch.m_ID), (fetch == null ? 0 : fetch.m_SrcProcInstID), (fetch == null ? 0 : fetch.m_SrcEventInstID), DateTime.Now, "GetNext::IPCSend", "Load IPC Send Data to start, Status=" + (fetch == null ? string.Empty : fetch.m_Status.ToString()));
							}

							if (fetch != null)
							{
								if (fetch.m_Status == IPCStatus.IPCSend)
								{
									// The retry count lives on the queue item, not on the loaded
									// record, so it is copied across before the handler runs;
									// HandleIPCError compares this copy with m_IPCRetryCount.
									fetch.m_Retries = m_Item.m_Retries;

									if (K2Server.m_IPCAudit == true)
									{
										K2Sql.CreateIPCAudit(fetch.m_ID, fetch.m_SrcProcInstID, fetch.m_SrcEventInstID, DateTime.Now, "GetNext::IPCSend", "Queue IPC Data for executing the send");
									}

									// Runs synchronously here; the next GetNext happens only after
									// the send completes or fails.
									SendAsync(fetch);
								}
								else
								{
									if (K2Server.m_IPCAudit == true)
									{
										K2Sql.CreateIPCAudit(fetch.m_ID, fetch.m_SrcProcInstID, fetch.m_SrcEventInstID, DateTime.Now, "GetNext::IPCSend", "Retry IPC Send, Status is incorrect, expected " + IPCType.IPCSend.ToString() + " actual " + fetch.m_Status.ToString());
									}

									// A record whose status does not match its queue type is not
									// handled now: it is pushed one minute ahead with one more
									// retry counted, and its status is checked again when it falls
									// due.
									retry = DateTime.Now.AddMinutes(1);
									K2Sql.SaveIPCAsyncRetries(m_Item.m_ItemID, m_Item.m_Type, retry, m_Item.m_Retries + 1);
								}
							}
							else
							{
								if (K2Server.m_IPCAudit == true)
								{
									K2Sql.CreateIPCAudit(m_Item.m_ItemID, 0, 0, DateTime.Now, "GetNext::IPCSend", "IPC Send could not be loaded, delete IPC entry");
								}

								// No record exists for the queued id, so the entry is deleted
								// instead of being retried.
								K2Sql.RemoveIPC(m_Item.m_ItemID);
							}

							break;

						case IPCType.IPCReturn:
							ret = K2Sql.GetIPCAsyncReturn(m_Item.m_ItemID);

							if (K2Server.m_IPCAudit == true)
							{
								// Return audits here pass 0 as the IPC id; the process and event
								// ids identify the return.
								K2Sql.CreateIPCAudit(0, (ret == null ? 0 : ret.m_SrcProcInstID), (ret == null ? 0 : ret.m_SrcEventInstID), DateTime.Now, "GetNext::IPCReturn", "Load IPC Return Data to start, Status=" + (ret == null ? string.Empty : ret.m_Status.ToString()));
							}

							if (ret != null)
							{
								// Both Ready and Deleted go to ReturnAsync, which writes the
								// status byte into the message it sends.
								if ((ret.m_Status == IPCReturnStatus.Ready) || (ret.m_Status == IPCReturnStatus.Deleted))
								{
									if (K2Server.m_IPCAudit == true)
									{
										K2Sql.CreateIPCAudit(0, ret.m_SrcProcInstID, ret.m_SrcEventInstID, DateTime.Now, "GetNext::IPCReturn", "Queue IPCReturn Data for executing the return notification to the parent");
									}

									ret.m_Retries = m_Item.m_Retries;
									ReturnAsync(ret);
								}
								else
								{
									if (K2Server.m_IPCAudit == true)
									{
										K2Sql.CreateIPCAudit(0, ret.m_SrcProcInstID, ret.m_SrcEventInstID, DateTime.Now, "GetNext::IPCReturn", "Retry IPCReturn, Status is incorrect, expected " + IPCReturnStatus.Ready.ToString() + " or " + IPCReturnStatus.Deleted.ToString() + " actual " + ret.m_Status.ToString());
									}
									retry = DateTime.Now.AddMinutes(1);
									K2Sql.SaveIPCAsyncRetries(m_Item.m_ItemID, m_Item.m_Type, retry, m_Item.m_Retries + 1);
								}
							}
							else
							{
								if (K2Server.m_IPCAudit == true)
								{
									K2Sql.CreateIPCAudit(m_Item.m_ItemID, 0, 0, DateTime.Now, "GetNext::IPCReturn", "IPC Return could not be loaded, delete IPCReturn entry ");
								}
								// A missing return record removes the return entry, not the IPC
								// entry the other cases delete.
								K2Sql.RemoveIPCReturn(m_Item.m_ItemID);
							}

							break;

						case IPCType.IPCFetch:
							// One queue type covers three statuses: Fetch calls the destination
							// for the result, FetchUpgrade completes the source event with no
							// remote call, and FetchExpire expires the event or moves the record
							// on to terminate or removal.
							ipc = K2Sql.GetIPCAsyncFetch(m_Item.m_ItemID);
							if (ipc != null)
							{
								if (ipc.m_Status == IPCStatus.Fetch)
								{
									if (K2Server.m_IPCAudit == true)
									{
										K2Sql.CreateIPCAudit(ipc.m_ID, ipc.m_SrcProcInstID, ipc.m_SrcEventInstID, DateTime.Now, "GetNext::IPCFetch", "Queue IPC Fetch Data for completing the parent. Sync=" + ipc.m_DstSync);
									}

									ipc.m_Retries = m_Item.m_Retries;
									FetchAsync(ipc);
								}
								else if (ipc.m_Status == IPCStatus.FetchUpgrade)
								{
									if (K2Server.m_IPCAudit == true)
									{
										K2Sql.CreateIPCAudit(ipc.m_ID, ipc.m_SrcProcInstID, ipc.m_SrcEventInstID, DateTime.Now, "GetNext::IPCFetchUpgrade", "Queue IPC Fetch Upgrade for completing the parent. Sync=" + ipc.m_DstSync);
									}

									ipc.m_Retries = m_Item.m_Retries;
									// Only FetchUpgrade is handed to the pool; it loads and locks
									// the process instance there while the worker moves on to the
									// next item.
									K2Server.m_IPCThreadPool.QueueUserWorkItem(new WaitCallback(FetchUpgrade), ipc);
								}
								else if (ipc.m_Status == IPCStatus.FetchExpire)
								{
									if (K2Server.m_IPCAudit == true)
									{
										K2Sql.CreateIPCAudit(ipc.m_ID, ipc.m_SrcProcInstID, ipc.m_SrcEventInstID, DateTime.Now, "GetNext::IPCFetchExpire", "Queue IPC Fetch Expire Data for completing the parent. Sync=" + ipc.m_DstSync);
									}

									ipc.m_Retries = m_Item.m_Retries;
									// FetchExpire runs inline like the other handlers.
									FetchExpire(ipc);
								}
								else
								{
									if (K2Server.m_IPCAudit == true)
									{
										K2Sql.CreateIPCAudit(ipc.m_ID, ipc.m_SrcProcInstID, ipc.m_SrcEventInstID, DateTime.Now, "GetNext::IPCFetch", "Retry IPC Fetch, Status is incorrect, expected " + IPCStatus.FetchExpire.ToString() + " or " + IPCStatus.FetchUpgrade.ToString() + " or " + IPCStatus.Fetch.ToString() + " actual " + ipc.m_Status.ToString());
									}
									retry = DateTime.Now.AddMinutes(1);
									K2Sql.SaveIPCAsyncRetries(m_Item.m_ItemID, m_Item.m_Type, retry, m_Item.m_Retries + 1);
								}
							}
							else
							{
								if (K2Server.m_IPCAudit == true)
								{
									K2Sql.CreateIPCAudit(m_Item.m_ItemID, 0, 0, DateTime.Now, "GetNext::IPCFetch", "IPC Fetch data could not be loaded, signal IPC Remove");
								}

								K2Sql.RemoveIPC(m_Item.m_ItemID);
							}

							break;

						case IPCType.IPCRemove:
							// Remove-type items split by status: Remove asks the destination to
							// drop its return data, while Terminate first applies the record's
							// TerminateOption.
							remove = K2Sql.GetIPCAsyncRemove(m_Item.m_ItemID);
							if (remove != null)
							{
								if (remove.m_Status == IPCStatus.Remove)
								{
									if (K2Server.m_IPCAudit == true)
									{
										K2Sql.CreateIPCAudit(remove.m_ID, remove.m_SrcProcInstID, remove.m_SrcEventInstID, DateTime.Now, "GetNext::IPCRemove", "Queue IPC Remove Data for cleanup. Sync=" + remove.m_DstSync);
									}

									remove.m_Retries = m_Item.m_Retries;
									RemoveAsync(remove);
								}
								else if (remove.m_Status == IPCStatus.Terminate)
								{
									if (K2Server.m_IPCAudit == true)
									{
										K2Sql.CreateIPCAudit(remove.m_ID, remove.m_SrcProcInstID, remove.m_SrcEventInstID, DateTime.Now, "GetNext::IPCRemove", "Queue IPC Remove Data for cleanup. Sync=" + remove.m_DstSync);
									}

									remove.m_Retries = m_Item.m_Retries;
									ExecuteTerminateOptionAsync(remove);
								}
								else
								{
									if (K2Server.m_IPCAudit == true)
									{
										K2Sql.CreateIPCAudit(remove.m_ID, remove.m_SrcProcInstID, remove.m_SrcEventInstID, DateTime.Now, "GetNext::IPCRemove", "Retry IPC Remove, Status is incorrect, expected " + IPCStatus.Remove.ToString() + " actual " + remove.m_Status.ToString());
									}

									// Unlike the other mismatch cases, which wait one minute,
									// remove items wait m_IPCRetryInterval seconds; with 30
									// configured the retry falls due 30 seconds later.
									retry = DateTime.Now.AddSeconds(K2Server.m_IPCRetryInterval);
									K2Sql.SaveIPCAsyncRetries(m_Item.m_ItemID, m_Item.m_Type, retry, m_Item.m_Retries + 1);
								}
							}
							else
							{
								if (K2Server.m_IPCAudit == true)
								{
									K2Sql.CreateIPCAudit(m_Item.m_ItemID, 0, 0, DateTime.Now, "GetNext::IPCRemove", "IPC Remove data could not be loaded, removing IPC");
								}
								K2Sql.RemoveIPC(m_Item.m_ItemID);
							}

							break;
					}

					// Reached only when the switch finished without throwing; after an exception
					// m_Item keeps the item and GetNext receives it as the previous item on the
					// next pass.
					m_Item = null;
				}
			}
			catch (Exception f)
			{
				// The exception is audited and logged and the loop carries on, so a failing record
				// does not end the worker while m_Running stays true.
				if (K2Server.m_IPCAudit == true)
				{
					K2Sql.CreateIPCAudit(0, 0, 0, DateTime.Now, "GetNext::Error", f.Message);
				}

				K2Server.GetLogger().LogExceptionMsg("K2IPC.IPCThread", 1, new string[] { f.Message }, f);
			}
		}
	}
	#endregion IPCThread

	#region GetNext
	/// <summary>
	/// Asks K2Sql.GetNextIPCItem for the next due item, passing the item held before this call, and
	/// returns null when there is none or when the lookup throws. The rest of the body only writes
	/// audit rows, and errors are logged and turned into a null result.
	/// </summary>
	public static K2IPCItem GetNext()
	{
		K2IPCItem item = null;

		try
		{
			if (K2Server.m_IPCAudit == true)
			{
				K2Sql.CreateIPCAudit((m_Item == null ? 0 : m_Item.m_ItemID), 0, 0, DateTime.Now, "GetNext", "Look for new Item.");
			}

			item = K2Sql.GetNextIPCItem(m_Item);

			// Reference comparison: "skipped" is audited when the previous item and the new one
			// are different objects, and "not skipped" when the same object comes back. After a
			// normal dispatch m_Item was cleared, so neither message is written.
			if ((K2Server.m_IPCAudit == true) && (m_Item != null) && (item != null) && (m_Item != item))
			{
				K2Sql.CreateIPCAudit((m_Item == null ? 0 : (m_Item.m_Type == IPCType.IPCReturn ? 0 : m_Item.m_ItemID)), 0, 0, DateTime.Now, "GetNext", "Item was skipped");
			}

			if ((K2Server.m_IPCAudit == true) && (m_Item == item) && (item != null))
			{
				K2Sql.CreateIPCAudit((item.m_Type == IPCType.IPCReturn ? 0 : item.m_ItemID), 0, 0, DateTime.Now, "GetNext", "Item was not skipped, Type=" + item.m_Type.ToString());
			}

			if ((K2Server.m_IPCAudit == true) && (item != null))
			{
				K2Sql.CreateIPCAudit((item.m_Type == IPCType.IPCReturn ? 0 : item.m_ItemID), 0, 0, DateTime.Now, "GetNext", "Item was collected, Type=" + item.m_Type.ToString());
			}

			if ((K2Server.m_IPCAudit == true) && (item == null))
			{
				K2Sql.CreateIPCAudit(0, 0, 0, DateTime.Now, "GetNext", "Item was not collected");
			}
		}
		catch (Exception e)
		{
			if (K2Server.m_IPCAudit == true)
			{
				K2Sql.CreateIPCAudit((m_Item == null ? 0 : m_Item.m_ItemID), 0, 0, DateTime.Now, "GetNext:Error", e.Message);
			}

			K2Server.GetLogger().LogExceptionMsg("K2IPC.GetNext", 1, new string[] { e.Message }, e);
		}

		return item;
	}
	#endregion GetNext

	#region HandleIPCError
	/// <summary>
	/// Chooses between another attempt and a permanent error. With retry true and fewer attempts
	/// than m_IPCRetryCount, the item is rescheduled m_IPCRetryInterval seconds ahead with its
	/// count raised by one. Example with a count of 3: m_Retries 2 saves 3 and retries, and the
	/// next failure arrives with 3 and writes the error. Handlers pass their blame flag as retry,
	/// so false goes straight to the error.
	/// </summary>
	public static void HandleIPCError(IPC ipc, IPCType type, Exception e, bool retry)
	{
		IPCContextType context;
		DateTime datetime;

		try
		{
			if ((ipc.m_Retries < K2Server.m_IPCRetryCount) && (retry == true))
			{
				datetime = DateTime.Now.AddSeconds(K2Server.m_IPCRetryInterval);
				K2Sql.SaveIPCAsyncRetries(ipc.m_ID, type, datetime, ipc.m_Retries + 1);
				// Passes the new due time, so a worker holding an item due later re-polls and can
				// find whatever is due first.
				Check(datetime);
			}
			else
			{
				// IPCSend and IPCFetch map to their own contexts, IPCRemove to IPCRemoveCtxt, and
				// any other type falls to IPCExpireCtxt. FetchUpgrade and FetchExpire report as
				// IPCFetch, so they get IPCFetchCtxt.
				context = 0;

				switch (type)
				{
					case IPCType.IPCSend:
						context = IPCContextType.IPCSendCtxt;
						break;

					case IPCType.IPCFetch:
						context = IPCContextType.IPCFetchCtxt;
						break;

					default:
						context = (type == IPCType.IPCRemove ? IPCContextType.IPCRemoveCtxt : IPCContextType.IPCExpireCtxt);
						break;
				}

				// Stores the short message and the full exception text against the IPC id.
				K2Sql.CreateIPCError(ipc.m_ID, type, context, e.Message, e.ToString());
			}
		}
		catch (Exception e1)
		{
			K2Server.GetLogger().LogExceptionMsg("K2IPC.HandleIPCError", 1, new string[] { e1.Message }, e1);
		}
	}
	#endregion HandleIPCError

	#region HandleIPCReturnError
	/// <summary>
	/// Same rule as HandleIPCError for return items, but keyed by m_DstProcInstID instead of an IPC
	/// id, with the type fixed to IPCReturn and the context to IPCReturnCtxt.
	/// </summary>
	public static void HandleIPCReturnError(IPCReturn ipc, Exception e, bool retry)
	{
		DateTime datetime;

		try
		{
			if ((ipc.m_Retries < K2Server.m_IPCRetryCount) && (retry == true))
			{
				datetime = DateTime.Now.AddSeconds(K2Server.m_IPCRetryInterval);
				K2Sql.SaveIPCAsyncRetries(ipc.m_DstProcInstID, IPCType.IPCReturn, datetime, ipc.m_Retries + 1);
				Check(datetime);
			}
			else
			{
				K2Sql.CreateIPCReturnError(ipc.m_DstProcInstID, IPCType.IPCReturn, IPCContextType.IPCReturnCtxt, e.Message, e.ToString());
			}
		}
		catch (Exception e1)
		{
			K2Server.GetLogger().LogExceptionMsg("K2IPC.HandleIPCReturnError", 1, new string[] { e1.Message }, e1);
		}
	}
	#endregion HandleIPCReturnError

	#region CreateConnection
	/// <summary>
	/// Returns an in-process InternalCommunication when the destination names this server,
	/// otherwise a remote InternalConnection that is connected and authenticated. Only the remote
	/// path writes user, setting it to the FQN the destination authenticated; on the local path the
	/// caller's value is left unchanged. DstConStr and DstPort are used only on the remote path.
	/// </summary>
	public static IInternalConnection CreateConnection(string DstConStr, string DstServer, string DstPort, ref string user)
	{
		InternalConnection internalConnection;
		ConnectionSetup connectionSetup;
		User order;
		IInternalConnection connection = null;

		internalConnection = null;

		try
		{
			bool isLocalIpc = false;
			// DstServer is replaced by the normalized name, which for a local match is the NLB
			// name or the machine name.
			DstServer = IsServerNameLocal(DstServer, ref isLocalIpc);

			if (isLocalIpc == true)
			{
				K2Server.GetLogger().LogDebugMessage("0", "Creating local IPC connection");
				connection = new InternalCommunication();
			}
			else
			{
				K2Server.GetLogger().LogDebugMessage("0", "Creating remote IPC connection");
				connectionSetup = new ConnectionSetup();
				connectionSetup.ConnectionString = DstConStr;
				connectionSetup.ConnectionParameters[ConnectionSetup.ParamKeys.Host] = DstServer;
				connectionSetup.ConnectionParameters[ConnectionSetup.ParamKeys.Port] = DstPort;
				internalConnection = new InternalConnection();
				internalConnection.Connect(connectionSetup.ConnectionParameters);
				// The result of Authenticate is loaded into a fresh User only to read the FQN
				// under which the destination accepted the connection.
				order = new User(string.Empty);
				order.Load(internalConnection.Authenticate());
				user = order.FQN;
				connection = internalConnection;
			}
		}
		catch (Exception e)
		{
			// A connection opened before the failure is closed here, because the caller never
			// receives it.
			if (internalConnection != null)
			{
				internalConnection.Close();
				internalConnection = null;
			}

			// The failure is passed to ThrowLogMessage with the original message; callers wrap
			// this call in catches for both LoggerException and Exception.
			K2Server.GetLogger().ThrowLogMessage("K2IPC.CreateConnection", 1, new string[] { e.Message });
		}

		return connection;
	}
	#endregion CreateConnection

	#region SendAsync
	/// <summary>
	/// Creates the child instance on the destination for a record in IPCSend status. It stamps this
	/// server's name and port on the record, picks the user to run as, sends RecvIPCSync with the
	/// serialized record, stores the returned destination instance id through FinishIPCSend and
	/// wakes the worker. Any failure goes to HandleIPCError with retry allowed.
	/// </summary>
	public static void SendAsync(object ipc)
	{
		IPC async;
		// In a cluster the NLB name is used, otherwise K2Server.m_ComputerName; these are
		// serialized with the record for the destination.
		string src = (K2Cluster.m_Cluster == true ? K2Server.m_NLBName : K2Server.m_ComputerName);
		ArchiveX archive = null;
		ConnectionSetup setup;
		string user;
		User order;
		ArchiveX data;
		IInternalConnection connection;
		InternalConnection internalConnection;

		async = ipc as IPC;
		async.m_SrcServer = src;
		async.m_SrcPort = K2Server.m_Port;
		setup = new ConnectionSetup();
		archive = null;
		data = null;
		connection = null;
		user = null;
		order = null;
		internalConnection = null;

		try
		{
			if (K2Server.m_IPCAudit == true)
			{
				K2Sql.CreateIPCAudit((async == null ? 0 : async.m_ID), (async == null ? 0 : async.m_SrcProcInstID), (async == null ? 0 : async.m_SrcEventInstID), DateTime.Now, "SendAsync", "Begin IPC SendAsync");
			}

			// A record that already has a destination instance id skips the whole exchange, so no
			// second instance is requested; it is also not finished or re-checked in that case.
			if (async.m_DstProcInstID == 0)
			{
				bool isLocalIpc = false;
				async.m_DstServer = IsServerNameLocal(async.m_DstServer, ref isLocalIpc);

				if (K2Server.m_IPCAudit == true)
				{
					K2Sql.CreateIPCAudit((async == null ? 0 : async.m_ID), (async == null ? 0 : async.m_SrcProcInstID), (async == null ? 0 : async.m_SrcEventInstID), DateTime.Now, "SendAsync", "Begin Connection, Local=" + isLocalIpc.ToString());
				}
				setup.ConnectionString = async.m_DstConStr;
				// Host and Port from the record are set after the connection string is assigned,
				// so they are the values used for this destination.
				setup.ConnectionParameters[ConnectionSetup.ParamKeys.Host] = async.m_DstServer;
				setup.ConnectionParameters[ConnectionSetup.ParamKeys.Port] = async.m_DstPort.ToString();
				// Default user is this server's own account; the branches below may replace it.
				user = m_ServerUserFQN;

				// With Originator set to True, in any case, in the connection string, the child
				// runs as the originator of the source instance. The originator is looked up only
				// when m_DstUser is empty and is then stored there; a value already present is
				// used as it is.
				if (String.Compare(setup.ConnectionParameters[ConnectionSetup.ParamKeys.Originator], "True", true) == 0)
				{
					if (async.m_DstUser == null || async.m_DstUser.Length == 0)
					{
						if (K2Server.m_IPCAudit == true)
						{
							K2Sql.CreateIPCAudit((async == null ? 0 : async.m_ID), (async == null ? 0 : async.m_SrcProcInstID), (async == null ? 0 : async.m_SrcEventInstID), DateTime.Now, "SendAsync", "Connection User is set to the Originator, retrieving originator");
						}

						async.m_DstUser = K2SqlShared.GetOriginator(async.m_SrcProcInstID);
						user = async.m_DstUser;

						if (K2Server.m_IPCAudit == true)
						{
							K2Sql.CreateIPCAudit((async == null ? 0 : async.m_ID), (async == null ? 0 : async.m_SrcProcInstID), (async == null ? 0 : async.m_SrcEventInstID), DateTime.Now, "SendAsync", "Originator loaded successfully");
						}

					}
					else
					{
						user = async.m_DstUser;
					}
				}
				else if (!string.IsNullOrEmpty(setup.ConnectionParameters[ConnectionSetup.ParamKeys.UserID]) && !string.IsNullOrEmpty(setup.ConnectionParameters[ConnectionSetup.ParamKeys.Password]))
				{
					if (K2Server.m_IPCAudit == true)
					{
						K2Sql.CreateIPCAudit((async == null ? 0 : async.m_ID), (async == null ? 0 : async.m_SrcProcInstID), (async == null ? 0 : async.m_SrcEventInstID), DateTime.Now, "SendAsync", "Connection User is set to the Basic");
					}

					internalConnection = new InternalConnection();
					setup.ConnectionParameters[ConnectionSetup.ParamKeys.Host] = async.m_DstServer;

					if (K2Server.m_IPCAudit == true)
					{
						K2Sql.CreateIPCAudit((async == null ? 0 : async.m_ID), (async == null ? 0 : async.m_SrcProcInstID), (async == null ? 0 : async.m_SrcEventInstID), DateTime.Now, "SendAsync", "Connection Connecting ...");
					}

					internalConnection.Connect(setup.ConnectionParameters);

					if (K2Server.m_IPCAudit == true)
					{
						K2Sql.CreateIPCAudit((async == null ? 0 : async.m_ID), (async == null ? 0 : async.m_SrcProcInstID), (async == null ? 0 : async.m_SrcEventInstID), DateTime.Now, "SendAsync", "Connection Connected successfully");
					}

					order = new User(string.Empty);
					order.Load(internalConnection.Authenticate());
					user = order.FQN;
					order.Dispose();
					order = null;
					connection = internalConnection;
				}

				// If the chosen user is still this server's own account, compared without case,
				// the admin FQN is sent instead.
				if (m_ServerUserFQN.Equals(user, StringComparison.OrdinalIgnoreCase))
				{
					user = K2Server.GetAdminUserFQN().FQN;
				}

				async.m_DstUser = user;

				if (K2Server.m_IPCAudit == true)
				{
					K2Sql.CreateIPCAudit((async == null ? 0 : async.m_ID), (async == null ? 0 : async.m_SrcProcInstID), (async == null ? 0 : async.m_SrcEventInstID), DateTime.Now, "SendAsync", "Connection User Load, User=" + user);
				}

				// Layout read by RecvIPCSync: version byte, function name, the record as written
				// by IPC.Save, then the user. The user is fixed into the message here, so a later
				// change to user by CreateConnection does not alter what is sent.
				archive = new ArchiveX();
				archive.AddVersion((sbyte)19);
				archive.AddString("RecvIPCSync");

				async.Save(archive);

				archive.AddString(user);
				archive.Update();

				if (connection == null)
				{
					if (K2Server.m_IPCAudit == true)
					{
						K2Sql.CreateIPCAudit((async == null ? 0 : async.m_ID), (async == null ? 0 : async.m_SrcProcInstID), (async == null ? 0 : async.m_SrcEventInstID), DateTime.Now, "SendAsync", "Constructing new Connection...");
					}

					// Reached whenever the Basic branch did not open a connection, including the
					// Originator and default cases; a local destination gets an in-process
					// connection.
					connection = CreateConnection(async.m_DstConStr, async.m_DstServer, async.m_DstPort.ToString(), ref user);

					if (K2Server.m_IPCAudit == true)
					{
						K2Sql.CreateIPCAudit((async == null ? 0 : async.m_ID), (async == null ? 0 : async.m_SrcProcInstID), (async == null ? 0 : async.m_SrcEventInstID), DateTime.Now, "SendAsync", "Connection constructed successfully");
					}
				}

				if (K2Server.m_IPCAudit == true)
				{
					K2Sql.CreateIPCAudit((async == null ? 0 : async.m_ID), (async == null ? 0 : async.m_SrcProcInstID), (async == null ? 0 : async.m_SrcEventInstID), DateTime.Now, "SendAsync", "Calling RecvIPCSync function ...");
				}

				data = connection.CallFunction(archive);

				// The reply starts with a success flag; on failure the next string is the remote
				// error text, and on success the next Int32 is the new destination instance id.
				bool success = data.GetBool();

				if (K2Server.m_IPCAudit == true)
				{
					K2Sql.CreateIPCAudit((async == null ? 0 : async.m_ID), (async == null ? 0 : async.m_SrcProcInstID), (async == null ? 0 : async.m_SrcEventInstID), DateTime.Now, "SendAsync", "Call returned from RecvIPCSync, Result=" + success.ToString());
				}

				if (!success)
				{
					K2Server.GetLogger().ThrowLogMessage("K2IPC.Send", 28042, new string[] { data.GetString() });
				}

				async.m_DstProcInstID = data.GetInt32();

				if (K2Server.m_IPCAudit == true)
				{
					K2Sql.CreateIPCAudit((async == null ? 0 : async.m_ID), (async == null ? 0 : async.m_SrcProcInstID), (async == null ? 0 : async.m_SrcEventInstID), DateTime.Now, "SendAsync", "Finishing IPC Send...");
				}

				K2Sql.FinishIPCSend(async);

				if (K2Server.m_IPCAudit == true)
				{
					K2Sql.CreateIPCAudit((async == null ? 0 : async.m_ID), (async == null ? 0 : async.m_SrcProcInstID), (async == null ? 0 : async.m_SrcEventInstID), DateTime.Now, "SendAsync", "IPC Send completed successfully");
				}

				// Wakes the worker if it is idle, so the queue is polled again now.
				Check(DateTime.Now);
			}
		}
		catch (LoggerException e)
		{
			if (K2Server.m_IPCAudit == true)
			{
				K2Sql.CreateIPCAudit((async == null ? 0 : async.m_ID), (async == null ? 0 : async.m_SrcProcInstID), (async == null ? 0 : async.m_SrcEventInstID), DateTime.Now, "SendAsync:Error", e.Message);
			}

			HandleIPCError(async, IPCType.IPCSend, e, true);
			K2Server.GetLogger().LogExceptionMsg(e);
		}
		catch (Exception e)
		{
			if (K2Server.m_IPCAudit == true)
			{
				K2Sql.CreateIPCAudit((async == null ? 0 : async.m_ID), (async == null ? 0 : async.m_SrcProcInstID), (async == null ? 0 : async.m_SrcEventInstID), DateTime.Now, "SendAsync:Error", e.Message);
			}

			HandleIPCError(async, IPCType.IPCSend, e, true);
			K2Server.GetLogger().LogExceptionMsg("K2IPC.Send", 28042, new string[] { e.Message }, e);
		}
		finally
		{
			// Runs on every path, including the one where nothing was opened; the connection is
			// disposed only if its type implements IDisposable.
			if (connection != null)
			{
				IDisposable disposable = connection as IDisposable;

				if (disposable != null)
				{
					disposable.Dispose();
				}
			}

			if (archive != null)
			{
				archive.Dispose();
			}

			if (data != null)
			{
				data.Dispose();
			}
		}
	}
	#endregion SendAsync

	#region ReturnAsync
	/// <summary>
	/// Sends a child's outcome back to the server named in the return record. The call goes to
	/// m_SrcServer and m_SrcPort with an empty connection string, carries the source process and
	/// event ids, the destination instance id and the status byte, and then the return is finished
	/// by m_DstProcInstID. The reply is not read, so only an exception counts as failure, and that
	/// goes to HandleIPCReturnError with retry allowed.
	/// </summary>
	public static void ReturnAsync(object ipc)
	{
		IPCReturn async;
		ArchiveX archive = null;
		IInternalConnection connection = null;
		string user = null;

		async = ipc as IPCReturn;
		archive = null;
		connection = null;

		try
		{
			if (K2Server.m_IPCAudit == true)
			{
				K2Sql.CreateIPCAudit(0, (async == null ? 0 : async.m_SrcProcInstID), async.m_SrcEventInstID, DateTime.Now, "ReturnAsync", "Begin IPC ReturnAsync");
			}

			archive = new ArchiveX();
			archive.AddVersion((sbyte)19);
			archive.AddString("RecvIPCReturn");
			archive.AddInt32(async.m_SrcProcInstID);
			archive.AddInt32(async.m_SrcEventInstID);
			archive.AddInt32(async.m_DstProcInstID);
			archive.AddByte((byte)async.m_Status);
			archive.Update();

			user = null;

			if (K2Server.m_IPCAudit == true)
			{
				K2Sql.CreateIPCAudit(0, (async == null ? 0 : async.m_SrcProcInstID), async.m_SrcEventInstID, DateTime.Now, "ReturnAsync", "Begin Create Connection ...");
			}

			// The value written into user is not read afterwards.
			connection = CreateConnection(string.Empty, async.m_SrcServer, async.m_SrcPort.ToString(), ref user);

			if (K2Server.m_IPCAudit == true)
			{
				K2Sql.CreateIPCAudit(0, (async == null ? 0 : async.m_SrcProcInstID), async.m_SrcEventInstID, DateTime.Now, "ReturnAsync", "Connection created successfully");
			}

			if (K2Server.m_IPCAudit == true)
			{
				K2Sql.CreateIPCAudit(0, (async == null ? 0 : async.m_SrcProcInstID), async.m_SrcEventInstID, DateTime.Now, "ReturnAsync", "Begin call RecvIPCReturn ...");
			}

			connection.CallFunction(archive);

			if (K2Server.m_IPCAudit == true)
			{
				K2Sql.CreateIPCAudit(0, (async == null ? 0 : async.m_SrcProcInstID), async.m_SrcEventInstID, DateTime.Now, "ReturnAsync", "RecvIPCReturn was called succesfully.");
			}

			if (K2Server.m_IPCAudit == true)
			{
				K2Sql.CreateIPCAudit(0, (async == null ? 0 : async.m_SrcProcInstID), async.m_SrcEventInstID, DateTime.Now, "ReturnAsync", "Begin finishing IPC Return ...");
			}

			// Finishing happens only after CallFunction returned without throwing; otherwise the
			// entry stays for HandleIPCReturnError to reschedule.
			K2Sql.FinishIPCReturn(async.m_DstProcInstID);

			if (K2Server.m_IPCAudit == true)
			{
				K2Sql.CreateIPCAudit(0, (async == null ? 0 : async.m_SrcProcInstID), async.m_SrcEventInstID, DateTime.Now, "ReturnAsync", "Finish IPC Return completed successfully");
			}
		}
		catch (LoggerException e)
		{
			if (K2Server.m_IPCAudit == true)
			{
				K2Sql.CreateIPCAudit(0, (async == null ? 0 : async.m_SrcProcInstID), async.m_SrcEventInstID, DateTime.Now, "ReturnAsync:Error", e.Message);
			}

			HandleIPCReturnError(async, e, true);
			K2Server.GetLogger().LogExceptionMsg(e);
		}
		catch (Exception e)
		{
			if (K2Server.m_IPCAudit == true)
			{
				K2Sql.CreateIPCAudit(0, (async == null ? 0 : async.m_SrcProcInstID), async.m_SrcEventInstID, DateTime.Now, "ReturnAsync:Error", e.Message);
			}

			HandleIPCReturnError(async, e, true);
			K2Server.GetLogger().LogExceptionMsg("K2IPC.Return", 28075, new string[] { e.Message }, e);
		}
		finally
		{
			if (archive != null)
			{
				archive.Dispose();
			}

			if (connection != null)
			{
				IDisposable disposable = connection as IDisposable;

				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
		}
	}
	#endregion ReturnAsync

	#region FetchUpgrade
	/// <summary>
	/// Completes the waiting event in the source instance without contacting the destination, then
	/// hands the locked instance to EvlaRix.RunLoadedProcess on the IPC pool. It acts only when the
	/// instance was loaded here (ServerId 0), is Active and still has the event; otherwise the lock
	/// is released and nothing is rescheduled.
	/// </summary>
	public static void FetchUpgrade(object ipc)
	{
		ProcInstLockSession lockedSession = null;
		ProcessInstance process;
		IPC ipcAsync;
		EventInstance eventInst;

		ipcAsync = ipc as IPC;
		lockedSession = null;

		try
		{
			// Get the Procinst
			lockedSession = K2Sql.LoadProcInst(ipcAsync.m_SrcProcInstID);

			// A nonzero ServerId means the instance was not taken here, so the session is disposed
			// without an unlock call.
			if (lockedSession.ServerId == 0)
			{
				process = lockedSession.LockedItem;

				if (process.Status == ProcInstStatus.Active)
				{
					eventInst = process.m_EventInsts.Find(ipcAsync.m_SrcEventInstID);

					if (eventInst != null)
					{
						// Same sequence as FetchAsync and FetchExpire: complete the event, raise
						// its completion, queue the next activity, store the IPC and its id in
						// _IPC and _RemoveIPC, set Running, save, then queue the session.
						eventInst.Complete();

						EventInstanceEvents.EventCompletedEvent(eventInst);

						process.AddNextActivityItem(eventInst.m_Event, eventInst.m_ActInstDest);
						process._IPC = ipcAsync;
						process._RemoveIPC = ipcAsync.m_ID;
						process.SetStatus(ProcInstStatus.Running);
						process.Save();
						K2Server.m_IPCThreadPool.QueueUserWorkItem(new WaitCallback(EvlaRix.RunLoadedProcess), lockedSession);
						// Ownership of the lock passes to RunLoadedProcess; clearing the local
						// keeps the catch blocks from unlocking a session now used by another
						// thread.
						lockedSession = null;
						Check(DateTime.Now);

						return;
					}
				}

				// Reached when the instance is not Active or the event is missing; this path calls
				// Unlock(false), while both catch blocks call Unlock(true).
				if (lockedSession != null)
				{
					lockedSession.Unlock(false);
				}
			}
			else
			{
				lockedSession.Dispose();
				lockedSession = null;
			}
		}
		catch (LoggerException e)
		{
			if (lockedSession != null)
			{
				lockedSession.Unlock(true);
			}

			// Reported as IPCFetch, so the retry is queued under the fetch type, where IPCThread
			// reads the FetchUpgrade status again.
			HandleIPCError(ipcAsync, IPCType.IPCFetch, e, true);
			K2Server.GetLogger().LogExceptionMsg(e);
		}
		catch (Exception e)
		{
			if (lockedSession != null)
			{
				lockedSession.Unlock(true);
			}

			HandleIPCError(ipcAsync, IPCType.IPCFetch, e, true);
			K2Server.GetLogger().LogExceptionMsg("K2IPC.FetchUpgrade", 28077, new string[] { e.Message }, e);
		}
	}
	#endregion FetchUpgrade

	#region FetchAsync
	/// <summary>
	/// Collects a child's result for a record in Fetch status. For a synchronous record it first
	/// locks the source instance and checks that it and the waiting event can still take the
	/// result, then calls RecvIPCFetch on the destination, copies the returned fields into the
	/// source instance, completes the event and queues the instance to run. For an asynchronous
	/// record the reply's fields are not used, and removal is started.
	/// </summary>
	public static void FetchAsync(object ipc)
	{
		IPC ipcAsync;
		ProcessInstance process;
		EventInstance eventInst = null;
		ArchiveX archiveReturn = null;
		IPCReturn ipcReturn = null;
		IPCField fieldSrc;
		IPCField fieldNew;
		ArchiveX archive;
		string user;
		bool success;
		IInternalConnection connection = null;
		ProcInstLockSession session = null;
		// IF it returns an error and the process can be aborted, we and the caller should not be blamed
		bool blame = true;

		ipcAsync = ipc as IPC;
		process = null;
		archive = null;
		session = null;
		connection = null;

		try
		{
			if (K2Server.m_IPCAudit == true)
			{
				K2Sql.CreateIPCAudit((ipcAsync == null ? 0 : ipcAsync.m_ID), (ipcAsync == null ? 0 : ipcAsync.m_SrcProcInstID), (ipcAsync == null ? 0 : ipcAsync.m_SrcEventInstID), DateTime.Now, "FetchAsync", "Begin IPC FetchAsync, Sync=" + ipcAsync.m_DstSync.ToString());
			}

			// Asynchronous records skip the load, so process and eventInst stay null; the field
			// transfer below runs only for synchronous records.
			if (ipcAsync.m_DstSync == true)
			{
				if (K2Server.m_IPCAudit == true)
				{
					K2Sql.CreateIPCAudit((ipcAsync == null ? 0 : ipcAsync.m_ID), (ipcAsync == null ? 0 : ipcAsync.m_SrcProcInstID), (ipcAsync == null ? 0 : ipcAsync.m_SrcEventInstID), DateTime.Now, "FetchAsync", "Begin Loading ProcInst ...");
				}

				session = K2Sql.LoadProcInst(ipcAsync.m_SrcProcInstID);

				// A ServerId below zero means the instance was not found, so the link is moved to
				// removal instead of being retried.
				if (session.ServerId < 0)
				{
					if (K2Server.m_IPCAudit == true)
					{
						K2Sql.CreateIPCAudit((ipcAsync == null ? 0 : ipcAsync.m_ID), (ipcAsync == null ? 0 : ipcAsync.m_SrcProcInstID), (ipcAsync == null ? 0 : ipcAsync.m_SrcEventInstID), DateTime.Now, "FetchAsync", "Completed Loading ProcInst, ProcInst was not found");
					}

					K2Server.GetLogger().LogErrorMessage("K2IPC.Fetch", string.Format("Process Instance {0} not found while executing {1}", ipcAsync.m_SrcProcInstID.ToString(), "K2IPC.Fetch"));
					K2Sql.StartIPCRemove(ipcAsync.m_ID);
					Check(DateTime.Now);

					session.Dispose();
					session = null;
					return;
				}
				else if (session.ServerId != 0)
				{
					if (K2Server.m_IPCAudit == true)
					{
						K2Sql.CreateIPCAudit((ipcAsync == null ? 0 : ipcAsync.m_ID), (ipcAsync == null ? 0 : ipcAsync.m_SrcProcInstID), (ipcAsync == null ? 0 : ipcAsync.m_SrcEventInstID), DateTime.Now, "FetchAsync", "Completed Loading ProcInst, ProcInst was locked to another server, ServerId=" + session.ServerId);
					}

					DateTime retryTime = DateTime.Now.AddSeconds(10);
					K2Sql.SaveIPCAsyncRetries(ipcAsync.m_ID, IPCType.IPCFetch, retryTime, ipcAsync.m_Retries);

					session.Dispose();
					session = null;
					return;
				}
				else
				{
					process = session.LockedItem;

					if (K2Server.m_IPCAudit == true)
					{
						K2Sql.CreateIPCAudit((ipcAsync == null ? 0 : ipcAsync.m_ID), (ipcAsync == null ? 0 : ipcAsync.m_SrcProcInstID), (ipcAsync == null ? 0 : ipcAsync.m_SrcEventInstID), DateTime.Now, "FetchAsync", "Completed Loading ProcInst, ProcInst succesfully loaded, Locked=" + session.IsLocked.ToString() + ", Status=" + process.Status.ToString());
					}

					// These conditions end the link: a completed, terminated or deleted instance,
					// or an event that is missing or not Active, is logged, removal is started and
					// the method returns with no retry.
					try
					{
						if (process.Status == ProcInstStatus.Completed)
						{
							throw new Exception(Global.m_RM.GetString("PICompleted"));
						}
						else if (process.Status == ProcInstStatus.Terminated)
						{
							throw new Exception(Global.m_RM.GetString("PITerminated"));
						}
						else if (process.Status == ProcInstStatus.Deleted)
						{
							throw new Exception(Global.m_RM.GetString("PIDeleted"));
						}
						else
						{
							if (K2Server.m_IPCAudit == true)
							{
								K2Sql.CreateIPCAudit((ipcAsync == null ? 0 : ipcAsync.m_ID), (ipcAsync == null ? 0 : ipcAsync.m_SrcProcInstID), (ipcAsync == null ? 0 : ipcAsync.m_SrcEventInstID), DateTime.Now, "FetchAsync", "Finding event instance to complete ...");
							}

							eventInst = process.m_EventInsts.Find(ipcAsync.m_SrcEventInstID);

							if (eventInst == null)
							{
								throw new Exception(Global.m_RM.GetString("EventNotFound"));
							}
							else if (eventInst.Status != EventInstStatus.Active)
							{
								throw new Exception(Global.m_RM.GetString("EventNotActive"));
							}

							if (K2Server.m_IPCAudit == true)
							{
								K2Sql.CreateIPCAudit((ipcAsync == null ? 0 : ipcAsync.m_ID), (ipcAsync == null ? 0 : ipcAsync.m_SrcProcInstID), (ipcAsync == null ? 0 : ipcAsync.m_SrcEventInstID), DateTime.Now, "FetchAsync", "Event instance located succsfullt");
							}
						}
					}
					catch(Exception f)
					{
						K2Server.GetLogger().LogExceptionMsg("K2IPC.Fetch", 28077, new string[] { f.Message }, f);
						K2Sql.StartIPCRemove(ipcAsync.m_ID);

						if (session != null)
						{
							session.Unlock(true);
							session = null;
						}

						Check(DateTime.Now);

						return;
					}

					// Error and Stopped are thrown outside the inner try, so they reach the outer
					// catch with blame still true and are retried through HandleIPCError.
					if (process.Status == ProcInstStatus.Error)
					{
						throw new Exception(Global.m_RM.GetString("PIError"));
					}
					else if (process.Status == ProcInstStatus.Stopped)
					{
						throw new Exception(Global.m_RM.GetString("PIStopped"));
					}
				}
			}

			///////////////////////////////////////////////////////////////////////
			/// SEND RECVIPCFETCH
			///////////////////////////////////////////////////////////////////////
			archive = new ArchiveX();
			// RecvIPCFetch takes only the destination instance id after the version and name.
			archive.AddVersion((sbyte)19);
			archive.AddString("RecvIPCFetch");
			archive.AddInt32(ipcAsync.m_DstProcInstID);
			archive.Update();

			if (K2Server.m_IPCAudit == true)
			{
				K2Sql.CreateIPCAudit((ipcAsync == null ? 0 : ipcAsync.m_ID), (ipcAsync == null ? 0 : ipcAsync.m_SrcProcInstID), (ipcAsync == null ? 0 : ipcAsync.m_SrcEventInstID), DateTime.Now, "FetchAsync", "Begin creating connection to fetch the return data...");
			}

			string Port = ipcAsync.m_DstPort.ToString();
			user = null;

			// user receives the authenticated FQN for a remote destination but is not read
			// afterwards.
			connection = CreateConnection(ipcAsync.m_DstConStr, ipcAsync.m_DstServer, Port, ref user);

			if (K2Server.m_IPCAudit == true)
			{
				K2Sql.CreateIPCAudit((ipcAsync == null ? 0 : ipcAsync.m_ID), (ipcAsync == null ? 0 : ipcAsync.m_SrcProcInstID), (ipcAsync == null ? 0 : ipcAsync.m_SrcEventInstID), DateTime.Now, "FetchAsync", "Connection created successfuly to fetch the return data");
			}

			if (K2Server.m_IPCAudit == true)
			{
				K2Sql.CreateIPCAudit((ipcAsync == null ? 0 : ipcAsync.m_ID), (ipcAsync == null ? 0 : ipcAsync.m_SrcProcInstID), (ipcAsync == null ? 0 : ipcAsync.m_SrcEventInstID), DateTime.Now, "FetchAsync", "Begin call RecvIPCFetch to fetch the return data ...");
			}

			archiveReturn = connection.CallFunction(archive);

			success = archiveReturn.GetBool();

			if (K2Server.m_IPCAudit == true)
			{
				K2Sql.CreateIPCAudit((ipcAsync == null ? 0 : ipcAsync.m_ID), (ipcAsync == null ? 0 : ipcAsync.m_SrcProcInstID), (ipcAsync == null ? 0 : ipcAsync.m_SrcEventInstID), DateTime.Now, "FetchAsync", "Completed call RecvIPCFetch to fetch the return data, Sucess=" + success.ToString());
			}

			if (success == false)
			{
				// For a synchronous record a failed fetch clears blame before throwing, so
				// HandleIPCError writes the error at once with no retry. For an asynchronous one
				// nothing is thrown and removal starts below.
				if (ipcAsync.m_DstSync == true)
				{
					blame = false;

					if (K2Server.m_IPCAudit == true)
					{
						K2Sql.CreateIPCAudit((ipcAsync == null ? 0 : ipcAsync.m_ID), (ipcAsync == null ? 0 : ipcAsync.m_SrcProcInstID), (ipcAsync == null ? 0 : ipcAsync.m_SrcEventInstID), DateTime.Now, "FetchAsync", "Failed to load return data, retry = false");
					}

					K2Server.GetLogger().ThrowLogMessage("K2IPC.Fetch", 28077, new string[] { archiveReturn.GetString() });
				}
			}
			else
			{
				if (ipcAsync.m_DstSync == true)
				{
					// Returned fields are read into a fresh IPCReturn only to use its m_InFields
					// loader on the reply.
					ipcReturn = new IPCReturn();
					ipcReturn.m_InFields.Load(archiveReturn);

					if (K2Server.m_IPCAudit == true)
					{
						K2Sql.CreateIPCAudit((ipcAsync == null ? 0 : ipcAsync.m_ID), (ipcAsync == null ? 0 : ipcAsync.m_SrcProcInstID), (ipcAsync == null ? 0 : ipcAsync.m_SrcEventInstID), DateTime.Now, "FetchAsync", "Loaded the return data and begin transfer...");
					}

					process.SetAuditInfo("K2Server", "Finish IPC");
					ipcAsync.m_InFields = new IPCFields();

					// Each returned field is written by its m_Src name into process data, process
					// XML, or the destination activity's data or XML; XML values go through
					// Convert.ToString, which turns null into an empty string. A field with any
					// other bind type is not written but is still copied into m_InFields, which
					// was rebuilt empty just above.
					foreach (IPCField field in ipcReturn.m_InFields)
					{
						fieldSrc = field;

						switch (fieldSrc.m_BindType)
						{
							case IPCBindType.ProcData:
								process.DataFields[fieldSrc.m_Src].Value = fieldSrc.m_Value;
								break;

							case IPCBindType.ProcXml:
								process.XmlFields[fieldSrc.m_Src].Value = Convert.ToString(fieldSrc.m_Value);
								break;

							case IPCBindType.ActData:
								eventInst.m_ActInstDest.DataFields[fieldSrc.m_Src].Value = fieldSrc.m_Value;
								break;

							case IPCBindType.ActXml:
								eventInst.m_ActInstDest.XmlFields[fieldSrc.m_Src].Value = Convert.ToString(fieldSrc.m_Value);
								break;
						}

						fieldNew = new IPCField();
						fieldNew.m_Src = fieldSrc.m_Src;
						fieldNew.m_Dst = fieldSrc.m_Dst;
						fieldNew.m_Type = fieldSrc.m_Type;
						fieldNew.m_Value = fieldSrc.m_Value;
						fieldNew.m_BindType = fieldSrc.m_BindType;
						ipcAsync.m_InFields.Add(fieldNew);
					}
					if (K2Server.m_IPCAudit == true)
					{
						K2Sql.CreateIPCAudit((ipcAsync == null ? 0 : ipcAsync.m_ID), (ipcAsync == null ? 0 : ipcAsync.m_SrcProcInstID), (ipcAsync == null ? 0 : ipcAsync.m_SrcEventInstID), DateTime.Now, "FetchAsync", "Return data transfer completed. Begin completing event instance ...");
					}

					// Same completion sequence as FetchUpgrade; the session goes to
					// RunLoadedProcess and the local is cleared so the catch blocks do not unlock
					// it.
					eventInst.Complete();

					if (K2Server.m_IPCAudit == true)
					{
						K2Sql.CreateIPCAudit((ipcAsync == null ? 0 : ipcAsync.m_ID), (ipcAsync == null ? 0 : ipcAsync.m_SrcProcInstID), (ipcAsync == null ? 0 : ipcAsync.m_SrcEventInstID), DateTime.Now, "FetchAsync", "Event Instance completed successfully.");
					}

					EventInstanceEvents.EventCompletedEvent(eventInst);

					if (K2Server.m_IPCAudit == true)
					{
						K2Sql.CreateIPCAudit((ipcAsync == null ? 0 : ipcAsync.m_ID), (ipcAsync == null ? 0 : ipcAsync.m_SrcProcInstID), (ipcAsync == null ? 0 : ipcAsync.m_SrcEventInstID), DateTime.Now, "FetchAsync", "Raise EventCompleted event.");
					}

					process.AddNextActivityItem(eventInst.m_Event, eventInst.m_ActInstDest);
					process._IPC = ipcAsync;
					process._RemoveIPC = ipcAsync.m_ID;
					process.SetStatus(ProcInstStatus.Running);

					if (K2Server.m_IPCAudit == true)
					{
						K2Sql.CreateIPCAudit((ipcAsync == null ? 0 : ipcAsync.m_ID), (ipcAsync == null ? 0 : ipcAsync.m_SrcProcInstID), (ipcAsync == null ? 0 : ipcAsync.m_SrcEventInstID), DateTime.Now, "FetchAsync", "Set procinst status to running and begin ProcInstSave ...");
					}

					process.Save();

					if (K2Server.m_IPCAudit == true)
					{
						K2Sql.CreateIPCAudit((ipcAsync == null ? 0 : ipcAsync.m_ID), (ipcAsync == null ? 0 : ipcAsync.m_SrcProcInstID), (ipcAsync == null ? 0 : ipcAsync.m_SrcEventInstID), DateTime.Now, "FetchAsync", "ProcInst Saved successfully, Begin queue Procinst on thread ...");
					}

					K2Server.m_IPCThreadPool.QueueUserWorkItem(new WaitCallback(EvlaRix.RunLoadedProcess), session);
					session = null;

					if (K2Server.m_IPCAudit == true)
					{
						K2Sql.CreateIPCAudit((ipcAsync == null ? 0 : ipcAsync.m_ID), (ipcAsync == null ? 0 : ipcAsync.m_SrcProcInstID), (ipcAsync == null ? 0 : ipcAsync.m_SrcEventInstID), DateTime.Now, "FetchAsync", "ProcInst queued successfully");
					}
				}
			}

			// A successful synchronous fetch does not start removal here; its id is left in
			// _RemoveIPC on the queued instance. An asynchronous record reaching this point starts
			// removal whatever the result.
			if ((success == false) || (ipcAsync.m_DstSync == false))
			{
				if (K2Server.m_IPCAudit == true)
				{
					K2Sql.CreateIPCAudit((ipcAsync == null ? 0 : ipcAsync.m_ID), (ipcAsync == null ? 0 : ipcAsync.m_SrcProcInstID), (ipcAsync == null ? 0 : ipcAsync.m_SrcEventInstID), DateTime.Now, "FetchAsync", "Begin StartRemove, Sync = " + ipcAsync.m_DstSync.ToString() + ", Success=" + success.ToString());
				}

				K2Sql.StartIPCRemove(ipcAsync.m_ID);

				if (K2Server.m_IPCAudit == true)
				{
					K2Sql.CreateIPCAudit((ipcAsync == null ? 0 : ipcAsync.m_ID), (ipcAsync == null ? 0 : ipcAsync.m_SrcProcInstID), (ipcAsync == null ? 0 : ipcAsync.m_SrcEventInstID), DateTime.Now, "FetchAsync", "Completed StartRemove, calling Check");
				}
			}

			Check(DateTime.Now);

			if (K2Server.m_IPCAudit == true)
			{
				K2Sql.CreateIPCAudit((ipcAsync == null ? 0 : ipcAsync.m_ID), (ipcAsync == null ? 0 : ipcAsync.m_SrcProcInstID), (ipcAsync == null ? 0 : ipcAsync.m_SrcEventInstID), DateTime.Now, "FetchAsync", "Check compeleted, IPCFetch Completed succesfully.");
			}
		}
		catch (LoggerException e)
		{
			if (K2Server.m_IPCAudit == true)
			{
				K2Sql.CreateIPCAudit((ipcAsync == null ? 0 : ipcAsync.m_ID), (ipcAsync == null ? 0 : ipcAsync.m_SrcProcInstID), (ipcAsync == null ? 0 : ipcAsync.m_SrcEventInstID), DateTime.Now, "FetchAsync:Error", e.Message);
			}

			// Only a session still held by this method is unlocked; after the hand-off it is null.
			if (session != null)
			{
				session.Unlock(true);
			}

			HandleIPCError(ipcAsync, IPCType.IPCFetch, e, blame);
			K2Server.GetLogger().LogExceptionMsg(e);
		}
		catch (Exception e)
		{
			if (K2Server.m_IPCAudit == true)
			{
				K2Sql.CreateIPCAudit((ipcAsync == null ? 0 : ipcAsync.m_ID), (ipcAsync == null ? 0 : ipcAsync.m_SrcProcInstID), (ipcAsync == null ? 0 : ipcAsync.m_SrcEventInstID), DateTime.Now, "FetchAsync:Error", e.Message);
			}

			if (session != null)
			{
				session.Unlock(true);
			}

			HandleIPCError(ipcAsync, IPCType.IPCFetch, e, blame);
			K2Server.GetLogger().LogExceptionMsg("K2IPC.Fetch", 28077, new string[] { e.Message }, e);
		}
		finally
		{
			if (connection != null)
			{
				IDisposable disposable = connection as IDisposable;

				if (disposable != null)
				{
					disposable.Dispose();
				}
			}

			if (archive != null)
			{
				archive.Dispose();
			}

			if (archiveReturn != null)
			{
				archiveReturn.Dispose();
			}
		}
	}
	#endregion FetchAsync

	#region RemoveAsync
	/// <summary>
	/// Asks the destination, through RecvIPCReturnRemove with the destination instance id, to drop
	/// the IPC return data, then deletes the IPC record. When the destination reports failure for a
	/// synchronous record, blame is cleared and the error written without retry; for an
	/// asynchronous record the failure is passed over and the record is still removed.
	/// </summary>
	public static void RemoveAsync(object ipc)
	{
		IPC ipcAsync;
		ArchiveX archive;
		ArchiveX data;
		IInternalConnection connection;
		// IF it returns an error and the process can be aborted, we and the caller should not be blamed
		bool blame = true;

		ipcAsync = ipc as IPC;
		archive = null;
		data = null;

		if (K2Server.m_IPCAudit == true)
		{
			K2Sql.CreateIPCAudit((ipcAsync == null ? 0 : ipcAsync.m_ID), (ipcAsync == null ? 0 : ipcAsync.m_SrcProcInstID), (ipcAsync == null ? 0 : ipcAsync.m_SrcEventInstID), DateTime.Now, "RemoveAsync", "Begin IPC RemoveAsync...");
		}

		connection = null;

		try
		{
			string user = null;

			if (K2Server.m_IPCAudit == true)
			{
				K2Sql.CreateIPCAudit((ipcAsync == null ? 0 : ipcAsync.m_ID), (ipcAsync == null ? 0 : ipcAsync.m_SrcProcInstID), (ipcAsync == null ? 0 : ipcAsync.m_SrcEventInstID), DateTime.Now, "RemoveAsync", "Begin creating connection to remove the IPC return data...");
			}

			connection = CreateConnection(ipcAsync.m_DstConStr, ipcAsync.m_DstServer, ipcAsync.m_DstPort.ToString(), ref user);

			if (K2Server.m_IPCAudit == true)
			{
				K2Sql.CreateIPCAudit((ipcAsync == null ? 0 : ipcAsync.m_ID), (ipcAsync == null ? 0 : ipcAsync.m_SrcProcInstID), (ipcAsync == null ? 0 : ipcAsync.m_SrcEventInstID), DateTime.Now, "RemoveAsync", "Compelted creating connection to remove the IPC return data");
			}

			archive = new ArchiveX();
			// This message starts with the function name, with no version byte before it.
			archive.AddString("RecvIPCReturnRemove");
			archive.AddInt32(ipcAsync.m_DstProcInstID);
			archive.Update();
			if (K2Server.m_IPCAudit == true)
			{
				K2Sql.CreateIPCAudit((ipcAsync == null ? 0 : ipcAsync.m_ID), (ipcAsync == null ? 0 : ipcAsync.m_SrcProcInstID), (ipcAsync == null ? 0 : ipcAsync.m_SrcEventInstID), DateTime.Now, "RemoveAsync", "Begin call RecvIPCReturnRemove to remove the IPC return data ...");
			}

			data = connection.CallFunction(archive);
			bool result = data.GetBool();

			if (K2Server.m_IPCAudit == true)
			{
				K2Sql.CreateIPCAudit((ipcAsync == null ? 0 : ipcAsync.m_ID), (ipcAsync == null ? 0 : ipcAsync.m_SrcProcInstID), (ipcAsync == null ? 0 : ipcAsync.m_SrcEventInstID), DateTime.Now, "RemoveAsync", "Completed call RecvIPCReturnRemove to remove the IPC return data, Success=" + result.ToString());
			}


			if (result == false)
			{
				if (ipcAsync.m_DstSync == true)
				{
					blame = false;

					if (K2Server.m_IPCAudit == true)
					{
						K2Sql.CreateIPCAudit((ipcAsync == null ? 0 : ipcAsync.m_ID), (ipcAsync == null ? 0 : ipcAsync.m_SrcProcInstID), (ipcAsync == null ? 0 : ipcAsync.m_SrcEventInstID), DateTime.Now, "RemoveAsync", "Failed to remove IPC return data, retry = false");
					}

					K2Server.GetLogger().ThrowLogMessage("K2IPC.Remove", 28078, new string[] { data.GetString() });
				}
			}

			if (K2Server.m_IPCAudit == true)
			{
				K2Sql.CreateIPCAudit((ipcAsync == null ? 0 : ipcAsync.m_ID), (ipcAsync == null ? 0 : ipcAsync.m_SrcProcInstID), (ipcAsync == null ? 0 : ipcAsync.m_SrcEventInstID), DateTime.Now, "RemoveAsync", "Begin RemoveIPC ...");
			}
			// Reached only when the remote call did not throw; a failure earlier leaves the record
			// for HandleIPCError to reschedule under IPCRemove.
			K2Sql.RemoveIPC(ipcAsync.m_ID);

			if (K2Server.m_IPCAudit == true)
			{
				K2Sql.CreateIPCAudit((ipcAsync == null ? 0 : ipcAsync.m_ID), (ipcAsync == null ? 0 : ipcAsync.m_SrcProcInstID), (ipcAsync == null ? 0 : ipcAsync.m_SrcEventInstID), DateTime.Now, "RemoveAsync", "Completed RemoveIPC.");
			}
		}
		catch (LoggerException e)
		{
			if (K2Server.m_IPCAudit == true)
			{
				K2Sql.CreateIPCAudit((ipcAsync == null ? 0 : ipcAsync.m_ID), (ipcAsync == null ? 0 : ipcAsync.m_SrcProcInstID), (ipcAsync == null ? 0 : ipcAsync.m_SrcEventInstID), DateTime.Now, "RemoveAsync:Error", e.Message);
			}

			HandleIPCError(ipcAsync, IPCType.IPCRemove, e, blame);
			K2Server.GetLogger().LogExceptionMsg(e);
		}
		catch (Exception e)
		{
			if (K2Server.m_IPCAudit == true)
			{
				K2Sql.CreateIPCAudit((ipcAsync == null ? 0 : ipcAsync.m_ID), (ipcAsync == null ? 0 : ipcAsync.m_SrcProcInstID), (ipcAsync == null ? 0 : ipcAsync.m_SrcEventInstID), DateTime.Now, "RemoveAsync:Error", e.Message);
			}

			HandleIPCError(ipcAsync, IPCType.IPCRemove, e, blame);
			K2Server.GetLogger().LogExceptionMsg("K2IPC.Remove", 28078, new string[] { e.Message }, e);
		}
		finally
		{
			if (connection != null)
			{
				IDisposable disposable = connection as IDisposable;

				if (disposable != null)
				{
					disposable.Dispose();
				}
			}

			if (archive != null)
			{
				archive.Dispose();
			}

			if (data != null)
			{
				data.Dispose();
			}
		}
	}
	#endregion RemoveAsync

	#region FetchExpire
	/// <summary>
	/// Handles a record in FetchExpire status. For a synchronous record it locks the source
	/// instance: if another server holds it, the record is forwarded there through
	/// K2Cluster.ForwardDBMessage; if it is held here and m_IPCExpireOnDelete is set, the waiting
	/// event is expired and the instance queued to run. Every path that does not return early moves
	/// the record on to terminate when it has a TerminateOption, or to removal otherwise.
	/// </summary>
	public static void FetchExpire(object ipc)
	{
		IPC ipcAsync;
		ProcInstLockSession session = null;
		ProcessInstance process;
		EventInstance eventInst = null;
		ArchiveX data = null;

		ipcAsync = ipc as IPC;
		session = null;

		try
		{
			if (ipcAsync.m_DstSync == true)
			{
				session = K2Sql.LoadProcInst(ipcAsync.m_SrcProcInstID);

				// A missing instance is not an error here; the session is dropped and the record
				// still moves on to terminate or removal below.
				if (session.ServerId < 0)
				{
					session.Dispose();
					session = null;
				}
				else if (session.ServerId > 0)
				{
					// Forwarded message: version byte, a fixed Int32, then the record as written
					// by IPC.Save, sent to the server holding the lock. No terminate or removal is
					// started on this server in that case.
					data = new ArchiveX();
					data.AddVersion((sbyte)19);
					data.AddInt32(10);
					ipcAsync.Save(data);
					data.Update();
					K2Cluster.ForwardDBMessage(session.ServerId, data);

					session.Dispose();
					session = null;

					return;
				}
				else
				{
					process = session.LockedItem;

					// The DstSync test repeats the outer one, so m_IPCExpireOnDelete is the
					// deciding switch; with it off, the source event is left untouched and the
					// lock released.
					if ((ipcAsync.m_DstSync == true) && (K2Server.m_IPCExpireOnDelete == true))
					{
						if (process.Status == ProcInstStatus.Error)
						{
							// An instance in Error is retried later through HandleIPCError instead
							// of being expired now.
							throw new Exception(Global.m_RM.GetString("PIError"));
						}

						eventInst = process.m_EventInsts.Find(ipcAsync.m_SrcEventInstID);

						if (eventInst != null)
						{
							// Set the EventInstance Expired
							eventInst.Expire();

							// Completion is raised for the expired event too, then the same
							// hand-off sequence as FetchAsync follows.
							EventInstanceEvents.EventCompletedEvent(eventInst);

							// Update the Dest ProcessInstance NextActivity items array based on the event instance
							process.AddNextActivityItem(eventInst.m_Event, eventInst.m_ActInstDest);

							// Set the Dest ProcessInstance IPC info
							process._IPC = ipcAsync;
							process._RemoveIPC = ipcAsync.m_ID;

							// Set the Dest ProcessInstance Status
							process.SetStatus(ProcInstStatus.Running);

							process.Save();

							K2Server.m_IPCThreadPool.QueueUserWorkItem(new WaitCallback(EvlaRix.RunLoadedProcess), session);
							session = null;
							Check(DateTime.Now);
							return;
						}
					}

					if (session != null)
					{
						session.Unlock(false);
						session = null;
					}
				}
			}

			// Reached for an asynchronous record, a missing instance, expire-on-delete off, or a
			// missing event.
			if (ipcAsync.TerminateOption != IPCTerminateOption.None)
			{
				K2Sql.StartIPCTerminate(ipcAsync.m_ID);
			}
			else
			{
				K2Sql.StartIPCRemove(ipcAsync.m_ID);
			}

			Check(DateTime.Now);
		}
		catch (LoggerException e)
		{
			if (session != null)
			{
				session.Unlock(true);
			}

			HandleIPCError(ipcAsync, IPCType.IPCFetch, e, true);
			K2Server.GetLogger().LogExceptionMsg(e);
		}
		catch (Exception e)
		{
			if (session != null)
			{
				session.Unlock(true);
			}

			HandleIPCError(ipcAsync, IPCType.IPCFetch, e, true);
			K2Server.GetLogger().LogExceptionMsg("K2IPC.FetchExpire", 28077, new string[] { e.Message }, e);
		}
	}
	#endregion FetchExpire

	#region ExecuteTerminateOptionAsync
	/// <summary>
	/// Applies the record's TerminateOption to the destination instance, then starts removal.
	/// Terminate calls TerminateProcessInstance with the destination id and a reason naming the
	/// source instance; Delete calls RemoveProcessInstance with the destination id and false. With
	/// option None no connection is made and removal starts at once.
	/// </summary>
	public static void ExecuteTerminateOptionAsync(object ipc)
	{
		IPC ipcAsync;
		ArchiveX archiveSend;
		ArchiveX data;
		IInternalConnection connection;
		// IF it returns an error and the process can be aborted, we and the caller should not be blamed
		bool blame;

		ipcAsync = ipc as IPC;
		// The reverse of the other handlers: a synchronous record writes the error without retry,
		// while an asynchronous one is retried up to m_IPCRetryCount.
		blame = (ipcAsync.m_DstSync == false);
		archiveSend = null;
		data = null;

		if (K2Server.m_IPCAudit == true)
		{
			K2Sql.CreateIPCAudit((ipcAsync == null ? 0 : ipcAsync.m_ID), (ipcAsync == null ? 0 : ipcAsync.m_SrcProcInstID), (ipcAsync == null ? 0 : ipcAsync.m_SrcEventInstID), DateTime.Now, "ExecuteTerminateOptionAsync", "Begin IPC Execute TerminateOption (" + ipcAsync.TerminateOption + ").");
		}

		connection = null;

		try
		{
			if (ipcAsync.TerminateOption != IPCTerminateOption.None)
			{
				string user = null;

				if (K2Server.m_IPCAudit == true)
				{
					K2Sql.CreateIPCAudit((ipcAsync == null ? 0 : ipcAsync.m_ID), (ipcAsync == null ? 0 : ipcAsync.m_SrcProcInstID), (ipcAsync == null ? 0 : ipcAsync.m_SrcEventInstID), DateTime.Now, "ExecuteTerminateOptionAsync", "Begin creating connection to execute the Destination Process Instance TerminateOption.");
				}

				connection = CreateConnection(ipcAsync.m_DstConStr, ipcAsync.m_DstServer, ipcAsync.m_DstPort.ToString(), ref user);

				if (K2Server.m_IPCAudit == true)
				{
					K2Sql.CreateIPCAudit((ipcAsync == null ? 0 : ipcAsync.m_ID), (ipcAsync == null ? 0 : ipcAsync.m_SrcProcInstID), (ipcAsync == null ? 0 : ipcAsync.m_SrcEventInstID), DateTime.Now, "ExecuteTerminateOptionAsync", "Finish creating connection to execute the Destination Process Instance TerminateOption.");
				}

				archiveSend = new ArchiveX();
				string methodName = string.Empty;

				if (ipcAsync.TerminateOption == IPCTerminateOption.Terminate)
				{
					methodName = "TerminateProcessInstance";

					archiveSend.AddString(methodName);
					archiveSend.AddInt32(ipcAsync.m_DstProcInstID);
					archiveSend.AddString("Terminated by Process Instance " + ipcAsync.m_SrcProcInstID);
					archiveSend.Update();
				}
				else if (ipcAsync.TerminateOption == IPCTerminateOption.Delete)
				{
					methodName = "RemoveProcessInstance";

					archiveSend.AddString(methodName);
					archiveSend.AddInt32(ipcAsync.m_DstProcInstID);
					archiveSend.AddBool(false);
					archiveSend.Update();
				}

				if (K2Server.m_IPCAudit == true)
				{
					K2Sql.CreateIPCAudit((ipcAsync == null ? 0 : ipcAsync.m_ID), (ipcAsync == null ? 0 : ipcAsync.m_SrcProcInstID), (ipcAsync == null ? 0 : ipcAsync.m_SrcEventInstID), DateTime.Now, "ExecuteTerminateOptionAsync", "Begin call "+ methodName + " invoked by the TerminateOption (" + ipcAsync.TerminateOption + ")");
				}

				// The reply is kept only for disposal; an exception is the only failure signal
				// here.
				data = connection.CallFunction(archiveSend);

				if (K2Server.m_IPCAudit == true)
				{
					K2Sql.CreateIPCAudit((ipcAsync == null ? 0 : ipcAsync.m_ID), (ipcAsync == null ? 0 : ipcAsync.m_SrcProcInstID), (ipcAsync == null ? 0 : ipcAsync.m_SrcEventInstID), DateTime.Now, "ExecuteTerminateOptionAsync", "Completed call " + methodName + " invoked by the TerminateOption (" + ipcAsync.TerminateOption + ")");
				}
			}

			// Removal starts only after the remote call returned, so a failed terminate or delete
			// leaves the record for a retry or an error row.
			K2Sql.StartIPCRemove(ipcAsync.m_ID);

			Check(DateTime.Now);
		}
		catch (LoggerException e)
		{
			if (K2Server.m_IPCAudit == true)
			{
				K2Sql.CreateIPCAudit((ipcAsync == null ? 0 : ipcAsync.m_ID), (ipcAsync == null ? 0 : ipcAsync.m_SrcProcInstID), (ipcAsync == null ? 0 : ipcAsync.m_SrcEventInstID), DateTime.Now, "ExecuteTerminateOptionAsync:Error", e.Message);
			}

			HandleIPCError(ipcAsync, IPCType.IPCRemove, e, blame);
			K2Server.GetLogger().LogExceptionMsg(e);
		}
		catch (Exception e)
		{
			if (K2Server.m_IPCAudit == true)
			{
				K2Sql.CreateIPCAudit((ipcAsync == null ? 0 : ipcAsync.m_ID), (ipcAsync == null ? 0 : ipcAsync.m_SrcProcInstID), (ipcAsync == null ? 0 : ipcAsync.m_SrcEventInstID), DateTime.Now, "ExecuteTerminateOptionAsync:Error", e.Message);
			}

			HandleIPCError(ipcAsync, IPCType.IPCRemove, e, blame);
			K2Server.GetLogger().LogExceptionMsg("K2IPC.ExecuteTerminateOptionAsync", 28085, new string[] { ipcAsync.m_SrcProcInstID.ToString(), e.Message }, e);
		}
		finally
		{
			if (connection != null)
			{
				IDisposable disposable = connection as IDisposable;

				if (disposable != null)
				{
					disposable.Dispose();
				}
			}

			if (archiveSend != null)
			{
				archiveSend.Dispose();
			}

			if (data != null)
			{
				data.Dispose();
			}
		}
	}
	#endregion ExecuteTerminateOptionAsync

	#region IsServerNameLocal
	/// <summary>
	/// Decides whether a server name means this server and returns the name to connect to. The name
	/// is trimmed, with null taken as empty, and compared without case against empty, the machine
	/// name, the Local parameter key, "localhost" and the NLB name. A match sets isLocalIPC and
	/// returns the NLB name in a cluster or else the machine name; any other name is returned
	/// trimmed with its case kept. Example: " LocalHost " outside a cluster returns the machine
	/// name; " Srv2 " returns "Srv2".
	/// </summary>
	public static string IsServerNameLocal(string serverName, ref bool isLocalIPC)
	{
		string sName = null;
		isLocalIPC = false;

		serverName = serverName != null ? serverName.Trim() : "";

		try
		{
			sName = serverName.ToLower();

			// An empty name counts as local, so a record with no destination server is sent to
			// this server.
			if (string.IsNullOrEmpty(sName)
				|| (sName == Environment.MachineName.ToLower())
				|| (sName == ConnectionSetup.ParamKeys.Local.ToLower())
				|| (sName == "localhost")
				|| ((K2Server.m_NLBName != null) && sName == K2Server.m_NLBName.ToLower().ToString()))
			{
				isLocalIPC = true;
			}
		}
		catch (Exception e)
		{
			// On an exception isLocalIPC stays false and the trimmed name is returned.
			K2Server.GetLogger().LogExceptionMsg("K2IPC.IsServerNameLocal", 1, new string[] { e.Message }, e);
		}

		return (isLocalIPC == true) ? ((K2Cluster.m_Cluster == true) ? K2Server.m_NLBName : Environment.MachineName) : serverName;
	}
	#endregion IsServerNameLocal
}
