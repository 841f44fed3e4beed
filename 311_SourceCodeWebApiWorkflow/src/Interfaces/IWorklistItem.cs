using System;
using System.Collections.Generic;
using SourceCode.Workflow.Client;

namespace SourceCode.Web.Api.Workflow.Interfaces
{
	/// <summary>
	/// A worklist item as the API handles it: serial number, status, allocated user, process
	/// instance, activity destination, event, actions, comments, attachments, due date and
	/// instructions. Open can allocate the item or ignore its status. Other methods delegate,
	/// redirect, release or sleep the item, jump to an activity, or add a comment or attachment.
	/// Overloads add options one at a time, such as Sync and then ExpireAll on GotoActivity.
	/// </summary>
	public interface IWorklistItem
	{
		IActions Actions { get; set; }
		IActivityInstanceDestination ActivityInstanceDestination { get; set; }
		string AllocatedUser { get; set; }
		IEnumerable<IWorkflowAttachment> Attachments { get; set; }
		IEnumerable<IWorkflowComment> Comments { get; set; }
		string Data { get; set; }
		Destinations DelegatedUsers { get; set; }
		IEventInstance EventInstance { get; set; }
		int ID { get; set; }
		IProcessInstance ProcessInstance { get; set; }
		string SerialNumber { get; set; }
		WorklistStatus Status { get; set; }

		string InstructionField { get; }
		DateTime DueDate { get; }

		IWorkflowAttachment AddAttachment(string fileName, System.IO.Stream content);

		IWorkflowComment AddComment(string message);

		void Delegate(Destination Destination);

		void Delegate(Destinations Destinations);

		DateTime GetWakeDate();

		void GotoActivity(string Activity);

		void GotoActivity(string Activity, bool Sync);

		void GotoActivity(string Activity, bool Sync, bool ExpireAll);

		void Open();

		void Open(bool Alloc);

		void Open(bool Alloc, bool IgnoreStatus);

		void Redirect(string User);

		void Release();

		void Sleep(bool Flag);

		void Sleep(bool Flag, int Seconds);
	}
}
