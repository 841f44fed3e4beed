/*
 * Holds one workflow event as a contract that the XML serializer and the data contract serializer
 * both write under the same names. FromApi fills it from a workflow client event, and ConvertInto
 * writes it onto an Atom item so it can appear in a feed.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.ServiceModel.Syndication;
using System.Xml.Serialization;

namespace SourceCode.Services.DataContracts
{
	/// <summary>
	/// The event of an activity that a worklist item was created for.
	/// </summary>
	[XmlRoot(Namespace = Uris.Event, ElementName = "EventInstance")]
	[DataContract(Namespace = Uris.Event, Name = "EventInstance")]
	public class EventInstance : IConvertible<SyndicationItem>
	{
		[XmlAttribute(AttributeName = "ID")]
		[DataMember(Name = "ID")]
		public int ID { get; set; }

		[XmlAttribute(AttributeName = "Name")]
		[DataMember(Name = "Name")]
		public string Name { get; set; }

		[XmlElement(ElementName = "Description")]
		[DataMember(Name = "Description")]
		public string Description { get; set; }

		[XmlElement(ElementName = "MetaData")]
		[DataMember(Name = "MetaData")]
		public string MetaData { get; set; }

		[XmlAttribute(AttributeName = "Priority")]
		[DataMember(Name = "Priority")]
		public int Priority { get; set; }

		[XmlAttribute(AttributeName = "ExpectedDuration")]
		[DataMember(Name = "ExpectedDuration")]
		public int ExpectedDuration { get; set; }

		[XmlAttribute(AttributeName = "StartDate")]
		[DataMember(Name = "StartDate")]
		public DateTime StartDate { get; set; }

		/// <summary>
		/// Each field is copied across unchanged except StartDate, which is moved to UTC. For
		/// example, 09:00 local time on a server two hours ahead of UTC is stored as 07:00Z. A null
		/// api throws NullReferenceException on its first read.
		/// </summary>
		internal static EventInstance FromApi(SourceCode.Workflow.Client.EventInstance api)
		{
			return new EventInstance()
			{
				ID = api.ID,
				Name = api.Name,
				Description = api.Description,
				MetaData = api.MetaData,
				Priority = api.Priority,
				ExpectedDuration = api.ExpectedDuration,
				StartDate = api.StartDate.ToUniversalTime()
			};
		}

		#region IConvertible

		/// <summary>
		/// The item must already exist, because its properties are set but the reference is never
		/// replaced; a null target throws. LastUpdatedTime is the moment of conversion, not a time
		/// taken from the event.
		/// </summary>
		public void ConvertInto(ref SyndicationItem targetObject)
		{
			targetObject.Title = new TextSyndicationContent(Name);
			targetObject.Id = ID.ToString(CultureInfo.InvariantCulture);
			targetObject.LastUpdatedTime = DateTimeOffset.Now;
			targetObject.PublishDate = StartDate;
			// An event without a description falls back to its name, so the summary is never built
			// from null text alone.
			targetObject.Summary = new TextSyndicationContent(Description ?? Name);
		}

		#endregion
	}
}
