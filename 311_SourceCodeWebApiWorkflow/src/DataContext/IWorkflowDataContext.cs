/*
 * Defines the data access the workflow controllers depend on. Most members take a callback: the
 * implementation opens or creates the object, such as a worklist, worklist item, process instance
 * or server item, and passes it to the action. WorkflowsController uses CreateProcessInstance and
 * StartProcessInstance this way. The remaining members return values directly, namely SmartObject
 * method input property names with their types and attachment and comment lists for a process
 * instance.
 */
using SourceCode.Web.Api.Common.DataContexts;
using SourceCode.Web.Api.Workflow.Interfaces;
using SourceCode.Workflow.Client;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.Management.Criteria;
using System;
using System.Collections.Generic;
using IWorklist = SourceCode.Web.Api.Workflow.Interfaces.IWorklist;
using IWorklistItem = SourceCode.Web.Api.Workflow.Interfaces.IWorklistItem;
using WorklistCriteria = SourceCode.Workflow.Client.WorklistCriteria;
using SourceCode.SmartObjects.Client;

namespace SourceCode.Web.Api.Workflow.DataContext
{
    public interface IWorkflowDataContext : IDataContext
    {
        void AccessWorklistItem(string serialNumber, Action<IWorklistItem> actionContext);
        void AccessWorklist(Action<IWorklist, string> actionContext);
        void AccessWorklist(Action<IWorklist> actionContext);
        void AccessWorklist(WorklistCriteria worklistCriteria, Action<IWorklist, string> actionContext);
        void AccessWorklist(WorklistCriteria worklistCriteria, Action<IWorklist> actionContext);

        #region Processes

        void GetProcesses(ProcRights rights, Action<IEnumerable<IProcess>> actionContext);
        /// <summary>
        /// WorkflowsController treats a null process instance passed to this callback as an unknown
        /// workflow id and throws NotFound.
        /// </summary>
        void CreateProcessInstance(int id, Action<IProcessInstance> actionContext);
        void StartProcessInstance(IProcessInstance processInstance, Action<IProcessInstance> actionContext);

		/// <summary>
		/// Starts the process instance
		/// </summary>
		/// <param name="processInstance">Process instance</param>
		/// <param name="sync">Whether to start the process sync or async</param>
		/// <param name="actionContext">The action context.</param>
		void StartProcessInstance(IProcessInstance processInstance, bool sync, Action<IProcessInstance> actionContext);

		#endregion

		#region Events
		void OpenEventServer(string serialNumber, Action<IServerItem> actionContext);
        #endregion

        // Not an action
        List<KeyValuePair<string, PropertyType>> GetItemPropertiesAndParamsFromSmartObjectInputProperties(string smartObjectName, string methodName);

        IList<IWorkflowAttachment> GetProcessInstanceAttachemnts(int id, bool includeFile);
        IList<IWorkflowComment> GetProcessInstanceComments(int id);
        IList<IWorkflowComment> GetProcessInstanceComments(string serialNumber);
	}
}
