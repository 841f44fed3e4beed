namespace SourceCode.SmartObjects.Services.SQL
{
    using System;
    using SourceCode.SmartObjects.Services.ServiceSDK;

    /// <summary>
    /// Binds the SQL Server connector to the service broker for one call.
    /// </summary>
    public class DataAccess : IDisposable
    {
        public DataAccess(ServiceAssemblyBase serviceBroker)
        {
            ServiceBroker = serviceBroker;
            Connector = new SqlServerDataConnector(serviceBroker);
        }

        public SqlServerDataConnector Connector { get; private set; }

        public ServiceAssemblyBase ServiceBroker { get; set; }

        /// <summary>
        /// Runs the first method of the first service object of the package.
        /// </summary>
        internal void Execute()
        {
            Connector.Execute(ServiceBroker.Service.ServiceObjects[0]);
        }

        public void Dispose()
        {
            Connector = null;
            ServiceBroker = null;
        }
    }
}
