/*
 * Prepares permission work for the workflow server. One method opens a management connection from
 * host, port and login flags. The other turns string flags into a ProcSetPermissions object for
 * one user and process. Neither keeps state, and both log any exception as a warning through
 * EventLogAssist and return null instead of throwing, so callers must test for null.
 */
using System;
using SourceCode.Workflow.Management;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Workflow.Client;
using SourceCode.Workflow.Management.Criteria;


namespace SourceCode.Workflow.RuntimeServices.Functions
{
    public class K2PermissionsHelper
    {
        public WorkflowManagementServer GetWorkflowManagementServer(string Server, uint Port, bool Integrated, bool IsPrimaryLogin)
        {
            string msg = "";
            try
            {
                // CreateConnection runs before the connection string is built and opened. On
                // success the open server object goes back to the caller, and nothing in this
                // method closes it.
                WorkflowManagementServer wfManSvr = new WorkflowManagementServer();
                SCConnectionStringBuilder conStringBuilder = new SCConnectionStringBuilder();
                wfManSvr.CreateConnection();

                conStringBuilder.Host = Server;
                conStringBuilder.Port = Port;
                conStringBuilder.Integrated = Integrated;
                conStringBuilder.IsPrimaryLogin = IsPrimaryLogin;
                wfManSvr.Connection.Open(conStringBuilder.ConnectionString);
                return wfManSvr;
            }
            catch (Exception ex)
            {
                msg = "[K2PermissionsHelper:GetWorkflowManagementServer], Error   :" + ex.ToString();
                EventLogAssist.WriteWarningToLog(EventLogAssist.workflowIntegrationSource, msg);
                return null;
            }
        }

        public ProcSetPermissions SaveUserPermissions(string User, string AdminRights, string StartRights, string ViewRights,
                                                      string ViewPartRights, string ServerEventRights, string K2WorkflowFullName)
        {
            string msg = "";
            try
            {
                ProcSetPermissions procSetPerm = new ProcSetPermissions();
                // bool.Parse accepts only "true" or "false" in any letter case; any other text, or
                // null, throws and the method returns null. If all five flags are false, the
                // method returns an empty ProcSetPermissions with no user or process set, not
                // null.
                if (bool.Parse(AdminRights) || bool.Parse(StartRights) || bool.Parse(ViewRights) || bool.Parse(ViewPartRights) || bool.Parse(ServerEventRights))
                {
                    procSetPerm.Admin = bool.Parse(AdminRights);
                    procSetPerm.Start = bool.Parse(StartRights);
                    procSetPerm.View = bool.Parse(ViewRights);
                    procSetPerm.ViewPart = bool.Parse(ViewPartRights);
                    procSetPerm.ServerEvent = bool.Parse(ServerEventRights);
                    // Keeps the text after the first backslash, so Folder\Approval gives Approval.
                    // With no backslash IndexOf is -1, so the start index is 0 and the full name
                    // is kept. The object is only built and returned here; nothing in this method
                    // sends it to the server.
                    string procName = K2WorkflowFullName.Substring(K2WorkflowFullName.IndexOf("\\") + 1);
                    procSetPerm.UserName = User.ToUpper();
                    procSetPerm.ProcessName = procName;
                    procSetPerm.ProcessFullName = K2WorkflowFullName;
                }
                //Return the ProcSetPerm object.
                return procSetPerm;
            }
            catch (Exception ex)
            {
                msg = "[K2PermissionsHelper:SaveUserPermissions], Error   :" + ex.ToString();
                EventLogAssist.WriteWarningToLog(EventLogAssist.workflowIntegrationSource, msg);
                return null;
            }
        }
    }
}
