using SourceCode.Data.DacClient;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Interfaces;
using System.Data;

namespace SourceCode.SmartObjects.Runtime
{
    /// <summary>
    /// This is client server smart object service
    /// </summary>
    internal class SmartObjectService : ISmartObjectService
    {
        private ISecurityManager _securityManager;

        /// <summary>
        /// SmartObjectService constructor
        /// </summary>
        public SmartObjectService(ISecurityManager securityManager)
        {
            // Kept for the service's lifetime; not used by the query path shown.
            _securityManager = securityManager;
        }

        /// <summary>
        /// Execute sql query reader
        /// </summary>
        public IDataReader ExecuteSQLQueryReader(string query, DacParameterCollection parameters, bool autoAlias, string sessionCookie)
        {
            // Forwards unchanged to SmartObjectClientServer; the session cookie carries the
            // caller's session, and the security manager is not consulted here.
            return SmartObjectClientServer.ExecuteSQLQueryReader(query, parameters, autoAlias, sessionCookie);
        }
    }
}
