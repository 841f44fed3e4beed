/*
 * Exposes package deployment as a service whose objects are routed, by their type string, to nine
 * static handlers, for both schema description and execution. Init must run first: it stores a
 * connection string taken either from the current session or from the "HostServer" configuration
 * entry, and GetManagerInstance later opens a deployment manager with that string. DescribeSchema
 * names the service and rebuilds its folders from the objects it already has, or from all nine
 * handlers when it has none. Execute calls the matching handler once for each method of each
 * object, then marks the package successful.
 */
using System;
using System.Configuration;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Exceptions;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.Deployment
{
    /// <summary>
    /// Acts both as the service assembly that describes and executes its objects and as a hostable
    /// type that receives marshalling contexts in Init.
    /// </summary>
    public class DeploymentService : ServiceAssemblyBase, IHostableType
    {
        #region Private Fields

        /// <summary>
        /// Written only in Init and read by GetManagerInstance. It first holds the session cookie,
        /// which is then replaced by the resolved connection string.
        /// </summary>
        private string _connectionString;
        /// <summary>
        /// The fixed name given to the service each time DescribeSchema runs.
        /// </summary>
        private const string ServiceName = "PackageDeploymentService";

        #endregion

        #region Constructor

        public DeploymentService()
        {
        }
        #endregion

        #region Overrides

        /// <summary>
        /// AssemblyName.DescribeSchema() Method will be called when the Service
        /// Instance is being saved in CALRELIO Server.
        /// </summary>
        /// <remarks>
        /// Describes the service objects of this service instance. When the instance
        /// already has service objects, only those are described again; otherwise all
        /// of them are described.
        /// </remarks>
        public override string DescribeSchema()
        {
            // Name, display name and description are set again on every call, so an instance that
            // is saved again picks up the current resource text.
            this.Service.Name = ServiceName;
            this.Service.MetaData.DisplayName = Resources.ServiceDisplayName;
            this.Service.MetaData.Description = Resources.ServiceDescription;

            // One folder collection is passed to every handler call below and is set on the
            // service only after all of them have run.
            ServiceFolders serviceFolders = new ServiceFolders();

            // Each existing object's type string selects its handler, and a type that matches no
            // case is skipped. If two objects share a type, that handler's DescribeSchema runs
            // once for each of them.
            if (this.Service.ServiceObjects.Count > 0)
            {
                for (var i = 0; i < this.Service.ServiceObjects.Count; i++)
                {
                    switch (this.Service.ServiceObjects[i].Type)
                    {
                        case Session.SmartObjectType:
                            Session.DescribeSchema(this.Service, serviceFolders);
                            break;
                        case Variable.SmartObjectType:
                            Variable.DescribeSchema(this.Service, serviceFolders);
                            break;
                        case Property.SmartObjectType:
                            Property.DescribeSchema(this.Service, serviceFolders);
                            break;
                        case ComplexType.SmartObjectType:
                            ComplexType.DescribeSchema(this.Service, serviceFolders);
                            break;
                        case FileHandler.SmartObjectType:
                            FileHandler.DescribeSchema(this.Service, serviceFolders);
                            break;
                        case Checklist.SmartObjectType:
                            Checklist.DescribeSchema(this.Service, serviceFolders);
                            break;
                        case Progress.SmartObjectType:
                            Progress.DescribeSchema(this.Service, serviceFolders);
                            break;
                        case DeploymentResult.SmartObjectType:
                            DeploymentResult.DescribeSchema(this.Service, serviceFolders);
                            break;
                        case ValidationResult.SmartObjectType:
                            ValidationResult.DescribeSchema(this.Service, serviceFolders);
                            break;
                    }
                }
            }
            else
            {
                // With no objects yet, all nine handlers run in this fixed order.
                Session.DescribeSchema(this.Service, serviceFolders);
                Variable.DescribeSchema(this.Service, serviceFolders);
                Property.DescribeSchema(this.Service, serviceFolders);
                ComplexType.DescribeSchema(this.Service, serviceFolders);
                FileHandler.DescribeSchema(this.Service, serviceFolders);
                Checklist.DescribeSchema(this.Service, serviceFolders);
                Progress.DescribeSchema(this.Service, serviceFolders);
                DeploymentResult.DescribeSchema(this.Service, serviceFolders);
                ValidationResult.DescribeSchema(this.Service, serviceFolders);
            }

            // Replaces whatever folders the service held before with the collection built above.
            this.Service.ServiceFolders = serviceFolders;

            // The base call runs only after the name, metadata and folders are set, so the schema
            // it returns includes them.
            return base.DescribeSchema();
        }

        /// <summary>
        /// Returns the designer configuration of the base service.
        /// </summary>
        public override string GetConfigSection()
        {
            return base.GetConfigSection();
        }

        /// <summary>
        /// This service does not extend the configured Service Object Schema.
        /// </summary>
        public override void Extend()
        {
        }

        /// <summary>
        /// Executes the requested methods of each service object, based on the method name.
        /// </summary>
        public override void Execute()
        {
            // An object whose type matches no case is passed over without error. For a matching
            // object, the handler runs once per method and receives only this service and the
            // method name. Three methods on a Session object therefore give three calls to
            // Session.Execute.
            foreach (ServiceObject serviceObject in this.Service.ServiceObjects)
            {
                switch (serviceObject.Type)
                {
                    case Session.SmartObjectType:
                        foreach (Method method in serviceObject.Methods)
                        {
                            Session.Execute(this, method.Name);
                        }

                        break;
                    case Variable.SmartObjectType:
                        foreach (Method method in serviceObject.Methods)
                        {
                            Variable.Execute(this, method.Name);
                        }

                        break;
                    case Property.SmartObjectType:
                        foreach (Method method in serviceObject.Methods)
                        {
                            Property.Execute(this, method.Name);
                        }

                        break;
                    case ComplexType.SmartObjectType:
                        foreach (Method method in serviceObject.Methods)
                        {
                            ComplexType.Execute(this, method.Name);
                        }

                        break;
                    case FileHandler.SmartObjectType:
                        foreach (Method method in serviceObject.Methods)
                        {
                            FileHandler.Execute(this, method.Name);
                        }

                        break;
                    case Checklist.SmartObjectType:
                        foreach (Method method in serviceObject.Methods)
                        {
                            Checklist.Execute(this, method.Name);
                        }

                        break;
                    case Progress.SmartObjectType:
                        foreach (Method method in serviceObject.Methods)
                        {
                            Progress.Execute(this, method.Name);
                        }
                        break;
                    case DeploymentResult.SmartObjectType:
                        foreach (Method method in serviceObject.Methods)
                        {
                            DeploymentResult.Execute(this, method.Name);
                        }
                        break;
                    case ValidationResult.SmartObjectType:
                        foreach (Method method in serviceObject.Methods)
                        {
                            ValidationResult.Execute(this, method.Name);
                        }
                        break;
                }
            }

            // Reached only if no handler threw, because an exception ends Execute before this
            // assignment.
            this.ServicePackage.IsSuccessful = true;
        }
        #endregion

        #region Helper Methods
        #region IHostableType Members
        /// <summary>
        /// Both arguments are checked for null before either is used, so a missing context throws
        /// ArgumentNullException before any lookup is made.
        /// </summary>
        public void Init(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling)
        {
            // Validate parameters
            if (serviceMarshalling == null)
                throw new ArgumentNullException("serviceMarshalling");
            if (serverMarshaling == null)
                throw new ArgumentNullException("serverMarshaling");

            // Retrieve the session cookie
            _connectionString = serverMarshaling.GetSessionManagerContext().CurrentSessionCookie;

            // A cookie that is null, empty or whitespace falls back to the configured "HostServer"
            // entry. Any other cookie is exchanged through the security manager for that session's
            // own connection string.
            if (!string.IsNullOrWhiteSpace(_connectionString))
            {
                // Use the session cookie to retrieve the connection string
                _connectionString = serviceMarshalling.GetSecurityManagerContext().GetSessionConnectionString(_connectionString);
            }
            else
            {
                // Use the standard connection string
                _connectionString = ConfigurationManager.ConnectionStrings["HostServer"].ConnectionString;
            }
        }

        /// <summary>
        /// Builds a new manager on every call and opens its connection with the string stored by
        /// Init. Nothing here closes that connection, so the manager is returned with it still
        /// open. If Init has not run, the string passed to Open is null.
        /// </summary>
        public SourceCode.Deployment.Management.PackageDeploymentManager GetManagerInstance()
        {
            SourceCode.Deployment.Management.PackageDeploymentManager deploymentManager = new SourceCode.Deployment.Management.PackageDeploymentManager();

            // The connection has to be created before Connection is used on the next line.
            deploymentManager.CreateConnection();
            deploymentManager.Connection.Open(_connectionString);
            return deploymentManager;
        }

        /// <summary>
        /// Does no cleanup, and connections opened by GetManagerInstance are not tracked by this
        /// class.
        /// </summary>
        public void Unload()
        {
        }
        #endregion
        #endregion
    }
}
