namespace SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service {
    #pragma warning disable 1591

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="Service.ActiveDirectoryWebServiceSoap")]
    public interface ActiveDirectoryWebServiceSoap {
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getAdditionalADProperties", ReplyAction="*")]
        System.IAsyncResult BegingetAdditionalADProperties(getAdditionalADPropertiesRequest request, System.AsyncCallback callback, object asyncState);
        
        getAdditionalADPropertiesResponse EndgetAdditionalADProperties(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getDefaultDomain", ReplyAction="*")]
        System.IAsyncResult BegingetDefaultDomain(getDefaultDomainRequest request, System.AsyncCallback callback, object asyncState);
        
        getDefaultDomainResponse EndgetDefaultDomain(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getDefaultOU", ReplyAction="*")]
        System.IAsyncResult BegingetDefaultOU(getDefaultOURequest request, System.AsyncCallback callback, object asyncState);
        
        getDefaultOUResponse EndgetDefaultOU(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getRootADItems", ReplyAction="*")]
        System.IAsyncResult BegingetRootADItems(getRootADItemsRequest request, System.AsyncCallback callback, object asyncState);
        
        getRootADItemsResponse EndgetRootADItems(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/getChildren", ReplyAction="*")]
        System.IAsyncResult BegingetChildren(getChildrenRequest request, System.AsyncCallback callback, object asyncState);
        
        getChildrenResponse EndgetChildren(System.IAsyncResult result);
    }
    #pragma warning restore 1591
}
