// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System.Xml.Linq;

namespace Microsoft.SharePoint.Client
{
    public class ObjectPathProperty : ObjectPath
    {
        private readonly string _propertyName;

        public ObjectPathProperty(ClientRuntimeContext context, ObjectPath parent, string propertyName)
            : base(context, parent)
        {
            _propertyName = propertyName;
        }

        internal override XElement ToXml()
        {
            return new XElement(ClientRuntimeContext.Ns + "Property", new XAttribute("Id", Id), new XAttribute("ParentId", Parent.Id), new XAttribute("Name", _propertyName));
        }
    }
}
