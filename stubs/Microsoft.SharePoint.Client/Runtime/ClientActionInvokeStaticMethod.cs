// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System.Xml.Linq;

namespace Microsoft.SharePoint.Client
{
    public class ClientActionInvokeStaticMethod : ClientAction
    {
        private readonly string _typeId;
        private readonly object[] _parameters;

        public ClientActionInvokeStaticMethod(ClientRuntimeContext context, string typeId, string methodName, object[] parameters)
            : base(context, null, methodName)
        {
            _typeId = typeId;
            _parameters = parameters;
        }

        internal override XElement ToXml()
        {
            return new XElement(ClientRuntimeContext.Ns + "StaticMethod", new XAttribute("TypeId", _typeId), new XAttribute("Name", Name), new XAttribute("Id", Id),
                ClientRequestSerializer.Parameters(_parameters));
        }
    }
}
