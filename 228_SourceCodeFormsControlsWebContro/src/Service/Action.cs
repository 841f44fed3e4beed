/*
 * Copies a workflow client action into a type the service sends as XML or as a data contract, and
 * fills a syndication feed item from it.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel.Syndication;
using System.Xml.Serialization;

namespace SourceCode.Forms.Controls.Web.ControlPack.Service
{
	/// <summary>
	/// An action a worklist item can be finished with; a batchable one may be run on many items at once.
	/// </summary>
	[XmlRoot(ElementName = "Action", Namespace = Uris.Worklist)]
	[DataContract(Name = "Action", Namespace = Uris.Worklist)]
	public class Action : IConvertible<SyndicationItem>
	{
		[XmlAttribute(AttributeName = "Name")]
		[DataMember(Name = "Name")]
		public string Name { get; set; }

		[XmlAttribute(AttributeName = "Batchable")]
		[DataMember(Name = "Batchable")]
		public bool Batchable { get; set; }

		[XmlElement(ElementName = "MetaData")]
		[DataMember(Name = "MetaData")]
		public string MetaData { get; set; }

		internal static Action FromApi(SourceCode.Workflow.Client.Action action)
		{
			// Copies all three fields as they are; a null action throws NullReferenceException.
			return new Action { Name = action.Name, Batchable = action.Batchable, MetaData = action.MetaData };
		}

		public void ConvertInto(ref SyndicationItem targetObject)
		{
			// The name is used as title, id and summary, so two actions with the same name give
			// feed items with the same id.
			targetObject.Title = new TextSyndicationContent(Name);
			targetObject.Id = Name;
			// The chained assignment reads the clock once, so both dates are equal.
			targetObject.LastUpdatedTime = targetObject.PublishDate = DateTimeOffset.Now;
			targetObject.Summary = new TextSyndicationContent(Name);
		}
	}
}
