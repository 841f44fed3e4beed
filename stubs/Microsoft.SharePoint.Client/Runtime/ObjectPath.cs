// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System.Collections.Generic;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// How the server finds an object: a static property, a property or method of a parent
    /// path, a constructor, or an identity the server gave earlier.
    /// </summary>
    public abstract class ObjectPath
    {
        protected ObjectPath(ClientRuntimeContext context, ObjectPath parent)
        {
            Context = context;
            Parent = parent;
            Id = context.NextId();
        }

        public long Id { get; }
        internal ClientRuntimeContext Context { get; }
        internal ObjectPath Parent { get; }

        internal abstract XElement ToXml();

        /// <summary>This path and its parents, parents first.</summary>
        internal IEnumerable<ObjectPath> WithParents()
        {
            var paths = new Stack<ObjectPath>();
            for (var path = this; path != null; path = path.Parent)
                paths.Push(path);
            return paths;
        }
    }
}
