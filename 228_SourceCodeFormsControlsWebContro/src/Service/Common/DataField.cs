/*
 * Maps a named string value to a syndication feed entry. ConvertInto fills the caller's existing
 * item in place. It uses Name as both the title and the identifier and stamps the current time.
 * The same type also serializes as an XML element, with Name as an attribute and Value as the
 * element text.
 */
#region Imports

using System;
using System.ServiceModel.Syndication;
using System.ServiceModel.Web;
using System.Xml.Serialization;

#endregion

namespace SourceCode.Forms.Controls.Web.ControlPack.Service.Common
{
	/// <summary>
	/// Normal data fields will be exposed as an elements.
	/// Xml based data fields will naturally cast to xml fragments to be exposed on the feed.
	/// </summary>
	[XmlRoot(ElementName = "DataField", Namespace = "http://schemas.k2.com/process/d1")]
	[System.Runtime.Serialization.DataContract(Name = "DataField", Namespace = "http://schemas.k2.com/process/d1")]
	public class DataField : IConvertible<SyndicationItem>
	{
		#region Properties (2) 

		[XmlAttribute(AttributeName = "Name")]
		[System.Runtime.Serialization.DataMember(Name = "Name")]
		public string Name { get; set; }
		[XmlText]
		[System.Runtime.Serialization.DataMember(Name = "Value")]
		public string Value { get; set; }

		#endregion

		#region IConvertible<SyndicationItem> Members

		public void ConvertInto(ref SyndicationItem targetObject)
		{
			targetObject.Title = new TextSyndicationContent(Name);
			targetObject.Id = Name;
			targetObject.LastUpdatedTime = targetObject.PublishDate = DateTimeOffset.Now;
			// With a null Value the summary is still produced: Name "Total" gives "Total = ".
			targetObject.Summary = new TextSyndicationContent(string.Format("{0} = {1}", Name, Value));
			// Content is left unset for a null value, so such an entry carries only the title and
			// summary.
			if (Value != null)
				targetObject.Content = new TextSyndicationContent(K2Convert.ToString(Value), System.ServiceModel.Syndication.TextSyndicationContentKind.Plaintext);
		}

		#endregion
	}
}
