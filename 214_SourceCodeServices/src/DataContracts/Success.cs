using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.ServiceModel.Syndication;
using System.Xml.Serialization;

namespace SourceCode.Services.DataContracts
{
	/// <summary>
	/// Indicates success while executing an operation on a resource.
	/// </summary>
	[XmlRoot(ElementName = "Success", Namespace = "http://schemas.k2.com/framework/d1")]
	[DataContract(Name = "SuccessResult", Namespace = "http://schemas.k2.com/framework/d1")]
	public class Success : IConvertible<SyndicationItem>
	{
		/// <summary>
		/// Gets or sets the ID.
		/// </summary>
		/// <value>The ID.</value>
		[XmlAttribute(AttributeName = "ID")]
		[DataMember(Name = "ID")]
		public int ID { get; set; }

		/// <summary>
		/// Converts the current instance of <see cref="Syndication"/> into a new instance.
		/// </summary>
		/// <param name="targetObject">The target object to convert into.</param>
		public void ConvertInto(ref SyndicationItem targetObject)
		{
			// Expects an existing item, since it is passed by ref but never replaced; a null
			// target throws.
			targetObject.Title = new TextSyndicationContent("Success");
			// Invariant culture keeps the ID digits free of locale formatting, e.g. 1234 stays
			// "1234".
			targetObject.Id = this.ID.ToString(CultureInfo.InvariantCulture);
			targetObject.LastUpdatedTime = targetObject.PublishDate = DateTimeOffset.Now;
			targetObject.Summary = new TextSyndicationContent("Success");
		}
	}
}
