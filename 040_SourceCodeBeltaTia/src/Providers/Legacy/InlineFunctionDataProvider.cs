/*
 * Fetches the inline function list for a user through the "InlineFunctionsPlugin" class's GetList
 * method on the injected designer client. Dispose disposes that client.
 */
using SourceCode.Designer.Client;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Interfaces.Providers;
using SourceCode.WebDesigner.ServerProvider;

namespace SourceCode.BeltaTia.Providers.Legacy
{
    public class InlineFunctionDataProvider : IInlineFunctionDataProvider
    {
        private IDesignerClient designerClient;

        private const string ID = "config";
        private const string CLASS_ID = "InlineFunctionsPlugin";
        private const string Method = "GetList";

        public InlineFunctionDataProvider(IDesignerClient designerClient)
        {
            this.designerClient = designerClient;
        }

        public string GetInlineFunctions(string user, string host, string hashes)
        {
            // An empty string is sent first, followed by user, host and hashes. In the
            // initializer, Method on the left is the FrameworkMethodInfo property, and on the
            // right it is this class's constant.
            IFrameworkMethodInfo info = new FrameworkMethodInfo(string.Empty, user, host, hashes)
            {
                Host = host,
                Id = ID,
                ClassId = CLASS_ID,
                Method = Method
            };

            var inlineFunctionsPlugins = designerClient.ExecuteFrameworkMethod(info) as string;
            return inlineFunctionsPlugins;
        }

        public void Dispose()
        {
            designerClient.Dispose();
        }
    }
}
