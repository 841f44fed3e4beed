// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System.Xml;
using System.Xml.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>The Id and ChangeKey of an item or folder.</summary>
    public abstract class ServiceId
    {
        /// <summary>
        /// The stub stores any UniqueId, including null or empty, unlike the EWS managed API, which
        /// rejects a null or empty id with an argument exception.
        /// </summary>
        internal ServiceId(string uniqueId, string changeKey)
        {
            UniqueId = uniqueId;
            ChangeKey = changeKey;
        }

        public string UniqueId { get; private set; }
        public string ChangeKey { get; private set; }

        internal abstract string XmlElementName { get; }

        internal virtual void WriteTo(XmlWriter writer)
        {
            writer.WriteStartElement(XmlElementName, ExchangeService.TypesNamespace);
            WriteAttributes(writer);
            writer.WriteEndElement();
        }

        internal void WriteAttributes(XmlWriter writer)
        {
            writer.WriteAttributeString("Id", UniqueId);
            if (ChangeKey != null)
                writer.WriteAttributeString("ChangeKey", ChangeKey);
        }

        public override string ToString()
        {
            return UniqueId;
        }

        public override bool Equals(object obj)
        {
            var other = obj as ServiceId;
            return other != null && other.GetType() == GetType() && other.UniqueId == UniqueId;
        }

        public override int GetHashCode()
        {
            return UniqueId == null ? 0 : UniqueId.GetHashCode();
        }

        internal static string Id(XElement element)
        {
            return (string)element.Attribute("Id");
        }
    }
}
