// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Administration
{
    /// <summary>
    /// The application pools of a web service.
    /// </summary>
    public class SPApplicationPoolCollection : IEnumerable
    {
        readonly List<SPApplicationPool> _pools = new List<SPApplicationPool>();

        internal SPApplicationPoolCollection()
        {
        }

        public void Add(SPApplicationPool pool)
        {
            _pools.Add(pool);
        }

        public T GetValue<T>(string name) where T : SPApplicationPool
        {
            return (T)_pools.Find(p => p is T && string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public void Remove(Guid id)
        {
            _pools.RemoveAll(p => p.Id == id);
        }

        public IEnumerator GetEnumerator()
        {
            return new List<SPApplicationPool>(_pools).GetEnumerator();
        }
    }
}
