// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System;
using System.Xml;

namespace Microsoft.Exchange.WebServices.Data
{
    public class FileAttachment : Attachment
    {
        internal FileAttachment(string name, byte[] content)
        {
            Name = name;
            Content = content;
        }

        public byte[] Content { get; private set; }

        /// <summary>
        /// Takes no stream or file name; the library also has Load(Stream) and Load(string)
        /// overloads.
        /// </summary>
        public void Load()
        {
            var element = LoadElement(null);
            var content = element == null ? null : (string)element.Element(System.Xml.Linq.XName.Get("Content", ExchangeService.TypesNamespace));
            if (content != null)
                Content = Convert.FromBase64String(content);
        }

        internal override string XmlElementName
        {
            get { return "FileAttachment"; }
        }

        internal override void WriteContent(XmlWriter writer)
        {
            writer.WriteElementString("Content", ExchangeService.TypesNamespace, Convert.ToBase64String(Content ?? new byte[0]));
        }
    }
}
