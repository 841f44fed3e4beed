// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System.Xml.Linq;

namespace Microsoft.SharePoint.Client
{
    public class ObjectPathConstructor : ObjectPath
    {
        private readonly string _typeId;
        private readonly object[] _parameters;

        public ObjectPathConstructor(ClientRuntimeContext context, string typeId, object[] parameters)
            : base(context, null)
        {
            _typeId = typeId;
            _parameters = parameters;
        }

        internal override XElement ToXml()
        {
            return new XElement(ClientRuntimeContext.Ns + "Constructor", new XAttribute("Id", Id), new XAttribute("TypeId", _typeId),
                ClientRequestSerializer.Parameters(_parameters));
        }
    }
}
