// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System.Collections;

namespace Microsoft.SharePoint.Client
{
    public abstract class ClientObjectCollection : ClientObject, IEnumerable
    {
        protected ClientObjectCollection(ClientRuntimeContext context, ObjectPath objectPath)
            : base(context, objectPath)
        {
        }

        public abstract bool AreItemsAvailable { get; }

        protected abstract IEnumerator GetEnumeratorCore();

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumeratorCore();
        }
    }
}
