namespace SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="Service.SilverlightServiceSoap")]
    public interface SilverlightServiceSoap {
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getSharepointSiteList", ReplyAction="*")]
        System.IAsyncResult BegingetSharepointSiteList(SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getSharepointSiteListRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getSharepointSiteListResponse EndgetSharepointSiteList(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getSharepointList", ReplyAction="*")]
        System.IAsyncResult BegingetSharepointList(SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getSharepointListRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getSharepointListResponse EndgetSharepointList(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getSharepointContentType", ReplyAction="*")]
        System.IAsyncResult BegingetSharepointContentType(SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getSharepointContentTypeRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getSharepointContentTypeResponse EndgetSharepointContentType(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getSharepointContentTypeFields", ReplyAction="*")]
        System.IAsyncResult BegingetSharepointContentTypeFields(SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getSharepointContentTypeFieldsRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getSharepointContentTypeFieldsResponse EndgetSharepointContentTypeFields(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getFieldsForReferenceEvent", ReplyAction="*")]
        System.IAsyncResult BegingetFieldsForReferenceEvent(SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getFieldsForReferenceEventRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getFieldsForReferenceEventResponse EndgetFieldsForReferenceEvent(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getSharepointSites", ReplyAction="*")]
        System.IAsyncResult BegingetSharepointSites(SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getSharepointSitesRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getSharepointSitesResponse EndgetSharepointSites(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getSharepointLibrariesPerSites", ReplyAction="*")]
        System.IAsyncResult BegingetSharepointLibrariesPerSites(SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getSharepointLibrariesPerSitesRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getSharepointLibrariesPerSitesResponse EndgetSharepointLibrariesPerSites(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getSharepointListsPerSites", ReplyAction="*")]
        System.IAsyncResult BegingetSharepointListsPerSites(SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getSharepointListsPerSitesRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getSharepointListsPerSitesResponse EndgetSharepointListsPerSites(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getSharepointContentTypeInList", ReplyAction="*")]
        System.IAsyncResult BegingetSharepointContentTypeInList(SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getSharepointContentTypeInListRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getSharepointContentTypeInListResponse EndgetSharepointContentTypeInList(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getSharepointContentTypeFieldsInList", ReplyAction="*")]
        System.IAsyncResult BegingetSharepointContentTypeFieldsInList(SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getSharepointContentTypeFieldsInListRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getSharepointContentTypeFieldsInListResponse EndgetSharepointContentTypeFieldsInList(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getDocumentMetaData", ReplyAction="*")]
        System.IAsyncResult BegingetDocumentMetaData(SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getDocumentMetaDataRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getDocumentMetaDataResponse EndgetDocumentMetaData(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getSharePointRecordHolds", ReplyAction="*")]
        System.IAsyncResult BegingetSharePointRecordHolds(SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getSharePointRecordHoldsRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getSharePointRecordHoldsResponse EndgetSharePointRecordHolds(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getIPCProcesses", ReplyAction="*")]
        System.IAsyncResult BegingetIPCProcesses(SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getIPCProcessesRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getIPCProcessesResponse EndgetIPCProcesses(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getIPCProcessFields", ReplyAction="*")]
        System.IAsyncResult BegingetIPCProcessFields(SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getIPCProcessFieldsRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getIPCProcessFieldsResponse EndgetIPCProcessFields(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getListNameById", ReplyAction="*")]
        System.IAsyncResult BegingetListNameById(SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getListNameByIdRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getListNameByIdResponse EndgetListNameById(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getInfoPathMappingFields", ReplyAction="*")]
        System.IAsyncResult BegingetInfoPathMappingFields(SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getInfoPathMappingFieldsRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getInfoPathMappingFieldsResponse EndgetInfoPathMappingFields(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getInfoPathMappingFieldsByLocation", ReplyAction="*")]
        System.IAsyncResult BegingetInfoPathMappingFieldsByLocation(SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getInfoPathMappingFieldsByLocationRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getInfoPathMappingFieldsByLocationResponse EndgetInfoPathMappingFieldsByLocation(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getInfoPathViewsAndFields", ReplyAction="*")]
        System.IAsyncResult BegingetInfoPathViewsAndFields(SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getInfoPathViewsAndFieldsRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getInfoPathViewsAndFieldsResponse EndgetInfoPathViewsAndFields(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getInfoPathViewsAndFieldsFromLocation", ReplyAction="*")]
        System.IAsyncResult BegingetInfoPathViewsAndFieldsFromLocation(SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getInfoPathViewsAndFieldsFromLocationRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getInfoPathViewsAndFieldsFromLocationResponse EndgetInfoPathViewsAndFieldsFromLocation(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getSPFieldDisplayNameByInternalName", ReplyAction="*")]
        System.IAsyncResult BegingetSPFieldDisplayNameByInternalName(SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getSPFieldDisplayNameByInternalNameRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getSPFieldDisplayNameByInternalNameResponse EndgetSPFieldDisplayNameByInternalName(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getDocumentLibraryHtmlFiles", ReplyAction="*")]
        System.IAsyncResult BegingetDocumentLibraryHtmlFiles(SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getDocumentLibraryHtmlFilesRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getDocumentLibraryHtmlFilesResponse EndgetDocumentLibraryHtmlFiles(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getDocumentLibraryItemHTMLContent", ReplyAction="*")]
        System.IAsyncResult BegingetDocumentLibraryItemHTMLContent(SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getDocumentLibraryItemHTMLContentRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getDocumentLibraryItemHTMLContentResponse EndgetDocumentLibraryItemHTMLContent(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getProcessRightsFromServer", ReplyAction="*")]
        System.IAsyncResult BegingetProcessRightsFromServer(SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getProcessRightsFromServerRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getProcessRightsFromServerResponse EndgetProcessRightsFromServer(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getSharePointVersion", ReplyAction="*")]
        System.IAsyncResult BegingetSharePointVersion(SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getSharePointVersionRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getSharePointVersionResponse EndgetSharePointVersion(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getSharepointContentTypesForDocSets", ReplyAction="*")]
        System.IAsyncResult BegingetSharepointContentTypesForDocSets(SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getSharepointContentTypesForDocSetsRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getSharepointContentTypesForDocSetsResponse EndgetSharepointContentTypesForDocSets(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getSharepointLibrariesPerSitesExcludingDocSets", ReplyAction="*")]
        System.IAsyncResult BegingetSharepointLibrariesPerSitesExcludingDocSets(SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getSharepointLibrariesPerSitesExcludingDocSetsRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getSharepointLibrariesPerSitesExcludingDocSetsResponse EndgetSharepointLibrariesPerSitesExcludingDocSets(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getFolders", ReplyAction="*")]
        System.IAsyncResult BegingetFolders(SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getFoldersRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getFoldersResponse EndgetFolders(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getDocumentConversionTypes", ReplyAction="*")]
        System.IAsyncResult BegingetDocumentConversionTypes(SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getDocumentConversionTypesRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getDocumentConversionTypesResponse EndgetDocumentConversionTypes(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getWebTemplates", ReplyAction="*")]
        System.IAsyncResult BegingetWebTemplates(SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getWebTemplatesRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getWebTemplatesResponse EndgetWebTemplates(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getListTemplates", ReplyAction="*")]
        System.IAsyncResult BegingetListTemplates(SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getListTemplatesRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getListTemplatesResponse EndgetListTemplates(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getViewsFromInfoPathLocation", ReplyAction="*")]
        System.IAsyncResult BegingetViewsFromInfoPathLocation(SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getViewsFromInfoPathLocationRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getViewsFromInfoPathLocationResponse EndgetViewsFromInfoPathLocation(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getInfoPathForms", ReplyAction="*")]
        System.IAsyncResult BegingetInfoPathForms(SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getInfoPathFormsRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getInfoPathFormsResponse EndgetInfoPathForms(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getSharePointSiteAndRecordCentresEnvironmentFields", ReplyAction="*")]
        System.IAsyncResult BegingetSharePointSiteAndRecordCentresEnvironmentFields(SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getSharePointSiteAndRecordCentresEnvironmentFieldsRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getSharePointSiteAndRecordCentresEnvironmentFieldsResponse EndgetSharePointSiteAndRecordCentresEnvironmentFields(System.IAsyncResult result);
    }
}
