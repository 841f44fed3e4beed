/*
 * Each public Async method packs its arguments into an object array and hands
 * ClientBase.InvokeAsync three callbacks. The first builds the request message from that array and
 * begins the call on the channel. The second ends the call and wraps the body's result string in a
 * one-item results array. The third turns the completion state into the operation's
 * CompletedEventArgs and raises its event. Completion is reported only through these events, and
 * nothing is returned to the caller.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace SourceCode.WebDesigner.DesignerPlugin.SharePoint15.SharePoint15Service
{
    /// <summary>
    /// The client of the SharePoint15 service's SOAP contract (SharePoint15ServiceSoap): each operation
    /// has an Async method that sends its request and raises its Completed event with the reply.
    /// </summary>
    public class SharePoint15ServiceSoapClient : ClientBase<SharePoint15ServiceSoap>
    {
        /// <summary>
        /// The caller supplies both the binding and the endpoint address, and the base class builds
        /// the channel from them.
        /// </summary>
        public SharePoint15ServiceSoapClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        /// <summary>
        /// Raised from InvokeAsync's completion callback; with no handler attached, the reply is
        /// dropped.
        /// </summary>
        public event EventHandler<CheckIfDeployedCompletedEventArgs> CheckIfDeployedCompleted;

        /// <summary>
        /// Returns at once, and the outcome comes only through CheckIfDeployedCompleted. Its
        /// UserState is always null because the last argument to InvokeAsync is null.
        /// </summary>
        public void CheckIfDeployedAsync(string data, string connectionString)
        {
            // Arguments travel as an object array and are cast back by position in the begin
            // callback, so the array order must match the casts: data at 0, connectionString at 1.
            InvokeAsync((v, cb, s) => Channel.BeginCheckIfDeployed(new CheckIfDeployedRequest { Body = new CheckIfDeployedRequestBody
                {
                    data = (string)v[0],
                    connectionString = (string)v[1],
                } }, cb, s), new object[] { data, connectionString },
                r => new object[] { Channel.EndCheckIfDeployed(r).Body.CheckIfDeployedResult },
                st => { var e = (InvokeAsyncCompletedEventArgs)st; CheckIfDeployedCompleted?.Invoke(this, new CheckIfDeployedCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState)); }, null);
        }

        public event EventHandler<GetAvailableRemoteEventsCompletedEventArgs> GetAvailableRemoteEventsCompleted;

        public void GetAvailableRemoteEventsAsync(string connectionString)
        {
            // One argument, so the array holds only connectionString at index 0.
            InvokeAsync((v, cb, s) => Channel.BeginGetAvailableRemoteEvents(new GetAvailableRemoteEventsRequest { Body = new GetAvailableRemoteEventsRequestBody
                {
                    connectionString = (string)v[0],
                } }, cb, s), new object[] { connectionString },
                r => new object[] { Channel.EndGetAvailableRemoteEvents(r).Body.GetAvailableRemoteEventsResult },
                st => { var e = (InvokeAsyncCompletedEventArgs)st; GetAvailableRemoteEventsCompleted?.Invoke(this, new GetAvailableRemoteEventsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState)); }, null);
        }

        public event EventHandler<GetSettingsEventsCompletedEventArgs> GetSettingsEventsCompleted;

        public void GetSettingsEventsAsync(string connectionString, string settingsId)
        {
            // settingsId sits at index 1, the position matching its Order in the request body.
            InvokeAsync((v, cb, s) => Channel.BeginGetSettingsEvents(new GetSettingsEventsRequest { Body = new GetSettingsEventsRequestBody
                {
                    connectionString = (string)v[0],
                    settingsId = (string)v[1],
                } }, cb, s), new object[] { connectionString, settingsId },
                r => new object[] { Channel.EndGetSettingsEvents(r).Body.GetSettingsEventsResult },
                st => { var e = (InvokeAsyncCompletedEventArgs)st; GetSettingsEventsCompleted?.Invoke(this, new GetSettingsEventsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState)); }, null);
        }

        public event EventHandler<GetSmartObjectPropertyFieldsXmlCompletedEventArgs> GetSmartObjectPropertyFieldsXmlCompleted;

        public void GetSmartObjectPropertyFieldsXmlAsync(string connectionString, ArrayOfString smartObjectNames)
        {
            // The names list is boxed as object and cast back to ArrayOfString, so it reaches the
            // request as the same reference.
            InvokeAsync((v, cb, s) => Channel.BeginGetSmartObjectPropertyFieldsXml(new GetSmartObjectPropertyFieldsXmlRequest { Body = new GetSmartObjectPropertyFieldsXmlRequestBody
                {
                    connectionString = (string)v[0],
                    smartObjectNames = (ArrayOfString)v[1],
                } }, cb, s), new object[] { connectionString, smartObjectNames },
                r => new object[] { Channel.EndGetSmartObjectPropertyFieldsXml(r).Body.GetSmartObjectPropertyFieldsXmlResult },
                st => { var e = (InvokeAsyncCompletedEventArgs)st; GetSmartObjectPropertyFieldsXmlCompleted?.Invoke(this, new GetSmartObjectPropertyFieldsXmlCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState)); }, null);
        }

        /// <summary>
        /// Like each Completed event, its args are built from the InvokeAsyncCompletedEventArgs
        /// passed as the completion state, copying its results, error, cancelled flag and user
        /// state.
        /// </summary>
        public event EventHandler<GetWorkflowEventsCompletedEventArgs> GetWorkflowEventsCompleted;

        public void GetWorkflowEventsAsync(string connectionString, string settingsId, string workflowId)
        {
            // Three arguments, cast back from indexes 0 to 2 in the order of the request body's
            // Order values.
            InvokeAsync((v, cb, s) => Channel.BeginGetWorkflowEvents(new GetWorkflowEventsRequest { Body = new GetWorkflowEventsRequestBody
                {
                    connectionString = (string)v[0],
                    settingsId = (string)v[1],
                    workflowId = (string)v[2],
                } }, cb, s), new object[] { connectionString, settingsId, workflowId },
                r => new object[] { Channel.EndGetWorkflowEvents(r).Body.GetWorkflowEventsResult },
                st => { var e = (InvokeAsyncCompletedEventArgs)st; GetWorkflowEventsCompleted?.Invoke(this, new GetWorkflowEventsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState)); }, null);
        }

        /// <summary>
        /// Reading Result in a handler throws when the call failed or was cancelled, so Error and
        /// Cancelled are the ones to check first.
        /// </summary>
        public event EventHandler<GetSPListFieldsCompletedEventArgs> GetSPListFieldsCompleted;

        public void GetSPListFieldsAsync(string connectionString, string rootWebUrl, string subSiteUrl, string listId, string contentType, bool includeHidden)
        {
            // includeHidden is boxed into the array and unboxed by the bool cast at index 5; the
            // other five arguments are strings.
            InvokeAsync((v, cb, s) => Channel.BeginGetSPListFields(new GetSPListFieldsRequest { Body = new GetSPListFieldsRequestBody
                {
                    connectionString = (string)v[0],
                    rootWebUrl = (string)v[1],
                    subSiteUrl = (string)v[2],
                    listId = (string)v[3],
                    contentType = (string)v[4],
                    includeHidden = (bool)v[5],
                } }, cb, s), new object[] { connectionString, rootWebUrl, subSiteUrl, listId, contentType, includeHidden },
                r => new object[] { Channel.EndGetSPListFields(r).Body.GetSPListFieldsResult },
                st => { var e = (InvokeAsyncCompletedEventArgs)st; GetSPListFieldsCompleted?.Invoke(this, new GetSPListFieldsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState)); }, null);
        }
    }
}
