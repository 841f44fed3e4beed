/*
 * Wraps the SilverlightServiceSoap channel so callers can invoke each service operation with plain
 * arguments and get its result back through an event. For every operation, an Async method passes
 * three delegates to ClientBase.InvokeAsync. The first unpacks the argument array, builds the
 * request message and calls the explicit Begin method. The second calls End and takes the single
 * result value out of the reply body. The third raises the operation's Completed event with a
 * matching event-args object. ClientBase posts that last step to the synchronization context
 * captured when the Async method was called, so handlers run on the caller's context rather than
 * on the I/O thread. The client keeps no state of its own beyond the channel ClientBase builds
 * from the constructor's binding and address, and the event subscriptions.
 */
namespace SourceCode.WebDesigner.DesignerPlugin.General.Service
{
    /// <summary>
    /// The client of the SharePoint service's SOAP contract (SilverlightServiceSoap): each operation
    /// has an Async method that sends its request and raises its Completed event with the result.
    /// </summary>
    public partial class SilverlightServiceSoapClient : System.ServiceModel.ClientBase<SilverlightServiceSoap>, SilverlightServiceSoap
    {
        /// <summary>
        /// This is the only constructor. The binding and endpoint address go straight to
        /// ClientBase, which uses them to create Channel, so no endpoint configuration is read
        /// here.
        /// </summary>
        public SilverlightServiceSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        /// <summary>
        /// Raised once per getSharepointSiteListAsync call, carrying either the reply string or the
        /// error. A call made while nothing is subscribed still reaches the server, but its result
        /// is dropped.
        /// </summary>
        public event System.EventHandler<getSharepointSiteListCompletedEventArgs> getSharepointSiteListCompleted;

        /// <summary>
        /// Implemented explicitly, so it can only be reached through a SilverlightServiceSoap
        /// reference; that is why the Async method casts this. It forwards unchanged to the channel
        /// ClientBase created.
        /// </summary>
        System.IAsyncResult SilverlightServiceSoap.BegingetSharepointSiteList(getSharepointSiteListRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetSharepointSiteList(request, callback, asyncState);
        }

        /// <summary>
        /// Must be given the IAsyncResult from the matching Begin call. It returns the deserialized
        /// reply or throws the call's fault or transport error, which ClientBase then stores as the
        /// completion's Error.
        /// </summary>
        getSharepointSiteListResponse SilverlightServiceSoap.EndgetSharepointSiteList(System.IAsyncResult result)
        {
            return base.Channel.EndgetSharepointSiteList(result);
        }

        /// <summary>
        /// Returns at once; the result arrives only through getSharepointSiteListCompleted. The
        /// userState argument comes back as UserState, so callers can tell overlapping calls apart.
        /// </summary>
        public void getSharepointSiteListAsync(string inputData, string listType, object userState = null)
        {
            base.InvokeAsync(delegate (object[] inValues, System.AsyncCallback callback, object asyncState)
            {
                // Values are read from inValues by position, so the array passed after this
                // delegate must list inputData first and listType second. Swapping them would
                // silently send each value in the other field.
                string inputData = ((string)(inValues[0]));
                string listType = ((string)(inValues[1]));
                getSharepointSiteListRequest inValue = new getSharepointSiteListRequest();
                inValue.Body = new getSharepointSiteListRequestBody();
                inValue.Body.inputData = inputData;
                inValue.Body.listType = listType;
                // The cast reaches the explicitly implemented Begin method. The callback and
                // asyncState come from ClientBase and must be passed through unchanged so it can
                // finish the call and run the end delegate.
                return ((SilverlightServiceSoap)(this)).BegingetSharepointSiteList(inValue, callback, asyncState);
            }, new object[] { inputData, listType }, delegate (System.IAsyncResult result)
            {
                // Wraps the reply's single string in a one-element array. That array becomes
                // Results and is read back by the event args as results[0].
                return new object[] { ((SilverlightServiceSoap)(this)).EndgetSharepointSiteList(result).Body.getSharepointSiteListResult };
            }, delegate (object state)
            {
                // ClientBase passes an InvokeAsyncCompletedEventArgs as the state, carrying the
                // results array, any exception thrown by End, the cancel flag and the caller's
                // userState.
                InvokeAsyncCompletedEventArgs e = (InvokeAsyncCompletedEventArgs)state;
                // Skips raising when nobody has subscribed, because invoking a null event delegate
                // would throw.
                if (this.getSharepointSiteListCompleted != null)
                    this.getSharepointSiteListCompleted(this, new getSharepointSiteListCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }, userState);
        }

        /// <summary>
        /// Receives the getSharepointList reply; reading its Result throws the stored error instead
        /// of returning when the call failed.
        /// </summary>
        public event System.EventHandler<getSharepointListCompletedEventArgs> getSharepointListCompleted;

        /// <summary>
        /// Forwards to the channel; the getSharepointListRequest it receives is built only by
        /// getSharepointListAsync below.
        /// </summary>
        System.IAsyncResult SilverlightServiceSoap.BegingetSharepointList(getSharepointListRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetSharepointList(request, callback, asyncState);
        }

        getSharepointListResponse SilverlightServiceSoap.EndgetSharepointList(System.IAsyncResult result)
        {
            return base.Channel.EndgetSharepointList(result);
        }

        /// <summary>
        /// A one-argument form of the same pattern: inputData is boxed into a one-element array and
        /// read back as inValues[0].
        /// </summary>
        public void getSharepointListAsync(string inputData, object userState = null)
        {
            base.InvokeAsync(delegate (object[] inValues, System.AsyncCallback callback, object asyncState)
            {
                string inputData = ((string)(inValues[0]));
                getSharepointListRequest inValue = new getSharepointListRequest();
                inValue.Body = new getSharepointListRequestBody();
                // Because inputData is marked EmitDefaultValue false, passing null leaves the
                // element out of the request instead of sending it empty.
                inValue.Body.inputData = inputData;
                return ((SilverlightServiceSoap)(this)).BegingetSharepointList(inValue, callback, asyncState);
            }, new object[] { inputData }, delegate (System.IAsyncResult result)
            {
                // Only getSharepointListResult is kept from the response message; the rest of it
                // is discarded here.
                return new object[] { ((SilverlightServiceSoap)(this)).EndgetSharepointList(result).Body.getSharepointListResult };
            }, delegate (object state)
            {
                InvokeAsyncCompletedEventArgs e = (InvokeAsyncCompletedEventArgs)state;
                // Handlers run after End has finished, so e.Error already holds any failure from
                // the server or the channel.
                if (this.getSharepointListCompleted != null)
                    this.getSharepointListCompleted(this, new getSharepointListCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }, userState);
        }

        /// <summary>
        /// Completion event for getSharepointContentTypeAsync; it fires once per call whether the
        /// call succeeded, failed or was cancelled.
        /// </summary>
        public event System.EventHandler<getSharepointContentTypeCompletedEventArgs> getSharepointContentTypeCompleted;

        /// <summary>
        /// Thin forward to the channel, reachable only through the interface cast used below.
        /// </summary>
        System.IAsyncResult SilverlightServiceSoap.BegingetSharepointContentType(getSharepointContentTypeRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetSharepointContentType(request, callback, asyncState);
        }

        /// <summary>
        /// Yields the response whose Body holds getSharepointContentTypeResult, or throws the
        /// call's error.
        /// </summary>
        getSharepointContentTypeResponse SilverlightServiceSoap.EndgetSharepointContentType(System.IAsyncResult result)
        {
            return base.Channel.EndgetSharepointContentType(result);
        }

        /// <summary>
        /// Sends listUrl and list, in that order, as the request body; the result string is
        /// delivered to getSharepointContentTypeCompleted.
        /// </summary>
        public void getSharepointContentTypeAsync(string listUrl, string list, object userState = null)
        {
            base.InvokeAsync(delegate (object[] inValues, System.AsyncCallback callback, object asyncState)
            {
                // Index 0 is listUrl and index 1 is list, matching the order of the array built
                // after this delegate.
                string listUrl = ((string)(inValues[0]));
                string list = ((string)(inValues[1]));
                getSharepointContentTypeRequest inValue = new getSharepointContentTypeRequest();
                inValue.Body = new getSharepointContentTypeRequestBody();
                inValue.Body.listUrl = listUrl;
                inValue.Body.list = list;
                return ((SilverlightServiceSoap)(this)).BegingetSharepointContentType(inValue, callback, asyncState);
            }, new object[] { listUrl, list }, delegate (System.IAsyncResult result)
            {
                // Only the result string is passed on; it is not parsed or checked here.
                return new object[] { ((SilverlightServiceSoap)(this)).EndgetSharepointContentType(result).Body.getSharepointContentTypeResult };
            }, delegate (object state)
            {
                InvokeAsyncCompletedEventArgs e = (InvokeAsyncCompletedEventArgs)state;
                // The event args reuse e.Results as is, so Result later reads the string stored at
                // index 0.
                if (this.getSharepointContentTypeCompleted != null)
                    this.getSharepointContentTypeCompleted(this, new getSharepointContentTypeCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }, userState);
        }

        /// <summary>
        /// Reports the outcome of getSharepointContentTypeFieldsAsync; check Error and Cancelled
        /// before reading Result, which throws in either case.
        /// </summary>
        public event System.EventHandler<getSharepointContentTypeFieldsCompletedEventArgs> getSharepointContentTypeFieldsCompleted;

        /// <summary>
        /// Passes the request built by the Async method straight to the channel.
        /// </summary>
        System.IAsyncResult SilverlightServiceSoap.BegingetSharepointContentTypeFields(getSharepointContentTypeFieldsRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetSharepointContentTypeFields(request, callback, asyncState);
        }

        /// <summary>
        /// Returns the response message, whose unwrapped body is the
        /// getSharepointContentTypeFieldsResponse element.
        /// </summary>
        getSharepointContentTypeFieldsResponse SilverlightServiceSoap.EndgetSharepointContentTypeFields(System.IAsyncResult result)
        {
            return base.Channel.EndgetSharepointContentTypeFields(result);
        }

        /// <summary>
        /// Takes the same three arguments as getFieldsForReferenceEventAsync but calls a different
        /// operation. Each result goes only to its own Completed event.
        /// </summary>
        public void getSharepointContentTypeFieldsAsync(string listUrl, string list, string contentType, object userState = null)
        {
            base.InvokeAsync(delegate (object[] inValues, System.AsyncCallback callback, object asyncState)
            {
                // Three positional reads: listUrl, list, contentType. Each must match its slot in
                // the array passed after this delegate.
                string listUrl = ((string)(inValues[0]));
                string list = ((string)(inValues[1]));
                string contentType = ((string)(inValues[2]));
                getSharepointContentTypeFieldsRequest inValue = new getSharepointContentTypeFieldsRequest();
                inValue.Body = new getSharepointContentTypeFieldsRequestBody();
                inValue.Body.listUrl = listUrl;
                inValue.Body.list = list;
                // Set last, and serialized last because of its Order of 2. A null contentType is
                // left out of the XML.
                inValue.Body.contentType = contentType;
                return ((SilverlightServiceSoap)(this)).BegingetSharepointContentTypeFields(inValue, callback, asyncState);
            }, new object[] { listUrl, list, contentType }, delegate (System.IAsyncResult result)
            {
                // Reads the single result field from the unwrapped response body.
                return new object[] { ((SilverlightServiceSoap)(this)).EndgetSharepointContentTypeFields(result).Body.getSharepointContentTypeFieldsResult };
            }, delegate (object state)
            {
                InvokeAsyncCompletedEventArgs e = (InvokeAsyncCompletedEventArgs)state;
                // Raises the event on the context ClientBase captured when
                // getSharepointContentTypeFieldsAsync was called.
                if (this.getSharepointContentTypeFieldsCompleted != null)
                    this.getSharepointContentTypeFieldsCompleted(this, new getSharepointContentTypeFieldsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }, userState);
        }

        /// <summary>
        /// Completion event for getFieldsForReferenceEventAsync; it is separate from
        /// getSharepointContentTypeFieldsCompleted even though the arguments are the same.
        /// </summary>
        public event System.EventHandler<getFieldsForReferenceEventCompletedEventArgs> getFieldsForReferenceEventCompleted;

        /// <summary>
        /// Channel forward for the getFieldsForReferenceEvent operation.
        /// </summary>
        System.IAsyncResult SilverlightServiceSoap.BegingetFieldsForReferenceEvent(getFieldsForReferenceEventRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetFieldsForReferenceEvent(request, callback, asyncState);
        }

        /// <summary>
        /// Completes the call started by the matching Begin method and returns its response or
        /// throws.
        /// </summary>
        getFieldsForReferenceEventResponse SilverlightServiceSoap.EndgetFieldsForReferenceEvent(System.IAsyncResult result)
        {
            return base.Channel.EndgetFieldsForReferenceEvent(result);
        }

        /// <summary>
        /// The argument order is listUrl, list, contentType; the request body is filled field by
        /// field from those values.
        /// </summary>
        public void getFieldsForReferenceEventAsync(string listUrl, string list, string contentType, object userState = null)
        {
            base.InvokeAsync(delegate (object[] inValues, System.AsyncCallback callback, object asyncState)
            {
                // Values come from inValues rather than the method's parameters, so the array
                // order below decides which field gets which value.
                string listUrl = ((string)(inValues[0]));
                string list = ((string)(inValues[1]));
                string contentType = ((string)(inValues[2]));
                getFieldsForReferenceEventRequest inValue = new getFieldsForReferenceEventRequest();
                inValue.Body = new getFieldsForReferenceEventRequestBody();
                inValue.Body.listUrl = listUrl;
                inValue.Body.list = list;
                inValue.Body.contentType = contentType;
                return ((SilverlightServiceSoap)(this)).BegingetFieldsForReferenceEvent(inValue, callback, asyncState);
            }, new object[] { listUrl, list, contentType }, delegate (System.IAsyncResult result)
            {
                // Keeps only getFieldsForReferenceEventResult for the event args.
                return new object[] { ((SilverlightServiceSoap)(this)).EndgetFieldsForReferenceEvent(result).Body.getFieldsForReferenceEventResult };
            }, delegate (object state)
            {
                InvokeAsyncCompletedEventArgs e = (InvokeAsyncCompletedEventArgs)state;
                // Without a subscriber the finished call's result is discarded.
                if (this.getFieldsForReferenceEventCompleted != null)
                    this.getFieldsForReferenceEventCompleted(this, new getFieldsForReferenceEventCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }, userState);
        }

        /// <summary>
        /// Fires with the getSharepointSites reply string once the call ends.
        /// </summary>
        public event System.EventHandler<getSharepointSitesCompletedEventArgs> getSharepointSitesCompleted;

        /// <summary>
        /// Sends the one-field request straight to the channel.
        /// </summary>
        System.IAsyncResult SilverlightServiceSoap.BegingetSharepointSites(getSharepointSitesRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetSharepointSites(request, callback, asyncState);
        }

        /// <summary>
        /// Returns the response whose body carries getSharepointSitesResult.
        /// </summary>
        getSharepointSitesResponse SilverlightServiceSoap.EndgetSharepointSites(System.IAsyncResult result)
        {
            return base.Channel.EndgetSharepointSites(result);
        }

        /// <summary>
        /// Same single siteUrl argument as the libraries, lists, IPC processes and template calls,
        /// but the result goes only to getSharepointSitesCompleted.
        /// </summary>
        public void getSharepointSitesAsync(string siteUrl, object userState = null)
        {
            base.InvokeAsync(delegate (object[] inValues, System.AsyncCallback callback, object asyncState)
            {
                // The only value in inValues; it becomes the siteUrl element, which is omitted
                // when null.
                string siteUrl = ((string)(inValues[0]));
                getSharepointSitesRequest inValue = new getSharepointSitesRequest();
                inValue.Body = new getSharepointSitesRequestBody();
                inValue.Body.siteUrl = siteUrl;
                return ((SilverlightServiceSoap)(this)).BegingetSharepointSites(inValue, callback, asyncState);
            }, new object[] { siteUrl }, delegate (System.IAsyncResult result)
            {
                // Takes the one reply string and puts it in a one-element array.
                return new object[] { ((SilverlightServiceSoap)(this)).EndgetSharepointSites(result).Body.getSharepointSitesResult };
            }, delegate (object state)
            {
                InvokeAsyncCompletedEventArgs e = (InvokeAsyncCompletedEventArgs)state;
                // The handler receives this client as sender and the caller's userState in the
                // event args.
                if (this.getSharepointSitesCompleted != null)
                    this.getSharepointSitesCompleted(this, new getSharepointSitesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }, userState);
        }

        /// <summary>
        /// Completion event for getSharepointLibrariesPerSitesAsync.
        /// </summary>
        public event System.EventHandler<getSharepointLibrariesPerSitesCompletedEventArgs> getSharepointLibrariesPerSitesCompleted;

        /// <summary>
        /// Forwards the request to the channel's Begin method.
        /// </summary>
        System.IAsyncResult SilverlightServiceSoap.BegingetSharepointLibrariesPerSites(getSharepointLibrariesPerSitesRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetSharepointLibrariesPerSites(request, callback, asyncState);
        }

        /// <summary>
        /// Ends the call and returns the unwrapped response, or throws the call's error.
        /// </summary>
        getSharepointLibrariesPerSitesResponse SilverlightServiceSoap.EndgetSharepointLibrariesPerSites(System.IAsyncResult result)
        {
            return base.Channel.EndgetSharepointLibrariesPerSites(result);
        }

        /// <summary>
        /// Takes one siteUrl, like getSharepointLibrariesPerSitesExcludingDocSetsAsync, but sends
        /// it in a lowercase siteUrl element rather than SiteUrl.
        /// </summary>
        public void getSharepointLibrariesPerSitesAsync(string siteUrl, object userState = null)
        {
            base.InvokeAsync(delegate (object[] inValues, System.AsyncCallback callback, object asyncState)
            {
                // Unpacks the single argument placed in the array passed after this delegate.
                string siteUrl = ((string)(inValues[0]));
                getSharepointLibrariesPerSitesRequest inValue = new getSharepointLibrariesPerSitesRequest();
                inValue.Body = new getSharepointLibrariesPerSitesRequestBody();
                inValue.Body.siteUrl = siteUrl;
                return ((SilverlightServiceSoap)(this)).BegingetSharepointLibrariesPerSites(inValue, callback, asyncState);
            }, new object[] { siteUrl }, delegate (System.IAsyncResult result)
            {
                // Passes on getSharepointLibrariesPerSitesResult unparsed.
                return new object[] { ((SilverlightServiceSoap)(this)).EndgetSharepointLibrariesPerSites(result).Body.getSharepointLibrariesPerSitesResult };
            }, delegate (object state)
            {
                InvokeAsyncCompletedEventArgs e = (InvokeAsyncCompletedEventArgs)state;
                // If the call failed, the event still fires, with Error set and Result throwing.
                if (this.getSharepointLibrariesPerSitesCompleted != null)
                    this.getSharepointLibrariesPerSitesCompleted(this, new getSharepointLibrariesPerSitesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }, userState);
        }

        /// <summary>
        /// Carries the outcome of getSharepointListsPerSitesAsync.
        /// </summary>
        public event System.EventHandler<getSharepointListsPerSitesCompletedEventArgs> getSharepointListsPerSitesCompleted;

        /// <summary>
        /// Forward of the request to the channel.
        /// </summary>
        System.IAsyncResult SilverlightServiceSoap.BegingetSharepointListsPerSites(getSharepointListsPerSitesRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetSharepointListsPerSites(request, callback, asyncState);
        }

        /// <summary>
        /// Returns the response for the call whose IAsyncResult is given.
        /// </summary>
        getSharepointListsPerSitesResponse SilverlightServiceSoap.EndgetSharepointListsPerSites(System.IAsyncResult result)
        {
            return base.Channel.EndgetSharepointListsPerSites(result);
        }

        /// <summary>
        /// One-argument call; the site address is the only value sent.
        /// </summary>
        public void getSharepointListsPerSitesAsync(string siteUrl, object userState = null)
        {
            base.InvokeAsync(delegate (object[] inValues, System.AsyncCallback callback, object asyncState)
            {
                // Read from index 0, the only slot in the argument array.
                string siteUrl = ((string)(inValues[0]));
                getSharepointListsPerSitesRequest inValue = new getSharepointListsPerSitesRequest();
                inValue.Body = new getSharepointListsPerSitesRequestBody();
                inValue.Body.siteUrl = siteUrl;
                return ((SilverlightServiceSoap)(this)).BegingetSharepointListsPerSites(inValue, callback, asyncState);
            }, new object[] { siteUrl }, delegate (System.IAsyncResult result)
            {
                // The one reply string becomes results[0] for
                // getSharepointListsPerSitesCompletedEventArgs.
                return new object[] { ((SilverlightServiceSoap)(this)).EndgetSharepointListsPerSites(result).Body.getSharepointListsPerSitesResult };
            }, delegate (object state)
            {
                InvokeAsyncCompletedEventArgs e = (InvokeAsyncCompletedEventArgs)state;
                // Nothing is raised when the event has no handlers.
                if (this.getSharepointListsPerSitesCompleted != null)
                    this.getSharepointListsPerSitesCompleted(this, new getSharepointListsPerSitesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }, userState);
        }

        /// <summary>
        /// Completion event for getSharepointContentTypeInListAsync.
        /// </summary>
        public event System.EventHandler<getSharepointContentTypeInListCompletedEventArgs> getSharepointContentTypeInListCompleted;

        /// <summary>
        /// Channel forward for getSharepointContentTypeInList.
        /// </summary>
        System.IAsyncResult SilverlightServiceSoap.BegingetSharepointContentTypeInList(getSharepointContentTypeInListRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetSharepointContentTypeInList(request, callback, asyncState);
        }

        /// <summary>
        /// Ends the call and returns the response message.
        /// </summary>
        getSharepointContentTypeInListResponse SilverlightServiceSoap.EndgetSharepointContentTypeInList(System.IAsyncResult result)
        {
            return base.Channel.EndgetSharepointContentTypeInList(result);
        }

        /// <summary>
        /// The parameter names start with a capital letter, like the body fields they fill, which
        /// are sent as SiteUrl and ListId elements.
        /// </summary>
        public void getSharepointContentTypeInListAsync(string SiteUrl, string ListId, object userState = null)
        {
            base.InvokeAsync(delegate (object[] inValues, System.AsyncCallback callback, object asyncState)
            {
                // SiteUrl is at index 0 and ListId at index 1 of inValues.
                string SiteUrl = ((string)(inValues[0]));
                string ListId = ((string)(inValues[1]));
                getSharepointContentTypeInListRequest inValue = new getSharepointContentTypeInListRequest();
                inValue.Body = new getSharepointContentTypeInListRequestBody();
                inValue.Body.SiteUrl = SiteUrl;
                inValue.Body.ListId = ListId;
                return ((SilverlightServiceSoap)(this)).BegingetSharepointContentTypeInList(inValue, callback, asyncState);
            }, new object[] { SiteUrl, ListId }, delegate (System.IAsyncResult result)
            {
                // Only getSharepointContentTypeInListResult is kept.
                return new object[] { ((SilverlightServiceSoap)(this)).EndgetSharepointContentTypeInList(result).Body.getSharepointContentTypeInListResult };
            }, delegate (object state)
            {
                InvokeAsyncCompletedEventArgs e = (InvokeAsyncCompletedEventArgs)state;
                // The handler gets the results array together with the error, cancel flag and user
                // state from the same completion.
                if (this.getSharepointContentTypeInListCompleted != null)
                    this.getSharepointContentTypeInListCompleted(this, new getSharepointContentTypeInListCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }, userState);
        }

        /// <summary>
        /// Reports getSharepointContentTypeFieldsInListAsync results.
        /// </summary>
        public event System.EventHandler<getSharepointContentTypeFieldsInListCompletedEventArgs> getSharepointContentTypeFieldsInListCompleted;

        /// <summary>
        /// Forwards the request to the channel.
        /// </summary>
        System.IAsyncResult SilverlightServiceSoap.BegingetSharepointContentTypeFieldsInList(getSharepointContentTypeFieldsInListRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetSharepointContentTypeFieldsInList(request, callback, asyncState);
        }

        /// <summary>
        /// Finishes the call and returns the response, or throws its error.
        /// </summary>
        getSharepointContentTypeFieldsInListResponse SilverlightServiceSoap.EndgetSharepointContentTypeFieldsInList(System.IAsyncResult result)
        {
            return base.Channel.EndgetSharepointContentTypeFieldsInList(result);
        }

        /// <summary>
        /// Three string arguments sent in the order siteUrl, listId, contentType; each one that is
        /// null is left out of the request.
        /// </summary>
        public void getSharepointContentTypeFieldsInListAsync(string siteUrl, string listId, string contentType, object userState = null)
        {
            base.InvokeAsync(delegate (object[] inValues, System.AsyncCallback callback, object asyncState)
            {
                // The three positional reads must stay in step with the array passed after this
                // delegate.
                string siteUrl = ((string)(inValues[0]));
                string listId = ((string)(inValues[1]));
                string contentType = ((string)(inValues[2]));
                getSharepointContentTypeFieldsInListRequest inValue = new getSharepointContentTypeFieldsInListRequest();
                inValue.Body = new getSharepointContentTypeFieldsInListRequestBody();
                inValue.Body.siteUrl = siteUrl;
                inValue.Body.listId = listId;
                inValue.Body.contentType = contentType;
                return ((SilverlightServiceSoap)(this)).BegingetSharepointContentTypeFieldsInList(inValue, callback, asyncState);
            }, new object[] { siteUrl, listId, contentType }, delegate (System.IAsyncResult result)
            {
                // The reply string is the only value passed to the event args.
                return new object[] { ((SilverlightServiceSoap)(this)).EndgetSharepointContentTypeFieldsInList(result).Body.getSharepointContentTypeFieldsInListResult };
            }, delegate (object state)
            {
                InvokeAsyncCompletedEventArgs e = (InvokeAsyncCompletedEventArgs)state;
                // Raised on the context captured when the Async method was called.
                if (this.getSharepointContentTypeFieldsInListCompleted != null)
                    this.getSharepointContentTypeFieldsInListCompleted(this, new getSharepointContentTypeFieldsInListCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }, userState);
        }

        /// <summary>
        /// Completion event for getDocumentMetaDataAsync.
        /// </summary>
        public event System.EventHandler<getDocumentMetaDataCompletedEventArgs> getDocumentMetaDataCompleted;

        /// <summary>
        /// Forward to the channel for getDocumentMetaData.
        /// </summary>
        System.IAsyncResult SilverlightServiceSoap.BegingetDocumentMetaData(getDocumentMetaDataRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetDocumentMetaData(request, callback, asyncState);
        }

        /// <summary>
        /// Returns the response of the matching Begin call.
        /// </summary>
        getDocumentMetaDataResponse SilverlightServiceSoap.EndgetDocumentMetaData(System.IAsyncResult result)
        {
            return base.Channel.EndgetDocumentMetaData(result);
        }

        /// <summary>
        /// Sends siteUrl and listName, in that order, and reports the result through
        /// getDocumentMetaDataCompleted.
        /// </summary>
        public void getDocumentMetaDataAsync(string siteUrl, string listName, object userState = null)
        {
            base.InvokeAsync(delegate (object[] inValues, System.AsyncCallback callback, object asyncState)
            {
                // Indices 0 and 1 hold siteUrl and listName respectively.
                string siteUrl = ((string)(inValues[0]));
                string listName = ((string)(inValues[1]));
                getDocumentMetaDataRequest inValue = new getDocumentMetaDataRequest();
                inValue.Body = new getDocumentMetaDataRequestBody();
                inValue.Body.siteUrl = siteUrl;
                inValue.Body.listName = listName;
                return ((SilverlightServiceSoap)(this)).BegingetDocumentMetaData(inValue, callback, asyncState);
            }, new object[] { siteUrl, listName }, delegate (System.IAsyncResult result)
            {
                // Extracts getDocumentMetaDataResult from the reply body.
                return new object[] { ((SilverlightServiceSoap)(this)).EndgetDocumentMetaData(result).Body.getDocumentMetaDataResult };
            }, delegate (object state)
            {
                InvokeAsyncCompletedEventArgs e = (InvokeAsyncCompletedEventArgs)state;
                // Skipped when there are no subscribers.
                if (this.getDocumentMetaDataCompleted != null)
                    this.getDocumentMetaDataCompleted(this, new getDocumentMetaDataCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }, userState);
        }

        /// <summary>
        /// Completion event for getSharePointRecordHoldsAsync; note the capital P in SharePoint in
        /// this operation's name.
        /// </summary>
        public event System.EventHandler<getSharePointRecordHoldsCompletedEventArgs> getSharePointRecordHoldsCompleted;

        /// <summary>
        /// Forward to the channel for getSharePointRecordHolds.
        /// </summary>
        System.IAsyncResult SilverlightServiceSoap.BegingetSharePointRecordHolds(getSharePointRecordHoldsRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetSharePointRecordHolds(request, callback, asyncState);
        }

        /// <summary>
        /// Ends the call and returns its response.
        /// </summary>
        getSharePointRecordHoldsResponse SilverlightServiceSoap.EndgetSharePointRecordHolds(System.IAsyncResult result)
        {
            return base.Channel.EndgetSharePointRecordHolds(result);
        }

        /// <summary>
        /// Takes a single recordCenterUrl rather than a siteUrl; it is the only field of the
        /// request body.
        /// </summary>
        public void getSharePointRecordHoldsAsync(string recordCenterUrl, object userState = null)
        {
            base.InvokeAsync(delegate (object[] inValues, System.AsyncCallback callback, object asyncState)
            {
                // Read back from the one-element argument array.
                string recordCenterUrl = ((string)(inValues[0]));
                getSharePointRecordHoldsRequest inValue = new getSharePointRecordHoldsRequest();
                inValue.Body = new getSharePointRecordHoldsRequestBody();
                inValue.Body.recordCenterUrl = recordCenterUrl;
                return ((SilverlightServiceSoap)(this)).BegingetSharePointRecordHolds(inValue, callback, asyncState);
            }, new object[] { recordCenterUrl }, delegate (System.IAsyncResult result)
            {
                // Passes on getSharePointRecordHoldsResult unchanged.
                return new object[] { ((SilverlightServiceSoap)(this)).EndgetSharePointRecordHolds(result).Body.getSharePointRecordHoldsResult };
            }, delegate (object state)
            {
                InvokeAsyncCompletedEventArgs e = (InvokeAsyncCompletedEventArgs)state;
                // The event args get the results, error, cancel flag and user state unchanged.
                if (this.getSharePointRecordHoldsCompleted != null)
                    this.getSharePointRecordHoldsCompleted(this, new getSharePointRecordHoldsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }, userState);
        }

        /// <summary>
        /// Completion event for getIPCProcessesAsync.
        /// </summary>
        public event System.EventHandler<getIPCProcessesCompletedEventArgs> getIPCProcessesCompleted;

        /// <summary>
        /// Channel forward for getIPCProcesses.
        /// </summary>
        System.IAsyncResult SilverlightServiceSoap.BegingetIPCProcesses(getIPCProcessesRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetIPCProcesses(request, callback, asyncState);
        }

        /// <summary>
        /// Returns the response or throws the call's error.
        /// </summary>
        getIPCProcessesResponse SilverlightServiceSoap.EndgetIPCProcesses(System.IAsyncResult result)
        {
            return base.Channel.EndgetIPCProcesses(result);
        }

        /// <summary>
        /// Single-argument call keyed by siteUrl.
        /// </summary>
        public void getIPCProcessesAsync(string siteUrl, object userState = null)
        {
            base.InvokeAsync(delegate (object[] inValues, System.AsyncCallback callback, object asyncState)
            {
                // Index 0 is the only value.
                string siteUrl = ((string)(inValues[0]));
                getIPCProcessesRequest inValue = new getIPCProcessesRequest();
                inValue.Body = new getIPCProcessesRequestBody();
                inValue.Body.siteUrl = siteUrl;
                return ((SilverlightServiceSoap)(this)).BegingetIPCProcesses(inValue, callback, asyncState);
            }, new object[] { siteUrl }, delegate (System.IAsyncResult result)
            {
                // Keeps only getIPCProcessesResult.
                return new object[] { ((SilverlightServiceSoap)(this)).EndgetIPCProcesses(result).Body.getIPCProcessesResult };
            }, delegate (object state)
            {
                InvokeAsyncCompletedEventArgs e = (InvokeAsyncCompletedEventArgs)state;
                // Not raised when there are no handlers.
                if (this.getIPCProcessesCompleted != null)
                    this.getIPCProcessesCompleted(this, new getIPCProcessesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }, userState);
        }

        /// <summary>
        /// Completion event for getIPCProcessFieldsAsync.
        /// </summary>
        public event System.EventHandler<getIPCProcessFieldsCompletedEventArgs> getIPCProcessFieldsCompleted;

        /// <summary>
        /// Forward to the channel for getIPCProcessFields.
        /// </summary>
        System.IAsyncResult SilverlightServiceSoap.BegingetIPCProcessFields(getIPCProcessFieldsRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetIPCProcessFields(request, callback, asyncState);
        }

        /// <summary>
        /// Ends the call and returns its response.
        /// </summary>
        getIPCProcessFieldsResponse SilverlightServiceSoap.EndgetIPCProcessFields(System.IAsyncResult result)
        {
            return base.Channel.EndgetIPCProcessFields(result);
        }

        /// <summary>
        /// processSetId is an int and is boxed into the object array. For example, 7 is stored as a
        /// boxed int and unboxed back to 7 below.
        /// </summary>
        public void getIPCProcessFieldsAsync(int processSetId, string siteUrl, object userState = null)
        {
            base.InvokeAsync(delegate (object[] inValues, System.AsyncCallback callback, object asyncState)
            {
                // Unboxing with (int) needs the boxed value to be exactly an int, which holds
                // because the array is built from the int parameter. Putting another numeric type
                // at index 0 would throw.
                int processSetId = ((int)(inValues[0]));
                string siteUrl = ((string)(inValues[1]));
                getIPCProcessFieldsRequest inValue = new getIPCProcessFieldsRequest();
                inValue.Body = new getIPCProcessFieldsRequestBody();
                inValue.Body.processSetId = processSetId;
                inValue.Body.siteUrl = siteUrl;
                return ((SilverlightServiceSoap)(this)).BegingetIPCProcessFields(inValue, callback, asyncState);
            }, new object[] { processSetId, siteUrl }, delegate (System.IAsyncResult result)
            {
                // The result is a string, even though one of the inputs is numeric.
                return new object[] { ((SilverlightServiceSoap)(this)).EndgetIPCProcessFields(result).Body.getIPCProcessFieldsResult };
            }, delegate (object state)
            {
                InvokeAsyncCompletedEventArgs e = (InvokeAsyncCompletedEventArgs)state;
                // The handler reads the string through getIPCProcessFieldsCompletedEventArgs.
                if (this.getIPCProcessFieldsCompleted != null)
                    this.getIPCProcessFieldsCompleted(this, new getIPCProcessFieldsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }, userState);
        }

        /// <summary>
        /// Completion event for getListNameByIdAsync.
        /// </summary>
        public event System.EventHandler<getListNameByIdCompletedEventArgs> getListNameByIdCompleted;

        /// <summary>
        /// Forward to the channel for getListNameById.
        /// </summary>
        System.IAsyncResult SilverlightServiceSoap.BegingetListNameById(getListNameByIdRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetListNameById(request, callback, asyncState);
        }

        /// <summary>
        /// Returns the response for the given IAsyncResult.
        /// </summary>
        getListNameByIdResponse SilverlightServiceSoap.EndgetListNameById(System.IAsyncResult result)
        {
            return base.Channel.EndgetListNameById(result);
        }

        /// <summary>
        /// Sends siteUrl then listId; the reply is a string delivered through
        /// getListNameByIdCompleted.
        /// </summary>
        public void getListNameByIdAsync(string siteUrl, string listId, object userState = null)
        {
            base.InvokeAsync(delegate (object[] inValues, System.AsyncCallback callback, object asyncState)
            {
                // The positional reads match the order siteUrl, listId.
                string siteUrl = ((string)(inValues[0]));
                string listId = ((string)(inValues[1]));
                getListNameByIdRequest inValue = new getListNameByIdRequest();
                inValue.Body = new getListNameByIdRequestBody();
                inValue.Body.siteUrl = siteUrl;
                inValue.Body.listId = listId;
                return ((SilverlightServiceSoap)(this)).BegingetListNameById(inValue, callback, asyncState);
            }, new object[] { siteUrl, listId }, delegate (System.IAsyncResult result)
            {
                // Extracts getListNameByIdResult.
                return new object[] { ((SilverlightServiceSoap)(this)).EndgetListNameById(result).Body.getListNameByIdResult };
            }, delegate (object state)
            {
                InvokeAsyncCompletedEventArgs e = (InvokeAsyncCompletedEventArgs)state;
                // Nothing happens here when there are no subscribers.
                if (this.getListNameByIdCompleted != null)
                    this.getListNameByIdCompleted(this, new getListNameByIdCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }, userState);
        }

        /// <summary>
        /// Completion event for getInfoPathMappingFieldsAsync.
        /// </summary>
        public event System.EventHandler<getInfoPathMappingFieldsCompletedEventArgs> getInfoPathMappingFieldsCompleted;

        /// <summary>
        /// Channel forward for getInfoPathMappingFields.
        /// </summary>
        System.IAsyncResult SilverlightServiceSoap.BegingetInfoPathMappingFields(getInfoPathMappingFieldsRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetInfoPathMappingFields(request, callback, asyncState);
        }

        /// <summary>
        /// Ends the call and returns the response, or throws.
        /// </summary>
        getInfoPathMappingFieldsResponse SilverlightServiceSoap.EndgetInfoPathMappingFields(System.IAsyncResult result)
        {
            return base.Channel.EndgetInfoPathMappingFields(result);
        }

        /// <summary>
        /// Three strings sent in the order siteUrl, listId, formContentType;
        /// getInfoPathViewsAndFieldsAsync takes the same three but calls another operation.
        /// </summary>
        public void getInfoPathMappingFieldsAsync(string siteUrl, string listId, string formContentType, object userState = null)
        {
            base.InvokeAsync(delegate (object[] inValues, System.AsyncCallback callback, object asyncState)
            {
                // Index 0 is siteUrl, 1 is listId and 2 is formContentType.
                string siteUrl = ((string)(inValues[0]));
                string listId = ((string)(inValues[1]));
                string formContentType = ((string)(inValues[2]));
                getInfoPathMappingFieldsRequest inValue = new getInfoPathMappingFieldsRequest();
                inValue.Body = new getInfoPathMappingFieldsRequestBody();
                inValue.Body.siteUrl = siteUrl;
                inValue.Body.listId = listId;
                inValue.Body.formContentType = formContentType;
                return ((SilverlightServiceSoap)(this)).BegingetInfoPathMappingFields(inValue, callback, asyncState);
            }, new object[] { siteUrl, listId, formContentType }, delegate (System.IAsyncResult result)
            {
                // Only the result string goes on to the event args.
                return new object[] { ((SilverlightServiceSoap)(this)).EndgetInfoPathMappingFields(result).Body.getInfoPathMappingFieldsResult };
            }, delegate (object state)
            {
                InvokeAsyncCompletedEventArgs e = (InvokeAsyncCompletedEventArgs)state;
                // Raised on the context that was current when the call started.
                if (this.getInfoPathMappingFieldsCompleted != null)
                    this.getInfoPathMappingFieldsCompleted(this, new getInfoPathMappingFieldsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }, userState);
        }

        /// <summary>
        /// Completion event for getInfoPathMappingFieldsByLocationAsync.
        /// </summary>
        public event System.EventHandler<getInfoPathMappingFieldsByLocationCompletedEventArgs> getInfoPathMappingFieldsByLocationCompleted;

        /// <summary>
        /// Forward to the channel.
        /// </summary>
        System.IAsyncResult SilverlightServiceSoap.BegingetInfoPathMappingFieldsByLocation(getInfoPathMappingFieldsByLocationRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetInfoPathMappingFieldsByLocation(request, callback, asyncState);
        }

        /// <summary>
        /// Returns the response of the matching Begin call.
        /// </summary>
        getInfoPathMappingFieldsByLocationResponse SilverlightServiceSoap.EndgetInfoPathMappingFieldsByLocation(System.IAsyncResult result)
        {
            return base.Channel.EndgetInfoPathMappingFieldsByLocation(result);
        }

        /// <summary>
        /// Sends siteUrl and xsnLocation instead of a list id and content type.
        /// </summary>
        public void getInfoPathMappingFieldsByLocationAsync(string siteUrl, string xsnLocation, object userState = null)
        {
            base.InvokeAsync(delegate (object[] inValues, System.AsyncCallback callback, object asyncState)
            {
                // siteUrl is read from index 0 and xsnLocation from index 1.
                string siteUrl = ((string)(inValues[0]));
                string xsnLocation = ((string)(inValues[1]));
                getInfoPathMappingFieldsByLocationRequest inValue = new getInfoPathMappingFieldsByLocationRequest();
                inValue.Body = new getInfoPathMappingFieldsByLocationRequestBody();
                inValue.Body.siteUrl = siteUrl;
                inValue.Body.xsnLocation = xsnLocation;
                return ((SilverlightServiceSoap)(this)).BegingetInfoPathMappingFieldsByLocation(inValue, callback, asyncState);
            }, new object[] { siteUrl, xsnLocation }, delegate (System.IAsyncResult result)
            {
                // Keeps only getInfoPathMappingFieldsByLocationResult.
                return new object[] { ((SilverlightServiceSoap)(this)).EndgetInfoPathMappingFieldsByLocation(result).Body.getInfoPathMappingFieldsByLocationResult };
            }, delegate (object state)
            {
                InvokeAsyncCompletedEventArgs e = (InvokeAsyncCompletedEventArgs)state;
                // The handler receives error and cancel state alongside the result.
                if (this.getInfoPathMappingFieldsByLocationCompleted != null)
                    this.getInfoPathMappingFieldsByLocationCompleted(this, new getInfoPathMappingFieldsByLocationCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }, userState);
        }

        /// <summary>
        /// Completion event for getInfoPathViewsAndFieldsAsync.
        /// </summary>
        public event System.EventHandler<getInfoPathViewsAndFieldsCompletedEventArgs> getInfoPathViewsAndFieldsCompleted;

        /// <summary>
        /// Channel forward for getInfoPathViewsAndFields.
        /// </summary>
        System.IAsyncResult SilverlightServiceSoap.BegingetInfoPathViewsAndFields(getInfoPathViewsAndFieldsRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetInfoPathViewsAndFields(request, callback, asyncState);
        }

        /// <summary>
        /// Ends the call and returns the response.
        /// </summary>
        getInfoPathViewsAndFieldsResponse SilverlightServiceSoap.EndgetInfoPathViewsAndFields(System.IAsyncResult result)
        {
            return base.Channel.EndgetInfoPathViewsAndFields(result);
        }

        /// <summary>
        /// Same three arguments as getInfoPathMappingFieldsAsync; only the operation and the event
        /// that receives the result differ.
        /// </summary>
        public void getInfoPathViewsAndFieldsAsync(string siteUrl, string listId, string formContentType, object userState = null)
        {
            base.InvokeAsync(delegate (object[] inValues, System.AsyncCallback callback, object asyncState)
            {
                // The positional reads follow siteUrl, listId, formContentType.
                string siteUrl = ((string)(inValues[0]));
                string listId = ((string)(inValues[1]));
                string formContentType = ((string)(inValues[2]));
                getInfoPathViewsAndFieldsRequest inValue = new getInfoPathViewsAndFieldsRequest();
                inValue.Body = new getInfoPathViewsAndFieldsRequestBody();
                inValue.Body.siteUrl = siteUrl;
                inValue.Body.listId = listId;
                inValue.Body.formContentType = formContentType;
                return ((SilverlightServiceSoap)(this)).BegingetInfoPathViewsAndFields(inValue, callback, asyncState);
            }, new object[] { siteUrl, listId, formContentType }, delegate (System.IAsyncResult result)
            {
                // Passes on getInfoPathViewsAndFieldsResult unparsed.
                return new object[] { ((SilverlightServiceSoap)(this)).EndgetInfoPathViewsAndFields(result).Body.getInfoPathViewsAndFieldsResult };
            }, delegate (object state)
            {
                InvokeAsyncCompletedEventArgs e = (InvokeAsyncCompletedEventArgs)state;
                // Not raised when there are no handlers.
                if (this.getInfoPathViewsAndFieldsCompleted != null)
                    this.getInfoPathViewsAndFieldsCompleted(this, new getInfoPathViewsAndFieldsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }, userState);
        }

        /// <summary>
        /// Completion event for getInfoPathViewsAndFieldsFromLocationAsync.
        /// </summary>
        public event System.EventHandler<getInfoPathViewsAndFieldsFromLocationCompletedEventArgs> getInfoPathViewsAndFieldsFromLocationCompleted;

        /// <summary>
        /// Forward to the channel.
        /// </summary>
        System.IAsyncResult SilverlightServiceSoap.BegingetInfoPathViewsAndFieldsFromLocation(getInfoPathViewsAndFieldsFromLocationRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetInfoPathViewsAndFieldsFromLocation(request, callback, asyncState);
        }

        /// <summary>
        /// Returns the response or throws the call's error.
        /// </summary>
        getInfoPathViewsAndFieldsFromLocationResponse SilverlightServiceSoap.EndgetInfoPathViewsAndFieldsFromLocation(System.IAsyncResult result)
        {
            return base.Channel.EndgetInfoPathViewsAndFieldsFromLocation(result);
        }

        /// <summary>
        /// The first argument is rootSiteUrl, not siteUrl, and fills a field of that name; the
        /// second is xsnLocation.
        /// </summary>
        public void getInfoPathViewsAndFieldsFromLocationAsync(string rootSiteUrl, string xsnLocation, object userState = null)
        {
            base.InvokeAsync(delegate (object[] inValues, System.AsyncCallback callback, object asyncState)
            {
                // Reads rootSiteUrl and xsnLocation in array order.
                string rootSiteUrl = ((string)(inValues[0]));
                string xsnLocation = ((string)(inValues[1]));
                getInfoPathViewsAndFieldsFromLocationRequest inValue = new getInfoPathViewsAndFieldsFromLocationRequest();
                inValue.Body = new getInfoPathViewsAndFieldsFromLocationRequestBody();
                inValue.Body.rootSiteUrl = rootSiteUrl;
                inValue.Body.xsnLocation = xsnLocation;
                return ((SilverlightServiceSoap)(this)).BegingetInfoPathViewsAndFieldsFromLocation(inValue, callback, asyncState);
            }, new object[] { rootSiteUrl, xsnLocation }, delegate (System.IAsyncResult result)
            {
                // Extracts the single result string.
                return new object[] { ((SilverlightServiceSoap)(this)).EndgetInfoPathViewsAndFieldsFromLocation(result).Body.getInfoPathViewsAndFieldsFromLocationResult };
            }, delegate (object state)
            {
                InvokeAsyncCompletedEventArgs e = (InvokeAsyncCompletedEventArgs)state;
                // The event args receive the completion data unchanged.
                if (this.getInfoPathViewsAndFieldsFromLocationCompleted != null)
                    this.getInfoPathViewsAndFieldsFromLocationCompleted(this, new getInfoPathViewsAndFieldsFromLocationCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }, userState);
        }

        /// <summary>
        /// Completion event for getSPFieldDisplayNameByInternalNameAsync.
        /// </summary>
        public event System.EventHandler<getSPFieldDisplayNameByInternalNameCompletedEventArgs> getSPFieldDisplayNameByInternalNameCompleted;

        /// <summary>
        /// Channel forward for getSPFieldDisplayNameByInternalName.
        /// </summary>
        System.IAsyncResult SilverlightServiceSoap.BegingetSPFieldDisplayNameByInternalName(getSPFieldDisplayNameByInternalNameRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetSPFieldDisplayNameByInternalName(request, callback, asyncState);
        }

        /// <summary>
        /// Ends the call and returns its response.
        /// </summary>
        getSPFieldDisplayNameByInternalNameResponse SilverlightServiceSoap.EndgetSPFieldDisplayNameByInternalName(System.IAsyncResult result)
        {
            return base.Channel.EndgetSPFieldDisplayNameByInternalName(result);
        }

        /// <summary>
        /// Unlike most calls here, the first argument is internalName and siteUrl comes second,
        /// then listId, so callers must keep this order.
        /// </summary>
        public void getSPFieldDisplayNameByInternalNameAsync(string internalName, string siteUrl, string listId, object userState = null)
        {
            base.InvokeAsync(delegate (object[] inValues, System.AsyncCallback callback, object asyncState)
            {
                // Index 0 is internalName, 1 is siteUrl and 2 is listId, matching the array passed
                // after this delegate.
                string internalName = ((string)(inValues[0]));
                string siteUrl = ((string)(inValues[1]));
                string listId = ((string)(inValues[2]));
                getSPFieldDisplayNameByInternalNameRequest inValue = new getSPFieldDisplayNameByInternalNameRequest();
                inValue.Body = new getSPFieldDisplayNameByInternalNameRequestBody();
                inValue.Body.internalName = internalName;
                inValue.Body.siteUrl = siteUrl;
                inValue.Body.listId = listId;
                return ((SilverlightServiceSoap)(this)).BegingetSPFieldDisplayNameByInternalName(inValue, callback, asyncState);
            }, new object[] { internalName, siteUrl, listId }, delegate (System.IAsyncResult result)
            {
                // Keeps only getSPFieldDisplayNameByInternalNameResult.
                return new object[] { ((SilverlightServiceSoap)(this)).EndgetSPFieldDisplayNameByInternalName(result).Body.getSPFieldDisplayNameByInternalNameResult };
            }, delegate (object state)
            {
                InvokeAsyncCompletedEventArgs e = (InvokeAsyncCompletedEventArgs)state;
                // Without subscribers, the result is discarded.
                if (this.getSPFieldDisplayNameByInternalNameCompleted != null)
                    this.getSPFieldDisplayNameByInternalNameCompleted(this, new getSPFieldDisplayNameByInternalNameCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }, userState);
        }

        /// <summary>
        /// Completion event for getDocumentLibraryHtmlFilesAsync.
        /// </summary>
        public event System.EventHandler<getDocumentLibraryHtmlFilesCompletedEventArgs> getDocumentLibraryHtmlFilesCompleted;

        /// <summary>
        /// Forward to the channel.
        /// </summary>
        System.IAsyncResult SilverlightServiceSoap.BegingetDocumentLibraryHtmlFiles(getDocumentLibraryHtmlFilesRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetDocumentLibraryHtmlFiles(request, callback, asyncState);
        }

        /// <summary>
        /// Returns the response for the given IAsyncResult.
        /// </summary>
        getDocumentLibraryHtmlFilesResponse SilverlightServiceSoap.EndgetDocumentLibraryHtmlFiles(System.IAsyncResult result)
        {
            return base.Channel.EndgetDocumentLibraryHtmlFiles(result);
        }

        /// <summary>
        /// Sends siteUrl, libraryName and parentFolder, in that order.
        /// </summary>
        public void getDocumentLibraryHtmlFilesAsync(string siteUrl, string libraryName, string parentFolder, object userState = null)
        {
            base.InvokeAsync(delegate (object[] inValues, System.AsyncCallback callback, object asyncState)
            {
                // Three positional reads that match the argument array.
                string siteUrl = ((string)(inValues[0]));
                string libraryName = ((string)(inValues[1]));
                string parentFolder = ((string)(inValues[2]));
                getDocumentLibraryHtmlFilesRequest inValue = new getDocumentLibraryHtmlFilesRequest();
                inValue.Body = new getDocumentLibraryHtmlFilesRequestBody();
                inValue.Body.siteUrl = siteUrl;
                inValue.Body.libraryName = libraryName;
                inValue.Body.parentFolder = parentFolder;
                return ((SilverlightServiceSoap)(this)).BegingetDocumentLibraryHtmlFiles(inValue, callback, asyncState);
            }, new object[] { siteUrl, libraryName, parentFolder }, delegate (System.IAsyncResult result)
            {
                // Passes on getDocumentLibraryHtmlFilesResult.
                return new object[] { ((SilverlightServiceSoap)(this)).EndgetDocumentLibraryHtmlFiles(result).Body.getDocumentLibraryHtmlFilesResult };
            }, delegate (object state)
            {
                InvokeAsyncCompletedEventArgs e = (InvokeAsyncCompletedEventArgs)state;
                // Raised on the captured context when a handler is attached.
                if (this.getDocumentLibraryHtmlFilesCompleted != null)
                    this.getDocumentLibraryHtmlFilesCompleted(this, new getDocumentLibraryHtmlFilesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }, userState);
        }

        /// <summary>
        /// Completion event for getDocumentLibraryItemHTMLContentAsync.
        /// </summary>
        public event System.EventHandler<getDocumentLibraryItemHTMLContentCompletedEventArgs> getDocumentLibraryItemHTMLContentCompleted;

        /// <summary>
        /// Channel forward for getDocumentLibraryItemHTMLContent.
        /// </summary>
        System.IAsyncResult SilverlightServiceSoap.BegingetDocumentLibraryItemHTMLContent(getDocumentLibraryItemHTMLContentRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetDocumentLibraryItemHTMLContent(request, callback, asyncState);
        }

        /// <summary>
        /// Ends the call and returns the response.
        /// </summary>
        getDocumentLibraryItemHTMLContentResponse SilverlightServiceSoap.EndgetDocumentLibraryItemHTMLContent(System.IAsyncResult result)
        {
            return base.Channel.EndgetDocumentLibraryItemHTMLContent(result);
        }

        /// <summary>
        /// Takes only itemUrl, with no separate site argument.
        /// </summary>
        public void getDocumentLibraryItemHTMLContentAsync(string itemUrl, object userState = null)
        {
            base.InvokeAsync(delegate (object[] inValues, System.AsyncCallback callback, object asyncState)
            {
                // Read from the one-element argument array.
                string itemUrl = ((string)(inValues[0]));
                getDocumentLibraryItemHTMLContentRequest inValue = new getDocumentLibraryItemHTMLContentRequest();
                inValue.Body = new getDocumentLibraryItemHTMLContentRequestBody();
                inValue.Body.itemUrl = itemUrl;
                return ((SilverlightServiceSoap)(this)).BegingetDocumentLibraryItemHTMLContent(inValue, callback, asyncState);
            }, new object[] { itemUrl }, delegate (System.IAsyncResult result)
            {
                // The reply string is passed on unchanged.
                return new object[] { ((SilverlightServiceSoap)(this)).EndgetDocumentLibraryItemHTMLContent(result).Body.getDocumentLibraryItemHTMLContentResult };
            }, delegate (object state)
            {
                InvokeAsyncCompletedEventArgs e = (InvokeAsyncCompletedEventArgs)state;
                // Not raised when there are no handlers.
                if (this.getDocumentLibraryItemHTMLContentCompleted != null)
                    this.getDocumentLibraryItemHTMLContentCompleted(this, new getDocumentLibraryItemHTMLContentCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }, userState);
        }

        /// <summary>
        /// Completion event for getSharePointVersionAsync.
        /// </summary>
        public event System.EventHandler<getSharePointVersionCompletedEventArgs> getSharePointVersionCompleted;

        /// <summary>
        /// Forward to the channel.
        /// </summary>
        System.IAsyncResult SilverlightServiceSoap.BegingetSharePointVersion(getSharePointVersionRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetSharePointVersion(request, callback, asyncState);
        }

        /// <summary>
        /// Returns the response or throws.
        /// </summary>
        getSharePointVersionResponse SilverlightServiceSoap.EndgetSharePointVersion(System.IAsyncResult result)
        {
            return base.Channel.EndgetSharePointVersion(result);
        }

        /// <summary>
        /// Takes no arguments apart from userState.
        /// </summary>
        public void getSharePointVersionAsync(object userState = null)
        {
            base.InvokeAsync(delegate (object[] inValues, System.AsyncCallback callback, object asyncState)
            {
                // The body object is still created, with no fields set, so the request carries an
                // empty getSharePointVersion body element.
                getSharePointVersionRequest inValue = new getSharePointVersionRequest();
                inValue.Body = new getSharePointVersionRequestBody();
                return ((SilverlightServiceSoap)(this)).BegingetSharePointVersion(inValue, callback, asyncState);
            }, new object[] {  }, delegate (System.IAsyncResult result)
            {
                // Takes the one result string from the reply.
                return new object[] { ((SilverlightServiceSoap)(this)).EndgetSharePointVersion(result).Body.getSharePointVersionResult };
            }, delegate (object state)
            {
                InvokeAsyncCompletedEventArgs e = (InvokeAsyncCompletedEventArgs)state;
                // The handler still gets the caller's userState, even though no other values were
                // sent.
                if (this.getSharePointVersionCompleted != null)
                    this.getSharePointVersionCompleted(this, new getSharePointVersionCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }, userState);
        }

        /// <summary>
        /// Completion event for getSharepointContentTypesForDocSetsAsync.
        /// </summary>
        public event System.EventHandler<getSharepointContentTypesForDocSetsCompletedEventArgs> getSharepointContentTypesForDocSetsCompleted;

        /// <summary>
        /// Channel forward for getSharepointContentTypesForDocSets.
        /// </summary>
        System.IAsyncResult SilverlightServiceSoap.BegingetSharepointContentTypesForDocSets(getSharepointContentTypesForDocSetsRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetSharepointContentTypesForDocSets(request, callback, asyncState);
        }

        /// <summary>
        /// Ends the call and returns the response.
        /// </summary>
        getSharepointContentTypesForDocSetsResponse SilverlightServiceSoap.EndgetSharepointContentTypesForDocSets(System.IAsyncResult result)
        {
            return base.Channel.EndgetSharepointContentTypesForDocSets(result);
        }

        /// <summary>
        /// Sends SiteUrl and ListName, which are serialized as capitalized elements in that order;
        /// a null value leaves its element out.
        /// </summary>
        public void getSharepointContentTypesForDocSetsAsync(string SiteUrl, string ListName, object userState = null)
        {
            base.InvokeAsync(delegate (object[] inValues, System.AsyncCallback callback, object asyncState)
            {
                // SiteUrl is at index 0 and ListName at index 1.
                string SiteUrl = ((string)(inValues[0]));
                string ListName = ((string)(inValues[1]));
                getSharepointContentTypesForDocSetsRequest inValue = new getSharepointContentTypesForDocSetsRequest();
                inValue.Body = new getSharepointContentTypesForDocSetsRequestBody();
                inValue.Body.SiteUrl = SiteUrl;
                inValue.Body.ListName = ListName;
                return ((SilverlightServiceSoap)(this)).BegingetSharepointContentTypesForDocSets(inValue, callback, asyncState);
            }, new object[] { SiteUrl, ListName }, delegate (System.IAsyncResult result)
            {
                // Keeps only getSharepointContentTypesForDocSetsResult.
                return new object[] { ((SilverlightServiceSoap)(this)).EndgetSharepointContentTypesForDocSets(result).Body.getSharepointContentTypesForDocSetsResult };
            }, delegate (object state)
            {
                InvokeAsyncCompletedEventArgs e = (InvokeAsyncCompletedEventArgs)state;
                // The event args read this string as results[0].
                if (this.getSharepointContentTypesForDocSetsCompleted != null)
                    this.getSharepointContentTypesForDocSetsCompleted(this, new getSharepointContentTypesForDocSetsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }, userState);
        }

        /// <summary>
        /// Completion event for getSharepointLibrariesPerSitesExcludingDocSetsAsync.
        /// </summary>
        public event System.EventHandler<getSharepointLibrariesPerSitesExcludingDocSetsCompletedEventArgs> getSharepointLibrariesPerSitesExcludingDocSetsCompleted;

        /// <summary>
        /// Forward to the channel.
        /// </summary>
        System.IAsyncResult SilverlightServiceSoap.BegingetSharepointLibrariesPerSitesExcludingDocSets(getSharepointLibrariesPerSitesExcludingDocSetsRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetSharepointLibrariesPerSitesExcludingDocSets(request, callback, asyncState);
        }

        /// <summary>
        /// Returns the response of the matching Begin call.
        /// </summary>
        getSharepointLibrariesPerSitesExcludingDocSetsResponse SilverlightServiceSoap.EndgetSharepointLibrariesPerSitesExcludingDocSets(System.IAsyncResult result)
        {
            return base.Channel.EndgetSharepointLibrariesPerSitesExcludingDocSets(result);
        }

        /// <summary>
        /// Its single argument is sent as a SiteUrl element with a capital S, unlike the siteUrl
        /// element of getSharepointLibrariesPerSitesAsync.
        /// </summary>
        public void getSharepointLibrariesPerSitesExcludingDocSetsAsync(string SiteUrl, object userState = null)
        {
            base.InvokeAsync(delegate (object[] inValues, System.AsyncCallback callback, object asyncState)
            {
                // Read from index 0 of the argument array.
                string SiteUrl = ((string)(inValues[0]));
                getSharepointLibrariesPerSitesExcludingDocSetsRequest inValue = new getSharepointLibrariesPerSitesExcludingDocSetsRequest();
                inValue.Body = new getSharepointLibrariesPerSitesExcludingDocSetsRequestBody();
                inValue.Body.SiteUrl = SiteUrl;
                return ((SilverlightServiceSoap)(this)).BegingetSharepointLibrariesPerSitesExcludingDocSets(inValue, callback, asyncState);
            }, new object[] { SiteUrl }, delegate (System.IAsyncResult result)
            {
                // Passes on the result string unchanged.
                return new object[] { ((SilverlightServiceSoap)(this)).EndgetSharepointLibrariesPerSitesExcludingDocSets(result).Body.getSharepointLibrariesPerSitesExcludingDocSetsResult };
            }, delegate (object state)
            {
                InvokeAsyncCompletedEventArgs e = (InvokeAsyncCompletedEventArgs)state;
                // Raised only when a handler is attached.
                if (this.getSharepointLibrariesPerSitesExcludingDocSetsCompleted != null)
                    this.getSharepointLibrariesPerSitesExcludingDocSetsCompleted(this, new getSharepointLibrariesPerSitesExcludingDocSetsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }, userState);
        }

        /// <summary>
        /// Completion event for getFoldersAsync.
        /// </summary>
        public event System.EventHandler<getFoldersCompletedEventArgs> getFoldersCompleted;

        /// <summary>
        /// Channel forward for getFolders.
        /// </summary>
        System.IAsyncResult SilverlightServiceSoap.BegingetFolders(getFoldersRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetFolders(request, callback, asyncState);
        }

        /// <summary>
        /// Ends the call and returns the response.
        /// </summary>
        getFoldersResponse SilverlightServiceSoap.EndgetFolders(System.IAsyncResult result)
        {
            return base.Channel.EndgetFolders(result);
        }

        /// <summary>
        /// Takes three strings and the bool excludeDocSets; the bool is boxed into the argument
        /// array alongside them.
        /// </summary>
        public void getFoldersAsync(string siteUrl, string listName, string folderPath, bool excludeDocSets, object userState = null)
        {
            base.InvokeAsync(delegate (object[] inValues, System.AsyncCallback callback, object asyncState)
            {
                // Index 3 holds the boxed bool; unboxing with (bool) works because the array is
                // built from the bool parameter.
                string siteUrl = ((string)(inValues[0]));
                string listName = ((string)(inValues[1]));
                string folderPath = ((string)(inValues[2]));
                bool excludeDocSets = ((bool)(inValues[3]));
                getFoldersRequest inValue = new getFoldersRequest();
                inValue.Body = new getFoldersRequestBody();
                inValue.Body.siteUrl = siteUrl;
                inValue.Body.listName = listName;
                inValue.Body.folderPath = folderPath;
                inValue.Body.excludeDocSets = excludeDocSets;
                return ((SilverlightServiceSoap)(this)).BegingetFolders(inValue, callback, asyncState);
            }, new object[] { siteUrl, listName, folderPath, excludeDocSets }, delegate (System.IAsyncResult result)
            {
                // The result is a single string, whatever the value of the flag.
                return new object[] { ((SilverlightServiceSoap)(this)).EndgetFolders(result).Body.getFoldersResult };
            }, delegate (object state)
            {
                InvokeAsyncCompletedEventArgs e = (InvokeAsyncCompletedEventArgs)state;
                // Handlers receive error and cancel state with the result.
                if (this.getFoldersCompleted != null)
                    this.getFoldersCompleted(this, new getFoldersCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }, userState);
        }

        /// <summary>
        /// Completion event for getDocumentConversionTypesAsync.
        /// </summary>
        public event System.EventHandler<getDocumentConversionTypesCompletedEventArgs> getDocumentConversionTypesCompleted;

        /// <summary>
        /// Forward to the channel.
        /// </summary>
        System.IAsyncResult SilverlightServiceSoap.BegingetDocumentConversionTypes(getDocumentConversionTypesRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetDocumentConversionTypes(request, callback, asyncState);
        }

        /// <summary>
        /// Returns the response or throws the call's error.
        /// </summary>
        getDocumentConversionTypesResponse SilverlightServiceSoap.EndgetDocumentConversionTypes(System.IAsyncResult result)
        {
            return base.Channel.EndgetDocumentConversionTypes(result);
        }

        /// <summary>
        /// Takes no arguments apart from userState, as with getSharePointVersionAsync.
        /// </summary>
        public void getDocumentConversionTypesAsync(object userState = null)
        {
            base.InvokeAsync(delegate (object[] inValues, System.AsyncCallback callback, object asyncState)
            {
                // An empty body is still attached so the request carries its body element.
                getDocumentConversionTypesRequest inValue = new getDocumentConversionTypesRequest();
                inValue.Body = new getDocumentConversionTypesRequestBody();
                return ((SilverlightServiceSoap)(this)).BegingetDocumentConversionTypes(inValue, callback, asyncState);
            }, new object[] {  }, delegate (System.IAsyncResult result)
            {
                // Extracts getDocumentConversionTypesResult.
                return new object[] { ((SilverlightServiceSoap)(this)).EndgetDocumentConversionTypes(result).Body.getDocumentConversionTypesResult };
            }, delegate (object state)
            {
                InvokeAsyncCompletedEventArgs e = (InvokeAsyncCompletedEventArgs)state;
                // Not raised when there are no handlers.
                if (this.getDocumentConversionTypesCompleted != null)
                    this.getDocumentConversionTypesCompleted(this, new getDocumentConversionTypesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }, userState);
        }

        /// <summary>
        /// Completion event for getWebTemplatesAsync.
        /// </summary>
        public event System.EventHandler<getWebTemplatesCompletedEventArgs> getWebTemplatesCompleted;

        /// <summary>
        /// Channel forward for getWebTemplates.
        /// </summary>
        System.IAsyncResult SilverlightServiceSoap.BegingetWebTemplates(getWebTemplatesRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetWebTemplates(request, callback, asyncState);
        }

        /// <summary>
        /// Ends the call and returns the response.
        /// </summary>
        getWebTemplatesResponse SilverlightServiceSoap.EndgetWebTemplates(System.IAsyncResult result)
        {
            return base.Channel.EndgetWebTemplates(result);
        }

        /// <summary>
        /// Sends only siteUrl; getListTemplatesAsync takes the same argument but calls another
        /// operation.
        /// </summary>
        public void getWebTemplatesAsync(string siteUrl, object userState = null)
        {
            base.InvokeAsync(delegate (object[] inValues, System.AsyncCallback callback, object asyncState)
            {
                // Read from the one-element array.
                string siteUrl = ((string)(inValues[0]));
                getWebTemplatesRequest inValue = new getWebTemplatesRequest();
                inValue.Body = new getWebTemplatesRequestBody();
                inValue.Body.siteUrl = siteUrl;
                return ((SilverlightServiceSoap)(this)).BegingetWebTemplates(inValue, callback, asyncState);
            }, new object[] { siteUrl }, delegate (System.IAsyncResult result)
            {
                // Keeps only getWebTemplatesResult.
                return new object[] { ((SilverlightServiceSoap)(this)).EndgetWebTemplates(result).Body.getWebTemplatesResult };
            }, delegate (object state)
            {
                InvokeAsyncCompletedEventArgs e = (InvokeAsyncCompletedEventArgs)state;
                // Raised on the captured context.
                if (this.getWebTemplatesCompleted != null)
                    this.getWebTemplatesCompleted(this, new getWebTemplatesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }, userState);
        }

        /// <summary>
        /// Completion event for getListTemplatesAsync.
        /// </summary>
        public event System.EventHandler<getListTemplatesCompletedEventArgs> getListTemplatesCompleted;

        /// <summary>
        /// Forward to the channel.
        /// </summary>
        System.IAsyncResult SilverlightServiceSoap.BegingetListTemplates(getListTemplatesRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetListTemplates(request, callback, asyncState);
        }

        /// <summary>
        /// Returns the response for the given IAsyncResult.
        /// </summary>
        getListTemplatesResponse SilverlightServiceSoap.EndgetListTemplates(System.IAsyncResult result)
        {
            return base.Channel.EndgetListTemplates(result);
        }

        /// <summary>
        /// Single siteUrl argument; the result arrives through getListTemplatesCompleted.
        /// </summary>
        public void getListTemplatesAsync(string siteUrl, object userState = null)
        {
            base.InvokeAsync(delegate (object[] inValues, System.AsyncCallback callback, object asyncState)
            {
                // Index 0 is the only value.
                string siteUrl = ((string)(inValues[0]));
                getListTemplatesRequest inValue = new getListTemplatesRequest();
                inValue.Body = new getListTemplatesRequestBody();
                inValue.Body.siteUrl = siteUrl;
                return ((SilverlightServiceSoap)(this)).BegingetListTemplates(inValue, callback, asyncState);
            }, new object[] { siteUrl }, delegate (System.IAsyncResult result)
            {
                // Passes on getListTemplatesResult unparsed.
                return new object[] { ((SilverlightServiceSoap)(this)).EndgetListTemplates(result).Body.getListTemplatesResult };
            }, delegate (object state)
            {
                InvokeAsyncCompletedEventArgs e = (InvokeAsyncCompletedEventArgs)state;
                // Without a subscriber, the result is lost.
                if (this.getListTemplatesCompleted != null)
                    this.getListTemplatesCompleted(this, new getListTemplatesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }, userState);
        }

        /// <summary>
        /// Completion event for getViewsFromInfoPathLocationAsync.
        /// </summary>
        public event System.EventHandler<getViewsFromInfoPathLocationCompletedEventArgs> getViewsFromInfoPathLocationCompleted;

        /// <summary>
        /// Channel forward for getViewsFromInfoPathLocation.
        /// </summary>
        System.IAsyncResult SilverlightServiceSoap.BegingetViewsFromInfoPathLocation(getViewsFromInfoPathLocationRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetViewsFromInfoPathLocation(request, callback, asyncState);
        }

        /// <summary>
        /// Ends the call and returns the response.
        /// </summary>
        getViewsFromInfoPathLocationResponse SilverlightServiceSoap.EndgetViewsFromInfoPathLocation(System.IAsyncResult result)
        {
            return base.Channel.EndgetViewsFromInfoPathLocation(result);
        }

        /// <summary>
        /// Sends siteUrl, formLibraryTitle and xsnFileName, which the request body serializes in
        /// that order.
        /// </summary>
        public void getViewsFromInfoPathLocationAsync(string siteUrl, string formLibraryTitle, string xsnFileName, object userState = null)
        {
            base.InvokeAsync(delegate (object[] inValues, System.AsyncCallback callback, object asyncState)
            {
                // Three positional reads that match the argument array.
                string siteUrl = ((string)(inValues[0]));
                string formLibraryTitle = ((string)(inValues[1]));
                string xsnFileName = ((string)(inValues[2]));
                getViewsFromInfoPathLocationRequest inValue = new getViewsFromInfoPathLocationRequest();
                inValue.Body = new getViewsFromInfoPathLocationRequestBody();
                inValue.Body.siteUrl = siteUrl;
                inValue.Body.formLibraryTitle = formLibraryTitle;
                inValue.Body.xsnFileName = xsnFileName;
                return ((SilverlightServiceSoap)(this)).BegingetViewsFromInfoPathLocation(inValue, callback, asyncState);
            }, new object[] { siteUrl, formLibraryTitle, xsnFileName }, delegate (System.IAsyncResult result)
            {
                // Keeps only getViewsFromInfoPathLocationResult.
                return new object[] { ((SilverlightServiceSoap)(this)).EndgetViewsFromInfoPathLocation(result).Body.getViewsFromInfoPathLocationResult };
            }, delegate (object state)
            {
                InvokeAsyncCompletedEventArgs e = (InvokeAsyncCompletedEventArgs)state;
                // The event args then expose this string as Result.
                if (this.getViewsFromInfoPathLocationCompleted != null)
                    this.getViewsFromInfoPathLocationCompleted(this, new getViewsFromInfoPathLocationCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }, userState);
        }

        /// <summary>
        /// Completion event for getInfoPathFormsAsync.
        /// </summary>
        public event System.EventHandler<getInfoPathFormsCompletedEventArgs> getInfoPathFormsCompleted;

        /// <summary>
        /// Forward to the channel.
        /// </summary>
        System.IAsyncResult SilverlightServiceSoap.BegingetInfoPathForms(getInfoPathFormsRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetInfoPathForms(request, callback, asyncState);
        }

        /// <summary>
        /// Returns the response or throws.
        /// </summary>
        getInfoPathFormsResponse SilverlightServiceSoap.EndgetInfoPathForms(System.IAsyncResult result)
        {
            return base.Channel.EndgetInfoPathForms(result);
        }

        /// <summary>
        /// The second argument is listGuid, sent in a field of that name rather than listId.
        /// </summary>
        public void getInfoPathFormsAsync(string siteUrl, string listGuid, object userState = null)
        {
            base.InvokeAsync(delegate (object[] inValues, System.AsyncCallback callback, object asyncState)
            {
                // siteUrl is at index 0 and listGuid at index 1.
                string siteUrl = ((string)(inValues[0]));
                string listGuid = ((string)(inValues[1]));
                getInfoPathFormsRequest inValue = new getInfoPathFormsRequest();
                inValue.Body = new getInfoPathFormsRequestBody();
                inValue.Body.siteUrl = siteUrl;
                inValue.Body.listGuid = listGuid;
                return ((SilverlightServiceSoap)(this)).BegingetInfoPathForms(inValue, callback, asyncState);
            }, new object[] { siteUrl, listGuid }, delegate (System.IAsyncResult result)
            {
                // Extracts the single result string.
                return new object[] { ((SilverlightServiceSoap)(this)).EndgetInfoPathForms(result).Body.getInfoPathFormsResult };
            }, delegate (object state)
            {
                InvokeAsyncCompletedEventArgs e = (InvokeAsyncCompletedEventArgs)state;
                // Raised only when a handler is attached.
                if (this.getInfoPathFormsCompleted != null)
                    this.getInfoPathFormsCompleted(this, new getInfoPathFormsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }, userState);
        }

        /// <summary>
        /// Completion event for getSharePointSiteAndRecordCentresEnvironmentFieldsAsync.
        /// </summary>
        public event System.EventHandler<getSharePointSiteAndRecordCentresEnvironmentFieldsCompletedEventArgs> getSharePointSiteAndRecordCentresEnvironmentFieldsCompleted;

        /// <summary>
        /// Channel forward for this operation.
        /// </summary>
        System.IAsyncResult SilverlightServiceSoap.BegingetSharePointSiteAndRecordCentresEnvironmentFields(getSharePointSiteAndRecordCentresEnvironmentFieldsRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetSharePointSiteAndRecordCentresEnvironmentFields(request, callback, asyncState);
        }

        /// <summary>
        /// Ends the call and returns the response.
        /// </summary>
        getSharePointSiteAndRecordCentresEnvironmentFieldsResponse SilverlightServiceSoap.EndgetSharePointSiteAndRecordCentresEnvironmentFields(System.IAsyncResult result)
        {
            return base.Channel.EndgetSharePointSiteAndRecordCentresEnvironmentFields(result);
        }

        /// <summary>
        /// Sends CurrentEnvironment and ConnectionString, both capitalized as in the body fields
        /// they fill, in that order.
        /// </summary>
        public void getSharePointSiteAndRecordCentresEnvironmentFieldsAsync(string CurrentEnvironment, string ConnectionString, object userState = null)
        {
            base.InvokeAsync(delegate (object[] inValues, System.AsyncCallback callback, object asyncState)
            {
                // CurrentEnvironment is at index 0 and ConnectionString at index 1.
                string CurrentEnvironment = ((string)(inValues[0]));
                string ConnectionString = ((string)(inValues[1]));
                getSharePointSiteAndRecordCentresEnvironmentFieldsRequest inValue = new getSharePointSiteAndRecordCentresEnvironmentFieldsRequest();
                inValue.Body = new getSharePointSiteAndRecordCentresEnvironmentFieldsRequestBody();
                inValue.Body.CurrentEnvironment = CurrentEnvironment;
                inValue.Body.ConnectionString = ConnectionString;
                return ((SilverlightServiceSoap)(this)).BegingetSharePointSiteAndRecordCentresEnvironmentFields(inValue, callback, asyncState);
            }, new object[] { CurrentEnvironment, ConnectionString }, delegate (System.IAsyncResult result)
            {
                // Keeps only the operation's result string.
                return new object[] { ((SilverlightServiceSoap)(this)).EndgetSharePointSiteAndRecordCentresEnvironmentFields(result).Body.getSharePointSiteAndRecordCentresEnvironmentFieldsResult };
            }, delegate (object state)
            {
                InvokeAsyncCompletedEventArgs e = (InvokeAsyncCompletedEventArgs)state;
                // Not raised when there are no handlers.
                if (this.getSharePointSiteAndRecordCentresEnvironmentFieldsCompleted != null)
                    this.getSharePointSiteAndRecordCentresEnvironmentFieldsCompleted(this, new getSharePointSiteAndRecordCentresEnvironmentFieldsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }, userState);
        }

        /// <summary>
        /// Completion event for getSharepointFormLibrariesPerSitesAsync.
        /// </summary>
        public event System.EventHandler<getSharepointFormLibrariesPerSitesCompletedEventArgs> getSharepointFormLibrariesPerSitesCompleted;

        /// <summary>
        /// Forward to the channel.
        /// </summary>
        System.IAsyncResult SilverlightServiceSoap.BegingetSharepointFormLibrariesPerSites(getSharepointFormLibrariesPerSitesRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetSharepointFormLibrariesPerSites(request, callback, asyncState);
        }

        /// <summary>
        /// Returns the response of the matching Begin call.
        /// </summary>
        getSharepointFormLibrariesPerSitesResponse SilverlightServiceSoap.EndgetSharepointFormLibrariesPerSites(System.IAsyncResult result)
        {
            return base.Channel.EndgetSharepointFormLibrariesPerSites(result);
        }

        /// <summary>
        /// Single siteUrl argument; a null value leaves the siteUrl element out of the request.
        /// </summary>
        public void getSharepointFormLibrariesPerSitesAsync(string siteUrl, object userState = null)
        {
            base.InvokeAsync(delegate (object[] inValues, System.AsyncCallback callback, object asyncState)
            {
                // Read from index 0.
                string siteUrl = ((string)(inValues[0]));
                getSharepointFormLibrariesPerSitesRequest inValue = new getSharepointFormLibrariesPerSitesRequest();
                inValue.Body = new getSharepointFormLibrariesPerSitesRequestBody();
                inValue.Body.siteUrl = siteUrl;
                return ((SilverlightServiceSoap)(this)).BegingetSharepointFormLibrariesPerSites(inValue, callback, asyncState);
            }, new object[] { siteUrl }, delegate (System.IAsyncResult result)
            {
                // Passes on getSharepointFormLibrariesPerSitesResult.
                return new object[] { ((SilverlightServiceSoap)(this)).EndgetSharepointFormLibrariesPerSites(result).Body.getSharepointFormLibrariesPerSitesResult };
            }, delegate (object state)
            {
                InvokeAsyncCompletedEventArgs e = (InvokeAsyncCompletedEventArgs)state;
                // The event args read this as results[0].
                if (this.getSharepointFormLibrariesPerSitesCompleted != null)
                    this.getSharepointFormLibrariesPerSitesCompleted(this, new getSharepointFormLibrariesPerSitesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }, userState);
        }

        /// <summary>
        /// Completion event for GetCategorySmartObjectsDynamicAsync; this operation and the next
        /// start with a capital G, unlike the others.
        /// </summary>
        public event System.EventHandler<GetCategorySmartObjectsDynamicCompletedEventArgs> GetCategorySmartObjectsDynamicCompleted;

        /// <summary>
        /// Channel forward for GetCategorySmartObjectsDynamic.
        /// </summary>
        System.IAsyncResult SilverlightServiceSoap.BeginGetCategorySmartObjectsDynamic(GetCategorySmartObjectsDynamicRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetCategorySmartObjectsDynamic(request, callback, asyncState);
        }

        /// <summary>
        /// Ends the call and returns the response.
        /// </summary>
        GetCategorySmartObjectsDynamicResponse SilverlightServiceSoap.EndGetCategorySmartObjectsDynamic(System.IAsyncResult result)
        {
            return base.Channel.EndGetCategorySmartObjectsDynamic(result);
        }

        /// <summary>
        /// Four arguments of mixed types: string, int, string, int. Their positions in the array
        /// decide which cast is applied to each.
        /// </summary>
        public void GetCategorySmartObjectsDynamicAsync(string smartObjectServer, int categoryId, string smartObjectId, int smartObjectCategoryId, object userState = null)
        {
            base.InvokeAsync(delegate (object[] inValues, System.AsyncCallback callback, object asyncState)
            {
                // Indices 1 and 3 hold boxed ints and are unboxed with (int); indices 0 and 2 are
                // cast to string. Reordering the array without changing these reads would fail the
                // casts.
                string smartObjectServer = ((string)(inValues[0]));
                int categoryId = ((int)(inValues[1]));
                string smartObjectId = ((string)(inValues[2]));
                int smartObjectCategoryId = ((int)(inValues[3]));
                GetCategorySmartObjectsDynamicRequest inValue = new GetCategorySmartObjectsDynamicRequest();
                inValue.Body = new GetCategorySmartObjectsDynamicRequestBody();
                inValue.Body.smartObjectServer = smartObjectServer;
                inValue.Body.categoryId = categoryId;
                inValue.Body.smartObjectId = smartObjectId;
                inValue.Body.smartObjectCategoryId = smartObjectCategoryId;
                return ((SilverlightServiceSoap)(this)).BeginGetCategorySmartObjectsDynamic(inValue, callback, asyncState);
            }, new object[] { smartObjectServer, categoryId, smartObjectId, smartObjectCategoryId }, delegate (System.IAsyncResult result)
            {
                // Keeps only GetCategorySmartObjectsDynamicResult.
                return new object[] { ((SilverlightServiceSoap)(this)).EndGetCategorySmartObjectsDynamic(result).Body.GetCategorySmartObjectsDynamicResult };
            }, delegate (object state)
            {
                InvokeAsyncCompletedEventArgs e = (InvokeAsyncCompletedEventArgs)state;
                // Raised on the captured context when a handler is attached.
                if (this.GetCategorySmartObjectsDynamicCompleted != null)
                    this.GetCategorySmartObjectsDynamicCompleted(this, new GetCategorySmartObjectsDynamicCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }, userState);
        }

        /// <summary>
        /// Completion event for GetSmartObjectNameAsync.
        /// </summary>
        public event System.EventHandler<GetSmartObjectNameCompletedEventArgs> GetSmartObjectNameCompleted;

        /// <summary>
        /// Forward to the channel.
        /// </summary>
        System.IAsyncResult SilverlightServiceSoap.BeginGetSmartObjectName(GetSmartObjectNameRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetSmartObjectName(request, callback, asyncState);
        }

        /// <summary>
        /// Returns the response or throws the call's error.
        /// </summary>
        GetSmartObjectNameResponse SilverlightServiceSoap.EndGetSmartObjectName(System.IAsyncResult result)
        {
            return base.Channel.EndGetSmartObjectName(result);
        }

        /// <summary>
        /// Sends smartObjectServer and smartObjectId, in that order.
        /// </summary>
        public void GetSmartObjectNameAsync(string smartObjectServer, string smartObjectId, object userState = null)
        {
            base.InvokeAsync(delegate (object[] inValues, System.AsyncCallback callback, object asyncState)
            {
                // The two positional reads match the argument array.
                string smartObjectServer = ((string)(inValues[0]));
                string smartObjectId = ((string)(inValues[1]));
                GetSmartObjectNameRequest inValue = new GetSmartObjectNameRequest();
                inValue.Body = new GetSmartObjectNameRequestBody();
                inValue.Body.smartObjectServer = smartObjectServer;
                inValue.Body.smartObjectId = smartObjectId;
                return ((SilverlightServiceSoap)(this)).BeginGetSmartObjectName(inValue, callback, asyncState);
            }, new object[] { smartObjectServer, smartObjectId }, delegate (System.IAsyncResult result)
            {
                // Passes on the result string.
                return new object[] { ((SilverlightServiceSoap)(this)).EndGetSmartObjectName(result).Body.GetSmartObjectNameResult };
            }, delegate (object state)
            {
                InvokeAsyncCompletedEventArgs e = (InvokeAsyncCompletedEventArgs)state;
                // Not raised when there are no handlers.
                if (this.GetSmartObjectNameCompleted != null)
                    this.GetSmartObjectNameCompleted(this, new GetSmartObjectNameCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }, userState);
        }
    }
}
