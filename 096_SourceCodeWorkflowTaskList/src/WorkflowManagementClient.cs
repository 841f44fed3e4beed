/*
 * Wraps a workflow management server connection held by the base class. Every instance method
 * checks IsOpen and forwards its arguments to Svr, and otherwise throws a plain Exception carrying
 * the NullServer text. The four constructor overloads hand a server name and port, an
 * impersonation flag, or a connection string to the base.
 */
using System;
using System.Security.Principal;
using SourceCode.Workflow.Management;

namespace SourceCode.Workflow.TaskList
{
    //derived class encapsulates direct use of Management server
    public class WorkflowManagementClient : BaseClientWrapper<WorkflowManagementServer>
    {
        /// <summary>
        /// Message used by every guard below when the connection is not open.
        /// </summary>
        protected override string NullServer
        {
            get { return "Workflow Management Server is null"; }
        }

        /// <summary>
        /// If the process runs as the system account, it impersonates its own identity; otherwise
        /// Impersonate(IntPtr.Zero) reverts the thread to the process identity. Either way,
        /// disposing the returned context undoes the impersonation.
        /// </summary>
        protected override WindowsImpersonationContext Impersonate()
        {
            return WindowsIdentity.GetCurrent().IsSystem ?
                WindowsIdentity.GetCurrent().Impersonate() : WindowsIdentity.Impersonate(IntPtr.Zero);
        }

        public WorkflowManagementClient(string serverName, uint serverPort)
            : base(serverName, serverPort)
        {
        }

        public WorkflowManagementClient(string serverName, uint serverPort, bool impersonate)
            : base(serverName, serverPort, impersonate)
        {
        }

        /// <summary>
        /// Overload taking a signed port, passed through to the matching base constructor.
        /// </summary>
        public WorkflowManagementClient(string serverName, int serverPort)
            : base(serverName, serverPort)
        {
        }

        public WorkflowManagementClient(string connectionString)
            : base(connectionString)
        {
        }

        #region Instance Methods

        public ProcessSets GetUserParticipatingProcesses(string userName)
        {
            if (IsOpen)
                return Svr.GetUserParticipatingProcesses(userName);
            throw new Exception(NullServer);
        }

        public Activities GetProcessActivities(string usernName, int procID)
        {
            if (IsOpen)
                return Svr.GetProcessActivities(usernName, procID);
            throw new Exception(NullServer);
        }

        public WorklistShares GetCurrentSharingSettings(string userName)
        {
            // Always asks for out-of-office shares (ShareType.OOF), so other share types cannot be
            // read through this method.
            if (IsOpen)
                return Svr.GetCurrentSharingSettings(userName, ShareType.OOF);
            throw new Exception(NullServer);
        }

        public bool UnShare(string userName, WorklistShare workListShare)
        {
            if (IsOpen)
                return Svr.UnShare(userName, workListShare);
            throw new Exception(NullServer);
        }

        public UserStatuses GetUserStatus(string userName)
        {
            if (IsOpen)
                return Svr.GetUserStatus(userName);
            throw new Exception(NullServer);
        }

        public bool ShareWorkList(string userName, WorklistShare wlShare)
        {
            if (IsOpen)
                return Svr.ShareWorkList(userName, wlShare);
            throw new Exception(NullServer);
        }

        public bool SetUserStatus(string userName, UserStatuses userStatus)
        {
            if (IsOpen)
                return Svr.SetUserStatus(userName,userStatus);
            throw new Exception(NullServer);
        }

        public bool IsCurrentUserAdmin()
        {
            if (IsOpen)
                return Svr.IsCurrentUserAdmin();
            throw new Exception(NullServer);
        }

        public Events GetActivityEvents(int actID)
        {
            if (IsOpen)
                return Svr.GetActivityEvents(actID);
            throw new Exception(NullServer);
        }

        public EventActions GetEventActionsByRights(int procInstID, int eventID, string userName)
        {
            if (IsOpen)
                return Svr.GetEventActionsByRights(procInstID, eventID, userName);
            throw new Exception(NullServer);
        }

        #endregion
    }
}
