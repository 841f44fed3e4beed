/*
 * Turns a list of failures into a syndication feed titled Failures, with one entry per failure in
 * list order. The feed is tagged with a Service Infrastructure category and stamped with the
 * current time.
 */
#region Imports

using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel.Syndication;
using System.ServiceModel.Web;
using System.Xml.Serialization;

#endregion

namespace SourceCode.Forms.Controls.Web.ControlPack.Service.FrameWork
{
	[XmlRoot(ElementName = "BatchFailureCollection", Namespace = "http://schemas.k2.com/framework/d1")]
	[CollectionDataContract(Name = "FailureCollection", Namespace = "http://schemas.k2.com/framework/d1")]
	public class FailureCollection : Collection<Failure>, IConvertible<SyndicationFeed>
	{
		#region IConvertible<SyndicationFeed> Members

		public void ConvertInto(ref SyndicationFeed targetObject)
		{
			// The caller's feed reference is replaced, not filled. The feed link is read from the
			// current web request, so this needs an active WCF web operation context.
			targetObject = new SyndicationFeed("Failures", "Failures", WebOperationContext.Current.IncomingRequest.UriTemplateMatch.RequestUri, from x in this select K2Convert.ConvertToSyndicationItem<Failure>(x));
			targetObject.Categories.Add(new SyndicationCategory("Service Infrastructure"));
			targetObject.LastUpdatedTime = DateTimeOffset.Now;
		}

		#endregion
	}
}
