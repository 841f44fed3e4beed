/*
 * Declares the contract for storing, loading, locking, deleting and querying designer processes
 * and their history, keyed by process id, system name or user name. Most members hand back their
 * result as a string. SaveProcessData returns an int instead, and CheckKprx returns an int too.
 * Optional parameters let callers skip the process-id filter on GetUserProcesses and the unlock,
 * client and history flags on SaveProcessData. No order of calls is enforced here. Any
 * lock-then-save sequence is up to the implementation.
 */
using SourceCode.WebDesigner.Framework.ObjectModel.SmartForms;
using SourceCode.Workflow.Management;
using System;

namespace SourceCode.WebDesigner.Process
{
    public interface IProcessDataService
    {
        string CleanupProcessHistory();

        string DeleteProcessByName(string processName, string userName, bool deleteDeployedDefinition, bool deleteLogEntries);

        string DeleteProcessHistoryByVersion(int processId, string processName, string processVersion);

        /// <summary>
        /// processId defaults to null, so callers can omit it and pass only user name and limit.
        /// </summary>
        string GetUserProcesses(string userName, int limit, int? processId = null);

        string GetUserProcessJson(int processId, string userName);

        string SaveProcess(string userName, int processId, string jsonId, string processName, string processJson, int status, int designerVersion);

        string GetDeployedWorkflowNames();

        string GetDeployedWorkflowDataXMLFields(int processId);

        string GetProcessLayoutView(int procInstId);

        string GetProcessInstanceView(int procInstId);

        string GetProcessInstanceCountByName(string name);

        string UnlockProcess(int processId, string userName);

        string UnlockProcessAsAdministrator(string processName);

        /// <summary>
        /// When omitted, clientIdentifier is Guid.Empty, because that is default for Guid, and the
        /// three bool flags are false.
        /// </summary>
        int SaveProcessData(string userName, int processId, string jsonId, string processName, string processJson, int status, int designerVersion, int procID, int procVersionNumber, string comment, bool unlock = false, Guid clientIdentifier = default, bool shouldUpdateHistory = false, bool shouldSaveSnapshot = false);

        void LinkProcessToCategory(string categoryId, string processId, string processName);

        int CheckKprx(int? existingId, string systemName);

        /// <summary>
        /// The nullable return lets an implementation report that no id was found without using a
        /// sentinel int.
        /// </summary>
        int? GetProcessId(string systemName);

        string GetProcessHistoryPerIds(int[] ids);

        string GetProcessHistoryPerId(int id);

        string GetProcessHistoryByHistoryId(int processId, int historyId);

        string LoadAndLockProcess(int processId, string systemName, string username, Guid clientIdentifier, string processVersion);
    }
}
