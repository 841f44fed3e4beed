/*
 * Keeps released client connections grouped by connection string and closes each one once its time
 * in the pool runs out. Release files an item under its connection string and schedules TimerFunc
 * on the shared SyncTimer. When the item's time comes, TimerFunc removes it and closes it if it is
 * still pooled. Both methods change m_Pool only while holding its lock.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.Workflow.Client
{
    internal class ConnectionPoolItem
    {
        public IClientCommunication m_Com;
        public string m_ConStr;
        public string m_UserName;
        public int m_TimeInPool;
        public ConnectionPoolItem(IClientCommunication com, string constr, int timeinpool)
        {
            m_Com = com;
            m_ConStr = constr;
            m_TimeInPool = timeinpool;
        }
    }

    internal class ConnectionPool
    {
        public Dictionary<string, Dictionary<ConnectionPoolItem, int>> m_Pool;
        public SyncTimer m_Timer;
        public int m_NewID;

        public void Release(ConnectionPoolItem item)
        {
            lock (m_Pool)
            {
                Dictionary<ConnectionPoolItem, int> list;
                m_Pool.TryGetValue(item.m_ConStr, out list);
                // TryGetValue leaves list null when the connection string has no entry, so the
                // first release for that string creates its inner dictionary.
                if (list == null)
                {
                    list = new Dictionary<ConnectionPoolItem, int>();
                    m_Pool[item.m_ConStr] = list;
                }
                // Dictionary.Add throws if the same item is added again while it is still in the
                // list.
                list.Add(item, 0);
                // With m_TimeInPool of 30, the item expires 30 seconds after this release.
                DateTime timeout = DateTime.Now.AddSeconds(item.m_TimeInPool);
                m_Timer.Add(TimerFunc, item, timeout);
            }
        }

        public void TimerFunc(object state)
        {
            lock (m_Pool)
            {
                ConnectionPoolItem item = (ConnectionPoolItem)state;
                Dictionary<ConnectionPoolItem, int> list;
                m_Pool.TryGetValue(item.m_ConStr, out list);
                // Only items still in their list when the timer fires are closed; otherwise the
                // callback does nothing.
                if (list != null && list.ContainsKey(item))
                {
                    list.Remove(item);
                    // Empty inner dictionaries are dropped, so m_Pool keeps only connection
                    // strings that have pooled items.
                    if (list.Count == 0)
                        m_Pool.Remove(item.m_ConStr);
                    item.m_Com.Close();
                }
            }
        }
    }
}
