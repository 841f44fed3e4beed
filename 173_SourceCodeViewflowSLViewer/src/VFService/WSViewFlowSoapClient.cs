/*
 * Offers the service's operations as event-based calls. Each public Async method packs its
 * arguments into an object array and gives ClientBase.InvokeAsync three lambdas. The first unpacks
 * the array by index into a request body and calls the explicit Begin member. The second calls the
 * matching End member and keeps only the body's result string, in a one-element array. The third
 * turns the base's completion state into the operation's CompletedEventArgs and raises the event,
 * while the explicit Begin and End members forward to base.Channel unchanged.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace SourceCode.Viewflow.SLViewer.VFService
{
    /// <summary>
    /// The client of the viewflow web service (WSViewFlow.asmx): each call is sent on its own and
    /// answers through its Completed event, on the caller's synchronization context.
    /// </summary>
    public partial class WSViewFlowSoapClient : ClientBase<WSViewFlowSoap>, WSViewFlowSoap
    {
        /// <summary>
        /// The binding and endpoint address come from the caller, so no endpoint configuration is
        /// consulted.
        /// </summary>
        public WSViewFlowSoapClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        System.IAsyncResult WSViewFlowSoap.BeginGetLayoutXML(GetLayoutXMLRequest request, System.AsyncCallback callback, object asyncState)
        {
            // Forwards the request, already wrapped around its body, straight to the channel.
            return base.Channel.BeginGetLayoutXML(request, callback, asyncState);
        }

        GetLayoutXMLResponse WSViewFlowSoap.EndGetLayoutXML(System.IAsyncResult result)
        {
            // Errors that occur during the call are thrown here, when it ends.
            return base.Channel.EndGetLayoutXML(result);
        }


        /// <summary>
        /// Raised once for each GetLayoutXMLAsync call; if no handler is attached, the result and
        /// any error are dropped.
        /// </summary>
        public event System.EventHandler<GetLayoutXMLCompletedEventArgs> GetLayoutXMLCompleted;

        public void GetLayoutXMLAsync(int procInstID, string viewType, string server)
        {
            // Passing null user state leaves handlers no UserState with which to tell overlapping
            // calls apart.
            this.GetLayoutXMLAsync(procInstID, viewType, server, null);
        }

        public void GetLayoutXMLAsync(int procInstID, string viewType, string server, object userState)
        {
            // The begin lambda runs now; the end lambda runs when the reply arrives and reduces
            // the response to Body.GetLayoutXMLResult in a one-element array.
            base.InvokeAsync(
                (inValues, callback, asyncState) =>
                {
                    // Indexes 0 to 2 follow the order of the array passed next; changing one side
                    // alone makes these casts fail.
                    int procInstID = (int)inValues[0];
                    string viewType = (string)inValues[1];
                    string server = (string)inValues[2];
                    return ((WSViewFlowSoap)this).BeginGetLayoutXML(new GetLayoutXMLRequest(new GetLayoutXMLRequestBody(procInstID, viewType, server)), callback, asyncState);
                },
                new object[] { procInstID, viewType, server },
                result => new object[] { ((WSViewFlowSoap)this).EndGetLayoutXML(result).Body.GetLayoutXMLResult },
                state =>
                {
                    // The base passes its own completed-event args as plain state, and this cast
                    // recovers Results, Error, Cancelled and UserState.
                    var e = (InvokeAsyncCompletedEventArgs)state;
                    // Results here is the one-element array from the end lambda, which Result
                    // later reads at index 0.
                    this.GetLayoutXMLCompleted?.Invoke(this, new GetLayoutXMLCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
                },
                userState);
        }

        System.IAsyncResult WSViewFlowSoap.BeginGetInstanceXML(GetInstanceXMLRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetInstanceXML(request, callback, asyncState);
        }

        GetInstanceXMLResponse WSViewFlowSoap.EndGetInstanceXML(System.IAsyncResult result)
        {
            return base.Channel.EndGetInstanceXML(result);
        }


        /// <summary>
        /// Raised once per GetInstanceXMLAsync call; the outcome is discarded when no handler is
        /// attached.
        /// </summary>
        public event System.EventHandler<GetInstanceXMLCompletedEventArgs> GetInstanceXMLCompleted;

        public void GetInstanceXMLAsync(int procInstID, string viewType, string server)
        {
            this.GetInstanceXMLAsync(procInstID, viewType, server, null);
        }

        /// <summary>
        /// Follows the same three-step pattern as GetLayoutXMLAsync and differs only in the request
        /// type, the operation and the result member it reads.
        /// </summary>
        public void GetInstanceXMLAsync(int procInstID, string viewType, string server, object userState)
        {
            base.InvokeAsync(
                (inValues, callback, asyncState) =>
                {
                    // A value of the wrong type in any slot makes its cast throw.
                    int procInstID = (int)inValues[0];
                    string viewType = (string)inValues[1];
                    string server = (string)inValues[2];
                    return ((WSViewFlowSoap)this).BeginGetInstanceXML(new GetInstanceXMLRequest(new GetInstanceXMLRequestBody(procInstID, viewType, server)), callback, asyncState);
                },
                new object[] { procInstID, viewType, server },
                result => new object[] { ((WSViewFlowSoap)this).EndGetInstanceXML(result).Body.GetInstanceXMLResult },
                state =>
                {
                    var e = (InvokeAsyncCompletedEventArgs)state;
                    // Reports through GetInstanceXMLCompletedEventArgs, whose Result casts index 0
                    // to string.
                    this.GetInstanceXMLCompleted?.Invoke(this, new GetInstanceXMLCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
                },
                userState);
        }

        /// <summary>
        /// Only passes the call through; the caller must end it with EndGetIPCDestinationProcInfo,
        /// passing the IAsyncResult returned here.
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
        /// Like the other explicit members, this only forwards to base.Channel, and building the
        /// request is the caller's job.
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
        /// Forwards to base.Channel; the caller builds the request around a
        /// GetProcessInstanceDataRequestBody.
        /// </summary>
        System.IAsyncResult WSViewFlowSoap.BeginGetProcessInstanceData(GetProcessInstanceDataRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetProcessInstanceData(request, callback, asyncState);
        }

        GetProcessInstanceDataResponse WSViewFlowSoap.EndGetProcessInstanceData(System.IAsyncResult result)
        {
            return base.Channel.EndGetProcessInstanceData(result);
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
        /// GetDefaultViewType takes two inputs, procInstID and server, unlike the three of the XML
        /// operations above.
        /// </summary>
        System.IAsyncResult WSViewFlowSoap.BeginGetDefaultViewType(GetDefaultViewTypeRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetDefaultViewType(request, callback, asyncState);
        }

        GetDefaultViewTypeResponse WSViewFlowSoap.EndGetDefaultViewType(System.IAsyncResult result)
        {
            return base.Channel.EndGetDefaultViewType(result);
        }


        /// <summary>
        /// Raised once per GetDefaultViewTypeAsync call, and unheard if no handler is attached.
        /// </summary>
        public event System.EventHandler<GetDefaultViewTypeCompletedEventArgs> GetDefaultViewTypeCompleted;

        public void GetDefaultViewTypeAsync(int procInstID, string server)
        {
            this.GetDefaultViewTypeAsync(procInstID, server, null);
        }

        /// <summary>
        /// Packs two values, so the begin lambda reads only indexes 0 and 1.
        /// </summary>
        public void GetDefaultViewTypeAsync(int procInstID, string server, object userState)
        {
            base.InvokeAsync(
                (inValues, callback, asyncState) =>
                {
                    int procInstID = (int)inValues[0];
                    string server = (string)inValues[1];
                    return ((WSViewFlowSoap)this).BeginGetDefaultViewType(new GetDefaultViewTypeRequest(new GetDefaultViewTypeRequestBody(procInstID, server)), callback, asyncState);
                },
                new object[] { procInstID, server },
                result => new object[] { ((WSViewFlowSoap)this).EndGetDefaultViewType(result).Body.GetDefaultViewTypeResult },
                state =>
                {
                    var e = (InvokeAsyncCompletedEventArgs)state;
                    // The completed args receive the one-element array that holds
                    // Body.GetDefaultViewTypeResult.
                    this.GetDefaultViewTypeCompleted?.Invoke(this, new GetDefaultViewTypeCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
                },
                userState);
        }

        /// <summary>
        /// Forwards to base.Channel; the request carries procInstID and server, as its body type
        /// defines.
        /// </summary>
        System.IAsyncResult WSViewFlowSoap.BeginGetWorkflowCommentsAndAttachments(GetWorkflowCommentsAndAttachmentsRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetWorkflowCommentsAndAttachments(request, callback, asyncState);
        }

        GetWorkflowCommentsAndAttachmentsResponse WSViewFlowSoap.EndGetWorkflowCommentsAndAttachments(System.IAsyncResult result)
        {
            return base.Channel.EndGetWorkflowCommentsAndAttachments(result);
        }

        /// <summary>
        /// Forwards to base.Channel; its request body holds attachmentID and server rather than a
        /// process instance id.
        /// </summary>
        System.IAsyncResult WSViewFlowSoap.BeginGetWorkflowAttachmentFileData(GetWorkflowAttachmentFileDataRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetWorkflowAttachmentFileData(request, callback, asyncState);
        }

        GetWorkflowAttachmentFileDataResponse WSViewFlowSoap.EndGetWorkflowAttachmentFileData(System.IAsyncResult result)
        {
            return base.Channel.EndGetWorkflowAttachmentFileData(result);
        }

        public void CloseAsync()
        {
            // Close may wait for the channel to shut down, so it runs on a pool thread and this
            // method returns at once; a CommunicationException there makes the client abort
            // instead, which drops the channel without waiting.
            System.Threading.ThreadPool.QueueUserWorkItem(_ => { try { this.Close(); } catch (CommunicationException) { this.Abort(); } });
        }
    }
}
