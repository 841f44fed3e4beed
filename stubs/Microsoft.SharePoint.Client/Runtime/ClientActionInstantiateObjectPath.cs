// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System.Xml.Linq;

namespace Microsoft.SharePoint.Client
{
    /// <summary>Makes the server resolve an object path before later actions use it.</summary>
    public class ClientActionInstantiateObjectPath : ClientAction
    {
        public ClientActionInstantiateObjectPath(ClientRuntimeContext context, ObjectPath path)
            : base(context, path, null)
        {
        }

        internal override XElement ToXml()
        {
            return new XElement(ClientRuntimeContext.Ns + "ObjectPath", new XAttribute("Id", Id), PathAttribute());
        }
    }
}
