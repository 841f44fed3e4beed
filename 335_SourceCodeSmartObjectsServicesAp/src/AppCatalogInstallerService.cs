/*
 * Hosts a service that describes and runs two object types, apps and deployments, and writes
 * failures to a database log. The host calls Init first. Init stores the marshalling interfaces,
 * resolves the logger and settles the connection string that GetManagerInstance later uses to open
 * deployment manager connections. DescribeSchema and Execute both walk Service.ServiceObjects and
 * hand each recognised type to App or Deployment, passing the Service or this instance. Schema
 * errors become service messages, while execution errors are logged by an exception filter and
 * still reach the host.
 */
using SourceCode.Data;
using SourceCode.Deployment.Management;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System;
using System.Configuration;
using System.Xml.Linq;

namespace SourceCode.SmartObjects.Services.Apps.Catalog
{
    /// <summary>
    /// Service that installs apps from the app catalog and tracks their deployments
    /// </summary>
    public class AppCatalogInstallerService :
        ServiceAssemblyBase,
        IHostableType
    {
        #region Fields

        /// <summary>
        /// Session or service-account connection string chosen in Init; it is null until Init runs,
        /// so GetManagerInstance depends on Init having been called.
        /// </summary>
        private string _connectionString;
        /// <summary>
        /// Resolved in Init from the hosted services of the service marshalling interface.
        /// </summary>
        internal ILogger Logger;

        internal IServiceMarshalling ServiceMarshall { get; set; }

        internal IServerMarshaling ServerMarshall { get; set; }

        #endregion Fields

        #region Constructor

        /// <summary>
        /// To create an instance of the service and initialize values
        /// </summary>
        public AppCatalogInstallerService()
        {
        }

        #endregion Constructor

        #region Service Builder

        /// <summary>
        /// Provide a method to provide service configuration information.
        /// </summary>
        /// <returns></returns>
        public override string GetConfigSection()
        {
            // The four settings are registered before the base call builds the section text from
            // Service.ServiceConfiguration; added after it, they would be missing from the
            // returned configuration.
            Service.ServiceConfiguration.Add("Base URI", true, "");
            Service.ServiceConfiguration.Add("CDN Endpoint", true, "");
            Service.ServiceConfiguration.Add("Thumbprint", true, "");
            Service.ServiceConfiguration.Add("AccessKey", true, "<access-key>");

            return base.GetConfigSection();
        }

        /// <summary>
        /// This method is used by the system or external process to describe the Service Instance.
        /// </summary>
        public override string DescribeSchema()
        {
            try
            {
                Service.Name = "AppCatalogInstaller";
                Service.MetaData.DisplayName = Properties.Resources.ServiceDisplayName;
                Service.MetaData.Description = Properties.Resources.ServiceDescription;

                var folders = new ServiceFolders();

                // When the instance already holds service objects, only the types present are
                // described again, and unrecognised types are skipped. An object type listed twice
                // is described twice. With no objects, both types are described from scratch.
                if (Service.ServiceObjects.Count > 0)
                {
                    for (int i = 0; i < Service.ServiceObjects.Count; i++)
                    {
                        switch (Service.ServiceObjects[i].Type)
                        {
                            case "AppCatalog.App":
                                App.DescribeSchema(Service, folders);
                                break;

                            case "AppCatalog.Deployment":
                                Deployment.DescribeSchema(Service, folders);
                                break;
                        }
                    }
                }
                else
                {
                    App.DescribeSchema(Service, folders);
                    Deployment.DescribeSchema(Service, folders);
                }

                ServicePackage.IsSuccessful = true;
            }
            catch (Exception exception)
            {
                // A failure is recorded as an error message and IsSuccessful is cleared rather
                // than rethrown, so the base description is still returned.
                ServicePackage.ServiceMessages.Add(exception.Message, MessageSeverity.Error);
                ServicePackage.IsSuccessful = false;
            }

            return base.DescribeSchema();
        }

        /// <summary>
        /// Implement how the service invokes methods
        /// </summary>
        public override void Execute()
        {
            try
            {
                // look at the ServiceObjects that were selected in the design
                foreach (var serviceObject in Service.ServiceObjects)
                {
                    var typeName = serviceObject.Type;

                    // Every method on a recognised object is dispatched by name to App or
                    // Deployment together with this instance; objects of any other type are
                    // ignored.
                    switch (typeName)
                    {
                        case "AppCatalog.App":
                            foreach (Method method in serviceObject.Methods)
                            {
                                App.Execute(this, method.Name);
                            }
                            break;

                        case "AppCatalog.Deployment":
                            foreach (Method method in serviceObject.Methods)
                            {
                                Deployment.Execute(this, method.Name);
                            }
                            break;
                    }
                }
            }
            catch (Exception exception) when (LogException(exception))
            {
            }
        }

        /// <summary>
        /// Used as an exception filter. It writes the exception to the log and returns false, so
        /// the empty catch block never runs and the original exception keeps propagating with its
        /// stack intact.
        /// </summary>
        private bool LogException(Exception exception)
        {
            // Opens its own connection from the HostServerDB connection string, independent of
            // _connectionString, with a 30-second command timeout and the thread user's identity.
            var settings = new DacSettings { ConnectionString = ConfigurationManager.ConnectionStrings["HostServerDB"].ConnectionString, CommandTimeout = 30, UseThreadUserForConnection = true };
            using (var con = settings.Create())
            {
                // The arguments after the procedure name alternate between parameter name and
                // value. The entry is tagged with a fixed app name, file name and artifact type,
                // and its content is the XML from BuildExceptionMessage.
                con.ExecuteNonQuery("[AppWizard].[AddDebugLogEntry]", "AppName", "App Catalog", "FileName", "_EXCEPTION.com.K2.App.Catalog.Installer.xml", "ArtifactType", "AppCatalogException", "FileContent", BuildExceptionMessage(exception));
            }

            return false;
        }

        private string BuildExceptionMessage(Exception ex)
        {
            // Captures message, source and stack trace in one element, then puts that element into
            // the trace node of a fixed wrapper document by replacing the placeholder. The logged
            // XML therefore carries a generic message with the real details nested under trace.
            var element = new XElement("exception", new XElement("message", ex.Message), new XElement("detail", ex.Source), new XElement("trace", ex.StackTrace));
            return @"<?xml version=""1.0"" encoding=""utf-16""?><XmlExceptionApp><exception><message>An app catalog exception has occurred</message><detail>Please review the following article for debugging suggestions: https://help.example/apps/catalog/installerror</detail><trace>[{StackTrace}]</trace></exception></XmlExceptionApp>".Replace("[{StackTrace}]", element.ToString());
        }

        /// <summary>
        /// Creates a package deployment manager connected with the current connection string
        /// </summary>
        public PackageDeploymentManager GetManagerInstance()
        {
            // Each call creates and opens a new connection with _connectionString, and nothing
            // here closes it, so its lifetime rests with the caller.
            var mgr = new PackageDeploymentManager();
            mgr.CreateConnection();
            mgr.Connection.Open(_connectionString);

            return mgr;
        }

        /// <summary>
        /// Extend an existing service instance
        /// </summary>
        public override void Extend()
        {
        }

        #endregion Service Builder

        #region IHostableType Implementations

        /// <summary>
        /// Implements the Init function for IHostableType because our service needs marshalling
        /// </summary>
        /// <param name="ServiceMarshalling"></param>
        /// <param name="ServerMarshaling"></param>
        public void Init(IServiceMarshalling ServiceMarshalling, IServerMarshaling ServerMarshaling)
        {
            // Both interfaces are required, and a null one throws ArgumentNullException at that
            // point. A failure on the second check therefore leaves ServiceMarshall assigned but
            // the logger and connection string unset.
            if (ServiceMarshalling != null)
            {
                this.ServiceMarshall = ServiceMarshalling;
            }
            else
            {
                throw new ArgumentNullException("ServiceMarshalling");
            }

            if (ServerMarshaling != null)
            {
                ServerMarshall = ServerMarshaling;
            }
            else
            {
                throw new ArgumentNullException("ServerMarshaling");
            }

            Logger = (ILogger)ServiceMarshalling.GetHostedService(typeof(ILogger));
            // The current session cookie decides the connection. When it is present, the security
            // manager turns it into a session-specific connection string. When it is null or
            // whitespace, the HostServer connection string from configuration is used instead.
            _connectionString = ServerMarshall.GetSessionManagerContext().CurrentSessionCookie;

            if (!string.IsNullOrWhiteSpace(_connectionString))
            {
                // Logoff is unsupported, need to specify connection string
                _connectionString = ServiceMarshall.GetSecurityManagerContext().GetSessionConnectionString(_connectionString);
            }
            else
            {
                // fallback to service account in this scenario
                _connectionString = ConfigurationManager.ConnectionStrings["HostServer"].ConnectionString;
            }
        }

        /// <summary>
        /// Implements the Unload function for IHostableType because our service needs marshalling
        /// </summary>
        public void Unload()
        {
        }

        #endregion IHostableType Implementations
    }
}
