// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System.Xml;
using System.Xml.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>A folder's Id, or one of the well-known folders (written as a DistinguishedFolderId).</summary>
    public class FolderId : ServiceId
    {
        public FolderId(string uniqueId)
            : base(uniqueId, null)
        {
        }

        public FolderId(string uniqueId, string changeKey)
            : base(uniqueId, changeKey)
        {
        }

        /// <summary>
        /// The EWS Managed API also has a constructor that adds a Mailbox, written under
        /// DistinguishedFolderId; this stub has no mailbox.
        /// </summary>
        public FolderId(WellKnownFolderName folderName)
            : base(null, null)
        {
            FolderName = folderName;
        }

        public WellKnownFolderName? FolderName { get; private set; }

        internal override string XmlElementName
        {
            get { return FolderName.HasValue ? "DistinguishedFolderId" : "FolderId"; }
        }

        internal override void WriteTo(XmlWriter writer)
        {
            if (!FolderName.HasValue)
            {
                base.WriteTo(writer);
                return;
            }
            writer.WriteStartElement("DistinguishedFolderId", ExchangeService.TypesNamespace);
            writer.WriteAttributeString("Id", FolderName.Value.ToString().ToLowerInvariant());
            writer.WriteEndElement();
        }

        public static implicit operator FolderId(string uniqueId)
        {
            return new FolderId(uniqueId);
        }

        public static implicit operator FolderId(WellKnownFolderName folderName)
        {
            return new FolderId(folderName);
        }

        public override string ToString()
        {
            return FolderName.HasValue ? FolderName.Value.ToString() : UniqueId;
        }

        internal static FolderId Read(XElement element)
        {
            return new FolderId((string)element.Attribute("Id"), (string)element.Attribute("ChangeKey"));
        }
    }
}
