/*
 * Retrieves wizard-related configuration from the designer client, covering categories,
 * SmartObject wizards, custom step canvas icons and the environment wizard config. Three calls go
 * through framework methods with Id config and ClassId wizards. GetEnvironmentWizardsConfig calls
 * the client's own method directly.
 */
using System;
using SourceCode.Designer.Client;
using SourceCode.WebDesigner.Interfaces.Providers;

namespace SourceCode.BeltaTia.Providers.Legacy
{
    public class WizardDataProvider : IWizardDataProvider
    {
        private readonly IDesignerClient designerClient;
        const string ID = "config";
        const string CLASS_ID = "wizards";

        public WizardDataProvider(IDesignerClient designerClient)
        {
            this.designerClient = designerClient;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            designerClient?.Dispose();
        }

        public string GetCategories(string host, string hashes, string userFQN)
        {
            // host is sent twice, as the first positional argument and as the Host property; the
            // array holds host, hashes and userFQN in that order.
            IFrameworkMethodInfo methodInfo = new FrameworkMethodInfo(new object[] { host, hashes, userFQN })
            {
                Host = host,
                Id = ID,
                ClassId = CLASS_ID,
                Method = "GetCategories"
            };
            return designerClient.ExecuteFrameworkMethod(methodInfo) as string;
        }

        public string GetEnvironmentWizardsConfig()
        {
            // Takes no host and builds no method info; the client's own method is called directly.
            return designerClient.GetEnvironmentWizardsConfig();
        }

        public string GetSmartObjectWizards(string host, string sourceItem)
        {
            IFrameworkMethodInfo methodInfo = new FrameworkMethodInfo(new object[] { sourceItem })
            {
                Host = host,
                Id = ID,
                ClassId = CLASS_ID,
                Method = "GetSmartObjectWizards"
            };
            return designerClient.ExecuteFrameworkMethod(methodInfo) as string;
        }

        public string GetCustomStepCanvasIcons(string host)
        {
            // As in GetCategories, host is both the single positional argument and the Host
            // property.
            IFrameworkMethodInfo methodInfo = new FrameworkMethodInfo(new object[] { host })
            {
                Host = host,
                Id = ID,
                ClassId = CLASS_ID,
                Method = "GetCustomStepCanvasIcons"
            };
            return designerClient.ExecuteFrameworkMethod(methodInfo) as string;
        }
    }
}
