/*
 * Queries SmartObject data, fields and references, and searches SmartObjects, through the designer
 * client's framework-method dispatcher, returning each result cast to string. Most calls use Id
 * config with ClassId smartObjectPlugin, but the search without a category goes to ClassId wizards
 * instead. The provider owns the injected client and disposes it.
 */
using System;
using SourceCode.Designer.Client;
using SourceCode.WebDesigner.Interfaces.Providers;

namespace SourceCode.BeltaTia.Providers.Legacy
{
    public class SmartObjectDataProvider : ISmartObjectDataProvider
    {
        private readonly IDesignerClient DesignerClient;

        public SmartObjectDataProvider(IDesignerClient designerClient)
        {
            DesignerClient = designerClient;
        }

        public string GetDataForSmartObjectItemProvider(string host, string sourceItem)
        {
            var methodInfo = new FrameworkMethodInfo(new object[] { sourceItem })
            {
                Host = host,
                Id = "config",
                ClassId = "smartObjectPlugin",
                Method = "GetDataForSmartObjectItemProvider"
            };
            return DesignerClient.ExecuteFrameworkMethod(methodInfo) as string;
        }

        public string GetSmartObjectFields(string host, string sourceItem)
        {
            // Only GetSmartObjectFields validates its inputs: host is checked first, and empty
            // strings raise ArgumentNullException just as null does.
            if (String.IsNullOrEmpty(host))
            {
                throw new ArgumentNullException("host");
            }

            if (String.IsNullOrEmpty(sourceItem))
            {
                throw new ArgumentNullException("sourceItem");
            }

            IFrameworkMethodInfo methodInfo = new FrameworkMethodInfo(new object[] { sourceItem })
                        {
                            Host = host,
                            Method = "GetSmartObjectFields",
                            ClassId = "smartObjectPlugin",
                            Id = "config"
                        };

            return DesignerClient.ExecuteFrameworkMethod(methodInfo) as string;
        }

        public string SearchSmartObjects(string value, string categoryItem, string host)
        {
            // The array order differs from the parameter order. categoryItem comes first, then
            // value, then two nulls filling fixed trailing slots, and the method sent is
            // SearchSmartObjectsInCategory. For example, SearchSmartObjects("ord", "cat", h) sends
            // {"cat", "ord", null, null}.
            var methodInfo = new FrameworkMethodInfo(new object[] { categoryItem, value, null, null })
            {
                Host = host,
                Id = "config",
                ClassId = "smartObjectPlugin",
                Method = "SearchSmartObjectsInCategory"
            };
            return DesignerClient.ExecuteFrameworkMethod(methodInfo) as string;
        }

        public string GetSmartObjectReferences(string host, string sourceItem)
        {
            IFrameworkMethodInfo methodInfo = new FrameworkMethodInfo(new object[] { sourceItem })
            {
                Host = host,
                Method = "GetSmartObjectReferences",
                ClassId = "smartObjectPlugin",
                Id = "config"
            };
            return DesignerClient.ExecuteFrameworkMethod(methodInfo) as string;
        }

        public string SearchSmartObjectsNoCategory(string search, string host)
        {
            // Sends the search text alone to the wizards class, so no category goes with it.
            var methodInfo = new FrameworkMethodInfo(new object[] { search })
            {
                Host = host,
                Id = "config",
                ClassId = "wizards",
                Method = "SearchSmartObjects"
            };
            return DesignerClient.ExecuteFrameworkMethod(methodInfo) as string;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            // The null-conditional lets a provider built with a null client be disposed without
            // throwing.
            DesignerClient?.Dispose();
        }
    }
}
