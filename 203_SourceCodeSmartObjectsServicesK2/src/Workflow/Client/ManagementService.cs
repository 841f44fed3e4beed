/*
 * Runs worklist, process-start, user status and sharing operations through a
 * SourceCode.Workflow.Client connection on behalf of the broker's user. GetConnection opens that
 * connection with the session setup and impersonates BrokerBase.UserName when the connected user
 * differs. Every other method takes its connection from GetConnection and disposes it with a using
 * declaration. Methods that target a named user compare that name with the broker user
 * case-insensitively. They call the server overload without a user name for the broker user and
 * the overload taking userName for anyone else.
 */
using System;
using System.Linq;
using System.Text;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Services.K2Management.Extensions;
using SourceCode.SmartObjects.Services.K2Management.Attributes;
using SourceCode.SmartObjects.Services.K2Management.Workflow.Management;

namespace SourceCode.SmartObjects.Services.K2Management.Workflow.Client
{
    public class ManagementService : K2ManagementServerBase
    {
        public ManagementService(BrokerBase brokerBase) : base(brokerBase)
        {
        }

        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        [AccessMethod(BrokerType.Workspace, AuthorizationInfo.Everyone)]
        public ClientWorklistItem[] GetClientWorklistItems()
        {
            using var server = GetConnection();
            var worklistCriteria = new SourceCode.Workflow.Client.WorklistCriteria();
            // Items are sorted by status, descending, and sleeping items are filtered out.
            worklistCriteria.AddSortField(SourceCode.Workflow.Client.WCField.Status, SourceCode.Workflow.Client.WCSortOrder.Descending);
            worklistCriteria.AddFilterField(SourceCode.Workflow.Client.WCField.WorklistItemStatus, SourceCode.Workflow.Client.WCCompare.NotEqual, SourceCode.Workflow.Client.WorklistStatus.Sleep);
            // Two owner filters, one for the current user's items ("Me") and one for other owners'
            // items ("Other"), are added with the Or operator.
            worklistCriteria.AddFilterField(SourceCode.Workflow.Client.WCLogical.Or, SourceCode.Workflow.Client.WCField.WorklistItemOwner, "Me", SourceCode.Workflow.Client.WCCompare.Equal, SourceCode.Workflow.Client.WCWorklistItemOwner.Me);
            worklistCriteria.AddFilterField(SourceCode.Workflow.Client.WCLogical.Or, SourceCode.Workflow.Client.WCField.WorklistItemOwner, "Other", SourceCode.Workflow.Client.WCCompare.Equal, SourceCode.Workflow.Client.WCWorklistItemOwner.Other);
            var worklist = server.OpenWorklist(worklistCriteria).Cast<SourceCode.Workflow.Client.WorklistItem>();

            // ToArray runs the deferred conversion before the using declaration disposes the
            // connection.
            return ClientWorklistItem.GetEnumerable(worklist).ToArray();
        }

        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public int StartProcessInstance(ProcessInstance ProcessInstance, bool Sync = false)
        {
            using var server = this.GetConnection();
            // The instance is created from the full process name and version. Update copies the
            // folio and data field values onto it, and it must run before StartProcessInstance for
            // the started instance to carry them.
            var instance = server.CreateProcessInstance(ProcessInstance.ProcessFullName, ProcessInstance.Version);
            ProcessInstance.Update(instance);
            server.StartProcessInstance(instance, Sync);
            // The ID is read after the start call returns; Sync is passed through unchanged.
            return instance.ID;
        }

        /// <summary>
        /// On success the caller owns the open connection and must dispose it.
        /// </summary>
        internal SourceCode.Workflow.Client.Connection GetConnection()
        {
            var server = new SourceCode.Workflow.Client.Connection();

            try
            {
                server.Open(this.BrokerBase.SessionWorkflowConnectionSetup);
                // The broker user name is compared with the connected user's FQN, ignoring case.
                // If User or FQN is null, Equals returns false and impersonation happens.
                if (!this.BrokerBase.UserName.Equals(server?.User?.FQN, StringComparison.InvariantCultureIgnoreCase))
                {
                    server.ImpersonateUser(this.BrokerBase.UserName);
                }
                return server;
            }
            catch
            {
                // If opening or impersonating fails, the connection is disposed and the original
                // exception is rethrown.
                server?.Dispose();
                throw;
            }
        }

        internal Management.WorklistShare GetCurrentSharingSettings(SourceCode.Workflow.Management.ShareType shareType, string userName)
        {
            using var server = GetConnection();
            // The management ShareType is mapped to the client ShareType by name, ignoring case. A
            // name with no client counterpart makes Enum.Parse throw ArgumentException.
            var clientShareType = (SourceCode.Workflow.Client.ShareType)Enum.Parse(typeof(SourceCode.Workflow.Client.ShareType), shareType.ToString(), true);
            return Management.WorklistShare.Convert(GetCurrentSharingSettings(server, userName, clientShareType), userName, CacheClient.UserRoleManager);
        }

        internal string GetUserStatus(string userName)
        {
            using var server = GetConnection();
            // The broker's own status uses the overload without a user name; any other user's
            // status is read by name. The result is returned as text.
            var userStatuses = this.BrokerBase.UserName.Equals(userName, StringComparison.InvariantCultureIgnoreCase) ? server.GetUserStatus() : server.GetUserStatus(userName);
            return userStatuses.ToString();
        }

        internal void SetUserStatus(string userName, SourceCode.Workflow.Client.UserStatuses userStatuses)
        {
            using var server = GetConnection();
            if (this.BrokerBase.UserName.Equals(userName, StringComparison.InvariantCultureIgnoreCase))
            {
                server.SetUserStatus(userStatuses);
            }
            else
            {
                server.SetUserStatus(userName, userStatuses);
            }
        }

        internal bool ShareWorkList(Management.WorklistShare worklistShare, SourceCode.Workflow.Client.ShareType shareType, string userName)
        {
            using var server = this.GetConnection();
            // The incoming share is converted first to the management form and then to the client
            // form.
            var share = Management.WorklistShare.Convert(worklistShare).ConvertToClient();
            var existingShare = this.GetCurrentSharingSettings(server, userName, shareType);
            // If sharing settings already exist, the new share is merged into them and the merged
            // object is sent. Otherwise the new share is sent on its own.
            if (existingShare != null)
            {
                existingShare.Merge(share);
                share = existingShare;
            }

            return this.BrokerBase.UserName.Equals(userName, StringComparison.InvariantCultureIgnoreCase) ? server.ShareWorkList(share) : server.ShareWorkList(userName, share);
        }

        /// <summary>
        /// Takes an already open connection so callers can reuse their own, and returns the
        /// out-of-office settings from the current sharing settings.
        /// </summary>
        SourceCode.Workflow.Client.WorklistShare GetCurrentSharingSettings(SourceCode.Workflow.Client.Connection server, string userName, SourceCode.Workflow.Client.ShareType clientShareType)
        {
            return this.BrokerBase.UserName.Equals(userName, StringComparison.InvariantCultureIgnoreCase)
                ? server.GetCurrentSharingSettings(clientShareType).GetUserOutOfOfficeSettings()
                : server.GetCurrentSharingSettings(userName, clientShareType).GetUserOutOfOfficeSettings();
        }
    }
}
