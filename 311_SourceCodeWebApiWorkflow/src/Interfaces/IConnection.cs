/*
 * Wraps a workflow server connection so callers work with this API's own interface types instead
 * of the client objects. The Open overloads connect using a setup object, a server name, or a
 * server plus a connection string. The connection then opens worklists, worklist items and server
 * items by serial number, lists processes by rights, and creates and starts process instances by
 * name, version and layer. Comments and attachments can be added by process instance id, serial
 * number or activity instance destination id, and read back by id or serial number.
 * ImpersonateUser and RevertUser switch the acting user, and as an IDisposable the connection is
 * meant to be disposed once finished.
 */
using SourceCode.Workflow.Client;
using SourceCode.Workflow.Client.Notifier;
using SourceCode.Workflow.Management.Criteria;
using System;
using System.Collections.Generic;
using System.IO;

namespace SourceCode.Web.Api.Workflow.Interfaces
{
	public interface IConnection : IDisposable
	{
		void Open(ConnectionSetup Setup);

		void Open(string Server);

		void Open(string Server, string ConStr);

		IServerItem OpenServerItem(string SerialNumber);

		IWorklist OpenWorklist();

		IWorklist OpenWorklist(string Platform);

		IWorklist OpenWorklist(WorklistCriteria Criteria);

		IWorklist OpenWorklist(string Platform, string ManagedUser);

		IWorklistItem OpenWorklistItem(string SerialNumber);

		IWorklistItem OpenWorklistItem(string SerialNumber, string Platform);

		IWorklistItem OpenWorklistItem(string SerialNumber, string Platform, bool Alloc);

		IWorklistItem OpenWorklistItem(string SerialNumber, string Platform, bool Alloc, bool IgnoreStatus);

		IWorklistItem OpenWorklistItem(string SerialNumber, string Platform, bool Alloc, bool IgnoreStatus, string ManagedUser);

		IWorklistItem OpenWorklistItem(string SerialNumber, string Platform, bool Alloc, bool IgnoreStatus, string ManagedUser, string SharedUser);

		bool RevertUser();

		IEnumerable<IProcess> GetProcesses(ProcRights Rights);

		IProcessInstance CreateProcessInstance(string ProcName);

		IProcessInstance CreateProcessInstance(string ProcName, string Layer);

		IProcessInstance CreateProcessInstance(string ProcName, int Version);

		IProcessInstance CreateProcessInstance(string ProcName, int Version, string Layer);

		void StartProcessInstance(IProcessInstance ProcInst);

		void StartProcessInstance(IProcessInstance ProcInst, bool Sync);

		bool ImpersonateUser(string userName);

		IWorkflowComment AddComment(int procInstId, string message);
		IWorkflowComment AddComment(string serialNo, string message);
		IWorkflowComment AddComment(int procInstId, int actInstDestId, string message);

		IWorkflowAttachment AddAttachment(int procInstId, string fileName, Stream content);
		IWorkflowAttachment AddAttachment(string serialNo, string fileName, Stream content);
		IWorkflowAttachment AddAttachment(int procInstId, int actInstDestId, string fileName, Stream content);

		IEnumerable<IWorkflowAttachment> GetAttachments(int procInstId, bool includeFile);

		IEnumerable<IWorkflowComment> GetComments(int procInstId);
		IEnumerable<IWorkflowComment> GetComments(string serialNumber);

		// Properties
		IUser User { get; }
	}
}
