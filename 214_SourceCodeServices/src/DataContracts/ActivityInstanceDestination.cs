/*
 * Carries one activity instance destination from the workflow client API into its XML, data
 * contract and feed forms, and carries field values back the other way. FromApi copies the scalar
 * members and converts the start date to UTC. DataFields and XmlFields are filled only when the
 * matching check passes, and otherwise stay null. ToApi then treats a null collection as nothing
 * to write, so a value omitted on the way out is also left alone on the way back. ConvertInto
 * builds a feed entry from the same values.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.ServiceModel.Syndication;
using System.Xml.Serialization;
using SourceCode.Services.Configuration;

namespace SourceCode.Services.DataContracts
{
	/// <summary>
	/// One destination's instance of an activity, with its own data and XML fields, which are
	/// included as the actDataField and actXmlField options (or the configured inclusions) ask.
	/// </summary>
	[XmlRoot(Namespace = Uris.Activity, ElementName = "ActivityInstanceDestination")]
	[DataContract(Namespace = Uris.Activity, Name = "ActivityInstanceDestination")]
	public class ActivityInstanceDestination : IConvertible<SyndicationItem>
	{
		[XmlAttribute(AttributeName = "ID")]
		[DataMember(Name = "ID")]
		public int ID { get; set; }

		[XmlAttribute(AttributeName = "ActivityInstanceID")]
		[DataMember(Name = "ActivityInstanceID")]
		public int ActivityInstanceID { get; set; }

		[XmlAttribute(AttributeName = "ProcessInstanceID")]
		[DataMember(Name = "ProcessInstanceID")]
		public int ProcessInstanceID { get; set; }

		[XmlAttribute(AttributeName = "Name")]
		[DataMember(Name = "Name")]
		public string Name { get; set; }

		[XmlAttribute(AttributeName = "DisplayName")]
		[DataMember(Name = "DisplayName")]
		public string DisplayName { get; set; }

		[XmlElement(ElementName = "Description")]
		[DataMember(Name = "Description")]
		public string Description { get; set; }

		[XmlAttribute(AttributeName = "Priority")]
		[DataMember(Name = "Priority")]
		public int Priority { get; set; }

		[XmlAttribute(AttributeName = "StartDate")]
		[DataMember(Name = "StartDate")]
		public DateTime StartDate { get; set; }

		[XmlElement(ElementName = "DataFields")]
		[DataMember(Name = "DataFields")]
		public DataFieldCollection DataFields { get; set; }

		[XmlElement(ElementName = "XmlFields")]
		[DataMember(Name = "XmlFields")]
		public XmlFieldCollection XmlFields { get; set; }

		internal static ActivityInstanceDestination FromApi(SourceCode.Workflow.Client.ActivityInstanceDestination api)
		{
			// StartDate is converted to UTC so the serialized time does not depend on the server's
			// time zone; a value whose Kind is already Utc comes back unchanged.
			var result = new ActivityInstanceDestination()
			{
				ID = api.ID,
				ActivityInstanceID = api.ActInstID,
				ProcessInstanceID = api.ProcInstID,
				Name = api.Name,
				DisplayName = api.DisplayName,
				Description = api.Description,
				Priority = api.Priority,
				StartDate = api.StartDate.ToUniversalTime()
			};

			// Reads the actDataField option from ODataContext.Current and passes the configured
			// ActivityDataFields inclusion with it. Both the request context and the configuration
			// section must be available here. When the result is false, DataFields stays null and
			// is not serialized as a filled collection.
			if (ODataContext.Current.GetOptionalBoolean("actDataField", ServicesConfigurationSection.Current.Inclusions.ActivityDataFields))
				result.DataFields = DataFieldCollection.FromApi(api.DataFields);

			// Same check for XML fields under actXmlField and ActivityXmlFields. The two checks
			// are independent, so either set can be present without the other.
			if (ODataContext.Current.GetOptionalBoolean("actXmlField", ServicesConfigurationSection.Current.Inclusions.ActivityXmlFields))
				result.XmlFields = XmlFieldCollection.FromApi(api.XmlFields);

			return result;
		}

		/// <summary>
		/// Only the field sets that were sent are written back.
		/// </summary>
		internal void ToApi(SourceCode.Workflow.Client.ActivityInstanceDestination api)
		{
			// Each collection's own ToApi receives the matching collection of the client object,
			// so values are written into the existing object rather than into a new one.
			if (DataFields != null)
				DataFields.ToApi(api.DataFields);

			if (XmlFields != null)
				XmlFields.ToApi(api.XmlFields);
		}

		#region IConvertible

		public void ConvertInto(ref SyndicationItem targetObject)
		{
			// The null-coalescing fallback fires only when DisplayName is null; an empty display
			// name is still used as the title.
			targetObject.Title = new TextSyndicationContent(DisplayName ?? Name);
			// InvariantCulture keeps the id text independent of the server's culture settings.
			targetObject.Id = ID.ToString(CultureInfo.InvariantCulture);
			// LastUpdatedTime is the moment of conversion, while PublishDate is the instance's
			// start date, so the two normally differ.
			targetObject.LastUpdatedTime = DateTimeOffset.Now;
			targetObject.PublishDate = StartDate;
			targetObject.Summary = new TextSyndicationContent(Name);
		}

		#endregion
	}
}
