namespace SourceCode.Viewflow.Controls.VFService {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="VFService.WSViewFlowSoap")]
    public interface WSViewFlowSoap {

        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetLayoutXML", ReplyAction="*")]
        System.IAsyncResult BeginGetLayoutXML(SourceCode.Viewflow.Controls.VFService.GetLayoutXMLRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.Viewflow.Controls.VFService.GetLayoutXMLResponse EndGetLayoutXML(System.IAsyncResult result);

        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetInstanceXML", ReplyAction="*")]
        System.IAsyncResult BeginGetInstanceXML(SourceCode.Viewflow.Controls.VFService.GetInstanceXMLRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.Viewflow.Controls.VFService.GetInstanceXMLResponse EndGetInstanceXML(System.IAsyncResult result);

        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetIPCDestinationProcInfo", ReplyAction="*")]
        System.IAsyncResult BeginGetIPCDestinationProcInfo(SourceCode.Viewflow.Controls.VFService.GetIPCDestinationProcInfoRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.Viewflow.Controls.VFService.GetIPCDestinationProcInfoResponse EndGetIPCDestinationProcInfo(System.IAsyncResult result);

        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetActivityInstanceData", ReplyAction="*")]
        System.IAsyncResult BeginGetActivityInstanceData(SourceCode.Viewflow.Controls.VFService.GetActivityInstanceDataRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.Viewflow.Controls.VFService.GetActivityInstanceDataResponse EndGetActivityInstanceData(System.IAsyncResult result);

        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetProcessInstanceData", ReplyAction="*")]
        System.IAsyncResult BeginGetProcessInstanceData(SourceCode.Viewflow.Controls.VFService.GetProcessInstanceDataRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.Viewflow.Controls.VFService.GetProcessInstanceDataResponse EndGetProcessInstanceData(System.IAsyncResult result);

        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetActivityInstanceParticipants", ReplyAction="*")]
        System.IAsyncResult BeginGetActivityInstanceParticipants(SourceCode.Viewflow.Controls.VFService.GetActivityInstanceParticipantsRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.Viewflow.Controls.VFService.GetActivityInstanceParticipantsResponse EndGetActivityInstanceParticipants(System.IAsyncResult result);

        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetDefaultViewType", ReplyAction="*")]
        System.IAsyncResult BeginGetDefaultViewType(SourceCode.Viewflow.Controls.VFService.GetDefaultViewTypeRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.Viewflow.Controls.VFService.GetDefaultViewTypeResponse EndGetDefaultViewType(System.IAsyncResult result);

        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetWorkflowComments", ReplyAction="*")]
        System.IAsyncResult BeginGetWorkflowComments(SourceCode.Viewflow.Controls.VFService.GetWorkflowCommentsRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.Viewflow.Controls.VFService.GetWorkflowCommentsResponse EndGetWorkflowComments(System.IAsyncResult result);

        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetWorkflowAttachments", ReplyAction="*")]
        System.IAsyncResult BeginGetWorkflowAttachments(SourceCode.Viewflow.Controls.VFService.GetWorkflowAttachmentsRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.Viewflow.Controls.VFService.GetWorkflowAttachmentsResponse EndGetWorkflowAttachments(System.IAsyncResult result);
    }
}
