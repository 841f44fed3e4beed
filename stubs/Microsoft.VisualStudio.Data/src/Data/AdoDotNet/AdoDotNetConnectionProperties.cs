// Stand-in for the data tools' AdoDotNetConnectionProperties: the named properties of an ADO.NET
// provider's connection string, kept in the builder that the provider's factory makes.
using System.Data.Common;

namespace Microsoft.VisualStudio.Data.AdoDotNet
{
    public class AdoDotNetConnectionProperties : DataConnectionProperties
    {
        private readonly DbProviderFactory _factory;
        private readonly DbConnectionStringBuilder _builder;

        public AdoDotNetConnectionProperties(string providerName, string connectionString)
        {
            _factory = DbProviderFactories.GetFactory(providerName);
            _builder = _factory.CreateConnectionStringBuilder() ?? new DbConnectionStringBuilder();
            if (connectionString != null)
                _builder.ConnectionString = connectionString;
        }

        public override object this[string propertyName]
        {
            get { return _builder[propertyName]; }
            set { _builder[propertyName] = value; }
        }

        public override string ToFullString()
        {
            return _builder.ConnectionString;
        }

        public override void Test()
        {
            using (DbConnection connection = _factory.CreateConnection())
            {
                connection.ConnectionString = ToFullString();
                connection.Open();
            }
        }
    }
}
