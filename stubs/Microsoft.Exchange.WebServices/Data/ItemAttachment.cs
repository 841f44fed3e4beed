// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>An item attached to another item.</summary>
    public class ItemAttachment : Attachment
    {
        internal ItemAttachment()
        {
        }

        public Item Item { get; private set; }

        public void Load(PropertySet additionalProperties)
        {
            var element = LoadElement(additionalProperties);
            var item = element == null ? null : element.Elements().FirstOrDefault(e => e.Name.LocalName != "AttachmentId" && e.HasElements);
            if (item != null)
                Item = Item.Create(Service, item);
        }

        internal override string XmlElementName
        {
            get { return "ItemAttachment"; }
        }
    }
}
