// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Administration
{
    /// <summary>
    /// The farm's solution store, which only a farm has.
    /// </summary>
    public class SPSolutionCollection : IEnumerable
    {
        readonly List<SPSolution> _solutions = new List<SPSolution>();

        internal SPSolutionCollection()
        {
        }

        public SPSolution this[string name]
        {
            get { return _solutions.Find(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        public SPSolution this[Guid id]
        {
            get { return _solutions.Find(s => s.Id == id); }
        }

        public SPSolution Add(string solutionPath)
        {
            throw new SPFarmNotAvailableException("The solution store");
        }

        public IEnumerator GetEnumerator()
        {
            return _solutions.GetEnumerator();
        }
    }
}
