/*
 * A process instance as the API sees it: identity, status, originator, data and XML fields,
 * attachments and comments, with Folio, Priority and ExpectedDuration settable. Comments and
 * attachments are added through the instance, and Update is available on it.
 * InternalProcessInstance exposes the underlying client ProcessInstance object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SourceCode.Workflow.Client;

namespace SourceCode.Web.Api.Workflow.Interfaces
{
	public interface IProcessInstance
	{
		IEnumerable<IWorkflowAttachment> Attachments { get; }
		IEnumerable<IWorkflowComment> Comments { get; }
		IDataFields DataFields { get; }
		string Description { get; }
		int ExpectedDuration { get; set; }
		string Folder { get; }
		string Folio { get; set; }
		string FullName { get; }
		Guid Guid { get; }
		int ID { get; }
		string MetaData { get; }
		string Name { get; }
		IUser Originator { get; }
		int Priority { get; set; }
		DateTime StartDate { get; }
		/// <summary>
		/// Returns the client library's ProcessInstance.Status value.
		/// </summary>
		ProcessInstance.Status Status1 { get; }
		string ViewFlow { get; }
		IXmlFields XmlFields { get; }

		IWorkflowAttachment AddAttachment(string fileName, Stream content);

		IWorkflowComment AddComment(string message);

		void Update();
		ProcessInstance InternalProcessInstance { get; set; }
	}
}
