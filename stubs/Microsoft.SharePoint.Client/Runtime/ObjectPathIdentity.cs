// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System.Xml.Linq;

namespace Microsoft.SharePoint.Client
{
    /// <summary>An object by the identity the server answered with (its _ObjectIdentity_).</summary>
    public class ObjectPathIdentity : ObjectPath
    {
        private readonly string _identity;

        public ObjectPathIdentity(ClientRuntimeContext context, string identity)
            : base(context, null)
        {
            _identity = identity;
        }

        internal override XElement ToXml()
        {
            return new XElement(ClientRuntimeContext.Ns + "Identity", new XAttribute("Id", Id), new XAttribute("Name", _identity));
        }
    }
}
