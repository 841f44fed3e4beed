using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.SmOGeneration.ServiceInstance
{
    /// <summary>
    /// A class that holds all the service instance properties
    /// </summary>
    public class SpServiceInstanceCreationInfo : ISpServiceInstanceCreationInfo
    {
        /// <summary>
        /// The Server Marshaling
        /// </summary>
        public IServerMarshaling ServerMarshaling { get; }
        
        /// <summary>
        /// The Integration Service
        /// </summary>
        public IntegrationService IntegrationService { get; }
        
        /// <summary>
        /// Host server connection string
        /// </summary>
        public string HostServerConnectionString { get; }
        
        /// <summary>
        /// Session Cookie
        /// </summary>
        public string SessionCookie { get; }

        /// <summary>
        /// The constructor sets the properties
        /// </summary>
        public SpServiceInstanceCreationInfo(IServerMarshaling serverMarshaling, IntegrationService integrationService,string hostServerConnectionString, string sessionCookie)
        {
            // Values are stored as given with no null checks, and every property is get-only, so
            // they cannot change after construction.
            ServerMarshaling = serverMarshaling;
            IntegrationService = integrationService;
            HostServerConnectionString = hostServerConnectionString;
            SessionCookie = sessionCookie;
        }
    }
}
