/*
 * Represents a workflow worklist item for both XML and data-contract serialization, and applies a
 * client's edits from it back onto a live workflow task. ToApi first picks at most one task action
 * through DetermineActionToExecute. It then compares the process-level and activity-level data and
 * XML fields against the target's current values and copies a collection only when some value
 * differs, marking the task allocated if its status is not Open. Finally it appends shared users
 * and sets the priority. TaskSharedWithCollection converts between the target's destination list
 * and the serialized share list in both directions.
 */
namespace SourceCode.Services.WebApi.Models
{
	using System;
	using System.Linq;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Xml.Serialization;
	using System.Runtime.Serialization;
	using SourceCode.Client.Workflow;

	/// <summary>
	/// Serializes under the root element name WorklistItem rather than the class name, so clients
	/// see that name in both XML and data-contract payloads.
	/// </summary>
	[XmlRoot(ElementName = "WorklistItem", Namespace = "http://schemas.vendor.example/2013/web/rest/worklistitem.xsd")]
	[DataContract(Name = "WorklistItem", Namespace = "http://schemas.vendor.example/2013/web/rest/worklistitem.xsd")]
	public class Task
	{
		/// <summary>
		/// XmlSerializer runs this constructor, but DataContractSerializer does not call
		/// constructors. After data-contract deserialization these two collections can therefore be
		/// null when absent from the payload. Every other collection property starts out null.
		/// </summary>
		public Task()
		{
			this.CustomActions = new ActionCollection();
			this.TaskSharedWithCollection = new TaskSharedWithCollection();
		}

		[XmlElement(ElementName = "AssignReason", Namespace = "http://schemas.vendor.example/2013/web/rest/worklistitem.xsd")]
		[DataMember(Name = "AssignReason")]
		public SourceCode.Client.AssignedTo.AssignReason AssignReason { get; set; }

		[XmlElement(ElementName = "ActivityInstanceId", Namespace = "http://schemas.vendor.example/2013/web/rest/worklistitem.xsd")]
		[DataMember(Name = "ActivityInstanceId")]
		public int ActivityInstanceId { get; set; }

		[XmlElement(ElementName = "ActivityInstanceDestinationId", Namespace = "http://schemas.vendor.example/2013/web/rest/worklistitem.xsd")]
		[DataMember(Name = "ActivityInstanceDestinationId")]
		public int ActivityInstanceDestinationId { get; set; }

		/// <summary>
		/// Uses the identity schema namespace, as Originator does, instead of the worklist item
		/// namespace used by most elements.
		/// </summary>
		[XmlElement(ElementName = "AssignReasonDetail", Namespace = "http://schemas.vendor.example/2013/web/rest/identity.xsd")]
		[DataMember(Name = "AssignReasonDetail")]
		public User AssignReasonDetail { get; set; }

		[XmlElement(ElementName = "AssignedToCollection", Namespace = "http://schemas.vendor.example/2013/web/rest/worklistitem.xsd")]
		[DataMember(Name = "AssignedToCollection")]
		public AssignedToCollection AssignedToCollection { get; set; }

		/// <summary>
		/// EmitDefaultValue false leaves the element out of data-contract output when the
		/// collection is null, and Attachments below does the same.
		/// </summary>
		[XmlElement(ElementName = "Comments", Namespace = "http://schemas.vendor.example/2013/web/rest/comment.xsd")]
		[DataMember(Name = "Comments", EmitDefaultValue = false)]
		public CommentCollection Comments { get; set; }

		[XmlElement(ElementName = "Attachments", Namespace = "http://schemas.vendor.example/2013/web/rest/attachment.xsd")]
		[DataMember(Name = "Attachments", EmitDefaultValue = false)]
		public AttachmentCollection Attachments { get; set; }

		[XmlElement(ElementName = "WorkflowParticipantsCollection", Namespace = "http://schemas.vendor.example/2013/web/rest/worklistitem.xsd")]
		[DataMember(Name = "WorkflowParticipantsCollection")]
		public WorkflowParticipantCollection WorkflowParticipantsCollection { get; set; }

		[XmlElement(ElementName = "EventDescription", Namespace = "http://schemas.vendor.example/2013/web/rest/worklistitem.xsd")]
		[DataMember(Name = "EventDescription")]
		public string EventDescription { get; set; }

		[XmlElement(ElementName = "ProcessName", Namespace = "http://schemas.vendor.example/2013/web/rest/worklistitem.xsd")]
		[DataMember(Name = "ProcessName")]
		public string ProcessName { get; set; }

		[XmlElement(ElementName = "StartDate", Namespace = "http://schemas.vendor.example/2013/web/rest/worklistitem.xsd")]
		[DataMember(Name = "StartDate")]
		public DateTime StartDate { get; set; }

		[XmlElement(ElementName = "DueDate", Namespace = "http://schemas.vendor.example/2013/web/rest/worklistitem.xsd")]
		[DataMember(Name = "DueDate")]
		public DateTime? DueDate { get; set; }

		[XmlElement(ElementName = "ProcessFullName", Namespace = "http://schemas.vendor.example/2013/web/rest/worklistitem.xsd")]
		[DataMember(Name = "ProcessFullName")]
		public string ProcessFullName { get; set; }

		[XmlElement(ElementName = "ProcessFolio", Namespace = "http://schemas.vendor.example/2013/web/rest/worklistitem.xsd")]
		[DataMember(Name = "ProcessFolio")]
		public string ProcessFolio { get; set; }

		[XmlElement(ElementName = "ActivityName", Namespace = "http://schemas.vendor.example/2013/web/rest/worklistitem.xsd")]
		[DataMember(Name = "ActivityName")]
		public string ActivityName { get; set; }

		[XmlElement(ElementName = "EventName", Namespace = "http://schemas.vendor.example/2013/web/rest/worklistitem.xsd")]
		[DataMember(Name = "EventName")]
		public string EventName { get; set; }

		[XmlElement(ElementName = "Priority", Namespace = "http://schemas.vendor.example/2013/web/rest/worklistitem.xsd")]
		[DataMember(Name = "Priority")]
		public int? Priority { get; set; }

		[XmlElement(ElementName = "SerialNumber", Namespace = "http://schemas.vendor.example/2013/web/rest/worklistitem.xsd")]
		[DataMember(Name = "SerialNumber")]
		public string SerialNumber { get; set; }

		[XmlElement(ElementName = "Status", Namespace = "http://schemas.vendor.example/2013/web/rest/worklistitem.xsd")]
		[DataMember(Name = "Status")]
		public string Status { get; set; }

		[XmlElement(ElementName = "Originator", Namespace = "http://schemas.vendor.example/2013/web/rest/identity.xsd")]
		[DataMember(Name = "Originator")]
		public User Originator { get; set; }

		[XmlElement(ElementName = "Data", Namespace = "http://schemas.vendor.example/2013/web/rest/worklistitem.xsd")]
		[DataMember(Name = "Data")]
		public string Data { get; set; }

		[XmlElement(ElementName = "ProcessDataFields", Namespace = "http://schemas.vendor.example/2013/web/rest/worklistitem.xsd")]
		[DataMember(Name = "ProcessDataFields")]
		public DataFieldCollection ProcessDataFields { get; set; }

		[XmlElement(ElementName = "ProcessXmlFields", Namespace = "http://schemas.vendor.example/2013/web/rest/worklistitem.xsd")]
		[DataMember(Name = "ProcessXmlFields")]
		public XmlFieldCollection ProcessXmlFields { get; set; }

		[XmlElement(ElementName = "ActivityDataFields", Namespace = "http://schemas.vendor.example/2013/web/rest/worklistitem.xsd")]
		[DataMember(Name = "ActivityDataFields")]
		public DataFieldCollection ActivityDataFields { get; set; }

		[XmlElement(ElementName = "ActivityXmlFields", Namespace = "http://schemas.vendor.example/2013/web/rest/worklistitem.xsd")]
		[DataMember(Name = "ActivityXmlFields")]
		public XmlFieldCollection ActivityXmlFields { get; set; }

		[XmlElement(ElementName = "ViewFlowUrl", Namespace = "http://schemas.vendor.example/2013/web/rest/worklistitem.xsd")]
		[DataMember(Name = "ViewFlowUrl")]
		public string ViewFlowUrl { get; set; }

		[XmlElement(ElementName = "CustomActions", Namespace = "http://schemas.vendor.example/2013/web/rest/worklistitem.xsd")]
		[DataMember(Name = "CustomActions")]
		public ActionCollection CustomActions { get; set; }

		/// <summary>
		/// Names an entry in the target's Actions. When set, it takes precedence over release,
		/// allocate, redirect and sleep.
		/// </summary>
		[XmlElement(ElementName = "SelectedCustomAction", Namespace = "http://schemas.vendor.example/2013/web/rest/worklistitem.xsd")]
		[DataMember(Name = "SelectedCustomAction")]
		public string SelectedCustomAction { get; set; }

		/// <summary>
		/// On the wire the element is named DelegatesCollection, not the property name, so payloads
		/// must use that name.
		/// </summary>
		[XmlElement(ElementName = "DelegatesCollection", Namespace = "http://schemas.vendor.example/2013/web/rest/worklistitem.xsd")]
		[DataMember(Name = "DelegatesCollection")]
		public TaskSharedWithCollection TaskSharedWithCollection { get; set; }

		[XmlElement(ElementName = "RedirectTo", Namespace = "http://schemas.vendor.example/2013/web/rest/worklistitem.xsd")]
		[DataMember(Name = "RedirectTo")]
		public User RedirectTo { get; set; }

		/// <summary>
		/// Compared against the current UTC time when applied. A time in the future puts the task
		/// to sleep, and a time at or before now wakes it.
		/// </summary>
		[XmlElement(ElementName = "SleepUntil", Namespace = "http://schemas.vendor.example/2013/web/rest/worklistitem.xsd")]
		[DataMember(Name = "SleepUntil")]
		public DateTime? SleepUntil { get; set; }

		/// <summary>
		/// The serialized name ReleaseItem maps to ReleaseTask, and AllocateItem below maps to
		/// AllocateTask.
		/// </summary>
		[XmlElement(ElementName = "ReleaseItem", Namespace = "http://schemas.vendor.example/2013/web/rest/worklistitem.xsd")]
		[DataMember(Name = "ReleaseItem")]
		public bool ReleaseTask { get; set; }

		[XmlElement(ElementName = "AllocateItem", Namespace = "http://schemas.vendor.example/2013/web/rest/worklistitem.xsd")]
		[DataMember(Name = "AllocateItem")]
		public bool AllocateTask { get; set; }

		[XmlElement(ElementName = "ProcessInstanceId", Namespace = "http://schemas.vendor.example/2013/web/rest/worklistitem.xsd")]
		[DataMember(Name = "ProcessInstanceId")]
		public int ProcessInstanceId { get; set; }

		[XmlElement(ElementName = "FormUrl", Namespace = "http://schemas.vendor.example/2013/web/rest/worklistitem.xsd")]
		[DataMember(Name = "FormUrl")]
		public string FormUrl { get; set; }

		[XmlElement(ElementName = "CanComment", Namespace = "http://schemas.vendor.example/2013/web/rest/worklistitem.xsd")]
		[DataMember(Name = "CanComment")]
		public bool CanComment { get; set; }

		[XmlElement(ElementName = "Instruction", Namespace = "http://schemas.vendor.example/2013/web/rest/worklistitem.xsd")]
		[DataMember(Name = "Instruction")]
		public string Instruction { get; set; }

		/// <summary>
		/// Returns true at the first source field whose value differs, by object.Equals, from the
		/// target field of the same name. A null source or target yields false. Fields that exist
		/// only in target are never compared, and every source name is looked up with the target
		/// indexer. Example: source {A=1} against target {A=1, B=2} gives false, while source {A=2}
		/// gives true.
		/// </summary>
		private bool hasDataFieldsChanged(DataFieldCollection source, IDictionary<string, IDataField> target)
		{
			if (source != null && target != null)
			{
				foreach (var field in source)
				{
					if (!object.Equals(target[field.Name].Value, field.Value))
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Uses the same comparison as hasDataFieldsChanged, applied to XML fields.
		/// </summary>
		private bool hasXmlFieldsChanged(XmlFieldCollection source, IDictionary<string, IXmlField> target)
		{
			if (source != null && target != null)
			{
				foreach (var field in source)
				{
					if (!object.Equals(target[field.Name].Value, field.Value))
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// The action step runs before the field blocks. If any field set has changed and the
		/// status is not Open, a later block sets IsAllocated to true even after a release request
		/// has set it to false.
		/// </summary>
		public void ToApi(IWorkflowTask target)
		{
			// the first action is a call to instruct the task to release or allocate the task.
			DetermineActionToExecute(target);

			// process instance data / xml fields
			if (target.ProcessInstance != null)
			{
				// ProcessDataFields Fields
				if (hasDataFieldsChanged(this.ProcessDataFields, target.ProcessInstance.DataFields))
				{
					// Before the changed values are written, a task in any status other than Open
					// is marked allocated. An Open task is left as it is. Each of the four field
					// blocks applies this rule on its own, so a change in any one of them is
					// enough.
					if (target.Status != WorkflowTaskStatus.Open)
					{
						target.IsAllocated = true;
					}

					if (this.ProcessDataFields != null)
					{
						this.ProcessDataFields.ToApi(target.ProcessInstance.DataFields);
					}
				}
				// ProcessXmlFields Fields
				if (hasXmlFieldsChanged(this.ProcessXmlFields, target.ProcessInstance.XmlFields))
				{
					if (target.Status != WorkflowTaskStatus.Open)
					{
						target.IsAllocated = true;
					}
					if (this.ProcessXmlFields != null)
					{
						this.ProcessXmlFields.ToApi(target.ProcessInstance.XmlFields);
					}
				}
			}

			// activity instance data / xml fields
			if (target.ActivityInstanceDestination != null)
			{
				// ActivityDataFields Fields
				if (hasDataFieldsChanged(this.ActivityDataFields, target.ActivityInstanceDestination.DataFields))
				{
					// Activity fields live on the activity instance destination. They are checked
					// only when one exists, independently of the process instance check above.
					if (target.Status != WorkflowTaskStatus.Open)
					{
						target.IsAllocated = true;
					}

					if (this.ActivityDataFields != null)
					{
						this.ActivityDataFields.ToApi(target.ActivityInstanceDestination.DataFields);
					}
				}
				// ActivityXmlFields Fields
				if (hasXmlFieldsChanged(this.ActivityXmlFields, target.ActivityInstanceDestination.XmlFields))
				{
					if (target.Status != WorkflowTaskStatus.Open)
					{
						target.IsAllocated = true;
					}
					if (this.ActivityXmlFields != null)
					{
						this.ActivityXmlFields.ToApi(target.ActivityInstanceDestination.XmlFields);
					}
				}
			}

			// Task Share
			if (target.DelegatedUsers != null && this.TaskSharedWithCollection != null)
			{
				// Shared users are added to the target's existing DelegatedUsers. Nothing is
				// removed here, so only new entries are appended.
				this.TaskSharedWithCollection.ToApi(target.DelegatedUsers);
			}

			// priority
			if (this.Priority.HasValue)
			{
				// A null Priority leaves the target's current priority unchanged, so only an
				// explicit value overwrites it.
				target.Priority = this.Priority.Value;
			}
		}

		/// <summary>
		/// Applies the first matching request in this order: custom action, release, allocate,
		/// redirect, then sleep or wake. Later requests are ignored. Example: with ReleaseTask and
		/// AllocateTask both true, only the release happens. If nothing is requested, the target is
		/// not touched.
		/// </summary>
		private void DetermineActionToExecute(IWorkflowTask target)
		{
			if (!string.IsNullOrEmpty(this.SelectedCustomAction))
			{
				// Looks up the action by name in target.Actions.
				target.ActionToExecute = target.Actions[this.SelectedCustomAction];
				return;
			}

			if (this.ReleaseTask)
			{
				target.IsAllocated = false;
				return;
			}

			if (this.AllocateTask)
			{
				target.IsAllocated = true;
				return;
			}

			// The name is trimmed, so a Fqn made only of whitespace counts as no redirect.
			if (this.RedirectTo != null && this.RedirectTo.Fqn != null && !string.IsNullOrEmpty(this.RedirectTo.Fqn.Trim()))
			{
				target.ActionToExecute = new SourceCode.Client.Tasks.RedirectAction {FullyQualifiedName = this.RedirectTo.Fqn.Trim()};
				return;
			}

			if (this.SleepUntil.HasValue)
			{
				// Both sides are compared in UTC. ToUniversalTime treats an Unspecified kind as
				// local time.
				if (this.SleepUntil.Value.ToUniversalTime() > DateTime.UtcNow)
				{
					// The duration is the remaining time to SleepUntil. Example: a value two hours
					// ahead yields about two hours. DateTime.UtcNow is read again here, so the
					// duration can be slightly shorter than the gap seen in the comparison.
					target.ActionToExecute = new SourceCode.Client.Tasks.SleepAction(false) {Duration = this.SleepUntil.Value.ToUniversalTime().Subtract(DateTime.UtcNow)};
					return;
				}

				// A SleepUntil that is not in the future selects the target's wake action instead
				// of a sleep.
				target.ActionToExecute = target.Actions.WakeAction;
			}
		}
	}

	/// <summary>
	/// Each entry is serialized as a Delegate element inside DelegateCollection.
	/// </summary>
	[XmlRoot(ElementName = "DelegateCollection", Namespace = "http://schemas.vendor.example/2013/web/rest/worklistitem.xsd")]
	[CollectionDataContract(Name = "DelegateCollection", ItemName = "Delegate", Namespace = "http://schemas.vendor.example/2013/web/rest/worklistitem.xsd")]
	public class TaskSharedWithCollection : Collection<TaskSharedWith>
	{
		/// <summary>
		/// Never returns null: a null or empty destination list gives an empty collection.
		/// Otherwise each destination is converted in enumeration order.
		/// </summary>
		public static TaskSharedWithCollection FromApi(IDestinationCollection destinations)
		{
			if (destinations == null || !destinations.Any())
			{
				return new TaskSharedWithCollection();
			}

			TaskSharedWithCollection target = new TaskSharedWithCollection();

			foreach (IDestination dest in destinations)
			{
				target.Add(TaskSharedWith.FromApi(dest));
			}

			return target;
		}

		/// <summary>
		/// Builds one new Destination per entry and appends it. An empty collection leaves
		/// destinations untouched, but any entry requires destinations to be non-null. Existing
		/// destinations are not cleared, so each call adds all entries again.
		/// </summary>
		public void ToApi(IDestinationCollection destinations)
		{
			if (this.Count > 0)
			{
				foreach (TaskSharedWith delegatedUser in this)
				{
					var target = new Destination();
					delegatedUser.ToApi(target);
					destinations.Add(target);
				}
			}
		}
	}
}
