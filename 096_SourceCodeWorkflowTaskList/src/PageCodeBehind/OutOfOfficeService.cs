namespace SourceCode.Workflow.TaskList.PageCodeBehind {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.ComponentModel;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="OutOfOfficeServiceSoap", Namespace="http://tempuri.org/")]
    public class OutOfOfficeService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback SetOutOfOfficeForUserOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetOutOfOfficeForUserOperationCompleted;
        
        /// <remarks/>
        public OutOfOfficeService() {
            this.Url = "http://203.0.113.10/RuntimeServices/OutOfOfficeService.asmx";
        }
		public OutOfOfficeService(string urlString) {
			this.Url = urlString + "/RuntimeServices/OutOfOfficeService.asmx";
		}
        
        /// <remarks/>
        public event SetOutOfOfficeForUserCompletedEventHandler SetOutOfOfficeForUserCompleted;
        
        /// <remarks/>
        public event GetOutOfOfficeForUserCompletedEventHandler GetOutOfOfficeForUserCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/SetOutOfOfficeForUser", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool SetOutOfOfficeForUser(string User, string ForwardUser, bool Out, bool ReturnItems, bool ForwardCurrentItems) {
            object[] results = this.Invoke("SetOutOfOfficeForUser", new object[] {
                        User,
                        ForwardUser,
                        Out,
                        ReturnItems,
                        ForwardCurrentItems});
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginSetOutOfOfficeForUser(string User, string ForwardUser, bool Out, bool ReturnItems, bool ForwardCurrentItems, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SetOutOfOfficeForUser", new object[] {
                        User,
                        ForwardUser,
                        Out,
                        ReturnItems,
                        ForwardCurrentItems}, callback, asyncState);
        }
        
        /// <remarks/>
        public bool EndSetOutOfOfficeForUser(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void SetOutOfOfficeForUserAsync(string User, string ForwardUser, bool Out, bool ReturnItems, bool ForwardCurrentItems) {
            this.SetOutOfOfficeForUserAsync(User, ForwardUser, Out, ReturnItems, ForwardCurrentItems, null);
        }
        
        /// <remarks/>
        public void SetOutOfOfficeForUserAsync(string User, string ForwardUser, bool Out, bool ReturnItems, bool ForwardCurrentItems, object userState) {
            if ((this.SetOutOfOfficeForUserOperationCompleted == null)) {
                this.SetOutOfOfficeForUserOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSetOutOfOfficeForUserOperationCompleted);
            }
            this.InvokeAsync("SetOutOfOfficeForUser", new object[] {
                        User,
                        ForwardUser,
                        Out,
                        ReturnItems,
                        ForwardCurrentItems}, this.SetOutOfOfficeForUserOperationCompleted, userState);
        }
        
        private void OnSetOutOfOfficeForUserOperationCompleted(object arg) {
            if ((this.SetOutOfOfficeForUserCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SetOutOfOfficeForUserCompleted(this, new SetOutOfOfficeForUserCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetOutOfOfficeForUser", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetOutOfOfficeForUser(string User) {
            object[] results = this.Invoke("GetOutOfOfficeForUser", new object[] {
                        User});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetOutOfOfficeForUser(string User, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetOutOfOfficeForUser", new object[] {
                        User}, callback, asyncState);
        }
        
        /// <remarks/>
        public string EndGetOutOfOfficeForUser(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GetOutOfOfficeForUserAsync(string User) {
            this.GetOutOfOfficeForUserAsync(User, null);
        }
        
        /// <remarks/>
        public void GetOutOfOfficeForUserAsync(string User, object userState) {
            if ((this.GetOutOfOfficeForUserOperationCompleted == null)) {
                this.GetOutOfOfficeForUserOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetOutOfOfficeForUserOperationCompleted);
            }
            this.InvokeAsync("GetOutOfOfficeForUser", new object[] {
                        User}, this.GetOutOfOfficeForUserOperationCompleted, userState);
        }
        
        private void OnGetOutOfOfficeForUserOperationCompleted(object arg) {
            if ((this.GetOutOfOfficeForUserCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetOutOfOfficeForUserCompleted(this, new GetOutOfOfficeForUserCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class SetOutOfOfficeForUserCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        
        internal SetOutOfOfficeForUserCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public bool Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class GetOutOfOfficeForUserCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        
        internal GetOutOfOfficeForUserCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
}
