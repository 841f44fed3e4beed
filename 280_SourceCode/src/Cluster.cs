/*
 * Keeps a group of servers in step through a shared database and keeps each server's caches of
 * rights and string tables current. K2Cluster.Init starts two background threads. One polls
 * K2Sql.Cluster for the cluster flag and pending message archives, then hands each non-empty batch
 * to ReadMessages on the worker pool. The other, while the flag is set, reloads the server table
 * and reports servers that fail CheckRunning. ReadMessages dispatches each archive on its leading
 * ClusterMsg code, mostly to refresh a cache in place or to queue work. Direct calls to another
 * server go through ForwardMessage and K2ClusterServer.SendAndReceive, while BroadcastDBMessage
 * and ForwardDBMessage pass messages through the database.
 */
using System;
using System.Collections;
using SourceCode.Workflow.Client;
using SourceCode.Workflow.Runtime;

/// <summary>
/// One server entry, holding its id, host name, port and connection string; the values of
/// K2Cluster.m_Servers are of this type and are replaced each time UpdateServerThread reloads the
/// table.
/// </summary>
internal class K2ClusterServer
{
	public int m_ID;
	public string m_Name;
	public int m_Port;
    public string m_ConStr;

    public static object m_Sync = new object();        

	public K2ClusterServer() {}

	/// <summary>
	/// True when K2Sql.CheckClusterRunning for this id returns less than four poll intervals; with
	/// the default m_ClusterTimeout of 15 the limit is 60.
	/// </summary>
	public bool CheckRunning()
	{
		return (K2Sql.CheckClusterRunning(m_ID) < (K2Cluster.m_ClusterTimeout*4));
	}

	/// <summary>
	/// Opens a fresh connection to this server, sends ar as a Cluster message and relays the reply
	/// to con; any failure reaches con as a permanent error archive, and with a null con it is only
	/// logged.
	/// </summary>
	public void SendAndReceive(IWorkflowClientConnection con, ArchiveX ar)
	{
		InternalConnection inCon = null;

		try
		{
            ConnectionSetup cs;
           
            int retry = 0;
            Exception ex = null;

            // Up to three connection attempts, with a random back-off between them. On the third
            // failure the error is sent to the client if there is one and the method returns.
            // With no client, the loop just stops.
            while(true)
            {
                try
                {
                    // Each attempt builds its own setup, taking the host and port from this
                    // entry's fields.
                    cs = new ConnectionSetup();
                    cs.ConnectionString = m_ConStr;
                    cs.ConnectionParameters[ConnectionSetup.ParamKeys.Host] = m_Name;
                    cs.ConnectionParameters[ConnectionSetup.ParamKeys.Port] = m_Port.ToString();

                    inCon = new InternalConnection();
                    inCon.Connect(cs.ConnectionParameters);
                    inCon.Authenticate();
                }
                catch(Exception e)
                {
                    ex = e;
                    K2Server.GetLogger().LogExceptionMsg("K2ClusterServer.SendAndReceive", 24140, new string[] {ex.Message}, ex);                    
                    
                    retry++;
                    if(retry == 3)
                    {
                        if(con != null)
                        {
                            con.SendError(K2PermanentError.GetArchive(ex));                                                                                                                                                            
                            return;
                        }
                        else
                            break;
                    }

                    // The failed connection is disposed before the wait, so the next attempt
                    // starts from a new object.
                    if(inCon != null)
                    {
                        inCon.Dispose();
                        inCon = null;
                    }

                    K2SqlShared.WaitRandom(retry);                    
                    continue;
                }
                break;
            }

            // The reply is relayed only when a client connection was given; with a null con the
            // call runs for its effect on the remote server.
            ArchiveX o = inCon.Call(ar, MessageType.Cluster);
            if(con != null)
                con.Send(o);            
		}
		catch(Exception e)
		{
			K2Server.GetLogger().LogExceptionMsg("K2ClusterServer.SendAndReceive", 24140, new string[] {e.Message}, e);			
            
			if(con != null)            
                con.SendError(K2PermanentError.GetArchive(e));			
		}
		finally
		{
			// This also runs after the return on the third failure, where the last failed
			// connection has not yet been disposed inside the loop.
			if(inCon != null)
			{	
				inCon.Close();
                inCon.Dispose();
			}
		}	
	}
}

/// <summary>
/// Static cluster state shared by the polling thread, the monitor thread and the message handlers;
/// Init must run before any of it is used.
/// </summary>
internal class K2Cluster
{
	/// <summary>
	/// Written by ClusterThread on each poll; it gates the server checks in UpdateServerThread and
	/// string-table broadcasts.
	/// </summary>
	public static bool m_Cluster;
	/// <summary>
	/// Poll interval in seconds, multiplied by 1000 for the event waits, and the base of the
	/// CheckRunning limit.
	/// </summary>
	public static int m_ClusterTimeout;
	public static bool m_Running;

	public static unsafe sockaddr_in* m_NLBSockAddress;

	/// <summary>
	/// Server id to K2ClusterServer; replaced as a whole under m_Sync, and ForwardMessage reads it
	/// under the same lock.
	/// </summary>
	public static Hashtable m_Servers;

	public static object m_Sync;
	public static System.Threading.Thread m_Thread;
	public static System.Threading.Thread m_UpdateThread;
	/// <summary>
	/// Both events are only waited on with a timeout, so setting one wakes its loop before the
	/// interval ends.
	/// </summary>
	public static System.Threading.AutoResetEvent m_UpdateEvent;
	public static System.Threading.AutoResetEvent m_Event;	

    public static IDataService m_DataService;

	/// <summary>
	/// m_Sync and m_DataService are kept if already set, so a data service assigned beforehand
	/// survives; m_Cluster stays false until the first poll finishes.
	/// </summary>
	public static void Init()
	{
        if(m_Sync == null)
            m_Sync = new Object();

        if(m_DataService == null)
            m_DataService = new DataService();

		m_Cluster = false;		
		m_ClusterTimeout = 15;
		m_Running = true;
		m_Event = new System.Threading.AutoResetEvent(false);

		m_UpdateEvent = new System.Threading.AutoResetEvent(false);
		m_Thread = new System.Threading.Thread(new System.Threading.ThreadStart(ClusterThread));
		m_Thread.Name = "K2Cluster";
		m_Thread.Start();

		m_UpdateThread = new System.Threading.Thread(new System.Threading.ThreadStart(UpdateServerThread));
		m_UpdateThread.Name = "K2ClusterMonitor";
		m_UpdateThread.Start();
	}

	public static void UpdateServerThread()
	{
		IEnumerator ie = null;
		Exception e = null;

        K2ClusterServer cs = null;

		while(m_Running)
		{
			try
			{
				if(m_Cluster)
				{
					System.Threading.Monitor.Enter(m_Sync);
					try
					{
						// The reload runs under m_Sync, so a ForwardMessage lookup waits until the
						// new table is in place.
						m_Servers = K2Sql.GetClusterServers();

						ie = m_Servers.Values.GetEnumerator();
						while(ie.MoveNext())
						{                            
							cs = (K2ClusterServer)ie.Current;
							// Every server in the fresh table is checked, and each one that fails
							// is reported with K2Server.m_ServerDownTimeout.
							if(cs.CheckRunning() == false)
								K2Sql.ClusterDown(cs.m_ID, K2Server.m_ServerDownTimeout);
						}
					}
					finally
					{
						System.Threading.Monitor.Exit(m_Sync);
					}
				}

				// By default this waits 15 × 1000 = 15000 ms unless m_UpdateEvent is set first.
				m_UpdateEvent.WaitOne(m_ClusterTimeout*1000, false);
			}
			catch(Exception exc)
			{
				e = exc;
				K2Server.GetLogger().LogExceptionMsg("K2Cluster.UpdateServerThread", LogCodes.K2_Exception, new string[] {e.Message}, e);
				// After any failure the loop pauses 60 s, so a persistent error is logged at most
				// about once a minute.
				System.Threading.Thread.Sleep(60000);
			}
		}
	}

	public static void ClusterThread()
	{
		Exception e = null;

        ArrayList res = null;

		while(m_Running)
		{
			try
			{
                bool c = false;
				// Returns the pending message archives and sets c through the ref argument.
				res = K2Sql.Cluster(ref c);

				System.Threading.Monitor.Enter(m_Sync);
				try
				{
					m_Cluster = c;
				}
				finally
				{
					System.Threading.Monitor.Exit(m_Sync);				
				}

				if(res.Count != 0)
				{                    
                    // The batch runs on the worker pool, so this loop returns to polling without
                    // waiting for the messages to be handled.
                    K2Server.m_WorkerThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(ReadMessages), res);                    
				}

                m_Event.WaitOne(m_ClusterTimeout*1000, false);
			}
			catch(Exception exc)
			{
				e = exc;
				K2Server.GetLogger().LogExceptionMsg("K2Cluster.ClusterThread", LogCodes.K2_Exception, new string[] {e.Message}, e);				
				System.Threading.Thread.Sleep(60000);
			}
		}
	}
    
    /// <summary>
    /// Each archive starts with an Int32 ClusterMsg code, and its payload is read in the order that
    /// code's sender wrote it; failures in one message do not stop the rest.
    /// </summary>
    public static void ReadMessages(object obj)
    {
        ArchiveX ar;

        Exception e = null, ex = null;

        ArrayList ara = (ArrayList)obj;
        if(ara == null)
            return;

        ArrayList badArchives = new ArrayList(0);
        try
        {
            foreach(ArchiveX arch in ara)
            {
                ar = arch;
                try
                {
                    ClusterMsg msg = (ClusterMsg)ar.GetInt32();

                    string[] logargs = new string[1];            
                    logargs[0] = msg.ToString();
                    K2Server.GetLogger().LogMessage("K2Cluster.ReadMessages", LogCodes.K2_Cluster, logargs);

                    switch(msg)
                    {
                        case ClusterMsg.UpdateUserRights:
                        case ClusterMsg.UpdateGroupRights:
                            // The payload is a list of names that runs to the end of the archive;
                            // either code refreshes each name in both the user and the group
                            // cache, and only names already cached are reloaded.
                            while(ar.Position < ar.Size)
                            {
                                string rightsName = ar.GetString();
                                K2UserRights.RefreshUserRights(rightsName);
                                K2GroupRights.RefreshGroupRights(rightsName);
                            }
                            break;

                        case ClusterMsg.UpdateServerRights:
                            K2ServerRights.Refresh();
                            break;

                        case ClusterMsg.UpdateDestinationQueue:
                            K2DestQueue.RefreshDestQueue(ar.GetInt32());
                            break;

                        case ClusterMsg.UpdateStringTable:
                            while(ar.Position < ar.Size)
                                K2StringTable.RefreshStringTable(ar.GetString(), false);
                            break;

                        case ClusterMsg.ExecuteAsync:
                            K2AsyncItem ai = new K2AsyncItem();
                            ai.Load(ar);
                            // The rest of the archive is loaded into the item here, and the item
                            // is then executed on the async pool.
                            K2Server.m_AsyncThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(K2Async.AsyncExec), ai);
                            break;                        

                        case ClusterMsg.RemoveProcess:						
                            K2Sql.RemoveProcess(ar.GetInt32());
                            break;

                        case ClusterMsg.UpdateProcVersionDefault:
                            K2Sql.RefreshProcVerDefault(ar.GetString());                            
                            break;

                        case ClusterMsg.ExecuteQueueItem:
                            K2Server.m_WorkerThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(EvlaRix.RunProcess), ar.GetInt32());
                            break;         
                        
                        case ClusterMsg.ExecuteIPC:
                            SourceCode.KO.IPC ipc = new SourceCode.KO.IPC();
                            ipc.Load(ar);
                            K2Server.m_IPCThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(K2IPC.FetchAsync), ipc);
                            break;
                        
                        case ClusterMsg.RemoveEvents:
                            break;

                        case ClusterMsg.UpdateLayerCredentials:
                            // ar.Count is taken before any read; after the process id is read, an
                            // archive with version above 23 and fewer than 3 items ends here, so
                            // for example version 24 with a Count of 2 changes nothing.
                            int lcs = ar.Count;
                            
                            SourceCode.KO.Process proc = K2Sql.GetProcess(ar.GetInt32());
                            if(ar.GetVersion() > 23 && lcs < 3)
                                break;

                            Guid defGuid = ar.GetGuid();
                            // The first Guid picks an entry in the process's "DEFAULT" layer
                            // table, and the second becomes that entry's credential Guid.
                            SourceCode.KO.LayerEntry lyr = (SourceCode.KO.LayerEntry) ((IDictionary)proc.m_Layers["DEFAULT"])[defGuid];
                            lyr.m_CredentialGuid = ar.GetGuid();
                            break;

                        case ClusterMsg.RemoveProcessDefinition:
                            // C# evaluates arguments left to right, so the payload order is
                            // string, Int32, string; the same holds in the next case.
                            EvlaRix.RemoveProcessDefinitionInternal(ar.GetString(), ar.GetInt32(), ar.GetString());
                            break;

                        case ClusterMsg.RemoveAllProcessInstances:
                            EvlaRix.RemoveAllProcessInstancesInternal(ar.GetString(), ar.GetInt32(), ar.GetString());
                            break;

                        case ClusterMsg.StopProcessInstance:
                            int procInstID = ar.GetInt32();
                            string erpName = ar.GetString();

                            EvlaRix.StopProcessInstanceInternal(procInstID, erpName);
                            break;

                        case ClusterMsg.UpdateProcThreshold:
                             // Wire order is procs, id, queue-item ticks, size, timeout ticks; a
                             // tick is 100 ns, so 600000000 ticks become 60 seconds.
                             int procs = ar.GetInt32();
                             int id = ar.GetInt32();
                             long qitem = ar.GetInt64();
                             int size = ar.GetInt32();
                             long timeout = ar.GetInt64();

                             TimeSpan ts1 = TimeSpan.FromTicks(timeout);
                             TimeSpan ts2 = TimeSpan.FromTicks(qitem);
                             SourceCode.KO.ProcSetThreshold t = new SourceCode.KO.ProcSetThreshold(id, ts2, size, ts1, false);
                             
                             EvlaRix.UpdateProcThresholdCache(procs, t);

                             break;

                        case ClusterMsg.UpdateServerThreshold:
                            // Same layout as the process threshold without the leading procs
                            // value; the result updates the server cache and is also stored in the
                            // process threshold cache under 0.
                            int timeoutMins = ar.GetInt32();
                            long qitem1 = ar.GetInt64();                            
                            int size1 = ar.GetInt32();
                            long timeout1 = ar.GetInt64();

                            TimeSpan ts = TimeSpan.FromTicks(timeout1);
                            TimeSpan ts3 = TimeSpan.FromTicks(qitem1);
                            SourceCode.KO.ProcSetThreshold s = new SourceCode.KO.ProcSetThreshold(timeoutMins, ts3, size1, ts, true);
                            EvlaRix.UpdateServerThresholdCache(s);
                            EvlaRix.UpdateProcThresholdCache(0, s);
                            break;
                    }
                } 
                catch(Exception exc)
                {
                    ex = exc;

                    string[] logargs = new string[1];            
                    logargs[0] = ex.Message;
                    K2Server.GetLogger().LogExceptionMsg("K2Cluster.ReadMessages", LogCodes.K2_Exception, logargs, ex);
                    
                    // The archive is reset before it is kept, so it can be resent whole, code
                    // included.
                    ar.Reset();
                    badArchives.Add(ar);                  
                }            
            }

            // Failed messages are written back to this server's own database queue; if that write
            // fails too, the message is only logged.
            foreach(ArchiveX durr in badArchives)
            {
                ar = durr;
                try
                {
                    ForwardDBMessage(K2Server.m_ServerID, ar);
                }
                catch(Exception exc)
                {
                    e = exc;

                    string[] logargs = new string[1];            
                    logargs[0] = e.Message;
                    K2Server.GetLogger().LogExceptionMsg("K2Cluster.ReadMessages.Failure", LogCodes.K2_Exception, logargs, e);
                }
            }
        }
        finally
        {
            if(badArchives != null)
                badArchives.Clear();
        }
    }

    public static void BroadcastDBMessage(ArchiveX ar)
    {
        // Sends the archive to the data service together with this server's id.
        m_DataService.ClusterBroadcast(K2Server.m_ServerID, ar);
    }
    
    /// <summary>
    /// Looks up the target server under m_Sync, wraps the caller's name ahead of the raw message,
    /// and calls the target directly; replies and errors go to con.
    /// </summary>
    public static void ForwardMessage(IWorkflowClientConnection con, int sid, ArchiveX ar, string user)
    {
		K2ClusterServer cs = null;
		System.Threading.Monitor.Enter(m_Sync);
		try
		{
			cs = (K2ClusterServer)(K2Cluster.m_Servers[sid]);
			// An unknown id is handed to ThrowLogMessage with the id as its argument.
			if(cs == null)
				K2Server.GetLogger().ThrowLogMessage("K2Cluster.ForwardMessage", LogCodes.K2_ClusterForward, new string[] { sid.ToString() });
		}
		finally
		{
			System.Threading.Monitor.Exit(m_Sync);
		}

        ArchiveX ax = new ArchiveX();
		ax.AddString(user);
		// The original message is reset before its bytes are copied, from StartIndex for Size
		// bytes.
		ar.Reset();
		ax.AddByteArray(ar.Buffer, ar.StartIndex, ar.Size);
		ax.Update();
		
		// The call runs outside m_Sync, so a slow remote server does not hold up the reload of the
		// server table.
		cs.SendAndReceive(con, ax);
	}    

	public static void ForwardAsync(int sid, ArchiveX ar, int asyncid)
	{
		// Stores the archive's bytes with asyncid for server sid through K2Sql.
		K2Sql.CreateClusterAsync(sid, ar.GetBytes(), asyncid);
	}

	public static void ForwardDBMessage(int sid, ArchiveX ar)
	{
		K2Sql.CreateClusterMessage(sid, ar.GetBytes());
	}
}

/// <summary>
/// One entry's five permission flags plus a type byte that merges combine bit by bit.
/// </summary>
internal class Rights
{
	internal bool m_Admin;
	internal bool m_Start;
	internal bool m_View;
	internal bool m_ViewPart;
	internal bool m_ServerEvent;
	internal byte m_Type;

	public Rights(bool admin, bool start, bool view, bool viewpart, bool serverevent, byte type)
	{
		m_Admin = admin;
		m_Start = start;
		m_View = view;
		m_ViewPart = viewpart;
		m_ServerEvent = serverevent;
		m_Type = type;
	}

	/// <summary>
	/// m_Type keeps its default of 0.
	/// </summary>
	public Rights(bool admin, bool start, bool view, bool viewpart, bool serverevent)
	{
		m_Admin = admin;
		m_Start = start;
		m_View = view;
		m_ViewPart = viewpart;
		m_ServerEvent = serverevent;
	}

	/// <summary>
	/// m_Type is left out of the comparison, and a null argument gives false.
	/// </summary>
	public bool Compare(Rights r)
	{
		if(r == null)
			return(false);

		return(m_Admin == r.m_Admin && m_Start == r.m_Start && m_View == r.m_View && m_ViewPart == r.m_ViewPart && m_ServerEvent == r.m_ServerEvent);
	}
}

/// <summary>
/// Map from key to Rights; Copy, Merge and Refresh build new Rights objects, so two lists never
/// share an entry.
/// </summary>
internal class RightsList : IDisposable
{
	internal Hashtable m_Items = new Hashtable();

	public RightsList()
	{
	}

	~RightsList()
	{
		Dispose(false);
	}

	private void DisposeItems()
	{
		ReleaseItems();
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// After release m_Items is null, so the list must not be used again.
	/// </summary>
	private void ReleaseItems()
	{
		if (m_Items != null)
		{
			m_Items.Clear();
			IDisposable d = this.m_Items as IDisposable;
			if (d != null)
				d.Dispose();
			m_Items = null;
		}
	}

	public System.Collections.IDictionaryEnumerator GetEnumerator()
	{
		return (m_Items.GetEnumerator());
	}

	public void Add(object key, bool admin, bool start, bool view, bool viewpart, bool serverevent, byte type)
	{
        // Replaces any entry already stored under the key.
        m_Items[key] = new Rights(admin, start, view, viewpart, serverevent, type);
	}
    
    public void Add(object key, bool admin, bool start, bool view, bool viewpart, bool serverevent)
	{
		m_Items[key] = new Rights(admin, start, view, viewpart, serverevent);
	}

	/// <summary>
	/// Flags are ORed in and never cleared, and the type bits are ORed as well: an existing type 1
	/// merged with type 2 becomes 3.
	/// </summary>
	public void AddMerge(object key, bool admin, bool start, bool view, bool viewpart, bool serverevent, byte type)
	{
		Rights r = m_Items[key] as Rights;
		if(r == null)
			m_Items.Add(key, new Rights(admin, start, view, viewpart, serverevent, type));
		else
		{
            r.m_Admin = r.m_Admin || admin;
		    r.m_Start = r.m_Start || start;
		    r.m_View = r.m_View || view;
            r.m_ViewPart = r.m_ViewPart || viewpart;
            r.m_ServerEvent = r.m_ServerEvent || serverevent;
		    r.m_Type |= type;
		}
	}
    
	/// <summary>
	/// A new entry gets type 0, and an existing entry keeps its type.
	/// </summary>
	public void AddMerge(object key, bool admin, bool start, bool view, bool viewpart, bool serverevent)
	{
		Rights r = m_Items[key] as Rights;
		if(r == null)
			m_Items.Add(key, new Rights(admin, start, view, viewpart, serverevent));
		else
		{
            r.m_Admin = r.m_Admin || admin;
		    r.m_Start = r.m_Start || start;
		    r.m_View = r.m_View || view;
            r.m_ViewPart = r.m_ViewPart || viewpart;
            r.m_ServerEvent = r.m_ServerEvent || serverevent;
		}
	}

	public Rights GetRights(object key)
	{
		return m_Items[key] as Rights;
	}

	/// <summary>
	/// Takes fresh copies of the other list's entries, so later merges into this list leave the
	/// other list's cached entries unchanged.
	/// </summary>
	public void Copy(RightsList rl)
	{
		if (rl == null)
			return;
		foreach (DictionaryEntry en in rl.m_Items)
		{
			Rights r = (Rights)en.Value;
			Add(en.Key, r.m_Admin, r.m_Start, r.m_View, r.m_ViewPart, r.m_ServerEvent, r.m_Type);
		}
	}

	public void Merge(RightsList rl)
	{
		foreach (DictionaryEntry en in rl.m_Items)
		{
			Rights r = (Rights)en.Value;
			AddMerge(en.Key, r.m_Admin, r.m_Start, r.m_View, r.m_ViewPart, r.m_ServerEvent, r.m_Type);
		}
	}

	/// <summary>
	/// As Merge, marking every merged entry with the given type bits.
	/// </summary>
	public void Merge(RightsList rl, byte type)
	{
		foreach (DictionaryEntry en in rl.m_Items)
		{
			Rights r = (Rights)en.Value;
			AddMerge(en.Key, r.m_Admin, r.m_Start, r.m_View, r.m_ViewPart, r.m_ServerEvent, type);
		}
	}

	/// <summary>
	/// Replaces the entries with the other list's, keeping this object, so holders of the cached
	/// list see the new rights.
	/// </summary>
	public void Refresh(RightsList rl)
	{
		// With a null argument Copy returns at once, so the list is left empty.
		m_Items.Clear();
		Copy(rl);
	}

	public void Remove(object key)
	{
		m_Items.Remove(key);
	}

	public bool Contains(object key)
	{
		return(m_Items.Contains(key));
	}

	public int Count()
	{
		return(m_Items.Count);
	}
	
	public bool HasAdminRights(object key)
	{
		Rights r = m_Items[key] as Rights;
		if(r != null)
			return(r.m_Admin);
		return(false);
	}

	public bool HasStartRights(object key)
	{
		Rights r = m_Items[key] as Rights;
		if(r != null)
			return(r.m_Start);
		return(false);
	}

	public bool HasViewRights(object key)
	{
		Rights r = m_Items[key] as Rights;
		if(r != null)
			return(r.m_View);
		return(false);
	}

	public bool HasViewPartRights(object key)
	{
		Rights r = m_Items[key] as Rights;
		if(r != null)
			return(r.m_ViewPart);
		return(false);
	}

	public bool HasServerEventRights(object key)
	{
		Rights r = m_Items[key] as Rights;
		if(r != null)
			return(r.m_ServerEvent);
		return(false);
	}

    /// <summary>
    /// True when any of the Admin, Start or View bits in pr matches a granted flag, and other bits
    /// are ignored; for example, Admin|View against an entry with only View set gives true.
    /// </summary>
    public bool HasEveryonePermission(object key, ProcRights pr)
    {
        Rights r = m_Items[key] as Rights;
        if(r == null)
            return false;

        if((pr & ProcRights.Admin) != 0 && r.m_Admin)
            return true;
        if((pr & ProcRights.Start) != 0 && r.m_Start)
            return true;
        if((pr & ProcRights.View) != 0 && r.m_View)
            return true;

        return false;
    }

    [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose(bool disposing)
    {
        // Both paths end in ReleaseItems; the disposing path also suppresses finalization, which
        // Dispose() repeats.
        if (disposing)
            DisposeItems();
        else
            ReleaseItems();
    }

    // Implement IDispose
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);

    } // End of Dispose()
}

/// <summary>
/// Cache from user name to RightsList, matched case-insensitively under the current culture; Init
/// must run first because m_Items starts null.
/// </summary>
internal class K2UserRights
{
	internal static System.Threading.ReaderWriterLock m_Lock = new System.Threading.ReaderWriterLock();
	internal static System.Collections.Generic.Dictionary<string, RightsList> m_Items = null;

	public static void Init()
	{
		m_Items = new System.Collections.Generic.Dictionary<string, RightsList>(StringComparer.CurrentCultureIgnoreCase);
	}

	/// <summary>
	/// Loads on a miss, and whatever K2Sql returns, null included, is cached.
	/// </summary>
	public static RightsList GetUserRights(string user)
	{
        RightsList rl = null;
		m_Lock.AcquireReaderLock(System.Threading.Timeout.Infinite);
		try
		{
            rl = null;

            while(!m_Items.TryGetValue(user, out rl))
            {
                int count = m_Items.Count;
                // The upgrade can let go of the reader lock for a moment, so another thread may
                // add entries; if the count grew from, say, 5 to 6, the loop checks the cache
                // again instead of loading.
                System.Threading.LockCookie lc = m_Lock.UpgradeToWriterLock(System.Threading.Timeout.Infinite);
                try
                {
                    if(count < m_Items.Count)
                    {
                        count = m_Items.Count;
                        continue;
                    }

                    rl = K2Sql.GetUserProcRightList(user);
                    m_Items.Add(user, rl);

                    // The inner finally downgrades the lock before the outer finally releases the
                    // reader lock, and that order is needed for the release to match.
                    return rl;
                }
				finally
				{
					m_Lock.DowngradeFromWriterLock(ref lc);
				}
            }

            return rl;
		}
		finally
		{
			m_Lock.ReleaseReaderLock();
		}
	}

	/// <summary>
	/// Only users already cached are reloaded, and the load runs under the writer lock; the entry
	/// is refreshed in place, so lists handed out earlier see the new rights.
	/// </summary>
	public static void RefreshUserRights(string user)
	{
        RightsList rl = null;
		m_Lock.AcquireWriterLock(System.Threading.Timeout.Infinite);
		try
		{
            rl = null;
            if(m_Items.TryGetValue(user, out rl))
                rl.Refresh(K2Sql.GetUserProcRightList(user));
		}
		finally
		{
			m_Lock.ReleaseWriterLock();
		}
	}
}

/// <summary>
/// Group counterpart of K2UserRights, with the same case-insensitive cache, locking and refresh
/// rules.
/// </summary>
internal class K2GroupRights
{
	internal static System.Threading.ReaderWriterLock m_Lock = new System.Threading.ReaderWriterLock();
	internal static System.Collections.Generic.Dictionary<string, RightsList> m_Items = null;

	public static void Init()
	{
        m_Items = new System.Collections.Generic.Dictionary<string, RightsList>(StringComparer.CurrentCultureIgnoreCase);
	}

	public static RightsList GetGroupRights(string group)
	{
        RightsList rl = null;
		m_Lock.AcquireReaderLock(System.Threading.Timeout.Infinite);
		try
		{
            rl = null;
            // Same upgrade-and-recheck loop as GetUserRights: a growth in the count during the
            // upgrade sends the loop back to look again.
            while(!m_Items.TryGetValue(group, out rl))
            {
                int count = m_Items.Count;
                System.Threading.LockCookie lc = m_Lock.UpgradeToWriterLock(System.Threading.Timeout.Infinite);
                try
                {
                    if(count < m_Items.Count)
                    {
                        count = m_Items.Count;
                        continue;
                    }

                    rl = K2Sql.GetGroupProcRightList(group);
                    m_Items.Add(group, rl);

                    return rl;
                }
				finally
				{
					m_Lock.DowngradeFromWriterLock(ref lc);
				}
            }

            return rl;
		}
		finally
		{
			m_Lock.ReleaseReaderLock();
		}
	}

	public static void RefreshGroupRights(string group)
	{
        RightsList rl = null;
		m_Lock.AcquireWriterLock(System.Threading.Timeout.Infinite);
		try
		{
            rl = null;
            if(m_Items.TryGetValue(group, out rl))
                rl.Refresh(K2Sql.GetGroupProcRightList(group));
		}
		finally
		{
			m_Lock.ReleaseWriterLock();
		}
	}
}

/// <summary>
/// Holds a single list that is replaced as a whole, so callers keeping the old reference keep the
/// old rights after Refresh.
/// </summary>
internal class K2ServerRights
{
	internal static ServerRightsList m_ServerRightsList = null;

	public static void Init()
	{
        m_ServerRightsList = K2Sql.GetServerRightsList();
	}

	public static void Refresh()
	{
		m_ServerRightsList = K2Sql.GetServerRightsList();
	}

	public static ServerRightsList GetServerRightsList()
	{
		// Loads lazily when the list is empty; if the load still gives null, that is logged and
		// null is returned.
		if(m_ServerRightsList == null)
        {
            m_ServerRightsList = K2Sql.GetServerRightsList();
            if(m_ServerRightsList == null)
            {                
                K2Server.GetLogger().LogMessage("K2ServerRights::GetServerRightsList", LogCodes.K2_Exception, new string[] {"Could not refresh ServerRightsList"});    
            }
        }

        return m_ServerRightsList;
	}
}

internal class K2StringTable
{
	/// <summary>
	/// Keys are upper-cased names and every access locks on this Hashtable; Init must run first.
	/// </summary>
	public static Hashtable m_StringTables = null;

	public static void Init()
	{
		m_StringTables = new Hashtable();
	}
    
    public static SourceCode.KO.StringTable GetStringTable(string name)
	{
		SourceCode.KO.StringTable st = null;
		System.Threading.Monitor.Enter(m_StringTables);
		try
		{
			// The cache key is upper-cased under the current culture, while the database load uses
			// the name exactly as given.
			string n = name.ToUpper();
			st = (SourceCode.KO.StringTable)m_StringTables[n];
			if(st == null)
			{
				st = K2Sql.GetStringTable(name);
				m_StringTables.Add(n, st);
			}
		}
		finally
		{
			System.Threading.Monitor.Exit(m_StringTables);
		}

		return(st);
	}

	/// <summary>
	/// Refreshes a cached table in place, and an uncached name is not loaded; ReadMessages passes
	/// false for broadcast, so a server that receives the message does not send it on again.
	/// </summary>
	public static void RefreshStringTable(string name, bool broadcast)
	{
		System.Threading.Monitor.Enter(m_StringTables);
		try
		{
			string n = name.ToUpper();
			SourceCode.KO.StringTable st = (SourceCode.KO.StringTable)m_StringTables[n];
			if(st != null)
			{
				SourceCode.KO.StringTable newST = K2Sql.GetStringTable(name);
				st.Refresh(newST);
			}
		}
		finally
		{
			System.Threading.Monitor.Exit(m_StringTables);
		}

		if(K2Cluster.m_Cluster && broadcast)
		{
			ArchiveX ax = new ArchiveX();
			// The layout matches what ReadMessages reads for this code, which is the code followed
			// by names up to the end of the archive.
			ax.AddInt32((int)ClusterMsg.UpdateStringTable); //Update String Table
			ax.AddString(name);
			ax.Update();

			K2Cluster.BroadcastDBMessage(ax);
		}
	}
}
