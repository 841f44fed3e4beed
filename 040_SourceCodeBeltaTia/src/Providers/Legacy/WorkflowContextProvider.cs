/*
 * Lists workflow context plugins by sending the host environment and a hashes string to the
 * designer client, using a method-info type defined on ContextPluginsController. The result is
 * returned cast to string. The provider owns the injected client and disposes it.
 */
using System;
using SourceCode.Designer.Client;
using SourceCode.BeltaTia.Controllers;
using SourceCode.WebDesigner.Framework.ObjectModel;
using SourceCode.WebDesigner.Interfaces.Providers;
using SourceCode.WebDesigner.ServerProvider;

namespace SourceCode.BeltaTia.Providers.Legacy
{
    public class WorkflowContextProvider : IWorkflowContextProvider
    {
        private readonly IDesignerClient DesignerClient;
        const string CLASS_ID = "workflowContextPlugin";

        public WorkflowContextProvider(IDesignerClient designerClient)
        {
            DesignerClient = designerClient;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            DesignerClient?.Dispose();
        }

        public string GetList(string hostEnvironment, string hashesString)
        {
            // Only Host and ClassId are set here; hostEnvironment is also the first positional
            // argument, followed by hashesString.
            IFrameworkMethodInfo methodInfo = new ContextPluginsController.ContextPluginsListMethodMethodInfo(new object[] { hostEnvironment, hashesString }) { Host = hostEnvironment, ClassId = CLASS_ID };

            return DesignerClient.ExecuteFrameworkMethod(methodInfo) as string;
        }
    }
}
