/*
 * Merges requested admin, export and impersonation flags into one account's workflow server
 * permissions and saves the full permission list back; disposing closes the connection if one
 * exists.
 */
using System;
using SourceCode.Workflow.Management;

namespace SourceCode.ServerManagement
{
    /// <summary>
    /// Grants accounts their rights on the workflow server.
    /// </summary>
    public class ServerRightsManagement : IDisposable
    {
        private WorkflowManagementServer _server;

        public ServerRightsManagement(string hostServerName, uint hostServerPort)
        {
            _server = new WorkflowManagementServer(hostServerName, hostServerPort);
        }

        /// <summary>
        /// Gives the account the administration, export and impersonation rights asked, on top of
        /// those it holds.
        /// </summary>
        public void AddK2User(string userName, bool admin, bool export, bool canImpersonate)
        {
            _server.Open();
            AdminPermissions permissions = _server.GetAdminPermissions();
            AdminPermission permission = permissions[userName];
            // An account without an entry gets a new one added to the list, so the update below
            // creates it.
            if (permission == null)
            {
                permission = new AdminPermission();
                permission.UserName = userName;
                permissions.Add(permission);
            }
            // The OR only adds rights: passing false keeps an existing right, so Admin true with
            // admin false stays true.
            permission.Admin |= admin;
            permission.Export |= export;
            permission.CanImpersonate |= canImpersonate;
            _server.UpdateAdminUsers(permissions);
        }

        public void Dispose()
        {
            // After the first Dispose, _server is null, so a second call skips the close.
            if (_server != null && _server.Connection != null)
            {
                _server.Connection.Close();
            }
            _server = null;
        }
    }
}
