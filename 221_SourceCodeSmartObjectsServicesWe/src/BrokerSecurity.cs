/*
 * Decides whether the current session's user may call a method found by reflection. Methods with
 * no AccessMethodAttribute, or with one marked ServerAdmin, are allowed only for workflow server
 * administrators, and all other methods are allowed. The admin check gets a connection string for
 * the session cookie from the security manager, then asks a workflow management server whether the
 * current user is an admin.
 */
using System.Linq;
using System.Reflection;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Services.WebApiSettings.Security;
using SourceCode.Workflow.Management;

namespace SourceCode.SmartObjects.Services.WebApiSettings
{
    internal class BrokerSecurity
    {
        private IServerMarshaling _serverMarshaling;
        private ISessionManager _sessionManager;
        private ISecurityManager _securityManager;

        internal BrokerSecurity(IServerMarshaling serverMarshalling, ISessionManager sessionManager, ISecurityManager securityManager)
        {
            _serverMarshaling = serverMarshalling;
            _sessionManager = sessionManager;
            _securityManager = securityManager;
        }

        internal bool IsUserAuthorized(MethodInfo methodInfo)
        {
            // Distinct then SingleOrDefault gives null when no attribute is present, and throws
            // InvalidOperationException if more than one distinct attribute remains.
            var accessSecurity = methodInfo.GetCustomAttributes<AccessMethodAttribute>(false).OfType<AccessMethodAttribute>().Distinct().SingleOrDefault();
            // A missing attribute counts the same as ServerAdmin = true, so unmarked methods need
            // an admin by default, while ServerAdmin = false skips the check.
            if (accessSecurity == null || accessSecurity?.ServerAdmin == true)
            {
                if (!IsServerAdmin())
                {
                    return false;
                }
            }

            return true;
        }

        private bool IsServerAdmin()
        {
            bool result = false;
            // If any of the three dependencies is null, the result stays false, so admin-only
            // methods are refused.
            if (_serverMarshaling != null && _securityManager != null && _sessionManager != null)
            {
                string connectionString = _securityManager.GetSessionConnectionString(_sessionManager.CurrentSessionCookie);

                WorkflowManagementServer server = new WorkflowManagementServer();
                using (var connection = server.CreateConnection())
                {
                    try
                    {
                        server.Connection.Open(connectionString);
                        result = server.IsCurrentUserAdmin();
                    }
                    finally
                    {
                        // Closing in finally shuts the opened connection even when the admin query
                        // throws.
                        server.Connection.Close();
                    }
                }
            }

            return result;
        }
    }
}
