/*
 * Wraps a SqlServerService so that a SmartObject service instance can be run, or its schema
 * described, against the SQL database named in a host server connection string. The constructor
 * creates and initialises the SQL service once with the given marshalling objects. Execute and
 * InitializeSchema each open a DataAccess over it and apply the credentials, server and database
 * from the connection string through SetupConfiguration. Execute then runs the instance's service
 * objects, and InitializeSchema reads the configuration and describes the schema. ServiceObjects
 * and AddServiceObject read and extend the SQL service's object collection, which Execute replaces
 * with the instance's own collection.
 */
using System.Collections.Generic;
using System.Linq;
using SourceCode.Data.SmartObjectsClient;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Services.K2Management.Extensions;
using SourceCode.SmartObjects.Services.K2Management.Model;
using SourceCode.SmartObjects.Services.K2Management.Properties;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SQL;
using ServiceInstance = SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceInstance;
using ServiceObject = SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceObject;

namespace SourceCode.SmartObjects.Services.K2Management.Data
{
    internal class SitesDataBroker
    {
        private readonly SqlServerService _sqlServerService;

        internal SitesDataBroker(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling)
        {
            _sqlServerService = new SqlServerService();
            _sqlServerService.Init(serviceMarshalling, serverMarshaling);
        }

        public IEnumerable<ServiceObject> ServiceObjects => _sqlServerService.Service.ServiceObjects.OfType<ServiceObject>();

        internal void AddServiceObject(ServiceObject serviceObject) => _sqlServerService.Service.ServiceObjects.Create(serviceObject);

        internal void Execute(ServiceInstance service, string hostServerDatabaseConnectionString)
        {
            service.ThrowIfNull(nameof(service));
            hostServerDatabaseConnectionString.ThrowIfNullOrWhiteSpace("hostServerDB");

            using (var dataAccess = new DataAccess(_sqlServerService))
            {
                // Configuration is applied before the package and objects are attached and
                // executed, so the run uses the credentials and target taken from the connection
                // string.
                SetupConfiguration(service, dataAccess, hostServerDatabaseConnectionString);

                _sqlServerService.ServicePackage = service.Parent.ServicePackage;
                _sqlServerService.Service.ServiceObjects = service.ServiceObjects;
                // FormatParameters is called only on the first service object in the instance's
                // collection.
                _sqlServerService.Service.ServiceObjects[0].FormatParameters();
                _sqlServerService.Execute();
                // Results are copied back to the parent only when the SQL service reports a SQL
                // execution; otherwise the parent's values are left unchanged.
                if (_sqlServerService.IsSqlExecute)
                {
                    service.Parent.IsSqlExecute = _sqlServerService.IsSqlExecute;
                    service.Parent.SqlQueryExecute = _sqlServerService.SqlQueryExecute;
                }
            }
        }

        internal void InitializeSchema(ServiceInstance service, string hostServerDatabaseConnectionString)
        {
            service.ThrowIfNull(nameof(service));
            hostServerDatabaseConnectionString.ThrowIfNullOrWhiteSpace("hostServerDB");

            using (var dataAccess = new DataAccess(_sqlServerService))
            {
                SetupConfiguration(service, dataAccess, hostServerDatabaseConnectionString);
                // The configuration is read before the schema is described, using the settings
                // just applied.
                dataAccess.Connector.GetConfiguration();
                dataAccess.Connector.DescribeSchema();
            }
        }

        private static void SetupConfiguration(ServiceInstance service, DataAccess dataAccess, string hostServerDB)
        {
            // The authentication is deep-cloned so the changes below alter only the SQL service's
            // copy, not the instance's own configuration.
            dataAccess.ServiceBroker.Service.ServiceConfiguration.ServiceAuthentication = service.ServiceConfiguration.ServiceAuthentication.DeepClone();
            // SqlConnectionStringBuilder throws ArgumentException on a malformed connection
            // string, before any settings are changed.
            var builder = new System.Data.SqlClient.SqlConnectionStringBuilder(hostServerDB);
            dataAccess.ServiceBroker.Service.ServiceConfiguration.ServiceAuthentication.UserName = builder.UserID;
            // With no User ID, as in "Server=db;Database=K2;Integrated Security=true",
            // impersonation is used without being enforced. With "User ID=svc;Password=p", SSO is
            // used with those credentials and impersonation is turned off.
            if (string.IsNullOrEmpty(dataAccess.ServiceBroker.Service.ServiceConfiguration.ServiceAuthentication.UserName))
            {
                dataAccess.ServiceBroker.Service.ServiceConfiguration.ServiceAuthentication.EnforceImpersonation = false;
                dataAccess.ServiceBroker.Service.ServiceConfiguration.ServiceAuthentication.AuthenticationMode = ServiceSDK.Types.AuthenticationMode.Impersonate;
            }
            else
            {
                dataAccess.ServiceBroker.Service.ServiceConfiguration.ServiceAuthentication.Impersonate = false;
                dataAccess.ServiceBroker.Service.ServiceConfiguration.ServiceAuthentication.AuthenticationMode = ServiceSDK.Types.AuthenticationMode.SSO;
                dataAccess.ServiceBroker.Service.ServiceConfiguration.ServiceAuthentication.Password = builder.Password;
            }

            // The connector is set up before Database and Server are written, so these two values
            // are the last ones put into the configuration.
            dataAccess.Connector.SetupConfiguration();
            dataAccess.ServiceBroker.Service.ServiceConfiguration["Database"] = builder.InitialCatalog;
            dataAccess.ServiceBroker.Service.ServiceConfiguration["Server"] = builder.DataSource;
        }
    }
}
