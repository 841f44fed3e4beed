/*
 * Creates categories and links processes to them through framework method calls on the injected
 * designer client. The provider disposes that client when it is disposed.
 */
using SourceCode.Designer.Client;
using SourceCode.WebDesigner.Interfaces.Providers;
using SourceCode.WebDesigner.ServerProvider;

namespace SourceCode.BeltaTia.Providers.Legacy
{
    public class CategoryManagementProvider : ICategoryManagementProvider
    {
        private readonly IDesignerClient designerClient;

        public CategoryManagementProvider(IDesignerClient designerClient)
        {
            this.designerClient = designerClient;
        }

        /// <summary>
        /// With the defaults, a category is created under parent 1 in system 1 on the "standAlone"
        /// host. The parent id is sent as text, and the reply is returned as a string, or null if
        /// it is not one.
        /// </summary>
        public string CreateCategory(string name, int systemId = 1, int parentCategoryId = 1, string host = "standAlone")
        {
            FrameworkMethodInfo info = new FrameworkMethodInfo(name, systemId, parentCategoryId.ToString())
            {
                Host = host,
                Id = "config",
                ClassId = "Categories",
                Method = "CreateCategory"
            };

            string result = designerClient.ExecuteFrameworkMethod(info) as string;

            return result;
        }

        public void Dispose()
        {
            this.designerClient.Dispose();
        }

        /// <summary>
        /// The server's return value is discarded, so only an exception from the client signals
        /// failure to the caller.
        /// </summary>
        public void LinkProcessToCategory(string host, string categoryId, string processId, string processName)
        {
            IFrameworkMethodInfo info = new FrameworkMethodInfo(categoryId, processId, processName)
            {
                Host = host,
                Id = "process",
                ClassId = "processdataservice",
                Method = "LinkProcessToCategory",
            };

            designerClient.ExecuteFrameworkMethod(info);
        }
    }
}
