/*
 * Collects server activity counts in static fields guarded by one lock and publishes them to
 * performance counters from a single background thread. Callers use the Increment and Decrement
 * methods, which add to pending tallies under m_Sync. Every UpdateInterval milliseconds the
 * worker, when UpdateEnabled is set, adds those tallies to counters, sets the
 * concurrent-connection level, refreshes process and SQL-derived totals, then zeroes the
 * per-interval tallies. Init must run before any Increment call, because it creates the lock, the
 * event and the thread. Since all state is static, disposing any instance stops the shared worker
 * and monitor.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Threading;

using SourceCode.Logging;
using SourceCode.PerformanceMonitoring;

internal class K2PerfMon : IDisposable
{
	/// <summary>
	/// Shared by all instances; Init creates it only when it is null and reuses it otherwise.
	/// </summary>
	private static PerformanceMonitor m_PerfMon = null;

	private static Thread m_PerfMonWorkerThread = null;
	/// <summary>
	/// Lets Dispose wake the worker early instead of waiting out the rest of an interval.
	/// </summary>
	private static AutoResetEvent m_Event = null;

	/// <summary>
	/// Stays null until Init runs, so calling an Increment or Decrement method before Init makes
	/// Monitor.Enter throw ArgumentNullException.
	/// </summary>
	private static object m_Sync = null;
	
    private static bool m_Running;
    private static bool m_UpdateEnabled;

	/// <summary>
	/// Interval in milliseconds, read on every wait, so a new value takes effect after the current
	/// wait ends.
	/// </summary>
	private static int m_UpdateInterval;
	/// <summary>
	/// These tallies hold only what happened since the last pass; m_ConcurrentConnections instead
	/// holds a running level that only Init resets.
	/// </summary>
	private static long m_BytesSent;
	private static long m_BytesReceived;
	private static long m_ProcessStarted;
	private static long m_WorklistOpens;
	private static long m_ItemsFinished;
	private static long m_ConnectionsOpened;
	private static long m_ConcurrentConnections;
	
	
	/// <summary>
	/// EnumToName turns each member into its counter name, so renaming a member changes which
	/// counter it writes.
	/// </summary>
	public enum K2Counter
	{
		TCP_Connections_Opened,
		TCP_Connections_Opened_Per_Second,
		TCP_Concurrent_Connections,
		TCP_Bytes_Sent_Total,
		TCP_Bytes_Sent_Per_Second,
		TCP_Bytes_Received_Total,
		TCP_Bytes_Received_Per_Second,
		Process_Memory_Usage,
		Process_Thread_Count,
		Process_Modules_Loaded,
		K2_Processes_Started,
		K2_Processes_Started_Per_Second,
		K2_Worklist_Opens,
		K2_Worklist_Opens_Per_Second,
		K2_Worklist_Items_Finished,
		K2_Worklist_Items_Finished_Per_Second,
		K2_Processes_Total_Error,
		K2_Processes_Total_Running,
		K2_Processes_Total_Active,
		K2_Processes_Total_Stopped,
		K2_Processes_Total_Deleted,
		K2_Processes_Total_Completed,
		K2_Processes_Total_Escalated,
		K2_Process_Total_WaitStart
	}

    public K2PerfMon()
	{
		// Clears the shared monitor, so the next Init builds a new one.
		m_PerfMon = null;
	}

    // dispose this object's used resources (this can be called more than once)
    private void Dispose_DoWork()
    {
        // stop the worker thread before the monitor it publishes to
        m_Running = false;
        if (m_PerfMonWorkerThread != null)
        {
            // Setting the event before Join wakes the worker from WaitOne so it sees m_Running
            // false and exits promptly.
            m_Event.Set();
            m_PerfMonWorkerThread.Join();
            m_PerfMonWorkerThread = null;
        }

        // dispose our performance counters
        if (m_PerfMon != null)
        {
            // Runs after the join, so no pass can still be writing to the monitor while it stops.
            m_PerfMon.StopMonitor();
        }
    }

	public static void Init() 
	{
		// A value of 0 or less becomes 5000; a positive value set through UpdateInterval before
		// Init, such as 1000, is kept.
		m_UpdateInterval = (m_UpdateInterval > 0) ? m_UpdateInterval : 5000;		
		m_BytesSent = 0;
		m_BytesReceived = 0;
		m_ConnectionsOpened = 0;
		m_ConcurrentConnections = 0;
		m_ProcessStarted = 0;
		m_ItemsFinished = 0;
		m_WorklistOpens = 0;
		
		if (null == m_PerfMon)
		{
			m_PerfMon = new PerformanceMonitor("K2 Server");
		}

		m_PerfMon.PerfMonCategoryDescription = "Performance Counters for K2 Server.";
		// StartMonitor is called on every Init, even when the monitor already exists.
		m_PerfMon.StartMonitor();
		
		if (null == m_Sync)
		{
			m_Event = new AutoResetEvent(false);
			m_Sync = new object();
		}
		
		// Only one worker thread runs over the shared fields; later calls to Init reuse it.
		if (!m_Running)
		{
			m_Running = true;
			m_PerfMonWorkerThread = new Thread(new ThreadStart(K2PerfMon.PerfMonWorkerThread));
			m_PerfMonWorkerThread.IsBackground = true;
			m_PerfMonWorkerThread.Start();
		}
	}
	
	public static bool UpdateEnabled
	{
		get { return m_UpdateEnabled; }
		set { m_UpdateEnabled = value; }
	}	
	
	public static int UpdateInterval
	{
		get { return m_UpdateInterval; }
		set { m_UpdateInterval = value; }
	}
    
	public static void IncrementBytesSent(long bytecount)
	{ 
        // ensure we only let 1 thread process this section
        Monitor.Enter(m_Sync);
        try
        {
			// The count is added without a range check, so a negative bytecount lowers the pending
			// tally.
			m_BytesSent += bytecount;       
        }
        finally
        {
            Monitor.Exit(m_Sync);
        }       
	}
	
	public static void IncrementBytesReceived(long bytecount)
	{ 
		// ensure we only let 1 thread process this section
        Monitor.Enter(m_Sync);
        try
        {
			m_BytesReceived += bytecount;       
        }
        finally
        {
            Monitor.Exit(m_Sync);
        }     
	}

	public static void IncrementProcessesStarted()
	{ 
        // ensure we only let 1 thread process this section
        Monitor.Enter(m_Sync);
        try
        {
			m_ProcessStarted += 1;    
        }
        finally
        {
            Monitor.Exit(m_Sync);
        }       
	}

	public static void IncrementWorklistOpens()
	{ 
        // ensure we only let 1 thread process this section
        Monitor.Enter(m_Sync);
        try
        {
			m_WorklistOpens += 1;
        }
        finally
        {
            Monitor.Exit(m_Sync);
        }     
	}

	public static void IncrementWorklistItemsFinished()
	{ 
        // ensure we only let 1 thread process this section
        Monitor.Enter(m_Sync);
        try
        {
            m_ItemsFinished += 1;
        }
        finally
        {
            Monitor.Exit(m_Sync);
        }    
	}
	
	public static void IncrementConnectionsOpened()
	{ 
        // ensure we only let 1 thread process this section
        Monitor.Enter(m_Sync);
        try
        {
			m_ConnectionsOpened += 1; 
        }
        finally
        {
            Monitor.Exit(m_Sync);
        }     
	}

	public static void IncrementConcurrentConnections()
	{ 
        // ensure we only let 1 thread process this section
        Monitor.Enter(m_Sync);
        try
        {
			m_ConcurrentConnections += 1;
        }
        finally
        {
            Monitor.Exit(m_Sync);
        }     
	}

	public static void DecrementConcurrentConnections()
	{ 
        // ensure we only let 1 thread process this section
        Monitor.Enter(m_Sync);
        try
        {
			// Nothing stops this from going below zero if decrements outnumber increments.
			m_ConcurrentConnections -= 1;      
        }
        finally
        {
            Monitor.Exit(m_Sync);
        }     
	}
	
	private static string EnumToName(Enum k2counter)
	{ 
		// For example, TCP_Bytes_Sent_Total becomes "TCP Bytes Sent Total".
		return k2counter.ToString().Replace("_"," ");
	}
	
	private static void PerfMonWorkerThread()
	{
		Exception exp = null;

		while (m_Running)
		{
            // ensure we only let 1 thread process this section
            Monitor.Enter(m_Sync);
            try
            {
				// When updates are disabled, the tallies are still zeroed below, so that
				// interval's activity never reaches the counters.
				if (m_UpdateEnabled == true)
				{
					IncrementCounterBy((Enum)K2Counter.TCP_Bytes_Sent_Total, m_BytesSent);
					// The total and the per-second counter receive the same interval tally; for
					// example, 3000 bytes sent adds 3000 to each.
					IncrementCounterBy((Enum)K2Counter.TCP_Bytes_Sent_Per_Second, m_BytesSent);
				
					IncrementCounterBy((Enum)K2Counter.TCP_Bytes_Received_Total, m_BytesReceived);
					IncrementCounterBy((Enum)K2Counter.TCP_Bytes_Received_Per_Second, m_BytesReceived);
				
					IncrementCounterBy((Enum)K2Counter.K2_Processes_Started, m_ProcessStarted);
					IncrementCounterBy((Enum)K2Counter.K2_Processes_Started_Per_Second, m_ProcessStarted);

					IncrementCounterBy((Enum)K2Counter.K2_Worklist_Items_Finished, m_ItemsFinished);
					IncrementCounterBy((Enum)K2Counter.K2_Worklist_Items_Finished_Per_Second, m_ItemsFinished);

					IncrementCounterBy((Enum)K2Counter.K2_Worklist_Opens, m_WorklistOpens);
					IncrementCounterBy((Enum)K2Counter.K2_Worklist_Opens_Per_Second, m_WorklistOpens);

					IncrementCounterBy((Enum)K2Counter.TCP_Connections_Opened, m_ConnectionsOpened);
					IncrementCounterBy((Enum)K2Counter.TCP_Connections_Opened_Per_Second, m_ConnectionsOpened);
					
					// The level is set rather than added because it carries across intervals; for
					// example, 5 opens and 2 closes publish 3.
					SetCounterValue((Enum)K2Counter.TCP_Concurrent_Connections, m_ConcurrentConnections);

					// This runs inside the lock, so the SQL queries also hold up every Increment
					// caller until the pass ends.
					RefreshGlobalCounters();
				}
				
				// Zeroing happens whether or not updates are enabled; the concurrent-connection
				// level is left alone.
				m_BytesSent = 0;
				m_BytesReceived = 0;
				m_ProcessStarted = 0;
				m_ItemsFinished = 0;
				m_WorklistOpens = 0;
				m_ConnectionsOpened = 0;
            }
			catch(Exception exception)
			{
				// The exception is logged and the loop goes on; if the throw came before the
				// zeroing, the tallies keep their values into the next pass.
				exp = exception;
				K2Server.GetLogger().LogExceptionMsg("K2PerfMon::PerfMonWorkerThread", 1, null, exp);
			}
            finally
			{
				Monitor.Exit(m_Sync);
			}
			// The wait happens outside the lock, so the Increment methods are only held up while
			// a pass is publishing.
			m_Event.WaitOne(m_UpdateInterval);
		}
	}
	
	private static void SetCounterValue(Enum k2counter, long countervalue)
	{
		m_PerfMon.SetCounterValue(EnumToName(k2counter), countervalue);	
	}
	
	private static void IncrementCounter(Enum k2counter)
	{
		m_PerfMon.IncrementCounterValue(EnumToName(k2counter));		
	}
	
	private static void IncrementCounterBy(Enum k2counter, long countervalue)
	{
		m_PerfMon.IncrementCounterValueBy(EnumToName(k2counter), countervalue);			
	}
	
	private static void RefreshGlobalCounters()
	{
		IDictionary procstats;
		// Each pass takes a fresh snapshot of this process's module count, thread count and
		// working set.
		Process currentprocess = Process.GetCurrentProcess();
		
		// process stats
		long modulescount = currentprocess.Modules.Count;
		m_PerfMon.SetCounterValue(EnumToName((Enum)K2Counter.Process_Modules_Loaded), modulescount);
		
		long threadcount = currentprocess.Threads.Count;
		m_PerfMon.SetCounterValue(EnumToName((Enum)K2Counter.Process_Thread_Count), threadcount);
		
		long memory = currentprocess.WorkingSet64;		
		m_PerfMon.SetCounterValue(EnumToName((Enum)K2Counter.Process_Memory_Usage), memory);

		// global process stats from sql
		procstats = K2Sql.GetProcStats();
		
		// The SQL totals are set, not added, because each query returns a whole count rather than
		// a change.
		long errorcount = Convert.ToInt64(procstats["ErrorCount"]);
		m_PerfMon.SetCounterValue(EnumToName(K2Counter.K2_Processes_Total_Error), errorcount);

		long runningcount = Convert.ToInt64(procstats["RunningCount"]);
		m_PerfMon.SetCounterValue(EnumToName(K2Counter.K2_Processes_Total_Running), runningcount);
		
		long activecount = Convert.ToInt64(procstats["ActiveCount"]);
		m_PerfMon.SetCounterValue(EnumToName(K2Counter.K2_Processes_Total_Active), activecount);
		
		long stoppedcount = Convert.ToInt64(procstats["StoppedCount"]);
		m_PerfMon.SetCounterValue(EnumToName(K2Counter.K2_Processes_Total_Stopped), stoppedcount);

		long deletedcount = Convert.ToInt64(procstats["DeletedCount"]);
		m_PerfMon.SetCounterValue(EnumToName(K2Counter.K2_Processes_Total_Deleted), deletedcount);

		long completedcount = Convert.ToInt64(procstats["CompletedCount"]);
		m_PerfMon.SetCounterValue(EnumToName(K2Counter.K2_Processes_Total_Completed), completedcount);

		long escalatedcount = Convert.ToInt64(procstats["EscalatedCount"]);
		m_PerfMon.SetCounterValue(EnumToName(K2Counter.K2_Processes_Total_Escalated), escalatedcount);

		// get additional global stats
		procstats = K2Sql.GetProcStats2();

		long waitstartcount = Convert.ToInt64(procstats["WaitStartCount"]);
		m_PerfMon.SetCounterValue(EnumToName(K2Counter.K2_Process_Total_WaitStart), waitstartcount);

	}

    // dispose shared resources
    protected virtual void Dispose(bool disposing)
    {
        // There is no finalizer, so the false path does nothing and cleanup only happens through
        // Dispose.
        if (disposing)
        {
            Dispose_DoWork();
        }
    }

    public void Dispose()
    {
        // Because the fields are static, this stops publishing for every user of the class, not
        // just this instance.
        Dispose(true);

        // let the garbage collector know, that this object has already been cleaned up...
        // no need to call the destructor
        GC.SuppressFinalize(this);
    }
}
