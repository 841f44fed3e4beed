/*
 * Sends calls to the viewflow web service over a WCF channel and reports each answer as an event.
 * Every event-based operation follows one pattern: a public Async method packs its arguments into
 * an object array and gives ClientBase.InvokeAsync three delegates. The first rebuilds the request
 * message and starts the call through the explicit Begin method. The second finishes the call
 * through End and pulls the result string out of the response body. The third raises the matching
 * Completed event with that string, the error, the cancel flag and the user state. The Begin and
 * End methods themselves only forward to the channel.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace SourceCode.Viewflow.Controls.VFService
{
    /// <summary>
    /// The client of the viewflow web service (WSViewFlow.asmx): each call is sent on its own and
    /// answers through its Completed event, on the caller's synchronization context.
    /// </summary>
    public partial class WSViewFlowSoapClient : ClientBase<WSViewFlowSoap>, WSViewFlowSoap
    {
        /// <summary>
        /// Binding and address are both supplied by the caller, so this constructor reads no
        /// endpoint from the configuration file.
        /// </summary>
        public WSViewFlowSoapClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        /// <summary>
        /// The Begin and End members are explicit interface implementations, reachable only through
        /// a WSViewFlowSoap reference. That is why the Async methods below cast this to the
        /// interface. Each one forwards unchanged to the channel that ClientBase holds.
        /// </summary>
        System.IAsyncResult WSViewFlowSoap.BeginGetLayoutXML(GetLayoutXMLRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetLayoutXML(request, callback, asyncState);
        }

        GetLayoutXMLResponse WSViewFlowSoap.EndGetLayoutXML(System.IAsyncResult result)
        {
            return base.Channel.EndGetLayoutXML(result);
        }

        /// <summary>
        /// GetLayoutXML, GetInstanceXML and GetDefaultViewType are only forwarded here. Callers use
        /// their Begin/End pairs through the interface and must pass End the IAsyncResult that
        /// Begin returned.
        /// </summary>
        System.IAsyncResult WSViewFlowSoap.BeginGetInstanceXML(GetInstanceXMLRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetInstanceXML(request, callback, asyncState);
        }

        GetInstanceXMLResponse WSViewFlowSoap.EndGetInstanceXML(System.IAsyncResult result)
        {
            return base.Channel.EndGetInstanceXML(result);
        }

        /// <summary>
        /// This Begin/End pair is what the InvokeAsync delegates in GetIPCDestinationProcInfoAsync
        /// call.
        /// </summary>
        System.IAsyncResult WSViewFlowSoap.BeginGetIPCDestinationProcInfo(GetIPCDestinationProcInfoRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetIPCDestinationProcInfo(request, callback, asyncState);
        }

        GetIPCDestinationProcInfoResponse WSViewFlowSoap.EndGetIPCDestinationProcInfo(System.IAsyncResult result)
        {
            return base.Channel.EndGetIPCDestinationProcInfo(result);
        }


        /// <summary>
        /// Raised once for every GetIPCDestinationProcInfoAsync call, including failed ones, which
        /// arrive with Error set. If nobody subscribes, the answer is dropped.
        /// </summary>
        public event System.EventHandler<GetIPCDestinationProcInfoCompletedEventArgs> GetIPCDestinationProcInfoCompleted;

        /// <summary>
        /// Same call with no user state. Handlers then see a null UserState and cannot tell
        /// overlapping calls apart by it.
        /// </summary>
        public void GetIPCDestinationProcInfoAsync(int procInstID, int actInstID, string viewType, string server)
        {
            this.GetIPCDestinationProcInfoAsync(procInstID, actInstID, viewType, server, null);
        }

        public void GetIPCDestinationProcInfoAsync(int procInstID, int actInstID, string viewType, string server, object userState)
        {
            // InvokeAsync takes, in order, the begin delegate, the packed arguments, the end
            // delegate that turns the reply into the results array, the delegate that raises the
            // event, and the user state.
            base.InvokeAsync(
                (inValues, callback, asyncState) =>
                {
                    // Arguments come back out of inValues by position, so these indexes and casts
                    // must match the order of the array built below. A mismatch fails with
                    // InvalidCastException when the call starts.
                    int procInstID = (int)inValues[0];
                    int actInstID = (int)inValues[1];
                    string viewType = (string)inValues[2];
                    string server = (string)inValues[3];
                    // Builds the request and its body from the unpacked values and starts the
                    // call. callback and asyncState belong to InvokeAsync and are passed through
                    // unchanged so it can pick up the completion.
                    return ((WSViewFlowSoap)this).BeginGetIPCDestinationProcInfo(new GetIPCDestinationProcInfoRequest(new GetIPCDestinationProcInfoRequestBody(procInstID, actInstID, viewType, server)), callback, asyncState);
                },
                new object[] { procInstID, actInstID, viewType, server },
                result => new object[] { ((WSViewFlowSoap)this).EndGetIPCDestinationProcInfo(result).Body.GetIPCDestinationProcInfoResult },
                state =>
                {
                    // The state is ClientBase's InvokeAsyncCompletedEventArgs. For a successful
                    // call, its Results is the one-element array made by the end delegate, holding
                    // Body.GetIPCDestinationProcInfoResult.
                    var e = (InvokeAsyncCompletedEventArgs)state;
                    // Copies the four values into the typed event args. The null-conditional skips
                    // the call when there are no handlers.
                    this.GetIPCDestinationProcInfoCompleted?.Invoke(this, new GetIPCDestinationProcInfoCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
                },
                userState);
        }

        /// <summary>
        /// Forwarding Begin/End pair for GetActivityInstanceData, used by the delegates in
        /// GetActivityInstanceDataAsync.
        /// </summary>
        System.IAsyncResult WSViewFlowSoap.BeginGetActivityInstanceData(GetActivityInstanceDataRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetActivityInstanceData(request, callback, asyncState);
        }

        GetActivityInstanceDataResponse WSViewFlowSoap.EndGetActivityInstanceData(System.IAsyncResult result)
        {
            return base.Channel.EndGetActivityInstanceData(result);
        }


        /// <summary>
        /// Fires for each GetActivityInstanceDataAsync call, either with the reply string or with
        /// Error set when the call fails.
        /// </summary>
        public event System.EventHandler<GetActivityInstanceDataCompletedEventArgs> GetActivityInstanceDataCompleted;

        public void GetActivityInstanceDataAsync(int procInstID, int actInstID, string viewType, string server)
        {
            this.GetActivityInstanceDataAsync(procInstID, actInstID, viewType, server, null);
        }

        /// <summary>
        /// Uses the same four arguments in the same order as GetIPCDestinationProcInfoAsync:
        /// procInstID at index 0, actInstID at 1, viewType at 2 and server at 3.
        /// </summary>
        public void GetActivityInstanceDataAsync(int procInstID, int actInstID, string viewType, string server, object userState)
        {
            base.InvokeAsync(
                (inValues, callback, asyncState) =>
                {
                    int procInstID = (int)inValues[0];
                    int actInstID = (int)inValues[1];
                    string viewType = (string)inValues[2];
                    string server = (string)inValues[3];
                    // The request wraps a GetActivityInstanceDataRequestBody built from the
                    // unpacked values, and the end delegate reads
                    // Body.GetActivityInstanceDataResult.
                    return ((WSViewFlowSoap)this).BeginGetActivityInstanceData(new GetActivityInstanceDataRequest(new GetActivityInstanceDataRequestBody(procInstID, actInstID, viewType, server)), callback, asyncState);
                },
                new object[] { procInstID, actInstID, viewType, server },
                result => new object[] { ((WSViewFlowSoap)this).EndGetActivityInstanceData(result).Body.GetActivityInstanceDataResult },
                state =>
                {
                    var e = (InvokeAsyncCompletedEventArgs)state;
                    // The event args are created on the completion path that InvokeAsync drives,
                    // not on the thread that started the call.
                    this.GetActivityInstanceDataCompleted?.Invoke(this, new GetActivityInstanceDataCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
                },
                userState);
        }

        System.IAsyncResult WSViewFlowSoap.BeginGetProcessInstanceData(GetProcessInstanceDataRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetProcessInstanceData(request, callback, asyncState);
        }

        GetProcessInstanceDataResponse WSViewFlowSoap.EndGetProcessInstanceData(System.IAsyncResult result)
        {
            return base.Channel.EndGetProcessInstanceData(result);
        }


        public event System.EventHandler<GetProcessInstanceDataCompletedEventArgs> GetProcessInstanceDataCompleted;

        /// <summary>
        /// Takes three arguments only, because this operation has no activity ID.
        /// </summary>
        public void GetProcessInstanceDataAsync(int procInstID, string viewType, string server)
        {
            this.GetProcessInstanceDataAsync(procInstID, viewType, server, null);
        }

        public void GetProcessInstanceDataAsync(int procInstID, string viewType, string server, object userState)
        {
            // Packs procInstID, viewType and server at indexes 0 to 2. The begin delegate reads
            // them back at the same positions.
            base.InvokeAsync(
                (inValues, callback, asyncState) =>
                {
                    int procInstID = (int)inValues[0];
                    string viewType = (string)inValues[1];
                    string server = (string)inValues[2];
                    // The body's constructor takes (procInstID, viewType, server), the same order
                    // its DataMember Order values give on the wire.
                    return ((WSViewFlowSoap)this).BeginGetProcessInstanceData(new GetProcessInstanceDataRequest(new GetProcessInstanceDataRequestBody(procInstID, viewType, server)), callback, asyncState);
                },
                new object[] { procInstID, viewType, server },
                result => new object[] { ((WSViewFlowSoap)this).EndGetProcessInstanceData(result).Body.GetProcessInstanceDataResult },
                state =>
                {
                    var e = (InvokeAsyncCompletedEventArgs)state;
                    // GetProcessInstanceDataCompletedEventArgs.Result later casts e.Results[0] to
                    // string. That element is the GetProcessInstanceDataResult the end delegate
                    // put there.
                    this.GetProcessInstanceDataCompleted?.Invoke(this, new GetProcessInstanceDataCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
                },
                userState);
        }

        System.IAsyncResult WSViewFlowSoap.BeginGetActivityInstanceParticipants(GetActivityInstanceParticipantsRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetActivityInstanceParticipants(request, callback, asyncState);
        }

        GetActivityInstanceParticipantsResponse WSViewFlowSoap.EndGetActivityInstanceParticipants(System.IAsyncResult result)
        {
            return base.Channel.EndGetActivityInstanceParticipants(result);
        }


        /// <summary>
        /// Raised for each GetActivityInstanceParticipantsAsync call, carrying the reply string or
        /// the error.
        /// </summary>
        public event System.EventHandler<GetActivityInstanceParticipantsCompletedEventArgs> GetActivityInstanceParticipantsCompleted;

        public void GetActivityInstanceParticipantsAsync(int procInstID, int actInstID, string viewType, string server)
        {
            this.GetActivityInstanceParticipantsAsync(procInstID, actInstID, viewType, server, null);
        }

        /// <summary>
        /// Follows the four-argument pattern. For example, a call with (12, 3, v, s, token) packs
        /// {12, 3, v, s}, and the handler later gets token back as UserState.
        /// </summary>
        public void GetActivityInstanceParticipantsAsync(int procInstID, int actInstID, string viewType, string server, object userState)
        {
            base.InvokeAsync(
                (inValues, callback, asyncState) =>
                {
                    int procInstID = (int)inValues[0];
                    int actInstID = (int)inValues[1];
                    string viewType = (string)inValues[2];
                    string server = (string)inValues[3];
                    // The end delegate below takes Body.GetActivityInstanceParticipantsResult as
                    // the single result.
                    return ((WSViewFlowSoap)this).BeginGetActivityInstanceParticipants(new GetActivityInstanceParticipantsRequest(new GetActivityInstanceParticipantsRequestBody(procInstID, actInstID, viewType, server)), callback, asyncState);
                },
                new object[] { procInstID, actInstID, viewType, server },
                result => new object[] { ((WSViewFlowSoap)this).EndGetActivityInstanceParticipants(result).Body.GetActivityInstanceParticipantsResult },
                state =>
                {
                    var e = (InvokeAsyncCompletedEventArgs)state;
                    this.GetActivityInstanceParticipantsCompleted?.Invoke(this, new GetActivityInstanceParticipantsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
                },
                userState);
        }

        System.IAsyncResult WSViewFlowSoap.BeginGetDefaultViewType(GetDefaultViewTypeRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetDefaultViewType(request, callback, asyncState);
        }

        GetDefaultViewTypeResponse WSViewFlowSoap.EndGetDefaultViewType(System.IAsyncResult result)
        {
            return base.Channel.EndGetDefaultViewType(result);
        }

        System.IAsyncResult WSViewFlowSoap.BeginGetWorkflowComments(GetWorkflowCommentsRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetWorkflowComments(request, callback, asyncState);
        }

        GetWorkflowCommentsResponse WSViewFlowSoap.EndGetWorkflowComments(System.IAsyncResult result)
        {
            return base.Channel.EndGetWorkflowComments(result);
        }


        /// <summary>
        /// Raised for each GetWorkflowCommentsAsync call, with the comments string or with Error
        /// set.
        /// </summary>
        public event System.EventHandler<GetWorkflowCommentsCompletedEventArgs> GetWorkflowCommentsCompleted;

        /// <summary>
        /// Takes two arguments, procInstID and server, with no view type.
        /// </summary>
        public void GetWorkflowCommentsAsync(int procInstID, string server)
        {
            this.GetWorkflowCommentsAsync(procInstID, server, null);
        }

        public void GetWorkflowCommentsAsync(int procInstID, string server, object userState)
        {
            // Packs {procInstID, server}, and the begin delegate unpacks them at indexes 0 and 1.
            // The end delegate reads Body.GetWorkflowCommentsResult, which is null when the reply
            // omits it.
            base.InvokeAsync(
                (inValues, callback, asyncState) =>
                {
                    int procInstID = (int)inValues[0];
                    string server = (string)inValues[1];
                    return ((WSViewFlowSoap)this).BeginGetWorkflowComments(new GetWorkflowCommentsRequest(new GetWorkflowCommentsRequestBody(procInstID, server)), callback, asyncState);
                },
                new object[] { procInstID, server },
                result => new object[] { ((WSViewFlowSoap)this).EndGetWorkflowComments(result).Body.GetWorkflowCommentsResult },
                state =>
                {
                    var e = (InvokeAsyncCompletedEventArgs)state;
                    // Handlers get GetWorkflowCommentsCompletedEventArgs, whose Result throws if
                    // the call failed or was cancelled.
                    this.GetWorkflowCommentsCompleted?.Invoke(this, new GetWorkflowCommentsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
                },
                userState);
        }

        System.IAsyncResult WSViewFlowSoap.BeginGetWorkflowAttachments(GetWorkflowAttachmentsRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetWorkflowAttachments(request, callback, asyncState);
        }

        GetWorkflowAttachmentsResponse WSViewFlowSoap.EndGetWorkflowAttachments(System.IAsyncResult result)
        {
            return base.Channel.EndGetWorkflowAttachments(result);
        }


        /// <summary>
        /// Raised for each GetWorkflowAttachmentsAsync call, with the attachments string or with
        /// Error set.
        /// </summary>
        public event System.EventHandler<GetWorkflowAttachmentsCompletedEventArgs> GetWorkflowAttachmentsCompleted;

        public void GetWorkflowAttachmentsAsync(int procInstID, string server)
        {
            this.GetWorkflowAttachmentsAsync(procInstID, server, null);
        }

        /// <summary>
        /// Has the same shape as GetWorkflowCommentsAsync: procInstID at index 0 and server at 1,
        /// and the result is Body.GetWorkflowAttachmentsResult.
        /// </summary>
        public void GetWorkflowAttachmentsAsync(int procInstID, string server, object userState)
        {
            base.InvokeAsync(
                (inValues, callback, asyncState) =>
                {
                    int procInstID = (int)inValues[0];
                    string server = (string)inValues[1];
                    return ((WSViewFlowSoap)this).BeginGetWorkflowAttachments(new GetWorkflowAttachmentsRequest(new GetWorkflowAttachmentsRequestBody(procInstID, server)), callback, asyncState);
                },
                new object[] { procInstID, server },
                result => new object[] { ((WSViewFlowSoap)this).EndGetWorkflowAttachments(result).Body.GetWorkflowAttachmentsResult },
                state =>
                {
                    var e = (InvokeAsyncCompletedEventArgs)state;
                    // Builds GetWorkflowAttachmentsCompletedEventArgs from the completion state
                    // and raises the event only if someone has subscribed.
                    this.GetWorkflowAttachmentsCompleted?.Invoke(this, new GetWorkflowAttachmentsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
                },
                userState);
        }

        /// <summary>
        /// Closes without blocking the caller: Close runs on a thread-pool thread. If Close throws
        /// a CommunicationException, Abort runs instead, so the channel is still torn down.
        /// </summary>
        public void CloseAsync()
        {
            System.Threading.ThreadPool.QueueUserWorkItem(_ => { try { this.Close(); } catch (CommunicationException) { this.Abort(); } });
        }
    }
}
