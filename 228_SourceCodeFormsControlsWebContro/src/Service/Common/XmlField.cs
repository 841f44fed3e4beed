/*
 * Represents a named value that serializes as an XmlField element, with Name as an attribute and
 * Value as its text, and can copy itself into a syndication feed item.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel.Syndication;
using System.Xml;
using System.Xml.Serialization;

namespace SourceCode.Forms.Controls.Web.ControlPack.Service.Common
{
	[XmlRootAttribute(ElementName = "XmlField", Namespace= "http://schemas.vendor.example/process/d1")]
    [DataContract(Name = "XmlField", Namespace = "http://schemas.vendor.example/process/d1")]
    public class XmlField : IConvertible<SyndicationItem>
    {
        /// <summary>
        /// Name attribute
        /// </summary>
        [XmlAttribute("Name")]
        [DataMember(Name = "Name")]
        public string Name { get; set; }
         
        /// <summary>
        /// Content value
        /// </summary>
        [XmlText]
        [DataMember(Name = "Value")]
        public string Value { get; set; }

        #region IConvertible<SyndicationItem> Members

        /// <summary>
        /// Sets title and id to Name and stamps both dates with the current time; for Name "Total"
        /// and Value "5" the summary reads "Total = 5". targetObject is dereferenced, so it must
        /// not be null.
        /// </summary>
        public void ConvertInto(ref SyndicationItem targetObject)
        {
            targetObject.Title = new TextSyndicationContent(Name);
            targetObject.Id = Name;
            targetObject.LastUpdatedTime = targetObject.PublishDate = DateTimeOffset.Now;
            targetObject.Summary = new TextSyndicationContent(string.Format("{0} = {1}", Name, Value));
            if (!string.IsNullOrEmpty(Value))
            {
                // Value is parsed as XML only when it is non-empty. CloseInput false leaves
                // closing the StringReader to its own using block, and the content is built while
                // both readers are still open.
                var xmlSettings = new XmlReaderSettings {CloseInput = false};
                using (var stringReader = new System.IO.StringReader(Value))
                using (var innerXmlReader = XmlReader.Create(stringReader,xmlSettings))
                
                    targetObject.Content = new XmlSyndicationContent(innerXmlReader);
            }
        }

        #endregion
    }
}
