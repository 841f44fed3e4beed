using System;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel.Syndication;
using System.Xml;
using System.Xml.Serialization;

namespace SourceCode.Services.DataContracts
{
	/// <summary>
	/// XML field
	/// </summary>
	[XmlRoot(ElementName = "XmlField", Namespace = "http://schemas.k2.com/process/d1")]
	[DataContract(Name = "XmlField", Namespace = "http://schemas.k2.com/process/d1")]
	public class XmlField : IConvertible<SyndicationItem>
	{
		/// <summary>
		/// The name of the field.
		/// </summary>
		[XmlAttribute(AttributeName = "Name")]
		[DataMember(Name = "Name")]
		public string Name { get; set; }

		/// <summary>
		/// The field value.
		/// </summary>
		[XmlText]
		[DataMember(Name = "Value")]
		public string Value { get; set; }

		/// <summary>
		/// Converts the current instance of <see cref="Syndication" /> into a new instance.
		/// </summary>
		/// <param name="targetObject">The target object to convert into.</param>
		public void ConvertInto(ref SyndicationItem targetObject)
		{
			targetObject.Title = new TextSyndicationContent(this.Name);
			targetObject.Id = this.Name;
			targetObject.LastUpdatedTime = targetObject.PublishDate = DateTimeOffset.Now;
			targetObject.Summary = new TextSyndicationContent(string.Format("{0} = {1}", this.Name, this.Value));
			// Null or empty values get no content; any other value must be well-formed XML or
			// reading it here throws.
			if (!String.IsNullOrEmpty(this.Value))
			{
				var settings = new XmlReaderSettings();
				// With CloseInput off, disposing the XML reader leaves the string reader to its
				// own using block.
				settings.CloseInput = false;
				using (StringReader reader = new StringReader(Value)) // Need it like this so that it won't close as part of using semantics here.
				{
					using (var xmlReader = XmlReader.Create(reader, settings))
					{
						// The content is read from the reader here, before both readers are
						// disposed at the end of the using blocks.
						targetObject.Content = new XmlSyndicationContent(xmlReader);
					}
				}
			}
		}
	}
}
