/*
 * Collects the per-item outcomes of a batch call as separate failure and success lists and can
 * render them as one feed. Both lists stay null until the first matching Add call creates them.
 * ConvertInto treats a null list as empty and places failure entries ahead of success entries.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel.Syndication;
using System.ServiceModel.Web;
using System.Xml.Serialization;

#endregion

namespace SourceCode.Forms.Controls.Web.ControlPack.Service.FrameWork
{
	[XmlRoot(ElementName = "MultipleOperationResult", Namespace = "http://schemas.k2.com/framework/d1")]
	[DataContract(Name = "MultipleOperationResult", Namespace = "http://schemas.k2.com/framework/d1")]
	public class MultipleOperationResult : IConvertible<SyndicationFeed>
	{
		#region Properties (2) 

		[XmlElement(ElementName = "Failure", Namespace = "http://schemas.k2.com/framework/d1")]
		[DataMember(Name = "Failures")]
		public FailureCollection Failures { get; set; }
		[XmlElement(ElementName = "Success", Namespace = "http://schemas.k2.com/framework/d1")]
		[DataMember(Name = "Successes")]
		public SuccessCollection Successes { get; set; }

		#endregion

		#region Public Methods (5) 

		public void AddFailure(Exception ex)
		{
			Failures = Failures ?? new FailureCollection();
			Failures.Add(new Failure(ex));
		}

		public void AddFailure(int id, Exception ex)
		{
			Failures = Failures ?? new FailureCollection();
			// The ID is set after the exception constructor runs, because that constructor leaves
			// ID at zero.
			Failures.Add(new Failure(ex) { ID = id });
		}

		public void AddSuccess(int id)
		{
			Successes = Successes ?? new SuccessCollection();
			Successes.Add(new Success() { ID = id });
		}

		public void AddFailure(int id, Failure failure)
		{
			// The supplied failure is changed in place, so a failure added under two ids keeps
			// only the last one.
			failure.ID = id;
			Failures = Failures ?? new FailureCollection();
			Failures.Add(failure);
		}

		public void ConvertInto(ref SyndicationFeed targetObject)
		{
			var items = new List<SyndicationItem>(from x in Failures ?? new FailureCollection() select K2Convert.ConvertToSyndicationItem<Failure>(x));
			items.AddRange(from x in Successes ?? new SuccessCollection() select K2Convert.ConvertToSyndicationItem<Success>(x));
			// As in the collection classes, the feed link comes from the current web request and
			// the caller's reference is replaced.
			targetObject = new SyndicationFeed("Results", "Results", WebOperationContext.Current.IncomingRequest.UriTemplateMatch.RequestUri, items);
			targetObject.Categories.Add(new SyndicationCategory("Service Infrastructure"));
			targetObject.LastUpdatedTime = DateTimeOffset.Now;
		}

		#endregion
	}
}
