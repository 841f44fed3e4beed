namespace SourceCode.WebDesigner.Designer.Events.SmartWizard.SmartWizardWebService {
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="SmartWizardWebService.ServiceSoap")]
    public interface ServiceSoap {
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/executeSmartObject", ReplyAction="*")]
        System.IAsyncResult BeginexecuteSmartObject(SourceCode.WebDesigner.Designer.Events.SmartWizard.SmartWizardWebService.executeSmartObjectRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.WebDesigner.Designer.Events.SmartWizard.SmartWizardWebService.executeSmartObjectResponse EndexecuteSmartObject(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getSmartObjectInputs", ReplyAction="*")]
        System.IAsyncResult BegingetSmartObjectInputs(SourceCode.WebDesigner.Designer.Events.SmartWizard.SmartWizardWebService.getSmartObjectInputsRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.WebDesigner.Designer.Events.SmartWizard.SmartWizardWebService.getSmartObjectInputsResponse EndgetSmartObjectInputs(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getSmartObjectReturns", ReplyAction="*")]
        System.IAsyncResult BegingetSmartObjectReturns(SourceCode.WebDesigner.Designer.Events.SmartWizard.SmartWizardWebService.getSmartObjectReturnsRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.WebDesigner.Designer.Events.SmartWizard.SmartWizardWebService.getSmartObjectReturnsResponse EndgetSmartObjectReturns(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getSmartObjectTypes", ReplyAction="*")]
        System.IAsyncResult BegingetSmartObjectTypes(SourceCode.WebDesigner.Designer.Events.SmartWizard.SmartWizardWebService.getSmartObjectTypesRequest request, System.AsyncCallback callback, object asyncState);
        
        SourceCode.WebDesigner.Designer.Events.SmartWizard.SmartWizardWebService.getSmartObjectTypesResponse EndgetSmartObjectTypes(System.IAsyncResult result);
    }
}
#pragma warning restore 1591
