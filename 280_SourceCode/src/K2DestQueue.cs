/*
 * Keeps an in-memory cache of destination queues, keyed both by id and by "root,name". One
 * background thread asks the database for the next queue due for refresh, waits until its time,
 * then hands the id to the worker pool to run RunDestQueue. Init must be called first, because the
 * maps, event and thread are null until then. Check wakes the waiting thread when an earlier item
 * may exist, making it drop the pending item and query again. RunDestQueue resolves a queue's
 * current members, marks each user as new, kept or gone, stores the result and, in a cluster,
 * broadcasts the change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

using SourceCode.KO;
using SourceCode.Workflow.Runtime;
using SourceCode.Hosting.Server.Interfaces;
using Hosting = SourceCode.Hosting;

/// <summary>
/// A pending refresh as returned by the database: the destination queue id and the time it is due.
/// The constructor leaves it non-dynamic with a zero interval.
/// </summary>
internal class K2DestQueueItem
{
	public bool m_Dynamic;
	public int m_ID;
	public int m_Interval;
	public DateTime m_Date;

	public K2DestQueueItem(int id, DateTime date)
	{
		m_Dynamic = false;
		m_ID = id;
		m_Interval = 0;
		m_Date = date;
	}
}

/// <summary>
/// All members are static and share these fields, and m_DestQueues doubles as the lock object that
/// guards both maps.
/// </summary>
internal class K2DestQueue
{
	/// <summary>
	/// The item the thread is currently waiting on, or null. Check reads it from other threads to
	/// decide whether to wake the thread.
	/// </summary>
	public static K2DestQueueItem m_Item = null;
	public static Thread m_Thread = null;
	public static AutoResetEvent m_Event = null;
	/// <summary>
	/// Both maps hold the same DestQueue objects and are only changed together while the lock on
	/// m_DestQueues is held.
	/// </summary>
	public static Dictionary<int, DestQueue> m_DestQueues = null;
	/// <summary>
	/// Keys are "root,name" compared case-insensitively under the current culture, so "A,q" and
	/// "a,Q" find the same queue.
	/// </summary>
	public static Dictionary<string, DestQueue> m_DestQueueLookup = null;

	/// <summary>
	/// DestQueueThread checks this flag once per pass, so clearing it takes effect only after the
	/// current wait ends.
	/// </summary>
	public static bool m_Running;

	public static void Init()
	{
		m_DestQueues = new Dictionary<int, DestQueue>();
		m_DestQueueLookup = new Dictionary<string, DestQueue>(StringComparer.CurrentCultureIgnoreCase);

		m_Running = true;
		m_Item = null;
		// Starts unsignalled, so the first pass waits out its timeout unless Check is called.
		m_Event = new AutoResetEvent(false);
		m_Thread = new Thread(new ThreadStart(DestQueueThread));
		m_Thread.Start();
	}

	/// <summary>
	/// Adds a queue to both maps. Null is ignored, and a queue whose id is already cached is left
	/// as it is, so the first loaded copy wins.
	/// </summary>
	public static void AddDestQueue(DestQueue dq)
	{
		if (dq != null)
		{
			string lookup = dq.m_Root + "," + dq.m_Name;
			Monitor.Enter(m_DestQueues);
			try
			{
				if (!m_DestQueues.ContainsKey(dq.m_ID))
				{
					m_DestQueues.Add(dq.m_ID, dq);
					m_DestQueueLookup.Add(lookup, dq);
				}
			}
			finally
			{
				Monitor.Exit(m_DestQueues);
			}
		}
	}

	/// <summary>
	/// When the database has no id for root and name and createnew is set, the queue is created
	/// with empty data and refreshed at once on this thread. After that the cache is tried, and on
	/// a miss the queue is read from the database and cached.
	/// </summary>
	public static DestQueue GetDestQueue(string root, string name, int dqtype, bool createnew)
	{
		DestQueue dq;
		if (K2Sql.GetDestQueueID(root, name) == 0 && createnew)
		{
		    //default 
		    string dqdata = string.Empty;
			RunDestQueue(K2Sql.CreateDestQueue(root, name, dqdata, 600, false));
		}

		string lookup = root + "," + name;
		lock (m_DestQueues)
		{
			// The IDictionary indexer returns null for a missing key where the generic indexer
			// would throw, and the null test below relies on this.
			dq = (DestQueue)((IDictionary)m_DestQueueLookup)[lookup];
		}
		if (dq == null)
		{
			dq = K2Sql.GetDestQueue(root, name);
			AddDestQueue(dq);
		}

		return dq;
	}

	/// <summary>
	/// Lookup only: this overload never creates a missing queue.
	/// </summary>
	public static DestQueue GetDestQueue(string root, string name)
	{
		return GetDestQueue(root, name, 2, false);
	}

	/// <summary>
	/// Same cache-then-database lookup, by id. A null from the database is returned as null, and
	/// AddDestQueue does not cache it.
	/// </summary>
	public static DestQueue GetDestQueue(int id)
	{
		DestQueue dq;
		lock (m_DestQueues)
		{
			dq = (DestQueue)((IDictionary)m_DestQueues)[id];
		}
		if (dq == null)
		{
			dq = K2Sql.GetDestQueue(id);
			AddDestQueue(dq);
		}

		return dq;
	}

	/// <summary>
	/// Replaces a cached queue with a fresh copy from the database; ids that are not cached are
	/// left alone. AddDestQueue locks the same object again, which works because Monitor is
	/// re-entrant on one thread.
	/// </summary>
	public static void RefreshDestQueue(int id)
	{
		Monitor.Enter(m_DestQueues);
		try
		{
			DestQueue dq = (DestQueue)((IDictionary)m_DestQueues)[id];
			if (dq != null)
			{
				m_DestQueues.Remove(id);
				m_DestQueueLookup.Remove(dq.m_Root + "," + dq.m_Name);
				AddDestQueue(K2Sql.GetDestQueue(id));
			}
		}
		finally
		{
			Monitor.Exit(m_DestQueues);
		}

	}

	/// <summary>
	/// Wakes the thread when nothing is pending, or when the pending item is due later than date.
	/// For example, with an item due in five minutes, a call for a time two minutes away wakes it,
	/// and the thread drops that item and asks the database again.
	/// </summary>
	public static void Check(DateTime date)
	{
		if (m_Event != null)
		{
			if (m_Item == null) m_Event.Set();
			else if (m_Item.m_Date > date) m_Event.Set();
		}
	}

	/// <summary>
	/// Passes the current item's id, or 0 when there is none. Any failure is logged and null is
	/// returned, so the thread then just waits the default minute.
	/// </summary>
	public static K2DestQueueItem GetNext()
	{
		Exception Ke_dbg = null;
		K2DestQueueItem ret = null;

		try
		{
            ret = K2Sql.GetNextDestQueueItem((m_Item != null) ? m_Item.m_ID : 0);
		}
		catch (Exception Ke)
		{
                Ke_dbg = Ke;
				K2Server.GetLogger().LogExceptionMsg("K2DestQueue.GetNext", 1, new string[] { Ke_dbg.Message }, Ke_dbg);
		}
		return ret;
	}

    public static void DestQueueThread()
    {
        Exception Ke_dbg = null;

        while (m_Running)
        {
            try
            {
                m_Item = GetNext();

                // Calculate interval to wait before refreshing destqueue.
                TimeSpan ts = new TimeSpan(0, 0, 60);
                // Example: an item due in 90 seconds gives a 90-second wait, and one already
                // overdue gives zero. One due in two hours is dropped, and the default 60 seconds
                // is used.
                if (m_Item != null)
                {
                    TimeSpan diff = m_Item.m_Date - DateTime.Now;

                    // for a time to be greater than an hour is not really sensible.
                    if (diff.TotalMinutes > 60)
                    {
                        m_Item = null;
                    }
                    else
                    {
                        ts = diff < TimeSpan.Zero ? TimeSpan.Zero : diff;
                    }
                }

                // WaitOne returns true when Check signalled and false when the timeout ran out.
                bool signalled = m_Event.WaitOne(ts, false);
                if (!signalled)
                {
                    // Just run the queue as normal!
                    if (m_Item != null)
                    {
                        // Running the refresh on the pool lets this loop go straight back to
                        // choosing the next item.
                        K2Server.m_WorkerThreadPool.QueueUserWorkItem(new WaitCallback(RunDestQueue), m_Item.m_ID);
                    }
                }
                else
                {
                    // Clear the current m_item, which is stale now.
                    m_Item = null;
                }
            }
            catch (Exception Ke)
            {
                Ke_dbg = Ke;
                K2Server.GetLogger().LogExceptionMsg("K2DestQueue.DestQueueThread", 1, new string[] { Ke_dbg.Message }, Ke_dbg);
                // Pausing a minute after a failure keeps a repeating error from spinning the loop.
                Thread.Sleep(60000);
            }
        }
    }

    /// <summary>
    /// obj must be a boxed int queue id. The lock object is held for the whole run and is disposed
    /// on the early returns as well.
    /// </summary>
    public static void RunDestQueue(object obj)
    {
        DestQueue dq;

        using (K2DQLock lck = new K2DQLock((int)obj))
        {
            try
            {
                dq = GetDestQueue((int)obj);
                if (dq != null)
                {
                    // Work is done only when the queue has no users yet, its refresh time has
                    // passed, or a manual refresh was asked for; otherwise the call does nothing.
                    if (dq.m_Users.Count <= 0 || dq.m_Date <= DateTime.Now || dq.m_ManualRefresh)
                    {
                        // m_UsersForQueue starts as a copy of the current users and their markers,
                        // and becomes the working set that Update later moves into m_Users. For a
                        // type other than Queue, only this copy and the flag reset happen.
                        dq.m_UsersForQueue = new Dictionary<string, sbyte>(StringComparer.OrdinalIgnoreCase);

                        Dictionary<string, sbyte> ht = dq.m_Users;
                        if (ht != null)
                        {
                            foreach (KeyValuePair<string, sbyte> de in ht)
                            {
                                dq.m_UsersForQueue[de.Key] = de.Value;
                            }
                        }
                        dq.m_ManualRefresh = false;

                        List<string> outarr = new List<string>();
                        ICollection<ICachedIdentity> idresults = null;
                        var users = new List<SourceCode.Hosting.Server.Interfaces.FQName>();

                        if (dq.m_Type == DestinationType.Queue)
                        {
                            SourceCode.Hosting.Server.Interfaces.FQName fqname = null;
                            string citem = null;

                            // With no data, the queue name is treated as a group whose members are
                            // resolved through the identity service. With data, the members are
                            // resolved through the external security label's role provider.
                            if (String.IsNullOrEmpty(dq.m_Data))
                            {
                                fqname = new Hosting.Server.Interfaces.FQName(dq.m_Name);
                                var i = K2Server.m_IdentityService.GetIdentityFromName(fqname,
                                    Hosting.Server.Interfaces.IdentityType.Group, citem);
                                if (i != null)
                                {
                                    // Members are requested with the Users search option when the
                                    // group's members are not yet resolved, and with None when
                                    // they are.
                                    if (!i.MembersResolved)
                                        idresults = K2Server.m_IdentityService.GetIdentityMembers(i,
                                            Hosting.Server.Interfaces.IdentitySearchOptions.Users);
                                    else idresults = K2Server.m_IdentityService.GetIdentityMembers(i,
                                        Hosting.Server.Interfaces.IdentitySearchOptions.None);

                                }
                                if (idresults != null)
                                {
                                    foreach (var item in idresults)
                                    {
                                        users.Add(item.FullyQualifiedName);
                                    }
                                }
                            }
                            else //legacy security label
                            {
                                //2003 implementation
                                string qlabel = K2Server.m_ExternalSecurityLabelName;
                                Hosting.Server.Interfaces.IRoleProvider prov = K2Server.m_SecurityManager.GetRoleProviderContext(qlabel);
                                // A missing provider throws, and the catch below handles it by
                                // re-saving the stored queue.
                                if (prov == null)
                                    throw new Exception(string.Format("The K2.net 2003 Destination Queue SecurityLabel provider '{0}' does not exist", qlabel));

                                ArrayList out2003 = (ArrayList)(prov.ResolveQueue(dq.m_Data));
                                // When the provider returns no members, a message is logged and
                                // the method returns without saving, so the stored members stay as
                                // they are.
                                if (out2003 == null || out2003.Count == 0)
                                {
                                    string[] KoInfo2003 = new string[2] { "127.0.0.1", dq.m_Name };
                                    K2Server.GetLogger().LogMessage("K2DestQueue.RunDestQueue(2003)", 0x5e24, KoInfo2003);
                                    return;
                                }
                                foreach (string k2item in out2003)
                                {
                                    var csitem = new Hosting.Server.Interfaces.FQName(qlabel, k2item);
                                    users.Add(csitem);
                                }
                            }

                            if (users != null && users.Count > 0)
                            {

                                if (outarr.Count > 0)
                                {

                                    for (int i = outarr.Count - 1; i >= 0; i--)
                                    {
                                        string username = (string)outarr[i];
                                        if (string.IsNullOrEmpty(username))
                                            continue;

                                        if (!dq.m_UsersForQueue.ContainsKey(username))
                                        {
                                            dq.m_UsersForQueue.Add(username, (sbyte)0);
                                        }
                                    }

                                    outarr.Clear();
                                }

                                // COPY USERS WITH -1 BACK TO ARRAY!
                                List<string> Kfq_Users = new List<string>(dq.m_UsersForQueue.Count);
                                // Marking pass: entries already at -1 are gathered in outarr, and
                                // every other entry is set to -1. After the next loop, -1
                                // therefore means the user is absent from this resolution.
                                foreach (KeyValuePair<string, sbyte> de in dq.m_UsersForQueue)
                                {
                                    if ((sbyte)de.Value == -1) outarr.Add((string)de.Key);
                                    else Kfq_Users.Add((string)de.Key);
                                }

                                if (Kfq_Users.Count > 0)
                                {
                                    foreach (string username in Kfq_Users)
                                    {
                                        dq.m_UsersForQueue[username] = (sbyte)(-1);
                                    }

                                    Kfq_Users.Clear();
                                }

                                // Each resolved user gets 1 when new or when it was -1 before this
                                // run (both cases set mod), and 0 when it was already present.
                                // Example: before {a:0, b:-1, c:1} and resolved {a, b, d} give
                                // {a:0, b:1, c:-1, d:1} with mod set.
                                bool mod = false;
                                foreach (var o in users)
                                {

                                    string username = o.FQN;
                                    if (string.IsNullOrEmpty(username))
                                        continue;

                                    if (!dq.m_UsersForQueue.ContainsKey(username))
                                    {
                                        dq.m_UsersForQueue.Add(username, (sbyte)1);
                                        if (!mod) mod = true;
                                    }
                                    else
                                    {
                                        if (outarr.Contains(username))
                                        {
                                            dq.m_UsersForQueue[username] = (sbyte)1;
                                            if (!mod) mod = true;
                                        }
                                        else
                                            dq.m_UsersForQueue[username] = (sbyte)0;
                                    }
                                }

                                // Users that were -1 last time and are still -1 now are dropped. A
                                // user gone from the group is therefore kept at -1 for one run and
                                // removed on the next; in the example, c is removed next time if
                                // it is still absent.
                                if (outarr.Count > 0)
                                {
                                    foreach (string username in outarr)
                                    {
                                        if ((sbyte)dq.m_UsersForQueue[username] == -1)
                                            dq.m_UsersForQueue.Remove(username);
                                    }

                                    outarr.Clear();
                                }

                                // Update moves the working set into m_Users. The branch below
                                // treats the queue as unmodified only when nothing was added and
                                // no user is marked -1.
                                dq.Update();
                                if (!mod && !dq.m_Users.ContainsValue((sbyte)-1))
                                {
                                    dq.m_Modified = false;
                                    K2Sql.SaveDestQueue(dq);
                                    if (!dq.m_Dynamic) K2Sql.RefreshDestQueue(dq.m_ID, dq.m_Date);
                                }
                                else
                                {
                                    dq.m_Modified = true;
                                    K2Sql.SaveDestQueue(dq);
                                    if (!dq.m_Dynamic) K2Sql.RefreshDestQueue((int)obj, dq.m_Date);
                                    // After a change, K2Async.Check is called with the current
                                    // time.
                                    K2Async.Check(DateTime.Now);
                                }

                                // Broadcast user selection of destination queue to each endpoint
                                if (K2Cluster.m_Cluster && dq.m_Modified)
                                {
                                    // The message is the value 3 followed by the queue id. It is
                                    // sent only when running in a cluster and the queue changed.
                                    ArchiveX ax = new ArchiveX();
                                    ax.AddInt32(3);
                                    ax.AddInt32(dq.m_ID);
                                    ax.Update();
                                    K2Cluster.BroadcastDBMessage(ax);
                                }
                            }
                            else
                            {
                                // No resolved users: a message is logged and the method returns
                                // without saving, keeping the stored members.
                                string[] KoInfo = new string[2] { "127.0.0.1", dq.m_Name };
                                K2Server.GetLogger().LogMessage("K2DestQueue.RunDestQueue", 0x5e24, KoInfo);
                                return;
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                // On any failure the queue is reread from the database and saved back. If it is
                // not dynamic, it is also passed to K2Sql.RefreshDestQueue with its stored date,
                // as after a normal run.
                dq = K2Sql.GetDestQueue((int)obj);
                if (dq != null)
                {
                    K2Sql.SaveDestQueue(dq);
                    if (!dq.m_Dynamic) K2Sql.RefreshDestQueue(dq.m_ID, dq.m_Date);
                }
                K2Server.GetLogger().LogExceptionMsg("K2DestQueue.RunDestQueue", 1, new string[] { Ex.Message }, Ex);
            }
        }
    }

    #region Run Order Methods
    /// <summary>
    /// Gets the list of dynamic destination queues
    /// </summary>
    /// <returns>List of destination queues that should be refreshed</returns>
    public static List<int> DynamicDestQueuesGet()
	{
	    // Only the ids are returned; nothing is refreshed here.
	    return K2Sql.GetDestQueues(true);
	}

    /// <summary>
    /// Refreshes every dynamic queue one after another on the calling thread, each under its own
    /// lock.
    /// </summary>
    public static void DynamicDestQueuesRefresh()
    {
        foreach (int dqId in K2Sql.GetDestQueues(true))
        {
            RunDestQueue(dqId);
        }
    }

    #endregion
}
