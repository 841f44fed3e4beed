// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System.Xml.Linq;

namespace Microsoft.SharePoint.Client
{
    public class ObjectPathStaticMethod : ObjectPath
    {
        private readonly string _typeId;
        private readonly string _methodName;
        private readonly object[] _parameters;

        public ObjectPathStaticMethod(ClientRuntimeContext context, string typeId, string methodName, object[] parameters)
            : base(context, null)
        {
            _typeId = typeId;
            _methodName = methodName;
            _parameters = parameters;
        }

        internal override XElement ToXml()
        {
            return new XElement(ClientRuntimeContext.Ns + "StaticMethod", new XAttribute("Id", Id), new XAttribute("TypeId", _typeId), new XAttribute("Name", _methodName),
                ClientRequestSerializer.Parameters(_parameters));
        }
    }
}
