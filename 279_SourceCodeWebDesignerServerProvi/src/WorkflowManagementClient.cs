/*
 * Wraps a WorkflowManagementServer obtained from ConnectionClass to answer process, permission and
 * Kprx queries. GetLatestProcess resolves a process set by full name, fetches its versions and
 * returns the highest-numbered one as a ProcessInfo, or null when the set or its versions are
 * missing. An integer flag switched with Interlocked lets disposal run once: the connection is
 * closed if open and then deleted.
 */
using System.Linq;
using System.Security.Authentication;
using System.Threading;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Designer.Client;
using SourceCode.Workflow.Management;

namespace SourceCode.WebDesigner.ServerProvider
{
    public sealed class WorkflowManagementClient : IWorkflowManagementClient
    {
        /// <summary>
        /// A value of 1 means disposed; an int is used so Interlocked.Exchange can swap it
        /// atomically.
        /// </summary>
        private volatile int _isDisposed;
        private readonly WorkflowManagementServer _workflowManagement;

        public bool IsDisposed => _isDisposed == 1;

        public WorkflowManagementClient()
        {
            // IsDisposed reports true until GetBaseApi has returned the server object.
            _isDisposed = 1;
            _workflowManagement = ConnectionClass.GetBaseApi<WorkflowManagementServer>();
            _isDisposed = 0;
        }

        public IProcessInfo GetLatestProcess(string processFullName)
        {
            var processSet = _workflowManagement.GetProcSet(processFullName);
            if (processSet == null)
            {
                return null;
            }

            var processes = _workflowManagement.GetProcessVersions(processSet.ProcSetID);
            if (processes == null || processes.Count == 0)
            {
                return null;
            }

            // Sorting by VersionNumber descending and taking the first gives the newest version;
            // versions 1, 3 and 2 yield version 3.
            return processes.Cast<Workflow.Management.Process>()
                .OrderByDescending(x => x.VersionNumber)
                .Select(
                    s =>
                        new ProcessInfo
                        {
                            FullName = s.FullName,
                            ProcessID = s.ProcID,
                            VersionNumber = s.VersionNumber
                        })
                .FirstOrDefault();
        }

        public bool IsUserAuthorizedForExport(string username)
        {
            var permissionsForUser = _workflowManagement.GetServerPermissions(username);
            // A null permissions result counts as not authorized.
            return permissionsForUser?.Export ?? false;
        }

        public byte[] GetLatestKprx(string processName)
        {
            return _workflowManagement.GetProcessKprx(processName, true);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            // Exchange returns the previous value, so only the first call that finds 0 closes and
            // deletes the connection and later calls do nothing; if Connection is null the flag is
            // still set to 1.
            if (disposing && Interlocked.Exchange(ref _isDisposed, 1) == 0 && _workflowManagement.Connection != null)
            {
                if (_workflowManagement.Connection.IsConnected)
                {
                    _workflowManagement.Connection.Close();
                }

                _workflowManagement.DeleteConnection();
            }
        }
    }
}
