/*
 * Holds ProcessInstance objects and publishes them as a syndication feed in the Process category.
 * It has no FromApi, so callers fill it through the inherited Collection members before calling
 * ConvertInto.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel.Syndication;
using System.ServiceModel.Web;
using System.Xml.Serialization;
using SourceCode.Workflow.Client;

namespace SourceCode.Forms.Controls.Web.ControlPack.Service
{
	/// <summary>
	/// Represents collection of <seealso cref="ProcessInstance"/> objects
	/// </summary>
	[XmlRoot(ElementName = "ProcessInstanceCollection", Namespace = "http://schemas.vendor.example/process/d1")]
	[CollectionDataContract(Name = "ProcessInstanceCollection", Namespace = "http://schemas.vendor.example/process/d1", ItemName = "ProcessInstance")]
	public class ProcessInstanceCollection : Collection<ProcessInstance>, IConvertible<SyndicationFeed>
	{

		/// <summary>
		/// Converts IConvertible object to SyndicationFeed object.
		/// </summary>
		/// <param name="targetObject">SyndicationFeed object.</param>
		public void ConvertInto(ref SyndicationFeed targetObject)
		{
			// Each element becomes a feed item. The feed link is the URI of the current WCF web
			// request, which must exist when this runs.
			targetObject = new SyndicationFeed("ProcessInstances", "ProcessInstances", WebOperationContext.Current.IncomingRequest.UriTemplateMatch.RequestUri,
				this.Select(x => K2Convert.ConvertToSyndicationItem(x)))
			{
				// The update time is taken at conversion.
				Categories = { new SyndicationCategory("Process") },
				LastUpdatedTime = System.DateTimeOffset.Now
			};
		}
	}
}
