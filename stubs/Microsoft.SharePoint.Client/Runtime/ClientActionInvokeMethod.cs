// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System.Xml.Linq;

namespace Microsoft.SharePoint.Client
{
    public class ClientActionInvokeMethod : ClientAction
    {
        private readonly object[] _parameters;

        public ClientActionInvokeMethod(ClientObject obj, string methodName, object[] parameters)
            : base(obj.Context, obj.Path, methodName)
        {
            _parameters = parameters;
        }

        internal override XElement ToXml()
        {
            return new XElement(ClientRuntimeContext.Ns + "Method", new XAttribute("Name", Name), new XAttribute("Id", Id), PathAttribute(),
                ClientRequestSerializer.Parameters(_parameters));
        }
    }
}
