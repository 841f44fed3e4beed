/*
 * Turns each service operation into layers of calls on a WCF ClientBase proxy, each returning one
 * string. A public XxxAsync method packs its arguments into an object array. It passes that array
 * to ClientBase.InvokeAsync together with three delegates. The begin delegate unpacks the array by
 * position and calls a private BeginXxx, which builds the request message and sends it through the
 * explicit interface member to base.Channel. The end delegate calls a private EndXxx that pulls
 * the string out of the response body and returns it in a one-element array. The completion
 * callback turns ClientBase's completion arguments into the operation's own event arguments and
 * raises its Completed event; the delegates sit in per-instance fields, created on first use and
 * then reused.
 */
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop {
    using System;
    
    public partial class FrameworkInteropSoapClient : System.ServiceModel.ClientBase<FrameworkInteropSoap>, FrameworkInteropSoap {
        
        /// <summary>
        /// Runs as the EndOperationDelegate once the reply arrives. ClientBase keeps the returned
        /// array as the completion's Results, so the user list string sits at index 0. If
        /// EndGetUsers throws, for example on a fault or timeout, ClientBase reports it through the
        /// completion's Error instead of Results.
        /// </summary>
        private object[] OnEndGetUsers(System.IAsyncResult result) {
            string retVal = this.EndGetUsers(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// ClientBase posts this through the synchronization context captured when InvokeAsync was
        /// called, so handlers run on that context (for example, a UI thread) rather than on the
        /// I/O thread. state is the InvokeAsyncCompletedEventArgs that ClientBase built for this
        /// call.
        /// </summary>
        private void OnGetUsersCompleted(object state) {
            // With no subscriber the callback does nothing, so the result and any error from this
            // call are dropped without notice.
            if ((this.GetUsersCompleted != null)) {
                System.ServiceModel.ClientBase<FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs)(state));
                // Results, Error, Cancelled and UserState are passed through unchanged into the
                // GetUsers-specific arguments, so handlers see the same error or cancellation flag
                // that ClientBase recorded.
                this.GetUsersCompleted(this, new GetUsersCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Passes a null userState, so handlers of overlapping GetUsers calls made through this
        /// overload all see a null UserState and cannot tell the calls apart by it.
        /// </summary>
        public void GetUsersAsync(string searchValue, string searchType, string label, string extraData, string QueryString) {
            this.GetUsersAsync(searchValue, searchType, label, extraData, QueryString, null);
        }
        
        /// <summary>
        /// userState is carried through InvokeAsync to the completion arguments, which lets a
        /// caller match each completion to the call that started it.
        /// </summary>
        public void GetUsersAsync(string searchValue, string searchType, string label, string extraData, string QueryString, object userState) {
            // Each delegate is created only when its field is still null, so every later GetUsers
            // call reuses the same three instances.
            if ((this.onBeginGetUsersDelegate == null)) {
                this.onBeginGetUsersDelegate = new BeginOperationDelegate(this.OnBeginGetUsers);
            }
            if ((this.onEndGetUsersDelegate == null)) {
                this.onEndGetUsersDelegate = new EndOperationDelegate(this.OnEndGetUsers);
            }
            if ((this.onGetUsersCompletedDelegate == null)) {
                this.onGetUsersCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetUsersCompleted);
            }
            // The array order is the contract with the begin delegate, which reads the values back
            // by index. All five values are strings, so swapping two of them would compile and run
            // but put the values into the wrong request fields.
            base.InvokeAsync(this.onBeginGetUsersDelegate, new object[] {
                        searchValue,
                        searchType,
                        label,
                        extraData,
                        QueryString}, this.onEndGetUsersDelegate, this.onGetUsersCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Explicit interface member, reachable only through a FrameworkInteropSoap reference. It
        /// is the single point where a GetUsersPerDomain request is handed to the channel, and
        /// EditorBrowsable Advanced hides it from default IntelliSense listings.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult FrameworkInteropSoap.BeginGetUsersPerDomain(GetUsersPerDomainRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetUsersPerDomain(request, callback, asyncState);
        }
        
        /// <summary>
        /// Converts the six loose parameters into the wrapped request message that the channel
        /// contract takes.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginGetUsersPerDomain(string searchValue, string searchDomain, string searchType, string label, string extraData, string QueryString, System.AsyncCallback callback, object asyncState) {
            GetUsersPerDomainRequest inValue = new GetUsersPerDomainRequest();
            // Body is assigned before any of its fields. Setting searchValue on a null Body would
            // throw NullReferenceException.
            inValue.Body = new GetUsersPerDomainRequestBody();
            inValue.Body.searchValue = searchValue;
            inValue.Body.searchDomain = searchDomain;
            inValue.Body.searchType = searchType;
            inValue.Body.label = label;
            inValue.Body.extraData = extraData;
            inValue.Body.QueryString = QueryString;
            // The cast is required because an explicit interface member cannot be called through
            // this directly. Without it the call would not bind to the channel-forwarding member
            // above.
            return ((FrameworkInteropSoap)(this)).BeginGetUsersPerDomain(inValue, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the whole response message. The channel's End must be given the IAsyncResult
        /// returned by the matching Begin.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetUsersPerDomainResponse FrameworkInteropSoap.EndGetUsersPerDomain(System.IAsyncResult result) {
            return base.Channel.EndGetUsersPerDomain(result);
        }
        
        /// <summary>
        /// Pulls the plain string out of the response body, so callers of the async pattern only
        /// ever see a string. A fault thrown by the channel's End passes through here unchanged.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndGetUsersPerDomain(System.IAsyncResult result) {
            GetUsersPerDomainResponse retVal = ((FrameworkInteropSoap)(this)).EndGetUsersPerDomain(result);
            return retVal.Body.GetUsersPerDomainResult;
        }
        
        /// <summary>
        /// Reverses the packing done in GetUsersPerDomainAsync. Index 0 is searchValue, 1
        /// searchDomain, 2 searchType, 3 label, 4 extraData and 5 QueryString. If the two sides
        /// disagreed, for example index 0 and 1 swapped, the search text would be sent as the
        /// domain without any error.
        /// </summary>
        private System.IAsyncResult OnBeginGetUsersPerDomain(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string searchValue = ((string)(inValues[0]));
            string searchDomain = ((string)(inValues[1]));
            string searchType = ((string)(inValues[2]));
            string label = ((string)(inValues[3]));
            string extraData = ((string)(inValues[4]));
            string QueryString = ((string)(inValues[5]));
            return this.BeginGetUsersPerDomain(searchValue, searchDomain, searchType, label, extraData, QueryString, callback, asyncState);
        }
        
        /// <summary>
        /// ClientBase expects an EndOperationDelegate to return an object array. Wrapping the
        /// single string makes it Results[0] of the completion.
        /// </summary>
        private object[] OnEndGetUsersPerDomain(System.IAsyncResult result) {
            string retVal = this.EndGetUsersPerDomain(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Same conversion as the other completion callbacks. It is invoked on the captured
        /// synchronization context, and it raises nothing when GetUsersPerDomainCompleted has no
        /// handlers.
        /// </summary>
        private void OnGetUsersPerDomainCompleted(object state) {
            if ((this.GetUsersPerDomainCompleted != null)) {
                System.ServiceModel.ClientBase<FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.GetUsersPerDomainCompleted(this, new GetUsersPerDomainCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Convenience overload that forwards with a null userState.
        /// </summary>
        public void GetUsersPerDomainAsync(string searchValue, string searchDomain, string searchType, string label, string extraData, string QueryString) {
            this.GetUsersPerDomainAsync(searchValue, searchDomain, searchType, label, extraData, QueryString, null);
        }
        
        /// <summary>
        /// The three per-operation delegate fields are filled lazily here and kept for the client's
        /// lifetime. After the first call, only the argument array and userState differ between
        /// calls.
        /// </summary>
        public void GetUsersPerDomainAsync(string searchValue, string searchDomain, string searchType, string label, string extraData, string QueryString, object userState) {
            if ((this.onBeginGetUsersPerDomainDelegate == null)) {
                this.onBeginGetUsersPerDomainDelegate = new BeginOperationDelegate(this.OnBeginGetUsersPerDomain);
            }
            if ((this.onEndGetUsersPerDomainDelegate == null)) {
                this.onEndGetUsersPerDomainDelegate = new EndOperationDelegate(this.OnEndGetUsersPerDomain);
            }
            if ((this.onGetUsersPerDomainCompletedDelegate == null)) {
                this.onGetUsersPerDomainCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetUsersPerDomainCompleted);
            }
            // searchDomain is second in this array, matching index 1 in OnBeginGetUsersPerDomain.
            // It is not appended at the end, so inserting a new argument means renumbering the
            // reads on the begin side.
            base.InvokeAsync(this.onBeginGetUsersPerDomainDelegate, new object[] {
                        searchValue,
                        searchDomain,
                        searchType,
                        label,
                        extraData,
                        QueryString}, this.onEndGetUsersPerDomainDelegate, this.onGetUsersPerDomainCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Forwards the wrapped delete request to the channel unchanged. This explicit member is
        /// only reachable through the FrameworkInteropSoap interface.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult FrameworkInteropSoap.BeginDeleteFavoriteUser(DeleteFavoriteUserRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginDeleteFavoriteUser(request, callback, asyncState);
        }
        
        /// <summary>
        /// Builds the request from an int id plus QueryString. The id travels as a value type
        /// inside the body rather than as a string.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginDeleteFavoriteUser(int id, string QueryString, System.AsyncCallback callback, object asyncState) {
            DeleteFavoriteUserRequest inValue = new DeleteFavoriteUserRequest();
            inValue.Body = new DeleteFavoriteUserRequestBody();
            inValue.Body.id = id;
            inValue.Body.QueryString = QueryString;
            return ((FrameworkInteropSoap)(this)).BeginDeleteFavoriteUser(inValue, callback, asyncState);
        }
        
        /// <summary>
        /// Hands back the full DeleteFavoriteUserResponse message. It has to be paired with the
        /// IAsyncResult from BeginDeleteFavoriteUser.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DeleteFavoriteUserResponse FrameworkInteropSoap.EndDeleteFavoriteUser(System.IAsyncResult result) {
            return base.Channel.EndDeleteFavoriteUser(result);
        }
        
        /// <summary>
        /// The delete operation also reports its outcome as a string taken from
        /// DeleteFavoriteUserResult, so completion handlers receive a string rather than a flag.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndDeleteFavoriteUser(System.IAsyncResult result) {
            DeleteFavoriteUserResponse retVal = ((FrameworkInteropSoap)(this)).EndDeleteFavoriteUser(result);
            return retVal.Body.DeleteFavoriteUserResult;
        }
        
        /// <summary>
        /// inValues[0] holds an int that was boxed when DeleteFavoriteUserAsync built the array.
        /// The (int) cast unboxes it: a call with id 42 stores a boxed 42 at index 0 and reads back
        /// 42. A value of any other type at that index, such as a long, would make the cast throw
        /// InvalidCastException.
        /// </summary>
        private System.IAsyncResult OnBeginDeleteFavoriteUser(object[] inValues, System.AsyncCallback callback, object asyncState) {
            int id = ((int)(inValues[0]));
            string QueryString = ((string)(inValues[1]));
            return this.BeginDeleteFavoriteUser(id, QueryString, callback, asyncState);
        }
        
        /// <summary>
        /// One-element array so the string lands in Results[0] for
        /// DeleteFavoriteUserCompletedEventArgs.
        /// </summary>
        private object[] OnEndDeleteFavoriteUser(System.IAsyncResult result) {
            string retVal = this.EndDeleteFavoriteUser(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Runs on the synchronization context captured by InvokeAsync. Without a subscriber to
        /// DeleteFavoriteUserCompleted, the server's reply and any error are discarded.
        /// </summary>
        private void OnDeleteFavoriteUserCompleted(object state) {
            if ((this.DeleteFavoriteUserCompleted != null)) {
                System.ServiceModel.ClientBase<FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.DeleteFavoriteUserCompleted(this, new DeleteFavoriteUserCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Forwards with a null userState, so handlers receive null as UserState.
        /// </summary>
        public void DeleteFavoriteUserAsync(int id, string QueryString) {
            this.DeleteFavoriteUserAsync(id, QueryString, null);
        }
        
        /// <summary>
        /// Lazy one-time creation of the begin, end and completion delegates, shared by every later
        /// delete call on this client.
        /// </summary>
        public void DeleteFavoriteUserAsync(int id, string QueryString, object userState) {
            if ((this.onBeginDeleteFavoriteUserDelegate == null)) {
                this.onBeginDeleteFavoriteUserDelegate = new BeginOperationDelegate(this.OnBeginDeleteFavoriteUser);
            }
            if ((this.onEndDeleteFavoriteUserDelegate == null)) {
                this.onEndDeleteFavoriteUserDelegate = new EndOperationDelegate(this.OnEndDeleteFavoriteUser);
            }
            if ((this.onDeleteFavoriteUserCompletedDelegate == null)) {
                this.onDeleteFavoriteUserCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnDeleteFavoriteUserCompleted);
            }
            // id is boxed into the object array here and unboxed by position 0 in
            // OnBeginDeleteFavoriteUser; QueryString must stay at position 1.
            base.InvokeAsync(this.onBeginDeleteFavoriteUserDelegate, new object[] {
                        id,
                        QueryString}, this.onEndDeleteFavoriteUserDelegate, this.onDeleteFavoriteUserCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Passes the wrapped template-deletion request straight to the channel. It is the only
        /// route from the private overload to the transport.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult FrameworkInteropSoap.BeginDeleteProcessTemplate(DeleteProcessTemplateRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginDeleteProcessTemplate(request, callback, asyncState);
        }
        
        /// <summary>
        /// Same two-field request shape as the favorite-user delete: an int id and QueryString
        /// written into a freshly created body.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginDeleteProcessTemplate(int id, string QueryString, System.AsyncCallback callback, object asyncState) {
            DeleteProcessTemplateRequest inValue = new DeleteProcessTemplateRequest();
            inValue.Body = new DeleteProcessTemplateRequestBody();
            inValue.Body.id = id;
            inValue.Body.QueryString = QueryString;
            return ((FrameworkInteropSoap)(this)).BeginDeleteProcessTemplate(inValue, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the raw response message for the private EndDeleteProcessTemplate to unwrap.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DeleteProcessTemplateResponse FrameworkInteropSoap.EndDeleteProcessTemplate(System.IAsyncResult result) {
            return base.Channel.EndDeleteProcessTemplate(result);
        }
        
        /// <summary>
        /// Reads DeleteProcessTemplateResult from the body. This string is everything the caller
        /// learns about the deletion.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndDeleteProcessTemplate(System.IAsyncResult result) {
            DeleteProcessTemplateResponse retVal = ((FrameworkInteropSoap)(this)).EndDeleteProcessTemplate(result);
            return retVal.Body.DeleteProcessTemplateResult;
        }
        
        /// <summary>
        /// Unboxes the id from index 0 and takes QueryString from index 1, mirroring the array
        /// built in DeleteProcessTemplateAsync.
        /// </summary>
        private System.IAsyncResult OnBeginDeleteProcessTemplate(object[] inValues, System.AsyncCallback callback, object asyncState) {
            int id = ((int)(inValues[0]));
            string QueryString = ((string)(inValues[1]));
            return this.BeginDeleteProcessTemplate(id, QueryString, callback, asyncState);
        }
        
        /// <summary>
        /// Wraps the result so ClientBase can expose it as Results[0].
        /// </summary>
        private object[] OnEndDeleteProcessTemplate(System.IAsyncResult result) {
            string retVal = this.EndDeleteProcessTemplate(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Copies Results, Error, Cancelled and UserState into
        /// DeleteProcessTemplateCompletedEventArgs. It raises nothing when
        /// DeleteProcessTemplateCompleted has no handlers.
        /// </summary>
        private void OnDeleteProcessTemplateCompleted(object state) {
            if ((this.DeleteProcessTemplateCompleted != null)) {
                System.ServiceModel.ClientBase<FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.DeleteProcessTemplateCompleted(this, new DeleteProcessTemplateCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Null-userState convenience overload.
        /// </summary>
        public void DeleteProcessTemplateAsync(int id, string QueryString) {
            this.DeleteProcessTemplateAsync(id, QueryString, null);
        }
        
        /// <summary>
        /// Creates the delegates for this operation on first use only and reuses them on every
        /// later call.
        /// </summary>
        public void DeleteProcessTemplateAsync(int id, string QueryString, object userState) {
            if ((this.onBeginDeleteProcessTemplateDelegate == null)) {
                this.onBeginDeleteProcessTemplateDelegate = new BeginOperationDelegate(this.OnBeginDeleteProcessTemplate);
            }
            if ((this.onEndDeleteProcessTemplateDelegate == null)) {
                this.onEndDeleteProcessTemplateDelegate = new EndOperationDelegate(this.OnEndDeleteProcessTemplate);
            }
            if ((this.onDeleteProcessTemplateCompletedDelegate == null)) {
                this.onDeleteProcessTemplateCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnDeleteProcessTemplateCompleted);
            }
            // Order id, QueryString must match the indexes read in OnBeginDeleteProcessTemplate.
            base.InvokeAsync(this.onBeginDeleteProcessTemplateDelegate, new object[] {
                        id,
                        QueryString}, this.onEndDeleteProcessTemplateDelegate, this.onDeleteProcessTemplateCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Forwards the outcome-XML request to the channel through the explicit interface
        /// implementation.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult FrameworkInteropSoap.BeginGetOutcomeXml(GetOutcomeXmlRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetOutcomeXml(request, callback, asyncState);
        }
        
        /// <summary>
        /// Places outcomeTemplateId and QueryString into a new request body before sending. The id
        /// is an int and is not converted to text on the client side.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginGetOutcomeXml(int outcomeTemplateId, string QueryString, System.AsyncCallback callback, object asyncState) {
            GetOutcomeXmlRequest inValue = new GetOutcomeXmlRequest();
            inValue.Body = new GetOutcomeXmlRequestBody();
            inValue.Body.outcomeTemplateId = outcomeTemplateId;
            inValue.Body.QueryString = QueryString;
            return ((FrameworkInteropSoap)(this)).BeginGetOutcomeXml(inValue, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the whole GetOutcomeXmlResponse message for the private End overload to unwrap.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetOutcomeXmlResponse FrameworkInteropSoap.EndGetOutcomeXml(System.IAsyncResult result) {
            return base.Channel.EndGetOutcomeXml(result);
        }
        
        /// <summary>
        /// Returns the string from GetOutcomeXmlResult as delivered in the response body.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndGetOutcomeXml(System.IAsyncResult result) {
            GetOutcomeXmlResponse retVal = ((FrameworkInteropSoap)(this)).EndGetOutcomeXml(result);
            return retVal.Body.GetOutcomeXmlResult;
        }
        
        /// <summary>
        /// outcomeTemplateId comes back from a boxed int at index 0, so only an int may be stored
        /// there. QueryString is read from index 1.
        /// </summary>
        private System.IAsyncResult OnBeginGetOutcomeXml(object[] inValues, System.AsyncCallback callback, object asyncState) {
            int outcomeTemplateId = ((int)(inValues[0]));
            string QueryString = ((string)(inValues[1]));
            return this.BeginGetOutcomeXml(outcomeTemplateId, QueryString, callback, asyncState);
        }
        
        /// <summary>
        /// Single-element result array, giving Results[0] to the completion handler.
        /// </summary>
        private object[] OnEndGetOutcomeXml(System.IAsyncResult result) {
            string retVal = this.EndGetOutcomeXml(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raised on the captured synchronization context, and only when GetOutcomeXmlCompleted has
        /// subscribers.
        /// </summary>
        private void OnGetOutcomeXmlCompleted(object state) {
            if ((this.GetOutcomeXmlCompleted != null)) {
                System.ServiceModel.ClientBase<FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.GetOutcomeXmlCompleted(this, new GetOutcomeXmlCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Forwards with a null userState.
        /// </summary>
        public void GetOutcomeXmlAsync(int outcomeTemplateId, string QueryString) {
            this.GetOutcomeXmlAsync(outcomeTemplateId, QueryString, null);
        }
        
        /// <summary>
        /// The three GetOutcomeXml delegates are built once per client instance and then reused.
        /// </summary>
        public void GetOutcomeXmlAsync(int outcomeTemplateId, string QueryString, object userState) {
            if ((this.onBeginGetOutcomeXmlDelegate == null)) {
                this.onBeginGetOutcomeXmlDelegate = new BeginOperationDelegate(this.OnBeginGetOutcomeXml);
            }
            if ((this.onEndGetOutcomeXmlDelegate == null)) {
                this.onEndGetOutcomeXmlDelegate = new EndOperationDelegate(this.OnEndGetOutcomeXml);
            }
            if ((this.onGetOutcomeXmlCompletedDelegate == null)) {
                this.onGetOutcomeXmlCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetOutcomeXmlCompleted);
            }
            // outcomeTemplateId is boxed at index 0 and QueryString placed at index 1, the layout
            // OnBeginGetOutcomeXml expects.
            base.InvokeAsync(this.onBeginGetOutcomeXmlDelegate, new object[] {
                        outcomeTemplateId,
                        QueryString}, this.onEndGetOutcomeXmlDelegate, this.onGetOutcomeXmlCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Sends the parameterless-apart-from-QueryString outcomes request to the channel.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult FrameworkInteropSoap.BeginGetOutcomes(GetOutcomesRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetOutcomes(request, callback, asyncState);
        }
        
        /// <summary>
        /// The request body carries only QueryString, so the service receives no search or id value
        /// for this operation.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginGetOutcomes(string QueryString, System.AsyncCallback callback, object asyncState) {
            GetOutcomesRequest inValue = new GetOutcomesRequest();
            inValue.Body = new GetOutcomesRequestBody();
            inValue.Body.QueryString = QueryString;
            return ((FrameworkInteropSoap)(this)).BeginGetOutcomes(inValue, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the response message untouched. Unwrapping happens in the private
        /// EndGetOutcomes.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetOutcomesResponse FrameworkInteropSoap.EndGetOutcomes(System.IAsyncResult result) {
            return base.Channel.EndGetOutcomes(result);
        }
        
        /// <summary>
        /// Extracts GetOutcomesResult from the response body as a string.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndGetOutcomes(System.IAsyncResult result) {
            GetOutcomesResponse retVal = ((FrameworkInteropSoap)(this)).EndGetOutcomes(result);
            return retVal.Body.GetOutcomesResult;
        }
        
        /// <summary>
        /// The argument array for this operation has exactly one element, so only index 0 is read.
        /// </summary>
        private System.IAsyncResult OnBeginGetOutcomes(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string QueryString = ((string)(inValues[0]));
            return this.BeginGetOutcomes(QueryString, callback, asyncState);
        }
        
        /// <summary>
        /// Wraps the outcomes string as Results[0].
        /// </summary>
        private object[] OnEndGetOutcomes(System.IAsyncResult result) {
            string retVal = this.EndGetOutcomes(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Without a GetOutcomesCompleted subscriber the outcome list and any error are discarded.
        /// </summary>
        private void OnGetOutcomesCompleted(object state) {
            if ((this.GetOutcomesCompleted != null)) {
                System.ServiceModel.ClientBase<FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.GetOutcomesCompleted(this, new GetOutcomesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Null-userState overload.
        /// </summary>
        public void GetOutcomesAsync(string QueryString) {
            this.GetOutcomesAsync(QueryString, null);
        }
        
        /// <summary>
        /// First call creates and stores the delegates, and later calls reuse them.
        /// </summary>
        public void GetOutcomesAsync(string QueryString, object userState) {
            if ((this.onBeginGetOutcomesDelegate == null)) {
                this.onBeginGetOutcomesDelegate = new BeginOperationDelegate(this.OnBeginGetOutcomes);
            }
            if ((this.onEndGetOutcomesDelegate == null)) {
                this.onEndGetOutcomesDelegate = new EndOperationDelegate(this.OnEndGetOutcomes);
            }
            if ((this.onGetOutcomesCompletedDelegate == null)) {
                this.onGetOutcomesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetOutcomesCompleted);
            }
            // A one-element array holding QueryString, matching the single read in
            // OnBeginGetOutcomes.
            base.InvokeAsync(this.onBeginGetOutcomesDelegate, new object[] {
                        QueryString}, this.onEndGetOutcomesDelegate, this.onGetOutcomesCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Passes the context-fields request to the channel via the explicit interface member.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult FrameworkInteropSoap.BeginGetContextFields(GetContextFieldsRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetContextFields(request, callback, asyncState);
        }
        
        /// <summary>
        /// Copies inputString, implementation and QueryString into a new body. The names of these
        /// fields must match the request contract the channel serializes.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginGetContextFields(string inputString, string implementation, string QueryString, System.AsyncCallback callback, object asyncState) {
            GetContextFieldsRequest inValue = new GetContextFieldsRequest();
            inValue.Body = new GetContextFieldsRequestBody();
            inValue.Body.inputString = inputString;
            inValue.Body.implementation = implementation;
            inValue.Body.QueryString = QueryString;
            return ((FrameworkInteropSoap)(this)).BeginGetContextFields(inValue, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the full response message for unwrapping.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetContextFieldsResponse FrameworkInteropSoap.EndGetContextFields(System.IAsyncResult result) {
            return base.Channel.EndGetContextFields(result);
        }
        
        /// <summary>
        /// Returns GetContextFieldsResult as the plain string handed on to the completion.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndGetContextFields(System.IAsyncResult result) {
            GetContextFieldsResponse retVal = ((FrameworkInteropSoap)(this)).EndGetContextFields(result);
            return retVal.Body.GetContextFieldsResult;
        }
        
        /// <summary>
        /// Index 0 is inputString, 1 implementation and 2 QueryString, the same order
        /// GetContextFieldsAsync uses. All three are strings, so a mismatch would not fail, only
        /// send the wrong values.
        /// </summary>
        private System.IAsyncResult OnBeginGetContextFields(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string inputString = ((string)(inValues[0]));
            string implementation = ((string)(inValues[1]));
            string QueryString = ((string)(inValues[2]));
            return this.BeginGetContextFields(inputString, implementation, QueryString, callback, asyncState);
        }
        
        /// <summary>
        /// Wraps the string as Results[0] for GetContextFieldsCompletedEventArgs.
        /// </summary>
        private object[] OnEndGetContextFields(System.IAsyncResult result) {
            string retVal = this.EndGetContextFields(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Posted to the captured synchronization context, and silent when
        /// GetContextFieldsCompleted has no handlers.
        /// </summary>
        private void OnGetContextFieldsCompleted(object state) {
            if ((this.GetContextFieldsCompleted != null)) {
                System.ServiceModel.ClientBase<FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.GetContextFieldsCompleted(this, new GetContextFieldsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Forwards with a null userState.
        /// </summary>
        public void GetContextFieldsAsync(string inputString, string implementation, string QueryString) {
            this.GetContextFieldsAsync(inputString, implementation, QueryString, null);
        }
        
        /// <summary>
        /// Lazily creates and caches the three GetContextFields delegates.
        /// </summary>
        public void GetContextFieldsAsync(string inputString, string implementation, string QueryString, object userState) {
            if ((this.onBeginGetContextFieldsDelegate == null)) {
                this.onBeginGetContextFieldsDelegate = new BeginOperationDelegate(this.OnBeginGetContextFields);
            }
            if ((this.onEndGetContextFieldsDelegate == null)) {
                this.onEndGetContextFieldsDelegate = new EndOperationDelegate(this.OnEndGetContextFields);
            }
            if ((this.onGetContextFieldsCompletedDelegate == null)) {
                this.onGetContextFieldsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetContextFieldsCompleted);
            }
            // The order inputString, implementation, QueryString must stay in step with
            // OnBeginGetContextFields.
            base.InvokeAsync(this.onBeginGetContextFieldsDelegate, new object[] {
                        inputString,
                        implementation,
                        QueryString}, this.onEndGetContextFieldsDelegate, this.onGetContextFieldsCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Forwards the process-list request to the channel.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult FrameworkInteropSoap.BeginGetProcesses(GetProcessesRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetProcesses(request, callback, asyncState);
        }
        
        /// <summary>
        /// Builds a body from inputString, processType and QueryString. The same three-string
        /// layout as GetContextFields, with processType in the second slot.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginGetProcesses(string inputString, string processType, string QueryString, System.AsyncCallback callback, object asyncState) {
            GetProcessesRequest inValue = new GetProcessesRequest();
            inValue.Body = new GetProcessesRequestBody();
            inValue.Body.inputString = inputString;
            inValue.Body.processType = processType;
            inValue.Body.QueryString = QueryString;
            return ((FrameworkInteropSoap)(this)).BeginGetProcesses(inValue, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the GetProcessesResponse message as received from the channel.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetProcessesResponse FrameworkInteropSoap.EndGetProcesses(System.IAsyncResult result) {
            return base.Channel.EndGetProcesses(result);
        }
        
        /// <summary>
        /// Returns the string from GetProcessesResult, and any channel fault propagates from the
        /// End call.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndGetProcesses(System.IAsyncResult result) {
            GetProcessesResponse retVal = ((FrameworkInteropSoap)(this)).EndGetProcesses(result);
            return retVal.Body.GetProcessesResult;
        }
        
        /// <summary>
        /// Reads the three strings back by index. processType is index 1, so it is taken from the
        /// second array slot built in GetProcessesAsync.
        /// </summary>
        private System.IAsyncResult OnBeginGetProcesses(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string inputString = ((string)(inValues[0]));
            string processType = ((string)(inValues[1]));
            string QueryString = ((string)(inValues[2]));
            return this.BeginGetProcesses(inputString, processType, QueryString, callback, asyncState);
        }
        
        /// <summary>
        /// One-element array, so the process list string becomes Results[0].
        /// </summary>
        private object[] OnEndGetProcesses(System.IAsyncResult result) {
            string retVal = this.EndGetProcesses(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises GetProcessesCompleted on the captured context, and does nothing when it has no
        /// handlers.
        /// </summary>
        private void OnGetProcessesCompleted(object state) {
            if ((this.GetProcessesCompleted != null)) {
                System.ServiceModel.ClientBase<FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.GetProcessesCompleted(this, new GetProcessesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Null-userState overload.
        /// </summary>
        public void GetProcessesAsync(string inputString, string processType, string QueryString) {
            this.GetProcessesAsync(inputString, processType, QueryString, null);
        }
        
        /// <summary>
        /// The GetProcesses delegates are created on first call and reused afterward.
        /// </summary>
        public void GetProcessesAsync(string inputString, string processType, string QueryString, object userState) {
            if ((this.onBeginGetProcessesDelegate == null)) {
                this.onBeginGetProcessesDelegate = new BeginOperationDelegate(this.OnBeginGetProcesses);
            }
            if ((this.onEndGetProcessesDelegate == null)) {
                this.onEndGetProcessesDelegate = new EndOperationDelegate(this.OnEndGetProcesses);
            }
            if ((this.onGetProcessesCompletedDelegate == null)) {
                this.onGetProcessesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetProcessesCompleted);
            }
            // Keep this order in step with OnBeginGetProcesses; all values are strings, so a swap
            // would not be caught.
            base.InvokeAsync(this.onBeginGetProcessesDelegate, new object[] {
                        inputString,
                        processType,
                        QueryString}, this.onEndGetProcessesDelegate, this.onGetProcessesCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Forwards the history-list request through the explicit interface member to the channel.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult FrameworkInteropSoap.BeginGetProcessXMLHistoryList(GetProcessXMLHistoryListRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetProcessXMLHistoryList(request, callback, asyncState);
        }
        
        /// <summary>
        /// Unlike most operations here, QueryString is not the last parameter. The order is
        /// processId, QueryString, inputString, and the body fields are filled to match.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginGetProcessXMLHistoryList(int processId, string QueryString, string inputString, System.AsyncCallback callback, object asyncState) {
            GetProcessXMLHistoryListRequest inValue = new GetProcessXMLHistoryListRequest();
            inValue.Body = new GetProcessXMLHistoryListRequestBody();
            inValue.Body.processId = processId;
            inValue.Body.QueryString = QueryString;
            inValue.Body.inputString = inputString;
            return ((FrameworkInteropSoap)(this)).BeginGetProcessXMLHistoryList(inValue, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the response message for the private End overload to unwrap.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetProcessXMLHistoryListResponse FrameworkInteropSoap.EndGetProcessXMLHistoryList(System.IAsyncResult result) {
            return base.Channel.EndGetProcessXMLHistoryList(result);
        }
        
        /// <summary>
        /// Returns GetProcessXMLHistoryListResult from the response body as a string.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndGetProcessXMLHistoryList(System.IAsyncResult result) {
            GetProcessXMLHistoryListResponse retVal = ((FrameworkInteropSoap)(this)).EndGetProcessXMLHistoryList(result);
            return retVal.Body.GetProcessXMLHistoryListResult;
        }
        
        /// <summary>
        /// Index 0 is a boxed int that is unboxed into processId, 1 is QueryString and 2 is
        /// inputString. A caller that packs inputString second, following the pattern of the other
        /// operations, would send the two strings in each other's fields with no error.
        /// </summary>
        private System.IAsyncResult OnBeginGetProcessXMLHistoryList(object[] inValues, System.AsyncCallback callback, object asyncState) {
            int processId = ((int)(inValues[0]));
            string QueryString = ((string)(inValues[1]));
            string inputString = ((string)(inValues[2]));
            return this.BeginGetProcessXMLHistoryList(processId, QueryString, inputString, callback, asyncState);
        }
        
        /// <summary>
        /// Wraps the history string in a one-element array, the shape ClientBase takes from an end
        /// delegate, so it becomes Results[0].
        /// </summary>
        private object[] OnEndGetProcessXMLHistoryList(System.IAsyncResult result) {
            string retVal = this.EndGetProcessXMLHistoryList(result);
            return new object[] {
                    retVal};
        }
    }
}
