/*
 * Carries one worklist item between the workflow client API and the service's XML, data contract
 * and syndication forms. FromApi copies the item together with its actions and process instance.
 * ToApi passes back only the process instance's folio and priority. ConvertInto keys the feed
 * entry by the item's serial number rather than its numeric ID.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel.Syndication;
using System.Xml.Serialization;

namespace SourceCode.Forms.Controls.Web.ControlPack.Service
{
	/// <summary>
	/// A task on the user's worklist: its serial number, status, actions and process instance. The delegated
	/// users cost a server call per item, so the worklist handler fills them for the one item it asks for.
	/// </summary>
	[XmlRoot(ElementName = "WorklistItem", Namespace = Uris.Worklist)]
	[DataContract(Name = "WorklistItem", Namespace = Uris.Worklist)]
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

		[XmlElement(ElementName = "DelegatedUsers")]
		[DataMember(Name = "DelegatedUsers")]
		public DestinationCollection DelegatedUsers { get; set; }

		public static WorklistItem FromApi(SourceCode.Workflow.Client.WorklistItem api)
		{
			// DelegatedUsers is left null here. Status is cast through int, so both status enums
			// must share numeric values.
			return new WorklistItem
			{
				SerialNumber = api.SerialNumber,
				ID = api.ID,
				Status = (WorklistStatus)(int)api.Status,
				AllocatedUser = api.AllocatedUser,
				Data = api.Data,
				Actions = ActionCollection.FromApi(api.Actions),
				ProcessInstance = ProcessInstance.FromApi(api.ProcessInstance)
			};
		}

		internal void ToApi(SourceCode.Workflow.Client.WorklistItem api)
		{
			// Without a process instance nothing is written, so an item sent back without one
			// leaves the API object unchanged.
			if (ProcessInstance != null)
				ProcessInstance.ToApi(api.ProcessInstance);
		}

		public void ConvertInto(ref SyndicationItem targetObject)
		{
			// The null-conditional read gives a null title when the item has no process instance.
			targetObject.Title = new TextSyndicationContent(ProcessInstance?.Folio);
			targetObject.Id = SerialNumber;
			targetObject.LastUpdatedTime = DateTimeOffset.Now;
			// string.Format turns null arguments into empty text, so a missing process instance
			// gives the summary " ()".
			targetObject.Summary = new TextSyndicationContent(string.Format("{0} ({1})", ProcessInstance?.Folio, ProcessInstance?.FullName));
		}
	}
}
