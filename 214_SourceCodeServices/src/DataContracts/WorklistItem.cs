/*
 * Copies a workflow client worklist item into a serializable contract, and part of it back again.
 * FromApi builds the whole tree by calling the FromApi of each nested contract. ToApi writes only
 * the process instance and the activity destination onto a live client item. ConvertInto turns the
 * item into an Atom entry whose ID is the serial number.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel.Syndication;
using System.Xml.Serialization;

namespace SourceCode.Services.DataContracts
{
	/// <summary>
	/// A task on a user's worklist: its serial number and status, the actions it can be finished
	/// with, and the process instance, activity destination and event it belongs to. Sent back with
	/// an action, its process and activity fields are written before the action runs.
	/// </summary>
	[XmlRoot(Namespace = "http://schemas.k2.com/worklist/d1", ElementName = "WorklistItem")]
	[DataContract(Namespace = "http://schemas.k2.com/worklist/d1", Name = "WorklistItem")]
	public class WorklistItem : IConvertible<SyndicationItem>
	{
		[XmlAttribute(AttributeName = "SerialNumber")]
		[DataMember(Name = "SerialNumber")]
		public string SerialNumber { get; set; }

		[XmlAttribute(AttributeName = "ID")]
		[DataMember(Name = "ID")]
		public int ID { get; set; }

		[XmlAttribute(AttributeName = "Status")]
		[DataMember(Name = "Status")]
		public WorklistStatus Status { get; set; }

		[XmlAttribute(AttributeName = "AllocatedUser")]
		[DataMember(Name = "AllocatedUser")]
		public string AllocatedUser { get; set; }

		[XmlElement(ElementName = "Data")]
		[DataMember(Name = "Data")]
		public string Data { get; set; }

		[XmlElement(ElementName = "Actions")]
		[DataMember(Name = "Actions")]
		public ActionCollection Actions { get; set; }

		[XmlElement(ElementName = "ProcessInstance")]
		[DataMember(Name = "ProcessInstance")]
		public ProcessInstance ProcessInstance { get; set; }

		[XmlElement(ElementName = "ActivityInstanceDestination")]
		[DataMember(Name = "ActivityInstanceDestination")]
		public ActivityInstanceDestination ActivityInstanceDestination { get; set; }

		[XmlElement(ElementName = "EventInstance")]
		[DataMember(Name = "EventInstance")]
		public EventInstance EventInstance { get; set; }

		[XmlElement(ElementName = "DelegatedUsers")]
		[DataMember(Name = "DelegatedUsers")]
		public DestinationCollection DelegatedUsers { get; set; }

		public static WorklistItem FromApi(SourceCode.Workflow.Client.WorklistItem api)
		{
			return new WorklistItem()
			{
				SerialNumber = api.SerialNumber,
				ID = api.ID,
				Status = (WorklistStatus)(int)api.Status,
				AllocatedUser = api.AllocatedUser,
				Data = api.Data,
				Actions = ActionCollection.FromApi(api.Actions),
				ProcessInstance = ProcessInstance.FromApi(api.ProcessInstance),
				ActivityInstanceDestination = ActivityInstanceDestination.FromApi(api.ActivityInstanceDestination),
				EventInstance = EventInstance.FromApi(api.EventInstance),
				DelegatedUsers = DestinationCollection.FromApi(api.DelegatedUsers)
			};
		}

		/// <summary>
		/// Nested parts the caller left null are skipped, so those values on the client item stay
		/// as they were. The client item's own nested objects are written into; they are not
		/// replaced.
		/// </summary>
		internal void ToApi(SourceCode.Workflow.Client.WorklistItem api)
		{
			if (ProcessInstance != null)
				ProcessInstance.ToApi(api.ProcessInstance);

			if (ActivityInstanceDestination != null)
				ActivityInstanceDestination.ToApi(api.ActivityInstanceDestination);
		}

		#region IConvertible

		public void ConvertInto(ref SyndicationItem targetObject)
		{
			// The title is the folio; when there is no process instance, the title text is null.
			targetObject.Title = new TextSyndicationContent(ProcessInstance?.Folio);
			targetObject.Id = SerialNumber;
			targetObject.LastUpdatedTime = DateTimeOffset.Now;
			// PublishDate stays unset when the item has no event.
			if (EventInstance != null)
				targetObject.PublishDate = EventInstance.StartDate;
			// The doubled backslash in the format string writes one backslash. For example, folio
			// PO-17, full name Finance\Purchase and activity Approve give "PO-17
			// (Finance\Purchase\Approve)". A missing part prints as empty text.
			targetObject.Summary = new TextSyndicationContent(string.Format("{0} ({1}\\{2})", ProcessInstance?.Folio, ProcessInstance?.FullName, ActivityInstanceDestination?.Name));
		}

		#endregion
	}
}
