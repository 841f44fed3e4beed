// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Administration
{
    /// <summary>
    /// The timer jobs of a web application. It is enumerated over a copy, so a job may be deleted
    /// while the jobs are walked.
    /// </summary>
    public class SPJobDefinitionCollection : IEnumerable<SPJobDefinition>
    {
        readonly List<SPJobDefinition> _jobs = new List<SPJobDefinition>();

        internal SPJobDefinitionCollection()
        {
        }

        public int Count
        {
            get { return _jobs.Count; }
        }

        public SPJobDefinition this[int index]
        {
            get { return _jobs[index]; }
        }

        internal void Add(SPJobDefinition job)
        {
            if (!_jobs.Contains(job))
                _jobs.Add(job);
        }

        internal void Remove(SPJobDefinition job)
        {
            _jobs.Remove(job);
        }

        public IEnumerator<SPJobDefinition> GetEnumerator()
        {
            return new List<SPJobDefinition>(_jobs).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
