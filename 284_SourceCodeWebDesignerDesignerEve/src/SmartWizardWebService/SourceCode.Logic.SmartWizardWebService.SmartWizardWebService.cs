namespace SourceCode.WebDesigner.Designer.Events.SmartWizard.SmartWizardWebService {
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ServiceSoapClient : System.ServiceModel.ClientBase<ServiceSoap>, ServiceSoap {
        
        private System.ServiceModel.ClientBase<ServiceSoap>.BeginOperationDelegate onBeginexecuteSmartObjectDelegate;
        
        private System.ServiceModel.ClientBase<ServiceSoap>.EndOperationDelegate onEndexecuteSmartObjectDelegate;
        
        private System.Threading.SendOrPostCallback onexecuteSmartObjectCompletedDelegate;
        
        private System.ServiceModel.ClientBase<ServiceSoap>.BeginOperationDelegate onBegingetSmartObjectInputsDelegate;
        
        private System.ServiceModel.ClientBase<ServiceSoap>.EndOperationDelegate onEndgetSmartObjectInputsDelegate;
        
        private System.Threading.SendOrPostCallback ongetSmartObjectInputsCompletedDelegate;
        
        private System.ServiceModel.ClientBase<ServiceSoap>.BeginOperationDelegate onBegingetSmartObjectReturnsDelegate;
        
        private System.ServiceModel.ClientBase<ServiceSoap>.EndOperationDelegate onEndgetSmartObjectReturnsDelegate;
        
        private System.Threading.SendOrPostCallback ongetSmartObjectReturnsCompletedDelegate;
        
        private System.ServiceModel.ClientBase<ServiceSoap>.BeginOperationDelegate onBegingetSmartObjectTypesDelegate;
        
        private System.ServiceModel.ClientBase<ServiceSoap>.EndOperationDelegate onEndgetSmartObjectTypesDelegate;
        
        private System.Threading.SendOrPostCallback ongetSmartObjectTypesCompletedDelegate;
        
        private System.ServiceModel.ClientBase<ServiceSoap>.BeginOperationDelegate onBeginOpenDelegate;
        
        private System.ServiceModel.ClientBase<ServiceSoap>.EndOperationDelegate onEndOpenDelegate;
        
        private System.Threading.SendOrPostCallback onOpenCompletedDelegate;
        
        private System.ServiceModel.ClientBase<ServiceSoap>.BeginOperationDelegate onBeginCloseDelegate;
        
        private System.ServiceModel.ClientBase<ServiceSoap>.EndOperationDelegate onEndCloseDelegate;
        
        private System.Threading.SendOrPostCallback onCloseCompletedDelegate;
        
        public ServiceSoapClient() {
        }
        
        public ServiceSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public ServiceSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ServiceSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ServiceSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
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
                    throw new System.InvalidOperationException("Unable to set the CookieContainer. Please make sure the binding contains an HttpC" +
                            "ookieContainerBindingElement.");
                }
            }
        }
        
        public event System.EventHandler<executeSmartObjectCompletedEventArgs> executeSmartObjectCompleted;
        
        public event System.EventHandler<getSmartObjectInputsCompletedEventArgs> getSmartObjectInputsCompleted;
        
        public event System.EventHandler<getSmartObjectReturnsCompletedEventArgs> getSmartObjectReturnsCompleted;
        
        public event System.EventHandler<getSmartObjectTypesCompletedEventArgs> getSmartObjectTypesCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> OpenCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> CloseCompleted;
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ServiceSoap.BeginexecuteSmartObject(executeSmartObjectRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginexecuteSmartObject(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginexecuteSmartObject(string connectionString, string smartObjectName, string methodName, string methodType, ArrayOfString inputs, System.Xml.Linq.XElement returnXml, string targetControlName, System.AsyncCallback callback, object asyncState) {
            executeSmartObjectRequest inValue = new executeSmartObjectRequest();
            inValue.Body = new executeSmartObjectRequestBody();
            inValue.Body.connectionString = connectionString;
            inValue.Body.smartObjectName = smartObjectName;
            inValue.Body.methodName = methodName;
            inValue.Body.methodType = methodType;
            inValue.Body.inputs = inputs;
            inValue.Body.returnXml = returnXml;
            inValue.Body.targetControlName = targetControlName;
            return ((ServiceSoap)(this)).BeginexecuteSmartObject(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        executeSmartObjectResponse ServiceSoap.EndexecuteSmartObject(System.IAsyncResult result) {
            return base.Channel.EndexecuteSmartObject(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndexecuteSmartObject(System.IAsyncResult result) {
            executeSmartObjectResponse retVal = ((ServiceSoap)(this)).EndexecuteSmartObject(result);
            return retVal.Body.executeSmartObjectResult;
        }
        
        private System.IAsyncResult OnBeginexecuteSmartObject(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string connectionString = ((string)(inValues[0]));
            string smartObjectName = ((string)(inValues[1]));
            string methodName = ((string)(inValues[2]));
            string methodType = ((string)(inValues[3]));
            ArrayOfString inputs = ((ArrayOfString)(inValues[4]));
            System.Xml.Linq.XElement returnXml = ((System.Xml.Linq.XElement)(inValues[5]));
            string targetControlName = ((string)(inValues[6]));
            return this.BeginexecuteSmartObject(connectionString, smartObjectName, methodName, methodType, inputs, returnXml, targetControlName, callback, asyncState);
        }
        
        private object[] OnEndexecuteSmartObject(System.IAsyncResult result) {
            string retVal = this.EndexecuteSmartObject(result);
            return new object[] {
                    retVal};
        }
        
        private void OnexecuteSmartObjectCompleted(object state) {
            if ((this.executeSmartObjectCompleted != null)) {
                System.ServiceModel.ClientBase<ServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.executeSmartObjectCompleted(this, new executeSmartObjectCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void executeSmartObjectAsync(string connectionString, string smartObjectName, string methodName, string methodType, ArrayOfString inputs, System.Xml.Linq.XElement returnXml, string targetControlName) {
            this.executeSmartObjectAsync(connectionString, smartObjectName, methodName, methodType, inputs, returnXml, targetControlName, null);
        }
        
        public void executeSmartObjectAsync(string connectionString, string smartObjectName, string methodName, string methodType, ArrayOfString inputs, System.Xml.Linq.XElement returnXml, string targetControlName, object userState) {
            if ((this.onBeginexecuteSmartObjectDelegate == null)) {
                this.onBeginexecuteSmartObjectDelegate = new System.ServiceModel.ClientBase<ServiceSoap>.BeginOperationDelegate(this.OnBeginexecuteSmartObject);
            }
            if ((this.onEndexecuteSmartObjectDelegate == null)) {
                this.onEndexecuteSmartObjectDelegate = new System.ServiceModel.ClientBase<ServiceSoap>.EndOperationDelegate(this.OnEndexecuteSmartObject);
            }
            if ((this.onexecuteSmartObjectCompletedDelegate == null)) {
                this.onexecuteSmartObjectCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnexecuteSmartObjectCompleted);
            }
            base.InvokeAsync(this.onBeginexecuteSmartObjectDelegate, new object[] {
                        connectionString,
                        smartObjectName,
                        methodName,
                        methodType,
                        inputs,
                        returnXml,
                        targetControlName}, this.onEndexecuteSmartObjectDelegate, this.onexecuteSmartObjectCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ServiceSoap.BegingetSmartObjectInputs(getSmartObjectInputsRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BegingetSmartObjectInputs(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BegingetSmartObjectInputs(string connectionString, string smartObjectName, string methodName, string methodType, string targetControlName, bool isLoadReference, string referenceMethod, string referenceName, string referenceSmartObject, System.Xml.Linq.XElement definitionXml, System.AsyncCallback callback, object asyncState) {
            getSmartObjectInputsRequest inValue = new getSmartObjectInputsRequest();
            inValue.Body = new getSmartObjectInputsRequestBody();
            inValue.Body.connectionString = connectionString;
            inValue.Body.smartObjectName = smartObjectName;
            inValue.Body.methodName = methodName;
            inValue.Body.methodType = methodType;
            inValue.Body.targetControlName = targetControlName;
            inValue.Body.isLoadReference = isLoadReference;
            inValue.Body.referenceMethod = referenceMethod;
            inValue.Body.referenceName = referenceName;
            inValue.Body.referenceSmartObject = referenceSmartObject;
            inValue.Body.definitionXml = definitionXml;
            return ((ServiceSoap)(this)).BegingetSmartObjectInputs(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getSmartObjectInputsResponse ServiceSoap.EndgetSmartObjectInputs(System.IAsyncResult result) {
            return base.Channel.EndgetSmartObjectInputs(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndgetSmartObjectInputs(System.IAsyncResult result) {
            getSmartObjectInputsResponse retVal = ((ServiceSoap)(this)).EndgetSmartObjectInputs(result);
            return retVal.Body.getSmartObjectInputsResult;
        }
        
        private System.IAsyncResult OnBegingetSmartObjectInputs(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string connectionString = ((string)(inValues[0]));
            string smartObjectName = ((string)(inValues[1]));
            string methodName = ((string)(inValues[2]));
            string methodType = ((string)(inValues[3]));
            string targetControlName = ((string)(inValues[4]));
            bool isLoadReference = ((bool)(inValues[5]));
            string referenceMethod = ((string)(inValues[6]));
            string referenceName = ((string)(inValues[7]));
            string referenceSmartObject = ((string)(inValues[8]));
            System.Xml.Linq.XElement definitionXml = ((System.Xml.Linq.XElement)(inValues[9]));
            return this.BegingetSmartObjectInputs(connectionString, smartObjectName, methodName, methodType, targetControlName, isLoadReference, referenceMethod, referenceName, referenceSmartObject, definitionXml, callback, asyncState);
        }
        
        private object[] OnEndgetSmartObjectInputs(System.IAsyncResult result) {
            string retVal = this.EndgetSmartObjectInputs(result);
            return new object[] {
                    retVal};
        }
        
        private void OngetSmartObjectInputsCompleted(object state) {
            if ((this.getSmartObjectInputsCompleted != null)) {
                System.ServiceModel.ClientBase<ServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.getSmartObjectInputsCompleted(this, new getSmartObjectInputsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void getSmartObjectInputsAsync(string connectionString, string smartObjectName, string methodName, string methodType, string targetControlName, bool isLoadReference, string referenceMethod, string referenceName, string referenceSmartObject, System.Xml.Linq.XElement definitionXml) {
            this.getSmartObjectInputsAsync(connectionString, smartObjectName, methodName, methodType, targetControlName, isLoadReference, referenceMethod, referenceName, referenceSmartObject, definitionXml, null);
        }
        
        public void getSmartObjectInputsAsync(string connectionString, string smartObjectName, string methodName, string methodType, string targetControlName, bool isLoadReference, string referenceMethod, string referenceName, string referenceSmartObject, System.Xml.Linq.XElement definitionXml, object userState) {
            if ((this.onBegingetSmartObjectInputsDelegate == null)) {
                this.onBegingetSmartObjectInputsDelegate = new System.ServiceModel.ClientBase<ServiceSoap>.BeginOperationDelegate(this.OnBegingetSmartObjectInputs);
            }
            if ((this.onEndgetSmartObjectInputsDelegate == null)) {
                this.onEndgetSmartObjectInputsDelegate = new System.ServiceModel.ClientBase<ServiceSoap>.EndOperationDelegate(this.OnEndgetSmartObjectInputs);
            }
            if ((this.ongetSmartObjectInputsCompletedDelegate == null)) {
                this.ongetSmartObjectInputsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetSmartObjectInputsCompleted);
            }
            base.InvokeAsync(this.onBegingetSmartObjectInputsDelegate, new object[] {
                        connectionString,
                        smartObjectName,
                        methodName,
                        methodType,
                        targetControlName,
                        isLoadReference,
                        referenceMethod,
                        referenceName,
                        referenceSmartObject,
                        definitionXml}, this.onEndgetSmartObjectInputsDelegate, this.ongetSmartObjectInputsCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ServiceSoap.BegingetSmartObjectReturns(getSmartObjectReturnsRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BegingetSmartObjectReturns(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BegingetSmartObjectReturns(string connectionString, string smartObjectName, string methodName, string methodType, string targetControlName, System.Xml.Linq.XElement definitionXml, System.AsyncCallback callback, object asyncState) {
            getSmartObjectReturnsRequest inValue = new getSmartObjectReturnsRequest();
            inValue.Body = new getSmartObjectReturnsRequestBody();
            inValue.Body.connectionString = connectionString;
            inValue.Body.smartObjectName = smartObjectName;
            inValue.Body.methodName = methodName;
            inValue.Body.methodType = methodType;
            inValue.Body.targetControlName = targetControlName;
            inValue.Body.definitionXml = definitionXml;
            return ((ServiceSoap)(this)).BegingetSmartObjectReturns(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getSmartObjectReturnsResponse ServiceSoap.EndgetSmartObjectReturns(System.IAsyncResult result) {
            return base.Channel.EndgetSmartObjectReturns(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndgetSmartObjectReturns(System.IAsyncResult result) {
            getSmartObjectReturnsResponse retVal = ((ServiceSoap)(this)).EndgetSmartObjectReturns(result);
            return retVal.Body.getSmartObjectReturnsResult;
        }
        
        private System.IAsyncResult OnBegingetSmartObjectReturns(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string connectionString = ((string)(inValues[0]));
            string smartObjectName = ((string)(inValues[1]));
            string methodName = ((string)(inValues[2]));
            string methodType = ((string)(inValues[3]));
            string targetControlName = ((string)(inValues[4]));
            System.Xml.Linq.XElement definitionXml = ((System.Xml.Linq.XElement)(inValues[5]));
            return this.BegingetSmartObjectReturns(connectionString, smartObjectName, methodName, methodType, targetControlName, definitionXml, callback, asyncState);
        }
        
        private object[] OnEndgetSmartObjectReturns(System.IAsyncResult result) {
            string retVal = this.EndgetSmartObjectReturns(result);
            return new object[] {
                    retVal};
        }
        
        private void OngetSmartObjectReturnsCompleted(object state) {
            if ((this.getSmartObjectReturnsCompleted != null)) {
                System.ServiceModel.ClientBase<ServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.getSmartObjectReturnsCompleted(this, new getSmartObjectReturnsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void getSmartObjectReturnsAsync(string connectionString, string smartObjectName, string methodName, string methodType, string targetControlName, System.Xml.Linq.XElement definitionXml) {
            this.getSmartObjectReturnsAsync(connectionString, smartObjectName, methodName, methodType, targetControlName, definitionXml, null);
        }
        
        public void getSmartObjectReturnsAsync(string connectionString, string smartObjectName, string methodName, string methodType, string targetControlName, System.Xml.Linq.XElement definitionXml, object userState) {
            if ((this.onBegingetSmartObjectReturnsDelegate == null)) {
                this.onBegingetSmartObjectReturnsDelegate = new System.ServiceModel.ClientBase<ServiceSoap>.BeginOperationDelegate(this.OnBegingetSmartObjectReturns);
            }
            if ((this.onEndgetSmartObjectReturnsDelegate == null)) {
                this.onEndgetSmartObjectReturnsDelegate = new System.ServiceModel.ClientBase<ServiceSoap>.EndOperationDelegate(this.OnEndgetSmartObjectReturns);
            }
            if ((this.ongetSmartObjectReturnsCompletedDelegate == null)) {
                this.ongetSmartObjectReturnsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetSmartObjectReturnsCompleted);
            }
            base.InvokeAsync(this.onBegingetSmartObjectReturnsDelegate, new object[] {
                        connectionString,
                        smartObjectName,
                        methodName,
                        methodType,
                        targetControlName,
                        definitionXml}, this.onEndgetSmartObjectReturnsDelegate, this.ongetSmartObjectReturnsCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ServiceSoap.BegingetSmartObjectTypes(getSmartObjectTypesRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BegingetSmartObjectTypes(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BegingetSmartObjectTypes(string connectionString, ArrayOfString smartObjectNames, string targetControlName, ArrayOfString methodNames, System.AsyncCallback callback, object asyncState) {
            getSmartObjectTypesRequest inValue = new getSmartObjectTypesRequest();
            inValue.Body = new getSmartObjectTypesRequestBody();
            inValue.Body.connectionString = connectionString;
            inValue.Body.smartObjectNames = smartObjectNames;
            inValue.Body.targetControlName = targetControlName;
            inValue.Body.methodNames = methodNames;
            return ((ServiceSoap)(this)).BegingetSmartObjectTypes(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getSmartObjectTypesResponse ServiceSoap.EndgetSmartObjectTypes(System.IAsyncResult result) {
            return base.Channel.EndgetSmartObjectTypes(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndgetSmartObjectTypes(System.IAsyncResult result) {
            getSmartObjectTypesResponse retVal = ((ServiceSoap)(this)).EndgetSmartObjectTypes(result);
            return retVal.Body.getSmartObjectTypesResult;
        }
        
        private System.IAsyncResult OnBegingetSmartObjectTypes(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string connectionString = ((string)(inValues[0]));
            ArrayOfString smartObjectNames = ((ArrayOfString)(inValues[1]));
            string targetControlName = ((string)(inValues[2]));
            ArrayOfString methodNames = ((ArrayOfString)(inValues[3]));
            return this.BegingetSmartObjectTypes(connectionString, smartObjectNames, targetControlName, methodNames, callback, asyncState);
        }
        
        private object[] OnEndgetSmartObjectTypes(System.IAsyncResult result) {
            string retVal = this.EndgetSmartObjectTypes(result);
            return new object[] {
                    retVal};
        }
        
        private void OngetSmartObjectTypesCompleted(object state) {
            if ((this.getSmartObjectTypesCompleted != null)) {
                System.ServiceModel.ClientBase<ServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.getSmartObjectTypesCompleted(this, new getSmartObjectTypesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void getSmartObjectTypesAsync(string connectionString, ArrayOfString smartObjectNames, string targetControlName, ArrayOfString methodNames) {
            this.getSmartObjectTypesAsync(connectionString, smartObjectNames, targetControlName, methodNames, null);
        }
        
        public void getSmartObjectTypesAsync(string connectionString, ArrayOfString smartObjectNames, string targetControlName, ArrayOfString methodNames, object userState) {
            if ((this.onBegingetSmartObjectTypesDelegate == null)) {
                this.onBegingetSmartObjectTypesDelegate = new System.ServiceModel.ClientBase<ServiceSoap>.BeginOperationDelegate(this.OnBegingetSmartObjectTypes);
            }
            if ((this.onEndgetSmartObjectTypesDelegate == null)) {
                this.onEndgetSmartObjectTypesDelegate = new System.ServiceModel.ClientBase<ServiceSoap>.EndOperationDelegate(this.OnEndgetSmartObjectTypes);
            }
            if ((this.ongetSmartObjectTypesCompletedDelegate == null)) {
                this.ongetSmartObjectTypesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetSmartObjectTypesCompleted);
            }
            base.InvokeAsync(this.onBegingetSmartObjectTypesDelegate, new object[] {
                        connectionString,
                        smartObjectNames,
                        targetControlName,
                        methodNames}, this.onEndgetSmartObjectTypesDelegate, this.ongetSmartObjectTypesCompletedDelegate, userState);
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
                System.ServiceModel.ClientBase<ServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.OpenCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void OpenAsync() {
            this.OpenAsync(null);
        }
        
        public void OpenAsync(object userState) {
            if ((this.onBeginOpenDelegate == null)) {
                this.onBeginOpenDelegate = new System.ServiceModel.ClientBase<ServiceSoap>.BeginOperationDelegate(this.OnBeginOpen);
            }
            if ((this.onEndOpenDelegate == null)) {
                this.onEndOpenDelegate = new System.ServiceModel.ClientBase<ServiceSoap>.EndOperationDelegate(this.OnEndOpen);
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
                System.ServiceModel.ClientBase<ServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.CloseCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void CloseAsync() {
            this.CloseAsync(null);
        }
        
        public void CloseAsync(object userState) {
            if ((this.onBeginCloseDelegate == null)) {
                this.onBeginCloseDelegate = new System.ServiceModel.ClientBase<ServiceSoap>.BeginOperationDelegate(this.OnBeginClose);
            }
            if ((this.onEndCloseDelegate == null)) {
                this.onEndCloseDelegate = new System.ServiceModel.ClientBase<ServiceSoap>.EndOperationDelegate(this.OnEndClose);
            }
            if ((this.onCloseCompletedDelegate == null)) {
                this.onCloseCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCloseCompleted);
            }
            base.InvokeAsync(this.onBeginCloseDelegate, null, this.onEndCloseDelegate, this.onCloseCompletedDelegate, userState);
        }
        
        protected override ServiceSoap CreateChannel() {
            return new ServiceSoapClientChannel(this);
        }
        
        private class ServiceSoapClientChannel : System.ServiceModel.ClientBase<ServiceSoap>.ChannelBase<ServiceSoap>, ServiceSoap {
            
            public ServiceSoapClientChannel(System.ServiceModel.ClientBase<ServiceSoap> client) : 
                    base(client) {
            }
            
            public System.IAsyncResult BeginexecuteSmartObject(executeSmartObjectRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("executeSmartObject", _args, callback, asyncState);
                return _result;
            }
            
            public executeSmartObjectResponse EndexecuteSmartObject(System.IAsyncResult result) {
                object[] _args = new object[0];
                executeSmartObjectResponse _result = ((executeSmartObjectResponse)(base.EndInvoke("executeSmartObject", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BegingetSmartObjectInputs(getSmartObjectInputsRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("getSmartObjectInputs", _args, callback, asyncState);
                return _result;
            }
            
            public getSmartObjectInputsResponse EndgetSmartObjectInputs(System.IAsyncResult result) {
                object[] _args = new object[0];
                getSmartObjectInputsResponse _result = ((getSmartObjectInputsResponse)(base.EndInvoke("getSmartObjectInputs", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BegingetSmartObjectReturns(getSmartObjectReturnsRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("getSmartObjectReturns", _args, callback, asyncState);
                return _result;
            }
            
            public getSmartObjectReturnsResponse EndgetSmartObjectReturns(System.IAsyncResult result) {
                object[] _args = new object[0];
                getSmartObjectReturnsResponse _result = ((getSmartObjectReturnsResponse)(base.EndInvoke("getSmartObjectReturns", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BegingetSmartObjectTypes(getSmartObjectTypesRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("getSmartObjectTypes", _args, callback, asyncState);
                return _result;
            }
            
            public getSmartObjectTypesResponse EndgetSmartObjectTypes(System.IAsyncResult result) {
                object[] _args = new object[0];
                getSmartObjectTypesResponse _result = ((getSmartObjectTypesResponse)(base.EndInvoke("getSmartObjectTypes", _args, result)));
                return _result;
            }
        }
    }
}
