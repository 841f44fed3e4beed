using System;
using System.Runtime.Serialization;
using System.ServiceModel.Syndication;
using System.Xml.Serialization;

namespace SourceCode.Services.DataContracts
{
	/// <summary>
	/// An extended property on a identity in CALRELIO
	/// </summary>
	[XmlRoot(ElementName = "Property", Namespace = "http://schemas.k2.com/user/d1")]
	[DataContract(Name = "Property", Namespace = "http://schemas.k2.com/user/d1")]
	public class ExtendedProperty : IConvertible<SyndicationItem>
	{
		/// <summary>
		/// Gets/sets the name of the extended property
		/// </summary>
		[XmlAttribute(AttributeName = "Name")]
		[DataMember(Name = "Name")]
		public string Name { get; set; }

		/// <summary>
		/// Gets/sets the value of the extended property
		/// </summary>
		[XmlText]
		[DataMember(Name = "Value")]
		public string Value { get; set; }

		/// <summary>
		/// Converts the current instance of <see cref="Syndication"/> into a new instance.
		/// </summary>
		/// <param name="targetObject">The target object to convert into.</param>
		public void ConvertInto(ref SyndicationItem targetObject)
		{
			targetObject.Title = new TextSyndicationContent(this.Name);
			// The item ID is the property name, so duplicate names in one feed give duplicate item
			// IDs.
			targetObject.Id = this.Name;
			targetObject.LastUpdatedTime = targetObject.PublishDate = DateTimeOffset.Now;
			// With a null Value the summary still reads "Name = " with nothing after it, e.g.
			// "Dept = ".
			targetObject.Summary = new TextSyndicationContent(string.Format("{0} = {1}", this.Name, this.Value));
			// Content is left unset for null, but an empty string still yields empty plain-text
			// content.
			if (this.Value != null)
			{
				targetObject.Content = new TextSyndicationContent(this.Value, TextSyndicationContentKind.Plaintext);
			}
		}
	}
}
