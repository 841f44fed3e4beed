/*
 * Holds Destination objects converted from a workflow client destination list and publishes them
 * as a syndication feed. FromApi copies each client destination into a new Destination and keeps
 * the list's order. ConvertInto then turns every element into a feed item and wraps them all in a
 * feed titled Destinations. The feed link comes from the current WCF web request.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel.Syndication;
using System.ServiceModel.Web;
using System.Xml.Serialization;
using SAPI = SourceCode.Workflow.Client.Destinations;

namespace SourceCode.Forms.Controls.Web.ControlPack.Service
{
	/// <summary>
	/// Represents collection of <seealso cref="Destination"/> objects
	/// </summary>
	[XmlRoot(ElementName = "DestinationCollection", Namespace = "http://schemas.vendor.example/process/d1")]
	[CollectionDataContract(Name = "DestinationCollection", Namespace = "http://schemas.vendor.example/process/d1", ItemName = "Destination")]
	public class DestinationCollection : Collection<Destination>, IConvertible<SyndicationFeed>
	{
		/// <summary>
		/// Converts SourceCode.Workflow.Client.Destinations object to SourceCode.Forms.Controls.Web.ControlPack.Service.DestinationCollection
		/// </summary>
		/// <param name="destinations">Object of type SourceCode.Workflow.Client.Destinations</param>
		/// <returns>SourceCode.Forms.Controls.Web.ControlPack.Service.DestinationCollection object</returns>
		internal static DestinationCollection FromApi(SAPI destinations)
		{
			DestinationCollection destCollection = new DestinationCollection();
			// A null list fails here at the foreach, and an empty one returns an empty collection.
			foreach (SourceCode.Workflow.Client.Destination item in destinations)
			{
				destCollection.Add(Destination.FromApi(item));
			}
			return destCollection;
		}

		/// <summary>
		/// Converts IConvertible object to SyndicationFeed object.
		/// </summary>
		/// <param name="targetObject">SyndicationFeed object.</param>
		public void ConvertInto(ref SyndicationFeed targetObject)
		{
			targetObject = new SyndicationFeed("Destinations", "Destinations", WebOperationContext.Current.IncomingRequest.UriTemplateMatch.RequestUri,
				this.Select(x => K2Convert.ConvertToSyndicationItem(x)))
			{
				// The category is added to the feed's own Categories collection. The update time
				// is the moment of conversion, not a time taken from any destination.
				Categories = { new SyndicationCategory("Destinations") },
				LastUpdatedTime = System.DateTimeOffset.Now
			};
		}
	}
}
