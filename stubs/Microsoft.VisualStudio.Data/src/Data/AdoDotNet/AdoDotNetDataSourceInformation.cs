// Stand-in for the data tools' AdoDotNetDataSourceInformation: the facts that a provider adds
// about its data source, for one connection.
namespace Microsoft.VisualStudio.Data.AdoDotNet
{
    public class AdoDotNetDataSourceInformation : DataSourceInformation
    {
        public AdoDotNetDataSourceInformation(DataConnection connection)
        {
            Connection = connection;
        }

        protected DataConnection Connection { get; }
    }
}
