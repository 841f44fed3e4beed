/*
 * Fetches environment field lists and working hours through framework method calls on the injected
 * designer client, returning the server's string replies. Dispose disposes that client.
 */
using SourceCode.Designer.Client;
using SourceCode.WebDesigner.Interfaces.Providers;
using SourceCode.WebDesigner.ServerProvider;

namespace SourceCode.BeltaTia.Providers.Legacy
{
    /// <summary>   Provides access to information about environment settings. </summary>

    public class EnvironmentSettingsProvider : IEnvironmentSettingsProvider
    {
        /// <summary>
        /// Owned by the provider: Dispose disposes it.
        /// </summary>
        private readonly IDesignerClient designerClient;

        private const string ID = "config";
        private const string CLASS_ID = "environmentFieldPlugin";

        public EnvironmentSettingsProvider(IDesignerClient designerClient)
        {
            this.designerClient = designerClient;
        }

        /// <inheritdoc/> 
        public void Dispose()
        {
            this.designerClient.Dispose();
        }

        /// <summary>
        /// The host is sent both as a method argument and as the routing Host; hashes is passed
        /// through unchanged.
        /// </summary>
        public string GetEnvironmentFields(string host, string hashes)
        {
            IFrameworkMethodInfo info = new FrameworkMethodInfo(hashes, host)
            {
                Host = host,
                Id = ID,
                ClassId = CLASS_ID,
                Method = "GetList"
            };

            var result = this.designerClient.ExecuteFrameworkMethod(info) as string;
            return result;
        }

        /// <summary>
        /// Uses the shared "config" Id but the "ExecuteSmartObject" class rather than CLASS_ID, and
        /// sends no method arguments.
        /// </summary>
        public string GetWorkingHours(string host)
        {
            IFrameworkMethodInfo info = new FrameworkMethodInfo()
            {
                Host = host,
                Id = ID,
                ClassId = "ExecuteSmartObject",
                Method = "ExecuteAvailabilityZoneSmartObject"
            };

            var result = this.designerClient.ExecuteFrameworkMethod(info) as string;
            return result;
        }
    }
}
