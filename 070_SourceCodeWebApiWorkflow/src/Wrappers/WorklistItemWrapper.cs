/*
 * Adapts a workflow client WorklistItem to IWorklistItem. Getters read the live item, and related
 * objects such as actions, the activity destination, the event and the process instance come back
 * wrapped anew on each read. Actions such as open, delegate, redirect, release, sleep and
 * goto-activity forward their arguments unchanged to the underlying item. Outside code gets
 * instances through Create, because the constructor is internal.
 */
using SourceCode.Workflow.Client;
using System;
using System.Collections.Generic;
using SourceCode.Web.Api.Workflow.Interfaces;

namespace SourceCode.Web.Api.Workflow.Wrappers
{
    public class WorklistItemWrapper : IWorklistItem
    {
        internal WorklistItem WorklistItem { get; set; }

        /// <summary>
        /// Internal, so code in other assemblies must use the static Create method to wrap an item.
        /// </summary>
        internal WorklistItemWrapper(WorklistItem worklistItem)
        {
            WorklistItem = worklistItem;
        }

        /// <summary>
        /// The empty setters accept and discard any value; every read comes from the wrapped item.
        /// </summary>
        public IActions Actions { get => new ActionsWrapper(WorklistItem.Actions); set { } }
        public IActivityInstanceDestination ActivityInstanceDestination { get => new ActivityInstanceDestinationWrapper(WorklistItem.ActivityInstanceDestination); set { } }
        public string AllocatedUser { get => WorklistItem.AllocatedUser; set { } }
        /// <summary>
        /// Attachments and comments are returned as the library's own objects, not wrapped in
        /// WorkflowAttachmentWrapper or WorkflowCommentWrapper.
        /// </summary>
        public IEnumerable<IWorkflowAttachment> Attachments { get => WorklistItem.Attachments; set { } }
        public IEnumerable<IWorkflowComment> Comments { get => WorklistItem.Comments; set { } }
        public string Data { get => WorklistItem.Data; set { } }
        public Destinations DelegatedUsers { get => WorklistItem.DelegatedUsers; set { } }
        public IEventInstance EventInstance { get => new EventInstanceWrapper(WorklistItem.EventInstance); set { } }
        public int ID { get => WorklistItem.ID; set { } }
        /// <summary>
        /// Like Actions and EventInstance, this makes a fresh wrapper on every read, so repeated
        /// reads are never reference-equal.
        /// </summary>
        public IProcessInstance ProcessInstance { get => new ProcessInstanceWrapper(WorklistItem.ProcessInstance); set { } }
        public string SerialNumber { get => WorklistItem.SerialNumber; set { } }
        public WorklistStatus Status { get => WorklistItem.Status; set { } }
        public string InstructionField => WorklistItem.InstructionField;
        public DateTime DueDate => WorklistItem.DueDate;

        /// <summary>
        /// Returns the library's attachment object directly; the stream is passed through
        /// unchanged.
        /// </summary>
        public IWorkflowAttachment AddAttachment(string fileName, System.IO.Stream content)
        {
            return WorklistItem.AddAttachment(fileName, content);
        }

        public IWorkflowComment AddComment(string message)
        {
            return WorklistItem.AddComment(message);
        }

        /// <summary>
        /// One overload takes a Destinations collection and the other a single Destination; both
        /// forward unchanged to WorklistItem.Delegate.
        /// </summary>
        public void Delegate(Destinations Destinations)
        {
            WorklistItem.Delegate(Destinations);
        }

        public void Delegate(Destination Destination)
        {
            WorklistItem.Delegate(Destination);
        }

        public DateTime GetWakeDate()
        {
            return WorklistItem.GetWakeDate();
        }

        public void GotoActivity(string Activity)
        {
            WorklistItem.GotoActivity(Activity);
        }

        public void GotoActivity(string Activity, bool Sync)
        {
            WorklistItem.GotoActivity(Activity, Sync);
        }

        /// <summary>
        /// Sync and ExpireAll go to the library exactly as given; the shorter overloads use the
        /// library's own defaults for them.
        /// </summary>
        public void GotoActivity(string Activity, bool Sync, bool ExpireAll)
        {
            WorklistItem.GotoActivity(Activity, Sync, ExpireAll);
        }

        public void Open()
        {
            WorklistItem.Open();
        }

        public void Open(bool Alloc)
        {
            WorklistItem.Open(Alloc);
        }

        /// <summary>
        /// Alloc and IgnoreStatus are passed through; the shorter overloads leave their values to
        /// the library.
        /// </summary>
        public void Open(bool Alloc, bool IgnoreStatus)
        {
            WorklistItem.Open(Alloc, IgnoreStatus);
        }

        public void Redirect(string User)
        {
            WorklistItem.Redirect(User);
        }

        public void Release()
        {
            WorklistItem.Release();
        }

        public void Sleep(bool Flag)
        {
            WorklistItem.Sleep(Flag);
        }

        /// <summary>
        /// Seconds is passed unchanged with Flag to WorklistItem.Sleep; no range check is done
        /// here.
        /// </summary>
        public void Sleep(bool Flag, int Seconds)
        {
            WorklistItem.Sleep(Flag, Seconds);
        }

        /// <summary>
        /// Returned as the IWorklistItem interface, so callers depend only on the interface and not
        /// on this class.
        /// </summary>
        public static IWorklistItem Create(WorklistItem worklistItem)
        {
            return new WorklistItemWrapper(worklistItem);
        }
    }
}
