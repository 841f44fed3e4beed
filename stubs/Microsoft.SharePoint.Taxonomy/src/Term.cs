// Stand-in for SharePoint Server's managed metadata (see the project file): only the members the
// SharePoint web services call.
using System;

namespace Microsoft.SharePoint.Taxonomy
{
    /// <summary>
    /// One term of the term store.
    /// </summary>
    public class Term
    {
        internal Term(Guid id, string name)
        {
            Id = id;
            Name = name;
        }

        public Guid Id { get; private set; }

        public string Name { get; private set; }
    }
}
