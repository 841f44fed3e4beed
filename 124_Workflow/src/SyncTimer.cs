/*
 * Runs callbacks at scheduled times on one background thread. Schedules are held in three parallel
 * lists sorted by time and locked through m_Times. Add and Remove signal the event when the
 * earliest entry changes, so the thread recomputes its wait. After a timeout the thread rechecks
 * the head under the lock, removes it, and then calls it outside the lock.
 */
using System;
using System.Collections.Generic;
using System.Threading;

internal class SyncTimerItem
{
    public SyncTimerFunc m_Func;
    public object m_State;
    public SyncTimerItem(SyncTimerFunc func, object state)
    {
        m_Func = func;
        m_State = state;
    }
}

public class SyncTimer
{
    /// <summary>
    /// Index i in each of the three lists describes one scheduled call; all three are changed
    /// together under the m_Times lock.
    /// </summary>
    internal List<DateTime> m_Times = new List<DateTime>();
    internal List<SyncTimerFunc> m_Funcs = new List<SyncTimerFunc>();
    internal List<object> m_States = new List<object>();
    internal AutoResetEvent m_Event = new AutoResetEvent(false);
    internal Thread m_Thread;

    public SyncTimer()
    {
        m_Thread = new Thread(ThreadFunc);
        m_Thread.IsBackground = true;
        m_Thread.Start();
    }

    public void Add(SyncTimerFunc func, object state, DateTime time)
    {
        // Add the time so the list is in order of: earliest -> latest.
        Monitor.Enter(m_Times);
        // When the time is not found, BinarySearch returns the bitwise complement of the insertion
        // point, e.g. -3 becomes index 2.
        int i = m_Times.BinarySearch(time);
        if (i < 0)
            i = ~i;

        m_Times.Insert(i, time);
        m_Funcs.Insert(i, func);
        m_States.Insert(i, state);

        // if we are the first, then update the event so the thread wakes up
        if (i == 0)
            m_Event.Set();

        Monitor.Exit(m_Times);
    }

    public void Remove(object o)
    {
        Monitor.Enter(m_Times);
        // Only the first entry whose state equals o is removed.
        int i = m_States.IndexOf(o);
        if (i >= 0)
        {
            m_Times.RemoveAt(i);
            m_Funcs.RemoveAt(i);
            m_States.RemoveAt(i);
            if (i == 0)
                m_Event.Set();
        }

        Monitor.Exit(m_Times);
    }

    internal void ThreadFunc()
    {
        while (true)
        {
            int ms;
            object state;
            SyncTimerFunc func;
            object oldstate = null;
            Monitor.Enter(m_Times);
            if(m_Times.Count == 0)
                ms = -1;
            else
            {
                // The wait is clamped to int.MaxValue so that far-off times fit the cast; a time
                // 2.5 seconds ahead gives 2500.
                ms = (int)Math.Min(m_Times[0].Subtract(DateTime.Now).TotalMilliseconds, int.MaxValue);
                ms = ms < 0 ? 0 : ms;				// no negative numbers please
                // The head's state is kept so the thread can tell, after waiting, whether the head
                // was replaced.
                oldstate = m_States[0];
            }
            Monitor.Exit(m_Times);

            // wait for next timeout
            if (!m_Event.WaitOne(ms, false))
            {
                func = null;
                state = null;

                // now lock the actual items
                Monitor.Enter(m_Times);
                if (m_Times.Count != 0)
                {
                    state = m_States[0];

                    // Is it the same state and is it due? if not then restart the loop
                    if (!object.Equals(state, oldstate) || m_Times[0] > DateTime.Now)
                    {
                        Monitor.Exit(m_Times);
                        continue;
                    }

                    func = m_Funcs[0];
                    m_Funcs.RemoveAt(0);
                    m_States.RemoveAt(0);
                    m_Times.RemoveAt(0);
                }
                Monitor.Exit(m_Times);

                // The callback runs after the lock is released, so other threads can Add or Remove
                // meanwhile; a slow callback delays later entries.
                if(func!=null)
                    func(state);
            }
        }
    }
}
