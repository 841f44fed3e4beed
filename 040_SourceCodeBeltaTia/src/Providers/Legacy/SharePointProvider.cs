/*
 * Forwards SharePoint workflow-integration calls to the designer client's framework-method
 * dispatcher. Each public method puts its arguments, in a fixed order, into an object array and
 * wraps it in a FrameworkMethodInfo. That info is addressed by the caller's host, a method name
 * equal to the C# method's own, and the shared _classId and _id. The method then executes it and
 * returns the result cast to string. The only state is the injected client, which the provider
 * disposes as its own, so that client must not be shared with anything that outlives the provider.
 */
using System;
using SourceCode.Designer.Client;
using SourceCode.WebDesigner.Interfaces.Providers;

namespace SourceCode.BeltaTia.Providers.Legacy
{
    public class SharePointProvider : ISharePointProvider
    {
        /// <summary>
        /// Set once in the constructor and used by every call here; disposing the provider disposes
        /// it too.
        /// </summary>
        private readonly IDesignerClient DesignerClient;
        /// <summary>
        /// Sent as ClassId on every request built here and paired with _id, so changing either one
        /// redirects all of this provider's calls at once.
        /// </summary>
        private const string _classId = "processdataservice";
        private const string _id = "process";

        public SharePointProvider(IDesignerClient designerClient)
        {
            DesignerClient = designerClient;
        }

        /// <summary>
        /// Standard dispose pattern; calling Dispose twice forwards Dispose to the client twice.
        /// </summary>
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

        /// <summary>
        /// Arguments travel as a positional object array, so their order here, not their C# names,
        /// decides what the receiving method gets; host goes only into Host, never into the array.
        /// </summary>
        public string AutoConfingureSharePointEvents(string host, string workflowName, Guid listId, string siteUrl, Guid settingId, string smartObjectName, bool isDocumentLibrary)
        {
            IFrameworkMethodInfo methodInfo = new FrameworkMethodInfo(new object[] { workflowName, listId, siteUrl, settingId, smartObjectName, isDocumentLibrary }) { Host = host, Method = "AutoConfingureSharePointEvents", ClassId = _classId, Id = _id };
            // The as cast yields null instead of throwing when the result is null or not a string,
            // so callers must expect null.
            return DesignerClient.ExecuteFrameworkMethod(methodInfo) as string;
        }

        public string GetEventsForWorkflowSetting(string host, Guid settingId, string workflowName)
        {
            IFrameworkMethodInfo methodInfo = new FrameworkMethodInfo(new object[] { settingId, workflowName }) { Host = host, Method = "GetEventsForWorkflowSetting", ClassId = _classId, Id = _id };
            return DesignerClient.ExecuteFrameworkMethod(methodInfo) as string;
        }

        public string GetItemReferences(string host, string smartObjectSystemName, bool isDocLib)
        {
            // The bool is boxed into the array alongside the name, giving exactly two items.
            IFrameworkMethodInfo methodInfo = new FrameworkMethodInfo(new object[] { smartObjectSystemName, isDocLib }) { Host = host, Method = "GetItemReferences", ClassId = _classId, Id = _id };
            return DesignerClient.ExecuteFrameworkMethod(methodInfo) as string;
        }

        public string GetListSmartObjectName(string host, Guid settingId)
        {
            IFrameworkMethodInfo methodInfo = new FrameworkMethodInfo(new object[] { settingId }) { Host = host, Method = "GetListSmartObjectName", ClassId = _classId, Id = _id };
            return DesignerClient.ExecuteFrameworkMethod(methodInfo) as string;
        }

        public string GetListSmartObjectNameByListId(string host, Guid listId)
        {
            IFrameworkMethodInfo methodInfo = new FrameworkMethodInfo(new object[] { listId }) { Host = host, Method = "GetListSmartObjectNameByListId", ClassId = _classId, Id = _id };
            return DesignerClient.ExecuteFrameworkMethod(methodInfo) as string;
        }

        public string GetSecondaryItemReferenceXmlForRuntime(string host, string smartObjectSystemName)
        {
            IFrameworkMethodInfo methodInfo = new FrameworkMethodInfo(new object[] { smartObjectSystemName })
                              {
                                  Host = host,
                                  Method = "GetSecondaryItemReferenceXmlForRuntime",
                                  ClassId = _classId,
                                  Id = _id
            };
            return DesignerClient.ExecuteFrameworkMethod(methodInfo) as string;
        }

        public string GetSharePointAvailableEvents(string host)
        {
            // Only this method checks host up front; an empty string also raises
            // ArgumentNullException, not ArgumentException.
            if (String.IsNullOrEmpty(host))
            {
                throw new ArgumentNullException("host");
            }

            // No arguments besides host, so an empty array is sent rather than null.
            IFrameworkMethodInfo methodInfo = new FrameworkMethodInfo(new object[0]) { Host = host, Method = "GetSharePointAvailableEvents", ClassId = _classId, Id = _id };

            return DesignerClient.ExecuteFrameworkMethod(methodInfo) as string;
        }

        public string GetSharePointPluginDetails(string host, string workflowName)
        {
            IFrameworkMethodInfo methodInfo = new FrameworkMethodInfo(new object[] { workflowName }) { Host = host, Method = "GetSharePointPluginDetails", ClassId = _classId, Id = _id };
            return DesignerClient.ExecuteFrameworkMethod(methodInfo) as string;
        }

        public string GetSharePointSettingEvents(string host, Guid settingId)
        {
            IFrameworkMethodInfo methodInfo = new FrameworkMethodInfo(new object[] { settingId }) { Host = host, Method = "GetSharePointSettingEvents", ClassId = _classId, Id = _id };
            return DesignerClient.ExecuteFrameworkMethod(methodInfo) as string;
        }

        public string ManageEventReceivers(string host, Guid workflowId, Guid settingId, string eventReceivers, string siteUrl, Guid listId)
        {
            // A null or empty eventReceivers is sent as an empty string, so the third slot always
            // holds a string; for example null becomes "" and "x" stays "x".
            IFrameworkMethodInfo methodInfo = new FrameworkMethodInfo(new object[] { workflowId, settingId, String.IsNullOrEmpty(eventReceivers) ? "" : eventReceivers, siteUrl, listId }) { Host = host, Method = "ManageEventReceivers", ClassId = _classId, Id = _id };
            return DesignerClient.ExecuteFrameworkMethod(methodInfo) as string;
        }

        public string RegisterRemoteEventReceivers(string host, string siteUrl, Guid listId, string eventReceiverTypes)
        {
            IFrameworkMethodInfo methodInfo = new FrameworkMethodInfo(new object[] { siteUrl, listId, eventReceiverTypes }) { Host = host, Method = "RegisterRemoteEventReceivers", ClassId = _classId, Id = _id };
            return DesignerClient.ExecuteFrameworkMethod(methodInfo) as string;
        }

        public string RemoveWorkFlowEventReceiverForSpecificWorkflow(string host, Guid workflowId, Guid settingId, string eventReceivers, string siteUrl, Guid listId, string workflowName)
        {
            // Same null-to-empty handling as ManageEventReceivers, with workflowName appended as a
            // sixth argument.
            IFrameworkMethodInfo methodInfo = new FrameworkMethodInfo(new object[] { workflowId, settingId, String.IsNullOrEmpty(eventReceivers) ? "" : eventReceivers, siteUrl, listId, workflowName }) { Host = host, Method = "RemoveWorkFlowEventReceiverForSpecificWorkflow", ClassId = _classId, Id = _id };
            return DesignerClient.ExecuteFrameworkMethod(methodInfo) as string;
        }

        public string SaveSharePointSettings(string host, string serviceInstance, Guid listId, string relativeUrl = "")
        {
            // relativeUrl defaults to an empty string and is always included, so the array always
            // has three items.
            IFrameworkMethodInfo methodInfo = new FrameworkMethodInfo(new object[] { serviceInstance, listId, relativeUrl }) { Host = host, Method = "SaveSharePointSettings", ClassId = _classId, Id = _id };
            return DesignerClient.ExecuteFrameworkMethod(methodInfo) as string;
        }

        public string SaveSharePointWorkflowSetting(string host, string workflowName, string listId, string siteUrl, string settingsId, string smartObjectName, bool isDocumentLibrary, string eventReceivers)
        {
            // Unlike AutoConfingureSharePointEvents, listId and settingsId are strings here, so
            // they reach the array as text rather than Guids, and eventReceivers is passed without
            // the null-to-empty step.
            IFrameworkMethodInfo methodInfo =
                new FrameworkMethodInfo(new object[]
                {
                    workflowName,
                    listId,
                    siteUrl,
                    settingsId,
                    smartObjectName,
                    isDocumentLibrary,
                    eventReceivers
                })
                {Host = host, Method = "SaveSharePointWorkflowSetting", ClassId = _classId, Id = _id};
            return DesignerClient.ExecuteFrameworkMethod(methodInfo) as string;
        }
    }
}
