namespace SourceCode.WebDesigner.Designer.Events.CRM.Service {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class CRMWebServiceSoapClient : System.ServiceModel.ClientBase<SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoap>, SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoap {
        
        private System.ServiceModel.ClientBase<SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoap>.BeginOperationDelegate onBeginGetEntitiesDelegate;
        
        private System.ServiceModel.ClientBase<SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoap>.EndOperationDelegate onEndGetEntitiesDelegate;
        
        private System.Threading.SendOrPostCallback onGetEntitiesCompletedDelegate;
        
        private System.ServiceModel.ClientBase<SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoap>.BeginOperationDelegate onBeginGetAttributesDelegate;
        
        private System.ServiceModel.ClientBase<SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoap>.EndOperationDelegate onEndGetAttributesDelegate;
        
        private System.Threading.SendOrPostCallback onGetAttributesCompletedDelegate;
        
        private System.ServiceModel.ClientBase<SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoap>.BeginOperationDelegate onBeginGetEnvironmentDefaultsDelegate;
        
        private System.ServiceModel.ClientBase<SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoap>.EndOperationDelegate onEndGetEnvironmentDefaultsDelegate;
        
        private System.Threading.SendOrPostCallback onGetEnvironmentDefaultsCompletedDelegate;
        
        private System.ServiceModel.ClientBase<SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoap>.BeginOperationDelegate onBeginCheckCrmSdkDelegate;
        
        private System.ServiceModel.ClientBase<SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoap>.EndOperationDelegate onEndCheckCrmSdkDelegate;
        
        private System.Threading.SendOrPostCallback onCheckCrmSdkCompletedDelegate;
        
        private System.ServiceModel.ClientBase<SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoap>.BeginOperationDelegate onBeginOpenDelegate;
        
        private System.ServiceModel.ClientBase<SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoap>.EndOperationDelegate onEndOpenDelegate;
        
        private System.Threading.SendOrPostCallback onOpenCompletedDelegate;
        
        private System.ServiceModel.ClientBase<SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoap>.BeginOperationDelegate onBeginCloseDelegate;
        
        private System.ServiceModel.ClientBase<SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoap>.EndOperationDelegate onEndCloseDelegate;
        
        private System.Threading.SendOrPostCallback onCloseCompletedDelegate;

        public CRMWebServiceSoapClient() {
        }

        public CRMWebServiceSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }

        public CRMWebServiceSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }

        public CRMWebServiceSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }

        public CRMWebServiceSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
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
                    throw new System.InvalidOperationException("Unable to set the CookieContainer. Please make sure the binding contains an" +
                            " HttpCookieContainerBindingElement.");
                }
            }
        }

        public event System.EventHandler<GetEntitiesCompletedEventArgs> GetEntitiesCompleted;
        
        public event System.EventHandler<GetAttributesCompletedEventArgs> GetAttributesCompleted;
        
        public event System.EventHandler<GetEnvironmentDefaultsCompletedEventArgs> GetEnvironmentDefaultsCompleted;
        
        public event System.EventHandler<CheckCrmSdkCompletedEventArgs> CheckCrmSdkCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> OpenCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> CloseCompleted;

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoap.BeginGetEntities(SourceCode.WebDesigner.Designer.Events.CRM.Service.GetEntitiesRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetEntities(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginGetEntities(string CRMServiceURL, string OrganizationName, System.AsyncCallback callback, object asyncState) {
            SourceCode.WebDesigner.Designer.Events.CRM.Service.GetEntitiesRequest inValue = new SourceCode.WebDesigner.Designer.Events.CRM.Service.GetEntitiesRequest();
            inValue.Body = new SourceCode.WebDesigner.Designer.Events.CRM.Service.GetEntitiesRequestBody();
            inValue.Body.CRMServiceURL = CRMServiceURL;
            inValue.Body.OrganizationName = OrganizationName;
            return ((SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoap)(this)).BeginGetEntities(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SourceCode.WebDesigner.Designer.Events.CRM.Service.GetEntitiesResponse SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoap.EndGetEntities(System.IAsyncResult result) {
            return base.Channel.EndGetEntities(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndGetEntities(System.IAsyncResult result) {
            SourceCode.WebDesigner.Designer.Events.CRM.Service.GetEntitiesResponse retVal = ((SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoap)(this)).EndGetEntities(result);
            return retVal.Body.GetEntitiesResult;
        }
        
        private System.IAsyncResult OnBeginGetEntities(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string CRMServiceURL = ((string)(inValues[0]));
            string OrganizationName = ((string)(inValues[1]));
            return this.BeginGetEntities(CRMServiceURL, OrganizationName, callback, asyncState);
        }
        
        private object[] OnEndGetEntities(System.IAsyncResult result) {
            string retVal = this.EndGetEntities(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetEntitiesCompleted(object state) {
            if ((this.GetEntitiesCompleted != null)) {
                SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoapClient.InvokeAsyncCompletedEventArgs e = ((SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoapClient.InvokeAsyncCompletedEventArgs)(state));
                this.GetEntitiesCompleted(this, new SourceCode.WebDesigner.Designer.Events.CRM.Service.GetEntitiesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetEntitiesAsync(string CRMServiceURL, string OrganizationName) {
            this.GetEntitiesAsync(CRMServiceURL, OrganizationName, null);
        }
        
        public void GetEntitiesAsync(string CRMServiceURL, string OrganizationName, object userState) {
            if ((this.onBeginGetEntitiesDelegate == null)) {
                this.onBeginGetEntitiesDelegate = new System.ServiceModel.ClientBase<SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoap>.BeginOperationDelegate(this.OnBeginGetEntities);
            }
            if ((this.onEndGetEntitiesDelegate == null)) {
                this.onEndGetEntitiesDelegate = new System.ServiceModel.ClientBase<SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoap>.EndOperationDelegate(this.OnEndGetEntities);
            }
            if ((this.onGetEntitiesCompletedDelegate == null)) {
                this.onGetEntitiesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetEntitiesCompleted);
            }
            base.InvokeAsync(this.onBeginGetEntitiesDelegate, new object[] {
                        CRMServiceURL,
                        OrganizationName}, this.onEndGetEntitiesDelegate, this.onGetEntitiesCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoap.BeginGetAttributes(SourceCode.WebDesigner.Designer.Events.CRM.Service.GetAttributesRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetAttributes(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginGetAttributes(string CRMServiceURL, string OrganizationName, string EntityType, System.AsyncCallback callback, object asyncState) {
            SourceCode.WebDesigner.Designer.Events.CRM.Service.GetAttributesRequest inValue = new SourceCode.WebDesigner.Designer.Events.CRM.Service.GetAttributesRequest();
            inValue.Body = new SourceCode.WebDesigner.Designer.Events.CRM.Service.GetAttributesRequestBody();
            inValue.Body.CRMServiceURL = CRMServiceURL;
            inValue.Body.OrganizationName = OrganizationName;
            inValue.Body.EntityType = EntityType;
            return ((SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoap)(this)).BeginGetAttributes(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SourceCode.WebDesigner.Designer.Events.CRM.Service.GetAttributesResponse SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoap.EndGetAttributes(System.IAsyncResult result) {
            return base.Channel.EndGetAttributes(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndGetAttributes(System.IAsyncResult result) {
            SourceCode.WebDesigner.Designer.Events.CRM.Service.GetAttributesResponse retVal = ((SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoap)(this)).EndGetAttributes(result);
            return retVal.Body.GetAttributesResult;
        }
        
        private System.IAsyncResult OnBeginGetAttributes(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string CRMServiceURL = ((string)(inValues[0]));
            string OrganizationName = ((string)(inValues[1]));
            string EntityType = ((string)(inValues[2]));
            return this.BeginGetAttributes(CRMServiceURL, OrganizationName, EntityType, callback, asyncState);
        }
        
        private object[] OnEndGetAttributes(System.IAsyncResult result) {
            string retVal = this.EndGetAttributes(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetAttributesCompleted(object state) {
            if ((this.GetAttributesCompleted != null)) {
                SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoapClient.InvokeAsyncCompletedEventArgs e = ((SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoapClient.InvokeAsyncCompletedEventArgs)(state));
                this.GetAttributesCompleted(this, new SourceCode.WebDesigner.Designer.Events.CRM.Service.GetAttributesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetAttributesAsync(string CRMServiceURL, string OrganizationName, string EntityType) {
            this.GetAttributesAsync(CRMServiceURL, OrganizationName, EntityType, null);
        }
        
        public void GetAttributesAsync(string CRMServiceURL, string OrganizationName, string EntityType, object userState) {
            if ((this.onBeginGetAttributesDelegate == null)) {
                this.onBeginGetAttributesDelegate = new System.ServiceModel.ClientBase<SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoap>.BeginOperationDelegate(this.OnBeginGetAttributes);
            }
            if ((this.onEndGetAttributesDelegate == null)) {
                this.onEndGetAttributesDelegate = new System.ServiceModel.ClientBase<SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoap>.EndOperationDelegate(this.OnEndGetAttributes);
            }
            if ((this.onGetAttributesCompletedDelegate == null)) {
                this.onGetAttributesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetAttributesCompleted);
            }
            base.InvokeAsync(this.onBeginGetAttributesDelegate, new object[] {
                        CRMServiceURL,
                        OrganizationName,
                        EntityType}, this.onEndGetAttributesDelegate, this.onGetAttributesCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoap.BeginGetEnvironmentDefaults(SourceCode.WebDesigner.Designer.Events.CRM.Service.GetEnvironmentDefaultsRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetEnvironmentDefaults(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginGetEnvironmentDefaults(string connectionString, System.AsyncCallback callback, object asyncState) {
            SourceCode.WebDesigner.Designer.Events.CRM.Service.GetEnvironmentDefaultsRequest inValue = new SourceCode.WebDesigner.Designer.Events.CRM.Service.GetEnvironmentDefaultsRequest();
            inValue.Body = new SourceCode.WebDesigner.Designer.Events.CRM.Service.GetEnvironmentDefaultsRequestBody();
            inValue.Body.connectionString = connectionString;
            return ((SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoap)(this)).BeginGetEnvironmentDefaults(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SourceCode.WebDesigner.Designer.Events.CRM.Service.GetEnvironmentDefaultsResponse SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoap.EndGetEnvironmentDefaults(System.IAsyncResult result) {
            return base.Channel.EndGetEnvironmentDefaults(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndGetEnvironmentDefaults(System.IAsyncResult result) {
            SourceCode.WebDesigner.Designer.Events.CRM.Service.GetEnvironmentDefaultsResponse retVal = ((SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoap)(this)).EndGetEnvironmentDefaults(result);
            return retVal.Body.GetEnvironmentDefaultsResult;
        }
        
        private System.IAsyncResult OnBeginGetEnvironmentDefaults(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string connectionString = ((string)(inValues[0]));
            return this.BeginGetEnvironmentDefaults(connectionString, callback, asyncState);
        }
        
        private object[] OnEndGetEnvironmentDefaults(System.IAsyncResult result) {
            string retVal = this.EndGetEnvironmentDefaults(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetEnvironmentDefaultsCompleted(object state) {
            if ((this.GetEnvironmentDefaultsCompleted != null)) {
                SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoapClient.InvokeAsyncCompletedEventArgs e = ((SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoapClient.InvokeAsyncCompletedEventArgs)(state));
                this.GetEnvironmentDefaultsCompleted(this, new SourceCode.WebDesigner.Designer.Events.CRM.Service.GetEnvironmentDefaultsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetEnvironmentDefaultsAsync(string connectionString) {
            this.GetEnvironmentDefaultsAsync(connectionString, null);
        }
        
        public void GetEnvironmentDefaultsAsync(string connectionString, object userState) {
            if ((this.onBeginGetEnvironmentDefaultsDelegate == null)) {
                this.onBeginGetEnvironmentDefaultsDelegate = new System.ServiceModel.ClientBase<SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoap>.BeginOperationDelegate(this.OnBeginGetEnvironmentDefaults);
            }
            if ((this.onEndGetEnvironmentDefaultsDelegate == null)) {
                this.onEndGetEnvironmentDefaultsDelegate = new System.ServiceModel.ClientBase<SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoap>.EndOperationDelegate(this.OnEndGetEnvironmentDefaults);
            }
            if ((this.onGetEnvironmentDefaultsCompletedDelegate == null)) {
                this.onGetEnvironmentDefaultsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetEnvironmentDefaultsCompleted);
            }
            base.InvokeAsync(this.onBeginGetEnvironmentDefaultsDelegate, new object[] {
                        connectionString}, this.onEndGetEnvironmentDefaultsDelegate, this.onGetEnvironmentDefaultsCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoap.BeginCheckCrmSdk(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginCheckCrmSdk(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        bool SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoap.EndCheckCrmSdk(System.IAsyncResult result) {
            return base.Channel.EndCheckCrmSdk(result);
        }
        
        private System.IAsyncResult OnBeginCheckCrmSdk(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return ((SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoap)(this)).BeginCheckCrmSdk(callback, asyncState);
        }
        
        private object[] OnEndCheckCrmSdk(System.IAsyncResult result) {
            bool retVal = ((SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoap)(this)).EndCheckCrmSdk(result);
            return new object[] {
                    retVal};
        }
        
        private void OnCheckCrmSdkCompleted(object state) {
            if ((this.CheckCrmSdkCompleted != null)) {
                SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoapClient.InvokeAsyncCompletedEventArgs e = ((SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoapClient.InvokeAsyncCompletedEventArgs)(state));
                this.CheckCrmSdkCompleted(this, new SourceCode.WebDesigner.Designer.Events.CRM.Service.CheckCrmSdkCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void CheckCrmSdkAsync() {
            this.CheckCrmSdkAsync(null);
        }
        
        public void CheckCrmSdkAsync(object userState) {
            if ((this.onBeginCheckCrmSdkDelegate == null)) {
                this.onBeginCheckCrmSdkDelegate = new System.ServiceModel.ClientBase<SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoap>.BeginOperationDelegate(this.OnBeginCheckCrmSdk);
            }
            if ((this.onEndCheckCrmSdkDelegate == null)) {
                this.onEndCheckCrmSdkDelegate = new System.ServiceModel.ClientBase<SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoap>.EndOperationDelegate(this.OnEndCheckCrmSdk);
            }
            if ((this.onCheckCrmSdkCompletedDelegate == null)) {
                this.onCheckCrmSdkCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCheckCrmSdkCompleted);
            }
            base.InvokeAsync(this.onBeginCheckCrmSdkDelegate, null, this.onEndCheckCrmSdkDelegate, this.onCheckCrmSdkCompletedDelegate, userState);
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
                SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoapClient.InvokeAsyncCompletedEventArgs e = ((SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoapClient.InvokeAsyncCompletedEventArgs)(state));
                this.OpenCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void OpenAsync() {
            this.OpenAsync(null);
        }
        
        public void OpenAsync(object userState) {
            if ((this.onBeginOpenDelegate == null)) {
                this.onBeginOpenDelegate = new System.ServiceModel.ClientBase<SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoap>.BeginOperationDelegate(this.OnBeginOpen);
            }
            if ((this.onEndOpenDelegate == null)) {
                this.onEndOpenDelegate = new System.ServiceModel.ClientBase<SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoap>.EndOperationDelegate(this.OnEndOpen);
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
                SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoapClient.InvokeAsyncCompletedEventArgs e = ((SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoapClient.InvokeAsyncCompletedEventArgs)(state));
                this.CloseCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void CloseAsync() {
            this.CloseAsync(null);
        }
        
        public void CloseAsync(object userState) {
            if ((this.onBeginCloseDelegate == null)) {
                this.onBeginCloseDelegate = new System.ServiceModel.ClientBase<SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoap>.BeginOperationDelegate(this.OnBeginClose);
            }
            if ((this.onEndCloseDelegate == null)) {
                this.onEndCloseDelegate = new System.ServiceModel.ClientBase<SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoap>.EndOperationDelegate(this.OnEndClose);
            }
            if ((this.onCloseCompletedDelegate == null)) {
                this.onCloseCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCloseCompleted);
            }
            base.InvokeAsync(this.onBeginCloseDelegate, null, this.onEndCloseDelegate, this.onCloseCompletedDelegate, userState);
        }
        
        protected override SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoap CreateChannel() {
            return new CRMWebServiceSoapClientChannel(this);
        }
        
        private class CRMWebServiceSoapClientChannel : System.ServiceModel.ClientBase<SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoap>.ChannelBase<SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoap>, SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoap {
            
            public CRMWebServiceSoapClientChannel(System.ServiceModel.ClientBase<SourceCode.WebDesigner.Designer.Events.CRM.Service.CRMWebServiceSoap> client) : 
                    base(client) {
            }
            
            public System.IAsyncResult BeginGetEntities(SourceCode.WebDesigner.Designer.Events.CRM.Service.GetEntitiesRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("GetEntities", _args, callback, asyncState);
                return _result;
            }
            
            public SourceCode.WebDesigner.Designer.Events.CRM.Service.GetEntitiesResponse EndGetEntities(System.IAsyncResult result) {
                object[] _args = new object[0];
                SourceCode.WebDesigner.Designer.Events.CRM.Service.GetEntitiesResponse _result = ((SourceCode.WebDesigner.Designer.Events.CRM.Service.GetEntitiesResponse)(base.EndInvoke("GetEntities", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginGetAttributes(SourceCode.WebDesigner.Designer.Events.CRM.Service.GetAttributesRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("GetAttributes", _args, callback, asyncState);
                return _result;
            }
            
            public SourceCode.WebDesigner.Designer.Events.CRM.Service.GetAttributesResponse EndGetAttributes(System.IAsyncResult result) {
                object[] _args = new object[0];
                SourceCode.WebDesigner.Designer.Events.CRM.Service.GetAttributesResponse _result = ((SourceCode.WebDesigner.Designer.Events.CRM.Service.GetAttributesResponse)(base.EndInvoke("GetAttributes", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginGetEnvironmentDefaults(SourceCode.WebDesigner.Designer.Events.CRM.Service.GetEnvironmentDefaultsRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("GetEnvironmentDefaults", _args, callback, asyncState);
                return _result;
            }
            
            public SourceCode.WebDesigner.Designer.Events.CRM.Service.GetEnvironmentDefaultsResponse EndGetEnvironmentDefaults(System.IAsyncResult result) {
                object[] _args = new object[0];
                SourceCode.WebDesigner.Designer.Events.CRM.Service.GetEnvironmentDefaultsResponse _result = ((SourceCode.WebDesigner.Designer.Events.CRM.Service.GetEnvironmentDefaultsResponse)(base.EndInvoke("GetEnvironmentDefaults", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginCheckCrmSdk(System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[0];
                System.IAsyncResult _result = base.BeginInvoke("CheckCrmSdk", _args, callback, asyncState);
                return _result;
            }
            
            public bool EndCheckCrmSdk(System.IAsyncResult result) {
                object[] _args = new object[0];
                bool _result = ((bool)(base.EndInvoke("CheckCrmSdk", _args, result)));
                return _result;
            }
        }
    }
}
