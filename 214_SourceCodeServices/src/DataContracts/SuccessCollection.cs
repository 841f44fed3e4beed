using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel.Syndication;
using System.ServiceModel.Web;
using System.Xml.Serialization;

namespace SourceCode.Services.DataContracts
{
	/// <summary>
	/// A list of successes in response to an operation applied to multiple resources.
	/// </summary>
	[XmlRoot(ElementName = "BatchSuccessCollection", Namespace = "http://schemas.k2.com/framework/d1")]
	[CollectionDataContract(Name = "SuccessCollection", Namespace = "http://schemas.k2.com/framework/d1")]
	public class SuccessCollection : Collection<Success>, IConvertible<SyndicationFeed>
	{
		/// <summary>
		/// Converts the current instance of <see cref="SyndicationFeed"/> into a new instance.
		/// </summary>
		/// <param name="targetObject">The target object to convert into.</param>
		public void ConvertInto(ref SyndicationFeed targetObject)
		{
			// Same request-URI dependency as the failure feed: needs a current WCF web operation
			// context.
			targetObject = new SyndicationFeed("Successes", "Successes",
				WebOperationContext.Current.IncomingRequest.UriTemplateMatch.RequestUri,
				this.Select(x => x.ConvertToSyndicationItem()));

			targetObject.Categories.Add(new SyndicationCategory("Service Infrastructure"));
			// The feed time is the moment of conversion, not of any operation.
			targetObject.LastUpdatedTime = DateTimeOffset.Now;
		}
	}
}
