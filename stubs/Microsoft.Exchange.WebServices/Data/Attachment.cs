// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>An attachment of an item, as the Attachments element lists it.</summary>
    public abstract class Attachment
    {
        internal Attachment()
        {
        }

        public string Id { get; internal set; }
        public string Name { get; set; }
        public string ContentType { get; set; }
        /// <summary>
        /// The library's Attachment also has a ContentLocation property, which this stub neither
        /// offers, reads nor writes.
        /// </summary>
        public string ContentId { get; set; }
        public bool IsInline { get; set; }
        public int Size { get; internal set; }
        public DateTime LastModifiedTime { get; internal set; }

        internal abstract string XmlElementName { get; }

        internal ExchangeService Service { get; set; }

        /// <summary>Gets the attachment with its content from the service.</summary>
        internal XElement LoadElement(PropertySet additionalProperties)
        {
            var response = Service.Execute(writer =>
            {
                writer.WriteStartElement("GetAttachment", ExchangeService.MessagesNamespace);
                if (additionalProperties != null)
                    ServiceObject.WriteShape(writer, "AttachmentShape", additionalProperties);
                writer.WriteStartElement("AttachmentIds", ExchangeService.MessagesNamespace);
                writer.WriteStartElement("AttachmentId", ExchangeService.TypesNamespace);
                writer.WriteAttributeString("Id", Id);
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
            });
            return response.Descendants().FirstOrDefault(e => e.Name.LocalName == XmlElementName);
        }

        internal virtual void WriteTo(XmlWriter writer)
        {
            writer.WriteStartElement(XmlElementName, ExchangeService.TypesNamespace);
            writer.WriteElementString("Name", ExchangeService.TypesNamespace, Name);
            if (ContentType != null)
                writer.WriteElementString("ContentType", ExchangeService.TypesNamespace, ContentType);
            if (ContentId != null)
                writer.WriteElementString("ContentId", ExchangeService.TypesNamespace, ContentId);
            if (IsInline)
                writer.WriteElementString("IsInline", ExchangeService.TypesNamespace, "true");
            WriteContent(writer);
            writer.WriteEndElement();
        }

        internal virtual void WriteContent(XmlWriter writer)
        {
        }

        internal static Attachment Read(XElement element)
        {
            Func<string, string> value = name => (string)element.Element(XName.Get(name, ExchangeService.TypesNamespace));
            var content = value("Content");
            Attachment attachment = element.Name.LocalName == "ItemAttachment"
                ? (Attachment)new ItemAttachment()
                : new FileAttachment(value("Name"), content == null ? null : Convert.FromBase64String(content));
            var id = element.Element(XName.Get("AttachmentId", ExchangeService.TypesNamespace));
            attachment.Id = id == null ? null : (string)id.Attribute("Id");
            attachment.Name = value("Name");
            attachment.ContentType = value("ContentType");
            attachment.ContentId = value("ContentId");
            attachment.IsInline = value("IsInline") == "true";
            attachment.Size = value("Size") == null ? 0 : XmlConvert.ToInt32(value("Size"));
            if (value("LastModifiedTime") != null)
                attachment.LastModifiedTime = XmlConvert.ToDateTime(value("LastModifiedTime"), XmlDateTimeSerializationMode.RoundtripKind);
            return attachment;
        }
    }
}
