/*
 * Carries a workflow process instance between the client API and the service's XML, data contract
 * and syndication forms. FromApi copies every field out. ToApi writes back only folio and
 * priority, and only when the caller supplied them.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.ServiceModel.Syndication;
using System.Xml.Serialization;

namespace SourceCode.Forms.Controls.Web.ControlPack.Service
{
	/// <summary>
	/// The process instance a worklist item belongs to. Sent back with an action, its folio and priority are
	/// written before the action runs.
	/// </summary>
	[XmlRoot(ElementName = "ProcessInstance", Namespace = Uris.Process)]
	[DataContract(Name = "ProcessInstance", Namespace = Uris.Process)]
	public class ProcessInstance : IConvertible<SyndicationItem>
	{
		[XmlAttribute(AttributeName = "ID")]
		[DataMember(Name = "ID")]
		public int ID { get; set; }

		[XmlAttribute(AttributeName = "Name")]
		[DataMember(Name = "Name")]
		public string Name { get; set; }

		[XmlAttribute(AttributeName = "FullName")]
		[DataMember(Name = "FullName")]
		public string FullName { get; set; }

		[XmlAttribute(AttributeName = "Folder")]
		[DataMember(Name = "Folder")]
		public string Folder { get; set; }

		[XmlAttribute(AttributeName = "Folio")]
		[DataMember(Name = "Folio")]
		public string Folio { get; set; }

		[XmlAttribute(AttributeName = "Priority")]
		[DataMember(Name = "Priority")]
		public int Priority { get; set; }

		[XmlAttribute(AttributeName = "Status")]
		[DataMember(Name = "Status")]
		public ProcessStatus Status { get; set; }

		[XmlAttribute(AttributeName = "Originator")]
		[DataMember(Name = "Originator")]
		public string Originator { get; set; }

		[XmlAttribute(AttributeName = "StartDate")]
		[DataMember(Name = "StartDate")]
		public DateTime StartDate { get; set; }

		[XmlElement(ElementName = "ViewFlowUrl")]
		[DataMember(Name = "ViewFlowUrl")]
		public string ViewFlowUrl { get; set; }

		public ProcessInstance()
		{
			// -1 marks "priority not supplied": ToApi leaves the instance's own.
			Priority = -1;
		}

		/// <summary>
		/// Status is cast through int, so the two status enums must share numeric values. A null
		/// originator gives a null Originator, and the start date is stored as UTC.
		/// </summary>
		internal static ProcessInstance FromApi(SourceCode.Workflow.Client.ProcessInstance api)
		{
			return new ProcessInstance
			{
				ID = api.ID,
				Name = api.Name,
				FullName = api.FullName,
				Folder = api.Folder,
				Folio = api.Folio,
				Priority = api.Priority,
				Status = (ProcessStatus)(int)api.Status1,
				Originator = api.Originator?.FQN,
				StartDate = api.StartDate.ToUniversalTime(),
				ViewFlowUrl = api.ViewFlow
			};
		}

		internal void ToApi(SourceCode.Workflow.Client.ProcessInstance api)
		{
			// Any other value is written as given, including 0 and negatives other than -1.
			if (Priority != -1)
				api.Priority = Priority;

			// A null or empty folio keeps the instance's current folio, so this path can never
			// clear it.
			if (!string.IsNullOrEmpty(Folio))
				api.Folio = Folio;
		}

		public void ConvertInto(ref SyndicationItem targetObject)
		{
			targetObject.Title = new TextSyndicationContent(Folio);
			// The invariant culture keeps group separators out of the id, so 12345 gives "12345".
			targetObject.Id = ID.ToString(CultureInfo.InvariantCulture);
			targetObject.LastUpdatedTime = DateTimeOffset.Now;
			// The DateTime converts implicitly to DateTimeOffset and takes its offset from the
			// value's Kind; a UTC date from FromApi gives offset zero.
			targetObject.PublishDate = StartDate;
			// Folio "Invoice 7" and full name "Finance\Approval" give the summary "Invoice 7
			// (Finance\Approval)".
			targetObject.Summary = new TextSyndicationContent(string.Format("{0} ({1})", Folio, FullName));
		}
	}
}
