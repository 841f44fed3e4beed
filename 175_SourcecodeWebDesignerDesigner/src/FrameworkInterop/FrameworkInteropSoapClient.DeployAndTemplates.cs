/*
 * Turns a group of SOAP operations on a WCF client into event-based asynchronous calls built on
 * the channel's Begin/End pattern. A public XxxAsync method packs its arguments into an object
 * array and passes it to ClientBase.InvokeAsync with three cached delegates. The begin delegate
 * unpacks the array, and the private Begin overload builds a typed request with a Body. The
 * explicit interface Begin then forwards that request to base.Channel. When the call completes,
 * the end pair unwraps the response Body to a string and returns it in a one-element array. The
 * completion callback turns InvokeAsync's completed-event args into an operation-specific event,
 * and the positions each XxxAsync writes must match those its OnBegin method reads.
 */
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop {
    using System;
    public partial class FrameworkInteropSoapClient : System.ServiceModel.ClientBase<FrameworkInteropSoap>, FrameworkInteropSoap {
        /// <summary>
        /// Explicit interface member, reachable only through a FrameworkInteropSoap reference such
        /// as the cast in the private EndGetExtendedWizards below. It hands back the raw response
        /// message from the channel proxy, and any fault or transport error raised by the channel
        /// surfaces when the call is ended here.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetExtendedWizardsResponse FrameworkInteropSoap.EndGetExtendedWizards(System.IAsyncResult result) {
            return base.Channel.EndGetExtendedWizards(result);
        }
        
        /// <summary>
        /// Private overload used by OnEndGetExtendedWizards. The cast to FrameworkInteropSoap
        /// routes the call to the explicit implementation above, and only the result string is read
        /// out of the response, so event handlers never deal with the message wrapper.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndGetExtendedWizards(System.IAsyncResult result) {
            GetExtendedWizardsResponse retVal = ((FrameworkInteropSoap)(this)).EndGetExtendedWizards(result);
            // A response with no Body would make this read throw NullReferenceException. When
            // called through InvokeAsync, exceptions raised while ending the call are caught and
            // delivered as the Error of the completed event rather than thrown to the caller.
            return retVal.Body.GetExtendedWizardsResult;
        }
        
        /// <summary>
        /// Begin delegate for InvokeAsync. inValues is the array built in GetExtendedWizardsAsync,
        /// so index 0 must be the scope and index 1 the query string. callback and asyncState come
        /// from InvokeAsync and are passed through unchanged so that it can finish the operation.
        /// </summary>
        private System.IAsyncResult OnBeginGetExtendedWizards(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string scope = ((string)(inValues[0]));
            string QueryString = ((string)(inValues[1]));
            return this.BeginGetExtendedWizards(scope, QueryString, callback, asyncState);
        }
        
        /// <summary>
        /// End delegate. InvokeAsync keeps whatever this returns as the Results of its
        /// completed-event args, which OnGetExtendedWizardsCompleted then passes into the typed
        /// event args. That is why the single string is wrapped in a one-element array.
        /// </summary>
        private object[] OnEndGetExtendedWizards(System.IAsyncResult result) {
            string retVal = this.EndGetExtendedWizards(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Runs as a SendOrPostCallback, so InvokeAsync posts it through the synchronization
        /// context captured when the call started instead of running it on the I/O thread. With no
        /// subscriber, the result and any Error are dropped without notice.
        /// </summary>
        private void OnGetExtendedWizardsCompleted(object state) {
            if ((this.GetExtendedWizardsCompleted != null)) {
                // The cast holds because InvokeAsync passes its own completed-event args as the
                // state object. Results, Error, Cancelled and UserState are passed into the typed
                // args so that handlers receive a GetExtendedWizardsCompletedEventArgs.
                System.ServiceModel.ClientBase<FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.GetExtendedWizardsCompleted(this, new GetExtendedWizardsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Convenience overload that passes a null userState. The completed event then carries a
        /// null UserState, so it alone cannot tell overlapping calls apart.
        /// </summary>
        public void GetExtendedWizardsAsync(string Scope, string QueryString) {
            this.GetExtendedWizardsAsync(Scope, QueryString, null);
        }
        
        /// <summary>
        /// Creates the three delegates on the first call and reuses the same instances on every
        /// later call on this client. The array order {Scope, QueryString} is the contract read by
        /// OnBeginGetExtendedWizards; for example, Scope "a" and QueryString "q" give inValues[0]
        /// "a" and inValues[1] "q".
        /// </summary>
        public void GetExtendedWizardsAsync(string Scope, string QueryString, object userState) {
            if ((this.onBeginGetExtendedWizardsDelegate == null)) {
                this.onBeginGetExtendedWizardsDelegate = new System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate(this.OnBeginGetExtendedWizards);
            }
            if ((this.onEndGetExtendedWizardsDelegate == null)) {
                this.onEndGetExtendedWizardsDelegate = new System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate(this.OnEndGetExtendedWizards);
            }
            if ((this.onGetExtendedWizardsCompletedDelegate == null)) {
                this.onGetExtendedWizardsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetExtendedWizardsCompleted);
            }
            // InvokeAsync returns at once, without waiting for the service. The result arrives
            // only through GetExtendedWizardsCompleted, and userState comes back unchanged as
            // UserState in the event args.
            base.InvokeAsync(this.onBeginGetExtendedWizardsDelegate, new object[] {
                        Scope,
                        QueryString}, this.onEndGetExtendedWizardsDelegate, this.onGetExtendedWizardsCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Forwards an already-built request message to the channel proxy and returns its
        /// IAsyncResult. Code in this class reaches it only through the FrameworkInteropSoap cast
        /// in the private overload below.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult FrameworkInteropSoap.BeginGetProcessTemplateXml(GetProcessTemplateXmlRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetProcessTemplateXml(request, callback, asyncState);
        }
        
        /// <summary>
        /// Wraps the two loose arguments into a GetProcessTemplateXmlRequest. A fresh Body is
        /// assigned first because templateId and QueryString are fields of the Body, not of the
        /// request itself. Neither value is checked here.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginGetProcessTemplateXml(int templateId, string QueryString, System.AsyncCallback callback, object asyncState) {
            GetProcessTemplateXmlRequest inValue = new GetProcessTemplateXmlRequest();
            inValue.Body = new GetProcessTemplateXmlRequestBody();
            inValue.Body.templateId = templateId;
            inValue.Body.QueryString = QueryString;
            return ((FrameworkInteropSoap)(this)).BeginGetProcessTemplateXml(inValue, callback, asyncState);
        }
        
        /// <summary>
        /// Ends the channel call and returns the whole response message. The private
        /// EndGetProcessTemplateXml below reaches it through the interface cast.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetProcessTemplateXmlResponse FrameworkInteropSoap.EndGetProcessTemplateXml(System.IAsyncResult result) {
            return base.Channel.EndGetProcessTemplateXml(result);
        }
        
        /// <summary>
        /// Reduces the response to GetProcessTemplateXmlResult, the string that
        /// OnEndGetProcessTemplateXml hands to InvokeAsync. An exception raised here ends up as the
        /// event's Error when the call runs through InvokeAsync.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndGetProcessTemplateXml(System.IAsyncResult result) {
            GetProcessTemplateXmlResponse retVal = ((FrameworkInteropSoap)(this)).EndGetProcessTemplateXml(result);
            return retVal.Body.GetProcessTemplateXmlResult;
        }
        
        /// <summary>
        /// Unboxes inValues[0] with an int cast, so GetProcessTemplateXmlAsync must put a boxed int
        /// at that index. Any other type there would throw InvalidCastException before a request is
        /// built.
        /// </summary>
        private System.IAsyncResult OnBeginGetProcessTemplateXml(object[] inValues, System.AsyncCallback callback, object asyncState) {
            int templateId = ((int)(inValues[0]));
            string QueryString = ((string)(inValues[1]));
            return this.BeginGetProcessTemplateXml(templateId, QueryString, callback, asyncState);
        }
        
        /// <summary>
        /// Wraps the XML string in a one-element array, because InvokeAsync exposes the end
        /// delegate's return value as Results.
        /// </summary>
        private object[] OnEndGetProcessTemplateXml(System.IAsyncResult result) {
            string retVal = this.EndGetProcessTemplateXml(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises GetProcessTemplateXmlCompleted on the posted context. Failed and cancelled calls
        /// also come through here, with Error and Cancelled passed along exactly as InvokeAsync
        /// reported them.
        /// </summary>
        private void OnGetProcessTemplateXmlCompleted(object state) {
            if ((this.GetProcessTemplateXmlCompleted != null)) {
                System.ServiceModel.ClientBase<FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.GetProcessTemplateXmlCompleted(this, new GetProcessTemplateXmlCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Same call with a null userState, so the completed event carries no token identifying
        /// this request.
        /// </summary>
        public void GetProcessTemplateXmlAsync(int templateId, string QueryString) {
            this.GetProcessTemplateXmlAsync(templateId, QueryString, null);
        }
        
        /// <summary>
        /// For example, templateId 7 with token T boxes 7 into inValues[0].
        /// OnBeginGetProcessTemplateXml unboxes it back to 7, and T returns as UserState in the
        /// completed event.
        /// </summary>
        public void GetProcessTemplateXmlAsync(int templateId, string QueryString, object userState) {
            if ((this.onBeginGetProcessTemplateXmlDelegate == null)) {
                this.onBeginGetProcessTemplateXmlDelegate = new System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate(this.OnBeginGetProcessTemplateXml);
            }
            if ((this.onEndGetProcessTemplateXmlDelegate == null)) {
                this.onEndGetProcessTemplateXmlDelegate = new System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate(this.OnEndGetProcessTemplateXml);
            }
            if ((this.onGetProcessTemplateXmlCompletedDelegate == null)) {
                this.onGetProcessTemplateXmlCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetProcessTemplateXmlCompleted);
            }
            base.InvokeAsync(this.onBeginGetProcessTemplateXmlDelegate, new object[] {
                        templateId,
                        QueryString}, this.onEndGetProcessTemplateXmlDelegate, this.onGetProcessTemplateXmlCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Passes the prepared GetProcessTemplatesRequest straight to the channel. Its IAsyncResult
        /// must later go to EndGetProcessTemplates on the same client.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult FrameworkInteropSoap.BeginGetProcessTemplates(GetProcessTemplatesRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetProcessTemplates(request, callback, asyncState);
        }
        
        /// <summary>
        /// Copies type and QueryString onto a new request Body with no checks, so null strings are
        /// placed on the Body as they are.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginGetProcessTemplates(string type, string QueryString, System.AsyncCallback callback, object asyncState) {
            GetProcessTemplatesRequest inValue = new GetProcessTemplatesRequest();
            inValue.Body = new GetProcessTemplatesRequestBody();
            inValue.Body.type = type;
            inValue.Body.QueryString = QueryString;
            return ((FrameworkInteropSoap)(this)).BeginGetProcessTemplates(inValue, callback, asyncState);
        }
        
        /// <summary>
        /// Completes the channel call started by the explicit Begin above and yields the untouched
        /// response message.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetProcessTemplatesResponse FrameworkInteropSoap.EndGetProcessTemplates(System.IAsyncResult result) {
            return base.Channel.EndGetProcessTemplates(result);
        }
        
        /// <summary>
        /// Extracts GetProcessTemplatesResult from the response Body. This string is what
        /// subscribers of GetProcessTemplatesCompleted receive through the event args.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndGetProcessTemplates(System.IAsyncResult result) {
            GetProcessTemplatesResponse retVal = ((FrameworkInteropSoap)(this)).EndGetProcessTemplates(result);
            return retVal.Body.GetProcessTemplatesResult;
        }
        
        /// <summary>
        /// Both slots hold strings, so if GetProcessTemplatesAsync swapped its array order the
        /// casts would still succeed. The call would then quietly send type in the QueryString
        /// field and the reverse.
        /// </summary>
        private System.IAsyncResult OnBeginGetProcessTemplates(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string type = ((string)(inValues[0]));
            string QueryString = ((string)(inValues[1]));
            return this.BeginGetProcessTemplates(type, QueryString, callback, asyncState);
        }
        
        /// <summary>
        /// The single returned element becomes the Results array of the completed-event args.
        /// </summary>
        private object[] OnEndGetProcessTemplates(System.IAsyncResult result) {
            string retVal = this.EndGetProcessTemplates(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Skipped when nothing is subscribed. Otherwise it rebuilds the generic args as
        /// GetProcessTemplatesCompletedEventArgs on the synchronization context captured at call
        /// time.
        /// </summary>
        private void OnGetProcessTemplatesCompleted(object state) {
            if ((this.GetProcessTemplatesCompleted != null)) {
                System.ServiceModel.ClientBase<FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.GetProcessTemplatesCompleted(this, new GetProcessTemplatesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetProcessTemplatesAsync(string type, string QueryString) {
            this.GetProcessTemplatesAsync(type, QueryString, null);
        }
        
        /// <summary>
        /// The delegates are created once per client and then reused. The array {type, QueryString}
        /// must stay in the order that OnBeginGetProcessTemplates reads.
        /// </summary>
        public void GetProcessTemplatesAsync(string type, string QueryString, object userState) {
            if ((this.onBeginGetProcessTemplatesDelegate == null)) {
                this.onBeginGetProcessTemplatesDelegate = new System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate(this.OnBeginGetProcessTemplates);
            }
            if ((this.onEndGetProcessTemplatesDelegate == null)) {
                this.onEndGetProcessTemplatesDelegate = new System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate(this.OnEndGetProcessTemplates);
            }
            if ((this.onGetProcessTemplatesCompletedDelegate == null)) {
                this.onGetProcessTemplatesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetProcessTemplatesCompleted);
            }
            base.InvokeAsync(this.onBeginGetProcessTemplatesDelegate, new object[] {
                        type,
                        QueryString}, this.onEndGetProcessTemplatesDelegate, this.onGetProcessTemplatesCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Forwards a DeployProcessRequest to the channel proxy. Any failure in starting the call
        /// surfaces from this Begin call.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult FrameworkInteropSoap.BeginDeployProcess(DeployProcessRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginDeployProcess(request, callback, asyncState);
        }
        
        /// <summary>
        /// Maps processId, inputData, processXml and QueryString one-to-one onto a new Body with no
        /// validation. The explicit interface Begin then sends the request.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginDeployProcess(int processId, string inputData, string processXml, string QueryString, System.AsyncCallback callback, object asyncState) {
            DeployProcessRequest inValue = new DeployProcessRequest();
            inValue.Body = new DeployProcessRequestBody();
            inValue.Body.processId = processId;
            inValue.Body.inputData = inputData;
            inValue.Body.processXml = processXml;
            inValue.Body.QueryString = QueryString;
            return ((FrameworkInteropSoap)(this)).BeginDeployProcess(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DeployProcessResponse FrameworkInteropSoap.EndDeployProcess(System.IAsyncResult result) {
            return base.Channel.EndDeployProcess(result);
        }
        
        /// <summary>
        /// Returns DeployProcessResult from the response Body. A missing Body would throw here and
        /// reach handlers as the event's Error.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndDeployProcess(System.IAsyncResult result) {
            DeployProcessResponse retVal = ((FrameworkInteropSoap)(this)).EndDeployProcess(result);
            return retVal.Body.DeployProcessResult;
        }
        
        /// <summary>
        /// The order is 0 processId, 1 inputData, 2 processXml, 3 QueryString, matching
        /// DeployProcessAsync. Slots 1 to 3 are all strings, so a reordering would compile and run
        /// but put values in the wrong Body fields.
        /// </summary>
        private System.IAsyncResult OnBeginDeployProcess(object[] inValues, System.AsyncCallback callback, object asyncState) {
            int processId = ((int)(inValues[0]));
            string inputData = ((string)(inValues[1]));
            string processXml = ((string)(inValues[2]));
            string QueryString = ((string)(inValues[3]));
            return this.BeginDeployProcess(processId, inputData, processXml, QueryString, callback, asyncState);
        }
        
        /// <summary>
        /// Hands the deploy result string to InvokeAsync as a one-element Results array.
        /// </summary>
        private object[] OnEndDeployProcess(System.IAsyncResult result) {
            string retVal = this.EndDeployProcess(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises DeployProcessCompleted with the Results, Error, Cancelled and UserState from
        /// InvokeAsync. Without a subscriber the outcome is discarded.
        /// </summary>
        private void OnDeployProcessCompleted(object state) {
            if ((this.DeployProcessCompleted != null)) {
                System.ServiceModel.ClientBase<FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.DeployProcessCompleted(this, new DeployProcessCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Overload without a state token; it forwards null as userState.
        /// </summary>
        public void DeployProcessAsync(int processId, string inputData, string processXml, string QueryString) {
            this.DeployProcessAsync(processId, inputData, processXml, QueryString, null);
        }
        
        /// <summary>
        /// For example, processId 42, inputData "d", processXml "p" and QueryString "q" become
        /// inValues {42, "d", "p", "q"}. OnBeginDeployProcess reads these back by the same indices.
        /// </summary>
        public void DeployProcessAsync(int processId, string inputData, string processXml, string QueryString, object userState) {
            if ((this.onBeginDeployProcessDelegate == null)) {
                this.onBeginDeployProcessDelegate = new System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate(this.OnBeginDeployProcess);
            }
            if ((this.onEndDeployProcessDelegate == null)) {
                this.onEndDeployProcessDelegate = new System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate(this.OnEndDeployProcess);
            }
            if ((this.onDeployProcessCompletedDelegate == null)) {
                this.onDeployProcessCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnDeployProcessCompleted);
            }
            base.InvokeAsync(this.onBeginDeployProcessDelegate, new object[] {
                        processId,
                        inputData,
                        processXml,
                        QueryString}, this.onEndDeployProcessDelegate, this.onDeployProcessCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Forwards the prepared DeployProcessWithStatusRequest to the channel proxy, which is
        /// reached only through the interface cast below.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult FrameworkInteropSoap.BeginDeployProcessWithStatus(DeployProcessWithStatusRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginDeployProcessWithStatus(request, callback, asyncState);
        }
        
        /// <summary>
        /// Fills the same four Body fields as BeginDeployProcess plus Status. It builds a separate
        /// request type, so changes to one request's fields do not carry over to the other.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginDeployProcessWithStatus(int processId, string inputData, string processXml, string QueryString, string Status, System.AsyncCallback callback, object asyncState) {
            DeployProcessWithStatusRequest inValue = new DeployProcessWithStatusRequest();
            inValue.Body = new DeployProcessWithStatusRequestBody();
            inValue.Body.processId = processId;
            inValue.Body.inputData = inputData;
            inValue.Body.processXml = processXml;
            inValue.Body.QueryString = QueryString;
            inValue.Body.Status = Status;
            return ((FrameworkInteropSoap)(this)).BeginDeployProcessWithStatus(inValue, callback, asyncState);
        }
        
        /// <summary>
        /// Ends the channel call for this operation and returns the full response message.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DeployProcessWithStatusResponse FrameworkInteropSoap.EndDeployProcessWithStatus(System.IAsyncResult result) {
            return base.Channel.EndDeployProcessWithStatus(result);
        }
        
        /// <summary>
        /// Pulls DeployProcessWithStatusResult out of the response Body for the end delegate.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndDeployProcessWithStatus(System.IAsyncResult result) {
            DeployProcessWithStatusResponse retVal = ((FrameworkInteropSoap)(this)).EndDeployProcessWithStatus(result);
            return retVal.Body.DeployProcessWithStatusResult;
        }
        
        /// <summary>
        /// Status is the last slot, at index 4, after the four values that BeginDeployProcess also
        /// takes. DeployProcessWithStatusAsync must build its array in this exact order.
        /// </summary>
        private System.IAsyncResult OnBeginDeployProcessWithStatus(object[] inValues, System.AsyncCallback callback, object asyncState) {
            int processId = ((int)(inValues[0]));
            string inputData = ((string)(inValues[1]));
            string processXml = ((string)(inValues[2]));
            string QueryString = ((string)(inValues[3]));
            string Status = ((string)(inValues[4]));
            return this.BeginDeployProcessWithStatus(processId, inputData, processXml, QueryString, Status, callback, asyncState);
        }
        
        /// <summary>
        /// The one-element array becomes Results in InvokeAsync's completed-event args.
        /// </summary>
        private object[] OnEndDeployProcessWithStatus(System.IAsyncResult result) {
            string retVal = this.EndDeployProcessWithStatus(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Runs on the context captured when the call began and passes all four outcome values into
        /// DeployProcessWithStatusCompletedEventArgs.
        /// </summary>
        private void OnDeployProcessWithStatusCompleted(object state) {
            if ((this.DeployProcessWithStatusCompleted != null)) {
                System.ServiceModel.ClientBase<FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.DeployProcessWithStatusCompleted(this, new DeployProcessWithStatusCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Passes a null userState, so the completed event cannot be matched to this call by token.
        /// </summary>
        public void DeployProcessWithStatusAsync(int processId, string inputData, string processXml, string QueryString, string Status) {
            this.DeployProcessWithStatusAsync(processId, inputData, processXml, QueryString, Status, null);
        }
        
        /// <summary>
        /// For example, processId 5 with Status "s" produces inValues {5, inputData, processXml,
        /// QueryString, "s"}. OnBeginDeployProcessWithStatus unpacks index 4 as Status.
        /// </summary>
        public void DeployProcessWithStatusAsync(int processId, string inputData, string processXml, string QueryString, string Status, object userState) {
            if ((this.onBeginDeployProcessWithStatusDelegate == null)) {
                this.onBeginDeployProcessWithStatusDelegate = new System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate(this.OnBeginDeployProcessWithStatus);
            }
            if ((this.onEndDeployProcessWithStatusDelegate == null)) {
                this.onEndDeployProcessWithStatusDelegate = new System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate(this.OnEndDeployProcessWithStatus);
            }
            if ((this.onDeployProcessWithStatusCompletedDelegate == null)) {
                this.onDeployProcessWithStatusCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnDeployProcessWithStatusCompleted);
            }
            base.InvokeAsync(this.onBeginDeployProcessWithStatusDelegate, new object[] {
                        processId,
                        inputData,
                        processXml,
                        QueryString,
                        Status}, this.onEndDeployProcessWithStatusDelegate, this.onDeployProcessWithStatusCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Sends the prepared ExportProcessRequest through the channel proxy and returns its
        /// IAsyncResult.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult FrameworkInteropSoap.BeginExportProcess(ExportProcessRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginExportProcess(request, callback, asyncState);
        }
        
        /// <summary>
        /// Takes the same four arguments as BeginDeployProcess and fills them into the Body field
        /// for field. Only the request type and the channel method differ.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginExportProcess(int processId, string inputData, string processXml, string QueryString, System.AsyncCallback callback, object asyncState) {
            ExportProcessRequest inValue = new ExportProcessRequest();
            inValue.Body = new ExportProcessRequestBody();
            inValue.Body.processId = processId;
            inValue.Body.inputData = inputData;
            inValue.Body.processXml = processXml;
            inValue.Body.QueryString = QueryString;
            return ((FrameworkInteropSoap)(this)).BeginExportProcess(inValue, callback, asyncState);
        }
        
        /// <summary>
        /// Ends the export call on the channel and returns the raw response message.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ExportProcessResponse FrameworkInteropSoap.EndExportProcess(System.IAsyncResult result) {
            return base.Channel.EndExportProcess(result);
        }
        
        /// <summary>
        /// Reads ExportProcessResult from the Body and returns that string for the completed event.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndExportProcess(System.IAsyncResult result) {
            ExportProcessResponse retVal = ((FrameworkInteropSoap)(this)).EndExportProcess(result);
            return retVal.Body.ExportProcessResult;
        }
        
        /// <summary>
        /// Uses the same index layout as OnBeginDeployProcess: an int at 0, then three strings.
        /// Only the int cast at index 0 would catch a misplaced value.
        /// </summary>
        private System.IAsyncResult OnBeginExportProcess(object[] inValues, System.AsyncCallback callback, object asyncState) {
            int processId = ((int)(inValues[0]));
            string inputData = ((string)(inValues[1]));
            string processXml = ((string)(inValues[2]));
            string QueryString = ((string)(inValues[3]));
            return this.BeginExportProcess(processId, inputData, processXml, QueryString, callback, asyncState);
        }
        
        /// <summary>
        /// Wraps the export result so that InvokeAsync can expose it as Results.
        /// </summary>
        private object[] OnEndExportProcess(System.IAsyncResult result) {
            string retVal = this.EndExportProcess(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Delivers ExportProcessCompleted on the posted context when a handler exists; otherwise
        /// nothing is raised.
        /// </summary>
        private void OnExportProcessCompleted(object state) {
            if ((this.ExportProcessCompleted != null)) {
                System.ServiceModel.ClientBase<FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.ExportProcessCompleted(this, new ExportProcessCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void ExportProcessAsync(int processId, string inputData, string processXml, string QueryString) {
            this.ExportProcessAsync(processId, inputData, processXml, QueryString, null);
        }
        
        /// <summary>
        /// Lazily creates the three export delegates and then calls InvokeAsync with the four
        /// values in begin-delegate order.
        /// </summary>
        public void ExportProcessAsync(int processId, string inputData, string processXml, string QueryString, object userState) {
            if ((this.onBeginExportProcessDelegate == null)) {
                this.onBeginExportProcessDelegate = new System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate(this.OnBeginExportProcess);
            }
            if ((this.onEndExportProcessDelegate == null)) {
                this.onEndExportProcessDelegate = new System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate(this.OnEndExportProcess);
            }
            if ((this.onExportProcessCompletedDelegate == null)) {
                this.onExportProcessCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnExportProcessCompleted);
            }
            base.InvokeAsync(this.onBeginExportProcessDelegate, new object[] {
                        processId,
                        inputData,
                        processXml,
                        QueryString}, this.onEndExportProcessDelegate, this.onExportProcessCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Forwards a fully built SaveProcessTemplateRequest to the channel proxy.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult FrameworkInteropSoap.BeginSaveProcessTemplate(SaveProcessTemplateRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginSaveProcessTemplate(request, callback, asyncState);
        }
        
        /// <summary>
        /// Sets all six Body fields from the arguments as given. Id is the only non-string value,
        /// and nothing is checked before the request is sent.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginSaveProcessTemplate(int Id, string template, string groupDescription, string templateXml, string type, string QueryString, System.AsyncCallback callback, object asyncState) {
            SaveProcessTemplateRequest inValue = new SaveProcessTemplateRequest();
            inValue.Body = new SaveProcessTemplateRequestBody();
            inValue.Body.Id = Id;
            inValue.Body.template = template;
            inValue.Body.groupDescription = groupDescription;
            inValue.Body.templateXml = templateXml;
            inValue.Body.type = type;
            inValue.Body.QueryString = QueryString;
            return ((FrameworkInteropSoap)(this)).BeginSaveProcessTemplate(inValue, callback, asyncState);
        }
        
        /// <summary>
        /// Completes the save call on the channel and returns the response message.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SaveProcessTemplateResponse FrameworkInteropSoap.EndSaveProcessTemplate(System.IAsyncResult result) {
            return base.Channel.EndSaveProcessTemplate(result);
        }
        
        /// <summary>
        /// Returns SaveProcessTemplateResult from the response Body for use by the end delegate.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndSaveProcessTemplate(System.IAsyncResult result) {
            SaveProcessTemplateResponse retVal = ((FrameworkInteropSoap)(this)).EndSaveProcessTemplate(result);
            return retVal.Body.SaveProcessTemplateResult;
        }
        
        /// <summary>
        /// Six slots: Id as a boxed int at 0, then template, groupDescription, templateXml, type
        /// and QueryString at 1 to 5. Indices 1 to 5 are strings, so their order depends entirely
        /// on SaveProcessTemplateAsync.
        /// </summary>
        private System.IAsyncResult OnBeginSaveProcessTemplate(object[] inValues, System.AsyncCallback callback, object asyncState) {
            int Id = ((int)(inValues[0]));
            string template = ((string)(inValues[1]));
            string groupDescription = ((string)(inValues[2]));
            string templateXml = ((string)(inValues[3]));
            string type = ((string)(inValues[4]));
            string QueryString = ((string)(inValues[5]));
            return this.BeginSaveProcessTemplate(Id, template, groupDescription, templateXml, type, QueryString, callback, asyncState);
        }
        
        /// <summary>
        /// The save result goes back to InvokeAsync as the only element of Results.
        /// </summary>
        private object[] OnEndSaveProcessTemplate(System.IAsyncResult result) {
            string retVal = this.EndSaveProcessTemplate(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises SaveProcessTemplateCompleted, passing along Error and Cancelled so handlers can
        /// see failed or cancelled saves.
        /// </summary>
        private void OnSaveProcessTemplateCompleted(object state) {
            if ((this.SaveProcessTemplateCompleted != null)) {
                System.ServiceModel.ClientBase<FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.SaveProcessTemplateCompleted(this, new SaveProcessTemplateCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void SaveProcessTemplateAsync(int Id, string template, string groupDescription, string templateXml, string type, string QueryString) {
            this.SaveProcessTemplateAsync(Id, template, groupDescription, templateXml, type, QueryString, null);
        }
        
        /// <summary>
        /// For example, Id 3, template "T", groupDescription "G", templateXml "X", type "k" and
        /// QueryString "q" give inValues {3, "T", "G", "X", "k", "q"}. This matches the reads in
        /// OnBeginSaveProcessTemplate.
        /// </summary>
        public void SaveProcessTemplateAsync(int Id, string template, string groupDescription, string templateXml, string type, string QueryString, object userState) {
            if ((this.onBeginSaveProcessTemplateDelegate == null)) {
                this.onBeginSaveProcessTemplateDelegate = new System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate(this.OnBeginSaveProcessTemplate);
            }
            if ((this.onEndSaveProcessTemplateDelegate == null)) {
                this.onEndSaveProcessTemplateDelegate = new System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate(this.OnEndSaveProcessTemplate);
            }
            if ((this.onSaveProcessTemplateCompletedDelegate == null)) {
                this.onSaveProcessTemplateCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSaveProcessTemplateCompleted);
            }
            base.InvokeAsync(this.onBeginSaveProcessTemplateDelegate, new object[] {
                        Id,
                        template,
                        groupDescription,
                        templateXml,
                        type,
                        QueryString}, this.onEndSaveProcessTemplateDelegate, this.onSaveProcessTemplateCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Passes the prepared ShareProcessRequest to the channel proxy and returns the pending
        /// IAsyncResult.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult FrameworkInteropSoap.BeginShareProcess(ShareProcessRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginShareProcess(request, callback, asyncState);
        }
        
        /// <summary>
        /// Copies processId, xml, QueryString, shareContext and userName onto a new Body unchanged.
        /// Null strings are not rejected here.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginShareProcess(int processId, string xml, string QueryString, string shareContext, string userName, System.AsyncCallback callback, object asyncState) {
            ShareProcessRequest inValue = new ShareProcessRequest();
            inValue.Body = new ShareProcessRequestBody();
            inValue.Body.processId = processId;
            inValue.Body.xml = xml;
            inValue.Body.QueryString = QueryString;
            inValue.Body.shareContext = shareContext;
            inValue.Body.userName = userName;
            return ((FrameworkInteropSoap)(this)).BeginShareProcess(inValue, callback, asyncState);
        }
        
        /// <summary>
        /// Ends the share call on the channel and returns the untouched response message.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ShareProcessResponse FrameworkInteropSoap.EndShareProcess(System.IAsyncResult result) {
            return base.Channel.EndShareProcess(result);
        }
        
        /// <summary>
        /// Reduces the response to ShareProcessResult, the string that the completed event carries.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndShareProcess(System.IAsyncResult result) {
            ShareProcessResponse retVal = ((FrameworkInteropSoap)(this)).EndShareProcess(result);
            return retVal.Body.ShareProcessResult;
        }
        
        /// <summary>
        /// Here QueryString sits at index 2, between xml and shareContext, not last as in the other
        /// operations. Any edit to ShareProcessAsync must keep that middle position.
        /// </summary>
        private System.IAsyncResult OnBeginShareProcess(object[] inValues, System.AsyncCallback callback, object asyncState) {
            int processId = ((int)(inValues[0]));
            string xml = ((string)(inValues[1]));
            string QueryString = ((string)(inValues[2]));
            string shareContext = ((string)(inValues[3]));
            string userName = ((string)(inValues[4]));
            return this.BeginShareProcess(processId, xml, QueryString, shareContext, userName, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the share result inside a one-element array for InvokeAsync's Results.
        /// </summary>
        private object[] OnEndShareProcess(System.IAsyncResult result) {
            string retVal = this.EndShareProcess(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises ShareProcessCompleted on the captured context with the four outcome values.
        /// Nothing is raised when no handler is attached.
        /// </summary>
        private void OnShareProcessCompleted(object state) {
            if ((this.ShareProcessCompleted != null)) {
                System.ServiceModel.ClientBase<FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.ShareProcessCompleted(this, new ShareProcessCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void ShareProcessAsync(int processId, string xml, string QueryString, string shareContext, string userName) {
            this.ShareProcessAsync(processId, xml, QueryString, shareContext, userName, null);
        }
        
        /// <summary>
        /// For example, processId 9, xml "x", QueryString "q", shareContext "c" and userName "u"
        /// give inValues {9, "x", "q", "c", "u"}. This matches the reads in OnBeginShareProcess.
        /// </summary>
        public void ShareProcessAsync(int processId, string xml, string QueryString, string shareContext, string userName, object userState) {
            if ((this.onBeginShareProcessDelegate == null)) {
                this.onBeginShareProcessDelegate = new System.ServiceModel.ClientBase<FrameworkInteropSoap>.BeginOperationDelegate(this.OnBeginShareProcess);
            }
            if ((this.onEndShareProcessDelegate == null)) {
                this.onEndShareProcessDelegate = new System.ServiceModel.ClientBase<FrameworkInteropSoap>.EndOperationDelegate(this.OnEndShareProcess);
            }
            if ((this.onShareProcessCompletedDelegate == null)) {
                this.onShareProcessCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnShareProcessCompleted);
            }
            base.InvokeAsync(this.onBeginShareProcessDelegate, new object[] {
                        processId,
                        xml,
                        QueryString,
                        shareContext,
                        userName}, this.onEndShareProcessDelegate, this.onShareProcessCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Forwards a prepared GetProcessShareRequest straight to the channel proxy. The returned
        /// IAsyncResult must later be passed to the matching End call on the same channel.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult FrameworkInteropSoap.BeginGetProcessShare(GetProcessShareRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetProcessShare(request, callback, asyncState);
        }
    }
}
