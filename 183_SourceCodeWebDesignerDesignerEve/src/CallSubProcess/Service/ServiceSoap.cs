#pragma warning disable 1591

namespace SourceCode.WebDesigner.Designer.Events.CallSubProcess.Service {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="Service.ServiceSoap")]
    public interface ServiceSoap {
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getIPCProcesses", ReplyAction="*")]
        System.IAsyncResult BegingetIPCProcesses(getIPCProcessesRequest request, System.AsyncCallback callback, object asyncState);
        
        getIPCProcessesResponse EndgetIPCProcesses(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getIPCProcessesOnDemand", ReplyAction="*")]
        System.IAsyncResult BegingetIPCProcessesOnDemand(getIPCProcessesOnDemandRequest request, System.AsyncCallback callback, object asyncState);
        
        getIPCProcessesOnDemandResponse EndgetIPCProcessesOnDemand(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getIPCProcessFields", ReplyAction="*")]
        System.IAsyncResult BegingetIPCProcessFields(getIPCProcessFieldsRequest request, System.AsyncCallback callback, object asyncState);
        
        getIPCProcessFieldsResponse EndgetIPCProcessFields(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getIPCProcessFieldsOnDemand", ReplyAction="*")]
        System.IAsyncResult BegingetIPCProcessFieldsOnDemand(getIPCProcessFieldsOnDemandRequest request, System.AsyncCallback callback, object asyncState);
        
        getIPCProcessFieldsOnDemandResponse EndgetIPCProcessFieldsOnDemand(System.IAsyncResult result);
    }
}

#pragma warning restore 1591
