namespace SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service
{
    using System;
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="Service.SilverlightServiceSoap")]
    public interface SilverlightServiceSoap {
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://briderio.com/getSharepointSiteList", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.IAsyncResult BegingetSharepointSiteList(getSharepointSiteListRequest request, System.AsyncCallback callback, object asyncState);
        
        getSharepointSiteListResponse EndgetSharepointSiteList(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://briderio.com/getSharepointList", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.IAsyncResult BegingetSharepointList(getSharepointListRequest request, System.AsyncCallback callback, object asyncState);
        
        getSharepointListResponse EndgetSharepointList(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://briderio.com/getSharepointContentType", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.IAsyncResult BegingetSharepointContentType(getSharepointContentTypeRequest request, System.AsyncCallback callback, object asyncState);
        
        getSharepointContentTypeResponse EndgetSharepointContentType(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://briderio.com/getSharepointContentTypeFields", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.IAsyncResult BegingetSharepointContentTypeFields(getSharepointContentTypeFieldsRequest request, System.AsyncCallback callback, object asyncState);
        
        getSharepointContentTypeFieldsResponse EndgetSharepointContentTypeFields(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://briderio.com/getFieldsForReferenceEvent", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.IAsyncResult BegingetFieldsForReferenceEvent(getFieldsForReferenceEventRequest request, System.AsyncCallback callback, object asyncState);
        
        getFieldsForReferenceEventResponse EndgetFieldsForReferenceEvent(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://briderio.com/getSharepointSites", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.IAsyncResult BegingetSharepointSites(getSharepointSitesRequest request, System.AsyncCallback callback, object asyncState);
        
        getSharepointSitesResponse EndgetSharepointSites(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://briderio.com/getSharepointLibrariesPerSites", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.IAsyncResult BegingetSharepointLibrariesPerSites(getSharepointLibrariesPerSitesRequest request, System.AsyncCallback callback, object asyncState);
        
        getSharepointLibrariesPerSitesResponse EndgetSharepointLibrariesPerSites(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://briderio.com/getSharepointListsPerSites", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.IAsyncResult BegingetSharepointListsPerSites(getSharepointListsPerSitesRequest request, System.AsyncCallback callback, object asyncState);
        
        getSharepointListsPerSitesResponse EndgetSharepointListsPerSites(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://briderio.com/getSharepointContentTypeInList", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.IAsyncResult BegingetSharepointContentTypeInList(getSharepointContentTypeInListRequest request, System.AsyncCallback callback, object asyncState);
        
        getSharepointContentTypeInListResponse EndgetSharepointContentTypeInList(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://briderio.com/getSharepointContentTypeFieldsInList", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.IAsyncResult BegingetSharepointContentTypeFieldsInList(getSharepointContentTypeFieldsInListRequest request, System.AsyncCallback callback, object asyncState);
        
        getSharepointContentTypeFieldsInListResponse EndgetSharepointContentTypeFieldsInList(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://briderio.com/getDocumentMetaData", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.IAsyncResult BegingetDocumentMetaData(getDocumentMetaDataRequest request, System.AsyncCallback callback, object asyncState);
        
        getDocumentMetaDataResponse EndgetDocumentMetaData(System.IAsyncResult result);

        [System.ServiceModel.OperationContractAttribute(AsyncPattern = true, Action = "http://briderio.com/getSharePointRecordHolds", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        System.IAsyncResult BegingetSharePointRecordHolds(getSharePointRecordHoldsRequest request, System.AsyncCallback callback, object asyncState);

        getSharePointRecordHoldsResponse EndgetSharePointRecordHolds(System.IAsyncResult result);

        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://briderio.com/getIPCProcesses", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.IAsyncResult BegingetIPCProcesses(getIPCProcessesRequest request, System.AsyncCallback callback, object asyncState);
        
        getIPCProcessesResponse EndgetIPCProcesses(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://briderio.com/getIPCProcessFields", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.IAsyncResult BegingetIPCProcessFields(getIPCProcessFieldsRequest request, System.AsyncCallback callback, object asyncState);
        
        getIPCProcessFieldsResponse EndgetIPCProcessFields(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://briderio.com/getListNameById", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.IAsyncResult BegingetListNameById(getListNameByIdRequest request, System.AsyncCallback callback, object asyncState);
        
        getListNameByIdResponse EndgetListNameById(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://briderio.com/getInfoPathMappingFields", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.IAsyncResult BegingetInfoPathMappingFields(getInfoPathMappingFieldsRequest request, System.AsyncCallback callback, object asyncState);
        
        getInfoPathMappingFieldsResponse EndgetInfoPathMappingFields(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://briderio.com/getInfoPathMappingFieldsByLocation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.IAsyncResult BegingetInfoPathMappingFieldsByLocation(getInfoPathMappingFieldsByLocationRequest request, System.AsyncCallback callback, object asyncState);
        
        getInfoPathMappingFieldsByLocationResponse EndgetInfoPathMappingFieldsByLocation(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://briderio.com/getInfoPathViewsAndFields", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.IAsyncResult BegingetInfoPathViewsAndFields(getInfoPathViewsAndFieldsRequest request, System.AsyncCallback callback, object asyncState);
        
        getInfoPathViewsAndFieldsResponse EndgetInfoPathViewsAndFields(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://briderio.com/getInfoPathViewsAndFieldsFromLocation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.IAsyncResult BegingetInfoPathViewsAndFieldsFromLocation(getInfoPathViewsAndFieldsFromLocationRequest request, System.AsyncCallback callback, object asyncState);
        
        getInfoPathViewsAndFieldsFromLocationResponse EndgetInfoPathViewsAndFieldsFromLocation(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://briderio.com/getSPFieldDisplayNameByInternalName", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.IAsyncResult BegingetSPFieldDisplayNameByInternalName(getSPFieldDisplayNameByInternalNameRequest request, System.AsyncCallback callback, object asyncState);
        
        getSPFieldDisplayNameByInternalNameResponse EndgetSPFieldDisplayNameByInternalName(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://briderio.com/getDocumentLibraryHtmlFiles", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.IAsyncResult BegingetDocumentLibraryHtmlFiles(getDocumentLibraryHtmlFilesRequest request, System.AsyncCallback callback, object asyncState);
        
        getDocumentLibraryHtmlFilesResponse EndgetDocumentLibraryHtmlFiles(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://briderio.com/getDocumentLibraryItemHTMLContent", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.IAsyncResult BegingetDocumentLibraryItemHTMLContent(getDocumentLibraryItemHTMLContentRequest request, System.AsyncCallback callback, object asyncState);
        
        getDocumentLibraryItemHTMLContentResponse EndgetDocumentLibraryItemHTMLContent(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://briderio.com/getProcessRightsFromServer", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.IAsyncResult BegingetProcessRightsFromServer(getProcessRightsFromServerRequest request, System.AsyncCallback callback, object asyncState);
        
        getProcessRightsFromServerResponse EndgetProcessRightsFromServer(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://briderio.com/getSharePointVersion", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.IAsyncResult BegingetSharePointVersion(getSharePointVersionRequest request, System.AsyncCallback callback, object asyncState);
        
        getSharePointVersionResponse EndgetSharePointVersion(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://briderio.com/getSharepointContentTypesForDocSets", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.IAsyncResult BegingetSharepointContentTypesForDocSets(getSharepointContentTypesForDocSetsRequest request, System.AsyncCallback callback, object asyncState);
        
        getSharepointContentTypesForDocSetsResponse EndgetSharepointContentTypesForDocSets(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://briderio.com/getSharepointLibrariesPerSitesExcludingDocSets", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.IAsyncResult BegingetSharepointLibrariesPerSitesExcludingDocSets(getSharepointLibrariesPerSitesExcludingDocSetsRequest request, System.AsyncCallback callback, object asyncState);
        
        getSharepointLibrariesPerSitesExcludingDocSetsResponse EndgetSharepointLibrariesPerSitesExcludingDocSets(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://briderio.com/getFolders", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.IAsyncResult BegingetFolders(getFoldersRequest request, System.AsyncCallback callback, object asyncState);
        
        getFoldersResponse EndgetFolders(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://briderio.com/getDocumentConversionTypes", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.IAsyncResult BegingetDocumentConversionTypes(getDocumentConversionTypesRequest request, System.AsyncCallback callback, object asyncState);
        
        getDocumentConversionTypesResponse EndgetDocumentConversionTypes(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://briderio.com/getWebTemplates", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.IAsyncResult BegingetWebTemplates(getWebTemplatesRequest request, System.AsyncCallback callback, object asyncState);
        
        getWebTemplatesResponse EndgetWebTemplates(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://briderio.com/getListTemplates", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.IAsyncResult BegingetListTemplates(getListTemplatesRequest request, System.AsyncCallback callback, object asyncState);
        
        getListTemplatesResponse EndgetListTemplates(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://briderio.com/getViewsFromInfoPathLocation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.IAsyncResult BegingetViewsFromInfoPathLocation(getViewsFromInfoPathLocationRequest request, System.AsyncCallback callback, object asyncState);
        
        getViewsFromInfoPathLocationResponse EndgetViewsFromInfoPathLocation(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://briderio.com/getInfoPathForms", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.IAsyncResult BegingetInfoPathForms(getInfoPathFormsRequest request, System.AsyncCallback callback, object asyncState);
        
        getInfoPathFormsResponse EndgetInfoPathForms(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://briderio.com/getSharePointSiteAndRecordCentresEnvironmentFields", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.IAsyncResult BegingetSharePointSiteAndRecordCentresEnvironmentFields(getSharePointSiteAndRecordCentresEnvironmentFieldsRequest request, System.AsyncCallback callback, object asyncState);
        
        getSharePointSiteAndRecordCentresEnvironmentFieldsResponse EndgetSharePointSiteAndRecordCentresEnvironmentFields(System.IAsyncResult result);
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class SilverlightServiceSoapClient : System.ServiceModel.ClientBase<SilverlightServiceSoap>, SilverlightServiceSoap {
    
        public SilverlightServiceSoapClient()
        {
        }
        
        public SilverlightServiceSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public SilverlightServiceSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public SilverlightServiceSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public SilverlightServiceSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public System.Net.CookieContainer CookieContainer
        {
            get
            {
                var httpCookieContainerManager = InnerChannel.GetProperty<System.ServiceModel.Channels.IHttpCookieContainerManager>();
                if (httpCookieContainerManager != null)
                {
                    return httpCookieContainerManager.CookieContainer;
                }
                return null;
            }
            set
            {
                var httpCookieContainerManager = InnerChannel.GetProperty<System.ServiceModel.Channels.IHttpCookieContainerManager>();
                if (httpCookieContainerManager != null)
                {
                    httpCookieContainerManager.CookieContainer = value;
                }
                else
                {
                    throw new System.InvalidOperationException("Unable to set the CookieContainer. Please make sure the binding contains an HttpCookieContainerBindingElement.");
                }
            }
        }
        
        public event System.EventHandler<getSharepointSiteListCompletedEventArgs> getSharepointSiteListCompleted;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate onBegingetSharepointSiteListDelegate;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate onEndgetSharepointSiteListDelegate;
        
        private System.Threading.SendOrPostCallback ongetSharepointSiteListCompletedDelegate;

        public event System.EventHandler<getSharepointListCompletedEventArgs> getSharepointListCompleted;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate onBegingetSharepointListDelegate;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate onEndgetSharepointListDelegate;
        
        private System.Threading.SendOrPostCallback ongetSharepointListCompletedDelegate;

        public event System.EventHandler<getSharepointContentTypeCompletedEventArgs> getSharepointContentTypeCompleted;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate onBegingetSharepointContentTypeDelegate;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate onEndgetSharepointContentTypeDelegate;
        
        private System.Threading.SendOrPostCallback ongetSharepointContentTypeCompletedDelegate;

        public event System.EventHandler<getSharepointContentTypeFieldsCompletedEventArgs> getSharepointContentTypeFieldsCompleted;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate onBegingetSharepointContentTypeFieldsDelegate;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate onEndgetSharepointContentTypeFieldsDelegate;
        
        private System.Threading.SendOrPostCallback ongetSharepointContentTypeFieldsCompletedDelegate;

        public event System.EventHandler<getFieldsForReferenceEventCompletedEventArgs> getFieldsForReferenceEventCompleted;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate onBegingetFieldsForReferenceEventDelegate;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate onEndgetFieldsForReferenceEventDelegate;
        
        private System.Threading.SendOrPostCallback ongetFieldsForReferenceEventCompletedDelegate;
        
        public event System.EventHandler<getSharepointSitesCompletedEventArgs> getSharepointSitesCompleted;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate onBegingetSharepointSitesDelegate;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate onEndgetSharepointSitesDelegate;
        
        private System.Threading.SendOrPostCallback ongetSharepointSitesCompletedDelegate;

        public event System.EventHandler<getSharepointLibrariesPerSitesCompletedEventArgs> getSharepointLibrariesPerSitesCompleted;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate onBegingetSharepointLibrariesPerSitesDelegate;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate onEndgetSharepointLibrariesPerSitesDelegate;
        
        private System.Threading.SendOrPostCallback ongetSharepointLibrariesPerSitesCompletedDelegate;

        public event System.EventHandler<getSharepointListsPerSitesCompletedEventArgs> getSharepointListsPerSitesCompleted;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate onBegingetSharepointListsPerSitesDelegate;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate onEndgetSharepointListsPerSitesDelegate;
        
        private System.Threading.SendOrPostCallback ongetSharepointListsPerSitesCompletedDelegate;

        public event System.EventHandler<getSharepointContentTypeInListCompletedEventArgs> getSharepointContentTypeInListCompleted;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate onBegingetSharepointContentTypeInListDelegate;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate onEndgetSharepointContentTypeInListDelegate;
        
        private System.Threading.SendOrPostCallback ongetSharepointContentTypeInListCompletedDelegate;

        public event System.EventHandler<getSharepointContentTypeFieldsInListCompletedEventArgs> getSharepointContentTypeFieldsInListCompleted;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate onBegingetSharepointContentTypeFieldsInListDelegate;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate onEndgetSharepointContentTypeFieldsInListDelegate;
        
        private System.Threading.SendOrPostCallback ongetSharepointContentTypeFieldsInListCompletedDelegate;

        public event System.EventHandler<getDocumentMetaDataCompletedEventArgs> getDocumentMetaDataCompleted;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate onBegingetDocumentMetaDataDelegate;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate onEndgetDocumentMetaDataDelegate;
        
        private System.Threading.SendOrPostCallback ongetDocumentMetaDataCompletedDelegate;

        public event System.EventHandler<getSharePointRecordHoldsCompletedEventArgs> getSharePointRecordHoldsCompleted;

        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate onBegingetSharePointRecordHoldsDelegate;

        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate onEndgetSharePointRecordHoldsDelegate;

        private System.Threading.SendOrPostCallback ongetSharePointRecordHoldsCompletedDelegate;

        public event System.EventHandler<getIPCProcessesCompletedEventArgs> getIPCProcessesCompleted;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate onBegingetIPCProcessesDelegate;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate onEndgetIPCProcessesDelegate;
        
        private System.Threading.SendOrPostCallback ongetIPCProcessesCompletedDelegate;

        public event System.EventHandler<getIPCProcessFieldsCompletedEventArgs> getIPCProcessFieldsCompleted;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate onBegingetIPCProcessFieldsDelegate;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate onEndgetIPCProcessFieldsDelegate;
        
        private System.Threading.SendOrPostCallback ongetIPCProcessFieldsCompletedDelegate;

        public event System.EventHandler<getListNameByIdCompletedEventArgs> getListNameByIdCompleted;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate onBegingetListNameByIdDelegate;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate onEndgetListNameByIdDelegate;
        
        private System.Threading.SendOrPostCallback ongetListNameByIdCompletedDelegate;

        public event System.EventHandler<getInfoPathMappingFieldsCompletedEventArgs> getInfoPathMappingFieldsCompleted;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate onBegingetInfoPathMappingFieldsDelegate;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate onEndgetInfoPathMappingFieldsDelegate;
        
        private System.Threading.SendOrPostCallback ongetInfoPathMappingFieldsCompletedDelegate;

        public event System.EventHandler<getInfoPathMappingFieldsByLocationCompletedEventArgs> getInfoPathMappingFieldsByLocationCompleted;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate onBegingetInfoPathMappingFieldsByLocationDelegate;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate onEndgetInfoPathMappingFieldsByLocationDelegate;
        
        private System.Threading.SendOrPostCallback ongetInfoPathMappingFieldsByLocationCompletedDelegate;

        public event System.EventHandler<getInfoPathViewsAndFieldsCompletedEventArgs> getInfoPathViewsAndFieldsCompleted;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate onBegingetInfoPathViewsAndFieldsDelegate;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate onEndgetInfoPathViewsAndFieldsDelegate;
        
        private System.Threading.SendOrPostCallback ongetInfoPathViewsAndFieldsCompletedDelegate;

        public event System.EventHandler<getInfoPathViewsAndFieldsFromLocationCompletedEventArgs> getInfoPathViewsAndFieldsFromLocationCompleted;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate onBegingetInfoPathViewsAndFieldsFromLocationDelegate;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate onEndgetInfoPathViewsAndFieldsFromLocationDelegate;
        
        private System.Threading.SendOrPostCallback ongetInfoPathViewsAndFieldsFromLocationCompletedDelegate;

        public event System.EventHandler<getSPFieldDisplayNameByInternalNameCompletedEventArgs> getSPFieldDisplayNameByInternalNameCompleted;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate onBegingetSPFieldDisplayNameByInternalNameDelegate;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate onEndgetSPFieldDisplayNameByInternalNameDelegate;
        
        private System.Threading.SendOrPostCallback ongetSPFieldDisplayNameByInternalNameCompletedDelegate;

        public event System.EventHandler<getDocumentLibraryHtmlFilesCompletedEventArgs> getDocumentLibraryHtmlFilesCompleted;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate onBegingetDocumentLibraryHtmlFilesDelegate;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate onEndgetDocumentLibraryHtmlFilesDelegate;
        
        private System.Threading.SendOrPostCallback ongetDocumentLibraryHtmlFilesCompletedDelegate;

        public event System.EventHandler<getDocumentLibraryItemHTMLContentCompletedEventArgs> getDocumentLibraryItemHTMLContentCompleted;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate onBegingetDocumentLibraryItemHTMLContentDelegate;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate onEndgetDocumentLibraryItemHTMLContentDelegate;
        
        private System.Threading.SendOrPostCallback ongetDocumentLibraryItemHTMLContentCompletedDelegate;

        public event System.EventHandler<getProcessRightsFromServerCompletedEventArgs> getProcessRightsFromServerCompleted;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate onBegingetProcessRightsFromServerDelegate;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate onEndgetProcessRightsFromServerDelegate;
        
        private System.Threading.SendOrPostCallback ongetProcessRightsFromServerCompletedDelegate;

        public event System.EventHandler<getSharePointVersionCompletedEventArgs> getSharePointVersionCompleted;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate onBegingetSharePointVersionDelegate;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate onEndgetSharePointVersionDelegate;
        
        private System.Threading.SendOrPostCallback ongetSharePointVersionCompletedDelegate;

        public event System.EventHandler<getSharepointContentTypesForDocSetsCompletedEventArgs> getSharepointContentTypesForDocSetsCompleted;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate onBegingetSharepointContentTypesForDocSetsDelegate;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate onEndgetSharepointContentTypesForDocSetsDelegate;
        
        private System.Threading.SendOrPostCallback ongetSharepointContentTypesForDocSetsCompletedDelegate;

        public event System.EventHandler<getSharepointLibrariesPerSitesExcludingDocSetsCompletedEventArgs> getSharepointLibrariesPerSitesExcludingDocSetsCompleted;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate onBegingetSharepointLibrariesPerSitesExcludingDocSetsDelegate;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate onEndgetSharepointLibrariesPerSitesExcludingDocSetsDelegate;
        
        private System.Threading.SendOrPostCallback ongetSharepointLibrariesPerSitesExcludingDocSetsCompletedDelegate;

        public event System.EventHandler<getFoldersCompletedEventArgs> getFoldersCompleted;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate onBegingetFoldersDelegate;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate onEndgetFoldersDelegate;
        
        private System.Threading.SendOrPostCallback ongetFoldersCompletedDelegate;

        public event System.EventHandler<getDocumentConversionTypesCompletedEventArgs> getDocumentConversionTypesCompleted;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate onBegingetDocumentConversionTypesDelegate;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate onEndgetDocumentConversionTypesDelegate;
        
        private System.Threading.SendOrPostCallback ongetDocumentConversionTypesCompletedDelegate;

        public event System.EventHandler<getWebTemplatesCompletedEventArgs> getWebTemplatesCompleted;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate onBegingetWebTemplatesDelegate;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate onEndgetWebTemplatesDelegate;
        
        private System.Threading.SendOrPostCallback ongetWebTemplatesCompletedDelegate;

        public event System.EventHandler<getListTemplatesCompletedEventArgs> getListTemplatesCompleted;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate onBegingetListTemplatesDelegate;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate onEndgetListTemplatesDelegate;
        
        private System.Threading.SendOrPostCallback ongetListTemplatesCompletedDelegate;

        public event System.EventHandler<getViewsFromInfoPathLocationCompletedEventArgs> getViewsFromInfoPathLocationCompleted;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate onBegingetViewsFromInfoPathLocationDelegate;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate onEndgetViewsFromInfoPathLocationDelegate;
        
        private System.Threading.SendOrPostCallback ongetViewsFromInfoPathLocationCompletedDelegate;

        public event System.EventHandler<getInfoPathFormsCompletedEventArgs> getInfoPathFormsCompleted;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate onBegingetInfoPathFormsDelegate;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate onEndgetInfoPathFormsDelegate;
        
        private System.Threading.SendOrPostCallback ongetInfoPathFormsCompletedDelegate;

        public event System.EventHandler<getSharePointSiteAndRecordCentresEnvironmentFieldsCompletedEventArgs> getSharePointSiteAndRecordCentresEnvironmentFieldsCompleted;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate onBegingetSharePointSiteAndRecordCentresEnvironmentFieldsDelegate;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate onEndgetSharePointSiteAndRecordCentresEnvironmentFieldsDelegate;
        
        private System.Threading.SendOrPostCallback ongetSharePointSiteAndRecordCentresEnvironmentFieldsCompletedDelegate;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> OpenCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> CloseCompleted;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate onBeginOpenDelegate;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate onEndOpenDelegate;
        
        private System.Threading.SendOrPostCallback onOpenCompletedDelegate;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate onBeginCloseDelegate;
        
        private System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate onEndCloseDelegate;
        
        private System.Threading.SendOrPostCallback onCloseCompletedDelegate;
        
        #region Implementation of SilverlightServiceSoap

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult SilverlightServiceSoap.BegingetSharepointSiteList(getSharepointSiteListRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetSharepointSiteList(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BegingetSharepointSiteList(string inputData, string listType, System.AsyncCallback callback, object asyncState)
        {
            getSharepointSiteListRequest inValue = new getSharepointSiteListRequest();
            inValue.Body = new SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getSharepointSiteListRequestBody();
            inValue.Body.inputData = inputData;
            inValue.Body.listType = listType;
            return ((SilverlightServiceSoap)(this)).BegingetSharepointSiteList(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getSharepointSiteListResponse SilverlightServiceSoap.EndgetSharepointSiteList(System.IAsyncResult result)
        {
            return base.Channel.EndgetSharepointSiteList(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndgetSharepointSiteList(System.IAsyncResult result)
        {
            getSharepointSiteListResponse retVal = ((SilverlightServiceSoap)(this)).EndgetSharepointSiteList(result); 
            return retVal.Body.getSharepointSiteListResult;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult SilverlightServiceSoap.BegingetSharepointList(getSharepointListRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetSharepointList(request, callback, asyncState);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BegingetSharepointList(string inputData, System.AsyncCallback callback, object asyncState)
        {
            getSharepointListRequest inValue = new getSharepointListRequest();
            inValue.Body = new SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getSharepointListRequestBody();
            inValue.Body.inputData = inputData;
            return ((SilverlightServiceSoap)(this)).BegingetSharepointList(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getSharepointListResponse SilverlightServiceSoap.EndgetSharepointList(System.IAsyncResult result)
        {
            return base.Channel.EndgetSharepointList(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndgetSharepointList(System.IAsyncResult result)
        {
            getSharepointListResponse retVal = ((SilverlightServiceSoap)(this)).EndgetSharepointList(result); 
            return retVal.Body.getSharepointListResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult SilverlightServiceSoap.BegingetSharepointContentType(getSharepointContentTypeRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetSharepointContentType(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BegingetSharepointContentType(string listUrl, string list, System.AsyncCallback callback, object asyncState)
        {
            getSharepointContentTypeRequest inValue = new getSharepointContentTypeRequest();
            inValue.Body = new SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getSharepointContentTypeRequestBody();
            inValue.Body.listUrl = listUrl;
            inValue.Body.list = list;
            return ((SilverlightServiceSoap)(this)).BegingetSharepointContentType(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getSharepointContentTypeResponse SilverlightServiceSoap.EndgetSharepointContentType(System.IAsyncResult result)
        {
            return base.Channel.EndgetSharepointContentType(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndgetSharepointContentType(System.IAsyncResult result)
        {
            getSharepointContentTypeResponse retVal = ((SilverlightServiceSoap)(this)).EndgetSharepointContentType(result); 
            return retVal.Body.getSharepointContentTypeResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult SilverlightServiceSoap.BegingetSharepointContentTypeFields(getSharepointContentTypeFieldsRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetSharepointContentTypeFields(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BegingetSharepointContentTypeFields(string listUrl, string list, string contentType, System.AsyncCallback callback, object asyncState)
        {
            getSharepointContentTypeFieldsRequest inValue = new getSharepointContentTypeFieldsRequest();
            inValue.Body = new SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getSharepointContentTypeFieldsRequestBody();
            inValue.Body.listUrl = listUrl;
            inValue.Body.list = list;
            inValue.Body.contentType = contentType;
            return ((SilverlightServiceSoap)(this)).BegingetSharepointContentTypeFields(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getSharepointContentTypeFieldsResponse SilverlightServiceSoap.EndgetSharepointContentTypeFields(System.IAsyncResult result)
        {
            return base.Channel.EndgetSharepointContentTypeFields(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndgetSharepointContentTypeFields(System.IAsyncResult result)
        {
            getSharepointContentTypeFieldsResponse retVal = ((SilverlightServiceSoap)(this)).EndgetSharepointContentTypeFields(result); 
            return retVal.Body.getSharepointContentTypeFieldsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult SilverlightServiceSoap.BegingetFieldsForReferenceEvent(getFieldsForReferenceEventRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetFieldsForReferenceEvent(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BegingetFieldsForReferenceEvent(string listUrl, string list, string contentType, System.AsyncCallback callback, object asyncState)
        {
            getFieldsForReferenceEventRequest inValue = new getFieldsForReferenceEventRequest();
            inValue.Body = new SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getFieldsForReferenceEventRequestBody();
            inValue.Body.listUrl = listUrl;
            inValue.Body.list = list;
            inValue.Body.contentType = contentType;
            return ((SilverlightServiceSoap)(this)).BegingetFieldsForReferenceEvent(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getFieldsForReferenceEventResponse SilverlightServiceSoap.EndgetFieldsForReferenceEvent(System.IAsyncResult result)
        {
            return base.Channel.EndgetFieldsForReferenceEvent(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndgetFieldsForReferenceEvent(System.IAsyncResult result)
        {
            getFieldsForReferenceEventResponse retVal = ((SilverlightServiceSoap)(this)).EndgetFieldsForReferenceEvent(result); 
            return retVal.Body.getFieldsForReferenceEventResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult SilverlightServiceSoap.BegingetSharepointSites(getSharepointSitesRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetSharepointSites(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BegingetSharepointSites(string siteUrl, System.AsyncCallback callback, object asyncState)
        {
            getSharepointSitesRequest inValue = new getSharepointSitesRequest();
            inValue.Body = new SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getSharepointSitesRequestBody();
            inValue.Body.siteUrl = siteUrl;
            return ((SilverlightServiceSoap)(this)).BegingetSharepointSites(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getSharepointSitesResponse SilverlightServiceSoap.EndgetSharepointSites(System.IAsyncResult result)
        {
            return base.Channel.EndgetSharepointSites(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndgetSharepointSites(System.IAsyncResult result)
        {
            getSharepointSitesResponse retVal = ((SilverlightServiceSoap)(this)).EndgetSharepointSites(result); 
            return retVal.Body.getSharepointSitesResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult SilverlightServiceSoap.BegingetSharepointLibrariesPerSites(getSharepointLibrariesPerSitesRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetSharepointLibrariesPerSites(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BegingetSharepointLibrariesPerSites(string siteUrl, System.AsyncCallback callback, object asyncState)
        {
            getSharepointLibrariesPerSitesRequest inValue = new getSharepointLibrariesPerSitesRequest();
            inValue.Body = new SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getSharepointLibrariesPerSitesRequestBody();
            inValue.Body.siteUrl = siteUrl;
            return ((SilverlightServiceSoap)(this)).BegingetSharepointLibrariesPerSites(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getSharepointLibrariesPerSitesResponse SilverlightServiceSoap.EndgetSharepointLibrariesPerSites(System.IAsyncResult result)
        {
            return base.Channel.EndgetSharepointLibrariesPerSites(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndgetSharepointLibrariesPerSites(System.IAsyncResult result)
        {
            getSharepointLibrariesPerSitesResponse retVal = ((SilverlightServiceSoap)(this)).EndgetSharepointLibrariesPerSites(result); 
            return retVal.Body.getSharepointLibrariesPerSitesResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult SilverlightServiceSoap.BegingetSharepointListsPerSites(getSharepointListsPerSitesRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetSharepointListsPerSites(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BegingetSharepointListsPerSites(string siteUrl, System.AsyncCallback callback, object asyncState)
        {
            getSharepointListsPerSitesRequest inValue = new getSharepointListsPerSitesRequest();
            inValue.Body = new SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getSharepointListsPerSitesRequestBody();
            inValue.Body.siteUrl = siteUrl;
            return ((SilverlightServiceSoap)(this)).BegingetSharepointListsPerSites(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getSharepointListsPerSitesResponse SilverlightServiceSoap.EndgetSharepointListsPerSites(System.IAsyncResult result)
        {
            return base.Channel.EndgetSharepointListsPerSites(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndgetSharepointListsPerSites(System.IAsyncResult result)
        {
            getSharepointListsPerSitesResponse retVal = ((SilverlightServiceSoap)(this)).EndgetSharepointListsPerSites(result); 
            return retVal.Body.getSharepointListsPerSitesResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult SilverlightServiceSoap.BegingetSharepointContentTypeInList(getSharepointContentTypeInListRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetSharepointContentTypeInList(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BegingetSharepointContentTypeInList(string SiteUrl, string ListId, System.AsyncCallback callback, object asyncState)
        {
            getSharepointContentTypeInListRequest inValue = new getSharepointContentTypeInListRequest();
            inValue.Body = new SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getSharepointContentTypeInListRequestBody();
            inValue.Body.SiteUrl = SiteUrl;
            inValue.Body.ListId = ListId;
            return ((SilverlightServiceSoap)(this)).BegingetSharepointContentTypeInList(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getSharepointContentTypeInListResponse SilverlightServiceSoap.EndgetSharepointContentTypeInList(System.IAsyncResult result)
        {
            return base.Channel.EndgetSharepointContentTypeInList(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndgetSharepointContentTypeInList(System.IAsyncResult result)
        {
            getSharepointContentTypeInListResponse retVal = ((SilverlightServiceSoap)(this)).EndgetSharepointContentTypeInList(result); 
            return retVal.Body.getSharepointContentTypeInListResult;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult SilverlightServiceSoap.BegingetSharepointContentTypeFieldsInList(getSharepointContentTypeFieldsInListRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetSharepointContentTypeFieldsInList(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BegingetSharepointContentTypeFieldsInList(string siteUrl, string listId, string contentType, System.AsyncCallback callback, object asyncState)
        {
            getSharepointContentTypeFieldsInListRequest inValue = new getSharepointContentTypeFieldsInListRequest();
            inValue.Body = new SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getSharepointContentTypeFieldsInListRequestBody();
            inValue.Body.siteUrl = siteUrl;
            inValue.Body.listId = listId;
            inValue.Body.contentType = contentType;
            return ((SilverlightServiceSoap)(this)).BegingetSharepointContentTypeFieldsInList(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getSharepointContentTypeFieldsInListResponse SilverlightServiceSoap.EndgetSharepointContentTypeFieldsInList(System.IAsyncResult result)
        {
            return base.Channel.EndgetSharepointContentTypeFieldsInList(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndgetSharepointContentTypeFieldsInList(System.IAsyncResult result)
        {
            getSharepointContentTypeFieldsInListResponse retVal = ((SilverlightServiceSoap)(this)).EndgetSharepointContentTypeFieldsInList(result); 
            return retVal.Body.getSharepointContentTypeFieldsInListResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult SilverlightServiceSoap.BegingetDocumentMetaData(getDocumentMetaDataRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetDocumentMetaData(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BegingetDocumentMetaData(string siteUrl, string listName, System.AsyncCallback callback, object asyncState)
        {
            getDocumentMetaDataRequest inValue = new getDocumentMetaDataRequest();
            inValue.Body = new SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getDocumentMetaDataRequestBody();
            inValue.Body.siteUrl = siteUrl;
            inValue.Body.listName = listName;
            return ((SilverlightServiceSoap)(this)).BegingetDocumentMetaData(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getDocumentMetaDataResponse SilverlightServiceSoap.EndgetDocumentMetaData(System.IAsyncResult result)
        {
            return base.Channel.EndgetDocumentMetaData(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndgetDocumentMetaData(System.IAsyncResult result)
        {
            getDocumentMetaDataResponse retVal = ((SilverlightServiceSoap)(this)).EndgetDocumentMetaData(result); 
            return retVal.Body.getDocumentMetaDataResult;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult SilverlightServiceSoap.BegingetSharePointRecordHolds(getSharePointRecordHoldsRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetSharePointRecordHolds(request, callback, asyncState);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BegingetSharePointRecordHolds(string recordCenterUrl, System.AsyncCallback callback, object asyncState)
        {
            getSharePointRecordHoldsRequest inValue = new getSharePointRecordHoldsRequest();
            inValue.Body = new SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getSharePointRecordHoldsRequestBody();
            inValue.Body.recordCenterUrl = recordCenterUrl;
            return ((SilverlightServiceSoap)(this)).BegingetSharePointRecordHolds(inValue, callback, asyncState);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getSharePointRecordHoldsResponse SilverlightServiceSoap.EndgetSharePointRecordHolds(System.IAsyncResult result)
        {
            return base.Channel.EndgetSharePointRecordHolds(result);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndgetSharePointRecordHolds(System.IAsyncResult result)
        {
            getSharePointRecordHoldsResponse retVal = ((SilverlightServiceSoap)(this)).EndgetSharePointRecordHolds(result);
            return retVal.Body.getSharePointRecordHoldsResult;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult SilverlightServiceSoap.BegingetIPCProcesses(getIPCProcessesRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetIPCProcesses(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BegingetIPCProcesses(string siteUrl, System.AsyncCallback callback, object asyncState)
        {
            getIPCProcessesRequest inValue = new getIPCProcessesRequest();
            inValue.Body = new SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getIPCProcessesRequestBody();
            inValue.Body.siteUrl = siteUrl;
            return ((SilverlightServiceSoap)(this)).BegingetIPCProcesses(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getIPCProcessesResponse SilverlightServiceSoap.EndgetIPCProcesses(System.IAsyncResult result)
        {
            return base.Channel.EndgetIPCProcesses(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndgetIPCProcesses(System.IAsyncResult result)
        {
            getIPCProcessesResponse retVal = ((SilverlightServiceSoap)(this)).EndgetIPCProcesses(result); 
            return retVal.Body.getIPCProcessesResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult SilverlightServiceSoap.BegingetIPCProcessFields(getIPCProcessFieldsRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetIPCProcessFields(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BegingetIPCProcessFields(int processSetId, string siteUrl, System.AsyncCallback callback, object asyncState)
        {
            getIPCProcessFieldsRequest inValue = new getIPCProcessFieldsRequest();
            inValue.Body = new SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getIPCProcessFieldsRequestBody();
            inValue.Body.processSetId = processSetId;
            inValue.Body.siteUrl = siteUrl;
            return ((SilverlightServiceSoap)(this)).BegingetIPCProcessFields(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getIPCProcessFieldsResponse SilverlightServiceSoap.EndgetIPCProcessFields(System.IAsyncResult result)
        {
            return base.Channel.EndgetIPCProcessFields(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndgetIPCProcessFields(System.IAsyncResult result)
        {
            getIPCProcessFieldsResponse retVal = ((SilverlightServiceSoap)(this)).EndgetIPCProcessFields(result); 
            return retVal.Body.getIPCProcessFieldsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult SilverlightServiceSoap.BegingetListNameById(getListNameByIdRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetListNameById(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BegingetListNameById(string siteUrl, string listId, System.AsyncCallback callback, object asyncState)
        {
            getListNameByIdRequest inValue = new getListNameByIdRequest();
            inValue.Body = new SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getListNameByIdRequestBody();
            inValue.Body.siteUrl = siteUrl;
            inValue.Body.listId = listId;
            return ((SilverlightServiceSoap)(this)).BegingetListNameById(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getListNameByIdResponse SilverlightServiceSoap.EndgetListNameById(System.IAsyncResult result)
        {
            return base.Channel.EndgetListNameById(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndgetListNameById(System.IAsyncResult result)
        {
            getListNameByIdResponse retVal = ((SilverlightServiceSoap)(this)).EndgetListNameById(result); 
            return retVal.Body.getListNameByIdResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult SilverlightServiceSoap.BegingetInfoPathMappingFields(getInfoPathMappingFieldsRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetInfoPathMappingFields(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BegingetInfoPathMappingFields(string siteUrl, string listId, string formContentType, System.AsyncCallback callback, object asyncState)
        {
            getInfoPathMappingFieldsRequest inValue = new getInfoPathMappingFieldsRequest();
            inValue.Body = new SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getInfoPathMappingFieldsRequestBody();
            inValue.Body.siteUrl = siteUrl;
            inValue.Body.listId = listId;
            inValue.Body.formContentType = formContentType;
            return ((SilverlightServiceSoap)(this)).BegingetInfoPathMappingFields(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getInfoPathMappingFieldsResponse SilverlightServiceSoap.EndgetInfoPathMappingFields(System.IAsyncResult result)
        {
            return base.Channel.EndgetInfoPathMappingFields(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndgetInfoPathMappingFields(System.IAsyncResult result)
        {
            getInfoPathMappingFieldsResponse retVal = ((SilverlightServiceSoap)(this)).EndgetInfoPathMappingFields(result); 
            return retVal.Body.getInfoPathMappingFieldsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult SilverlightServiceSoap.BegingetInfoPathMappingFieldsByLocation(getInfoPathMappingFieldsByLocationRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetInfoPathMappingFieldsByLocation(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BegingetInfoPathMappingFieldsByLocation(string siteUrl, string xsnLocation, System.AsyncCallback callback, object asyncState)
        {
            getInfoPathMappingFieldsByLocationRequest inValue = new getInfoPathMappingFieldsByLocationRequest();
            inValue.Body = new SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getInfoPathMappingFieldsByLocationRequestBody();
            inValue.Body.siteUrl = siteUrl;
            inValue.Body.xsnLocation = xsnLocation;
            return ((SilverlightServiceSoap)(this)).BegingetInfoPathMappingFieldsByLocation(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getInfoPathMappingFieldsByLocationResponse SilverlightServiceSoap.EndgetInfoPathMappingFieldsByLocation(System.IAsyncResult result)
        {
            return base.Channel.EndgetInfoPathMappingFieldsByLocation(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndgetInfoPathMappingFieldsByLocation(System.IAsyncResult result)
        {
            getInfoPathMappingFieldsByLocationResponse retVal = ((SilverlightServiceSoap)(this)).EndgetInfoPathMappingFieldsByLocation(result); 
            return retVal.Body.getInfoPathMappingFieldsByLocationResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult SilverlightServiceSoap.BegingetInfoPathViewsAndFields(getInfoPathViewsAndFieldsRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetInfoPathViewsAndFields(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BegingetInfoPathViewsAndFields(string siteUrl, string listId, string formContentType, System.AsyncCallback callback, object asyncState)
        {
            getInfoPathViewsAndFieldsRequest inValue = new getInfoPathViewsAndFieldsRequest();
            inValue.Body = new SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getInfoPathViewsAndFieldsRequestBody();
            inValue.Body.siteUrl = siteUrl;
            inValue.Body.listId = listId;
            inValue.Body.formContentType = formContentType;
            return ((SilverlightServiceSoap)(this)).BegingetInfoPathViewsAndFields(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getInfoPathViewsAndFieldsResponse SilverlightServiceSoap.EndgetInfoPathViewsAndFields(System.IAsyncResult result)
        {
            return base.Channel.EndgetInfoPathViewsAndFields(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndgetInfoPathViewsAndFields(System.IAsyncResult result)
        {
            getInfoPathViewsAndFieldsResponse retVal = ((SilverlightServiceSoap)(this)).EndgetInfoPathViewsAndFields(result); 
            return retVal.Body.getInfoPathViewsAndFieldsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult SilverlightServiceSoap.BegingetInfoPathViewsAndFieldsFromLocation(getInfoPathViewsAndFieldsFromLocationRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetInfoPathViewsAndFieldsFromLocation(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BegingetInfoPathViewsAndFieldsFromLocation(string rootSiteUrl, string xsnLocation, System.AsyncCallback callback, object asyncState)
        {
            getInfoPathViewsAndFieldsFromLocationRequest inValue = new getInfoPathViewsAndFieldsFromLocationRequest();
            inValue.Body = new SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getInfoPathViewsAndFieldsFromLocationRequestBody();
            inValue.Body.rootSiteUrl = rootSiteUrl;
            inValue.Body.xsnLocation = xsnLocation;
            return ((SilverlightServiceSoap)(this)).BegingetInfoPathViewsAndFieldsFromLocation(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getInfoPathViewsAndFieldsFromLocationResponse SilverlightServiceSoap.EndgetInfoPathViewsAndFieldsFromLocation(System.IAsyncResult result)
        {
            return base.Channel.EndgetInfoPathViewsAndFieldsFromLocation(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndgetInfoPathViewsAndFieldsFromLocation(System.IAsyncResult result)
        {
            getInfoPathViewsAndFieldsFromLocationResponse retVal = ((SilverlightServiceSoap)(this)).EndgetInfoPathViewsAndFieldsFromLocation(result); 
            return retVal.Body.getInfoPathViewsAndFieldsFromLocationResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult SilverlightServiceSoap.BegingetSPFieldDisplayNameByInternalName(getSPFieldDisplayNameByInternalNameRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetSPFieldDisplayNameByInternalName(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BegingetSPFieldDisplayNameByInternalName(string internalName, string siteUrl, string listId, System.AsyncCallback callback, object asyncState)
        {
            getSPFieldDisplayNameByInternalNameRequest inValue = new getSPFieldDisplayNameByInternalNameRequest();
            inValue.Body = new SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getSPFieldDisplayNameByInternalNameRequestBody();
            inValue.Body.internalName = internalName;
            inValue.Body.siteUrl = siteUrl;
            inValue.Body.listId = listId;
            return ((SilverlightServiceSoap)(this)).BegingetSPFieldDisplayNameByInternalName(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getSPFieldDisplayNameByInternalNameResponse SilverlightServiceSoap.EndgetSPFieldDisplayNameByInternalName(System.IAsyncResult result)
        {
            return base.Channel.EndgetSPFieldDisplayNameByInternalName(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndgetSPFieldDisplayNameByInternalName(System.IAsyncResult result)
        {
            getSPFieldDisplayNameByInternalNameResponse retVal = ((SilverlightServiceSoap)(this)).EndgetSPFieldDisplayNameByInternalName(result); 
            return retVal.Body.getSPFieldDisplayNameByInternalNameResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult SilverlightServiceSoap.BegingetDocumentLibraryHtmlFiles(getDocumentLibraryHtmlFilesRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetDocumentLibraryHtmlFiles(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BegingetDocumentLibraryHtmlFiles(string siteUrl, string libraryName, string parentFolder, System.AsyncCallback callback, object asyncState)
        {
            getDocumentLibraryHtmlFilesRequest inValue = new getDocumentLibraryHtmlFilesRequest();
            inValue.Body = new SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getDocumentLibraryHtmlFilesRequestBody();
            inValue.Body.siteUrl = siteUrl;
            inValue.Body.libraryName = libraryName;
            inValue.Body.parentFolder = parentFolder;
            return ((SilverlightServiceSoap)(this)).BegingetDocumentLibraryHtmlFiles(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getDocumentLibraryHtmlFilesResponse SilverlightServiceSoap.EndgetDocumentLibraryHtmlFiles(System.IAsyncResult result)
        {
            return base.Channel.EndgetDocumentLibraryHtmlFiles(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndgetDocumentLibraryHtmlFiles(System.IAsyncResult result)
        {
            getDocumentLibraryHtmlFilesResponse retVal = ((SilverlightServiceSoap)(this)).EndgetDocumentLibraryHtmlFiles(result); 
            return retVal.Body.getDocumentLibraryHtmlFilesResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult SilverlightServiceSoap.BegingetDocumentLibraryItemHTMLContent(getDocumentLibraryItemHTMLContentRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetDocumentLibraryItemHTMLContent(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BegingetDocumentLibraryItemHTMLContent(string itemUrl, System.AsyncCallback callback, object asyncState)
        {
            getDocumentLibraryItemHTMLContentRequest inValue = new getDocumentLibraryItemHTMLContentRequest();
            inValue.Body = new SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getDocumentLibraryItemHTMLContentRequestBody();
            inValue.Body.itemUrl = itemUrl;
            return ((SilverlightServiceSoap)(this)).BegingetDocumentLibraryItemHTMLContent(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getDocumentLibraryItemHTMLContentResponse SilverlightServiceSoap.EndgetDocumentLibraryItemHTMLContent(System.IAsyncResult result)
        {
            return base.Channel.EndgetDocumentLibraryItemHTMLContent(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndgetDocumentLibraryItemHTMLContent(System.IAsyncResult result)
        {
            getDocumentLibraryItemHTMLContentResponse retVal = ((SilverlightServiceSoap)(this)).EndgetDocumentLibraryItemHTMLContent(result); 
            return retVal.Body.getDocumentLibraryItemHTMLContentResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult SilverlightServiceSoap.BegingetProcessRightsFromServer(getProcessRightsFromServerRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetProcessRightsFromServer(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BegingetProcessRightsFromServer(string siteUrl, string processName, string hostServerConnectionString, string currentUserLoginName, System.AsyncCallback callback, object asyncState)
        {
            getProcessRightsFromServerRequest inValue = new getProcessRightsFromServerRequest();
            inValue.Body = new SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getProcessRightsFromServerRequestBody();
            inValue.Body.siteUrl = siteUrl;
            inValue.Body.processName = processName;
            inValue.Body.hostServerConnectionString = hostServerConnectionString;
            inValue.Body.currentUserLoginName = currentUserLoginName;
            return ((SilverlightServiceSoap)(this)).BegingetProcessRightsFromServer(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getProcessRightsFromServerResponse SilverlightServiceSoap.EndgetProcessRightsFromServer(System.IAsyncResult result)
        {
            return base.Channel.EndgetProcessRightsFromServer(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndgetProcessRightsFromServer(System.IAsyncResult result)
        {
            getProcessRightsFromServerResponse retVal = ((SilverlightServiceSoap)(this)).EndgetProcessRightsFromServer(result); 
            return retVal.Body.getProcessRightsFromServerResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult SilverlightServiceSoap.BegingetSharePointVersion(getSharePointVersionRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetSharePointVersion(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BegingetSharePointVersion(System.AsyncCallback callback, object asyncState)
        {
            getSharePointVersionRequest inValue = new getSharePointVersionRequest();
            inValue.Body = new SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getSharePointVersionRequestBody();
            return ((SilverlightServiceSoap)(this)).BegingetSharePointVersion(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getSharePointVersionResponse SilverlightServiceSoap.EndgetSharePointVersion(System.IAsyncResult result)
        {
            return base.Channel.EndgetSharePointVersion(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndgetSharePointVersion(System.IAsyncResult result)
        {
            getSharePointVersionResponse retVal = ((SilverlightServiceSoap)(this)).EndgetSharePointVersion(result); 
            return retVal.Body.getSharePointVersionResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult SilverlightServiceSoap.BegingetSharepointContentTypesForDocSets(getSharepointContentTypesForDocSetsRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetSharepointContentTypesForDocSets(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BegingetSharepointContentTypesForDocSets(string SiteUrl, string ListName, System.AsyncCallback callback, object asyncState)
        {
            getSharepointContentTypesForDocSetsRequest inValue = new getSharepointContentTypesForDocSetsRequest();
            inValue.Body = new SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getSharepointContentTypesForDocSetsRequestBody();
            inValue.Body.SiteUrl = SiteUrl;
            inValue.Body.ListName = ListName;
            return ((SilverlightServiceSoap)(this)).BegingetSharepointContentTypesForDocSets(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getSharepointContentTypesForDocSetsResponse SilverlightServiceSoap.EndgetSharepointContentTypesForDocSets(System.IAsyncResult result)
        {
            return base.Channel.EndgetSharepointContentTypesForDocSets(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndgetSharepointContentTypesForDocSets(System.IAsyncResult result)
        {
            getSharepointContentTypesForDocSetsResponse retVal = ((SilverlightServiceSoap)(this)).EndgetSharepointContentTypesForDocSets(result); 
            return retVal.Body.getSharepointContentTypesForDocSetsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult SilverlightServiceSoap.BegingetSharepointLibrariesPerSitesExcludingDocSets(getSharepointLibrariesPerSitesExcludingDocSetsRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetSharepointLibrariesPerSitesExcludingDocSets(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BegingetSharepointLibrariesPerSitesExcludingDocSets(string SiteUrl, System.AsyncCallback callback, object asyncState)
        {
            getSharepointLibrariesPerSitesExcludingDocSetsRequest inValue = new getSharepointLibrariesPerSitesExcludingDocSetsRequest();
            inValue.Body = new SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getSharepointLibrariesPerSitesExcludingDocSetsRequestBody();
            inValue.Body.SiteUrl = SiteUrl;
            return ((SilverlightServiceSoap)(this)).BegingetSharepointLibrariesPerSitesExcludingDocSets(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getSharepointLibrariesPerSitesExcludingDocSetsResponse SilverlightServiceSoap.EndgetSharepointLibrariesPerSitesExcludingDocSets(System.IAsyncResult result)
        {
            return base.Channel.EndgetSharepointLibrariesPerSitesExcludingDocSets(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndgetSharepointLibrariesPerSitesExcludingDocSets(System.IAsyncResult result)
        {
            getSharepointLibrariesPerSitesExcludingDocSetsResponse retVal = ((SilverlightServiceSoap)(this)).EndgetSharepointLibrariesPerSitesExcludingDocSets(result); 
            return retVal.Body.getSharepointLibrariesPerSitesExcludingDocSetsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult SilverlightServiceSoap.BegingetFolders(getFoldersRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetFolders(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BegingetFolders(string siteUrl, string listName, string folderPath, bool excludeDocSets, System.AsyncCallback callback, object asyncState)
        {
            getFoldersRequest inValue = new getFoldersRequest();
            inValue.Body = new SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getFoldersRequestBody();
            inValue.Body.siteUrl = siteUrl;
            inValue.Body.listName = listName;
            inValue.Body.folderPath = folderPath;
            inValue.Body.excludeDocSets = excludeDocSets;
            return ((SilverlightServiceSoap)(this)).BegingetFolders(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getFoldersResponse SilverlightServiceSoap.EndgetFolders(System.IAsyncResult result)
        {
            return base.Channel.EndgetFolders(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndgetFolders(System.IAsyncResult result)
        {
            getFoldersResponse retVal = ((SilverlightServiceSoap)(this)).EndgetFolders(result); 
            return retVal.Body.getFoldersResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult SilverlightServiceSoap.BegingetDocumentConversionTypes(getDocumentConversionTypesRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetDocumentConversionTypes(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BegingetDocumentConversionTypes(System.AsyncCallback callback, object asyncState)
        {
            getDocumentConversionTypesRequest inValue = new getDocumentConversionTypesRequest();
            inValue.Body = new SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getDocumentConversionTypesRequestBody();
            return ((SilverlightServiceSoap)(this)).BegingetDocumentConversionTypes(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getDocumentConversionTypesResponse SilverlightServiceSoap.EndgetDocumentConversionTypes(System.IAsyncResult result)
        {
            return base.Channel.EndgetDocumentConversionTypes(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndgetDocumentConversionTypes(System.IAsyncResult result)
        {
            getDocumentConversionTypesResponse retVal = ((SilverlightServiceSoap)(this)).EndgetDocumentConversionTypes(result); 
            return retVal.Body.getDocumentConversionTypesResult;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult SilverlightServiceSoap.BegingetWebTemplates(getWebTemplatesRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetWebTemplates(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BegingetWebTemplates(string siteUrl, System.AsyncCallback callback, object asyncState)
        {
            getWebTemplatesRequest inValue = new getWebTemplatesRequest();
            inValue.Body = new SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getWebTemplatesRequestBody();
            inValue.Body.siteUrl = siteUrl;
            return ((SilverlightServiceSoap)(this)).BegingetWebTemplates(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getWebTemplatesResponse SilverlightServiceSoap.EndgetWebTemplates(System.IAsyncResult result)
        {
            return base.Channel.EndgetWebTemplates(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndgetWebTemplates(System.IAsyncResult result)
        {
            getWebTemplatesResponse retVal = ((SilverlightServiceSoap)(this)).EndgetWebTemplates(result); 
            return retVal.Body.getWebTemplatesResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult SilverlightServiceSoap.BegingetListTemplates(getListTemplatesRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetListTemplates(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BegingetListTemplates(string siteUrl, System.AsyncCallback callback, object asyncState)
        {
            getListTemplatesRequest inValue = new getListTemplatesRequest();
            inValue.Body = new SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getListTemplatesRequestBody();
            inValue.Body.siteUrl = siteUrl;
            return ((SilverlightServiceSoap)(this)).BegingetListTemplates(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getListTemplatesResponse SilverlightServiceSoap.EndgetListTemplates(System.IAsyncResult result)
        {
            return base.Channel.EndgetListTemplates(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndgetListTemplates(System.IAsyncResult result)
        {
            getListTemplatesResponse retVal = ((SilverlightServiceSoap)(this)).EndgetListTemplates(result); 
            return retVal.Body.getListTemplatesResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult SilverlightServiceSoap.BegingetViewsFromInfoPathLocation(getViewsFromInfoPathLocationRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetViewsFromInfoPathLocation(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BegingetViewsFromInfoPathLocation(string siteUrl, string formLibraryTitle, string xsnFileName, System.AsyncCallback callback, object asyncState)
        {
            getViewsFromInfoPathLocationRequest inValue = new getViewsFromInfoPathLocationRequest();
            inValue.Body = new SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getViewsFromInfoPathLocationRequestBody();
            inValue.Body.siteUrl = siteUrl;
            inValue.Body.formLibraryTitle = formLibraryTitle;
            inValue.Body.xsnFileName = xsnFileName;
            return ((SilverlightServiceSoap)(this)).BegingetViewsFromInfoPathLocation(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getViewsFromInfoPathLocationResponse SilverlightServiceSoap.EndgetViewsFromInfoPathLocation(System.IAsyncResult result)
        {
            return base.Channel.EndgetViewsFromInfoPathLocation(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndgetViewsFromInfoPathLocation(System.IAsyncResult result)
        {
            getViewsFromInfoPathLocationResponse retVal = ((SilverlightServiceSoap)(this)).EndgetViewsFromInfoPathLocation(result); 
            return retVal.Body.getViewsFromInfoPathLocationResult;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult SilverlightServiceSoap.BegingetInfoPathForms(getInfoPathFormsRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetInfoPathForms(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BegingetInfoPathForms(string siteUrl, string listGuid, System.AsyncCallback callback, object asyncState)
        {
            getInfoPathFormsRequest inValue = new getInfoPathFormsRequest();
            inValue.Body = new SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getInfoPathFormsRequestBody();
            inValue.Body.siteUrl = siteUrl;
            inValue.Body.listGuid = listGuid;
            return ((SilverlightServiceSoap)(this)).BegingetInfoPathForms(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getInfoPathFormsResponse SilverlightServiceSoap.EndgetInfoPathForms(System.IAsyncResult result)
        {
            return base.Channel.EndgetInfoPathForms(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndgetInfoPathForms(System.IAsyncResult result)
        {
            getInfoPathFormsResponse retVal = ((SilverlightServiceSoap)(this)).EndgetInfoPathForms(result); 
            return retVal.Body.getInfoPathFormsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult SilverlightServiceSoap.BegingetSharePointSiteAndRecordCentresEnvironmentFields(getSharePointSiteAndRecordCentresEnvironmentFieldsRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetSharePointSiteAndRecordCentresEnvironmentFields(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BegingetSharePointSiteAndRecordCentresEnvironmentFields(string CurrentEnvironment, string ConnectionString, System.AsyncCallback callback, object asyncState)
        {
            getSharePointSiteAndRecordCentresEnvironmentFieldsRequest inValue = new getSharePointSiteAndRecordCentresEnvironmentFieldsRequest();
            inValue.Body = new SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getSharePointSiteAndRecordCentresEnvironmentFieldsRequestBody();
            inValue.Body.CurrentEnvironment = CurrentEnvironment;
            inValue.Body.ConnectionString = ConnectionString;
            return ((SilverlightServiceSoap)(this)).BegingetSharePointSiteAndRecordCentresEnvironmentFields(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getSharePointSiteAndRecordCentresEnvironmentFieldsResponse SilverlightServiceSoap.EndgetSharePointSiteAndRecordCentresEnvironmentFields(System.IAsyncResult result)
        {
            return base.Channel.EndgetSharePointSiteAndRecordCentresEnvironmentFields(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndgetSharePointSiteAndRecordCentresEnvironmentFields(System.IAsyncResult result)
        {
            getSharePointSiteAndRecordCentresEnvironmentFieldsResponse retVal = ((SilverlightServiceSoap)(this)).EndgetSharePointSiteAndRecordCentresEnvironmentFields(result); 
            return retVal.Body.getSharePointSiteAndRecordCentresEnvironmentFieldsResult;
        }

        public void getSharepointSiteListAsync(string inputData, string listType)
        {
            this.getSharepointSiteListAsync(inputData, listType, null);
        }

        public void getSharepointSiteListAsync(string inputData, string listType, object userState)
        {
            if ((this.onBegingetSharepointSiteListDelegate == null))
            {
                this.onBegingetSharepointSiteListDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate(this.OnBegingetSharepointSiteList);
            }
            if ((this.onEndgetSharepointSiteListDelegate == null))
            {
                this.onEndgetSharepointSiteListDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate(this.OnEndgetSharepointSiteList);
            }
            if ((this.ongetSharepointSiteListCompletedDelegate == null))
            {
                this.ongetSharepointSiteListCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetSharepointSiteListCompleted);
            }
            base.InvokeAsync(this.onBegingetSharepointSiteListDelegate, new object[] {
                        inputData,
                        listType}, this.onEndgetSharepointSiteListDelegate, this.ongetSharepointSiteListCompletedDelegate, userState);
        }

        private System.IAsyncResult OnBegingetSharepointSiteList(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            string inputData = ((string)(inValues[0]));
            string listType = ((string)(inValues[1]));

            return this.BegingetSharepointSiteList(inputData, listType, callback, asyncState);
        }

        private object[] OnEndgetSharepointSiteList(System.IAsyncResult result)
        {
            string retVal = this.EndgetSharepointSiteList(result);

            return new object[] {
                        retVal};
        }

        private void OngetSharepointSiteListCompleted(object state)
        {
            if ((this.getSharepointSiteListCompleted != null))
            {
                System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.getSharepointSiteListCompleted(this, new getSharepointSiteListCompletedEventArgs(((object[])(e.Results)), e.Error, e.Cancelled, e.UserState));
            }
        }

        public void getSharepointListAsync(string inputData)
        {
            this.getSharepointListAsync(inputData, null);
        }

        public void getSharepointListAsync(string inputData, object userState)
        {
            if ((this.onBegingetSharepointListDelegate == null))
            {
                this.onBegingetSharepointListDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate(this.OnBegingetSharepointList);
            }
            if ((this.onEndgetSharepointListDelegate == null))
            {
                this.onEndgetSharepointListDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate(this.OnEndgetSharepointList);
            }
            if ((this.ongetSharepointListCompletedDelegate == null))
            {
                this.ongetSharepointListCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetSharepointListCompleted);
            }
            base.InvokeAsync(this.onBegingetSharepointListDelegate, new object[] {
                        inputData}, this.onEndgetSharepointListDelegate, this.ongetSharepointListCompletedDelegate, userState);
        }

        private System.IAsyncResult OnBegingetSharepointList(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            string inputData = ((string)(inValues[0]));
            return this.BegingetSharepointList(inputData, callback, asyncState);
        }

        private object[] OnEndgetSharepointList(System.IAsyncResult result)
        {
            string retVal = this.EndgetSharepointList(result);

            return new object[] {
                        retVal};
        }

        private void OngetSharepointListCompleted(object state)
        {
            if ((this.getSharepointListCompleted != null))
            {
                System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.getSharepointListCompleted(this, new getSharepointListCompletedEventArgs(((object[])(e.Results)), e.Error, e.Cancelled, e.UserState));
            }
        }

        public void getSharepointContentTypeAsync(string listUrl, string list)
        {
            this.getSharepointContentTypeAsync(listUrl, list, null);
        }

        public void getSharepointContentTypeAsync(string listUrl, string list, object userState)
        {
            if ((this.onBegingetSharepointContentTypeDelegate == null))
            {
                this.onBegingetSharepointContentTypeDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate(this.OnBegingetSharepointContentType);
            }
            if ((this.onEndgetSharepointContentTypeDelegate == null))
            {
                this.onEndgetSharepointContentTypeDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate(this.OnEndgetSharepointContentType);
            }
            if ((this.ongetSharepointContentTypeCompletedDelegate == null))
            {
                this.ongetSharepointContentTypeCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetSharepointContentTypeCompleted);
            }
            base.InvokeAsync(this.onBegingetSharepointContentTypeDelegate, new object[] {
                        listUrl,
                        list}, this.onEndgetSharepointContentTypeDelegate, this.ongetSharepointContentTypeCompletedDelegate, userState);
        }

        private System.IAsyncResult OnBegingetSharepointContentType(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            string listUrl = ((string)(inValues[0]));
            string list = ((string)(inValues[1]));

            return this.BegingetSharepointContentType(listUrl, list, callback, asyncState);
        }

        private object[] OnEndgetSharepointContentType(System.IAsyncResult result)
        {
            string retVal = this.EndgetSharepointContentType(result);

            return new object[] {
                        retVal};
        }

        private void OngetSharepointContentTypeCompleted(object state)
        {
            if ((this.getSharepointContentTypeCompleted != null))
            {
                System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.getSharepointContentTypeCompleted(this, new getSharepointContentTypeCompletedEventArgs(((object[])(e.Results)), e.Error, e.Cancelled, e.UserState));
            }
        }

        public void getSharepointContentTypeFieldsAsync(string listUrl, string list, string contentType)
        {
            this.getSharepointContentTypeFieldsAsync(listUrl, list, contentType, null);
        }

        public void getSharepointContentTypeFieldsAsync(string listUrl, string list, string contentType, object userState)
        {
            if ((this.onBegingetSharepointContentTypeFieldsDelegate == null))
            {
                this.onBegingetSharepointContentTypeFieldsDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate(this.OnBegingetSharepointContentTypeFields);
            }
            if ((this.onEndgetSharepointContentTypeFieldsDelegate == null))
            {
                this.onEndgetSharepointContentTypeFieldsDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate(this.OnEndgetSharepointContentTypeFields);
            }
            if ((this.ongetSharepointContentTypeFieldsCompletedDelegate == null))
            {
                this.ongetSharepointContentTypeFieldsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetSharepointContentTypeFieldsCompleted);
            }
            base.InvokeAsync(this.onBegingetSharepointContentTypeFieldsDelegate, new object[] {
                        listUrl,
                        list,
                        contentType}, this.onEndgetSharepointContentTypeFieldsDelegate, this.ongetSharepointContentTypeFieldsCompletedDelegate, userState);
        }

        private System.IAsyncResult OnBegingetSharepointContentTypeFields(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            string listUrl = ((string)(inValues[0]));
            string list = ((string)(inValues[1]));
            string contentType = ((string)(inValues[2]));
            return this.BegingetSharepointContentTypeFields(listUrl, list, contentType, callback, asyncState);
        }

        private object[] OnEndgetSharepointContentTypeFields(System.IAsyncResult result)
        {
            string retVal = this.EndgetSharepointContentTypeFields(result);
            return new object[] {
                        retVal};
        }

        private void OngetSharepointContentTypeFieldsCompleted(object state)
        {
            if ((this.getSharepointContentTypeFieldsCompleted != null))
            {
                System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.getSharepointContentTypeFieldsCompleted(this, new getSharepointContentTypeFieldsCompletedEventArgs(((object[])(e.Results)), e.Error, e.Cancelled, e.UserState));
            }
        }

        public void getFieldsForReferenceEventAsync(string listUrl, string list, string contentType)
        {
            this.getFieldsForReferenceEventAsync(listUrl, list, contentType, null);
        }

        public void getFieldsForReferenceEventAsync(string listUrl, string list, string contentType, object userState)
        {
            if ((this.onBegingetFieldsForReferenceEventDelegate == null))
            {
                this.onBegingetFieldsForReferenceEventDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate(this.OnBegingetFieldsForReferenceEvent);
            }
            if ((this.onEndgetFieldsForReferenceEventDelegate == null))
            {
                this.onEndgetFieldsForReferenceEventDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate(this.OnEndgetFieldsForReferenceEvent);
            }
            if ((this.ongetFieldsForReferenceEventCompletedDelegate == null))
            {
                this.ongetFieldsForReferenceEventCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetFieldsForReferenceEventCompleted);
            }
            base.InvokeAsync(this.onBegingetFieldsForReferenceEventDelegate, new object[] {
                        listUrl,
                        list,
                        contentType}, this.onEndgetFieldsForReferenceEventDelegate, this.ongetFieldsForReferenceEventCompletedDelegate, userState);
        }

        private System.IAsyncResult OnBegingetFieldsForReferenceEvent(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            string listUrl = ((string)(inValues[0]));
            string list = ((string)(inValues[1]));
            string contentType = ((string)(inValues[2]));
            return this.BegingetFieldsForReferenceEvent(listUrl, list, contentType, callback, asyncState);
        }

        private object[] OnEndgetFieldsForReferenceEvent(System.IAsyncResult result)
        {
            string retVal = this.EndgetFieldsForReferenceEvent(result);
            return new object[] {
                        retVal};
        }

        private void OngetFieldsForReferenceEventCompleted(object state)
        {
            if ((this.getFieldsForReferenceEventCompleted != null))
            {
                System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.getFieldsForReferenceEventCompleted(this, new getFieldsForReferenceEventCompletedEventArgs(((object[])(e.Results)), e.Error, e.Cancelled, e.UserState));
            }
        }

        public void getSharepointSitesAsync(string siteUrl)
        {
            this.getSharepointSitesAsync(siteUrl, null);
        }

        public void getSharepointSitesAsync(string siteUrl, object userState)
        {
            if ((this.onBegingetSharepointSitesDelegate == null))
            {
                this.onBegingetSharepointSitesDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate(this.OnBegingetSharepointSites);
            }
            if ((this.onEndgetSharepointSitesDelegate == null))
            {
                this.onEndgetSharepointSitesDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate(this.OnEndgetSharepointSites);
            }
            if ((this.ongetSharepointSitesCompletedDelegate == null))
            {
                this.ongetSharepointSitesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetSharepointSitesCompleted);
            }
            base.InvokeAsync(this.onBegingetSharepointSitesDelegate, new object[] {
                        siteUrl}, this.onEndgetSharepointSitesDelegate, this.ongetSharepointSitesCompletedDelegate, userState);
        }

        private System.IAsyncResult OnBegingetSharepointSites(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            string siteUrl = ((string)(inValues[0]));
            return this.BegingetSharepointSites(siteUrl, callback, asyncState);
        }

        private object[] OnEndgetSharepointSites(System.IAsyncResult result)
        {
            string retVal = this.EndgetSharepointSites(result);
            return new object[] {
                        retVal};
        }

        private void OngetSharepointSitesCompleted(object state)
        {
            if ((this.getSharepointSitesCompleted != null))
            {
                System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.getSharepointSitesCompleted(this, new getSharepointSitesCompletedEventArgs(((object[])(e.Results)), e.Error, e.Cancelled, e.UserState));
            }
        }

        public void getSharepointLibrariesPerSitesAsync(string siteUrl)
        {
            this.getSharepointLibrariesPerSitesAsync(siteUrl, null);
        }

        public void getSharepointLibrariesPerSitesAsync(string siteUrl, object userState)
        {
            if ((this.onBegingetSharepointLibrariesPerSitesDelegate == null))
            {
                this.onBegingetSharepointLibrariesPerSitesDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate(this.OnBegingetSharepointLibrariesPerSites);
            }
            if ((this.onEndgetSharepointLibrariesPerSitesDelegate == null))
            {
                this.onEndgetSharepointLibrariesPerSitesDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate(this.OnEndgetSharepointLibrariesPerSites);
            }
            if ((this.ongetSharepointLibrariesPerSitesCompletedDelegate == null))
            {
                this.ongetSharepointLibrariesPerSitesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetSharepointLibrariesPerSitesCompleted);
            }
            base.InvokeAsync(this.onBegingetSharepointLibrariesPerSitesDelegate, new object[] {
                        siteUrl}, this.onEndgetSharepointLibrariesPerSitesDelegate, this.ongetSharepointLibrariesPerSitesCompletedDelegate, userState);
        }

        private System.IAsyncResult OnBegingetSharepointLibrariesPerSites(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            string siteUrl = ((string)(inValues[0]));
            return this.BegingetSharepointLibrariesPerSites(siteUrl, callback, asyncState);
        }

        private object[] OnEndgetSharepointLibrariesPerSites(System.IAsyncResult result)
        {
            string retVal = this.EndgetSharepointLibrariesPerSites(result);
            return new object[] {
                        retVal};
        }

        private void OngetSharepointLibrariesPerSitesCompleted(object state)
        {
            if ((this.getSharepointLibrariesPerSitesCompleted != null))
            {
                System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.getSharepointLibrariesPerSitesCompleted(this, new getSharepointLibrariesPerSitesCompletedEventArgs(((object[])(e.Results)), e.Error, e.Cancelled, e.UserState));
            }
        }

        public void getSharepointListsPerSitesAsync(string siteUrl)
        {
            this.getSharepointListsPerSitesAsync(siteUrl, null);
        }

        public void getSharepointListsPerSitesAsync(string siteUrl, object userState)
        {
            if ((this.onBegingetSharepointListsPerSitesDelegate == null))
            {
                this.onBegingetSharepointListsPerSitesDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate(this.OnBegingetSharepointListsPerSites);
            }
            if ((this.onEndgetSharepointListsPerSitesDelegate == null))
            {
                this.onEndgetSharepointListsPerSitesDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate(this.OnEndgetSharepointListsPerSites);
            }
            if ((this.ongetSharepointListsPerSitesCompletedDelegate == null))
            {
                this.ongetSharepointListsPerSitesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetSharepointListsPerSitesCompleted);
            }
            base.InvokeAsync(this.onBegingetSharepointListsPerSitesDelegate, new object[] {
                        siteUrl}, this.onEndgetSharepointListsPerSitesDelegate, this.ongetSharepointListsPerSitesCompletedDelegate, userState);
        }

        private System.IAsyncResult OnBegingetSharepointListsPerSites(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            string siteUrl = ((string)(inValues[0]));
            return this.BegingetSharepointListsPerSites(siteUrl, callback, asyncState);
        }

        private object[] OnEndgetSharepointListsPerSites(System.IAsyncResult result)
        {
            string retVal = this.EndgetSharepointListsPerSites(result);
            return new object[] {
                        retVal};
        }

        private void OngetSharepointListsPerSitesCompleted(object state)
        {
            if ((this.getSharepointListsPerSitesCompleted != null))
            {
                System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.getSharepointListsPerSitesCompleted(this, new getSharepointListsPerSitesCompletedEventArgs(((object[])(e.Results)), e.Error, e.Cancelled, e.UserState));
            }
        }

        public void getSharepointContentTypeInListAsync(string SiteUrl, string ListId)
        {
            this.getSharepointContentTypeInListAsync(SiteUrl, ListId, null);
        }

        public void getSharepointContentTypeInListAsync(string SiteUrl, string ListId, object userState)
        {
            if ((this.onBegingetSharepointContentTypeInListDelegate == null))
            {
                this.onBegingetSharepointContentTypeInListDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate(this.OnBegingetSharepointContentTypeInList);
            }
            if ((this.onEndgetSharepointContentTypeInListDelegate == null))
            {
                this.onEndgetSharepointContentTypeInListDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate(this.OnEndgetSharepointContentTypeInList);
            }
            if ((this.ongetSharepointContentTypeInListCompletedDelegate == null))
            {
                this.ongetSharepointContentTypeInListCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetSharepointContentTypeInListCompleted);
            }
            base.InvokeAsync(this.onBegingetSharepointContentTypeInListDelegate, new object[] {
                        SiteUrl,
                        ListId}, this.onEndgetSharepointContentTypeInListDelegate, this.ongetSharepointContentTypeInListCompletedDelegate, userState);
        }

        private System.IAsyncResult OnBegingetSharepointContentTypeInList(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            string SiteUrl = ((string)(inValues[0]));
            string ListId = ((string)(inValues[1]));
            return this.BegingetSharepointContentTypeInList(SiteUrl, ListId, callback, asyncState);
        }

        private object[] OnEndgetSharepointContentTypeInList(System.IAsyncResult result)
        {
            string retVal = this.EndgetSharepointContentTypeInList(result);
            return new object[] {
                        retVal};
        }

        private void OngetSharepointContentTypeInListCompleted(object state)
        {
            if ((this.getSharepointContentTypeInListCompleted != null))
            {
                System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.getSharepointContentTypeInListCompleted(this, new getSharepointContentTypeInListCompletedEventArgs(((object[])(e.Results)), e.Error, e.Cancelled, e.UserState));
            }
        }

        public void getSharepointContentTypeFieldsInListAsync(string siteUrl, string listId, string contentType)
        {
            this.getSharepointContentTypeFieldsInListAsync(siteUrl, listId, contentType, null);
        }

        public void getSharepointContentTypeFieldsInListAsync(string siteUrl, string listId, string contentType, object userState)
        {
            if ((this.onBegingetSharepointContentTypeFieldsInListDelegate == null))
            {
                this.onBegingetSharepointContentTypeFieldsInListDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate(this.OnBegingetSharepointContentTypeFieldsInList);
            }
            if ((this.onEndgetSharepointContentTypeFieldsInListDelegate == null))
            {
                this.onEndgetSharepointContentTypeFieldsInListDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate(this.OnEndgetSharepointContentTypeFieldsInList);
            }
            if ((this.ongetSharepointContentTypeFieldsInListCompletedDelegate == null))
            {
                this.ongetSharepointContentTypeFieldsInListCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetSharepointContentTypeFieldsInListCompleted);
            }
            base.InvokeAsync(this.onBegingetSharepointContentTypeFieldsInListDelegate, new object[] {
                        siteUrl,
                        listId,
                        contentType}, this.onEndgetSharepointContentTypeFieldsInListDelegate, this.ongetSharepointContentTypeFieldsInListCompletedDelegate, userState);
        }

        private System.IAsyncResult OnBegingetSharepointContentTypeFieldsInList(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            string siteUrl = ((string)(inValues[0]));
            string listId = ((string)(inValues[1]));
            string contentType = ((string)(inValues[2]));
            return this.BegingetSharepointContentTypeFieldsInList(siteUrl, listId, contentType, callback, asyncState);
        }

        private object[] OnEndgetSharepointContentTypeFieldsInList(System.IAsyncResult result)
        {
            string retVal = this.EndgetSharepointContentTypeFieldsInList(result);
            return new object[] {
                        retVal};
        }

        private void OngetSharepointContentTypeFieldsInListCompleted(object state)
        {
            if ((this.getSharepointContentTypeFieldsInListCompleted != null))
            {
                System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.getSharepointContentTypeFieldsInListCompleted(this, new getSharepointContentTypeFieldsInListCompletedEventArgs(((object[])(e.Results)), e.Error, e.Cancelled, e.UserState));
            }
        }

        public void getDocumentMetaDataAsync(string siteUrl, string listName)
        {
            this.getDocumentMetaDataAsync(siteUrl, listName, null);
        }

        public void getDocumentMetaDataAsync(string siteUrl, string listName, object userState)
        {
            if ((this.onBegingetDocumentMetaDataDelegate == null))
            {
                this.onBegingetDocumentMetaDataDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate(this.OnBegingetDocumentMetaData);
            }
            if ((this.onEndgetDocumentMetaDataDelegate == null))
            {
                this.onEndgetDocumentMetaDataDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate(this.OnEndgetDocumentMetaData);
            }
            if ((this.ongetDocumentMetaDataCompletedDelegate == null))
            {
                this.ongetDocumentMetaDataCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetDocumentMetaDataCompleted);
            }
            base.InvokeAsync(this.onBegingetDocumentMetaDataDelegate, new object[] {
                        siteUrl,
                        listName}, this.onEndgetDocumentMetaDataDelegate, this.ongetDocumentMetaDataCompletedDelegate, userState);
        }

        private System.IAsyncResult OnBegingetDocumentMetaData(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            string siteUrl = ((string)(inValues[0]));
            string listName = ((string)(inValues[1]));
            return this.BegingetDocumentMetaData(siteUrl, listName, callback, asyncState);
        }

        private object[] OnEndgetDocumentMetaData(System.IAsyncResult result)
        {
            string retVal = this.EndgetDocumentMetaData(result);
            return new object[] {
                        retVal};
        }

        private void OngetDocumentMetaDataCompleted(object state)
        {
            if ((this.getDocumentMetaDataCompleted != null))
            {
                System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.getDocumentMetaDataCompleted(this, new getDocumentMetaDataCompletedEventArgs(((object[])(e.Results)), e.Error, e.Cancelled, e.UserState));
            }
        }

        public void getSharePointRecordHoldsAsync(string recordCenterUrl)
        {
            this.getSharePointRecordHoldsAsync(recordCenterUrl, null);
        }

        public void getSharePointRecordHoldsAsync(string recordCenterUrl, object userState)
        {
            if ((this.onBegingetSharePointRecordHoldsDelegate == null))
            {
                this.onBegingetSharePointRecordHoldsDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate(this.OnBegingetSharePointRecordHolds);
            }
            if ((this.onEndgetSharePointRecordHoldsDelegate == null))
            {
                this.onEndgetSharePointRecordHoldsDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate(this.OnEndgetSharePointRecordHolds);
            }
            if ((this.ongetSharePointRecordHoldsCompletedDelegate == null))
            {
                this.ongetSharePointRecordHoldsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetSharePointRecordHoldsCompleted);
            }
            base.InvokeAsync(this.onBegingetSharePointRecordHoldsDelegate, new object[] {
                        recordCenterUrl}, this.onEndgetSharePointRecordHoldsDelegate, this.ongetSharePointRecordHoldsCompletedDelegate, userState);
        }

        private System.IAsyncResult OnBegingetSharePointRecordHolds(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            string recordCenterUrl = ((string)(inValues[0]));
            return this.BegingetSharePointRecordHolds(recordCenterUrl, callback, asyncState);
        }

        private object[] OnEndgetSharePointRecordHolds(System.IAsyncResult result)
        {
            string retVal = this.EndgetSharePointRecordHolds(result);
            return new object[] {
                        retVal};
        }

        private void OngetSharePointRecordHoldsCompleted(object state)
        {
            if ((this.getSharePointRecordHoldsCompleted != null))
            {
                System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.getSharePointRecordHoldsCompleted(this, new getSharePointRecordHoldsCompletedEventArgs(((object[])(e.Results)), e.Error, e.Cancelled, e.UserState));
            }
        }

        public void getIPCProcessesAsync(string siteUrl)
        {
            this.getIPCProcessesAsync(siteUrl, null);
        }

        public void getIPCProcessesAsync(string siteUrl, object userState)
        {
            if ((this.onBegingetIPCProcessesDelegate == null))
            {
                this.onBegingetIPCProcessesDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate(this.OnBegingetIPCProcesses);
            }
            if ((this.onEndgetIPCProcessesDelegate == null))
            {
                this.onEndgetIPCProcessesDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate(this.OnEndgetIPCProcesses);
            }
            if ((this.ongetIPCProcessesCompletedDelegate == null))
            {
                this.ongetIPCProcessesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetIPCProcessesCompleted);
            }
            base.InvokeAsync(this.onBegingetIPCProcessesDelegate, new object[] {
                        siteUrl}, this.onEndgetIPCProcessesDelegate, this.ongetIPCProcessesCompletedDelegate, userState);
        }

        private System.IAsyncResult OnBegingetIPCProcesses(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            string siteUrl = ((string)(inValues[0]));
            return this.BegingetIPCProcesses(siteUrl, callback, asyncState);
        }

        private object[] OnEndgetIPCProcesses(System.IAsyncResult result)
        {
            string retVal = this.EndgetIPCProcesses(result);
            return new object[] {
                        retVal};
        }

        private void OngetIPCProcessesCompleted(object state)
        {
            if ((this.getIPCProcessesCompleted != null))
            {
                System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.getIPCProcessesCompleted(this, new getIPCProcessesCompletedEventArgs(((object[])(e.Results)), e.Error, e.Cancelled, e.UserState));
            }
        }

        public void getIPCProcessFieldsAsync(int processSetId, string siteUrl)
        {
            this.getIPCProcessFieldsAsync(processSetId, siteUrl, null);
        }

        public void getIPCProcessFieldsAsync(int processSetId, string siteUrl, object userState)
        {
            if ((this.onBegingetIPCProcessFieldsDelegate == null))
            {
                this.onBegingetIPCProcessFieldsDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate(this.OnBegingetIPCProcessFields);
            }
            if ((this.onEndgetIPCProcessFieldsDelegate == null))
            {
                this.onEndgetIPCProcessFieldsDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate(this.OnEndgetIPCProcessFields);
            }
            if ((this.ongetIPCProcessFieldsCompletedDelegate == null))
            {
                this.ongetIPCProcessFieldsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetIPCProcessFieldsCompleted);
            }
            base.InvokeAsync(this.onBegingetIPCProcessFieldsDelegate, new object[] {
                        processSetId,
                        siteUrl}, this.onEndgetIPCProcessFieldsDelegate, this.ongetIPCProcessFieldsCompletedDelegate, userState);
        }

        private System.IAsyncResult OnBegingetIPCProcessFields(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            int processSetId = ((int)(inValues[0]));
            string siteUrl = ((string)(inValues[1]));
            return this.BegingetIPCProcessFields(processSetId, siteUrl, callback, asyncState);
        }

        private object[] OnEndgetIPCProcessFields(System.IAsyncResult result)
        {
            string retVal = this.EndgetIPCProcessFields(result);
            return new object[] {
                        retVal};
        }

        private void OngetIPCProcessFieldsCompleted(object state)
        {
            if ((this.getIPCProcessFieldsCompleted != null))
            {
                System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.getIPCProcessFieldsCompleted(this, new getIPCProcessFieldsCompletedEventArgs(((object[])(e.Results)), e.Error, e.Cancelled, e.UserState));
            }
        }

        public void getListNameByIdAsync(string siteUrl, string listId)
        {
            this.getListNameByIdAsync(siteUrl, listId, null);
        }

        public void getListNameByIdAsync(string siteUrl, string listId, object userState)
        {
            if ((this.onBegingetListNameByIdDelegate == null))
            {
                this.onBegingetListNameByIdDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate(this.OnBegingetListNameById);
            }
            if ((this.onEndgetListNameByIdDelegate == null))
            {
                this.onEndgetListNameByIdDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate(this.OnEndgetListNameById);
            }
            if ((this.ongetListNameByIdCompletedDelegate == null))
            {
                this.ongetListNameByIdCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetListNameByIdCompleted);
            }
            base.InvokeAsync(this.onBegingetListNameByIdDelegate, new object[] {
                        siteUrl,
                        listId}, this.onEndgetListNameByIdDelegate, this.ongetListNameByIdCompletedDelegate, userState);
        }

        private System.IAsyncResult OnBegingetListNameById(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            string siteUrl = ((string)(inValues[0]));
            string listId = ((string)(inValues[1]));
            return this.BegingetListNameById(siteUrl, listId, callback, asyncState);
        }

        private object[] OnEndgetListNameById(System.IAsyncResult result)
        {
            string retVal = this.EndgetListNameById(result);
            return new object[] {
                        retVal};
        }

        private void OngetListNameByIdCompleted(object state)
        {
            if ((this.getListNameByIdCompleted != null))
            {
                System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.getListNameByIdCompleted(this, new getListNameByIdCompletedEventArgs(((object[])(e.Results)), e.Error, e.Cancelled, e.UserState));
            }
        }

        public void getInfoPathMappingFieldsAsync(string siteUrl, string listId, string formContentType)
        {
            this.getInfoPathMappingFieldsAsync(siteUrl, listId, formContentType, null);
        }

        public void getInfoPathMappingFieldsAsync(string siteUrl, string listId, string formContentType, object userState)
        {
            if ((this.onBegingetInfoPathMappingFieldsDelegate == null))
            {
                this.onBegingetInfoPathMappingFieldsDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate(this.OnBegingetInfoPathMappingFields);
            }
            if ((this.onEndgetInfoPathMappingFieldsDelegate == null))
            {
                this.onEndgetInfoPathMappingFieldsDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate(this.OnEndgetInfoPathMappingFields);
            }
            if ((this.ongetInfoPathMappingFieldsCompletedDelegate == null))
            {
                this.ongetInfoPathMappingFieldsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetInfoPathMappingFieldsCompleted);
            }
            base.InvokeAsync(this.onBegingetInfoPathMappingFieldsDelegate, new object[] {
                        siteUrl,
                        listId,
                        formContentType}, this.onEndgetInfoPathMappingFieldsDelegate, this.ongetInfoPathMappingFieldsCompletedDelegate, userState);
        }

        private System.IAsyncResult OnBegingetInfoPathMappingFields(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            string siteUrl = ((string)(inValues[0]));
            string listId = ((string)(inValues[1]));
            string formContentType = ((string)(inValues[2]));
            return this.BegingetInfoPathMappingFields(siteUrl, listId, formContentType, callback, asyncState);
        }

        private object[] OnEndgetInfoPathMappingFields(System.IAsyncResult result)
        {
            string retVal = this.EndgetInfoPathMappingFields(result);
            return new object[] {
                        retVal};
        }

        private void OngetInfoPathMappingFieldsCompleted(object state)
        {
            if ((this.getInfoPathMappingFieldsCompleted != null))
            {
                System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.getInfoPathMappingFieldsCompleted(this, new getInfoPathMappingFieldsCompletedEventArgs(((object[])(e.Results)), e.Error, e.Cancelled, e.UserState));
            }
        }

        public void getInfoPathMappingFieldsByLocationAsync(string siteUrl, string xsnLocation)
        {
            this.getInfoPathMappingFieldsByLocationAsync(siteUrl, xsnLocation, null);
        }

        public void getInfoPathMappingFieldsByLocationAsync(string siteUrl, string xsnLocation, object userState)
        {
            if ((this.onBegingetInfoPathMappingFieldsByLocationDelegate == null))
            {
                this.onBegingetInfoPathMappingFieldsByLocationDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate(this.OnBegingetInfoPathMappingFieldsByLocation);
            }
            if ((this.onEndgetInfoPathMappingFieldsByLocationDelegate == null))
            {
                this.onEndgetInfoPathMappingFieldsByLocationDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate(this.OnEndgetInfoPathMappingFieldsByLocation);
            }
            if ((this.ongetInfoPathMappingFieldsByLocationCompletedDelegate == null))
            {
                this.ongetInfoPathMappingFieldsByLocationCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetInfoPathMappingFieldsByLocationCompleted);
            }
            base.InvokeAsync(this.onBegingetInfoPathMappingFieldsByLocationDelegate, new object[] {
                        siteUrl,
                        xsnLocation}, this.onEndgetInfoPathMappingFieldsByLocationDelegate, this.ongetInfoPathMappingFieldsByLocationCompletedDelegate, userState);
        }

        private System.IAsyncResult OnBegingetInfoPathMappingFieldsByLocation(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            string siteUrl = ((string)(inValues[0]));
            string xsnLocation = ((string)(inValues[1]));
            return this.BegingetInfoPathMappingFieldsByLocation(siteUrl, xsnLocation, callback, asyncState);
        }

        private object[] OnEndgetInfoPathMappingFieldsByLocation(System.IAsyncResult result)
        {
            string retVal = this.EndgetInfoPathMappingFieldsByLocation(result);
            return new object[] {
                        retVal};
        }

        private void OngetInfoPathMappingFieldsByLocationCompleted(object state)
        {
            if ((this.getInfoPathMappingFieldsByLocationCompleted != null))
            {
                System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.getInfoPathMappingFieldsByLocationCompleted(this, new getInfoPathMappingFieldsByLocationCompletedEventArgs(((object[])(e.Results)), e.Error, e.Cancelled, e.UserState));
            }
        }

        public void getInfoPathViewsAndFieldsAsync(string siteUrl, string listId, string formContentType)
        {
            this.getInfoPathViewsAndFieldsAsync(siteUrl, listId, formContentType, null);
        }

        public void getInfoPathViewsAndFieldsAsync(string siteUrl, string listId, string formContentType, object userState)
        {
            if ((this.onBegingetInfoPathViewsAndFieldsDelegate == null))
            {
                this.onBegingetInfoPathViewsAndFieldsDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate(this.OnBegingetInfoPathViewsAndFields);
            }
            if ((this.onEndgetInfoPathViewsAndFieldsDelegate == null))
            {
                this.onEndgetInfoPathViewsAndFieldsDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate(this.OnEndgetInfoPathViewsAndFields);
            }
            if ((this.ongetInfoPathViewsAndFieldsCompletedDelegate == null))
            {
                this.ongetInfoPathViewsAndFieldsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetInfoPathViewsAndFieldsCompleted);
            }
            base.InvokeAsync(this.onBegingetInfoPathViewsAndFieldsDelegate, new object[] {
                        siteUrl,
                        listId,
                        formContentType}, this.onEndgetInfoPathViewsAndFieldsDelegate, this.ongetInfoPathViewsAndFieldsCompletedDelegate, userState);
        }

        private System.IAsyncResult OnBegingetInfoPathViewsAndFields(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            string siteUrl = ((string)(inValues[0]));
            string listId = ((string)(inValues[1]));
            string formContentType = ((string)(inValues[2]));
            return this.BegingetInfoPathViewsAndFields(siteUrl, listId, formContentType, callback, asyncState);
        }

        private object[] OnEndgetInfoPathViewsAndFields(System.IAsyncResult result)
        {
            string retVal = this.EndgetInfoPathViewsAndFields(result);
            return new object[] {
                        retVal};
        }

        private void OngetInfoPathViewsAndFieldsCompleted(object state)
        {
            if ((this.getInfoPathViewsAndFieldsCompleted != null))
            {
                System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.getInfoPathViewsAndFieldsCompleted(this, new getInfoPathViewsAndFieldsCompletedEventArgs(((object[])(e.Results)), e.Error, e.Cancelled, e.UserState));
            }
        }

        public void getInfoPathViewsAndFieldsFromLocationAsync(string rootSiteUrl, string xsnLocation)
        {
            this.getInfoPathViewsAndFieldsFromLocationAsync(rootSiteUrl, xsnLocation, null);
        }

        public void getInfoPathViewsAndFieldsFromLocationAsync(string rootSiteUrl, string xsnLocation, object userState)
        {
            if ((this.onBegingetInfoPathViewsAndFieldsFromLocationDelegate == null))
            {
                this.onBegingetInfoPathViewsAndFieldsFromLocationDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate(this.OnBegingetInfoPathViewsAndFieldsFromLocation);
            }
            if ((this.onEndgetInfoPathViewsAndFieldsFromLocationDelegate == null))
            {
                this.onEndgetInfoPathViewsAndFieldsFromLocationDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate(this.OnEndgetInfoPathViewsAndFieldsFromLocation);
            }
            if ((this.ongetInfoPathViewsAndFieldsFromLocationCompletedDelegate == null))
            {
                this.ongetInfoPathViewsAndFieldsFromLocationCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetInfoPathViewsAndFieldsFromLocationCompleted);
            }
            base.InvokeAsync(this.onBegingetInfoPathViewsAndFieldsFromLocationDelegate, new object[] {
                        rootSiteUrl,
                        xsnLocation}, this.onEndgetInfoPathViewsAndFieldsFromLocationDelegate, this.ongetInfoPathViewsAndFieldsFromLocationCompletedDelegate, userState);
        }

        private System.IAsyncResult OnBegingetInfoPathViewsAndFieldsFromLocation(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            string rootSiteUrl = ((string)(inValues[0]));
            string xsnLocation = ((string)(inValues[1]));
            return this.BegingetInfoPathViewsAndFieldsFromLocation(rootSiteUrl, xsnLocation, callback, asyncState);
        }

        private object[] OnEndgetInfoPathViewsAndFieldsFromLocation(System.IAsyncResult result)
        {
            string retVal = this.EndgetInfoPathViewsAndFieldsFromLocation(result);
            return new object[] {
                        retVal};
        }

        private void OngetInfoPathViewsAndFieldsFromLocationCompleted(object state)
        {
            if ((this.getInfoPathViewsAndFieldsFromLocationCompleted != null))
            {
                System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.getInfoPathViewsAndFieldsFromLocationCompleted(this, new getInfoPathViewsAndFieldsFromLocationCompletedEventArgs(((object[])(e.Results)), e.Error, e.Cancelled, e.UserState));
            }
        }

        public void getSPFieldDisplayNameByInternalNameAsync(string internalName, string siteUrl, string listId)
        {
            this.getSPFieldDisplayNameByInternalNameAsync(internalName, siteUrl, listId, null);
        }

        public void getSPFieldDisplayNameByInternalNameAsync(string internalName, string siteUrl, string listId, object userState)
        {
            if ((this.onBegingetSPFieldDisplayNameByInternalNameDelegate == null))
            {
                this.onBegingetSPFieldDisplayNameByInternalNameDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate(this.OnBegingetSPFieldDisplayNameByInternalName);
            }
            if ((this.onEndgetSPFieldDisplayNameByInternalNameDelegate == null))
            {
                this.onEndgetSPFieldDisplayNameByInternalNameDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate(this.OnEndgetSPFieldDisplayNameByInternalName);
            }
            if ((this.ongetSPFieldDisplayNameByInternalNameCompletedDelegate == null))
            {
                this.ongetSPFieldDisplayNameByInternalNameCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetSPFieldDisplayNameByInternalNameCompleted);
            }
            base.InvokeAsync(this.onBegingetSPFieldDisplayNameByInternalNameDelegate, new object[] {
                        internalName,
                        siteUrl,
                        listId}, this.onEndgetSPFieldDisplayNameByInternalNameDelegate, this.ongetSPFieldDisplayNameByInternalNameCompletedDelegate, userState);
        }

        private System.IAsyncResult OnBegingetSPFieldDisplayNameByInternalName(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            string internalName = ((string)(inValues[0]));
            string siteUrl = ((string)(inValues[1]));
            string listId = ((string)(inValues[2]));
            return this.BegingetSPFieldDisplayNameByInternalName(internalName, siteUrl, listId, callback, asyncState);
        }

        private object[] OnEndgetSPFieldDisplayNameByInternalName(System.IAsyncResult result)
        {
            string retVal = this.EndgetSPFieldDisplayNameByInternalName(result);
            return new object[] {
                        retVal};
        }

        private void OngetSPFieldDisplayNameByInternalNameCompleted(object state)
        {
            if ((this.getSPFieldDisplayNameByInternalNameCompleted != null))
            {
                System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.getSPFieldDisplayNameByInternalNameCompleted(this, new getSPFieldDisplayNameByInternalNameCompletedEventArgs(((object[])(e.Results)), e.Error, e.Cancelled, e.UserState));
            }
        }

        public void getDocumentLibraryHtmlFilesAsync(string siteUrl, string libraryName, string parentFolder)
        {
            this.getDocumentLibraryHtmlFilesAsync(siteUrl, libraryName, parentFolder, null);
        }

        public void getDocumentLibraryHtmlFilesAsync(string siteUrl, string libraryName, string parentFolder, object userState)
        {
            if ((this.onBegingetDocumentLibraryHtmlFilesDelegate == null))
            {
                this.onBegingetDocumentLibraryHtmlFilesDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate(this.OnBegingetDocumentLibraryHtmlFiles);
            }
            if ((this.onEndgetDocumentLibraryHtmlFilesDelegate == null))
            {
                this.onEndgetDocumentLibraryHtmlFilesDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate(this.OnEndgetDocumentLibraryHtmlFiles);
            }
            if ((this.ongetDocumentLibraryHtmlFilesCompletedDelegate == null))
            {
                this.ongetDocumentLibraryHtmlFilesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetDocumentLibraryHtmlFilesCompleted);
            }
            base.InvokeAsync(this.onBegingetDocumentLibraryHtmlFilesDelegate, new object[] {
                        siteUrl,
                        libraryName,
                        parentFolder}, this.onEndgetDocumentLibraryHtmlFilesDelegate, this.ongetDocumentLibraryHtmlFilesCompletedDelegate, userState);
        }

        private System.IAsyncResult OnBegingetDocumentLibraryHtmlFiles(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            string siteUrl = ((string)(inValues[0]));
            string libraryName = ((string)(inValues[1]));
            string parentFolder = ((string)(inValues[2]));
            return this.BegingetDocumentLibraryHtmlFiles(siteUrl, libraryName, parentFolder, callback, asyncState);
        }

        private object[] OnEndgetDocumentLibraryHtmlFiles(System.IAsyncResult result)
        {
            string retVal = this.EndgetDocumentLibraryHtmlFiles(result);
            return new object[] {
                        retVal};
        }

        private void OngetDocumentLibraryHtmlFilesCompleted(object state)
        {
            if ((this.getDocumentLibraryHtmlFilesCompleted != null))
            {
                System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.getDocumentLibraryHtmlFilesCompleted(this, new getDocumentLibraryHtmlFilesCompletedEventArgs(((object[])(e.Results)), e.Error, e.Cancelled, e.UserState));
            }
        }

        public void getDocumentLibraryItemHTMLContentAsync(string itemUrl)
        {
            this.getDocumentLibraryItemHTMLContentAsync(itemUrl, null);
        }

        public void getDocumentLibraryItemHTMLContentAsync(string itemUrl, object userState)
        {
            if ((this.onBegingetDocumentLibraryItemHTMLContentDelegate == null))
            {
                this.onBegingetDocumentLibraryItemHTMLContentDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate(this.OnBegingetDocumentLibraryItemHTMLContent);
            }
            if ((this.onEndgetDocumentLibraryItemHTMLContentDelegate == null))
            {
                this.onEndgetDocumentLibraryItemHTMLContentDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate(this.OnEndgetDocumentLibraryItemHTMLContent);
            }
            if ((this.ongetDocumentLibraryItemHTMLContentCompletedDelegate == null))
            {
                this.ongetDocumentLibraryItemHTMLContentCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetDocumentLibraryItemHTMLContentCompleted);
            }
            base.InvokeAsync(this.onBegingetDocumentLibraryItemHTMLContentDelegate, new object[] {
                        itemUrl}, this.onEndgetDocumentLibraryItemHTMLContentDelegate, this.ongetDocumentLibraryItemHTMLContentCompletedDelegate, userState);
        }

        private System.IAsyncResult OnBegingetDocumentLibraryItemHTMLContent(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            string itemUrl = ((string)(inValues[0]));
            return this.BegingetDocumentLibraryItemHTMLContent(itemUrl, callback, asyncState);
        }

        private object[] OnEndgetDocumentLibraryItemHTMLContent(System.IAsyncResult result)
        {
            string retVal = this.EndgetDocumentLibraryItemHTMLContent(result);
            return new object[] {
                        retVal};
        }

        private void OngetDocumentLibraryItemHTMLContentCompleted(object state)
        {
            if ((this.getDocumentLibraryItemHTMLContentCompleted != null))
            {
                System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.getDocumentLibraryItemHTMLContentCompleted(this, new getDocumentLibraryItemHTMLContentCompletedEventArgs(((object[])(e.Results)), e.Error, e.Cancelled, e.UserState));
            }
        }

        public void getProcessRightsFromServerAsync(string siteUrl, string processName, string hostServerConnectionString, string currentUserLoginName)
        {
            this.getProcessRightsFromServerAsync(siteUrl, processName, hostServerConnectionString, currentUserLoginName, null);
        }

        public void getProcessRightsFromServerAsync(string siteUrl, string processName, string hostServerConnectionString, string currentUserLoginName, object userState)
        {
            if ((this.onBegingetProcessRightsFromServerDelegate == null))
            {
                this.onBegingetProcessRightsFromServerDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate(this.OnBegingetProcessRightsFromServer);
            }
            if ((this.onEndgetProcessRightsFromServerDelegate == null))
            {
                this.onEndgetProcessRightsFromServerDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate(this.OnEndgetProcessRightsFromServer);
            }
            if ((this.ongetProcessRightsFromServerCompletedDelegate == null))
            {
                this.ongetProcessRightsFromServerCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetProcessRightsFromServerCompleted);
            }
            base.InvokeAsync(this.onBegingetProcessRightsFromServerDelegate, new object[] {
                        siteUrl,
                        processName,
                        hostServerConnectionString,
                        currentUserLoginName}, this.onEndgetProcessRightsFromServerDelegate, this.ongetProcessRightsFromServerCompletedDelegate, userState);
        }

        private System.IAsyncResult OnBegingetProcessRightsFromServer(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            string siteUrl = ((string)(inValues[0]));
            string processName = ((string)(inValues[1]));
            string hostServerConnectionString = ((string)(inValues[2]));
            string currentUserLoginName = ((string)(inValues[3]));
            return this.BegingetProcessRightsFromServer(siteUrl, processName, hostServerConnectionString, currentUserLoginName, callback, asyncState);
        }

        private object[] OnEndgetProcessRightsFromServer(System.IAsyncResult result)
        {
            string retVal = this.EndgetProcessRightsFromServer(result);
            return new object[] {
                        retVal};
        }

        private void OngetProcessRightsFromServerCompleted(object state)
        {
            if ((this.getProcessRightsFromServerCompleted != null))
            {
                System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.getProcessRightsFromServerCompleted(this, new getProcessRightsFromServerCompletedEventArgs(((object[])(e.Results)), e.Error, e.Cancelled, e.UserState));
            }
        }

        public void getSharePointVersionAsync()
        {
            this.getSharePointVersionAsync(null);
        }

        public void getSharePointVersionAsync(object userState)
        {
            if ((this.onBegingetSharePointVersionDelegate == null))
            {
                this.onBegingetSharePointVersionDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate(this.OnBegingetSharePointVersion);
            }
            if ((this.onEndgetSharePointVersionDelegate == null))
            {
                this.onEndgetSharePointVersionDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate(this.OnEndgetSharePointVersion);
            }
            if ((this.ongetSharePointVersionCompletedDelegate == null))
            {
                this.ongetSharePointVersionCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetSharePointVersionCompleted);
            }
            base.InvokeAsync(this.onBegingetSharePointVersionDelegate, null, this.onEndgetSharePointVersionDelegate, this.ongetSharePointVersionCompletedDelegate, userState);
        }

        private System.IAsyncResult OnBegingetSharePointVersion(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            return this.BegingetSharePointVersion(callback, asyncState);
        }

        private object[] OnEndgetSharePointVersion(System.IAsyncResult result)
        {
            string retVal = this.EndgetSharePointVersion(result);
            return new object[] {
                        retVal};
        }

        private void OngetSharePointVersionCompleted(object state)
        {
            if ((this.getSharePointVersionCompleted != null))
            {
                System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.getSharePointVersionCompleted(this, new getSharePointVersionCompletedEventArgs(((object[])(e.Results)), e.Error, e.Cancelled, e.UserState));
            }
        }

        public void getSharepointContentTypesForDocSetsAsync(string SiteUrl, string ListName)
        {
            this.getSharepointContentTypesForDocSetsAsync(SiteUrl, ListName, null);
        }

        public void getSharepointContentTypesForDocSetsAsync(string SiteUrl, string ListName, object userState)
        {
            if ((this.onBegingetSharepointContentTypesForDocSetsDelegate == null))
            {
                this.onBegingetSharepointContentTypesForDocSetsDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate(this.OnBegingetSharepointContentTypesForDocSets);
            }
            if ((this.onEndgetSharepointContentTypesForDocSetsDelegate == null))
            {
                this.onEndgetSharepointContentTypesForDocSetsDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate(this.OnEndgetSharepointContentTypesForDocSets);
            }
            if ((this.ongetSharepointContentTypesForDocSetsCompletedDelegate == null))
            {
                this.ongetSharepointContentTypesForDocSetsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetSharepointContentTypesForDocSetsCompleted);
            }
            base.InvokeAsync(this.onBegingetSharepointContentTypesForDocSetsDelegate, new object[] {
                        SiteUrl,
                        ListName}, this.onEndgetSharepointContentTypesForDocSetsDelegate, this.ongetSharepointContentTypesForDocSetsCompletedDelegate, userState);
        }

        private System.IAsyncResult OnBegingetSharepointContentTypesForDocSets(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            string SiteUrl = ((string)(inValues[0]));
            string ListName = ((string)(inValues[1]));
            return this.BegingetSharepointContentTypesForDocSets(SiteUrl, ListName, callback, asyncState);
        }

        private object[] OnEndgetSharepointContentTypesForDocSets(System.IAsyncResult result)
        {
            string retVal = this.EndgetSharepointContentTypesForDocSets(result);
            return new object[] {
                        retVal};
        }

        private void OngetSharepointContentTypesForDocSetsCompleted(object state)
        {
            if ((this.getSharepointContentTypesForDocSetsCompleted != null))
            {
                System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.getSharepointContentTypesForDocSetsCompleted(this, new getSharepointContentTypesForDocSetsCompletedEventArgs(((object[])(e.Results)), e.Error, e.Cancelled, e.UserState));
            }
        }

        public void getSharepointLibrariesPerSitesExcludingDocSetsAsync(string SiteUrl)
        {
            this.getSharepointLibrariesPerSitesExcludingDocSetsAsync(SiteUrl, null);
        }

        public void getSharepointLibrariesPerSitesExcludingDocSetsAsync(string SiteUrl, object userState)
        {
            if ((this.onBegingetSharepointLibrariesPerSitesExcludingDocSetsDelegate == null))
            {
                this.onBegingetSharepointLibrariesPerSitesExcludingDocSetsDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate(this.OnBegingetSharepointLibrariesPerSitesExcludingDocSets);
            }
            if ((this.onEndgetSharepointLibrariesPerSitesExcludingDocSetsDelegate == null))
            {
                this.onEndgetSharepointLibrariesPerSitesExcludingDocSetsDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate(this.OnEndgetSharepointLibrariesPerSitesExcludingDocSets);
            }
            if ((this.ongetSharepointLibrariesPerSitesExcludingDocSetsCompletedDelegate == null))
            {
                this.ongetSharepointLibrariesPerSitesExcludingDocSetsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetSharepointLibrariesPerSitesExcludingDocSetsCompleted);
            }
            base.InvokeAsync(this.onBegingetSharepointLibrariesPerSitesExcludingDocSetsDelegate, new object[] {
                        SiteUrl}, this.onEndgetSharepointLibrariesPerSitesExcludingDocSetsDelegate, this.ongetSharepointLibrariesPerSitesExcludingDocSetsCompletedDelegate, userState);
        }

        private System.IAsyncResult OnBegingetSharepointLibrariesPerSitesExcludingDocSets(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            string SiteUrl = ((string)(inValues[0]));
            return this.BegingetSharepointLibrariesPerSitesExcludingDocSets(SiteUrl, callback, asyncState);
        }

        private object[] OnEndgetSharepointLibrariesPerSitesExcludingDocSets(System.IAsyncResult result)
        {
            string retVal = this.EndgetSharepointLibrariesPerSitesExcludingDocSets(result);
            return new object[] {
                        retVal};
        }

        private void OngetSharepointLibrariesPerSitesExcludingDocSetsCompleted(object state)
        {
            if ((this.getSharepointLibrariesPerSitesExcludingDocSetsCompleted != null))
            {
                System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.getSharepointLibrariesPerSitesExcludingDocSetsCompleted(this, new getSharepointLibrariesPerSitesExcludingDocSetsCompletedEventArgs(((object[])(e.Results)), e.Error, e.Cancelled, e.UserState));
            }
        }

        public void getFoldersAsync(string siteUrl, string listName, string folderPath, bool excludeDocSets)
        {
            this.getFoldersAsync(siteUrl, listName, folderPath, excludeDocSets, null);
        }

        public void getFoldersAsync(string siteUrl, string listName, string folderPath, bool excludeDocSets, object userState)
        {
            if ((this.onBegingetFoldersDelegate == null))
            {
                this.onBegingetFoldersDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate(this.OnBegingetFolders);
            }
            if ((this.onEndgetFoldersDelegate == null))
            {
                this.onEndgetFoldersDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate(this.OnEndgetFolders);
            }
            if ((this.ongetFoldersCompletedDelegate == null))
            {
                this.ongetFoldersCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetFoldersCompleted);
            }
            base.InvokeAsync(this.onBegingetFoldersDelegate, new object[] {
                        siteUrl,
                        listName,
                        folderPath,
                        excludeDocSets}, this.onEndgetFoldersDelegate, this.ongetFoldersCompletedDelegate, userState);
        }

        private System.IAsyncResult OnBegingetFolders(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            string siteUrl = ((string)(inValues[0]));
            string listName = ((string)(inValues[1]));
            string folderPath = ((string)(inValues[2]));
            bool excludeDocSets = ((bool)(inValues[3]));
            return this.BegingetFolders(siteUrl, listName, folderPath, excludeDocSets, callback, asyncState);
        }

        private object[] OnEndgetFolders(System.IAsyncResult result)
        {
            string retVal = this.EndgetFolders(result);
            return new object[] {
                        retVal};
        }

        private void OngetFoldersCompleted(object state)
        {
            if ((this.getFoldersCompleted != null))
            {
                System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.getFoldersCompleted(this, new getFoldersCompletedEventArgs(((object[])(e.Results)), e.Error, e.Cancelled, e.UserState));
            }
        }

        public void getDocumentConversionTypesAsync()
        {
            this.getDocumentConversionTypesAsync(null);
        }

        public void getDocumentConversionTypesAsync(object userState)
        {
            if ((this.onBegingetDocumentConversionTypesDelegate == null))
            {
                this.onBegingetDocumentConversionTypesDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate(this.OnBegingetDocumentConversionTypes);
            }
            if ((this.onEndgetDocumentConversionTypesDelegate == null))
            {
                this.onEndgetDocumentConversionTypesDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate(this.OnEndgetDocumentConversionTypes);
            }
            if ((this.ongetDocumentConversionTypesCompletedDelegate == null))
            {
                this.ongetDocumentConversionTypesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetDocumentConversionTypesCompleted);
            }
            base.InvokeAsync(this.onBegingetDocumentConversionTypesDelegate, null, this.onEndgetDocumentConversionTypesDelegate, this.ongetDocumentConversionTypesCompletedDelegate, userState);
        }

        private System.IAsyncResult OnBegingetDocumentConversionTypes(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            return this.BegingetDocumentConversionTypes(callback, asyncState);
        }

        private object[] OnEndgetDocumentConversionTypes(System.IAsyncResult result)
        {
            string retVal = this.EndgetDocumentConversionTypes(result);
            return new object[] {
                        retVal};
        }

        private void OngetDocumentConversionTypesCompleted(object state)
        {
            if ((this.getDocumentConversionTypesCompleted != null))
            {
                System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.getDocumentConversionTypesCompleted(this, new getDocumentConversionTypesCompletedEventArgs(((object[])(e.Results)), e.Error, e.Cancelled, e.UserState));
            }
        }

        public void getWebTemplatesAsync(string siteUrl)
        {
            this.getWebTemplatesAsync(siteUrl, null);
        }

        public void getWebTemplatesAsync(string siteUrl, object userState)
        {
            if ((this.onBegingetWebTemplatesDelegate == null))
            {
                this.onBegingetWebTemplatesDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate(this.OnBegingetWebTemplates);
            }
            if ((this.onEndgetWebTemplatesDelegate == null))
            {
                this.onEndgetWebTemplatesDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate(this.OnEndgetWebTemplates);
            }
            if ((this.ongetWebTemplatesCompletedDelegate == null))
            {
                this.ongetWebTemplatesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetWebTemplatesCompleted);
            }
            base.InvokeAsync(this.onBegingetWebTemplatesDelegate, new object[] {
                        siteUrl}, this.onEndgetWebTemplatesDelegate, this.ongetWebTemplatesCompletedDelegate, userState);
        }

        private System.IAsyncResult OnBegingetWebTemplates(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            string siteUrl = ((string)(inValues[0]));
            return this.BegingetWebTemplates(siteUrl, callback, asyncState);
        }

        private object[] OnEndgetWebTemplates(System.IAsyncResult result)
        {
            string retVal = this.EndgetWebTemplates(result);
            return new object[] {
                        retVal};
        }

        private void OngetWebTemplatesCompleted(object state)
        {
            if ((this.getWebTemplatesCompleted != null))
            {
                System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.getWebTemplatesCompleted(this, new getWebTemplatesCompletedEventArgs(((object[])(e.Results)), e.Error, e.Cancelled, e.UserState));
            }
        }

        public void getListTemplatesAsync(string siteUrl)
        {
            this.getListTemplatesAsync(siteUrl, null);
        }

        public void getListTemplatesAsync(string siteUrl, object userState)
        {
            if ((this.onBegingetListTemplatesDelegate == null))
            {
                this.onBegingetListTemplatesDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate(this.OnBegingetListTemplates);
            }
            if ((this.onEndgetListTemplatesDelegate == null))
            {
                this.onEndgetListTemplatesDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate(this.OnEndgetListTemplates);
            }
            if ((this.ongetListTemplatesCompletedDelegate == null))
            {
                this.ongetListTemplatesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetListTemplatesCompleted);
            }
            base.InvokeAsync(this.onBegingetListTemplatesDelegate, new object[] {
                        siteUrl}, this.onEndgetListTemplatesDelegate, this.ongetListTemplatesCompletedDelegate, userState);
        }

        private System.IAsyncResult OnBegingetListTemplates(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            string siteUrl = ((string)(inValues[0]));
            return this.BegingetListTemplates(siteUrl, callback, asyncState);
        }

        private object[] OnEndgetListTemplates(System.IAsyncResult result)
        {
            string retVal = this.EndgetListTemplates(result);
            return new object[] {
                        retVal};
        }

        private void OngetListTemplatesCompleted(object state)
        {
            if ((this.getListTemplatesCompleted != null))
            {
                System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.getListTemplatesCompleted(this, new getListTemplatesCompletedEventArgs(((object[])(e.Results)), e.Error, e.Cancelled, e.UserState));
            }
        }

        public void getViewsFromInfoPathLocationAsync(string siteUrl, string formLibraryTitle, string xsnFileName)
        {
            this.getViewsFromInfoPathLocationAsync(siteUrl, formLibraryTitle, xsnFileName, null);
        }

        public void getViewsFromInfoPathLocationAsync(string siteUrl, string formLibraryTitle, string xsnFileName, object userState)
        {
            if ((this.onBegingetViewsFromInfoPathLocationDelegate == null))
            {
                this.onBegingetViewsFromInfoPathLocationDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate(this.OnBegingetViewsFromInfoPathLocation);
            }
            if ((this.onEndgetViewsFromInfoPathLocationDelegate == null))
            {
                this.onEndgetViewsFromInfoPathLocationDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate(this.OnEndgetViewsFromInfoPathLocation);
            }
            if ((this.ongetViewsFromInfoPathLocationCompletedDelegate == null))
            {
                this.ongetViewsFromInfoPathLocationCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetViewsFromInfoPathLocationCompleted);
            }
            base.InvokeAsync(this.onBegingetViewsFromInfoPathLocationDelegate, new object[] {
                        siteUrl,
                        formLibraryTitle,
                        xsnFileName}, this.onEndgetViewsFromInfoPathLocationDelegate, this.ongetViewsFromInfoPathLocationCompletedDelegate, userState);
        }

        private System.IAsyncResult OnBegingetViewsFromInfoPathLocation(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            string siteUrl = ((string)(inValues[0]));
            string formLibraryTitle = ((string)(inValues[1]));
            string xsnFileName = ((string)(inValues[2]));
            return this.BegingetViewsFromInfoPathLocation(siteUrl, formLibraryTitle, xsnFileName, callback, asyncState);
        }

        private object[] OnEndgetViewsFromInfoPathLocation(System.IAsyncResult result)
        {
            string retVal = this.EndgetViewsFromInfoPathLocation(result);
            return new object[] {
                        retVal};
        }

        private void OngetViewsFromInfoPathLocationCompleted(object state)
        {
            if ((this.getViewsFromInfoPathLocationCompleted != null))
            {
                System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.getViewsFromInfoPathLocationCompleted(this, new getViewsFromInfoPathLocationCompletedEventArgs(((object[])(e.Results)), e.Error, e.Cancelled, e.UserState));
            }
        }

        public void getInfoPathFormsAsync(string siteUrl, string listGuid)
        {
            this.getInfoPathFormsAsync(siteUrl, listGuid, null);
        }

        public void getInfoPathFormsAsync(string siteUrl, string listGuid, object userState)
        {
            if ((this.onBegingetInfoPathFormsDelegate == null))
            {
                this.onBegingetInfoPathFormsDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate(this.OnBegingetInfoPathForms);
            }
            if ((this.onEndgetInfoPathFormsDelegate == null))
            {
                this.onEndgetInfoPathFormsDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate(this.OnEndgetInfoPathForms);
            }
            if ((this.ongetInfoPathFormsCompletedDelegate == null))
            {
                this.ongetInfoPathFormsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetInfoPathFormsCompleted);
            }
            base.InvokeAsync(this.onBegingetInfoPathFormsDelegate, new object[] {
                        siteUrl,
                        listGuid}, this.onEndgetInfoPathFormsDelegate, this.ongetInfoPathFormsCompletedDelegate, userState);
        }

        private System.IAsyncResult OnBegingetInfoPathForms(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            string siteUrl = ((string)(inValues[0]));
            string listGuid = ((string)(inValues[1]));
            return this.BegingetInfoPathForms(siteUrl, listGuid, callback, asyncState);
        }

        private object[] OnEndgetInfoPathForms(System.IAsyncResult result)
        {
            string retVal = this.EndgetInfoPathForms(result);
            return new object[] {
                        retVal};
        }

        private void OngetInfoPathFormsCompleted(object state)
        {
            if ((this.getInfoPathFormsCompleted != null))
            {
                System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.getInfoPathFormsCompleted(this, new getInfoPathFormsCompletedEventArgs(((object[])(e.Results)), e.Error, e.Cancelled, e.UserState));
            }
        }

        public void getSharePointSiteAndRecordCentresEnvironmentFieldsAsync(string CurrentEnvironment, string ConnectionString)
        {
            this.getSharePointSiteAndRecordCentresEnvironmentFieldsAsync(CurrentEnvironment, ConnectionString, null);
        }

        public void getSharePointSiteAndRecordCentresEnvironmentFieldsAsync(string CurrentEnvironment, string ConnectionString, object userState)
        {
            if ((this.onBegingetSharePointSiteAndRecordCentresEnvironmentFieldsDelegate == null))
            {
                this.onBegingetSharePointSiteAndRecordCentresEnvironmentFieldsDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate(this.OnBegingetSharePointSiteAndRecordCentresEnvironmentFields);
            }
            if ((this.onEndgetSharePointSiteAndRecordCentresEnvironmentFieldsDelegate == null))
            {
                this.onEndgetSharePointSiteAndRecordCentresEnvironmentFieldsDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate(this.OnEndgetSharePointSiteAndRecordCentresEnvironmentFields);
            }
            if ((this.ongetSharePointSiteAndRecordCentresEnvironmentFieldsCompletedDelegate == null))
            {
                this.ongetSharePointSiteAndRecordCentresEnvironmentFieldsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetSharePointSiteAndRecordCentresEnvironmentFieldsCompleted);
            }
            base.InvokeAsync(this.onBegingetSharePointSiteAndRecordCentresEnvironmentFieldsDelegate, new object[] {
                        CurrentEnvironment,
                        ConnectionString}, this.onEndgetSharePointSiteAndRecordCentresEnvironmentFieldsDelegate, this.ongetSharePointSiteAndRecordCentresEnvironmentFieldsCompletedDelegate, userState);
        }

        private System.IAsyncResult OnBegingetSharePointSiteAndRecordCentresEnvironmentFields(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            string CurrentEnvironment = ((string)(inValues[0]));
            string ConnectionString = ((string)(inValues[1]));
            return this.BegingetSharePointSiteAndRecordCentresEnvironmentFields(CurrentEnvironment, ConnectionString, callback, asyncState);
        }

        private object[] OnEndgetSharePointSiteAndRecordCentresEnvironmentFields(System.IAsyncResult result)
        {
            string retVal = this.EndgetSharePointSiteAndRecordCentresEnvironmentFields(result);
            return new object[] {
                        retVal};
        }

        private void OngetSharePointSiteAndRecordCentresEnvironmentFieldsCompleted(object state)
        {
            if ((this.getSharePointSiteAndRecordCentresEnvironmentFieldsCompleted != null))
            {
                System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.getSharePointSiteAndRecordCentresEnvironmentFieldsCompleted(this, new getSharePointSiteAndRecordCentresEnvironmentFieldsCompletedEventArgs(((object[])(e.Results)), e.Error, e.Cancelled, e.UserState));
            }
        }

        private System.IAsyncResult OnBeginOpen(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            return ((System.ServiceModel.ICommunicationObject)(this)).BeginOpen(callback, asyncState);
        }

        private object[] OnEndOpen(System.IAsyncResult result)
        {
            ((System.ServiceModel.ICommunicationObject)(this)).EndOpen(result);
            return null;
        }

        private void OnOpenCompleted(object state)
        {
            if ((this.OpenCompleted != null))
            {
                System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.OpenCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }

        public void OpenAsync()
        {
            this.OpenAsync(null);
        }

        public void OpenAsync(object userState)
        {
            if ((this.onBeginOpenDelegate == null))
            {
                this.onBeginOpenDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate(this.OnBeginOpen);
            }
            if ((this.onEndOpenDelegate == null))
            {
                this.onEndOpenDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate(this.OnEndOpen);
            }
            if ((this.onOpenCompletedDelegate == null))
            {
                this.onOpenCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnOpenCompleted);
            }
            base.InvokeAsync(this.onBeginOpenDelegate, null, this.onEndOpenDelegate, this.onOpenCompletedDelegate, userState);
        }

        private System.IAsyncResult OnBeginClose(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            return ((System.ServiceModel.ICommunicationObject)(this)).BeginClose(callback, asyncState);
        }

        private object[] OnEndClose(System.IAsyncResult result)
        {
            ((System.ServiceModel.ICommunicationObject)(this)).EndClose(result);
            return null;
        }

        private void OnCloseCompleted(object state)
        {
            if ((this.CloseCompleted != null))
            {
                System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<SilverlightServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.CloseCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }

        public void CloseAsync()
        {
            this.CloseAsync(null);
        }

        public void CloseAsync(object userState)
        {
            if ((this.onBeginCloseDelegate == null))
            {
                this.onBeginCloseDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.BeginOperationDelegate(this.OnBeginClose);
            }
            if ((this.onEndCloseDelegate == null))
            {
                this.onEndCloseDelegate = new System.ServiceModel.ClientBase<SilverlightServiceSoap>.EndOperationDelegate(this.OnEndClose);
            }
            if ((this.onCloseCompletedDelegate == null))
            {
                this.onCloseCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCloseCompleted);
            }
            base.InvokeAsync(this.onBeginCloseDelegate, null, this.onEndCloseDelegate, this.onCloseCompletedDelegate, userState);
        }
        #endregion
        
        protected override SilverlightServiceSoap CreateChannel()
        {
            return new SilverlightServiceSoapClientChannel(this);
        }
        
        private class SilverlightServiceSoapClientChannel : ChannelBase<SilverlightServiceSoap>, SilverlightServiceSoap
        {
            public SilverlightServiceSoapClientChannel(System.ServiceModel.ClientBase<SilverlightServiceSoap> client) : 
                    base(client)
            {
            }
            
            public System.IAsyncResult BegingetSharepointSiteList(getSharepointSiteListRequest request, System.AsyncCallback callback, object asyncState)
            {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("getSharepointSiteList", _args, callback, asyncState);
                return _result;
            }
            
            public getSharepointSiteListResponse EndgetSharepointSiteList(System.IAsyncResult result)
            {
                object[] _args = new object[0];
                getSharepointSiteListResponse _result = ((getSharepointSiteListResponse)(base.EndInvoke("getSharepointSiteList", _args, result)));
                return _result;
            }

            public System.IAsyncResult BegingetSharepointList(getSharepointListRequest request, System.AsyncCallback callback, object asyncState)
            {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("getSharepointList", _args, callback, asyncState);
                return _result;
            }
            
            public getSharepointListResponse EndgetSharepointList(System.IAsyncResult result)
            {
                object[] _args = new object[0];
                getSharepointListResponse _result = ((getSharepointListResponse)(base.EndInvoke("getSharepointList", _args, result)));
                return _result;
            }

            public System.IAsyncResult BegingetSharepointContentType(getSharepointContentTypeRequest request, System.AsyncCallback callback, object asyncState)
            {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("getSharepointContentType", _args, callback, asyncState);
                return _result;
            }
            
            public getSharepointContentTypeResponse EndgetSharepointContentType(System.IAsyncResult result)
            {
                object[] _args = new object[0];
                getSharepointContentTypeResponse _result = ((getSharepointContentTypeResponse)(base.EndInvoke("getSharepointContentType", _args, result)));
                return _result;
            }

            public System.IAsyncResult BegingetSharepointContentTypeFields(getSharepointContentTypeFieldsRequest request, System.AsyncCallback callback, object asyncState)
            {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("getSharepointContentTypeFields", _args, callback, asyncState);
                return _result;
            }
            
            public getSharepointContentTypeFieldsResponse EndgetSharepointContentTypeFields(System.IAsyncResult result)
            {
                object[] _args = new object[0];
                getSharepointContentTypeFieldsResponse _result = ((getSharepointContentTypeFieldsResponse)(base.EndInvoke("getSharepointContentTypeFields", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BegingetFieldsForReferenceEvent(getFieldsForReferenceEventRequest request, System.AsyncCallback callback, object asyncState)
            {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("getFieldsForReferenceEvent", _args, callback, asyncState);
                return _result;
            }
            
            public getFieldsForReferenceEventResponse EndgetFieldsForReferenceEvent(System.IAsyncResult result)
            {
                object[] _args = new object[0];
                getFieldsForReferenceEventResponse _result = ((getFieldsForReferenceEventResponse)(base.EndInvoke("getFieldsForReferenceEvent", _args, result)));
                return _result;
            }

            public System.IAsyncResult BegingetSharepointSites(getSharepointSitesRequest request, System.AsyncCallback callback, object asyncState)
            {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("getSharepointSites", _args, callback, asyncState);
                return _result;
            }
            
            public getSharepointSitesResponse EndgetSharepointSites(System.IAsyncResult result)
            {
                object[] _args = new object[0];
                getSharepointSitesResponse _result = ((getSharepointSitesResponse)(base.EndInvoke("getSharepointSites", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BegingetSharepointLibrariesPerSites(getSharepointLibrariesPerSitesRequest request, System.AsyncCallback callback, object asyncState)
            {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("getSharepointLibrariesPerSites", _args, callback, asyncState);
                return _result;
            }
            
            public getSharepointLibrariesPerSitesResponse EndgetSharepointLibrariesPerSites(System.IAsyncResult result)
            {
                object[] _args = new object[0];
                getSharepointLibrariesPerSitesResponse _result = ((getSharepointLibrariesPerSitesResponse)(base.EndInvoke("getSharepointLibrariesPerSites", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BegingetSharepointListsPerSites(getSharepointListsPerSitesRequest request, System.AsyncCallback callback, object asyncState)
            {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("getSharepointListsPerSites", _args, callback, asyncState);
                return _result;
            }
            
            public getSharepointListsPerSitesResponse EndgetSharepointListsPerSites(System.IAsyncResult result)
            {
                object[] _args = new object[0];
                getSharepointListsPerSitesResponse _result = ((getSharepointListsPerSitesResponse)(base.EndInvoke("getSharepointListsPerSites", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BegingetSharepointContentTypeInList(getSharepointContentTypeInListRequest request, System.AsyncCallback callback, object asyncState)
            {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("getSharepointContentTypeInList", _args, callback, asyncState);
                return _result;
            }
            
            public getSharepointContentTypeInListResponse EndgetSharepointContentTypeInList(System.IAsyncResult result)
            {
                object[] _args = new object[0];
                getSharepointContentTypeInListResponse _result = ((getSharepointContentTypeInListResponse)(base.EndInvoke("getSharepointContentTypeInList", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BegingetSharepointContentTypeFieldsInList(getSharepointContentTypeFieldsInListRequest request, System.AsyncCallback callback, object asyncState)
            {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("getSharepointContentTypeFieldsInList", _args, callback, asyncState);
                return _result;
            }
            
            public getSharepointContentTypeFieldsInListResponse EndgetSharepointContentTypeFieldsInList(System.IAsyncResult result)
            {
                object[] _args = new object[0];
                getSharepointContentTypeFieldsInListResponse _result = ((getSharepointContentTypeFieldsInListResponse)(base.EndInvoke("getSharepointContentTypeFieldsInList", _args, result)));
                return _result;
            }

            public System.IAsyncResult BegingetDocumentMetaData(getDocumentMetaDataRequest request, System.AsyncCallback callback, object asyncState)
            {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("getDocumentMetaData", _args, callback, asyncState);
                return _result;
            }
            
            public getDocumentMetaDataResponse EndgetDocumentMetaData(System.IAsyncResult result)
            {
                object[] _args = new object[0];
                getDocumentMetaDataResponse _result = ((getDocumentMetaDataResponse)(base.EndInvoke("getDocumentMetaData", _args, result)));
                return _result;
            }

            public System.IAsyncResult BegingetSharePointRecordHolds(getSharePointRecordHoldsRequest request, System.AsyncCallback callback, object asyncState)
            {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("getSharePointRecordHolds", _args, callback, asyncState);
                return _result;
            }

            public getSharePointRecordHoldsResponse EndgetSharePointRecordHolds(System.IAsyncResult result)
            {
                object[] _args = new object[0];
                getSharePointRecordHoldsResponse _result = ((getSharePointRecordHoldsResponse)(base.EndInvoke("getSharePointRecordHolds", _args, result)));
                return _result;
            }

            public System.IAsyncResult BegingetIPCProcesses(getIPCProcessesRequest request, System.AsyncCallback callback, object asyncState)
            {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("getIPCProcesses", _args, callback, asyncState);
                return _result;
            }
            
            public getIPCProcessesResponse EndgetIPCProcesses(System.IAsyncResult result)
            {
                object[] _args = new object[0];
                getIPCProcessesResponse _result = ((getIPCProcessesResponse)(base.EndInvoke("getIPCProcesses", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BegingetIPCProcessFields(getIPCProcessFieldsRequest request, System.AsyncCallback callback, object asyncState)
            {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("getIPCProcessFields", _args, callback, asyncState);
                return _result;
            }
            
            public getIPCProcessFieldsResponse EndgetIPCProcessFields(System.IAsyncResult result)
            {
                object[] _args = new object[0];
                getIPCProcessFieldsResponse _result = ((getIPCProcessFieldsResponse)(base.EndInvoke("getIPCProcessFields", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BegingetListNameById(getListNameByIdRequest request, System.AsyncCallback callback, object asyncState)
            {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("getListNameById", _args, callback, asyncState);
                return _result;
            }
            
            public getListNameByIdResponse EndgetListNameById(System.IAsyncResult result)
            {
                object[] _args = new object[0];
                getListNameByIdResponse _result = ((getListNameByIdResponse)(base.EndInvoke("getListNameById", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BegingetInfoPathMappingFields(getInfoPathMappingFieldsRequest request, System.AsyncCallback callback, object asyncState)
            {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("getInfoPathMappingFields", _args, callback, asyncState);
                return _result;
            }
            
            public getInfoPathMappingFieldsResponse EndgetInfoPathMappingFields(System.IAsyncResult result)
            {
                object[] _args = new object[0];
                getInfoPathMappingFieldsResponse _result = ((getInfoPathMappingFieldsResponse)(base.EndInvoke("getInfoPathMappingFields", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BegingetInfoPathMappingFieldsByLocation(getInfoPathMappingFieldsByLocationRequest request, System.AsyncCallback callback, object asyncState)
            {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("getInfoPathMappingFieldsByLocation", _args, callback, asyncState);
                return _result;
            }
            
            public getInfoPathMappingFieldsByLocationResponse EndgetInfoPathMappingFieldsByLocation(System.IAsyncResult result)
            {
                object[] _args = new object[0];
                getInfoPathMappingFieldsByLocationResponse _result = ((getInfoPathMappingFieldsByLocationResponse)(base.EndInvoke("getInfoPathMappingFieldsByLocation", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BegingetInfoPathViewsAndFields(getInfoPathViewsAndFieldsRequest request, System.AsyncCallback callback, object asyncState)
            {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("getInfoPathViewsAndFields", _args, callback, asyncState);
                return _result;
            }
            
            public getInfoPathViewsAndFieldsResponse EndgetInfoPathViewsAndFields(System.IAsyncResult result)
            {
                object[] _args = new object[0];
                getInfoPathViewsAndFieldsResponse _result = ((getInfoPathViewsAndFieldsResponse)(base.EndInvoke("getInfoPathViewsAndFields", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BegingetInfoPathViewsAndFieldsFromLocation(getInfoPathViewsAndFieldsFromLocationRequest request, System.AsyncCallback callback, object asyncState)
            {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("getInfoPathViewsAndFieldsFromLocation", _args, callback, asyncState);
                return _result;
            }
            
            public getInfoPathViewsAndFieldsFromLocationResponse EndgetInfoPathViewsAndFieldsFromLocation(System.IAsyncResult result)
            {
                object[] _args = new object[0];
                getInfoPathViewsAndFieldsFromLocationResponse _result = ((getInfoPathViewsAndFieldsFromLocationResponse)(base.EndInvoke("getInfoPathViewsAndFieldsFromLocation", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BegingetSPFieldDisplayNameByInternalName(getSPFieldDisplayNameByInternalNameRequest request, System.AsyncCallback callback, object asyncState)
            {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("getSPFieldDisplayNameByInternalName", _args, callback, asyncState);
                return _result;
            }
            
            public getSPFieldDisplayNameByInternalNameResponse EndgetSPFieldDisplayNameByInternalName(System.IAsyncResult result)
            {
                object[] _args = new object[0];
                getSPFieldDisplayNameByInternalNameResponse _result = ((getSPFieldDisplayNameByInternalNameResponse)(base.EndInvoke("getSPFieldDisplayNameByInternalName", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BegingetDocumentLibraryHtmlFiles(getDocumentLibraryHtmlFilesRequest request, System.AsyncCallback callback, object asyncState)
            {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("getDocumentLibraryHtmlFiles", _args, callback, asyncState);
                return _result;
            }
            
            public getDocumentLibraryHtmlFilesResponse EndgetDocumentLibraryHtmlFiles(System.IAsyncResult result)
            {
                object[] _args = new object[0];
                getDocumentLibraryHtmlFilesResponse _result = ((getDocumentLibraryHtmlFilesResponse)(base.EndInvoke("getDocumentLibraryHtmlFiles", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BegingetDocumentLibraryItemHTMLContent(getDocumentLibraryItemHTMLContentRequest request, System.AsyncCallback callback, object asyncState)
            {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("getDocumentLibraryItemHTMLContent", _args, callback, asyncState);
                return _result;
            }
            
            public getDocumentLibraryItemHTMLContentResponse EndgetDocumentLibraryItemHTMLContent(System.IAsyncResult result)
            {
                object[] _args = new object[0];
                getDocumentLibraryItemHTMLContentResponse _result = ((getDocumentLibraryItemHTMLContentResponse)(base.EndInvoke("getDocumentLibraryItemHTMLContent", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BegingetProcessRightsFromServer(getProcessRightsFromServerRequest request, System.AsyncCallback callback, object asyncState)
            {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("getProcessRightsFromServer", _args, callback, asyncState);
                return _result;
            }
            
            public getProcessRightsFromServerResponse EndgetProcessRightsFromServer(System.IAsyncResult result)
            {
                object[] _args = new object[0];
                getProcessRightsFromServerResponse _result = ((getProcessRightsFromServerResponse)(base.EndInvoke("getProcessRightsFromServer", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BegingetSharePointVersion(getSharePointVersionRequest request, System.AsyncCallback callback, object asyncState)
            {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("getSharePointVersion", _args, callback, asyncState);
                return _result;
            }
            
            public getSharePointVersionResponse EndgetSharePointVersion(System.IAsyncResult result)
            {
                object[] _args = new object[0];
                getSharePointVersionResponse _result = ((getSharePointVersionResponse)(base.EndInvoke("getSharePointVersion", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BegingetSharepointContentTypesForDocSets(getSharepointContentTypesForDocSetsRequest request, System.AsyncCallback callback, object asyncState)
            {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("getSharepointContentTypesForDocSets", _args, callback, asyncState);
                return _result;
            }
            
            public getSharepointContentTypesForDocSetsResponse EndgetSharepointContentTypesForDocSets(System.IAsyncResult result)
            {
                object[] _args = new object[0];
                getSharepointContentTypesForDocSetsResponse _result = ((getSharepointContentTypesForDocSetsResponse)(base.EndInvoke("getSharepointContentTypesForDocSets", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BegingetSharepointLibrariesPerSitesExcludingDocSets(getSharepointLibrariesPerSitesExcludingDocSetsRequest request, System.AsyncCallback callback, object asyncState)
            {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("getSharepointLibrariesPerSitesExcludingDocSets", _args, callback, asyncState);
                return _result;
            }
            
            public getSharepointLibrariesPerSitesExcludingDocSetsResponse EndgetSharepointLibrariesPerSitesExcludingDocSets(System.IAsyncResult result)
            {
                object[] _args = new object[0];
                getSharepointLibrariesPerSitesExcludingDocSetsResponse _result = ((getSharepointLibrariesPerSitesExcludingDocSetsResponse)(base.EndInvoke("getSharepointLibrariesPerSitesExcludingDocSets", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BegingetFolders(getFoldersRequest request, System.AsyncCallback callback, object asyncState)
            {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("getFolders", _args, callback, asyncState);
                return _result;
            }
            
            public getFoldersResponse EndgetFolders(System.IAsyncResult result)
            {
                object[] _args = new object[0];
                getFoldersResponse _result = ((getFoldersResponse)(base.EndInvoke("getFolders", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BegingetDocumentConversionTypes(getDocumentConversionTypesRequest request, System.AsyncCallback callback, object asyncState)
            {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("getDocumentConversionTypes", _args, callback, asyncState);
                return _result;
            }
            
            public getDocumentConversionTypesResponse EndgetDocumentConversionTypes(System.IAsyncResult result)
            {
                object[] _args = new object[0];
                getDocumentConversionTypesResponse _result = ((getDocumentConversionTypesResponse)(base.EndInvoke("getDocumentConversionTypes", _args, result)));
                return _result;
            }

            public System.IAsyncResult BegingetWebTemplates(getWebTemplatesRequest request, System.AsyncCallback callback, object asyncState)
            {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("getWebTemplates", _args, callback, asyncState);
                return _result;
            }
            
            public getWebTemplatesResponse EndgetWebTemplates(System.IAsyncResult result)
            {
                object[] _args = new object[0];
                getWebTemplatesResponse _result = ((getWebTemplatesResponse)(base.EndInvoke("getWebTemplates", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BegingetListTemplates(getListTemplatesRequest request, System.AsyncCallback callback, object asyncState)
            {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("getListTemplates", _args, callback, asyncState);
                return _result;
            }
            
            public getListTemplatesResponse EndgetListTemplates(System.IAsyncResult result)
            {
                object[] _args = new object[0];
                getListTemplatesResponse _result = ((getListTemplatesResponse)(base.EndInvoke("getListTemplates", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BegingetViewsFromInfoPathLocation(getViewsFromInfoPathLocationRequest request, System.AsyncCallback callback, object asyncState)
            {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("getViewsFromInfoPathLocation", _args, callback, asyncState);
                return _result;
            }
            
            public getViewsFromInfoPathLocationResponse EndgetViewsFromInfoPathLocation(System.IAsyncResult result)
            {
                object[] _args = new object[0];
                getViewsFromInfoPathLocationResponse _result = ((getViewsFromInfoPathLocationResponse)(base.EndInvoke("getViewsFromInfoPathLocation", _args, result)));
                return _result;
            }

            public System.IAsyncResult BegingetInfoPathForms(getInfoPathFormsRequest request, System.AsyncCallback callback, object asyncState)
            {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("getInfoPathForms", _args, callback, asyncState);
                return _result;
            }
            
            public getInfoPathFormsResponse EndgetInfoPathForms(System.IAsyncResult result)
            {
                object[] _args = new object[0];
                getInfoPathFormsResponse _result = ((getInfoPathFormsResponse)(base.EndInvoke("getInfoPathForms", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BegingetSharePointSiteAndRecordCentresEnvironmentFields(getSharePointSiteAndRecordCentresEnvironmentFieldsRequest request, System.AsyncCallback callback, object asyncState)
            {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("getSharePointSiteAndRecordCentresEnvironmentFields", _args, callback, asyncState);
                return _result;
            }
            
            public getSharePointSiteAndRecordCentresEnvironmentFieldsResponse EndgetSharePointSiteAndRecordCentresEnvironmentFields(System.IAsyncResult result)
            {
                object[] _args = new object[0];
                getSharePointSiteAndRecordCentresEnvironmentFieldsResponse _result = ((getSharePointSiteAndRecordCentresEnvironmentFieldsResponse)(base.EndInvoke("getSharePointSiteAndRecordCentresEnvironmentFields", _args, result)));
                return _result;
            }
        }
    }
}
