// Stand-in for the data tools' AdoDotNetObjectItemComparer: the provider's item comparer, sited
// on its connection.
namespace Microsoft.VisualStudio.Data.AdoDotNet
{
    public abstract class AdoDotNetObjectItemComparer : DataObjectItemComparer
    {
        protected AdoDotNetObjectItemComparer(DataConnection connection)
        {
            Connection = connection;
        }

        protected DataConnection Connection { get; }
    }
}
