using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel.Syndication;
using System.ServiceModel.Web;
using System.Xml.Serialization;

namespace SourceCode.Services.DataContracts
{
	/// <summary>
	/// The results of a multiple operation, indicating which operations may have failed.
	/// </summary>
	/// <remarks>Use this class when returning results of an operation executed on multiple resources.</remarks>
	[XmlRoot(ElementName = "MultipleOperationResult", Namespace = "http://schemas.k2.com/framework/d1")]
	[DataContract(Name = "MultipleOperationResult", Namespace = "http://schemas.k2.com/framework/d1")]
	public class MultipleOperationResult : IConvertible<SyndicationFeed>
	{
		/// <summary>
		/// Gets or sets the failures.
		/// </summary>
		/// <value>The failures.</value>
		[XmlElement(ElementName = "Failure", Namespace = "http://schemas.k2.com/framework/d1")]
		[DataMember(Name = "Failures")]
		public FailureCollection Failures { get; set; }

		/// <summary>
		/// Gets or sets the successes.
		/// </summary>
		/// <value>The successes.</value>
		[XmlElement(ElementName = "Success", Namespace = "http://schemas.k2.com/framework/d1")]
		[DataMember(Name = "Successes")]
		public SuccessCollection Successes { get; set; }

		/// <summary>
		/// Adds the failure.
		/// </summary>
		/// <param name="ex">The ex.</param>
		public void AddFailure(Exception ex)
		{
			// Created lazily, so Failures stays null until the first failure is added and
			// serializes as absent.
			this.Failures = this.Failures ?? new FailureCollection();
			this.Failures.Add(new Failure(ex));
		}

		/// <summary>
		/// Adds the failure.
		/// </summary>
		/// <param name="id">The ID.</param>
		/// <param name="ex">The ex.</param>
		public void AddFailure(int id, Exception ex)
		{
			this.Failures = this.Failures ?? new FailureCollection();
			this.Failures.Add(new Failure(ex) { ID = id });
		}

		/// <summary>
		/// Adds the success.
		/// </summary>
		/// <param name="id">The ID.</param>
		public void AddSuccess(int id)
		{
			// Lazily created like Failures; Successes is null while no success was recorded.
			this.Successes = this.Successes ?? new SuccessCollection();
			this.Successes.Add(new Success { ID = id });
		}

		/// <summary>
		/// Adds the failure.
		/// </summary>
		/// <param name="id">The ID.</param>
		/// <param name="failure">The failure.</param>
		public void AddFailure(int id, Failure failure)
		{
			// Overwrites any ID already on the passed failure, and the caller's instance is
			// stored, not a copy. A null failure throws here before the collection is touched.
			failure.ID = id;
			this.Failures = this.Failures ?? new FailureCollection();
			this.Failures.Add(failure);
		}

		/// <summary>
		/// Converts the current instance of <see cref="Syndication"/> into a new instance.
		/// </summary>
		/// <param name="targetObject">The target object to convert into.</param>
		public void ConvertInto(ref SyndicationFeed targetObject)
		{
			// Failures are listed before successes in the feed; a null collection on either side
			// is treated as empty rather than skipped with an error.
			var items = new List<SyndicationItem>((this.Failures ?? new FailureCollection()).Select(x => x.ConvertToSyndicationItem()));
			items.AddRange((this.Successes ?? new SuccessCollection()).Select(x => x.ConvertToSyndicationItem()));

			targetObject = new SyndicationFeed("Results", "Results",
				WebOperationContext.Current.IncomingRequest.UriTemplateMatch.RequestUri, items);

			targetObject.Categories.Add(new SyndicationCategory("Service Infrastructure"));
			targetObject.LastUpdatedTime = DateTimeOffset.Now;
		}
	}
}
