// Stand-in for the dependency service's client: only the members its callers use.
using SourceCode.Hosting.Client.BaseAPI;

namespace SourceCode.Dependancy.Client
{
    /// <summary>
    /// Records dependencies through the host server's dependency service, on the connection made by
    /// CreateConnection and opened with a host connection string.
    /// </summary>
    public class DependancyClient : BaseAPI
    {
        internal const string SERVERQUALIFIEDNAME = "SourceCode.Dependancy.Service.DependancyHostServer";

        /// <summary>
        /// Records that the child depends on the parent.
        /// </summary>
        public void CreateDependancy(DependancyObject parent, DependancyObject child)
        {
            base.RemoteSessionCall(SERVERQUALIFIEDNAME, "CreateDependancy",
                parent.Class.Id.ToString(), parent.Id, parent.Name, parent.Version, parent.ExtraData,
                child.Class.Id.ToString(), child.Id, child.Name, child.Version, child.ExtraData);
        }
    }
}
