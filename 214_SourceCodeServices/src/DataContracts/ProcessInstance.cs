using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.ServiceModel.Syndication;
using System.Xml.Serialization;
using SourceCode.Services.Configuration;

namespace SourceCode.Services.DataContracts
{
	/// <summary>
	/// A running or finished instance of a process, with its data and XML fields, which are
	/// included as the piDataField and piXmlField options (or the configured inclusions) ask. Sent
	/// back, it starts or updates an instance: its folio, priority and the fields it carries.
	/// </summary>
	[XmlRoot(Namespace = Uris.Process, ElementName = "ProcessInstance")]
	[DataContract(Namespace = Uris.Process, Name = "ProcessInstance")]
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

		[XmlElement(ElementName = "DataFields")]
		[DataMember(Name = "DataFields")]
		public DataFieldCollection DataFields { get; set; }

		[XmlElement(ElementName = "XmlFields")]
		[DataMember(Name = "XmlFields")]
		public XmlFieldCollection XmlFields { get; set; }

		public ProcessInstance()
		{
			// -1 marks "priority not supplied", as for a Task: ToApi leaves the priority alone.
			Priority = -1;
		}

		internal static ProcessInstance FromApi(SourceCode.Workflow.Client.ProcessInstance api)
		{
			var result = new ProcessInstance()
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

			if (ODataContext.Current.GetOptionalBoolean("piDataField", ServicesConfigurationSection.Current.Inclusions.ProcessDataFields))
				result.DataFields = DataFieldCollection.FromApi(api.DataFields);

			if (ODataContext.Current.GetOptionalBoolean("piXmlField", ServicesConfigurationSection.Current.Inclusions.ProcessXmlFields))
				result.XmlFields = XmlFieldCollection.FromApi(api.XmlFields);

			return result;
		}

		/// <summary>
		/// Only supplied values are written: a -1 priority, an empty folio and a field set that was
		/// not sent leave the instance's own.
		/// </summary>
		internal void ToApi(SourceCode.Workflow.Client.ProcessInstance api)
		{
			if (Priority != -1)
				api.Priority = Priority;

			if (!String.IsNullOrEmpty(Folio))
				api.Folio = Folio;

			if (DataFields != null)
				DataFields.ToApi(api.DataFields);

			if (XmlFields != null)
				XmlFields.ToApi(api.XmlFields);
		}

		#region IConvertible

		public void ConvertInto(ref SyndicationItem targetObject)
		{
			targetObject.Title = new TextSyndicationContent(Folio);
			targetObject.Id = ID.ToString(CultureInfo.InvariantCulture);
			targetObject.LastUpdatedTime = DateTimeOffset.Now;
			targetObject.PublishDate = StartDate;
			targetObject.Summary = new TextSyndicationContent(string.Format("{0} ({1})", Folio, FullName));
		}

		#endregion
	}
}
