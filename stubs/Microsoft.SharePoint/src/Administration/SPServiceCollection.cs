// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Administration
{
    /// <summary>
    /// The services of a farm.
    /// </summary>
    public class SPServiceCollection : List<SPService>
    {
        /// <summary>
        /// The farm's service of the type, or null.
        /// </summary>
        public T GetValue<T>() where T : SPService
        {
            return this.OfType<T>().FirstOrDefault();
        }
    }
}
