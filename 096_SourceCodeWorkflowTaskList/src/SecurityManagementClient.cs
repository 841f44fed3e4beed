/*
 * Connects a SecurityManagementAPI through BaseClientWrapper, which opens the connection inside
 * each constructor, and forwards security-label item lookups to it. Once Dispose has cleared Svr,
 * GetSecurityLabelItem throws an Exception carrying the NullServer text instead of calling the
 * server.
 */
using System;
using System.Security.Principal;

using SourceCode.Hosting.Client;

namespace SourceCode.Workflow.TaskList
{
    public class SecurityManagementClient : BaseClientWrapper<SecurityManagementAPI>
    {
        protected override string NullServer
        {
            get { return "Security Management Server is null"; }
        }

        public SecurityManagementClient(string serverName, uint serverPort)
            : base(serverName, serverPort)
        {
        }

        public SecurityManagementClient(string serverName, int serverPort)
            : base(serverName, serverPort)
        {
        }

        public SecurityManagementClient(string connectionString)
            : base(connectionString)
        {
        }

        public object GetSecurityLabelItem(string securityLabel, string itemName)
        {
            if (Svr != null)
                return Svr.GetSecurityLabelItem(securityLabel, itemName);
            throw new Exception(NullServer);
        }
    }
}
