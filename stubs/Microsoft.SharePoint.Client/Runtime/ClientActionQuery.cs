// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System.Xml.Linq;

namespace Microsoft.SharePoint.Client
{
    /// <summary>Loads the properties of an object (and of its items, for a collection).</summary>
    internal class ClientActionQuery : ClientAction
    {
        internal ClientActionQuery(ClientObject obj, ClientQueryInfo query)
            : base(obj.Context, obj.Path, null)
        {
            Query = query;
        }

        internal ClientQueryInfo Query { get; }

        internal override XElement ToXml()
        {
            var element = new XElement(ClientRuntimeContext.Ns + "Query", new XAttribute("Id", Id), PathAttribute(), Query.ToXml("Query"));
            if (Query.ChildItems != null)
                element.Add(Query.ChildItems.ToXml("ChildItemQuery"));
            return element;
        }
    }
}
