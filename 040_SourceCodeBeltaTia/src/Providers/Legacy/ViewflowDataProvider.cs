/*
 * Fetches process instance and layout views for a process instance id from the designer client.
 * Every call is addressed with Id Process and ClassId Processdataservice from
 * FrameworkMethodInfoConstants. Each method puts its arguments into a positional object array,
 * executes it and returns the result cast to string.
 */
using System;
using SourceCode.Designer.Client;
using SourceCode.WebDesigner.Interfaces.Providers;

namespace SourceCode.BeltaTia.Providers.Legacy
{
    public class ViewflowDataProvider : IViewflowDataProvider
    {
        /// <summary>
        /// A private auto-property rather than a field, set once in the constructor and disposed
        /// with the provider.
        /// </summary>
        private IDesignerClient DesignerClient { get; set; }

        public ViewflowDataProvider(IDesignerClient designerClient)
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

        public string GetProcessInstanceView(string host, int procInstId)
        {
            var methodInfo = new FrameworkMethodInfo(new object[] { procInstId })
            {
                Host = host,
                Id = FrameworkMethodInfoConstants.Id.Process,
                ClassId = FrameworkMethodInfoConstants.ClassId.Processdataservice,
                Method = FrameworkMethodInfoConstants.Method.GetProcessInstanceView
            };
            // Null comes back when the executed result is not a string.
            return DesignerClient.ExecuteFrameworkMethod(methodInfo) as string;
        }

        public string GetProcessInstanceViewWithHash(string host, int procInstId, string hash, double autoRefreshTimeout)
        {
            // The hash string and the double refresh timeout follow the instance id in that order.
            // Only this method gives its name as a literal rather than a
            // FrameworkMethodInfoConstants entry.
            var methodInfo = new FrameworkMethodInfo(new object[] { procInstId, hash, autoRefreshTimeout })
            {
                Host = host,
                Id = FrameworkMethodInfoConstants.Id.Process,
                ClassId = FrameworkMethodInfoConstants.ClassId.Processdataservice,
                Method = "GetProcessInstanceViewWithHash"
            };
            return DesignerClient.ExecuteFrameworkMethod(methodInfo) as string;
        }

        public string GetProcessLayoutView(string host, int procInstId)
        {
            var methodInfo = new FrameworkMethodInfo(new object[] { procInstId })
            {
                Host = host,
                Id = FrameworkMethodInfoConstants.Id.Process,
                ClassId = FrameworkMethodInfoConstants.ClassId.Processdataservice,
                Method = FrameworkMethodInfoConstants.Method.GetProcessLayoutView
            };
            return DesignerClient.ExecuteFrameworkMethod(methodInfo) as string;
        }
    }
}
