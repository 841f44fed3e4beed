using System;
using System.Linq;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.ServiceModel.Syndication;
using System.ServiceModel.Web;

namespace SourceCode.Services.DataContracts
{
    /// <summary>
    /// Represents a collection of <see cref="ProcessInstance"/>
    /// </summary>
    [XmlRoot(ElementName = "ProcessInstanceCollection", Namespace = Uris.Process)]
    [CollectionDataContract(Name = "ProcessInstanceCollection", ItemName = "ProcessInstance", Namespace = Uris.Process)]
    public class ProcessInstanceCollection : System.Collections.ObjectModel.Collection<ProcessInstance>, IConvertible<SyndicationFeed>
    {
        /// <summary>
        /// Provides a conversion to an <see cref="IConvertible&lt;SyndicationFeed&gt;"/>
        /// </summary>
        /// <param name="targetObject">The target object.</param>
        public void ConvertInto(ref SyndicationFeed targetObject)
        {
            // Needs an active web operation for the request URI. The title and id are both
            // "ProcessInstances", and each instance goes through K2Convert.
            targetObject = new SyndicationFeed("ProcessInstances", "ProcessInstances", WebOperationContext.Current.IncomingRequest.UriTemplateMatch.RequestUri, this.Select(x => K2Convert.ConvertToSyndicationItem(x)));

            // Add all the relevant categories
            targetObject.Categories.Add(new SyndicationCategory("Process"));

            // The time the feed was built, not when the data last changed. An empty collection
            // still gives a valid feed.
            targetObject.LastUpdatedTime = DateTimeOffset.Now;
        }
    }
}
