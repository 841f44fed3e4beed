namespace SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="getAdditionalADPropertiesRequestBody", Namespace="http://SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service/")]
    public partial class getAdditionalADPropertiesRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string smartObjectServerConnection;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public string MethodName;
        
        public getAdditionalADPropertiesRequestBody() {
        }
        
        public getAdditionalADPropertiesRequestBody(string smartObjectServerConnection, string MethodName) {
            this.smartObjectServerConnection = smartObjectServerConnection;
            this.MethodName = MethodName;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="getChildrenRequestBody", Namespace="http://SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service/")]
    public partial class getChildrenRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string path;
        
        public getChildrenRequestBody() {
        }
        
        public getChildrenRequestBody(string path) {
            this.path = path;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="getDefaultDomainRequestBody", Namespace="http://SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service/")]
    public partial class getDefaultDomainRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string smartObjectServerConnection;
        
        public getDefaultDomainRequestBody() {
        }
        
        public getDefaultDomainRequestBody(string smartObjectServerConnection) {
            this.smartObjectServerConnection = smartObjectServerConnection;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="getDefaultOURequestBody", Namespace="http://SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service/")]
    public partial class getDefaultOURequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string smartObjectServerConnection;
        
        public getDefaultOURequestBody() {
        }
        
        public getDefaultOURequestBody(string smartObjectServerConnection) {
            this.smartObjectServerConnection = smartObjectServerConnection;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="getRootADItemsRequestBody", Namespace="http://SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service/")]
    public partial class getRootADItemsRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public System.Nullable<ADBrowserMode> mode;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public string defaultDomain;
        
        public getRootADItemsRequestBody() {
        }
        
        public getRootADItemsRequestBody(System.Nullable<ADBrowserMode> mode, string defaultDomain) {
            this.mode = mode;
            this.defaultDomain = defaultDomain;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="getAdditionalADPropertiesResponseBody", Namespace="http://SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service/")]
    public partial class getAdditionalADPropertiesResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string getAdditionalADPropertiesResult;
        
        public getAdditionalADPropertiesResponseBody() {
        }
        
        public getAdditionalADPropertiesResponseBody(string getAdditionalADPropertiesResult) {
            this.getAdditionalADPropertiesResult = getAdditionalADPropertiesResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="getDefaultDomainResponseBody", Namespace="http://SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service/")]
    public partial class getDefaultDomainResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string getDefaultDomainResult;
        
        public getDefaultDomainResponseBody() {
        }
        
        public getDefaultDomainResponseBody(string getDefaultDomainResult) {
            this.getDefaultDomainResult = getDefaultDomainResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="getDefaultOUResponseBody", Namespace="http://SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service/")]
    public partial class getDefaultOUResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string getDefaultOUResult;
        
        public getDefaultOUResponseBody() {
        }
        
        public getDefaultOUResponseBody(string getDefaultOUResult) {
            this.getDefaultOUResult = getDefaultOUResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="getRootADItemsResponseBody", Namespace="http://SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service/")]
    public partial class getRootADItemsResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string getRootADItemsResult;
        
        public getRootADItemsResponseBody() {
        }
        
        public getRootADItemsResponseBody(string getRootADItemsResult) {
            this.getRootADItemsResult = getRootADItemsResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="getChildrenResponseBody", Namespace="http://SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service/")]
    public partial class getChildrenResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string getChildrenResult;
        
        public getChildrenResponseBody() {
        }
        
        public getChildrenResponseBody(string getChildrenResult) {
            this.getChildrenResult = getChildrenResult;
        }
    }
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getAdditionalADProperties", WrapperNamespace="http://SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service/", IsWrapped=true)]
    public partial class getAdditionalADPropertiesRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service/", Order=0)]
        public SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getAdditionalADPropertiesRequestBody Body;
        
        public getAdditionalADPropertiesRequest() {
        }
        
        public getAdditionalADPropertiesRequest(SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getAdditionalADPropertiesRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getChildren", WrapperNamespace="http://SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service/", IsWrapped=true)]
    public partial class getChildrenRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service/", Order=0)]
        public SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getChildrenRequestBody Body;
        
        public getChildrenRequest() {
        }
        
        public getChildrenRequest(SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getChildrenRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getDefaultDomain", WrapperNamespace="http://SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service/", IsWrapped=true)]
    public partial class getDefaultDomainRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service/", Order=0)]
        public SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getDefaultDomainRequestBody Body;
        
        public getDefaultDomainRequest() {
        }
        
        public getDefaultDomainRequest(SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getDefaultDomainRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getDefaultOU", WrapperNamespace="http://SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service/", IsWrapped=true)]
    public partial class getDefaultOURequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service/", Order=0)]
        public SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getDefaultOURequestBody Body;
        
        public getDefaultOURequest() {
        }
        
        public getDefaultOURequest(SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getDefaultOURequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getRootADItems", WrapperNamespace="http://SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service/", IsWrapped=true)]
    public partial class getRootADItemsRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service/", Order=0)]
        public SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getRootADItemsRequestBody Body;
        
        public getRootADItemsRequest() {
        }
        
        public getRootADItemsRequest(SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getRootADItemsRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getAdditionalADPropertiesResponse", WrapperNamespace="http://SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service/", IsWrapped=true)]
    public partial class getAdditionalADPropertiesResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service/", Order=0)]
        public SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getAdditionalADPropertiesResponseBody Body;
        
        public getAdditionalADPropertiesResponse() {
        }
        
        public getAdditionalADPropertiesResponse(SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getAdditionalADPropertiesResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getDefaultDomainResponse", WrapperNamespace="http://SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service/", IsWrapped=true)]
    public partial class getDefaultDomainResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service/", Order=0)]
        public SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getDefaultDomainResponseBody Body;
        
        public getDefaultDomainResponse() {
        }
        
        public getDefaultDomainResponse(SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getDefaultDomainResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getDefaultOUResponse", WrapperNamespace="http://SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service/", IsWrapped=true)]
    public partial class getDefaultOUResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service/", Order=0)]
        public SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getDefaultOUResponseBody Body;
        
        public getDefaultOUResponse() {
        }
        
        public getDefaultOUResponse(SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getDefaultOUResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getRootADItemsResponse", WrapperNamespace="http://SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service/", IsWrapped=true)]
    public partial class getRootADItemsResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service/", Order=0)]
        public SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getRootADItemsResponseBody Body;
        
        public getRootADItemsResponse() {
        }
        
        public getRootADItemsResponse(SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getRootADItemsResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getChildrenResponse", WrapperNamespace="http://SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service/", IsWrapped=true)]
    public partial class getChildrenResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service/", Order=0)]
        public SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getChildrenResponseBody Body;
        
        public getChildrenResponse() {
        }
        
        public getChildrenResponse(SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getChildrenResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface ActiveDirectoryWebServiceSoapChannel : SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.ActiveDirectoryWebServiceSoap, System.ServiceModel.IClientChannel {
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ActiveDirectoryWebServiceSoapClient : System.ServiceModel.ClientBase<SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.ActiveDirectoryWebServiceSoap>, SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.ActiveDirectoryWebServiceSoap {
        
        private BeginOperationDelegate onBegingetAdditionalADPropertiesDelegate;
        
        private EndOperationDelegate onEndgetAdditionalADPropertiesDelegate;
        
        private System.Threading.SendOrPostCallback ongetAdditionalADPropertiesCompletedDelegate;
        
        private BeginOperationDelegate onBegingetDefaultDomainDelegate;
        
        private EndOperationDelegate onEndgetDefaultDomainDelegate;
        
        private System.Threading.SendOrPostCallback ongetDefaultDomainCompletedDelegate;
        
        private BeginOperationDelegate onBegingetDefaultOUDelegate;
        
        private EndOperationDelegate onEndgetDefaultOUDelegate;
        
        private System.Threading.SendOrPostCallback ongetDefaultOUCompletedDelegate;
        
        private BeginOperationDelegate onBegingetRootADItemsDelegate;
        
        private EndOperationDelegate onEndgetRootADItemsDelegate;
        
        private System.Threading.SendOrPostCallback ongetRootADItemsCompletedDelegate;
        
        private BeginOperationDelegate onBegingetChildrenDelegate;
        
        private EndOperationDelegate onEndgetChildrenDelegate;
        
        private System.Threading.SendOrPostCallback ongetChildrenCompletedDelegate;
        
        private BeginOperationDelegate onBeginOpenDelegate;
        
        private EndOperationDelegate onEndOpenDelegate;
        
        private System.Threading.SendOrPostCallback onOpenCompletedDelegate;
        
        private BeginOperationDelegate onBeginCloseDelegate;
        
        private EndOperationDelegate onEndCloseDelegate;
        
        private System.Threading.SendOrPostCallback onCloseCompletedDelegate;
        
        public ActiveDirectoryWebServiceSoapClient() {
        }
        
        public ActiveDirectoryWebServiceSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public ActiveDirectoryWebServiceSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ActiveDirectoryWebServiceSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ActiveDirectoryWebServiceSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public System.Net.CookieContainer CookieContainer {
            get {
                System.ServiceModel.Channels.IHttpCookieContainerManager httpCookieContainerManager = this.InnerChannel.GetProperty<System.ServiceModel.Channels.IHttpCookieContainerManager>();
                if ((httpCookieContainerManager != null)) {
                    return httpCookieContainerManager.CookieContainer;
                }
                else {
                    return null;
                }
            }
            set {
                System.ServiceModel.Channels.IHttpCookieContainerManager httpCookieContainerManager = this.InnerChannel.GetProperty<System.ServiceModel.Channels.IHttpCookieContainerManager>();
                if ((httpCookieContainerManager != null)) {
                    httpCookieContainerManager.CookieContainer = value;
                }
                else {
                    throw new System.InvalidOperationException("Unable to set the CookieContainer. Please make sure the binding contains a" +
                            "n HttpCookieContainerBindingElement.");
                }
            }
        }
        
        public event System.EventHandler<getAdditionalADPropertiesCompletedEventArgs> getAdditionalADPropertiesCompleted;
        
        public event System.EventHandler<getDefaultDomainCompletedEventArgs> getDefaultDomainCompleted;
        
        public event System.EventHandler<getDefaultOUCompletedEventArgs> getDefaultOUCompleted;
        
        public event System.EventHandler<getRootADItemsCompletedEventArgs> getRootADItemsCompleted;
        
        public event System.EventHandler<getChildrenCompletedEventArgs> getChildrenCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> OpenCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> CloseCompleted;
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.ActiveDirectoryWebServiceSoap.BegingetAdditionalADProperties(SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getAdditionalADPropertiesRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BegingetAdditionalADProperties(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BegingetAdditionalADProperties(string smartObjectServerConnection, string MethodName, System.AsyncCallback callback, object asyncState) {
            SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getAdditionalADPropertiesRequest inValue = new SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getAdditionalADPropertiesRequest();
            inValue.Body = new SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getAdditionalADPropertiesRequestBody();
            inValue.Body.smartObjectServerConnection = smartObjectServerConnection;
            inValue.Body.MethodName = MethodName;
            return ((SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.ActiveDirectoryWebServiceSoap)(this)).BegingetAdditionalADProperties(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getAdditionalADPropertiesResponse SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.ActiveDirectoryWebServiceSoap.EndgetAdditionalADProperties(System.IAsyncResult result) {
            return base.Channel.EndgetAdditionalADProperties(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndgetAdditionalADProperties(System.IAsyncResult result) {
            SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getAdditionalADPropertiesResponse retVal = ((SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.ActiveDirectoryWebServiceSoap)(this)).EndgetAdditionalADProperties(result);
            return retVal.Body.getAdditionalADPropertiesResult;
        }
        
        private System.IAsyncResult OnBegingetAdditionalADProperties(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string smartObjectServerConnection = ((string)(inValues[0]));
            string MethodName = ((string)(inValues[1]));
            return this.BegingetAdditionalADProperties(smartObjectServerConnection, MethodName, callback, asyncState);
        }
        
        private object[] OnEndgetAdditionalADProperties(System.IAsyncResult result) {
            string retVal = this.EndgetAdditionalADProperties(result);
            return new object[] {
                    retVal};
        }
        
        private void OngetAdditionalADPropertiesCompleted(object state) {
            if ((this.getAdditionalADPropertiesCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.getAdditionalADPropertiesCompleted(this, new getAdditionalADPropertiesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void getAdditionalADPropertiesAsync(string smartObjectServerConnection, string MethodName) {
            this.getAdditionalADPropertiesAsync(smartObjectServerConnection, MethodName, null);
        }
        
        public void getAdditionalADPropertiesAsync(string smartObjectServerConnection, string MethodName, object userState) {
            if ((this.onBegingetAdditionalADPropertiesDelegate == null)) {
                this.onBegingetAdditionalADPropertiesDelegate = new BeginOperationDelegate(this.OnBegingetAdditionalADProperties);
            }
            if ((this.onEndgetAdditionalADPropertiesDelegate == null)) {
                this.onEndgetAdditionalADPropertiesDelegate = new EndOperationDelegate(this.OnEndgetAdditionalADProperties);
            }
            if ((this.ongetAdditionalADPropertiesCompletedDelegate == null)) {
                this.ongetAdditionalADPropertiesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetAdditionalADPropertiesCompleted);
            }
            base.InvokeAsync(this.onBegingetAdditionalADPropertiesDelegate, new object[] {
                        smartObjectServerConnection,
                        MethodName}, this.onEndgetAdditionalADPropertiesDelegate, this.ongetAdditionalADPropertiesCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.ActiveDirectoryWebServiceSoap.BegingetDefaultDomain(SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getDefaultDomainRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BegingetDefaultDomain(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BegingetDefaultDomain(string smartObjectServerConnection, System.AsyncCallback callback, object asyncState) {
            SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getDefaultDomainRequest inValue = new SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getDefaultDomainRequest();
            inValue.Body = new SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getDefaultDomainRequestBody();
            inValue.Body.smartObjectServerConnection = smartObjectServerConnection;
            return ((SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.ActiveDirectoryWebServiceSoap)(this)).BegingetDefaultDomain(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getDefaultDomainResponse SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.ActiveDirectoryWebServiceSoap.EndgetDefaultDomain(System.IAsyncResult result) {
            return base.Channel.EndgetDefaultDomain(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndgetDefaultDomain(System.IAsyncResult result) {
            SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getDefaultDomainResponse retVal = ((SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.ActiveDirectoryWebServiceSoap)(this)).EndgetDefaultDomain(result);
            return retVal.Body.getDefaultDomainResult;
        }
        
        private System.IAsyncResult OnBegingetDefaultDomain(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string smartObjectServerConnection = ((string)(inValues[0]));
            return this.BegingetDefaultDomain(smartObjectServerConnection, callback, asyncState);
        }
        
        private object[] OnEndgetDefaultDomain(System.IAsyncResult result) {
            string retVal = this.EndgetDefaultDomain(result);
            return new object[] {
                    retVal};
        }
        
        private void OngetDefaultDomainCompleted(object state) {
            if ((this.getDefaultDomainCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.getDefaultDomainCompleted(this, new getDefaultDomainCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void getDefaultDomainAsync(string smartObjectServerConnection) {
            this.getDefaultDomainAsync(smartObjectServerConnection, null);
        }
        
        public void getDefaultDomainAsync(string smartObjectServerConnection, object userState) {
            if ((this.onBegingetDefaultDomainDelegate == null)) {
                this.onBegingetDefaultDomainDelegate = new BeginOperationDelegate(this.OnBegingetDefaultDomain);
            }
            if ((this.onEndgetDefaultDomainDelegate == null)) {
                this.onEndgetDefaultDomainDelegate = new EndOperationDelegate(this.OnEndgetDefaultDomain);
            }
            if ((this.ongetDefaultDomainCompletedDelegate == null)) {
                this.ongetDefaultDomainCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetDefaultDomainCompleted);
            }
            base.InvokeAsync(this.onBegingetDefaultDomainDelegate, new object[] {
                        smartObjectServerConnection}, this.onEndgetDefaultDomainDelegate, this.ongetDefaultDomainCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.ActiveDirectoryWebServiceSoap.BegingetDefaultOU(SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getDefaultOURequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BegingetDefaultOU(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BegingetDefaultOU(string smartObjectServerConnection, System.AsyncCallback callback, object asyncState) {
            SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getDefaultOURequest inValue = new SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getDefaultOURequest();
            inValue.Body = new SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getDefaultOURequestBody();
            inValue.Body.smartObjectServerConnection = smartObjectServerConnection;
            return ((SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.ActiveDirectoryWebServiceSoap)(this)).BegingetDefaultOU(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getDefaultOUResponse SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.ActiveDirectoryWebServiceSoap.EndgetDefaultOU(System.IAsyncResult result) {
            return base.Channel.EndgetDefaultOU(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndgetDefaultOU(System.IAsyncResult result) {
            SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getDefaultOUResponse retVal = ((SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.ActiveDirectoryWebServiceSoap)(this)).EndgetDefaultOU(result);
            return retVal.Body.getDefaultOUResult;
        }
        
        private System.IAsyncResult OnBegingetDefaultOU(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string smartObjectServerConnection = ((string)(inValues[0]));
            return this.BegingetDefaultOU(smartObjectServerConnection, callback, asyncState);
        }
        
        private object[] OnEndgetDefaultOU(System.IAsyncResult result) {
            string retVal = this.EndgetDefaultOU(result);
            return new object[] {
                    retVal};
        }
        
        private void OngetDefaultOUCompleted(object state) {
            if ((this.getDefaultOUCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.getDefaultOUCompleted(this, new getDefaultOUCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void getDefaultOUAsync(string smartObjectServerConnection) {
            this.getDefaultOUAsync(smartObjectServerConnection, null);
        }
        
        public void getDefaultOUAsync(string smartObjectServerConnection, object userState) {
            if ((this.onBegingetDefaultOUDelegate == null)) {
                this.onBegingetDefaultOUDelegate = new BeginOperationDelegate(this.OnBegingetDefaultOU);
            }
            if ((this.onEndgetDefaultOUDelegate == null)) {
                this.onEndgetDefaultOUDelegate = new EndOperationDelegate(this.OnEndgetDefaultOU);
            }
            if ((this.ongetDefaultOUCompletedDelegate == null)) {
                this.ongetDefaultOUCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetDefaultOUCompleted);
            }
            base.InvokeAsync(this.onBegingetDefaultOUDelegate, new object[] {
                        smartObjectServerConnection}, this.onEndgetDefaultOUDelegate, this.ongetDefaultOUCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.ActiveDirectoryWebServiceSoap.BegingetRootADItems(SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getRootADItemsRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BegingetRootADItems(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BegingetRootADItems(SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.ADBrowserMode mode, string defaultDomain, System.AsyncCallback callback, object asyncState) {
            SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getRootADItemsRequest inValue = new SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getRootADItemsRequest();
            inValue.Body = new SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getRootADItemsRequestBody();
            inValue.Body.mode = mode;
            inValue.Body.defaultDomain = defaultDomain;
            return ((SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.ActiveDirectoryWebServiceSoap)(this)).BegingetRootADItems(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getRootADItemsResponse SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.ActiveDirectoryWebServiceSoap.EndgetRootADItems(System.IAsyncResult result) {
            return base.Channel.EndgetRootADItems(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndgetRootADItems(System.IAsyncResult result) {
            SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getRootADItemsResponse retVal = ((SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.ActiveDirectoryWebServiceSoap)(this)).EndgetRootADItems(result);
            return retVal.Body.getRootADItemsResult;
        }
        
        private System.IAsyncResult OnBegingetRootADItems(object[] inValues, System.AsyncCallback callback, object asyncState) {
            SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.ADBrowserMode mode = ((SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.ADBrowserMode)(inValues[0]));
            string defaultDomain = ((string)(inValues[1]));
            return this.BegingetRootADItems(mode, defaultDomain, callback, asyncState);
        }
        
        private object[] OnEndgetRootADItems(System.IAsyncResult result) {
            string retVal = this.EndgetRootADItems(result);
            return new object[] {
                    retVal};
        }
        
        private void OngetRootADItemsCompleted(object state) {
            if ((this.getRootADItemsCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.getRootADItemsCompleted(this, new getRootADItemsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void getRootADItemsAsync(SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.ADBrowserMode mode, string defaultDomain) {
            this.getRootADItemsAsync(mode, defaultDomain, null);
        }
        
        public void getRootADItemsAsync(SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.ADBrowserMode mode, string defaultDomain, object userState) {
            if ((this.onBegingetRootADItemsDelegate == null)) {
                this.onBegingetRootADItemsDelegate = new BeginOperationDelegate(this.OnBegingetRootADItems);
            }
            if ((this.onEndgetRootADItemsDelegate == null)) {
                this.onEndgetRootADItemsDelegate = new EndOperationDelegate(this.OnEndgetRootADItems);
            }
            if ((this.ongetRootADItemsCompletedDelegate == null)) {
                this.ongetRootADItemsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetRootADItemsCompleted);
            }
            base.InvokeAsync(this.onBegingetRootADItemsDelegate, new object[] {
                        mode,
                        defaultDomain}, this.onEndgetRootADItemsDelegate, this.ongetRootADItemsCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.ActiveDirectoryWebServiceSoap.BegingetChildren(SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getChildrenRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BegingetChildren(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BegingetChildren(string path, System.AsyncCallback callback, object asyncState) {
            SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getChildrenRequest inValue = new SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getChildrenRequest();
            inValue.Body = new SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getChildrenRequestBody();
            inValue.Body.path = path;
            return ((SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.ActiveDirectoryWebServiceSoap)(this)).BegingetChildren(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getChildrenResponse SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.ActiveDirectoryWebServiceSoap.EndgetChildren(System.IAsyncResult result) {
            return base.Channel.EndgetChildren(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndgetChildren(System.IAsyncResult result) {
            SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getChildrenResponse retVal = ((SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.ActiveDirectoryWebServiceSoap)(this)).EndgetChildren(result);
            return retVal.Body.getChildrenResult;
        }
        
        private System.IAsyncResult OnBegingetChildren(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string path = ((string)(inValues[0]));
            return this.BegingetChildren(path, callback, asyncState);
        }
        
        private object[] OnEndgetChildren(System.IAsyncResult result) {
            string retVal = this.EndgetChildren(result);
            return new object[] {
                    retVal};
        }
        
        private void OngetChildrenCompleted(object state) {
            if ((this.getChildrenCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.getChildrenCompleted(this, new getChildrenCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void getChildrenAsync(string path) {
            this.getChildrenAsync(path, null);
        }
        
        public void getChildrenAsync(string path, object userState) {
            if ((this.onBegingetChildrenDelegate == null)) {
                this.onBegingetChildrenDelegate = new BeginOperationDelegate(this.OnBegingetChildren);
            }
            if ((this.onEndgetChildrenDelegate == null)) {
                this.onEndgetChildrenDelegate = new EndOperationDelegate(this.OnEndgetChildren);
            }
            if ((this.ongetChildrenCompletedDelegate == null)) {
                this.ongetChildrenCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetChildrenCompleted);
            }
            base.InvokeAsync(this.onBegingetChildrenDelegate, new object[] {
                        path}, this.onEndgetChildrenDelegate, this.ongetChildrenCompletedDelegate, userState);
        }
        
        private System.IAsyncResult OnBeginOpen(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return ((System.ServiceModel.ICommunicationObject)(this)).BeginOpen(callback, asyncState);
        }
        
        private object[] OnEndOpen(System.IAsyncResult result) {
            ((System.ServiceModel.ICommunicationObject)(this)).EndOpen(result);
            return null;
        }
        
        private void OnOpenCompleted(object state) {
            if ((this.OpenCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.OpenCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void OpenAsync() {
            this.OpenAsync(null);
        }
        
        public void OpenAsync(object userState) {
            if ((this.onBeginOpenDelegate == null)) {
                this.onBeginOpenDelegate = new BeginOperationDelegate(this.OnBeginOpen);
            }
            if ((this.onEndOpenDelegate == null)) {
                this.onEndOpenDelegate = new EndOperationDelegate(this.OnEndOpen);
            }
            if ((this.onOpenCompletedDelegate == null)) {
                this.onOpenCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnOpenCompleted);
            }
            base.InvokeAsync(this.onBeginOpenDelegate, null, this.onEndOpenDelegate, this.onOpenCompletedDelegate, userState);
        }
        
        private System.IAsyncResult OnBeginClose(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return ((System.ServiceModel.ICommunicationObject)(this)).BeginClose(callback, asyncState);
        }
        
        private object[] OnEndClose(System.IAsyncResult result) {
            ((System.ServiceModel.ICommunicationObject)(this)).EndClose(result);
            return null;
        }
        
        private void OnCloseCompleted(object state) {
            if ((this.CloseCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.CloseCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void CloseAsync() {
            this.CloseAsync(null);
        }
        
        public void CloseAsync(object userState) {
            if ((this.onBeginCloseDelegate == null)) {
                this.onBeginCloseDelegate = new BeginOperationDelegate(this.OnBeginClose);
            }
            if ((this.onEndCloseDelegate == null)) {
                this.onEndCloseDelegate = new EndOperationDelegate(this.OnEndClose);
            }
            if ((this.onCloseCompletedDelegate == null)) {
                this.onCloseCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCloseCompleted);
            }
            base.InvokeAsync(this.onBeginCloseDelegate, null, this.onEndCloseDelegate, this.onCloseCompletedDelegate, userState);
        }
        
        protected override SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.ActiveDirectoryWebServiceSoap CreateChannel() {
            return new ActiveDirectoryWebServiceSoapClientChannel(this);
        }
        
        private class ActiveDirectoryWebServiceSoapClientChannel : System.ServiceModel.ClientBase<SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.ActiveDirectoryWebServiceSoap>.ChannelBase<SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.ActiveDirectoryWebServiceSoap>, SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.ActiveDirectoryWebServiceSoap {
            
            public ActiveDirectoryWebServiceSoapClientChannel(System.ServiceModel.ClientBase<SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.ActiveDirectoryWebServiceSoap> client) : 
                    base(client) {
            }
            
            public System.IAsyncResult BegingetAdditionalADProperties(SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getAdditionalADPropertiesRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("getAdditionalADProperties", _args, callback, asyncState);
                return _result;
            }
            
            public SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getAdditionalADPropertiesResponse EndgetAdditionalADProperties(System.IAsyncResult result) {
                object[] _args = new object[0];
                SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getAdditionalADPropertiesResponse _result = ((SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getAdditionalADPropertiesResponse)(base.EndInvoke("getAdditionalADProperties", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BegingetDefaultDomain(SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getDefaultDomainRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("getDefaultDomain", _args, callback, asyncState);
                return _result;
            }
            
            public SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getDefaultDomainResponse EndgetDefaultDomain(System.IAsyncResult result) {
                object[] _args = new object[0];
                SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getDefaultDomainResponse _result = ((SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getDefaultDomainResponse)(base.EndInvoke("getDefaultDomain", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BegingetDefaultOU(SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getDefaultOURequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("getDefaultOU", _args, callback, asyncState);
                return _result;
            }
            
            public SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getDefaultOUResponse EndgetDefaultOU(System.IAsyncResult result) {
                object[] _args = new object[0];
                SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getDefaultOUResponse _result = ((SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getDefaultOUResponse)(base.EndInvoke("getDefaultOU", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BegingetRootADItems(SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getRootADItemsRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("getRootADItems", _args, callback, asyncState);
                return _result;
            }
            
            public SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getRootADItemsResponse EndgetRootADItems(System.IAsyncResult result) {
                object[] _args = new object[0];
                SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getRootADItemsResponse _result = ((SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getRootADItemsResponse)(base.EndInvoke("getRootADItems", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BegingetChildren(SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getChildrenRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("getChildren", _args, callback, asyncState);
                return _result;
            }
            
            public SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getChildrenResponse EndgetChildren(System.IAsyncResult result) {
                object[] _args = new object[0];
                SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getChildrenResponse _result = ((SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service.getChildrenResponse)(base.EndInvoke("getChildren", _args, result)));
                return _result;
            }
        }
    }
}
