using System.ServiceModel.Syndication;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using SAPIDest = SourceCode.Workflow.Client.Destination;

namespace SourceCode.Forms.Controls.Web.ControlPack.Service
{
	/// <summary>
	/// Represents Destination object
	/// </summary>
	[XmlRoot(ElementName = "Destination", Namespace = "http://schemas.vendor.example/process/d1")]
	[DataContract(Name = "Destination", Namespace = "http://schemas.vendor.example/process/d1")]
	public class Destination : IConvertible<SyndicationItem>
	{
		/// <summary>
		/// Gets or sets destination name
		/// </summary>
		[XmlAttribute(AttributeName = "Name")]
		[DataMember(Name = "Name")]
		public string Name { get; set; }


		/// <summary>
		/// Converts SourceCode.Workflow.Client.Destination object to SourceCode.Forms.Controls.Web.ControlPack.Service.Destination
		/// </summary>
		/// <param name="dest">Object of type SourceCode.Workflow.Client.Destination</param>
		/// <returns>SourceCode.Forms.Controls.Web.ControlPack.Service.Destination object</returns>
		internal static Destination FromApi(SAPIDest dest)
		{
			// Only the name is carried over, and a null dest throws.
			return new Destination { Name = dest.Name };
		}

		/// <summary>
		/// Converts IConvertible object to SyndicationItem object.
		/// </summary>
		/// <param name="targetObject">SyndicationItem object.</param>
		public void ConvertInto(ref SyndicationItem targetObject)
		{
			// targetObject must already exist. This fills the given item rather than replacing it,
			// unlike the collection conversions.
			targetObject.Title = new TextSyndicationContent(this.Name);
			// The name doubles as the entry id, so ids are unique within a feed only when the
			// names are.
			targetObject.Id = this.Name;
			// One clock read is assigned to both, so the updated and published times are always
			// equal.
			targetObject.LastUpdatedTime = targetObject.PublishDate = System.DateTimeOffset.Now;
			targetObject.Summary = new TextSyndicationContent(this.Name);
		}
	}
}
