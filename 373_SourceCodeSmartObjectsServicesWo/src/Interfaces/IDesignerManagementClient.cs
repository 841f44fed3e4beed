/*
 * Contract for the designer operations that DesignerManagementClient carries out; most members
 * return the server's reply text. It does not include Dispose, so code that holds only this
 * interface cannot release the connection.
 */
using SourceCode.Designer.Client;
using System;

namespace SourceCode.SmartObjects.Services.WorkflowImporter.Interfaces
{
    public interface IDesignerManagementClient
    {
        /// <summary>
        /// Expects a name with a backslash between two parts and returns JSON carrying success and
        /// reason.
        /// </summary>
        string EnsureProcessName(string host, string name);

        string GetCategoryById(int categoryId, int systemId = 1, string host = "standAlone");

        string GetCategoryByPath(string categoryPath = "", int systemId = 1, string host = "standAlone");

        string GetItemReferences(string host, string smartObjectSystemName, bool isDocLib);

        string GetListSmartObjectNameByListId(string host, Guid listId);

        /// <summary>
        /// Null when the reply is missing or not an integer.
        /// </summary>
        int? GetProcessId(string host, string systemName);

        IProcessInfo GetProcessInfo(int processId);

        string GetSharePointAvailableEvents(string host, Guid listId);

        string GetSharePointListDetails(string host, Guid listId);

        /// <summary>
        /// True only for a lock held by another user; a null or empty id gives false.
        /// </summary>
        bool IsLockedWorkflow(string id);

        void LinkProcessToCategory(string host, string categoryId, string processDataId, string processName);

        string ManageEventReceivers(string host, Guid workflowId, Guid settingId, string eventReceivers, string siteUrl, Guid listId);

        /// <summary>
        /// Calls made through the interface take these defaults, not the class's, so the two sets
        /// decide behaviour for their own callers.
        /// </summary>
        string SaveKprx(string host, string userName, int processId, string jsonId, string processName, string json, string categoryId,
            bool includeExceptionDetails = false, string comment = null, bool deploy = false, bool close = true, Guid clientIdentifier = default(Guid),
            bool shouldUpdateHistory = false, bool shouldSaveSnapshot = false);

        string SaveSharePointWorkflowSetting(string host, string workflowName, string listId, string siteUrl, string settingsId, string smartObjectName, bool isDocumentLibrary, string eventReceivers);

        string UnlockProcess(string host, int processId);
    }
}
