/*
 * Wraps a remote service's operations for reading process XML and its history, saving process XML,
 * and listing or fetching wizards, using the event-based asynchronous pattern of ClientBase. For
 * each operation, a public XxxAsync method packs its arguments into an object array and passes
 * three cached delegates to InvokeAsync. The begin delegate unpacks the array and builds a request
 * message whose Body holds the arguments. The end delegate takes the string result out of the
 * response Body, and the completion delegate raises the operation's Completed event. The explicit
 * interface Begin and End members are the points that touch the channel, and the order of values
 * in each array must match the indexes its OnBegin method reads back.
 */
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop {
    using System;

    public partial class FrameworkInteropSoapClient : System.ServiceModel.ClientBase<FrameworkInteropSoap>, FrameworkInteropSoap {
        
        /// <summary>
        /// Completion callback that InvokeAsync posts once the history-list call has ended, so
        /// handlers run on the synchronization context captured when the call started. With no
        /// subscriber the outcome is silently dropped. Otherwise the untyped state is cast back to
        /// InvokeAsyncCompletedEventArgs, and its results, error, cancel flag and user state are
        /// copied into the typed event args.
        /// </summary>
        private void OnGetProcessXMLHistoryListCompleted(object state) {
            if ((this.GetProcessXMLHistoryListCompleted != null)) {
                System.ServiceModel.ClientBase<FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.GetProcessXMLHistoryListCompleted(this, new GetProcessXMLHistoryListCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Convenience overload that passes a null userState, so handlers of concurrent
        /// history-list calls cannot tell them apart by user state.
        /// </summary>
        public void GetProcessXMLHistoryListAsync(int processId, string QueryString, string inputString) {
            this.GetProcessXMLHistoryListAsync(processId, QueryString, inputString, null);
        }
        
        /// <summary>
        /// Starts the history-list call without blocking the caller. Each delegate is created only
        /// while its field is still null, so the first call allocates all three and every later
        /// call on this client reuses them.
        /// </summary>
        public void GetProcessXMLHistoryListAsync(int processId, string QueryString, string inputString, object userState) {
            if ((this.onBeginGetProcessXMLHistoryListDelegate == null)) {
                this.onBeginGetProcessXMLHistoryListDelegate = new BeginOperationDelegate(this.OnBeginGetProcessXMLHistoryList);
            }
            if ((this.onEndGetProcessXMLHistoryListDelegate == null)) {
                this.onEndGetProcessXMLHistoryListDelegate = new EndOperationDelegate(this.OnEndGetProcessXMLHistoryList);
            }
            if ((this.onGetProcessXMLHistoryListCompletedDelegate == null)) {
                this.onGetProcessXMLHistoryListCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetProcessXMLHistoryListCompleted);
            }
            // The argument array is handed unchanged to the begin delegate as inValues. userState
            // travels with the operation and comes back in the completion args.
            base.InvokeAsync(this.onBeginGetProcessXMLHistoryListDelegate, new object[] {
                        processId,
                        QueryString,
                        inputString}, this.onEndGetProcessXMLHistoryListDelegate, this.onGetProcessXMLHistoryListCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Explicit interface member and the only place here where the history-XML request reaches
        /// the channel. The returned IAsyncResult must later be passed to the matching End member.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult FrameworkInteropSoap.BeginGetProcessXMLHistoryXML(GetProcessXMLHistoryXMLRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetProcessXMLHistoryXML(request, callback, asyncState);
        }
        
        /// <summary>
        /// Wraps the three flat arguments in a request message with a Body, the shape the channel
        /// contract takes. The cast to FrameworkInteropSoap is needed to reach the explicit
        /// implementation above, because an explicitly implemented member cannot be called through
        /// this directly.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginGetProcessXMLHistoryXML(int processId, int historyId, string QueryString, System.AsyncCallback callback, object asyncState) {
            GetProcessXMLHistoryXMLRequest inValue = new GetProcessXMLHistoryXMLRequest();
            inValue.Body = new GetProcessXMLHistoryXMLRequestBody();
            inValue.Body.processId = processId;
            inValue.Body.historyId = historyId;
            inValue.Body.QueryString = QueryString;
            return ((FrameworkInteropSoap)(this)).BeginGetProcessXMLHistoryXML(inValue, callback, asyncState);
        }
        
        /// <summary>
        /// Completes the exchange started by BeginGetProcessXMLHistoryXML and must receive that
        /// call's IAsyncResult. A fault or communication error from the call surfaces as an
        /// exception thrown from here.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetProcessXMLHistoryXMLResponse FrameworkInteropSoap.EndGetProcessXMLHistoryXML(System.IAsyncResult result) {
            return base.Channel.EndGetProcessXMLHistoryXML(result);
        }
        
        /// <summary>
        /// Unwraps the response and returns only the string in Body.GetProcessXMLHistoryXMLResult,
        /// so the layers above deal with a plain string instead of message types.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndGetProcessXMLHistoryXML(System.IAsyncResult result) {
            return ((FrameworkInteropSoap)(this)).EndGetProcessXMLHistoryXML(result).Body.GetProcessXMLHistoryXMLResult;
        }
        
        /// <summary>
        /// Begin delegate given to InvokeAsync. It reads inValues by position: index 0 is
        /// processId, 1 is historyId and 2 is QueryString, matching the array built in
        /// GetProcessXMLHistoryXMLAsync. The int casts unbox, so a long or short stored at those
        /// slots would throw InvalidCastException.
        /// </summary>
        private System.IAsyncResult OnBeginGetProcessXMLHistoryXML(object[] inValues, System.AsyncCallback callback, object asyncState) {
            int processId = ((int)(inValues[0]));
            int historyId = ((int)(inValues[1]));
            string QueryString = ((string)(inValues[2]));
            return this.BeginGetProcessXMLHistoryXML(processId, historyId, QueryString, callback, asyncState);
        }
        
        /// <summary>
        /// InvokeAsync expects results as an object array, so the single string is wrapped in a
        /// one-element array, which becomes the Results of the completion args.
        /// </summary>
        private object[] OnEndGetProcessXMLHistoryXML(System.IAsyncResult result) {
            string retVal = this.EndGetProcessXMLHistoryXML(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Follows the same completion path as the history-list handler. If the end delegate threw,
        /// InvokeAsync captures the exception and it arrives here in e.Error instead of being
        /// rethrown on this thread.
        /// </summary>
        private void OnGetProcessXMLHistoryXMLCompleted(object state) {
            if ((this.GetProcessXMLHistoryXMLCompleted != null)) {
                System.ServiceModel.ClientBase<FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.GetProcessXMLHistoryXMLCompleted(this, new GetProcessXMLHistoryXMLCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Overload without a user state; it forwards null as userState.
        /// </summary>
        public void GetProcessXMLHistoryXMLAsync(int processId, int historyId, string QueryString) {
            this.GetProcessXMLHistoryXMLAsync(processId, historyId, QueryString, null);
        }
        
        /// <summary>
        /// Lazily caches the begin, end and completion delegates for the history-XML operation,
        /// then queues the call through InvokeAsync.
        /// </summary>
        public void GetProcessXMLHistoryXMLAsync(int processId, int historyId, string QueryString, object userState) {
            if ((this.onBeginGetProcessXMLHistoryXMLDelegate == null)) {
                this.onBeginGetProcessXMLHistoryXMLDelegate = new BeginOperationDelegate(this.OnBeginGetProcessXMLHistoryXML);
            }
            if ((this.onEndGetProcessXMLHistoryXMLDelegate == null)) {
                this.onEndGetProcessXMLHistoryXMLDelegate = new EndOperationDelegate(this.OnEndGetProcessXMLHistoryXML);
            }
            if ((this.onGetProcessXMLHistoryXMLCompletedDelegate == null)) {
                this.onGetProcessXMLHistoryXMLCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetProcessXMLHistoryXMLCompleted);
            }
            // Worked example: GetProcessXMLHistoryXMLAsync(12, 3, "q") builds {12, 3, "q"} with
            // both ints boxed. OnBeginGetProcessXMLHistoryXML then reads it back as processId 12,
            // historyId 3 and QueryString "q" before the request Body is filled.
            base.InvokeAsync(this.onBeginGetProcessXMLHistoryXMLDelegate, new object[] {
                        processId,
                        historyId,
                        QueryString}, this.onEndGetProcessXMLHistoryXMLDelegate, this.onGetProcessXMLHistoryXMLCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Channel entry point for fetching process XML. Like the other explicit Begin members, it
        /// only forwards the already-built request message.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult FrameworkInteropSoap.BeginGetProcessXML(GetProcessXMLRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetProcessXML(request, callback, asyncState);
        }
        
        /// <summary>
        /// Builds the GetProcessXML request from processId, QueryString and ShareType. The three
        /// values go straight into the Body unchanged, and nulls are passed through as they are.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginGetProcessXML(int processId, string QueryString, string ShareType, System.AsyncCallback callback, object asyncState) {
            GetProcessXMLRequest inValue = new GetProcessXMLRequest();
            inValue.Body = new GetProcessXMLRequestBody();
            inValue.Body.processId = processId;
            inValue.Body.QueryString = QueryString;
            inValue.Body.ShareType = ShareType;
            return ((FrameworkInteropSoap)(this)).BeginGetProcessXML(inValue, callback, asyncState);
        }
        
        /// <summary>
        /// Pairs with the Begin member above. It must be called once with that IAsyncResult to
        /// finish the exchange and obtain the response message.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetProcessXMLResponse FrameworkInteropSoap.EndGetProcessXML(System.IAsyncResult result) {
            return base.Channel.EndGetProcessXML(result);
        }

        /// <summary>
        /// Returns the Body.GetProcessXMLResult string from the response, discarding the message
        /// wrapper.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndGetProcessXML(System.IAsyncResult result) {
            return ((FrameworkInteropSoap)(this)).EndGetProcessXML(result).Body.GetProcessXMLResult;
        }
        
        /// <summary>
        /// Index 0 is the boxed processId, and indexes 1 and 2 are QueryString and ShareType.
        /// Swapping the two strings in GetProcessXMLAsync would not fail here; it would send them
        /// in each other's places.
        /// </summary>
        private System.IAsyncResult OnBeginGetProcessXML(object[] inValues, System.AsyncCallback callback, object asyncState) {
            int processId = ((int)(inValues[0]));
            string QueryString = ((string)(inValues[1]));
            string ShareType = ((string)(inValues[2]));
            return this.BeginGetProcessXML(processId, QueryString, ShareType, callback, asyncState);
        }
        
        /// <summary>
        /// Adapts the typed string result to the object-array shape that EndOperationDelegate
        /// returns.
        /// </summary>
        private object[] OnEndGetProcessXML(System.IAsyncResult result) {
            string retVal = this.EndGetProcessXML(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises GetProcessXMLCompleted only when a handler is attached. The typed args receive
        /// the same Results array that OnEndGetProcessXML produced, or the error if the call
        /// failed.
        /// </summary>
        private void OnGetProcessXMLCompleted(object state) {
            if ((this.GetProcessXMLCompleted != null)) {
                System.ServiceModel.ClientBase<FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.GetProcessXMLCompleted(this, new GetProcessXMLCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Starts GetProcessXML with no user state.
        /// </summary>
        public void GetProcessXMLAsync(int processId, string QueryString, string ShareType) {
            this.GetProcessXMLAsync(processId, QueryString, ShareType, null);
        }
        
        /// <summary>
        /// Reuses the cached delegates after the first call. The array below is ordered processId,
        /// QueryString, ShareType to match OnBeginGetProcessXML.
        /// </summary>
        public void GetProcessXMLAsync(int processId, string QueryString, string ShareType, object userState) {
            if ((this.onBeginGetProcessXMLDelegate == null)) {
                this.onBeginGetProcessXMLDelegate = new BeginOperationDelegate(this.OnBeginGetProcessXML);
            }
            if ((this.onEndGetProcessXMLDelegate == null)) {
                this.onEndGetProcessXMLDelegate = new EndOperationDelegate(this.OnEndGetProcessXML);
            }
            if ((this.onGetProcessXMLCompletedDelegate == null)) {
                this.onGetProcessXMLCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetProcessXMLCompleted);
            }
            // For GetProcessXMLAsync(7, "q", "s"), inValues is {7, "q", "s"}, so the request Body
            // gets processId 7, QueryString "q" and ShareType "s".
            base.InvokeAsync(this.onBeginGetProcessXMLDelegate, new object[] {
                        processId,
                        QueryString,
                        ShareType}, this.onEndGetProcessXMLDelegate, this.onGetProcessXMLCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Channel entry point for the by-id lookup, which takes a two-field request.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult FrameworkInteropSoap.BeginGetProcessXMLById(GetProcessXMLByIdRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetProcessXMLById(request, callback, asyncState);
        }
        
        /// <summary>
        /// Only processId and QueryString are copied into the Body; there is no share-type field
        /// for this request.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginGetProcessXMLById(int processId, string QueryString, System.AsyncCallback callback, object asyncState) {
            GetProcessXMLByIdRequest inValue = new GetProcessXMLByIdRequest();
            inValue.Body = new GetProcessXMLByIdRequestBody();
            inValue.Body.processId = processId;
            inValue.Body.QueryString = QueryString;
            return ((FrameworkInteropSoap)(this)).BeginGetProcessXMLById(inValue, callback, asyncState);
        }
        
        /// <summary>
        /// Finishes the by-id exchange and returns the raw response message; fault exceptions
        /// surface here.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetProcessXMLByIdResponse FrameworkInteropSoap.EndGetProcessXMLById(System.IAsyncResult result) {
            return base.Channel.EndGetProcessXMLById(result);
        }
        
        /// <summary>
        /// Reads Body.GetProcessXMLByIdResult from the response and hands back just that string.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndGetProcessXMLById(System.IAsyncResult result) {
            return ((FrameworkInteropSoap)(this)).EndGetProcessXMLById(result).Body.GetProcessXMLByIdResult;
        }
        
        /// <summary>
        /// Reads two slots only: processId at index 0 as an unboxed int and QueryString at index 1.
        /// The array built in GetProcessXMLByIdAsync must keep that two-element order.
        /// </summary>
        private System.IAsyncResult OnBeginGetProcessXMLById(object[] inValues, System.AsyncCallback callback, object asyncState) {
            int processId = ((int)(inValues[0]));
            string QueryString = ((string)(inValues[1]));
            return this.BeginGetProcessXMLById(processId, QueryString, callback, asyncState);
        }
        
        /// <summary>
        /// Wraps the by-id result string as the single element of the results array.
        /// </summary>
        private object[] OnEndGetProcessXMLById(System.IAsyncResult result) {
            string retVal = this.EndGetProcessXMLById(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Completion callback for the by-id call. As with the others, nothing is raised when
        /// GetProcessXMLByIdCompleted has no subscribers.
        /// </summary>
        private void OnGetProcessXMLByIdCompleted(object state) {
            if ((this.GetProcessXMLByIdCompleted != null)) {
                System.ServiceModel.ClientBase<FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.GetProcessXMLByIdCompleted(this, new GetProcessXMLByIdCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Forwards to the full overload with a null userState.
        /// </summary>
        public void GetProcessXMLByIdAsync(int processId, string QueryString) {
            this.GetProcessXMLByIdAsync(processId, QueryString, null);
        }
        
        /// <summary>
        /// Creates each of the three by-id delegates only once, then queues the call. The method
        /// returns immediately; the result arrives through GetProcessXMLByIdCompleted.
        /// </summary>
        public void GetProcessXMLByIdAsync(int processId, string QueryString, object userState) {
            if ((this.onBeginGetProcessXMLByIdDelegate == null)) {
                this.onBeginGetProcessXMLByIdDelegate = new BeginOperationDelegate(this.OnBeginGetProcessXMLById);
            }
            if ((this.onEndGetProcessXMLByIdDelegate == null)) {
                this.onEndGetProcessXMLByIdDelegate = new EndOperationDelegate(this.OnEndGetProcessXMLById);
            }
            if ((this.onGetProcessXMLByIdCompletedDelegate == null)) {
                this.onGetProcessXMLByIdCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetProcessXMLByIdCompleted);
            }
            // The two-element array {processId, QueryString} is what OnBeginGetProcessXMLById
            // unpacks.
            base.InvokeAsync(this.onBeginGetProcessXMLByIdDelegate, new object[] {
                        processId,
                        QueryString}, this.onEndGetProcessXMLByIdDelegate, this.onGetProcessXMLByIdCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Channel entry point for the save request, which carries the largest Body in this group.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult FrameworkInteropSoap.BeginSaveProcessXML(SaveProcessXMLRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginSaveProcessXML(request, callback, asyncState);
        }
        
        /// <summary>
        /// Copies all six values into the save request Body: processId, processName, inputData,
        /// processXml, QueryString and Status. Strings such as processXml go into the message as
        /// given, with no local checks.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginSaveProcessXML(int processId, string processName, string inputData, string processXml, string QueryString, string Status, System.AsyncCallback callback, object asyncState) {
            SaveProcessXMLRequest inValue = new SaveProcessXMLRequest();
            inValue.Body = new SaveProcessXMLRequestBody();
            inValue.Body.processId = processId;
            inValue.Body.processName = processName;
            inValue.Body.inputData = inputData;
            inValue.Body.processXml = processXml;
            inValue.Body.QueryString = QueryString;
            inValue.Body.Status = Status;
            return ((FrameworkInteropSoap)(this)).BeginSaveProcessXML(inValue, callback, asyncState);
        }
        
        /// <summary>
        /// Completes the save exchange; a fault from the call is thrown from here and later
        /// reported by InvokeAsync through the completion args.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SaveProcessXMLResponse FrameworkInteropSoap.EndSaveProcessXML(System.IAsyncResult result) {
            return base.Channel.EndSaveProcessXML(result);
        }
        
        /// <summary>
        /// The save operation also answers with a string, taken from Body.SaveProcessXMLResult.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndSaveProcessXML(System.IAsyncResult result) {
            return ((FrameworkInteropSoap)(this)).EndSaveProcessXML(result).Body.SaveProcessXMLResult;
        }
        
        /// <summary>
        /// Six positional reads that must mirror SaveProcessXMLAsync: index 0 processId, 1
        /// processName, 2 inputData, 3 processXml, 4 QueryString, 5 Status. Only index 0 is cast to
        /// int, so a misordered string pair compiles and runs but sends the wrong fields.
        /// </summary>
        private System.IAsyncResult OnBeginSaveProcessXML(object[] inValues, System.AsyncCallback callback, object asyncState) {
            int processId = ((int)(inValues[0]));
            string processName = ((string)(inValues[1]));
            string inputData = ((string)(inValues[2]));
            string processXml = ((string)(inValues[3]));
            string QueryString = ((string)(inValues[4]));
            string Status = ((string)(inValues[5]));
            return this.BeginSaveProcessXML(processId, processName, inputData, processXml, QueryString, Status, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the save result string as a one-element results array.
        /// </summary>
        private object[] OnEndSaveProcessXML(System.IAsyncResult result) {
            string retVal = this.EndSaveProcessXML(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises SaveProcessXMLCompleted with the save outcome. Handlers should check Error and
        /// Cancelled before reading the result, because a failed call carries no result array.
        /// </summary>
        private void OnSaveProcessXMLCompleted(object state) {
            if ((this.SaveProcessXMLCompleted != null)) {
                System.ServiceModel.ClientBase<FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.SaveProcessXMLCompleted(this, new SaveProcessXMLCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Saves with a null userState.
        /// </summary>
        public void SaveProcessXMLAsync(int processId, string processName, string inputData, string processXml, string QueryString, string Status) {
            this.SaveProcessXMLAsync(processId, processName, inputData, processXml, QueryString, Status, null);
        }
        
        /// <summary>
        /// Same lazy caching as the other operations, applied to the three save delegates.
        /// </summary>
        public void SaveProcessXMLAsync(int processId, string processName, string inputData, string processXml, string QueryString, string Status, object userState) {
            if ((this.onBeginSaveProcessXMLDelegate == null)) {
                this.onBeginSaveProcessXMLDelegate = new BeginOperationDelegate(this.OnBeginSaveProcessXML);
            }
            if ((this.onEndSaveProcessXMLDelegate == null)) {
                this.onEndSaveProcessXMLDelegate = new EndOperationDelegate(this.OnEndSaveProcessXML);
            }
            if ((this.onSaveProcessXMLCompletedDelegate == null)) {
                this.onSaveProcessXMLCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSaveProcessXMLCompleted);
            }
            // Worked example: SaveProcessXMLAsync(5, "n", "d", "x", "q", "s") yields {5, "n", "d",
            // "x", "q", "s"}, and OnBeginSaveProcessXML reads it back as processId 5 through
            // Status "s" in that order.
            base.InvokeAsync(this.onBeginSaveProcessXMLDelegate, new object[] {
                        processId,
                        processName,
                        inputData,
                        processXml,
                        QueryString,
                        Status}, this.onEndSaveProcessXMLDelegate, this.onSaveProcessXMLCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Channel entry point for the four-field save request.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult FrameworkInteropSoap.BeginSaveProcessXmlNoUserName(SaveProcessXmlNoUserNameRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginSaveProcessXmlNoUserName(request, callback, asyncState);
        }
        
        /// <summary>
        /// Fills a Body with processId, processName, processXml and QueryString only. Unlike
        /// BeginSaveProcessXML, there is no inputData or Status in this request.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginSaveProcessXmlNoUserName(int processId, string processName, string processXml, string QueryString, System.AsyncCallback callback, object asyncState) {
            SaveProcessXmlNoUserNameRequest inValue = new SaveProcessXmlNoUserNameRequest();
            inValue.Body = new SaveProcessXmlNoUserNameRequestBody();
            inValue.Body.processId = processId;
            inValue.Body.processName = processName;
            inValue.Body.processXml = processXml;
            inValue.Body.QueryString = QueryString;
            return ((FrameworkInteropSoap)(this)).BeginSaveProcessXmlNoUserName(inValue, callback, asyncState);
        }
        
        /// <summary>
        /// Finishes the four-field save exchange and returns the response message for unwrapping.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SaveProcessXmlNoUserNameResponse FrameworkInteropSoap.EndSaveProcessXmlNoUserName(System.IAsyncResult result) {
            return base.Channel.EndSaveProcessXmlNoUserName(result);
        }
        
        /// <summary>
        /// Returns Body.SaveProcessXmlNoUserNameResult as a plain string.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndSaveProcessXmlNoUserName(System.IAsyncResult result) {
            return ((FrameworkInteropSoap)(this)).EndSaveProcessXmlNoUserName(result).Body.SaveProcessXmlNoUserNameResult;
        }
        
        /// <summary>
        /// Reads four slots: processId at 0, then processName, processXml and QueryString at 1 to
        /// 3, in the order SaveProcessXmlNoUserNameAsync writes them.
        /// </summary>
        private System.IAsyncResult OnBeginSaveProcessXmlNoUserName(object[] inValues, System.AsyncCallback callback, object asyncState) {
            int processId = ((int)(inValues[0]));
            string processName = ((string)(inValues[1]));
            string processXml = ((string)(inValues[2]));
            string QueryString = ((string)(inValues[3]));
            return this.BeginSaveProcessXmlNoUserName(processId, processName, processXml, QueryString, callback, asyncState);
        }
        
        /// <summary>
        /// Packs the result string for InvokeAsync, which passes the array on to the completion
        /// args.
        /// </summary>
        private object[] OnEndSaveProcessXmlNoUserName(System.IAsyncResult result) {
            string retVal = this.EndSaveProcessXmlNoUserName(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Completion callback for the four-field save; its result reaches handlers through
        /// SaveProcessXmlNoUserNameCompleted.
        /// </summary>
        private void OnSaveProcessXmlNoUserNameCompleted(object state) {
            if ((this.SaveProcessXmlNoUserNameCompleted != null)) {
                System.ServiceModel.ClientBase<FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.SaveProcessXmlNoUserNameCompleted(this, new SaveProcessXmlNoUserNameCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Overload that supplies null as userState.
        /// </summary>
        public void SaveProcessXmlNoUserNameAsync(int processId, string processName, string processXml, string QueryString) {
            this.SaveProcessXmlNoUserNameAsync(processId, processName, processXml, QueryString, null);
        }
        
        /// <summary>
        /// Delegates are built once per client and then reused; the call itself is queued through
        /// InvokeAsync and this method returns at once.
        /// </summary>
        public void SaveProcessXmlNoUserNameAsync(int processId, string processName, string processXml, string QueryString, object userState) {
            if ((this.onBeginSaveProcessXmlNoUserNameDelegate == null)) {
                this.onBeginSaveProcessXmlNoUserNameDelegate = new BeginOperationDelegate(this.OnBeginSaveProcessXmlNoUserName);
            }
            if ((this.onEndSaveProcessXmlNoUserNameDelegate == null)) {
                this.onEndSaveProcessXmlNoUserNameDelegate = new EndOperationDelegate(this.OnEndSaveProcessXmlNoUserName);
            }
            if ((this.onSaveProcessXmlNoUserNameCompletedDelegate == null)) {
                this.onSaveProcessXmlNoUserNameCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSaveProcessXmlNoUserNameCompleted);
            }
            // The array {processId, processName, processXml, QueryString} must stay four elements
            // long, matching the indexes that OnBeginSaveProcessXmlNoUserName reads.
            base.InvokeAsync(this.onBeginSaveProcessXmlNoUserNameDelegate, new object[] {
                        processId,
                        processName,
                        processXml,
                        QueryString}, this.onEndSaveProcessXmlNoUserNameDelegate, this.onSaveProcessXmlNoUserNameCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Channel entry point for listing wizards.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult FrameworkInteropSoap.BeginGetWizards(GetWizardsRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetWizards(request, callback, asyncState);
        }
        
        /// <summary>
        /// The wizard-list request carries two strings, contextType and QueryString, with no
        /// numeric id.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginGetWizards(string contextType, string QueryString, System.AsyncCallback callback, object asyncState) {
            GetWizardsRequest inValue = new GetWizardsRequest();
            inValue.Body = new GetWizardsRequestBody();
            inValue.Body.contextType = contextType;
            inValue.Body.QueryString = QueryString;
            return ((FrameworkInteropSoap)(this)).BeginGetWizards(inValue, callback, asyncState);
        }
        
        /// <summary>
        /// Completes the wizard-list exchange; faults are thrown from here.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetWizardsResponse FrameworkInteropSoap.EndGetWizards(System.IAsyncResult result) {
            return base.Channel.EndGetWizards(result);
        }
        
        /// <summary>
        /// Extracts Body.GetWizardsResult, the string the list call returns.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndGetWizards(System.IAsyncResult result) {
            return ((FrameworkInteropSoap)(this)).EndGetWizards(result).Body.GetWizardsResult;
        }
        
        /// <summary>
        /// Both slots hold strings, so nothing is unboxed. Index 0 is contextType and index 1 is
        /// QueryString, and a swap here or in GetWizardsAsync would go unnoticed at runtime.
        /// </summary>
        private System.IAsyncResult OnBeginGetWizards(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string contextType = ((string)(inValues[0]));
            string QueryString = ((string)(inValues[1]));
            return this.BeginGetWizards(contextType, QueryString, callback, asyncState);
        }
        
        /// <summary>
        /// Wraps the wizard-list string as the single entry in the results array.
        /// </summary>
        private object[] OnEndGetWizards(System.IAsyncResult result) {
            string retVal = this.EndGetWizards(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises GetWizardsCompleted when subscribed; otherwise the listing result is discarded.
        /// </summary>
        private void OnGetWizardsCompleted(object state) {
            if ((this.GetWizardsCompleted != null)) {
                System.ServiceModel.ClientBase<FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.GetWizardsCompleted(this, new GetWizardsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Requests the wizard list with no user state.
        /// </summary>
        public void GetWizardsAsync(string contextType, string QueryString) {
            this.GetWizardsAsync(contextType, QueryString, null);
        }
        
        /// <summary>
        /// Caches the three wizard-list delegates on first use, then starts the call.
        /// </summary>
        public void GetWizardsAsync(string contextType, string QueryString, object userState) {
            if ((this.onBeginGetWizardsDelegate == null)) {
                this.onBeginGetWizardsDelegate = new BeginOperationDelegate(this.OnBeginGetWizards);
            }
            if ((this.onEndGetWizardsDelegate == null)) {
                this.onEndGetWizardsDelegate = new EndOperationDelegate(this.OnEndGetWizards);
            }
            if ((this.onGetWizardsCompletedDelegate == null)) {
                this.onGetWizardsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetWizardsCompleted);
            }
            // For GetWizardsAsync("c", "q"), inValues is {"c", "q"}, which becomes contextType "c"
            // and QueryString "q" in the request Body.
            base.InvokeAsync(this.onBeginGetWizardsDelegate, new object[] {
                        contextType,
                        QueryString}, this.onEndGetWizardsDelegate, this.onGetWizardsCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Channel entry point for fetching one wizard's XML.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult FrameworkInteropSoap.BeginGetWizardXml(GetWizardXmlRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetWizardXml(request, callback, asyncState);
        }
        
        /// <summary>
        /// Builds the request from wizardTemplateId, QueryString and WizardType, copied into the
        /// Body field for field.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginGetWizardXml(int wizardTemplateId, string QueryString, string WizardType, System.AsyncCallback callback, object asyncState) {
            GetWizardXmlRequest inValue = new GetWizardXmlRequest();
            inValue.Body = new GetWizardXmlRequestBody();
            inValue.Body.wizardTemplateId = wizardTemplateId;
            inValue.Body.QueryString = QueryString;
            inValue.Body.WizardType = WizardType;
            return ((FrameworkInteropSoap)(this)).BeginGetWizardXml(inValue, callback, asyncState);
        }
        
        /// <summary>
        /// Finishes the wizard-XML exchange and yields the response message.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetWizardXmlResponse FrameworkInteropSoap.EndGetWizardXml(System.IAsyncResult result) {
            return base.Channel.EndGetWizardXml(result);
        }
        
        /// <summary>
        /// Returns the string in Body.GetWizardXmlResult.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndGetWizardXml(System.IAsyncResult result) {
            return ((FrameworkInteropSoap)(this)).EndGetWizardXml(result).Body.GetWizardXmlResult;
        }
        
        /// <summary>
        /// Index 0 is the boxed wizardTemplateId and is unboxed to int; indexes 1 and 2 are
        /// QueryString and WizardType.
        /// </summary>
        private System.IAsyncResult OnBeginGetWizardXml(object[] inValues, System.AsyncCallback callback, object asyncState) {
            int wizardTemplateId = ((int)(inValues[0]));
            string QueryString = ((string)(inValues[1]));
            string WizardType = ((string)(inValues[2]));
            return this.BeginGetWizardXml(wizardTemplateId, QueryString, WizardType, callback, asyncState);
        }
        
        /// <summary>
        /// Wraps the wizard XML string in a one-element results array.
        /// </summary>
        private object[] OnEndGetWizardXml(System.IAsyncResult result) {
            string retVal = this.EndGetWizardXml(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Completion callback for the wizard-XML call; e.Error holds any exception captured from
        /// the end step.
        /// </summary>
        private void OnGetWizardXmlCompleted(object state) {
            if ((this.GetWizardXmlCompleted != null)) {
                System.ServiceModel.ClientBase<FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.GetWizardXmlCompleted(this, new GetWizardXmlCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Overload that forwards null as userState.
        /// </summary>
        public void GetWizardXmlAsync(int wizardTemplateId, string QueryString, string WizardType) {
            this.GetWizardXmlAsync(wizardTemplateId, QueryString, WizardType, null);
        }
        
        /// <summary>
        /// Sets up the cached delegates for the wizard-XML call if they are still null, then queues
        /// it.
        /// </summary>
        public void GetWizardXmlAsync(int wizardTemplateId, string QueryString, string WizardType, object userState) {
            if ((this.onBeginGetWizardXmlDelegate == null)) {
                this.onBeginGetWizardXmlDelegate = new BeginOperationDelegate(this.OnBeginGetWizardXml);
            }
            if ((this.onEndGetWizardXmlDelegate == null)) {
                this.onEndGetWizardXmlDelegate = new EndOperationDelegate(this.OnEndGetWizardXml);
            }
            if ((this.onGetWizardXmlCompletedDelegate == null)) {
                this.onGetWizardXmlCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetWizardXmlCompleted);
            }
            // For GetWizardXmlAsync(9, "q", "w"), the array {9, "q", "w"} becomes wizardTemplateId
            // 9, QueryString "q" and WizardType "w".
            base.InvokeAsync(this.onBeginGetWizardXmlDelegate, new object[] {
                        wizardTemplateId,
                        QueryString,
                        WizardType}, this.onEndGetWizardXmlDelegate, this.onGetWizardXmlCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Channel entry point for the extended wizard list; it forwards the built request and the
        /// caller's callback and state.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult FrameworkInteropSoap.BeginGetExtendedWizards(GetExtendedWizardsRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetExtendedWizards(request, callback, asyncState);
        }
        
        /// <summary>
        /// Builds the extended-wizards request from Scope and QueryString. As elsewhere, the cast
        /// reaches the explicit interface member, which is the one that forwards to the channel.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginGetExtendedWizards(string Scope, string QueryString, System.AsyncCallback callback, object asyncState) {
            GetExtendedWizardsRequest inValue = new GetExtendedWizardsRequest();
            inValue.Body = new GetExtendedWizardsRequestBody();
            inValue.Body.Scope = Scope;
            inValue.Body.QueryString = QueryString;
            return ((FrameworkInteropSoap)(this)).BeginGetExtendedWizards(inValue, callback, asyncState);
        }
    }
}
