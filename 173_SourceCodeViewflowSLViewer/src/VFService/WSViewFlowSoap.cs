namespace SourceCode.Viewflow.SLViewer.VFService {
    using System;
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="VFService.WSViewFlowSoap")]
    public interface WSViewFlowSoap {
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetLayoutXML", ReplyAction="*")]
        System.IAsyncResult BeginGetLayoutXML(SourceCode.Viewflow.SLViewer.VFService.GetLayoutXMLRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.Viewflow.SLViewer.VFService.GetLayoutXMLResponse EndGetLayoutXML(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetInstanceXML", ReplyAction="*")]
        System.IAsyncResult BeginGetInstanceXML(SourceCode.Viewflow.SLViewer.VFService.GetInstanceXMLRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.Viewflow.SLViewer.VFService.GetInstanceXMLResponse EndGetInstanceXML(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetIPCDestinationProcInfo", ReplyAction="*")]
        System.IAsyncResult BeginGetIPCDestinationProcInfo(SourceCode.Viewflow.SLViewer.VFService.GetIPCDestinationProcInfoRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.Viewflow.SLViewer.VFService.GetIPCDestinationProcInfoResponse EndGetIPCDestinationProcInfo(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetActivityInstanceData", ReplyAction="*")]
        System.IAsyncResult BeginGetActivityInstanceData(SourceCode.Viewflow.SLViewer.VFService.GetActivityInstanceDataRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.Viewflow.SLViewer.VFService.GetActivityInstanceDataResponse EndGetActivityInstanceData(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetProcessInstanceData", ReplyAction="*")]
        System.IAsyncResult BeginGetProcessInstanceData(SourceCode.Viewflow.SLViewer.VFService.GetProcessInstanceDataRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.Viewflow.SLViewer.VFService.GetProcessInstanceDataResponse EndGetProcessInstanceData(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetActivityInstanceParticipants", ReplyAction="*")]
        System.IAsyncResult BeginGetActivityInstanceParticipants(SourceCode.Viewflow.SLViewer.VFService.GetActivityInstanceParticipantsRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.Viewflow.SLViewer.VFService.GetActivityInstanceParticipantsResponse EndGetActivityInstanceParticipants(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetDefaultViewType", ReplyAction="*")]
        System.IAsyncResult BeginGetDefaultViewType(SourceCode.Viewflow.SLViewer.VFService.GetDefaultViewTypeRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.Viewflow.SLViewer.VFService.GetDefaultViewTypeResponse EndGetDefaultViewType(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetWorkflowCommentsAndAttachments", ReplyAction="*")]
        System.IAsyncResult BeginGetWorkflowCommentsAndAttachments(SourceCode.Viewflow.SLViewer.VFService.GetWorkflowCommentsAndAttachmentsRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.Viewflow.SLViewer.VFService.GetWorkflowCommentsAndAttachmentsResponse EndGetWorkflowCommentsAndAttachments(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetWorkflowAttachmentFileData", ReplyAction="*")]
        System.IAsyncResult BeginGetWorkflowAttachmentFileData(SourceCode.Viewflow.SLViewer.VFService.GetWorkflowAttachmentFileDataRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.Viewflow.SLViewer.VFService.GetWorkflowAttachmentFileDataResponse EndGetWorkflowAttachmentFileData(System.IAsyncResult result);
    }
}
