// Stand-in for SharePoint Server's managed metadata (see the project file): only the members the
// SharePoint web services call.
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Taxonomy
{
    /// <summary>
    /// The term store a site collection reads its terms from, kept in memory for the life of the
    /// process and shared by every site.
    /// </summary>
    public class TaxonomySession
    {
        private static readonly Dictionary<Guid, Term> Terms = new Dictionary<Guid, Term>();

        public TaxonomySession(SPSite site)
        {
        }

        /// <summary>
        /// Null when the store holds no term with the id.
        /// </summary>
        public Term GetTerm(Guid id)
        {
            Term term;
            lock (Terms)
                Terms.TryGetValue(id, out term);
            return term;
        }

        public Term CreateTerm(string name, Guid id)
        {
            Term term = new Term(id, name);
            lock (Terms)
                Terms[id] = term;
            return term;
        }
    }
}
