/*
 * Lets callers start SOAP operations for process status, shared-process unlocking, security
 * tokens, on-demand context data and categories without blocking, and get the results back through
 * events. Most operations follow one chain: a public ...Async method packs its arguments into an
 * object array and passes it to ClientBase.InvokeAsync with three cached delegates. The begin
 * delegate unpacks the array and calls a private Begin overload that builds a request message, and
 * the end delegate calls a private End overload that takes the string result out of the response
 * body and wraps it in a one-element array. The completion callback turns the
 * InvokeAsyncCompletedEventArgs into an operation-specific args object and raises the matching
 * event, while the explicit interface Begin/End members hand request messages to base.Channel.
 * Each argument's position in the packed array is shared by an ...Async method and its OnBegin
 * method, so the two must change together.
 */
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop {
    
    
    public partial class FrameworkInteropSoapClient : System.ServiceModel.ClientBase<FrameworkInteropSoap>, FrameworkInteropSoap {
        
        /// <summary>
        /// Begin delegate for SaveProcessStatus: InvokeAsync calls it with the array built in
        /// SaveProcessStatusAsync, so indices 0 to 3 must stay userName, processID, status,
        /// queryString in that order.
        /// </summary>
        private System.IAsyncResult OnBeginSaveProcessStatus(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string userName = ((string)(inValues[0]));
            // Unboxes the int that SaveProcessStatusAsync boxed into the array; for example 42
            // travels as a boxed object and comes back as 42 here. A null or non-int element makes
            // this cast throw instead.
            int processID = ((int)(inValues[1]));
            string status = ((string)(inValues[2]));
            string queryString = ((string)(inValues[3]));
            // Passes callback and asyncState through unchanged so that InvokeAsync can recognise
            // when this same call completes.
            return this.BeginSaveProcessStatus(userName, processID, status, queryString, callback, asyncState);
        }
        
        /// <summary>
        /// End delegate: runs once the Begin call completes, and the returned string becomes
        /// element 0 of the results array. If the End call throws, ClientBase records the exception
        /// as the completion error and no results array is produced.
        /// </summary>
        private object[] OnEndSaveProcessStatus(System.IAsyncResult result) {
            string retVal = this.EndSaveProcessStatus(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Completion callback, posted through the AsyncOperation that InvokeAsync creates, so
        /// under a synchronization context such as a UI thread it runs there rather than on the I/O
        /// thread.
        /// </summary>
        private void OnSaveProcessStatusCompleted(object state) {
            // With no subscriber the outcome is dropped; the remote call has still been made.
            if ((this.SaveProcessStatusCompleted != null)) {
                // state is the InvokeAsyncCompletedEventArgs that ClientBase hands to this
                // callback; it carries results, error, cancel flag and user state.
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                // The results array here is the one built by OnEndSaveProcessStatus, so the
                // service's string sits at index 0 when the args class reads it.
                this.SaveProcessStatusCompleted(this, new SaveProcessStatusCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Overload without caller state; handlers then see null as UserState.
        /// </summary>
        public void SaveProcessStatusAsync(string userName, int processID, string status, string queryString) {
            this.SaveProcessStatusAsync(userName, processID, status, queryString, null);
        }
        
        /// <summary>
        /// userState comes back unchanged as e.UserState, which lets a caller match a completed
        /// event to the call that started it when several are pending.
        /// </summary>
        public void SaveProcessStatusAsync(string userName, int processID, string status, string queryString, object userState) {
            // The three delegates are created on the first call and kept in fields, so later calls
            // reuse the same instances instead of allocating new ones.
            if ((this.onBeginSaveProcessStatusDelegate == null)) {
                this.onBeginSaveProcessStatusDelegate = new BeginOperationDelegate(this.OnBeginSaveProcessStatus);
            }
            if ((this.onEndSaveProcessStatusDelegate == null)) {
                this.onEndSaveProcessStatusDelegate = new EndOperationDelegate(this.OnEndSaveProcessStatus);
            }
            if ((this.onSaveProcessStatusCompletedDelegate == null)) {
                this.onSaveProcessStatusCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSaveProcessStatusCompleted);
            }
            // Starts the call and returns without waiting for the service. The element order in
            // this array fixes the indices read back in OnBeginSaveProcessStatus.
            base.InvokeAsync(this.onBeginSaveProcessStatusDelegate, new object[] {
                        userName,
                        processID,
                        status,
                        queryString}, this.onEndSaveProcessStatusDelegate, this.onSaveProcessStatusCompletedDelegate, userState);
        }

        /// <summary>
        /// Explicit interface member that sends an already wrapped request to the channel. The
        /// private overloads reach it through a cast to FrameworkInteropSoap, because explicit
        /// implementations cannot be called by name on the class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult FrameworkInteropSoap.BeginUnlockSharedProcess(UnlockSharedProcessRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginUnlockSharedProcess(request, callback, asyncState);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginUnlockSharedProcess(int processID, string queryString, System.AsyncCallback callback, object asyncState) {
            UnlockSharedProcessRequest inValue = new UnlockSharedProcessRequest();
            // The body object is created here and then filled; the field assignments below write
            // into it.
            inValue.Body = new UnlockSharedProcessRequestBody();
            inValue.Body.processID = processID;
            inValue.Body.queryString = queryString;
            // The cast selects the explicit interface member taking the request message; without
            // it no overload with this signature is reachable on the class.
            return ((FrameworkInteropSoap)(this)).BeginUnlockSharedProcess(inValue, callback, asyncState);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        UnlockSharedProcessResponse FrameworkInteropSoap.EndUnlockSharedProcess(System.IAsyncResult result) {
            return base.Channel.EndUnlockSharedProcess(result);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndUnlockSharedProcess(System.IAsyncResult result) {
            UnlockSharedProcessResponse retVal = ((FrameworkInteropSoap)(this)).EndUnlockSharedProcess(result);
            return retVal.Body.UnlockSharedProcessResult;
        }
        
        /// <summary>
        /// Begin delegate for UnlockSharedProcess; index 0 is processID and index 1 is queryString,
        /// matching the array packed in UnlockSharedProcessAsync.
        /// </summary>
        private System.IAsyncResult OnBeginUnlockSharedProcess(object[] inValues, System.AsyncCallback callback, object asyncState) {
            // Unboxes the int placed in the array by UnlockSharedProcessAsync; a null or non-int
            // element throws here.
            int processID = ((int)(inValues[0]));
            string queryString = ((string)(inValues[1]));
            return this.BeginUnlockSharedProcess(processID, queryString, callback, asyncState);
        }
        
        /// <summary>
        /// Wraps the single string result as element 0, where the completed args read it.
        /// </summary>
        private object[] OnEndUnlockSharedProcess(System.IAsyncResult result) {
            string retVal = this.EndUnlockSharedProcess(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises UnlockSharedProcessCompleted on the context captured when the call started, or
        /// does nothing if there is no subscriber.
        /// </summary>
        private void OnUnlockSharedProcessCompleted(object state) {
            if ((this.UnlockSharedProcessCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.UnlockSharedProcessCompleted(this, new UnlockSharedProcessCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Convenience overload that passes null as userState.
        /// </summary>
        public void UnlockSharedProcessAsync(int processID, string queryString) {
            this.UnlockSharedProcessAsync(processID, queryString, null);
        }
        
        /// <summary>
        /// Delegates are created once and reused; the array passed to InvokeAsync holds processID
        /// then queryString.
        /// </summary>
        public void UnlockSharedProcessAsync(int processID, string queryString, object userState) {
            if ((this.onBeginUnlockSharedProcessDelegate == null)) {
                this.onBeginUnlockSharedProcessDelegate = new BeginOperationDelegate(this.OnBeginUnlockSharedProcess);
            }
            if ((this.onEndUnlockSharedProcessDelegate == null)) {
                this.onEndUnlockSharedProcessDelegate = new EndOperationDelegate(this.OnEndUnlockSharedProcess);
            }
            if ((this.onUnlockSharedProcessCompletedDelegate == null)) {
                this.onUnlockSharedProcessCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnUnlockSharedProcessCompleted);
            }
            base.InvokeAsync(this.onBeginUnlockSharedProcessDelegate, new object[] {
                        processID,
                        queryString}, this.onEndUnlockSharedProcessDelegate, this.onUnlockSharedProcessCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Explicit interface member forwarding the GetProcessStatus request message to the
        /// channel.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult FrameworkInteropSoap.BeginGetProcessStatus(GetProcessStatusRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetProcessStatus(request, callback, asyncState);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginGetProcessStatus(ArrayOfInt ProcessIds, string QueryString, System.AsyncCallback callback, object asyncState) {
            GetProcessStatusRequest inValue = new GetProcessStatusRequest();
            inValue.Body = new GetProcessStatusRequestBody();
            inValue.Body.ProcessIds = ProcessIds;
            inValue.Body.QueryString = QueryString;
            // Goes through the interface cast to reach the explicit member that takes the request
            // message.
            return ((FrameworkInteropSoap)(this)).BeginGetProcessStatus(inValue, callback, asyncState);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        GetProcessStatusResponse FrameworkInteropSoap.EndGetProcessStatus(System.IAsyncResult result) {
            return base.Channel.EndGetProcessStatus(result);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndGetProcessStatus(System.IAsyncResult result) {
            GetProcessStatusResponse retVal = ((FrameworkInteropSoap)(this)).EndGetProcessStatus(result);
            return retVal.Body.GetProcessStatusResult;
        }
        
        /// <summary>
        /// Begin delegate; index 0 is the ArrayOfInt and index 1 the query string, in the order
        /// GetProcessStatusAsync packs them.
        /// </summary>
        private System.IAsyncResult OnBeginGetProcessStatus(object[] inValues, System.AsyncCallback callback, object asyncState) {
            // Reference cast back to ArrayOfInt; a null element passes through as null and a
            // different type throws.
            ArrayOfInt ProcessIds = ((ArrayOfInt)(inValues[0]));
            string QueryString = ((string)(inValues[1]));
            return this.BeginGetProcessStatus(ProcessIds, QueryString, callback, asyncState);
        }
        
        /// <summary>
        /// Single string result stored at index 0 for the completed args.
        /// </summary>
        private object[] OnEndGetProcessStatus(System.IAsyncResult result) {
            string retVal = this.EndGetProcessStatus(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises GetProcessStatusCompleted with the results, error, cancel flag and user state, if
        /// a handler is attached.
        /// </summary>
        private void OnGetProcessStatusCompleted(object state) {
            if ((this.GetProcessStatusCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetProcessStatusCompleted(this, new GetProcessStatusCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Overload that passes null as userState.
        /// </summary>
        public void GetProcessStatusAsync(ArrayOfInt ProcessIds, string QueryString) {
            this.GetProcessStatusAsync(ProcessIds, QueryString, null);
        }
        
        /// <summary>
        /// Same lazy delegate caching as the other operations; each operation keeps its own three
        /// delegate fields.
        /// </summary>
        public void GetProcessStatusAsync(ArrayOfInt ProcessIds, string QueryString, object userState) {
            if ((this.onBeginGetProcessStatusDelegate == null)) {
                this.onBeginGetProcessStatusDelegate = new BeginOperationDelegate(this.OnBeginGetProcessStatus);
            }
            if ((this.onEndGetProcessStatusDelegate == null)) {
                this.onEndGetProcessStatusDelegate = new EndOperationDelegate(this.OnEndGetProcessStatus);
            }
            if ((this.onGetProcessStatusCompletedDelegate == null)) {
                this.onGetProcessStatusCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetProcessStatusCompleted);
            }
            // Packs ProcessIds at index 0 and QueryString at index 1, the order
            // OnBeginGetProcessStatus expects.
            base.InvokeAsync(this.onBeginGetProcessStatusDelegate, new object[] {
                        ProcessIds,
                        QueryString}, this.onEndGetProcessStatusDelegate, this.onGetProcessStatusCompletedDelegate, userState);
        }

        /// <summary>
        /// Explicit interface member forwarding the security-token request message to the channel.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult FrameworkInteropSoap.BeginGetSecurityToken(GetSecurityTokenRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetSecurityToken(request, callback, asyncState);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginGetSecurityToken(string queryString, string UserName, string Password, string SecurityLabel, System.AsyncCallback callback, object asyncState) {
            GetSecurityTokenRequest inValue = new GetSecurityTokenRequest();
            inValue.Body = new GetSecurityTokenRequestBody();
            inValue.Body.queryString = queryString;
            inValue.Body.UserName = UserName;
            // The password is placed in the request body exactly as passed, with no change made by
            // this method.
            inValue.Body.Password = Password;
            inValue.Body.SecurityLabel = SecurityLabel;
            return ((FrameworkInteropSoap)(this)).BeginGetSecurityToken(inValue, callback, asyncState);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        GetSecurityTokenResponse FrameworkInteropSoap.EndGetSecurityToken(System.IAsyncResult result) {
            return base.Channel.EndGetSecurityToken(result);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndGetSecurityToken(System.IAsyncResult result) {
            GetSecurityTokenResponse retVal = ((FrameworkInteropSoap)(this)).EndGetSecurityToken(result);
            return retVal.Body.GetSecurityTokenResult;
        }
        
        /// <summary>
        /// Begin delegate; the four strings come back at indices 0 to 3 in the order
        /// GetSecurityTokenAsync packs them: queryString, UserName, Password, SecurityLabel.
        /// </summary>
        private System.IAsyncResult OnBeginGetSecurityToken(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string queryString = ((string)(inValues[0]));
            string UserName = ((string)(inValues[1]));
            string Password = ((string)(inValues[2]));
            string SecurityLabel = ((string)(inValues[3]));
            // All four are strings, so a swapped order would not fail a cast but would send the
            // values under the wrong fields.
            return this.BeginGetSecurityToken(queryString, UserName, Password, SecurityLabel, callback, asyncState);
        }
        
        /// <summary>
        /// Single token string stored at index 0.
        /// </summary>
        private object[] OnEndGetSecurityToken(System.IAsyncResult result) {
            string retVal = this.EndGetSecurityToken(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises GetSecurityTokenCompleted if a handler is attached, passing on any error captured
        /// by InvokeAsync.
        /// </summary>
        private void OnGetSecurityTokenCompleted(object state) {
            if ((this.GetSecurityTokenCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetSecurityTokenCompleted(this, new GetSecurityTokenCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Overload that passes null as userState.
        /// </summary>
        public void GetSecurityTokenAsync(string queryString, string UserName, string Password, string SecurityLabel) {
            this.GetSecurityTokenAsync(queryString, UserName, Password, SecurityLabel, null);
        }
        
        /// <summary>
        /// Creates the three token delegates on first use and reuses them afterwards.
        /// </summary>
        public void GetSecurityTokenAsync(string queryString, string UserName, string Password, string SecurityLabel, object userState) {
            if ((this.onBeginGetSecurityTokenDelegate == null)) {
                this.onBeginGetSecurityTokenDelegate = new BeginOperationDelegate(this.OnBeginGetSecurityToken);
            }
            if ((this.onEndGetSecurityTokenDelegate == null)) {
                this.onEndGetSecurityTokenDelegate = new EndOperationDelegate(this.OnEndGetSecurityToken);
            }
            if ((this.onGetSecurityTokenCompletedDelegate == null)) {
                this.onGetSecurityTokenCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetSecurityTokenCompleted);
            }
            // queryString goes first and SecurityLabel last; OnBeginGetSecurityToken reads the
            // same positions.
            base.InvokeAsync(this.onBeginGetSecurityTokenDelegate, new object[] {
                        queryString,
                        UserName,
                        Password,
                        SecurityLabel}, this.onEndGetSecurityTokenDelegate, this.onGetSecurityTokenCompletedDelegate, userState);
        }

        /// <summary>
        /// Explicit interface member forwarding the on-demand context data request message to the
        /// channel.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult FrameworkInteropSoap.BeginGetOnDemandContextData(GetOnDemandContextDataRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetOnDemandContextData(request, callback, asyncState);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginGetOnDemandContextData(string queryString, string Data, string ContextAssembly, string ContextClass, string ContextMethod, string Name, string Type, System.AsyncCallback callback, object asyncState) {
            GetOnDemandContextDataRequest inValue = new GetOnDemandContextDataRequest();
            inValue.Body = new GetOnDemandContextDataRequestBody();
            // Field order here is free, but the order of the parameters is tied to the array
            // positions used by the ...Async and OnBegin methods.
            inValue.Body.queryString = queryString;
            inValue.Body.Data = Data;
            inValue.Body.ContextAssembly = ContextAssembly;
            inValue.Body.ContextClass = ContextClass;
            inValue.Body.ContextMethod = ContextMethod;
            inValue.Body.Name = Name;
            inValue.Body.Type = Type;
            return ((FrameworkInteropSoap)(this)).BeginGetOnDemandContextData(inValue, callback, asyncState);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        GetOnDemandContextDataResponse FrameworkInteropSoap.EndGetOnDemandContextData(System.IAsyncResult result) {
            return base.Channel.EndGetOnDemandContextData(result);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndGetOnDemandContextData(System.IAsyncResult result) {
            GetOnDemandContextDataResponse retVal = ((FrameworkInteropSoap)(this)).EndGetOnDemandContextData(result);
            return retVal.Body.GetOnDemandContextDataResult;
        }
        
        /// <summary>
        /// Begin delegate; indices 0 to 6 are queryString, Data, ContextAssembly, ContextClass,
        /// ContextMethod, Name, Type, the order GetOnDemandContextDataAsync packs them.
        /// </summary>
        private System.IAsyncResult OnBeginGetOnDemandContextData(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string queryString = ((string)(inValues[0]));
            string Data = ((string)(inValues[1]));
            string ContextAssembly = ((string)(inValues[2]));
            string ContextClass = ((string)(inValues[3]));
            string ContextMethod = ((string)(inValues[4]));
            string Name = ((string)(inValues[5]));
            // Every element is a string, so a wrong index still casts but sends the value in the
            // wrong field, e.g. Name in place of Type.
            string Type = ((string)(inValues[6]));
            return this.BeginGetOnDemandContextData(queryString, Data, ContextAssembly, ContextClass, ContextMethod, Name, Type, callback, asyncState);
        }
        
        /// <summary>
        /// Single result string stored at index 0.
        /// </summary>
        private object[] OnEndGetOnDemandContextData(System.IAsyncResult result) {
            string retVal = this.EndGetOnDemandContextData(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises GetOnDemandContextDataCompleted if a handler is attached.
        /// </summary>
        private void OnGetOnDemandContextDataCompleted(object state) {
            if ((this.GetOnDemandContextDataCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetOnDemandContextDataCompleted(this, new GetOnDemandContextDataCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Overload that passes null as userState.
        /// </summary>
        public void GetOnDemandContextDataAsync(string queryString, string Data, string ContextAssembly, string ContextClass, string ContextMethod, string Name, string Type) {
            this.GetOnDemandContextDataAsync(queryString, Data, ContextAssembly, ContextClass, ContextMethod, Name, Type, null);
        }
        
        /// <summary>
        /// Lazily creates and then reuses the three context-data delegates.
        /// </summary>
        public void GetOnDemandContextDataAsync(string queryString, string Data, string ContextAssembly, string ContextClass, string ContextMethod, string Name, string Type, object userState) {
            if ((this.onBeginGetOnDemandContextDataDelegate == null)) {
                this.onBeginGetOnDemandContextDataDelegate = new BeginOperationDelegate(this.OnBeginGetOnDemandContextData);
            }
            if ((this.onEndGetOnDemandContextDataDelegate == null)) {
                this.onEndGetOnDemandContextDataDelegate = new EndOperationDelegate(this.OnEndGetOnDemandContextData);
            }
            if ((this.onGetOnDemandContextDataCompletedDelegate == null)) {
                this.onGetOnDemandContextDataCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetOnDemandContextDataCompleted);
            }
            // The seven values are packed in parameter order; this sequence must match the indices
            // in OnBeginGetOnDemandContextData.
            base.InvokeAsync(this.onBeginGetOnDemandContextDataDelegate, new object[] {
                        queryString,
                        Data,
                        ContextAssembly,
                        ContextClass,
                        ContextMethod,
                        Name,
                        Type}, this.onEndGetOnDemandContextDataDelegate, this.onGetOnDemandContextDataCompletedDelegate, userState);
        }

        /// <summary>
        /// Explicit interface member forwarding the context-data-with-parameter request message to
        /// the channel.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult FrameworkInteropSoap.BeginGetOnDemandContextDataWithParameter(GetOnDemandContextDataWithParameterRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetOnDemandContextDataWithParameter(request, callback, asyncState);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginGetOnDemandContextDataWithParameter(string queryString, string Data, string ContextAssembly, string ContextClass, string ContextMethod, string Name, string Type, string ContextParameter, System.AsyncCallback callback, object asyncState) {
            GetOnDemandContextDataWithParameterRequest inValue = new GetOnDemandContextDataWithParameterRequest();
            inValue.Body = new GetOnDemandContextDataWithParameterRequestBody();
            inValue.Body.queryString = queryString;
            inValue.Body.Data = Data;
            inValue.Body.ContextAssembly = ContextAssembly;
            inValue.Body.ContextClass = ContextClass;
            inValue.Body.ContextMethod = ContextMethod;
            inValue.Body.Name = Name;
            inValue.Body.Type = Type;
            // ContextParameter is the only field this request adds over the plain context-data
            // request.
            inValue.Body.ContextParameter = ContextParameter;
            return ((FrameworkInteropSoap)(this)).BeginGetOnDemandContextDataWithParameter(inValue, callback, asyncState);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        GetOnDemandContextDataWithParameterResponse FrameworkInteropSoap.EndGetOnDemandContextDataWithParameter(System.IAsyncResult result) {
            return base.Channel.EndGetOnDemandContextDataWithParameter(result);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndGetOnDemandContextDataWithParameter(System.IAsyncResult result) {
            GetOnDemandContextDataWithParameterResponse retVal = ((FrameworkInteropSoap)(this)).EndGetOnDemandContextDataWithParameter(result);
            return retVal.Body.GetOnDemandContextDataWithParameterResult;
        }
        
        /// <summary>
        /// Begin delegate; indices 0 to 6 match the plain context-data call and index 7 is
        /// ContextParameter.
        /// </summary>
        private System.IAsyncResult OnBeginGetOnDemandContextDataWithParameter(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string queryString = ((string)(inValues[0]));
            string Data = ((string)(inValues[1]));
            string ContextAssembly = ((string)(inValues[2]));
            string ContextClass = ((string)(inValues[3]));
            string ContextMethod = ((string)(inValues[4]));
            string Name = ((string)(inValues[5]));
            string Type = ((string)(inValues[6]));
            // Reads the eighth element; the array from GetOnDemandContextDataWithParameterAsync
            // has exactly eight entries, so index 7 is its last.
            string ContextParameter = ((string)(inValues[7]));
            return this.BeginGetOnDemandContextDataWithParameter(queryString, Data, ContextAssembly, ContextClass, ContextMethod, Name, Type, ContextParameter, callback, asyncState);
        }
        
        /// <summary>
        /// Single result string stored at index 0.
        /// </summary>
        private object[] OnEndGetOnDemandContextDataWithParameter(System.IAsyncResult result) {
            string retVal = this.EndGetOnDemandContextDataWithParameter(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises GetOnDemandContextDataWithParameterCompleted if a handler is attached.
        /// </summary>
        private void OnGetOnDemandContextDataWithParameterCompleted(object state) {
            if ((this.GetOnDemandContextDataWithParameterCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetOnDemandContextDataWithParameterCompleted(this, new GetOnDemandContextDataWithParameterCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Overload that passes null as userState.
        /// </summary>
        public void GetOnDemandContextDataWithParameterAsync(string queryString, string Data, string ContextAssembly, string ContextClass, string ContextMethod, string Name, string Type, string ContextParameter) {
            this.GetOnDemandContextDataWithParameterAsync(queryString, Data, ContextAssembly, ContextClass, ContextMethod, Name, Type, ContextParameter, null);
        }
        
        /// <summary>
        /// Lazily creates and then reuses this operation's own three delegates.
        /// </summary>
        public void GetOnDemandContextDataWithParameterAsync(string queryString, string Data, string ContextAssembly, string ContextClass, string ContextMethod, string Name, string Type, string ContextParameter, object userState) {
            if ((this.onBeginGetOnDemandContextDataWithParameterDelegate == null)) {
                this.onBeginGetOnDemandContextDataWithParameterDelegate = new BeginOperationDelegate(this.OnBeginGetOnDemandContextDataWithParameter);
            }
            if ((this.onEndGetOnDemandContextDataWithParameterDelegate == null)) {
                this.onEndGetOnDemandContextDataWithParameterDelegate = new EndOperationDelegate(this.OnEndGetOnDemandContextDataWithParameter);
            }
            if ((this.onGetOnDemandContextDataWithParameterCompletedDelegate == null)) {
                this.onGetOnDemandContextDataWithParameterCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetOnDemandContextDataWithParameterCompleted);
            }
            // ContextParameter is appended last, after Type, so the first seven positions match
            // the plain context-data call.
            base.InvokeAsync(this.onBeginGetOnDemandContextDataWithParameterDelegate, new object[] {
                        queryString,
                        Data,
                        ContextAssembly,
                        ContextClass,
                        ContextMethod,
                        Name,
                        Type,
                        ContextParameter}, this.onEndGetOnDemandContextDataWithParameterDelegate, this.onGetOnDemandContextDataWithParameterCompletedDelegate, userState);
        }

        /// <summary>
        /// Explicit interface member forwarding the context-data-with-input-data request message to
        /// the channel.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult FrameworkInteropSoap.BeginGetOnDemandContextDataWithInputData(GetOnDemandContextDataWithInputDataRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetOnDemandContextDataWithInputData(request, callback, asyncState);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginGetOnDemandContextDataWithInputData(string ContextAssembly, string ContextClass, string ContextMethod, string InputData, string ContextParameter, System.AsyncCallback callback, object asyncState) {
            GetOnDemandContextDataWithInputDataRequest inValue = new GetOnDemandContextDataWithInputDataRequest();
            inValue.Body = new GetOnDemandContextDataWithInputDataRequestBody();
            inValue.Body.ContextAssembly = ContextAssembly;
            inValue.Body.ContextClass = ContextClass;
            inValue.Body.ContextMethod = ContextMethod;
            // InputData is the field specific to this request.
            inValue.Body.InputData = InputData;
            inValue.Body.ContextParameter = ContextParameter;
            return ((FrameworkInteropSoap)(this)).BeginGetOnDemandContextDataWithInputData(inValue, callback, asyncState);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        GetOnDemandContextDataWithInputDataResponse FrameworkInteropSoap.EndGetOnDemandContextDataWithInputData(System.IAsyncResult result) {
            return base.Channel.EndGetOnDemandContextDataWithInputData(result);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndGetOnDemandContextDataWithInputData(System.IAsyncResult result) {
            GetOnDemandContextDataWithInputDataResponse retVal = ((FrameworkInteropSoap)(this)).EndGetOnDemandContextDataWithInputData(result);
            return retVal.Body.GetOnDemandContextDataWithInputDataResult;
        }
        
        /// <summary>
        /// Begin delegate; its index layout differs from the other context-data calls: 0
        /// ContextAssembly, 1 ContextClass, 2 ContextMethod, 3 InputData, 4 ContextParameter.
        /// </summary>
        private System.IAsyncResult OnBeginGetOnDemandContextDataWithInputData(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string ContextAssembly = ((string)(inValues[0]));
            string ContextClass = ((string)(inValues[1]));
            string ContextMethod = ((string)(inValues[2]));
            // InputData is read from index 3, matching its fourth position in the array packed by
            // GetOnDemandContextDataWithInputDataAsync.
            string InputData = ((string)(inValues[3]));
            string ContextParameter = ((string)(inValues[4]));
            return this.BeginGetOnDemandContextDataWithInputData(ContextAssembly, ContextClass, ContextMethod, InputData, ContextParameter, callback, asyncState);
        }
        
        /// <summary>
        /// Single result string stored at index 0.
        /// </summary>
        private object[] OnEndGetOnDemandContextDataWithInputData(System.IAsyncResult result) {
            string retVal = this.EndGetOnDemandContextDataWithInputData(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises GetOnDemandContextDataWithInputDataCompleted if a handler is attached.
        /// </summary>
        private void OnGetOnDemandContextDataWithInputDataCompleted(object state) {
            if ((this.GetOnDemandContextDataWithInputDataCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetOnDemandContextDataWithInputDataCompleted(this, new GetOnDemandContextDataWithInputDataCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Overload that passes null as userState.
        /// </summary>
        public void GetOnDemandContextDataWithInputDataAsync(string ContextAssembly, string ContextClass, string ContextMethod, string InputData, string ContextParameter) {
            this.GetOnDemandContextDataWithInputDataAsync(ContextAssembly, ContextClass, ContextMethod, InputData, ContextParameter, null);
        }
        
        /// <summary>
        /// Lazily creates and then reuses this operation's three delegates.
        /// </summary>
        public void GetOnDemandContextDataWithInputDataAsync(string ContextAssembly, string ContextClass, string ContextMethod, string InputData, string ContextParameter, object userState) {
            if ((this.onBeginGetOnDemandContextDataWithInputDataDelegate == null)) {
                this.onBeginGetOnDemandContextDataWithInputDataDelegate = new BeginOperationDelegate(this.OnBeginGetOnDemandContextDataWithInputData);
            }
            if ((this.onEndGetOnDemandContextDataWithInputDataDelegate == null)) {
                this.onEndGetOnDemandContextDataWithInputDataDelegate = new EndOperationDelegate(this.OnEndGetOnDemandContextDataWithInputData);
            }
            if ((this.onGetOnDemandContextDataWithInputDataCompletedDelegate == null)) {
                this.onGetOnDemandContextDataWithInputDataCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetOnDemandContextDataWithInputDataCompleted);
            }
            // Packs five values, starting with ContextAssembly, in the order
            // OnBeginGetOnDemandContextDataWithInputData reads them.
            base.InvokeAsync(this.onBeginGetOnDemandContextDataWithInputDataDelegate, new object[] {
                        ContextAssembly,
                        ContextClass,
                        ContextMethod,
                        InputData,
                        ContextParameter}, this.onEndGetOnDemandContextDataWithInputDataDelegate, this.onGetOnDemandContextDataWithInputDataCompletedDelegate, userState);
        }

        /// <summary>
        /// Explicit interface member forwarding the categories request message to the channel.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult FrameworkInteropSoap.BeginGetCategories(GetCategoriesRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetCategories(request, callback, asyncState);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginGetCategories(string ConnectionString, System.AsyncCallback callback, object asyncState) {
            GetCategoriesRequest inValue = new GetCategoriesRequest();
            inValue.Body = new GetCategoriesRequestBody();
            inValue.Body.ConnectionString = ConnectionString;
            return ((FrameworkInteropSoap)(this)).BeginGetCategories(inValue, callback, asyncState);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        GetCategoriesResponse FrameworkInteropSoap.EndGetCategories(System.IAsyncResult result) {
            return base.Channel.EndGetCategories(result);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndGetCategories(System.IAsyncResult result) {
            GetCategoriesResponse retVal = ((FrameworkInteropSoap)(this)).EndGetCategories(result);
            return retVal.Body.GetCategoriesResult;
        }
        
        /// <summary>
        /// Begin delegate in the same InvokeAsync pattern; the single ConnectionString is read from
        /// index 0.
        /// </summary>
        private System.IAsyncResult OnBeginGetCategories(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string ConnectionString = ((string)(inValues[0]));
            return this.BeginGetCategories(ConnectionString, callback, asyncState);
        }
        
        /// <summary>
        /// Wraps the categories string as element 0 of the results array, the shape the pattern's
        /// completion step expects.
        /// </summary>
        private object[] OnEndGetCategories(System.IAsyncResult result) {
            string retVal = this.EndGetCategories(result);
            return new object[] {
                    retVal};
        }
    }
}
