// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System.Collections.Generic;

namespace Microsoft.SharePoint.Administration
{
    /// <summary>
    /// The instances of a service, by name.
    /// </summary>
    public class SPServiceInstanceCollection
    {
        readonly List<SPPersistedObject> _instances = new List<SPPersistedObject>();

        internal SPServiceInstanceCollection()
        {
        }

        public T GetValue<T>(string name) where T : SPPersistedObject
        {
            foreach (SPPersistedObject instance in _instances)
                if (instance is T && instance.Name == name)
                    return (T)instance;
            return null;
        }
    }
}
