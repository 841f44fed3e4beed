// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System.Xml.Linq;

namespace Microsoft.SharePoint.Client
{
    public class ObjectPathMethod : ObjectPath
    {
        private readonly string _methodName;
        private readonly object[] _parameters;

        public ObjectPathMethod(ClientRuntimeContext context, ObjectPath parent, string methodName, object[] parameters)
            : base(context, parent)
        {
            _methodName = methodName;
            _parameters = parameters;
        }

        internal override XElement ToXml()
        {
            return new XElement(ClientRuntimeContext.Ns + "Method", new XAttribute("Id", Id), new XAttribute("ParentId", Parent.Id), new XAttribute("Name", _methodName),
                ClientRequestSerializer.Parameters(_parameters));
        }
    }
}
