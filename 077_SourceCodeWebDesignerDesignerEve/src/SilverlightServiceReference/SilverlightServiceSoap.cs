namespace SourceCode.WebDesigner.Designer.Events.SilverlightServiceReference {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="SilverlightServiceReference.SilverlightServiceSoap")]
    public interface SilverlightServiceSoap {
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getSharepointSiteList", ReplyAction="*")]
        System.IAsyncResult BegingetSharepointSiteList(getSharepointSiteListRequest request, System.AsyncCallback callback, object asyncState);
        
        getSharepointSiteListResponse EndgetSharepointSiteList(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getSharepointList", ReplyAction="*")]
        System.IAsyncResult BegingetSharepointList(getSharepointListRequest request, System.AsyncCallback callback, object asyncState);
        
        getSharepointListResponse EndgetSharepointList(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getSharepointContentType", ReplyAction="*")]
        System.IAsyncResult BegingetSharepointContentType(getSharepointContentTypeRequest request, System.AsyncCallback callback, object asyncState);
        
        getSharepointContentTypeResponse EndgetSharepointContentType(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getSharepointContentTypeFields", ReplyAction="*")]
        System.IAsyncResult BegingetSharepointContentTypeFields(getSharepointContentTypeFieldsRequest request, System.AsyncCallback callback, object asyncState);
        
        getSharepointContentTypeFieldsResponse EndgetSharepointContentTypeFields(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getFieldsForReferenceEvent", ReplyAction="*")]
        System.IAsyncResult BegingetFieldsForReferenceEvent(getFieldsForReferenceEventRequest request, System.AsyncCallback callback, object asyncState);
        
        getFieldsForReferenceEventResponse EndgetFieldsForReferenceEvent(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getSharepointSites", ReplyAction="*")]
        System.IAsyncResult BegingetSharepointSites(getSharepointSitesRequest request, System.AsyncCallback callback, object asyncState);
        
        getSharepointSitesResponse EndgetSharepointSites(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getSharepointLibrariesPerSites", ReplyAction="*")]
        System.IAsyncResult BegingetSharepointLibrariesPerSites(getSharepointLibrariesPerSitesRequest request, System.AsyncCallback callback, object asyncState);
        
        getSharepointLibrariesPerSitesResponse EndgetSharepointLibrariesPerSites(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getSharepointListsPerSites", ReplyAction="*")]
        System.IAsyncResult BegingetSharepointListsPerSites(getSharepointListsPerSitesRequest request, System.AsyncCallback callback, object asyncState);
        
        getSharepointListsPerSitesResponse EndgetSharepointListsPerSites(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getSharepointContentTypeInList", ReplyAction="*")]
        System.IAsyncResult BegingetSharepointContentTypeInList(getSharepointContentTypeInListRequest request, System.AsyncCallback callback, object asyncState);
        
        getSharepointContentTypeInListResponse EndgetSharepointContentTypeInList(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getSharepointContentTypeFieldsInList", ReplyAction="*")]
        System.IAsyncResult BegingetSharepointContentTypeFieldsInList(getSharepointContentTypeFieldsInListRequest request, System.AsyncCallback callback, object asyncState);
        
        getSharepointContentTypeFieldsInListResponse EndgetSharepointContentTypeFieldsInList(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getDocumentMetaData", ReplyAction="*")]
        System.IAsyncResult BegingetDocumentMetaData(getDocumentMetaDataRequest request, System.AsyncCallback callback, object asyncState);
        
        getDocumentMetaDataResponse EndgetDocumentMetaData(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getSharePointRecordHolds", ReplyAction="*")]
        System.IAsyncResult BegingetSharePointRecordHolds(getSharePointRecordHoldsRequest request, System.AsyncCallback callback, object asyncState);
        
        getSharePointRecordHoldsResponse EndgetSharePointRecordHolds(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getIPCProcesses", ReplyAction="*")]
        System.IAsyncResult BegingetIPCProcesses(getIPCProcessesRequest request, System.AsyncCallback callback, object asyncState);
        
        getIPCProcessesResponse EndgetIPCProcesses(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getIPCProcessFields", ReplyAction="*")]
        System.IAsyncResult BegingetIPCProcessFields(getIPCProcessFieldsRequest request, System.AsyncCallback callback, object asyncState);
        
        getIPCProcessFieldsResponse EndgetIPCProcessFields(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getListNameById", ReplyAction="*")]
        System.IAsyncResult BegingetListNameById(getListNameByIdRequest request, System.AsyncCallback callback, object asyncState);
        
        getListNameByIdResponse EndgetListNameById(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getInfoPathMappingFields", ReplyAction="*")]
        System.IAsyncResult BegingetInfoPathMappingFields(getInfoPathMappingFieldsRequest request, System.AsyncCallback callback, object asyncState);
        
        getInfoPathMappingFieldsResponse EndgetInfoPathMappingFields(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getInfoPathMappingFieldsByLocation", ReplyAction="*")]
        System.IAsyncResult BegingetInfoPathMappingFieldsByLocation(getInfoPathMappingFieldsByLocationRequest request, System.AsyncCallback callback, object asyncState);
        
        getInfoPathMappingFieldsByLocationResponse EndgetInfoPathMappingFieldsByLocation(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getInfoPathViewsAndFields", ReplyAction="*")]
        System.IAsyncResult BegingetInfoPathViewsAndFields(getInfoPathViewsAndFieldsRequest request, System.AsyncCallback callback, object asyncState);
        
        getInfoPathViewsAndFieldsResponse EndgetInfoPathViewsAndFields(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getInfoPathViewsAndFieldsFromLocation", ReplyAction="*")]
        System.IAsyncResult BegingetInfoPathViewsAndFieldsFromLocation(getInfoPathViewsAndFieldsFromLocationRequest request, System.AsyncCallback callback, object asyncState);
        
        getInfoPathViewsAndFieldsFromLocationResponse EndgetInfoPathViewsAndFieldsFromLocation(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getSPFieldDisplayNameByInternalName", ReplyAction="*")]
        System.IAsyncResult BegingetSPFieldDisplayNameByInternalName(getSPFieldDisplayNameByInternalNameRequest request, System.AsyncCallback callback, object asyncState);
        
        getSPFieldDisplayNameByInternalNameResponse EndgetSPFieldDisplayNameByInternalName(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getDocumentLibraryHtmlFiles", ReplyAction="*")]
        System.IAsyncResult BegingetDocumentLibraryHtmlFiles(getDocumentLibraryHtmlFilesRequest request, System.AsyncCallback callback, object asyncState);
        
        getDocumentLibraryHtmlFilesResponse EndgetDocumentLibraryHtmlFiles(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getDocumentLibraryItemHTMLContent", ReplyAction="*")]
        System.IAsyncResult BegingetDocumentLibraryItemHTMLContent(getDocumentLibraryItemHTMLContentRequest request, System.AsyncCallback callback, object asyncState);
        
        getDocumentLibraryItemHTMLContentResponse EndgetDocumentLibraryItemHTMLContent(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getSharePointVersion", ReplyAction="*")]
        System.IAsyncResult BegingetSharePointVersion(getSharePointVersionRequest request, System.AsyncCallback callback, object asyncState);
        
        getSharePointVersionResponse EndgetSharePointVersion(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getSharepointContentTypesForDocSets", ReplyAction="*")]
        System.IAsyncResult BegingetSharepointContentTypesForDocSets(getSharepointContentTypesForDocSetsRequest request, System.AsyncCallback callback, object asyncState);
        
        getSharepointContentTypesForDocSetsResponse EndgetSharepointContentTypesForDocSets(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getSharepointLibrariesPerSitesExcludingDocSets", ReplyAction="*")]
        System.IAsyncResult BegingetSharepointLibrariesPerSitesExcludingDocSets(getSharepointLibrariesPerSitesExcludingDocSetsRequest request, System.AsyncCallback callback, object asyncState);
        
        getSharepointLibrariesPerSitesExcludingDocSetsResponse EndgetSharepointLibrariesPerSitesExcludingDocSets(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getFolders", ReplyAction="*")]
        System.IAsyncResult BegingetFolders(getFoldersRequest request, System.AsyncCallback callback, object asyncState);
        
        getFoldersResponse EndgetFolders(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getDocumentConversionTypes", ReplyAction="*")]
        System.IAsyncResult BegingetDocumentConversionTypes(getDocumentConversionTypesRequest request, System.AsyncCallback callback, object asyncState);
        
        getDocumentConversionTypesResponse EndgetDocumentConversionTypes(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getWebTemplates", ReplyAction="*")]
        System.IAsyncResult BegingetWebTemplates(getWebTemplatesRequest request, System.AsyncCallback callback, object asyncState);
        
        getWebTemplatesResponse EndgetWebTemplates(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getListTemplates", ReplyAction="*")]
        System.IAsyncResult BegingetListTemplates(getListTemplatesRequest request, System.AsyncCallback callback, object asyncState);
        
        getListTemplatesResponse EndgetListTemplates(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getViewsFromInfoPathLocation", ReplyAction="*")]
        System.IAsyncResult BegingetViewsFromInfoPathLocation(getViewsFromInfoPathLocationRequest request, System.AsyncCallback callback, object asyncState);
        
        getViewsFromInfoPathLocationResponse EndgetViewsFromInfoPathLocation(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getInfoPathForms", ReplyAction="*")]
        System.IAsyncResult BegingetInfoPathForms(getInfoPathFormsRequest request, System.AsyncCallback callback, object asyncState);
        
        getInfoPathFormsResponse EndgetInfoPathForms(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getSharePointSiteAndRecordCentresEnvironmentFields", ReplyAction="*")]
        System.IAsyncResult BegingetSharePointSiteAndRecordCentresEnvironmentFields(getSharePointSiteAndRecordCentresEnvironmentFieldsRequest request, System.AsyncCallback callback, object asyncState);
        
        getSharePointSiteAndRecordCentresEnvironmentFieldsResponse EndgetSharePointSiteAndRecordCentresEnvironmentFields(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getSharepointFormLibrariesPerSites", ReplyAction="*")]
        System.IAsyncResult BegingetSharepointFormLibrariesPerSites(getSharepointFormLibrariesPerSitesRequest request, System.AsyncCallback callback, object asyncState);
        
        getSharepointFormLibrariesPerSitesResponse EndgetSharepointFormLibrariesPerSites(System.IAsyncResult result);
    }
}
