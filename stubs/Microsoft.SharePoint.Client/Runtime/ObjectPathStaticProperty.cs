// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System.Xml.Linq;

namespace Microsoft.SharePoint.Client
{
    public class ObjectPathStaticProperty : ObjectPath
    {
        private readonly string _typeId;
        private readonly string _propertyName;

        public ObjectPathStaticProperty(ClientRuntimeContext context, string typeId, string propertyName)
            : base(context, null)
        {
            _typeId = typeId;
            _propertyName = propertyName;
        }

        internal override XElement ToXml()
        {
            return new XElement(ClientRuntimeContext.Ns + "StaticProperty", new XAttribute("Id", Id), new XAttribute("TypeId", _typeId), new XAttribute("Name", _propertyName));
        }
    }
}
