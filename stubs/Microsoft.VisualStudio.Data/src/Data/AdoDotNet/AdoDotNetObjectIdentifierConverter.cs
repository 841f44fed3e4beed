// Stand-in for the data tools' AdoDotNetObjectIdentifierConverter: the provider's identifier
// converter, sited on its connection.
namespace Microsoft.VisualStudio.Data.AdoDotNet
{
    public abstract class AdoDotNetObjectIdentifierConverter : DataObjectIdentifierConverter
    {
        protected AdoDotNetObjectIdentifierConverter(DataConnection connection)
        {
            Connection = connection;
        }

        protected DataConnection Connection { get; }
    }
}
