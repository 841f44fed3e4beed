using System;
using System.Xml.XPath;
using System.ComponentModel;

using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SSTypes = SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.Hosting.Client.BaseAPI;
using System.Configuration;

namespace SourceCode.SmartObjects.Services.AppWizard
{
    /// <summary>
    /// The service broker that registers the app wizard service objects and executes their calls.
    /// </summary>
    public class ServiceBroker : ServiceAssemblyBase, IHostableType
    {

        internal ILogger Logger;

        /// <summary>
        /// Get ServiceMarshalling
        /// </summary>
        internal IServiceMarshalling ServiceMarshall { get; set; }

        /// <summary>
        /// Get ServerMarshaling
        /// </summary>
        internal IServerMarshaling ServerMarshall { get; set; }

        private string _connectionString;

        /// <summary>
        /// This method discovers any service instances that exist and creates the associated meta data which is registered with K2.
        /// This method should never throw an exception as no exception handling has been implemented at this level.
        /// This method is called when a Discover is invoked via an API or via the Service Instance page in the Workspace.
        /// </summary>
        /// <returns>The service meta data as a string that is registered with the K2 server.</returns>
        public override string DescribeSchema()
        {
            // The data connector describes its own objects first, so the authoring objects below
            // are registered after it.
            MsSqlDataConnector schemaConnector = new MsSqlDataConnector(this);

            //// Create a service object for the config data
            Service.ServiceObjects.Create(new SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceObject("App Wizard Data"));

            schemaConnector.DescribeSchema();

            ServiceFolder authFolder = new ServiceFolder("AppWizard_Authoring", new MetaData("App Wizard Authoring", "App Wizard Authoring."));
            Service.ServiceFolders.Create(authFolder);

            ServiceObject so_App = new ServiceObject(typeof(BrokerDefinition));
            Service.ServiceObjects.Create(so_App);

            ServiceObject so_Reports = new ServiceObject(typeof(SurveyReports));
            Service.ServiceObjects.Create(so_Reports);

            ServiceObject so_Preview = new ServiceObject(typeof(SurveyPreview));
            Service.ServiceObjects.Create(so_Preview);

            ServiceObject so_DataExport = new ServiceObject(typeof(DataExport));
            Service.ServiceObjects.Create(so_DataExport);

            ServiceObject so_UILists = new ServiceObject(typeof(UILists));
            Service.ServiceObjects.Create(so_UILists);

            // Each object is created at service level before it is added to the folder. Adding
            // alone would leave it unregistered.
            authFolder.Add(so_App);               // -- BrokerDefinition
            authFolder.Add(so_Reports);
            authFolder.Add(so_Preview);           // -- SurveyPreview
            authFolder.Add(so_DataExport);        // -- DataExport
            authFolder.Add(so_UILists);        // -- UILists

            this.Service.Name = "AppWizard";
            this.Service.MetaData.DisplayName = "App Wizard Service";
            this.Service.MetaData.Description = "Generates functional apps based on user-created XML definitions.";

            // The package must be marked successful before the base call serializes the schema.
            this.ServicePackage.IsSuccessful = true;

            return base.DescribeSchema();
        }

        /// <summary>
        /// The runtime method that publishes the service data configuration xml
        /// </summary>
        /// <returns></returns>        
        public override string GetConfigSection()
        {
            // The Mode entry is optional and defaults to the text "false". BrokerDefinition reads
            // it as a string and passes it to every generation call.
            Service.ServiceConfiguration.Add("Mode", false, "false");
            return base.GetConfigSection();
        }

        /// <summary>
        /// Method to allow for service interface extension
        /// </summary>
        public override void Extend()
        {
            // A call here always throws.
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// A method that is called when the service is invoked.
        /// Do not throw exceptions out of this method because its not handled.
        /// </summary>
        public override void Execute()
        {
            // Only objects whose name starts with "AppWizard-" go through DataAccess. All others,
            // including BrokerDefinition's methods, use the SDK's reflection-based execution. The
            // check reads only the first object in the request.
            if (!Service.ServiceObjects[0].Name.StartsWith("AppWizard-"))
            {
                base.Execute();
                return;
            }

            try
            {
                // The using block disposes DataAccess even when Execute throws. The catch then
                // reports the failure as a service message and does not rethrow.
                using (DataAccess dataAccess = new DataAccess(this))
                {
                    dataAccess.ServiceBroker = this;
                    dataAccess.Execute();
                }

                this.ServicePackage.IsSuccessful = true;
            }
            catch (Exception err)
            {
                // err.ToString() carries the full stack trace as the message detail.
                this.ServicePackage.ServiceMessages.Add(err.Message, SSTypes.MessageSeverity.Error, err.ToString());
                this.ServicePackage.IsSuccessful = false;
            }
        }

        /// <summary>
        /// Initialize the serviceMarshalling and ServerMarshalling
        /// </summary>
        /// <param name="serviceMarshalling"></param>
        /// <param name="serverMarshaling"></param>
        public void Init(
            IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling)
        {

            // Both marshalling objects are required. CheckServiceAccountPermissions and the
            // connection lookup below depend on them.
            if (serviceMarshalling != null)
            {
                ServiceMarshall = serviceMarshalling;
            }
            else
            {
                throw new ArgumentNullException("serviceMarshalling");
            }
            if (serverMarshaling != null)
            {
                ServerMarshall = serverMarshaling;
            }
            else
            {
                throw new ArgumentNullException("serverMarshaling");
            }
                        
            // Logger stays null if the host offers no ILogger service.
            Logger = (ILogger)serviceMarshalling.GetHostedService(typeof(ILogger));


            //Get the Connection String of Service Instance
            _connectionString = ServerMarshall.GetSessionManagerContext().CurrentSessionCookie;

            // The session cookie is turned into that session's connection string. With no cookie,
            // the host server connection string from the configuration file is used instead, and a
            // missing entry there throws NullReferenceException.
            if (!String.IsNullOrWhiteSpace(_connectionString))
            {
                _connectionString = ServiceMarshall.GetSecurityManagerContext().GetSessionConnectionString(_connectionString);
            }
            else
            {
                _connectionString = ConfigurationManager.ConnectionStrings[Constants.ConnectionStrings_HostServer].ConnectionString;
            }
        }

        /// <summary>
        /// Unload method 
        /// </summary>
        public void Unload()
        {

        }
    }
}
