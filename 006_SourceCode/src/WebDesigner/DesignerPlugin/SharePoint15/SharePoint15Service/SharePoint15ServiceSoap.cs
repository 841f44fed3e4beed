namespace SourceCode.WebDesigner.DesignerPlugin.SharePoint15.SharePoint15Service {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="SharePoint15Service.SharePoint15ServiceSoap")]
    public interface SharePoint15ServiceSoap {
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/CheckIfDeployed", ReplyAction="*")]
        System.IAsyncResult BeginCheckIfDeployed(SourceCode.WebDesigner.DesignerPlugin.SharePoint15.SharePoint15Service.CheckIfDeployedRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.WebDesigner.DesignerPlugin.SharePoint15.SharePoint15Service.CheckIfDeployedResponse EndCheckIfDeployed(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetAvailableRemoteEvents", ReplyAction="*")]
        System.IAsyncResult BeginGetAvailableRemoteEvents(SourceCode.WebDesigner.DesignerPlugin.SharePoint15.SharePoint15Service.GetAvailableRemoteEventsRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.WebDesigner.DesignerPlugin.SharePoint15.SharePoint15Service.GetAvailableRemoteEventsResponse EndGetAvailableRemoteEvents(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetSettingsEvents", ReplyAction="*")]
        System.IAsyncResult BeginGetSettingsEvents(SourceCode.WebDesigner.DesignerPlugin.SharePoint15.SharePoint15Service.GetSettingsEventsRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.WebDesigner.DesignerPlugin.SharePoint15.SharePoint15Service.GetSettingsEventsResponse EndGetSettingsEvents(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetSmartObjectPropertyFieldsXml", ReplyAction="*")]
        System.IAsyncResult BeginGetSmartObjectPropertyFieldsXml(SourceCode.WebDesigner.DesignerPlugin.SharePoint15.SharePoint15Service.GetSmartObjectPropertyFieldsXmlRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.WebDesigner.DesignerPlugin.SharePoint15.SharePoint15Service.GetSmartObjectPropertyFieldsXmlResponse EndGetSmartObjectPropertyFieldsXml(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetWorkflowEvents", ReplyAction="*")]
        System.IAsyncResult BeginGetWorkflowEvents(SourceCode.WebDesigner.DesignerPlugin.SharePoint15.SharePoint15Service.GetWorkflowEventsRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.WebDesigner.DesignerPlugin.SharePoint15.SharePoint15Service.GetWorkflowEventsResponse EndGetWorkflowEvents(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetSPListFields", ReplyAction="*")]
        System.IAsyncResult BeginGetSPListFields(SourceCode.WebDesigner.DesignerPlugin.SharePoint15.SharePoint15Service.GetSPListFieldsRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.WebDesigner.DesignerPlugin.SharePoint15.SharePoint15Service.GetSPListFieldsResponse EndGetSPListFields(System.IAsyncResult result);
    }
}
