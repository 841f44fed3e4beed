namespace SourceCode.WebDesigner.Designer.Events.CRM.Service {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="Service.CRMWebServiceSoap")]
    public interface CRMWebServiceSoap {
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetEntities", ReplyAction="*")]
        System.IAsyncResult BeginGetEntities(SourceCode.WebDesigner.Designer.Events.CRM.Service.GetEntitiesRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.WebDesigner.Designer.Events.CRM.Service.GetEntitiesResponse EndGetEntities(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetAttributes", ReplyAction="*")]
        System.IAsyncResult BeginGetAttributes(SourceCode.WebDesigner.Designer.Events.CRM.Service.GetAttributesRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.WebDesigner.Designer.Events.CRM.Service.GetAttributesResponse EndGetAttributes(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetEnvironmentDefaults", ReplyAction="*")]
        System.IAsyncResult BeginGetEnvironmentDefaults(SourceCode.WebDesigner.Designer.Events.CRM.Service.GetEnvironmentDefaultsRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.WebDesigner.Designer.Events.CRM.Service.GetEnvironmentDefaultsResponse EndGetEnvironmentDefaults(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/CheckCrmSdk", ReplyAction="*")]
        System.IAsyncResult BeginCheckCrmSdk(System.AsyncCallback callback, object asyncState);
        
        bool EndCheckCrmSdk(System.IAsyncResult result);
    }
}
