// ReSharper disable RedundantUsingDirective
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Http;
using System.Web.Http;
using System.Threading;
using Newtonsoft.Json;
using SourceCode.Designer.Client;
using SourceCode.BeltaTia.Pipeline.Http;
using SourceCode.BeltaTia.Model;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider;
using SourceCode.WebDesigner.Interfaces.Providers;
using SourceCode.WebDesigner.ServerProvider;

// ReSharper restore RedundantUsingDirective
namespace SourceCode.BeltaTia.Controllers
{
    /// <summary>
    /// Every action here must first pass the [AuthorizeK2] filter. Most actions check host and one
    /// other argument, then hand the raw strings to an injected provider or to designerClient and
    /// return that serialized string unchanged.
    /// </summary>
    [AuthorizeK2]
    public class ContextPluginsController : ApiControllerBase
    {
        public ISmartObjectDataProvider SmartObjectDataProvider
        {
            get; set;
        }

        public IEnvironmentSettingsProvider EnvironmentSettingsProvider
        {
            get; set;
        }

        public IInlineFunctionDataProvider InlineFunctionDataProvider
        {
            get; set;
        }

        public IWorkflowContextProvider WorkflowContextProvider
        {
            get; set;
        }

        /// <summary>
        /// Constructor for dependency injection
        /// </summary>
        public ContextPluginsController(IDesignerClient designerClient) : base(designerClient)
        {
        }

        /// <summary>
        /// Constructor for dependency injection
        /// </summary>
        public ContextPluginsController(
            IDesignerClient designerClient, 
            ISmartObjectDataProvider smartObjectDataProvider,
            IEnvironmentSettingsProvider environmentSettingsProvider, 
            IInlineFunctionDataProvider inlineFunctionDataProvider, 
            IWorkflowContextProvider workflowContextProvider
            ) : base(designerClient)
        {
            // Each provider is stored as given. The single-argument constructor leaves all four
            // null, so the provider-backed actions rely on this overload or on the public setters.
            SmartObjectDataProvider = smartObjectDataProvider;
            EnvironmentSettingsProvider = environmentSettingsProvider;
            InlineFunctionDataProvider = inlineFunctionDataProvider;
            WorkflowContextProvider = workflowContextProvider;
        }

        /// <summary>
        /// Get the smartobject data for the item provider
        /// </summary>
        /// <returns>Serialized SmartObject provider data</returns>
        [HttpGet]
        [Route("api/contextplugins/getsmartobjectitemproviderdata")]
        [ActionName("GetSmartObjectItemProviderData")]
        [Description("Get provider data for the smartobjects.")]
        public string GetSmartObjectItemProviderData(string host, string hashes, string sourceItem)
        {
            // sourceItem is checked before host, so a request missing both reports sourceItem.
            // hashes is accepted but not checked.
            if (string.IsNullOrEmpty(sourceItem))
            {
                throw new ArgumentNullException("sourceItem");
            }

            if (string.IsNullOrEmpty(host))
            {
                throw new ArgumentNullException("host");
            }

            // The same provider call backs GetSmartObjectDefinitionProperties, which takes the two
            // values from a POST body instead of the query string.
            return SmartObjectDataProvider.GetDataForSmartObjectItemProvider(host, sourceItem);
        }

        [HttpGet]
        [Route("api/contextplugins/searchsmartobjects")]
        [ActionName("SearchSmartObjects")]
        [Description("Filter smartobjects on display name")]
        public object SearchSmartObjects(string value, string categoryItem, string host, string hashes)
        {
            // Returned as is when the category check fails, so a non-category item yields an empty
            // JSON array rather than an error.
            var objectsData = new List<SmartObjectItem>();
            var categoryItemData = new SmartObjectItem();
            // A null categoryItem becomes the empty string, meaning no category filter. An empty
            // string is still deserialized, which yields null, but the Equals check below
            // short-circuits before that null is read.
            if (categoryItem != null)
            {
                categoryItemData = JsonConvert.DeserializeObject<SmartObjectItem>(categoryItem);
            }
            else
            {
                categoryItem = string.Empty;
            }

            // Searches when there is no category or the deserialized item has isCategory set. The
            // provider receives the original JSON text, not the deserialized object; for example,
            // categoryItem {"isCategory":false} returns the empty list.
            if (categoryItem.Equals(string.Empty) || categoryItemData.isCategory == true)
            {
                return SmartObjectDataProvider.SearchSmartObjects(value, categoryItem, host);
            }

            return objectsData;
        }

        [HttpPost]
        [Route("api/contextplugins/getsmartobjectdefinitionproperties")]
        [ActionName("GetSmartObjectDefinitionProperties")]
        [Description("Get SmartObject Definition Properties")]
        public string GetSmartObjectDefinitionProperties(ObjectData item)
        {
            // Reached through POST, so item is bound from the request body. SourceItem is checked
            // before Host, and the exception names use the property spelling.
            if (string.IsNullOrEmpty(item.SourceItem))
            {
                throw new ArgumentNullException("SourceItem");
            }

            if (string.IsNullOrEmpty(item.Host))
            {
                throw new ArgumentNullException("Host");
            }

            return SmartObjectDataProvider.GetDataForSmartObjectItemProvider(item.Host, item.SourceItem);
        }

        [HttpGet]
        [Route("api/contextplugins/getworkflowitemproviderdata")]
        [ActionName("GetWorkflowItemProviderData")]
        [Description("Get Workflow Item Provider Data")]
        public string GetWorkflowItemProviderData(string host, string hashes, string sourceItem)
        {
            // Only host and hashes are required here; sourceItem may be empty, and the provider
            // receives host and hashes alone.
            if (string.IsNullOrEmpty(host))
            {
                throw new ArgumentNullException("host");
            }

            if (string.IsNullOrEmpty(hashes))
            {
                throw new ArgumentNullException("hashes");
            }

            return WorkflowContextProvider.GetList(host, hashes);
        }

        [HttpGet]
        [Route("api/contextplugins/getsmartfieldsitemproviderdata")]
        [ActionName("GetSmartFieldsItemProviderData")]
        [Description("Get SmartFields Item Provider Data")]
        public string GetSmartFieldsItemProviderData(string host, string hashes, string sourceItem)
        {
            // Same host-then-hashes validation as the workflow action; the environment fields come
            // from EnvironmentSettingsProvider.
            if (string.IsNullOrEmpty(host))
            {
                throw new ArgumentNullException("host");
            }

            if (string.IsNullOrEmpty(hashes))
            {
                throw new ArgumentNullException("hashes");
            }

            return EnvironmentSettingsProvider.GetEnvironmentFields(host, hashes);
        }

        [HttpGet]
        [Route("api/contextplugins/getinlinefunctionsitemproviderdata")]
        [ActionName("GetInlineFunctionsItemProviderData")]
        [Description("Get Inline Functions Item Provider Data")]
        public string GetInlineFunctionsItemProviderData(string host, string hashes, string sourceItem)
        {
            if (string.IsNullOrEmpty(host))
            {
                throw new ArgumentNullException("host");
            }

            if (string.IsNullOrEmpty(hashes))
            {
                throw new ArgumentNullException("hashes");
            }
            
            // The caller's identity is resolved here from the request context and passed along,
            // unlike the neighbouring item provider actions.
            var user = Utilities.GetContextUser();
            return InlineFunctionDataProvider.GetInlineFunctions(user, host, hashes);
        }

        [HttpGet]
        [Route("api/contextplugins/getdataforitemreferenceitemproviderdata")]
        [ActionName("GetDataForItemReferenceItemProviderData")]
        [Description("Get Data For Item Reference Item Provider Data")]
        public string GetDataForItemReferenceItemProviderData(string host, string hashes, string sourceItem)
        {
            if (string.IsNullOrEmpty(host))
            {
                throw new ArgumentNullException("host");
            }

            if (string.IsNullOrEmpty(sourceItem))
            {
                throw new ArgumentNullException("sourceItem");
            }

            // The using block disposes the injected designerClient when the call returns,
            // including when ExecuteFrameworkMethod throws.
            using (designerClient)
            {
                // Id "config", ClassId and Method name the server-side plugin call, and sourceItem
                // goes to the FrameworkMethodInfo constructor. The result is cast with as, so any
                // non-string result comes back as null.
                var methodInfo = new FrameworkMethodInfo(sourceItem) { Host = host, Id = "config", ClassId = "itemReferencesContextPlugin", Method = "GetDataForItemReferenceItemProvider" };
                return designerClient.ExecuteFrameworkMethod(methodInfo) as string;
            }
        }

        [HttpPost]
        [Route("api/contextplugins/getdataforitemreferencedefinitionitemproviderdata")]
        [ActionName("GetDataForItemReferenceDefinitionItemProviderData")]
        [Description("Get Data For Item Reference Definition Item Provider Data")]
        public string GetDataForItemReferenceDefinitionItemProviderData(ObjectData data)
        {
            if (string.IsNullOrEmpty(data.Host))
            {
                throw new ArgumentNullException("Host");
            }

            // Host is checked before SourceItem here, the reverse of
            // GetSmartObjectDefinitionProperties.
            if (string.IsNullOrEmpty(data.SourceItem))
            {
                throw new ArgumentNullException("SourceItem");
            }

            using (designerClient)
            {
                // Builds the same plugin call as the GET action, with the same Method name, but
                // takes host and sourceItem from the posted ObjectData.
                var methodInfo = new FrameworkMethodInfo(data.SourceItem) { Host = data.Host, Id = "config", ClassId = "itemReferencesContextPlugin", Method = "GetDataForItemReferenceItemProvider" };
                return designerClient.ExecuteFrameworkMethod(methodInfo) as string;
            }
        }

        /// <summary>
        /// An IFrameworkMethodInfo implementation whose Id and Method fall back to defaults when
        /// unset and whose UICulture is captured from the constructing thread.
        /// </summary>
        public class ContextPluginsListMethodMethodInfo : IFrameworkMethodInfo
        {
            public string Host
            {
                get;
                set;
            }

            public string ClassId
            {
                get;
                set;
            }

            /// <summary>
            /// Backing value for Id; when it is null, empty or whitespace, Id reads as "config".
            /// </summary>
            private string _id;
            /// <summary>
            /// Unique identifier of the method invocation instance on the host server. Will be the same as the configuration Id.
            /// </summary>
            public string Id
            {
                get
                {
                    return string.IsNullOrWhiteSpace(_id) ? "config" : _id;
                }
                set
                {
                    _id = value;
                }
            }

            // Instance field representing parameters
            private object[] _parameters;

            /// <summary>
            /// UICulture records the culture name of the thread that creates the instance, e.g.
            /// "en-US". Later changes to the thread culture do not update it.
            /// </summary>
            public ContextPluginsListMethodMethodInfo()
            {
                UICulture = Thread.CurrentThread.CurrentUICulture.Name;
            }

            /// <summary>
            /// The array reference is kept, not copied, so changes the caller makes to the array
            /// afterwards show up in GetParameters.
            /// </summary>
            public ContextPluginsListMethodMethodInfo(object[] parameters)
            {
                _parameters = parameters;
                UICulture = Thread.CurrentThread.CurrentUICulture.Name;
            }

            /// <summary>
            /// Backing value for Method. When it is null or whitespace, Method reads as "GetList",
            /// so setting it to " " also yields "GetList".
            /// </summary>
            private string _method;
            /// <summary>
            /// The method name of the plugin to invoke method, for example “GetList”.
            /// </summary>
            public string Method
            {
                get
                {
                    return string.IsNullOrWhiteSpace(_method) ? "GetList" : _method;
                }
                set
                {
                    _method = value;
                }
            }

            /// <summary>
            /// The parameters that should be passed to your method when it is executed.
            /// </summary>
            /// <returns>The parameters as an object array</returns>
            public object[] GetParameters()
            {
                // Null when the parameterless constructor was used.
                return _parameters;
            }

            // Instance property for the uiCulture
            public string UICulture
            {
                get;
                set;
            }
        }
    }
}
