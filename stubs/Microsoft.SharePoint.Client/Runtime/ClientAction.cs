// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System.Xml.Linq;

namespace Microsoft.SharePoint.Client
{
    /// <summary>One action of a client query request, on the object at Path (if any).</summary>
    public abstract class ClientAction
    {
        protected ClientAction(ClientRuntimeContext context, ObjectPath path, string name)
        {
            Id = context.NextId();
            Path = path;
            Name = name;
        }

        public long Id { get; }
        public ObjectPath Path { get; }
        public string Name { get; }

        internal abstract XElement ToXml();

        internal XAttribute PathAttribute()
        {
            return Path == null ? null : new XAttribute("ObjectPathId", Path.Id);
        }
    }
}
