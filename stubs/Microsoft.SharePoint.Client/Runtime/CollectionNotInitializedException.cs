// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
namespace Microsoft.SharePoint.Client
{
    /// <summary>The items of a collection were read before a load of them was executed.</summary>
    public class CollectionNotInitializedException : ClientRequestException
    {
        public CollectionNotInitializedException()
            : base("The collection has not been initialized. It has not been requested or the request has not been executed.")
        {
        }
    }
}
