// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System.Xml.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public class ItemId : ServiceId
    {
        public ItemId(string uniqueId, string changeKey = null)
            : base(uniqueId, changeKey)
        {
        }

        internal override string XmlElementName
        {
            get { return "ItemId"; }
        }

        public static implicit operator ItemId(string uniqueId)
        {
            return new ItemId(uniqueId);
        }

        internal static ItemId Read(XElement element)
        {
            return new ItemId((string)element.Attribute("Id"), (string)element.Attribute("ChangeKey"));
        }
    }
}
