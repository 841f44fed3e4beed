/*
 * Adapts a set of SOAP operations on the FrameworkInteropSoap contract to the event-based
 * asynchronous pattern of WCF's ClientBase. For each operation, a public XxxAsync method creates
 * and caches three delegates on first use, then passes them to base.InvokeAsync along with the
 * arguments boxed into an object array. InvokeAsync calls OnBeginXxx, which unboxes the array and
 * calls a private BeginXxx; that method wraps the values in a request message and sends it through
 * the explicit interface member to base.Channel. On completion, OnEndXxx calls the private EndXxx
 * to take the string result out of the response body, and OnXxxCompleted raises the XxxCompleted
 * event. The array positions written by XxxAsync and read by OnBeginXxx must stay in step.
 */
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop {
    
    
    public partial class FrameworkInteropSoapClient {
        
        /// <summary>
        /// Turns flat arguments into a request message by assigning each one to the body field of
        /// the same name, so field mapping depends on names, not argument order. The Advanced
        /// browsable state keeps it out of default IntelliSense listings.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginGetProcessShare(int processId, string QueryString, string InputData, string shareContext, System.AsyncCallback callback, object asyncState) {
            GetProcessShareRequest inValue = new GetProcessShareRequest();
            inValue.Body = new GetProcessShareRequestBody();
            inValue.Body.processId = processId;
            inValue.Body.QueryString = QueryString;
            inValue.Body.InputData = InputData;
            inValue.Body.shareContext = shareContext;
            // The cast is required because the overload taking a GetProcessShareRequest is reached
            // through the interface type, not through the class. The returned IAsyncResult must
            // later go to EndGetProcessShare on this same client.
            return ((FrameworkInteropSoap)(this)).BeginGetProcessShare(inValue, callback, asyncState);
        }
        
        /// <summary>
        /// Completes the call on the channel proxy from ClientBase. The IAsyncResult must be the
        /// one returned by the matching Begin call on the same channel. Implementing it explicitly
        /// keeps the raw response type off the class's own members.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetProcessShareResponse FrameworkInteropSoap.EndGetProcessShare(System.IAsyncResult result) {
            return base.Channel.EndGetProcessShare(result);
        }
        
        /// <summary>
        /// Serves OnEndGetProcessShare by turning the message-level response into the plain string
        /// the event args carry.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndGetProcessShare(System.IAsyncResult result) {
            // This private method and the interface member share a name and parameter list, so
            // only the cast selects the interface member; without it, this line would call itself
            // recursively.
            GetProcessShareResponse retVal = ((FrameworkInteropSoap)(this)).EndGetProcessShare(result);
            // Assumes the response has a Body; if it does not, the NullReferenceException thrown
            // here is caught by InvokeAsync and reaches handlers as the completed event's Error.
            return retVal.Body.GetProcessShareResult;
        }
        
        /// <summary>
        /// Begin delegate handed to InvokeAsync. It receives the boxed array built in
        /// GetProcessShareAsync and must read it with the same indexes and types.
        /// </summary>
        private System.IAsyncResult OnBeginGetProcessShare(object[] inValues, System.AsyncCallback callback, object asyncState) {
            // Index 0 is unboxed to int. If GetProcessShareAsync put anything other than a boxed
            // int first, this cast would throw InvalidCastException. The string casts below just
            // yield null for null entries.
            int processId = ((int)(inValues[0]));
            string QueryString = ((string)(inValues[1]));
            string InputData = ((string)(inValues[2]));
            string shareContext = ((string)(inValues[3]));
            return this.BeginGetProcessShare(processId, QueryString, InputData, shareContext, callback, asyncState);
        }
        
        /// <summary>
        /// End delegate: the single string result becomes a one-element array, which InvokeAsync
        /// hands to the completed callback as Results.
        /// </summary>
        private object[] OnEndGetProcessShare(System.IAsyncResult result) {
            string retVal = this.EndGetProcessShare(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Runs as the SendOrPostCallback that InvokeAsync posts once the call finishes. state is
        /// the InvokeAsyncCompletedEventArgs holding results, error, cancellation flag and user
        /// state. With no subscribers, the result is dropped.
        /// </summary>
        private void OnGetProcessShareCompleted(object state) {
            if ((this.GetProcessShareCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                // Copies Results, Error, Cancelled and UserState unchanged into the
                // operation-specific args type that subscribers receive.
                this.GetProcessShareCompleted(this, new GetProcessShareCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Passes a null user state, so handlers of concurrent calls cannot tell them apart by
        /// UserState.
        /// </summary>
        public void GetProcessShareAsync(int processId, string QueryString, string InputData, string shareContext) {
            this.GetProcessShareAsync(processId, QueryString, InputData, shareContext, null);
        }
        
        /// <summary>
        /// Starts the call and returns at once; the outcome arrives only through
        /// GetProcessShareCompleted. Each delegate is created on the first call and kept in a
        /// field, so later calls reuse the same instances.
        /// </summary>
        public void GetProcessShareAsync(int processId, string QueryString, string InputData, string shareContext, object userState) {
            if ((this.onBeginGetProcessShareDelegate == null)) {
                this.onBeginGetProcessShareDelegate = new BeginOperationDelegate(this.OnBeginGetProcessShare);
            }
            if ((this.onEndGetProcessShareDelegate == null)) {
                this.onEndGetProcessShareDelegate = new EndOperationDelegate(this.OnEndGetProcessShare);
            }
            if ((this.onGetProcessShareCompletedDelegate == null)) {
                this.onGetProcessShareCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetProcessShareCompleted);
            }
            // The order processId, QueryString, InputData, shareContext fixes indexes 0 to 3 for
            // OnBeginGetProcessShare. InvokeAsync ties the call to the synchronization context
            // current at this point, so the completed event is posted there (for example, a UI
            // thread). userState is passed through to the event args.
            base.InvokeAsync(this.onBeginGetProcessShareDelegate, new object[] {
                        processId,
                        QueryString,
                        InputData,
                        shareContext}, this.onEndGetProcessShareDelegate, this.onGetProcessShareCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Passes the request straight to the channel proxy. The caller keeps the IAsyncResult for
        /// EndGetFavouriteUsers.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult FrameworkInteropSoap.BeginGetFavouriteUsers(GetFavouriteUsersRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetFavouriteUsers(request, callback, asyncState);
        }
        
        /// <summary>
        /// Builds a GetFavouriteUsersRequest whose body carries type and QueryString, then
        /// dispatches through the interface as BeginGetProcessShare does.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginGetFavouriteUsers(string type, string QueryString, System.AsyncCallback callback, object asyncState) {
            GetFavouriteUsersRequest inValue = new GetFavouriteUsersRequest();
            inValue.Body = new GetFavouriteUsersRequestBody();
            inValue.Body.type = type;
            inValue.Body.QueryString = QueryString;
            // The interface cast is needed for the same reason as in BeginGetProcessShare: the
            // request-taking overload is an explicit interface member.
            return ((FrameworkInteropSoap)(this)).BeginGetFavouriteUsers(inValue, callback, asyncState);
        }
        
        /// <summary>
        /// Ends the channel call started by the interface Begin member above, using the same
        /// IAsyncResult.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetFavouriteUsersResponse FrameworkInteropSoap.EndGetFavouriteUsers(System.IAsyncResult result) {
            return base.Channel.EndGetFavouriteUsers(result);
        }
        
        /// <summary>
        /// Produces the GetFavouriteUsersResult string for OnEndGetFavouriteUsers.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndGetFavouriteUsers(System.IAsyncResult result) {
            // The cast stops this line from calling this method again, since both members have the
            // same name and parameters.
            GetFavouriteUsersResponse retVal = ((FrameworkInteropSoap)(this)).EndGetFavouriteUsers(result);
            return retVal.Body.GetFavouriteUsersResult;
        }
        
        /// <summary>
        /// Index 0 is type and index 1 is QueryString, matching the array in
        /// GetFavouriteUsersAsync. Both are strings, so swapping them there would not throw; the
        /// values would just land in the wrong body fields.
        /// </summary>
        private System.IAsyncResult OnBeginGetFavouriteUsers(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string type = ((string)(inValues[0]));
            string QueryString = ((string)(inValues[1]));
            return this.BeginGetFavouriteUsers(type, QueryString, callback, asyncState);
        }
        
        /// <summary>
        /// Wraps the string result as the only element of Results for the completed callback.
        /// </summary>
        private object[] OnEndGetFavouriteUsers(System.IAsyncResult result) {
            string retVal = this.EndGetFavouriteUsers(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises GetFavouriteUsersCompleted only when a handler is attached; an error from the end
        /// step arrives in e.Error, not as a thrown exception.
        /// </summary>
        private void OnGetFavouriteUsersCompleted(object state) {
            if ((this.GetFavouriteUsersCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetFavouriteUsersCompleted(this, new GetFavouriteUsersCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Same as the overload below, with no user state.
        /// </summary>
        public void GetFavouriteUsersAsync(string type, string QueryString) {
            this.GetFavouriteUsersAsync(type, QueryString, null);
        }
        
        /// <summary>
        /// Creates the three delegates on the first call and caches them in fields for reuse by
        /// every later call to this operation.
        /// </summary>
        public void GetFavouriteUsersAsync(string type, string QueryString, object userState) {
            if ((this.onBeginGetFavouriteUsersDelegate == null)) {
                this.onBeginGetFavouriteUsersDelegate = new BeginOperationDelegate(this.OnBeginGetFavouriteUsers);
            }
            if ((this.onEndGetFavouriteUsersDelegate == null)) {
                this.onEndGetFavouriteUsersDelegate = new EndOperationDelegate(this.OnEndGetFavouriteUsers);
            }
            if ((this.onGetFavouriteUsersCompletedDelegate == null)) {
                this.onGetFavouriteUsersCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetFavouriteUsersCompleted);
            }
            // The array {type, QueryString} must keep this order for OnBeginGetFavouriteUsers.
            base.InvokeAsync(this.onBeginGetFavouriteUsersDelegate, new object[] {type, QueryString}, this.onEndGetFavouriteUsersDelegate, this.onGetFavouriteUsersCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Sends the CollectSearchData request over the channel proxy unchanged.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult FrameworkInteropSoap.BeginCollectSearchData(CollectSearchDataRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginCollectSearchData(request, callback, asyncState);
        }
        
        /// <summary>
        /// Takes one argument, siteUrl, and places it in a new request body before dispatching
        /// through the interface.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginCollectSearchData(string siteUrl, System.AsyncCallback callback, object asyncState) {
            CollectSearchDataRequest inValue = new CollectSearchDataRequest();
            inValue.Body = new CollectSearchDataRequestBody();
            inValue.Body.siteUrl = siteUrl;
            return ((FrameworkInteropSoap)(this)).BeginCollectSearchData(inValue, callback, asyncState);
        }
        
        /// <summary>
        /// Completes the CollectSearchData channel call; it must receive the IAsyncResult from the
        /// matching Begin.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CollectSearchDataResponse FrameworkInteropSoap.EndCollectSearchData(System.IAsyncResult result) {
            return base.Channel.EndCollectSearchData(result);
        }
        
        /// <summary>
        /// Extracts CollectSearchDataResult from the response body as a string.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndCollectSearchData(System.IAsyncResult result) {
            // Calls the explicit interface member; without the cast, the identical signature would
            // resolve to this method.
            CollectSearchDataResponse retVal = ((FrameworkInteropSoap)(this)).EndCollectSearchData(result);
            return retVal.Body.CollectSearchDataResult;
        }
        
        /// <summary>
        /// Reads the single entry at index 0 as siteUrl. The array built in CollectSearchDataAsync
        /// has length 1, so any other index would be out of range.
        /// </summary>
        private System.IAsyncResult OnBeginCollectSearchData(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string siteUrl = ((string)(inValues[0]));
            return this.BeginCollectSearchData(siteUrl, callback, asyncState);
        }
        
        /// <summary>
        /// Returns a one-element array holding the string result.
        /// </summary>
        private object[] OnEndCollectSearchData(System.IAsyncResult result) {
            string retVal = this.EndCollectSearchData(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Invoked on the posted context after the call finishes; raises CollectSearchDataCompleted
        /// with the operation-specific args when subscribed.
        /// </summary>
        private void OnCollectSearchDataCompleted(object state) {
            if ((this.CollectSearchDataCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.CollectSearchDataCompleted(this, new CollectSearchDataCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Starts CollectSearchData with a null user state.
        /// </summary>
        public void CollectSearchDataAsync(string siteUrl) {
            this.CollectSearchDataAsync(siteUrl, null);
        }
        
        /// <summary>
        /// Caches the delegates on first use, then starts the call without blocking.
        /// </summary>
        public void CollectSearchDataAsync(string siteUrl, object userState) {
            if ((this.onBeginCollectSearchDataDelegate == null)) {
                this.onBeginCollectSearchDataDelegate = new BeginOperationDelegate(this.OnBeginCollectSearchData);
            }
            if ((this.onEndCollectSearchDataDelegate == null)) {
                this.onEndCollectSearchDataDelegate = new EndOperationDelegate(this.OnEndCollectSearchData);
            }
            if ((this.onCollectSearchDataCompletedDelegate == null)) {
                this.onCollectSearchDataCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCollectSearchDataCompleted);
            }
            // Boxes siteUrl as the single array entry that OnBeginCollectSearchData reads at index
            // 0.
            base.InvokeAsync(this.onBeginCollectSearchDataDelegate, new object[] {siteUrl}, this.onEndCollectSearchDataDelegate, this.onCollectSearchDataCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Forwards the GetProcessGuides request to the channel proxy.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult FrameworkInteropSoap.BeginGetProcessGuides(GetProcessGuidesRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetProcessGuides(request, callback, asyncState);
        }
        
        /// <summary>
        /// Copies type and url into the request body by field name, then dispatches through the
        /// interface.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginGetProcessGuides(string type, string url, System.AsyncCallback callback, object asyncState) {
            GetProcessGuidesRequest inValue = new GetProcessGuidesRequest();
            inValue.Body = new GetProcessGuidesRequestBody();
            inValue.Body.type = type;
            inValue.Body.url = url;
            return ((FrameworkInteropSoap)(this)).BeginGetProcessGuides(inValue, callback, asyncState);
        }
        
        /// <summary>
        /// Completes the GetProcessGuides channel call for the given IAsyncResult.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetProcessGuidesResponse FrameworkInteropSoap.EndGetProcessGuides(System.IAsyncResult result) {
            return base.Channel.EndGetProcessGuides(result);
        }
        
        /// <summary>
        /// Returns the GetProcessGuidesResult string from the response body.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndGetProcessGuides(System.IAsyncResult result) {
            // The interface cast keeps this call from recursing into this method, which has the
            // same name and parameters.
            GetProcessGuidesResponse retVal = ((FrameworkInteropSoap)(this)).EndGetProcessGuides(result);
            return retVal.Body.GetProcessGuidesResult;
        }
        
        /// <summary>
        /// Index 0 is type and index 1 is url, as packed by GetProcessGuidesAsync. Both are
        /// strings, so a changed order would pass silently rather than throw.
        /// </summary>
        private System.IAsyncResult OnBeginGetProcessGuides(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string type = ((string)(inValues[0]));
            string url = ((string)(inValues[1]));
            return this.BeginGetProcessGuides(type, url, callback, asyncState);
        }
        
        /// <summary>
        /// Packages the result string as Results[0] for the completed callback.
        /// </summary>
        private object[] OnEndGetProcessGuides(System.IAsyncResult result) {
            string retVal = this.EndGetProcessGuides(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Forwards the finished call's results, error, cancellation and user state to
        /// GetProcessGuidesCompleted subscribers, if any.
        /// </summary>
        private void OnGetProcessGuidesCompleted(object state) {
            if ((this.GetProcessGuidesCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetProcessGuidesCompleted(this, new GetProcessGuidesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Starts GetProcessGuides with no user state.
        /// </summary>
        public void GetProcessGuidesAsync(string type, string url) {
            this.GetProcessGuidesAsync(type, url, null);
        }
        
        /// <summary>
        /// Creates and caches the begin, end and completion delegates on the first call only.
        /// </summary>
        public void GetProcessGuidesAsync(string type, string url, object userState) {
            if ((this.onBeginGetProcessGuidesDelegate == null)) {
                this.onBeginGetProcessGuidesDelegate = new BeginOperationDelegate(this.OnBeginGetProcessGuides);
            }
            if ((this.onEndGetProcessGuidesDelegate == null)) {
                this.onEndGetProcessGuidesDelegate = new EndOperationDelegate(this.OnEndGetProcessGuides);
            }
            if ((this.onGetProcessGuidesCompletedDelegate == null)) {
                this.onGetProcessGuidesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetProcessGuidesCompleted);
            }
            // {type, url} sets the indexes that OnBeginGetProcessGuides relies on.
            base.InvokeAsync(this.onBeginGetProcessGuidesDelegate, new object[] {type, url}, this.onEndGetProcessGuidesDelegate, this.onGetProcessGuidesCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Forwards the SaveFavourites request to the channel proxy.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult FrameworkInteropSoap.BeginSaveFavourites(SaveFavouritesRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginSaveFavourites(request, callback, asyncState);
        }
        
        /// <summary>
        /// Builds a body with four string fields: xml, fullName, type and QueryString. Each is
        /// assigned by name, so the argument order here does not affect the message.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginSaveFavourites(string xml, string fullName, string type, string QueryString, System.AsyncCallback callback, object asyncState) {
            SaveFavouritesRequest inValue = new SaveFavouritesRequest();
            inValue.Body = new SaveFavouritesRequestBody();
            inValue.Body.xml = xml;
            inValue.Body.fullName = fullName;
            inValue.Body.type = type;
            inValue.Body.QueryString = QueryString;
            return ((FrameworkInteropSoap)(this)).BeginSaveFavourites(inValue, callback, asyncState);
        }
        
        /// <summary>
        /// Completes the SaveFavourites channel call with the IAsyncResult from its Begin.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SaveFavouritesResponse FrameworkInteropSoap.EndSaveFavourites(System.IAsyncResult result) {
            return base.Channel.EndSaveFavourites(result);
        }
        
        /// <summary>
        /// Returns the SaveFavouritesResult string carried in the response body.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndSaveFavourites(System.IAsyncResult result) {
            // Through the interface cast this reaches the explicit member; a plain call would
            // re-enter this method.
            SaveFavouritesResponse retVal = ((FrameworkInteropSoap)(this)).EndSaveFavourites(result);
            return retVal.Body.SaveFavouritesResult;
        }
        
        /// <summary>
        /// Reads four strings at indexes 0 to 3 in the order SaveFavouritesAsync packs them. For
        /// example, if fullName and type were swapped there, no cast would fail, and the service
        /// would get the full name as type.
        /// </summary>
        private System.IAsyncResult OnBeginSaveFavourites(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string xml = ((string)(inValues[0]));
            string fullName = ((string)(inValues[1]));
            string type = ((string)(inValues[2]));
            string QueryString = ((string)(inValues[3]));
            return this.BeginSaveFavourites(xml, fullName, type, QueryString, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the string result as the only entry of Results.
        /// </summary>
        private object[] OnEndSaveFavourites(System.IAsyncResult result) {
            string retVal = this.EndSaveFavourites(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises SaveFavouritesCompleted for the finished call when a handler is attached;
        /// otherwise the result is discarded.
        /// </summary>
        private void OnSaveFavouritesCompleted(object state) {
            if ((this.SaveFavouritesCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.SaveFavouritesCompleted(this, new SaveFavouritesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Starts SaveFavourites with a null user state.
        /// </summary>
        public void SaveFavouritesAsync(string xml, string fullName, string type, string QueryString) {
            this.SaveFavouritesAsync(xml, fullName, type, QueryString, null);
        }
        
        /// <summary>
        /// Lazily creates the three delegates, then hands them and the arguments to InvokeAsync.
        /// </summary>
        public void SaveFavouritesAsync(string xml, string fullName, string type, string QueryString, object userState) {
            if ((this.onBeginSaveFavouritesDelegate == null)) {
                this.onBeginSaveFavouritesDelegate = new BeginOperationDelegate(this.OnBeginSaveFavourites);
            }
            if ((this.onEndSaveFavouritesDelegate == null)) {
                this.onEndSaveFavouritesDelegate = new EndOperationDelegate(this.OnEndSaveFavourites);
            }
            if ((this.onSaveFavouritesCompletedDelegate == null)) {
                this.onSaveFavouritesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSaveFavouritesCompleted);
            }
            // The packing order xml, fullName, type, QueryString is the index contract for
            // OnBeginSaveFavourites.
            base.InvokeAsync(this.onBeginSaveFavouritesDelegate, new object[] {
                        xml,
                        fullName,
                        type,
                        QueryString}, this.onEndSaveFavouritesDelegate, this.onSaveFavouritesCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Forwards the GetSmartObjectInputs request to the channel proxy.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult FrameworkInteropSoap.BeginGetSmartObjectInputs(GetSmartObjectInputsRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetSmartObjectInputs(request, callback, asyncState);
        }
        
        /// <summary>
        /// Puts InputData and ExtraData into a new request body and dispatches through the
        /// interface.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginGetSmartObjectInputs(string InputData, string ExtraData, System.AsyncCallback callback, object asyncState) {
            GetSmartObjectInputsRequest inValue = new GetSmartObjectInputsRequest();
            inValue.Body = new GetSmartObjectInputsRequestBody();
            inValue.Body.InputData = InputData;
            inValue.Body.ExtraData = ExtraData;
            return ((FrameworkInteropSoap)(this)).BeginGetSmartObjectInputs(inValue, callback, asyncState);
        }
        
        /// <summary>
        /// Completes the GetSmartObjectInputs channel call.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetSmartObjectInputsResponse FrameworkInteropSoap.EndGetSmartObjectInputs(System.IAsyncResult result) {
            return base.Channel.EndGetSmartObjectInputs(result);
        }
        
        /// <summary>
        /// Returns the GetSmartObjectInputsResult string from the response body.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndGetSmartObjectInputs(System.IAsyncResult result) {
            // The cast selects the interface member, which has this method's exact signature;
            // without it, this line would call itself.
            GetSmartObjectInputsResponse retVal = ((FrameworkInteropSoap)(this)).EndGetSmartObjectInputs(result);
            return retVal.Body.GetSmartObjectInputsResult;
        }
        
        /// <summary>
        /// Index 0 is InputData and index 1 is ExtraData; both are strings, so the order must be
        /// kept in step with GetSmartObjectInputsAsync by hand.
        /// </summary>
        private System.IAsyncResult OnBeginGetSmartObjectInputs(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string InputData = ((string)(inValues[0]));
            string ExtraData = ((string)(inValues[1]));
            return this.BeginGetSmartObjectInputs(InputData, ExtraData, callback, asyncState);
        }
        
        /// <summary>
        /// Wraps the result string as Results[0].
        /// </summary>
        private object[] OnEndGetSmartObjectInputs(System.IAsyncResult result) {
            string retVal = this.EndGetSmartObjectInputs(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Delivers the outcome to GetSmartObjectInputsCompleted subscribers on the context
        /// InvokeAsync posted to.
        /// </summary>
        private void OnGetSmartObjectInputsCompleted(object state) {
            if ((this.GetSmartObjectInputsCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetSmartObjectInputsCompleted(this, new GetSmartObjectInputsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Starts GetSmartObjectInputs with no user state.
        /// </summary>
        public void GetSmartObjectInputsAsync(string InputData, string ExtraData) {
            this.GetSmartObjectInputsAsync(InputData, ExtraData, null);
        }
        
        /// <summary>
        /// Creates and caches the delegates on the first call, then starts the call asynchronously.
        /// </summary>
        public void GetSmartObjectInputsAsync(string InputData, string ExtraData, object userState) {
            if ((this.onBeginGetSmartObjectInputsDelegate == null)) {
                this.onBeginGetSmartObjectInputsDelegate = new BeginOperationDelegate(this.OnBeginGetSmartObjectInputs);
            }
            if ((this.onEndGetSmartObjectInputsDelegate == null)) {
                this.onEndGetSmartObjectInputsDelegate = new EndOperationDelegate(this.OnEndGetSmartObjectInputs);
            }
            if ((this.onGetSmartObjectInputsCompletedDelegate == null)) {
                this.onGetSmartObjectInputsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetSmartObjectInputsCompleted);
            }
            // Arguments are packed as {InputData, ExtraData}, matching
            // OnBeginGetSmartObjectInputs.
            base.InvokeAsync(this.onBeginGetSmartObjectInputsDelegate, new object[] {InputData, ExtraData}, this.onEndGetSmartObjectInputsDelegate, this.onGetSmartObjectInputsCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Forwards the GetSmartObjectFields request to the channel proxy.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult FrameworkInteropSoap.BeginGetSmartObjectFields(GetSmartObjectFieldsRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetSmartObjectFields(request, callback, asyncState);
        }
        
        /// <summary>
        /// Takes the same two inputs as BeginGetSmartObjectInputs but builds a
        /// GetSmartObjectFieldsRequest, so it calls a different service operation.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginGetSmartObjectFields(string InputData, string ExtraData, System.AsyncCallback callback, object asyncState) {
            GetSmartObjectFieldsRequest inValue = new GetSmartObjectFieldsRequest();
            inValue.Body = new GetSmartObjectFieldsRequestBody();
            inValue.Body.InputData = InputData;
            inValue.Body.ExtraData = ExtraData;
            return ((FrameworkInteropSoap)(this)).BeginGetSmartObjectFields(inValue, callback, asyncState);
        }
        
        /// <summary>
        /// Completes the GetSmartObjectFields channel call.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetSmartObjectFieldsResponse FrameworkInteropSoap.EndGetSmartObjectFields(System.IAsyncResult result) {
            return base.Channel.EndGetSmartObjectFields(result);
        }
        
        /// <summary>
        /// Returns the GetSmartObjectFieldsResult string from the response body.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndGetSmartObjectFields(System.IAsyncResult result) {
            // The cast keeps this call from resolving to this same private method.
            GetSmartObjectFieldsResponse retVal = ((FrameworkInteropSoap)(this)).EndGetSmartObjectFields(result);
            return retVal.Body.GetSmartObjectFieldsResult;
        }
        
        /// <summary>
        /// Unpacks InputData at index 0 and ExtraData at index 1, as GetSmartObjectFieldsAsync
        /// packed them.
        /// </summary>
        private System.IAsyncResult OnBeginGetSmartObjectFields(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string InputData = ((string)(inValues[0]));
            string ExtraData = ((string)(inValues[1]));
            return this.BeginGetSmartObjectFields(InputData, ExtraData, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the string result in a one-element array.
        /// </summary>
        private object[] OnEndGetSmartObjectFields(System.IAsyncResult result) {
            string retVal = this.EndGetSmartObjectFields(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises GetSmartObjectFieldsCompleted with the finished call's data when a handler is
        /// attached.
        /// </summary>
        private void OnGetSmartObjectFieldsCompleted(object state) {
            if ((this.GetSmartObjectFieldsCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetSmartObjectFieldsCompleted(this, new GetSmartObjectFieldsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Starts GetSmartObjectFields with a null user state.
        /// </summary>
        public void GetSmartObjectFieldsAsync(string InputData, string ExtraData) {
            this.GetSmartObjectFieldsAsync(InputData, ExtraData, null);
        }
        
        /// <summary>
        /// Creates the delegates on the first call and reuses the cached instances after that.
        /// </summary>
        public void GetSmartObjectFieldsAsync(string InputData, string ExtraData, object userState) {
            if ((this.onBeginGetSmartObjectFieldsDelegate == null)) {
                this.onBeginGetSmartObjectFieldsDelegate = new BeginOperationDelegate(this.OnBeginGetSmartObjectFields);
            }
            if ((this.onEndGetSmartObjectFieldsDelegate == null)) {
                this.onEndGetSmartObjectFieldsDelegate = new EndOperationDelegate(this.OnEndGetSmartObjectFields);
            }
            if ((this.onGetSmartObjectFieldsCompletedDelegate == null)) {
                this.onGetSmartObjectFieldsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetSmartObjectFieldsCompleted);
            }
            // {InputData, ExtraData} gives the index order OnBeginGetSmartObjectFields reads.
            base.InvokeAsync(this.onBeginGetSmartObjectFieldsDelegate, new object[] {InputData, ExtraData}, this.onEndGetSmartObjectFieldsDelegate, this.onGetSmartObjectFieldsCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Forwards the ValidateExpression request to the channel proxy.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult FrameworkInteropSoap.BeginValidateExpression(ValidateExpressionRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginValidateExpression(request, callback, asyncState);
        }
        
        /// <summary>
        /// Wraps the single expression string in a request body and dispatches through the
        /// interface.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginValidateExpression(string expression, System.AsyncCallback callback, object asyncState) {
            ValidateExpressionRequest inValue = new ValidateExpressionRequest();
            inValue.Body = new ValidateExpressionRequestBody();
            inValue.Body.expression = expression;
            return ((FrameworkInteropSoap)(this)).BeginValidateExpression(inValue, callback, asyncState);
        }
        
        /// <summary>
        /// Completes the ValidateExpression channel call for the given IAsyncResult.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ValidateExpressionResponse FrameworkInteropSoap.EndValidateExpression(System.IAsyncResult result) {
            return base.Channel.EndValidateExpression(result);
        }
        
        /// <summary>
        /// Returns the ValidateExpressionResult string from the response body.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndValidateExpression(System.IAsyncResult result) {
            // Without the interface cast this would resolve to this method itself and recurse.
            ValidateExpressionResponse retVal = ((FrameworkInteropSoap)(this)).EndValidateExpression(result);
            return retVal.Body.ValidateExpressionResult;
        }
        
        /// <summary>
        /// Reads expression from index 0 of the one-element array built in ValidateExpressionAsync.
        /// </summary>
        private System.IAsyncResult OnBeginValidateExpression(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string expression = ((string)(inValues[0]));
            return this.BeginValidateExpression(expression, callback, asyncState);
        }
        
        /// <summary>
        /// Carries the result string to the completed callback as Results[0].
        /// </summary>
        private object[] OnEndValidateExpression(System.IAsyncResult result) {
            string retVal = this.EndValidateExpression(result);
            return new object[] {
                    retVal};
        }
        
        /// <summary>
        /// Raises ValidateExpressionCompleted when subscribed; a failure in the call shows up in
        /// Error.
        /// </summary>
        private void OnValidateExpressionCompleted(object state) {
            if ((this.ValidateExpressionCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.ValidateExpressionCompleted(this, new ValidateExpressionCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <summary>
        /// Starts ValidateExpression with no user state.
        /// </summary>
        public void ValidateExpressionAsync(string expression) {
            this.ValidateExpressionAsync(expression, null);
        }
        
        /// <summary>
        /// Creates and caches the three delegates on first use, then starts the call.
        /// </summary>
        public void ValidateExpressionAsync(string expression, object userState) {
            if ((this.onBeginValidateExpressionDelegate == null)) {
                this.onBeginValidateExpressionDelegate = new BeginOperationDelegate(this.OnBeginValidateExpression);
            }
            if ((this.onEndValidateExpressionDelegate == null)) {
                this.onEndValidateExpressionDelegate = new EndOperationDelegate(this.OnEndValidateExpression);
            }
            if ((this.onValidateExpressionCompletedDelegate == null)) {
                this.onValidateExpressionCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnValidateExpressionCompleted);
            }
            // Packs expression as the only array entry for OnBeginValidateExpression.
            base.InvokeAsync(this.onBeginValidateExpressionDelegate, new object[] {expression}, this.onEndValidateExpressionDelegate, this.onValidateExpressionCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Forwards the SaveStartRights request to the channel proxy.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult FrameworkInteropSoap.BeginSaveStartRights(SaveStartRightsRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginSaveStartRights(request, callback, asyncState);
        }
        
        /// <summary>
        /// Fills processName, inputData, startRights and QueryString into the request body by field
        /// name, then dispatches through the interface.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginSaveStartRights(string processName, string inputData, string startRights, string QueryString, System.AsyncCallback callback, object asyncState) {
            SaveStartRightsRequest inValue = new SaveStartRightsRequest();
            inValue.Body = new SaveStartRightsRequestBody();
            inValue.Body.processName = processName;
            inValue.Body.inputData = inputData;
            inValue.Body.startRights = startRights;
            inValue.Body.QueryString = QueryString;
            // The interface cast is needed because the request-taking overload is an explicit
            // interface member.
            return ((FrameworkInteropSoap)(this)).BeginSaveStartRights(inValue, callback, asyncState);
        }
        
        /// <summary>
        /// Completes the SaveStartRights channel call; the IAsyncResult must come from the matching
        /// Begin on this channel.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SaveStartRightsResponse FrameworkInteropSoap.EndSaveStartRights(System.IAsyncResult result) {
            return base.Channel.EndSaveStartRights(result);
        }
    }
}
