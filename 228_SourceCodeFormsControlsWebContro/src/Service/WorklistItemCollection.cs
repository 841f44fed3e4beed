/*
 * Holds worklist items converted from a workflow client worklist and publishes them as a
 * syndication feed. Unlike the other collections' builders, FromApi is public. It copies each
 * client item through WorklistItem.FromApi in enumeration order. ConvertInto replaces the caller's
 * feed reference with a new feed whose link is the URI of the current WCF web request.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel.Syndication;
using System.ServiceModel.Web;
using System.Xml.Serialization;
using SourceCode.Workflow.Client;
using System.Collections.Generic;

namespace SourceCode.Forms.Controls.Web.ControlPack.Service
{
	/// <summary>
	/// Represents collection of <seealso cref="WorklistItem"/> objects
	/// </summary>
	[XmlRoot(ElementName = "WorklistItemCollection", Namespace = "http://schemas.vendor.example/worklist/d1")]
	[CollectionDataContract(Name = "WorklistItemCollection", Namespace = "http://schemas.vendor.example/worklist/d1", ItemName = "WorklistItem")]
	public class WorklistItemCollection : Collection<WorklistItem>, IConvertible<SyndicationFeed>
	{
		/// <summary>
		/// Converts Worklist object into WorklistItemCollection object
		/// </summary>
		/// <param name="worklist">Object of type Worklist</param>
		/// <returns>WorklistItemCollection object</returns>
		public static WorklistItemCollection FromApi(SourceCode.Workflow.Client.Worklist worklist)
		{
			WorklistItemCollection worklistCollection = new WorklistItemCollection();
			// An empty worklist yields an empty collection, and a null one throws here.
			foreach (SourceCode.Workflow.Client.WorklistItem workitem in worklist)
			{
				worklistCollection.Add(WorklistItem.FromApi(workitem));
			}
			return worklistCollection;
		}

		/// <summary>
		/// Converts IConvertible object to SyndicationFeed object.
		/// </summary>
		/// <param name="targetObject">SyndicationFeed object.</param>
		public void ConvertInto(ref SyndicationFeed targetObject)
		{
			targetObject = new SyndicationFeed("Worklist Items", "Worklist Items", WebOperationContext.Current.IncomingRequest.UriTemplateMatch.RequestUri,
				this.Select(x => K2Convert.ConvertToSyndicationItem(x)))
			{
				// Shares the Task List category with the action feed, and stamps the feed with the
				// time of conversion.
				Categories = { new SyndicationCategory("Task List") },
				LastUpdatedTime = System.DateTimeOffset.Now
			};
		}
	}
}
