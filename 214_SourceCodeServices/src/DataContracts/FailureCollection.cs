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
	/// A list of failures in response to an operation applied to multiple resources.
	/// </summary>
	[XmlRoot(ElementName = "BatchFailureCollection", Namespace = "http://schemas.k2.com/framework/d1")]
	[CollectionDataContract(Name = "FailureCollection", Namespace = "http://schemas.k2.com/framework/d1")]
	public class FailureCollection : Collection<Failure>, IConvertible<SyndicationFeed>
	{
		/// <summary>
		/// Converts the current instance of <see cref="Syndication"/> into a new instance.
		/// </summary>
		/// <param name="targetObject">The target object to convert into.</param>
		public void ConvertInto(ref SyndicationFeed targetObject)
		{
			// The feed link is the request URI, so this only works inside a WCF web operation;
			// outside one WebOperationContext.Current is null and this throws.
			targetObject = new SyndicationFeed("Failures", "Failures",
				WebOperationContext.Current.IncomingRequest.UriTemplateMatch.RequestUri,
				this.Select(x => x.ConvertToSyndicationItem()));

			targetObject.Categories.Add(new SyndicationCategory("Service Infrastructure"));
			// Stamped at conversion time, not from any failure, so two conversions of the same
			// collection differ here.
			targetObject.LastUpdatedTime = DateTimeOffset.Now;
		}
	}
}
