/*
 * Gives a WCF client ClientBase over the FrameworkInteropSoap contract for its start-rights,
 * process-rights, later-use object, approval-process and process-status operations, in the
 * begin/end and event-based asynchronous styles. Each operation follows one path: a public XAsync
 * method packs its arguments into an object array and hands three cached delegates to
 * ClientBase.InvokeAsync. OnBeginX unpacks the array and calls the private BeginX, which fills a
 * request Body and passes it to the explicit interface Begin that forwards to the channel. On
 * completion, OnEndX calls the private EndX to pull the string result out of the response Body,
 * and OnXCompleted raises the XCompleted event. The per-operation delegate fields and events are
 * instance state shared by every call on the same client.
 */
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop {
    using System;

    public partial class FrameworkInteropSoapClient : System.ServiceModel.ClientBase<Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoap>, Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoap {
        
        /// <summary>
        /// Unwraps a finished SaveStartRights call: the explicit interface End returns the whole
        /// response message, and only the string in its Body is handed back. A fault or transport
        /// error from the channel surfaces here as an exception, which InvokeAsync turns into the
        /// Error of the completed event.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndSaveStartRights(System.IAsyncResult result) {
            // The cast to the contract interface is needed because the explicit interface End is
            // only reachable through an interface reference; without it this call would bind to
            // this private method itself.
            Sourcecode.WebDesigner.Designer.FrameworkInterop.SaveStartRightsResponse retVal = ((Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoap)(this)).EndSaveStartRights(result);
            return retVal.Body.SaveStartRightsResult;
        }
        
        /// <summary>
        /// Begin delegate for InvokeAsync: turns the positional object array built by
        /// SaveStartRightsAsync back into typed arguments and starts the call.
        /// </summary>
        private System.IAsyncResult OnBeginSaveStartRights(object[] inValues, System.AsyncCallback callback, object asyncState) {
            // Indexes must match the order in which SaveStartRightsAsync fills the array: 0
            // processName, 1 inputData, 2 startRights, 3 QueryString; reordering either side
            // silently swaps fields in the request.
            string processName = ((string)(inValues[0]));
            string inputData = ((string)(inValues[1]));
            string startRights = ((string)(inValues[2]));
            string QueryString = ((string)(inValues[3]));
            return this.BeginSaveStartRights(processName, inputData, startRights, QueryString, callback, asyncState);
        }
        
        /// <summary>
        /// End delegate for InvokeAsync: InvokeAsync expects results as an object array, so the
        /// single string result is wrapped as element 0, which the completed event args receive as
        /// Results.
        /// </summary>
        private object[] OnEndSaveStartRights(System.IAsyncResult result) {
            string retVal = this.EndSaveStartRights(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Completion callback that InvokeAsync posts through the SynchronizationContext captured
        /// when the call began, so handlers run on that context (for example a UI thread) rather
        /// than the I/O thread.
        /// </summary>
        private void OnSaveStartRightsCompleted(object state) {
            // With no subscribers the result, or any error, is dropped without notice.
            if ((this.SaveStartRightsCompleted != null)) {
                // InvokeAsync always passes its own InvokeAsyncCompletedEventArgs as the state, so
                // this cast holds for calls started through SaveStartRightsAsync.
                System.ServiceModel.ClientBase<Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs)(state));
                // Results, Error, Cancelled and UserState are copied into the operation-specific
                // args so handlers can read them as SaveStartRightsCompletedEventArgs.
                this.SaveStartRightsCompleted(this, new SaveStartRightsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Convenience overload that starts the call with a null userState.
        /// </summary>
        public void SaveStartRightsAsync(string processName, string inputData, string startRights, string QueryString) {
            this.SaveStartRightsAsync(processName, inputData, startRights, QueryString, null);
        }
        
        /// <summary>
        /// Event-based entry point: returns at once and reports its outcome only through the
        /// SaveStartRightsCompleted event.
        /// </summary>
        public void SaveStartRightsAsync(string processName, string inputData, string startRights, string QueryString, object userState) {
            // The three delegates are created on the first call and reused by every later call on
            // this client, so repeated calls do not allocate new delegates.
            if ((this.onBeginSaveStartRightsDelegate == null)) {
                this.onBeginSaveStartRightsDelegate = new BeginOperationDelegate(this.OnBeginSaveStartRights);
            }
            if ((this.onEndSaveStartRightsDelegate == null)) {
                this.onEndSaveStartRightsDelegate = new EndOperationDelegate(this.OnEndSaveStartRights);
            }
            if ((this.onSaveStartRightsCompletedDelegate == null)) {
                this.onSaveStartRightsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSaveStartRightsCompleted);
            }
            // InvokeAsync calls the begin delegate with this array, then on completion the end
            // delegate, then posts the completed delegate; userState comes back unchanged in the
            // event args so callers can tell overlapping calls apart.
            base.InvokeAsync(this.onBeginSaveStartRightsDelegate, new object[] {
                        processName,
                        inputData,
                        startRights,
                        QueryString}, this.onEndSaveStartRightsDelegate, this.onSaveStartRightsCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Explicit contract implementation that hands the ready-made request message straight to
        /// the channel, which serializes and sends it; the private overload below reaches it
        /// through an interface cast.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoap.BeginGetProcessRightsFromServer(Sourcecode.WebDesigner.Designer.FrameworkInterop.GetProcessRightsFromServerRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetProcessRightsFromServer(request, callback, asyncState);
        }
        
        /// <summary>
        /// Builds the GetProcessRightsFromServer request from loose arguments and starts it on the
        /// channel; its IAsyncResult must later go to EndGetProcessRightsFromServer.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginGetProcessRightsFromServer(string processName, string projectName, string queryString, string inputData, bool getK2ProcessRights, System.AsyncCallback callback, object asyncState) {
            // The request is a message wrapper whose fields live in a separate Body object, so the
            // Body has to be created before any field is set or the assignments below would fail
            // on a null reference.
            Sourcecode.WebDesigner.Designer.FrameworkInterop.GetProcessRightsFromServerRequest inValue = new Sourcecode.WebDesigner.Designer.FrameworkInterop.GetProcessRightsFromServerRequest();
            inValue.Body = new Sourcecode.WebDesigner.Designer.FrameworkInterop.GetProcessRightsFromServerRequestBody();
            inValue.Body.processName = processName;
            inValue.Body.projectName = projectName;
            inValue.Body.queryString = queryString;
            inValue.Body.inputData = inputData;
            // getK2ProcessRights is sent as a plain boolean body field beside the string fields.
            inValue.Body.getK2ProcessRights = getK2ProcessRights;
            // Explicit interface members are only callable through the interface type, hence the
            // cast on this.
            return ((Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoap)(this)).BeginGetProcessRightsFromServer(inValue, callback, asyncState);
        }
        
        /// <summary>
        /// Completes the channel call for the IAsyncResult from the matching Begin and returns the
        /// full response message, or throws whatever the channel raised.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Sourcecode.WebDesigner.Designer.FrameworkInterop.GetProcessRightsFromServerResponse Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoap.EndGetProcessRightsFromServer(System.IAsyncResult result) {
            return base.Channel.EndGetProcessRightsFromServer(result);
        }
        
        /// <summary>
        /// Reduces the GetProcessRightsFromServer response message to the single string in its Body
        /// for callers that only need the result.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndGetProcessRightsFromServer(System.IAsyncResult result) {
            Sourcecode.WebDesigner.Designer.FrameworkInterop.GetProcessRightsFromServerResponse retVal = ((Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoap)(this)).EndGetProcessRightsFromServer(result);
            return retVal.Body.GetProcessRightsFromServerResult;
        }
        
        /// <summary>
        /// Unpacks the array from GetProcessRightsFromServerAsync in the same order it was built:
        /// process name, project name, query string, input data, then the flag.
        /// </summary>
        private System.IAsyncResult OnBeginGetProcessRightsFromServer(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string processName = ((string)(inValues[0]));
            string projectName = ((string)(inValues[1]));
            string queryString = ((string)(inValues[2]));
            string inputData = ((string)(inValues[3]));
            // Unboxing needs the element to be a boxed bool exactly; the async method boxes the
            // bool parameter, so the types line up as long as both sides keep index 4 for the
            // flag.
            bool getK2ProcessRights = ((bool)(inValues[4]));
            return this.BeginGetProcessRightsFromServer(processName, projectName, queryString, inputData, getK2ProcessRights, callback, asyncState);
        }
        
        /// <summary>
        /// Wraps the string result as a one-element array because EndOperationDelegate must return
        /// object[].
        /// </summary>
        private object[] OnEndGetProcessRightsFromServer(System.IAsyncResult result) {
            string retVal = this.EndGetProcessRightsFromServer(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Posted back through the captured SynchronizationContext when the operation ends, whether
        /// it succeeded, failed or was cancelled.
        /// </summary>
        private void OnGetProcessRightsFromServerCompleted(object state) {
            // Skipped when nothing has subscribed to GetProcessRightsFromServerCompleted, so a
            // result with no listener is lost.
            if ((this.GetProcessRightsFromServerCompleted != null)) {
                System.ServiceModel.ClientBase<Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs)(state));
                // A failed call still reaches this line; handlers should check the Error copied
                // into the event args before reading the result.
                this.GetProcessRightsFromServerCompleted(this, new GetProcessRightsFromServerCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Starts the operation with no userState, so handlers receive null as UserState.
        /// </summary>
        public void GetProcessRightsFromServerAsync(string processName, string projectName, string queryString, string inputData, bool getK2ProcessRights) {
            this.GetProcessRightsFromServerAsync(processName, projectName, queryString, inputData, getK2ProcessRights, null);
        }
        
        /// <summary>
        /// Queues GetProcessRightsFromServer through InvokeAsync and returns without waiting; the
        /// result arrives through GetProcessRightsFromServerCompleted.
        /// </summary>
        public void GetProcessRightsFromServerAsync(string processName, string projectName, string queryString, string inputData, bool getK2ProcessRights, object userState) {
            // Lazily creates and caches the begin, end and completed delegates so later calls
            // reuse the same instances.
            if ((this.onBeginGetProcessRightsFromServerDelegate == null)) {
                this.onBeginGetProcessRightsFromServerDelegate = new BeginOperationDelegate(this.OnBeginGetProcessRightsFromServer);
            }
            if ((this.onEndGetProcessRightsFromServerDelegate == null)) {
                this.onEndGetProcessRightsFromServerDelegate = new EndOperationDelegate(this.OnEndGetProcessRightsFromServer);
            }
            if ((this.onGetProcessRightsFromServerCompletedDelegate == null)) {
                this.onGetProcessRightsFromServerCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetProcessRightsFromServerCompleted);
            }
            // The bool is boxed into the object array here and unboxed again at index 4 in
            // OnBeginGetProcessRightsFromServer.
            base.InvokeAsync(this.onBeginGetProcessRightsFromServerDelegate, new object[] {
                        processName,
                        projectName,
                        queryString,
                        inputData,
                        getK2ProcessRights}, this.onEndGetProcessRightsFromServerDelegate, this.onGetProcessRightsFromServerCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Passes the SaveObjectsForLaterUse request message unchanged to the channel and returns
        /// the channel's IAsyncResult.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoap.BeginSaveObjectsForLaterUse(Sourcecode.WebDesigner.Designer.FrameworkInterop.SaveObjectsForLaterUseRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginSaveObjectsForLaterUse(request, callback, asyncState);
        }
        
        /// <summary>
        /// Copies nine arguments into a new request Body and starts the SaveObjectsForLaterUse
        /// call; Type is the only non-string field.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginSaveObjectsForLaterUse(string Name, string Description, string ThinClientData, string queryString, int Type, string Client, string Icon, string ReturnType, string SecurityLabel, System.AsyncCallback callback, object asyncState) {
            // A fresh request and Body are built for every call, so concurrent calls never share a
            // message.
            Sourcecode.WebDesigner.Designer.FrameworkInterop.SaveObjectsForLaterUseRequest inValue = new Sourcecode.WebDesigner.Designer.FrameworkInterop.SaveObjectsForLaterUseRequest();
            inValue.Body = new Sourcecode.WebDesigner.Designer.FrameworkInterop.SaveObjectsForLaterUseRequestBody();
            inValue.Body.Name = Name;
            inValue.Body.Description = Description;
            inValue.Body.ThinClientData = ThinClientData;
            inValue.Body.queryString = queryString;
            // Type is an int in the message body; a value written here goes out exactly as passed.
            inValue.Body.Type = Type;
            inValue.Body.Client = Client;
            inValue.Body.Icon = Icon;
            inValue.Body.ReturnType = ReturnType;
            inValue.Body.SecurityLabel = SecurityLabel;
            // Routed through the interface cast to reach the explicit Begin, which is not visible
            // as a member of this class.
            return ((Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoap)(this)).BeginSaveObjectsForLaterUse(inValue, callback, asyncState);
        }
        
        /// <summary>
        /// Finishes the channel call and returns the raw SaveObjectsForLaterUse response message;
        /// errors from the service are thrown here.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Sourcecode.WebDesigner.Designer.FrameworkInterop.SaveObjectsForLaterUseResponse Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoap.EndSaveObjectsForLaterUse(System.IAsyncResult result) {
            return base.Channel.EndSaveObjectsForLaterUse(result);
        }
        
        /// <summary>
        /// Extracts SaveObjectsForLaterUseResult from the response Body so the event path deals in
        /// a plain string.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndSaveObjectsForLaterUse(System.IAsyncResult result) {
            Sourcecode.WebDesigner.Designer.FrameworkInterop.SaveObjectsForLaterUseResponse retVal = ((Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoap)(this)).EndSaveObjectsForLaterUse(result);
            return retVal.Body.SaveObjectsForLaterUseResult;
        }
        
        /// <summary>
        /// Converts the nine-element array from SaveObjectsForLaterUseAsync back into typed
        /// arguments; a mismatch in count or order would throw or misassign fields.
        /// </summary>
        private System.IAsyncResult OnBeginSaveObjectsForLaterUse(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string Name = ((string)(inValues[0]));
            string Description = ((string)(inValues[1]));
            string ThinClientData = ((string)(inValues[2]));
            string queryString = ((string)(inValues[3]));
            // Example: SaveObjectsForLaterUseAsync with Type 3 boxes 3 at index 4, so this unboxes
            // to 3; a string placed at index 4 would throw InvalidCastException instead.
            int Type = ((int)(inValues[4]));
            string Client = ((string)(inValues[5]));
            string Icon = ((string)(inValues[6]));
            string ReturnType = ((string)(inValues[7]));
            string SecurityLabel = ((string)(inValues[8]));
            return this.BeginSaveObjectsForLaterUse(Name, Description, ThinClientData, queryString, Type, Client, Icon, ReturnType, SecurityLabel, callback, asyncState);
        }
        
        /// <summary>
        /// Hands the single string result back to InvokeAsync as element 0 of the results array.
        /// </summary>
        private object[] OnEndSaveObjectsForLaterUse(System.IAsyncResult result) {
            string retVal = this.EndSaveObjectsForLaterUse(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises SaveObjectsForLaterUseCompleted on the captured context, copying the outcome
        /// fields from InvokeAsync's own args.
        /// </summary>
        private void OnSaveObjectsForLaterUseCompleted(object state) {
            if ((this.SaveObjectsForLaterUseCompleted != null)) {
                System.ServiceModel.ClientBase<Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.SaveObjectsForLaterUseCompleted(this, new SaveObjectsForLaterUseCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Same as the overload below with a null userState.
        /// </summary>
        public void SaveObjectsForLaterUseAsync(string Name, string Description, string ThinClientData, string queryString, int Type, string Client, string Icon, string ReturnType, string SecurityLabel) {
            this.SaveObjectsForLaterUseAsync(Name, Description, ThinClientData, queryString, Type, Client, Icon, ReturnType, SecurityLabel, null);
        }
        
        /// <summary>
        /// Event-based call to SaveObjectsForLaterUse; the caller learns the outcome only through
        /// SaveObjectsForLaterUseCompleted.
        /// </summary>
        public void SaveObjectsForLaterUseAsync(string Name, string Description, string ThinClientData, string queryString, int Type, string Client, string Icon, string ReturnType, string SecurityLabel, object userState) {
            // Delegates are created once per client and then reused for every
            // SaveObjectsForLaterUse call.
            if ((this.onBeginSaveObjectsForLaterUseDelegate == null)) {
                this.onBeginSaveObjectsForLaterUseDelegate = new BeginOperationDelegate(this.OnBeginSaveObjectsForLaterUse);
            }
            if ((this.onEndSaveObjectsForLaterUseDelegate == null)) {
                this.onEndSaveObjectsForLaterUseDelegate = new EndOperationDelegate(this.OnEndSaveObjectsForLaterUse);
            }
            if ((this.onSaveObjectsForLaterUseCompletedDelegate == null)) {
                this.onSaveObjectsForLaterUseCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSaveObjectsForLaterUseCompleted);
            }
            // Array order here defines the index contract used by OnBeginSaveObjectsForLaterUse:
            // Name 0, Description 1, ThinClientData 2, queryString 3, Type 4, Client 5, Icon 6,
            // ReturnType 7, SecurityLabel 8.
            base.InvokeAsync(this.onBeginSaveObjectsForLaterUseDelegate, new object[] {
                        Name,
                        Description,
                        ThinClientData,
                        queryString,
                        Type,
                        Client,
                        Icon,
                        ReturnType,
                        SecurityLabel}, this.onEndSaveObjectsForLaterUseDelegate, this.onSaveObjectsForLaterUseCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Forwards the GetObjectsForLaterUse request message to the channel without changes.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoap.BeginGetObjectsForLaterUse(Sourcecode.WebDesigner.Designer.FrameworkInterop.GetObjectsForLaterUseRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetObjectsForLaterUse(request, callback, asyncState);
        }
        
        /// <summary>
        /// Fills the GetObjectsForLaterUse request Body with query string, type, client and
        /// security label, then starts the call.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginGetObjectsForLaterUse(string queryString, int Type, string Client, string SecurityLabel, System.AsyncCallback callback, object asyncState) {
            Sourcecode.WebDesigner.Designer.FrameworkInterop.GetObjectsForLaterUseRequest inValue = new Sourcecode.WebDesigner.Designer.FrameworkInterop.GetObjectsForLaterUseRequest();
            inValue.Body = new Sourcecode.WebDesigner.Designer.FrameworkInterop.GetObjectsForLaterUseRequestBody();
            inValue.Body.queryString = queryString;
            inValue.Body.Type = Type;
            inValue.Body.Client = Client;
            inValue.Body.SecurityLabel = SecurityLabel;
            // The cast selects the explicit interface Begin that talks to the channel.
            return ((Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoap)(this)).BeginGetObjectsForLaterUse(inValue, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the complete GetObjectsForLaterUse response message from the channel for the
        /// given IAsyncResult.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Sourcecode.WebDesigner.Designer.FrameworkInterop.GetObjectsForLaterUseResponse Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoap.EndGetObjectsForLaterUse(System.IAsyncResult result) {
            return base.Channel.EndGetObjectsForLaterUse(result);
        }
        
        /// <summary>
        /// Pulls the string result out of the response Body; any channel exception passes through
        /// unchanged.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndGetObjectsForLaterUse(System.IAsyncResult result) {
            Sourcecode.WebDesigner.Designer.FrameworkInterop.GetObjectsForLaterUseResponse retVal = ((Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoap)(this)).EndGetObjectsForLaterUse(result);
            return retVal.Body.GetObjectsForLaterUseResult;
        }
        
        /// <summary>
        /// Reads the four elements from GetObjectsForLaterUseAsync back in build order.
        /// </summary>
        private System.IAsyncResult OnBeginGetObjectsForLaterUse(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string queryString = ((string)(inValues[0]));
            // Index 1 holds the boxed int Type; unboxing fails if anything but an int is stored
            // there.
            int Type = ((int)(inValues[1]));
            string Client = ((string)(inValues[2]));
            string SecurityLabel = ((string)(inValues[3]));
            return this.BeginGetObjectsForLaterUse(queryString, Type, Client, SecurityLabel, callback, asyncState);
        }
        
        /// <summary>
        /// Single-element results array expected by InvokeAsync's end delegate.
        /// </summary>
        private object[] OnEndGetObjectsForLaterUse(System.IAsyncResult result) {
            string retVal = this.EndGetObjectsForLaterUse(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Completion callback that turns InvokeAsync's args into
        /// GetObjectsForLaterUseCompletedEventArgs when anyone is listening.
        /// </summary>
        private void OnGetObjectsForLaterUseCompleted(object state) {
            // No subscribers means the completed call is ignored.
            if ((this.GetObjectsForLaterUseCompleted != null)) {
                System.ServiceModel.ClientBase<Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.GetObjectsForLaterUseCompleted(this, new GetObjectsForLaterUseCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Starts GetObjectsForLaterUse with a null userState.
        /// </summary>
        public void GetObjectsForLaterUseAsync(string queryString, int Type, string Client, string SecurityLabel) {
            this.GetObjectsForLaterUseAsync(queryString, Type, Client, SecurityLabel, null);
        }
        
        /// <summary>
        /// Queues GetObjectsForLaterUse through InvokeAsync and returns immediately.
        /// </summary>
        public void GetObjectsForLaterUseAsync(string queryString, int Type, string Client, string SecurityLabel, object userState) {
            // First call on this client creates the three delegates; later calls reuse them.
            if ((this.onBeginGetObjectsForLaterUseDelegate == null)) {
                this.onBeginGetObjectsForLaterUseDelegate = new BeginOperationDelegate(this.OnBeginGetObjectsForLaterUse);
            }
            if ((this.onEndGetObjectsForLaterUseDelegate == null)) {
                this.onEndGetObjectsForLaterUseDelegate = new EndOperationDelegate(this.OnEndGetObjectsForLaterUse);
            }
            if ((this.onGetObjectsForLaterUseCompletedDelegate == null)) {
                this.onGetObjectsForLaterUseCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetObjectsForLaterUseCompleted);
            }
            // Element order here must match the indexes read in OnBeginGetObjectsForLaterUse.
            base.InvokeAsync(this.onBeginGetObjectsForLaterUseDelegate, new object[] {
                        queryString,
                        Type,
                        Client,
                        SecurityLabel}, this.onEndGetObjectsForLaterUseDelegate, this.onGetObjectsForLaterUseCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Passes the GetObjectForLaterUse request message to the channel as is.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoap.BeginGetObjectForLaterUse(Sourcecode.WebDesigner.Designer.FrameworkInterop.GetObjectForLaterUseRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetObjectForLaterUse(request, callback, asyncState);
        }
        
        /// <summary>
        /// Unlike GetObjectsForLaterUse, this request carries a Name and no Client; the fields are
        /// copied into a new Body before the call starts.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginGetObjectForLaterUse(string queryString, string Name, int Type, string SecurityLabel, System.AsyncCallback callback, object asyncState) {
            Sourcecode.WebDesigner.Designer.FrameworkInterop.GetObjectForLaterUseRequest inValue = new Sourcecode.WebDesigner.Designer.FrameworkInterop.GetObjectForLaterUseRequest();
            inValue.Body = new Sourcecode.WebDesigner.Designer.FrameworkInterop.GetObjectForLaterUseRequestBody();
            inValue.Body.queryString = queryString;
            inValue.Body.Name = Name;
            inValue.Body.Type = Type;
            inValue.Body.SecurityLabel = SecurityLabel;
            return ((Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoap)(this)).BeginGetObjectForLaterUse(inValue, callback, asyncState);
        }
        
        /// <summary>
        /// Completes the channel call and returns the GetObjectForLaterUse response message.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Sourcecode.WebDesigner.Designer.FrameworkInterop.GetObjectForLaterUseResponse Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoap.EndGetObjectForLaterUse(System.IAsyncResult result) {
            return base.Channel.EndGetObjectForLaterUse(result);
        }
        
        /// <summary>
        /// Returns only the string held in the GetObjectForLaterUse response Body.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndGetObjectForLaterUse(System.IAsyncResult result) {
            Sourcecode.WebDesigner.Designer.FrameworkInterop.GetObjectForLaterUseResponse retVal = ((Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoap)(this)).EndGetObjectForLaterUse(result);
            return retVal.Body.GetObjectForLaterUseResult;
        }
        
        /// <summary>
        /// Unpacks query string, name, type and security label in the order
        /// GetObjectForLaterUseAsync stores them; Type is unboxed from index 2.
        /// </summary>
        private System.IAsyncResult OnBeginGetObjectForLaterUse(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string queryString = ((string)(inValues[0]));
            string Name = ((string)(inValues[1]));
            int Type = ((int)(inValues[2]));
            string SecurityLabel = ((string)(inValues[3]));
            return this.BeginGetObjectForLaterUse(queryString, Name, Type, SecurityLabel, callback, asyncState);
        }
        
        /// <summary>
        /// Wraps the string result for InvokeAsync.
        /// </summary>
        private object[] OnEndGetObjectForLaterUse(System.IAsyncResult result) {
            string retVal = this.EndGetObjectForLaterUse(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises GetObjectForLaterUseCompleted with the result, error, cancel flag and userState
        /// from InvokeAsync.
        /// </summary>
        private void OnGetObjectForLaterUseCompleted(object state) {
            if ((this.GetObjectForLaterUseCompleted != null)) {
                System.ServiceModel.ClientBase<Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.GetObjectForLaterUseCompleted(this, new GetObjectForLaterUseCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Convenience overload passing a null userState.
        /// </summary>
        public void GetObjectForLaterUseAsync(string queryString, string Name, int Type, string SecurityLabel) {
            this.GetObjectForLaterUseAsync(queryString, Name, Type, SecurityLabel, null);
        }
        
        /// <summary>
        /// Event-based GetObjectForLaterUse; the outcome arrives only through
        /// GetObjectForLaterUseCompleted.
        /// </summary>
        public void GetObjectForLaterUseAsync(string queryString, string Name, int Type, string SecurityLabel, object userState) {
            // Cached per client instance after the first call.
            if ((this.onBeginGetObjectForLaterUseDelegate == null)) {
                this.onBeginGetObjectForLaterUseDelegate = new BeginOperationDelegate(this.OnBeginGetObjectForLaterUse);
            }
            if ((this.onEndGetObjectForLaterUseDelegate == null)) {
                this.onEndGetObjectForLaterUseDelegate = new EndOperationDelegate(this.OnEndGetObjectForLaterUse);
            }
            if ((this.onGetObjectForLaterUseCompletedDelegate == null)) {
                this.onGetObjectForLaterUseCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetObjectForLaterUseCompleted);
            }
            // Type sits at index 2 here, which OnBeginGetObjectForLaterUse relies on when
            // unboxing.
            base.InvokeAsync(this.onBeginGetObjectForLaterUseDelegate, new object[] {
                        queryString,
                        Name,
                        Type,
                        SecurityLabel}, this.onEndGetObjectForLaterUseDelegate, this.onGetObjectForLaterUseCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Forwards the DeleteObjectForLaterUse request message to the channel.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoap.BeginDeleteObjectForLaterUse(Sourcecode.WebDesigner.Designer.FrameworkInterop.DeleteObjectForLaterUseRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginDeleteObjectForLaterUse(request, callback, asyncState);
        }
        
        /// <summary>
        /// Same four fields as GetObjectForLaterUse, packed into a DeleteObjectForLaterUse request
        /// Body before the call starts.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginDeleteObjectForLaterUse(string queryString, string Name, int Type, string SecurityLabel, System.AsyncCallback callback, object asyncState) {
            Sourcecode.WebDesigner.Designer.FrameworkInterop.DeleteObjectForLaterUseRequest inValue = new Sourcecode.WebDesigner.Designer.FrameworkInterop.DeleteObjectForLaterUseRequest();
            inValue.Body = new Sourcecode.WebDesigner.Designer.FrameworkInterop.DeleteObjectForLaterUseRequestBody();
            inValue.Body.queryString = queryString;
            inValue.Body.Name = Name;
            inValue.Body.Type = Type;
            inValue.Body.SecurityLabel = SecurityLabel;
            return ((Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoap)(this)).BeginDeleteObjectForLaterUse(inValue, callback, asyncState);
        }
        
        /// <summary>
        /// Completes the delete on the channel and returns its response message or throws the
        /// channel's error.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Sourcecode.WebDesigner.Designer.FrameworkInterop.DeleteObjectForLaterUseResponse Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoap.EndDeleteObjectForLaterUse(System.IAsyncResult result) {
            return base.Channel.EndDeleteObjectForLaterUse(result);
        }
        
        /// <summary>
        /// Reduces the delete response to its string result.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndDeleteObjectForLaterUse(System.IAsyncResult result) {
            Sourcecode.WebDesigner.Designer.FrameworkInterop.DeleteObjectForLaterUseResponse retVal = ((Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoap)(this)).EndDeleteObjectForLaterUse(result);
            return retVal.Body.DeleteObjectForLaterUseResult;
        }
        
        /// <summary>
        /// Unpacks the four-element array from DeleteObjectForLaterUseAsync; index 2 must hold a
        /// boxed int.
        /// </summary>
        private System.IAsyncResult OnBeginDeleteObjectForLaterUse(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string queryString = ((string)(inValues[0]));
            string Name = ((string)(inValues[1]));
            int Type = ((int)(inValues[2]));
            string SecurityLabel = ((string)(inValues[3]));
            return this.BeginDeleteObjectForLaterUse(queryString, Name, Type, SecurityLabel, callback, asyncState);
        }
        
        /// <summary>
        /// Puts the string result at element 0 of the array InvokeAsync passes on as Results.
        /// </summary>
        private object[] OnEndDeleteObjectForLaterUse(System.IAsyncResult result) {
            string retVal = this.EndDeleteObjectForLaterUse(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises DeleteObjectForLaterUseCompleted on the captured context when a handler is
        /// attached; otherwise the outcome is discarded.
        /// </summary>
        private void OnDeleteObjectForLaterUseCompleted(object state) {
            if ((this.DeleteObjectForLaterUseCompleted != null)) {
                System.ServiceModel.ClientBase<Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.DeleteObjectForLaterUseCompleted(this, new DeleteObjectForLaterUseCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Starts the delete with a null userState.
        /// </summary>
        public void DeleteObjectForLaterUseAsync(string queryString, string Name, int Type, string SecurityLabel) {
            this.DeleteObjectForLaterUseAsync(queryString, Name, Type, SecurityLabel, null);
        }
        
        /// <summary>
        /// Queues DeleteObjectForLaterUse and returns at once; completion is reported through the
        /// event.
        /// </summary>
        public void DeleteObjectForLaterUseAsync(string queryString, string Name, int Type, string SecurityLabel, object userState) {
            // Delegates are created on first use and reused afterwards.
            if ((this.onBeginDeleteObjectForLaterUseDelegate == null)) {
                this.onBeginDeleteObjectForLaterUseDelegate = new BeginOperationDelegate(this.OnBeginDeleteObjectForLaterUse);
            }
            if ((this.onEndDeleteObjectForLaterUseDelegate == null)) {
                this.onEndDeleteObjectForLaterUseDelegate = new EndOperationDelegate(this.OnEndDeleteObjectForLaterUse);
            }
            if ((this.onDeleteObjectForLaterUseCompletedDelegate == null)) {
                this.onDeleteObjectForLaterUseCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnDeleteObjectForLaterUseCompleted);
            }
            // Array order must stay in step with the indexes in OnBeginDeleteObjectForLaterUse.
            base.InvokeAsync(this.onBeginDeleteObjectForLaterUseDelegate, new object[] {
                        queryString,
                        Name,
                        Type,
                        SecurityLabel}, this.onEndDeleteObjectForLaterUseDelegate, this.onDeleteObjectForLaterUseCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Hands the StartApprovalProcess request message to the channel unchanged.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoap.BeginStartApprovalProcess(Sourcecode.WebDesigner.Designer.FrameworkInterop.StartApprovalProcessRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginStartApprovalProcess(request, callback, asyncState);
        }
        
        /// <summary>
        /// Builds the StartApprovalProcess request from an int process id and five strings, then
        /// starts the call on the channel.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginStartApprovalProcess(int processId, string inputData, string processXml, string queryString, string approvalComments, string serviceUrl, System.AsyncCallback callback, object asyncState) {
            Sourcecode.WebDesigner.Designer.FrameworkInterop.StartApprovalProcessRequest inValue = new Sourcecode.WebDesigner.Designer.FrameworkInterop.StartApprovalProcessRequest();
            inValue.Body = new Sourcecode.WebDesigner.Designer.FrameworkInterop.StartApprovalProcessRequestBody();
            // processId is the only non-string field in this request body.
            inValue.Body.processId = processId;
            inValue.Body.inputData = inputData;
            inValue.Body.processXml = processXml;
            inValue.Body.queryString = queryString;
            inValue.Body.approvalComments = approvalComments;
            inValue.Body.serviceUrl = serviceUrl;
            return ((Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoap)(this)).BeginStartApprovalProcess(inValue, callback, asyncState);
        }
        
        /// <summary>
        /// Completes the channel call and returns the StartApprovalProcess response message.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Sourcecode.WebDesigner.Designer.FrameworkInterop.StartApprovalProcessResponse Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoap.EndStartApprovalProcess(System.IAsyncResult result) {
            return base.Channel.EndStartApprovalProcess(result);
        }
        
        /// <summary>
        /// Extracts StartApprovalProcessResult from the response Body.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndStartApprovalProcess(System.IAsyncResult result) {
            Sourcecode.WebDesigner.Designer.FrameworkInterop.StartApprovalProcessResponse retVal = ((Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoap)(this)).EndStartApprovalProcess(result);
            return retVal.Body.StartApprovalProcessResult;
        }
        
        /// <summary>
        /// Restores the six typed arguments from the array built by StartApprovalProcessAsync.
        /// </summary>
        private System.IAsyncResult OnBeginStartApprovalProcess(object[] inValues, System.AsyncCallback callback, object asyncState) {
            // Index 0 is the boxed int processId; it must come first because
            // StartApprovalProcessAsync places it first.
            int processId = ((int)(inValues[0]));
            string inputData = ((string)(inValues[1]));
            string processXml = ((string)(inValues[2]));
            string queryString = ((string)(inValues[3]));
            string approvalComments = ((string)(inValues[4]));
            string serviceUrl = ((string)(inValues[5]));
            return this.BeginStartApprovalProcess(processId, inputData, processXml, queryString, approvalComments, serviceUrl, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the string result as the single element InvokeAsync expects.
        /// </summary>
        private object[] OnEndStartApprovalProcess(System.IAsyncResult result) {
            string retVal = this.EndStartApprovalProcess(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Converts InvokeAsync's completion args into StartApprovalProcessCompletedEventArgs and
        /// raises the event if any handler is attached.
        /// </summary>
        private void OnStartApprovalProcessCompleted(object state) {
            if ((this.StartApprovalProcessCompleted != null)) {
                System.ServiceModel.ClientBase<Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.StartApprovalProcessCompleted(this, new StartApprovalProcessCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Overload that passes a null userState.
        /// </summary>
        public void StartApprovalProcessAsync(int processId, string inputData, string processXml, string queryString, string approvalComments, string serviceUrl) {
            this.StartApprovalProcessAsync(processId, inputData, processXml, queryString, approvalComments, serviceUrl, null);
        }
        
        /// <summary>
        /// Event-based StartApprovalProcess: returns immediately and reports through
        /// StartApprovalProcessCompleted.
        /// </summary>
        public void StartApprovalProcessAsync(int processId, string inputData, string processXml, string queryString, string approvalComments, string serviceUrl, object userState) {
            // The begin, end and completed delegates are created once and kept for later calls on
            // this client.
            if ((this.onBeginStartApprovalProcessDelegate == null)) {
                this.onBeginStartApprovalProcessDelegate = new BeginOperationDelegate(this.OnBeginStartApprovalProcess);
            }
            if ((this.onEndStartApprovalProcessDelegate == null)) {
                this.onEndStartApprovalProcessDelegate = new EndOperationDelegate(this.OnEndStartApprovalProcess);
            }
            if ((this.onStartApprovalProcessCompletedDelegate == null)) {
                this.onStartApprovalProcessCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnStartApprovalProcessCompleted);
            }
            // processId is boxed at index 0 and unboxed at the same index in
            // OnBeginStartApprovalProcess.
            base.InvokeAsync(this.onBeginStartApprovalProcessDelegate, new object[] {
                        processId,
                        inputData,
                        processXml,
                        queryString,
                        approvalComments,
                        serviceUrl}, this.onEndStartApprovalProcessDelegate, this.onStartApprovalProcessCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Forwards the SaveProcessStatus request message to the channel and returns its
        /// IAsyncResult.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoap.BeginSaveProcessStatus(Sourcecode.WebDesigner.Designer.FrameworkInterop.SaveProcessStatusRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginSaveProcessStatus(request, callback, asyncState);
        }
        
        /// <summary>
        /// Copies user name, process id, status and query string into a new SaveProcessStatus
        /// request Body and starts the call through the explicit interface Begin.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginSaveProcessStatus(string userName, int processID, string status, string queryString, System.AsyncCallback callback, object asyncState) {
            Sourcecode.WebDesigner.Designer.FrameworkInterop.SaveProcessStatusRequest inValue = new Sourcecode.WebDesigner.Designer.FrameworkInterop.SaveProcessStatusRequest();
            inValue.Body = new Sourcecode.WebDesigner.Designer.FrameworkInterop.SaveProcessStatusRequestBody();
            inValue.Body.userName = userName;
            // processID is written as an int field of the body.
            inValue.Body.processID = processID;
            inValue.Body.status = status;
            inValue.Body.queryString = queryString;
            return ((Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoap)(this)).BeginSaveProcessStatus(inValue, callback, asyncState);
        }
        
        /// <summary>
        /// Completes the channel call and returns the SaveProcessStatus response message, or throws
        /// the channel's error.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Sourcecode.WebDesigner.Designer.FrameworkInterop.SaveProcessStatusResponse Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoap.EndSaveProcessStatus(System.IAsyncResult result) {
            return base.Channel.EndSaveProcessStatus(result);
        }
        
        /// <summary>
        /// Returns only the SaveProcessStatusResult string from the response Body of a finished
        /// SaveProcessStatus call.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndSaveProcessStatus(System.IAsyncResult result) {
            Sourcecode.WebDesigner.Designer.FrameworkInterop.SaveProcessStatusResponse retVal = ((Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoap)(this)).EndSaveProcessStatus(result);
            return retVal.Body.SaveProcessStatusResult;
        }
    }
}
