// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System.Xml.Linq;

namespace Microsoft.SharePoint.Client
{
    public class ClientActionSetProperty : ClientAction
    {
        private readonly object _value;

        public ClientActionSetProperty(ClientObject obj, string propName, object propValue)
            : base(obj.Context, obj.Path, propName)
        {
            _value = propValue;
        }

        internal override XElement ToXml()
        {
            return new XElement(ClientRuntimeContext.Ns + "SetProperty", new XAttribute("Id", Id), PathAttribute(), new XAttribute("Name", Name),
                ClientRequestSerializer.Parameter("Parameter", _value));
        }
    }
}
