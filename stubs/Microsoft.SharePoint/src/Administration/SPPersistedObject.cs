// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System;

namespace Microsoft.SharePoint.Administration
{
    /// <summary>
    /// An object SharePoint keeps in its configuration: a name, an id and a parent.
    /// </summary>
    public abstract class SPPersistedObject
    {
        protected SPPersistedObject()
        {
        }

        protected SPPersistedObject(string name, SPPersistedObject parent)
        {
            Name = name;
            Parent = parent;
            Id = Guid.NewGuid();
        }

        public string Name { get; set; }

        public Guid Id { get; set; }

        public SPPersistedObject Parent { get; private set; }

        public virtual void Update()
        {
        }

        public virtual void Delete()
        {
        }
    }
}
