/*
 * Wraps category lookups as framework method calls on the injected designer client. Each method
 * fills a FrameworkMethodInfo with its arguments, sets Host and the Id/ClassId/Method route, and
 * returns the server's reply cast to string. Most calls use the "config" Id and "Categories" class
 * held in the constants. The prefixed-name lookup goes to the process data service instead.
 * Dispose disposes the client, so the provider owns it.
 */
using Newtonsoft.Json.Linq;
using SourceCode.Categories.Client;
using SourceCode.Designer.Client;
using SourceCode.WebDesigner.Interfaces.Providers;
using SourceCode.WebDesigner.ServerProvider;

namespace SourceCode.BeltaTia.Providers.Legacy
{
    public class CategoryDataProvider : ICategoryDataProvider
    {
        /// <summary>
        /// Injected once by the constructor and used by every method; it is disposed with the
        /// provider.
        /// </summary>
        private IDesignerClient DesignerClient;

        /// <summary>
        /// Route pair shared by the category calls below: the framework Id and the server class
        /// that handles them.
        /// </summary>
        private const string ID = "config";
        private const string CLASS_ID = "Categories";

        public CategoryDataProvider(IDesignerClient designerClient)
        {
            DesignerClient = designerClient;
        }

        public string BrowseCategory(string host, string sourceItem)
        {
            // The source item is the only method argument; Host comes from the caller.
            FrameworkMethodInfo info = new FrameworkMethodInfo(sourceItem)
            {
                Host = host,
                Id = ID,
                ClassId = CLASS_ID,
                Method = "BrowseCategory",
            };

            // The as cast yields null when the server returns something other than a string, so
            // callers get null instead of an exception.
            string result = DesignerClient.ExecuteFrameworkMethod(info) as string;

            return result;
        }

        public void Dispose()
        {
            DesignerClient.Dispose();
        }

        /// <summary>
        /// When the caller gives neither, the lookup targets system 1 on the "standAlone" host.
        /// </summary>
        public string GetCategoryByDataId(string dataId, CategoryServer.dataType dataType, int systemId = 1, string host = "standAlone")
        {
            FrameworkMethodInfo info = new FrameworkMethodInfo(dataId, dataType, systemId)
            {
                Host = host,
                Id = ID,
                ClassId = CLASS_ID,
                Method = "ByData"
            };

            var result = DesignerClient.ExecuteFrameworkMethod(info) as string;
            return result;
        }

        /// <summary>
        /// Unlike the other lookups, this calls a typed client member and returns the id as an int
        /// rather than a JSON string.
        /// </summary>
        public int GetCategoryIdByDataId(string dataId, CategoryServer.dataType dataType)
        {
            return DesignerClient.GetCategoryIdByDataId(dataId, dataType);
        }

        /// <summary>
        /// The category id is sent as text alongside the system id; for example, 42 becomes "42".
        /// </summary>
        public string GetCategoryById(int categoryId, int systemId = 1, string host = "standAlone")
        {
            IFrameworkMethodInfo info = new FrameworkMethodInfo(categoryId.ToString(), systemId)
            {
                Host = host,
                Id = ID,
                ClassId = CLASS_ID,
                Method = "ById"
            };

            var result = DesignerClient.ExecuteFrameworkMethod(info) as string;
            return result;
        }

        public string GetCategoryByPath(string categoryPath = "", int systemId = 1, string host = "standAlone")
        {
            IFrameworkMethodInfo info = new FrameworkMethodInfo(categoryPath, systemId)
            {
                Host = host,
                Id = ID,
                ClassId = CLASS_ID,
                Method = "ById"
            };

            var result = DesignerClient.ExecuteFrameworkMethod(info) as string;
            return result;
        }

        /// <summary>
        /// Unlike the lookups above, systemId and host have no defaults here.
        /// </summary>
        public string GetFullPath(string category, int systemId, string host)
        {
            FrameworkMethodInfo info = new FrameworkMethodInfo(category, systemId)
            {
                Host = host,
                Id = ID,
                ClassId = CLASS_ID,
                Method = "GetFullPath",
            };

            string result = DesignerClient.ExecuteFrameworkMethod(info) as string;

            return result;
        }

        /// <summary>
        /// Routed to the "process" Id and "processdataservice" class rather than the category
        /// constants, with the site URL and list id passed after the category id.
        /// </summary>
        public string GetPrefixedCategoryNameById(string host, int categoryId, string siteUrl, string listId)
        {
            IFrameworkMethodInfo info = new FrameworkMethodInfo(categoryId, siteUrl, listId)
            {
                Host = host,
                Id = "process",
                ClassId = "processdataservice",
                Method = "GetCategoryById",
            };

            var result = DesignerClient.ExecuteFrameworkMethod(info) as string;

            return result;
        }
    }
}
